/*
 * Builds a wind load case for a gridshell mesh in one of two modes, chosen by whether the optional
 * brep input carries data. Without a brep, the scalar cp is applied uniformly through LC_Pressure.
 * With a brep, LC_Wind takes the brep as the source of cp values over X and Y, together with the
 * world Z vector and the mesh's W divided by 100. Either way the result is one GSLoadCase wrapped
 * for output.
 */
using System;

using Grasshopper.Kernel;
using Rhino.Geometry;

using Gridshell.GHData;
using Gridshell.GSModel;

namespace Gridshell.GHComponents
{
    public class GHComponent_LoadCaseWind : GH_Component
    {
        #region "Constructor"
        public GHComponent_LoadCaseWind() : base("LCWind", "LCWind", "Apply snow surface load to GS.", "Gridshell", "Load Case") 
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
            get { return new Guid("{3CE71375-FC4C-4D08-9F2E-880774BEDB45}"); }
        }

         public override GH_Exposure Exposure
        {
            get { return GH_Exposure.primary; }
        }

        #region "Methods"
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {   
            pManager.AddIntegerParameter("Number", "num", "LoadCase number", GH_ParamAccess.item, 1);
            pManager.AddTextParameter("Title", "title", "LoadCase title", GH_ParamAccess.item, "Wind");
            pManager.AddTextParameter("Description", "description", "LoadCase description", GH_ParamAccess.item, "Wind loading of the gridshell.");
            // cp has a default of 1 and is optional because the brep mode never reads it.
            pManager.AddNumberParameter("Wind Load", "cp", "Uniform wind load to apply per surface unit.", GH_ParamAccess.item, 1);
            pManager.AddBrepParameter("Wind load", "cp(X,Y)", "Non uniform wind load to apply per surface unit (cp = cpe-cpi).", GH_ParamAccess.item);
            pManager.AddParameter(new GHParam_GSMesh(), "GSMesh", "GSMesh", "input gsmesh", GH_ParamAccess.item);

            pManager[0].Optional = false;
            pManager[1].Optional = false;
            pManager[2].Optional = false;
            pManager[3].Optional = true;
            // The brep is optional; whether it holds data alone switches SolveInstance between the
            // uniform and non-uniform branches.
            pManager[4].Optional = true;
            pManager[5].Optional = false;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.RegisterParam(new GHParam_GSLoadCase(), "GSLoadCase", "GSLoadCase", "LoadCase object.");
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {   // declare variable
            Int32 num = 1;
            String title = "Wind";
            String desc = "Wind loading of the gridshell";
            Double load = 1.0;

            Brep brp = null;

            GHType_GSMesh gIgsMesh_GS = null;

            // The brep is fetched first because its success decides which load method is called.
            if ((DA.GetData<Brep>(4, ref brp)) == false)
            {
                // The non-short-circuit & runs all five GetData calls; if any fails, no case is
                // built.
                if (DA.GetData<Int32>(0, ref num) &
                DA.GetData<String>(1, ref title) &
                DA.GetData<String>(2, ref desc) &
                DA.GetData<Double>(3, ref load) &
                DA.GetData<GHType_GSMesh>(5, ref gIgsMesh_GS))
                {
                    // convert grasshopper to gridshell types
                    GSMesh gsm = gIgsMesh_GS.Value;

                    // create loadcase
                    GSLoadCase lCase = new GSLoadCase(num, title, desc, gsm);
                    // The uniform mode applies cp through the same LC_Pressure call the pressure
                    // component uses.
                    lCase.LC_Pressure(gsm.GSNodeTable, load);

                    GHType_GSLoadCase gh_lCase = new GHType_GSLoadCase(lCase);

                    DA.SetData(0, gh_lCase);
                }
            }
            else
            {
                // Input 3 is not fetched here, so a connected cp value has no effect in this mode
                // and only four inputs must succeed.
                if (DA.GetData<Int32>(0, ref num) &
               DA.GetData<String>(1, ref title) &
               DA.GetData<String>(2, ref desc) &
               DA.GetData<GHType_GSMesh>(5, ref gIgsMesh_GS))
                {
                    // convert grasshopper to gridshell types
                    GSMesh gsm = gIgsMesh_GS.Value;

                    // create loadcase
                    GSLoadCase lCase = new GSLoadCase(num, title, desc, gsm);
                    // The brep, the world Z vector and W / 100 go to LC_Wind. Example: with W =
                    // 400 the last argument is 4.0.
                    lCase.LC_Wind(gsm.GSNodeTable, brp, (new Vector3d(0, 0, 1)), gsm.W / 100);

                    GHType_GSLoadCase gh_lCase = new GHType_GSLoadCase(lCase);

                    DA.SetData(0, gh_lCase);
                }
            }
        }
        #endregion
    }
}
