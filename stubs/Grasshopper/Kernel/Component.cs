// Stand-in for Grasshopper's components (Grasshopper.Kernel): parameter managers, the value
// table, and the solution with plain data matching. Written from the calls that selreTo makes,
// not the real Grasshopper library.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel.Attributes;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;

namespace Grasshopper.Kernel
{
    /// <summary>
    /// Builds a component's parameters and runs its solution. The constructor creates the
    /// GH_ComponentParamServer and then calls RegisterInputParams and RegisterOutputParams, so
    /// those overrides run before any subclass constructor body and cannot rely on fields that the
    /// body sets. ComputeData clears and collects the inputs and clears the outputs. It then hands
    /// SolveInstance to a new GH_DataAccess, which calls it once per branch and item of the item
    /// and list inputs and writes outputs to the current branch's path. An exception in one
    /// iteration becomes an error message, and the loop goes on. Registering a parameter casts it
    /// to IGH_OwnedParam, so every parameter passed in must implement that interface.
    /// </summary>
    public enum GH_ParameterSide
    {
        Input,
        Output
    }

    public interface IGH_Component : IGH_ActiveObject
    {
        GH_ComponentParamServer Params { get; }
        string Message { get; set; }
    }

    public interface IGH_VariableParameterComponent
    {
        bool CanInsertParameter(GH_ParameterSide side, int index);
        IGH_Param CreateParameter(GH_ParameterSide side, int index);
        void VariableParameterMaintenance();
    }

    /// <summary>
    /// What a component's SolveInstance reads and writes during one iteration.
    /// </summary>
    public interface IGH_DataAccess
    {
        int Iteration { get; }
        GH_Path ParameterTargetPath(int paramIndex);
        bool GetData<T>(int index, ref T destination);
        bool GetData<T>(string name, ref T destination);
        bool GetDataList<T>(int index, List<T> list);
        bool GetDataList<T>(string name, List<T> list);
        bool GetDataTree<T>(int index, out GH_Structure<T> tree) where T : IGH_Goo;
        bool SetData(int index, object data);
        bool SetDataList(int index, IEnumerable data);
        bool SetDataTree(int index, IGH_DataTree tree);
        bool SetDataTree(int index, IGH_Structure tree);
    }

    /// <summary>
    /// The inputs and outputs of a component.
    /// </summary>
    public class GH_ComponentParamServer
    {
        private readonly GH_Component _owner;

        internal GH_ComponentParamServer(GH_Component owner)
        {
            _owner = owner;
        }

        public List<IGH_Param> Input { get; } = new List<IGH_Param>();

        public List<IGH_Param> Output { get; } = new List<IGH_Param>();

        public bool RegisterInputParam(IGH_Param param) => RegisterInputParam(param, Input.Count);

        public bool RegisterInputParam(IGH_Param param, int index)
        {
            Adopt(param);
            Input.Insert(Math.Max(0, Math.Min(index, Input.Count)), param);
            return true;
        }

        public bool RegisterOutputParam(IGH_Param param) => RegisterOutputParam(param, Output.Count);

        public bool RegisterOutputParam(IGH_Param param, int index)
        {
            Adopt(param);
            Output.Insert(Math.Max(0, Math.Min(index, Output.Count)), param);
            return true;
        }

        private void Adopt(IGH_Param param)
        {
            ((IGH_OwnedParam)param).Owner = _owner;
        }

        public bool UnregisterInputParameter(IGH_Param param) => UnregisterInputParameter(param, true);

        /// <summary>
        /// Removes an input and its wires.
        /// </summary>
        public bool UnregisterInputParameter(IGH_Param param, bool isolate)
        {
            if (!Input.Remove(param)) return false;
            if (isolate) param.RemoveAllSources();
            return true;
        }

        public bool UnregisterOutputParameter(IGH_Param param) => UnregisterOutputParameter(param, true);

        public bool UnregisterOutputParameter(IGH_Param param, bool isolate)
        {
            if (!Output.Remove(param)) return false;
            if (isolate)
            {
                foreach (var recipient in param.Recipients.ToList()) recipient.RemoveSource(param);
            }
            return true;
        }

        /// <summary>
        /// Lays the component out again after its parameters changed.
        /// </summary>
        public void OnParametersChanged()
        {
            _owner.Attributes?.ExpireLayout();
            _owner.OnObjectChanged(GH_ObjectEventType.Layout);
        }

        /// <summary>
        /// The first nickname made of one of the characters that no parameter uses yet.
        /// </summary>
        public static string InventUniqueNickname(string characters, IEnumerable<IGH_Param> existing)
        {
            var used = new HashSet<string>(existing.Select(p => p.NickName));
            foreach (char c in characters)
            {
                if (!used.Contains(c.ToString())) return c.ToString();
            }
            return string.Empty;
        }
    }

