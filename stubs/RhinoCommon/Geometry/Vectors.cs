// Stand-in for RhinoCommon's vector types (Rhino.Geometry): points, vectors, planes, transforms,
// intervals and bounding boxes, with plain arithmetic. Written from the calls that selreTo makes.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json;

namespace Rhino.Geometry
{
    public struct Point3d
    {
        public double X, Y, Z;

        public Point3d(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public static Point3d Origin => new Point3d(0, 0, 0);

        public static Point3d Unset => new Point3d(RhinoMath.UnsetValue, RhinoMath.UnsetValue, RhinoMath.UnsetValue);

        [JsonIgnore]
        public bool IsValid => RhinoMath.IsValidDouble(X) && RhinoMath.IsValidDouble(Y) && RhinoMath.IsValidDouble(Z);

        public double DistanceTo(Point3d other) => (this - other).Length;

        public static Point3d operator +(Point3d p, Vector3d v) => new Point3d(p.X + v.X, p.Y + v.Y, p.Z + v.Z);

        public static Vector3d operator -(Point3d a, Point3d b) => new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);

        public static Point3d operator /(Point3d p, double t) => new Point3d(p.X / t, p.Y / t, p.Z / t);

        public static Point3d operator +(Point3d a, Point3d b) => new Point3d(a.X + b.X, a.Y + b.Y, a.Z + b.Z);

        public static bool operator ==(Point3d a, Point3d b) => a.X == b.X && a.Y == b.Y && a.Z == b.Z;

        public static bool operator !=(Point3d a, Point3d b) => !(a == b);

        public override bool Equals(object obj) => obj is Point3d p && p == this;

        public override int GetHashCode() => X.GetHashCode() ^ (Y.GetHashCode() * 7) ^ (Z.GetHashCode() * 13);

        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{0},{1},{2}", X, Y, Z);
    }

    public struct Point2d
    {
        public double X, Y;

        public Point2d(double x, double y)
        {
            X = x;
            Y = y;
        }

        public Point2d(Point3d point) : this(point.X, point.Y) { }

        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{0},{1}", X, Y);
    }

    public struct Vector3d
    {
        public double X, Y, Z;

        public Vector3d(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public Vector3d(Vector3d vector) : this(vector.X, vector.Y, vector.Z) { }

        public static Vector3d XAxis => new Vector3d(1, 0, 0);

        public static Vector3d YAxis => new Vector3d(0, 1, 0);

        public static Vector3d ZAxis => new Vector3d(0, 0, 1);

        public static Vector3d Zero => new Vector3d(0, 0, 0);

        [JsonIgnore]
        public double Length => Math.Sqrt(X * X + Y * Y + Z * Z);

        [JsonIgnore]
        public bool IsValid => RhinoMath.IsValidDouble(X) && RhinoMath.IsValidDouble(Y) && RhinoMath.IsValidDouble(Z);

        public bool Unitize()
        {
            double l = Length;
            if (l == 0) return false;
            X /= l;
            Y /= l;
            Z /= l;
            return true;
        }

        public static Vector3d CrossProduct(Vector3d a, Vector3d b)
            => new Vector3d(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);

        public static double operator *(Vector3d a, Vector3d b) => a.X * b.X + a.Y * b.Y + a.Z * b.Z;

        public static Vector3d operator *(Vector3d a, double t) => new Vector3d(a.X * t, a.Y * t, a.Z * t);

        public static Vector3d operator +(Vector3d a, Vector3d b) => new Vector3d(a.X + b.X, a.Y + b.Y, a.Z + b.Z);

        public static Vector3d operator -(Vector3d a) => new Vector3d(-a.X, -a.Y, -a.Z);

        public static bool operator ==(Vector3d a, Vector3d b) => a.X == b.X && a.Y == b.Y && a.Z == b.Z;

        public static bool operator !=(Vector3d a, Vector3d b) => !(a == b);

        public override bool Equals(object obj) => obj is Vector3d v && v == this;

        public override int GetHashCode() => X.GetHashCode() ^ (Y.GetHashCode() * 7) ^ (Z.GetHashCode() * 13);

        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{0},{1},{2}", X, Y, Z);
    }

