// Stand-in for how Grasshopper loads a plug-in and keeps its editor: the assembly info and
// priority hooks, the component server, and Instances. Written from the calls that selreTo makes.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;

namespace Grasshopper.Kernel
{
    public enum GH_LoadingInstruction
    {
        Proceed,
        Abort
    }

    /// <summary>
    /// The plug-in's own description of itself.
    /// </summary>
    public abstract class GH_AssemblyInfo
    {
        public virtual string Name => string.Empty;
        public virtual Bitmap Icon => null;
        public virtual string Description => string.Empty;
        public virtual Guid Id => Guid.Empty;
        public virtual string AuthorName => string.Empty;
        public virtual string AuthorContact => string.Empty;
        public virtual string Version => string.Empty;
    }

    /// <summary>
    /// Code that a plug-in runs when it is loaded.
    /// </summary>
    public abstract class GH_AssemblyPriority
    {
        public abstract GH_LoadingInstruction PriorityLoad();
    }

    /// <summary>
    /// The objects that can be placed, by their component id.
    /// </summary>
    public class GH_ComponentServer
    {
        private readonly Dictionary<Guid, Type> _objects = new Dictionary<Guid, Type>();

        public IEnumerable<Type> ObjectTypes => _objects.Values;

        public List<IGH_UpgradeObject> Upgraders { get; } = new List<IGH_UpgradeObject>();

        /// <summary>
        /// Registers a placeable object type by the id that a new instance reports.
        /// </summary>
        public void AddObjectType(Type type)
        {
            var sample = (IGH_DocumentObject)Activator.CreateInstance(type);
            _objects[sample.ComponentGuid] = type;
        }

        public IGH_DocumentObject EmitObject(Guid id) => _objects.TryGetValue(id, out var type) ? (IGH_DocumentObject)Activator.CreateInstance(type) : null;
    }
}

namespace Grasshopper
{
    using Grasshopper.Kernel;

    public delegate void CanvasCreatedEventHandler(GH_Canvas canvas);

    /// <summary>
    /// The editor's shared objects.
    /// </summary>
    public static class Instances
    {
        public static GH_ComponentServer ComponentServer { get; } = new GH_ComponentServer();

        public static GH_Canvas ActiveCanvas { get; private set; }

        public static GH_DocumentEditor DocumentEditor { get; private set; }

        public static event CanvasCreatedEventHandler CanvasCreated;

        /// <summary>
        /// Makes the editor and its canvas, then raises CanvasCreated.
        /// </summary>
        public static GH_Canvas CreateCanvas(GH_DocumentEditor editor)
        {
            DocumentEditor = editor;
            ActiveCanvas = new GH_Canvas { Document = new GH_Document() };
            CanvasCreated?.Invoke(ActiveCanvas);
            return ActiveCanvas;
        }

        public static void RedrawAll() { }
    }
}

namespace Grasshopper.Kernel
{
    /// <summary>
    /// Replaces an obsolete object with its successor.
    /// </summary>
    public interface IGH_UpgradeObject
    {
        Guid UpgradeFrom { get; }
        Guid UpgradeTo { get; }
        DateTime Version { get; }
        IGH_DocumentObject Upgrade(IGH_DocumentObject target, GH_Document document);
    }
}
