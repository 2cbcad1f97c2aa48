// Stand-in for RhinoCommon's document tables (Rhino.DocObjects.Tables): each keeps its components
// in order, and raises the document event that selreTo listens to when it changes. Written from the
// calls that selreTo makes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Rhino.Geometry;
using Rhino.Render;

namespace Rhino.DocObjects.Tables
{
    public enum LayerTableEventType
    {
        Added,
        Deleted,
        Undeleted,
        Modified
    }

    public enum DimStyleTableEventType
    {
        Added,
        Deleted,
        Undeleted,
        Modified
    }

    public enum InstanceDefinitionTableEventType
    {
        Added,
        Deleted,
        Undeleted,
        Modified,
        Sorted
    }

    public enum MaterialTableEventType
    {
        Added
    }

    public class LayerTableEventArgs : EventArgs
    {
        internal LayerTableEventArgs(RhinoDoc document, LayerTableEventType type, Layer newState, Layer oldState)
        {
            Document = document;
            EventType = type;
            NewState = newState;
            OldState = oldState;
        }

        public RhinoDoc Document { get; }
        public LayerTableEventType EventType { get; }
        public Layer NewState { get; }
        public Layer OldState { get; }
    }

    public class DimStyleTableEventArgs : EventArgs
    {
        internal DimStyleTableEventArgs(RhinoDoc document, DimStyleTableEventType type, DimensionStyle newState, DimensionStyle oldState)
        {
            Document = document;
            EventType = type;
            NewState = newState;
            OldState = oldState;
        }

        public RhinoDoc Document { get; }
        public DimStyleTableEventType EventType { get; }
        public DimensionStyle NewState { get; }
        public DimensionStyle OldState { get; }
    }

    public class InstanceDefinitionTableEventArgs : EventArgs
    {
        internal InstanceDefinitionTableEventArgs(RhinoDoc document, InstanceDefinitionTableEventType type, InstanceDefinition newState, InstanceDefinition oldState)
        {
            Document = document;
            EventType = type;
            NewState = newState;
            OldState = oldState;
        }

        public RhinoDoc Document { get; }
        public InstanceDefinitionTableEventType EventType { get; }
        public InstanceDefinition NewState { get; }
        public InstanceDefinition OldState { get; }
    }

    public class MaterialTableEventArgs : EventArgs
    {
        internal MaterialTableEventArgs(RhinoDoc document, MaterialTableEventType type, int index)
        {
            Document = document;
            EventType = type;
            Index = index;
        }

        public RhinoDoc Document { get; }
        public MaterialTableEventType EventType { get; }
        public int Index { get; }
    }

    /// <summary>
    /// The components of one kind, in order; a component's Index is its place here. Deleted
    /// components stay in the list, marked.
    /// </summary>
    public abstract class ModelComponentTable<T> : IEnumerable<T> where T : ModelComponent
    {
        internal readonly List<T> Items = new List<T>();

        protected ModelComponentTable(RhinoDoc document)
        {
            Document = document;
        }

        public RhinoDoc Document { get; }

        public int Count => Items.Count;

        public T this[int index] => index >= 0 && index < Items.Count ? Items[index] : null;

        public T FindIndex(int index) => this[index];

        public T FindId(Guid id) => Items.FirstOrDefault(c => c.Id == id);

        public T FindName(string name) => Items.FirstOrDefault(c => !c.IsDeleted && c.Name == name);

        /// <summary>
        /// Puts the component in the table under a new index, with a new id if its id is taken.
        /// </summary>
        internal int Insert(T component)
        {
            if (component.Id == Guid.Empty || FindId(component.Id) != null) component.Id = Guid.NewGuid();
            component.Index = Items.Count;
            component.Document = Document;
            Items.Add(component);
            return component.Index;
        }

        public IEnumerator<T> GetEnumerator() => Items.ToList().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class LayerTable : ModelComponentTable<Layer>
    {
        internal LayerTable(RhinoDoc document) : base(document) { }

        public int CurrentLayerIndex { get; set; } = -1;

        /// <summary>
        /// Adds a copy of the layer; its name must be new among its siblings.
        /// </summary>
        public int Add(Layer layer)
        {
            if (string.IsNullOrEmpty(layer.Name)) return -1;
            if (Items.Any(l => !l.IsDeleted && l.ParentLayerId == layer.ParentLayerId && l.Name == layer.Name)) return -1;
            var copy = new Layer { ParentLayerId = layer.ParentLayerId, IsReference = layer.IsReference };
            copy.CopyAttributesFrom(layer);
            // A material of another document is not kept: this document holds no such material.
            if (Document.Materials[copy.RenderMaterialIndex] == null) copy.RenderMaterialIndex = -1;
            if (layer.Id != Guid.Empty && FindId(layer.Id) == null) copy.Id = layer.Id;
            int index = Insert(copy);
            if (CurrentLayerIndex < 0) CurrentLayerIndex = index;
            Document.RaiseLayerEvent(LayerTableEventType.Added, copy, null);
            return index;
        }

        public int Add(string name, Color color) => Add(new Layer { Name = name, Color = color });

        /// <summary>
        /// The index of the layer with this full path ("A::B"), or notFoundReturnValue.
        /// </summary>
        public int FindByFullPath(string layerPath, int notFoundReturnValue)
        {
            var layer = Items.FirstOrDefault(l => !l.IsDeleted && l.FullPath == layerPath);
            return layer?.Index ?? notFoundReturnValue;
        }

        /// <summary>
        /// Copies the new settings and the parent into the layer at the index.
        /// </summary>
        public bool Modify(Layer newSettings, int layerIndex, bool quiet)
        {
            var layer = FindIndex(layerIndex);
            if (layer == null) return false;
            var old = new Layer { Id = layer.Id, ParentLayerId = layer.ParentLayerId };
            old.CopyAttributesFrom(layer);
            layer.CopyAttributesFrom(newSettings);
            if (newSettings.ParentLayerId != layer.Id) layer.ParentLayerId = newSettings.ParentLayerId;
            Document.RaiseLayerEvent(LayerTableEventType.Modified, layer, old);
            return true;
        }
    }

