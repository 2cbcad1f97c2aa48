// Stand-in for RhinoCommon's geometry (Rhino.Geometry): plain shapes that keep their defining
// points, so that transforms and bounding boxes act on real coordinates. Written from the calls
// that selreTo makes; there is no real surface or mesh evaluation.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Rhino.DocObjects;

namespace Rhino.Geometry
{
    /// <summary>
    /// The base of every shape: its defining points are what transforms move and what bounding
    /// boxes enclose.
    /// </summary>
    public abstract class GeometryBase : Runtime.CommonObject
    {
        [JsonProperty]
        private Dictionary<string, string> _userStrings = new Dictionary<string, string>();

        [JsonIgnore]
        public abstract ObjectType ObjectType { get; }

        [JsonIgnore]
        public virtual bool IsValid => DefiningPoints.All(p => p.IsValid);

        internal abstract IEnumerable<Point3d> DefiningPoints { get; }

        internal abstract void Apply(Func<Point3d, Point3d> map);

        public bool Transform(Transform xform)
        {
            Apply(p => xform * p);
            return true;
        }

        public bool Morph(SpaceMorph morph)
        {
            Apply(morph.MorphPoint);
            return true;
        }

        public BoundingBox GetBoundingBox(bool accurate) => new BoundingBox(DefiningPoints);

        public BoundingBox GetBoundingBox(Transform xform) => new BoundingBox(DefiningPoints.Select(p => xform * p));

        /// <summary>
        /// A deep copy, made through the model file's serializer.
        /// </summary>
        public GeometryBase Duplicate() => FileIO.ModelSerializer.Clone(this);

        /// <summary>
        /// An object view's copy: its shape and style are its own, but its user strings are the
        /// original's, as in Rhino, where setting one through an object's Geometry needs no commit.
        /// </summary>
        internal GeometryBase ViewCopy()
        {
            var copy = Duplicate();
            copy._userStrings = _userStrings;
            return copy;
        }

        public bool SetUserString(string key, string value)
        {
            if (value == null) _userStrings.Remove(key);
            else _userStrings[key] = value;
            return true;
        }

        public string GetUserString(string key) => _userStrings.TryGetValue(key, out var v) ? v : null;

        public override string ToString() => GetType().FullName;
    }

    /// <summary>
    /// A point object.
    /// </summary>
    public class Point : GeometryBase
    {
        public Point(Point3d location)
        {
            Location = location;
        }

        public Point3d Location { get; set; }

        public override ObjectType ObjectType => ObjectType.Point;

        internal override IEnumerable<Point3d> DefiningPoints => new[] { Location };

        internal override void Apply(Func<Point3d, Point3d> map) => Location = map(Location);
    }

    public class PointCloud : GeometryBase
    {
        public List<Point3d> Points { get; set; } = new List<Point3d>();

        public override ObjectType ObjectType => ObjectType.PointSet;

        internal override IEnumerable<Point3d> DefiningPoints => Points;

        internal override void Apply(Func<Point3d, Point3d> map) => Points = Points.Select(map).ToList();
    }

    /// <summary>
    /// A curve through control points; the kinds below keep what defines them.
    /// </summary>
    public abstract class Curve : GeometryBase
    {
        public override ObjectType ObjectType => ObjectType.Curve;

        /// <summary>
        /// The kind of curve, as Grasshopper names it.
        /// </summary>
        [JsonIgnore]
        public abstract string KindName { get; }

        [JsonIgnore]
        public Point3d PointAtStart => DefiningPoints.First();

        [JsonIgnore]
        public Point3d PointAtEnd => DefiningPoints.Last();

        [JsonIgnore]
        public virtual bool IsClosed => DefiningPoints.Count() > 2 && PointAtStart.DistanceTo(PointAtEnd) < 1e-9;

        public bool IsPlanar() => TryGetPlane(out _);

        public bool TryGetPlane(out Plane plane)
        {
            var points = DefiningPoints.ToList();
            plane = Plane.WorldXY;
            if (points.Count < 3) return points.Count > 0;
            var origin = points[0];
            Vector3d normal = Vector3d.Zero;
            for (int i = 1; i + 1 < points.Count && normal.Length < 1e-12; i++)
            {
                normal = Vector3d.CrossProduct(points[i] - origin, points[i + 1] - origin);
            }
            if (normal.Length < 1e-12) return true;
            normal.Unitize();
            plane = new Plane(origin, normal);
            var n = normal;
            return points.All(p => Math.Abs((p - origin) * n) < 1e-6);
        }
    }

