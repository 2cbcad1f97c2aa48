/*
 * Wraps a detached copy of a Rhino Layer together with its full path and optional render material,
 * and writes it into a document on demand. FullPath is stored apart from the Layer, and setting it
 * also sets the layer name to the path's leaf. SyncToDocument first converts referenced-file
 * layers to local ones. It then reuses a layer already recorded in the document's SelreToModel,
 * overwrites a layer with the same path, or creates the layer along with any missing parents.
 * Finally it records the result in the model's LayerTable, which IsSynced and ToString check.
 */
using System;
using System.Drawing;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.DocObjects;
using Rhino.Render;

#nullable disable
namespace SelreTo.Types;

public class SelreToLayer : SelreToModelComponent<Layer>
{
    /// <summary>
    /// Explicit full path; when it is null or empty, the getter falls back to Value.FullPath.
    /// </summary>
    private string fullPath;

    private SelreToLayer referenceConversionLayer;

    public string FullPath
    {
        get => string.IsNullOrEmpty(fullPath) ? Value.FullPath : fullPath;
        set
        {
            fullPath = value;
            // Keeps Name consistent with the path: setting "Walls::Interior" sets Name to
            // "Interior".
            Name = Layer.GetLeafName(value);
        }
    }

    public string Name
    {
        get => Value.Name;
        set => Value.Name = value;
    }

    public Color Color
    {
        get => Value.Color;
        set => Value.Color = value;
    }

    public SelreToModelComponent<Linetype> Linetype;

    /// <summary>
    /// Render material taken from the source document. SyncToDocument passes it through
    /// SelreToModel.SyncRenderMaterial before assigning it.
    /// </summary>
    internal RenderMaterial renderMaterial;

    public SelreToLayer()
    {
        m_value = new Layer();
    }

    public SelreToLayer(Layer layer, RhinoDoc sourceRhinoDoc)
    {
        // Attributes are copied into a new Layer, so later edits to this wrapper's Value do not
        // touch the source document's layer.
        Layer newLayer = new Layer();
        newLayer.CopyAttributesFrom(layer);
        m_value = newLayer;
        // The path is read from the source document's layer table by the original layer's id.
        FullPath = sourceRhinoDoc.Layers.FindId(layer.Id).FullPath;
        // A negative RenderMaterialIndex means the layer has no material, which leaves
        // renderMaterial null.
        if (layer.RenderMaterialIndex > -1)
            renderMaterial = sourceRhinoDoc.Materials[layer.RenderMaterialIndex].RenderMaterial;
    }

    public SelreToLayer(SelreToLayer selreToLayer)
    {
        m_value = new Layer();
        if (selreToLayer != null && selreToLayer.m_value != null)
            m_value.CopyAttributesFrom(selreToLayer.m_value);
        FullPath = selreToLayer.FullPath;
        renderMaterial = selreToLayer.renderMaterial;
    }

    public SelreToLayer(string layerFullPath)
    {
        m_value = new Layer();
        FullPath = layerFullPath;
    }

    public SelreToLayer(string layerFullPath, Color color)
    {
        m_value = new Layer();
        FullPath = layerFullPath;
        m_value.Color = color;
    }

    internal bool IsSynced
    {
        get
        {
            // True only when the active document's SelreToModel already records this layer, and
            // false when there is no active document.
            return RhinoDoc.ActiveDoc != null && GlobalModelReference.GetOrLoadSelreToModel(RhinoDoc.ActiveDoc, false).LayerTable.Contains(this);
        }
    }

    #region Overrides

    public override bool IsValid => Value.IsValid;

    public override string TypeName => "SelreTo Layer";

    public override string TypeDescription => "SelreTo Layer";

    public override bool CastFrom(object source)
    {
        if (source == null)
            return false;
        string layerFullPath = string.Empty;
        // Any source that converts to text is taken as a full layer path.
        if (GH_Convert.ToString(source, out layerFullPath, GH_Conversion.Both))
        {
            Name = Layer.GetLeafName(layerFullPath);
            FullPath = layerFullPath;
            return true;
        }
        return false;
    }

    public override IGH_Goo Duplicate() => new SelreToLayer(this);

    public override string ToString()
    {
        // A trailing "*" marks a layer that is not yet recorded for the active document.
        return "Layer: " + FullPath + (IsSynced ? "" : "*");
    }

