/*
 * Creates a text annotation and outputs it as a text object, as curves or as surfaces, depending
 * on a mode picked from the context menu. The mode is stored under the key "OutputType", defaults
 * to "Text", and is also shown as the component message. Three inputs are fixed: text, plane and
 * style. Up to five more optional inputs (justification, size, font, mask color, mask margin) can
 * be appended one at a time at the end. CreateParameter gives each index a fixed role, and
 * SolveInstance reads those same indices only when the input count shows they exist.
 * VariableParameterMaintenance re-attaches the justification value list after parameters change.
 */
using System;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;

using SelreTo.Interaction;
using SelreTo.Types;
using SelreTo.Types.Components;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using SelreTo.Utilities;

namespace SelreTo.Components.Annotations
{
    public partial class Component_DefineText : SelreToComponent, IGH_VariableParameterComponent
    {
        /// <summary>
        /// Unlike the dimension components, this one adds no Internalize toggle.
        /// </summary>
        public Component_DefineText() : base("Define Text Object", "Text", "Define text object.", "selreTo", "04 Annotations") { }

        public override GH_Exposure Exposure => GH_Exposure.primary;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Text", "T", "Text", GH_ParamAccess.item);
            pManager.AddPlaneParameter("Plane", "P", "Plane for text placement", GH_ParamAccess.item, Plane.WorldXY);
            pManager.AddTextParameter("Dimension Style", "[]DS", "Dimension style. If none provided, then the active style is used.", GH_ParamAccess.item);

            // The style input must already exist at index 2 when the value list is attached, so
            // this call comes after the three AddXxxParameter calls.
            RegisterAutoFills();

            pManager[1].Optional = true;
            pManager[2].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.Register_GenericParam("Text", "T", "Text Object");
        }

        internal override void RegisterAutoFills()
        {
            AutoFillValueList.RegisterParam(this.Params.Input[2], AutoFillValueList.ValueListType.DimStyles);
        }

        public override void AppendAdditionalMenuItems(ToolStripDropDown menu)
        {
            base.AppendAdditionalMenuItems(menu);
            Menu_AppendSeparator(menu);
            // Each item is checked when the stored mode matches it. If no mode is stored, the
            // default "Text" makes Text Output the checked item.
            Menu_AppendItem(menu, "Text Output", Text_Clicked, true, this.GetValue("OutputType", "Text") == "Text");
            Menu_AppendItem(menu, "Curve Output", Curve_Clicked, true, this.GetValue("OutputType", "Text") == "Curve");
            Menu_AppendItem(menu, "Surface Output", Surface_Clicked, true, this.GetValue("OutputType", "Text") == "Surface");
            Menu_AppendSeparator(menu);
        }

        /// <summary>
        /// This and the two handlers below differ only in the stored value. Each records an undo
        /// step first, stores the mode, mirrors it into Message, and expires the solution so the
        /// output is recomputed in the new form.
        /// </summary>
        private void Text_Clicked(Object sender, EventArgs e)
        {
            RecordUndoEvent("output mode");
            this.SetValue("OutputType", "Text");
            this.Message = this.GetValue("OutputType", "Text");
            ExpireSolution(true);
        }

        private void Curve_Clicked(Object sender, EventArgs e)
        {
            RecordUndoEvent("output mode");
            this.SetValue("OutputType", "Curve");
            this.Message = this.GetValue("OutputType", "Text");
            ExpireSolution(true);
        }

