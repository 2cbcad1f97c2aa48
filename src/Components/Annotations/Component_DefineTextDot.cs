/*
 * Builds a Rhino text dot from text and a location, with an optional font face and height, and
 * outputs it wrapped as Grasshopper geometry. The location, font and size have defaults (origin,
 * "Arial", 14). The dot is checked for validity before the font settings are applied.
 */
using System;

using Grasshopper.Kernel;
using Rhino.Geometry;

using SelreTo.Types;
using SelreTo.Types.Components;

namespace SelreTo.Components.Annotations
{
    public class Component_DefineTextDot : SelreToComponent
    {
        public Component_DefineTextDot() : base("Define Text Dot", "TextDot", "Define text dot object", "selreTo", "04 Annotations") { }

        public override GH_Exposure Exposure => GH_Exposure.primary;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Text", "T", "Text", GH_ParamAccess.item);
            pManager.AddPointParameter("Location", "P", "TextDot Location", GH_ParamAccess.item, new Point3d(0.0, 0.0, 0.0));
            pManager.AddTextParameter("Font", "F", "Text font", GH_ParamAccess.item, "Arial");
            pManager.AddIntegerParameter("Size", "S", "Text size", GH_ParamAccess.item, 14);

            pManager[2].Optional = true;
            pManager[3].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.Register_GenericParam("TextDot", "T", "Text dot object");
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string text = null;
            if (!DA.GetData(0, ref text)) return;

            Point3d pt = new Point3d();
            if (!DA.GetData(1, ref pt)) return;

            var font = string.Empty;
            // The "Arial" default means an unconnected font input still fills this, so the empty
            // initial value is only kept if the input has no data.
            DA.GetData(2, ref font);

            var size = 14;
            DA.GetData(3, ref size);

            TextDot td = new TextDot(text, pt);
            // An invalid dot ends the solve with no output, before the font settings are touched.
            if (!td.IsValid) return;

            td.FontHeight = size;
            td.FontFace = font;

            DA.SetData(0, new SelreToGeometricGoo<TextDot>(td));
        }

        protected override System.Drawing.Bitmap Icon => Properties.Resources.ef_Define_Text_Dot;
        public override Guid ComponentGuid => new Guid("99100B33-7B13-4CF7-AED8-DFD794714443");
    }
}
