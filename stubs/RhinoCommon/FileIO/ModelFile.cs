// Stand-in for Rhino's model files (Rhino.FileIO). The stand-in reads and writes ".3dm" files in
// its own plain format, not Rhino's: one JSON document (through Newtonsoft) holding the units, the
// tables (layers, materials, render materials, linetypes, dimension styles, hatch patterns, block
// definitions, groups) and the objects with their attributes and geometry. Geometry is written
// with its type name ("$type") and the properties that define it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Rhino.DocObjects;
using Rhino.DocObjects.Tables;
using Rhino.Geometry;
using Rhino.Render;

namespace Rhino.FileIO
{
    public class FileWriteOptions
    {
        public int FileVersion { get; set; } = ModelSerializer.CurrentVersion;

        public bool WriteSelectedObjectsOnly { get; set; }

        /// <summary>
        /// Nothing in Write reads this, so no preview image is ever stored. Rhino embeds one in the
        /// file when this is true.
        /// </summary>
        public bool IncludePreviewImage { get; set; }

        /// <summary>
        /// Geometry is written relative to this plane when it is set.
        /// </summary>
        public Transform Xform { get; set; } = Transform.Identity;
    }

    /// <summary>
    /// This class is empty and carries none of the RhinoCommon class's settings, such as whether
    /// render meshes, analysis meshes or user data are written.
    /// </summary>
    public class SerializationOptions
    {
    }

    /// <summary>
    /// The path of a file that a block definition links to.
    /// </summary>
    public class FileReference
    {
        /// <summary>
        /// Only the full path is kept, while RhinoCommon's class can also hold a relative path.
        /// </summary>
        private FileReference(string fullPath)
        {
            FullPath = fullPath;
        }

        public string FullPath { get; }

        public static FileReference CreateFromFullPath(string fullPath) => new FileReference(fullPath);
    }

    /// <summary>
    /// One object as the model file keeps it.
    /// </summary>
    internal class ModelObject
    {
        public ObjectAttributes Attributes { get; set; }
        public GeometryBase Geometry { get; set; }
        public bool DefinitionGeometry { get; set; }
        public bool IsReference { get; set; }
    }

    /// <summary>
    /// The whole model file.
    /// </summary>
    internal class ModelFile
    {
        public int Version { get; set; }
        public UnitSystem ModelUnitSystem { get; set; }
        public UnitSystem PageUnitSystem { get; set; }
        public int CurrentLayerIndex { get; set; }
        public List<Layer> Layers { get; set; } = new List<Layer>();
        public List<Material> Materials { get; set; } = new List<Material>();
        public List<RenderMaterial> RenderMaterials { get; set; } = new List<RenderMaterial>();
        public List<Linetype> Linetypes { get; set; } = new List<Linetype>();
        public List<DimensionStyle> DimensionStyles { get; set; } = new List<DimensionStyle>();
        public List<HatchPattern> HatchPatterns { get; set; } = new List<HatchPattern>();
        public List<InstanceDefinition> InstanceDefinitions { get; set; } = new List<InstanceDefinition>();
        public List<Group> Groups { get; set; } = new List<Group>();
        public List<ModelObject> Objects { get; set; } = new List<ModelObject>();
    }

    /// <summary>
    /// How the indices and ids of one document's components map to those of another.
    /// </summary>
    internal class IndexMap
    {
        public Dictionary<int, int> Layers = new Dictionary<int, int>();
        public Dictionary<int, int> Materials = new Dictionary<int, int>();
        public Dictionary<int, int> Linetypes = new Dictionary<int, int>();
        public Dictionary<Guid, Guid> Ids = new Dictionary<Guid, Guid>();

        private static int Map(Dictionary<int, int> map, int index) => map.TryGetValue(index, out int mapped) ? mapped : index < 0 ? index : -1;

        public int MapMaterial(int index) => Map(Materials, index);

        public int MapLinetype(int index) => Map(Linetypes, index);

        public ObjectAttributes MapAttributes(ObjectAttributes attributes)
        {
            var copy = attributes.Duplicate();
            copy.LayerIndex = Map(Layers, attributes.LayerIndex);
            copy.MaterialIndex = MapMaterial(attributes.MaterialIndex);
            copy.LinetypeIndex = MapLinetype(attributes.LinetypeIndex);
            return copy;
        }

        public GeometryBase MapGeometry(GeometryBase geometry)
        {
            var copy = geometry.Duplicate();
            if (copy is InstanceReferenceGeometry reference && Ids.TryGetValue(reference.ParentIdefId, out Guid idef)) reference.ParentIdefId = idef;
            if (copy is AnnotationBase annotation && Ids.TryGetValue(annotation.DimensionStyleId, out Guid style)) annotation.DimensionStyleId = style;
            return copy;
        }
    }

