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
        Proceed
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
        IGH_DocumentObject Upgrade(IGH_DocumentObject target, GH_Document document);
    }
}

namespace Grasshopper.Kernel
{
    using System.Collections.Generic;

    /// <summary>
    /// Helpers for upgraders: replacing a component and moving wires.
    /// </summary>
    public static class GH_UpgradeUtil
    {
        /// <summary>
        /// Puts a new component of the given id where the old one was and removes the old one;
        /// with swapParameters the wires move over parameter by parameter.
        /// </summary>
        public static IGH_Component SwapComponents(IGH_Component oldComponent, Guid newId, bool swapParameters)
        {
            var document = oldComponent.OnPingDocument();
            var newComponent = (IGH_Component)Instances.ComponentServer.EmitObject(newId);
            newComponent.NickName = oldComponent.NickName;
            document.AddObject(newComponent, false, document.Objects.IndexOf(oldComponent));
            newComponent.Attributes.Pivot = oldComponent.Attributes.Pivot;
            newComponent.Attributes.ExpireLayout();
            if (swapParameters)
            {
                for (int i = 0; i < Math.Min(oldComponent.Params.Input.Count, newComponent.Params.Input.Count); i++)
                    MigrateSources(oldComponent.Params.Input[i], newComponent.Params.Input[i]);
                for (int i = 0; i < Math.Min(oldComponent.Params.Output.Count, newComponent.Params.Output.Count); i++)
                    MigrateRecipients(oldComponent.Params.Output[i], newComponent.Params.Output[i]);
            }
            document.RemoveObject(oldComponent, false);
            return newComponent;
        }

        public static void MigrateSources(IGH_Param from, IGH_Param to)
        {
            var sources = from.Sources.ToList();
            from.RemoveAllSources();
            MigrateSources(sources, to);
        }

        public static void MigrateSources(List<IGH_Param> sources, IGH_Param to)
        {
            foreach (var source in sources) to.AddSource(source);
        }

        public static void MigrateRecipients(IGH_Param from, IGH_Param to)
        {
            var recipients = from.Recipients.ToList();
            foreach (var recipient in recipients) recipient.RemoveSource(from);
            MigrateRecipients(recipients, to);
        }

        /// <summary>
        /// Each recipient takes its data from the new parameter.
        /// </summary>
        public static void MigrateRecipients(List<IGH_Param> recipients, IGH_Param to)
        {
            foreach (var recipient in recipients) recipient.AddSource(to);
        }
    }
}
