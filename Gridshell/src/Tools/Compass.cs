using System;
using System.Collections.Generic;
using System.Linq;
using Rhino;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using System.Threading;
using Rhino.Collections;
using System.Diagnostics;

namespace Gridshell.Tools
{
    /// <summary>
    /// Class which provides tools to
    /// mesh a surface by using a compass
    /// quadrant-wise, from two intersecting
    /// curves or four directrices.
    /// </summary>
    public class Compass
    {
        #region Fields.

        #region Data.

        double intersection_tolerance;
        double overlap_tolerance;

        /// <summary>
        /// Upper bound on loop passes in MeshDirectrix, so a directrix yields at most Max + 2
        /// points.
        /// </summary>
        private int max = 100; // Max number of compass steps per directrix.

        /// <summary>
        /// Static, so MeshQuadrant_Parallel reaches the events created by the latest
        /// CompassMethod_Parallel call. Each task signals the slot given by its TaskInfo.i.
        /// </summary>
        private static ManualResetEvent[] resetEvents;

        private static List<Point3d?[,]> Q;

        #endregion

        #endregion

        #region Constructors.

        /// <summary>
        /// Standard constructor.
        /// </summary>
        public Compass()
        {
            intersection_tolerance = 0.0001;
            overlap_tolerance = 0.0001;
        }

        /// <summary>
        /// Default constructor with tolerance attribute initialisation.
        /// </summary>
        /// <param name="intersection_tolerance"></param>
        /// <param name="overlap_tolerance"></param>
        public Compass(double intersection_tolerance, double overlap_tolerance)
        {
            this.intersection_tolerance = intersection_tolerance;
            this.overlap_tolerance = overlap_tolerance;
        }

        #endregion

        #region Properties.

        /// <summary>
        /// Get or set the intersection tolerance to mesh the surface.
        /// </summary>
        public double IntersectionTolerance { get => intersection_tolerance; set => intersection_tolerance = value; }

        /// <summary>
        /// Get or set the overlap tolerance to mesh the surface.
        /// </summary>
        public double OverlapTolerance { get => overlap_tolerance; set => overlap_tolerance = value; }

        /// <summary>
        /// Caps the steps taken along each directrix; see max.
        /// </summary>
        public int Max { get => max; set => max = value; }

        #endregion

        #region Other methods.

        /// <summary>
        /// Method which generates four directrices by splitting
        /// two input curves at their intersection point.
        /// </summary>
        /// <param name="D1">Curve, the first closed curve.</param>
        /// <param name="D2">Curve, the second closed curve supposed
        /// to intersect with the first one.</param>
        /// <param name="intersectionPoint">The intersection point.</param>
        /// <param name="tangents">The tangents for each output curve (to get orientation).</param>
        /// <param name="res">The method result, 1 if the intersection failed, 2 if
        /// there is not exactly one intersection, 3 if the intersection was an overlap, 0 if no exceptions.</param>
        public Curve[] PrepareDirectrix(Curve D1, Curve D2, ref Point3d intersectionPoint, ref Vector3d[] tangents, ref int res)
        {
            Curve[] out_crvs, splitted_D1, splitted_D2;
            Point3d isPt;
            double isParam;
            out_crvs = new Curve[4];
            tangents = new Vector3d[4];

            // The two curves must meet at exactly one point, and not along an overlap, so that
            // every arm can start at that point.
            CurveIntersections isCC = Intersection.CurveCurve(
                D1,
                D2,
                intersection_tolerance,
                overlap_tolerance);

            // On any failure all four curves and tangents stay null or zero, and intersectionPoint
            // is left unchanged.
            if (isCC == null) { res = 1; return out_crvs; }
            if (isCC.Count != 1) { res = 2; return out_crvs; }
            if (isCC[0].IsOverlap) { res = 3; return out_crvs; }

            // Generate the directrices from splitted curves, by curve, at intersection parameter.
            isPt = isCC[0].PointA;
            isParam = isCC[0].ParameterA;
            // Splitting at the intersection gives one piece ending there and one starting there.
            // The piece ending there is reversed, so every arm starts at the intersection point.
            splitted_D1 = D1.Split(isParam);
            if (splitted_D1[0].PointAtStart == isPt)
            {
                // Slots 0 and 2 hold the two arms of D1 and slots 1 and 3 the arms of D2.
                // Neighbouring slots therefore belong to different curves, and the quadrants are
                // built from neighbouring pairs (0,1), (2,1), (2,3) and (0,3).
                out_crvs[0] = splitted_D1[0];
                splitted_D1[1].Reverse();
                out_crvs[2] = splitted_D1[1];
            }
            else
            {
                out_crvs[0] = splitted_D1[1];
                splitted_D1[0].Reverse();
                out_crvs[2] = splitted_D1[0];
            }

            isPt = isCC[0].PointB;
            isParam = isCC[0].ParameterB;
            splitted_D2 = D2.Split(isParam);
            if (splitted_D2[0].PointAtStart == isPt)
            {
                out_crvs[1] = splitted_D2[0];
                splitted_D2[1].Reverse();
                out_crvs[3] = splitted_D2[1];
            }
            else
            {
                out_crvs[1] = splitted_D2[1];
                splitted_D2[0].Reverse();
                out_crvs[3] = splitted_D2[0];
            }

            for (int i = 0; i < out_crvs.Length; i++)
            {
                // Every arm starts at the intersection, so its start tangent points away from the
                // centre along that arm.
                tangents[i] = out_crvs[i].TangentAtStart;
                tangents[i].Unitize();
            }

            // Takes D2's intersection point, which lies within tolerance of D1's.
            intersectionPoint = isPt;

            res = 0;
            return out_crvs;
        }

