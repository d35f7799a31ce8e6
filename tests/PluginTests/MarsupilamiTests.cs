using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Gridshell.GHComponents;
using Marsupilami;
using Marsupilami.DRModel;
using Marsupilami.GHComponents;
using Rhino.Geometry;
using Xunit;

namespace PluginTests
{
    /// <summary>The Marsupilami components and the plug-in's loading, then the rules of the DR solver they rest on.</summary>
    [Collection("MessageLoop")]
    public class MarsupilamiTests
    {
        static List<double> Nums(IGH_DataTree t, int b)
        {
            return t.Branch(b).Cast<object>().Select(o => Convert.ToDouble(o)).ToList();
        }

        static List<Vector3d> Vecs(IGH_DataTree t, int b)
        {
            return t.Branch(b).Cast<object>().Select(o => o is Point3d ? new Vector3d((Point3d)o) : (Vector3d)o).ToList();
        }

        static IGH_DataTree Out(GH_Component c, int i)
        {
            return c.Params.Output[i].VolatileData;
        }

        static PolylineCurve Line(int n, double length)
        {
            return new PolylineCurve(Enumerable.Range(0, n).Select(i => new Point3d(i * length / (n - 1), 0, 0)));
        }

        /// <summary>Solves again (each solve runs CYCLES steps) until the solver's energy is below its limit.</summary>
        static void SolveUntil(GH_Document doc, Func<DRRelax> rel, int maxSolves)
        {
            for (int k = 0; k < maxSolves && !(rel().Ect < rel().Eclim); k++) doc.NewSolution(false);
            Assert.True(rel().Ect < rel().Eclim, "not converged: Ect = " + rel().Ect);
        }

        static void NoErrors(GH_Component c)
        {
            Assert.Empty(c.RuntimeMessages(GH_RuntimeMessageLevel.Error));
            Assert.Empty(c.RuntimeMessages(GH_RuntimeMessageLevel.Warning));
        }

        [Fact]
        public void SimpleElastica_PinnedBeamUnderLoadBendsSymmetrically()
        {
            var c = new GHComponent_SimpleElastica();
            // CrvConstraint and SrfConstraint are optional and left empty.
            GH_Document doc = Run.Solve(c, Line(11, 10), 10.0, 2000, true);
            SolveUntil(doc, () => c.rel, 200);
            NoErrors(c);
            List<Vector3d> x = Vecs(Out(c, 2), 0);
            List<double> m = Nums(Out(c, 9), 0);
            Assert.Equal(11, x.Count);
            Assert.True((x[0] - new Vector3d(0, 0, 0)).Length < 1e-9 && (x[10] - new Vector3d(10, 0, 0)).Length < 1e-9);
            double sag = -x[5].Z;
            Assert.True(sag > 1e-6);
            for (int i = 1; i < 10; i++)
            {
                Assert.True(x[i].Z < 0 && x[i].Z >= x[5].Z - 1e-9 * sag);
                Assert.Equal(x[i].Z, x[10 - i].Z, 6);
                Assert.True(Math.Abs(m[i]) > 1e-6 && Math.Sign(m[i]) == Math.Sign(m[5]));
            }
            Assert.True(Math.Abs(m[0]) < 1e-3 * Math.Abs(m[5]) && Math.Abs(m[10]) < 1e-3 * Math.Abs(m[5]));
        }

        [Fact]
        public void ElasticaAndCatenary_ACurveThatIsNotAPolylineIsAnError()
        {
            Curve arc = new Circle(new Point3d(0, 0, 0), new Point3d(5, 0, -2), new Point3d(10, 0, 0)).ToNurbsCurve();
            foreach (GH_Component c in new GH_Component[] { new GHComponent_SimpleElastica(), new GHComponent_SimpleCatenary() })
            {
                Run.Solve(c, arc, 10.0, 10, true);
                Assert.Equal(new[] { "Pi is not a polyline" }, c.RuntimeMessages(GH_RuntimeMessageLevel.Error));
            }
        }

