// Stand-in for Grasshopper's geometry goo (Grasshopper.Kernel.Types): goo that carries Rhino
// geometry, may reference an object of the Rhino document by its id, previews and bakes. Written
// from the calls that selreTo makes; a Guid given as text casts to the referenced object.
using System;
using System.Drawing;
using System.Globalization;
using Rhino;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;

namespace Grasshopper.Kernel.Types
{
    public interface IGH_GeometricGoo : IGH_Goo
    {
        BoundingBox Boundingbox { get; }
        Guid ReferenceID { get; set; }
        bool IsReferencedGeometry { get; }
        bool IsGeometryLoaded { get; }
        IGH_GeometricGoo DuplicateGeometry();
        BoundingBox GetBoundingBox(Transform xform);
        IGH_GeometricGoo Transform(Transform xform);
        IGH_GeometricGoo Morph(SpaceMorph xmorph);
        bool LoadGeometry();
        bool LoadGeometry(RhinoDoc doc);
        void ClearCaches();
    }

    public interface IGH_BakeAwareData
    {
        bool BakeGeometry(RhinoDoc doc, ObjectAttributes att, out Guid obj_guid);
    }

    public interface IGH_PreviewData
    {
        BoundingBox ClippingBox { get; }
        void DrawViewportWires(GH_PreviewWireArgs args);
        void DrawViewportMeshes(GH_PreviewMeshArgs args);
    }

    /// <summary>
    /// Goo around geometry of type T, which may stand for an object of the Rhino document.
    /// </summary>
    public abstract class GH_GeometricGoo<T> : GH_Goo<T>, IGH_GeometricGoo
    {
        private Guid _referenceId;

        protected GH_GeometricGoo() { }

        protected GH_GeometricGoo(T value) : base(value) { }

        public abstract BoundingBox Boundingbox { get; }

        public override bool IsValid => m_value is GeometryBase geometry ? geometry.IsValid : m_value != null;

        public virtual Guid ReferenceID
        {
            get { return _referenceId; }
            set { _referenceId = value; }
        }

        public virtual bool IsReferencedGeometry => ReferenceID != Guid.Empty;

        public virtual bool IsGeometryLoaded => m_value != null;

        public abstract IGH_GeometricGoo DuplicateGeometry();

        public abstract BoundingBox GetBoundingBox(Transform xform);

        public abstract IGH_GeometricGoo Transform(Transform xform);

        public abstract IGH_GeometricGoo Morph(SpaceMorph xmorph);

        public virtual bool LoadGeometry() => LoadGeometry(RhinoDoc.ActiveDoc);

        public virtual bool LoadGeometry(RhinoDoc doc) => IsGeometryLoaded;

        public virtual void ClearCaches() { }
    }

    /// <summary>
    /// Goo around a geometry object; Bake adds it to the document.
    /// </summary>
    public abstract class GH_GeometryGoo<T> : GH_GeometricGoo<T>, IGH_BakeAwareData, IGH_PreviewData where T : GeometryBase
    {
        protected GH_GeometryGoo() { }

        protected GH_GeometryGoo(T value) : base(value) { }

        public override bool IsValid => m_value != null && m_value.IsValid;

        public override BoundingBox Boundingbox => m_value == null ? BoundingBox.Empty : m_value.GetBoundingBox(true);

        public BoundingBox ClippingBox => Boundingbox;

        public override BoundingBox GetBoundingBox(Transform xform) => m_value == null ? BoundingBox.Empty : m_value.GetBoundingBox(xform);

        protected abstract GH_GeometryGoo<T> Make(T value);

        public override IGH_Goo Duplicate()
        {
            var copy = Make(m_value == null ? null : (T)m_value.Duplicate());
            copy.ReferenceID = ReferenceID;
            return copy;
        }

        public override IGH_GeometricGoo DuplicateGeometry() => Make(m_value == null ? null : (T)m_value.Duplicate());

        public override IGH_GeometricGoo Transform(Transform xform)
        {
            var moved = (T)m_value.Duplicate();
            moved.Transform(xform);
            return Make(moved);
        }

        public override IGH_GeometricGoo Morph(SpaceMorph xmorph)
        {
            var morphed = (T)m_value.Duplicate();
            morphed.Morph(xmorph);
            return Make(morphed);
        }