        /// <summary>
        /// Method which build the mesh for each directrix of quadrant.
        /// </summary>
        /// <param name="srf">The Brep to mesh.</param>
        /// <param name="dx_crv">One directrix of the quad.</param>
        /// <param name="w">Sphere radius. for compass meshing.</param>
        /// <param name="res">The method result.</param>
        /// <param name="ts">The elapsed time.</param>
        /// <returns>A list of all the vertice to link together.</returns>
        public List<Point3d> MeshDirectrix(Brep srf, Curve dx_crv, double w, ref int res, ref TimeSpan ts)
        {
            Stopwatch sw = new Stopwatch();
            sw.Restart();

            int current_size = 0, j = 0;
            List<Point3d> Mx = new List<Point3d>();
            CurveIntersections isCS;
            Sphere sp;

            // The first point is the start of the arm, which is the shared centre when the arms
            // come from PrepareDirectrix.
            Mx.Add(dx_crv.PointAtStart);
            current_size++;

            // Initialisation.
            sp = new Sphere(dx_crv.PointAtStart, w);
            // A sphere of radius w around the start cuts the arm at the first step point, one
            // chord of length w further on. Only the first hit is used here; an arm shorter than
            // w is not cut, and keeps only its start point.
            isCS = Intersection.CurveSurface(
                dx_crv,
                sp.ToNurbsSurface(),
                intersection_tolerance,
                overlap_tolerance);
            if (isCS == null || isCS.Count == 0)
            {
                res = 0;
                ts = sw.Elapsed;
                return Mx;
            }
            Mx.Add(isCS[0].PointA);
            current_size++;

            // Mesh loop.
            do
            {
                sp = new Sphere(
                    Mx.Last(),
                    w);

                // Away from the ends, the sphere around the last point cuts the curve twice: once
                // at the previous point and once ahead.
                isCS = Intersection.CurveSurface(
                    dx_crv,
                    sp.ToNurbsSurface(),
                    intersection_tolerance,
                    overlap_tolerance);

                foreach (IntersectionEvent p in isCS)
                {
                    // The point ahead is the hit lying more than w from the point two back. With a
                    // chord of 1.0, the hit at the previous point is about 1.0 from the point two
                    // back, and the hit ahead is about 2.0 from it.
                    if (p.PointA.DistanceTo(Mx[current_size - 2]) > w)
                    {
                        Mx.Add(p.PointA);
                        current_size++;
                        break;
                    }
                }
                // Stepping stops once the sphere no longer cuts the curve exactly twice, near the
                // arm's end, or after max passes. All points are then one chord w apart.
                j++;
            } while (isCS.Count == 2 && j < max);

            res = 0;
            ts = sw.Elapsed;
            sw.Stop();
            return Mx;
        }

