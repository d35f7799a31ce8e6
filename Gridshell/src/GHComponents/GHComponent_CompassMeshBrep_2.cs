/*
 * Meshes a Brep with the compass method and exposes the grid as polylines, with separate mesh
 * sizes along H and V. SolveInstance reads the domain surface, the sizes, the refine factor, the
 * wrap intervals and the tolerances, and then the four directrix curves. It passes them to
 * GSCompass.CompassMethod_Parallel, which fills the nullable point matrix T, the origin indices
 * and the profiling arrays. T, origin, info and the wrap caches persist between solves, so a
 * change in the wrap values alone rebuilds the D1/D2 polylines from the stored grid instead of
 * recomputing it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino;
using Rhino.Geometry;
using Grasshopper.Kernel;
using Gridshell.GSModel;

namespace Gridshell.GHComponents
{
    /// <summary>
    /// Grasshopper Component number 2 to mesh a surface according to the compass method
    /// </summary>
    public class GHComponent_CompassMeshBrep_2 : GH_Component
    {
        #region Fields
        //Vertices matrix
        private Point3d?[,] T;

        //Origin tab
        private int[] origin;

        //Tool tab
        private int[] res_tab;

        //Timer tab
        private TimeSpan[] ts_tab;

        //Input parameters
        private double intersection_tolerance;

        private double overlap_tolerance;

        private Curve dx1;

        private Curve dx2;

        private Curve dx3;

        private Curve dx4;

        private Brep domainSrf;

        /// <summary>
        /// Mesh size along H; it is divided by rf before meshing, so wh = 2 and rf = 4 give a step
        /// of 0.5.
        /// </summary>
        private double wh;

        /// <summary>
        /// Mesh size along V; it takes the value of wh when input 6 supplies no data.
        /// </summary>
        private double wv;

        /// <summary>
        /// Divides both mesh sizes and is passed to every polyline builder, so the grid is meshed
        /// finer and the output is read back with the same factor.
        /// </summary>
        private int rf;

        private int wrap1;

        /// <summary>
        /// Holds the wrap values from the previous solve; it starts at 0, which equals the input
        /// default, so a first solve with default wraps computes the grid.
        /// </summary>
        private int wrap1_cache;

        private int wrap2;

        private int wrap2_cache;

        //Flags
        private bool flag_recompute = true;

        //Compass object
        private GSCompass compass = new GSCompass();

        //String for informations
        private List<string> info = new List<string>();
        #endregion

        #region Constructor
        /// <summary>
        /// Initializes a new instance of the GHComponent_CompassMeshBrep_2 class.
        /// </summary>
        public GHComponent_CompassMeshBrep_2()
            : base("Compass_2", "Compass_2", "Mesh a surface with the compass method", "Gridshell", "Compass")
        {
            // Construction throws once the current time is later than expirationDate, so the
            // component cannot be placed.
            GridshellInfo gsInfo = new GridshellInfo();
            if (DateTime.Now > gsInfo.expirationDate)
            {
                throw new Exception("Enable to launch the gridshell library. Please contact the author.");
            }
        }
        #endregion

        #region Component informations
        /// <summary>
        /// Gets the unique ID for this component.
        /// </summary>
        public override Guid ComponentGuid
        {
            // Grasshopper stores this GUID in saved definitions to find the component type, so it
            // has to stay the same and differ from the other components.
            get { return new Guid("{C70D796A-3C7D-4E60-BB3A-59B554BEDC44}"); }
        }

        /// <summary>
        /// Gets the exposure of this component.
        /// </summary>
        public override GH_Exposure Exposure
        {
            get { return GH_Exposure.secondary; }
        }

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            // Registration order sets the input indices 0 to 11 that SolveInstance reads with
            // GetData; inserting a parameter shifts every later index.
            pManager.AddCurveParameter("Directrix 1", "dx1", "The first mesh directrix", GH_ParamAccess.item);
            pManager.AddCurveParameter("Directrix 2", "dx2", "The second mesh directrix", GH_ParamAccess.item);
            pManager.AddCurveParameter("Directrix 3", "dx3", "The third mesh directrix", GH_ParamAccess.item);
            pManager.AddCurveParameter("Directrix 4", "dx4", "The forth mesh directrix", GH_ParamAccess.item);
            pManager.AddBrepParameter("Domain Surface", "srf", "The domain surface to mesh", GH_ParamAccess.item);
            pManager.AddNumberParameter("Wh", "wh", "The mesh size allong H", GH_ParamAccess.item);
            pManager.AddNumberParameter("Wv", "wv", "The mesh size V", GH_ParamAccess.item);
            pManager.AddIntegerParameter("Refine factor", "rf", "The number of bars to delete", GH_ParamAccess.item, 1);
            pManager.AddIntegerParameter("Wrap D1", "wrap1", "Wrap interval for D1", GH_ParamAccess.item, 0);
            pManager.AddIntegerParameter("Wrap D2", "wrap2", "Wrap interval for D2", GH_ParamAccess.item, 0);
            pManager.AddNumberParameter("intersection_tolerance", "INTERSECTION", "The intersection tolerance", GH_ParamAccess.item, 0.001);
            pManager.AddNumberParameter("overlap_tolerance", "OVERLAP", "The overlap tolerance", GH_ParamAccess.item, 0);

            // Inputs 0 to 5 are required; input 6 (wv) is optional with no default, and inputs 7
            // to 11 carry defaults.
            pManager[0].Optional = false;
            pManager[1].Optional = false;
            pManager[2].Optional = false;
            pManager[3].Optional = false;
            pManager[4].Optional = false;
            pManager[5].Optional = false;
            pManager[6].Optional = true;
            pManager[7].Optional = true;
            pManager[8].Optional = true;
            pManager[9].Optional = true;
            pManager[10].Optional = true;
            pManager[11].Optional = true;
        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            // Output order gives the indices 0 to 5 used by SetDataList and SetData at the end of
            // SolveInstance.
            pManager.Register_StringParam("Informations", "info", "Profiler informations", GH_ParamAccess.list);
            pManager.Register_CurveParam("Polylines H", "H", "The polylines of the H direction", GH_ParamAccess.list);
            pManager.Register_CurveParam("Polylines V", "V", "The polylines of the V direction", GH_ParamAccess.list);
            pManager.Register_CurveParam("Polylines D1", "D1", "The polylines of the D1 direction", GH_ParamAccess.list);
            pManager.Register_CurveParam("Polylines D2", "D2", "The polylines of the D2 direction", GH_ParamAccess.list);
            pManager.Register_PointParam("pts", "pts", "pts");
        }
        #endregion

        #region Methods
        /// <summary>
        /// Method called when an input change : useful but not use
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void InputParam_ObjectChanged(object sender, GH_ParamServerEventArgs e)
        {
            // Compares the sender with input 8, which is Wrap D1 in this component; SolveInstance
            // assigns flag_recompute again on every run, so any value set here does not carry into
            // the next solve.
            RhinoApp.WriteLine("EVENT");
            if (this.Params.Input[8] == sender)
            {
                flag_recompute = false;
                RhinoApp.WriteLine("EVENT : " + flag_recompute);
            }
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">
        /// The DA object is used to retrieve from inputs and store in outputs.
        /// </param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            //Objets Use
            if (!DA.GetData(4, ref domainSrf)) { return; }
            // With no mesh size the solve ends here and no output is set.
            if (!DA.GetData(5, ref wh)) { return; }
            // An empty Wv input gives square cells by reusing wh.
            if (!DA.GetData(6, ref wv)) { wv = wh; }
            if (!DA.GetData(7, ref rf)) { return; }
            if (!DA.GetData(8, ref wrap1)) { return; }
            if (!DA.GetData(9, ref wrap2)) { return; }
            if (!DA.GetData(10, ref intersection_tolerance)) { return; }
            if (!DA.GetData(11, ref overlap_tolerance)) { return; }

            //Wrap_ Cache
            if (wrap1 != wrap1_cache || wrap2 != wrap2_cache)
            {
                // A change in either wrap value skips the grid computation, once a grid exists.
                // The polylines are rebuilt from the previous T and origin with the new wraps.
                flag_recompute = false;

                // Storing the new values means the next solve with the same wraps sets
                // flag_recompute back to true.
                wrap1_cache = wrap1;
                wrap2_cache = wrap2;
            }
            else
            {
                // Unchanged wraps always lead to a full recomputation, as long as the four
                // directrices are available.
                flag_recompute = true;
            }

            //Recompute flag
            if ((flag_recompute || T == null) && DA.GetData(0, ref dx1) &
                DA.GetData(1, ref dx2) &
                DA.GetData(2, ref dx3) &
                DA.GetData(3, ref dx4))
            {
                //Mesh compenent

                compass.IntersectionTolerance = intersection_tolerance;
                // The tolerances are copied onto the shared compass object before each run, so
                // edits to inputs 10 and 11 reach the next computation.
                compass.OverlapTolerance = overlap_tolerance;
                compass._isParallel = true;

                // Returns the grid and fills origin with the indices of the start node, res_tab
                // with per-stage results and ts_tab with per-stage durations.
                T = compass.CompassMethod_Parallel(domainSrf, new Curve[] { dx1, dx2, dx3, dx4 }, wh / rf, wv / rf, out origin, out res_tab, out ts_tab);

                //Informations
                info.Clear();
                // The sizes are the matrix dimensions; size counts only the cells that hold a
                // point, so a 10 by 10 matrix with 60 points reports 100 cells and 60 nodes.
                int size1 = T.GetLength(1);
                int size0 = T.GetLength(0);
                int size = 0;
                double timer_d = 0;
                foreach (Point3d? p in T)
                {
                    if (p.HasValue) { size++; }
                }
                //Informations général
                info.Add("T : " + size0 + "X" + size1 + " (" + size1 * size0 + ")");
                info.Add("T : " + size + " noeuds");
                info.Add("------------------------------------");
                //Infos des tangentes
                for (int i = 0; i < 4; i++)
                {
                    // Entries 0 to 3 of ts_tab and res_tab describe the stages D1 to D4; the
                    // milliseconds are truncated to whole numbers in the text.
                    info.Add("D" + (i + 1) + " exécuté en " + (int)ts_tab[i].TotalMilliseconds + "ms //" + res_tab[i]);
                    timer_d += ts_tab[i].TotalMilliseconds;
                }
                info.Add("Temps d'exécution Di : " + (int)(timer_d) + " ms");
                info.Add("------------------------------------");
                //Infos des quadrants
                timer_d = 0;
                // Entries 4 to 7 describe the quadrants Q1 to Q4, so res_tab needs at least 8
                // entries and ts_tab at least 9.
                for (int i = 0; i < 4; i++)
                {
                    info.Add("Q" + (i + 1) + " exécuté en " + (int)ts_tab[4 + i].TotalMilliseconds + "ms //" + res_tab[4 + i]);
                    timer_d += ts_tab[4 + i].TotalMilliseconds;
                }
                info.Add("Temps d'exécution Qi : " + (int)(timer_d) + " ms");
                info.Add("------------------------------------");
                // The per-node time uses only the quadrant total, because timer_d was reset before
                // the quadrant loop: 120 ms over 60 nodes gives 2. With size 0 the double division
                // gives Infinity, or NaN for a zero total.
                info.Add("Temps d'exécution par noeud : " + Math.Round(timer_d / size, 2) + " ms");
                // Entry 8 of ts_tab holds the duration of the whole compass method.
                info.Add("Temps méthode du compas : " + (int)(ts_tab[8].TotalMilliseconds) + " ms");
            }

            //Outputs
            DA.SetDataList(0, info);
            // Outputs are written on every solve, including those that skip meshing, using the T
            // and origin from the last computation.
            DA.SetDataList(1, compass.GetPolylines_H(T, origin, rf));
            DA.SetDataList(2, compass.GetPolylines_V(T, origin, rf));
            DA.SetDataList(3, compass.GetPolylines_D1(T, origin, rf, wrap1));
            DA.SetDataList(4, compass.GetPolylines_D2(T, origin, rf, wrap2));
            // Nullable .Value requires the origin cell of T to hold a point; otherwise it throws
            // InvalidOperationException.
            DA.SetData(5, T[origin[0], origin[1]].Value);
        }
        #endregion
    }
}
