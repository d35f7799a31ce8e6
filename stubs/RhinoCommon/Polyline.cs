// Stand-in for Rhino (RhinoCommon): the host CAD program can't be had here.
using System.Collections.Generic;
using Rhino.Geometry;

namespace Rhino.Collections
{
    /// <summary>A list of points.</summary>
    public class Point3dList : List<Point3d>
    {
        public Point3dList()
        {
        }

        public Point3dList(int initialCapacity) : base(initialCapacity)
        {
        }

        public Point3dList(IEnumerable<Point3d> collection) : base(collection)
        {
        }

        /// <summary>The last point.</summary>
        public Point3d Last
        {
            get { return this[Count - 1]; }
        }
    }
}

namespace Rhino.Geometry
{
    /// <summary>A polyline: its vertices in order.</summary>
    public class Polyline : Rhino.Collections.Point3dList
    {
        public Polyline()
        {
        }

        public Polyline(int initialCapacity) : base(initialCapacity)
        {
        }

        public Polyline(IEnumerable<Point3d> collection) : base(collection)
        {
        }

        /// <summary>Sum of the segment lengths.</summary>
        public double Length
        {
            get
            {
                double l = 0;
                for (int i = 1; i < Count; i++)
                    l += this[i - 1].DistanceTo(this[i]);
                return l;
            }
        }

        /// <summary>The Count - 1 segments in vertex order; null for fewer than two points.</summary>
        public Line[] GetSegments()
        {
            if (Count < 2)
                return null;
            Line[] lines = new Line[Count - 1];
            for (int i = 0; i < lines.Length; i++)
                lines[i] = new Line(this[i], this[i + 1]);
            return lines;
        }

        /// <summary>Degree-1 curve with one span per segment; parameter = vertex index.</summary>
        public NurbsCurve ToNurbsCurve()
        {
            if (Count < 2)
                return null;
            return new NurbsCurve(ToArray(), Curve.IndexParameters(Count));
        }
    }
}
