/*
 * Runs a dynamic relaxation of a gridshell mesh inside Grasshopper, one batch of solver iterations
 * per solution, and reschedules itself until the run converges, reaches the iteration cap or is
 * aborted. SolveInstance reads every input only when the reset toggle flips or no solver exists
 * yet. Init then turns the mesh's H, V and diagonal polylines into beam elements and support and
 * joint constraints through ELASTICA_MULTIPLE_HVD, and builds the DRRelax solver. Later solves
 * call Run repeatedly, and every N_refresh iterations OnRefresh rebuilds the output polylines from
 * solver positions. A SolutionEnd handler and a one-shot timer expire the component to start the
 * next batch, while iteration_current, flag and solver carry the run between solves.
 */
namespace Gridshell.GHComponents
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Forms;

    using Rhino;
    using Rhino.Geometry;

    using Grasshopper.Kernel;
    using Grasshopper.Kernel.Types;
    using Grasshopper.Kernel.Data;

    using Marsupilami.DRModel;

    using Gridshell;
    using Gridshell.GSModel;
    using Gridshell.GHData;

    
    /// <summary>
    /// Keeps the solver, the element array and the loop state in instance fields, so that one
    /// relaxation spans many Grasshopper solutions of the same component.
    /// </summary>
    public class GHComponent_GSMeshRelax : GH_Component
    {
        #region Protected Attributes
        /// <summary>
        /// Iterations per batch between output refreshes, read from input 9 and rejected below 1.
        /// </summary>
        private int iteration_groupby;
        /// <summary>
        /// Iteration cap: the running loop ends once iteration_current reaches this value.
        /// </summary>
        private int iteration_max;
        #endregion

        #region protected GH attributes
        /// <summary>
        /// Reacquired on every solve and used to attach and detach the SolutionEnd handler that
        /// keeps the loop going.
        /// </summary>
        private GH_Document ghDocument;
        /// <summary>
        /// Read at reset; the mesh is read again by OnRefresh for diagonal topology and by
        /// ELASTICA_MULTIPLE_HVD for H node load lookups.
        /// </summary>
        private GHType_GSMesh ghparam_mesh;
        private GHType_GSLoadCase ghparam_loadcase;

        private Vector3d prop;
        /// <summary>
        /// Scratch holder for the stiffness of the support found at the current node; an all-zero
        /// value selects a spherical constraint instead of a spring.
        /// </summary>
        private Vector3d k;

        /// <summary>
        /// 1 takes diagonals from Xc[2] with count nD1, 2 takes them from Xc[3] with count nD2.
        /// </summary>
        private int T_type;
        /// <summary>
        /// 0 keeps no diagonal elements, 1 keeps every diagonal, and a larger value keeps every
        /// T_rate-th diagonal.
        /// </summary>
        private int T_rate;
        /// <summary>
        /// Offset distance used for excentric H-V joints when no diagonals are kept, and for
        /// placing the diagonal output points.
        /// </summary>
        private double excentricity;
        #endregion

        #region Public Attributes

        // variables
        public DRElement[] elements;
        /// <summary>
        /// Element slots follow a fixed order: H curves at 0 to nH-1, V curves at nH to nH+nV-1,
        /// kept diagonals after them. Constraint indices refer to these slots.
        /// </summary>
        public List<DRConstraint> constraints;

        // solver
        public DRRelax solver;

        // general data
        private int nH;
        /// <summary>
        /// Curve counts per family, taken from Xc in Init and read by ELASTICA_MULTIPLE_HVD to size
        /// and index the element array.
        /// </summary>
        private int nV;
        private int nD1;
        private int nD2;

        // GSMesh
        private List<List<Polyline>> Xc;
        /// <summary>
        /// Offset diagonal polylines for outputs 13 and 14, rebuilt by each OnRefresh.
        /// </summary>
        List<Polyline> res_d1;
        List<Polyline> res_d2;


        #endregion

        /// <summary>
        /// Passes the name, nickname, description, and the Gridshell tab and Relax panel where the
        /// component is listed.
        /// </summary>
        public GHComponent_GSMeshRelax()
            : base(
            "GSMesh DR",
            "GSMesh DR",
            "Dynamic Relaxation of a GSMesh",
            "Gridshell", "Relax")
        {
        }

        /// <summary>
        /// Grasshopper identifies the component type by this GUID in saved documents, so changing
        /// it detaches existing instances.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("{7a7a8170-7b31-40ef-8c30-806bfaddac8e}"); }
        }

        public override GH_Exposure Exposure
        {
            get { return GH_Exposure.primary; }
        }


        /// <summary>
        /// SolveInstance reads inputs by these indices 0 to 10, so reordering here needs matching
        /// changes there. GS_prop is indexed 0, 1 and 2 for H, V and diagonal elements, each vector
        /// holding (E,S,I); S_type pairs with S_pts by list index.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            
            pManager.AddParameter(new GHParam_GSMesh(), "GSMesh", "GSMesh", "Holds the topological information of a mesh.", GH_ParamAccess.item);
            pManager.AddParameter(new GHParam_GSLoadCase(), "GSLoadCase", "GSLoadCase", "load case", GH_ParamAccess.item);
            pManager.AddVectorParameter("elements properties (E,S,I)", "GS_prop", "Defines the material and geometric properties of the grdishell elements", GH_ParamAccess.list);
            pManager.AddNumberParameter("excentricity", "GS_ex", "Excentricty of connections", GH_ParamAccess.item, 0.0);
            pManager.AddPointParameter("supports list", "S_pts", "Defines the supporting nodes", GH_ParamAccess.list);
            pManager.AddVectorParameter("supports stiffness (kx,ky,kz)", "S_type", "Defines the stiffness of the supports. A pin support correspond to (0,0,0).", GH_ParamAccess.list);
            pManager.AddIntegerParameter("triangulation type", "T_type", "Type of triangulation to keep (1 or 2)", GH_ParamAccess.item, 1);
            pManager.AddIntegerParameter("triangulation rate", "T_rate", "Rate of triangulation to keep", GH_ParamAccess.item, 0);
            pManager.AddIntegerParameter("iteration_max", "N_max", "Total number of iterations to run", GH_ParamAccess.item);
            pManager.AddIntegerParameter("iterations_groupby", "N_refresh", "Group of iterations between output refresh", GH_ParamAccess.item);
            pManager.AddBooleanParameter("reset", "reset", "Reset the engine", GH_ParamAccess.item);

            // Only the load case and the excentricity may be left unconnected; every other input
            // must supply data for a reset to succeed.
            pManager[0].Optional = false;
            pManager[1].Optional = true;
            pManager[2].Optional = false;
            pManager[3].Optional = true;
            pManager[4].Optional = false;
            pManager[5].Optional = false;
            pManager[6].Optional = false;
            pManager[7].Optional = false;
            pManager[8].Optional = false;
            pManager[9].Optional = false;
            pManager[10].Optional = false;
        }

        /// <summary>
        /// Output indices 0 to 14 match the SetData calls at the end of SolveInstance.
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
            pManager.AddCurveParameter("Polylines", "H", "A list of polylines H/V/D1/D2", GH_ParamAccess.list);
            pManager.AddCurveParameter("Polylines", "V", "A list of polylines H/V/D1/D2", GH_ParamAccess.list);
            pManager.AddCurveParameter("Polylines", "D1", "A list of polylines H/V/D1/D2", GH_ParamAccess.list);
            pManager.AddCurveParameter("Polylines", "D2", "A list of polylines H/V/D1/D2", GH_ParamAccess.list);
        }

        /// <summary>
        /// running between batches; stoped once solver.Ect drops below Eclim; ended at reset and at
        /// the iteration cap; aborted when Escape is pressed.
        /// </summary>
        public enum LoopFlag
        {
            running,
            aborted,
            stoped,
            ended
        };

        #region Methodes spécifiques
        /// <summary>
        /// Fires after the document's solution completes, when expiring the component again is
        /// possible without re-entering the current solution.
        /// </summary>
        private void documentSolutionEnd(object sender, GH_SolutionEventArgs e)
        {
            // Unregister ourselves, we only want to schedule a single solution
            ghDocument.SolutionEnd -= documentSolutionEnd;

            // Start the Timer which will fire once the message pump is (almost) sure to be idle.
            // NOTE: It is very important to set the Interval to a reasonably small number. This component will 
            //       only get one chance to start over - if it misses that chance for any reason, iterations will stop.
            trampoline.Interval = 1;
            // Each subscription here is removed in trampolineTick, so Tick handlers never pile up
            // across batches.
            trampoline.Tick += trampolineTick;
            trampoline.Start();
        }

        /// <summary>
        /// The Windows Forms timer raises Tick on the UI thread. Stopping it makes each start fire
        /// once, and ExpireSolution(true) schedules a new solution that calls SolveInstance for the
        /// next batch.
        /// </summary>
        private void trampolineTick(object sender, EventArgs e)
        {
            trampoline.Tick -= trampolineTick;
            trampoline.Stop();

            ExpireSolution(true);
        }

        #endregion

        /// <summary>
        /// Counts Run calls since the last reset, with 1 for the Run made inside the reset branch.
        /// </summary>
        private int iteration_current = 1;
        /// <summary>
        /// loop_reset holds the latest reset input value, loop_resettoogle the value at the last
        /// accepted reset; a mismatch means the input was toggled.
        /// </summary>
        private bool loop_reset = true;
        private bool loop_resettoogle = true;
        private LoopFlag flag = LoopFlag.ended;
        /// <summary>
        /// One instance is reused for every batch; documentSolutionEnd and trampolineTick start and
        /// stop it.
        /// </summary>
        private Timer trampoline = new Timer();

        private List<Vector3d> GS_prop = new List<Vector3d>();
        private List<Point3d> S_pts = new List<Point3d>();
        private List<Vector3d> S_type = new List<Vector3d>();
        /// <summary>
        /// History of solver.Ect: the value after Init, then one entry per Run, sent whole to
        /// output 7.
        /// </summary>
        private List<double> Ec = new List<double>();

        /// <summary>
        /// H and V polylines at the current solver positions, rebuilt by OnRefresh; its diagonal
        /// offset reads nodes from them by row and column.
        /// </summary>
        private List<Polyline> polylines_H = new List<Polyline>();
        private List<Polyline> polylines_V = new List<Polyline>();
        private List<Polyline> polylines_D1 = new List<Polyline>();
        private List<Polyline> polylines_D2 = new List<Polyline>();

        #region Solver methods
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            

            // Reacquired each solve so the SolutionEnd subscriptions below target the current
            // document.
            ghDocument = OnPingDocument();

            // The reset input is read first on every solve; without it nothing else runs, outputs
            // included.
            if (!DA.GetData(10, ref loop_reset)) { return; }



            // Any toggle of the reset input, true to false or false to true, restarts the run from
            // scratch, and so does the first solve of a component that has no solver yet. Only
            // this branch re-reads the other inputs, so later input changes are ignored until the
            // next toggle. A reset whose inputs fail to read stops the current run and is tried
            // again on the next solve.
            if(loop_reset != loop_resettoogle || solver == null)
            {
                // Clears the previous inputs and restores the excentricity default, so values from
                // the previous run are not reused when an optional input is empty.
                iteration_current = 1;
                flag = LoopFlag.ended;

                ghparam_mesh = null;
                ghparam_loadcase = null;
                GS_prop.Clear();
                excentricity = 0.0;
                S_pts.Clear();
                S_type.Clear();

                if (!DA.GetData(0, ref ghparam_mesh)) { return; }
                // A missing load case is allowed; null later gives zero node loads on every
                // element.
                if (!DA.GetData(1, ref ghparam_loadcase)) { ghparam_loadcase = null; }
                if (!DA.GetDataList(2, GS_prop)) { return; }
                // The return value is ignored, so excentricity keeps 0.0 when input 3 has no data.
                DA.GetData(3, ref excentricity);
                if (!DA.GetDataList(4, S_pts)) { return; }
                if (!DA.GetDataList(5, S_type)) { return; }
                if (!DA.GetData(6, ref T_type)) { return; }
                if ((T_type != 1) && (T_type != 2)) 
                { 
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "type must be equal to 1 or 2"); 
                    return; }
                if (!DA.GetData(7, ref T_rate)) { return; }
                if (!DA.GetData(8, ref iteration_max)) { return; }
                if (!DA.GetData(9, ref iteration_groupby)) { return; }
                if (iteration_groupby < 1)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "N_refresh must be at least 1");
                    return;
                }
                // Storing the toggle value marks this reset as handled; the branch is entered
                // again only when the reset input flips.
                loop_resettoogle = loop_reset;
                flag = LoopFlag.running;


                // Init must come before the subscription and Run, since Run and the output section
                // read the solver it creates.
                Init();

                // Schedules the next solve for when this one ends; the Run below counts as
                // iteration 1.
                ghDocument.SolutionEnd += documentSolutionEnd;

                Run();
            }

            else if (flag == LoopFlag.running)
            {
                // documentSolutionEnd removes itself after firing, so every continuing solve
                // registers it again; the stop, cap and abort branches remove it so no further
                // solve is scheduled.
                ghDocument.SolutionEnd += documentSolutionEnd;

                while (flag == LoopFlag.running)
                {
                    // Example: with N_refresh 10 after a reset, the first batch runs iterations 2
                    // to 10 and refreshes at 10, and the next batch runs 11 to 20.
                    iteration_current++;

                    Run();

                    // Run sets stoped once solver.Ect falls under solver.Eclim, which ends the run
                    // as converged.
                    if (flag == LoopFlag.stoped)
                    {
                        ghDocument.SolutionEnd -= documentSolutionEnd;
                        break;
                    }

                    // The loop starts at iteration 1 and steps by one, so an iteration_max of 1 or
                    // less ends the run at its first continuing iteration.
                    if (iteration_current >= iteration_max)
                    {
                        ghDocument.SolutionEnd -= documentSolutionEnd;
                        flag = LoopFlag.ended;
                        break;
                    }

                    // Checked once per iteration, so a long batch can be aborted from the
                    // keyboard.
                    if (GH_Document.IsEscapeKeyDown())
                    {
                        ghDocument.SolutionEnd -= documentSolutionEnd;
                        flag = LoopFlag.aborted;
                        break;
                    }

                    // iteration_groupby, at least 1, refreshes the polylines and yields back to
                    // Grasshopper every N iterations.
                    if (iteration_current % iteration_groupby == 0)
                    {
                        // Leaving the loop with flag still running returns control to Grasshopper;
                        // the handler registered above then starts the next batch.
                        OnRefresh();
                        break;
                    }

                }
                // A run that ended between two refreshes shows its last state.
                if (flag != LoopFlag.running) { OnRefresh(); }
            }


            // Shows the loop state on the component as a remark.
            AddRuntimeMessage(GH_RuntimeMessageLevel.Remark, flag.ToString());

            // Outputs are read from the solver on every pass that gets here, so it exists.
            DA.SetDataList(0, solver.Info());
            // Each tree comes from the solver's current state, at indices matching
            // RegisterOutputParams.
            DA.SetDataTree(1, solver.GHTree_Xi());
            DA.SetDataTree(2, solver.GHTree_Xt());
            DA.SetDataTree(3, solver.GHTree_Vt());
            DA.SetDataTree(4, solver.GHTree_LMt());
            DA.SetDataTree(5, solver.GHTree_Rt());
            DA.SetDataTree(6, solver.GHTree_Fext());
            DA.SetDataList(7, Ec);
            DA.SetDataTree(8, solver.GHTree_N());
            DA.SetDataTree(9, solver.GHTree_T());
            DA.SetDataTree(10, solver.GHTree_M());
            DA.SetDataList(11, polylines_H);
            DA.SetDataList(12, polylines_V);
            // The diagonal outputs come from the last OnRefresh.
            DA.SetDataList(13, res_d1);
            DA.SetDataList(14, res_d2);

        }

        /// <summary>
        /// Sets the curve counts before ELASTICA_MULTIPLE_HVD, which sizes the element array from
        /// them, and passes 1.0 as its dt. It then creates the solver and seeds Ec with the
        /// starting Ect.
        /// </summary>
        private void Init()
        {
            Xc = ghparam_mesh.Value.GetXc();
            GSLoadCase loadcase = null;
            if (ghparam_loadcase != null) { loadcase = ghparam_loadcase.Value; }
            
            nH = Xc[0].Count;
            nV = Xc[1].Count;
            nD1 = Xc[2].Count;
            nD2 = Xc[3].Count;

            ELASTICA_MULTIPLE_HVD(Xc, loadcase, out elements, out constraints, 1.0);

            solver = new DRRelax(elements, constraints);
            // Run marks the run stoped once Ect drops below this threshold.
            solver.Eclim = 0.000000000000001;
            Ec.Clear();
            Ec.Add(solver.Ect);
        }

        /// <summary>
        /// One iteration: a single solver step, a convergence test, and one new Ec entry.
        /// </summary>
        private void Run()
        {
            
            solver.Run();

            if (solver.Ect < solver.Eclim) { flag = LoopFlag.stoped; }

            Ec.Add(solver.Ect);
        }

        /// <summary>
        /// Element rows 0 to nH-1 of solver.Xt become H polylines and rows nH onward become V
        /// polylines. Each diagonal node whose isINT() is true is then rebuilt from its two slave
        /// nodes: tangents of degree-3 curves through the H and V polylines give a normal, and the
        /// point is set excentricity below the V node along it.
        /// </summary>
        private void OnRefresh()
        {
            polylines_H = new List<Polyline>(nH);
            polylines_V = new List<Polyline>(nV);
            
            for (int i = 0; i < nH; i++)
            {
                List<Point3d> pts = new List<Point3d>();
                // solver.Xt[i] holds the current node positions of element i as vectors.
                foreach (Vector3d v in solver.Xt[i])
                {
                    pts.Add(new Point3d(v));
                }
                polylines_H.Add(new Polyline(pts));
            }
            
            for (int i = 0; i < nV; i++)
            {
                List<Point3d> pts = new List<Point3d>();
                foreach (Vector3d v in solver.Xt[nH + i])
                {
                    pts.Add(new Point3d(v));
                }
                polylines_V.Add(new Polyline(pts));
            }


            // Diagonals come from mesh topology rather than from diagonal elements, so this output
            // is built even with T_rate 0.
            List<GSPolyline> res_d1_gspts = ghparam_mesh.Value.GetGSPolylines("D1");
            List<GSPolyline> res_d2_gspts = ghparam_mesh.Value.GetGSPolylines("D2");
            res_d1 = new List<Polyline>(polylines_D1.Count);
            res_d2 = new List<Polyline>(polylines_D2.Count);

            List<Curve> crv_h = new List<Curve>(polylines_H.Count);
            List<Curve> crv_v = new List<Curve>(polylines_V.Count);

            List<Line> lines_HV = new List<Line>();
            List<Line> lines_VD = new List<Line>();


            for (int i = 0; i < res_d1_gspts.Count; i++)
            {
                Polyline pl = new Polyline(res_d1_gspts[i].Count);
                for (int j = 0; j < res_d1_gspts[i].Count; j++)
                {
                    if(res_d1_gspts[i][j].isINT())
                    {
                        // Num values are 1-based, so subtracting 1 gives the row of the polyline
                        // and the node index in it. Slave node 0 is looked up in the H polylines
                        // and slave node 1 in the V polylines.
                        int v1_row = res_d1_gspts[i][j].MasterNode.SlaveNodes[0].GSPolyline.Num - 1;
                        int v1_col = res_d1_gspts[i][j].MasterNode.SlaveNodes[0].Num - 1;
                        int v2_row = res_d1_gspts[i][j].MasterNode.SlaveNodes[1].GSPolyline.Num - 1;
                        int v2_col = res_d1_gspts[i][j].MasterNode.SlaveNodes[1].Num - 1;
               
                        double t_h;
                        // The interpolated curve gives a smooth tangent at the node instead of a
                        // segment direction.
                        Curve crv_H = Curve.CreateInterpolatedCurve(polylines_H[v1_row], 3);
                        crv_H.ClosestPoint(polylines_H[v1_row][v1_col], out t_h);
                        Vector3d tangent_H = crv_H.TangentAt(t_h);
                        crv_h.Add(crv_H);

                        double t_v;
                        Curve crv_V = Curve.CreateInterpolatedCurve(polylines_V[v2_row], 3);
                        crv_V.ClosestPoint(polylines_V[v2_row][v2_col], out t_v);
                        Vector3d tangent_V = crv_V.TangentAt(t_v);
                        crv_v.Add(crv_V);

                        // The normal's side follows the order H cross V; swapping the operands
                        // flips the side of the offset.
                        Vector3d normal = Vector3d.CrossProduct(tangent_H, tangent_V);
                        // Unitizing makes the offset length equal excentricity. Example:
                        // excentricity 0.05 with normal (0,0,1) moves a V node at (x,y,z) to
                        // (x,y,z-0.05).
                        normal.Unitize();
                        Point3d vp = polylines_V[v2_row][v2_col] - excentricity * normal;

                        pl.Add(vp);

                    }
                }
                res_d1.Add(pl);
            }


            // Same construction as for D1, but also records a line from each H node to its V node
            // and from the V node to the offset point.
            for (int i = 0; i < res_d2_gspts.Count; i++)
            {
                Polyline pl = new Polyline(res_d2_gspts[i].Count - 2);
                for (int j = 0; j < res_d2_gspts[i].Count; j++)
                {
                    if (res_d2_gspts[i][j].isINT())
                    {
                        int v1_row = res_d2_gspts[i][j].MasterNode.SlaveNodes[0].GSPolyline.Num - 1;
                        int v1_col = res_d2_gspts[i][j].MasterNode.SlaveNodes[0].Num - 1;
                        int v2_row = res_d2_gspts[i][j].MasterNode.SlaveNodes[1].GSPolyline.Num - 1;
                        int v2_col = res_d2_gspts[i][j].MasterNode.SlaveNodes[1].Num - 1;

                        double t_h;
                        Curve crv_H = Curve.CreateInterpolatedCurve(polylines_H[v1_row], 3);
                        crv_H.ClosestPoint(polylines_H[v1_row][v1_col], out t_h);
                        Vector3d tangent_H = crv_H.TangentAt(t_h);
                        crv_h.Add(crv_H);
                    
                        double t_v;
                        Curve crv_V = Curve.CreateInterpolatedCurve(polylines_V[v2_row], 3);
                        crv_V.ClosestPoint(polylines_V[v2_row][v2_col], out t_v);
                        Vector3d tangent_V = crv_V.TangentAt(t_v);
                        crv_v.Add(crv_V);

                        Vector3d normal = Vector3d.CrossProduct(tangent_H, tangent_V);
                        normal.Unitize();
                        Point3d vp = polylines_V[v2_row][v2_col] - excentricity * normal;
                        pl.Add(vp);

                        lines_HV.Add(new Line(polylines_H[v1_row][v1_col], polylines_V[v2_row][v2_col]));
                        lines_VD.Add(new Line(polylines_V[v2_row][v2_col], vp));

                    }



                }

                res_d2.Add(pl);
            }

        }

        /// <summary>
        /// Each H, V and kept diagonal polyline becomes a simple beam element with node positions
        /// X, rest lengths L measured on the input geometry, and node loads F. H elements take
        /// GS_prop[0], V elements GS_prop[1] and diagonals GS_prop[2]. Support constraints attach
        /// where a node equals a support point, then link constraints join nodes that coincide
        /// within 0.001 between V curves and H or diagonal curves.
        /// </summary>
        public void ELASTICA_MULTIPLE_HVD(
            List<List<Polyline>> Xc, 
            GSLoadCase loadcase,
            out DRElement[] elements, 
            out List < DRConstraint > constraints, 
            double dt)
        {
            List<Polyline> elastica_h = Xc[0];
            List<Polyline> elastica_v = Xc[1];
            List<Polyline> elastica_d = new List<Polyline>();
            int nd;
            bool load_boolean;
            int e;
            bool hole_triangulation;

            if (T_type == 1) 
            {
                nd = this.nD1;
                elastica_d = Xc[2];
            }
            else 
            { 
                nd = this.nD2;
                elastica_d = Xc[3];
            }

            // Only H elements read the load case; V and diagonal elements always get zero loads.
            if (loadcase == null) { load_boolean = false; } else { load_boolean = true; }

            // Example for the default case: nd 10 with T_rate 4 keeps diagonals 0, 4 and 8, so
            // (10+3)/4 = 3 diagonal slots.
            switch (T_rate)
            {
                case 0:
                    // No diagonal elements: only H and V slots, and joints are built in the branch
                    // that can use the excentricity.
                    e = this.nH + this.nV;
                    hole_triangulation = true;
                    break;

                case 1:
                    hole_triangulation = false;
                    e = this.nH + this.nV + nd;
                    break;

                default:
                    hole_triangulation = false;
                    // Reserves one diagonal slot per diagonal hit by stepping 0, T_rate, 2*T_rate
                    // and so on below nd, that is nd / T_rate rounded up.
                    e = this.nH + this.nV + (nd + T_rate - 1) / T_rate;
                    break;
            }

            elements = new DRElement[e];
            constraints = new List<DRConstraint>();

            int num, j, k;
            Polyline elastica;

            for (num = 0; num < nH; num++)
            {
                elastica = elastica_h[num];

                int n = elastica.Count;

                Vector3d[] X = new Vector3d[n];
                // A polyline of n nodes has n-1 segments, so L holds one rest length per segment.
                double[] L = new double[n - 1];
                Vector3d[] F = new Vector3d[n];

                for (j = 0; j < n; j++) { X[j] = new Vector3d(elastica[j]); }

                for (j = 0; j < n - 1; j++) { L[j] = elastica[j].DistanceTo(elastica[j + 1]); }

                if (load_boolean)
                {
                    // Node loads are looked up by each node's Row and Column in the load case
                    // grid, through the H polyline node at the same position.
                    List<GSPolyline> GSPColumns = ghparam_mesh.Value.GetGSPolylines("H");

                    for (j = 0; j < n; j++)
                    {
                        Vector3d? mb_nodeload = loadcase.NodeLoads[GSPColumns[num][j].Row, GSPColumns[num][j].Column];
                        // A null entry means no load at that node and gives a zero vector.
                        if (mb_nodeload != null) { F[j] = (Vector3d)mb_nodeload; }
                        else { F[j] = new Vector3d(0.0, 0.0, 0.0); }
                    }

                }
                else
                {
                    for (j = 0; j < n; j++) { F[j] = new Vector3d(0.0, 0.0, 0.0); }
                }


                elements[num] = DRBeamElement.CreateSimpleBeamElement(num, X, L, F, dt);
                elements[num].E = GS_prop[0][0];
                elements[num].S = GS_prop[0][1];
                elements[num].I = GS_prop[0][2];

                for (j = 0; j < n; j++)
                {
                    // IndexOf compares points exactly, so a support point must match a node
                    // coordinate exactly; the first match picks the stiffness at the same index in
                    // S_type.
                    k = S_pts.IndexOf(elastica[j]);
                    if (k >= 0)
                    {
                        this.k = S_type[k];
                        // All-zero stiffness gives a spherical kinematic constraint; anything else
                        // gives a spring anchored at the node's initial position with kx, ky and
                        // kz per axis.
                        if (this.k.X == 0.0 && this.k.Y == 0.0 && this.k.Z == 0.0)
                        {
                            constraints.Add(DRKinematicConstraint.CreateSphericalConstraint(num, j));
                        }
                        else
                        {
                            constraints.Add(DRMechanicalConstraint.CreateSpringConstraint(num, j, X[j], this.k.X, this.k.Y, this.k.Z));
                        }
                    }
                }
            }



            for (num = 0; num < nV; num++)
            {
                elastica = elastica_v[num];

                int n = elastica.Count;

                Vector3d[] X = new Vector3d[n];
                double[] L = new double[n - 1];
                Vector3d[] F = new Vector3d[n];

                for (j = 0; j < n; j++) { X[j] = new Vector3d(elastica[j]); }

                for (j = 0; j < n; j++) { F[j] = new Vector3d(0.0, 0.0, 0.0); }

                for (j = 0; j < n - 1; j++) { L[j] = elastica[j].DistanceTo(elastica[j + 1]); }

                // V elements sit after the nH H slots.
                int idx = this.nH + num;

                elements[idx] = DRBeamElement.CreateSimpleBeamElement(idx, X, L, F, dt);
                elements[idx].E = GS_prop[1][0];
                elements[idx].S = GS_prop[1][1];
                elements[idx].I = GS_prop[1][2];

                for (j = 0; j < n; j++)
                {
                    k = S_pts.IndexOf(elastica[j]);
                    if (k >= 0)
                    {
                        this.k = S_type[k];
                        if (this.k.X == 0.0 && this.k.Y == 0.0 && this.k.Z == 0.0) { constraints.Add(DRKinematicConstraint.CreateSphericalConstraint(idx, j)); }
                        else { constraints.Add(DRMechanicalConstraint.CreateSpringConstraint(idx, j, X[j], this.k.X, this.k.Y, this.k.Z)); }
                    }
                }
            }

            if (!hole_triangulation)
            {
                // Diagonals are sampled every T_rate-th curve, so diagonal num lands in element
                // slot nH + nV + num / T_rate. Example: nd = 10 and T_rate = 3 take diagonals 0,
                // 3, 6 and 9 into slots nH+nV+0 to nH+nV+3, the 4 slots the array was sized to.
                for (num = 0; num < nd; num += T_rate)
                {

                    elastica = elastica_d[num];

                    int n = elastica.Count;
                    Vector3d[] X = new Vector3d[n];
                    double[] L = new double[n - 1];
                    Vector3d[] F = new Vector3d[n];

                    for (j = 0; j < n; j++) { X[j] = new Vector3d(elastica[j]); }

                    for (j = 0; j < n; j++) { F[j] = new Vector3d(0.0, 0.0, 0.0); }

                    for (j = 0; j < n - 1; j++) { L[j] = elastica[j].DistanceTo(elastica[j + 1]); }

                    int idx = this.nH + this.nV + (num / T_rate);

                    elements[idx] = DRBeamElement.CreateSimpleBeamElement(idx, X, L, F, dt);

                    elements[idx].E = GS_prop[2][0];
                    elements[idx].S = GS_prop[2][1];
                    elements[idx].I = GS_prop[2][2];

                    for (j = 0; j < n; j++)
                    {
                        k = S_pts.IndexOf(elastica[j]);
                        if (k >= 0)
                        {
                            this.k = S_type[k];
                            if (this.k.X == 0.0 && this.k.Y == 0.0 && this.k.Z == 0.0)
                            {
                                constraints.Add(DRKinematicConstraint.CreateSphericalConstraint(idx, j));
                            }
                            else
                            {
                                constraints.Add(DRMechanicalConstraint.CreateSpringConstraint(idx, j, X[j], this.k.X, this.k.Y, this.k.Z));
                            }
                        }
                    }

                }
            }


            Polyline el_v;
            Polyline el_h, el_d;
            bool to_join;
            bool to_join_hole;
            int[] idx_h;
            int[] idx_v;
            int[] idx_d;
            int j_count;
            int k_count;
            int d_count;
            to_join = false;
            to_join_hole = false;
            idx_h = new int[2];
            idx_v = new int[2];
            idx_d = new int[2];

            // Visits every node of every V curve and looks for coincident nodes on H curves and
            // kept diagonals. Nodes shared only by an H curve and a diagonal are not visited, so
            // they get no joint here.
            for (j = 0; j < nV; j++)
            {
                el_v = elastica_v[j];
                for (j_count = el_v.Count, k = 0; k < j_count; k++)
                {
                    // The flags are cleared for each V node; idx_h and idx_d keep older values but
                    // are read only when their flag is set.
                    to_join = false;
                    to_join_hole = false;
                    for (d_count = 0; d_count < nH; d_count++)
                    {
                        el_h = elastica_h[d_count];
                        for (num = el_h.Count, k_count = 0; k_count < num; k_count++)
                        {
                            // The break ends the scan of the current H curve only, so later H
                            // curves are still searched and a later match overwrites idx_h.
                            if ((el_v[k]).DistanceTo(el_h[k_count]) < 0.001)
                            {
                                idx_h = new int[2] { d_count, k_count };
                                idx_v = new int[2] { j, k };
                                to_join = true;
                                break;
                            }
                        }
                    }
                    if (!hole_triangulation)
                    {
                        // Uses the same stride as element creation, so d_count / T_rate gives the
                        // diagonal's slot offset after nH+nV.
                        for (d_count = 0; d_count < nd; d_count += T_rate)
                        {
                            el_d = elastica_d[d_count];
                            for (num = el_d.Count, k_count = 0; k_count < num; k_count++)
                            {
                                if ((el_v[k]).DistanceTo(el_d[k_count]) < 0.001)
                                {
                                    idx_v = new int[2] { j, k };
                                    idx_d = new int[2] { d_count / T_rate, k_count };
                                    to_join_hole = true;
                                    break;
                                }
                            }
                        }
                    }
                    // Without diagonals, a positive excentricity gives an excentric single joint
                    // at that offset between the H and V nodes; otherwise both nodes are tied by a
                    // multiple joint.
                    if (hole_triangulation)
                    {
                        if (to_join)
                        {
                            if (this.excentricity > 0.0)
                            {
                                constraints.Add(DRLinkConstraint.CreateExcentricSingleJointConstraint(idx_h[0], idx_h[1], this.nH + idx_v[0], idx_v[1], this.excentricity));
                            }
                            else { constraints.Add(DRLinkConstraint.CreateMultipleJointConstraint(new int[2] { idx_h[0], this.nH + idx_v[0] }, new int[2] { idx_h[1], idx_v[1] })); }
                        }
                    }
                    else
                    {
                        if (to_join)
                        {
                            // A node on H, V and a diagonal gets one joint tying all three
                            // elements together.
                            if (to_join_hole)
                            {
                                constraints.Add(DRLinkConstraint.CreateMultipleJointConstraint(new int[3]
		                        {
			                        idx_h[0],
			                        this.nH + idx_v[0],
			                        this.nH + this.nV + idx_d[0]
		                        }, new int[3]
                                {
			                        idx_h[1],
			                        idx_v[1],
			                        idx_d[1]
		                        }));
                            }
                        }

                        // A node on H and V but no kept diagonal gets a two-element joint.
                        if (to_join && !to_join_hole)
                        {
                            constraints.Add(DRLinkConstraint.CreateMultipleJointConstraint(new int[2] { idx_h[0], this.nH + idx_v[0] }, new int[2] { idx_h[1], idx_v[1] }));
                        }

                        if (!to_join)
                        {
                            // A V node that meets a kept diagonal but no H curve is tied to that
                            // diagonal alone.
                            if (to_join_hole) { constraints.Add(DRLinkConstraint.CreateMultipleJointConstraint(new int[2] { this.nH + idx_v[0], this.nH + this.nV + idx_d[0] }, new int[2] { idx_v[1], idx_d[1] })); }
                        }
                    }
                }
            }
        }
        #endregion
    }
}
