/*
 * Lays a grid of points over a Brep surface by the compass method, starting from two directrix
 * curves that cross once. PrepareDirectrix splits the two curves at their crossing into four
 * halves, and MeshDirectrix marks points along each half at a fixed straight-line step.
 * MeshQuadrant fills each sector between two neighbouring halves cell by cell, putting each new
 * point on the surface at set distances from two known points. MergeQuadrants then joins the four
 * sectors into one nullable grid around the crossing. The CompassMethod variants run these steps
 * in that order, and the GetPolylines methods read rows, columns or diagonals of the finished grid
 * back as polylines.
 */
using System;
using System.Diagnostics;
using System.Linq;

using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Rhino;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;

namespace Gridshell.GSModel
{
    /// <summary>
    /// Holds the tolerances for the RhinoCommon intersection calls, the step cap for walking a
    /// directrix, and the switch between parallel and sequential quadrant meshing.
    /// </summary>
    public class GSCompass
    {
        /// <summary>
        /// Passed to the CurveCurve, CurveSurface and CurveBrep calls below; CurveBrep takes only
        /// this one of the two tolerances.
        /// </summary>
        private double _tolerance_intersection;
        private double _tolerance_overlap;
        /// <summary>
        /// Caps the loop in MeshDirectrix, so one directrix yields at most this many points plus
        /// two.
        /// </summary>
        private int _iteration_max = 100;
        // Quadrants
        static List<Point3d?[,]> Q;

        /// <summary>
        /// Read only by the CompassMethod_Parallel overloads: true runs the four MeshQuadrant calls
        /// through Parallel.For, false runs them in a plain loop.
        /// </summary>
        public bool _isParallel = true;

        /// <summary>
        /// Both tolerances default to 0.0001; the iteration cap keeps its field default of 100.
        /// </summary>
        public GSCompass()
        {
            _tolerance_intersection = 0.0001;
            _tolerance_overlap = 0.0001;

        }

        public GSCompass(double intersection_tolerance, double overlap_tolerance)
        {
            _tolerance_intersection = intersection_tolerance;
            _tolerance_overlap = overlap_tolerance;
        }

        public double IntersectionTolerance
        {
            get { return _tolerance_intersection; }
            set { _tolerance_intersection = value; }
        }

        public double OverlapTolerance
        {
            get { return _tolerance_overlap; }
            set { _tolerance_overlap = value; }
        }

        public int MaxIteration
        {
            get { return _iteration_max; }
            set { _iteration_max = value; }
        }

        /// <summary>
        /// Splits D1 and D2 at their single crossing into four pieces, ordered D1 half, D2 half,
        /// other D1 half, other D2 half. In that order each index and the next (0-1, 1-2, 2-3, 3-0)
        /// bound one sector. res is 0 on success, 1 when the intersection call returns null, 2 when
        /// it finds zero or several events, and 3 for an overlap. On failure the returned array
        /// holds four nulls, tangents holds four zero vectors and intersectionPoint is left as it
        /// was.
        /// </summary>
        public Curve[] PrepareDirectrix(Curve D1, Curve D2, ref Point3d intersectionPoint, ref Vector3d[] tangents, ref int res)
        {
            Curve[] tmp_sub;
            Point3d tmp_pt;
            double tmp_prmt;

            Curve[] D_out = new Curve[4];
            tangents = new Vector3d[4];

            // Trouver l'intersection
            CurveIntersections D12_crv = Rhino.Geometry.Intersect.Intersection.CurveCurve(D1, D2, _tolerance_intersection, _tolerance_overlap);
            // Check si n'intersecte pas
            if (D12_crv == null)
            {
                res = 1;
                return D_out;
            }
            // check si n'intersecte pas une fois
            if (D12_crv.Count != 1)
            {
                res = 2;
                return D_out;
            }

            // check si n'intersecte pas un tronçon (overlap)
            if (D12_crv[0].IsOverlap)
            {
                res = 3;
                return D_out;
            }

            // Sépare les courbe à point d'intersection
            tmp_pt = D12_crv[0].PointA;
            tmp_prmt = D12_crv[0].ParameterA;
            // Point3d == is exact, with no tolerance. In the else branch the second piece begins
            // at the split parameter and goes to D_out[0], while the first piece is reversed so
            // that it also begins there, in D_out[2].
            tmp_sub = D1.Split(tmp_prmt);
            if (tmp_sub[0].PointAtStart == tmp_pt)
            {
                D_out[0] = tmp_sub[0];
                tmp_sub[1].Reverse();
                D_out[2] = tmp_sub[1];
            }
            else
            {
                D_out[0] = tmp_sub[1];
                tmp_sub[0].Reverse();
                D_out[2] = tmp_sub[0];
            }

            // faire pareil que en haut mais cette fois-ci pour l'autre directrice
            tmp_pt = D12_crv[0].PointB;
            tmp_prmt = D12_crv[0].ParameterB;
            tmp_sub = D2.Split(tmp_prmt);
            if (tmp_sub[0].PointAtStart == tmp_pt)
            {
                D_out[1] = tmp_sub[0];
                tmp_sub[1].Reverse();
                D_out[3] = tmp_sub[1];
            }
            else
            {
                D_out[1] = tmp_sub[1];
                tmp_sub[0].Reverse();
                D_out[3] = tmp_sub[0];
            }

            // Each tangent is taken at the start of its piece and unitized, so the four entries
            // are unit directions leaving the split point.
            for (int i = 0; i < D_out.Length; i++)
            {
                tangents[i] = D_out[i].TangentAtStart;
                tangents[i].Unitize();
            }

            // output
            intersectionPoint = tmp_pt;
            res = 0;
            return D_out;
        }

