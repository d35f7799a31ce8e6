using System;
using System.Collections.Generic;
using System.Linq;
using Gridshell.GSModel;
using Gridshell.Tools;
using Rhino.Geometry;
using Xunit;

namespace PluginTests
{
    /// <summary>
    /// Directrix, Compass, Compass_1, Compass_2, OrientPolylines, TrimPolylinesByBRep and PyScripts.
    /// The components are expired, so each test makes the tool calls their SolveInstance makes.
    /// </summary>
    public class CompassTests
    {
        const double Tol = 1e-3;

        /// <summary>Bilinear patch z = k x y over [-a, a]², a hyperbolic paraboloid (flat for k = 0).
        /// Its normal points up, or down when flipped.</summary>
        static Brep Hypar(double k, double a, bool flip = false)
        {
            var p = new[] { new Point3d(-a, -a, k * a * a), new Point3d(a, -a, -k * a * a), new Point3d(a, a, k * a * a), new Point3d(-a, a, -k * a * a) };
            if (flip) return Brep.CreateFromCornerPoints(p[0], p[3], p[2], p[1], Tol);
            return Brep.CreateFromSurface(NurbsSurface.CreateFromCorners(p[0], p[1], p[2], p[3]));
        }

        static Curve Pl(params double[] xyz)
        {
            var pts = new List<Point3d>();
            for (int i = 0; i < xyz.Length; i += 3) pts.Add(new Point3d(xyz[i], xyz[i + 1], xyz[i + 2]));
            return new PolylineCurve(pts);
        }

        /// <summary>Four straight arms of length 2.3 from the origin, in the slot order of
        /// PrepareDirectrix: 0 and 2 along ±u, 1 and 3 along ±v (unit vectors in the XY plane).</summary>
        static Curve[] Arms(double ux, double uy, double vx, double vy)
        {
            double L = 2.3;
            return new[] { Pl(0, 0, 0, L * ux, L * uy, 0), Pl(0, 0, 0, L * vx, L * vy, 0), Pl(0, 0, 0, -L * ux, -L * uy, 0), Pl(0, 0, 0, -L * vx, -L * vy, 0) };
        }

        static void Near(Point3d expected, Point3d actual)
        {
            Assert.True(expected.DistanceTo(actual) < Tol, "expected " + expected + ", got " + actual);
        }

        static double Above(Point3d p, double k)
        {
            return p.Z - k * p.X * p.Y;
        }

        /// <summary>count lines of n nodes each, w apart, all on z = k x y.</summary>
        static void AssertLines(List<Polyline> lines, int count, int n, double w, double k)
        {
            Assert.Equal(count, lines.Count);
            foreach (Polyline pl in lines)
            {
                Assert.Equal(n, pl.Count);
                for (int i = 0; i < n; i++)
                {
                    Assert.InRange(Above(pl[i], k), -Tol, Tol);
                    if (i > 0) Assert.InRange(pl[i].DistanceTo(pl[i - 1]), w - Tol, w + Tol);
                }
            }
        }

        [Fact]
        public void Directrix_SplitsTwoCrossingCurvesIntoFourArmsStartingAtTheCrossing()
        {
            // As GHComponent_Directrix with its default tolerances 0.001 and 0.
            Curve d1 = Pl(-3, 0, 0, -1, 0, 0, 2, 0, 0);
            Curve d2 = Pl(1, -2, 0, 1, 3, 0);
            Point3d pt = new Point3d();
            Vector3d[] tg = new Vector3d[4];
            int flag = -1;
            Curve[] arms = new Compass(0.001, 0).PrepareDirectrix(d1, d2, ref pt, ref tg, ref flag);

            Assert.Equal(0, flag);
            Near(new Point3d(1, 0, 0), pt);
            // Slots 0 and 2 are D1's arms, 1 and 3 D2's; each runs from the crossing to an end.
            var ends = new[] { new Point3d(2, 0, 0), new Point3d(1, 3, 0), new Point3d(-3, 0, 0), new Point3d(1, -2, 0) };
            for (int i = 0; i < 4; i++)
            {
                Near(pt, arms[i].PointAtStart);
                Near(ends[i], arms[i].PointAtEnd);
                Vector3d d = ends[i] - pt;
                d.Unitize();
                Assert.True((tg[i] - d).Length < Tol, "tangent " + i + ": " + tg[i]);
            }
        }

