// Stand-in for RhinoCommon's model components (Rhino.DocObjects): layers, materials, linetypes,
// dimension styles, hatch patterns, block definitions and groups, as plain records that the
// document's tables hold and the model file stores. Written from the calls that selreTo makes.
using System;
using System.Drawing;
using System.Linq;
using Newtonsoft.Json;
using Rhino.Render;

namespace Rhino.DocObjects
{
    public enum ModelComponentType
    {
        Unset,
        Image,
        TextureMapping,
        Material,
        LinePattern,
        Layer,
        Group,
        TextStyle,
        DimStyle,
        RenderLight,
        HatchPattern,
        InstanceDefinition,
        ModelGeometry,
        HistoryRecord,
        Mixed
    }

    /// <summary>
    /// A named, identified entry of a document table. Index is its place in the table, -1 until it
    /// is added.
    /// </summary>
    public abstract class ModelComponent
    {
        public Guid Id { get; set; } = Guid.NewGuid();

        [JsonIgnore]
        public int Index { get; internal set; } = -1;

        public string Name { get; set; } = string.Empty;

        public bool IsDeleted { get; set; }

        /// <summary>
        /// Set on components that came from a referenced (worksession) model.
        /// </summary>
        public bool IsReference { get; set; }

        [JsonIgnore]
        public abstract ModelComponentType ComponentType { get; }

        [JsonIgnore]
        public virtual bool IsValid => true;

        [JsonIgnore]
        public bool Disposed => false;

        [JsonIgnore]
        internal RhinoDoc Document { get; set; }

        /// <summary>
        /// Detaches this object from the document, which it is already in this stand-in.
        /// </summary>
        public void EnsurePrivateCopy() { }

        public void ClearId() => Id = Guid.Empty;

        public override string ToString() => Name;
    }

    public class Layer : ModelComponent
    {
        public override ModelComponentType ComponentType => ModelComponentType.Layer;

        public Color Color { get; set; } = Color.Black;

        public Color PlotColor { get; set; } = Color.Black;

        public double PlotWeight { get; set; }

        public Guid ParentLayerId { get; set; }

        public bool IsVisible { get; set; } = true;

        public bool IsLocked { get; set; }

        public int LinetypeIndex { get; set; } = -1;

        public int RenderMaterialIndex { get; set; } = -1;

        public override bool IsValid => !string.IsNullOrEmpty(Name);

        /// <summary>
        /// The names from the root to this layer, joined by "::".
        /// </summary>
        [JsonIgnore]
        public string FullPath
        {
            get
            {
                var parent = Document?.Layers.FindId(ParentLayerId);
                return parent == null || parent == this ? Name : parent.FullPath + "::" + Name;
            }
        }

        /// <summary>
        /// The layer's material; setting it adds a material to the document that refers to it.
        /// </summary>
        [JsonIgnore]
        public RenderMaterial RenderMaterial
        {
            get { return RenderMaterialIndex < 0 || Document == null ? null : Document.Materials[RenderMaterialIndex].RenderMaterial; }
            set { RenderMaterialIndex = value == null || Document == null ? -1 : Document.Materials.IndexOfRenderMaterial(value); }
        }

        public Layer[] GetChildren() => Document?.Layers.Where(l => l.ParentLayerId == Id && l != this && !l.IsDeleted).ToArray();

        /// <summary>
        /// Copies everything but the identity (id, index) and the parent.
        /// </summary>
        public void CopyAttributesFrom(Layer other)
        {
            Name = other.Name;
            Color = other.Color;
            PlotColor = other.PlotColor;
            PlotWeight = other.PlotWeight;
            IsVisible = other.IsVisible;
            IsLocked = other.IsLocked;
            LinetypeIndex = other.LinetypeIndex;
            RenderMaterialIndex = other.RenderMaterialIndex;
        }

        public static string GetLeafName(string fullPath)
        {
            if (fullPath == null) return null;
            int i = fullPath.LastIndexOf("::", StringComparison.Ordinal);
            return i < 0 ? fullPath : fullPath.Substring(i + 2);
        }

        public static string GetParentName(string fullPath)
        {
            if (fullPath == null) return null;
            int i = fullPath.LastIndexOf("::", StringComparison.Ordinal);
            return i < 0 ? string.Empty : fullPath.Substring(0, i);
        }
    }

    public class Material : ModelComponent
    {
        public override ModelComponentType ComponentType => ModelComponentType.Material;

        public Color DiffuseColor { get; set; } = Color.White;

        /// <summary>
        /// The render material this material shows, by its id.
        /// </summary>
        public Guid RenderMaterialInstanceId { get; set; }

        [JsonIgnore]
        public string DeletedName => IsDeleted ? Name : null;

        [JsonIgnore]
        public RenderMaterial RenderMaterial
        {
            get { return Document?.RenderMaterials.FirstOrDefault(r => r.Id == RenderMaterialInstanceId) ?? RenderMaterial.FromMaterial(this); }
        }
    }

    public class Linetype : ModelComponent
    {
        public override ModelComponentType ComponentType => ModelComponentType.LinePattern;
    }

    public class HatchPattern : ModelComponent
    {
        public override ModelComponentType ComponentType => ModelComponentType.HatchPattern;

        public HatchPattern Duplicate() => (HatchPattern)FileIO.ModelSerializer.Clone(this);

        /// <summary>
        /// The patterns every new document can load.
        /// </summary>
        public static class Defaults
        {
            private static HatchPattern Make(string name) => new HatchPattern { Name = name };

            public static HatchPattern Solid => Make("Solid");
            public static HatchPattern Hatch1 => Make("Hatch1");
            public static HatchPattern Hatch2 => Make("Hatch2");
            public static HatchPattern Hatch3 => Make("Hatch3");
            public static HatchPattern Dash => Make("Dash");
            public static HatchPattern Grid => Make("Grid");
            public static HatchPattern Grid60 => Make("Grid60");
            public static HatchPattern Plus => Make("Plus");
            public static HatchPattern Squares => Make("Squares");
        }
    }

    public class Group : ModelComponent
    {
        public override ModelComponentType ComponentType => ModelComponentType.Group;
    }
}
