/*
 * Relaxes one beam, built from an input polyline, with the dynamic relaxation solver inside a
 * Grasshopper component, and keeps that solver across solutions so each one carries on from the
 * last state. SolveInstance reads the inputs and builds a new model when the RAZ toggle flips or
 * the node count changes. When the rest length or the input length changes, it rebuilds from the
 * currently relaxed node positions. It then runs up to CYCLES iterations and publishes the
 * solver's result trees. ELASTICA_SIMPLE builds the element and the constraint list, and the
 * private fields carry state from one solution to the next.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using Grasshopper;
using Grasshopper.Kernel;
using Rhino;
using Rhino.Geometry;


using Marsupilami.DRModel;

namespace Marsupilami.GHComponents
{
    public class GHComponent_SimpleElastica : GH_Component
    {
        public GHComponent_SimpleElastica()
            : base("Simple Elastica", "Simple Elastica",
                "Simple Elastica",
                "Marsupilami", "Elastica")
        {
        }
        public override Guid ComponentGuid
        {
            // Saved Grasshopper definitions find the component by this GUID, so changing it breaks
            // links to existing instances.
            get { return new Guid("{F71AA309-1A10-4D43-9AE1-A0CA954C4B70}"); }
        }
        public override GH_Exposure Exposure
        {
            get { return GH_Exposure.primary; }
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddCurveParameter("Pi", "Pi", "Poistion initiale", GH_ParamAccess.item);
            pManager.AddNumberParameter("L0", "L0", "Longueur à vide de la chainette", GH_ParamAccess.item);
            pManager.AddIntegerParameter("CYCLES", "CYCLES", "Nombre de cycles du solver", GH_ParamAccess.item);
            pManager.AddBooleanParameter("RAZ", "RAZ", "Restart", GH_ParamAccess.item);
            pManager.AddCurveParameter("CrvConstraint", "CrvConstraint", "Contrainte Curviligne", GH_ParamAccess.item);
            pManager.AddSurfaceParameter("SrfConstraint", "SrfConstraint", "Contrainte Surfacique", GH_ParamAccess.item);

            // Inputs 0 to 3 must be set. When 4 or 5 is not connected, GetData leaves the field
            // unchanged, so it keeps its earlier value or null.
            pManager[0].Optional = false;
            pManager[1].Optional = false;
            pManager[2].Optional = false;
            pManager[3].Optional = false;
            pManager[4].Optional = true;
            pManager[5].Optional = true;
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.Register_StringParam("info", "info", "");
            pManager.Register_PointParam("Xi", "Xi", "");
            pManager.Register_VectorParam("Xt", "Xt", "");
            pManager.Register_VectorParam("Vt", "Vt", "");
            pManager.Register_DoubleParam("LMt", "LMt", "");
            pManager.Register_VectorParam("Rt", "Rt", "");
            pManager.Register_DoubleParam("Ect", "Ect", "");
            pManager.Register_DoubleParam("Nt", "Nt", "");
            pManager.Register_DoubleParam("Tt", "Tt", "");
            pManager.Register_DoubleParam("Mt", "Mt", "");
            pManager.Register_VectorParam("Fext", "Fext", "");
        }

        /// <summary>
        /// Any change of the toggle triggers a reset, not just a change to true. prevRAZ starts
        /// false while RAZ starts true, and prevN starts at 0, so the first solve with any node
        /// count builds a model.
        /// </summary>
        private bool RAZ = true;
        private bool prevRAZ = false;
        private int COUNT = 1;
        private int prevN = 0;
        /// <summary>
        /// These start at 0, so unless L0 is 0 the first solve also takes the continuity rebuild
        /// right after the fresh build.
        /// </summary>
        private double prevL0 = 0.0;
        private double prevLi = 0.0;

        private Polyline Pi = new Polyline();
        private Curve crv = null;
        private double L0;
        private int CYCLES;
        /// <summary>
        /// Holds the Ect history: one value after each build and one after each solve that runs
        /// iterations. It is sent to output 6.
        /// </summary>
        private List<double> EC = new List<double>();
        private Curve crvConstraint = null;
        private Surface srfConstraint = null;

        /// <summary>
        /// Tab-separated text rows that ELASTICA_SIMPLE fills, one per node and one per end
        /// constraint.
        /// </summary>
        private List<string> STR;
        private List<string> CL;

        public DRElement[] elements;
        public List<DRConstraint> constraints;

        public DRRelax rel = null;
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // A missing required input ends the solve before any output is set.
            if (!DA.GetData(0, ref crv))
                return;
            if (!DA.GetData(1, ref L0))
                return;
            if (!DA.GetData(2, ref CYCLES))
                return;
            if (!DA.GetData(3, ref RAZ))
                return;

            DA.GetData(4, ref crvConstraint);

            DA.GetData(5, ref srfConstraint);

            // A curve that is not a polyline gives no nodes to build the beam on.
            if (!crv.TryGetPolyline(out Pi))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Pi is not a polyline");
                return;
            }

            if (RAZ != prevRAZ || Pi.Count != prevN)
            {
                RhinoApp.WriteLine("RAZ");
                prevRAZ = RAZ;
                prevN = Pi.Count;
                // COUNT counts solver iterations since the last reset.
                COUNT = 1;

                ELASTICA_SIMPLE(
                    Pi,
                    L0,
                    out elements,
                    out constraints,
                    1.0,
                    out STR,
                    out CL
                    );
                
                rel = new DRRelax(elements, constraints);
                
                // After a reset the energy history starts again from the new model's initial
                // value.
                EC.Clear();
                EC.Add(rel.Ect);
            }

            if (rel != null)
            {
                // This is an exact floating-point comparison, so any change to the rest length or
                // to the input polyline's length causes a rebuild.
                if (L0 != prevL0 || Pi.Length != prevLi)
                {
                    prevL0 = L0;
                    prevLi = Pi.Length;

                    // Both ends come from the input and the interior nodes come from element 0's
                    // current positions, so the relaxed shape carries over. With 5 nodes this
                    // gives Pi[0], Xt nodes 1 to 3, then Pi[4]. It relies on rel.CountNodes
                    // equalling Pi.Count, which holds because a node count change already forced a
                    // full rebuild earlier in this solve.
                    Polyline prevPoly = new Polyline();
                    prevPoly.Add(Pi[0]);
                    for(int i = 1; i < rel.CountNodes-1;i++)
                        prevPoly.Add((Point3d)rel.Xt[0][i]);
                    prevPoly.Add(Pi[rel.CountNodes-1]);

                    

                    ELASTICA_SIMPLE(
                    prevPoly,
                    L0,
                    out elements,
                    out constraints,
                    1.0,
                    out STR,
                    out CL
                    );

                    // EC is not cleared here, so the history continues through continuity
                    // rebuilds.
                    rel = new DRRelax(elements, constraints);
                }

                // If Ect is already below Eclim, no iterations run and EC gets no new entry. The
                // outputs are still refreshed.
                if (rel.Ect > rel.Eclim)
                {
                    // Each solve runs at most CYCLES iterations and stops early once Ect drops
                    // under Eclim. A CYCLES of 0 or less runs none.
                    for (int i = 0; i < CYCLES; i++)
                    {
                        rel.Run();
                        COUNT++;

                        if (rel.Ect < rel.Eclim)
                            break;
                    }
                    EC.Add(rel.Ect);
                }
                DA.SetDataList(0, rel.Info());
                DA.SetDataTree(1, rel.GHTree_Xi());
                DA.SetDataTree(2, rel.GHTree_Xt());
                DA.SetDataTree(3, rel.GHTree_Vt());
                DA.SetDataTree(4, rel.GHTree_LMt());
                DA.SetDataTree(5, rel.GHTree_Rt());
                DA.SetDataList(6, EC);
                DA.SetDataTree(7, rel.GHTree_N());
                DA.SetDataTree(8, rel.GHTree_T());
                DA.SetDataTree(9, rel.GHTree_M());
                DA.SetDataTree(10, rel.GHTree_Fext());
            }
        }

        
        
        /// <summary>
        /// Builds one beam element over all N polyline nodes, splits the rest length L evenly,
        /// applies a uniform load, and fills the text rows. dt is passed to the element as its time
        /// step.
        /// </summary>
        public void ELASTICA_SIMPLE(

            Polyline Pi,
            double L,
            out DRElement[] elements,
            out List<DRConstraint> constraints,
            double dt,
            out List<string> STR,
            out List<string> CL)
        {

            CL = new List<string>();
            STR = new List<string>();

            // The model holds exactly one element, at index 0.
            elements = new DRElement[1];

            int N = Pi.Count;

            DRKinematicConstraint C1 = DRKinematicConstraint.CreateSphericalConstraint(
                0,
                0);

            DRKinematicConstraint C2 = DRKinematicConstraint.CreateCylindricalConstraint(
                0,
                N - 1,
                new Vector3d(1, 0, 0));

            DRKinematicConstraint C3 = DRKinematicConstraint.CreatePlanarConstraint(
                0,
                N - 1,
                new Vector3d(1, 0, 1));

            DRKinematicConstraint C4 = DRKinematicConstraint.CreateNurbsCrvConstraint(
                0, N - 1, crvConstraint);

            DRKinematicConstraint C5 = DRKinematicConstraint.CreateNurbsSrfConstraint(
                0,
                N - 1,
                srfConstraint);

            DRKinematicConstraint C6 = DRKinematicConstraint.CreatePlanarOneWayConstraint(
                0,
                N - 1,
                new Plane(
                    new Point3d(0, 0, -5),
                    new Vector3d(0, 0, 1)));

            DRKinematicConstraint C7 = DRKinematicConstraint.CreateSphericalConstraint(
                0,
                N - 1);

            DRMechanicalConstraint C8 = DRMechanicalConstraint.CreatePointAttractorConstraint(
                0,
                N - 1,
                new Vector3d(10, 0, 0),
                1000);

            // The list holds C1 and C7, spherical constraints on node 0 and node N-1, so both ends
            // are pinned. The capacity of 2 matches these two entries.
            constraints = new List<DRConstraint>(2);
            constraints.Add(C1);
            constraints.Add(C7);

            Vector3d[] Xi = new Vector3d[N];
            for (int i = 0; i < N; i++)
                Xi[i] = new Vector3d(Pi[i]);

            int[][] T = new int[N][];
            for (int i = 0; i < N; i++)
                T[i] = new[] { 1, 1, 1 };

            // This local L0 hides the field of the same name. With L = 10 and N = 5, each of the
            // four segments gets a rest length of 2.5.
            double[] L0 = new double[N - 1];
            Vector3d[] SG = new Vector3d[N];

            // Every node gets the same load of -10 along Z.
            double Fz = -10.0;
            for (int i = 0; i < N; i++)
                SG[i] = new Vector3d(0, 0, Fz);

            for (int i = 0; i < N - 1; i++)
                L0[i] = L / (N - 1);

            // The element takes index 0, the node positions, segment rest lengths, loads and dt.
            elements[0] = DRBeamElement.CreateSimpleBeamElement(0, Xi, L0, SG, dt);

            for (int i = 0; i < N; i++)
            {
                // One row per node: element 1, the node's 1-based index, its position twice, a 0
                // with the load components, then a fixed group of numbers in scientific notation.
                string str = string.Format("{0}\t{1}\t", 1, i + 1) +
                    string.Format("{0:F6}\t{1:F6}\t{2:F6}\t", Xi[i].X, Xi[i].Y, Xi[i].Z) +
                    string.Format("{0:F6}\t{1:F6}\t{2:F6}\t", Xi[i].X, Xi[i].Y, Xi[i].Z) +
                    string.Format("{0:F6}\t{1:F6}\t{2:F6}\t{3:F6}\t", 0, SG[i].X, SG[i].Y, SG[i].Z) +
                    string.Format("{0:E3}\t{1:E3}\t{2:E3}\t{3:E3}\t{4}",
                    25, 7.908, 0.04233, 2.1, 1)
                    ;
                STR.Add(str);

            }

            // One row each for node 1 and node N, the two ends pinned by the constraints above.
            CL.Add(String.Format(
                "{0}\t{1}\t{2}\t{3}\t{4}\t{5:F2}\t{6:F2}",
                1, 1, 1, 1, 1, 0.0, 0.0
                ));

            CL.Add(String.Format(
     "{0}\t{1}\t{2}\t{3}\t{4}\t{5:F2}\t{6:F2}",
     1, N, 1, 1, 1, 0.0, 0.0
     ));

        }
    }
}
