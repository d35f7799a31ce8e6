// Stand-in for Rhino (RhinoCommon): the host CAD program can't be had here.
using System;

namespace Rhino.Geometry
{
    /// <summary>A plane: origin and three orthonormal axes.</summary>
    public struct Plane
    {
        private Point3d origin;
        private Vector3d xAxis, yAxis, zAxis;

        /// <summary>X is perpendicular to the normal (world X for the world Z normal), Y = Z × X.</summary>
        public Plane(Point3d origin, Vector3d normal)
        {
            Vector3d z = normal;
            z.Unitize();
            // World Y × normal gives world X for the normal (0,0,1); near Y use world X instead.
            Vector3d x = Math.Abs(z.Y) < 0.9
                ? Vector3d.CrossProduct(new Vector3d(0, 1, 0), z)
                : Vector3d.CrossProduct(z, new Vector3d(0, 0, 1));
            x.Unitize();
            this.origin = origin;
            xAxis = x;
            zAxis = z;
            yAxis = Vector3d.CrossProduct(z, x);
        }

        public Point3d Origin { get { return origin; } }
        public Vector3d XAxis { get { return xAxis; } }
        public Vector3d YAxis { get { return yAxis; } }
        public Vector3d Normal { get { return zAxis; } }
    }

    /// <summary>A straight segment between two points.</summary>
    public struct Line
    {
        public Line(Point3d from, Point3d to)
        {
            From = from;
            To = to;
        }

        public Point3d From { get; }
        public Point3d To { get; }
    }

    /// <summary>A parameter interval [T0, T1].</summary>
    public struct Interval
    {
        public Interval(double t0, double t1)
        {
            T0 = t0;
            T1 = t1;
        }

        public double T0 { get; }
        public double T1 { get; }

        public double Length
        {
            get { return T1 - T0; }
        }

        /// <summary>Maps a normalized parameter (0 to 1) linearly into the interval.</summary>
        public double ParameterAt(double normalizedParameter)
        {
            return T0 + normalizedParameter * (T1 - T0);
        }
    }

    /// <summary>A circle in a plane.</summary>
    public struct Circle
    {
        private Plane plane;
        private double radius;

        public Circle(Plane plane, double radius)
        {
            this.plane = plane;
            this.radius = radius;
        }

        /// <summary>The circle through three points; collinear points lie on a circle of infinite radius.</summary>
        public Circle(Point3d point1, Point3d point2, Point3d point3)
        {
            Vector3d a = point2 - point1, b = point3 - point1;
            Vector3d n = Vector3d.CrossProduct(a, b);
            double n2 = n.SquareLength;
            if (!(n2 > 0) || n2 <= 1e-24 * a.SquareLength * b.SquareLength)
            {
                plane = new Plane(point1, new Vector3d(0, 0, 1));
                radius = double.PositiveInfinity;
                return;
            }
            // Circumcentre relative to point1.
            Vector3d c = (a.SquareLength * Vector3d.CrossProduct(b, n) + b.SquareLength * Vector3d.CrossProduct(n, a)) / (2 * n2);
            plane = new Plane(point1 + c, n);
            radius = c.Length;
        }

        public double Radius { get { return radius; } }

        /// <summary>The exact circle as a curve, starting on the plane's X axis, parameter = angle.</summary>
        public NurbsCurve ToNurbsCurve()
        {
            return new SmoothCurve(new CircleShape(plane.Origin, plane.XAxis, plane.YAxis, radius));
        }
    }

    /// <summary>A sphere.</summary>
    public struct Sphere
    {
        public Sphere(Point3d center, double radius)
        {
            Center = center;
            Radius = radius;
        }

        public Point3d Center { get; }
        public double Radius { get; }

        /// <summary>The exact sphere as a surface (u longitude, v latitude).</summary>
        public NurbsSurface ToNurbsSurface()
        {
            return new SphereSurface(Center, Radius);
        }
    }

    /// <summary>The component of a Brep that a query found.</summary>
    public struct ComponentIndex
    {
    }
}
