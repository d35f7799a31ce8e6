/*
 * Exports a gridshell mesh and its load cases from Grasshopper to a GSA text definition file.
 * SolveInstance reads a folder path, one GSMesh and a list of load cases, and unwraps each
 * Grasshopper value to its GSModel object. It hands them to GSStructuralAnalysis_GSA, which builds
 * the model and writes the file. The component registers no outputs, so its only visible results
 * are the written file and a remark on the canvas.
 */
using System;
using System.Collections.Generic;

using Grasshopper.Kernel;
using Rhino.Geometry;

using Gridshell.GHData;
using Gridshell.GSModel;
using Gridshell.Tools;

namespace Gridshell.GHComponents
{
    public class GHComponent_LinkToGSA : GH_Component
    {
        #region "Constructor"

        /// <summary>
        /// Initializes a new instance of the GHComponent_LinkToGSA class.
        /// </summary>
        public GHComponent_LinkToGSA() : base("GSA", "GSA", "Exange model to GSA", "Gridshell", "Post-Analysis") 
        {
            // Construction throws once the current time is past GridshellInfo.expirationDate, so
            // the component cannot be created after that moment.
            GridshellInfo infos = new GridshellInfo();
            if (DateTime.Now > infos.expirationDate)
            {
                throw new Exception("Enable to launch the gridshell library. Please contact the author.");
            }
        }

        #endregion

        public override System.Guid ComponentGuid
        {
            get { return new Guid("{90E4C1F6-DA80-43B0-8693-F1A06DE21D59}"); }
        }

         public override GH_Exposure Exposure
        {
            get { return GH_Exposure.secondary; }
        }

        #region "Methods"

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // The path is joined to the file name by plain string concatenation, so it must end
            // with a directory separator or the name is glued onto the last folder name.
            pManager.AddTextParameter("Path", "Path", "Path", GH_ParamAccess.item, "C:\\Documents and Settings\\Administrateur\\Mes documents\\");
            pManager.AddParameter(new GHParam_GSMesh(), "GSMesh", "GSMesh", "input gsmesh", GH_ParamAccess.item);
            // List access lets any number of load cases be wired in; they are all exported
            // together in one file.
            pManager.AddParameter(new GHParam_GSLoadCase(), "GSLoadCase", "GSLoadCase", "", GH_ParamAccess.list);

            pManager[0].Optional = false;
            pManager[1].Optional = false;
            pManager[2].Optional = false;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // declare variable
            String path = "";

            GHType_GSMesh gIgsMesh_GS = null;
            List<GHType_GSLoadCase> gILCaseList = new List<GHType_GSLoadCase>();
            List<GSLoadCase> LCaseList = new List<GSLoadCase>();

            // The non-short-circuit & makes every GetData call run even when an earlier one fails;
            // the export happens only when all three inputs deliver data.
            if (DA.GetData<String>(0, ref path) &
                DA.GetData<GHType_GSMesh>(1, ref gIgsMesh_GS) &
                DA.GetDataList<GHType_GSLoadCase>(2, gILCaseList))
            {
                // convert grasshopper to gridshell types
                foreach (GHType_GSLoadCase gLC in gILCaseList)
                {
                    // Only the wrapped GSLoadCase values are kept, in the order they arrived on
                    // the input.
                    LCaseList.Add(gLC.Value);
                }

                // The mesh and load cases go to the GSA model together with the world origin and
                // the unit X and Y vectors as its reference frame.
                GSMesh gsm = gIgsMesh_GS.Value;
                // create model with structural analysis and write it
                GSStructuralAnalysis_GSA gsa = new GSStructuralAnalysis_GSA(gsm, LCaseList, new Point3d(0, 0, 0), new Vector3d(1, 0, 0), new Vector3d(0, 1, 0));
                // Example: path "C:\out\" writes C:\out\IMP_GSADefinitionFromGH.gwa, while
                // "C:\out" would write C:\outIMP_GSADefinitionFromGH.gwa; the remark below repeats
                // the same joined path.
                gsa.WriteGSADefinition(path + "IMP_GSADefinitionFromGH.gwa");
                
                // print informations
                this.AddRuntimeMessage(GH_RuntimeMessageLevel.Remark, "Export réussi : " + path + "IMP_GSADefinitionFromGH.gwa");
            }
        }

        #endregion
    }
}