        [Fact]
        public void ParametricSimpleElastica_RunsItsLoopToTheRelaxedBeam()
        {
            // Beam of 11 nodes over 10, EI = 1e4, a unit load on every node; a pin at x = 0 and a
            // vertical spring kz = 1000 (free in x and y) at x = 10.
            var c = new GHComponent_ParametricSimpleElastica();
            var xi = Enumerable.Range(0, 11).Select(i => new Vector3d(i, 0, 0)).ToList();
            var pts = new List<Point3d> { new Point3d(0, 0, 0), new Point3d(10, 0, 0) };
            var k = new List<Vector3d> { new Vector3d(0, 0, 0), new Vector3d(0, 0, 1000) };
            var f = xi.Select(v => new Vector3d(0, 0, -1)).ToList();
            GH_Document doc = Run.Solve(c, xi, xi, new object[] { new Vector3d(1e4, 1, 1) }, pts, k, f, 200000, 50, false);
            Assert.True(doc.RunMessageLoop(120000));
            NoErrors(c);
            string flag = c.RuntimeMessages(GH_RuntimeMessageLevel.Remark).Last();
            Assert.Contains(flag, new[] { "stoped", "ended" });
            List<Vector3d> x = Vecs(Out(c, 2), 0);
            List<double> m = Nums(Out(c, 10), 0);
            // Spring: the reaction 4.5 of the nine inner loads plus its own load 1.
            Assert.Equal(-5.5 / 1000, x[10].Z, 4);
            Assert.Equal(0.0, x[0].Length, 9);
            // Mid-span: simply supported beam with nine point loads, sum b(75 - b^2)/(12 EI), plus half the settlement.
            Assert.InRange(Math.Abs(x[5].Z + 1550.0 / 12 / 1e4 + 0.00275), 0, 0.03 * 0.0157);
            // Moment at mid-span: 4.5 * 5 - (4 + 3 + 2 + 1) = 12.5.
            Assert.InRange(Math.Abs(m[5]), 12.5 * 0.97, 12.5 * 1.03);
        }

        [Fact]
        public void ParametricSimpleElasticaAndPantin_ResetAndLoopLimits()
        {
            var xi = Enumerable.Range(0, 11).Select(i => new Vector3d(i, 0, 0)).ToList();
            var pts = new List<Point3d> { new Point3d(0, 0, 0), new Point3d(10, 0, 0) };
            var f = xi.Select(v => new Vector3d(0, 0, -1)).ToList();
            // One stiffness for two supports (the last one is reused), N_refresh 0 refused.
            var c = new GHComponent_ParametricSimpleElastica();
            GH_Document doc = Run.Solve(c, xi, xi, new object[] { new Vector3d(1e4, 1, 1) }, pts, new object[] { new Vector3d() }, f, 1, 0, true);
            Assert.Equal(new[] { "N_refresh must be at least 1" }, c.RuntimeMessages(GH_RuntimeMessageLevel.Error));
            Assert.Null(c.solver);
            // Then N_refresh 5 on the same reset value starts the run, and N_max 1 ends it at once.
            Run.Set(c, null, null, null, null, null, null, null, 5);
            doc.NewSolution(false);
            Assert.True(doc.RunMessageLoop(10000));
            NoErrors(c);
            Assert.Equal("ended", c.RuntimeMessages(GH_RuntimeMessageLevel.Remark).Last());
            Assert.Equal(3, Nums(Out(c, 7), 0).Count);
            Assert.Equal(2, c.constraints.Count(k => k is DRKinematicConstraint));
            // Pantin's first solve with reset true runs too.
            var p = new GHComponent_Pantin();
            doc = Run.Solve(p, new Point3d(2, 0, 0), new Point3d(-1, 1, 0), new Point3d(-1, -1, 0), 1.8, 1.8, 1.8, 1, 5, true);
            Assert.True(doc.RunMessageLoop(10000));
            NoErrors(p);
            Assert.Equal("ended", p.RuntimeMessages(GH_RuntimeMessageLevel.Remark).Last());
        }

