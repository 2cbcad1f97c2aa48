/*
 * Builds a model snapshot of a Rhino document as Grasshopper goo and keeps it in step with later
 * document changes. CopyFromReference fills one ModelComponentMap per table (layers, materials,
 * line types, dimension styles, block definitions, and hatch patterns in altComponentMap), and can
 * also wrap every object's geometry into cachedGeoDict. UpdateAfterAddingWorksession later adds
 * only components the maps do not know yet, while the On...Event handlers apply added, modified
 * and deleted table entries one at a time. Render materials are held separately: RenderMaterials
 * is keyed by id, and RenderMaterialMap redirects a source id to the id of a copy added to
 * rhinoDocument. SyncRenderMaterial and GetRenderMaterial read both dictionaries, so they depend
 * on CopyFromReference having created them first.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SelreTo.Types.Blocks;
using Grasshopper.Kernel.Types;
using GH_IO;
using GH_IO.Serialization;
using Rhino;
using Rhino.DocObjects;
using Rhino.DocObjects.Tables;
using Rhino.FileIO;
using Rhino.Geometry;
using Rhino.Render;

namespace SelreTo.Types
{
    partial class SelreToModel : IGH_Goo, GH_ISerializable
    {
        /// <summary>
        /// True once at least one object's geometry has been wrapped into cachedGeoDict, which only
        /// happens when CopyFromReference runs with cacheGeometry set.
        /// </summary>
        public bool isCached
        {
            get
            {
                return cachedGeoDict.Keys.Count>0;
            }
        }

        /// <summary>
        /// Runs the empty constructor first and then takes the document and the layer and material
        /// tables from the source by reference. The two models then share those ModelComponentMap
        /// instances, so a change made through one is seen by the other.
        /// </summary>
        public SelreToModel(SelreToModel selreToModel) : this()
        {
            this.rhinoDocument = selreToModel.rhinoDocument;
            this.LayerTable = selreToModel.LayerTable;
            this.MaterialTable = selreToModel.MaterialTable;
        }

        /// <summary>
        /// Creates empty maps for every component table and the geometry cache. RenderMaterials and
        /// RenderMaterialMap are not created here, so the render material methods need
        /// CopyFromReference to have run first.
        /// </summary>
        public SelreToModel()
        {
            InstanceDefinitionTable = new ModelComponentMap<InstanceDefinition>();
            LayerTable = new ModelComponentMap<Layer>();
            MaterialTable = new ModelComponentMap<ModelComponent>();
            DimStyleTable = new ModelComponentMap<DimensionStyle>();
            LineTypeTable = new ModelComponentMap<Linetype>();
            altComponentMap = new ModelComponentMap<ModelComponent>();
            cachedGeoDict = new Dictionary<Guid, SelreToAttributedGeometry>();
        }

        /// <summary>
        /// Records the document and its last edit time, then reads every table through
        /// CopyFromReference. CopyFromReference sets the same three fields again.
        /// </summary>
        public SelreToModel(RhinoDoc rhinoDoc, bool cacheGeometry) : this()
        {
            this.rhinoDocument = rhinoDoc;
            this.readTime = DateTime.UtcNow;
            this.sourceFileModifiedDate = rhinoDoc.DateLastEdited;
            CopyFromReference(rhinoDoc, cacheGeometry);
        }

        public bool IsValid
        {
            get
            {
                return this != null;
            }
        }

        public string IsValidWhyNot
        {
            get
            {
                if (!IsValid)
                    return "This " + TypeName + " is not valid, but I don't know why.";
                else
                    return string.Empty;
            }
        }

        public string TypeName
        {
            get { return "SelreTo Model Reference"; }
        }

        public string TypeDescription
        {
            get { return "SelreTo Model Reference"; }
        }

        /// <summary>
        /// Accepts only an existing SelreToModel. Nothing is copied from source into this instance.
        /// </summary>
        public bool CastFrom(object source)
        {
            if (source != null)
            {
                if (source is SelreToModel)
                    return true;
                else
                    return false;
            }
            else
                return false;
        }

        public bool CastTo<T>(out T target)
        {
            // Only succeeds when T can hold an SelreToModel, which is then this model.
            if (typeof(SelreToModel).IsAssignableFrom(typeof(T)))
            {
                target = (T)(object)this;
                return true;
            }
            else
            {
                target = default(T);
                return false;
            }
        }

        public IGH_Goo Duplicate()
        {
            // Goes through the copy constructor, so the duplicate shares this model's document and
            // its layer and material maps.
            return new SelreToModel(this);
        }

        public IGH_GooProxy EmitProxy()
        {
            return null;
        }

        public bool Read(GH_IReader reader)
        {
            return true;
        }

        public object ScriptVariable()
        {
            return this;
        }

        public bool Write(GH_IWriter writer)
        {
            return true;
        }

        /// <summary>
        /// Replaces the layer, material, block definition and dimension style maps and both render
        /// material dictionaries with new empty ones, then fills them from rhinoDoc. LineTypeTable
        /// and altComponentMap are not replaced, so on a repeated call their entries stay and
        /// matching Ids are overwritten by AddOrUpdate. Any failure outside the per-block try
        /// blocks is rethrown as one Exception with a selreTo message prefix and the original as
        /// its inner exception.
        /// </summary>
        internal void CopyFromReference(RhinoDoc rhinoDoc, bool cacheGeometry = false)
        {
            try
            {
                rhinoDocument = rhinoDoc;
                readTime = DateTime.UtcNow;
                sourceFileModifiedDate = rhinoDoc.DateLastEdited;
                LayerTable = new ModelComponentMap<Layer>();
                MaterialTable = new ModelComponentMap<ModelComponent>();
                InstanceDefinitionTable = new ModelComponentMap<InstanceDefinition>();
                DimStyleTable = new ModelComponentMap<DimensionStyle>();
                RenderMaterials = new Dictionary<Guid, RenderMaterial>();
                RenderMaterialMap = new Dictionary<Guid, Guid>();
                // Render materials are indexed before the materials loop runs, because that loop
                // uses RenderMaterials to decide whether a material needs a derived render
                // material.
                foreach (var renderMaterial in rhinoDoc.RenderMaterials)
                {
                    RenderMaterials.Add(renderMaterial.Id, renderMaterial);
                }

                foreach (var material in rhinoDoc.Materials)
                {
                    // Materials count as live when DeletedName is null. The other tables test
                    // IsDeleted instead.
                    if (material.DeletedName == null)
                    {
                        // A render material is derived only when the material's
                        // RenderMaterialInstanceId is neither a document render material nor a key
                        // already redirected in RenderMaterialMap.
                        if (!RenderMaterialMap.ContainsKey(material.RenderMaterialInstanceId)
                            && !RenderMaterials.ContainsKey(material.RenderMaterialInstanceId))
                            DeriveRenderMaterial(material);

                        material.EnsurePrivateCopy();
                        MaterialTable.AddOrUpdate(material,
                            new SelreToModelComponent<ModelComponent>(material), true);
                        // Components that come from a reference (worksession) file have their
                        // stored index set to -1, which GetIndex also returns for components it
                        // does not know.
                        if (material.IsReference)
                            MaterialTable.ResetIndex(material);
                    }
                }

                foreach (var linetype in rhinoDoc.Linetypes)
                {
                    if (!linetype.IsDeleted)
                    {
                        linetype.EnsurePrivateCopy();
                        LineTypeTable.AddOrUpdate(linetype,
                            new SelreToModelComponent<Linetype>(linetype), true);
                    }
                }

                foreach (var dimStyle in rhinoDoc.DimStyles)
                {
                    if (!dimStyle.IsDeleted)
                    {
                        dimStyle.EnsurePrivateCopy();
                        DimStyleTable.AddOrUpdate(dimStyle,
                            new SelreToModelComponent<DimensionStyle>(dimStyle), true);
                    }
                }

                foreach (var layer in rhinoDoc.Layers)
                {
                    if (!layer.IsDeleted)
                    {
                        layer.EnsurePrivateCopy();
                        LayerTable.AddOrUpdate(layer,
                            new SelreToLayer(layer, rhinoDoc), true);
                    }
                }

                foreach (var instanceDefinition in rhinoDoc.InstanceDefinitions)
                {
                    if (!instanceDefinition.IsDeleted)
                    {
                        // A block definition that fails to wrap is logged to the Rhino command
                        // line and skipped, so the rest of the table is still read.
                        try
                        {
                            InstanceDefinitionTable.AddOrUpdate(instanceDefinition,
                                new SelreToInstanceDefinition(instanceDefinition, rhinoDoc), true
                            );
                        }
                        catch (Exception err)
                        {
                            RhinoApp.WriteLine($"selreTo: Failed to cache block definition '{instanceDefinition.Name}' - {err.Message}");
                        }
                    }
                }

                // Load geometry for all block definitions after all of them are cached
                foreach (SelreToInstanceDefinition blockDef in InstanceDefinitionTable.SelreToModelComponents)
                {
                    // A geometry load failure is logged and leaves that definition in
                    // InstanceDefinitionTable without its geometry, then the loop moves on to the
                    // next one.
                    try
                    {
                        blockDef.LoadGeometry(rhinoDoc);
                    }
                    catch (Exception err)
                    {
                        RhinoApp.WriteLine($"selreTo: Failed to load geometry for block '{blockDef.Name}' - {err.Message}");
                    }
                }

                foreach (var hatchPattern in rhinoDoc.HatchPatterns)
                {
                    if (!hatchPattern.IsDeleted)
                    {
                        altComponentMap.AddOrUpdate(hatchPattern,
                            new SelreToModelComponent<ModelComponent>(hatchPattern), true);
                        if (hatchPattern.IsReference)
                            altComponentMap.ResetIndex(hatchPattern);
                    }
                }

                if (cacheGeometry)
                {
                    // Lists every object, including reference, hidden and locked ones, whether or
                    // not it is selected, and leaves out lights and grips.
                    var objectEnumSettings = new ObjectEnumeratorSettings
                    {
                        SelectedObjectsFilter = false,
                        ActiveObjects = true,
                        ReferenceObjects = true,
                        HiddenObjects = true,
                        LockedObjects = true,
                        IncludeLights = false,
                        IncludeGrips = false
                    };
                    // cachedGeoDict is not cleared before this loop, and Dictionary.Add throws on
                    // an Id that is already present.
                    foreach (var rhinoObject in rhinoDoc.Objects.GetObjectList(objectEnumSettings).ToArray())
                    {
                        var eleFGeo = new SelreToAttributedGeometry(rhinoObject.Id, rhinoDoc);
                        cachedGeoDict.Add(rhinoObject.Id, eleFGeo);
                    }
                }
            }
            catch (Exception err)
            {
                throw new Exception("selreTo Could not reference the file or objects. Error message: " +
                                    err.Message, err);
            }
        }

        /// <summary>
        /// Used after a worksession file has been attached. Each table is scanned again, but only
        /// components that GetMatch cannot find are wrapped, so existing wrappers and their stored
        /// indexes stay as they are. It relies on the render material dictionaries and maps that
        /// CopyFromReference created; without them the first loop fails and the error is rethrown
        /// with the selreTo message.
        /// </summary>
        internal void UpdateAfterAddingWorksession(RhinoDoc rhinoDoc)
        {
            try
            {
                this.rhinoDocument = rhinoDoc;
                this.readTime = DateTime.UtcNow;
                this.sourceFileModifiedDate = rhinoDoc.DateLastEdited;

                // Only ids not yet present are added. Render materials that are already known keep
                // their stored instance.
                foreach (var renderMaterial in rhinoDoc.RenderMaterials)
                {
                    if (!RenderMaterials.ContainsKey(renderMaterial.Id))
                    {
                        RenderMaterials.Add(renderMaterial.Id, renderMaterial);
                    }
                }

                foreach (var material in rhinoDoc.Materials)
                {
                    if (material.DeletedName == null && MaterialTable.GetMatch(material) == null)
                    {
                        if (!RenderMaterialMap.ContainsKey(material.RenderMaterialInstanceId)
                            && !RenderMaterials.ContainsKey(material.RenderMaterialInstanceId))
                            DeriveRenderMaterial(material);

                        material.EnsurePrivateCopy();
                        MaterialTable.AddOrUpdate(material,
                            new SelreToModelComponent<ModelComponent>(material), true);
                        if (material.IsReference)
                            MaterialTable.ResetIndex(material);

                    }
                }

                foreach (var linetype in rhinoDoc.Linetypes)
                {
                    if (!linetype.IsDeleted && LineTypeTable.GetMatch(linetype) == null)
                    {
                        linetype.EnsurePrivateCopy();
                        LineTypeTable.AddOrUpdate(linetype,
                            new SelreToModelComponent<Linetype>(linetype), true);
                    }
                }

                foreach (var dimStyle in rhinoDoc.DimStyles)
                {
                    if (!dimStyle.IsDeleted && DimStyleTable.GetMatch(dimStyle) == null)
                    {
                        dimStyle.EnsurePrivateCopy();
                        DimStyleTable.AddOrUpdate(dimStyle,
                            new SelreToModelComponent<DimensionStyle>(dimStyle), true);
                    }
                }

                foreach (var layer in rhinoDoc.Layers)
                {
                    if (!layer.IsDeleted && LayerTable.GetMatch(layer) == null)
                    {
                        layer.EnsurePrivateCopy();
                        LayerTable.AddOrUpdate(layer,
                            new SelreToLayer(layer, rhinoDoc), true);
                    }
                }

                foreach (var instanceDefinition in rhinoDoc.InstanceDefinitions)
                {
                    if (!instanceDefinition.IsDeleted && InstanceDefinitionTable.GetMatch(instanceDefinition) == null)
                    {
                        try
                        {
                            InstanceDefinitionTable.AddOrUpdate(instanceDefinition,
                                new SelreToInstanceDefinition(instanceDefinition, rhinoDoc), true
                            );
                        }
                        catch (Exception err)
                        {
                            RhinoApp.WriteLine($"selreTo: Failed to cache block definition '{instanceDefinition.Name}' - {err.Message}");
                        }
                    }
                }

                // Load geometry for all block definitions after all of them are cached
                foreach (SelreToInstanceDefinition blockDef in InstanceDefinitionTable.SelreToModelComponents)
                {
                    try
                    {
                        blockDef.LoadGeometry(rhinoDoc);
                    }
                    catch (Exception err)
                    {
                        RhinoApp.WriteLine($"selreTo: Failed to load geometry for block '{blockDef.Name}' - {err.Message}");
                    }
                }

                foreach (var hatchPattern in rhinoDoc.HatchPatterns)
                {
                    if (!hatchPattern.IsDeleted && altComponentMap.GetMatch(hatchPattern) == null)
                    {
                        altComponentMap.AddOrUpdate(hatchPattern,
                            new SelreToModelComponent<ModelComponent>(hatchPattern), true);
                        if (hatchPattern.IsReference)
                            altComponentMap.ResetIndex(hatchPattern);
                    }
                }
            }
            catch (Exception err)
            {
                throw new Exception("selreTo Could not reference the file or objects. Error message: " +
                                    err.Message, err);
            }
        }

        /// <summary>
        /// Purges every object from rhinoDocument. The object list is copied first so that purging
        /// does not change the collection being enumerated.
        /// </summary>
        internal void PurgeReferenceDoc()
        {
            foreach (var rhinoObject in rhinoDocument.Objects.ToList())
            {
                rhinoDocument.Objects.Purge(rhinoObject);
            }
        }

        /// <summary>
        /// Keeps LayerTable in step with layer table events. Added, undeleted and modified layers
        /// are wrapped again together with all of their descendants, and reference layers get index
        /// -1. For a delete, NewState is passed to Remove; if it is null, Remove instead purges
        /// every entry whose layer is null or disposed.
        /// </summary>
        internal void OnLayerEvent(object sender, LayerTableEventArgs e)
        {
            switch (e.EventType)
            {
                case LayerTableEventType.Added:
                case LayerTableEventType.Undeleted:
                case LayerTableEventType.Modified:
                    {
                        LayerTable.AddOrUpdate(e.NewState,
                            new SelreToLayer(e.NewState, e.Document), true);
                        // Layer child info would not be updated automatically
                        UpdateChildren(e.NewState, e.Document);
                        if (e.NewState.IsReference)
                            LayerTable.ResetIndex(e.NewState);
                    }
                    break;
                case LayerTableEventType.Deleted:
                    {
                        LayerTable.Remove(e.NewState);
                    }
                    break;
            }
        }

        /// <summary>
        /// Goes depth first through the layer tree, wrapping each child and then its own children.
        /// It stops at a layer with no children, whether GetChildren returns null or an empty
        /// array.
        /// </summary>
        internal void UpdateChildren(Layer layer, RhinoDoc document)
        {
            var children = layer.GetChildren();
            if (children == null || children.Length == 0)
                return;

            foreach (var child in children)
            {
                LayerTable.AddOrUpdate(child,
                    new SelreToLayer(child, document), true);
                UpdateChildren(child, document);
            }
        }
        internal void OnMaterialEvent(object sender, MaterialTableEventArgs e)
        {
        }

        /// <summary>
        /// Any render material in the event is recorded if its id is new, whatever the reason. A
        /// Deleted event then removes it again, so after a delete the id is absent even if it was
        /// unknown before.
        /// </summary>
        internal void OnRenderMaterialEvent(object sender, RenderContentEventArgs e)
        {
            var renderMaterial = e.Content as RenderMaterial;
            if (renderMaterial != null)
            {
                if (!RenderMaterials.ContainsKey(renderMaterial.Id))
                {
                    RenderMaterials.Add(renderMaterial.Id, renderMaterial);
                }

                if (e.Reason.Equals(RenderContentChangeReason.Deleted))
                {
                    RenderMaterials.Remove(renderMaterial.Id);
                }
            }
        }

        /// <summary>
        /// Adds a copy of renderMaterial to rhinoDocument and assumes the copy is the last entry of
        /// the document's render material list. Afterwards the source id points to the copy's id in
        /// RenderMaterialMap, and the copy is stored under its own id in RenderMaterials.
        /// </summary>
        private RenderMaterial AddRenderMaterial(RenderMaterial renderMaterial)
        {
            var renderMaterialCopy = (RenderMaterial) renderMaterial.MakeCopy();
            rhinoDocument.RenderMaterials.Add(renderMaterialCopy);
            var index = rhinoDocument.RenderMaterials.Count - 1;
            var newMaterial = rhinoDocument.RenderMaterials[index];
            RenderMaterialMap[renderMaterial.Id] = newMaterial.Id;
            RenderMaterials[newMaterial.Id] = newMaterial;
            return newMaterial;
        }
        /// <summary>
        /// Returns early when material.Id is already a key in either dictionary. Otherwise it
        /// copies the material's render material into rhinoDocument and maps
        /// material.RenderMaterialInstanceId to the new copy's id, so GetRenderMaterial can resolve
        /// that instance id later.
        /// </summary>
        private void DeriveRenderMaterial(Material material)
        {
            if (RenderMaterials.ContainsKey(material.Id))
            {
                return;
            }
            if (RenderMaterialMap.ContainsKey(material.Id))
            {
                return;
            }

            var renderMaterialCopy = (RenderMaterial)material.RenderMaterial.MakeCopy();
                
            rhinoDocument.RenderMaterials.Add(renderMaterialCopy);
            var index = rhinoDocument.RenderMaterials.Count - 1;
            var newMaterial = rhinoDocument.RenderMaterials[index];
            RenderMaterialMap[material.RenderMaterialInstanceId] = newMaterial.Id;
            RenderMaterials[newMaterial.Id] = newMaterial;
        }

        /// <summary>
        /// Returns the document render material to use for renderMaterial, adding one when needed.
        /// A known id, or an id that RenderMaterialMap redirects, is returned straight away. After
        /// that, a render material with the same name is handled according to
        /// bakeSettings.DuplicateMaterial, which defaults to the Safest preset when no settings are
        /// given; if no name matches, a copy is added.
        /// </summary>
        internal RenderMaterial SyncRenderMaterial(RenderMaterial renderMaterial, BakeSettings bakeSettings = null)
        {
            if (bakeSettings == null)
            {
                bakeSettings = new BakeSettings(BakeSettingPresets.Safest);
            }
            if (renderMaterial == null)
                return null;

            var existing = GetRenderMaterial(renderMaterial.Id);
            if (existing != null)
                return existing;

            // Names are compared with ==, which is exact and case-sensitive, and the first match
            // found wins.
            var match = RenderMaterials.Values.FirstOrDefault(mat => mat.Name == renderMaterial.Name);

            if (match == null)
            {
                return AddRenderMaterial(renderMaterial);
            }

            switch (bakeSettings.DuplicateMaterial)
            {
                case ResolveDuplicateNameMethod.ThrowError:
                    throw new DuplicateNameException($"Render Material \"{renderMaterial.Name}\" already exists in the document.");
                case ResolveDuplicateNameMethod.Overwrite:
                    // The existing material takes the incoming content and is stored under the
                    // incoming id too, so a later GetRenderMaterial with that id returns it
                    // without searching by name again.
                    match.Replace(renderMaterial);
                    RenderMaterials[renderMaterial.Id] = match;
                    return match;
                case ResolveDuplicateNameMethod.UseExisting:
                    RenderMaterials[renderMaterial.Id] = match;
                    return match;
                // Tries numbered names starting at 1. For example, with "Wood" and "Wood (1)" both
                // present, "Wood (1)" is taken, i becomes 2, and "Wood (2)" is free, so the loop
                // ends there. The name is written onto the caller's renderMaterial before the copy
                // is made.
                case ResolveDuplicateNameMethod.AddSuffix:
                    var i = 1;
                    var notFound = false;
                    var newName = renderMaterial.Name;
                    while (!notFound)
                    {
                        newName = $"{renderMaterial.Name} ({i})";
                        notFound = true;
                        if (RenderMaterials.Values.Any(mat => mat.Name == newName))
                        {
                            notFound = false;
                        }

                        i++;
                    }
                    renderMaterial.Name = newName;
                    return AddRenderMaterial(renderMaterial);
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Looks up the id directly first and then through RenderMaterialMap. For example, if a
        /// material's render instance A was copied to B, both GetRenderMaterial(A) and
        /// GetRenderMaterial(B) return the material stored under B. Unknown ids give null.
        /// </summary>
        internal RenderMaterial GetRenderMaterial(Guid renderMaterialId)
        {
            if (RenderMaterials.ContainsKey(renderMaterialId))
                return RenderMaterials[renderMaterialId];

            if (RenderMaterialMap.ContainsKey(renderMaterialId))
                return RenderMaterials[RenderMaterialMap[renderMaterialId]];

            return null;
        }

        /// <summary>
        /// Same handling as for layers, except that children are not walked and reference styles
        /// keep their real index.
        /// </summary>
        internal void OnDimStyleTableEvent(object sender, DimStyleTableEventArgs e)
        {
            switch (e.EventType)
            {
                case DimStyleTableEventType.Added:
                case DimStyleTableEventType.Undeleted:
                case DimStyleTableEventType.Modified:
                    {
                        DimStyleTable.AddOrUpdate(e.NewState,
                            new SelreToModelComponent<DimensionStyle>(e.NewState), true);
                    }
                    break;
                case DimStyleTableEventType.Deleted:
                    {
                        DimStyleTable.Remove(e.NewState);
                    }
                    break;
            }
        }

        /// <summary>
        /// Wraps and caches the new state before loading its geometry. If LoadGeometry throws, the
        /// wrapper stays in the table without geometry, and only a log line shows the failure.
        /// Geometry is loaded from rhinoDocument, not from e.Document.
        /// </summary>
        internal void OnInstanceDefinitionEvent(object sender, InstanceDefinitionTableEventArgs e)
        {
            switch (e.EventType)
            {
                case InstanceDefinitionTableEventType.Added:
                case InstanceDefinitionTableEventType.Undeleted:
                case InstanceDefinitionTableEventType.Modified:
                    {
                        // Create and cache the SelreToInstanceDefinition
                        try
                        {
                            var selreToInstanceDefinition = new SelreToInstanceDefinition(e.NewState, e.Document);
                            InstanceDefinitionTable.AddOrUpdate(e.NewState, selreToInstanceDefinition, true);
                            // Load geometry after caching
                            selreToInstanceDefinition.LoadGeometry(rhinoDocument);
                        }
                        catch (Exception err)
                        {
                            RhinoApp.WriteLine($"selreTo: Failed to process block definition '{e.NewState.Name}' - {err.Message}");
                        }
                    }
                    break;
                case InstanceDefinitionTableEventType.Deleted:
                    {
                        InstanceDefinitionTable.Remove(e.NewState);
                    }
                    break;
                // Sorting does not change the table. Any event type not listed here throws.
                case InstanceDefinitionTableEventType.Sorted:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Mapping of various model component types to their selreTo wrapped types
        /// </summary>
        internal class ModelComponentMap<T> where T : ModelComponent
        {
            /// <summary>
            /// The four dictionaries have to be changed together. docToSelreTo and guidMap are
            /// keyed by component Id, while selreToToDoc and indexMap are keyed by the wrapper
            /// object.
            /// </summary>
            public ModelComponentMap()
            {
                docToSelreTo = new Dictionary<Guid, SelreToModelComponent<T>>();
                selreToToDoc = new Dictionary<SelreToModelComponent<T>, T>();
                indexMap = new Dictionary<SelreToModelComponent<T>, int>();
                guidMap = new Dictionary<Guid, T>();
            }

            /// <summary>
            /// Gets all caches SelreTo model components of type T
            /// </summary>
            public List<SelreToModelComponent<T>> SelreToModelComponents
            {
                get
                {
                    // Builds a new list on every call, so callers get a snapshot that later map
                    // changes do not affect.
                    return selreToToDoc.Keys.ToList();
                }
            }

            /// <summary>
            /// Gets names of all rhino model components of type T
            /// </summary>
            public List<string> GetNames(ModelComponentType componentType)
            {
                // Filters by componentType because a map typed as ModelComponent can hold more
                // than one kind. For example, altComponentMap with the hatch pattern type returns
                // only hatch pattern names.
                return guidMap.Values
                    .Where(component => component.ComponentType == componentType)
                    .Select(component => component.Name)
                    .ToList();
            }

            internal T FindByName(string Name)
            {
                // Exact, case-sensitive match that skips unnamed components. If two components
                // share a name, whichever one the dictionary enumerates first is returned.
                return guidMap.Values.FirstOrDefault(component => component.Name != null && component.Name.Equals(Name));
            }

            internal void ResetIndex(SelreToModelComponent<T> selreToModelComponent)
            {
                indexMap[selreToModelComponent] = -1;
            }

            /// <summary>
            /// The component must already be in the map. For an unknown one, GetMatch returns null,
            /// and a null dictionary key throws ArgumentNullException.
            /// </summary>
            internal void ResetIndex(T modelComponent)
            {
                indexMap[GetMatch(modelComponent)] = -1;
            }

            /// <summary>
            /// Returns the component's index in the document. A new Id fills all four dictionaries.
            /// An Id that is already known gets the new wrapper and the current index, and its
            /// guidMap entry is replaced.
            /// </summary>
            internal int AddOrUpdate(T modelComponent, SelreToModelComponent<T> selreToModelComponent,
                bool removeExistingSelreTo = true)
            {
                if (!docToSelreTo.ContainsKey(modelComponent.Id))
                {
                    guidMap[modelComponent.Id] = modelComponent;
                    docToSelreTo[modelComponent.Id] = selreToModelComponent;
                    selreToToDoc[selreToModelComponent] = modelComponent;
                    indexMap[selreToModelComponent] = modelComponent.Index;
                    return modelComponent.Index;
                }

                // On an update, guidMap takes the new document object, so a renamed component is
                // found under its new name.
                var existingSelreTo = docToSelreTo[modelComponent.Id];
                guidMap[modelComponent.Id] = modelComponent;
                // When removeExistingSelreTo is false, the old wrapper stays in selreToToDoc, so
                // SelreToModelComponents then lists both the old and the new wrapper for one
                // component.
                if (removeExistingSelreTo)
                    selreToToDoc.Remove(existingSelreTo);
                docToSelreTo[modelComponent.Id] = selreToModelComponent;
                selreToToDoc[selreToModelComponent] = modelComponent;
                indexMap[selreToModelComponent] = modelComponent.Index;
                return modelComponent.Index;
            }

            /// <summary>
            /// A null component purges disposed entries instead of removing one. An Id that is not
            /// in the map is ignored.
            /// </summary>
            internal void Remove(T modelComponent)
            {
                if (modelComponent == null)
                {
                    Purge();
                    return;
                }

                if (!docToSelreTo.ContainsKey(modelComponent.Id))
                    return;

                var selreToModelComponent = docToSelreTo[modelComponent.Id];
                docToSelreTo.Remove(modelComponent.Id);
                guidMap.Remove(modelComponent.Id);
                selreToToDoc.Remove(selreToModelComponent);

                indexMap.Remove(selreToModelComponent);
            }

            /// <summary>
            /// Removes every entry whose stored component is null or disposed. Keys are collected
            /// first because guidMap cannot be changed while it is being enumerated.
            /// </summary>
            internal void Purge()
            {
                var keysToRemove = new List<Guid>();
                foreach (var kvp in guidMap)
                {
                    if (kvp.Value == null || kvp.Value.Disposed)
                    {
                        keysToRemove.Add(kvp.Key);
                    }
                }

                foreach (var key in keysToRemove)
                {
                    // The wrapper is looked up before its Id key is dropped, because indexMap and
                    // selreToToDoc are keyed by the wrapper, not by the Id.
                    indexMap.Remove(docToSelreTo[key]);
                    selreToToDoc.Remove(docToSelreTo[key]);
                    docToSelreTo.Remove(key);
                    guidMap.Remove(key);
                }
            }

            internal bool Contains(SelreToModelComponent<T> selreToModelComponent)
            {
                return selreToToDoc.ContainsKey(selreToModelComponent);
            }

            internal SelreToModelComponent<T> GetMatch(T modelComponent)
            {
                // This looks in guidMap and then reads docToSelreTo, so it relies on AddOrUpdate
                // filling both maps for every Id.
                if (!guidMap.ContainsKey(modelComponent.Id))
                    return null;
                return docToSelreTo[modelComponent.Id];
            }

            /// <summary>
            /// Returns -1 for a wrapper the map does not know, which is the same value ResetIndex
            /// stores for reference components.
            /// </summary>
            internal int GetIndex(SelreToModelComponent<T> selreToModelComponent)
            {
                if (!indexMap.ContainsKey(selreToModelComponent))
                    return -1;
                return indexMap[selreToModelComponent];
            }

            /// <summary>
            /// Overwrites or adds the index with no check that the wrapper is in the other maps.
            /// </summary>
            internal void SetIndex(SelreToModelComponent<T> selreToModelComponent, int index)
            {
                indexMap[selreToModelComponent] = index;
            }

            /*
             *  Map modelcomponent guids to SelreToModelComponent
             */
            private Dictionary<Guid, SelreToModelComponent<T>> docToSelreTo;
            /*
             *  Map SelreToModelComponent back to ModelComponent
             */
            private Dictionary<SelreToModelComponent<T>, T> selreToToDoc;
            /*
             *  Map SelreToModelComponent to its index when it was added to this table 
             */
            private Dictionary<SelreToModelComponent<T>, int> indexMap;
            // Used to speed up retrieval with known guids
            private Dictionary<Guid, T> guidMap;
        }
    }
}
