using System;
using System.Collections.Generic;
using Rhino;
using Rhino.DocObjects;
using Rhino.Render;

namespace SelreTo.Types
{
    /// <summary>
    /// The cached tables of one Rhino document, filled by CopyFromReference and kept up to date by
    /// the document events.
    /// </summary>
    partial class SelreToModel
    {
        internal ModelComponentMap<Layer> LayerTable;
        internal ModelComponentMap<InstanceDefinition> InstanceDefinitionTable;
        internal ModelComponentMap<ModelComponent> MaterialTable;
        internal ModelComponentMap<DimensionStyle> DimStyleTable;
        internal ModelComponentMap<Linetype> LineTypeTable;

        /// <summary>
        /// Hatch patterns, which have no table of their own.
        /// </summary>
        internal ModelComponentMap<ModelComponent> altComponentMap;

        /// <summary>
        /// The document's objects by id, filled when the model is read with cacheGeometry.
        /// </summary>
        internal Dictionary<Guid, SelreToAttributedGeometry> cachedGeoDict;

        /// <summary>
        /// The document's render materials by id.
        /// </summary>
        internal Dictionary<Guid, RenderMaterial> RenderMaterials;

        /// <summary>
        /// The id of a render material from elsewhere to the id of its copy in this document.
        /// </summary>
        internal Dictionary<Guid, Guid> RenderMaterialMap;

        internal RhinoDoc rhinoDocument;

        /// <summary>
        /// When the model was read (UTC); a file written after it is read again.
        /// </summary>
        internal DateTime readTime;

        internal DateTime sourceFileModifiedDate;
    }
}