        [Fact]
        public void MultipleElastica_JoinsCrossingsAndWritesItsTables()
        {
            // Two H laths (y = 1, 2) of four nodes and two longer V laths (x = 1, 2) of five nodes,
            // crossing at four nodes; unjoined, the V laths would sag more than the H laths.
            var h = new List<PolylineCurve>();
            var v = new List<PolylineCurve>();
            for (int j = 1; j <= 2; j++)
            {
                h.Add(new PolylineCurve(Enumerable.Range(0, 4).Select(i => new Point3d(i, j, 0))));
                v.Add(new PolylineCurve(Enumerable.Range(0, 5).Select(i => new Point3d(j, i, 0))));
            }
            string dir = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory) + Path.DirectorySeparatorChar;
            var c = new GHComponent_MultipleElastica();
            try
            {
                GH_Document doc = Run.Solve(c, h, v, null, 2000, true);
                SolveUntil(doc, () => c.rel, 200);
                NoErrors(c);
                string[] str = File.ReadAllLines(dir + "Str.txt");
                string[] cl = File.ReadAllLines(dir + "CL.txt");
                Assert.Equal(18, str.Length);
                Assert.Equal(8, cl.Length);
                Assert.StartsWith("1\t2\t1.000000\t1.000000\t0.000000\t1.000000\t1.000000\t0.000000\t0.000000\t0.000000\t0.000000\t-10.791000\t", str[1]);
                Assert.Equal("3\t5\t1\t1\t1\t0.00\t0.00", cl[5]);
                IGH_DataTree xt = Out(c, 2);
                // H lath 0 node 1 is (1,1,0), V lath 0 (element 2) node 1 is (1,1,0).
                Assert.True((Vecs(xt, 0)[1] - Vecs(xt, 2)[1]).Length < 1e-6);
                Assert.True((Vecs(xt, 1)[2] - Vecs(xt, 3)[2]).Length < 1e-6);
                // The end springs kz = 10000 carry the eighteen loads of 10.791.
                double sum = 0;
                for (int e = 0; e < 4; e++) sum += 10000 * (Vecs(xt, e)[0].Z + Vecs(xt, e).Last().Z);
                Assert.Equal(-18 * 10.791, sum, 1);
                Assert.True(Vecs(xt, 0)[1].Z < Vecs(xt, 0)[0].Z);
                // With a surface at z = 1, the middle node of each H lath is pulled up against the load.
                var a = new GHComponent_MultipleElastica();
                Surface srf = NurbsSurface.CreateFromCorners(new Point3d(0, 0, 1), new Point3d(3, 0, 1), new Point3d(3, 3, 1), new Point3d(0, 3, 1));
                GH_Document d2 = Run.Solve(a, h, v, null, 2000, true, srf);
                SolveUntil(d2, () => a.rel, 200);
                NoErrors(a);
                Assert.True(Vecs(Out(a, 2), 0)[2].Z > 0 && Vecs(Out(a, 2), 1)[2].Z > 0);
                // The surface disconnected, a restart builds the laths without the attractor.
                a.Params.Input[5].SetPersistentData();
                Run.Set(a, null, null, null, null, false);
                d2.NewSolution(false);
                SolveUntil(d2, () => a.rel, 200);
                Assert.True(Vecs(Out(a, 2), 0)[2].Z < 0);
            }
            finally
            {
                File.Delete(dir + "Str.txt");
                File.Delete(dir + "CL.txt");
            }
        }

