// Stand-in for Rhino (RhinoCommon): the host CAD program can't be had here.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Rhino.Geometry.Intersect
{
    /// <summary>How two spheres meet.</summary>
    public enum SphereSphereIntersection
    {
        None,
        Point,
        Circle,
        Overlap
    }

    /// <summary>One intersection: points and parameters on both objects.</summary>
    public class IntersectionEvent
    {
        internal IntersectionEvent(bool overlap, Point3d pointA, Point3d pointB, double parameterA, double parameterB)
        {
            IsOverlap = overlap;
            PointA = pointA;
            PointB = pointB;
            ParameterA = parameterA;
            ParameterB = parameterB;
        }

        public bool IsOverlap { get; private set; }

        public bool IsPoint
        {
            get { return !IsOverlap; }
        }

        public Point3d PointA { get; private set; }
        public Point3d PointB { get; private set; }
        public double ParameterA { get; private set; }
        public double ParameterB { get; private set; }
    }

    /// <summary>The events of a curve intersection, in order along the first curve.</summary>
    public class CurveIntersections : IEnumerable<IntersectionEvent>
    {
        private readonly List<IntersectionEvent> events;

        internal CurveIntersections(List<IntersectionEvent> events)
        {
            this.events = events;
        }

        public int Count
        {
            get { return events.Count; }
        }

        public IntersectionEvent this[int index]
        {
            get { return events[index]; }
        }

        public IEnumerator<IntersectionEvent> GetEnumerator()
        {
            return events.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return events.GetEnumerator();
        }
    }

    /// <summary>
    /// Intersections, computed by sampling then refinement (bisection or Newton) to the caller's
    /// tolerance. Nothing is cached, so calls on the same objects may run on several threads.
    /// </summary>
    public static class Intersection
    {
        /// <summary>A crossing of a curve with a face: curve parameter and point, face (u, v) and point.</summary>
        internal struct Hit
        {
            internal double T, U, V;
            internal Point3d CurvePoint, Point;
        }

        /// <summary>Null when the curves do not meet; otherwise one event per crossing, in order along curve A.</summary>
        public static CurveIntersections CurveCurve(Curve curveA, Curve curveB, double tolerance, double overlapTolerance)
        {
            double[] ta = curveA.SampleParameters(), tb = curveB.SampleParameters();
            Point3d[] pa = Points(curveA, ta), pb = Points(curveB, tb);
            bool exact = curveA.IsPolyline && curveB.IsPolyline;
            List<IntersectionEvent> found = new List<IntersectionEvent>();
            for (int i = 0; i + 1 < pa.Length; i++)
            {
                for (int j = 0; j + 1 < pb.Length; j++)
                {
                    double margin = tolerance;
                    if (!exact)
                        margin += 0.25 * (pa[i].DistanceTo(pa[i + 1]) + pb[j].DistanceTo(pb[j + 1]));
                    if (!BoxesMeet(pa[i], pa[i + 1], pb[j], pb[j + 1], margin))
                        continue;
                    double s, t;
                    double dist = SegmentSegment(pa[i], pa[i + 1], pb[j], pb[j + 1], out s, out t);
                    if (dist > margin)
                        continue;
                    double sa = ta[i] + s * (ta[i + 1] - ta[i]), sb = tb[j] + t * (tb[j + 1] - tb[j]);
                    if (exact)
                    {
                        IntersectionEvent overlap = SegmentOverlap(pa[i], pa[i + 1], pb[j], pb[j + 1], ta[i], ta[i + 1], tb[j], tb[j + 1], tolerance, overlapTolerance);
                        if (overlap != null)
                        {
                            found.Add(overlap);
                            continue;
                        }
                    }
                    else if (!RefineCurveCurve(curveA, curveB, ref sa, ref sb))
                        continue;
                    Point3d a = curveA.PointAt(sa), b = curveB.PointAt(sb);
                    if (a.DistanceTo(b) <= tolerance)
                        found.Add(new IntersectionEvent(false, a, b, sa, sb));
                }
            }
            found.Sort((x, y) => x.ParameterA.CompareTo(y.ParameterA));
            List<IntersectionEvent> events = new List<IntersectionEvent>();
            foreach (IntersectionEvent e in found)
            {
                bool same = false;
                foreach (IntersectionEvent k in events)
                {
                    if (k.IsOverlap == e.IsOverlap && k.PointA.DistanceTo(e.PointA) <= tolerance)
                        same = true;
                }
                if (!same)
                    events.Add(e);
            }
            if (events.Count == 0)
                return null;
            return new CurveIntersections(events);
        }

        /// <summary>One point event per transverse crossing, PointA on the curve and PointB on the
        /// surface, in curve order. A crossing at a curve end within tolerance counts.</summary>
        public static CurveIntersections CurveSurface(Curve curve, Surface surface, double tolerance, double overlapTolerance)
        {
            List<IntersectionEvent> events = new List<IntersectionEvent>();
            SphereSurface sphere = surface as SphereSurface;
            if (sphere == null)
            {
                double[] ts = curve.SampleParameters();
                List<Hit> hits = new List<Hit>();
                FaceHits(curve, ts, Points(curve, ts), surface, tolerance, hits);
                foreach (Hit h in Distinct(hits, tolerance))
                    events.Add(new IntersectionEvent(false, h.CurvePoint, h.Point, h.T, h.U));
                return new CurveIntersections(events);
            }
            List<double> roots = SphereRoots(curve, sphere.Center, sphere.Radius, tolerance);
            roots.Sort();
            foreach (double t in roots)
            {
                Point3d p = curve.PointAt(t);
                bool same = false;
                foreach (IntersectionEvent k in events)
                {
                    if (k.PointA.DistanceTo(p) <= tolerance)
                        same = true;
                }
                if (same)
                    continue;
                double u, v;
                sphere.ClosestPoint(p, out u, out v);
                events.Add(new IntersectionEvent(false, p, sphere.PointAt(u, v), t, u));
            }
            return new CurveIntersections(events);
        }

        /// <summary>The points (on the Brep) where the curve crosses it, in curve order; never null arrays.</summary>
        public static bool CurveBrep(Curve curve, Brep brep, double tolerance, out Curve[] overlapCurves, out Point3d[] intersectionPoints)
        {
            overlapCurves = new Curve[0];
            List<Hit> hits = CurveBrepHits(curve, brep, tolerance);
            intersectionPoints = new Point3d[hits.Count];
            for (int i = 0; i < hits.Count; i++)
                intersectionPoints[i] = hits[i].Point;
            return true;
        }

        /// <summary>The circle where two spheres meet. When they do not meet (or only touch) the
        /// circle has radius 0, so it crosses nothing.</summary>
        public static SphereSphereIntersection SphereSphere(Sphere sphereA, Sphere sphereB, out Circle intersectionCircle)
        {
            Vector3d axis = sphereB.Center - sphereA.Center;
            double d = axis.Length, r1 = sphereA.Radius, r2 = sphereB.Radius;
            intersectionCircle = new Circle(new Plane(sphereA.Center, d > 0 ? axis : new Vector3d(0, 0, 1)), 0);
            if (!(d > 0))
                return r1 == r2 ? SphereSphereIntersection.Overlap : SphereSphereIntersection.None;
            if (d > r1 + r2 || d < Math.Abs(r1 - r2))
                return SphereSphereIntersection.None;
            double a = (d * d + r1 * r1 - r2 * r2) / (2 * d);
            double h = Math.Sqrt(Math.Max(0, r1 * r1 - a * a));
            Point3d center = sphereA.Center + (a / d) * axis;
            intersectionCircle = new Circle(new Plane(center, axis), h);
            return h > 0 ? SphereSphereIntersection.Circle : SphereSphereIntersection.Point;
        }

        /// <summary>For each point, the points where the line through it along the direction (both
        /// ways) crosses the Breps, nearest first; empty when there is none.</summary>
        public static Point3d[] ProjectPointsToBreps(IEnumerable<Brep> breps, IEnumerable<Point3d> points, Vector3d direction, double tolerance)
        {
            List<Point3d> result = new List<Point3d>();
            Vector3d dir = direction;
            if (!dir.Unitize())
                return result.ToArray();
            List<Brep> list = new List<Brep>(breps);
            foreach (Point3d p in points)
            {
                List<Point3d> found = new List<Point3d>();
                foreach (Brep brep in list)
                {
                    if (brep == null)
                        continue;
                    double reach = 1;
                    foreach (Surface f in brep.Surfaces)
                    {
                        foreach (Point3d q in Grid(f))
                            reach = Math.Max(reach, 2 * p.DistanceTo(q) + 1);
                    }
                    Curve line = new LineCurve(p - reach * dir, p + reach * dir);
                    foreach (Hit h in CurveBrepHits(line, brep, tolerance))
                        found.Add(h.Point);
                }
                found.Sort((x, y) => x.DistanceTo(p).CompareTo(y.DistanceTo(p)));
                List<Point3d> kept = new List<Point3d>();
                foreach (Point3d q in found)
                {
                    bool same = false;
                    foreach (Point3d k in kept)
                    {
                        if (k.DistanceTo(q) <= tolerance)
                            same = true;
                    }
                    if (!same)
                        kept.Add(q);
                }
                result.AddRange(kept);
            }
            return result.ToArray();
        }

        /// <summary>The crossings of the curve with all faces, in curve order, each once.</summary>
        internal static List<Hit> CurveBrepHits(Curve curve, Brep brep, double tolerance)
        {
            double[] ts = curve.SampleParameters();
            Point3d[] ps = Points(curve, ts);
            List<Hit> hits = new List<Hit>();
            for (int i = 0; i < brep.Surfaces.Count; i++)
                FaceHits(curve, ts, ps, brep.Surfaces[i], tolerance, hits);
            return Distinct(hits, tolerance);
        }

        private static Point3d[] Points(Curve curve, double[] ts)
        {
            Point3d[] p = new Point3d[ts.Length];
            for (int i = 0; i < ts.Length; i++)
                p[i] = curve.PointAt(ts[i]);
            return p;
        }

        /// <summary>Sorted by curve parameter; a hit within tolerance of an earlier one is dropped.</summary>
        private static List<Hit> Distinct(List<Hit> hits, double tolerance)
        {
            hits.Sort((x, y) => x.T.CompareTo(y.T));
            List<Hit> kept = new List<Hit>();
            foreach (Hit h in hits)
            {
                bool same = false;
                foreach (Hit k in kept)
                {
                    if (k.Point.DistanceTo(h.Point) <= tolerance)
                        same = true;
                }
                if (!same)
                    kept.Add(h);
            }
            return kept;
        }

        /// <summary>The (GridU + 1) x (GridV + 1) grid of surface points, row by row along u.</summary>
        private static Point3d[] Grid(Surface f)
        {
            int nu = f.GridU, nv = f.GridV;
            Point3d[] g = new Point3d[(nu + 1) * (nv + 1)];
            for (int j = 0; j <= nv; j++)
            {
                for (int i = 0; i <= nu; i++)
                    g[j * (nu + 1) + i] = f.PointAt(f.U0 + (f.U1 - f.U0) * i / nu, f.V0 + (f.V1 - f.V0) * j / nv);
            }
            return g;
        }

        /// <summary>
        /// Crossings of the curve with one face: each chord of the sampled curve is cut with the
        /// triangles of the face's grid, and every cut seeds a Newton solve of C(t) = S(u, v).
        /// </summary>
        private static void FaceHits(Curve curve, double[] ts, Point3d[] ps, Surface face, double tolerance, List<Hit> hits)
        {
            int nu = face.GridU, nv = face.GridV;
            Point3d[] g = Grid(face);
            Point3d lo = g[0], hi = g[0];
            foreach (Point3d q in g)
            {
                lo = new Point3d(Math.Min(lo.X, q.X), Math.Min(lo.Y, q.Y), Math.Min(lo.Z, q.Z));
                hi = new Point3d(Math.Max(hi.X, q.X), Math.Max(hi.Y, q.Y), Math.Max(hi.Z, q.Z));
            }
            double grow = tolerance + 0.05 * lo.DistanceTo(hi);
            bool exact = curve.IsPolyline;
            // Slack on the chord and triangle coordinates: seeds only, the solve decides.
            const double slack = 0.02;
            for (int k = 0; k + 1 < ps.Length; k++)
            {
                Point3d p0 = ps[k], p1 = ps[k + 1];
                if (Math.Max(p0.X, p1.X) < lo.X - grow || Math.Min(p0.X, p1.X) > hi.X + grow
                    || Math.Max(p0.Y, p1.Y) < lo.Y - grow || Math.Min(p0.Y, p1.Y) > hi.Y + grow
                    || Math.Max(p0.Z, p1.Z) < lo.Z - grow || Math.Min(p0.Z, p1.Z) > hi.Z + grow)
                    continue;
                Vector3d dir = p1 - p0;
                if (!(dir.Length > 0))
                    continue;
                for (int j = 0; j < nv; j++)
                {
                    for (int i = 0; i < nu; i++)
                    {
                        int c00 = j * (nu + 1) + i, c10 = c00 + 1, c01 = c00 + nu + 1, c11 = c01 + 1;
                        for (int half = 0; half < 2; half++)
                        {
                            int ib = half == 0 ? c10 : c11, ic = half == 0 ? c11 : c01;
                            double s, bu, bv;
                            if (!SegmentTriangle(p0, dir, g[c00], g[ib], g[ic], slack, out s, out bu, out bv))
                                continue;
                            // Grid coordinates of the corners: c00 = (i, j), c10 = (i+1, j), c11 = (i+1, j+1), c01 = (i, j+1).
                            double gu = i + bu + (half == 0 ? bv : 0), gv = j + bv + (half == 0 ? 0 : bu);
                            Hit h;
                            if (Solve(curve, exact, ts[k], ts[k + 1], p0, p1, face,
                                ts[k] + s * (ts[k + 1] - ts[k]),
                                face.U0 + (face.U1 - face.U0) * gu / nu,
                                face.V0 + (face.V1 - face.V0) * gv / nv,
                                tolerance, out h))
                                hits.Add(h);
                        }
                    }
                }
            }
        }

        /// <summary>Chord p0 + s dir against triangle (a, b, c): s and the barycentric coordinates of b and c.</summary>
        private static bool SegmentTriangle(Point3d p0, Vector3d dir, Point3d a, Point3d b, Point3d c, double slack, out double s, out double bu, out double bv)
        {
            s = bu = bv = 0;
            Vector3d e1 = b - a, e2 = c - a;
            Vector3d n = Vector3d.CrossProduct(e1, e2);
            Vector3d pv = Vector3d.CrossProduct(dir, e2);
            double det = e1 * pv;
            if (!(Math.Abs(det) > 1e-12 * dir.Length * n.Length))
                return false;
            Vector3d tv = p0 - a;
            bu = (tv * pv) / det;
            if (bu < -slack || bu > 1 + slack)
                return false;
            Vector3d qv = Vector3d.CrossProduct(tv, e1);
            bv = (dir * qv) / det;
            if (bv < -slack || bu + bv > 1 + slack)
                return false;
            s = (e2 * qv) / det;
            return s >= -slack && s <= 1 + slack;
        }

        /// <summary>
        /// Newton on C(t) - S(u, v) = 0 from a seed. A polyline chord is solved on its own straight
        /// line and t must stay on that chord. The hit is kept when it lies on the curve and on the
        /// face (within their parameter ranges) and C and S are within tolerance.
        /// </summary>
        private static bool Solve(Curve curve, bool exact, double t0, double t1, Point3d p0, Point3d p1, Surface face, double t, double u, double v, double tolerance, out Hit hit)
        {
            hit = new Hit();
            Vector3d chord = (p1 - p0) / (t1 - t0);
            Interval dom = curve.Domain;
            for (int it = 0; it < 50; it++)
            {
                Point3d c = exact ? p0 + (t - t0) * chord : curve.PointAt(t);
                Vector3d ct = exact ? chord : curve.DerivativeAt(t);
                Vector3d su, sv;
                face.Derivatives(u, v, out su, out sv);
                Vector3d f = c - face.PointAt(u, v);
                // Solve ct dt - su du - sv dv = -f by Cramer's rule.
                Vector3d n = Vector3d.CrossProduct(su, sv);
                double det = ct * n;
                if (!(Math.Abs(det) > 1e-300))
                    return false;
                double dt = -(f * n) / det;
                double du = (ct * Vector3d.CrossProduct(f, sv)) / det;
                double dv = (ct * Vector3d.CrossProduct(su, f)) / det;
                t += dt;
                u += du;
                v += dv;
                if (double.IsNaN(t + u + v) || Math.Abs(u - face.U0) > 10 * (face.U1 - face.U0) || Math.Abs(v - face.V0) > 10 * (face.V1 - face.V0))
                    return false;
                double scale = Math.Abs(t) + Math.Abs(t1 - t0);
                if (Math.Abs(dt) <= 1e-15 * scale && Math.Abs(du) + Math.Abs(dv) <= 1e-15 * (face.U1 - face.U0 + face.V1 - face.V0))
                    break;
            }
            double eu = 1e-9 * (face.U1 - face.U0), ev = 1e-9 * (face.V1 - face.V0);
            if (u < face.U0 - eu || u > face.U1 + eu || v < face.V0 - ev || v > face.V1 + ev)
                return false;
            u = Math.Max(face.U0, Math.Min(face.U1, u));
            v = Math.Max(face.V0, Math.Min(face.V1, v));
            double lo = exact ? t0 : dom.T0, hi = exact ? t1 : dom.T1;
            double et = 1e-9 * (hi - lo);
            if (t < lo - et || t > hi + et)
                return false;
            t = Math.Max(lo, Math.Min(hi, t));
            Point3d cp = exact ? Curve.Lerp(p0, p1, (t - t0) / (t1 - t0)) : curve.PointAt(t);
            Point3d sp = face.PointAt(u, v);
            if (cp.DistanceTo(sp) > tolerance)
                return false;
            hit.T = t;
            hit.U = u;
            hit.V = v;
            hit.CurvePoint = cp;
            hit.Point = sp;
            return true;
        }

        /// <summary>Parameters where the curve crosses the sphere |P - center| = radius.</summary>
        private static List<double> SphereRoots(Curve curve, Point3d center, double radius, double tolerance)
        {
            List<double> roots = new List<double>();
            double[] ts = curve.SampleParameters();
            Point3d[] ps = Points(curve, ts);
            int last = ps.Length - 2;
            if (curve.IsPolyline)
            {
                // Exact: |p0 + u d - center|^2 = radius^2 on each segment. Roots just outside a
                // segment belong to its neighbour, except beyond the curve's ends, where a root
                // within tolerance is taken at the end.
                for (int k = 0; k <= last; k++)
                {
                    Vector3d d = ps[k + 1] - ps[k], w = ps[k] - center;
                    double a = d * d, b = 2 * (d * w), c = w * w - radius * radius;
                    double disc = b * b - 4 * a * c;
                    if (!(a > 0) || disc < 0)
                        continue;
                    double q = -0.5 * (b + (b >= 0 ? 1 : -1) * Math.Sqrt(disc));
                    double len = Math.Sqrt(a);
                    double before = k == 0 ? tolerance / len : 1e-9, after = k == last ? tolerance / len : 1e-9;
                    foreach (double u in new double[] { q / a, q != 0 ? c / q : double.NaN })
                    {
                        if (!(u >= -before && u <= 1 + after))
                            continue;
                        double uc = Math.Max(0, Math.Min(1, u));
                        roots.Add(ts[k] + uc * (ts[k + 1] - ts[k]));
                    }
                }
                return roots;
            }
            // Smooth: sign changes of |C(t) - center| - radius, then bisection.
            double[] g = new double[ps.Length];
            for (int i = 0; i < ps.Length; i++)
                g[i] = ps[i].DistanceTo(center) - radius;
            if (Math.Abs(g[0]) <= tolerance)
                roots.Add(ts[0]);
            if (Math.Abs(g[ps.Length - 1]) <= tolerance)
                roots.Add(ts[ps.Length - 1]);
            for (int k = 0; k <= last; k++)
            {
                if (g[k] == 0)
                {
                    roots.Add(ts[k]);
                    continue;
                }
                if (g[k + 1] == 0 || (g[k] < 0) == (g[k + 1] < 0))
                    continue;
                double lo = ts[k], hi = ts[k + 1];
                bool loNegative = g[k] < 0;
                for (int i = 0; i < 200 && hi - lo > 1e-16 * (Math.Abs(lo) + Math.Abs(hi)); i++)
                {
                    double mid = 0.5 * (lo + hi);
                    if ((curve.PointAt(mid).DistanceTo(center) - radius < 0) == loNegative)
                        lo = mid;
                    else
                        hi = mid;
                }
                roots.Add(0.5 * (lo + hi));
            }
            if (g[ps.Length - 1] == 0)
                roots.Add(ts[ps.Length - 1]);
            return roots;
        }

        private static bool BoxesMeet(Point3d a0, Point3d a1, Point3d b0, Point3d b1, double margin)
        {
            return Math.Max(a0.X, a1.X) + margin >= Math.Min(b0.X, b1.X) && Math.Max(b0.X, b1.X) + margin >= Math.Min(a0.X, a1.X)
                && Math.Max(a0.Y, a1.Y) + margin >= Math.Min(b0.Y, b1.Y) && Math.Max(b0.Y, b1.Y) + margin >= Math.Min(a0.Y, a1.Y)
                && Math.Max(a0.Z, a1.Z) + margin >= Math.Min(b0.Z, b1.Z) && Math.Max(b0.Z, b1.Z) + margin >= Math.Min(a0.Z, a1.Z);
        }

        /// <summary>Closest points of segments a0-a1 and b0-b1 (fractions s and t); returns their distance.</summary>
        private static double SegmentSegment(Point3d a0, Point3d a1, Point3d b0, Point3d b1, out double s, out double t)
        {
            Vector3d d1 = a1 - a0, d2 = b1 - b0, r = a0 - b0;
            double a = d1 * d1, e = d2 * d2, f = d2 * r;
            if (!(a > 0) && !(e > 0))
            {
                s = t = 0;
            }
            else if (!(a > 0))
            {
                s = 0;
                t = Clamp01(f / e);
            }
            else
            {
                double c = d1 * r;
                if (!(e > 0))
                {
                    t = 0;
                    s = Clamp01(-c / a);
                }
                else
                {
                    double b = d1 * d2, denom = a * e - b * b;
                    s = denom > 0 ? Clamp01((b * f - c * e) / denom) : 0;
                    t = (b * s + f) / e;
                    if (t < 0)
                    {
                        t = 0;
                        s = Clamp01(-c / a);
                    }
                    else if (t > 1)
                    {
                        t = 1;
                        s = Clamp01((b - c) / a);
                    }
                }
            }
            return Curve.Lerp(a0, a1, s).DistanceTo(Curve.Lerp(b0, b1, t));
        }

        private static double Clamp01(double x)
        {
            return x < 0 ? 0 : (x > 1 ? 1 : x);
        }

        /// <summary>An overlap event when two polyline segments run along each other within
        /// tolerance for longer than the overlap tolerance; null otherwise.</summary>
        private static IntersectionEvent SegmentOverlap(Point3d a0, Point3d a1, Point3d b0, Point3d b1, double ta0, double ta1, double tb0, double tb1, double tolerance, double overlapTolerance)
        {
            Vector3d da = a1 - a0, db = b1 - b0;
            double la = da.Length, lb = db.Length;
            if (!(la > 0) || !(lb > 0))
                return null;
            if (Vector3d.CrossProduct(da, db).Length > 1e-9 * la * lb)
                return null;
            Vector3d ua = da / la;
            // Both ends of b within tolerance of a's line, and the shared stretch longer than the overlap tolerance.
            Vector3d w0 = b0 - a0, w1 = b1 - a0;
            if ((w0 - (w0 * ua) * ua).Length > tolerance || (w1 - (w1 * ua) * ua).Length > tolerance)
                return null;
            double s0 = Math.Max(0, Math.Min(w0 * ua, w1 * ua)), s1 = Math.Min(la, Math.Max(w0 * ua, w1 * ua));
            if (s1 - s0 <= Math.Max(overlapTolerance, tolerance))
                return null;
            Point3d pa = a0 + s0 * ua;
            double tb = Clamp01(((pa - b0) * db) / (lb * lb));
            return new IntersectionEvent(true, pa, Curve.Lerp(b0, b1, tb), ta0 + s0 / la * (ta1 - ta0), tb0 + tb * (tb1 - tb0));
        }

        /// <summary>Gauss-Newton on |A(s) - B(t)|^2 from a seed, kept inside both domains.</summary>
        private static bool RefineCurveCurve(Curve curveA, Curve curveB, ref double s, ref double t)
        {
            Interval da = curveA.Domain, db = curveB.Domain;
            for (int it = 0; it < 50; it++)
            {
                Vector3d r = curveA.PointAt(s) - curveB.PointAt(t);
                Vector3d a = curveA.DerivativeAt(s), b = curveB.DerivativeAt(t);
                double aa = a * a, bb = b * b, ab = a * b;
                double det = aa * bb - ab * ab;
                if (!(det > 1e-30 * aa * bb))
                    return it > 0;
                double ds = (-(a * r) * bb + (b * r) * ab) / det;
                double dt = (aa * (b * r) - ab * (a * r)) / det;
                double ns = Math.Max(da.T0, Math.Min(da.T1, s + ds)), nt = Math.Max(db.T0, Math.Min(db.T1, t + dt));
                bool done = Math.Abs(ns - s) <= 1e-15 * (Math.Abs(s) + da.Length) && Math.Abs(nt - t) <= 1e-15 * (Math.Abs(t) + db.Length);
                s = ns;
                t = nt;
                if (done)
                    break;
            }
            return true;
        }
    }
}
