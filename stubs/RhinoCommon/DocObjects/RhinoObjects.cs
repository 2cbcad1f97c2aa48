// Stand-in for RhinoCommon's document objects (Rhino.DocObjects): an object is geometry with
// attributes. A change made through Attributes takes effect on CommitChanges; Geometry is the
// view's own copy. Written from the calls that selreTo makes.
using System;
using Rhino.Geometry;

namespace Rhino.DocObjects
{
    /// <summary>
    /// What the document keeps of one object.
    /// </summary>
    internal class ObjectRecord
    {
        public GeometryBase Geometry;
        public ObjectAttributes Attributes;
        public bool IsDeleted;
        public bool IsReference;
        public bool Selected;
        public bool DefinitionGeometry;
    }

    /// <summary>
    /// A view of one object of the document. Each lookup gives a new view; a view's Attributes
    /// are a working copy that CommitChanges writes into the document.
    /// </summary>
    public class RhinoObject
    {
        private ObjectAttributes _pending;
        private GeometryBase _geometry;

        internal RhinoObject(RhinoDoc document, ObjectRecord record)
        {
            Document = document;
            Record = record;
        }

        internal ObjectRecord Record { get; }

        internal static RhinoObject View(RhinoDoc document, ObjectRecord record)
        {
            switch (record.Geometry)
            {
                case InstanceReferenceGeometry _: return new InstanceObject(document, record);
                case AnnotationBase _: return new AnnotationObjectBase(document, record);
                default: return new RhinoObject(document, record);
            }
        }

        public Guid Id => Record.Attributes.ObjectId;

        public RhinoDoc Document { get; }

        /// <summary>
        /// The view's own copy of the geometry; changing it leaves the document's object as it is,
        /// except for user strings, which stay the document's.
        /// </summary>
        public GeometryBase Geometry => _geometry ?? (_geometry = Record.Geometry?.ViewCopy());

        public string Name => Record.Attributes.Name;

        /// <summary>
        /// The render material of the object's material, if it has one.
        /// </summary>
        public Render.RenderMaterial RenderMaterial => Record.Attributes.RenderMaterial;

        public ObjectType ObjectType => Geometry.ObjectType;

        /// <summary>
        /// The attributes the document holds for this object.
        /// </summary>
        internal ObjectAttributes CommittedAttributes => Record.Attributes;

        /// <summary>
        /// A working copy of the attributes; CommitChanges makes it the object's.
        /// </summary>
        public ObjectAttributes Attributes
        {
            get { return _pending ?? (_pending = Record.Attributes.Duplicate()); }
            set { _pending = value; }
        }

        public bool IsReference => Record.IsReference;

        public bool IsDeleted => Record.IsDeleted;

        public bool IsHidden => Record.Attributes.Mode == ObjectMode.Hidden || !Record.Attributes.Visible;

        public bool IsLocked => Record.Attributes.Mode == ObjectMode.Locked;

        /// <summary>
        /// Set on the objects that make up a block definition.
        /// </summary>
        public bool IsInstanceDefinitionGeometry => Record.DefinitionGeometry;

        public int IsSelected(bool checkSubObjects) => Record.Selected ? 2 : 0;

        public int Select(bool on) => Select(on, true);

        public int Select(bool on, bool syncHighlight)
        {
            if (on && (IsHidden || IsLocked)) return 0;
            Record.Selected = on;
            return 1;
        }

        /// <summary>
        /// Writes the working copy of the attributes into the document.
        /// </summary>
        public bool CommitChanges()
        {
            if (_pending == null) return true;
            var changed = _pending;
            _pending = null;
            return Document.Objects.ModifyAttributes(this, changed, true);
        }

        public override bool Equals(object obj) => obj is RhinoObject other && other.Record == Record;

        public override int GetHashCode() => Record.GetHashCode();

        public override string ToString() => Geometry?.ToString() ?? "RhinoObject";
    }

    /// <summary>
    /// An inserted block.
    /// </summary>
    public class InstanceObject : RhinoObject
    {
        internal InstanceObject(RhinoDoc document, ObjectRecord record) : base(document, record) { }

        public InstanceDefinition InstanceDefinition => Document.InstanceDefinitions.FindId(((InstanceReferenceGeometry)Geometry).ParentIdefId);

        public Transform InstanceXform => ((InstanceReferenceGeometry)Geometry).Xform;
    }

    /// <summary>
    /// A text, dimension or leader object.
    /// </summary>
    public class AnnotationObjectBase : RhinoObject
    {
        internal AnnotationObjectBase(RhinoDoc document, ObjectRecord record) : base(document, record) { }

        public AnnotationBase AnnotationGeometry => (AnnotationBase)Geometry;
    }

    /// <summary>
    /// A reference to an object of a document by its id.
    /// </summary>
    public class ObjRef
    {
        private readonly RhinoDoc _document;

        public ObjRef(RhinoDoc document, Guid id)
        {
            _document = document;
            ObjectId = id;
        }

        public ObjRef(RhinoObject obj) : this(obj.Document, obj.Id) { }

        public Guid ObjectId { get; }

        public RhinoObject Object() => _document?.Objects.FindId(ObjectId);
    }

    /// <summary>
    /// Which objects an enumeration of the object table gives.
    /// </summary>
    public class ObjectEnumeratorSettings
    {
        public bool NormalObjects { get; set; } = true;
        public bool LockedObjects { get; set; } = true;
        public bool HiddenObjects { get; set; }
        public bool ActiveObjects { get; set; } = true;
        public bool ReferenceObjects { get; set; } = true;
        public bool SelectedObjectsFilter { get; set; }
        public bool VisibleFilter { get; set; }
        public bool IncludeLights { get; set; }
        public bool IncludeGrips { get; set; }
        public ObjectType ObjectTypeFilter { get; set; } = ObjectType.AnyObject;
    }

    public class RhinoObjectEventArgs : EventArgs
    {
        internal RhinoObjectEventArgs(RhinoObject obj)
        {
            TheObject = obj;
        }

        public RhinoObject TheObject { get; }
    }

    public class RhinoModifyObjectAttributesEventArgs : EventArgs
    {
        internal RhinoModifyObjectAttributesEventArgs(RhinoObject obj, ObjectAttributes oldAttributes, ObjectAttributes newAttributes)
        {
            RhinoObject = obj;
            OldAttributes = oldAttributes;
            NewAttributes = newAttributes;
        }

        public RhinoObject RhinoObject { get; }

        public ObjectAttributes OldAttributes { get; }

        public ObjectAttributes NewAttributes { get; }
    }
}