    public class LineCurve : Curve
    {
        private LineCurve() { }

        public LineCurve(Line line)
        {
            Line = line;
        }

        public Line Line { get; set; }

        public override string KindName => "Line";

        internal override IEnumerable<Point3d> DefiningPoints => new[] { Line.From, Line.To };

        internal override void Apply(Func<Point3d, Point3d> map) => Line = new Line(map(Line.From), map(Line.To));
    }

    public class PolylineCurve : Curve
    {
        private PolylineCurve() { }

        public PolylineCurve(IEnumerable<Point3d> points)
        {
            Points = points.ToList();
        }

        public List<Point3d> Points { get; set; }

        public override string KindName => "Polyline";

        internal override IEnumerable<Point3d> DefiningPoints => Points;

        internal override void Apply(Func<Point3d, Point3d> map) => Points = Points.Select(map).ToList();
    }

    /// <summary>
    /// A circular arc or a whole circle, kept as its plane, radius and angles.
    /// </summary>
    public class ArcCurve : Curve
    {
        private ArcCurve() { }

        public ArcCurve(Arc arc)
        {
            Arc = arc;
        }

        public ArcCurve(Circle circle)
        {
            Arc = new Arc(circle.Plane, circle.Radius, 2 * Math.PI);
        }

        public Arc Arc { get; set; }

        [JsonIgnore]
        public bool IsCompleteCircle => Math.Abs(Arc.Angle - 2 * Math.PI) < 1e-9;

        public override string KindName => IsCompleteCircle ? "Circle" : "Arc";

        public override bool IsClosed => IsCompleteCircle;

        /// <summary>
        /// Start, middle and end of the arc, and the points a quarter turn either side of its
        /// centre, so that the box holds the whole circle.
        /// </summary>
        internal override IEnumerable<Point3d> DefiningPoints
        {
            get
            {
                var a = Arc;
                yield return a.StartPoint;
                yield return a.MidPoint;
                yield return a.EndPoint;
                if (IsCompleteCircle)
                {
                    var p = a.Plane;
                    yield return p.Origin + p.XAxis * -a.Radius;
                    yield return p.Origin + p.YAxis * a.Radius;
                    yield return p.Origin + p.YAxis * -a.Radius;
                }
            }
        }

        internal override void Apply(Func<Point3d, Point3d> map)
        {
            var a = Arc;
            var plane = a.Plane;
            var origin = map(plane.Origin);
            var x = map(plane.Origin + plane.XAxis) - origin;
            var y = map(plane.Origin + plane.YAxis) - origin;
            double scale = x.Length;
            Arc = new Arc(new Plane(origin, x, y), a.Radius * scale, a.StartAngle, a.EndAngle);
        }
    }

    public class NurbsCurve : Curve
    {
        public NurbsCurve(IEnumerable<Point3d> controlPoints)
        {
            ControlPoints = controlPoints.ToList();
        }

        public List<Point3d> ControlPoints { get; set; }

        public override string KindName => "Nurbs";

        internal override IEnumerable<Point3d> DefiningPoints => ControlPoints;

        internal override void Apply(Func<Point3d, Point3d> map) => ControlPoints = ControlPoints.Select(map).ToList();
    }

    /// <summary>
    /// A solid or open set of faces, kept as its corner points and its face count.
    /// </summary>
    public class Brep : GeometryBase
    {
        public Brep(IEnumerable<Point3d> vertices, int faceCount, bool isSolid)
        {
            Vertices = vertices.ToList();
            FaceCount = faceCount;
            IsSolid = isSolid;
        }

        public List<Point3d> Vertices { get; set; }

        public int FaceCount { get; set; }

        public bool IsSolid { get; set; }

        [JsonIgnore]
        public BrepFaceList Faces => new BrepFaceList(FaceCount);

        public override ObjectType ObjectType => ObjectType.Brep;

        internal override IEnumerable<Point3d> DefiningPoints => Vertices;

        internal override void Apply(Func<Point3d, Point3d> map) => Vertices = Vertices.Select(map).ToList();
    }

    public class BrepFaceList
    {
        internal BrepFaceList(int count)
        {
            Count = count;
        }

        public int Count { get; }
    }

    /// <summary>
    /// A single surface; it turns into a one-face Brep.
    /// </summary>
    public abstract class Surface : GeometryBase
    {
        public override ObjectType ObjectType => ObjectType.Surface;

        public virtual Brep ToBrep() => new Brep(DefiningPoints, 1, false);
    }