        [Theory]
        [InlineData(1.0, 1.0, 1)]   // a parallel line: the curves don't meet (CurveCurve gives null)
        [InlineData(-1.0, 1.0, 2)]  // a zigzag crossing D1 twice
        public void Directrix_FlagsCurvesThatDoNotCrossExactlyOnce(double yEnds, double yMiddle, int expected)
        {
            Point3d pt = new Point3d(7, 7, 7);
            Vector3d[] tg = null;
            int flag = -1;
            Curve[] arms = new Compass(0.001, 0).PrepareDirectrix(Pl(-3, 0, 0, 3, 0, 0), Pl(-2, yEnds, 0, 0, yMiddle, 0, 2, yEnds, 0), ref pt, ref tg, ref flag);

            Assert.Equal(expected, flag);
            Assert.All(arms, c => Assert.Null(c));
            Assert.Equal(new Point3d(7, 7, 7), pt);
            // Meshing from these two curves reports the flag instead of meshing.
            int[] res;
            TimeSpan[] ts;
            Assert.Null(new Compass(0.001, 0).CompassMethod(Hypar(0, 5), Pl(-3, 0, 0, 3, 0, 0), Pl(-2, yEnds, 0, 0, yMiddle, 0, 2, yEnds, 0), 1.0, 1, out res, out ts));
            Assert.Equal(expected, res[0]);
        }

        [Theory]
        [InlineData(0.0, 60.0, 1)]   // flat Brep, arms 60° apart: rhombi
        [InlineData(0.0, 90.0, 2)]   // refine factor 2 keeps every other line
        [InlineData(0.15, 90.0, 1)]  // hyperbolic paraboloid z = 0.15 x y, arms on its two rulings
        public void Compass_MeshesTheBrepIntoRhombiOfSideW(double k, double angle, int rf)
        {
            // As GHComponent_CompassMeshBrep (w = 1, tolerances 0.001 and 0).
            double a = angle * Math.PI / 180;
            int[] res;
            TimeSpan[] ts;
            Point3d?[,] T = new Compass(0.001, 0).CompassMethod(Hypar(k, 5), Arms(1, 0, Math.Cos(a), Math.Sin(a)), 1.0, rf, out res, out ts);

            // Each arm takes 3 nodes (0, 1, 2), so 5 x 5 nodes; rf = 2 keeps lines 0 and ±2.
            AssertLines(RHFunctions.GetPolylinesH(T), 4 / rf + 1, 5, 1.0, k);
            AssertLines(RHFunctions.GetPolylinesV(T), 4 / rf + 1, 5, 1.0, k);
            if (rf == 1)
            {
                Assert.Equal(7, RHFunctions.GetPolylinesD1(T).Count);
                Assert.Equal(7, RHFunctions.GetPolylinesD2(T).Count);
            }
        }

        [Fact]
        public void MeshDirectrix_AnArmThatCantBeWalkedKeepsOnlyItsStart()
        {
            Curve arm = Pl(0, 0, 0, 0.5, 0, 0);
            int res = -1;
            TimeSpan ts = TimeSpan.Zero;
            var g = new GSCompass();
            g.IntersectionTolerance = 0.001;
            Assert.Equal(new[] { Point3d.Origin }, new Compass(0.001, 0).MeshDirectrix(Hypar(0, 5), arm, 1, ref res, ref ts));
            Assert.Equal(new[] { Point3d.Origin }, g.MeshDirectrix(Hypar(0, 5), arm, 1, ref res, ref ts));
            // A closed curve is cut twice around its start: it can't be walked either.
            Assert.Equal(new[] { Point3d.Origin }, PyScripts.MeshDirectrix(Pl(0, 0, 0, 2, 0, 0, 2, 2, 0, 0, 2, 0, 0, 0, 0), 1, 0.001, 0));
            // The grid is meshed from the other three arms.
            Curve[] arms = Arms(1, 0, 0, 1);
            arms[0] = arm;
            int[] r;
            TimeSpan[] t;
            AssertLines(RHFunctions.GetPolylinesV(new Compass(0.001, 0).CompassMethod(Hypar(0, 5), arms, 1.0, 1, out r, out t)), 3, 5, 1.0, 0);
        }

