// Stand-in for Grasshopper's undo records (Grasshopper.Kernel.Undo): plain lists of the actions
// that a command records. Written from the calls that selreTo makes.
using System.Collections.Generic;

namespace Grasshopper.Kernel.Undo
{
    public interface IGH_UndoAction
    {
    }

    /// <summary>
    /// One undoable step made of actions.
    /// </summary>
    public class GH_UndoRecord
    {
        private readonly List<IGH_UndoAction> _actions = new List<IGH_UndoAction>();

        public GH_UndoRecord(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public int ActionCount => _actions.Count;

        public void AddAction(IGH_UndoAction action) => _actions.Add(action);
    }

    /// <summary>
    /// The document's undo history.
    /// </summary>
    public class GH_UndoUtil
    {
        public List<GH_UndoRecord> Records { get; } = new List<GH_UndoRecord>();

        public void RecordEvent(GH_UndoRecord record) => Records.Add(record);
    }
}

namespace Grasshopper.Kernel.Undo.Actions
{
    /// <summary>
    /// An action that remembers the object it was made for.
    /// </summary>
    public abstract class GH_ObjectUndoAction : IGH_UndoAction
    {
        protected GH_ObjectUndoAction(IGH_DocumentObject obj)
        {
            Object = obj;
        }

        public IGH_DocumentObject Object { get; }
    }

    public class GH_WireAction : GH_ObjectUndoAction
    {
        public GH_WireAction(IGH_Param param) : base(param) { }
    }

    public class GH_AddObjectAction : GH_ObjectUndoAction
    {
        public GH_AddObjectAction(IGH_DocumentObject obj) : base(obj) { }
    }

    public class GH_RemoveObjectAction : GH_ObjectUndoAction
    {
        public GH_RemoveObjectAction(IGH_DocumentObject obj) : base(obj) { }
    }

    public class GH_PivotAction : GH_ObjectUndoAction
    {
        public GH_PivotAction(IGH_DocumentObject obj) : base(obj) { }
    }
}