        /// <summary>
        /// A referenced goo reads its geometry again from the document.
        /// </summary>
        public override bool LoadGeometry(RhinoDoc doc)
        {
            if (!IsReferencedGeometry || doc == null) return IsGeometryLoaded;
            var obj = doc.Objects.FindId(ReferenceID);
            if (obj?.Geometry is T geometry) m_value = (T)geometry.Duplicate();
            return obj != null;
        }

        /// <summary>
        /// Takes geometry of type T, its goo, or the document object that a Guid names.
        /// </summary>
        public override bool CastFrom(object source)
        {
            if (GooText.TryReference(source, out RhinoObject obj) && obj.Geometry is T referenced)
            {
                m_value = (T)referenced.Duplicate();
                ReferenceID = obj.Id;
                return true;
            }
            var geometry = GH_Convert.ToGeometryBase(source);
            if (geometry is T value)
            {
                m_value = value;
                return true;
            }
            return false;
        }

        public override bool CastTo<Q>(ref Q target)
        {
            if (typeof(Q) == typeof(Guid) && IsReferencedGeometry)
            {
                target = (Q)(object)ReferenceID;
                return true;
            }
            if (typeof(Q) == typeof(GeometryBase) || typeof(Q) == typeof(T))
            {
                target = (Q)(object)m_value;
                return true;
            }
            return base.CastTo(ref target);
        }

        public override string ToString() => m_value == null ? "Null " + TypeName : TypeName;

        public bool BakeGeometry(RhinoDoc doc, ObjectAttributes att, out Guid obj_guid)
        {
            obj_guid = doc.Objects.Add(m_value, att);
            return obj_guid != Guid.Empty;
        }

        /// <summary>
        /// Draws nothing in this stub, unlike Grasshopper, whose curve, brep, mesh and other
        /// geometry goo draw their geometry into the viewport through the pipeline of the args; the
        /// same holds for the mesh call below.
        /// </summary>
        public void DrawViewportWires(GH_PreviewWireArgs args) { }

        public void DrawViewportMeshes(GH_PreviewMeshArgs args) { }
    }

    public class GH_Curve : GH_GeometryGoo<Curve>
    {
        public GH_Curve() { }

        public GH_Curve(Curve curve) : base(curve) { }

        protected override GH_GeometryGoo<Curve> Make(Curve value) => new GH_Curve(value);

        public override string TypeName => "Curve";

        public override string TypeDescription => "A curve";

        /// <summary>
        /// Names the kind of curve: "Line Curve", "Polyline Curve", "Arc Curve", "Circle Curve" or
        /// "Nurbs Curve".
        /// </summary>
        public override string ToString() => m_value == null ? "Null Curve" : m_value.KindName + " Curve";
    }

    public class GH_Brep : GH_GeometryGoo<Brep>
    {
        public GH_Brep() { }

        public GH_Brep(Brep brep) : base(brep) { }

        protected override GH_GeometryGoo<Brep> Make(Brep value) => new GH_Brep(value);

        public override string TypeName => "Brep";

        public override string TypeDescription => "A boundary representation";

        public override string ToString() => m_value == null ? "Null Brep" : (m_value.IsSolid ? "Closed Brep" : "Open Brep");
    }

    public class GH_Surface : GH_GeometryGoo<Brep>
    {
        public GH_Surface() { }

        public GH_Surface(Brep brep) : base(brep) { }

        public GH_Surface(Surface surface) : base(surface.ToBrep()) { }

        protected override GH_GeometryGoo<Brep> Make(Brep value) => new GH_Surface(value);

        public override string TypeName => "Surface";

        public override string TypeDescription => "A single face surface";
    }

    public class GH_Mesh : GH_GeometryGoo<Mesh>
    {
        public GH_Mesh() { }

        public GH_Mesh(Mesh mesh) : base(mesh) { }

        protected override GH_GeometryGoo<Mesh> Make(Mesh value) => new GH_Mesh(value);

        public override string TypeName => "Mesh";

        public override string TypeDescription => "A polygon mesh";
    }

    public class GH_SubD : GH_GeometryGoo<SubD>
    {
        public GH_SubD() { }

        public GH_SubD(SubD subd) : base(subd) { }

        protected override GH_GeometryGoo<SubD> Make(SubD value) => new GH_SubD(value);

        public override string TypeName => "SubD";

        public override string TypeDescription => "A subdivision surface";
    }

    public class GH_Extrusion : GH_GeometryGoo<Extrusion>
    {
        public GH_Extrusion() { }

        public GH_Extrusion(Extrusion extrusion) : base(extrusion) { }

