// Stand-in for Grasshopper's goo (Grasshopper.Kernel.Types): the wrappers that carry data
// through the parameters. Written from the calls that selreTo makes; each type casts from text
// the plain way.
using System;
using System.Drawing;
using System.Globalization;
using GH_IO;
using GH_IO.Serialization;
using Grasshopper.Kernel.Data;
using Rhino.Geometry;

namespace Grasshopper.Kernel.Types
{
    public interface IGH_GooProxy
    {
    }

    /// <summary>
    /// One item of data.
    /// </summary>
    public interface IGH_Goo : GH_ISerializable
    {
        bool IsValid { get; }
        string IsValidWhyNot { get; }
        string TypeName { get; }
        string TypeDescription { get; }
        IGH_Goo Duplicate();
        string ToString();
        IGH_GooProxy EmitProxy();
        bool CastFrom(object source);
        bool CastTo<T>(out T target);
        object ScriptVariable();
    }

    /// <summary>
    /// Goo around a value of type T; m_value holds it.
    /// </summary>
    public abstract class GH_Goo<T> : IGH_Goo
    {
        protected T m_value;

        protected GH_Goo() { }

        protected GH_Goo(T value)
        {
            m_value = value;
        }

        public virtual T Value
        {
            get { return m_value; }
            set { m_value = value; }
        }

        public abstract bool IsValid { get; }

        public virtual string IsValidWhyNot => IsValid ? string.Empty : "Invalid " + TypeName;

        public abstract string TypeName { get; }

        public abstract string TypeDescription { get; }

        public abstract IGH_Goo Duplicate();

        public override string ToString() => m_value == null ? "Null " + TypeName : System.Convert.ToString(m_value, CultureInfo.InvariantCulture);

        public virtual IGH_GooProxy EmitProxy() => null;