    internal static class ModelSerializer
    {
        internal const int CurrentVersion = 8;

        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            TypeNameHandling = TypeNameHandling.Auto,
            Formatting = Formatting.Indented,
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor,
            Converters = { new Newtonsoft.Json.Converters.StringEnumConverter() }
        };

        /// <summary>
        /// A deep copy through the file format.
        /// </summary>
        internal static T Clone<T>(T item) where T : class
        {
            if (item == null) return null;
            var text = JsonConvert.SerializeObject(item, typeof(object), Settings);
            var copy = (T)JsonConvert.DeserializeObject(text, typeof(object), Settings);
            if (copy is ModelComponent component) component.Index = ((ModelComponent)(object)item).Index;
            return copy;
        }

        internal static string ToJson(Runtime.CommonObject item)
        {
            var data = Newtonsoft.Json.Linq.JObject.Parse(JsonConvert.SerializeObject(item, typeof(Runtime.CommonObject), Settings));
            // Here "data" holds the object's properties as plain JSON. RhinoCommon's ToJSON puts a
            // base64 string of a binary archive there, so JSON that Rhino itself produced is not
            // understood by FromJson.
            return new Newtonsoft.Json.Linq.JObject { ["archive3dm"] = CurrentVersion * 10, ["opennurbs"] = CurrentVersion, ["data"] = data }.ToString(Formatting.None);
        }

        internal static Runtime.CommonObject FromJson(string json)
        {
            var data = Newtonsoft.Json.Linq.JObject.Parse(json)["data"];
            return data == null ? null : (Runtime.CommonObject)JsonConvert.DeserializeObject(data.ToString(), typeof(Runtime.CommonObject), Settings);
        }

        internal static void Write(RhinoDoc doc, string path, FileWriteOptions options)
        {
            // The version number is only recorded: the content is laid out the same way for every
            // value, whereas Rhino writes the older file format that FileVersion names.
            var file = new ModelFile
            {
                Version = options.FileVersion > 0 ? options.FileVersion : CurrentVersion,
                ModelUnitSystem = doc.ModelUnitSystem,
                PageUnitSystem = doc.PageUnitSystem,
                CurrentLayerIndex = doc.Layers.CurrentLayerIndex,
                Layers = doc.Layers.ToList(),
                Materials = doc.Materials.ToList(),
                RenderMaterials = doc.RenderMaterials.ToList(),
                Linetypes = doc.Linetypes.ToList(),
                DimensionStyles = doc.DimStyles.ToList(),
                HatchPatterns = doc.HatchPatterns.ToList(),
                InstanceDefinitions = doc.InstanceDefinitions.ToList(),
                Groups = doc.Groups.ToList()
            };
            foreach (var obj in doc.Objects.All.Where(o => !o.IsDeleted))
            {
                if (options.WriteSelectedObjectsOnly && !obj.IsInstanceDefinitionGeometry && obj.IsSelected(false) == 0) continue;
                var geometry = obj.Geometry;
                if (!options.Xform.IsIdentity && !obj.IsInstanceDefinitionGeometry)
                {
                    geometry = geometry.Duplicate();
                    geometry.Transform(options.Xform);
                }
                file.Objects.Add(new ModelObject { Attributes = obj.CommittedAttributes, Geometry = geometry, DefinitionGeometry = obj.IsInstanceDefinitionGeometry, IsReference = obj.IsReference });
            }
            var folder = Path.GetDirectoryName(Path.GetFullPath(path));
            if (!Directory.Exists(folder)) Directory.CreateDirectory(folder);
            File.WriteAllText(path, JsonConvert.SerializeObject(file, Settings));
        }

        /// <summary>
        /// Reads a model file into an empty document, keeping every index and id.
        /// </summary>
        internal static void Read(string path, RhinoDoc doc)
        {
            ModelFile file;
            try
            {
                // A .3dm file written by Rhino itself is binary, not JSON, so it reaches the
                // IOException below instead of being read.
                file = JsonConvert.DeserializeObject<ModelFile>(File.ReadAllText(path), Settings);
            }
            catch (JsonException e)
            {
                throw new IOException($"'{path}' is not a model file of this format: {e.Message}", e);
            }
            doc.FileVersion = file.Version;
            doc.ModelUnitSystem = file.ModelUnitSystem;
            doc.PageUnitSystem = file.PageUnitSystem;
            foreach (var c in file.Layers) doc.Layers.Insert(c);
            foreach (var c in file.Materials) doc.Materials.Insert(c);
            foreach (var c in file.Linetypes) doc.Linetypes.Insert(c);
            foreach (var c in file.DimensionStyles) doc.DimStyles.Insert(c);
            foreach (var c in file.HatchPatterns) doc.HatchPatterns.Insert(c);
            foreach (var c in file.InstanceDefinitions) doc.InstanceDefinitions.Insert(c);
            foreach (var c in file.Groups) doc.Groups.Insert(c);
            foreach (var r in file.RenderMaterials) doc.RenderMaterials.Add(r);
            doc.Layers.CurrentLayerIndex = file.CurrentLayerIndex;
            foreach (var o in file.Objects)
            {
                var obj = doc.Objects.AddObject(o.Geometry, o.Attributes, o.DefinitionGeometry, false);
                obj.Record.IsReference = o.IsReference;
            }
        }

