// Stand-in for Grasshopper's object attributes (Grasshopper.Kernel.Attributes): the laid-out box
// of an object on the canvas and its mouse handling. Drawing does nothing visible. Written from
// the calls that selreTo makes.
using System.Drawing;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;

namespace Grasshopper.Kernel
{
    public interface IGH_Attributes
    {
        RectangleF Bounds { get; set; }
        PointF Pivot { get; set; }
        bool Selected { get; set; }
        void ExpireLayout();
        void PerformLayout();
        GH_ObjectResponse RespondToMouseDown(GH_Canvas sender, GH_CanvasMouseEvent e);
        GH_ObjectResponse RespondToMouseUp(GH_Canvas sender, GH_CanvasMouseEvent e);
    }
}

namespace Grasshopper.Kernel.Attributes
{
    /// <summary>
    /// The box of one object: Layout sizes it around the pivot.
    /// </summary>
    public abstract class GH_Attributes<T> : IGH_Attributes where T : IGH_DocumentObject
    {
        private bool _layoutExpired = true;

        protected GH_Attributes(T owner)
        {
            Owner = owner;
        }

        public T Owner { get; }

        public RectangleF Bounds { get; set; }

        public PointF Pivot { get; set; }

        public bool Selected { get; set; }

        public void ExpireLayout() => _layoutExpired = true;

        public void PerformLayout()
        {
            if (!_layoutExpired) return;
            _layoutExpired = false;
            Layout();
        }

        protected abstract void Layout();

        protected virtual void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel) { }

        public virtual GH_ObjectResponse RespondToMouseDown(GH_Canvas sender, GH_CanvasMouseEvent e) => GH_ObjectResponse.Ignore;

        public virtual GH_ObjectResponse RespondToMouseUp(GH_Canvas sender, GH_CanvasMouseEvent e) => GH_ObjectResponse.Ignore;
    }

    /// <summary>
    /// A component's box: 24 units a parameter on its longer side, 100 wide.
    /// </summary>
    public class GH_ComponentAttributes : GH_Attributes<IGH_Component>
    {
        public GH_ComponentAttributes(IGH_Component owner) : base(owner) { }

        protected override void Layout()
        {
            int rows = System.Math.Max(1, System.Math.Max(Owner.Params.Input.Count, Owner.Params.Output.Count));
            Bounds = new RectangleF(Pivot.X - 50, Pivot.Y - rows * 12, 100, rows * 24);
            LayoutParams(Owner.Params.Input, Bounds.Left);
            LayoutParams(Owner.Params.Output, Bounds.Right - 20);
        }

        /// <summary>
        /// Each parameter gets a box 20 wide inside the component's edge, one row each.
        /// </summary>
        private void LayoutParams(System.Collections.Generic.List<IGH_Param> parameters, float left)
        {
            for (int i = 0; i < parameters.Count; i++)
            {
                var param = (GH_DocumentObject)parameters[i];
                if (param.Attributes == null) param.Attributes = new GH_LinkedParamAttributes(parameters[i]);
                param.Attributes.Bounds = new RectangleF(left, Bounds.Top + i * 24, 20, 24);
                param.Attributes.Pivot = new PointF(left + 10, Bounds.Top + i * 24 + 12);
            }
        }
    }

    /// <summary>
    /// A component parameter's box, laid out by its component.
    /// </summary>
    public class GH_LinkedParamAttributes : GH_Attributes<IGH_Param>
    {
        public GH_LinkedParamAttributes(IGH_Param owner) : base(owner) { }

        protected override void Layout() { }
    }

    /// <summary>
    /// A loose parameter's box, as wide as its nickname.
    /// </summary>
    public class GH_FloatingParamAttributes : GH_Attributes<IGH_Param>
    {
        public GH_FloatingParamAttributes(IGH_Param owner) : base(owner) { }

        protected override void Layout()
        {
            float width = System.Math.Max(50, 8 * (Owner.NickName ?? "").Length + 20);
            Bounds = new RectangleF(Pivot.X - width / 2, Pivot.Y - 10, width, 20);
        }
    }
}
