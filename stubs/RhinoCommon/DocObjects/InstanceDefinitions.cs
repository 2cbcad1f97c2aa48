// Stand-in for RhinoCommon's block definitions (Rhino.DocObjects and .Tables): a definition holds
// objects of its own; a linked one reads them from its source model file. Written from the calls
// that selreTo makes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Rhino.FileIO;
using Rhino.Geometry;

namespace Rhino.DocObjects
{
    public enum InstanceDefinitionUpdateType
    {
        Static = 0,
        Embedded = 1,
        LinkedAndEmbedded = 2,
        Linked = 3
    }

    public enum InstanceDefinitionLayerStyle
    {
        None = 0,
        Active = 1,
        Reference = 2
    }

    public class InstanceDefinition : ModelComponent
    {
        public override ModelComponentType ComponentType => ModelComponentType.InstanceDefinition;

        public string Description { get; set; } = string.Empty;

        public string SourceArchive { get; set; }

        public InstanceDefinitionUpdateType UpdateType { get; set; } = InstanceDefinitionUpdateType.Static;

        public InstanceDefinitionLayerStyle LayerStyle { get; set; } = InstanceDefinitionLayerStyle.None;

        /// <summary>
        /// The ids of the objects that make up the block.
        /// </summary>
        public List<Guid> ObjectIds { get; set; } = new List<Guid>();

        [JsonIgnore]
        public int ObjectCount => ObjectIds.Count;

        public RhinoObject[] GetObjects()
            => ObjectIds.Select(id => Document?.Objects.All.FirstOrDefault(o => o.Id == id)).Where(o => o != null).ToArray();

        public RhinoObject Object(int index) => GetObjects().ElementAtOrDefault(index);

        /// <summary>
        /// How deep the definition at otherIndex is nested in this one: 1 when this one inserts it,
        /// more when a nested block does, 0 when it does not use it.
        /// </summary>
        public int UsesDefinition(int otherIndex)
        {
            var other = Document?.InstanceDefinitions.FindIndex(otherIndex);
            if (other == null) return 0;
            foreach (var obj in GetObjects())
            {
                if (!(obj.Geometry is InstanceReferenceGeometry reference)) continue;
                if (reference.ParentIdefId == other.Id) return 1;
                var nested = Document.InstanceDefinitions.FindId(reference.ParentIdefId);
                int depth = nested == null || nested == this ? 0 : nested.UsesDefinition(otherIndex);
                if (depth > 0) return depth + 1;
            }
            return 0;
        }
    }
}

namespace Rhino.DocObjects.Tables
{
    public class InstanceDefinitionTable : ModelComponentTable<InstanceDefinition>
    {
        internal InstanceDefinitionTable(RhinoDoc document) : base(document) { }

        public InstanceDefinition Find(string instanceDefinitionName) => FindName(instanceDefinitionName);

        /// <summary>
        /// A new definition of the geometry, moved so that basePoint becomes its origin; a name that
        /// the table has gives -1.
        /// </summary>
        public int Add(string name, string description, Point3d basePoint, IEnumerable<GeometryBase> geometry, IEnumerable<ObjectAttributes> attributes)
        {
            if (string.IsNullOrEmpty(name) || FindName(name) != null) return -1;
            var definition = new InstanceDefinition { Name = name, Description = description ?? string.Empty };
            int index = Insert(definition);
            SetObjects(definition, geometry, attributes, Transform.Translation(Point3d.Origin - basePoint));
            Document.RaiseInstanceDefinitionEvent(InstanceDefinitionTableEventType.Added, definition, null);
            return index;
        }

        public int Add(string name, string description, Point3d basePoint, IEnumerable<GeometryBase> geometry)
            => Add(name, description, basePoint, geometry, null);

        internal void SetObjects(InstanceDefinition definition, IEnumerable<GeometryBase> geometry, IEnumerable<ObjectAttributes> attributes, Transform xform)
        {
            foreach (var old in definition.GetObjects()) Document.Objects.Purge(old);
            definition.ObjectIds.Clear();
            var atts = attributes?.ToList() ?? new List<ObjectAttributes>();
            int i = 0;
            foreach (var g in geometry)
            {
                var copy = g.Duplicate();
                copy.Transform(xform);
                var obj = Document.Objects.AddObject(copy, i < atts.Count ? atts[i] : null, true, false);
                definition.ObjectIds.Add(obj.Id);
                i++;
            }
        }

        /// <summary>
        /// Replaces the objects of the definition at the index.
        /// </summary>
        public bool ModifyGeometry(int idefIndex, IEnumerable<GeometryBase> newGeometry, IEnumerable<ObjectAttributes> newAttributes)
        {
            var definition = FindIndex(idefIndex);
            if (definition == null) return false;
            SetObjects(definition, newGeometry, newAttributes, Transform.Identity);
            Document.RaiseInstanceDefinitionEvent(InstanceDefinitionTableEventType.Modified, definition, null);
            return true;
        }

        /// <summary>
        /// Links the definition to a model file; a linked definition reads its objects from it.
        /// </summary>
        public bool ModifySourceArchive(int idefIndex, string sourceArchive, InstanceDefinitionUpdateType updateType, bool quiet)
        {
            var definition = FindIndex(idefIndex);
            if (definition == null) return false;
            definition.SourceArchive = sourceArchive;
            definition.UpdateType = updateType;
            if (updateType != InstanceDefinitionUpdateType.Static && updateType != InstanceDefinitionUpdateType.Embedded) ReadSource(definition);
            Document.RaiseInstanceDefinitionEvent(InstanceDefinitionTableEventType.Modified, definition, null);
            return true;
        }

        public bool ModifySourceArchive(int idefIndex, FileReference sourceArchive, InstanceDefinitionUpdateType updateType, bool quiet)
            => ModifySourceArchive(idefIndex, sourceArchive.FullPath, updateType, quiet);

        /// <summary>
        /// Reads the objects of a linked definition again from its file.
        /// </summary>
        public bool UpdateLinkedInstanceDefinition(int idefIndex, string filename, bool updateNestedLinks, bool quiet)
        {
            var definition = FindIndex(idefIndex);
            if (definition == null || !File.Exists(filename)) return false;
            definition.SourceArchive = filename;
            ReadSource(definition);
            Document.RaiseInstanceDefinitionEvent(InstanceDefinitionTableEventType.Modified, definition, null);
            return true;
        }

        private void ReadSource(InstanceDefinition definition)
        {
            if (!File.Exists(definition.SourceArchive)) return;
            var source = RhinoDoc.CreateHeadless(definition.SourceArchive);
            source.AdjustModelUnitSystem(Document.ModelUnitSystem, true);
            var objects = source.Objects.ToList();
            var map = ModelSerializer.Merge(source, Document, false);
            SetObjects(definition, objects.Select(o => o.Geometry), objects.Select(o => map.MapAttributes(o.CommittedAttributes)), Transform.Identity);
        }

        /// <summary>
        /// Makes a linked definition an embedded one, keeping its objects.
        /// </summary>
        public bool DestroySourceArchive(InstanceDefinition definition, bool quiet)
        {
            if (definition == null) return false;
            definition.SourceArchive = null;
            definition.UpdateType = InstanceDefinitionUpdateType.Static;
            return true;
        }

        public string GetUnusedInstanceDefinitionName(string root)
        {
            if (FindName(root) == null) return root;
            for (int i = 1; ; i++)
            {
                string name = $"{root} {i:00}";
                if (FindName(name) == null) return name;
            }
        }
    }
}
