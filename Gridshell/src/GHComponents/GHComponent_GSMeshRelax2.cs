/*
 * Runs a dynamic-relaxation solve of a gridshell inside Grasshopper and spreads its iterations
 * over many document solutions, so outputs update between batches. When the reset input changes,
 * or no solver exists yet, SolveInstance reads every input, Init turns the mesh's H, V and every
 * second D1 polyline into beam elements with end and joint constraints through
 * ELASTICA_MULTIPLE_HVD, and one iteration runs. SolveInstance then subscribes to the document's
 * SolutionEnd event. documentSolutionEnd starts a one-millisecond timer, and its tick expires the
 * component, so the next SolveInstance runs up to N_refresh more iterations and subscribes again.
 * OnRefresh rebuilds the output polylines from the solver's positions. The fields
 * iteration_current, flag, Ec and the polyline lists carry the run's state from one solve to the
 * next.
 */
using System;
using System.Collections.Generic;

using Grasshopper.Kernel;
using Rhino.Geometry;

using Gridshell.GHData;
using Gridshell.GSModel;

using System.Linq;
using Grasshopper.Kernel.Data;
using System.Windows.Forms;
using Marsupilami.DRModel;




namespace Gridshell.GHComponents
{
    /// <summary>
    /// Gridshell.GHComponents.GHComponent_GSMeshRelax2: Grasshopper mesh relaxation solver
    /// </summary>
    public class GHComponent_GSMeshRelax2 : GH_Component
    {
        // input params
        int iteration_groupby;
        /// <summary>
        /// Read only on the reset branch; each later continuing solve compares iteration_current
        /// against it to end the run.
        /// </summary>
        int iteration_max;
        /// <summary>
        /// Refreshed on every solve with OnPingDocument, so the SolutionEnd handler is always
        /// attached to and detached from the owning document.
        /// </summary>
        GH_Document ghDocument;

        /// <summary>
        /// Kept from the last successful reset: Init, OnRefresh and the GSMesh output all read this
        /// same wrapper.
        /// </summary>
        GHType_GSMesh ghparam_mesh;
        GHType_GSLoadCase ghparam_loadcase;
        /// <summary>
        /// Stiffnesses passed to the spring constraints that ELASTICA_MULTIPLE_HV builds at
        /// polyline ends.
        /// </summary>
        double kx;
        double ky;
        double kz;
        
        /// <summary>
        /// the array of DR elements
        /// </summary>
        public DRElement[] elements;
        /// <summary>
        /// the list of mechanical constraints
        /// </summary>
        public List<DRConstraint> constraints;
        /// <summary>
        /// the solver
        /// </summary>
        public DRRelax solver;

        #region private fields

        /// <summary>
        /// Starts at 1 because the reset branch counts its single Run as the first iteration; the
        /// continuing branch increments it before each further Run.
        /// </summary>
        int iteration_current = 1;

        /// <summary>
        /// The reset is triggered by a change of value, not by true: SolveInstance compares this
        /// input with loop_resettoogle and only then copies it across. Both start true, so on the
        /// very first solve it is the missing solver that triggers the build, and any later flip of
        /// the boolean, either way, restarts the run.
        /// </summary>
        bool loop_reset = true;
        bool loop_resettoogle = true;
        /// <summary>
        /// running keeps the timer loop alive. stoped is set by Run when the solver's Ect drops
        /// below Eclim, ended when iteration_max is reached, and aborted when Escape is held. Any
        /// value other than running makes later solves only repeat the outputs.
        /// </summary>
        LoopFlag flag = LoopFlag.ended;

        /// <summary>
        /// The Tick handler is added and removed on every cycle, so at most one subscription is
        /// live at a time and the timer fires once per cycle.
        /// </summary>
        Timer trampoline = new Timer();

        /// <summary>
        /// Holds one Ect value per Run plus the initial value stored by Init. Example: a run of 25
        /// iterations leaves 26 entries.
        /// </summary>
        System.Collections.Generic.List<double> Ec = new System.Collections.Generic.List<double>();

        /// <summary>
        /// Polyline counts per family, set in Init before the element builder reads them. They fix
        /// the element layout: H elements take indices 0 to nH-1 and V elements the next nV
        /// indices.
        /// </summary>
        int nH;
        int nV;
        int nD1;
        int nD2;

        /// <summary>
        /// Replaced with new lists by each OnRefresh, so the lists already handed to the outputs
        /// are not changed later.
        /// </summary>
        System.Collections.Generic.List<Polyline> polylines_H = new System.Collections.Generic.List<Polyline>();
        System.Collections.Generic.List<Polyline> polylines_V = new System.Collections.Generic.List<Polyline>();
        /// <summary>
        /// Set in Init to the mesh's input diagonals; OnRefresh only uses their counts as initial
        /// capacities.
        /// </summary>
        System.Collections.Generic.List<Polyline> polylines_D1 = new System.Collections.Generic.List<Polyline>();
        System.Collections.Generic.List<Polyline> polylines_D2 = new System.Collections.Generic.List<Polyline>();