    public abstract partial class GH_Component : GH_ActiveObject, IGH_Component
    {
        private string _message;
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        protected GH_Component(string name, string nickname, string description, string category, string subCategory)
            : base(name, nickname, description, category, subCategory)
        {
            Params = new GH_ComponentParamServer(this);
            RegisterInputParams(new GH_InputParamManager(this));
            RegisterOutputParams(new GH_OutputParamManager(this));
        }

        public GH_ComponentParamServer Params { get; }

        public string Message
        {
            get { return _message; }
            set { _message = value; }
        }

        protected abstract void RegisterInputParams(GH_InputParamManager pManager);

        protected abstract void RegisterOutputParams(GH_OutputParamManager pManager);

        protected abstract void SolveInstance(IGH_DataAccess DA);

        protected virtual void BeforeSolveInstance() { }

        protected virtual void AfterSolveInstance() { }

        public override void CreateAttributes()
        {
            m_attributes = new GH_ComponentAttributes(this);
        }

        /// <summary>
        /// In this stub, Write and Read store and restore nothing and still report success.
        /// Grasshopper's component keeps its own state and its parameters in the archive.
        /// </summary>
        public virtual bool Write(GH_IO.Serialization.GH_IWriter writer) => true;

        public virtual bool Read(GH_IO.Serialization.GH_IReader reader) => true;

        #region value table
        private TValue Get<TValue>(string name, TValue defaultValue) => _values.TryGetValue(name, out var v) && v is TValue t ? t : defaultValue;

        public bool GetValue(string name, bool defaultValue) => Get(name, defaultValue);
        public string GetValue(string name, string defaultValue) => Get(name, defaultValue);

        public void SetValue(string name, bool value) => _values[name] = value;
        public void SetValue(string name, string value) => _values[name] = value;
        #endregion

        internal override IEnumerable<GH_ActiveObject> Downstream()
            => Params.Output.SelectMany(o => o.Recipients).Select(r => ((GH_ActiveObject)r).TopLevelObject);

        internal override IEnumerable<GH_ActiveObject> Upstream()
            => Params.Input.SelectMany(i => i.Sources).Select(s => ((GH_ActiveObject)s).TopLevelObject);

        public override void ClearData()
        {
            base.ClearData();
            foreach (var p in Params.Input.Concat(Params.Output)) p.ClearData();
        }

        public override void CollectData()
        {
            foreach (var p in Params.Input) p.CollectData();
        }

