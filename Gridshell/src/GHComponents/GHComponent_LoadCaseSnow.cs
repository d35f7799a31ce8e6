/*
 * Builds a snow load case for a gridshell mesh in one of two modes, chosen by whether the optional
 * brep input at index 4 carries data. Without a brep, LC_Snow receives the vector f as a uniform
 * load per surface unit over the mesh nodes. With a brep, the brep supplies values that vary over
 * X and Y, f is described as the load direction, and LC_Snow also receives the world Z vector and
 * the mesh's W divided by 100. Both modes read the same other inputs and output one wrapped
 * GSLoadCase.
 */
using System;

using Grasshopper.Kernel;
using Rhino.Geometry;

using Gridshell.GHData;
using Gridshell.GSModel;

namespace Gridshell.GHComponents
{
    public class GHComponent_LoadCaseSnow : GH_Component
    {
        #region "Constructor"
        public GHComponent_LoadCaseSnow() : base("LCSnow", "LCSnow", "Apply snow surface load to GS.", "Gridshell", "Load Case") 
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
            get { return new Guid("{A9697BAD-DCB0-440C-BB9F-5F30613C998A}"); }
        }

        public override GH_Exposure Exposure
        {
            get { return GH_Exposure.primary; }
        }


         #region "Methods"
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {   
            pManager.AddIntegerParameter("Number", "num", "LoadCase number", GH_ParamAccess.item, 1);
            pManager.AddTextParameter("Title", "title", "LoadCase title", GH_ParamAccess.item, "Snow");
            pManager.AddTextParameter("Description", "description", "LoadCase description", GH_ParamAccess.item, "Snow loading of the gridshell.");
            // The same vector input serves both modes: a load per surface unit without a brep, a
            // direction with one.
            pManager.AddVectorParameter("Snow Load", "f", "Uniform snow load to apply per surface unit / Snow load direction if a Non Uniform snow load is specified", GH_ParamAccess.item);
            pManager.AddBrepParameter("Snow load", "f(X,Y)", "Non uniform snow load to apply per surface unit.", GH_ParamAccess.item);
            pManager.AddParameter(new GHParam_GSMesh(), "GSMesh", "GSMesh", "input gsmesh", GH_ParamAccess.item);

            pManager[0].Optional = false;
            pManager[1].Optional = false;
            pManager[2].Optional = false;
            pManager[3].Optional = false;
            // Only the brep is optional; whether it holds data is the sole switch between the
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
            String title = "Snow";
            String desc = "Snow loading of the gridshell";
            Vector3d load = new Vector3d(0, 0, 0);

            Brep gbrep = null;

            GHType_GSMesh gIgsMesh_GS = null;

            // The brep is fetched before anything else because its success decides which LC_Snow
            // overload is called.
            if ((DA.GetData<Brep>(4, ref gbrep)) == false)
            {
                // The non-short-circuit & runs every GetData call; when any of the five fails, no
                // case is built and the output stays unset.
                if (DA.GetData<Int32>(0, ref num) &
                DA.GetData<String>(1, ref title) &
                DA.GetData<String>(2, ref desc) &
                DA.GetData<Vector3d>(3, ref load) &
                DA.GetData<GHType_GSMesh>(5, ref gIgsMesh_GS))
                {
                    // convert grasshopper to gridshell types
                    GSMesh gsm = gIgsMesh_GS.Value;

                    // create loadcase
                    GSLoadCase lCase = new GSLoadCase(num, title, desc, gsm);
                    // The uniform overload takes only the node table of the same mesh and the load
                    // vector.
                    lCase.LC_Snow(gsm.GSNodeTable, load);

                    GHType_GSLoadCase gh_lCase = new GHType_GSLoadCase(lCase);

                    DA.SetData(0, gh_lCase);
                }
            }
            else
            {
                // This branch reads exactly the same five inputs as the uniform one, so f is still
                // required here.
                if (DA.GetData<Int32>(0, ref num) &
               DA.GetData<String>(1, ref title) &
               DA.GetData<String>(2, ref desc) &
               DA.GetData<Vector3d>(3, ref load) &
               DA.GetData<GHType_GSMesh>(5, ref gIgsMesh_GS))
                {
                    // convert grasshopper to gridshell types
                    GSMesh gsm = gIgsMesh_GS.Value;

                    // create loadcase
                    GSLoadCase lCase = new GSLoadCase(num, title, desc, gsm);
                    // The brep, the world Z vector and W / 100 are added to the call. Example:
                    // with W = 250 the last argument is 2.5.
                    lCase.LC_Snow(gsm.GSNodeTable, load, gbrep, (new Vector3d(0, 0, 1)), gsm.W/100);

                    GHType_GSLoadCase gh_lCase = new GHType_GSLoadCase(lCase);

                    DA.SetData(0, gh_lCase);
                }
            }



        }
        #endregion
    }
}