        /// <summary>
        /// Method to generate compass quadrant.
        /// </summary>
        /// <param name="srf">The surface </param>
        /// <param name="dxA">The meshed first directrix.</param>
        /// <param name="dxB">The meshed second directrix.</param>
        /// <param name="w">The radius of the compass.</param>
        /// <param name="res">The method result.</param>
        /// <param name="ts">The elapsed time.</param>
        /// <returns>The compass quadrant, first dimension is along dxB, second dimension is along dxA.</returns>
        public Point3d?[,] MeshQuadrant(Brep srf, List<Point3d> dxA, List<Point3d> dxB, double w, ref int res, ref TimeSpan ts)
        {
            Stopwatch sw = new Stopwatch();
            sw.Restart();

            Sphere sp2, sp1;
            Circle c;
            Curve[] c_out;
            Point3d[] isPt;
            // Rows follow dxB and columns follow dxA. Row 0 is dxA and column 0 is dxB, so both
            // lists must start at the same point.
            int i_max = dxB.Count;
            int j_max = dxA.Count;
            Point3d?[,] P = new Point3d?[i_max, j_max];

            for (int j = 0; j < j_max; j++)
            {
                P[0, j] = dxA[j];
            }

            for (int i = 0; i < i_max - 1; i++)
            {
                P[i + 1, 0] = dxB[i + 1];

                for (int j = 1; j < j_max; j++)
                {
                    // Each point needs its left neighbour and the point below it. A missing one
                    // ends the row, and every later row stops at or before that column.
                    if (!P[i + 1, j - 1].HasValue || !P[i, j].HasValue)
                        break;

                    sp1 = new Sphere(P[i + 1, j - 1].Value, w);
                    sp2 = new Sphere(P[i, j].Value, w);
                    // The circle holds every point at distance w from both neighbours. Its
                    // crossings with the surface are the candidates for the fourth corner of a
                    // rhombus of side w.
                    Intersection.SphereSphere(sp1, sp2, out c);
                    Intersection.CurveBrep(
                        c.ToNurbsCurve(),
                        srf,
                        this.intersection_tolerance,
                        out c_out,
                        out isPt);

                    // Fewer than two crossings means the circle has left the surface, so the row
                    // ends here.
                    if (isPt.Length < 2)
                        break;

                    foreach (Point3d p in isPt)
                    {
                        // Of the crossings, the one kept is farther than the circle radius from
                        // the diagonal point P[i, j-1]. The other crossing lies near that point
                        // and would fold the cell back.
                        if (p.DistanceTo(P[i, j - 1].Value) > c.Radius)
                        {
                            P[i + 1, j] = p;
                            break;
                        }
                    }
                }
            }

            res = 0;
            ts = sw.Elapsed;
            sw.Stop();
            return P;
        }

        /// <summary>
        /// Method to refine quadrant mesh.
        /// </summary>
        /// <param name="Q">Mesh array representing the quad.</param>
        /// <param name="rf">Refinement rate, must be a power of 2.</param>
        /// <returns></returns>
        public Point3d?[,] RefineQuadrant(Point3d?[,] Q, int rf)
        {
            // Dimension 1 is the column count and dimension 0 the row count.
            int nbX = Q.GetLength(1);
            int nbY = Q.GetLength(0);

            int newNbX = nbX / rf;
            int newNbY = nbY / rf;

            // The output keeps the input size. Only rows and columns whose index is a multiple of
            // rf keep points, so with rf = 2 every other grid line stays and the rest becomes
            // null.
            Point3d?[,] tempQ = new Point3d?[nbY, nbX];

            for (int i = 0; i < nbY; i++)
            {
                for (int j = 0; j < nbX; j++)
                {
                    if (i % rf == 0 || j % rf == 0)
                    {
                        if (Q[i, j].HasValue)
                            tempQ[i, j] = Q[i, j].Value;
                    }
                }
            }

            return tempQ;
        }