    /// <summary>
    /// An origin with three unit axes.
    /// </summary>
    public struct Plane
    {
        public Plane(Point3d origin, Vector3d xAxis, Vector3d yAxis)
        {
            xAxis.Unitize();
            var z = Vector3d.CrossProduct(xAxis, yAxis);
            z.Unitize();
            var y = Vector3d.CrossProduct(z, xAxis);
            Origin = origin;
            XAxis = xAxis;
            YAxis = y;
            ZAxis = z;
        }

        public Plane(Point3d origin, Vector3d normal)
        {
            normal.Unitize();
            var x = Math.Abs(normal.Z) > 0.9 ? Vector3d.CrossProduct(Vector3d.YAxis, normal) : Vector3d.CrossProduct(Vector3d.ZAxis, normal);
            if (Math.Abs(normal.Z - 1) < 1e-12) x = Vector3d.XAxis;
            this = new Plane(origin, x, Vector3d.CrossProduct(normal, x));
        }

        public Point3d Origin { get; set; }
        public Vector3d XAxis { get; set; }
        public Vector3d YAxis { get; set; }
        public Vector3d ZAxis { get; set; }

        public static Plane WorldXY => new Plane(Point3d.Origin, Vector3d.XAxis, Vector3d.YAxis);

        /// <summary>
        /// YAxis and ZAxis stay zero here, whereas RhinoCommon's Plane.Unset makes every axis
        /// unset.
        /// </summary>
        public static Plane Unset => new Plane { Origin = Point3d.Unset, XAxis = new Vector3d(RhinoMath.UnsetValue, RhinoMath.UnsetValue, RhinoMath.UnsetValue) };

        /// <summary>
        /// This checks only the origin and the x axis. RhinoCommon also requires unit axes that are
        /// perpendicular to each other.
        /// </summary>
        [JsonIgnore]
        public bool IsValid => Origin.IsValid && XAxis.IsValid && XAxis.Length > 0;

        public Point3d PointAt(double u, double v) => Origin + XAxis * u + YAxis * v;

        /// <summary>
        /// The point's coordinates in the plane's frame.
        /// </summary>
        public bool RemapToPlaneSpace(Point3d ptSample, out Point3d ptPlane)
        {
            var v = ptSample - Origin;
            ptPlane = new Point3d(v * XAxis, v * YAxis, v * ZAxis);
            return true;
        }

        public bool Transform(Transform xform)
        {
            var o = xform * Origin;
            var x = (xform * (Origin + XAxis)) - o;
            var y = (xform * (Origin + YAxis)) - o;
            this = new Plane(o, x, y);
            return true;
        }

        public static bool operator ==(Plane a, Plane b) => a.Origin == b.Origin && a.XAxis == b.XAxis && a.YAxis == b.YAxis && a.ZAxis == b.ZAxis;

        public static bool operator !=(Plane a, Plane b) => !(a == b);

        public override bool Equals(object obj) => obj is Plane p && p == this;

        public override int GetHashCode() => Origin.GetHashCode() ^ ZAxis.GetHashCode();

        public override string ToString() => $"O({Origin}) Z({ZAxis})";
    }

    /// <summary>
    /// A 4x4 matrix acting on points.
    /// </summary>
    public struct Transform
    {
        [JsonProperty]
        private double[,] _m;

        /// <summary>
        /// A default Transform reads as the identity here, because a missing matrix is filled in on
        /// first use. In RhinoCommon, default(Transform) is a matrix of zeros.
        /// </summary>
        private double[,] M => _m ?? (_m = IdentityMatrix());

        private static double[,] IdentityMatrix() => new double[,] { { 1, 0, 0, 0 }, { 0, 1, 0, 0 }, { 0, 0, 1, 0 }, { 0, 0, 0, 1 } };

        public double this[int row, int column]
        {
            get { return M[row, column]; }
            set { M[row, column] = value; }
        }

        public static Transform Identity => new Transform { _m = IdentityMatrix() };

