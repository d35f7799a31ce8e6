/*
 * A Grasshopper component that builds one beam from input node positions, rest positions, section
 * properties, supports and external forces, then relaxes it step by step with a DRRelax solver
 * over many solutions. When the reset toggle changes, or no solver exists yet, it reads every
 * input, builds the element and constraints in Init and runs one step. While the flag stays
 * running, each later solve runs a batch of steps until the energy limit, N_max, the Esc key or
 * the next N_refresh boundary. To get that next solve, it subscribes to the document's SolutionEnd
 * event, which starts a 1 ms Windows Forms timer whose tick expires this component. Both handlers
 * unsubscribe themselves, so each subscription yields one new solve.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Rhino;
using Rhino.Geometry;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;

using Marsupilami.DRModel;


namespace Marsupilami.GHComponents
{
    public class GHComponent_ParametricSimpleElastica : GH_Component
    {
        /// <summary>
        /// running keeps new solves coming; stoped is set when solver.Ect drops below solver.Eclim;
        /// ended covers N_max reached and the state before a run; aborted covers the Esc key.
        /// </summary>
        public enum LoopFlag { running, aborted, stoped, ended };

        /// <summary>
        /// N_refresh: the number of steps after which a continuing solve hands control back.
        /// </summary>
        private int iteration_groupby;
        /// <summary>
        /// Counts Run calls since the last reset; the Run made at reset is step 1.
        /// </summary>
        private int iteration_current = 1;
        private int iteration_max;

        private GH_Document ghDocument;


        /// <summary>
        /// loop_reset holds the current reset input and loop_resettoogle the last accepted value,
        /// so flipping the toggle either way starts a reset.
        /// </summary>
        private bool loop_reset = true;
        private bool loop_resettoogle = true;

        private LoopFlag flag = LoopFlag.ended;

        /// <summary>
        /// Runs once the document finishes a solution. It removes itself first, so a subscription
        /// fires only once, and it leaves the expiry to the UI timer rather than doing it inside
        /// the event.
        /// </summary>
        private void documentSolutionEnd(Object sender, GH_SolutionEventArgs e)
        {
            ghDocument.SolutionEnd -= new GH_Document.SolutionEndEventHandler(documentSolutionEnd);
            trampoline.Interval = 1;
            trampoline.Tick += new EventHandler(trampolineTick);
            trampoline.Start();
        }
        /// <summary>
        /// One-shot tick: stopping the timer and unhooking before ExpireSolution gives one new
        /// solve per SolutionEnd, which re-enters SolveInstance's running branch.
        /// </summary>
        private void trampolineTick(Object sender, EventArgs e)
        {
            trampoline.Tick -= new EventHandler(trampolineTick);
            trampoline.Stop();
            ExpireSolution(true);
        }

        private System.Windows.Forms.Timer trampoline = new System.Windows.Forms.Timer();


        public GHComponent_ParametricSimpleElastica()
            : base("Simple Elastica 2", "Simple Elastica 2", "Simple Elastica 2", "Marsupilami", "Elastica")
        {

        }


        public override Guid ComponentGuid
        {
            get
            {
                return new Guid("{BA202347-F42E-455A-96E0-0110B7BC9BB7}");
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
        /// Input indices 0 to 8 are the ones SolveInstance reads; reset at index 8 is read first on
        /// every solve.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddVectorParameter("Xi", "Xi", "initial position", GH_ParamAccess.list);
            pManager.AddVectorParameter("Xr", "Xr", "rest position", GH_ParamAccess.list);
            pManager.AddVectorParameter("elements properties (E,S,I)", "(E,S,I)", "Defines the material and geometric properties of the grdishell elements", GH_ParamAccess.item);


            pManager.AddPointParameter("supports list", "S_pts", "Defines the supporting nodes", GH_ParamAccess.list);
            pManager.AddVectorParameter("supports stiffness (kx,ky,kz)", "S_type", "Defines the stiffness of the supports. A pin support correspond to (0,0,0).", GH_ParamAccess.list);

            pManager.AddVectorParameter("Fext", "Fext", "external forces", GH_ParamAccess.list);

            pManager.AddIntegerParameter("iteration_max", "N_max", "Total number of iterations to run", GH_ParamAccess.item);
            pManager.AddIntegerParameter("iterations_groupby", "N_refresh", "Group of iterations between output refresh", GH_ParamAccess.item);

            pManager.AddBooleanParameter("reset", "reset", "Reset the engine", GH_ParamAccess.item);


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
            ghDocument = OnPingDocument();
            // With no reset value the solve ends with no outputs set.
            if (!DA.GetData(8, ref loop_reset)) return;

            // A component that has no solver yet starts one whatever the reset value. A reset whose
            // inputs fail to read stops the current run and is tried again on the next solve.
            if (loop_reset != loop_resettoogle || solver == null)
            {
                iteration_current = 1;
                flag = LoopFlag.ended;

                // inputs

                Xi.Clear();
                // The lists are emptied before GetDataList so that a reset replaces the previous
                // inputs instead of appending to them.
                Xr.Clear();
                S_pts.Clear();
                S_type.Clear();
                Fext.Clear();

                if (!DA.GetDataList(0, Xi)) return;
                if (!DA.GetDataList(1, Xr)) return;
                if (!DA.GetData(2, ref prop)) return;

                if (!DA.GetDataList(3, S_pts)) return;
                if (!DA.GetDataList(4, S_type)) return;

                if (!DA.GetDataList(5, Fext)) return;

                if (!DA.GetData(6, ref iteration_max)) return;
                if (!DA.GetData(7, ref iteration_groupby)) return;
                if (iteration_groupby < 1)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "N_refresh must be at least 1");
                    return;
                }
                // The toggle is accepted only once all inputs have been read and checked.
                loop_resettoogle = loop_reset;
                flag = LoopFlag.running;


                // Init must come before Run because Run uses the solver it creates; subscribing
                // before Run schedules the first continuing solve.
                Init();
                ghDocument.SolutionEnd += new GH_Document.SolutionEndEventHandler(documentSolutionEnd);
                Run();
            }
            else if (flag == LoopFlag.running)
            {
                // The handler removed itself last time, so each continuing solve subscribes again
                // to request the one after it.
                ghDocument.SolutionEnd += new GH_Document.SolutionEndEventHandler(documentSolutionEnd);

                // Example with N_max = 120 and N_refresh = 50: the reset does step 1, the next
                // solves end at 50 and 100 on the refresh check, and the third reaches 120, sets
                // ended and unsubscribes.
                while (flag == LoopFlag.running)
                {
                    iteration_current++;
                    Run();

                    // Unsubscribing here ends the chain of solves; later solves only repeat the
                    // outputs until reset is toggled.
                    if (flag == LoopFlag.stoped)
                    {
                        ghDocument.SolutionEnd -= new GH_Document.SolutionEndEventHandler(documentSolutionEnd);
                        break;
                    }

                    // An N_max of 1 or less ends the run at its first continuing iteration.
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
                    // N_refresh is at least 1, checked at reset.
                    if (iteration_current % iteration_groupby == 0)
                    {
                        // Breaking without unsubscribing keeps the handler in place, so outputs
                        // are set now and another batch follows.
                        OnRefresh();
                        break;
                    }
                }
            }
            // Outputs are written on every solve that gets past the reset branch, including solves
            // that only repeat the last state.
            AddRuntimeMessage(GH_RuntimeMessageLevel.Remark, flag.ToString());
            DA.SetDataList(0, solver.Info());
            DA.SetDataTree(1, solver.GHTree_Xi());
            DA.SetDataTree(2, solver.GHTree_Xt());
            DA.SetDataTree(3, solver.GHTree_Vt());
            DA.SetDataTree(4, solver.GHTree_LMt());
            DA.SetDataTree(5, solver.GHTree_Rt());
            DA.SetDataTree(6, solver.GHTree_Fext());
            // Ec holds the Ect taken at Init plus one value per Run, so its length is the step
            // count plus one.
            DA.SetDataList(7, Ec);
            DA.SetDataTree(8, solver.GHTree_N());
            DA.SetDataTree(9, solver.GHTree_T());
            DA.SetDataTree(10, solver.GHTree_M());

        }


        private void Init()
        {
            
            // construction of the elements
            #region elements

            n = Xi.Count;

            // Rest lengths come from consecutive Xr vectors, e.g. (0,0,0) then (3,4,0) gives 5; Xr
            // needs at least as many entries as Xi.
            List<double> Lr = new List<double>();
            for (int i = 1; i < n; i++)
            {
                Lr.Add((Xr[i] - Xr[i - 1]).Length);

            }
            elements = new DRElement[1];


            // One element, index 0, holds every node; the constraints below refer to it by that
            // index and dt is the field set to 1.0.
            elements[0] = DRBeamElement.CreateSimpleBeamElement(0, Xi.ToArray(), Lr.ToArray(), Fext.ToArray(), dt);

            elements[0].E = prop.X;
            elements[0].S = prop.Y;
            elements[0].I = prop.Z;

            RhinoApp.WriteLine("E : " + prop.X);
            RhinoApp.WriteLine("S : " + prop.Y);
            RhinoApp.WriteLine("I : " + prop.Z);
            #endregion
            #region constraints
            constraints = new List<DRConstraint>();
            for (int i = 0; i < n; i++)
            {
                // A node is a support only when its position exactly equals an entry of S_pts;
                // with duplicate entries IndexOf gives the first, which also picks the S_type
                // stiffness.
                index = S_pts.IndexOf((Point3d)Xi[i]);
                if (index < 0) continue;

                // A support past the end of S_type takes its last stiffness.
                k = S_type[Math.Min(index, S_type.Count - 1)];

                // Zero stiffness on all three axes gives a spherical kinematic constraint; any
                // other value gives a spring anchored at the node's initial position with kx, ky,
                // kz.
                if (k.X == 0 && k.Y == 0 && k.Z == 0)
                {
                    constraints.Add(DRKinematicConstraint.CreateSphericalConstraint(0, i));
                }
                else
                {
                    constraints.Add(DRMechanicalConstraint.CreateSpringConstraint(0, i, Xi[i], k.X, k.Y, k.Z));
                }

            }
            #endregion

            solver = new DRRelax(elements, constraints);

            // Run compares Ect against this limit after each step to set stoped.
            solver.Eclim = 1e-15;
            // Ec starts afresh at each reset with the solver's initial Ect.
            this.Ec.Clear();
            this.Ec.Add(solver.Ect);

        }
        /// <summary>
        /// One solver step; flag becomes stoped when Ect is below Eclim, and that Ect is still
        /// appended to Ec.
        /// </summary>
        private void Run()
        {


            solver.Run();

            if (solver.Ect < solver.Eclim) flag = LoopFlag.stoped;
            this.Ec.Add(solver.Ect);
        }
        /// <summary>
        /// Called at each N_refresh boundary; with an empty body the boundary only ends the solve.
        /// </summary>
        private void OnRefresh()
        {
        }


        #region member variables

        public DRElement[] elements;
        public List<DRConstraint> constraints;
        /// <summary>
        /// Stays null until the first successful Init, which makes SolveInstance take the reset
        /// branch.
        /// </summary>
        public DRRelax solver = null;

        /// <summary>
        /// n is the node count set in Init; index is scratch space for the support lookup.
        /// </summary>
        public int n, index;

        private Vector3d prop;
        private Vector3d k;

        private List<Vector3d> Xi = new List<Vector3d>();
        private List<Vector3d> Xr = new List<Vector3d>();
        private List<double> Lr = new List<double>();
        private List<Vector3d> Fext = new List<Vector3d>();
        private List<Point3d> S_pts = new List<Point3d>();
        private List<Vector3d> S_type = new List<Vector3d>();

        private List<double> Ec = new List<double>();

        /// <summary>
        /// Time step passed to the beam element at creation.
        /// </summary>
        public double dt = 1.0;

        #endregion


    }
}
