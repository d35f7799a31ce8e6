// Stand-in for Rhino (RhinoCommon): the host CAD program can't be had here.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Rhino.Geometry
{
    /// <summary>A boundary representation: here a set of faces, each a surface. Immutable.</summary>
    public class Brep : GeometryBase
    {
        private readonly ReadOnlyCollection<Surface> faces;

        internal Brep(IEnumerable<Surface> surfaces)
        {
            faces = new List<Surface>(surfaces).AsReadOnly();
        }

        /// <summary>The faces' surfaces.</summary>
        public IList<Surface> Surfaces
        {
            get { return faces; }
        }

        public static Brep CreateFromSurface(Surface surface)
        {
            if (surface == null)
                return null;
            return new Brep(new Surface[] { surface });
        }

        /// <summary>A triangular face; null when two corners coincide or all three are in line.</summary>
        public static Brep CreateFromCornerPoints(Point3d corner1, Point3d corner2, Point3d corner3, double tolerance)
        {
            if (corner1.DistanceTo(corner2) <= tolerance || corner2.DistanceTo(corner3) <= tolerance || corner3.DistanceTo(corner1) <= tolerance)
                return null;
            // The height of the triangle must exceed the tolerance.
            double area2 = Vector3d.CrossProduct(corner2 - corner1, corner3 - corner1).Length;
            double longest = Math.Max(corner1.DistanceTo(corner2), Math.Max(corner2.DistanceTo(corner3), corner3.DistanceTo(corner1)));
            if (area2 / longest <= tolerance)
                return null;
            return CreateFromSurface(NurbsSurface.CreateFromCorners(corner1, corner2, corner3));
        }

        /// <summary>A bilinear face through four corners; null when neighbouring corners coincide or the face has no area.</summary>
        public static Brep CreateFromCornerPoints(Point3d corner1, Point3d corner2, Point3d corner3, Point3d corner4, double tolerance)
        {
            Point3d[] c = { corner1, corner2, corner3, corner4 };
            for (int i = 0; i < 4; i++)
            {
                if (c[i].DistanceTo(c[(i + 1) % 4]) <= tolerance)
                    return null;
            }
            if (!(Vector3d.CrossProduct(corner3 - corner1, corner4 - corner2).Length > tolerance * tolerance))
                return null;
            return CreateFromSurface(NurbsSurface.CreateFromCorners(corner1, corner2, corner3, corner4));
        }

        /// <summary>One Brep holding the faces of all the given Breps (nulls are skipped); empty when none.</summary>
        public static Brep[] JoinBreps(IEnumerable<Brep> brepsToJoin, double tolerance)
        {
            List<Surface> all = new List<Surface>();
            foreach (Brep b in brepsToJoin)
            {
                if (b != null)
                    all.AddRange(b.faces);
            }
            if (all.Count == 0)
                return new Brep[0];
            return new Brep[] { new Brep(all) };
        }

        /// <summary>Closest point over all faces: face index, its (u, v), distance.</summary>
        internal int Closest(Point3d testPoint, out double u, out double v, out Point3d point, out double distance)
        {
            int face = -1;
            u = v = 0;
            point = testPoint;
            distance = double.MaxValue;
            for (int i = 0; i < faces.Count; i++)
            {
                double fu, fv;
                faces[i].ClosestPoint(testPoint, out fu, out fv);
                Point3d p = faces[i].PointAt(fu, fv);
                double dist = p.DistanceTo(testPoint);
                if (dist < distance)
                {
                    face = i;
                    u = fu;
                    v = fv;
                    point = p;
                    distance = dist;
                }
            }
            return face;
        }

        public Point3d ClosestPoint(Point3d testPoint)
        {
            double u, v, dist;
            Point3d p;
            Closest(testPoint, out u, out v, out p, out dist);
            return p;
        }

        /// <summary>Closest point with its face, face parameters and the face's oriented unit normal.
        /// False when nothing lies within maximumDistance (0 or less: no limit).</summary>
        public bool ClosestPoint(Point3d testPoint, out Point3d closestPoint, out ComponentIndex ci, out double s, out double t, double maximumDistance, out Vector3d normal)
        {
            double dist;
            int face = Closest(testPoint, out s, out t, out closestPoint, out dist);
            ci = new ComponentIndex();
            normal = Vector3d.Zero;
            if (face < 0 || (maximumDistance > 0 && dist > maximumDistance))
                return false;
            normal = faces[face].NormalAt(s, t);
            return true;
        }
    }
}
