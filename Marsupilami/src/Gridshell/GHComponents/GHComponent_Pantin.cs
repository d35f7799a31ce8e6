/*
 * A Grasshopper test component that hangs three cables from three anchor points and relaxes them
 * with a DRRelax solver over repeated solutions. PANTIN lays each cable as ten nodes on a straight
 * line from its anchor to the world origin, pins the anchor node and joins the three end nodes
 * with one joint constraint. The loop logic matches the other component: a reset toggle change, or
 * a missing solver, reads the inputs, runs Init and one step. While the flag is running, later
 * solves run batches of steps, chained through the document's SolutionEnd event and a 1 ms Windows
 * Forms timer that expires the component. flag, iteration_current, Ec and solver carry the state
 * between solves.
 */
using System;
using System.Collections.Generic;

using Rhino;
using Rhino.Geometry;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Data;

using Marsupilami.DRModel;

namespace Gridshell.GHComponents
{
    public class GHComponent_Pantin : GH_Component
    {
        /// <summary>
        /// running keeps solves coming; stoped means Ect fell below Eclim; ended means N_max
        /// reached or not started; aborted means Esc.
        /// </summary>
        public enum LoopFlag { running, aborted, stoped, ended };

        private int iteration_groupby;
        private int iteration_current = 1;
        private int iteration_max;

        private GH_Document ghDocument;


        /// <summary>
        /// A mismatch between the reset input and the last accepted value triggers a reset, so any
        /// flip of the toggle restarts the run.
        /// </summary>
        private bool loop_reset = true;
        private bool loop_resettoogle = true;

        private LoopFlag flag = LoopFlag.ended;

        /// <summary>
        /// Fires once per subscription, because it removes itself, and defers the expiry to the UI
        /// timer.
        /// </summary>
        private void documentSolutionEnd(Object sender, GH_SolutionEventArgs e)
        {
            ghDocument.SolutionEnd -= new GH_Document.SolutionEndEventHandler(documentSolutionEnd);
            trampoline.Interval = 1;
            trampoline.Tick += new EventHandler(trampolineTick);
            trampoline.Start();
        }
        /// <summary>
        /// The timer is stopped and unhooked before ExpireSolution, so each tick gives exactly one
        /// new solve.
        /// </summary>
        private void trampolineTick(Object sender, EventArgs e)
        {
            trampoline.Tick -= new EventHandler(trampolineTick);
            trampoline.Stop();
            ExpireSolution(true);
        }

        private System.Windows.Forms.Timer trampoline = new System.Windows.Forms.Timer();

        public GHComponent_Pantin()
            : base("Pantin 3pt", "Pantin 3pt", "Test Pantin 3pt", "Marsupilami", "Pantin")
        {

        }
        public override Guid ComponentGuid
        {
            get
            {
                return new Guid("{14B91367-D3E1-41D9-9D3E-71EB7723A3EE}");
            }
        }
        public override GH_Exposure Exposure
        {
            get
            {
                return GH_Exposure.primary;
            }
        }

        /// <summary>
        /// li_1 to li_3 default to 1.0; reset at index 8 is read before all other inputs on every
        /// solve.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddPointParameter("first point", "pt_1", "first anchor point", GH_ParamAccess.item);
            pManager.AddPointParameter("second point", "pt_2", "second anchor point", GH_ParamAccess.item);
            pManager.AddPointParameter("third point", "pt_3", "third anchor point", GH_ParamAccess.item);

            pManager.AddNumberParameter("li_1", "li_1", "rest length of first cable", GH_ParamAccess.item, 1.0);
            pManager.AddNumberParameter("li_2", "li_2", "rest length of second cable", GH_ParamAccess.item, 1.0);
            pManager.AddNumberParameter("li_3", "li_3", "rest length of third cable", GH_ParamAccess.item, 1.0);

            pManager.AddIntegerParameter("iteration_max", "N_max", "total number of iterations to run", GH_ParamAccess.item);
            pManager.AddIntegerParameter("iterations_groupby", "N_refresh", "group of iterations between output refresh", GH_ParamAccess.item);
            pManager.AddBooleanParameter("reset", "reset", "reset the engine", GH_ParamAccess.item);