        [Fact]
        public void SortContourPoints_KeepsPointsAtTheSameAngle()
        {
            // A closed square contour, its first point repeated at the end.
            var pts = new List<Point3d> { new Point3d(1, 0, 0), new Point3d(0, 1, 0), new Point3d(-1, 0, 0), new Point3d(0, -1, 0), new Point3d(1, 0, 0) };
            Assert.Equal(new[] { pts[3], pts[0], pts[0], pts[1], pts[2] }, RHFunctions.SortContourPoints(pts, Point3d.Origin));
        }

        [Fact]
        public void Compass1_MeshesAtWOverRfAndKeepsEveryRfthLine()
        {
            // As GHComponent_CompassMeshBrep_1 (w = 1, rf = 2, wraps 0, not parallel) on z = 0.15 x y.
            var compass = new GSCompass();
            compass.IntersectionTolerance = 0.001;
            compass.OverlapTolerance = 0;
            compass._isParallel = false;
            int[] origin, res;
            TimeSpan[] ts;
            int rf = 2;
            Point3d?[,] T = compass.CompassMethod_Parallel(Hypar(0.15, 5), Arms(1, 0, 0, 1), 1.0 / rf, out origin, out res, out ts);

            // 5 nodes 0.5 apart per arm: a 9 x 9 grid with the crossing at its centre.
            Assert.Equal(new[] { 4, 4 }, origin);
            Near(Point3d.Origin, T[origin[0], origin[1]].Value);
            AssertLines(compass.GetPolylines_H(T, origin, rf), 5, 9, 0.5, 0.15);
            AssertLines(compass.GetPolylines_V(T, origin, rf), 5, 9, 0.5, 0.15);
            Assert.Equal(7, compass.GetPolylines_D1(T, origin, rf, 0).Count);
            Assert.Equal(7, compass.GetPolylines_D2(T, origin, rf, 0).Count);
        }

        [Fact]
        public void Compass2_MeshesWithStepsWhAndWvInParallel()
        {
            // As GHComponent_CompassMeshBrep_2 (wh = 1, wv = 0.5, rf = 1, parallel) on z = 0.15 x y.
            var compass = new GSCompass();
            compass.IntersectionTolerance = 0.001;
            compass.OverlapTolerance = 0;
            compass._isParallel = true;
            int[] origin, res;
            TimeSpan[] ts;
            Point3d?[,] T = compass.CompassMethod_Parallel(Hypar(0.15, 5), Arms(1, 0, 0, 1), 1.0, 0.5, out origin, out res, out ts);

            // Arms 0 and 2 take 3 nodes 1 apart, arms 1 and 3 five nodes 0.5 apart: 9 rows of 5.
            Assert.Equal(new[] { 4, 2 }, origin);
            Near(Point3d.Origin, T[origin[0], origin[1]].Value);
            AssertLines(compass.GetPolylines_H(T, origin, 1), 9, 5, 1.0, 0.15);
            AssertLines(compass.GetPolylines_V(T, origin, 1), 5, 9, 0.5, 0.15);
        }

        /// <summary>Sorted line indices must be every rf-th one over [lo, hi], none missing.</summary>
        static void AssertEveryRfth(List<int> kept, int lo, int hi, int rf, int crossing, bool throughCrossing, string family)
        {
            kept.Sort();
            string s = family + " kept " + string.Join(",", kept);
            Assert.True(kept.Count > 0 && kept[0] - lo < rf && hi - kept.Last() < rf, s);
            for (int i = 1; i < kept.Count; i++) Assert.True(kept[i] - kept[i - 1] == rf, s);
            Assert.True(kept.Contains(crossing) == throughCrossing, s);
        }

