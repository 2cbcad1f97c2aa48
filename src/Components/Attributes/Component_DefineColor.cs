/*
 * Builds a SelreToColor from a colour and a colour-source text, so the result states both a colour
 * and where Rhino should take an object's colour from. An auto-fill value list is registered on
 * the Source input. SolveInstance maps its text or numeric code onto ObjectColorSource before it
 * outputs the colour. A warning is raised whenever the resulting source is not by object, because
 * the colour value then has no effect.
 */
using Grasshopper.Kernel;

using System;
using System.Drawing;
using Rhino.DocObjects;

using SelreTo.Types;
using SelreTo.Types.Components;
using Grasshopper.Kernel.Parameters;
using SelreTo.Interaction;

namespace SelreTo.Components.Attributes
{
    public class Component_DefineColor : SelreToComponent
    {
        public Component_DefineColor() : base("Define Color", "Color", "Define Color",
            "selreTo", "03 Attributes")
        {

        }
        public override GH_Exposure Exposure => GH_Exposure.secondary;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddColourParameter("Color", "C", "Layer Color", GH_ParamAccess.item);
            pManager.AddTextParameter("Source", "[]S",  "Source of Color (Object, Layer, Parent or Material). Connect ValueList for color sources.", 
                GH_ParamAccess.item, "object");
            pManager[0].Optional = true;
            pManager[1].Optional = true;

            // This is called only after both inputs exist, because it attaches to Params.Input[1].
            RegisterAutoFills();
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.RegisterParam(new Param_GenericObject(), "Color", "C", "Color with source information");
        }

        internal override void RegisterAutoFills()
        {
            // This ties the Source input to the ColorSources value list, which supplies the source
            // texts matched in SolveInstance.
            AutoFillValueList.RegisterParam(this.Params.Input[1], AutoFillValueList.ValueListType.ColorSources);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // If the Color input is unconnected, GetData leaves this default Color in place, with
            // all channels at zero, the same as Color.Empty.
            Color color = new Color();
            DA.GetData("Color", ref color);

            string sourceString = "";
            // If GetData fails, sourceString is set to empty, so no branch matches and the source
            // stays at the SelreToColor default.
            if(!DA.GetData("Source", ref sourceString)) sourceString = "";

            // The source is set after construction, so a text that matches no branch leaves
            // whatever source the constructor chose.
            var efColor = new SelreToColor(color);

            // Matching is case-sensitive, so the default "object" matches no branch; the codes are
            // Rhino's (Layer 0, Object 1, Material 2, Parent 3).
            if (sourceString == "Object" || sourceString == "1")
                efColor.source = ObjectColorSource.ColorFromObject;
            else if (sourceString == "Layer" || sourceString == "0")
                efColor.source = ObjectColorSource.ColorFromLayer;
            else if (sourceString == "Parent" || sourceString == "3")
                efColor.source = ObjectColorSource.ColorFromParent;
            else if (sourceString == "Material" || sourceString == "2")
                efColor.source = ObjectColorSource.ColorFromMaterial;

            // For example, the source text "Layer" or "0" sets ColorFromLayer and triggers this
            // warning, while "Object" or "1" does not.
            if (efColor.source != ObjectColorSource.ColorFromObject)
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Object Color will not be applied if the color source is not by object. Only the color source will be applied.");

            DA.SetData(0, efColor);
        }

        protected override System.Drawing.Bitmap Icon
        {
            get { return Properties.Resources.CreateColor; }
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("8FF730E1-8633-4629-A027-0ABC243877BD"); }
        }
    }
}
