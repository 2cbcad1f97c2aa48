/*
 * Creates, modifies or deconstructs a layer held as a SelreToLayer. The pass-through base class's
 * SolveInstance runs first and provides the incoming layer, the input values and the "IsSet" flags
 * read here. This component then builds a new SelreToLayer and applies only the properties that
 * were supplied. It writes each output by matching the output's name. Inputs and outputs are
 * registered in pairs from one name list, and the layer field is cleared at the end of every
 * solve.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using SelreTo.Types;
using SelreTo.Types.Components;
using Grasshopper.Kernel;
using Rhino;
using Rhino.DocObjects;
using Rhino.Render;

namespace SelreTo.Components.Attributes
{
    public class Component_SelreToLayer : SelreToPassThroughComponent
    {
        public Component_SelreToLayer() : base ("SelreTo Layer", "EF Layer",
            "Create, Modify or Deconstruct a Layer. It can be assigned to Object attributes, or baked with \"Bake Layer\"",
            "selreTo", "03 Attributes")
        {
            // This toggle is on by default; while it is on, the Layer Names output gives the
            // single joined path instead of a list of names.
            AddToggleState("fullpath", "Use Full Layer Path", "", "Full Path",
                "When checked, the full layer path will be returned (i.e. including parent layers",
                true);
        }
        public override GH_Exposure Exposure => GH_Exposure.secondary;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // This list sets the order of the paired inputs and outputs; outputs are matched later
            // by name, not by position.
            ParamNames = new List<string>
            {
                "Layer", "Layer Names", "Hidden", "Locked", "Display Colour",
                "Material Name", "Linetype", "Print Colour", "Print Width"
            };

            CreateParams();

            // Both dictionaries are read at every index, so each needs an entry for every name in
            // ParamNames.
            for (int i = 0; i < ParamNames.Count; i++)
            {
                Params.RegisterInputParam(InputParamDict[i]);
                Params.RegisterOutputParam(OutputParamDict[i]);
            }
            
            RegisterAutoFills();
        }

        /// <summary>
        /// This is left empty because the outputs are registered in RegisterInputParams, together
        /// with their inputs.
        /// </summary>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            base.SolveInstance(DA);

            // With no incoming layer a fresh one is made; otherwise a new SelreToLayer is built
            // from the incoming one, and the setters below work on that new object.
            selreToLayer = selreToLayer == null ? new SelreToLayer() : new SelreToLayer(selreToLayer);

            if (layerNamesPieces.Count > 0)
            {
                // For example, the pieces "Site" and "Walls" give "Site::Walls", using Rhino's
                // separator for nested layers.
                string fullPath = string.Join("::", layerNamesPieces);
                selreToLayer.FullPath = fullPath;
            }

            // The Hidden output below reads this back as !IsVisible.
            if (hiddenIsSet)
                selreToLayer.Value.IsVisible = isVisible;

            if (lockedIsSet)
                selreToLayer.Value.IsLocked = isLocked;

            if (colorIsSet)
                selreToLayer.Value.Color = displayColor;

            if (printColorIsSet)
                selreToLayer.Value.PlotColor = printColor;

            if (printWidthIsSet)
                selreToLayer.Value.PlotWeight = printWidth;

            if (renderMaterial != null)
                selreToLayer.renderMaterial = renderMaterial;

            if (linetypeName != null)
                selreToLayer.Value.LinetypeIndex = RhinoDoc.ActiveDoc.Linetypes.FindName(linetypeName)?.Index ?? selreToLayer.Value.LinetypeIndex;

            for (int i = 0; i < Params.Output.Count; i++)
            {
                var param = Params.Output[i];
                switch (param.Name)
                {
                    case "Layer":
                        DA.SetData(i, selreToLayer);
                        break;
                        
                    case "Full Path":
                        DA.SetData(i, selreToLayer.FullPath);
                        break;

                    case "Layer Names":
                        // With the toggle off, "Site::Walls" is split on ':' with empty entries
                        // removed, giving "Site" and "Walls"; the empty piece between the two
                        // colons is dropped.
                        if (!booleanToggles[0].State)
                        {
                            string[] names = selreToLayer.FullPath
                                .Split(new char[] { ':' }, System.StringSplitOptions.RemoveEmptyEntries);
                            DA.SetDataList(i, names);
                        }
                        else
                        {
                            DA.SetData(i, selreToLayer.FullPath);
                        }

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
                        if(RhinoDoc.ActiveDoc == null)
                        {
                            DA.SetData(i, null);
                            break;
                        }

                        // The linetype name comes from the active document's linetype table,
                        // looked up by the layer's index.
                        var linetype =RhinoDoc.ActiveDoc.Linetypes.FindIndex(selreToLayer.Value.LinetypeIndex);
                        DA.SetData(i, linetype.Name);
                        break;

                    case "Material Name":
                        string materialName = null;
                        // A render material carried on the SelreToLayer takes priority over the
                        // layer's material index.
                        if (selreToLayer.renderMaterial != null)
                        {
                            materialName = selreToLayer.renderMaterial.Name;
                        }

                        // The document's material table is used only when no render material name
                        // was found and the index is non-negative; otherwise the output is null.
                        if (materialName == null && selreToLayer.Value.RenderMaterialIndex >= 0)
                        {
                            if(RhinoDoc.ActiveDoc == null)
                            {
                                DA.SetData(i, null);
                                break;
                            }
                            materialName = RhinoDoc.ActiveDoc.Materials[selreToLayer.Value.RenderMaterialIndex].Name;
                        }
                        
                        DA.SetData(i, materialName);
                        break;

                    default:
                        break;
                }
            }

            //ensures that there are no ties between this selreToLayer and this component
            selreToLayer = null;
        }
        
        protected override Bitmap Icon => Properties.Resources.ef_selreTo_Layer;
        public override System.Guid ComponentGuid => new System.Guid("FB516210-1338-43A3-B6CA-01ABC0ED514F");
    }
}