            pManager[0].Optional = false;
            pManager[1].Optional = false;
            pManager[2].Optional = false;
            pManager[3].Optional = false;
            pManager[4].Optional = false;
            pManager[5].Optional = false;
            pManager[6].Optional = false;
            pManager[7].Optional = false;
            pManager[8].Optional = false;
        }
        /// <summary>
        /// Output order matches the SetData indices at the end of SolveInstance.
        /// </summary>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.Register_StringParam("info", "info", "");
            pManager.Register_PointParam("Xi", "Xi", "");
            pManager.Register_VectorParam("Xt", "Xt", "");
            pManager.Register_VectorParam("Vt", "Vt", "");
            pManager.Register_DoubleParam("LMt", "LMt", "");
            pManager.Register_VectorParam("Rt", "Rt", "");
            pManager.Register_VectorParam("Fext", "Fext", "");
            pManager.Register_DoubleParam("Ect", "Ect", "");
            pManager.Register_DoubleParam("Nt", "Nt", "");
            pManager.Register_DoubleParam("Tt", "Tt", "");
            pManager.Register_DoubleParam("Mt", "Mt", "");
        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Writes a fixed marker to the Rhino command line on every solve.
            RhinoApp.WriteLine("POUET");
            ghDocument = OnPingDocument();
            if (!DA.GetData(8, ref loop_reset)) return;