        [Fact]
        public void SimpleCatenary_HangsSymmetricallyInTension()
        {
            var c = new GHComponent_SimpleCatenary();
            GH_Document doc = Run.Solve(c, Line(11, 10), 12.0, 2000, true);
            SolveUntil(doc, () => c.rel, 200);
            NoErrors(c);
            List<Vector3d> x = Vecs(Out(c, 2), 0);
            List<double> n = Nums(Out(c, 7), 0);
            List<double> ec = Nums(Out(c, 6), 0);
            Assert.True(ec[0] > c.rel.Eclim && ec.Last() < c.rel.Eclim);
            Assert.True((x[0]).Length < 1e-9 && (x[10] - new Vector3d(10, 0, 0)).Length < 1e-9);
            Assert.True(x[5].Z < -1);
            for (int i = 0; i <= 10; i++) Assert.Equal(x[i].Z, x[10 - i].Z, 6);
            Assert.Equal(10, n.Count);
            // Under vertical loads the horizontal tension is the same in every segment, and the end
            // segments carry half of the nine inner loads of 0.981.
            Vector3d s0 = x[1] - x[0];
            double hx = n[0] * s0.X / s0.Length;
            for (int i = 0; i < 10; i++)
            {
                Vector3d s = x[i + 1] - x[i];
                Assert.True(n[i] > 0);
                Assert.InRange(n[i] * s.X / s.Length, hx * 0.999, hx * 1.001);
            }
            Assert.InRange(-n[0] * s0.Z / s0.Length, 4.4145 * 0.999, 4.4145 * 1.001);
        }

        [Fact]
        public void CableBracingTruss_CablesStayInTensionAndPolylinesAreAdded()
        {
            var c = new GHComponent_CableBracingTruss();
            int before = Rhino.RhinoDoc.ActiveDoc.Objects.Count;
            // The first solve builds the truss twice (RAZ, then the new L0); each rebuild's two cable
            // polylines replace the previous ones.
            GH_Document doc = Run.Solve(c, 5.0, 2000, true);
            Assert.Equal(before + 2, Rhino.RhinoDoc.ActiveDoc.Objects.Count);
            SolveUntil(doc, () => c.rel, 200);
            Assert.Equal(before + 2, Rhino.RhinoDoc.ActiveDoc.Objects.Count);
            NoErrors(c);
            IGH_DataTree xt = Out(c, 2);
            IGH_DataTree n = Out(c, 7);
            Assert.True(Nums(n, 9).All(t => t > 0) && Nums(n, 10).All(t => t > 0));
            // The corner at x = 3 (top) joins bars 0, 1, 3 and node 1 of the bottom cable.
            Vector3d p = Vecs(xt, 0)[1];
            Assert.True((p - Vecs(xt, 1)[0]).Length < 1e-6 && (p - Vecs(xt, 3)[0]).Length < 1e-6 && (p - Vecs(xt, 10)[1]).Length < 1e-6);
            Assert.True(Vecs(xt, 6)[1].Z < 6);
            // L0 is the cables' rest length: longer cables carry less tension.
            double t5 = Nums(n, 9).Sum();
            Run.Set(c, 5.5);
            doc.NewSolution(false);
            SolveUntil(doc, () => c.rel, 200);
            Assert.True(Nums(Out(c, 7), 9).Sum() < t5);
        }

        [Fact]
        public void Pantin_JointIsOnePointWhereForcesBalance()
        {
            var c = new GHComponent_Pantin();
            double s = Math.Sqrt(3);
            GH_Document doc = Run.Solve(c, new Point3d(2, 0, 0), new Point3d(-1, s, 0), new Point3d(-1, -s, 0), 1.8, 1.8, 1.8, 200000, 50, false);
            Assert.True(doc.RunMessageLoop(120000));
            NoErrors(c);
            Assert.Contains(c.RuntimeMessages(GH_RuntimeMessageLevel.Remark).Last(), new[] { "stoped", "ended" });
            IGH_DataTree xt = Out(c, 2);
            IGH_DataTree n = Out(c, 8);
            Vector3d j = Vecs(xt, 0)[9];
            Assert.True(j.Z < 0);
            Vector3d sum = new Vector3d(0, 0, -196.2 - 2 * 0.981);
            for (int e = 0; e < 3; e++)
            {
                Assert.True((Vecs(xt, e)[9] - j).Length < 1e-6);
                Vector3d u = Vecs(xt, e)[8] - j;
                u.Unitize();
                sum += Nums(n, e).Last() * u;
            }
            Assert.True(sum.Length < 1e-3 * 198.162, "unbalanced: " + sum);
        }