        /// <summary>
        /// Walks along dx_crv from its start, placing points at straight-line distance w from the
        /// previous point. Each step intersects the curve with a sphere of radius w around the last
        /// point. res is always set to 0 and ts receives the elapsed time.
        /// </summary>
        public List<Point3d> MeshDirectrix(Brep srf, Curve dx_crv, double w, ref int res, ref TimeSpan ts)
        {
            Stopwatch stopWatch = new Stopwatch();
            stopWatch.Restart();

            // i mirrors dx_pts.Count throughout, so dx_pts[i - 2] inside the loop is the point
            // before the last one.
            int i = 0;
            int iter = 0;

            CurveIntersections curve_crvs;
            Sphere compass;
            List<Point3d> dx_pts = new List<Point3d>();

            dx_pts.Add(dx_crv.PointAtStart);
            i++;

            compass = new Sphere(dx_crv.PointAtStart, w);
            curve_crvs = Rhino.Geometry.Intersect.Intersection.CurveSurface(dx_crv, compass.ToNurbsSurface(), _tolerance_intersection, _tolerance_overlap);
            // The first step takes the first hit. A curve shorter than w gives no hit, and then
            // keeps only its start point.
            if (curve_crvs == null || curve_crvs.Count == 0)
            {
                res = 0;
                ts = stopWatch.Elapsed;
                return dx_pts;
            }
            dx_pts.Add(curve_crvs[0].PointA);
            i++;

            // While the walk is inside the curve, each sphere around the last point meets the
            // curve twice: once near the point before last and once ahead. The hit farther than w
            // from the point before last is the forward one. Example with w = 1 on a straight
            // curve of length 3.5: after points 0 and 1, the sphere at 1 hits 0 and 2, and 2 is
            // kept since 2 > 1. The sphere at 2 adds 3, and the sphere at 3 finds only 2, so the
            // walk ends with 0, 1, 2, 3.
            do
            {
                compass = new Sphere(dx_pts.Last(), w);
                curve_crvs = Rhino.Geometry.Intersect.Intersection.CurveSurface(dx_crv, compass.ToNurbsSurface(), _tolerance_intersection, _tolerance_overlap);
                foreach (IntersectionEvent pt in curve_crvs)
                {
                    if (pt.PointA.DistanceTo(dx_pts[i - 2]) > w)
                    {
                        dx_pts.Add(pt.PointA);
                        i++;
                        break;
                    }
                }
                // The loop goes on only while the sphere cuts the curve exactly twice; near the
                // end of a simple curve only the backward hit remains. A pass that adds no point
                // still counts toward _iteration_max.
                iter++;
            } while (curve_crvs.Count == 2 & iter < _iteration_max);

            // output
            res = 0;

            ts = stopWatch.Elapsed;
            stopWatch.Stop();

            return dx_pts;
        }

