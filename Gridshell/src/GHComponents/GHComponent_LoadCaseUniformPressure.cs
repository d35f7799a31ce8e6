/*
 * Builds a load case that applies a single scalar pressure to a gridshell mesh through
 * LC_Pressure. SolveInstance gathers number, title, description, pressure and GSMesh, creates a
 * GSLoadCase bound to the mesh, and lets LC_Pressure fill it over the mesh's node table. The case
 * is output wrapped as GHType_GSLoadCase. The wind component makes the same LC_Pressure call for
 * its uniform mode.
 */
using System;

using Grasshopper.Kernel;
using Rhino.Geometry;

using Gridshell.GHData;
using Gridshell.GSModel;

namespace Gridshell.GHComponents
{
    public class GHComponent_LoadCaseUniformPressure : GH_Component
    {
        #region "Constructor"
        public GHComponent_LoadCaseUniformPressure() : base("LCPressure", "LCPressure", "Apply unifrom pressure load to GS.", "Gridshell", "Load Case") 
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
            get { return new Guid("{E7835DFF-1AF8-4A7F-9891-4AC3D783D6E7}"); }
        }

         public override GH_Exposure Exposure
        {
            get { return GH_Exposure.primary; }
        }

         #region "Methods"
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {   
            pManager.AddIntegerParameter("Number", "num", "LoadCase number", GH_ParamAccess.item, 1);
            pManager.AddTextParameter("Title", "title", "LoadCase title", GH_ParamAccess.item, "Uniform Pressure");
            pManager.AddTextParameter("Description", "description", "LoadCase description", GH_ParamAccess.item, "Uniform pressure loading of the gridshell.");
            // The pressure is a plain number with a registered default of 1.0, the same value
            // SolveInstance starts from, so an unconnected input gives a unit pressure.
            pManager.AddNumberParameter("Pressure Load", "p", "Pressure load to apply on each node", GH_ParamAccess.item, 1.0);
            pManager.AddParameter(new GHParam_GSMesh(), "GSMesh", "GSMesh", "input gsmesh", GH_ParamAccess.item);

            pManager[0].Optional = false;
            pManager[1].Optional = false;
            pManager[2].Optional = false;
            pManager[3].Optional = false;
            pManager[4].Optional = false;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.RegisterParam(new GHParam_GSLoadCase(), "GSLoadCase", "GSLoadCase", "LoadCase object.");
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {   // declare variable
            Int32 num = 1;
            String title = "Uniform Pressure Loading";
            String desc = "Uniform pressure loading of the gridshell";
            Double load = 1.0;

            GHType_GSMesh gIgsMesh_GS = null;

            // The non-short-circuit & runs all five GetData calls; the case is built only when
            // every one of them succeeds.
            if (DA.GetData<Int32>(0, ref num) &
                DA.GetData<String>(1, ref title) &
                DA.GetData<String>(2, ref desc) &
                DA.GetData<Double>(3, ref load) &
                DA.GetData<GHType_GSMesh>(4, ref gIgsMesh_GS))
            {
                // convert grasshopper to gridshell types
                GSMesh gsm = gIgsMesh_GS.Value;

                // create loadcase
                GSLoadCase lCase = new GSLoadCase(num, title, desc, gsm);
                // The node table comes from the same mesh stored in the case, keeping the loads
                // and the mesh consistent.
                lCase.LC_Pressure(gsm.GSNodeTable, load);
                
                // Wrapping in GHType_GSLoadCase lets the case travel on a GHParam_GSLoadCase wire
                // to the viewer or the GSA export.
                GHType_GSLoadCase gh_lCase = new GHType_GSLoadCase(lCase);

                DA.SetData(0, gh_lCase);
            }
        }
        #endregion
    }
}
