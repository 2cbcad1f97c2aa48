// Stand-in for Rhino's render content (Rhino.Render): render materials with a name and a colour,
// the document's list of them, and the content events. Written from the calls that selreTo makes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Rhino.DocObjects;

namespace Rhino.Render
{
    /// <summary>
    /// Delete and Deleted share one value, so a switch on the reason treats them as one case.
    /// </summary>
    public enum RenderContentChangeReason
    {
        None,
        Attach,
        Delete,
        Deleted = Delete
    }

    public class RenderContentEventArgs : EventArgs
    {
        internal RenderContentEventArgs(RhinoDoc document, RenderContent content, RenderContentChangeReason reason)
        {
            Document = document;
            Content = content;
            Reason = reason;
        }

        public RhinoDoc Document { get; }

        public RenderContent Content { get; }

        public RenderContentChangeReason Reason { get; }
    }

    /// <summary>
    /// A named piece of render content with its events.
    /// </summary>
    public abstract class RenderContent
    {
        public Guid Id { get; set; } = Guid.NewGuid();

        public string Name { get; set; } = string.Empty;

        public static event EventHandler<RenderContentEventArgs> ContentAdded;
        public static event EventHandler<RenderContentEventArgs> ContentDeleted;
        public static event EventHandler<RenderContentEventArgs> ContentChanged;
        /// <summary>
        /// Setting Name raises no event in this stub, so ContentRenamed never fires, unlike
        /// RhinoCommon, which raises it when render content is renamed.
        /// </summary>
        public static event EventHandler<RenderContentEventArgs> ContentRenamed;

        internal static void Raise(RenderContentChangeReason reason, RhinoDoc doc, RenderContent content)
        {
            var args = new RenderContentEventArgs(doc, content, reason);
            switch (reason)
            {
                case RenderContentChangeReason.Attach: ContentAdded?.Invoke(doc, args); break;
                case RenderContentChangeReason.Delete: ContentDeleted?.Invoke(doc, args); break;
                default: ContentChanged?.Invoke(doc, args); break;
            }
        }
    }

    /// <summary>
    /// A material for rendering, kept as its name and diffuse colour.
    /// </summary>
    public class RenderMaterial : RenderContent
    {
        public Color DiffuseColor { get; set; } = Color.White;

        /// <summary>
        /// A copy with a new id.
        /// </summary>
        public RenderContent MakeCopy() => new RenderMaterial { Name = Name, DiffuseColor = DiffuseColor };

        public bool Replace(RenderContent newContent)
        {
            if (!(newContent is RenderMaterial other)) return false;
            DiffuseColor = other.DiffuseColor;
            return true;
        }

        public static RenderMaterial FromMaterial(Material material) => new RenderMaterial { Id = material.RenderMaterialInstanceId, Name = material.Name, DiffuseColor = material.DiffuseColor };

        /// <summary>
        /// The texture-generation argument is ignored here, and only the diffuse colour is carried
        /// over, as the base colour.
        /// </summary>
        public PhysicallyBasedMaterial ConvertToPhysicallyBased(RenderTexture.TextureGeneration tg) => new PhysicallyBasedMaterial { BaseColor = new Display.Color4f(DiffuseColor) };
    }

    public class PhysicallyBasedMaterial
    {
        public Display.Color4f BaseColor { get; set; }
    }

    /// <summary>
    /// The render materials of a document.
    /// </summary>
    public class RenderMaterialTable : IEnumerable<RenderMaterial>
    {
        private readonly List<RenderMaterial> _items = new List<RenderMaterial>();
        private readonly RhinoDoc _document;

        internal RenderMaterialTable(RhinoDoc document)
        {
            _document = document;
        }

        public int Count => _items.Count;

        public RenderMaterial this[int index] => _items[index];

        public bool Add(RenderMaterial material)
        {
            if (material == null || _items.Any(m => m.Id == material.Id)) return false;
            _items.Add(material);
            RenderContent.Raise(RenderContentChangeReason.Attach, _document, material);
            return true;
        }

        public IEnumerator<RenderMaterial> GetEnumerator() => _items.ToList().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

namespace Rhino.Render.RenderTexture
{
    public enum TextureGeneration
    {
        Allow
    }
}