        /// <summary>
        /// Null until the first OnRefresh; then they hold the D1 and D2 polylines rebuilt with
        /// intersection nodes taken from the relaxed H/V geometry.
        /// </summary>
        System.Collections.Generic.List<Polyline> res_d1;
        System.Collections.Generic.List<Polyline> res_d2;

        public enum LoopFlag { running, aborted, stoped, ended };

        #endregion

        #region methods

        /// <summary>
        /// Runs once per subscription because it removes itself first. It schedules the next solve
        /// through the timer, so the new solution starts after the current one has fully ended
        /// rather than from inside its end event.
        /// </summary>
        private void documentSolutionEnd(object sender, GH_SolutionEventArgs e)
        {
            ghDocument.SolutionEnd -= documentSolutionEnd;
            // The Windows Forms timer raises Tick from the UI message loop, so a 1 ms interval
            // just means "as soon as the UI is idle".
            trampoline.Interval = 1;
            trampoline.Tick += trampolineTick;
            trampoline.Start();
        }

        /// <summary>
        /// Detaches and stops before expiring, so one SolutionEnd yields exactly one new solve.
        /// ExpireSolution(true) marks the component expired and asks the document to recompute it,
        /// which calls SolveInstance again.
        /// </summary>
        void trampolineTick(object sender, EventArgs e)
        {
            trampoline.Tick -= trampolineTick;
            trampoline.Stop();
            ExpireSolution(true);
        }

        #endregion

        /// <summary>
        /// Initializes a new instance of the GHComponent_GSMeshRelax2 class.
        /// </summary>
        public GHComponent_GSMeshRelax2()
            : base("GSMesh - relax 2", "GSMesh - relax 2",
                "GSMesh Relax 2",
                "Gridshell", "Relax")
        {
        }

        /// <summary>
        /// Gets the unique ID for this component.
        /// </summary>
        public override Guid ComponentGuid
        {
            // Grasshopper identifies the component in saved definitions by this value, so it must
            // stay fixed.
            get { return new Guid("{029c7bac-ca24-4bae-a00d-f00bee2fe686}"); }
        }

        /// <summary>
        /// Gets the exposure of this component.
        /// </summary>
        public override GH_Exposure Exposure
        {
            get { return GH_Exposure.primary; }
        }

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            // The order of these registrations fixes the indices 0 to 7 that SolveInstance passes
            // to DA.GetData; reordering them would read wrong inputs.
            pManager.AddParameter(new GHParam_GSMesh(), "GSMesh", "GSMesh", "Holds the topological information of a mesh.", GH_ParamAccess.item);
            pManager.AddParameter(new GHParam_GSLoadCase(), "GSLoadCase", "GSLoadCase", "Load case", GH_ParamAccess.item);           
            // kx, ky and kz default to 100 when nothing is connected.
            pManager.AddNumberParameter("kx", "kx", "bearing spring", GH_ParamAccess.item,1e+2);
            pManager.AddNumberParameter("ky", "ky", "bearing spring", GH_ParamAccess.item,1e+2);
            pManager.AddNumberParameter("kz", "kz", "bearing spring", GH_ParamAccess.item,1e+2);
            pManager.AddIntegerParameter("iteration_max", "N_max", "total number of iterations to run", GH_ParamAccess.item);
            pManager.AddIntegerParameter("iterations_groupby", "N_refresh", "group of iterations between output refresh", GH_ParamAccess.item);
            pManager.AddBooleanParameter("reset", "reset", "reset the engine", GH_ParamAccess.item);
            