        /// <summary>
        /// Method to overlap the four quadrant in one mesh.
        /// </summary>
        /// <param name="Q1">Quad 1.</param>
        /// <param name="Q2">Quad 2.</param>
        /// <param name="Q3">Quad 3.</param>
        /// <param name="Q4">Quad 4.</param>
        /// <param name="rf">Refinement of the mesh, must be a power of 2.</param>
        /// <returns></returns>
        public Point3d?[,] MergeQuadrants(Point3d?[,] Q1, Point3d?[,] Q2, Point3d?[,] Q3, Point3d?[,] Q4, int rf)
        {
            // With rf of 1 or less the quadrants are merged as they are.
            if (rf > 1)
            {
                RhinoApp.WriteLine("REFINE : " + rf);
                Q1 = RefineQuadrant(Q1, rf);
                Q2 = RefineQuadrant(Q2, rf);
                Q3 = RefineQuadrant(Q3, rf);
                Q4 = RefineQuadrant(Q4, rf);
            }

            int nbX1_2 = Q1.GetLength(1);
            int nbY1_2 = Q1.GetLength(0);
            int nbX3_4 = Q3.GetLength(1);
            int nbY3_4 = Q3.GetLength(0);

            // Neighbouring quadrants share one row or column, so it is counted once. Example: Q1
            // is 4 rows by 5 columns and Q3 is 6 rows by 3 columns. The grid is then 9 by 7, with
            // the centre at row 3, column 2.
            int X_line = (nbX3_4 + nbX1_2) - 1;
            int Y_line = (nbY1_2 + nbY3_4) - 1;

            Point3d?[,] tempQ = new Point3d?[Y_line, X_line];

            for (int i = 0; i < Q1.GetLength(0); i++)
            {
                for (int j = 0; j < Q1.GetLength(1); j++)
                {
                    // Q1 goes up and to the right of the centre, with its rows flipped so that its
                    // row index grows upward.
                    tempQ[nbY1_2 - 1 - i, nbX3_4 - 1 + j] = Q1[i, j];
                }
            }
            for (int i = 0; i < Q2.GetLength(0); i++)
            {
                // Column 0 of Q2 is arm 1, already written by Q1, so it starts at column 1 and
                // extends to the left.
                for (int j = 1; j < Q2.GetLength(1); j++)
                {
                    tempQ[nbY1_2 - 1 - i, nbX3_4 - 1 - j] = Q2[i, j];
                }
            }
            // Row 0 of Q3 is arm 2, already written as row 0 of Q2, so it starts at row 1 and
            // extends downward.
            for (int i = 1; i < Q3.GetLength(0); i++)
            {
                for (int j = 0; j < Q3.GetLength(1); j++)
                {
                    tempQ[nbY1_2 - 1 + i, nbX3_4 - 1 - j] = Q3[i, j];
                }
            }
            for (int i = 1; i < Q4.GetLength(0); i++)
            {
                // Q4 shares row 0 (arm 0) with Q1 and column 0 (arm 3) with Q3, so both are
                // skipped.
                for (int j = 1; j < Q4.GetLength(1); j++)
                {
                    tempQ[nbY1_2 - 1 + i, nbX3_4 - 1 + j] = Q4[i, j];
                }
            }

            return tempQ;
        }


        /// <summary>
        /// Method which mesh a surface from two intersecting curves.
        /// First it generate a set of directrices, then meshes each directrix
        /// and the four quadrants with the compass. Last
        /// thing is to merge the quadrant arrays into one grid.
        /// </summary>
        /// <param name="srf">The Brep to mesh.</param>
        /// <param name="D1">The first curve.</param>
        /// <param name="D2">The second curve.</param>
        /// <param name="w">The radius of the compass.</param>
        /// <param name="rf">Refinement factor, power of 2.</param>
        /// <returns></returns>
        public Point3d?[,] CompassMethod(Brep srf, Curve D1, Curve D2, double w, int rf, out int[] res_tab, out TimeSpan[] ts_tab)
        {
            Stopwatch sw = new Stopwatch();
            sw.Restart();

            Point3d isPt = new Point3d();
            Vector3d[] tg = new Vector3d[4];
            ts_tab = new TimeSpan[9];
            // Slots 0 to 3 belong to the four directrices and slots 4 to 7 to the quadrants.
            // ts_tab[8] holds the total time.
            res_tab = new int[8];

            // Initialisation.
            int res = -1;
            // Curves that do not cross exactly once give no arms: the status from
            // PrepareDirectrix goes to res_tab[0] and no grid is returned.
            Curve[] Mx = PrepareDirectrix(D1, D2, ref isPt, ref tg, ref res);
            if (res != 0)
            {
                res_tab[0] = res;
                return null;
            }

            List<Point3d>[] meshDxTable = new List<Point3d>[4];

            #region Sequential computing.

            for (int i = 0; i < 4; i++)
            {
                meshDxTable[i] = MeshDirectrix(srf, Mx[i], w, ref res_tab[i], ref ts_tab[i]);
            }

            Point3d?[,] Q1 = MeshQuadrant(srf, meshDxTable[0], meshDxTable[1], w, ref res_tab[4], ref ts_tab[4]);
            Point3d?[,] Q2 = MeshQuadrant(srf, meshDxTable[2], meshDxTable[1], w, ref res_tab[5], ref ts_tab[5]);
            Point3d?[,] Q3 = MeshQuadrant(srf, meshDxTable[2], meshDxTable[3], w, ref res_tab[6], ref ts_tab[6]);
            Point3d?[,] Q4 = MeshQuadrant(srf, meshDxTable[0], meshDxTable[3], w, ref res_tab[7], ref ts_tab[7]);

            Point3d?[,] QGlobal = MergeQuadrants(Q1, Q2, Q3, Q4, rf);

            ts_tab[8] = sw.Elapsed;
            sw.Stop();
            return QGlobal;
            #endregion
        }