            // Only here are the geometry inputs read again; during a running loop, input changes
            // other than reset are ignored until the next toggle.
            // A component that has no solver yet starts one whatever the reset value. A reset whose
            // inputs fail to read stops the current run and is tried again on the next solve.
            if (loop_reset != loop_resettoogle || solver == null)
            {
                iteration_current = 1;
                flag = LoopFlag.ended;

                // inputs
                if (!DA.GetData(0, ref pt_1)) return;
                if (!DA.GetData(1, ref pt_2)) return;
                if (!DA.GetData(2, ref pt_3)) return;

                if (!DA.GetData(3, ref li_1)) return;
                if (!DA.GetData(4, ref li_2)) return;
                if (!DA.GetData(5, ref li_3)) return;

                if (!DA.GetData(6, ref iteration_max)) return;
                if (! DA.GetData(7, ref iteration_groupby)) return;
                if (iteration_groupby < 1)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "N_refresh must be at least 1");
                    return;
                }
                // Recorded only once all inputs have been read and N_refresh has been checked.
                loop_resettoogle = loop_reset;
                flag = LoopFlag.running;


                // Init builds the solver that Run needs; the subscription schedules the first
                // continuing solve.
                Init();
                ghDocument.SolutionEnd += new GH_Document.SolutionEndEventHandler(documentSolutionEnd);
                Run();
            }
            else if (flag == LoopFlag.running)
            {
                // The handler unsubscribed itself last time, so it is added again to request the
                // next solve.
                ghDocument.SolutionEnd += new GH_Document.SolutionEndEventHandler(documentSolutionEnd);

                while (flag == LoopFlag.running)
                {
                    iteration_current++;
                    Run();

                    if (flag == LoopFlag.stoped)
                    {
                        // Without a subscription no further solve is scheduled; the stoped state
                        // is kept until reset is toggled.
                        ghDocument.SolutionEnd -= new GH_Document.SolutionEndEventHandler(documentSolutionEnd);
                        break;
                    }

                    // iteration_current starts at 1 and is only incremented here, so an N_max of
                    // 1 or less ends the run at its first continuing iteration.
                    if (iteration_current >= iteration_max)
                    {
                        // Stop the loop when number of iterations is reached.
                        ghDocument.SolutionEnd -= new GH_Document.SolutionEndEventHandler(documentSolutionEnd);
                        flag = LoopFlag.ended;
                        break;
                    }
                    if (GH_Document.IsEscapeKeyDown())
                    {
                        // Stop the loop when the user presses the ESC key.
                        ghDocument.SolutionEnd -= new GH_Document.SolutionEndEventHandler(documentSolutionEnd);
                        flag = LoopFlag.aborted;
                        break;
                    }
                    // Leaves the loop every N_refresh iterations so outputs refresh and the canvas
                    // stays responsive; e.g. N_refresh = 50 gives a refresh at iterations 50, 100,
                    // 150. N_refresh is at least 1, checked at reset.
                    if (iteration_current % iteration_groupby == 0)
                    {
                        // The handler stays subscribed, so another batch follows after the outputs
                        // are set.
                        OnRefresh();
                        break;
                    }
                }
            }
            // The flag is shown as a remark so the user can see why the loop ended.
            AddRuntimeMessage(GH_RuntimeMessageLevel.Remark, flag.ToString());
            DA.SetDataList(0, solver.Info());
            DA.SetDataTree(1, solver.GHTree_Xi());
            DA.SetDataTree(2, solver.GHTree_Xt());
            DA.SetDataTree(3, solver.GHTree_Vt());
            DA.SetDataTree(4, solver.GHTree_LMt());
            DA.SetDataTree(5, solver.GHTree_Rt());
            DA.SetDataTree(6, solver.GHTree_Fext());
            // One Ect from Init plus one per Run, so the length is the step count plus one.
            DA.SetDataList(7, Ec);
            DA.SetDataTree(8, solver.GHTree_N());
            DA.SetDataTree(9, solver.GHTree_T());
            DA.SetDataTree(10, solver.GHTree_M());
        }


        /// <summary>
        /// PANTIN fills elements and constraints through its out parameters with a time step of
        /// 1.0.
        /// </summary>
        private void Init()
        {
            constraints = new List<DRConstraint>();
            elements = new DRElement[3];

            PANTIN(pt_1, pt_2, pt_3, li_1, li_2, li_3, out elements, out constraints, 1.0);
            solver = new DRRelax(elements, constraints);

            // Threshold that Run compares Ect against to set stoped.
            solver.Eclim = 1e-15;
            this.Ec.Clear();
            this.Ec.Add(solver.Ect);
        }
        /// <summary>
        /// One solver step; Ect is appended even on the step that sets stoped.
        /// </summary>
        private void Run()
        {
            solver.Run();

            if (solver.Ect < solver.Eclim) flag = LoopFlag.stoped;
            this.Ec.Add(solver.Ect);
        }
        /// <summary>
        /// Called at each N_refresh boundary; the empty body means the boundary only ends the
        /// solve.
        /// </summary>
        private void OnRefresh()
        {
        }


        #region member variables

        /// <summary>
        /// These match the input defaults and are overwritten on each reset.
        /// </summary>
        private double li_1= 1.0, li_2 = 1.0, li_3 = 1.0;

        public DRElement[] elements;
        public List<DRConstraint> constraints;
        /// <summary>
        /// null until the first successful Init, which forces the reset branch.
        /// </summary>
        public DRRelax solver = null;


        private List<double> Ec = new List<double>();

        private List<Polyline> polylines_H = new List<Polyline>();
        private List<Polyline> polylines_V = new List<Polyline>();
        private List<Polyline> polylines_D1 = new List<Polyline>();
        private List<Polyline> polylines_D2 = new List<Polyline>();
        private int nH, nV, nD1, nD2;

        #endregion

        private List<Polyline> res_d1, res_d2;
        private Point3d pt_1, pt_2, pt_3;

        /// <summary>
        /// Cable k becomes element k (0, 1, 2), and every constraint refers to an element by that
        /// index and to a node by its position on the cable.
        /// </summary>
        public void PANTIN(Point3d pt_1, Point3d pt_2, Point3d pt_3, double li_1, double li_2, double li_3, out DRElement[] elements, out List<DRConstraint> constraints, double dt) 
        {
            elements = new DRElement[3];
            constraints = new List<DRConstraint>();

            // All three cables start as straight lines ending at this point, so their last nodes
            // coincide before relaxing.
            Point3d O = new Point3d(0.0, 0.0, 0.0);



            //definitions of nodes at fiber level
            int spnt = 10;
            // Ten nodes per cable give nine segments each.
            int n_1 = spnt;
            int n_2 = spnt;
            int n_3 = spnt;

            #region first cable

            Point3d[] pts_1 = new Point3d[n_1];
            Curve LC_1 = new LineCurve(pt_1, O);
            // With ends included, dividing into n_1 - 1 segments returns n_1 points; node 0 is the
            // anchor and the last node lies at the origin.
            LC_1.DivideByCount(n_1 - 1, true, out pts_1);


            Vector3d[] Xi_1 = new Vector3d[n_1];
            Vector3d[] Fext_1;
            double[] Lr_1 = new double[n_1 - 1];
            Fext_1 = new Vector3d[n_1];


            for (int i = 0; i < n_1; i++) Xi_1[i] = new Vector3d(pts_1[i]);
            // Every node carries a downward load of 9810 * 0.0001 = 0.981.
            for (int i = 0; i < n_1; i++) Fext_1[i] = new Vector3d(0.0, 0.0, -9810 * 0.0001);
            // Rest lengths split li_1 evenly, e.g. li_1 = 1.8 gives nine segments of 0.2, whatever
            // the anchor's distance from the origin.
            for (int i = 0; i < n_1 - 1; i++) Lr_1[i] = li_1 / (n_1 - 1);

            // Only the first cable's end node gets the heavier load of 9810 * 0.02 = 196.2; joined
            // to the other end nodes, it weighs on the shared joint.
            Fext_1[n_1 - 1] = new Vector3d(0.0, 0.0, -9810 * 0.02);

            elements[0] = DRCableElement.CreateSimpleCableElement(0, Xi_1, Lr_1, Fext_1, dt);
            // Pins node 0 of element 0, its anchor point.
            constraints.Add(DRKinematicConstraint.CreateSphericalConstraint(0, 0));

            #endregion
            #region second cable

            Point3d[] pts_2 = new Point3d[n_2];
            Curve LC_2 = new LineCurve(pt_2, O);
            LC_2.DivideByCount(n_2 - 1, true, out pts_2);


            Vector3d[] Xi_2 = new Vector3d[n_2];
            Vector3d[] Fext_2;
            double[] Lr_2 = new double[n_2 - 1];
            Fext_2 = new Vector3d[n_2];


            for (int i = 0; i < n_2; i++) Xi_2[i] = new Vector3d(pts_2[i]);
            for (int i = 0; i < n_2; i++) Fext_2[i] = new Vector3d(0.0, 0.0, -9810 * 0.0001);
            for (int i = 0; i < n_2 - 1; i++) Lr_2[i] = li_2 / (n_2 - 1);

            // The second cable has the uniform node load only, with no extra end load.
            elements[1] = DRCableElement.CreateSimpleCableElement(1, Xi_2, Lr_2, Fext_2, dt);
            // Pins the second cable at its anchor node.
            constraints.Add(DRKinematicConstraint.CreateSphericalConstraint(1, 0));


            #endregion 
            #region third cable

            Point3d[] pts_3 = new Point3d[n_3];
            Curve LC_3 = new LineCurve(pt_3, O);
            LC_3.DivideByCount(n_3 - 1, true, out pts_3);


            Vector3d[] Xi_3 = new Vector3d[n_3];
            Vector3d[] Fext_3;
            double[] Lr_3 = new double[n_3 - 1];
            Fext_3 = new Vector3d[n_3];


            for (int i = 0; i < n_3; i++) Xi_3[i] = new Vector3d(pts_3[i]);
            for (int i = 0; i < n_3; i++) Fext_3[i] = new Vector3d(0.0, 0.0, -9810 * 0.0001);
            for (int i = 0; i < n_3 - 1; i++) Lr_3[i] = li_3 / (n_3 - 1);

            // The third cable is built like the second, from pt_3 and li_3.
            elements[2] = DRCableElement.CreateSimpleCableElement(2, Xi_3, Lr_3, Fext_3, dt);
            constraints.Add(DRKinematicConstraint.CreateSphericalConstraint(2, 0));


            #endregion
            #region link nodes
            // The two arrays pair up by position: the last node of element 0, 1 and 2 share one
            // joint.
            constraints.Add(
                DRLinkConstraint.CreateMultipleJointConstraint(
                new int[] { 0, 1, 2 }, 
                new int[] { n_1 - 1, n_2 - 1, n_3 - 1 }));
                #endregion
        }
    }
}