        /// <summary>
        /// Fills a W by H grid with W = dxB.Count and H = dxA.Count. Q[0, j] holds dxA and Q[i, 0]
        /// holds dxB; both lists are taken to begin at the same point, since dxB[0] is never read
        /// and Q[0, 0] comes from dxA. Each cell Q[i+1, j] is built from its known neighbours
        /// Q[i+1, j-1] and Q[i, j]. Points at distance w from both lie on the circle where their
        /// spheres meet, and that circle is cut with srf. The local Q hides the static field.
        /// </summary>
        public Point3d?[,] MeshQuadrant(Brep srf, List<Point3d> dxA, List<Point3d> dxB, double w, ref int res, ref TimeSpan ts)
        {

            Stopwatch stopWatch = new Stopwatch();
            stopWatch.Restart();

            Sphere compA, compB;
            Circle intInt;
            Curve[] intOvl;
            Point3d[] intPts;
            int W = dxB.Count; int H = dxA.Count;

            // initialisation de l'output. Les bords de la grille sont les zones de contrôle
            Point3d?[,] Q = new Point3d?[W, H];

            for (int j = 0; j < H; j++)
            {
                Q[0, j] = dxA[j];
            }
            // Filling runs along i, each pass needing the one before, and j rises inside it so
            // Q[i+1, j-1] is ready first. Example: dxA with 3 points and dxB with 2 give a 2 by 3
            // Q. Q[0, 0..2] is dxA and Q[1, 0] is dxB[1]. Q[1, 1] then comes from Q[1, 0] and Q[0,
            // 1], and Q[1, 2] from Q[1, 1] and Q[0, 2].
            for (int i = 0; i < W - 1; i++)
            {
                Q[i+1, 0] = dxB[i+1];

                for (int j = 1; j < H; j++)
                {
                    // A missing neighbour ends this pass, and its remaining cells keep their
                    // default null. Because Q[i+1, j] then stays null, the next pass also stops at
                    // this j or earlier.
                    if (!Q[i+1, j-1].HasValue || !Q[i, j].HasValue)
                    {
                        break;
                    }
                    compA = new Sphere(Q[i+1, j-1].Value, w);
                    compB = new Sphere(Q[i, j].Value, w);


                    Intersection.SphereSphere(compA, compB, out intInt);
                    Intersection.CurveBrep(intInt.ToNurbsCurve(), srf, _tolerance_intersection, out intOvl, out intPts);

                    // Fewer than two surface points on the circle ends the pass, leaving the rest
                    // of it null.
                    if (intPts.Length < 2)
                    {
                        break;
                    }
                    // The corner Q[i, j-1] is at distance w from both neighbours, so it lies on
                    // the circle and one hit falls near it; the new point is the other hit. Two
                    // points on a circle are at most twice its radius apart, and the test keeps
                    // the first hit farther than one radius from that corner. If none qualifies,
                    // the cell stays null and the next j breaks.
                    foreach (Point3d tmp_pt in intPts)
                    {
                        if (tmp_pt.DistanceTo(Q[i, j-1].Value) > intInt.Radius)
                        {
                            Q[i+1, j] = tmp_pt;
                            break;
                        }
                    }
                }
            }

            res = 0;
            ts = stopWatch.Elapsed;
            stopWatch.Stop();
            return Q;
        }

        /// <summary>
        /// Same grid and fill order as the single-width overload, but steps along j (the dxA
        /// direction) have length wA and steps along i (the dxB direction) have length wB. So the
        /// sphere around Q[i+1, j-1] has radius wA and the one around Q[i, j] has radius wB.
        /// CompassMethod passes wh as wA and wv as wB, matching the widths it used to mesh dx[0]
        /// and dx[2] versus dx[1] and dx[3].
        /// </summary>
        public Point3d?[,] MeshQuadrant(Brep srf, List<Point3d> dxA, List<Point3d> dxB, double wA, double wB, ref int res, ref TimeSpan ts)
        {

            Stopwatch stopWatch = new Stopwatch();
            stopWatch.Restart();

            Sphere compA, compB;
            Circle intInt;
            Curve[] intOvl;
            Point3d[] intPts;
            Vector3d vecAn, vecBa, vecBb;
            int W = dxB.Count; int H = dxA.Count;

            // initialisation de l'output. Les bords de la grille sont les zones de contrôle
            Point3d?[,] Q = new Point3d?[W, H];

            for (int j = 0; j < H; j++)
            {
                Q[0, j] = dxA[j];
            }
            for (int i = 0; i < W - 1; i++)
            {
                Q[i+1, 0] = dxB[i+1];

                for (int j = 1; j < H; j++)
                {
                    if (!Q[i+1, j-1].HasValue || !Q[i, j].HasValue)
                    {
                        break;
                    }
                    compA = new Sphere(Q[i+1, j-1].Value, wA);
                    compB = new Sphere(Q[i, j].Value, wB);


                    Intersection.SphereSphere(compA, compB, out intInt);
                    Intersection.CurveBrep(intInt.ToNurbsCurve(), srf, _tolerance_intersection, out intOvl, out intPts);

                    // Exactly two hits are required here, whereas the single-width overload
                    // accepts two or more; any other count ends the pass.
                    if (intPts.Length != 2)
                    {
                        break;
                    }

                    // The new point closes a parallelogram. vecAn is the step from Q[i, j-1] to
                    // Q[i+1, j-1], and the hit whose offset from Q[i, j] is closest to that step
                    // wins. The other hit lies near Q[i, j-1], whose offset from Q[i, j] points
                    // back along j instead. A tie goes to intPts[1].
                    vecAn = new Vector3d(Q[i+1, j-1].Value - Q[i, j-1].Value);
                    vecBa = new Vector3d(intPts[0] - Q[i, j].Value);
                    vecBb = new Vector3d(intPts[1] - Q[i, j].Value);

                    Vector3d diff = vecBa - vecAn;

                    if (diff.Length < (vecBb - vecAn).Length)
                    {
                        Q[i+1, j] = intPts[0];
                    }
                    else
                    {
                        Q[i+1, j] = intPts[1];
                    }
                }
            }

            res = 0;
            ts = stopWatch.Elapsed;
            stopWatch.Stop();

            return Q;
        }

