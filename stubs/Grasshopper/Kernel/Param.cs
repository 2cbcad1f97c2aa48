// Stand-in for Grasshopper's parameters (Grasshopper.Kernel and .Parameters): wires, volatile
// data collected from sources or persistent data, and the casts into the parameter's type.
// Written from the calls that selreTo makes, not the real Grasshopper library.
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel.Attributes;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel
{
    public enum GH_ParamAccess
    {
        item,
        list,
        tree
    }

    public enum GH_ParamKind
    {
        unknown,
        floating,
        input,
        output
    }

    public enum GH_GetterResult
    {
        success,
        cancel
    }

    public interface IGH_Param : IGH_ActiveObject
    {
        GH_ParamAccess Access { get; set; }
        bool Optional { get; set; }
        GH_ParamKind Kind { get; }
        string TypeName { get; }
        IList<IGH_Param> Sources { get; }
        IList<IGH_Param> Recipients { get; }
        int SourceCount { get; }
        IGH_Structure VolatileData { get; }
        int VolatileDataCount { get; }
        void AddSource(IGH_Param source);
        void AddSource(IGH_Param source, int index);
        void RemoveSource(IGH_Param source);
        void RemoveAllSources();
        void AddVolatileDataTree(IGH_Structure tree);
        void AddVolatileData(GH_Path path, int index, object data);
        void AddVolatileDataList(GH_Path path, System.Collections.IEnumerable list);
    }

    /// <summary>
    /// A parameter that keeps data of its own, used when nothing is wired in.
    /// </summary>
    public interface IGH_PersistentParam : IGH_Param
    {
        /// <summary>
        /// Replaces the persistent data; each item is cast to the parameter's type as wired data
        /// would be.
        /// </summary>
        void SetPersistentData(IGH_Structure data);
    }

    internal interface IGH_OwnedParam
    {
        IGH_Component Owner { get; set; }
    }

    public abstract class GH_Param<T> : GH_ActiveObject, IGH_Param, IGH_OwnedParam where T : class, IGH_Goo
    {
        private GH_ParamAccess _access;
        internal IGH_Component m_owner;
        private readonly List<IGH_Param> _sources = new List<IGH_Param>();
        private readonly List<IGH_Param> _recipients = new List<IGH_Param>();
        protected GH_Structure<T> m_data = new GH_Structure<T>();

        protected GH_Param(IGH_InstanceDescription tag) : base(tag) { }

        protected GH_Param(IGH_InstanceDescription tag, GH_ParamAccess access) : base(tag)
        {
            _access = access;
        }

        public GH_ParamAccess Access
        {
            get { return _access; }
            set { _access = value; }
        }

        public bool Optional { get; set; }

        public GH_ParamKind Kind
        {
            get
            {
                if (m_owner == null) return GH_ParamKind.floating;
                return m_owner.Params.Input.Contains(this) ? GH_ParamKind.input : GH_ParamKind.output;
            }
        }

        public virtual string TypeName => typeof(T).Name;

        /// <summary>
        /// Set on floating parameters to hide their preview.
        /// </summary>
        public bool Hidden { get; set; }

        public override void CreateAttributes()
        {
            m_attributes = new GH_FloatingParamAttributes(this);
        }

        public IList<IGH_Param> Sources => _sources;

        public IList<IGH_Param> Recipients => _recipients;

        public int SourceCount => _sources.Count;

        public IGH_Structure VolatileData => m_data;

        public int VolatileDataCount => m_data.DataCount;

        public void AddSource(IGH_Param source) => AddSource(source, _sources.Count);

        /// <summary>
        /// Wires source into this parameter at a place in the source list.
        /// </summary>
        public void AddSource(IGH_Param source, int index)
        {
            if (source == null || _sources.Contains(source)) return;
            _sources.Insert(Math.Max(0, Math.Min(index, _sources.Count)), source);
            if (!source.Recipients.Contains(this)) source.Recipients.Add(this);
            OnObjectChanged(GH_ObjectEventType.Sources);
            ExpireSolution(false);
        }

        public void RemoveSource(IGH_Param source)
        {
            if (!_sources.Remove(source)) return;
            source.Recipients.Remove(this);
            OnObjectChanged(GH_ObjectEventType.Sources);
            ExpireSolution(false);
        }

        public void RemoveAllSources()
        {
            foreach (var source in _sources.ToList()) RemoveSource(source);
        }

        IGH_Component IGH_OwnedParam.Owner
        {
            get { return m_owner; }
            set { m_owner = value; }
        }

        internal override GH_ActiveObject TopLevelObject => (GH_ActiveObject)m_owner ?? this;

        /// <summary>
        /// A component's parameter expires its component.
        /// </summary>
        public override void ExpireSolution(bool recompute)
        {
            if (m_owner != null) m_owner.ExpireSolution(recompute);
            else base.ExpireSolution(recompute);
        }

        internal override IEnumerable<GH_ActiveObject> Downstream() => _recipients.Select(r => ((GH_ActiveObject)r).TopLevelObject);

        internal override IEnumerable<GH_ActiveObject> Upstream() => _sources.Select(s => ((GH_ActiveObject)s).TopLevelObject);

        public override void ClearData()
        {
            base.ClearData();
            m_data.Clear();
        }

        /// <summary>
        /// Fills the volatile data from the sources, or from the parameter's own data when nothing
        /// is wired in.
        /// </summary>
        public override void CollectData()
        {
            m_data.Clear();
            if (_sources.Count > 0) CollectVolatileData_FromSources();
            else CollectVolatileData_Custom();
        }

        /// <summary>
        /// Replaces the volatile data with the data of every source, in their order.
        /// </summary>
        protected virtual void CollectVolatileData_FromSources()
        {
            m_data.Clear();
            foreach (var source in _sources)
            {
                var data = source.VolatileData;
                for (int i = 0; i < data.PathCount; i++)
                {
                    var branch = m_data.EnsurePath(data.get_Path(i));
                    foreach (object item in data.get_Branch(i)) branch.Add(Cast(item));
                }
            }
        }

        protected virtual void CollectVolatileData_Custom() { }

        protected virtual void OnVolatileDataCollected() { }

        /// <summary>
        /// Floating parameters compute by collecting; component parameters are filled by their
        /// owner.
        /// </summary>
        public override void ComputeData()
        {
            CollectData();
            OnVolatileDataCollected();
        }

        protected virtual T InstantiateT() => typeof(T).IsAbstract || typeof(T).IsInterface ? null : (T)Activator.CreateInstance(typeof(T));

        protected virtual T PreferredCast(object data) => null;

        /// <summary>
        /// Turns any data into T: as it is, through PreferredCast, or by a new T's CastFrom. A
        /// failed cast gives null and an error message.
        /// </summary>
        internal T Cast(object data)
        {
            if (data == null) return null;
            if (data is T t) return t;
            var preferred = PreferredCast(data);
            if (preferred != null) return preferred;
            var target = InstantiateT();
            if (target == null && typeof(T).IsAssignableFrom(typeof(IGH_Goo))) return (T)GH_Convert.ToGoo(data);
            if (target != null && target.CastFrom(data)) return target;
            string from = data is IGH_Goo g ? g.TypeName : data.GetType().Name;
            AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Data conversion failed from {from} to {TypeName}");
            return null;
        }

        public void AddVolatileData(GH_Path path, int index, object data) => m_data.Insert(Cast(data), path, index);

        public void AddVolatileDataList(GH_Path path, System.Collections.IEnumerable list)
        {
            var branch = m_data.EnsurePath(path);
            foreach (object item in list) branch.Add(Cast(item));
        }

        public void AddVolatileDataTree(IGH_Structure tree)
        {
            for (int i = 0; i < tree.PathCount; i++) AddVolatileDataList(tree.get_Path(i), tree.get_Branch(i));
        }

        /// <summary>
        /// Writes nothing to the archive and always reports success, unlike Grasshopper, which
        /// stores the parameter's state, such as its sources and persistent data.
        /// </summary>
        public virtual bool Write(GH_IO.Serialization.GH_IWriter writer) => true;

        /// <summary>
        /// Reads nothing from the archive and always reports success, unlike Grasshopper, which
        /// restores what Write stored.
        /// </summary>
        public virtual bool Read(GH_IO.Serialization.GH_IReader reader) => true;

        /// <summary>
        /// Previews the parameter's data; nothing is drawn.
        /// </summary>
        protected void Preview_DrawWires(IGH_PreviewArgs args) { }

        protected void Preview_DrawMeshes(IGH_PreviewArgs args) { }

        /// <summary>
        /// The box around the parameter's geometry.
        /// </summary>
        protected Rhino.Geometry.BoundingBox Preview_ComputeClippingBox()
        {
            var box = Rhino.Geometry.BoundingBox.Empty;
            foreach (var goo in m_data.NonNulls.OfType<IGH_GeometricGoo>()) box.Union(goo.Boundingbox);
            return box;
        }
    }

    /// <summary>
    /// A parameter with persistent data of its own, set by the user.
    /// </summary>
    public abstract class GH_PersistentParam<T> : GH_Param<T>, IGH_PersistentParam where T : class, IGH_Goo
    {
        private readonly GH_Structure<T> _persistent = new GH_Structure<T>();

        protected GH_PersistentParam(IGH_InstanceDescription tag) : base(tag) { }

        protected GH_PersistentParam(IGH_InstanceDescription tag, bool bIsListParam) : base(tag, bIsListParam ? GH_ParamAccess.list : GH_ParamAccess.item) { }

        public void SetPersistentData(params object[] values)
        {
            _persistent.Clear();
            foreach (var value in values) _persistent.Append(Cast(value), new GH_Path(0));
        }

        public void SetPersistentData(IGH_Structure data)
        {
            _persistent.Clear();
            for (int i = 0; i < data.PathCount; i++)
            {
                var branch = _persistent.EnsurePath(data.get_Path(i));
                foreach (object item in data.get_Branch(i)) branch.Add(Cast(item));
            }
            ExpireSolution(false);
        }

        protected override void CollectVolatileData_Custom()
        {
            m_data.Clear();
            m_data.MergeStructure(_persistent);
        }

        /// <summary>
        /// Has a body that cancels, unlike Grasshopper, where this prompt is abstract and each
        /// persistent parameter type must supply it; here the "Set one" item changes nothing unless
        /// a subclass overrides it.
        /// </summary>
        protected virtual GH_GetterResult Prompt_Singular(ref T value) => GH_GetterResult.cancel;

        /// <summary>
        /// Cancels by default, unlike Grasshopper, where this prompt is abstract; here the "Set
        /// multiple" item changes nothing unless a subclass overrides it.
        /// </summary>
        protected virtual GH_GetterResult Prompt_Plural(ref List<T> values) => GH_GetterResult.cancel;

        /// <summary>
        /// What the "Set one" menu item does: the prompt's value becomes the persistent data.
        /// </summary>
        public void PromptSingular()
        {
            T value = null;
            if (Prompt_Singular(ref value) != GH_GetterResult.success) return;
            SetPersistentData(new object[] { value });
            ExpireSolution(true);
        }

        public void PromptPlural()
        {
            var values = new List<T>();
            if (Prompt_Plural(ref values) != GH_GetterResult.success) return;
            SetPersistentData(values.Cast<object>().ToArray());
            ExpireSolution(true);
        }

        public override bool AppendMenuItems(System.Windows.Forms.ToolStripDropDown menu)
        {
            base.AppendMenuItems(menu);
            Menu_AppendPromptOne(menu);
            Menu_AppendPromptMore(menu);
            Menu_AppendManageCollection(menu);
            Menu_AppendInternaliseData(menu);
            return true;
        }

        protected virtual void Menu_AppendPromptOne(System.Windows.Forms.ToolStripDropDown menu)
            => Menu_AppendItem(menu, "Set one " + TypeName, (s, e) => PromptSingular());

        protected virtual void Menu_AppendPromptMore(System.Windows.Forms.ToolStripDropDown menu)
            => Menu_AppendItem(menu, "Set multiple " + TypeName, (s, e) => PromptPlural());

        /// <summary>
        /// Adds no menu item, unlike Grasshopper, which adds an item for managing the persistent
        /// data collection.
        /// </summary>
        protected virtual void Menu_AppendManageCollection(System.Windows.Forms.ToolStripDropDown menu) { }

        /// <summary>
        /// Adds no menu item, unlike Grasshopper, which adds an item for internalising wired data
        /// as persistent data.
        /// </summary>
        protected virtual void Menu_AppendInternaliseData(System.Windows.Forms.ToolStripDropDown menu) { }
    }
}