            // No input is optional, so Grasshopper will not call SolveInstance unless every input
            // has data.
            pManager[0].Optional = false;
            pManager[1].Optional = false;
            pManager[2].Optional = false;
            pManager[3].Optional = false;
            pManager[4].Optional = false;
            pManager[5].Optional = false;
            pManager[6].Optional = false;
            pManager[7].Optional = false;
        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            // Registration order fixes output indices 0 to 15, which must match the DA.SetData
            // calls at the end of SolveInstance.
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
            // Output 11 passes back the GSMesh wrapper read at the last reset.
            pManager.AddParameter(new GHParam_GSMesh());
            pManager.AddCurveParameter("Polylines", "H", "A list of polylines H/V/D1/D2", GH_ParamAccess.list);
            pManager.AddCurveParameter("Polylines", "V", "A list of polylines H/V/D1/D2", GH_ParamAccess.list);
            pManager.AddCurveParameter("Polylines", "D1", "A list of polylines H/V/D1/D2", GH_ParamAccess.list);
            pManager.AddCurveParameter("Polylines", "D2", "A list of polylines H/V/D1/D2", GH_ParamAccess.list);
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">The DA object is used to retrieve from inputs and store in outputs.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Rhino.RhinoApp.WriteLine("POUET");
            // Looked up on every solve, because the SolutionEnd handler must be attached to the
            // document that is solving now.
            ghDocument = OnPingDocument();
            // Without a reset value the solve returns before setting any output.
            if (!DA.GetData(7, ref loop_reset))
                return;
            // Reset branch, also taken by a component that has no solver yet: rebuild the model
            // and do one iteration, then hook SolutionEnd so that the loop continues in later
            // solutions. A reset whose inputs fail to read stops the current run and is tried
            // again on the next solve.
            if (loop_reset != loop_resettoogle || solver == null)
            {
                // Counter and flag are reset before the inputs are read. A missing input then
                // leaves the component ended and rebuilds nothing until the reset branch succeeds.
                iteration_current = 1;
                flag = LoopFlag.ended;
                if (!DA.GetData(0, ref ghparam_mesh))
                    return;
                if (!DA.GetData(1, ref ghparam_loadcase))
                    return;
                if (!DA.GetData(2, ref kx))
                    return;
                if (!DA.GetData(3, ref ky))
                    return;
                if (!DA.GetData(4, ref kz))
                    return;
                if (!DA.GetData(5, ref iteration_max))
                    return;
                if (!DA.GetData(6, ref iteration_groupby))
                    return;
                // Checked here because the continuing branch takes iteration_current modulo
                // iteration_groupby, and zero would divide by zero.
                if (iteration_groupby < 1)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "N_refresh must be at least 1");
                    return;
                }
                // Recording the toggle only after every input was read means a failed reset keeps
                // loop_reset and loop_resettoogle different, so the next solve takes this branch
                // again.
                loop_resettoogle = loop_reset;
                flag = LoopFlag.running;
                // Init must run before the handler is attached and before Run, since Run and every
                // output call read the solver it creates.
                Init();
                ghDocument.SolutionEnd += documentSolutionEnd;
                Run();
            }
            else if (flag == LoopFlag.running)
            {
                // Attached again because documentSolutionEnd detached itself when it started this
                // solve. Each exit below except a refresh detaches it, so only a refresh leads to
                // another timer-driven solve.
                ghDocument.SolutionEnd += documentSolutionEnd;
                // One solve runs a whole batch. Example with N_max 25 and N_refresh 10: the reset
                // solve runs iteration 1, the next solves run 2 to 10 and 11 to 20 and refresh,
                // and the last runs 21 to 25 and ends, 25 Runs in all.
                while (flag == LoopFlag.running)
                {
                    iteration_current++;
                    Run();
                    // Convergence is checked before the iteration limit, so a run that converges
                    // on its last allowed iteration reports stoped rather than ended.
                    if (flag == LoopFlag.stoped)
                    {
                        ghDocument.SolutionEnd -= documentSolutionEnd;
                        break;
                    }
                    // The count is incremented before each Run, so the last run is iteration
                    // iteration_max, or the first continuing one when iteration_max is 1 or less.
                    if (iteration_current >= iteration_max)
                    {
                        ghDocument.SolutionEnd -= documentSolutionEnd;
                        flag = LoopFlag.ended;
                        break;
                    }
                    // Checked once per iteration, so holding Escape during a batch aborts it after
                    // the current Run.
                    if (GH_Document.IsEscapeKeyDown())
                    {
                        ghDocument.SolutionEnd -= documentSolutionEnd;
                        flag = LoopFlag.aborted;
                        break;
                    }
                    // A refresh ends the batch but leaves the SolutionEnd handler attached, so the
                    // timer starts the next batch. iteration_groupby is at least 1.
                    // Example: N_refresh = 10 refreshes at iterations 10, 20, 30.
                    if (iteration_current % iteration_groupby == 0)
                    {
                        OnRefresh();
                        break;
                    }
                }
                // A run that ended between two refresh points shows its last state.
                if (flag != LoopFlag.running)
                    OnRefresh();
            }
            // Outputs are written on every solve that gets here, including ended and aborted
            // states; the solver exists by then.
            AddRuntimeMessage(GH_RuntimeMessageLevel.Remark, flag.ToString());
            DA.SetDataList(0, solver.Info());
            DA.SetDataTree(1, solver.GHTree_Xi());
            DA.SetDataTree(2, solver.GHTree_Xt());
            DA.SetDataTree(3, solver.GHTree_Vt());
            DA.SetDataTree(4, solver.GHTree_LMt());
            DA.SetDataTree(5, solver.GHTree_Rt());
            DA.SetDataTree(6, solver.GHTree_Fext());
            // The whole Ec history is output, which grows by one entry per Run for the length of
            // the run.
            DA.SetDataList(7, Ec);
            DA.SetDataTree(8, solver.GHTree_N());
            DA.SetDataTree(9, solver.GHTree_T());
            DA.SetDataTree(10, solver.GHTree_M());
            DA.SetData(11, ghparam_mesh);
            DA.SetDataList(12, polylines_H);
            DA.SetDataList(13, polylines_V);
            DA.SetDataList(14, res_d1);
            DA.SetDataList(15, res_d2);

        }

        /// <summary>
        /// Init the mechanical model with this algorithm 
        /// </summary>
        void Init()
        {
            // GetXc's four lists are used as H, V, D1 and D2, in that order; all counts and the
            // diagonals are taken from them.
            System.Collections.Generic.List<System.Collections.Generic.List<Polyline>> polylines_XC = ghparam_mesh.Value.GetXc();
            GSLoadCase loadcase = ghparam_loadcase.Value;

            

            // These counts must be set before ELASTICA_MULTIPLE_HVD runs, because it sizes and
            // indexes the element array with nH and nV rather than with its arguments.
            nH = polylines_XC[0].Count;
            nV = polylines_XC[1].Count;
            nD1 = polylines_XC[2].Count;
            nD2 = polylines_XC[3].Count;
            polylines_D1 = polylines_XC[2];
            polylines_D2 = polylines_XC[3];
            // Only H, V and D1 are modeled mechanically, with a time step of 1. D2 shows up in the
            // outputs only through OnRefresh's geometric rebuild.
            this.ELASTICA_MULTIPLE_HVD(polylines_XC[0], polylines_XC[1], polylines_XC[2], loadcase, out elements, out constraints, 1e+0);
            Rhino.RhinoApp.WriteLine("C");
            solver = new DRRelax(elements, constraints);
            Rhino.RhinoApp.WriteLine("D");
            // Set after construction; Run compares the solver's Ect with this threshold to detect
            // convergence.
            solver.Eclim = 1e-20;
            Ec.Clear();
            // Ec starts over with the initial Ect, so the history belongs to the current run only.
            Ec.Add(solver.Ect);
        }

        /// <summary>
        /// Run solver
        /// </summary>
        void Run()
        {
            // One call advances the solver by one iteration as far as this component is concerned;
            // iteration_current counts these calls.
            solver.Run();
            // Convergence only sets the flag; SolveInstance decides how to leave the loop and
            // whether to detach the handler.
            if (solver.Ect < solver.Eclim)
                flag = LoopFlag.stoped;
            Ec.Add(solver.Ect);
        }

        /// <summary>
        /// Raise output refresh
        /// </summary>
        void OnRefresh()
        {
            this.polylines_H = new System.Collections.Generic.List<Polyline>(nH);
            this.polylines_V = new System.Collections.Generic.List<Polyline>(nV);

            for (int i = 0; i < nH; i++)
            {
                System.Collections.Generic.List<Point3d> lcurve = new System.Collections.Generic.List<Point3d>();
                // solver.Xt is indexed by element, and elements were built with H first, then V,
                // so Xt[i] is H polyline i and Xt[nH + i] is V polyline i. Each entry holds that
                // element's node positions as vectors.
                foreach (Vector3d t in solver.Xt[i])
                {
                    lcurve.Add(new Point3d(t));
                }
                this.polylines_H.Add(new Polyline(lcurve));
            }
            for (int i = 0; i < nV; i++)
            {
                System.Collections.Generic.List<Point3d> lcurve = new System.Collections.Generic.List<Point3d>();
                foreach (Vector3d t in solver.Xt[nH + i])
                {
                    lcurve.Add(new Point3d(t));
                }
                this.polylines_V.Add(new Polyline(lcurve));
            }

            //raise update on dependant dynamic relaxations
            System.Collections.Generic.List<Curve> curves_H = new System.Collections.Generic.List<Curve>(polylines_H.Count);
            System.Collections.Generic.List<Curve> curves_V = new System.Collections.Generic.List<Curve>(polylines_V.Count);

            // The diagonals are rebuilt from the mesh topology rather than read from the solver's
            // diagonal elements. Their intersection nodes follow the relaxed H/V grid, and every
            // other node keeps its input position.
            System.Collections.Generic.List<GSPolyline> p = ghparam_mesh.Value.GetGSPolylines("D1");
            res_d1 = new System.Collections.Generic.List<Polyline>(polylines_D1.Count);
            {
                for (int i = 0; i < p.Count; i++)
                {
                    Polyline line = new Polyline(p[i].Count);
                    for (int j = 0; j < p[i].Count; j++)
                    {
                        // For an intersection node, the master node's first slave is taken as
                        // lying on an H polyline and the second on a V polyline. The code uses
                        // those slaves' Num values minus one to index polylines_H and polylines_V
                        // and their nodes.
                        if (p[i][j].isINT())
                        {
                            int ii = p[i][j].MasterNode.SlaveNodes[0].GSPolyline.Num-1;
                            int jj = p[i][j].MasterNode.SlaveNodes[0].Num-1;

                            int ii2 = p[i][j].MasterNode.SlaveNodes[1].GSPolyline.Num-1;
                            int jj2 = p[i][j].MasterNode.SlaveNodes[1].Num-1;

                            // get the position from polylines_H via master node
                            double t;
                            // A degree-3 curve is interpolated through the relaxed H polyline and
                            // evaluated at the parameter closest to the node, giving the H
                            // direction there. The curve is rebuilt for every intersection node,
                            // so the cost grows with the number of diagonal nodes.
                            Curve crv = Curve.CreateInterpolatedCurve(polylines_H[ii], 3);
                            crv.ClosestPoint(polylines_H[ii][jj], out t);
                            Vector3d tan = crv.TangentAt(t);
                            curves_H.Add(crv);

                            Curve crv2 = Curve.CreateInterpolatedCurve(polylines_V[ii2], 3);
                            crv2.ClosestPoint(polylines_V[ii2][jj2], out t);
                            Vector3d tan2 = crv2.TangentAt(t);
                            curves_V.Add(crv2);

                            // The cross product of the H and V tangents, unitized, is the
                            // direction normal to both families at this node.
                            Vector3d a = Vector3d.CrossProduct(tan, tan2);
                            a.Unitize();
                            // The point added to the diagonal is built from the relaxed V node at
                            // (ii2, jj2) and the normal a, so the diagonal follows the V
                            // polyline's relaxed position.
                            Point3d ctpt = polylines_V[ii2][jj2] - 0d * a;
                            line.Add(ctpt);
                        }
                        else
                        {
                            // A node that is not an intersection keeps the mesh's original Point
                            // value, so it does not move with the relaxation.
                            line.Add(p[i][j].Point.Value);
                        }
                    }
                    res_d1.Add(line);
                }

            }

            System.Collections.Generic.List<Line> lines_HV = new System.Collections.Generic.List<Line>();
            System.Collections.Generic.List<Line> lines_VD = new System.Collections.Generic.List<Line>();

            // Same rebuild as for D1, applied to the D2 family. In addition it collects H-to-V and
            // V-to-diagonal segments for each intersection.
            System.Collections.Generic.List<GSPolyline> p2 = ghparam_mesh.Value.GetGSPolylines("D2");
            res_d2 = new System.Collections.Generic.List<Polyline>(polylines_D2.Count);
            {
                for (int i = 0; i < p2.Count; i++)
                {
                    Polyline line = new Polyline(p2[i].Count-2);
                    for (int j = 0; j < p2[i].Count; j++)
                    {
                        if (p2[i][j].isINT())
                        {
                            int ii = p2[i][j].MasterNode.SlaveNodes[0].GSPolyline.Num-1;
                            int jj = p2[i][j].MasterNode.SlaveNodes[0].Num-1;

                            int ii2 = p2[i][j].MasterNode.SlaveNodes[1].GSPolyline.Num-1;
                            int jj2 = p2[i][j].MasterNode.SlaveNodes[1].Num-1;

                            // get the position from polylines_H via master node
                            double t;
                            Curve crv = Curve.CreateInterpolatedCurve(polylines_H[ii], 3);
                            crv.ClosestPoint(polylines_H[ii][jj], out t);
                            Vector3d tan = crv.TangentAt(t);
                            curves_H.Add(crv);

                            Curve crv2 = Curve.CreateInterpolatedCurve(polylines_V[ii2], 3);
                            crv2.ClosestPoint(polylines_V[ii2][jj2], out t);
                            Vector3d tan2 = crv2.TangentAt(t);
                            curves_V.Add(crv2);

                            Vector3d a = Vector3d.CrossProduct(tan, tan2);
                            a.Unitize();
                            Point3d ctpt = polylines_V[ii2][jj2] - 0d * a;
                            line.Add(ctpt);
                            lines_HV.Add(new Line(polylines_H[ii][jj], polylines_V[ii2][jj2]));
                            lines_VD.Add(new Line(polylines_V[ii2][jj2], ctpt));
                        }
                        else
                        {
                            line.Add(p2[i][j].Point.Value);
                        }
                    }
                    res_d2.Add(line);
                }
            }
        }

        /// <summary>
        /// Builds nH H beams and then nV V beams, each anchored at both end nodes by springs with
        /// stiffness kx, ky, kz at its initial end positions. H and V are coupled by one joint per
        /// coincident node pair. Init calls ELASTICA_MULTIPLE_HVD instead, so this builder is not
        /// used by the component's run.
        /// </summary>
        public void ELASTICA_MULTIPLE_HV(System.Collections.Generic.List<Polyline> polylines_H, System.Collections.Generic.List<Polyline> polylines_V, GSLoadCase loadcase, out DRElement[] elements, out System.Collections.Generic.List<DRConstraint> constraints, double dt)
        {
            constraints = new System.Collections.Generic.List<DRConstraint>();
            System.Collections.Generic.List<GSPolyline> Hpolylines = ghparam_mesh.Value.GetGSPolylines("H");
            // The element array is sized from the fields nH and nV, so they must match the counts
            // of the lists passed in.
            int n = nH + nV;
            elements = new DRElement[n];

            int cC;
            Vector3d[] p;
            Vector3d[] f;
            int[][] dj;
            double[] l;
            Polyline polyline;
            for (int elt = 0; elt < nH; elt++)
            {
                // process polylines
                polyline = polylines_H[elt];
                cC = polyline.Count;
                p = new Vector3d[cC];
                dj = new int[cC][];
                // A polyline with n nodes has n-1 segments; l[k] is the rest length between nodes
                // k and k+1 as measured on the input geometry.
                l = new double[cC - 1];
                f = new Vector3d[cC];
                for (int n_node = 0; n_node < cC; n_node++)
                    p[n_node] = new Vector3d(polyline[n_node]);
                for (int n_node = 0; n_node < cC; n_node++)
                    dj[n_node] = new int[] { 1, 1, 1 };
                for (int n_node = 0; n_node < cC - 1; n_node++)
                    l[n_node] = polyline[n_node].DistanceTo(polyline[n_node + 1]);
                dj[0] = new int[] { 0, 0, 0 };
                dj[cC - 1] = new int[] { 0, 0, 0 };

                for (int n_node = 0; n_node < cC; n_node++)
                {
                    // NodeLoads is indexed by the GS node's Row and Column, so the GS H polylines
                    // must list their nodes in the same order as polylines_H. An empty entry gives
                    // a zero load. Only H elements carry loads; V nodes get zero.
                    Vector3d? v = loadcase.NodeLoads[Hpolylines[elt][n_node].Row, Hpolylines[elt][n_node].Column];
                    if (v != null)
                        f[n_node] = (Vector3d)v;
                    else
                        f[n_node] = new Vector3d(0d, 0d, 0d);
                }

                elements[elt] = DRBeamElement.CreateSimpleBeamElement(elt, p, l, f, dt);
                // Spring supports hold both end nodes of every polyline near their starting
                // positions, rather than fixing them outright.
                constraints.Add(DRMechanicalConstraint.CreateSpringConstraint(elt, 0, p[0], kx, ky, kz));
                constraints.Add(DRMechanicalConstraint.CreateSpringConstraint(elt, cC - 1, p[cC - 1], kx, ky, kz));
            }
            for (int elt = 0; elt < nV; elt++)
            {
                polyline = polylines_V[elt];
                cC = polyline.Count;
                p = new Vector3d[cC];
                dj = new int[cC][];
                l = new double[cC - 1];
                f = new Vector3d[cC];
                for (int n_node = 0; n_node < cC; n_node++)
                    p[n_node] = new Vector3d(polyline[n_node]);
                for (int n_node = 0; n_node < cC; n_node++)
                    dj[n_node] = new int[] { 1, 1, 1 };
                for (int n_node = 0; n_node < cC; n_node++)
                    f[n_node] = new Vector3d(0d, 0d, 0d);
                for (int n_node = 0; n_node < cC - 1; n_node++)
                    l[n_node] = polyline[n_node].DistanceTo(polyline[n_node + 1]);
                dj[0] = new int[] { 0, 0, 0 };
                dj[cC - 1] = new int[] { 0, 0, 0 };
                elements[nH + elt] = DRBeamElement.CreateSimpleBeamElement(nH + elt, p, l, f, dt);
                constraints.Add(DRMechanicalConstraint.CreateSpringConstraint(nH + elt, 0, p[0], kx, ky, kz));
                constraints.Add(DRMechanicalConstraint.CreateSpringConstraint(nH + elt, cC - 1, p[cC - 1], kx, ky, kz));
            }

            //Record joint
            System.Collections.Generic.List<int[]> h_joints = new System.Collections.Generic.List<int[]>(0);
            System.Collections.Generic.List<int[]> v_joints = new System.Collections.Generic.List<int[]>(0);
            Polyline polylineH; Polyline polylineV;
            for (int c_H = 0; c_H < nH; c_H++)
            {
                polylineH = polylines_H[c_H];
                int nbnH = polylineH.Count;
                for (int n_H = 0; n_H < nbnH; n_H++)
                {
                    for (int c_V = 0; c_V < nV; c_V++)
                    {
                        polylineV = polylines_V[c_V];
                        int nbnV = polylineV.Count;
                        for (int n_V = 0; n_V < nbnV; n_V++)
                        {
                            // Nodes within 0.001 model units count as the same point. The break
                            // ends the scan of the current V polyline only, so an H node gets at
                            // most one joint per V polyline and is still compared with the later V
                            // polylines.
                            if (polylineH[n_H].DistanceTo(polylineV[n_V]) < 0.001)
                            {
                                h_joints.Add(new int[] { c_H, n_H });
                                v_joints.Add(new int[] { c_V, n_V });
                                // V elements sit after all H elements, hence the nH offset on the
                                // V element index.
                                constraints.Add(DRLinkConstraint.CreateSingleJointConstraint(c_H, n_H, nH + c_V, n_V));
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds the mechanical model the component solves. H beams come first and carry the load
        /// case; V beams and the kept diagonals follow with zero loads. Every beam has spherical
        /// end constraints, and each V node gets one joint linking it to the coincident H and/or
        /// diagonal nodes. The fields nH and nV must be set, and must match the list counts, before
        /// the call.
        /// </summary>
        public void ELASTICA_MULTIPLE_HVD(System.Collections.Generic.List<Polyline> polylines_H, System.Collections.Generic.List<Polyline> polylines_V, System.Collections.Generic.List<Polyline> polylines_D, GSLoadCase loadcase, out DRElement[] elements, out System.Collections.Generic.List<DRConstraint> constraints, double dt)
        {
            constraints = new System.Collections.Generic.List<DRConstraint>();
            System.Collections.Generic.List<GSPolyline> Hpolylines = ghparam_mesh.Value.GetGSPolylines("H");


            int n = polylines_D.Count;

            // Pick only every step-th diagonal polyline
            int step = 2;
            // Room for nH+nV elements plus n/step rounded up. Example: n = 7 diagonals, step 2
            // uses indices 0,2,4,6 → 4 slots; n = 6 uses 0,2,4 → 3 slots.
            int size_element = nH + nV + (n + step - 1) / step;

            int cC;
            Vector3d[] p;
            Vector3d[] f;
            double[] l;
            Polyline polyline;
            
            
            Boolean HVD = true;
            elements = new DRElement[size_element];
            for (int elt = 0; elt < nH; elt++)
            {
                // process polylines
                polyline = polylines_H[elt];
                cC = polyline.Count;
                p = new Vector3d[cC];
                l = new double[cC - 1];
                f = new Vector3d[cC];
                for (int n_node = 0; n_node < cC; n_node++)
                    p[n_node] = new Vector3d(polyline[n_node]);
                for (int n_node = 0; n_node < cC - 1; n_node++)
                    l[n_node] = polyline[n_node].DistanceTo(polyline[n_node + 1]);
                // Loads follow the same Row/Column lookup as ELASTICA_MULTIPLE_HV; a null entry
                // means no load on that node.
                for (int n_node = 0; n_node < cC; n_node++)
                {
                    Vector3d? v = loadcase.NodeLoads[Hpolylines[elt][n_node].Row, Hpolylines[elt][n_node].Column];
                    if (v != null)
                        f[n_node] = (Vector3d)v;
                    else
                        f[n_node] = new Vector3d(0d, 0d, 0d);
                }
                elements[elt] = DRBeamElement.CreateSimpleBeamElement(elt, p, l, f, dt);

                // Both ends of each H beam get a spherical kinematic constraint instead of the
                // springs used by ELASTICA_MULTIPLE_HV.
                constraints.Add(DRKinematicConstraint.CreateSphericalConstraint(elt, 0));
                constraints.Add(DRKinematicConstraint.CreateSphericalConstraint(elt, cC - 1));
            }
            for (int elt = 0; elt < nV; elt++)
            {
                polyline = polylines_V[elt];
                cC = polyline.Count;
                p = new Vector3d[cC];
                l = new double[cC - 1];
                f = new Vector3d[cC];
                for (int n_node = 0; n_node < cC; n_node++)
                    p[n_node] = new Vector3d(polyline[n_node]);
                for (int n_node = 0; n_node < cC; n_node++)
                    f[n_node] = new Vector3d(0d, 0d, 0d);
                for (int n_node = 0; n_node < cC - 1; n_node++)
                    l[n_node] = polyline[n_node].DistanceTo(polyline[n_node + 1]);
                elements[nH + elt] = DRBeamElement.CreateSimpleBeamElement(nH + elt, p, l, f, dt);

                constraints.Add(DRKinematicConstraint.CreateSphericalConstraint(nH + elt, 0));
                constraints.Add(DRKinematicConstraint.CreateSphericalConstraint(nH + elt, cC - 1));
            }

            if (HVD)
            {
                // Only diagonals 0, step, 2·step and so on are modeled. Each goes to slot nH + nV
                // + elt/step, so with step 2 diagonals 0, 2, 4 fill slots nH+nV, nH+nV+1 and
                // nH+nV+2 without gaps.
                for (int elt = 0; elt < n; elt += step)
                {
                    polyline = polylines_D[elt];
                    cC = polyline.Count;
                    p = new Vector3d[cC];
                    l = new double[cC - 1];
                    f = new Vector3d[cC];
                    for (int n_node = 0; n_node < cC; n_node++)
                        p[n_node] = new Vector3d(polyline[n_node]);
                    for (int n_node = 0; n_node < cC; n_node++)
                        f[n_node] = new Vector3d(0d, 0d, 0d);
                    for (int n_node = 0; n_node < cC - 1; n_node++)
                        l[n_node] = polyline[n_node].DistanceTo(polyline[n_node + 1]);
                    elements[nH + nV + elt/step] = DRBeamElement.CreateSimpleBeamElement(nH + nV + elt / step, p, l, f, dt);

                    constraints.Add(DRKinematicConstraint.CreateSphericalConstraint(nH + nV + elt / step, 0));
                    constraints.Add(DRKinematicConstraint.CreateSphericalConstraint(nH + nV + elt / step, cC - 1));
                }
            }

            //Record joint
            System.Collections.Generic.List<int[]> h_joints = new System.Collections.Generic.List<int[]>(0);
            System.Collections.Generic.List<int[]> v_joints = new System.Collections.Generic.List<int[]>(0);
            Rhino.RhinoApp.WriteLine("A");
            Polyline polylineH; Polyline polylineV;
            Polyline polylineD;
            if (HVD)
            {
                v_joints = new System.Collections.Generic.List<int[]>(0);
                System.Collections.Generic.List<int[]> d_joints = new System.Collections.Generic.List<int[]>(0);

                Boolean H = false; Boolean D = false;
                int[] jH = new int[2];
                int[] jV = new int[2];
                int[] jD1 = new int[2];
                // Joints are built from the V side. For each V node the code looks for a
                // coincident H node and a coincident modeled diagonal node, then adds a single
                // link joining whichever were found.
                for (int c_V = 0; c_V < nV; c_V++)
                {
                    polylineV = polylines_V[c_V];
                    int nbnV = polylineV.Count;

                    for (int n_V = 0; n_V < nbnV; n_V++)
                    {
                        // H and D are cleared for every V node, so jH and jD1 left over from an
                        // earlier node are only used when this node also matched.
                        H = false; D = false;
                        // The break below ends only the scan of one H polyline. The search goes on
                        // through the later H polylines, so when several match, jH ends up holding
                        // the last one.
                        for (int c_H = 0; c_H < nH; c_H++)
                        {
                            polylineH = polylines_H[c_H];
                            int nbnH = polylineH.Count;
                            for (int n_H = 0; n_H < nbnH; n_H++)
                            {
                                if (polylineV[n_V].DistanceTo(polylineH[n_H]) < 0.001)
                                {
                                    v_joints.Add(new int[] { c_V, n_V });
                                    h_joints.Add(new int[] { c_H, n_H });
                                    jH = new int[] { c_H, n_H };
                                    jV = new int[] { c_V, n_V };
                                    H = true;
                                    break;
                                }
                            }
                        }

                        // Only the diagonals that became elements are searched, with the same step
                        // as above, so every match has a diagonal element.
                        for (int c_D = 0; c_D < n; c_D+=step)
                        {
                            polylineD = polylines_D[c_D];
                            int nbnD = polylineD.Count;
                            for (int n_D = 0; n_D < nbnD; n_D++)
                            {
                                if (polylineV[n_V].DistanceTo(polylineD[n_D]) < 0.001)
                                {
                                    v_joints.Add(new int[] { c_V, n_V });
                                    // c_D / step turns the diagonal's list index into its element
                                    // slot. Example: diagonal 4 with step 2 becomes slot 2, that
                                    // is element nH + nV + 2.
                                    d_joints.Add(new int[] { c_D /step, n_D });
                                    jV = new int[] { c_V, n_V };
                                    jD1 = new int[] { c_D / step, n_D };
                                    D = true;
                                    break;
                                }
                            }
                        }

                        // Element indices follow the construction layout: H at jH[0], V at nH +
                        // jV[0], and diagonal at nH + nV + jD1[0]. The second array gives the node
                        // index within each of those elements.
                        if (H && D)
                        {
                            constraints.Add(DRLinkConstraint.CreateMultipleJointConstraint(new int[] { jH[0], nH + jV[0], nH + nV + jD1[0] },
                                                                                           new int[] { jH[1], jV[1], jD1[1] }));

                        }
                        if (H && !D)
                        { 
                            constraints.Add(DRLinkConstraint.CreateMultipleJointConstraint(new int[] { jH[0], nH + jV[0]},
                                                                                           new int[] { jH[1], jV[1] }));
                        }
                        // A V node that matches neither an H nor a diagonal node gets no joint and
                        // moves only with its own beam.
                        if (!H && D)
                        {
                            constraints.Add(DRLinkConstraint.CreateMultipleJointConstraint(new int[] { nH + jV[0], nH + nV + jD1[0]},
                                                                                           new int[] { jV[1], jD1[1] }));
                        }

                    }                    
                }
                
            }
        }
    }
}
