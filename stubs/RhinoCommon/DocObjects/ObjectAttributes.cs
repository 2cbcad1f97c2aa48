// Stand-in for RhinoCommon's object attributes (Rhino.DocObjects): name, layer, colour, material,
// linetype and plot settings, and user strings. Written from the calls that selreTo makes.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Drawing;
using Newtonsoft.Json;
using Rhino.Render;

namespace Rhino.DocObjects
{
    public enum ObjectColorSource
    {
        ColorFromLayer = 0,
        ColorFromObject = 1,
        ColorFromMaterial = 2,
        ColorFromParent = 3
    }

    public enum ObjectMaterialSource
    {
        MaterialFromLayer = 0,
        MaterialFromObject = 1,
        MaterialFromParent = 3
    }

    public enum ObjectPlotColorSource
    {
        PlotColorFromLayer = 0,
        PlotColorFromObject = 1,
        PlotColorFromDisplay = 2,
        PlotColorFromParent = 3
    }

    public enum ObjectPlotWeightSource
    {
        PlotWeightFromLayer = 0,
        PlotWeightFromObject = 1,
        PlotWeightFromParent = 3
    }

    public enum ObjectLinetypeSource
    {
        LinetypeFromLayer = 0,
        LinetypeFromObject = 1,
        LinetypeFromParent = 3
    }

    public enum ObjectMode
    {
        Normal,
        Hidden,
        Locked,
        InstanceDefinitionObject
    }

    /// <summary>
    /// The attributes of a document object.
    /// </summary>
    public class ObjectAttributes
    {
        [JsonProperty]
        private Dictionary<string, string> _userStrings = new Dictionary<string, string>();

        public Guid ObjectId { get; set; }

        public string Name { get; set; } = string.Empty;

        public int LayerIndex { get; set; }

        public ObjectColorSource ColorSource { get; set; } = ObjectColorSource.ColorFromLayer;

        public Color ObjectColor { get; set; } = Color.Black;

        public ObjectMaterialSource MaterialSource { get; set; } = ObjectMaterialSource.MaterialFromLayer;

        public int MaterialIndex { get; set; } = -1;

        public ObjectLinetypeSource LinetypeSource { get; set; } = ObjectLinetypeSource.LinetypeFromLayer;

        public int LinetypeIndex { get; set; } = -1;

        public ObjectPlotColorSource PlotColorSource { get; set; } = ObjectPlotColorSource.PlotColorFromLayer;

        public Color PlotColor { get; set; } = Color.Black;

        public ObjectPlotWeightSource PlotWeightSource { get; set; } = ObjectPlotWeightSource.PlotWeightFromLayer;

        public double PlotWeight { get; set; }

        public bool Visible { get; set; } = true;

        public ObjectMode Mode { get; set; } = ObjectMode.Normal;

        [JsonProperty]
        private List<int> _groups = new List<int>();

        [JsonIgnore]
        internal RhinoDoc Document { get; set; }

        public int GroupCount => _groups.Count;

        public void AddToGroup(int groupIndex)
        {
            if (!_groups.Contains(groupIndex)) _groups.Add(groupIndex);
        }

        /// <summary>
        /// The stub always returns an array, empty when the object is in no group, whereas
        /// RhinoCommon may return null in place of an empty array, so callers written against the
        /// library should still check for null.
        /// </summary>
        public int[] GetGroupList() => _groups.ToArray();

        /// <summary>
        /// The object's material: setting it adds a material to the document that refers to it and
        /// takes the material from the object.
        /// </summary>
        [JsonIgnore]
        public RenderMaterial RenderMaterial
        {
            get { return MaterialIndex < 0 || Document == null ? null : Document.Materials[MaterialIndex].RenderMaterial; }
            set
            {
                var doc = Document ?? RhinoDoc.ActiveDoc;
                MaterialIndex = value == null || doc == null ? -1 : doc.Materials.IndexOfRenderMaterial(value);
                if (MaterialIndex >= 0) MaterialSource = ObjectMaterialSource.MaterialFromObject;
            }
        }

        public ObjectAttributes Duplicate()
        {
            var copy = (ObjectAttributes)MemberwiseClone();
            copy._userStrings = new Dictionary<string, string>(_userStrings);
            copy._groups = new List<int>(_groups);
            return copy;
        }

        /// <summary>
        /// A null value removes the key; an empty one is kept.
        /// </summary>
        public bool SetUserString(string key, string value)
        {
            if (string.IsNullOrEmpty(key)) return false;
            if (value == null) _userStrings.Remove(key);
            else _userStrings[key] = value;
            return true;
        }

        public string GetUserString(string key) => key != null && _userStrings.TryGetValue(key, out var v) ? v : null;

        public NameValueCollection GetUserStrings()
        {
            var result = new NameValueCollection();
            foreach (var pair in _userStrings) result.Add(pair.Key, pair.Value);
            return result;
        }

        public bool DeleteUserString(string key) => key != null && _userStrings.Remove(key);

        /// <summary>
        /// The colour the object shows: its own, its layer's or its material's.
        /// </summary>
        public Color DrawColor(RhinoDoc document)
        {
            switch (ColorSource)
            {
                case ObjectColorSource.ColorFromObject:
                    return ObjectColor;
                case ObjectColorSource.ColorFromMaterial when MaterialIndex >= 0 && MaterialIndex < document.Materials.Count:
                    return document.Materials[MaterialIndex].DiffuseColor;
                default:
                    var layer = document.Layers.FindIndex(LayerIndex);
                    return layer?.Color ?? Color.Black;
            }
        }
    }
}