        [JsonIgnore]
        public bool IsIdentity
        {
            get
            {
                for (int i = 0; i < 4; i++)
                {
                    for (int j = 0; j < 4; j++)
                    {
                        if (M[i, j] != (i == j ? 1 : 0)) return false;
                    }
                }
                return true;
            }
        }

        public static Transform Translation(Vector3d motion)
        {
            var t = Identity;
            t[0, 3] = motion.X;
            t[1, 3] = motion.Y;
            t[2, 3] = motion.Z;
            return t;
        }

        public static Transform Scale(Point3d anchor, double factor)
        {
            var t = Identity;
            t[0, 0] = t[1, 1] = t[2, 2] = factor;
            t[0, 3] = anchor.X * (1 - factor);
            t[1, 3] = anchor.Y * (1 - factor);
            t[2, 3] = anchor.Z * (1 - factor);
            return t;
        }

        /// <summary>
        /// The map that takes the plane's local frame to world coordinates.
        /// </summary>
        private static Transform FromPlane(Plane p)
        {
            var t = Identity;
            t[0, 0] = p.XAxis.X; t[0, 1] = p.YAxis.X; t[0, 2] = p.ZAxis.X; t[0, 3] = p.Origin.X;
            t[1, 0] = p.XAxis.Y; t[1, 1] = p.YAxis.Y; t[1, 2] = p.ZAxis.Y; t[1, 3] = p.Origin.Y;
            t[2, 0] = p.XAxis.Z; t[2, 1] = p.YAxis.Z; t[2, 2] = p.ZAxis.Z; t[2, 3] = p.Origin.Z;
            return t;
        }

        /// <summary>
        /// Moves and turns geometry from one plane to another.
        /// </summary>
        public static Transform PlaneToPlane(Plane from, Plane to) => FromPlane(to) * FromPlane(from).Inverse();

        /// <summary>
        /// Coordinates in plane0's frame become coordinates in plane1's frame.
        /// </summary>
        public static Transform ChangeBasis(Plane plane0, Plane plane1) => FromPlane(plane1).Inverse() * FromPlane(plane0);

        /// <summary>
        /// The inverse of a rigid or scaling map: the 3x3 part inverted, the translation undone.
        /// </summary>
        private Transform Inverse()
        {
            var a = M;
            double det = a[0, 0] * (a[1, 1] * a[2, 2] - a[1, 2] * a[2, 1]) - a[0, 1] * (a[1, 0] * a[2, 2] - a[1, 2] * a[2, 0]) + a[0, 2] * (a[1, 0] * a[2, 1] - a[1, 1] * a[2, 0]);
            var r = Identity;
            if (det == 0) return r;
            r[0, 0] = (a[1, 1] * a[2, 2] - a[1, 2] * a[2, 1]) / det;
            r[0, 1] = (a[0, 2] * a[2, 1] - a[0, 1] * a[2, 2]) / det;
            r[0, 2] = (a[0, 1] * a[1, 2] - a[0, 2] * a[1, 1]) / det;
            r[1, 0] = (a[1, 2] * a[2, 0] - a[1, 0] * a[2, 2]) / det;
            r[1, 1] = (a[0, 0] * a[2, 2] - a[0, 2] * a[2, 0]) / det;
            r[1, 2] = (a[0, 2] * a[1, 0] - a[0, 0] * a[1, 2]) / det;
            r[2, 0] = (a[1, 0] * a[2, 1] - a[1, 1] * a[2, 0]) / det;
            r[2, 1] = (a[0, 1] * a[2, 0] - a[0, 0] * a[2, 1]) / det;
            r[2, 2] = (a[0, 0] * a[1, 1] - a[0, 1] * a[1, 0]) / det;
            for (int i = 0; i < 3; i++)
            {
                r[i, 3] = -(r[i, 0] * a[0, 3] + r[i, 1] * a[1, 3] + r[i, 2] * a[2, 3]);
            }
            return r;
        }

        public static Transform operator *(Transform a, Transform b)
        {
            var r = Identity;
            for (int i = 0; i < 4; i++)
            {
                for (int j = 0; j < 4; j++)
                {
                    double s = 0;
                    for (int k = 0; k < 4; k++) s += a[i, k] * b[k, j];
                    r[i, j] = s;
                }
            }
            return r;
        }