        protected override GH_GeometryGoo<Extrusion> Make(Extrusion value) => new GH_Extrusion(value);

        public override string TypeName => "Extrusion";

        public override string TypeDescription => "An extruded profile";
    }

    /// <summary>
    /// Goo around a value shape (a point, line, arc...), baked as the curve or point it makes.
    /// </summary>
    public abstract class GH_ShapeGoo<T> : GH_GeometricGoo<T>, IGH_BakeAwareData, IGH_PreviewData
    {
        protected GH_ShapeGoo() { }

        protected GH_ShapeGoo(T value) : base(value) { }

        /// <summary>
        /// Always true in this stub for lines, arcs, circles, boxes and rectangles, which do not
        /// override it, unlike Grasshopper, whose goo of these shapes report whether the shape
        /// itself is valid.
        /// </summary>
        public override bool IsValid => true;

        internal abstract GeometryBase ToGeometry();

        protected abstract GH_ShapeGoo<T> Make(T value);

        public override BoundingBox Boundingbox => ToGeometry().GetBoundingBox(true);

        public BoundingBox ClippingBox => Boundingbox;

        public override BoundingBox GetBoundingBox(Transform xform) => ToGeometry().GetBoundingBox(xform);

        public override IGH_Goo Duplicate()
        {
            var copy = Make(m_value);
            copy.ReferenceID = ReferenceID;
            return copy;
        }

        public override IGH_GeometricGoo DuplicateGeometry() => Make(m_value);

        public override IGH_GeometricGoo Transform(Transform xform)
        {
            var geometry = ToGeometry();
            geometry.Transform(xform);
            return GH_Convert.ToGeometricGoo(geometry);
        }

        public override IGH_GeometricGoo Morph(SpaceMorph xmorph)
        {
            var geometry = ToGeometry();
            geometry.Morph(xmorph);
            return GH_Convert.ToGeometricGoo(geometry);
        }

        public bool BakeGeometry(RhinoDoc doc, ObjectAttributes att, out Guid obj_guid)
        {
            obj_guid = doc.Objects.Add(ToGeometry(), att);
            return obj_guid != Guid.Empty;
        }

        /// <summary>
        /// Empty in this stub, so points, lines, arcs, circles, boxes and rectangles show nothing;
        /// in Grasshopper these goo draw their shape in the viewport, and the same holds for the
        /// mesh call below.
        /// </summary>
        public void DrawViewportWires(GH_PreviewWireArgs args) { }

        public void DrawViewportMeshes(GH_PreviewMeshArgs args) { }
    }

    public class GH_Point : GH_ShapeGoo<Point3d>
    {
        public GH_Point() { }

        public GH_Point(Point3d value) : base(value) { }

        internal override GeometryBase ToGeometry() => new Rhino.Geometry.Point(m_value);

        protected override GH_ShapeGoo<Point3d> Make(Point3d value) => new GH_Point(value);

        public override bool IsValid => m_value.IsValid;

        public override string TypeName => "Point";

        public override string TypeDescription => "A 3D point";

        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{{{0}, {1}, {2}}}", m_value.X, m_value.Y, m_value.Z);

        /// <summary>
        /// Reads "x,y,z", a point object, or the document point that a Guid names.
        /// </summary>
        public override bool CastFrom(object source)
        {
            if (GooText.TryReference(source, out RhinoObject obj) && obj.Geometry is Rhino.Geometry.Point p)
            {
                m_value = p.Location;
                ReferenceID = obj.Id;
                return true;
            }
            if (!GooText.TryPoint(source, out Point3d point)) return false;
            m_value = point;
            return true;
        }
    }

    public class GH_Line : GH_ShapeGoo<Line>
    {
        public GH_Line() { }

        public GH_Line(Line value) : base(value) { }

        internal override GeometryBase ToGeometry() => new LineCurve(m_value);

        protected override GH_ShapeGoo<Line> Make(Line value) => new GH_Line(value);

        public override string TypeName => "Line";

        public override string TypeDescription => "A line segment";

        public override string ToString() => $"Line (L:{m_value.Length.ToString(CultureInfo.InvariantCulture)})";
    }

    public class GH_Arc : GH_ShapeGoo<Arc>
    {
        public GH_Arc() { }

        public GH_Arc(Arc value) : base(value) { }

        internal override GeometryBase ToGeometry() => new ArcCurve(m_value);

        protected override GH_ShapeGoo<Arc> Make(Arc value) => new GH_Arc(value);

