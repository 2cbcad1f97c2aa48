// Stand-in for RhinoCommon's value shapes (Rhino.Geometry): lines, arcs, circles, boxes,
// rectangles and polylines. Written from the calls that selreTo makes.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Rhino.Geometry
{
    public struct Vector2d
    {
        public double X, Y;

        public Vector2d(double x, double y)
        {
            X = x;
            Y = y;
        }
    }

    public struct Line
    {
        public Line(Point3d from, Point3d to)
        {
            From = from;
            To = to;
        }

        public Point3d From { get; set; }

        public Point3d To { get; set; }

        [JsonIgnore]
        public double Length => From.DistanceTo(To);
    }

    /// <summary>
    /// An arc on a plane, from StartAngle to EndAngle (radians) about the plane's origin.
    /// </summary>
    public struct Arc
    {
        public Arc(Plane plane, double radius, double angleRadians) : this(plane, radius, 0, angleRadians) { }

        public Arc(Circle circle, Interval angleIntervalRadians) : this(circle.Plane, circle.Radius, angleIntervalRadians.T0, angleIntervalRadians.T1) { }

        public Arc(Plane plane, double radius, double startAngle, double endAngle)
        {
            Plane = plane;
            Radius = radius;
            StartAngle = startAngle;
            EndAngle = endAngle;
        }

        /// <summary>
        /// The arc through three points.
        /// </summary>
        public Arc(Point3d start, Point3d interior, Point3d end)
        {
            var circle = new Circle(start, interior, end);
            var plane = circle.Plane;
            double Angle(Point3d p)
            {
                var v = p - plane.Origin;
                double a = Math.Atan2(v * plane.YAxis, v * plane.XAxis);
                return a < 0 ? a + 2 * Math.PI : a;
            }
            double e = Angle(end), m = Angle(interior);
            if (m > e)
            {
                plane = new Plane(plane.Origin, plane.XAxis, -plane.YAxis);
                e = 2 * Math.PI - e;
            }
            Plane = plane;
            Radius = circle.Radius;
            StartAngle = 0;
            EndAngle = e;
        }

        public Plane Plane { get; set; }

        public double Radius { get; set; }

        public double StartAngle { get; set; }

        public double EndAngle { get; set; }

        [JsonIgnore]
        public double Angle => EndAngle - StartAngle;

        [JsonIgnore]
        public Point3d Center => Plane.Origin;

        public Point3d PointAt(double angle) => Plane.PointAt(Radius * Math.Cos(angle), Radius * Math.Sin(angle));

        [JsonIgnore]
        public Point3d StartPoint => PointAt(StartAngle);

        [JsonIgnore]
        public Point3d MidPoint => PointAt((StartAngle + EndAngle) / 2);

        [JsonIgnore]
        public Point3d EndPoint => PointAt(EndAngle);
    }

    public struct Circle
    {
        public Circle(Plane plane, double radius)
        {
            Plane = plane;
            Radius = radius;
        }

        /// <summary>
        /// The circle through three points, on their plane, the first point on its x axis.
        /// </summary>
        public Circle(Point3d a, Point3d b, Point3d c)
        {
            var ab = b - a;
            var ac = c - a;
            var n = Vector3d.CrossProduct(ab, ac);
            double d = 2 * (n * n);
            var center = a + (Vector3d.CrossProduct(n, ab) * (ac * ac) + Vector3d.CrossProduct(ac, n) * (ab * ab)) * (1 / d);
            var x = a - center;
            Plane = new Plane(center, x, Vector3d.CrossProduct(n, x));
            Radius = x.Length;
        }

        public Plane Plane { get; set; }

        public double Radius { get; set; }
    }

    public struct Box
    {
        public Box(Plane basePlane, Interval xSize, Interval ySize, Interval zSize)
        {
            Plane = basePlane;
            X = xSize;
            Y = ySize;
            Z = zSize;
        }

        public Box(BoundingBox box)
        {
            Plane = Plane.WorldXY;
            X = new Interval(box.Min.X, box.Max.X);
            Y = new Interval(box.Min.Y, box.Max.Y);
            Z = new Interval(box.Min.Z, box.Max.Z);
        }

        public Plane Plane { get; set; }

        public Interval X { get; set; }

        public Interval Y { get; set; }

        public Interval Z { get; set; }

        /// <summary>
        /// Corners come with x outermost and z innermost, so corners 0 and 1 differ only in z.
        /// RhinoCommon lists the four bottom corners in turn, then the four top ones.
        /// </summary>
        public Point3d[] GetCorners()
        {
            var p = Plane;
            var y = Y;
            var z = Z;
            return new[] { X.T0, X.T1 }.SelectMany(u => new[] { y.T0, y.T1 }.SelectMany(v => new[] { z.T0, z.T1 }.Select(w => p.PointAt(u, v) + p.ZAxis * w))).ToArray();
        }

        /// <summary>
        /// This gives a Brep holding only the eight corners and a face count of six, not the faces,
        /// edges and trims of RhinoCommon's box Brep.
        /// </summary>
        public Brep ToBrep() => new Brep(GetCorners(), 6, true);
    }

    public struct Rectangle3d
    {
        public Rectangle3d(Plane plane, Interval x, Interval y)
        {
            Plane = plane;
            X = x;
            Y = y;
        }

        public Plane Plane { get; set; }

        public Interval X { get; set; }

        public Interval Y { get; set; }

        public Polyline ToPolyline()
        {
            var p = Plane;
            return new Polyline(new[] { p.PointAt(X.T0, Y.T0), p.PointAt(X.T1, Y.T0), p.PointAt(X.T1, Y.T1), p.PointAt(X.T0, Y.T1), p.PointAt(X.T0, Y.T0) });
        }
    }

    /// <summary>
    /// This class derives from List&lt;Point3d&gt;, whereas RhinoCommon's Polyline derives from its
    /// own Point3dList.
    /// </summary>
    public class Polyline : List<Point3d>
    {
        public Polyline(IEnumerable<Point3d> points) : base(points) { }

        public PolylineCurve ToPolylineCurve() => new PolylineCurve(this);
    }
}
