// Stand-in for Grasshopper's GH_Convert: turns plain values into goo and back, written from the
// calls that selreTo makes.
using System;
using System.Drawing;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;

namespace Grasshopper.Kernel
{
    /// <summary>
    /// Converts between plain values, goo and geometry. ToGoo and ToGeometricGoo pick a goo type by
    /// testing the runtime type case by case. ToGeometryBase unwraps goo through ScriptVariable and
    /// turns value shapes into curves, points and breps. Each ToGH method constructs a fresh goo
    /// and defers to its CastFrom. This stub's GH_Conversion has only two levels, where
    /// Grasshopper's also has Secondary.
    /// </summary>
    public enum GH_Conversion
    {
        Primary,
        Both
    }

    public static partial class GH_Convert
    {
        /// <summary>
        /// Wraps a plain value in the goo of its type; goo stays as it is.
        /// </summary>
        public static IGH_Goo ToGoo(object data)
        {
            switch (data)
            {
                case null: return null;
                case IGH_Goo goo: return goo;
                case string s: return new GH_String(s);
                case int i: return new GH_Integer(i);
                case double d: return new GH_Number(d);
                case bool b: return new GH_Boolean(b);
                case Guid g: return new GH_Guid(g);
                case Color c: return new GH_Colour(c);
                case GH_Path p: return new GH_StructurePath(p);
                case Point3d p: return new GH_Point(p);
                case Plane p: return new GH_Plane(p);
                default: return (IGH_Goo)ToGeometricGoo(data) ?? new GH_ObjectWrapper(data);
            }
        }

        public static Rectangle ToRectangle(RectangleF rectangle)
            => Rectangle.Round(rectangle);

        public static PointF ToPoint(PointF point)
            => new PointF((float)Math.Round(point.X), (float)Math.Round(point.Y));

        /// <summary>
        /// The goo of a geometry object or value shape; null for anything else.
        /// </summary>
        public static IGH_GeometricGoo ToGeometricGoo(object data)
        {
            switch (data)
            {
                case IGH_GeometricGoo goo: return goo;
                case Rhino.Geometry.Point p: return new GH_Point(p.Location);
                case Point3d p: return new GH_Point(p);
                case Line l: return new GH_Line(l);
                case Arc a: return new GH_Arc(a);
                case Circle c: return new GH_Circle(c);
                case Box b: return new GH_Box(b);
                case Rectangle3d r: return new GH_Rectangle(r);
                case Curve c: return new GH_Curve(c);
                case Extrusion e: return new GH_Extrusion(e);
                case Brep b: return new GH_Brep(b);
                case Mesh m: return new GH_Mesh(m);
                case SubD s: return new GH_SubD(s);
                default: return null;
            }
        }

        /// <summary>
        /// The goo of a document object's geometry, referencing that object.
        /// </summary>
        public static IGH_GeometricGoo ObjRefToGeometry(Rhino.DocObjects.ObjRef objRef)
        {
            var obj = objRef?.Object();
            if (obj == null) return null;
            var goo = ToGeometricGoo(obj.Geometry.Duplicate());
            if (goo != null) goo.ReferenceID = obj.Id;
            return goo;
        }

        /// <summary>
        /// The geometry inside goo (or the geometry itself); value shapes become curves, points
        /// and boxes.
        /// </summary>
        public static GeometryBase ToGeometryBase(object data)
        {
            if (data is IGH_Goo goo)
            {
                var value = goo.ScriptVariable();
                return ReferenceEquals(value, goo) ? null : ToGeometryBase(value);
            }
            return data as GeometryBase ?? ShapeGeometry(data);
        }

        private static GeometryBase ShapeGeometry(object value)
        {
            switch (value)
            {
                case Point3d p: return new Rhino.Geometry.Point(p);
                case Line l: return new LineCurve(l);
                case Arc a: return new ArcCurve(a);
                case Circle c: return new ArcCurve(c);
                case Box b: return b.ToBrep();
                case Rectangle3d r: return r.ToPolyline().ToPolylineCurve();
                default: return null;
            }
        }

        private static bool Cast<T>(object data, ref T target) where T : class, IGH_Goo, new()
        {
            var goo = new T();
            if (!goo.CastFrom(data)) return false;
            target = goo;
            return true;
        }

        /// <summary>
        /// These methods ignore the conversion argument, so every cast that CastFrom accepts is
        /// made, unlike Grasshopper, which limits casts by the requested level.
        /// </summary>
        public static bool ToGHArc(object data, GH_Conversion conversion, ref GH_Arc target) => Cast(data, ref target);
        public static bool ToGHBox(object data, GH_Conversion conversion, ref GH_Box target) => Cast(data, ref target);
        public static bool ToGHBrep(object data, GH_Conversion conversion, ref GH_Brep target) => Cast(data, ref target);
        public static bool ToGHCircle(object data, GH_Conversion conversion, ref GH_Circle target) => Cast(data, ref target);
        public static bool ToGHGuid(object data, GH_Conversion conversion, ref GH_Guid target) => Cast(data, ref target);
        public static bool ToGHLine(object data, GH_Conversion conversion, ref GH_Line target) => Cast(data, ref target);
        public static bool ToGHMesh(object data, GH_Conversion conversion, ref GH_Mesh target) => Cast(data, ref target);
        public static bool ToGHPoint(object data, GH_Conversion conversion, ref GH_Point target) => Cast(data, ref target);
        public static bool ToGHRectangle(object data, GH_Conversion conversion, ref GH_Rectangle target) => Cast(data, ref target);
        public static bool ToGHSubD(object data, GH_Conversion conversion, ref GH_SubD target) => Cast(data, ref target);
        public static bool ToGHSurface(object data, GH_Conversion conversion, ref GH_Surface target) => Cast(data, ref target);

        /// <summary>
        /// A Guid, its goo, its text, or the id of referenced geometry.
        /// </summary>
        public static Guid ToGUID(object data)
        {
            var goo = new GH_Guid();
            if (data is IGH_GeometricGoo geo && geo.IsReferencedGeometry) return geo.ReferenceID;
            return goo.CastFrom(data) ? goo.Value : Guid.Empty;
        }

        public static bool ToGUID(object data, out Guid destination, GH_Conversion conversion)
        {
            destination = ToGUID(data);
            return destination != Guid.Empty;
        }

        public static bool ToString(object data, out string text, GH_Conversion conversion)
        {
            var goo = new GH_String();
            bool ok = goo.CastFrom(data);
            text = ok ? goo.Value : null;
            return ok;
        }
    }
}