        /// <summary>
        /// Adds what the source document holds to the target: layers by full path, other
        /// components by name, reusing those the target has, then (withObjects) every object.
        /// </summary>
        internal static IndexMap Merge(RhinoDoc source, RhinoDoc target, bool withObjects = true)
        {
            var map = new IndexMap();
            foreach (var lt in source.Linetypes.Where(l => !l.IsDeleted))
            {
                var existing = target.Linetypes.FindName(lt.Name);
                map.Linetypes[lt.Index] = existing?.Index ?? target.Linetypes.Add(lt);
            }
            foreach (var r in source.RenderMaterials) target.RenderMaterials.Add(r);
            foreach (var m in source.Materials.Where(m => !m.IsDeleted))
            {
                var existing = target.Materials.FirstOrDefault(t => !t.IsDeleted && t.Name == m.Name && t.RenderMaterialInstanceId == m.RenderMaterialInstanceId);
                map.Materials[m.Index] = existing?.Index ?? target.Materials.Add(m);
            }
            foreach (var layer in source.Layers.Where(l => !l.IsDeleted)) MergeLayer(layer, source, target, map);
            foreach (var s in source.DimStyles.Where(s => !s.IsDeleted))
            {
                var existing = target.DimStyles.FindName(s.Name);
                var added = existing ?? target.DimStyles.FindIndex(target.DimStyles.Add(s));
                if (added != null) map.Ids[s.Id] = added.Id;
            }
            foreach (var h in source.HatchPatterns.Where(h => !h.IsDeleted))
            {
                if (target.HatchPatterns.FindName(h.Name) == null) target.HatchPatterns.Add(h);
            }
            if (!withObjects) return map;
            var definitions = source.InstanceDefinitions.Where(d => !d.IsDeleted).ToList();
            foreach (var d in definitions)
            {
                var existing = target.InstanceDefinitions.FindName(d.Name);
                if (existing != null) map.Ids[d.Id] = existing.Id;
            }
            foreach (var d in definitions.Where(d => !map.Ids.ContainsKey(d.Id))) MergeDefinition(d, source, target, map);
            foreach (var obj in source.Objects)
            {
                var added = target.Objects.AddObject(map.MapGeometry(obj.Geometry), map.MapAttributes(obj.CommittedAttributes), false, true);
                if (added != null) added.Record.IsReference = obj.IsReference;
            }
            return map;
        }

        private static int MergeLayer(Layer layer, RhinoDoc source, RhinoDoc target, IndexMap map)
        {
            if (map.Layers.TryGetValue(layer.Index, out int done)) return done;
            int index = target.Layers.FindByFullPath(layer.FullPath, -1);
            if (index < 0)
            {
                var parent = source.Layers.FindId(layer.ParentLayerId);
                var copy = new Layer { IsReference = layer.IsReference };
                copy.CopyAttributesFrom(layer);
                copy.RenderMaterialIndex = map.MapMaterial(layer.RenderMaterialIndex);
                copy.LinetypeIndex = map.MapLinetype(layer.LinetypeIndex);
                if (parent != null) copy.ParentLayerId = target.Layers.FindIndex(MergeLayer(parent, source, target, map)).Id;
                index = target.Layers.Add(copy);
            }
            map.Layers[layer.Index] = index;
            return index;
        }

        /// <summary>
        /// Adds a block definition, after the definitions that its objects insert.
        /// </summary>
        private static void MergeDefinition(InstanceDefinition definition, RhinoDoc source, RhinoDoc target, IndexMap map)
        {
            if (map.Ids.ContainsKey(definition.Id)) return;
            var objects = definition.GetObjects();
            foreach (var nested in objects.Select(o => o.Geometry).OfType<InstanceReferenceGeometry>())
            {
                var inner = source.InstanceDefinitions.FindId(nested.ParentIdefId);
                if (inner != null && inner != definition) MergeDefinition(inner, source, target, map);
            }
            int index = target.InstanceDefinitions.Add(definition.Name, definition.Description, Point3d.Origin,
                objects.Select(o => map.MapGeometry(o.Geometry)), objects.Select(o => map.MapAttributes(o.CommittedAttributes)));
            var added = target.InstanceDefinitions.FindIndex(index);
            added.SourceArchive = definition.SourceArchive;
            added.UpdateType = definition.UpdateType;
            added.LayerStyle = definition.LayerStyle;
            // Raised again, so that what listens to the table sees the link that Add does not take.
            target.RaiseInstanceDefinitionEvent(InstanceDefinitionTableEventType.Modified, added, null);
            map.Ids[definition.Id] = added.Id;
        }
    }
}
