// Stand-in for Grasshopper's GH_Document: its objects, and solutions that compute only what is
// expired, upstream first. Written from the calls that selreTo makes, not the real library.
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel.Undo;

namespace Grasshopper.Kernel
{
    public class GH_Document
    {
        public delegate void GH_ScheduleDelegate(GH_Document doc);

        private readonly List<IGH_DocumentObject> _objects = new List<IGH_DocumentObject>();
        private readonly List<GH_ScheduleDelegate> _scheduled = new List<GH_ScheduleDelegate>();
        private bool _solving;
        private bool _again;

        public IList<IGH_DocumentObject> Objects => _objects;

        public int ObjectCount => _objects.Count;

        /// <summary>
        /// The path of the saved definition; empty until it is saved.
        /// </summary>
        public string FilePath { get; set; } = string.Empty;

        public bool IsFilePathDefined => !string.IsNullOrEmpty(FilePath);

        public string DisplayName => IsFilePathDefined ? System.IO.Path.GetFileNameWithoutExtension(FilePath) : "unnamed";

        public GH_UndoUtil UndoUtil { get; } = new GH_UndoUtil();

        public bool AddObject(IGH_DocumentObject obj, bool update) => AddObject(obj, update, _objects.Count);

        /// <summary>
        /// Adds an object at an index of the object list: its attributes are created, then it is
        /// told that it was added, and it waits for the next solution.
        /// </summary>
        public bool AddObject(IGH_DocumentObject obj, bool update, int index)
        {
            if (_objects.Contains(obj)) return false;
            _objects.Insert(Math.Max(0, Math.Min(index, _objects.Count)), obj);
            ((GH_DocumentObject)obj).m_document = this;
            obj.CreateAttributes();
            obj.Attributes.PerformLayout();
            obj.AddedToDocument(this);
            if (obj is IGH_ActiveObject active) active.Phase = GH_SolutionPhase.Blank;
            if (update) NewSolution(false);
            return true;
        }

        /// <summary>
        /// Removes an object and its wires on both sides.
        /// </summary>
        public bool RemoveObject(IGH_DocumentObject obj, bool update)
        {
            if (!_objects.Remove(obj)) return false;
            var parameters = obj is IGH_Component c ? c.Params.Input.Concat(c.Params.Output) : obj is IGH_Param p ? new[] { p } : Enumerable.Empty<IGH_Param>();
            foreach (var param in parameters.ToList())
            {
                param.RemoveAllSources();
                foreach (var recipient in param.Recipients.ToList()) recipient.RemoveSource(param);
            }
            obj.RemovedFromDocument(this);
            ((GH_DocumentObject)obj).m_document = null;
            if (update) NewSolution(false);
            return true;
        }

        /// <summary>
        /// Drops the canvas caches; the stand-in keeps none.
        /// </summary>
        public void DestroyAttributeCache() { }

        public void DestroyObjectTable() { }

        public IGH_DocumentObject FindObject(Guid id, bool topLevelOnly) => _objects.FirstOrDefault(o => o.InstanceGuid == id);

        public List<IGH_DocumentObject> SelectedObjects() => _objects.Where(o => o.Attributes != null && o.Attributes.Selected).ToList();

        public void DeselectAll()
        {
            foreach (var o in _objects) o.Attributes.Selected = false;
        }

        /// <summary>
        /// The callback runs once the current solution is done, followed by a new solution.
        /// </summary>
        public void ScheduleSolution(int delay, GH_ScheduleDelegate callback)
        {
            if (callback != null) _scheduled.Add(callback);
        }

        public void ScheduleSolution(int delay) => _scheduled.Add(null);

        /// <summary>
        /// Computes every expired object, upstream objects first, then runs what was scheduled,
        /// each followed by another solution. A call during a solution makes it go round again.
        /// </summary>
        public void NewSolution(bool expireAllObjects)
        {
            if (_solving)
            {
                _again = true;
                return;
            }
            if (expireAllObjects)
            {
                foreach (var o in _objects.OfType<GH_ActiveObject>()) o.ExpireSolution(false);
            }
            _solving = true;
            try
            {
                do
                {
                    _again = false;
                    foreach (var o in _objects.OfType<GH_ActiveObject>().ToList()) Solve(o);
                }
                while (_again);
            }
            finally
            {
                _solving = false;
            }
            SolutionEnd?.Invoke(this, EventArgs.Empty);
            if (_scheduled.Count > 0)
            {
                var callbacks = _scheduled.ToList();
                _scheduled.Clear();
                foreach (var callback in callbacks) callback?.Invoke(this);
                NewSolution(false);
            }
        }

        private void Solve(GH_ActiveObject obj)
        {
            if (obj.Phase != GH_SolutionPhase.Blank || obj.m_document != this) return;
            obj.Phase = GH_SolutionPhase.Collecting;
            foreach (var upstream in obj.Upstream().ToList()) Solve(upstream);
            obj.Phase = GH_SolutionPhase.Computing;
            try
            {
                if (!obj.Locked) obj.ComputeData();
            }
            catch (Exception e)
            {
                obj.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, e.Message);
            }
            if (obj.Phase == GH_SolutionPhase.Computing) obj.Phase = GH_SolutionPhase.Computed;
        }

        /// <summary>
        /// Raised after each solution.
        /// </summary>
        public event EventHandler SolutionEnd;
    }
}