        public virtual bool CastFrom(object source)
        {
            if (source is GH_Goo<T> goo) source = goo.Value;
            if (source is T value)
            {
                m_value = value;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Hands the value on when Q can hold it, or this goo itself.
        /// </summary>
        public virtual bool CastTo<Q>(ref Q target)
        {
            if (m_value is Q value)
            {
                target = value;
                return true;
            }
            if (this is Q self)
            {
                target = self;
                return true;
            }
            return false;
        }

        bool IGH_Goo.CastTo<Q>(out Q target)
        {
            target = default(Q);
            return CastTo(ref target);
        }

        public virtual object ScriptVariable() => m_value;

        /// <summary>
        /// Writes and reads nothing for every goo in this stub, so no value survives saving, unlike
        /// Grasshopper, whose number, text, integer and other built-in goo store their value in the
        /// writer and restore it on read.
        /// </summary>
        public virtual bool Write(GH_IWriter writer) => true;

        public virtual bool Read(GH_IReader reader) => true;
    }

    /// <summary>
    /// Plain conversions from text and between the simple types.
    /// </summary>
    internal static class GooText
    {
        internal static object Unwrap(object source) => source is IGH_Goo goo ? goo.ScriptVariable() : source;

        internal static bool TryNumber(object source, out double number)
        {
            source = Unwrap(source);
            number = 0;
            switch (source)
            {
                case double d: number = d; return true;
                case int i: number = i; return true;
                case float f: number = f; return true;
                case long l: number = l; return true;
                case bool b: number = b ? 1 : 0; return true;
                case string s: return double.TryParse(s.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out number);
                default: return false;
            }
        }

        /// <summary>
        /// A Guid, as such or as text, names an object of the active Rhino document.
        /// </summary>
        internal static bool TryReference(object source, out Rhino.DocObjects.RhinoObject obj)
        {
            obj = null;
            source = Unwrap(source);
            Guid id;
            if (source is Guid g) id = g;
            else if (!(source is string s) || !Guid.TryParse(s.Trim(), out id)) return false;
            obj = Rhino.RhinoDoc.ActiveDoc?.Objects.FindId(id);
            return obj != null;
        }

        internal static bool TryNumbers(string text, int count, out double[] numbers)
        {
            numbers = new double[count];
            var parts = text.Trim().Trim('{', '}', '(', ')').Split(',');
            if (parts.Length != count) return false;
            for (int i = 0; i < count; i++)
            {
                if (!double.TryParse(parts[i].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out numbers[i])) return false;
            }
            return true;
        }

        internal static bool TryPoint(object source, out Point3d point)
        {
            source = Unwrap(source);
            point = Point3d.Unset;
            switch (source)
            {
                case Point3d p: point = p; return true;
                case Rhino.Geometry.Point p: point = p.Location; return true;
                case Plane pl: point = pl.Origin; return true;
                case string s when TryNumbers(s, 3, out var n): point = new Point3d(n[0], n[1], n[2]); return true;
                default: return false;
            }
        }
    }

    public class GH_String : GH_Goo<string>
    {
        public GH_String() { }

        public GH_String(string value) : base(value) { }

        public override bool IsValid => m_value != null;

        public override string TypeName => "Text";

        public override string TypeDescription => "A text string";

        public override IGH_Goo Duplicate() => new GH_String(m_value);

        public override string ToString() => m_value;

        public override bool CastFrom(object source)
        {
            source = GooText.Unwrap(source);
            if (source == null) return false;
            m_value = source is IFormattable f ? f.ToString(null, CultureInfo.InvariantCulture) : source.ToString();
            return true;
        }

        public override bool CastTo<Q>(ref Q target)
        {
            object result = null;
            if (typeof(Q) == typeof(int) && int.TryParse(m_value, NumberStyles.Integer, CultureInfo.InvariantCulture, out int i)) result = i;
            else if (typeof(Q) == typeof(double) && GooText.TryNumber(m_value, out double d)) result = d;
            else if (typeof(Q) == typeof(bool) && bool.TryParse(m_value, out bool b)) result = b;
            else if (typeof(Q) == typeof(Guid) && Guid.TryParse(m_value, out Guid g)) result = g;
            else if (typeof(Q) == typeof(GH_Path) && GH_Path.TryParse(m_value, out GH_Path p)) result = p;
            else if (typeof(Q) == typeof(Point3d) && GooText.TryPoint(m_value, out Point3d pt)) result = pt;
            if (result != null)
            {
                target = (Q)result;
                return true;
            }
            return base.CastTo(ref target);
        }
    }

    public class GH_Number : GH_Goo<double>
    {
        public GH_Number() { }

        public GH_Number(double value) : base(value) { }

        public override bool IsValid => !double.IsNaN(m_value);

        public override string TypeName => "Number";

        public override string TypeDescription => "A double precision number";

        public override IGH_Goo Duplicate() => new GH_Number(m_value);

        public override bool CastFrom(object source)
        {
            if (!GooText.TryNumber(source, out double d)) return false;
            m_value = d;
            return true;
        }

        public override bool CastTo<Q>(ref Q target)
        {
            if (typeof(Q) == typeof(int))
            {
                target = (Q)(object)(int)Math.Round(m_value);
                return true;
            }
            if (typeof(Q) == typeof(string))
            {
                target = (Q)(object)ToString();
                return true;
            }
            return base.CastTo(ref target);
        }
    }

    public class GH_Integer : GH_Goo<int>
    {
        public GH_Integer() { }

        public GH_Integer(int value) : base(value) { }

        public override bool IsValid => true;

        public override string TypeName => "Integer";

        public override string TypeDescription => "A 32-bit signed integer";

        public override IGH_Goo Duplicate() => new GH_Integer(m_value);

        public override bool CastFrom(object source)
        {
            if (!GooText.TryNumber(source, out double d) || Math.Abs(d - Math.Round(d)) > 1e-9) return false;
            m_value = (int)Math.Round(d);
            return true;
        }

        public override bool CastTo<Q>(ref Q target)
        {
            if (typeof(Q) == typeof(double))
            {
                target = (Q)(object)(double)m_value;
                return true;
            }
            if (typeof(Q) == typeof(string))
            {
                target = (Q)(object)ToString();
                return true;
            }
            return base.CastTo(ref target);
        }
    }

    public class GH_Boolean : GH_Goo<bool>
    {
        public GH_Boolean() { }

        public GH_Boolean(bool value) : base(value) { }

        public override bool IsValid => true;

        public override string TypeName => "Boolean";

        public override string TypeDescription => "A boolean (true or false)";

        public override IGH_Goo Duplicate() => new GH_Boolean(m_value);

        public override string ToString() => m_value ? "True" : "False";

        public override bool CastFrom(object source)
        {
            source = GooText.Unwrap(source);
            if (source is string s && bool.TryParse(s.Trim(), out bool b))
            {
                m_value = b;
                return true;
            }
            if (!(source is string) && GooText.TryNumber(source, out double d))
            {
                m_value = d != 0;
                return true;
            }
            return false;
        }
    }

    public class GH_Guid : GH_Goo<Guid>
    {
        public GH_Guid() { }

        public GH_Guid(Guid value) : base(value) { }

        public override bool IsValid => true;

        public override string TypeName => "Guid";

        public override string TypeDescription => "A globally unique identifier";

        public override IGH_Goo Duplicate() => new GH_Guid(m_value);

        /// <summary>
        /// Text that reads as a Guid, or the id of the object that referenced geometry comes from.
        /// </summary>
        public override bool CastFrom(object source)
        {
            if (source is IGH_GeometricGoo geometry && geometry.IsReferencedGeometry)
            {
                m_value = geometry.ReferenceID;
                return true;
            }
            source = GooText.Unwrap(source);
            if (source is string s && Guid.TryParse(s.Trim(), out Guid g))
            {
                m_value = g;
                return true;
            }
            return base.CastFrom(source);
        }
    }

    public class GH_Colour : GH_Goo<Color>
    {
        public GH_Colour() { }

        public GH_Colour(Color value) : base(value) { }

        public override bool IsValid => true;

        public override string TypeName => "Colour";

        public override string TypeDescription => "An ARGB colour";

        public override IGH_Goo Duplicate() => new GH_Colour(m_value);

        public override string ToString() => $"{m_value.R},{m_value.G},{m_value.B}";

        /// <summary>
        /// Reads "r,g,b" or "a,r,g,b".
        /// </summary>
        public override bool CastFrom(object source)
        {
            source = GooText.Unwrap(source);
            if (source is string s)
            {
                if (GooText.TryNumbers(s, 3, out var n))
                {
                    m_value = Color.FromArgb((int)n[0], (int)n[1], (int)n[2]);
                    return true;
                }
                if (GooText.TryNumbers(s, 4, out n))
                {
                    m_value = Color.FromArgb((int)n[0], (int)n[1], (int)n[2], (int)n[3]);
                    return true;
                }
                return false;
            }
            return base.CastFrom(source);
        }
    }

    public class GH_StructurePath : GH_Goo<GH_Path>
    {
        public GH_StructurePath() { }

        public GH_StructurePath(GH_Path value) : base(value) { }

        public override bool IsValid => m_value != null;

        public override string TypeName => "Path";

        public override string TypeDescription => "A data tree branch path";

        public override IGH_Goo Duplicate() => new GH_StructurePath(m_value == null ? null : new GH_Path(m_value));

        public override bool CastFrom(object source)
        {
            source = GooText.Unwrap(source);
            if (source is string s && GH_Path.TryParse(s, out GH_Path p))
            {
                m_value = p;
                return true;
            }
            return base.CastFrom(source);
        }
    }

    /// <summary>
    /// Goo around any other object.
    /// </summary>
    public class GH_ObjectWrapper : GH_Goo<object>
    {
        public GH_ObjectWrapper() { }

        public GH_ObjectWrapper(object value) : base(value) { }

        public override bool IsValid => m_value != null;

        public override string TypeName => m_value == null ? "Object" : m_value.GetType().Name;

        public override string TypeDescription => "A wrapped object";

        public override IGH_Goo Duplicate() => new GH_ObjectWrapper(m_value);

        public override bool CastFrom(object source)
        {
            m_value = GooText.Unwrap(source);
            return m_value != null;
        }
    }

    public class GH_Plane : GH_Goo<Plane>
    {
        public GH_Plane() { }

        public GH_Plane(Plane value) : base(value) { }

        public override bool IsValid => m_value.IsValid;

        public override string TypeName => "Plane";

        public override string TypeDescription => "A 3D plane";

        public override IGH_Goo Duplicate() => new GH_Plane(m_value);

        /// <summary>
        /// A point becomes a world XY plane at that point.
        /// </summary>
        public override bool CastFrom(object source)
        {
            if (GooText.Unwrap(source) is Plane plane)
            {
                m_value = plane;
                return true;
            }
            if (!GooText.TryPoint(source, out Point3d p)) return false;
            m_value = new Plane(p, Vector3d.XAxis, Vector3d.YAxis);
            return true;
        }
    }
}