        /// <summary>
        /// The bottom row is ignored here and there is no division by w. RhinoCommon divides by the
        /// homogeneous w, so a projective transform maps points to other places there.
        /// </summary>
        public static Point3d operator *(Transform t, Point3d p)
            => new Point3d(
                t[0, 0] * p.X + t[0, 1] * p.Y + t[0, 2] * p.Z + t[0, 3],
                t[1, 0] * p.X + t[1, 1] * p.Y + t[1, 2] * p.Z + t[1, 3],
                t[2, 0] * p.X + t[2, 1] * p.Y + t[2, 2] * p.Z + t[2, 3]);

        /// <summary>
        /// This returns double values, whereas RhinoCommon's ToFloatArray returns float[].
        /// </summary>
        public double[] ToFloatArray(bool rowDominant)
        {
            var values = new List<double>();
            for (int i = 0; i < 4; i++)
            {
                for (int j = 0; j < 4; j++) values.Add(rowDominant ? this[i, j] : this[j, i]);
            }
            return values.ToArray();
        }

        public override string ToString() => string.Join(",", ToFloatArray(true).Select(v => v.ToString(CultureInfo.InvariantCulture)));
    }

    public struct Interval
    {
        public Interval(double t0, double t1)
        {
            T0 = t0;
            T1 = t1;
        }

        public double T0 { get; set; }
        public double T1 { get; set; }

        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{0} To {1}", T0, T1);
    }

    public struct BoundingBox
    {
        public BoundingBox(Point3d min, Point3d max)
        {
            Min = min;
            Max = max;
        }

        public BoundingBox(IEnumerable<Point3d> points)
        {
            var list = points.ToList();
            if (list.Count == 0)
            {
                this = Empty;
                return;
            }
            Min = new Point3d(list.Min(p => p.X), list.Min(p => p.Y), list.Min(p => p.Z));
            Max = new Point3d(list.Max(p => p.X), list.Max(p => p.Y), list.Max(p => p.Z));
        }

        public Point3d Min { get; set; }
        public Point3d Max { get; set; }

        public static BoundingBox Empty => new BoundingBox(new Point3d(1, 0, 0), new Point3d(-1, 0, 0));

        [JsonIgnore]
        public bool IsValid => Min.IsValid && Max.IsValid && Min.X <= Max.X && Min.Y <= Max.Y && Min.Z <= Max.Z;

        public Point3d[] GetCorners()
        {
            var a = Min;
            var b = Max;
            return new[]
            {
                new Point3d(a.X, a.Y, a.Z), new Point3d(b.X, a.Y, a.Z), new Point3d(b.X, b.Y, a.Z), new Point3d(a.X, b.Y, a.Z),
                new Point3d(a.X, a.Y, b.Z), new Point3d(b.X, a.Y, b.Z), new Point3d(b.X, b.Y, b.Z), new Point3d(a.X, b.Y, b.Z)
            };
        }

        public void Union(BoundingBox other)
        {
            if (!other.IsValid) return;
            if (!IsValid)
            {
                this = other;
                return;
            }
            this = new BoundingBox(GetCorners().Concat(other.GetCorners()));
        }

        public bool Transform(Transform xform)
        {
            if (!IsValid) return false;
            this = new BoundingBox(GetCorners().Select(c => xform * c));
            return true;
        }

        public override string ToString() => $"{Min} - {Max}";
    }

    /// <summary>
    /// A deformation of space, applied point by point.
    /// </summary>
    public abstract class SpaceMorph
    {
        public abstract Point3d MorphPoint(Point3d point);
    }
}

namespace Rhino
{
    public static class RhinoMath
    {
        /// <summary>
        /// The value here is -1.0e308, whereas RhinoCommon's UnsetValue is -1.23432101234321e+308.
        /// An unset value from one therefore passes IsValidDouble in the other.
        /// </summary>
        public const double UnsetValue = -1.0e308;

        public static bool IsValidDouble(double x) => x != UnsetValue && !double.IsNaN(x) && !double.IsInfinity(x);

        public static double ToDegrees(double radians) => radians * 180.0 / Math.PI;
    }
}