        /// <summary>
        /// Takes four arms directly. They must all start at the same point and follow the slot
        /// order of PrepareDirectrix, with slots 0 and 2 opposite each other and slots 1 and 3
        /// opposite each other.
        /// </summary>
        public Point3d?[,] CompassMethod(Brep srf, Curve[] dx, double w, int rf, out int[] res_tab, out TimeSpan[] ts_tab)
        {
            Stopwatch sw = new Stopwatch();
            sw.Restart();

            ts_tab = new TimeSpan[9];
            res_tab = new int[8];

            List<Point3d>[] meshDxTable = new List<Point3d>[4];

            #region Sequential computing.

            for (int i = 0; i < 4; i++)
            {
                meshDxTable[i] = MeshDirectrix(srf, dx[i], w, ref res_tab[i], ref ts_tab[i]);
            }

            Point3d?[,] Q1 = MeshQuadrant(srf, meshDxTable[0], meshDxTable[1], w, ref res_tab[4], ref ts_tab[4]);
            Point3d?[,] Q2 = MeshQuadrant(srf, meshDxTable[2], meshDxTable[1], w, ref res_tab[5], ref ts_tab[5]);
            Point3d?[,] Q3 = MeshQuadrant(srf, meshDxTable[2], meshDxTable[3], w, ref res_tab[6], ref ts_tab[6]);
            Point3d?[,] Q4 = MeshQuadrant(srf, meshDxTable[0], meshDxTable[3], w, ref res_tab[7], ref ts_tab[7]);

            Point3d?[,] QGlobal = MergeQuadrants(Q1, Q2, Q3, Q4, rf);

            ts_tab[8] = sw.Elapsed;
            sw.Stop();
            return QGlobal;
            #endregion
        }


        // Test for multithreading.
        public static void MeshQuadrant_Parallel(object data)
        {
            // Same grid rule as MeshQuadrant, run on a thread-pool thread with its inputs carried
            // in a TaskInfo.
            if (data is TaskInfo)
            {
                TaskInfo taskInfo = (TaskInfo)data;

                #region Quadrant meshing.

                Stopwatch sw = new Stopwatch();
                sw.Restart();

                // Initialisation.
                Sphere sp2, sp1;
                Circle c;
                Curve[] c_out;
                Point3d[] isPt;
                int i_max = taskInfo.dxB.Count;
                int j_max = taskInfo.dxA.Count;
                Point3d?[,] P = new Point3d?[i_max, j_max];

                for (int j = 0; j < j_max; j++)
                {
                    P[0, j] = taskInfo.dxA[j];
                }

                // Computing surface grid points.
                for (int i = 0; i < i_max - 1; i++)
                {
                    P[i + 1, 0] = taskInfo.dxB[i + 1];

                    for (int j = 1; j < j_max; j++)
                    {
                        if (!P[i + 1, j - 1].HasValue || !P[i, j].HasValue)
                            break;

                        sp1 = new Sphere(P[i + 1, j - 1].Value, taskInfo.w);
                        sp2 = new Sphere(P[i, j].Value, taskInfo.w);
                        Intersection.SphereSphere(sp1, sp2, out c);
                        Intersection.CurveBrep(
                            c.ToNurbsCurve(),
                            taskInfo.srf,
                            taskInfo.intersection_tolerance,
                            out c_out,
                            out isPt);

                        if (isPt.Length < 2)
                            break;

                        foreach (Point3d p in isPt)
                        {
                            if (p.DistanceTo(P[i, j - 1].Value) > c.Radius)
                            {
                                P[i + 1, j] = p;
                                break;
                            }
                        }
                    }
                }

                sw.Stop();

                // The result replaces the array the TaskInfo was built with. Callers must
                // therefore read TaskInfo.Q, not the array they passed in.
                taskInfo.Q = P;
                // Set only after Q is stored, so the waiting thread sees the finished grid.
                resetEvents[taskInfo.i].Set();


                #endregion
            }
        }