    public class MaterialTable : ModelComponentTable<Material>
    {
        internal MaterialTable(RhinoDoc document) : base(document) { }

        public int Add(Material material)
        {
            var copy = (Material)FileIO.ModelSerializer.Clone(material);
            int index = Insert(copy);
            Document.RaiseMaterialEvent(MaterialTableEventType.Added, index);
            return index;
        }

        /// <summary>
        /// The material that shows the render material, added when there is none yet; the render
        /// material joins the document's render materials.
        /// </summary>
        internal int IndexOfRenderMaterial(RenderMaterial renderMaterial)
        {
            if (!Document.RenderMaterials.Contains(renderMaterial)) Document.RenderMaterials.Add(renderMaterial);
            var existing = Items.FirstOrDefault(m => !m.IsDeleted && m.RenderMaterialInstanceId == renderMaterial.Id);
            if (existing != null) return existing.Index;
            return Add(new Material { Name = renderMaterial.Name, DiffuseColor = renderMaterial.DiffuseColor, RenderMaterialInstanceId = renderMaterial.Id });
        }
    }

    public class LinetypeTable : ModelComponentTable<Linetype>
    {
        internal LinetypeTable(RhinoDoc document) : base(document)
        {
            Continuous = new Linetype { Name = "Continuous", Document = document };
        }

        /// <summary>
        /// The linetype that index -1 stands for.
        /// </summary>
        public Linetype Continuous { get; }

        public new Linetype FindIndex(int index) => index == -1 ? Continuous : base.FindIndex(index);

        public int Add(Linetype linetype) => Insert((Linetype)FileIO.ModelSerializer.Clone(linetype));
    }

    public class HatchPatternTable : ModelComponentTable<HatchPattern>
    {
        internal HatchPatternTable(RhinoDoc document) : base(document) { }

        /// <summary>
        /// Adds a copy of the pattern; a name that the table has gives -1.
        /// </summary>
        public int Add(HatchPattern pattern)
        {
            if (FindName(pattern.Name) != null) return -1;
            return Insert(pattern.Duplicate());
        }
    }

    public class DimStyleTable : ModelComponentTable<DimensionStyle>
    {
        internal DimStyleTable(RhinoDoc document) : base(document) { }

        public int CurrentIndex { get; set; }

        /// <summary>
        /// The current style; a document without styles gets a default one.
        /// </summary>
        public DimensionStyle Current
        {
            get
            {
                if (Count == 0) Add(new DimensionStyle { Name = "Default" });
                return FindIndex(CurrentIndex) ?? Items[0];
            }
        }

        public int Add(DimensionStyle dimstyle) => Add(dimstyle, false);

        /// <summary>
        /// Adds the style; a name that the table has gives -1.
        /// </summary>
        public int Add(DimensionStyle dimstyle, bool reference)
        {
            if (string.IsNullOrEmpty(dimstyle.Name) || FindName(dimstyle.Name) != null) return -1;
            var copy = dimstyle.Duplicate(dimstyle.Name, dimstyle.Id, dimstyle.ParentId);
            copy.IsReference = reference;
            int index = Insert(copy);
            Document.RaiseDimStyleEvent(DimStyleTableEventType.Added, copy, null);
            return index;
        }

        public bool Modify(DimensionStyle newSettings, Guid dimstyleId, bool quiet)
        {
            var style = FindId(dimstyleId);
            if (style == null) return false;
            var old = style.Duplicate(style.Name, style.Id, style.ParentId);
            string name = style.Name;
            style.CopyFrom(newSettings);
            style.Name = string.IsNullOrEmpty(newSettings.Name) ? name : newSettings.Name;
            Document.RaiseDimStyleEvent(DimStyleTableEventType.Modified, style, old);
            return true;
        }

        public bool Modify(DimensionStyle newSettings, Guid dimstyleId) => Modify(newSettings, dimstyleId, false);

        /// <summary>
        /// The name itself when it is free, else the name with the first free number appended.
        /// </summary>
        public string GetUnusedStyleName(string rootName)
        {
            if (FindName(rootName) == null) return rootName;
            for (int i = 1; ; i++)
            {
                string name = $"{rootName} {i:00}";
                if (FindName(name) == null) return name;
            }
        }
    }

    public class GroupTable : ModelComponentTable<Group>
    {
        internal GroupTable(RhinoDoc document) : base(document) { }

        /// <summary>
        /// A new group holding the objects.
        /// </summary>
        public int Add(IEnumerable<Guid> objectIds)
        {
            int index = Insert(new Group { Name = "Group " + Count.ToString("00") });
            foreach (var id in objectIds)
            {
                var obj = Document.Objects.FindId(id);
                if (obj == null) continue;
                var attributes = obj.CommittedAttributes.Duplicate();
                attributes.AddToGroup(index);
                Document.Objects.ModifyAttributes(obj, attributes, true);
            }
            return index;
        }
    }
}
