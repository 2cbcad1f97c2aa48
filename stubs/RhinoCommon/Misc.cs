// Stand-ins for the parts of RhinoCommon that selreTo touches for display and input: drawing
// does nothing visible, and interactive picks take the objects already selected in the document.
using System;
using System.Drawing;
using System.Linq;
using Rhino.DocObjects;
using Rhino.Geometry;

namespace Rhino.Display
{
    public struct Color4f
    {
        public Color4f(Color color)
        {
            R = color.R / 255f;
            G = color.G / 255f;
            B = color.B / 255f;
            A = color.A / 255f;
        }

        public float R, G, B, A;

        public Color AsSystemColor() => Color.FromArgb((int)Math.Round(A * 255), (int)Math.Round(R * 255), (int)Math.Round(G * 255), (int)Math.Round(B * 255));
    }

    public class DisplayMaterial
    {
        public Color Diffuse { get; set; } = Color.White;
    }

    /// <summary>
    /// The viewport's drawing calls; nothing is drawn.
    /// </summary>
    public class DisplayPipeline
    {
        public void DrawBox(BoundingBox box, Color color) { }
        public void DrawAnnotation(AnnotationBase annotation, Color color) { }
        public void DrawDot(TextDot dot, Color fillColor, Color textColor, Color borderColor) { }
        public void DrawHatch(Hatch hatch, Color hatchColor, Color boundaryColor) { }
        public void DrawExtrusionWires(Extrusion extrusion, Color color) { }
    }
}

namespace Rhino.Commands
{
    /// <summary>
    /// Rhino's commands; RunScript finishes before it returns, so none is ever left running.
    /// </summary>
    public abstract class Command
    {
        public static bool InScriptRunnerCommand() => false;
    }

    public enum Result
    {
        Success,
        Cancel
    }
}

namespace Rhino.Input
{
    using Rhino.Commands;

    /// <summary>
    /// Interactive picks. There is no user to pick, so they take the objects already selected in
    /// the active document (Rhino's pre-selection), and cancel when none is.
    /// </summary>
    public static class RhinoGet
    {
        public static Result GetOneObject(string prompt, bool acceptNothing, ObjectType filter, out ObjRef rhObject)
        {
            var selected = Selected(filter);
            rhObject = selected.FirstOrDefault();
            return rhObject == null ? Result.Cancel : Result.Success;
        }

        public static Result GetMultipleObjects(string prompt, bool acceptNothing, ObjectType filter, out ObjRef[] rhObjects)
        {
            rhObjects = Selected(filter);
            return rhObjects.Length == 0 ? Result.Cancel : Result.Success;
        }

        private static ObjRef[] Selected(ObjectType filter)
            => RhinoDoc.ActiveDoc?.Objects.GetSelectedObjects(false, false).Where(o => (o.ObjectType & filter) != 0).Select(o => new ObjRef(o)).ToArray() ?? new ObjRef[0];
    }
}
