/*
 * Creates, modifies or deconstructs a layer through one pass-through component whose inputs and
 * outputs come from the same list of property names. RegisterInputParams builds the parameters
 * from ParamNames through the base class and registers one input and one output per name. Each
 * solve first runs the base solve and then reads inherited fields: the incoming layer, the
 * property values and flags telling which values were supplied. It applies the supplied values to
 * a SelreToLayer and writes every output by matching its parameter name.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

using System.Runtime.InteropServices;

using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;

using SelreTo.Types;
using SelreTo.Types.Components;
using SelreTo.Components.Params;
using SelreTo.Utilities;
using SelreTo.Properties;

using Rhino.Geometry;
using Rhino;
using Rhino.Render;
using Rhino.DocObjects;
using Rhino.DocObjects.Tables;


namespace SelreTo.Components.Attributes
{
    public class Component_SelreToLayer_OBSOLETE : SelreToPassThroughComponent
    {
        public Component_SelreToLayer_OBSOLETE()
            : base("SelreTo Layer", "EF Layer", "Create, Modify or Deconstruct a Layer. It can be assigned to Object attributes, or baked with \"Bake Layer\"", "selreTo", "03 Attributes")
        {
        }
        public override GH_Exposure Exposure { get { return GH_Exposure.hidden; } }
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            ParamNames = new List<string>
            {
                "Layer",
                "Full Path",
                "Hidden",
                "Locked",
                "Display Colour",
                "Material Name",
                "Linetype",
                "Print Colour",
                "Print Width",
            };
            CreateParams();

            // InputParamDict and OutputParamDict are indexed from 0 to ParamNames.Count - 1,
            // giving one input and one output per name in list order.
            for (int i = 0; i < ParamNames.Count; i++)
            {
                Params.RegisterInputParam(InputParamDict[i]);
                Params.RegisterOutputParam(OutputParamDict[i]);
            }

            RegisterAutoFills();
        }
        /// <summary>
        /// All outputs are registered in RegisterInputParams, so nothing is added here.
        /// </summary>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {

        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            base.SolveInstance(DA);

            // With no incoming layer, a default SelreToLayer is used. Otherwise a new SelreToLayer
            // is built from the incoming one, and only that new instance is modified below.
            selreToLayer = (selreToLayer == null) ? new SelreToLayer() : new SelreToLayer(selreToLayer);

            // Each property changes only when its value was supplied; an empty full path or a null
            // material or linetype name counts as not supplied.
            if (!string.IsNullOrEmpty(fullpath)) selreToLayer.FullPath = fullpath;
            // The Hidden output reads this back as !IsVisible.
            if (hiddenIsSet) selreToLayer.Value.IsVisible = isVisible;
            if (lockedIsSet) selreToLayer.Value.IsLocked = isLocked;
            if (colorIsSet) selreToLayer.Value.Color = displayColor;
            if (printColorIsSet) selreToLayer.Value.PlotColor = printColor;
            if (printWidthIsSet) selreToLayer.Value.PlotWeight = printWidth;
            if (renderMaterial != null) selreToLayer.renderMaterial = renderMaterial;
            // The linetype is looked up by name in the active document; an unmatched name leaves it
            // unchanged.
            if (linetypeName != null) selreToLayer.Value.LinetypeIndex = RhinoDoc.ActiveDoc.Linetypes.FindName(linetypeName)?.Index ?? selreToLayer.Value.LinetypeIndex;
            
            
            // Outputs are matched by parameter name rather than by index, so each one is filled
            // wherever it sits. A name not handled in the switch is left unset.
            for (int i = 0; i < Params.Output.Count; i++)
            {
                var name = Params.Output[i].Name;
                switch (name)
                {
                    case "Layer":
                        DA.SetData(i, selreToLayer);
                        break;
                    case "Full Path":
                        DA.SetData(i, selreToLayer.FullPath);
                        break;
                    case "Hidden":
                        DA.SetData(i, !selreToLayer.Value.IsVisible);
                        break;
                    case "Locked":
                        DA.SetData(i, selreToLayer.Value.IsLocked);
                        break;
                    case "Display Colour":
                        DA.SetData(i, selreToLayer.Value.Color);
                        break;
                    case "Print Colour":
                        DA.SetData(i, selreToLayer.Value.PlotColor);
                        break;
                    case "Print Width":
                        DA.SetData(i, selreToLayer.Value.PlotWeight);
                        break;
                    case "Linetype":
                        if (RhinoDoc.ActiveDoc == null) DA.SetData(i, null);
                        else DA.SetData(i, RhinoDoc.ActiveDoc.Linetypes.FindIndex(selreToLayer.Value.LinetypeIndex).Name);
                        break;
                    case "Material Name":
                        string materialName = null;
                        // A material set on the SelreToLayer takes priority. Otherwise a
                        // non-negative RenderMaterialIndex is looked up in the active document's
                        // material table, and an index below zero gives a null name.
                        if (selreToLayer.renderMaterial != null) materialName = selreToLayer.renderMaterial.Name;
                        if (materialName == null && selreToLayer.Value.RenderMaterialIndex >= 0)
                        {
                            if (RhinoDoc.ActiveDoc == null) DA.SetData(i, null);
                            else materialName = RhinoDoc.ActiveDoc.Materials[selreToLayer.Value.RenderMaterialIndex].Name;
                        }
                        DA.SetData(i, materialName);
                        break;
                }
            }

            // Clearing the inherited layer keeps this result from being treated as the incoming
            // layer by the null check at the start of the next solve.
            selreToLayer = null;
        }

        protected override Bitmap Icon
        {
            get
            {
                return Resources.ef_selreTo_Layer;
            }
        }
        public override Guid ComponentGuid
        {
            get { return new Guid("5D34755C-B027-4171-864C-7E244CE3EC28"); }
        }
    }
}
