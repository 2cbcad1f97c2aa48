// Stand-in for RhinoCommon's object table (Rhino.DocObjects.Tables): adding, finding, selecting,
// hiding, transforming and deleting document objects, raising the object events. Written from the
// calls that selreTo makes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;

namespace Rhino.DocObjects.Tables
{
    public class ObjectTable : IEnumerable<RhinoObject>
    {
        private readonly List<ObjectRecord> _records = new List<ObjectRecord>();

        internal ObjectTable(RhinoDoc document)
        {
            Document = document;
        }

        public RhinoDoc Document { get; }

        /// <summary>
        /// Every object, the objects of block definitions included, deleted ones not.
        /// </summary>
        internal IEnumerable<RhinoObject> All => _records.Where(r => !r.IsDeleted).Select(View).ToList();

        private RhinoObject View(ObjectRecord record) => RhinoObject.View(Document, record);

        private IEnumerable<RhinoObject> Live => _records.Where(r => !r.IsDeleted && !r.DefinitionGeometry).Select(View).ToList();

        /// <summary>
        /// Adds an object with a copy of the geometry and attributes; a layer index the document
        /// lacks becomes the current layer.
        /// </summary>
        internal RhinoObject AddObject(GeometryBase geometry, ObjectAttributes attributes, bool definitionGeometry, bool raise)
        {
            if (geometry == null) return null;
            var att = attributes?.Duplicate() ?? new ObjectAttributes();
            if (att.ObjectId == Guid.Empty || _records.Any(r => r.Attributes.ObjectId == att.ObjectId)) att.ObjectId = Guid.NewGuid();
            if (Document.Layers.FindIndex(att.LayerIndex) == null) att.LayerIndex = Math.Max(0, Document.Layers.CurrentLayerIndex);
            att.Document = Document;
            var record = new ObjectRecord { Geometry = geometry.Duplicate(), Attributes = att, DefinitionGeometry = definitionGeometry };
            _records.Add(record);
            var obj = View(record);
            if (raise) RhinoDoc.RaiseObjectEvent(RhinoDoc.ObjectEvent.Added, obj);
            return obj;
        }

        public Guid Add(GeometryBase geometry, ObjectAttributes attributes) => AddObject(geometry, attributes, false, true)?.Id ?? Guid.Empty;

        public Guid AddText(TextEntity text, ObjectAttributes attributes) => Add(text, attributes);

        /// <summary>
        /// Inserts the block of the definition at the index, placed by the transform.
        /// </summary>
        public Guid AddInstanceObject(int instanceDefinitionIndex, Transform instanceXform, ObjectAttributes attributes)
        {
            var definition = Document.InstanceDefinitions.FindIndex(instanceDefinitionIndex);
            if (definition == null || definition.IsDeleted) return Guid.Empty;
            return Add(new InstanceReferenceGeometry(definition.Id, instanceXform), attributes);
        }

        public RhinoObject FindId(Guid id)
        {
            var record = id == Guid.Empty ? null : _records.FirstOrDefault(r => r.Attributes.ObjectId == id && !r.IsDeleted);
            return record == null ? null : View(record);
        }

        public RhinoObject Find(Guid id) => FindId(id);

        /// <summary>
        /// The objects whose user string under the key matches the value ("*" and "?" are
        /// wildcards).
        /// </summary>
        public RhinoObject[] FindByUserString(string key, string value, bool caseSensitive, bool searchGeometry, bool searchAttributes, ObjectEnumeratorSettings filter)
        {
            var pattern = "^" + System.Text.RegularExpressions.Regex.Escape(value).Replace("\\*", ".*").Replace("\\?", ".") + "$";
            var options = caseSensitive ? System.Text.RegularExpressions.RegexOptions.None : System.Text.RegularExpressions.RegexOptions.IgnoreCase;
            return GetObjectList(filter).Where(o =>
            {
                // searchAttributes is never read here: attribute user strings are always searched,
                // and geometry user strings only when the attributes lack the key. In RhinoCommon,
                // a false searchAttributes leaves attribute user strings out of the search.
                var keys = o.CommittedAttributes.GetUserStrings().AllKeys;
                string match = keys.FirstOrDefault(k => string.Equals(k, key, caseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase));
                string text = match == null ? null : o.CommittedAttributes.GetUserString(match);
                if (text == null && searchGeometry) text = o.Geometry.GetUserString(key);
                return text != null && System.Text.RegularExpressions.Regex.IsMatch(text, pattern, options);
            }).ToArray();
        }

