/*
 * Converts Grasshopper and RhinoCommon values to JSON text and back, so script components can pass
 * data around as strings. Serialize first strips any Goo wrapper and then writes a JObject tagged
 * with a TypeHint. Primitives carry a Value field, geometry structs are written field by field,
 * CommonObject geometry uses Rhino's own JSON, and collections become bare arrays of tagged items.
 * Deserialize parses the text, flattens arrays into a list, and routes each tagged object by its
 * TypeHint to the primitive switch, the struct readers or CommonObject.FromJSON. WrapInGoo puts a
 * value back into a Goo when it must go onto a Grasshopper output.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Rhino;
using Rhino.Geometry;
using Rhino.FileIO;
using Rhino.Runtime;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;

namespace SelreTo.Utilities
{
    /// <summary>
    /// Standardized JSON serialization/deserialization utility for GH_Script components
    /// Provides type-preserving round-trip serialization for Grasshopper data types
    /// </summary>
    internal static class JsonSerialization
    {
        /// <summary>
        /// Serialize an object to JSON with type hints for round-trip deserialization
        /// </summary>
        public static string Serialize(object obj, bool prettyPrint = false)
        {
            // Only the outermost text follows prettyPrint. Collection items are serialized compact
            // and parsed back into tokens, so their final layout comes from the last ToString
            // call.
            var format = prettyPrint ? Formatting.Indented : Formatting.None;

            // A null input becomes a tagged Null object, not the JSON literal null. Deserialize
            // turns that tag into a one-item list holding null.
            if (obj == null)
            {
                return new JObject { ["TypeHint"] = "Null" }.ToString(format);
            }

            // Unwrap Grasshopper Goo types
            object unwrapped = UnwrapGoo(obj);
            // Unwrapping can itself give null, for example a Goo holding no geometry or one whose
            // ScriptVariable returns null, so the Null tag is written here as well.
            if (unwrapped == null)
            {
                return new JObject { ["TypeHint"] = "Null" }.ToString(format);
            }

            // Serialize based on unwrapped type
            if (IsPrimitive(unwrapped))
            {
                // The checks run in this order so that a string is caught as a primitive before
                // the collection test, and value structs are handled before the CommonObject and
                // IEnumerable tests. Example: 2.5f is written as {"TypeHint":"Double","Value":2.5}
                // and reads back as a double.
                return new JObject
                {
                    ["TypeHint"] = GetPrimitiveTypeName(unwrapped),
                    ["Value"] = JToken.FromObject(unwrapped)
                }.ToString(format);
            }
            else if (IsStruct(unwrapped))
            {
                // The struct fields are written first and TypeHint is added afterwards, so it
                // appears last. Its value is the CLR type name, which must match a name in
                // IsKnownStructType for the value to read back.
                var result = SerializeStruct(unwrapped);
                result["TypeHint"] = GetStructTypeName(unwrapped);
                return result.ToString(format);
            }
            else if (unwrapped is CommonObject commonObj)
            {
                // Rhino writes the geometry with default SerializationOptions. The parsed object
                // keeps Rhino's keys and gains a TypeHint, which DeserializeSingle checks against
                // IsKnownGeometryType.
                var serialized = JObject.Parse(commonObj.ToJSON(new SerializationOptions()));
                serialized["TypeHint"] = commonObj.GetType().Name;
                // A new Guid is written on every call, so serializing the same geometry twice
                // gives different text.
                serialized["Id"] = Guid.NewGuid().ToString();
                return serialized.ToString(format);
            }
            else if (IsCollection(unwrapped))
            {
                // A collection is written as a bare array without a TypeHint. Each item goes
                // through Serialize on its own, so nested lists become nested arrays and every
                // leaf carries its own tag. Deserialize recognises the array shape directly.
                var arr = new JArray();
                foreach (var item in (System.Collections.IEnumerable)unwrapped)
                {
                    var itemJson = Serialize(item, false);
                    // The item text is parsed back into a token so that it nests as JSON rather
                    // than as an escaped string.
                    arr.Add(JToken.Parse(itemJson));
                }
                return arr.ToString(format);
            }
            else
            {
                // Fallback: serialize the value, or its string representation
                try
                {
                    // Types not handled above get their runtime type name as the hint.
                    // DeserializeSingle finds no matching case for most such names, so they read
                    // back as null.
                    return new JObject
                    {
                        ["TypeHint"] = unwrapped.GetType().Name,
                        ["Value"] = JToken.FromObject(unwrapped)
                    }.ToString(format);
                }
                catch
                {
                    // Json.NET can throw when it cannot write an object, for instance on a
                    // reference loop. ToString then keeps at least a readable text value under the
                    // same hint.
                    return new JObject
                    {
                        ["TypeHint"] = unwrapped.GetType().Name,
                        ["Value"] = unwrapped.ToString()
                    }.ToString(format);
                }
            }
        }

        /// <summary>
        /// Deserialize JSON string back to potentially multiple objects
        /// Always returns a List to handle multi-object JSON (Python lists, sets, JArrays)
        /// </summary>
        public static List<object> Deserialize(string json, bool recursive = true)
        {
            // Results are collected in a list because one JSON text may hold many values. Callers
            // get a list even for a single value.
            var results = new List<object>();

            // Null or empty text yields a one-item list containing null, the same result as a
            // serialized Null tag.
            if (string.IsNullOrEmpty(json))
            {
                results.Add(null);
                return results;
            }

            JToken token;
            try
            {
                // Text that does not parse as JSON comes back unchanged as a single string item,
                // so plain strings pass through Deserialize. Text that looks like a date stays
                // text; blank text gives no token and then throws in Parse.
                token = JsonConvert.DeserializeObject<JToken>(json, new JsonSerializerSettings { DateParseHandling = DateParseHandling.None }) ?? JToken.Parse(json);
            }
            catch
            {
                // Not JSON, treat as string literal
                results.Add(json);
                return results;
            }

            // Handle naked JSON array
            if (token is JArray arr)
            {
                // Arrays are flattened into the result. With recursive set, nested arrays are
                // opened all the way down, so [[a,b],c] gives three items. Without it, a nested
                // array is kept as its compact JSON text, so the same input gives the text "[a,b]"
                // and then c, and the caller can deserialize that text later.
                foreach (var item in arr)
                {
                    if (recursive)
                    {
                        // Each item is turned back into text and run through Deserialize. Tagged
                        // objects, plain values and deeper arrays therefore reach the same
                        // dispatch as top-level input.
                        var recursed = Deserialize(item.ToString(Formatting.None), recursive: true);
                        results.AddRange(recursed);
                    }
                    else
                    {
                        if (item is JArray)
                        {
                            results.Add(item.ToString(Formatting.None));
                        }
                        else
                        {
                            var recursed = Deserialize(item.ToString(Formatting.None), recursive: false);
                            results.AddRange(recursed);
                        }
                    }
                }
                return results;
            }

            // Handle JObject with TypeHint
            if (!(token is JObject obj))
            {
                // A bare JSON value such as 5, "abc" or true has no tag. It is returned as the
                // value Json.NET holds for it, and integers come back as long, not int.
                results.Add(token.ToObject<object>());
                return results;
            }

            // Objects are routed only by TypeHint. An object without one is either raw Rhino
            // geometry JSON or something this reader does not know.
            var typeHint = obj["TypeHint"]?.ToString();
            if (typeHint == null)
            {
                // Check if it looks like geometry JSON (has archive3dm, opennurbs keys)
                if (obj["archive3dm"] != null && obj["opennurbs"] != null)
                {
                    // Both keys must be present. The whole text passed to this call is handed to
                    // FromJSON, and a failed or null read falls through to a null item.
                    var geoResult = DeserializeGeometry(json);
                    if (geoResult != null)
                    {
                        results.Add(geoResult);
                        return results;
                    }
                }
                // An untagged object that is not geometry becomes a null item, so its contents are
                // dropped.
                results.Add(null);
                return results;
            }

            if (typeHint == "Null")
            {
                results.Add(null);
                return results;
            }

            // A tag that DeserializeSingle does not know yields null rather than an error. A known
            // struct tag with missing fields throws, though, because nothing on this path catches
            // it.
            var single = DeserializeSingle(typeHint, obj);
            results.Add(single);
            return results;
        }

        /// <summary>
        /// Deserialize a single object from typed JSON (no top-level array)
        /// </summary>
        private static object DeserializeSingle(string typeHint, JObject data)
        {
            // Value is present only in primitive and fallback output. Structs and geometry carry
            // their fields at the top level of the object.
            var value = data["Value"];

            // Handle primitives
            if (value != null)
            {
                // Besides the names Serialize writes, Integer and Number are also accepted. A
                // Value whose hint matches no case falls through to the struct and geometry checks
                // and, for other names, ends at null.
                switch (typeHint)
                {
                    case "String":
                        return value.Value<string>();
                    case "Int32":
                    case "Integer":
                        return value.Value<int>();
                    case "Double":
                    case "Number":
                        return value.Value<double>();
                    case "Boolean":
                        return value.Value<bool>();
                }
            }

            // Handle structs
            if (IsKnownStructType(typeHint))
            {
                return DeserializeStruct(typeHint, data);
            }

            // Handle geometry - use CommonObject.FromJSON for BREP, Mesh, etc.
            if (IsKnownGeometryType(typeHint))
            {
                // The whole tagged object is written back to text and handed to FromJSON. If that
                // read fails, DeserializeGeometry turns the failure into null.
                var jsonString = data.ToString(Formatting.None);
                return DeserializeGeometry(jsonString);
            }

            // Unknown hints give null, the same result as an explicit Null tag.
            return null;
        }

        // ==================== Type Detection Helpers ====================

        private static bool IsPrimitive(object obj)
        {
            // These types are written with a Value field. float and long are tagged with the names
            // used for double and int.
            return obj is string || obj is int || obj is double || obj is float ||
                   obj is bool || obj is long;
        }

        private static bool IsStruct(object obj)
        {
            // Each type here needs a matching name in IsKnownStructType and cases in
            // SerializeStruct and DeserializeStruct, because the type name is the tag that links
            // them.
            return obj is Point3d || obj is Vector3d || obj is Plane || obj is Line ||
                   obj is Circle || obj is Arc || obj is Box || obj is Rectangle3d ||
                   obj is Interval || obj is Transform || obj is Color ||
                   obj is Point2d || obj is Vector2d || obj is BoundingBox;
        }

        private static bool IsCollection(object obj)
        {
            // string implements IEnumerable, so it is excluded here to keep it from being written
            // as an array of characters.
            if (obj is string) return false;
            return obj is System.Collections.IEnumerable;
        }

        private static bool IsKnownStructType(string typeHint)
        {
            return typeHint == "Point3d" || typeHint == "Vector3d" || typeHint == "Plane" ||
                   typeHint == "Line" || typeHint == "Circle" || typeHint == "Arc" ||
                   typeHint == "Box" || typeHint == "Rectangle3d" || typeHint == "Interval" ||
                   typeHint == "Transform" || typeHint == "Color" ||
                   typeHint == "Point2d" || typeHint == "Vector2d" || typeHint == "BoundingBox";
        }

        /// <summary>
        /// These names are compared with GetType().Name of the serialized CommonObject. A geometry
        /// type whose name is not listed still serializes, but reads back as null.
        /// </summary>
        private static bool IsKnownGeometryType(string typeHint)
        {
            return typeHint == "NurbsCurve" || typeHint == "LineCurve" || typeHint == "ArcCurve" ||
                   typeHint == "PolyCurve" || typeHint == "PolylineCurve" ||
                   typeHint == "Brep" || typeHint == "Mesh" || typeHint == "SubD" ||
                   typeHint == "Surface" || typeHint == "NurbsSurface" || typeHint == "Extrusion" ||
                   typeHint == "Point" || typeHint == "PointCloud" ||
                   typeHint == "TextEntity" || typeHint == "TextDot" ||
                   typeHint == "Hatch" || typeHint == "Leader";
        }

        /// <summary>
        /// float maps to Double and long maps to Int32. DeserializeSingle reads these names back
        /// with Value&lt;double&gt; and Value&lt;int&gt;.
        /// </summary>
        private static string GetPrimitiveTypeName(object obj)
        {
            if (obj is string) return "String";
            if (obj is int) return "Int32";
            if (obj is double) return "Double";
            if (obj is float) return "Double";
            if (obj is bool) return "Boolean";
            if (obj is long) return "Int32";
            return obj.GetType().Name;
        }

        private static string GetStructTypeName(object obj)
        {
            // The name is not namespace-qualified, so System.Drawing.Color gives Color.
            return obj.GetType().Name; // For structs, use the actual type name
        }

        // ==================== Goo Unwrapping/Wrapping ====================

        private static object UnwrapGoo(object obj)
        {
            // The specific Goo checks come before the general IGH_Goo case because each of those
            // types is also an IGH_Goo. For any other Goo, ScriptVariable supplies the value a
            // script would see.
            if (obj == null) return null;

            // Unwrap Grasshopper Goo types to their underlying Types
            if (obj is GH_Point gp) return gp.Value;
            if (obj is GH_Vector gv) return gv.Value;
            if (obj is GH_Plane gpl) return gpl.Value;
            if (obj is GH_Line gl) return gl.Value;
            if (obj is GH_Circle gc) return gc.Value;
            if (obj is GH_Arc ga) return ga.Value;
            if (obj is GH_Box gb) return gb.Value;
            if (obj is GH_Rectangle gr) return gr.Value;
            if (obj is GH_Interval gi) return gi.Value;
            if (obj is GH_Transform gt) return gt.Value;
            if (obj is GH_Colour gco) return gco.Value;
            if (obj is GH_String gs) return gs.Value;
            if (obj is GH_Integer gint) return gint.Value;
            if (obj is GH_Number gn) return gn.Value;
            if (obj is GH_Boolean gbool) return gbool.Value;
            if (obj is GH_Curve gc2) return gc2.Value;
            if (obj is GH_Surface gsf) return gsf.Value;
            if (obj is GH_Brep gb2) return gb2.Value;
            if (obj is GH_Mesh gm) return gm.Value;
            if (obj is GH_SubD gsd) return gsd.Value;
            // ScriptVariable can return any object. Serialize passes that object to its own type
            // checks without unwrapping it again.
            if (obj is IGH_Goo ggoo) return ggoo.ScriptVariable();

            // Non-Goo values pass through unchanged, so callers may mix raw RhinoCommon values
            // with Goo.
            return obj; // Not a Goo type, return as-is
        }

        /// <summary>
        /// Wrap a raw object in appropriate Grasshopper Goo type for output
        /// </summary>
        public static IGH_Goo WrapInGoo(object obj)
        {
            // A null input gives null, the same result as an unlisted type.
            if (obj == null) return null;

            // Geometry types
            if (obj is Point3d pt) return new GH_Point(pt);
            if (obj is Vector3d vec) return new GH_Vector(vec);
            if (obj is Plane pl) return new GH_Plane(pl);
            if (obj is Line ln) return new GH_Line(ln);
            if (obj is Circle c) return new GH_Circle(c);
            if (obj is Arc arc) return new GH_Arc(arc);
            if (obj is Curve curve) return new GH_Curve(curve);
            if (obj is Brep brep) return new GH_Brep(brep);
            if (obj is Mesh mesh) return new GH_Mesh(mesh);
            if (obj is Surface surf) return new GH_Surface(surf);
            if (obj is SubD subd) return new GH_SubD(subd);

            // Struct types
            if (obj is Box box) return new GH_Box(box);
            if (obj is Rectangle3d rect) return new GH_Rectangle(rect);
            if (obj is Interval interval) return new GH_Interval(interval);
            if (obj is Transform xform) return new GH_Transform(xform);
            if (obj is Color color) return new GH_Colour(color);

            // Primitives
            if (obj is string str) return new GH_String(str);
            if (obj is int i) return new GH_Integer(i);
            if (obj is double d) return new GH_Number(d);
            // Types with no case here give null. This includes Point2d, Vector2d, BoundingBox,
            // float and long, and so also the long values Deserialize returns for bare JSON
            // integers.
            if (obj is bool b) return new GH_Boolean(b);

            // For unknown types, return null and let caller handle
            return null;
        }

        // ==================== Geometry Type Helpers ====================

        /// <summary>
        /// Round a double to 6 decimal places for cleaner JSON output
        /// </summary>
        private static double Round(double value) => Math.Round(value, 6);

        // ==================== Struct Serialization ====================

        private static JObject SerializeStruct(object obj)
        {
            // Each case writes a plain JObject with short keys, and Serialize adds TypeHint
            // afterwards. The default gives an empty object for a type that IsStruct would not
            // accept.
            switch (obj)
            {
                case Point3d pt:
                    return SerializePoint3d(pt);
                case Vector3d vec:
                    return SerializeVector3d(vec);
                case Plane pl:
                    return SerializePlane(pl);
                case Line line:
                    return SerializeLine(line);
                case Circle c:
                    return SerializeCircle(c);
                case Arc arc:
                    return SerializeArc(arc);
                case Box box:
                    return SerializeBox(box);
                case Rectangle3d rect:
                    return SerializeRectangle3d(rect);
                case Interval interval:
                    return SerializeInterval(interval);
                case Transform xform:
                    return SerializeTransform(xform);
                case Color color:
                    return SerializeColor(color);
                case Point2d pt2d:
                    return SerializePoint2d(pt2d);
                case Vector2d vec2d:
                    return SerializeVector2d(vec2d);
                case BoundingBox bbox:
                    return SerializeBoundingBox(bbox);
                default:
                    return new JObject();
            }
        }

        private static object DeserializeStruct(string typeHint, JObject data)
        {
            // The keys here are the strings written by GetStructTypeName, so renaming a case on
            // one side breaks the round trip.
            switch (typeHint)
            {
                case "Point3d":
                    return DeserializePoint3d(data);
                case "Vector3d":
                    return DeserializeVector3d(data);
                case "Plane":
                    return DeserializePlane(data);
                case "Line":
                    return DeserializeLine(data);
                case "Circle":
                    return DeserializeCircle(data);
                case "Arc":
                    return DeserializeArc(data);
                case "Box":
                    return DeserializeBox(data);
                case "Rectangle3d":
                    return DeserializeRectangle3d(data);
                case "Interval":
                    return DeserializeInterval(data);
                case "Transform":
                    return DeserializeTransform(data);
                case "Color":
                    return DeserializeColor(data);
                case "Point2d":
                    return DeserializePoint2d(data);
                case "Vector2d":
                    return DeserializeVector2d(data);
                case "BoundingBox":
                    return DeserializeBoundingBox(data);
                default:
                    return null;
            }
        }

        private static JObject SerializePoint3d(Point3d pt)
        {
            // Coordinates are rounded to six decimals, so 1.23456789 becomes 1.234568. A round
            // trip can therefore shift each coordinate by up to 0.0000005.
            return new JObject
            {
                ["X"] = Round(pt.X),
                ["Y"] = Round(pt.Y),
                ["Z"] = Round(pt.Z)
            };
        }

        private static Point3d DeserializePoint3d(JObject data)
        {
            // A missing X, Y or Z key makes the read throw. Nothing defaults to zero.
            return new Point3d(
                data["X"].Value<double>(),
                data["Y"].Value<double>(),
                data["Z"].Value<double>()
            );
        }

        private static JObject SerializeVector3d(Vector3d vec)
        {
            return new JObject
            {
                ["X"] = Round(vec.X),
                ["Y"] = Round(vec.Y),
                ["Z"] = Round(vec.Z)
            };
        }

        private static Vector3d DeserializeVector3d(JObject data)
        {
            return new Vector3d(
                data["X"].Value<double>(),
                data["Y"].Value<double>(),
                data["Z"].Value<double>()
            );
        }

        private static JObject SerializePlane(Plane plane)
        {
            // A plane is stored as its origin and its X and Y axes only. The Plane constructor
            // rebuilds the Z axis from those two.
            return new JObject
            {
                ["O"] = SerializePoint3d(plane.Origin),
                ["X"] = SerializeVector3d(plane.XAxis),
                ["Y"] = SerializeVector3d(plane.YAxis)
            };
        }

        private static Plane DeserializePlane(JObject data)
        {
            // The as-casts give null when a key is missing or is not an object, and
            // DeserializePoint3d or DeserializeVector3d then throws.
            var origin = DeserializePoint3d(data["O"] as JObject);
            var xAxis = DeserializeVector3d(data["X"] as JObject);
            var yAxis = DeserializeVector3d(data["Y"] as JObject);
            return new Plane(origin, xAxis, yAxis);
        }

        private static JObject SerializeLine(Line line)
        {
            return new JObject
            {
                ["From"] = SerializePoint3d(line.From),
                ["To"] = SerializePoint3d(line.To)
            };
        }

        private static Line DeserializeLine(JObject data)
        {
            var from = DeserializePoint3d(data["From"] as JObject);
            var to = DeserializePoint3d(data["To"] as JObject);
            return new Line(from, to);
        }

        private static JObject SerializeCircle(Circle circle)
        {
            // A circle is stored as its full plane plus its radius, so its orientation and seam
            // direction come back with the plane.
            return new JObject
            {
                ["Plane"] = SerializePlane(circle.Plane),
                ["Radius"] = Round(circle.Radius)
            };
        }

        private static Circle DeserializeCircle(JObject data)
        {
            var plane = DeserializePlane(data["Plane"] as JObject);
            var radius = data["Radius"].Value<double>();
            return new Circle(plane, radius);
        }

        private static JObject SerializeArc(Arc arc)
        {
            // The angles are stored as Rhino reports them, in radians, and each is rounded to six
            // decimals.
            return new JObject
            {
                ["Plane"] = SerializePlane(arc.Plane),
                ["Radius"] = Round(arc.Radius),
                ["StartAngle"] = Round(arc.StartAngle),
                ["EndAngle"] = Round(arc.EndAngle)
            };
        }

        private static Arc DeserializeArc(JObject data)
        {
            var plane = DeserializePlane(data["Plane"] as JObject);
            var radius = data["Radius"].Value<double>();
            var startAngle = data["StartAngle"].Value<double>();
            var endAngle = data["EndAngle"].Value<double>();
            // The arc is rebuilt from its circle and an angle interval, so the start and end
            // angles keep their order.
            return new Arc(new Circle(plane, radius), new Interval(startAngle, endAngle));
        }

        private static JObject SerializeBox(Box box)
        {
            // A box is stored as a plane plus three intervals measured along that plane's axes.
            return new JObject
            {
                ["Plane"] = SerializePlane(box.Plane),
                ["X"] = SerializeInterval(box.X),
                ["Y"] = SerializeInterval(box.Y),
                ["Z"] = SerializeInterval(box.Z)
            };
        }

        private static Box DeserializeBox(JObject data)
        {
            var plane = DeserializePlane(data["Plane"] as JObject);
            var xInterval = DeserializeInterval(data["X"] as JObject);
            var yInterval = DeserializeInterval(data["Y"] as JObject);
            var zInterval = DeserializeInterval(data["Z"] as JObject);
            return new Box(plane, xInterval, yInterval, zInterval);
        }

        private static JObject SerializeRectangle3d(Rectangle3d rect)
        {
            return new JObject
            {
                ["Plane"] = SerializePlane(rect.Plane),
                ["X"] = SerializeInterval(rect.X),
                ["Y"] = SerializeInterval(rect.Y)
            };
        }

        private static Rectangle3d DeserializeRectangle3d(JObject data)
        {
            var plane = DeserializePlane(data["Plane"] as JObject);
            var xInterval = DeserializeInterval(data["X"] as JObject);
            var yInterval = DeserializeInterval(data["Y"] as JObject);
            return new Rectangle3d(plane, xInterval, yInterval);
        }

        private static JObject SerializeInterval(Interval interval)
        {
            // T0 and T1 are written as they are, so a decreasing interval stays decreasing after a
            // round trip.
            return new JObject
            {
                ["T0"] = Round(interval.T0),
                ["T1"] = Round(interval.T1)
            };
        }

        private static Interval DeserializeInterval(JObject data)
        {
            return new Interval(
                data["T0"].Value<double>(),
                data["T1"].Value<double>()
            );
        }

        private static JObject SerializeTransform(Transform xform)
        {
            // All 16 entries are written row by row and, unlike the other structs, without
            // rounding.
            var arr = new JArray();
            for (int row = 0; row < 4; row++)
            {
                for (int col = 0; col < 4; col++)
                {
                    arr.Add(xform[row, col]);
                }
            }
            return new JObject { ["Matrix"] = arr };
        }

        private static Transform DeserializeTransform(JObject data)
        {
            var arr = data["Matrix"] as JArray;
            // Starting from Identity only gives the struct a value, because all 16 entries are
            // overwritten. Matrix must hold at least 16 numbers in the same row-major order, or
            // the indexing throws.
            var xform = Transform.Identity;
            int idx = 0;
            for (int row = 0; row < 4; row++)
            {
                for (int col = 0; col < 4; col++)
                {
                    xform[row, col] = arr[idx++].Value<double>();
                }
            }
            return xform;
        }

        private static JObject SerializeColor(Color color)
        {
            // The channels are bytes from 0 to 255 and are written as integers, not as rounded
            // doubles.
            return new JObject
            {
                ["A"] = color.A,
                ["R"] = color.R,
                ["G"] = color.G,
                ["B"] = color.B
            };
        }

        private static Color DeserializeColor(JObject data)
        {
            // Color.FromArgb throws for a channel outside 0 to 255. Only the ARGB value survives a
            // round trip, so a named color comes back unnamed.
            return Color.FromArgb(
                data["A"].Value<int>(),
                data["R"].Value<int>(),
                data["G"].Value<int>(),
                data["B"].Value<int>()
            );
        }

        private static JObject SerializePoint2d(Point2d pt)
        {
            return new JObject
            {
                ["X"] = Round(pt.X),
                ["Y"] = Round(pt.Y)
            };
        }

        private static Point2d DeserializePoint2d(JObject data)
        {
            return new Point2d(
                data["X"].Value<double>(),
                data["Y"].Value<double>()
            );
        }

        private static JObject SerializeVector2d(Vector2d vec)
        {
            return new JObject
            {
                ["X"] = Round(vec.X),
                ["Y"] = Round(vec.Y)
            };
        }

        private static Vector2d DeserializeVector2d(JObject data)
        {
            return new Vector2d(
                data["X"].Value<double>(),
                data["Y"].Value<double>()
            );
        }

        private static JObject SerializeBoundingBox(BoundingBox bbox)
        {
            return new JObject
            {
                ["Min"] = SerializePoint3d(bbox.Min),
                ["Max"] = SerializePoint3d(bbox.Max)
            };
        }

        private static BoundingBox DeserializeBoundingBox(JObject data)
        {
            var min = DeserializePoint3d(data["Min"] as JObject);
            var max = DeserializePoint3d(data["Max"] as JObject);
            // The two corners are passed to the constructor as stored, with no reordering in this
            // method.
            return new BoundingBox(min, max);
        }

        // ==================== Geometry Deserialization ====================

        private static object DeserializeGeometry(string jsonData)
        {
            // Any exception from FromJSON, for example on malformed text, becomes null. Callers
            // therefore see failed geometry the same way as an unknown type.
            try
            {
                return CommonObject.FromJSON(jsonData);
            }
            catch
            {
                return null;
            }
        }
    }
}