        [Fact]
        public void MarsupilamiPlugin_LoadsAndCreatesEveryComponent()
        {
            var info = new MarsupilamiInfo();
            Assert.Equal("Marsupilami", info.AssemblyName);
            Assert.Equal("Plugin Author", info.AuthorName);
            var types = typeof(MarsupilamiInfo).Assembly.GetTypes().Where(t => typeof(GH_Component).IsAssignableFrom(t) && !t.IsAbstract).ToList();
            Assert.Equal(6, types.Count);
            foreach (Type t in types)
            {
                var c = (GH_Component)Activator.CreateInstance(t);
                Assert.NotEqual(Guid.Empty, c.ComponentGuid);
            }
            Assert.Contains(typeof(GHComponent_Pantin), types);
        }

        // ---- the solver's rules, through DRRelax directly ----

        /// <summary>Steps until Ect is below Eclim (a fresh solver is above it), then lets it settle.</summary>
        static void Relax(DRRelax r, int max)
        {
            Assert.True(r.Ect > r.Eclim, "fresh Ect = " + r.Ect);
            int k = 0;
            while (!(r.Ect < r.Eclim) && k++ < max) r.Run();
            Assert.True(r.Ect < r.Eclim, "not converged: Ect = " + r.Ect);
            for (int i = 0; i < 2000; i++) r.Run();
        }

        static Vector3d[] Pts(params double[] c)
        {
            return Enumerable.Range(0, c.Length / 3).Select(i => new Vector3d(c[3 * i], c[3 * i + 1], c[3 * i + 2])).ToArray();
        }

        /// <summary>Beam 0-4 along x, EI = 10, EA = 1000, pinned at node 0, a unit load at node 2; node 4 pinned, or on a spring (kxy, kxy, 100).</summary>
        static DRRelax SupportedBeam(double kxy, bool pin)
        {
            DRElement[] el = { DRBeamElement.CreateSimpleBeamElement(0, Pts(0, 0, 0, 1, 0, 0, 2, 0, 0, 3, 0, 0, 4, 0, 0), new[] { 1.0, 1.0, 1.0, 1.0 }, Pts(0, 0, 0, 0, 0, 0, 0, 0, -1, 0, 0, 0, 0, 0, 0), 1.0) };
            el[0].E = 10;
            el[0].S = 100;
            el[0].I = 1;
            var cs = new List<DRConstraint> { DRKinematicConstraint.CreateSphericalConstraint(0, 0) };
            cs.Add(pin ? (DRConstraint)DRKinematicConstraint.CreateSphericalConstraint(0, 4) : DRMechanicalConstraint.CreateSpringConstraint(0, 4, new Vector3d(4, 0, 0), kxy, kxy, 100));
            return new DRRelax(el, cs);
        }

        static double Stretch(Vector3d[] x)
        {
            return Enumerable.Range(0, x.Length - 1).Sum(i => (x[i + 1] - x[i]).Length - 1);
        }

        [Fact]
        public void Solver_KineticDampingStopsOnlyAtEquilibrium()
        {
            DRRelax r = SupportedBeam(0, true);
            Assert.True(r.Ect > r.Eclim);
            int k = 0;
            while (!(r.Ect < r.Eclim) && k++ < 100000) r.Run();
            // Once below the limit the energy stays there, and the free nodes are in balance.
            Vector3d[] r0 = Vecs(r.GHTree_Rt(), 0).ToArray();
            for (int i = 0; i < 200; i++)
            {
                r.Run();
                Assert.True(r.Ect < r.Eclim, "after " + k + " + " + i + " steps Ect = " + r.Ect);
            }
            Assert.True(r0.Skip(1).Take(3).All(f => f.Length < 1e-7));
        }

        static Vector3d[] Relaxed(DRRelax r)
        {
            Relax(r, 100000);
            return r.Xt[0];
        }

