/*
 * Adds a clickable button strip under a component's body and reports clicks to the owning
 * SelreToComponent. Layout makes the body 22 units taller and places the button rectangle in that
 * extra strip. Render then draws the button as a text capsule. A left press inside the button sets
 * Pressed and captures the mouse. The matching release inside the button clears Pressed, sets
 * Active and raises ButtonPressed, which the constructor wires to the owner's OnButtonActivate so
 * the solution expires. Active stays true until the owner's AfterSolveInstance resets it, so the
 * run triggered by the click can read it through IsButtonActive.
 */
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas; 
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace SelreTo.Types.Components
{
    public class ComponentButton : GH_ComponentAttributes
    {
        private string _text;
        public bool Pressed { get; set; }
        public bool Active { get; set; }

        public string DisplayText
        {
            get
            {
                // Null or empty text falls back to "Activate", so the capsule never renders
                // without a label.
                if (!string.IsNullOrEmpty(_text)) return _text;
                return "Activate";
            }
            set { _text = value; }
        }

        public ComponentButton(SelreToComponent owner, string displayText) : base(owner)
        {
            Pressed = false;
            Active = false;
            DisplayText = displayText;
            // Every handled release ends in the owner's OnButtonActivate, which calls
            // ExpireSolution(true).
            ButtonPressed += owner.OnButtonActivate;
        }

        protected override void Layout()
        {
            base.Layout();

            Rectangle bounds = GH_Convert.ToRectangle(Bounds);
            // Example: a body 60 high becomes 82. The button takes the bottom 22, and Inflate(-2,
            // -2) trims 2 from each side, leaving an area 18 high inset from the body edges.
            bounds.Height += 22;

            Rectangle button = bounds;
            button.Y = button.Bottom - 22;
            button.Height = 22;
            button.Inflate(-2, -2);

            Bounds = bounds;
            ButtonBounds = button;
        }

        private Rectangle ButtonBounds { get; set; }

        protected override void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel)
        {
            base.Render(canvas, graphics, channel);

            // Drawing only on the Objects channel, after the body, paints the button once per
            // redraw and on top of the body.
            if (channel != GH_CanvasChannel.Objects) return;

            // Grey while the mouse is held down and black otherwise, which gives feedback between
            // press and release.
            GH_Capsule button = GH_Capsule.CreateTextCapsule(ButtonBounds, ButtonBounds, Pressed ? GH_Palette.Grey : GH_Palette.Black, DisplayText, 2, 0);
            button.Render(graphics, Selected, Owner.Locked, false);
            button.Dispose();
        }

        public override GH_ObjectResponse RespondToMouseUp(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            if (e.Button != MouseButtons.Left) return base.RespondToMouseUp(sender, e);
            if (!((RectangleF)ButtonBounds).Contains(e.CanvasLocation)) return base.RespondToMouseUp(sender, e);

            Pressed = false;
            // Set before the event fires, so the solve it triggers already sees the button as
            // active.
            Active = true;
            ButtonPressed?.Invoke(this, EventArgs.Empty);
            sender.Refresh();
            return GH_ObjectResponse.Release;
        }

        public override GH_ObjectResponse RespondToMouseDown(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            if (e.Button != MouseButtons.Left) return base.RespondToMouseDown(sender, e);
            if (!((RectangleF)ButtonBounds).Contains(e.CanvasLocation)) return base.RespondToMouseDown(sender, e);

            Pressed = true;
            sender.Refresh();
            // Capture makes the canvas send the following mouse-up to these attributes.
            return GH_ObjectResponse.Capture;
        }

        public event EventHandler ButtonPressed;
    }
}
