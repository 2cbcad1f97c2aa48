// Stand-in for Grasshopper's editor window (Grasshopper.GUI and .GUI.Canvas): a canvas that
// holds the document, the editor with its menu strip, and drawing helpers that draw nothing.
// Written from the calls that selreTo makes.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Grasshopper.Kernel;

namespace Grasshopper.GUI.Canvas
{
    public enum GH_CanvasChannel
    {
        Groups,
        Wires,
        Objects
    }

    public enum GH_ObjectResponse
    {
        Ignore,
        Capture,
        Release
    }

    public enum GH_Palette
    {
        Normal,
        Black,
        Grey,
        Transparent
    }

    public class GH_PaletteStyle
    {
        public GH_PaletteStyle(Color fill)
        {
            Fill = fill;
        }

        public Color Fill { get; }
    }

    /// <summary>
    /// The view of a document.
    /// </summary>
    public class GH_Canvas
    {
        public GH_Document Document { get; set; }

        public void Refresh() { }
    }

    /// <summary>
    /// A shape drawn on the canvas; here it draws nothing.
    /// </summary>
    public class GH_Capsule : IDisposable
    {
        public static GH_Capsule CreateCapsule(RectangleF box, GH_Palette palette, int radius, int highlight) => new GH_Capsule();

        public static GH_Capsule CreateTextCapsule(RectangleF box, RectangleF textBox, GH_Palette palette, string text, int radius, int highlight) => new GH_Capsule();

        public void Render(Graphics graphics, bool selected, bool locked, bool hidden) { }

        public void Render(Graphics graphics, Image icon, GH_PaletteStyle style) { }

        public void Dispose() { }
    }
}

namespace Grasshopper.GUI
{
    using Grasshopper.GUI.Canvas;

    /// <summary>
    /// A mouse event on the canvas, at a point in canvas coordinates.
    /// </summary>
    public class GH_CanvasMouseEvent
    {
        public GH_CanvasMouseEvent(MouseButtons button, PointF canvasLocation)
        {
            Button = button;
            CanvasLocation = canvasLocation;
        }

        public MouseButtons Button { get; }

        public PointF CanvasLocation { get; }
    }

    public class GH_MenuStrip : MenuStrip
    {
    }

    public class GH_MenuShortcutEventArgs : EventArgs
    {
        public List<ToolStripMenuItem> Items { get; } = new List<ToolStripMenuItem>();

        public void AppendItem(ToolStripMenuItem item) => Items.Add(item);
    }

    /// <summary>
    /// The editor window: its controls hold the main menu strip.
    /// </summary>
    public class GH_DocumentEditor
    {
        public List<Control> Controls { get; } = new List<Control>();

        public static event EventHandler<GH_MenuShortcutEventArgs> AggregateShortcutMenuItems;
    }
}