        public override string TypeName => "Arc";

        public override string TypeDescription => "A circular arc";
    }

    public class GH_Circle : GH_ShapeGoo<Circle>
    {
        public GH_Circle() { }

        public GH_Circle(Circle value) : base(value) { }

        internal override GeometryBase ToGeometry() => new ArcCurve(m_value);

        protected override GH_ShapeGoo<Circle> Make(Circle value) => new GH_Circle(value);

        public override string TypeName => "Circle";

        public override string TypeDescription => "A circle";
    }

    public class GH_Box : GH_ShapeGoo<Box>
    {
        public GH_Box() { }

        public GH_Box(Box value) : base(value) { }

        public GH_Box(BoundingBox value) : base(new Box(value)) { }

        internal override GeometryBase ToGeometry() => m_value.ToBrep();

        protected override GH_ShapeGoo<Box> Make(Box value) => new GH_Box(value);

        public override string TypeName => "Box";

        public override string TypeDescription => "A box";
    }

    public class GH_Rectangle : GH_ShapeGoo<Rectangle3d>
    {
        public GH_Rectangle() { }

        public GH_Rectangle(Rectangle3d value) : base(value) { }

        internal override GeometryBase ToGeometry() => m_value.ToPolyline().ToPolylineCurve();

        protected override GH_ShapeGoo<Rectangle3d> Make(Rectangle3d value) => new GH_Rectangle(value);

        public override string TypeName => "Rectangle";

        public override string TypeDescription => "A rectangle";
    }

    public class GH_Vector : GH_Goo<Vector3d>
    {
        public GH_Vector() { }

        public GH_Vector(Vector3d value) : base(value) { }

        public override bool IsValid => m_value.IsValid;

        public override string TypeName => "Vector";

        public override string TypeDescription => "A 3D vector";

        public override IGH_Goo Duplicate() => new GH_Vector(m_value);

        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{{{0}, {1}, {2}}}", m_value.X, m_value.Y, m_value.Z);
    }

    public class GH_Transform : GH_Goo<Transform>
    {
        public GH_Transform() { }

        public GH_Transform(Transform value) : base(value) { }

        public override bool IsValid => true;

        public override string TypeName => "Transform";

        public override string TypeDescription => "A 4x4 transformation";

        public override IGH_Goo Duplicate() => new GH_Transform(m_value);
    }

    public class GH_Interval : GH_Goo<Interval>
    {
        public GH_Interval() { }

        public GH_Interval(Interval value) : base(value) { }

        public override bool IsValid => true;

        public override string TypeName => "Domain";

        public override string TypeDescription => "A numeric interval";

        public override IGH_Goo Duplicate() => new GH_Interval(m_value);
    }
}

namespace Grasshopper.Kernel
{
    using Grasshopper.Kernel.Types;

    /// <summary>
    /// Has no members in this stub, unlike Grasshopper, where the preview arguments carry the
    /// display pipeline and viewport that a preview draws into.
    /// </summary>
    public interface IGH_PreviewArgs
    {
    }

    /// <summary>
    /// Has no members in this stub, unlike Grasshopper, whose preview objects declare Hidden,
    /// IsPreviewCapable, ClippingBox and the viewport draw methods.
    /// </summary>
    public interface IGH_PreviewObject
    {
    }

    public class GH_PreviewWireArgs
    {
        /// <summary>
        /// Each args object makes its own new pipeline here and gives a fixed dark red colour,
        /// unlike Grasshopper, where the args hand on the viewport's own pipeline and the colour
        /// the canvas passes in; the mesh args below likewise make a new pipeline and a default
        /// material.
        /// </summary>
        public DisplayPipeline Pipeline { get; } = new DisplayPipeline();

        public Color Color { get; } = Color.DarkRed;
    }

    public class GH_PreviewMeshArgs
    {
        public DisplayPipeline Pipeline { get; } = new DisplayPipeline();

        public DisplayMaterial Material { get; } = new DisplayMaterial();
    }

    /// <summary>
    /// A parameter of geometry goo, which can take objects picked in the Rhino document.
    /// </summary>
    public abstract class GH_PersistentGeometryParam<T> : GH_PersistentParam<T> where T : class, IGH_GeometricGoo
    {
        protected GH_PersistentGeometryParam(IGH_InstanceDescription tag) : base(tag) { }

        protected GH_PersistentGeometryParam(IGH_InstanceDescription tag, bool bIsListParam) : base(tag, bIsListParam) { }
    }
}
