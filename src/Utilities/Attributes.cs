/*
 * Reads attribute data from Grasshopper goo, and classifies or matches geometry and names. Most
 * lookups switch on the goo. An ISelreToAttObject answers from its own data, and referenced
 * geometric goo is resolved through its ReferenceID to the object in the active Rhino document.
 * Anything else yields null. GetUserValues builds on GetAttributes, and IsGeometryTypeMatch relies
 * on GetGeometrySubType for the polyline and surface cases. Text filters turn * and ? wildcards
 * into anchored regular expressions, and the layer-path helpers split worksession paths in which a
 * .3dm file name comes before '::'.
 */
using SelreTo.Types;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Newtonsoft.Json;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace SelreTo.Utilities
{
    static class Attributes
    {
        /// <summary>
        /// Returns the SelreToData for a goo, or null when the goo neither carries its own data nor
        /// references a document object. For referenced geometry, a new SelreToData is built from
        /// the object found in the active document.
        /// </summary>
        public static SelreToData GetSelreToData(this IGH_Goo ighGoo)
        {
            switch (ighGoo)
            {
                case ISelreToAttObject selreToObject:
                    return selreToObject.GetSelreToData();
                case IGH_GeometricGoo gooGeo:
                    if (!gooGeo.IsReferencedGeometry) { return null; }
                    return new SelreToData(Rhino.RhinoDoc.ActiveDoc.Objects.FindId(gooGeo.ReferenceID), Rhino.RhinoDoc.ActiveDoc);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Returns the Rhino ObjectAttributes behind a goo, or null for unreferenced or unsupported
        /// goo. Both referenced-geometry branches do the same ReferenceID lookup in the active
        /// document and return that object's attributes directly.
        /// </summary>
        public static ObjectAttributes GetAttributes(this IGH_Goo ighGoo)
        {
            // Order matters: the generic SelreToGeometricGoo case must come before
            // IGH_GeometricGoo, or the broader pattern would catch it first.
            switch (ighGoo)
            {
                case ISelreToAttObject selreToObject:
                    return selreToObject.GetObjectAttributes();
                case SelreToGeometricGoo<GeometryBase> eleGooGeometryBase:
                    if (!eleGooGeometryBase.IsReferencedGeometry) { return null; }
                    
                    var sourceObjectA = Rhino.RhinoDoc.ActiveDoc.Objects.FindId(eleGooGeometryBase.ReferenceID);
                    return sourceObjectA.Attributes;
                case IGH_GeometricGoo geometricGoo:
                    if (!geometricGoo.IsReferencedGeometry) { return null; }
                    
                    var sourceObjectB = Rhino.RhinoDoc.ActiveDoc.Objects.FindId(geometricGoo.ReferenceID);
                    return sourceObjectB.Attributes;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Reads one user string, either from the SelreTo object itself or from the attributes of
        /// the referenced object in the active document. Returns null when the goo is neither.
        /// </summary>
        public static string GetUserString(IGH_Goo ighGoo, string key)
        {
            switch (ighGoo)
            {
                case ISelreToAttObject selreToObject:
                    return selreToObject.GetUserString(key);
                case IGH_GeometricGoo gooGeo:
                    if (!gooGeo.IsReferencedGeometry) { return null; }
                    return Rhino.RhinoDoc.ActiveDoc.Objects.FindId(gooGeo.ReferenceID).Attributes.GetUserString(key);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Builds an empty SelreToData and lets its own FromJSON fill it from the given text.
        /// </summary>
        public static SelreToData FromJSON(string json)
        {
            var ed = new SelreToData();
            ed.FromJSON(json);
            return ed;
        }

        /// <summary>
        /// Gives the full layer path of a goo's layer, taken from the SelreTo object or, for
        /// referenced geometry, from the active document's layer table.
        /// </summary>
        public static string GetFullLayerPath(IGH_Goo ighGoo)
        {
            switch (ighGoo)
            {
                case ISelreToAttObject selreToObject:
                    return selreToObject.GetFullPath();
                case IGH_GeometricGoo gooGeo:
                    if (!gooGeo.IsReferencedGeometry) { return null; }
                    var rhObj = Rhino.RhinoDoc.ActiveDoc.Objects.FindId(gooGeo.ReferenceID);
                    return Rhino.RhinoDoc.ActiveDoc.Layers.FindIndex(rhObj.Attributes.LayerIndex).FullPath;
                default:
                    return null;
            }
        }
        /// <summary>
        /// Result list is parallel to searchKeys: one entry per key, in the same order, with null
        /// for missing or empty values. Returns null, not an empty list, when the goo has no
        /// attributes. With ignoreCase, a key missing as spelled reads the stored key that differs
        /// from it only in case.
        /// </summary>
        public static List<string> GetUserValues(IGH_Goo ighGoo, System.Collections.Generic.List<string> searchKeys, bool ignoreCase = false)
        {
            ObjectAttributes attributes = Attributes.GetAttributes(ighGoo);
            if (attributes == null) { return null; }
            List<string> valuesList = new List<string>();
            // The exact key is tried first. With ignoreCase, if 'Level' is missing but 'LEVEL' is
            // stored, the first stored key that is equal ignoring case is read instead. When no
            // such key exists, '?? key' repeats the exact lookup, which stays null.
            foreach (var val in searchKeys.Select(key => attributes.GetUserString(key) ?? (ignoreCase ? attributes.GetUserString(
                attributes.GetUserStrings().AllKeys.FirstOrDefault(k => string.Equals(k, key, StringComparison.OrdinalIgnoreCase)) ?? key) : null)))
            {
                // An empty stored value becomes null, so empty and missing values look the same in
                // the result.
                valuesList.Add(val != string.Empty ? val : null);
            }
            return valuesList;
        }

        /// <summary>
        /// Finds a bake name in one of two forms: the value of a 'BakeName' user string, or a user
        /// string key written as BakeName(name). When neither exists, the result is whatever the
        /// first lookup returned, null or empty.
        /// </summary>
        public static string GetBakeName(ObjectAttributes objectAttributes)
        {
            string bakeName = string.Empty;
            
            // Try way used by Asynx sv_Material
            bakeName = objectAttributes.GetUserString("BakeName");
            if (!string.IsNullOrEmpty(bakeName)) { return bakeName; }
            
            // Try way used by Rhino.Inside.Revit SchemaInfo
            foreach (var key in objectAttributes.GetUserStrings().AllKeys)
            {
                if (key.StartsWith("BakeName("))
                {
                    // The 9-character prefix 'BakeName(' and the final character are cut off, so
                    // the key 'BakeName(Wall)' gives 'Wall'. The loop does not stop at a match, so
                    // when several keys match, the last one enumerated wins.
                    bakeName = key.Substring(9, key.Length - 10);
                }
            }
            return bakeName;
        }
        /// <summary>
        /// Names the Rhino type of a goo. SelreTo types report their own TypeName, null goo gives
        /// null, and other goo is converted to GeometryBase and named by its ToString.
        /// </summary>
        public static string GetRhinoTypeFromGeometricGoo(IGH_GeometricGoo goo)
        {
            switch (goo)
            {
                case null:
                    return null;
                case SelreToAttributedGeometry attributedGeometry:
                    return attributedGeometry.TypeName;
                case SelreToGhost ghost:
                    return ghost.TypeName;
                case SelreToGeometricGoo<GeometryBase> eleGeoGooGeometryBase:
                    return eleGeoGooGeometryBase.TypeName;
                default:
                    string csGeomTypeString = GH_Convert.ToGeometryBase(goo).ToString();
                    // This looks a bit odd, but while csGeometry is a Rhino.Geometry.Surface, it has type Rhino.Geometry.BrepFace
                    if (csGeomTypeString.StartsWith("Rhino.Geometry"))
                    {
                        // The 15 characters 'Rhino.Geometry.' are dropped, so
                        // 'Rhino.Geometry.Brep' becomes 'Brep'. Strings without that prefix pass
                        // through unchanged.
                        csGeomTypeString = csGeomTypeString.Substring(15, csGeomTypeString.Length - 15);
                    }
                    return csGeomTypeString;
            }
        }

        /// <summary>
        /// Returns a finer type label, which IsGeometryTypeMatch checks with EndsWith. Goo that
        /// does not convert to geometry gives the string "null", not a null reference.
        /// </summary>
        internal static string GetGeometrySubType(IGH_GeometricGoo ighGeometricGoo)
        {
            if (ighGeometricGoo is SelreToGhost ghost) { return ghost.TypeName; }
            var geo = GH_Convert.ToGeometryBase(ighGeometricGoo);
            if (geo == null) { return "null"; }
            switch (geo)
            {
                case Brep brep:
                    // A brep with more than one face counts as a polysurface; one face, or none,
                    // counts as a surface.
                    if (brep.Faces.Count > 1) {return "Polysurface";}
                    else { return "Surface"; }
                case PolylineCurve polylineCurve:
                    return "Polyline";
                default:
                    return geo.ToString();
            }
        }

        /// <summary>
        /// Tests a goo against a search type name by looking for substrings in the goo's lowercased
        /// ToString, so matching is loose: 'Curve' accepts any text containing 'curve', and
        /// 'Dimension' accepts every dimension kind. '*' matches any non-null goo.
        /// </summary>
        public static bool IsGeometryTypeMatch(IGH_GeometricGoo ighGeometricGoo, string searchGeometryType)
        {
            if (ighGeometricGoo == null) { return false; }
            string itemTypeName = ighGeometricGoo.ToString().ToLower();
            if (itemTypeName.StartsWith("{")) { itemTypeName = "point"; }

            switch (searchGeometryType)
            {
                case "*":
                    return true;
                case "Point":
                    return itemTypeName.Contains("point");
                case "AngularDimension":
                    return itemTypeName.Contains("angular");
                case "Curve":
                    return itemTypeName.Contains("curve");
                case "Arc":
                    return itemTypeName.Contains("arc");
                case "Circle":
                    return itemTypeName.Contains("circ");
                case "Ellipse":
                    return itemTypeName.Contains("ellip");
                case "Line":
                    // 'Line' excludes text containing 'linear' and polyline subtypes, since both
                    // would otherwise contain 'line'.
                    return itemTypeName.Contains("line") && !itemTypeName.Contains("linear") && !GetGeometrySubType(ighGeometricGoo).EndsWith("Polyline");
                case "Polyline":
                    return GetGeometrySubType(ighGeometricGoo).EndsWith("Polyline"); ;
                case "Brep":
                    return itemTypeName.EndsWith("brep") || itemTypeName.Contains("urface");
                case "Extrusion":
                    return itemTypeName.Contains("extrusion");
                case "Surface":
                    // Surface and Polysurface rely on GetGeometrySubType's face count. The
                    // EndsWith check here is case-sensitive, so 'Polysurface', which ends in
                    // lowercase 'surface', does not match 'Surface'.
                    return GetGeometrySubType(ighGeometricGoo).EndsWith("Surface");
                case "Polysurface":
                    return GetGeometrySubType(ighGeometricGoo).EndsWith("Polysurface");
                case "Block":
                    return itemTypeName.Contains("block") || itemTypeName.Contains("instancereference");
                case "Text":
                    // Where Grasshopper has the geometry type of the goo Text, Rhino3dm will have const Annotations,
                    // Rhino 3dm has derived dimensions, notes etc from its parent class Annotations
                    return itemTypeName.EndsWith("textentity");
                case "TextEntity":
                    return itemTypeName.EndsWith("textentity");
                case "TextDot":
                    return itemTypeName.Contains("textdot");
                case "Dimension":
                    return itemTypeName.Contains("dimension");
                case "LinearDimension":
                    return itemTypeName.Contains("lineardimension");
                case "Hatch":
                    return itemTypeName.Contains("hatch");
                case "Leader":
                    return itemTypeName.Contains("leader");
                case "SubD":
                    return itemTypeName.Contains("subd");
                case "RadialDimension":
                    return itemTypeName.Contains("radialdimension");
                case "Mesh":
                    return itemTypeName.Contains("mesh");
                default:
                    // Any other search type name, null included, throws
                    // ArgumentOutOfRangeException instead of returning false.
                    throw new ArgumentOutOfRangeException(nameof(searchGeometryType), searchGeometryType, $@"No valid search type provided");
            }
        }
        /// <summary>
        /// Null text never matches. The pattern uses * and ? wildcards, must match the whole text,
        /// and is compared ignoring case unless caseSensitive is set.
        /// </summary>
        public static bool IsTextMatch(string text, string searchPattern, bool caseSensitive = false)
        {
            if (text == null) { return false; }
            string regex = WildcardToRegex(searchPattern);
            if (caseSensitive)
            {
                return Regex.Match(text, regex).Success;
            }
            else
            {
                return Regex.Match(text, regex, RegexOptions.IgnoreCase).Success;
            }
        }
        /// <summary>
        /// Escapes the pattern, then restores the escaped * and ? as regex wildcards and anchors
        /// both ends: 'Wall*' becomes '^Wall.*$' and 'A?' becomes '^A.$'.
        /// </summary>
        public static string WildcardToRegex(string pattern)
        {
            return "^" + Regex.Escape(pattern).
                Replace("\\*", ".*").
                Replace("\\?", ".") + "$";
        }

        /// <summary>
        /// Method for conversion of attributes to selreTo layers, must support both layers as types and strings
        /// </summary>
        /// <param name="boxedData"></param>
        /// <returns></returns>
        public static SelreToLayer GetSelreToLayerFromGeneric(Object boxedData)
        {
            // A SelreToLayer is returned as is, and a string is resolved through the active
            // model's layer table by name. Any other input, null included, becomes a default
            // SelreToLayer.
            switch (boxedData)
            {
                case SelreToLayer selreToLayer:
                    return selreToLayer; // Input is already an SelreToLayer
                
                case string layerNameAttribute:
                    if (RhinoDoc.ActiveDoc == null)
                    {
                        return new SelreToLayer(layerNameAttribute);
                    }

                    // One trailing '*' is removed, so 'Walls*' is looked up as 'Walls', and the
                    // trimmed name is also used for the name-only fallbacks.
                    if (layerNameAttribute.EndsWith("*"))
                    {
                        layerNameAttribute = layerNameAttribute.Substring(0, layerNameAttribute.Length - 1); // Needed to remove the additional * if its from wildcard prompting
                    }
                    var globalLayer = GlobalModelReference.ActiveModel.LayerTable.FindByName(layerNameAttribute);
                    if (globalLayer == null)
                    {
                        return new SelreToLayer(layerNameAttribute);
                    }
                    // GetMatch may return a non-SelreToLayer, which the as-cast turns into null
                    // and the name-only fallback below.
                    var eleLayer = GlobalModelReference.ActiveModel.LayerTable.GetMatch(globalLayer) as SelreToLayer;

                    if (eleLayer != null)
                    {
                        return eleLayer;
                    }

                    return new SelreToLayer(layerNameAttribute);
            }
            return new SelreToLayer();
        }

        /// <summary>
        /// Returns the worksession file part of an object's layer path, or null when the path
        /// contains no '.3dm'. For example, the layer path 'site.3dm::Walls' gives 'site.3dm'.
        /// </summary>
        public static string GetParentPathOfObjectFromWorksession(RhinoObject rhinoObject, RhinoDoc sourceDoc)
        {
            int layerIndex = rhinoObject.Attributes.LayerIndex;
            string layerFullPath = sourceDoc.Layers.FindIndex(layerIndex).FullPath;
            if (layerFullPath.Contains(".3dm") == false)
            {
                return null;
            }
            return $"{layerFullPath.Split(new[] { ".3dm" }, StringSplitOptions.RemoveEmptyEntries)[0]}.3dm";
        }
        
        /// <summary>
        /// Remove filename from full layer path in a Rhino.Inside.Revit w/Work-session context -- if any
        /// </summary>
        /// <param name="layerFullPath"></param>
        /// <returns></returns>
        public static string RemoveFileNameFromLayer(this string layerFullPath)
        {
            if(string.IsNullOrEmpty(layerFullPath))
            {
                return null;
            }

            string[] wsSplitLiteral = { ".3dm::" };
            // Splits at '.3dm::', so 'site.3dm::Walls::Ext' gives 'Walls::Ext'. A path without the
            // separator comes back whole as the only piece.
            var split = layerFullPath.Split(wsSplitLiteral, StringSplitOptions.RemoveEmptyEntries);

            if (split.Length <= 1)
            {
                return split[0];
            }
            else
            {
                return split[1];
            }
        }
    }
}
