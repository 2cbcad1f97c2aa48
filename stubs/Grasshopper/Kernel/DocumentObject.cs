// Stand-in for Grasshopper's document objects (Grasshopper.Kernel): the base of every component
// and parameter, with its runtime messages, menus and expiry. Written from the calls that selreTo
// makes, not the real Grasshopper library.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Grasshopper.Kernel.Attributes;

namespace Grasshopper.Kernel
{
    public enum GH_RuntimeMessageLevel
    {
        Blank,
        Remark,
        Warning,
        Error
    }

    /// <summary>
    /// Stops at quarternary; the real GH_Exposure also has quinary, senary, septenary and obscure,
    /// so code that uses those levels has nothing to compile against here.
    /// </summary>
    public enum GH_Exposure
    {
        hidden = -1,
        primary = 2,
        secondary = 4,
        tertiary = 8,
        quarternary = 16
    }

    /// <summary>
    /// Four event types only; the real GH_ObjectEventType has many more, such as Selected, Enabled
    /// and Preview, so a handler here never sees those.
    /// </summary>
    public enum GH_ObjectEventType
    {
        Custom,
        NickName,
        Sources,
        Layout
    }

    /// <summary>
    /// No Collected or Failed phase here, unlike the real GH_SolutionPhase; an object whose
    /// ComputeData throws still ends as Computed in this stub, with the exception text as an error
    /// message.
    /// </summary>
    public enum GH_SolutionPhase
    {
        Blank,
        Collecting,
        Computing,
        Computed
    }

    public class GH_ObjectChangedEventArgs : EventArgs
    {
        public GH_ObjectChangedEventArgs(IGH_DocumentObject sender, GH_ObjectEventType type)
        {
            Sender = sender;
            Type = type;
        }

        public IGH_DocumentObject Sender { get; }

        public GH_ObjectEventType Type { get; }
    }

    public class GH_SolutionExpiredEventArgs : EventArgs
    {
        public GH_SolutionExpiredEventArgs(bool recompute)
        {
            Recompute = recompute;
        }

        public bool Recompute { get; }
    }

    public delegate void GH_ObjectChangedEventHandler(IGH_DocumentObject sender, GH_ObjectChangedEventArgs e);

    public delegate void GH_SolutionExpiredEventHandler(IGH_DocumentObject sender, GH_SolutionExpiredEventArgs e);

    public interface IGH_InstanceDescription
    {
        string Name { get; set; }
        string NickName { get; set; }
        string Description { get; set; }
        string Category { get; set; }
        string SubCategory { get; set; }
        Guid InstanceGuid { get; }
    }

    /// <summary>
    /// The names of an object, handed to a document object's constructor.
    /// </summary>
    public class GH_InstanceDescription : IGH_InstanceDescription
    {
        public GH_InstanceDescription(string name, string nickname, string description, string category, string subCategory)
        {
            Name = name;
            NickName = nickname;
            Description = description;
            Category = category;
            SubCategory = subCategory;
        }

        public string Name { get; set; }
        public string NickName { get; set; }
        public string Description { get; set; }
        public string Category { get; set; }
        public string SubCategory { get; set; }
        public Guid InstanceGuid { get; } = Guid.NewGuid();
    }

    /// <summary>
    /// An object on the canvas.
    /// </summary>
    public interface IGH_DocumentObject : IGH_InstanceDescription
    {
        Guid ComponentGuid { get; }
        GH_Exposure Exposure { get; }
        IGH_Attributes Attributes { get; }
        void CreateAttributes();
        GH_Document OnPingDocument();
        bool AppendMenuItems(ToolStripDropDown menu);
        void AddedToDocument(GH_Document document);
        void RemovedFromDocument(GH_Document document);
        void ExpireSolution(bool recompute);
        event GH_ObjectChangedEventHandler ObjectChanged;
    }

    /// <summary>
    /// An object told when the instance ids change, as when it is pasted or duplicated.
    /// </summary>
    public interface IGH_InstanceGuidDependent
    {
    }

    /// <summary>
    /// An object that computes: it carries runtime messages and can be locked.
    /// </summary>
    public interface IGH_ActiveObject : IGH_DocumentObject
    {
        bool Locked { get; set; }
        GH_SolutionPhase Phase { get; set; }
        IList<string> RuntimeMessages(GH_RuntimeMessageLevel level);
        void ClearData();
        void CollectData();
    }

    public abstract class GH_DocumentObject : IGH_DocumentObject
    {
        private string _nickName;
        internal GH_Document m_document;
        protected IGH_Attributes m_attributes;

        protected GH_DocumentObject(IGH_InstanceDescription tag)
            : this(tag.Name, tag.NickName, tag.Description, tag.Category, tag.SubCategory)
        { }

        protected GH_DocumentObject(string name, string nickname, string description, string category, string subCategory)
        {
            Name = name;
            _nickName = nickname;
            Description = description;
            Category = category;
            SubCategory = subCategory;
        }

        public string Name { get; set; }

        /// <summary>
        /// A change raises ObjectChanged with the NickName event type.
        /// </summary>
        public string NickName
        {
            get { return _nickName; }
            set
            {
                if (_nickName == value) return;
                _nickName = value;
                OnObjectChanged(GH_ObjectEventType.NickName);
            }
        }

