/*
 * Carries a Rhino object's attributes through Grasshopper, together with the SelreTo layer,
 * linetype, render material and the file they were read from. Constructors build it from a
 * document object, a key/value list or another instance, and CastFrom and InheritAttributes copy
 * attributes in from other sources. Before baking, SyncToDocument pushes the layer and render
 * material into a document and rewrites the attribute indices to match. ToJSON and FromJSON carry
 * the user strings and layer path as a flat JSON object, and SelreToException gathers factories
 * for exceptions raised elsewhere.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Text.RegularExpressions;
using SelreTo.Types.Blocks;
using GH_IO;
using GH_IO.Serialization;
using Grasshopper.Kernel.Types;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Rhino;
using Rhino.DocObjects;
using Rhino.Render;
using Rhino.Render.RenderTexture;
using Eff = SelreTo.Types.SelreToException;

namespace SelreTo.Types
{
    [Serializable]
    public class SelreToData : ISelreToAttObject, IGH_Goo, GH_ISerializable
    {
        /// <summary>
        /// Set from a document material in the RhinoObject constructor or copied from another
        /// instance, and read by GetColor and SyncToDocument.
        /// </summary>
        internal RenderMaterial renderMaterial;

        public string IsValidWhyNot => IsValid ? string.Empty : "This " + TypeName + " is not valid, but I don't know why.";

        public SelreToData()
        {
            Attributes = new ObjectAttributes();
            Layer = new SelreToLayer();
            Linetype = new SelreToModelComponent<Linetype>();
        }

        /// <summary>
        /// Only records the source path, falling back to the template file when the document has no
        /// path; Attributes, Layer and Linetype stay null.
        /// </summary>
        public SelreToData(RhinoDoc rhinoDoc)
        {
            sourceFilePath = rhinoDoc.Path ?? rhinoDoc.TemplateFileUsed;
        }

        /// <summary>
        /// Attributes are duplicated, but Layer, Linetype and the render material are shared with
        /// the source. The source file path is not carried over, because only the document
        /// constructors set it.
        /// </summary>
        public SelreToData(SelreToData attributes)
        {
            Attributes = attributes.Attributes.Duplicate();
            Layer = attributes.Layer;
            Linetype = attributes.Linetype;
            RememberedReferenceColor = attributes.RememberedReferenceColor;
            renderMaterial = attributes.renderMaterial;
        }

        public SelreToData(RhinoObject rhinoObject, RhinoDoc rhinoDoc)
        {
            sourceFilePath = rhinoDoc.Path ?? rhinoDoc.TemplateFileUsed;
            var selreToModel = GlobalModelReference.GetOrLoadSelreToModel(rhinoDoc);
            // Attributes are duplicated so that later edits here do not change the object in the
            // document.
            Attributes = rhinoObject.Attributes.Duplicate();
            // The as cast yields null when the match is not an SelreToLayer; GetFullPath and
            // GetColor tolerate a null layer.
            Layer = selreToModel.LayerTable.GetMatch(rhinoDoc.Layers.FindIndex(Attributes.LayerIndex)) as SelreToLayer;
            // The layer and linetype are found by the object's indices and then matched against
            // the tables of the shared SelreTo model for this document.
            Linetype = selreToModel.LineTypeTable.GetMatch(rhinoDoc.Linetypes.FindIndex(Attributes.LinetypeIndex));
            RememberedReferenceColor = rhinoObject.Attributes.DrawColor(rhinoDoc);
            // An index of -1 means the object has no document material, so renderMaterial stays
            // null and GetColor gives Color.Empty for material-sourced colour.
            if (rhinoObject.Attributes.MaterialIndex == -1) return;
            renderMaterial =
                selreToModel.GetRenderMaterial(rhinoDoc.Materials[rhinoObject.Attributes.MaterialIndex]
                    .RenderMaterialInstanceId);
        }

        public SelreToData(List<string> keys, List<string> values, string name, SelreToLayer layer)
        {
            Attributes = new ObjectAttributes();

            // Keys and values pair by index, so lists of unequal length are rejected before any
            // user string is set; this constructor leaves Linetype null.
            if (keys.Count != values.Count) throw new ArgumentException("Number of Values does not Match Number of Keys");

            for (var i = 0; i < keys.Count; i++)
                Attributes.SetUserString(keys[i], values[i]);

            Attributes.Name = name;
            Layer = layer;
        }

        public ObjectAttributes Attributes { get; set; }

        public SelreToLayer Layer { get; set; }

        internal SelreToModelComponent<Linetype> Linetype { get; set; }

        internal Color RememberedReferenceColor { get; }

        private string sourceFilePath { get; }

        /// <summary>
        /// Sources are tried in this order: another SelreToData, which also brings its layer and
        /// linetype; bare ObjectAttributes; then referenced geometry, whose object is looked up by
        /// ReferenceID in the active document. The last two cases copy only the attributes. A null
        /// source, unreferenced geometry, or an id not found in the active document gives false.
        /// </summary>
        public bool CastFrom(object source)
        {
            if (source == null) return false;
            if (source is SelreToData selreToData)
            {
                InheritAttributes(selreToData);
                return true;
            }

            if (source is ObjectAttributes rhinoAttributes)
            {
                InheritAttributes(rhinoAttributes);
                return true;
            }

            if (!(source is IGH_GeometricGoo geometricGoo) || !geometricGoo.IsReferencedGeometry)
                return false;
            var rhino_obj = RhinoDoc.ActiveDoc.Objects.Find(geometricGoo.ReferenceID);
            if (rhino_obj == null)
                return false;
            InheritAttributes(rhino_obj.Attributes);

            return true;
        }

        public bool CastTo<T>(out T target)
        {
            if (typeof(ObjectAttributes).IsAssignableFrom(typeof(T)))
            {
                // Hands out the live Attributes instance, not a copy, so changes made through the
                // target change this object too.
                target = (T)(object)Attributes;

                return true;
            }

            target = default(T);
            return false;
        }

        public IGH_Goo Duplicate()
        {
            return new SelreToData(this);
        }

        public IGH_GooProxy EmitProxy()
        {
            return null;

        }

        public bool IsValid => true;

        public object ScriptVariable()
        {
            return this;
        }

        public string TypeDescription => "SelreTo Attributes";

        public string TypeName => "SelreToData";

        public bool Read(GH_IReader reader)
        {
            return true;
        }

        public bool Write(GH_IWriter writer)
        {
            return true;
        }

        public override string ToString()
        {
            return "selreTo Attributes";
        }

        /// <summary>
        /// Without settings the Safest preset is used, so a name clash throws instead of
        /// overwriting, and AutoManifest and AutoPush stay off.
        /// </summary>
        public void SyncToDocument(RhinoDoc rhinoDoc, BakeSettings bakeSettings = null)
        {
            if (bakeSettings == null) bakeSettings = new BakeSettings(BakeSettingPresets.Safest);
            var layerIndex = Layer?.SyncToDocument(rhinoDoc, bakeSettings) ?? -1;
            var materialIndex = -1;
            var linetypeIndex = -1;

            // Without a layer, or when layer sync produced none, the object lands on the current
            // layer instead of an invalid index.
            if (layerIndex == -1) layerIndex = rhinoDoc.Layers.CurrentLayerIndex;

            Attributes.LayerIndex = layerIndex;
            // The material and linetype indices are always written as -1. When a render material
            // is present, it is first synced into the shared model with the same settings and then
            // attached through Attributes.RenderMaterial.
            Attributes.MaterialIndex = materialIndex;
            Attributes.LinetypeIndex = linetypeIndex;
            if (renderMaterial == null) return;
            var syncedRenderMaterial = GlobalModelReference.GetOrLoadSelreToModel(rhinoDoc).SyncRenderMaterial(renderMaterial, bakeSettings);
            Attributes.RenderMaterial = syncedRenderMaterial;
        }

        /// <summary>
        /// With shallowCopy the given instance is stored as is, so edits on either side are shared;
        /// by default a duplicate is stored.
        /// </summary>
        public void InheritAttributes(ObjectAttributes attributes, bool shallowCopy = false)
        {
            Attributes = shallowCopy ? attributes : attributes.Duplicate();
        }

        public void InheritAttributes(SelreToData selreToData, bool shallowCopy = false)
        {
            Attributes = shallowCopy ? selreToData.Attributes : selreToData.Attributes.Duplicate();
            // The layer is rebuilt through the SelreToLayer copy constructor, while the linetype
            // is shared with the source.
            Layer = new SelreToLayer(selreToData.Layer);
            Linetype = selreToData.Linetype;
        }

        public string[] GetUserStrings()
        {
            return Attributes.GetUserStrings().AllKeys;
        }

        public string GetUserString(string key)
        {
            return Attributes.GetUserString(key);
        }

        public ObjectAttributes GetObjectAttributes()
        {
            return Attributes;
        }

        /// <summary>
        /// Null when no layer is set.
        /// </summary>
        public string GetFullPath()
        {
            return Layer?.FullPath;
        }

        public SelreToData GetSelreToData()
        {
            return this;
        }

        public Color GetColor()
        {
            // The colour follows the attributes' colour source. A parent-sourced or unknown
            // source, a missing layer, or a missing render material each give Color.Empty.
            switch (Attributes.ColorSource)
            {
                case ObjectColorSource.ColorFromLayer:
                    return Layer?.Color ?? Color.Empty;
                case ObjectColorSource.ColorFromObject:
                    return Attributes.ObjectColor;
                case ObjectColorSource.ColorFromMaterial:
                    // Material colour is the base colour of the render material after converting
                    // it to its physically based form, with texture generation allowed.
                    return renderMaterial?.ConvertToPhysicallyBased(TextureGeneration.Allow)
                        .BaseColor.AsSystemColor() ?? Color.Empty;
                case ObjectColorSource.ColorFromParent:
                    return Color.Empty;
                default:
                    return Color.Empty;
            }
        }

        public string GetSourceFile()
        {
            return sourceFilePath;
        }

        #region serialization

        /// <summary>
        /// Writes the user strings plus two reserved keys into one flat object. With user string
        /// a=1, no layer and no source path, the result is
        /// {"a":"1","SourceModel":null,"LayerFullPath":""}. A user string already named SourceModel
        /// or LayerFullPath makes Dictionary.Add throw.
        /// </summary>
        public string ToJSON()
        {
            var userStringDictionary = new Dictionary<string, string>();

            var userStrings = Attributes.GetUserStrings();

            foreach (string userStringKey in userStrings)
                userStringDictionary.Add(userStringKey, Attributes.GetUserString(userStringKey));

            userStringDictionary.Add("SourceModel", sourceFilePath);
            userStringDictionary.Add("LayerFullPath", Layer?.FullPath ?? "");

            return JsonConvert.SerializeObject(userStringDictionary, Formatting.None);
        }

        /// <summary>
        /// Replaces the attributes and clears the layer before reading, so nothing from the
        /// previous layer or user strings survives. Linetype, the render material and the source
        /// path are left untouched, and the SourceModel value is read but discarded.
        /// </summary>
        public void FromJSON(string json)
        {
            Attributes = new ObjectAttributes();
            Layer = null;
            var s = json;
            SelreToModel selreToModel = null;
            // Unwraps a JSON string literal that wraps the object: escapes are removed first, then
            // the outer quotes. For example, a quoted text whose inner quotes are
            // backslash-escaped loses the backslashes, then its first and last characters, leaving
            // the bare object.
            if (s.StartsWith("\""))
            {
                s = Regex.Unescape(s);
                s = s.Substring(1, s.Length - 2);
            }

            var valueDict = GetValueDict(s);

            // Either reserved key may be absent, as in JSON written by hand; an empty one is dropped
            // too, so that it does not come back as a user string.
            valueDict.Remove("SourceModel");
            if (valueDict.TryGetValue("LayerFullPath", out var layerFullPath) && !string.IsNullOrEmpty(layerFullPath))
            {
                // selreToModel is always null at this point, so the layer is always built from
                // the path alone and the document lookup below does not run.
                if (selreToModel == null)
                {
                    Layer = new SelreToLayer(valueDict["LayerFullPath"]);
                }
                else
                {
                    var fullPath = valueDict["LayerFullPath"];
                    // try to match layer on file with layer internal to rhino document
                    var layerIndex = selreToModel.rhinoDocument.Layers.FindByFullPath(fullPath, -1);
                    if (layerIndex != -1)
                    {
                        var rhLayer = selreToModel.rhinoDocument.Layers.FindIndex(layerIndex);
                        Layer = (SelreToLayer)selreToModel.LayerTable.GetMatch(rhLayer);
                    }
                    else
                    {
                        Layer = new SelreToLayer(fullPath);
                    }
                }
            }
            valueDict.Remove("LayerFullPath");

            // Every remaining key becomes a user string, including one named array that comes from
            // a top-level JSON array.
            foreach (var pair in valueDict)
                Attributes.SetUserString(pair.Key, pair.Value);
        }

        /// <summary>
        /// Flattens the top-level properties into strings. Nested objects or arrays keep their JSON
        /// text as the value, and input that cannot be parsed gives an empty dictionary.
        /// </summary>
        private Dictionary<string, string> GetValueDict(string json)
        {
            var dictionaryObject = new Dictionary<string, string>();
            var jObject = DeserializeToObject(json);
            if (jObject == null) return dictionaryObject;
            foreach (var child in jObject.Children().ToList())
            {
                if (!(child is JProperty castedProp)) continue;

                dictionaryObject.Add(castedProp.Name, castedProp.Value.ToString());
            }

            return dictionaryObject;
        }

        /// <summary>
        /// A top-level object is used as is, and an array is wrapped under the key array, so [1,2]
        /// reads as {"array":[1,2]}. Any other value, such as a bare number, fails the conversion
        /// to JObject; that failure, like any parse error, is caught and returned as null.
        /// </summary>
        private JObject DeserializeToObject(string json)
        {
            try
            {
                var obj = JsonConvert.DeserializeObject(json);
                switch (obj)
                {
                    case JObject jObject:
                        return jObject;
                    case JArray jArray:
                        return new JObject { { "array", jArray } };
                    default:
                        {
                            return JsonConvert.DeserializeObject<JObject>(json);
                        }
                }
            }
            catch 
            {
                return null;
            }
        }

        #endregion
    }

    /// <summary>
    /// Factories for exceptions raised elsewhere; each one fills in a message from its arguments.
    /// </summary>
    static class SelreToException
    {
        public static DuplicateNameException DuplicateComponentName(ModelComponent modelComponent)
        {
            return new DuplicateNameException($"{modelComponent.ComponentType} with name " +
                                              $"{modelComponent.Name} already exists. Change name or change" +
                                              $" name resolution options (e.g. Overwrite)");
        }

        public static NotImplementedException MissingFeatureException(string featureDescription)
        {
            return new NotImplementedException($"{featureDescription} has not yet been implemented.");
        }

        public static ArgumentNullException InstanceDefinitionNotFoundException(SelreToInstanceDefinition selreToInstanceDefinition)
        {
            return new ArgumentNullException($"selreTo could not find a definition with " +
                                             $"name {selreToInstanceDefinition.Name} in the document");
        }

        public static ArgumentNullException InstanceDefinitionNotCreated(string name)
        {
            return new ArgumentNullException($"selreTo could not create a block definition with the name {name}. " +
                                             $"If you have items that came from another model or from a block, try " +
                                             $"refreshing the reference.");
        }

        public static IndexOutOfRangeException AttributeCountMismatchException(int numberOfObjects,
            int numberOfAttributes)
        {
            return new IndexOutOfRangeException($"The number of Attributes ({numberOfAttributes}) does not match " +
                                                $"the number of objects ({numberOfObjects}).");
        }

        public static ArgumentNullException MissingModelComponent(ModelComponentType modelComponentType,
            string intendedName)
        {
            return new ArgumentNullException($"selreTo could not find a {modelComponentType} with name {intendedName}");
        }

        public static ArgumentNullException RhinoObjectNotFound(Guid guid)
        {
            // An empty Guid gets a different message from an id that simply was not found.
            if (guid.Equals(Guid.Empty))
                return new ArgumentNullException(
                    "selreTo used an empty Guid when trying to find a Rhino Object, which has caused an error.");
            return new ArgumentNullException(
                $"selreTo could not find a Rhino Object with provided Guid: {guid}");
        }

        public static System.IO.InvalidDataException InvalidObjectException(string isValidWhyNot)
        {
            return new System.IO.InvalidDataException("selreTo could not complete the operation " +
                                                      "because of an invalid object. The error message from Rhino is: " +
                                                      isValidWhyNot);
        }

        public static ArgumentException CouldNotCreateLayer(Layer layer)
        {
            throw new ArgumentException("selreTo could not create the layer called: " + layer.Name);
        }

        public static ArgumentOutOfRangeException KeyValueCountMistmatch()
        {
            return new ArgumentOutOfRangeException("The number of Keys and Values does not match.");
        }
    }
}