        static List<int> Index(List<Polyline> lines, Func<Point3d, double> index)
        {
            var kept = new List<int>();
            foreach (Polyline pl in lines)
            {
                // Each polyline is one whole line of the table.
                Assert.All(pl, p => Assert.Equal(index(pl[0]), index(p)));
                kept.Add((int)index(pl[0]));
            }
            return kept;
        }

        [Theory]
        [InlineData(1, 0)]
        [InlineData(2, 0)]
        [InlineData(2, 1)]
        [InlineData(3, 1)]
        public void GetPolylines_KeepEveryRfthLineFromTheCrossingShiftedByTheWrap(int rf, int wrap)
        {
            // A full table of 5 rows and 6 columns, T[r, c] = (c, r, 0), crossing at row 2, column 3.
            var T = new Point3d?[5, 6];
            for (int r = 0; r < 5; r++) for (int c = 0; c < 6; c++) T[r, c] = new Point3d(c, r, 0);
            int[] o = { 2, 3 };
            var g = new GSCompass();
            bool wrapped = wrap % rf != 0;

            AssertEveryRfth(Index(g.GetPolylines_H(T, o, rf), p => p.Y), 0, 4, rf, 2, true, "H");
            AssertEveryRfth(Index(g.GetPolylines_V(T, o, rf), p => p.X), 0, 5, rf, 3, true, "V");
            // Diagonals of two or more nodes: row + column in [1, 8], column - row in [-3, 4].
            AssertEveryRfth(Index(g.GetPolylines_D1(T, o, rf, wrap), p => p.X + p.Y), 1, 8, rf, 5, !wrapped, "D1");
            AssertEveryRfth(Index(g.GetPolylines_D2(T, o, rf, wrap), p => p.X - p.Y), -3, 4, rf, 1, !wrapped, "D2");
        }

        [Fact]
        public void OrientPolylines_TurnsEachPolylineToRunAlongTheGuide()
        {
            // As GHComponent_OrientPolylines: curves and a guide vector in, polylines out.
            var curves = new List<Curve> { Pl(0, 0, 0, 1, 1, 0, 2, 0, 0), Pl(2, 3, 0, 1, 2, 0, 0, 3, 0) };
            List<Polyline> pls;
            List<bool> reversed = RHFunctions.OrientPolylineCurves(curves, new Vector3d(1, 0, 0), out pls);

            Assert.Equal(new[] { false, true }, reversed);
            Near(new Point3d(0, 3, 0), pls[1][0]);
            Near(new Point3d(2, 3, 0), pls[1].Last);
        }

        [Theory]
        [InlineData(0.2, 1.0, -1.0, 0.0, false)]  // two tangents ahead, one behind: kept, though it ends behind its start
        [InlineData(-0.2, 1.0, 1.0, 0.0, true)]   // two behind, one ahead: reversed, though it ends ahead
        [InlineData(0.0, 1.0, 0.0, 1.0, false)]   // all perpendicular: a tie keeps it
        public void OrientPolyline_ReversesByAVoteOfTheTangents(double ax, double ay, double bx, double by, bool expected)
        {
            // Segments a, a, b from the origin, against the guide (1, 0, 0).
            var pl = new Polyline(new[] { new Point3d(0, 0, 0), new Point3d(ax, ay, 0), new Point3d(2 * ax, 2 * ay, 0), new Point3d(2 * ax + bx, 2 * ay + by, 0) });
            Assert.Equal(expected, RHFunctions.OrientPolyline(pl, new Vector3d(1, 0, 0)));
            Near(expected ? new Point3d(2 * ax + bx, 2 * ay + by, 0) : Point3d.Origin, pl[0]);
        }