        /// <summary>
        /// Places the four quadrants around one shared centre cell in an H by W grid indexed [row,
        /// column]. Rows follow the quadrants' first index: dx[1] toward lower rows for Q1 and Q2,
        /// dx[3] toward higher rows for Q3 and Q4. Columns follow the second index: dx[0] rightward
        /// for Q1 and Q4, dx[2] leftward for Q2 and Q3. The code relies on Q2 sharing Q1's first
        /// size and Q3's second, and on Q4 sharing Q3's first size and Q1's second.
        /// </summary>
        public Point3d?[,] MergeQuadrants(Point3d?[,] Q1, Point3d?[,] Q2, Point3d?[,] Q3, Point3d?[,] Q4)
        {
            // demi dimensions
            int Q12W = Q1.GetLength(1); int Q12H = Q1.GetLength(0);
            int Q34W = Q3.GetLength(1); int Q34H = Q3.GetLength(0);

            // dimensions totale / width, height
            int W = Q34W + Q12W - 1;
            int H = Q12H + Q34H - 1;

            //Q resultant
            Point3d?[,] Q = new Point3d?[H, W];

            for (int i = 0; i < Q1.GetLength(0); i++)
            {
                for (int j = 0; j < Q1.GetLength(1); j++)
                {
                    Q[Q12H - 1 - i, Q34W - 1 + j] = Q1[i, j];
                }
            }
            // Q2 starts at j = 1 because its j = 0 entries are the dx[1] points that Q1 already
            // wrote into the centre column.
            for (int i = 0; i < Q2.GetLength(0); i++)
            {
                for (int j = 1; j < Q2.GetLength(1); j++)
                {
                    Q[Q12H - 1 - i, Q34W - 1 - j] = Q2[i, j];
                }
            }
            // Q3 skips i = 0, its dx[2] points, which Q2 already wrote into the centre row.
            for (int i = 1; i < Q3.GetLength(0); i++)
            {
                for (int j = 0; j < Q3.GetLength(1); j++)
                {
                    Q[Q12H - 1 + i, Q34W - 1 - j] = Q3[i, j];
                }
            }
            // Q4 skips both its dx[0] row, written by Q1, and its dx[3] column, written by Q3.
            for (int i = 1; i < Q4.GetLength(0); i++)
            {
                for (int j = 1; j < Q4.GetLength(1); j++)
                {
                    Q[Q12H - 1 + i, Q34W - 1 + j] = Q4[i, j];
                }
            }

            return Q;
        }

        /// <summary>
        /// Runs the whole pipeline with one width. It meshes the four halves in dx, builds
        /// quadrants from the neighbouring pairs (0,1), (2,1), (2,3) and (0,3), which match the
        /// order PrepareDirectrix returns, and merges them. res_tab and ts_tab entries 0 to 3
        /// belong to the directrix calls and 4 to 7 to the quadrant calls. ts_tab[8] is the total
        /// time, and origin gives the centre cell as [row, column].
        /// </summary>
        public Point3d?[,] CompassMethod(Brep srf, Curve[] dx, double w, out int[] origin, out int[] res_tab, out TimeSpan[] ts_tab)
        {
            Stopwatch stopWatch = new Stopwatch();
            stopWatch.Restart();

            origin = new int[2];
            ts_tab = new TimeSpan[9]; // Time Span of each function call
            res_tab = new int[8]; // result check of each function call

            List<Point3d>[] dx_pts = new List<Point3d>[4];

            dx_pts[0] = MeshDirectrix(srf, dx[0], w, ref res_tab[0], ref ts_tab[0]);
            dx_pts[1] = MeshDirectrix(srf, dx[1], w, ref res_tab[1], ref ts_tab[1]);
            dx_pts[2] = MeshDirectrix(srf, dx[2], w, ref res_tab[2], ref ts_tab[2]);
            dx_pts[3] = MeshDirectrix(srf, dx[3], w, ref res_tab[3], ref ts_tab[3]);

            // This overload keeps its quadrants in the static Q list, which all instances share
            // and which holds whatever the last such call built.
            Q = new List<Point3d?[,]>();

            Q.Add(MeshQuadrant(srf, dx_pts[0], dx_pts[1], w, ref res_tab[4], ref ts_tab[4]));
            Q.Add(MeshQuadrant(srf, dx_pts[2], dx_pts[1], w, ref res_tab[5], ref ts_tab[5]));
            Q.Add(MeshQuadrant(srf, dx_pts[2], dx_pts[3], w, ref res_tab[6], ref ts_tab[6]));
            Q.Add(MeshQuadrant(srf, dx_pts[0], dx_pts[3], w, ref res_tab[7], ref ts_tab[7]));
            Point3d?[,] T = MergeQuadrants(Q[0], Q[1], Q[2], Q[3]);

            // dx[1]'s point count minus one is the centre row and dx[2]'s the centre column, the
            // same cell MergeQuadrants computes as Q12H - 1 and Q34W - 1.
            origin[1] = dx_pts[2].Count - 1;
            origin[0] = dx_pts[1].Count - 1;

            ts_tab[8] = stopWatch.Elapsed;
            stopWatch.Stop();

            return T;
        }