        [Fact]
        public void Solver_PinHoldsSpringYieldsAndAZeroStiffnessAxisIsFree()
        {
            Vector3d[] pin = Relaxed(SupportedBeam(0, true)), roller = Relaxed(SupportedBeam(0, false)), spring = Relaxed(SupportedBeam(1e4, false));
            Assert.True(pin[2].Z < -0.01 && roller[2].Z < -0.01);
            Assert.True((pin[4] - new Vector3d(4, 0, 0)).Length < 1e-9);
            // A held end makes the sagging beam stretch; an end free in x lets it slide in instead.
            Assert.True(Stretch(pin) > 1e-3 && Stretch(spring) > 0.5 * Stretch(pin));
            Assert.True(Math.Abs(Stretch(roller)) < 0.1 * Stretch(pin) && roller[4].X < 4 - 1e-3);
            Assert.True(Math.Abs(spring[4].X - 4) < 1e-3);
            // Either spring carries half the load: z = -0.5 / kz.
            Assert.InRange(roller[4].Z, -0.005 * 1.02, -0.005 * 0.98);
            Assert.InRange(spring[4].Z, -0.005 * 1.03, -0.005 * 0.97);
        }

        [Fact]
        public void Solver_JointSumsTheForcesOfItsNodes()
        {
            // Two cables pinned at (-1,0,0) and (2,0,0), joined at (0,0,0); only cable 0 carries the load there.
            DRElement[] el =
            {
                DRCableElement.CreateSimpleCableElement(0, Pts(-1, 0, 0, 0, 0, 0), new[] { 1.0 }, Pts(0, 0, 0, 0, 0, -1), 1.0),
                DRCableElement.CreateSimpleCableElement(1, Pts(2, 0, 0, 0, 0, 0), new[] { 2.0 }, Pts(0, 0, 0, 0, 0, 0), 1.0)
            };
            var r = new DRRelax(el, new List<DRConstraint>
            {
                DRKinematicConstraint.CreateSphericalConstraint(0, 0),
                DRKinematicConstraint.CreateSphericalConstraint(1, 0),
                DRLinkConstraint.CreateMultipleJointConstraint(new[] { 0, 1 }, new[] { 1, 1 })
            });
            Relax(r, 200000);
            Vector3d j = r.Xt[0][1];
            Assert.True((r.Xt[1][1] - j).Length < 1e-9 && j.Z < 0);
            IGH_DataTree n = r.GHTree_N();
            Vector3d u0 = r.Xt[0][0] - j, u1 = r.Xt[1][0] - j;
            u0.Unitize();
            u1.Unitize();
            Vector3d sum = Nums(n, 0)[0] * u0 + Nums(n, 1)[0] * u1 + new Vector3d(0, 0, -1);
            Assert.True(Nums(n, 1)[0] > 0 && sum.Length < 1e-3, "unbalanced: " + sum);
        }

        [Fact]
        public void Solver_SlidingCableHasOneTensionOnBothSidesOfANode()
        {
            // A ring at node 1 of a sliding cable of rest length 5 between pins (0,0,0) and (4,0,1),
            // pulled down by a unit load: equal tension on both sides puts both segments at the same slope.
            DRElement[] el = { DRCableElement.CreateSlindingCableElement(0, Pts(0, 0, 0, 1, 0, -1, 4, 0, 1), 5.0, Pts(0, 0, 0, 0, 0, -1, 0, 0, 0), 1.0) };
            var r = new DRRelax(el, new List<DRConstraint> { DRKinematicConstraint.CreateSphericalConstraint(0, 0), DRKinematicConstraint.CreateSphericalConstraint(0, 2) });
            Relax(r, 200000);
            Vector3d[] x = r.Xt[0];
            Vector3d u0 = x[0] - x[1], u1 = x[2] - x[1];
            u0.Unitize();
            u1.Unitize();
            Assert.Equal(0.0, u0.X + u1.X, 4);
            double t = Nums(r.GHTree_N(), 0)[0];
            Assert.InRange(t * (u0.Z + u1.Z), 0.999, 1.001);
        }
    }
}