    internal override int SyncToDocument(RhinoDoc rhinoDoc, BakeSettings bakeSettings)
    {
        SelreToModel selreToModel = GlobalModelReference.GetOrLoadSelreToModel(rhinoDoc, false);
        SelreToLayer selreToLayer = this;
        // A referenced layer, or one whose path contains ".3dm", is replaced by a local copy. That
        // copy's path has the file name removed, and it gets a fresh Id.
        if (Value.IsReference || (!string.IsNullOrEmpty(fullPath) && fullPath.Contains(".3dm")))
        {
            if (referenceConversionLayer == null)
            {
                referenceConversionLayer = new SelreToLayer(SelreTo.Utilities.Attributes.RemoveFileNameFromLayer(FullPath));
                referenceConversionLayer.Value.CopyAttributesFrom(Value);
                referenceConversionLayer.Value.Id = Guid.NewGuid();
            }
            selreToLayer = referenceConversionLayer;
        }

        //some quick checks
        if (selreToModel.LayerTable.Contains(selreToLayer)) return selreToModel.LayerTable.GetIndex(selreToLayer);
        //duplicateMethodGH
        ResolveDuplicateNameMethod duplicateNameMethod = ResolveDuplicateNameMethod.Overwrite;

        // The current layer is the result for a nameless layer; if the document has no current
        // layer, a black "Default" layer is created.
        int currentLayer = rhinoDoc.Layers.CurrentLayerIndex;
        if (currentLayer == -1)
        {
            currentLayer = rhinoDoc.Layers.Add("Default", Color.Black);
        }

        //is fullpathname empty
        if (string.IsNullOrEmpty(selreToLayer.Name)) return currentLayer;

        //check if layer already exists
        int layerIndex = rhinoDoc.Layers.FindByFullPath(selreToLayer.FullPath, -1);
        if (layerIndex != -1)
        {
            Layer layer = rhinoDoc.Layers.FindIndex(layerIndex);
            // duplicateNameMethod is set to Overwrite just above, so a layer with the same full
            // path is updated in place.
            switch (duplicateNameMethod)
            {
                case ResolveDuplicateNameMethod.ThrowError:
                    throw new AccessViolationException("Layer name " + selreToLayer.FullPath + " already exists");

                case ResolveDuplicateNameMethod.UseExisting:
                    return layerIndex;

                case ResolveDuplicateNameMethod.Overwrite:
                    // The existing layer's parent is kept in both branches of this expression, so
                    // overwriting never moves the layer within the hierarchy.
                    selreToLayer.Value.ParentLayerId = !layer.ParentLayerId.Equals(Guid.Empty)
                        ? layer.ParentLayerId
                        : Guid.Empty;
                    // Attributes are written over the document layer first, and then the synced
                    // render material is assigned to that same index.
                    rhinoDoc.Layers.Modify(selreToLayer.Value, layerIndex, true);
                    rhinoDoc.Layers.FindIndex(layerIndex).RenderMaterial =
                        selreToModel.SyncRenderMaterial(renderMaterial, bakeSettings);
                    selreToModel.LayerTable.AddOrUpdate(layer, this, true);
                    return layerIndex;

                case ResolveDuplicateNameMethod.AddSuffix:
                    throw new NotImplementedException("Adding suffixes to Layers is not implemented yet.");
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        //get parent name
        string parentName = Layer.GetParentName(selreToLayer.FullPath);
        // A top-level path adds the layer by its leaf name and color, then copies the remaining
        // attributes onto the newly added document layer.
        if (string.IsNullOrEmpty(parentName))
        {
            Value.ParentLayerId = Guid.Empty;
            layerIndex = rhinoDoc.Layers.Add(Layer.GetLeafName(selreToLayer.FullPath), selreToLayer.Value.Color);
            if (layerIndex == -1)
            {
                throw SelreToException.CouldNotCreateLayer(Value);
            }
            rhinoDoc.Layers.FindIndex(layerIndex).CopyAttributesFrom(selreToLayer.Value);
            if (renderMaterial != null)
            {
                RenderMaterial mat = selreToModel.SyncRenderMaterial(renderMaterial, bakeSettings);
                rhinoDoc.Layers.FindIndex(layerIndex).RenderMaterial = mat;
            }
        }
        else
        {
            // Missing ancestors are created recursively. Syncing "A::B::C" into an empty document
            // syncs "A::B", which syncs "A"; then B is added under A, and C is added under B.
            int parentLayerIndex = rhinoDoc.Layers.FindByFullPath(parentName, -1);
            if (parentLayerIndex == -1)
                parentLayerIndex = new SelreToLayer(parentName).SyncToDocument(rhinoDoc, bakeSettings);
            selreToLayer.Value.ParentLayerId = rhinoDoc.Layers.FindIndex(parentLayerIndex).Id;
            layerIndex = rhinoDoc.Layers.Add(selreToLayer.Value);
            if (renderMaterial != null)
                rhinoDoc.Layers.FindIndex(layerIndex).RenderMaterial = selreToModel.SyncRenderMaterial(renderMaterial, bakeSettings);
        }

        // The document layer is recorded against the layer that was actually added, which for a
        // referenced layer is the local copy.
        selreToModel.LayerTable.AddOrUpdate(rhinoDoc.Layers.FindIndex(layerIndex), selreToLayer, true);
        return layerIndex;
    }

    #endregion
}