        /// <summary>
        /// Produces the same grid as the one-width CompassMethod, but lets the four MeshQuadrant
        /// calls run at once. Directrix meshing stays sequential because each quadrant needs two
        /// finished directrices.
        /// </summary>
        public Point3d?[,] CompassMethod_Parallel(Brep srf, Curve[] dx, double w, out int[] origin, out int[] res_tab, out TimeSpan[] ts_tab)
        {

            Stopwatch stopWatch = new Stopwatch();
            stopWatch.Restart();

            origin = new int[2];
            // Local arrays are filled instead of res_tab and ts_tab because a lambda may not use
            // out parameters; they are assigned to the out parameters at the end.
            TimeSpan[] ts_tab_tmp = new TimeSpan[9];
            int[] res_tab_tmp = new int[8];
            var dx_pts = new List<Point3d>[4];

            dx_pts[0] = MeshDirectrix(srf, dx[0], w, ref res_tab_tmp[0], ref ts_tab_tmp[0]);
            dx_pts[1] = MeshDirectrix(srf, dx[1], w, ref res_tab_tmp[1], ref ts_tab_tmp[1]);
            dx_pts[2] = MeshDirectrix(srf, dx[2], w, ref res_tab_tmp[2], ref ts_tab_tmp[2]);
            dx_pts[3] = MeshDirectrix(srf, dx[3], w, ref res_tab_tmp[3], ref ts_tab_tmp[3]);

            // The list is seeded with four 1 by 1 arrays because its indexer can only replace
            // existing elements; each iteration replaces its own slot.
            Q = new List<Point3d?[,]>();
            Q.Add(new Point3d?[1, 1]);
            Q.Add(new Point3d?[1, 1]);
            Q.Add(new Point3d?[1, 1]);
            Q.Add(new Point3d?[1, 1]);

            // Per quadrant, these give the directrix used as dxA, the one used as dxB, and the
            // result slot, reproducing the pairs and slots of CompassMethod.
            var ind_a = new int[4] { 0, 2, 2, 0 };
            var ind_b = new int[4] { 1, 1, 3, 3 };
            var ind_c = new int[4] { 4, 5, 6, 7 };

            if (_isParallel)
            {
                RhinoApp.WriteLine("COMPASS PARALLEL MODE : ON");
                // Up to four quadrants run at once; the mode message goes to the Rhino command
                // line.
                ParallelOptions options = new ParallelOptions { MaxDegreeOfParallelism = 4 };
                Parallel.For(0, 4, options, i =>
                {
                    Q[i] = MeshQuadrant(srf, dx_pts[ind_a[i]], dx_pts[ind_b[i]], w, ref res_tab_tmp[ind_c[i]], ref ts_tab_tmp[ind_c[i]]);
                });
            }
            else
            {
                RhinoApp.WriteLine("COMPASS PARALLEL MODE : OFF");
                for (int i = 0; i < 4; i++)
                {
                    Q[i] = MeshQuadrant(srf, dx_pts[ind_a[i]], dx_pts[ind_b[i]], w, ref res_tab_tmp[ind_c[i]], ref ts_tab_tmp[ind_c[i]]);
                }
            }

            Point3d?[,] T = MergeQuadrants(Q[0], Q[1], Q[2], Q[3]);

            origin[1] = dx_pts[2].Count - 1;
            origin[0] = dx_pts[1].Count - 1;

            ts_tab_tmp[8] = stopWatch.Elapsed;
            stopWatch.Stop();
            ts_tab = ts_tab_tmp;
            res_tab = res_tab_tmp;
            return T;
        }