        public Point3d?[,] CompassMethod_Parallel(Brep srf, Curve[] dx, double w, int rf, out int[] res_tab, out TimeSpan[] ts_tab)
        {
            Stopwatch sw = new Stopwatch();
            sw.Restart();

            ts_tab = new TimeSpan[9];
            res_tab = new int[8];

            List<Point3d>[] meshDxTable = new List<Point3d>[4];

            #region Parallel computing.

            for (int i = 0; i < 4; i++)
            {
                meshDxTable[i] = MeshDirectrix(srf, dx[i], w, ref res_tab[i], ref ts_tab[i]);
            }

            // These arrays are replaced by each task's result, and the merge reads Mesh1.Q to
            // Mesh4.Q.
            Point3d?[,] Q1 = new Point3d?[1, 1];
            Point3d?[,] Q2 = new Point3d?[1, 1];
            Point3d?[,] Q3 = new Point3d?[1, 1];
            Point3d?[,] Q4 = new Point3d?[1, 1];

            TaskInfo Mesh1 = new TaskInfo(srf, meshDxTable[0], meshDxTable[1], w, intersection_tolerance, Q1, 0);
            TaskInfo Mesh2 = new TaskInfo(srf, meshDxTable[2], meshDxTable[1], w, intersection_tolerance, Q2, 1);
            TaskInfo Mesh3 = new TaskInfo(srf, meshDxTable[2], meshDxTable[3], w, intersection_tolerance, Q3, 2);
            TaskInfo Mesh4 = new TaskInfo(srf, meshDxTable[0], meshDxTable[3], w, intersection_tolerance, Q4, 3);

            TaskInfo[] jobsTable = new TaskInfo[] { Mesh1, Mesh2, Mesh3, Mesh4 };

            Q = new List<Point3d?[,]>(4);
            resetEvents = new ManualResetEvent[4];

            for (int i = 0; i < 4; i++)
            {
                resetEvents[i] = new ManualResetEvent(false);
                // The four quadrants depend only on the finished directrices, so they can run at
                // the same time. The directrices are meshed first on this thread.
                ThreadPool.QueueUserWorkItem(
                    new WaitCallback(MeshQuadrant_Parallel),
                    jobsTable[i]);
            }
            // Blocks until all four tasks have signalled, one handle at a time (a wait on several
            // at once is refused on an STA thread), and releases each. In this path res_tab and
            // ts_tab slots 4 to 7 stay zero.
            foreach (ManualResetEvent resetEvent in resetEvents)
            {
                resetEvent.WaitOne();
                resetEvent.Close();
            }

            Point3d?[,] QGlobal = MergeQuadrants(Mesh1.Q, Mesh2.Q, Mesh3.Q, Mesh4.Q, rf);

            ts_tab[8] = sw.Elapsed;
            sw.Stop();
            return QGlobal;
            #endregion
        }
        #endregion
    }

    /// <summary>
    /// Inputs and output of one parallel quadrant job. The field i selects the reset event to
    /// signal.
    /// </summary>
    public class TaskInfo
    {
        #region Fields.

        public Brep srf;
        public List<Point3d> dxA;
        public List<Point3d> dxB;
        public double w;
        public Point3d?[,] Q;
        public double intersection_tolerance;
        public int i;

        #endregion

        #region Constructors.

        public TaskInfo(Brep srf, List<Point3d> dxA, List<Point3d> dxB, double w, double intersection_tolerance, Point3d?[,] Q, int i)
        {
            this.srf = srf;
            this.dxA = dxA;
            this.dxB = dxB;
            this.w = w;
            this.Q = Q;
            this.intersection_tolerance = intersection_tolerance;
            this.i = i;
        }

        #endregion
    }
}
