/*
 * Draws one small icon for each step of a Param_DataDesc's shift, placed to the left of the
 * floating parameter. Shift reads the owner's current value when the owner is a Param_DataDesc;
 * otherwise it falls back to the copy taken in the constructor. Layout rebuilds the icon
 * rectangles and widens Bounds to the left to fit them. Render then draws an icon in each
 * rectangle, picking the image by the sign of Shift.
 */
using SelreTo.Components.Params;
using SelreTo.Properties;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;
using Grasshopper.Kernel.Types;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;

namespace SelreTo.Types.Components
{
    public class DescMessage : GH_FloatingParamAttributes
    {
        internal int shift;
        public bool Pressed { get; set; }
        public bool Active { get; set; }
        internal int Shift
        {
            get
            {
                // Reading the owner's field directly lets the icons follow later changes to the
                // shift without rebuilding these attributes.
                if (Owner is SelreTo.Components.Params.Param_DataDesc) return ((Param_DataDesc)Owner).shift;
                return shift;
            }
        }

        public string DisplayText
        {
            get
            {
                return "Shift: " + shift.ToString();
            }
        }

        private List<RectangleF> boxes = new List<RectangleF>();
        public DescMessage(Param_DataDesc owner) : base(owner)
        {
            Pressed = false;
            Active = false;
            shift = owner.shift;
        }

        protected override void Layout()
        {
            base.Layout();
            // Cleared on every layout so rectangles from an earlier layout do not pile up. A zero
            // shift leaves no icons.
            boxes = new List<RectangleF>();
            if (Shift == 0) return;

            // GH_Convert.ToPoint turns the pivot into a Point, and assigning it back snaps it to
            // whole-number coordinates.
            Pivot = GH_Convert.ToPoint(Pivot);

            // Example: Shift -2 runs twice. The first box sits at the old Left - 14. The union
            // then moves Left 18 further out, so the second box lands 18 left of the first.
            for(int i = 0; i < Math.Abs(Shift); i++)
            {
                boxes.Add(new RectangleF(Bounds.Left - 14f, Bounds.Top + 3f, 14f, 14f));
                RectangleF ellips = new RectangleF(Bounds.Left - 18f, Bounds.Top, 18f, 12f);
                Bounds = RectangleF.Union(Bounds, ellips);
            }
        }

        private RectangleF MessageBounds { get; set; }

        protected override void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel)
        {
            base.Render(canvas, graphics, channel);

            // Drawn on the Objects channel, after the body, so the icons stay on top of it.
            if (channel != GH_CanvasChannel.Objects) return;

            foreach (RectangleF r in boxes)
            {
                GH_Capsule button = GH_Capsule.CreateCapsule(r, GH_Palette.Transparent, 2, 4);
                // A positive shift uses ShiftFromStart and a negative one uses ShiftFromEnd. Every
                // box shows the same image.
                System.Drawing.Image i = Shift > 0 ? SelreTo.Properties.Resources.ShiftFromStart : SelreTo.Properties.Resources.ShiftFromEnd;
                button.Render(graphics, i, new GH_PaletteStyle(Color.LightGray));
                button.Dispose();

            }
        }

    }
}