        /// <summary>
        /// The objects that the settings let through.
        /// </summary>
        public IEnumerable<RhinoObject> GetObjectList(ObjectEnumeratorSettings settings)
        {
            // IncludeLights and IncludeGrips are never read, so lights and grips pass whenever the
            // type filter lets them through. RhinoCommon's enumeration leaves them out unless
            // those settings are true.
            return Live.Where(o =>
            {
                if (o.IsHidden && !settings.HiddenObjects) return false;
                if (o.IsHidden && settings.VisibleFilter) return false;
                if (o.IsLocked && !settings.LockedObjects) return false;
                if (!o.IsHidden && !o.IsLocked && !settings.NormalObjects) return false;
                if (o.IsReference ? !settings.ReferenceObjects : !settings.ActiveObjects) return false;
                if (settings.SelectedObjectsFilter && o.IsSelected(false) == 0) return false;
                return (settings.ObjectTypeFilter & o.ObjectType) != 0;
            }).ToList();
        }

        /// <summary>
        /// Both flags are ignored, and every selected live object is returned. In RhinoCommon, they
        /// decide whether selected lights and grips are part of the result.
        /// </summary>
        public IEnumerable<RhinoObject> GetSelectedObjects(bool includeLights, bool includeGrips) => Live.Where(o => o.IsSelected(false) > 0).ToList();

        public IEnumerable<T> GetObjectsByType<T>(ObjectEnumeratorSettings settings) where T : RhinoObject => GetObjectList(settings).OfType<T>().ToList();

        /// <summary>
        /// Replaces the object's attributes and raises ModifyObjectAttributes.
        /// </summary>
        public bool ModifyAttributes(RhinoObject obj, ObjectAttributes newAttributes, bool quiet)
        {
            if (obj == null || obj.IsDeleted) return false;
            var old = obj.CommittedAttributes;
            var att = newAttributes.Duplicate();
            att.ObjectId = obj.Id;
            att.Document = Document;
            obj.Record.Attributes = att;
            RhinoDoc.RaiseModifyAttributes(obj, old, att);
            return true;
        }

        public bool Delete(RhinoObject obj, bool quiet)
        {
            if (obj == null || obj.IsDeleted) return false;
            obj.Record.IsDeleted = true;
            obj.Record.Selected = false;
            RhinoDoc.RaiseObjectEvent(RhinoDoc.ObjectEvent.Deleted, obj);
            return true;
        }

        public bool Delete(Guid id, bool quiet) => Delete(FindId(id), quiet);

        /// <summary>
        /// ignoreModes is ignored, so locked and hidden objects are deleted as well. In
        /// RhinoCommon, a false ignoreModes leaves objects that are locked or hidden, or on locked
        /// or hidden layers, undeleted.
        /// </summary>
        public bool Delete(ObjRef objRef, bool quiet, bool ignoreModes) => Delete(objRef.Object(), quiet);

        public int Delete(IEnumerable<Guid> ids, bool quiet) => ids.Count(id => Delete(id, quiet));

        /// <summary>
        /// Removes the object for good, with no event.
        /// </summary>
        public bool Purge(RhinoObject obj) => obj != null && _records.Remove(obj.Record);

        public int Select(IEnumerable<Guid> ids) => ids.Count(id => FindId(id)?.Select(true) == 1);

        public int UnselectAll()
        {
            int count = _records.Count(r => r.Selected);
            foreach (var r in _records) r.Selected = false;
            return count;
        }

        private bool SetMode(Guid id, ObjectMode mode)
        {
            var obj = FindId(id);
            if (obj == null) return false;
            var att = obj.CommittedAttributes.Duplicate();
            att.Mode = mode;
            att.Visible = mode != ObjectMode.Hidden;
            if (mode == ObjectMode.Hidden) obj.Record.Selected = false;
            return ModifyAttributes(obj, att, true);
        }

        public bool Hide(Guid id, bool ignoreLayerMode) => SetMode(id, ObjectMode.Hidden);

        public bool Show(Guid id, bool ignoreLayerMode) => FindId(id)?.IsHidden == true && SetMode(id, ObjectMode.Normal);

        public bool Unlock(Guid id, bool ignoreLayerMode) => FindId(id)?.IsLocked == true && SetMode(id, ObjectMode.Normal);

        /// <summary>
        /// Moves the object (deleteOriginal) or a transformed copy of it; gives the moved object's
        /// id.
        /// </summary>
        public Guid Transform(Guid objectId, Transform xform, bool deleteOriginal)
        {
            var obj = FindId(objectId);
            if (obj == null) return Guid.Empty;
            var geometry = obj.Geometry.Duplicate();
            geometry.Transform(xform);
            if (!deleteOriginal) return Add(geometry, obj.CommittedAttributes.Duplicate());
            obj.Record.Geometry = geometry;
            return obj.Id;
        }

        public IEnumerator<RhinoObject> GetEnumerator() => Live.ToList().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
