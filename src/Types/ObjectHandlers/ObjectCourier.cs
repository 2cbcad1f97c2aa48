/*
 * Copies Rhino objects from one document into another, carrying over the layers, block definitions
 * and dimension styles they depend on. AddRhinoObjectToFile is the entry point. It maps the
 * object's layer, then resolves the block definition for instances or the dimension style for
 * annotations, and finally adds the geometry to the target. Resolving a definition pulls in the
 * layers of its member objects through the same layer lookup. Three dictionaries cache
 * source-to-destination layer indices, definition indices and style ids, so each dependency is
 * resolved once. The caches only hold for one source/target pair until ReInit clears them, and
 * BakeSettings chooses how name clashes are settled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelreTo.Utilities;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;

namespace SelreTo.Types.ObjectHandlers
{
    internal abstract class ObjectCourier
    {
        /// <summary>
        /// Keyed by source layer index, valued by destination layer index. Because an entry
        /// short-circuits later lookups, the settings flag of whichever call first meets a layer
        /// decides how that layer was handled.
        /// </summary>
        private Dictionary<int, int> _layerMap = new Dictionary<int, int>();
        private Dictionary<int, int> _instanceDefinitionMap = new Dictionary<int, int>();
        /// <summary>
        /// Keyed by source style id; the value is the id to assign to annotations in the
        /// destination.
        /// </summary>
        private Dictionary<Guid, Guid> _dimStyleMap = new Dictionary<Guid, Guid>();
        internal BakeSettings BakeSettings = new BakeSettings();

        /// <summary>
        /// Returns the destination index for a source layer, matching by full path and creating
        /// missing ancestors first. For example, "A::B" at source index 5, absent in the target,
        /// with parent "A" at source index 2 not yet mapped: the recursion adds "A" (say index 7,
        /// caching 2→7), then adds "B" under layer 7's Id (say index 8), caching 5→8.
        /// </summary>
        internal int FindOrAddLayerToRhino(Layer layer, RhinoDoc sourceDoc, RhinoDoc destinationRhinoDoc,
            bool defaultLayerSettingsToExisting = false)
        {
            #region find and return integer indices
            if (_layerMap.ContainsKey(layer.Index))
                return _layerMap[layer.Index];
            var searchLayerName = layer.FullPath.RemoveFileNameFromLayer();
            var layerIndex = destinationRhinoDoc.Layers.FindByFullPath(searchLayerName, -1);

            // A layer with this path already exists, so it is mapped and reused rather than added
            // again.
            if (layerIndex != -1)
            {
                _layerMap.Add(layer.Index, layerIndex);
                // When true, the existing destination layer keeps its own properties untouched.
                if (defaultLayerSettingsToExisting)
                    return layerIndex;

                //get matching layer
                var matchingLayer = destinationRhinoDoc.Layers.FindIndex(layerIndex);
                
                //update layer props and parent id
                layer.ParentLayerId = !matchingLayer.ParentLayerId.Equals(Guid.Empty)
                    ? matchingLayer.ParentLayerId
                    : Guid.Empty;
                // Writes the source layer's properties onto the existing destination layer, with
                // the parent id taken from the destination layer so the hierarchy there is kept.
                destinationRhinoDoc.Layers.Modify(layer, layerIndex, true);
                //get matching layer by index - update the values/props
                return layerIndex;
            }
            // An empty parent name means a top-level layer, which can be added directly.
            var parentName = Layer.GetParentName(searchLayerName);
            if (string.IsNullOrEmpty(parentName))
            {
                layerIndex = destinationRhinoDoc.Layers.Add(layer);
            }
            else
            {
                int newParentIndex;
                var parentLayerIndex = sourceDoc.Layers.FindByFullPath(parentName, -1);
                // A parent already handled reuses its cached destination index; otherwise the
                // recursion adds or finds the parent before this child.
                if (_layerMap.ContainsKey(parentLayerIndex))
                    newParentIndex = _layerMap[parentLayerIndex];
                else //will add parent layer to new document, then set as parent id
                    newParentIndex = FindOrAddLayerToRhino(sourceDoc.Layers.FindIndex(parentLayerIndex), sourceDoc, destinationRhinoDoc, defaultLayerSettingsToExisting);
                var newLayer = new Layer();
                newLayer.CopyAttributesFrom(layer);
                // The parent link must use the destination parent's Id, since the source parent's
                // Id is not the one held in the destination table.
                newLayer.ParentLayerId = destinationRhinoDoc.Layers.FindIndex(newParentIndex).Id;
                layerIndex = destinationRhinoDoc.Layers.Add(newLayer);
            }
            // Cached so later objects on the same source layer skip the search.
            _layerMap.Add(layer.Index, layerIndex);
            return layerIndex;

            #endregion
        }
        internal int FindOrAddInstanceDefinition(InstanceDefinition incomingDefinition, RhinoDoc sourceDoc,
            RhinoDoc destinationDoc, ResolveDuplicateNameMethod duplicateNameHandling)

        {
            //check the dictionary for faster look up times
            if (_instanceDefinitionMap.ContainsKey(incomingDefinition.Index))
                return _instanceDefinitionMap[incomingDefinition.Index];
            // Matching is by definition name only, so a same-named definition with different
            // content counts as a clash.
            var matchingDefinition = destinationDoc.InstanceDefinitions.Find(incomingDefinition.Name);
            int definitionIndex;
            if (matchingDefinition == null) //doesn't exist, so well add it
            {
                definitionIndex = MigrateInstanceDefinition(incomingDefinition, sourceDoc, destinationDoc);
                _instanceDefinitionMap.Add(incomingDefinition.Index, definitionIndex);
                return definitionIndex;
            }
            //this represents a name collision
            switch (duplicateNameHandling)
            {
                    case ResolveDuplicateNameMethod.ThrowError:
                        // No map entry is stored here, so every later request for this definition
                        // throws again.
                        throw new AccessViolationException($"Definition with name '{incomingDefinition.Name}' already exists.");
                    case ResolveDuplicateNameMethod.UseExisting:
                        _instanceDefinitionMap.Add(incomingDefinition.Index, matchingDefinition.Index);
                        return matchingDefinition.Index;
                    case ResolveDuplicateNameMethod.AddSuffix:
                        definitionIndex = MigrateInstanceDefinition(incomingDefinition, sourceDoc, destinationDoc, true);
                        _instanceDefinitionMap.Add(incomingDefinition.Index, definitionIndex);
                        return definitionIndex;
                    case ResolveDuplicateNameMethod.Overwrite:
                        definitionIndex = OverwriteInstanceDefinition(incomingDefinition, sourceDoc, destinationDoc);
                        _instanceDefinitionMap.Add(incomingDefinition.Index, definitionIndex);
                        return definitionIndex;
                    default:
                        throw new ArgumentOutOfRangeException();
            }

        }
        /// <summary>
        /// Adds a copy of the definition to the destination and returns its new index. With
        /// addSuffix the name is replaced by an unused variant of the original. Each member
        /// object's layer is mapped into the destination first, so the copied attributes point at
        /// valid destination layers.
        /// </summary>
        internal int MigrateInstanceDefinition(InstanceDefinition instanceDefinition, RhinoDoc sourceDoc,
            RhinoDoc destinationDoc, bool addSuffix = false)
        {
            var newIndex = -1;
            var name = addSuffix
                ? destinationDoc.InstanceDefinitions.GetUnusedInstanceDefinitionName(instanceDefinition.Name)
                : instanceDefinition.Name;
            // A definition linked to an external file gets a unit sphere at WorldXY as its initial
            // geometry. It is then pointed at the same archive and update type, so its member
            // objects are not copied.
            if (!string.IsNullOrEmpty(instanceDefinition.SourceArchive))
            {
                newIndex = destinationDoc.InstanceDefinitions.Add(name, string.Empty, Point3d.Origin, new List<GeometryBase>() {new Sphere(Plane.WorldXY,1).ToBrep()});
                destinationDoc.InstanceDefinitions.ModifySourceArchive(newIndex, instanceDefinition.SourceArchive, instanceDefinition.UpdateType, false);
                return newIndex;
            }
            var rhObjects = instanceDefinition.GetObjects(); //note: we don't need to dupe, since we are iterating through all available objects - created on demand.
            //get new, relevant attributes:
            var attributes = new List<ObjectAttributes>();
            foreach (var o in rhObjects)
            {
                var att = o.Attributes.Duplicate();
                att.LayerIndex = FindOrAddLayerToRhino(sourceDoc.Layers.FindIndex(o.Attributes.LayerIndex), sourceDoc,
                    destinationDoc);
                attributes.Add(att);
            }
            // Geometry and attributes are passed in the same order, so each attribute set lines up
            // with its object.
            newIndex = destinationDoc.InstanceDefinitions.Add(name, instanceDefinition.Description,
                Point3d.Origin,
                rhObjects.Select(x => x.Geometry), attributes);
            return newIndex;
        }
        /// <summary>
        /// Replaces the content of the destination definition that has the same name, keeping its
        /// index. It is only reached after a name match was found, so matchingDefinition is
        /// expected to exist.
        /// </summary>
        internal int OverwriteInstanceDefinition(InstanceDefinition instanceDefinition, RhinoDoc sourceDoc, RhinoDoc destinationDoc)
        {
            var matchingDefinition = destinationDoc.InstanceDefinitions.Find(instanceDefinition.Name);
            var definitionIndex = matchingDefinition.Index;
            // A linked incoming definition just relinks the existing one to the incoming archive.
            if (!string.IsNullOrEmpty(instanceDefinition.SourceArchive))
            {
                destinationDoc.InstanceDefinitions.ModifySourceArchive(definitionIndex, instanceDefinition.SourceArchive, instanceDefinition.UpdateType, false);
                return definitionIndex;
            }
            var rhObjects = instanceDefinition.GetObjects(); //note: we don't need to dupe, since we are iterating through all available objects - created on demand.
            //get new, relevant attributes:
            var attributes = new List<ObjectAttributes>();
            foreach (var o in rhObjects)
            {
                var att = o.Attributes.Duplicate();
                att.LayerIndex = FindOrAddLayerToRhino(sourceDoc.Layers.FindIndex(o.Attributes.LayerIndex), sourceDoc, destinationDoc);
                attributes.Add(att);
            }
            //must reset the source archive and associated boolean params prior to modifying
            destinationDoc.InstanceDefinitions.DestroySourceArchive(matchingDefinition,true);
            destinationDoc.InstanceDefinitions.ModifyGeometry(matchingDefinition.Index,
                rhObjects.Select(x => x.Geometry), attributes);
            return definitionIndex;
        }

        /// <summary>
        /// Resolves a source dimension style id to a destination id. If the style matches one in
        /// the destination's loaded model, the source id is kept as is. Otherwise the style is
        /// resolved by name in the overload below.
        /// </summary>
        internal Guid FindOrAddDimStyle(Guid dimStyleGuid, RhinoDoc sourceDoc, RhinoDoc destinationDoc, ResolveDuplicateNameMethod duplicateNameHandling)
        {
            if (_dimStyleMap.ContainsKey(dimStyleGuid))
                return _dimStyleMap[dimStyleGuid];
            var incomingStyle = sourceDoc.DimStyles.FindId(dimStyleGuid);
            //doesn't exist - may belong to either the custom units builder or the default style, neither of which have an ID
            //check the default units settings and see if this is a match
            var existingUnitsModel = GlobalModelReference.GetOrLoadSelreToModel(destinationDoc,false);
            if (existingUnitsModel.DimStyleTable.GetMatch(incomingStyle) != null)
            {
                //this is a vanilla style, or one that existed prior to loading this model
                _dimStyleMap.Add(dimStyleGuid, incomingStyle.Id);
                return incomingStyle.Id;
            }
            //not an selreTo model, however, we know it exists
            return FindOrAddDimStyle(incomingStyle, destinationDoc, duplicateNameHandling);
        }
        /// <summary>
        /// Name-based resolution, which applies the duplicate-name setting when a style of the same
        /// name exists.
        /// </summary>
        internal Guid FindOrAddDimStyle(DimensionStyle incomingStyle, RhinoDoc destinationDoc,
            ResolveDuplicateNameMethod duplicateNameHandling)
        {
            //id comparisons were done before sending to the object
            if (incomingStyle == null)
                throw new ArgumentException("Could not find DimStyle in the source file.");
            var existingStyle = destinationDoc.DimStyles.FindName(incomingStyle.Name);
            if (existingStyle == null)
            {
                    // The table returns an index, so the stored style is read back to obtain the
                    // id it holds in the destination.
                    var addedStyle = destinationDoc.DimStyles.Add(incomingStyle.Duplicate(), false);
                    existingStyle = destinationDoc.DimStyles.FindIndex(addedStyle);
                    _dimStyleMap.Add(incomingStyle.Id, existingStyle.Id);
                    return existingStyle.Id;
                
            }
            switch (duplicateNameHandling)
            {
                case ResolveDuplicateNameMethod.ThrowError:
                    throw new AccessViolationException($"DimStyle '{incomingStyle.Name}' already exists.");
                case ResolveDuplicateNameMethod.Overwrite:
                    // Overwrite copies the incoming style's settings onto the existing style's id,
                    // so annotations already using that style change as well.
                    destinationDoc.DimStyles.Modify(incomingStyle, existingStyle.Id, false);
                    _dimStyleMap.Add(incomingStyle.Id, existingStyle.Id);
                    return existingStyle.Id;
                case ResolveDuplicateNameMethod.UseExisting:
                    _dimStyleMap.Add(incomingStyle.Id, existingStyle.Id);
                    return existingStyle.Id;
                case ResolveDuplicateNameMethod.AddSuffix:
                    // The copy gets an unused name, a fresh id and an empty parent id, so it
                    // cannot collide with the incoming style's id.
                    var newName = destinationDoc.DimStyles.GetUnusedStyleName(incomingStyle.Name);
                    var suffixAddedStyle =
                        destinationDoc.DimStyles.Add(incomingStyle.Duplicate(newName, Guid.NewGuid(), Guid.Empty), false);
                    existingStyle = destinationDoc.DimStyles.FindIndex(suffixAddedStyle);
                    _dimStyleMap.Add(incomingStyle.Id, existingStyle.Id);
                    return existingStyle.Id;
                default:
                    throw new ArgumentOutOfRangeException(nameof(duplicateNameHandling), duplicateNameHandling, null);
            }

        }
        /// <summary>
        /// Adds one object to the target document and returns the new object's id. The object's
        /// layer index is remapped before the add so the attributes carry the destination index.
        /// Existing target layers keep their own settings here.
        /// </summary>
        internal Guid AddRhinoObjectToFile(RhinoObject rhinoObject, RhinoDoc sourceDoc, RhinoDoc targetDoc)
        {
            var layer = sourceDoc.Layers.FindIndex(rhinoObject.Attributes.LayerIndex);
            rhinoObject.Attributes.LayerIndex = FindOrAddLayerToRhino(layer, sourceDoc, targetDoc, true);
            var id = Guid.Empty;
            switch (rhinoObject)
            {
                // The definition must exist in the target before the instance can reference it by
                // index.
                case InstanceObject instance:
                    var definitionIndex = FindOrAddInstanceDefinition(instance.InstanceDefinition, sourceDoc, targetDoc,
                        BakeSettings.DuplicateBlockNameMethod);
                    id = targetDoc.Objects.AddInstanceObject(definitionIndex, instance.InstanceXform, instance.Attributes);
                    break;
                case AnnotationObjectBase annotation:
                    // The style id is rewritten on the annotation geometry before the add, so the
                    // copy references a style present in the target.
                    var dimStyleId = annotation.AnnotationGeometry.DimensionStyleId;
                    //this sets a new dimstyle if needed
                    annotation.AnnotationGeometry.DimensionStyleId = FindOrAddDimStyle(dimStyleId, sourceDoc, targetDoc,
                        BakeSettings.DuplicateDimStyle);
                    id = targetDoc.Objects.Add(annotation.Geometry, annotation.Attributes);
                    break;
                default:
                    //This is a "normal" geometry
                    id = targetDoc.Objects.Add(rhinoObject.Geometry, rhinoObject.Attributes);
                    break;
            }
            return id;
        }

        /// <summary>
        /// Clears the caches, which must happen before working with a different source or target
        /// document, since the cached indices and ids only mean something for the pair they were
        /// built from. BakeSettings is left unchanged.
        /// </summary>
        internal void ReInit()
        {
            _instanceDefinitionMap = new Dictionary<int,int>();
            _layerMap = new Dictionary<int, int>();
            _dimStyleMap = new Dictionary<Guid, Guid>();
        }
    }
}
