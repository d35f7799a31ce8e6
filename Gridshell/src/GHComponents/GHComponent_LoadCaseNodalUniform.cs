/*
 * Builds a load case that applies one force vector to the nodes of a gridshell mesh. SolveInstance
 * reads a case number, title, description, force vector and GSMesh, and creates a GSLoadCase bound
 * to that mesh. It fills the case through LC_NodalUniform over the mesh's node table and outputs
 * it wrapped as GHType_GSLoadCase, ready for the viewer or the GSA export.
 */
using System;

using Grasshopper.Kernel;
using Rhino.Geometry;

using Gridshell.GHData;
using Gridshell.GSModel;

namespace Gridshell.GHComponents
{
    public class GHComponent_LoadCaseNodalUniform : GH_Component
    {
        #region "Constructor"
        public GHComponent_LoadCaseNodalUniform() : base("LCNodal", "LCNodal", "Apply unifrom nodal load to GS.", "Gridshell", "Load Case") 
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
            get { return new Guid("{025F95F7-FBEB-4651-8F68-3CCEAF5F76FF}"); }
        }

         public override GH_Exposure Exposure
        {
            get { return GH_Exposure.primary; }
        }

        #region "Methods"
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {   
            // These registered defaults are what an unconnected input delivers; the different
            // starting values in SolveInstance are overwritten whenever GetData succeeds.
            pManager.AddIntegerParameter("Number", "num", "LoadCase number", GH_ParamAccess.item, 1);
            pManager.AddTextParameter("Title", "title", "LoadCase title", GH_ParamAccess.item, "Nodal Uniform");
            pManager.AddTextParameter("Description", "description", "LoadCase description", GH_ParamAccess.item, "Uniform nodal loading of the gridshell.");
            // No default is registered for the force, so the vector must be supplied or no case is
            // built.
            pManager.AddVectorParameter("Nodal Uniform Load", "F", "Nodal load to apply on each node", GH_ParamAccess.item);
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
            String title = "Nodal Uniform Loading";
            String desc = "Uniform nodal loading of the gridshell";
            Vector3d load = new Vector3d(0,0,0);

            GHType_GSMesh gIgsMesh_GS = null;

            // The non-short-circuit & runs all five GetData calls even after a failure; if any
            // input is missing the block is skipped and no output is set for this solve.
            if (DA.GetData<Int32>(0, ref num) &
                DA.GetData<String>(1, ref title) &
                DA.GetData<String>(2, ref desc) &
                DA.GetData<Vector3d>(3, ref load) &
                DA.GetData<GHType_GSMesh>(4, ref gIgsMesh_GS))
            {
                // convert grasshopper to gridshell types
                GSMesh gsm = gIgsMesh_GS.Value;

                // create loadcase
                GSLoadCase lCase = new GSLoadCase(num, title, desc, gsm);
                // The node table passed here belongs to the same mesh the case was created with,
                // so each load lines up with that mesh's nodes.
                lCase.LC_NodalUniform(gsm.GSNodeTable, load);
                
                // Wrapping in GHType_GSLoadCase lets the case travel on a GHParam_GSLoadCase wire
                // to other components.
                GHType_GSLoadCase gh_lCase = new GHType_GSLoadCase(lCase);

                DA.SetData(0, gh_lCase);
            }
        }
        #endregion
    }
}
