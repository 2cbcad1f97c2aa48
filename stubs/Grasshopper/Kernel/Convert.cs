// Stand-in for Grasshopper's GH_Convert: turns plain values into goo and back, written from the
// calls that selreTo makes.
using System;
using System.Drawing;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;

namespace Grasshopper.Kernel
{
    public enum GH_Conversion
    {
        Primary,
        Secondary,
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
                default: return new GH_ObjectWrapper(data);
            }
        }

        public static Rectangle ToRectangle(RectangleF rectangle)
            => Rectangle.Round(rectangle);
    }
}