        private void Surface_Clicked(Object sender, EventArgs e)
        {
            RecordUndoEvent("output mode");
            this.SetValue("OutputType", "Surface");
            this.Message = this.GetValue("OutputType", "Text");
            ExpireSolution(true);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string text = null;
            // Text is required. The plane defaults to WorldXY, so it normally yields a value; if
            // it has no data, the solve still stops.
            if (!DA.GetData(0, ref text)) return;

            Plane plane = Plane.Unset;
            if (!DA.GetData(1, ref plane)) return;

            string dimStyleString = string.Empty;
            DA.GetData(2, ref dimStyleString);

            string justString = "";
            // Inputs 3 to 7 exist only after the user adds them. Each one is guarded by the input
            // count, and each falls back to a neutral value ("" , 0, empty name, Color.Empty) that
            // the steps below treat as "no override".
            if (this.Params.Input.Count > 3)
                if (!DA.GetData(3, ref justString)) justString = "";

            var size = 0.0;
            if (this.Params.Input.Count > 4)
                if (!DA.GetData(4, ref size)) size = 0.0;

            var fontString = string.Empty;
            if (this.Params.Input.Count > 5)
                if (!DA.GetData(5, ref fontString)) fontString = string.Empty;

            Color maskColor = Color.Empty;
            if (this.Params.Input.Count > 6)
                if (!DA.GetData(6, ref maskColor)) maskColor = Color.Empty;

            var maskMargin = 0.0;
            if (this.Params.Input.Count > 7)
                if (!DA.GetData(7, ref maskMargin)) maskMargin = 0.0;

            TextEntity textEntity = new TextEntity();
            textEntity.PlainText = text;
            textEntity.Plane = plane;

            var dimStyle = Utilities.Annotations.GetDimensionStyle(dimStyleString);
            // Setting the parent style first lets the later overrides for height, mask, alignment
            // and font apply on top of it.
            textEntity.ParentDimensionStyle = dimStyle;

            // Only a nonzero size overrides the style's text height. A size of 0 keeps the style's
            // height.
            if (size != 0.0)
                textEntity.TextHeight = size;

            // The mask is only enabled when a color arrives. The margin alone has no effect, and
            // without a margin input the offset is 0.
            if (maskColor != Color.Empty)
            {
                textEntity.MaskEnabled = true;
                textEntity.MaskColorSource = DimensionStyle.MaskType.MaskColor;
                textEntity.MaskColor = maskColor;
                textEntity.MaskOffset = maskMargin;
            }

            if (justString != "")
            {
                // MapJustification turns the justification string into separate vertical and
                // horizontal alignments, which are applied together.
                MapJustification(justString, out TextVerticalAlignment verticalAlign, out TextHorizontalAlignment horizontalAlign);
                textEntity.TextHorizontalAlignment = horizontalAlign;
                textEntity.TextVerticalAlignment = verticalAlign;
            }

            // An empty font name keeps the style's font.
            if (fontString != string.Empty)
                textEntity.Font = new Rhino.DocObjects.Font(fontString);

            string outputType = this.GetValue("OutputType", "Text");

            // An invalid entity yields no output in any mode.
            if (textEntity == null || !textEntity.IsValid) return;
            // A stored mode other than the three known strings falls through every case and sets
            // nothing.
            switch (outputType)
            {
                case "Text":
                    DA.SetData(0, new SelreToGeometricGoo<TextEntity>(textEntity));
                    return;

                case "Curve":
                    // Curve and Surface modes output plain geometry lists built from the entity's
                    // effective style, not a wrapped goo.
                    var curves = textEntity.CreateCurves(textEntity.DimensionStyle, true, 1.0, 0.0);
                    DA.SetDataList(0, curves);
                    return;

                case "Surface":
                    var srfs = textEntity.CreateSurfaces(textEntity.DimensionStyle, 1.0, 0.0);
                    DA.SetDataList(0, srfs);
                    return;
            }
        }

        /// <summary>
        /// Insertion is only allowed on the input side, only at the end (index equal to the count),
        /// and only while fewer than 8 inputs exist. With 3 inputs, the only allowed insert is
        /// index 3 (Justification); with 8 inputs, none is allowed.
        /// </summary>
        public bool CanInsertParameter(GH_ParameterSide side, int index)
        {
            if (side != GH_ParameterSide.Input)
                return false;

            if (this.Params.Input.Count >= 8)
                return false;

            return this.Params.Input.Count == index;
        }

        /// <summary>
        /// Only the last input can be removed, and never below the 3 fixed inputs. This keeps the
        /// optional inputs contiguous, which the count-based reads in SolveInstance rely on.
        /// </summary>
        public bool CanRemoveParameter(GH_ParameterSide side, int index)
        {
            if (side == GH_ParameterSide.Output)
                return false;

            int defaultInputCount = 3;

            if (this.Params.Input.Count - 1 != index)
                return false;
            else
                return this.Params.Input.Count > defaultInputCount;
        }

        /// <summary>
        /// Each index maps to the role SolveInstance reads at that position. Because inserts only
        /// happen at the end, the roles always appear in this order.
        /// </summary>
        public IGH_Param CreateParameter(GH_ParameterSide side, int index)
        {
            IGH_Param param = new Param_String();

            switch(index)
            {
                case 3:
                    param = new Param_String();
                    param.Name = "Justification";
                    param.NickName = "[]J";
                    param.Description = "Override justification";
                    param.Optional = true;
                    return param;

                case 4:
                    param = new Param_Number();
                    param.Name = "Size";
                    param.NickName = "S";
                    param.Description = "Override font size";
                    param.Optional = true;
                    return param;

                case 5:
                    param = new Param_String();
                    param.Name = "Font";
                    param.NickName = "F";
                    param.Description = "Override Font";
                    param.Optional = true;
                    return param;

                case 6:
                    param = new Param_Colour();
                    param.Name = "MaskColor";
                    param.NickName = "C";
                    param.Description = "Set text mask color";
                    param.Optional = true;
                    return param;

                case 7:
                    param = new Param_Number();
                    param.Name = "MaskMargin";
                    param.NickName = "M";
                    param.Description = "Set text mask margin";
                    param.Optional = true;
                    return param;

                // Any other index gets a plain unnamed string parameter.
                default:
                    return param;
            }
        }

        public bool DestroyParameter(GH_ParameterSide side, int index)
        {
            // Removal needs no cleanup, so it always succeeds.
            return true;
        }

        /// <summary>
        /// The justification input is created at runtime, so its value list is attached here each
        /// time the parameters change rather than in RegisterInputParams.
        /// </summary>
        public void VariableParameterMaintenance()
        {
            if (this.Params.Input.Count > 3)
                AutoFillValueList.RegisterParam(this.Params.Input[3], AutoFillValueList.ValueListType.TextJustification);
        }

        protected override Bitmap Icon => Properties.Resources.ef_Define_Text_Object;
        public override Guid ComponentGuid => new Guid("7D30185B-CD6B-400F-A790-331385E697E2");
    }
}