        /// <summary>
        /// Two-width version: dx[0] and dx[2] are meshed with wh, dx[1] and dx[3] with wv, and the
        /// quadrants use both. The quadrants stay in locals, so this overload leaves the static Q
        /// untouched.
        /// </summary>
        public Point3d?[,] CompassMethod(Brep srf, Curve[] dx, double wh, double wv, out int[] origin, out int[] res_tab, out TimeSpan[] ts_tab)
        {
            Stopwatch stopWatch = new Stopwatch();
            stopWatch.Restart();

            origin = new int[2];
            ts_tab = new TimeSpan[9]; // Time Span of each function call
            res_tab = new int[8]; // result check of each function call

            List<Point3d>[] dx_pts = new List<Point3d>[4];

            dx_pts[0] = MeshDirectrix(srf, dx[0], wh, ref res_tab[0], ref ts_tab[0]);
            dx_pts[1] = MeshDirectrix(srf, dx[1], wv, ref res_tab[1], ref ts_tab[1]);
            dx_pts[2] = MeshDirectrix(srf, dx[2], wh, ref res_tab[2], ref ts_tab[2]);
            dx_pts[3] = MeshDirectrix(srf, dx[3], wv, ref res_tab[3], ref ts_tab[3]);

            Point3d?[,] Q1 = MeshQuadrant(srf, dx_pts[0], dx_pts[1], wh, wv, ref res_tab[4], ref ts_tab[4]);
            Point3d?[,] Q2 = MeshQuadrant(srf, dx_pts[2], dx_pts[1], wh, wv, ref res_tab[5], ref ts_tab[5]);
            Point3d?[,] Q3 = MeshQuadrant(srf, dx_pts[2], dx_pts[3], wh, wv, ref res_tab[6], ref ts_tab[6]);
            Point3d?[,] Q4 = MeshQuadrant(srf, dx_pts[0], dx_pts[3], wh, wv, ref res_tab[7], ref ts_tab[7]);

            Point3d?[,] T = MergeQuadrants(Q1, Q2, Q3, Q4);

            origin[1] = dx_pts[2].Count - 1;
            origin[0] = dx_pts[1].Count - 1;

            ts_tab[8] = stopWatch.Elapsed;
            stopWatch.Stop();

            return T;
        }

        /// <summary>
        /// Two-width counterpart of the parallel overload above. It also writes the static Q and
        /// logs each finished quadrant with its thread and task ids.
        /// </summary>
        public Point3d?[,] CompassMethod_Parallel(Brep srf, Curve[] dx, double wh, double wv, out int[] origin, out int[] res_tab, out TimeSpan[] ts_tab)
        {

            Stopwatch stopWatch = new Stopwatch();
            stopWatch.Restart();

            origin = new int[2];
            TimeSpan[] ts_tab_tmp = new TimeSpan[9];
            int[] res_tab_tmp = new int[8];
            var dx_pts = new List<Point3d>[4];

            dx_pts[0] = MeshDirectrix(srf, dx[0], wh, ref res_tab_tmp[0], ref ts_tab_tmp[0]);
            dx_pts[1] = MeshDirectrix(srf, dx[1], wv, ref res_tab_tmp[1], ref ts_tab_tmp[1]);
            dx_pts[2] = MeshDirectrix(srf, dx[2], wh, ref res_tab_tmp[2], ref ts_tab_tmp[2]);
            dx_pts[3] = MeshDirectrix(srf, dx[3], wv, ref res_tab_tmp[3], ref ts_tab_tmp[3]);

            Q = new List<Point3d?[,]>();
            Q.Add(new Point3d?[1, 1]);
            Q.Add(new Point3d?[1, 1]);
            Q.Add(new Point3d?[1, 1]);
            Q.Add(new Point3d?[1, 1]);

            var ind_a = new int[4] { 0, 2, 2, 0 };
            var ind_b = new int[4] { 1, 1, 3, 3 };
            var ind_c = new int[4] { 4, 5, 6, 7 };

            if (_isParallel)
            {
                RhinoApp.WriteLine("COMPASS PARALLEL MODE : ON");
                ParallelOptions options = new ParallelOptions { MaxDegreeOfParallelism = 4 };
                Parallel.For(0, 4, options, i =>
                {
                    Q[i] = MeshQuadrant(srf, dx_pts[ind_a[i]], dx_pts[ind_b[i]], wh, wv, ref res_tab_tmp[ind_c[i]], ref ts_tab_tmp[ind_c[i]]);
                    RhinoApp.WriteLine("Processing {0} on thread {1} on task {2}", i, Thread.CurrentThread.ManagedThreadId, Task.CurrentId);
                });
            }
            else
            {
                RhinoApp.WriteLine("COMPASS PARALLEL MODE : OFF");
                for (int i = 0; i < 4; i++)
                {
                    Q[i] = MeshQuadrant(srf, dx_pts[ind_a[i]], dx_pts[ind_b[i]], wh, wv, ref res_tab_tmp[ind_c[i]], ref ts_tab_tmp[ind_c[i]]);
                }
            }


            Point3d?[,] T = MergeQuadrants(Q[0], Q[1], Q[2], Q[3]);

            origin[1] = dx_pts[2].Count - 1;
            origin[0] = dx_pts[1].Count - 1;

            ts_tab_tmp[8] = stopWatch.Elapsed;
            stopWatch.Stop();

            ts_tab = ts_tab_tmp;
            res_tab = res_tab_tmp;

            return T;
        }