        [Theory]
        [InlineData(1, 2)]
        [InlineData(-1, 1)]
        [InlineData(0, 3)]
        public void TrimPolylinesByBRep_KeepsThePiecesOnTheChosenSide(int output, int pieces)
        {
            // As GHComponent_TrimPolylinesByBRep: a W crossing z = 0.15 x y twice, above at both ends.
            var w = new Polyline(new[] { new Point3d(-2, 1, 1.5), new Point3d(-1, 1, -1.5), new Point3d(1, 1, -1.5), new Point3d(2, 1, 1.5) });
            List<Polyline> kept = RHFunctions.TrimPolylineCurvesByBrep(new List<Curve> { new PolylineCurve(w) }, Hypar(0.15, 5), output, true, 0.001);

            Assert.Equal(pieces, kept.Count);
            foreach (Polyline pl in kept)
            {
                Assert.All(pl, p => Assert.True(Above(p, 0.15) * output > -Tol, "wrong side: " + p));
                Assert.Contains(pl, p => Math.Abs(Above(p, 0.15)) < Tol);
            }
            // Keeping all, the pieces make up the whole polyline.
            if (output == 0) Assert.Equal(w.Length, kept.Sum(p => p.Length), 3);
        }

        [Theory]
        [InlineData(1, true, false, true, false)]
        [InlineData(-1, true, false, false, true)]
        [InlineData(0, true, false, true, true)]
        [InlineData(1, false, false, true, true)]  // not sorted: both kept
        [InlineData(1, true, true, false, true)]   // the Brep's normal points down, so "above" is below
        public void TrimPolylinesByBRep_SortsPolylinesThatDoNotCrossByTheBrepNormal(int output, bool includeNonSecant, bool flip, bool keepUpper, bool keepLower)
        {
            var curves = new List<Curve> { Pl(-1, 0, 1, 1, 0, 1), Pl(-1, 0, -1, 1, 0, -1) };
            List<Polyline> kept = RHFunctions.TrimPolylineCurvesByBrep(curves, Hypar(0, 5, flip), output, includeNonSecant, 0.001);

            Assert.Equal(keepUpper, kept.Any(p => p[0].Z > 0));
            Assert.Equal(keepLower, kept.Any(p => p[0].Z < 0));
            Assert.Equal((keepUpper ? 1 : 0) + (keepLower ? 1 : 0), kept.Count);
        }

        [Fact]
        public void PyScripts_MeshesAQuadrantOfRhombiAndSnapsPointsToTheBrep()
        {
            Brep srf = Hypar(0.15, 5);
            List<Point3d> a = PyScripts.MeshDirectrix(Pl(0, 0, 0, 2.3, 0, 0), 1, 0.001, 0);
            List<Point3d> b = PyScripts.MeshDirectrix(Pl(0, 0, 0, 0, 2.3, 0), 1, 0.001, 0);
            Point3d?[,] q = PyScripts.MeshQuadrant(srf, a, b, 1, 0.001);

            List<Polyline> h = PyScripts.GetPolylinesH(q);
            AssertLines(h, 3, 3, 1, 0.15);
            AssertLines(PyScripts.GetPolylinesV(q), 3, 3, 1, 0.15);

            // Nodes lifted 0.3 along the surface normal (-k y, -k x, 1) snap back onto themselves.
            var nodes = h.SelectMany(pl => pl).ToList();
            var lifted = nodes.Select(p => { var n = new Vector3d(-0.15 * p.Y, -0.15 * p.X, 1); n.Unitize(); return p + 0.3 * n; }).ToList();
            List<Point3d> snapped = PyScripts.ClosestPoints(srf, lifted);
            for (int i = 0; i < nodes.Count; i++) Near(nodes[i], snapped[i]);

            // A Brep that cuts the compass circle of cell (1, 1) only near the node (0, 0) leaves a
            // gap there, and the gap ends the row.
            Brep cut = Brep.CreateFromCornerPoints(new Point3d(0.6, -0.4, -1), new Point3d(-0.4, 0.6, -1), new Point3d(-0.4, 0.6, 1), new Point3d(0.6, -0.4, 1), 0.001);
            q = PyScripts.MeshQuadrant(cut, new List<Point3d> { Point3d.Origin, new Point3d(1, 0, 0), new Point3d(2, 0, 0) }, new List<Point3d> { Point3d.Origin, new Point3d(0, 1, 0) }, 1, 0.001);
            Assert.Null(q[1, 1]);
            Assert.Null(q[1, 2]);
        }
    }
}