        /// <summary>
        /// Collects the inputs, then solves once for every iteration of the data matching. A
        /// required input without data skips the solve with a warning.
        /// </summary>
        public override void ComputeData()
        {
            ClearData();
            CollectData();
            foreach (var p in Params.Output) p.ClearData();
            BeforeSolveInstance();
            var missing = Params.Input.FirstOrDefault(p => !p.Optional && p.VolatileData.DataCount == 0);
            if (missing != null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"Input parameter {missing.NickName} failed to collect data");
            }
            else
            {
                new GH_DataAccess(this).Run(SolveInstance);
            }
            AfterSolveInstance();
        }
    }

    /// <summary>
    /// Plain data matching: item and list inputs are walked branch by branch, item inputs item by
    /// item, the shorter input repeating its last branch or item; tree inputs are handed over
    /// whole.
    /// </summary>
    internal class GH_DataAccess : IGH_DataAccess
    {
        private readonly GH_Component _component;
        private int _branch;
        private int _item;
        private bool _manyItems;

        internal GH_DataAccess(GH_Component component)
        {
            _component = component;
        }

        public int Iteration { get; private set; }

        private List<IGH_Param> Inputs => _component.Params.Input;

        internal void Run(Action<IGH_DataAccess> solve)
        {
            var matched = Inputs.Where(p => p.Access != GH_ParamAccess.tree).ToList();
            int branches = Math.Max(1, matched.Select(p => p.VolatileData.PathCount).DefaultIfEmpty(1).Max());
            for (_branch = 0; _branch < branches; _branch++)
            {
                int items = Math.Max(1, matched.Where(p => p.Access == GH_ParamAccess.item).Select(p => Branch(p).Count).DefaultIfEmpty(1).Max());
                _manyItems = items > 1;
                for (_item = 0; _item < items; _item++)
                {
                    try
                    {
                        solve(this);
                    }
                    catch (Exception e)
                    {
                        _component.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Solution exception:" + e.Message);
                    }
                    Iteration++;
                }
            }
        }

        private IList Branch(IGH_Param p)
        {
            var data = p.VolatileData;
            if (data.PathCount == 0) return new List<object>();
            return data.get_Branch(Math.Min(_branch, data.PathCount - 1));
        }

        /// <summary>
        /// The path of the current branch: that of the matched input with the most branches.
        /// </summary>
        private GH_Path CurrentPath
        {
            get
            {
                var master = Inputs.Where(p => p.Access != GH_ParamAccess.tree && p.VolatileData.PathCount > 0)
                    .OrderByDescending(p => p.VolatileData.PathCount).FirstOrDefault();
                if (master == null) return new GH_Path(0);
                return master.VolatileData.get_Path(Math.Min(_branch, master.VolatileData.PathCount - 1));
            }
        }

        /// <summary>
        /// The path that the current iteration writes to on an output: the current branch's.
        /// </summary>
        public GH_Path ParameterTargetPath(int paramIndex) => CurrentPath;

        private int IndexOf(string name)
        {
            int i = Inputs.FindIndex(p => p.Name == name);
            return i >= 0 ? i : Inputs.FindIndex(p => p.NickName == name);
        }

        /// <summary>
        /// The goo itself when T can hold it, else what the goo casts to.
        /// </summary>
        private bool Convert<T>(object item, out T value)
        {
            value = default(T);
            if (item == null) return false;
            if (item is T t)
            {
                value = t;
                return true;
            }
            if (item is IGH_Goo goo && goo.CastTo(out value)) return true;
            if (typeof(IGH_Goo).IsAssignableFrom(typeof(T)) && !typeof(T).IsAbstract && !typeof(T).IsInterface)
            {
                var target = (IGH_Goo)Activator.CreateInstance(typeof(T));
                if (target.CastFrom(item))
                {
                    value = (T)target;
                    return true;
                }
            }
            return false;
        }

        private void ConversionFailed(IGH_Param p, object item, Type to)
        {
            string from = item is IGH_Goo g ? g.TypeName : item.GetType().Name;
            _component.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Data conversion failed from {from} to {to.Name}");
        }

        public bool GetData<T>(int index, ref T destination)
        {
            if (index < 0 || index >= Inputs.Count) return false;
            var p = Inputs[index];
            var branch = Branch(p);
            if (branch.Count == 0) return false;
            var item = branch[Math.Min(_item, branch.Count - 1)];
            if (item == null) return false;
            if (!Convert(item, out T value))
            {
                ConversionFailed(p, item, typeof(T));
                return false;
            }
            destination = value;
            return true;
        }

        public bool GetData<T>(string name, ref T destination) => GetData(IndexOf(name), ref destination);

        public bool GetDataList<T>(int index, List<T> list)
        {
            if (index < 0 || index >= Inputs.Count) return false;
            var p = Inputs[index];
            var branch = Branch(p);
            if (branch.Count == 0) return false;
            foreach (var item in branch)
            {
                if (item == null)
                {
                    list.Add(default(T));
                    continue;
                }
                if (Convert(item, out T value)) list.Add(value);
                else ConversionFailed(p, item, typeof(T));
            }
            return true;
        }

        public bool GetDataList<T>(string name, List<T> list) => GetDataList(IndexOf(name), list);

        public bool GetDataTree<T>(int index, out GH_Structure<T> tree) where T : IGH_Goo
        {
            tree = new GH_Structure<T>();
            if (index < 0 || index >= Inputs.Count) return false;
            var data = Inputs[index].VolatileData;
            if (data is GH_Structure<T> same) tree = same;
            else
            {
                for (int i = 0; i < data.PathCount; i++)
                {
                    var branch = tree.EnsurePath(data.get_Path(i));
                    foreach (var item in data.get_Branch(i))
                    {
                        Convert(item, out T value);
                        branch.Add(value);
                    }
                }
            }
            return data.PathCount > 0;
        }

        public bool SetData(int index, object data)
        {
            if (index < 0 || index >= _component.Params.Output.Count) return false;
            _component.Params.Output[index].AddVolatileDataList(CurrentPath, new[] { data });
            return true;
        }

        /// <summary>
        /// A list set while a branch is iterated item by item gets a branch of its own.
        /// </summary>
        public bool SetDataList(int index, IEnumerable data)
        {
            if (index < 0 || index >= _component.Params.Output.Count) return false;
            var path = _manyItems ? CurrentPath.AppendElement(_item) : CurrentPath;
            _component.Params.Output[index].AddVolatileDataList(path, data ?? new object[0]);
            return true;
        }

        public bool SetDataTree(int index, IGH_DataTree tree)
        {
            if (index < 0 || index >= _component.Params.Output.Count) return false;
            foreach (var path in tree.Paths) _component.Params.Output[index].AddVolatileDataList(path, tree.get_Branch(path));
            return true;
        }

        public bool SetDataTree(int index, IGH_Structure tree)
        {
            if (index < 0 || index >= _component.Params.Output.Count) return false;
            _component.Params.Output[index].AddVolatileDataTree(tree);
            return true;
        }
    }
}