        /// <summary>
        /// Same steps as the two-width CompassMethod, but also hands the caller the directrix
        /// points and the four quadrants through out parameters. The out Q hides the static field,
        /// so the static list is not written.
        /// </summary>
        public Point3d?[,] CompassMethod_OLD(Brep srf, Curve[] dx, double wh, double wv, out int[] origin, out List<Point3d>[] dx_pts, out List<Point3d?[,]> Q, out int[] res_tab, out TimeSpan[] ts_tab)
        {
            Stopwatch stopWatch = new Stopwatch();
            stopWatch.Restart();

            origin = new int[2];
            ts_tab = new TimeSpan[9]; // Time Span of each function call
            res_tab = new int[8]; // result check of each function call

            dx_pts = new List<Point3d>[4];

            dx_pts[0] = MeshDirectrix(srf, dx[0], wh, ref res_tab[0], ref ts_tab[0]);
            dx_pts[1] = MeshDirectrix(srf, dx[1], wv, ref res_tab[1], ref ts_tab[1]);
            dx_pts[2] = MeshDirectrix(srf, dx[2], wh, ref res_tab[2], ref ts_tab[2]);
            dx_pts[3] = MeshDirectrix(srf, dx[3], wv, ref res_tab[3], ref ts_tab[3]);

            Q = new List<Point3d?[,]>();
            Q.Add(MeshQuadrant(srf, dx_pts[0], dx_pts[1], wh, wv, ref res_tab[4], ref ts_tab[4]));
            Q.Add(MeshQuadrant(srf, dx_pts[2], dx_pts[1], wh, wv, ref res_tab[5], ref ts_tab[5]));
            Q.Add(MeshQuadrant(srf, dx_pts[2], dx_pts[3], wh, wv, ref res_tab[6], ref ts_tab[6]));
            Q.Add(MeshQuadrant(srf, dx_pts[0], dx_pts[3], wh, wv, ref res_tab[7], ref ts_tab[7]));

            Point3d?[,] T = MergeQuadrants(Q[0], Q[1], Q[2], Q[3]);

            origin[1] = dx_pts[2].Count - 1;
            origin[0] = dx_pts[1].Count - 1;

            ts_tab[8] = stopWatch.Elapsed;
            stopWatch.Stop();

            return T;
        }

        // ------------------------------------------------------------------------------------------------
        // V1 Merge - Filter - Simplify

        public List<Polyline> GetPolylines_H(Point3d?[,] T, int[] origin, int rf)
        {
            // Turns every rf-th row of the merged grid, counted from the centre row origin[0] in
            // both directions, into polylines read left to right, starting with the last row
            // index. Example: origin[0] = 3 and rf = 2 keep rows 1, 3, 5 and so on. rf must be
            // nonzero, since an integer remainder by zero throws.
            int W = T.GetLength(1);
            int H = T.GetLength(0);

            Polyline pLine;
            List<Polyline> pLines = new List<Polyline>();

            for (int j = H - 1; j >= 0; j--)
            {
                if (Math.Abs((j - origin[0]) % rf) == 0)
                {
                    pLine = new Polyline();
                    for (int i = 0; i < W; i++)
                    {
                        // A null cell closes the current run, which is kept only if it has at
                        // least two points; a fresh polyline starts after the gap.
                        if (!T[j, i].HasValue)
                        {
                            if (pLine.Count > 1)
                            {
                                pLines.Add(pLine);
                            }
                            pLine = new Polyline();
                        }
                        else
                        {
                            pLine.Add(T[j, i].Value);
                        }
                    }
                    if (pLine.Count > 1)
                    {
                        pLines.Add(pLine);
                    }
                }
            }
            return pLines;
        }

        /// <summary>
        /// Column counterpart of GetPolylines_H. It keeps every rf-th column counted from the
        /// centre column origin[1], reads each from the last row index down to row 0, and splits at
        /// null cells the same way.
        /// </summary>
        public List<Polyline> GetPolylines_V(Point3d?[,] T, int[] origin, int rf)
        {
            int W = T.GetLength(1);
            int H = T.GetLength(0);

            Polyline pLine;
            List<Polyline> pLines = new List<Polyline>();

            for (int i = 0; i < W; i++)
            {
                if (Math.Abs((i - origin[1]) % rf) == 0)
                {
                    pLine = new Polyline();
                    for (int j = H - 1; j >= 0; j--)
                    {
                        if (!T[j, i].HasValue)
                        {
                            if (pLine.Count > 1)
                            {
                                pLines.Add(pLine);
                            }
                            pLine = new Polyline();
                        }
                        else
                        {
                            pLine.Add(T[j, i].Value);
                        }
                    }
                    if (pLine.Count > 1)
                    {
                        pLines.Add(pLine);
                    }
                }
            }
            return pLines;
        }