        public string Description { get; set; }
        public string Category { get; set; }
        public string SubCategory { get; set; }
        public Guid InstanceGuid { get; private set; } = Guid.NewGuid();

        public abstract Guid ComponentGuid { get; }

        public virtual GH_Exposure Exposure => GH_Exposure.primary;

        protected virtual Bitmap Icon => null;

        public IGH_Attributes Attributes
        {
            get { return m_attributes; }
            set { m_attributes = value; }
        }

        public abstract void CreateAttributes();

        /// <summary>
        /// The document of the object, or of the component that owns the parameter.
        /// </summary>
        public GH_Document OnPingDocument() => m_document ?? (this as GH_ActiveObject)?.TopLevelObject.m_document;

        public event GH_ObjectChangedEventHandler ObjectChanged;

        public event GH_SolutionExpiredEventHandler SolutionExpired;

        public void OnObjectChanged(GH_ObjectEventType type)
        {
            ObjectChanged?.Invoke(this, new GH_ObjectChangedEventArgs(this, type));
        }

        protected void OnSolutionExpired(bool recompute)
        {
            SolutionExpired?.Invoke(this, new GH_SolutionExpiredEventArgs(recompute));
        }

        public virtual void AddedToDocument(GH_Document document) { }

        public virtual void RemovedFromDocument(GH_Document document) { }

        public virtual void ExpireSolution(bool recompute)
        {
            OnSolutionExpired(recompute);
            if (recompute) m_document?.NewSolution(false);
        }

        /// <summary>
        /// Fills a context menu: the object's own items only.
        /// </summary>
        public virtual bool AppendMenuItems(ToolStripDropDown menu)
        {
            // The real method also adds Grasshopper's standard items around these; in this stub a
            // menu holds only what AppendAdditionalMenuItems puts in.
            AppendAdditionalMenuItems(menu);
            return true;
        }

        public virtual void AppendAdditionalMenuItems(ToolStripDropDown menu) { }

        /// <summary>
        /// Returns nothing here, while the real method returns the Guid of the new undo record; an
        /// object outside a document records nothing.
        /// </summary>
        public void RecordUndoEvent(string name)
        {
            m_document?.UndoUtil.RecordEvent(new Undo.GH_UndoRecord(name));
        }

        public static ToolStripMenuItem Menu_AppendItem(ToolStrip menu, string text, EventHandler click)
            => Menu_AppendItem(menu, text, click, true, false);

        public static ToolStripMenuItem Menu_AppendItem(ToolStrip menu, string text, EventHandler click, bool enabled, bool @checked)
        {
            var item = new ToolStripMenuItem(text) { Enabled = enabled, Checked = @checked };
            if (click != null) item.Click += click;
            menu.Items.Add(item);
            return item;
        }

        public static ToolStripSeparator Menu_AppendSeparator(ToolStrip menu)
        {
            var separator = new ToolStripSeparator();
            menu.Items.Add(separator);
            return separator;
        }

        public override string ToString() => GetType().FullName;
    }

    /// <summary>
    /// Runtime messages, locking and the solution phase shared by components and parameters.
    /// </summary>
    public abstract class GH_ActiveObject : GH_DocumentObject, IGH_ActiveObject
    {
        private readonly List<KeyValuePair<GH_RuntimeMessageLevel, string>> _messages = new List<KeyValuePair<GH_RuntimeMessageLevel, string>>();
        private bool _locked;

        protected GH_ActiveObject(IGH_InstanceDescription tag) : base(tag) { }

        protected GH_ActiveObject(string name, string nickname, string description, string category, string subCategory)
            : base(name, nickname, description, category, subCategory)
        { }

        public bool Locked
        {
            get { return _locked; }
            set
            {
                if (_locked == value) return;
                _locked = value;
                ExpireSolution(false);
            }
        }

        public GH_SolutionPhase Phase { get; set; } = GH_SolutionPhase.Blank;

        public IList<string> RuntimeMessages(GH_RuntimeMessageLevel level)
            => _messages.Where(m => m.Key == level).Select(m => m.Value).ToList();

        /// <summary>
        /// The same message at the same level is kept once.
        /// </summary>
        public void AddRuntimeMessage(GH_RuntimeMessageLevel level, string text)
        {
            var message = new KeyValuePair<GH_RuntimeMessageLevel, string>(level, text);
            if (!_messages.Contains(message)) _messages.Add(message);
        }

        public void ClearRuntimeMessages() => _messages.Clear();

        /// <summary>
        /// Clears messages and data, marks the object blank (to be solved) and expires everything
        /// downstream of it.
        /// </summary>
        public override void ExpireSolution(bool recompute)
        {
            // An object that expires itself while it computes is being recomputed already.
            if (Phase == GH_SolutionPhase.Computing) return;
            if (Phase != GH_SolutionPhase.Blank)
            {
                ClearData();
                Phase = GH_SolutionPhase.Blank;
                foreach (var downstream in Downstream()) downstream.ExpireSolution(false);
            }
            base.ExpireSolution(recompute);
        }

        internal virtual GH_ActiveObject TopLevelObject => this;

        internal abstract IEnumerable<GH_ActiveObject> Downstream();

        internal abstract IEnumerable<GH_ActiveObject> Upstream();

        public virtual void ClearData() => ClearRuntimeMessages();

        public abstract void CollectData();

        public abstract void ComputeData();
    }
}