    /// <summary>
    /// A profile curve pushed along a vector.
    /// </summary>
    public class Extrusion : Surface
    {
        public Extrusion(Curve profile, Vector3d path)
        {
            Profile = profile;
            Path = path;
        }

        public Curve Profile { get; set; }

        public Vector3d Path { get; set; }

        public override ObjectType ObjectType => ObjectType.Extrusion;

        internal override IEnumerable<Point3d> DefiningPoints => Profile.DefiningPoints.Concat(Profile.DefiningPoints.Select(p => p + Path));

        internal override void Apply(Func<Point3d, Point3d> map)
        {
            var start = Profile.PointAtStart;
            var end = map(start + Path);
            Profile.Apply(map);
            Path = end - Profile.PointAtStart;
        }

        /// <summary>
        /// The sides, plus the two caps of a closed profile.
        /// </summary>
        public override Brep ToBrep() => new Brep(DefiningPoints, Math.Max(1, Profile.DefiningPoints.Count() - 1) + (Profile.IsClosed ? 2 : 0), Profile.IsClosed);
    }

    public class Mesh : GeometryBase
    {
        public List<Point3d> Vertices { get; set; } = new List<Point3d>();

        public List<int[]> Faces { get; set; } = new List<int[]>();

        public override ObjectType ObjectType => ObjectType.Mesh;

        internal override IEnumerable<Point3d> DefiningPoints => Vertices;

        internal override void Apply(Func<Point3d, Point3d> map) => Vertices = Vertices.Select(map).ToList();
    }

    public class SubD : GeometryBase
    {
        public List<Point3d> Vertices { get; set; } = new List<Point3d>();

        public override ObjectType ObjectType => ObjectType.SubD;

        internal override IEnumerable<Point3d> DefiningPoints => Vertices;

        internal override void Apply(Func<Point3d, Point3d> map) => Vertices = Vertices.Select(map).ToList();
    }

    /// <summary>
    /// A clipping plane, kept as its plane and size.
    /// </summary>
    public class ClippingPlaneSurface : Surface
    {
        public Plane Plane { get; set; } = Plane.WorldXY;

        public double Size { get; set; } = 1;

        public override ObjectType ObjectType => ObjectType.ClipPlane;

        internal override IEnumerable<Point3d> DefiningPoints => new[] { Plane.PointAt(-Size, -Size), Plane.PointAt(Size, Size) };

        internal override void Apply(Func<Point3d, Point3d> map)
        {
            var p = Plane;
            var o = map(p.Origin);
            Plane = new Plane(o, map(p.Origin + p.XAxis) - o, map(p.Origin + p.YAxis) - o);
        }
    }

    /// <summary>
    /// A block instance: the definition it shows and where.
    /// </summary>
    public class InstanceReferenceGeometry : GeometryBase
    {
        private InstanceReferenceGeometry() { }

        public InstanceReferenceGeometry(Guid instanceDefinitionId, Transform transform)
        {
            ParentIdefId = instanceDefinitionId;
            Xform = transform;
        }

        public Guid ParentIdefId { get; set; }

        public Transform Xform { get; set; }

        public override ObjectType ObjectType => ObjectType.InstanceReference;

        internal override IEnumerable<Point3d> DefiningPoints => new[] { Xform * Point3d.Origin };

        internal override void Apply(Func<Point3d, Point3d> map)
        {
            var o = map(Xform * Point3d.Origin);
            var x = map(Xform * new Point3d(1, 0, 0)) - o;
            var y = map(Xform * new Point3d(0, 1, 0)) - o;
            var z = map(Xform * new Point3d(0, 0, 1)) - o;
            var t = Geometry.Transform.Identity;
            t[0, 0] = x.X; t[0, 1] = y.X; t[0, 2] = z.X; t[0, 3] = o.X;
            t[1, 0] = x.Y; t[1, 1] = y.Y; t[1, 2] = z.Y; t[1, 3] = o.Y;
            t[2, 0] = x.Z; t[2, 1] = y.Z; t[2, 2] = z.Z; t[2, 3] = o.Z;
            Xform = t;
        }
    }
}

namespace Rhino.Runtime
{
    /// <summary>
    /// The base of Rhino's geometry, which can be written to JSON and read back.
    /// </summary>
    public abstract class CommonObject
    {
        /// <summary>
        /// The object in the model file's JSON, under "data", beside the archive and library
        /// versions that mark geometry JSON.
        /// </summary>
        public string ToJSON(FileIO.SerializationOptions options) => FileIO.ModelSerializer.ToJson(this);

        public static CommonObject FromJSON(string json) => FileIO.ModelSerializer.FromJson(json);
    }
}