        /// <summary>
        /// Reads the anti-diagonals, where row + column is constant, each walked from its highest
        /// row index with the row falling and the column rising. A diagonal is kept when row +
        /// column - origin[0] - origin[1] + offset is a multiple of rf, so offset 0 keeps the
        /// diagonal through the centre. Example: centre [2, 3], rf = 3 and offset 0 keep sums 2, 5,
        /// 8 and so on.
        /// </summary>
        public List<Polyline> GetPolylines_D1(Point3d?[,] T, int[] origin, int rf, int offset)
        {
            int W = T.GetLength(1);
            int H = T.GetLength(0);

            Polyline pLine;
            List<Polyline> pLines = new List<Polyline>();

            // One diagonal starts at each cell of the last row, covering the sums H - 1 to H + W -
            // 2; i + H - 1 is that sum.
            for (int i = W - 1; i >= 0; i--)
            {
                if ((i + (H - 1 - origin[0]) - origin[1] + offset) % rf == 0)
                {
                    int j = H - 1;
                    int k = i;
                    pLine = new Polyline();
                    do
                    {
                        if (!T[j, k].HasValue)
                        {
                            if (pLine.Count > 1)
                            {
                                pLines.Add(pLine);
                            }
                            pLine = new Polyline();
                        }
                        else
                        {
                            pLine.Add(T[j, k].Value);
                        }
                        // The walk stops once it would leave the grid past the last column or
                        // above row 0.
                        j--;
                        k++;
                    }
                    while (k < W & j >= 0);

                    if (pLine.Count > 1)
                    {
                        pLines.Add(pLine);
                    }
                }
            }

            // The diagonals starting in column 0 of rows H - 2 down to 0 cover the sums 0 to H -
            // 2, which the first loop cannot reach, so each anti-diagonal is read once. Here the
            // sum is just j.
            for (int j = H - 2; j >= 0; j--)
            {
                if ((j - origin[0] - origin[1] + offset) % rf == 0)
                {
                    int k = j;
                    int i = 0;
                    pLine = new Polyline();
                    do
                    {
                        if (!T[k, i].HasValue)
                        {
                            if (pLine.Count > 1)
                            {
                                pLines.Add(pLine);
                            }
                            pLine = new Polyline();
                        }
                        else
                        {
                            pLine.Add(T[k, i].Value);
                        }
                        k--;
                        i++;
                    }
                    while (i < W & k >= 0);

                    if (pLine.Count > 1)
                    {
                        pLines.Add(pLine);
                    }
                }
            }
            return pLines;
        }

        /// <summary>
        /// Reads the diagonals where row - column is constant, each walked with row and column both
        /// rising. A diagonal is kept when row - column - origin[0] + origin[1] - offset is a
        /// multiple of rf, so offset 0 keeps the diagonal through the centre. Example: centre [1,
        /// 3], rf = 2 and offset 0 keep the differences -4, -2, 0, 2 and so on.
        /// </summary>
        public List<Polyline> GetPolylines_D2(Point3d?[,] T, int[] origin, int rf, int offset)
        {
            int W = T.GetLength(1);
            int H = T.GetLength(0);

            Polyline pLine;
            List<Polyline> pLines = new List<Polyline>();

            // Diagonals starting in column 0, one per row, give row - column from H - 1 down to 0.
            for (int j = H - 1; j >= 0; j--)
            {
                if ((j + origin[1] - origin[0] - offset) % rf == 0)
                {
                    int k = j;
                    int i = 0;
                    pLine = new Polyline();

                    do
                    {
                        if (!T[k, i].HasValue)
                        {
                            if (pLine.Count > 1)
                            {
                                pLines.Add(pLine);
                            }
                            pLine = new Polyline();
                        }
                        else
                        {
                            pLine.Add(T[k, i].Value);
                        }
                        k++; i++;
                    } while (k < H & i < W);

                    if (pLine.Count > 1)
                    {
                        pLines.Add(pLine);
                    }
                }
            }

            // Diagonals starting in row 0 at columns 1 onward give the negative differences, so no
            // diagonal is read twice. The test uses the negated value, which has a zero remainder
            // exactly when the original does. In this loop j is a column index.
            for (int i = 1; i < W; i++)
            {
                if ((i + origin[0] - origin[1] + offset) % rf == 0)
                {
                    int k = 0;
                    int j = i;
                    pLine = new Polyline();

                    do
                    {
                        if (!T[k, j].HasValue)
                        {
                            if (pLine.Count > 1)
                            {
                                pLines.Add(pLine);
                            }
                            pLine = new Polyline();
                        }
                        else
                        {
                            pLine.Add(T[k, j].Value);
                        }
                        k++; j++;
                    } while (k < H & j < W);

                    if (pLine.Count > 1)
                    {
                        pLines.Add(pLine);
                    }
                }
            }
            return pLines;
        }

    }
}
