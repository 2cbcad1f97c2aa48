/*
 * Creates, edits or breaks apart object attributes held in SelreToData. The inputs and the outputs
 * are built from one list of thirteen names. SolveInstance first runs the base step, which
 * supplies the fields read here. It then applies each given input onto att and removes BakeName
 * user strings unless the toggle keeps them. Finally it writes each output by matching that
 * output's name. att is cleared at the end of each iteration, so the next one starts again from
 * the base step.
 */
using SelreTo.Properties;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using Newtonsoft.Json.Linq;
using Rhino;
using Rhino.DocObjects;
using Rhino.DocObjects.Tables;
using Rhino.Geometry;
using Rhino.Render;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;


namespace SelreTo.Types.Components
{
    public class Component_SelreToAttributes : SelreToPassThroughComponent
    {
        public Component_SelreToAttributes()
        : base("SelreTo Attributes", "EF Att", "Create, Modify, or Deconstruct Attributes.", "selreTo", "03 Attributes")
        {
            // This is the only toggle added here, so it is booleanToggles[0] in SolveInstance. Its
            // false-state message is empty, so the component message shows text only when the
            // toggle is on.
            this.AddToggleState("maintainBakeName", "Maintain BakeName", "", "Maintain\n BakeName", "By default, this component removes the BakeName. Enable this option to prevent this", false);
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // One name list drives both sides. Input i and output i are registered in this order,
            // but SolveInstance finds outputs by name, not by index.
            this.ParamNames = new List<string>() { "Attributes", "Keys", "Values", "Name", "Layer", "Colour Source", "Object Colour", "Material Source", "Material Name", "Linetype", "Print Colour", "Print Width", "Print Colour Source" };
            this.CreateParams();

            // Input i and output i are taken from the dictionaries read after CreateParams, so the
            // two sides line up one to one.
            for (int i = 0; i < this.ParamNames.Count; i++)
            {
                Params.RegisterInputParam(InputParamDict[i]);
                Params.RegisterOutputParam(OutputParamDict[i]);
            }

            this.RegisterAutoFills();
        }
        /// <summary>
        /// Only defers to the base, so auto-fill registration works as the parent defines it.
        /// </summary>
        internal override void RegisterAutoFills()
        {
            base.RegisterAutoFills();
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
        }



        /// <summary>
        /// Order matters: incoming values are applied first, then BakeName keys are removed, and
        /// only then are the key and value lists rebuilt. This keeps the outputs in line with the
        /// final attributes.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Process DataTree Data
            base.SolveInstance(DA);

            // With no incoming attributes, start from a new SelreToData so the other inputs build
            // new attributes.
            if (att == null) att = new SelreToData();

            // Ensure Keys and Values Match
            if (values.Count != keys.Count) throw SelreToException.KeyValueCountMistmatch();

            // Process Specific Runtime Operations
            // =============================================================================================
            for (int i = 0; i < keys.Count; i++)
                if (!keys[i].StartsWith("BakeName")) att.Attributes.SetUserString(keys[i], values[i]);

            // An empty or missing name keeps any name the incoming attributes already carry.
            if (!string.IsNullOrEmpty(_name)) att.Attributes.Name = _name;

            // A null layer keeps the incoming layer.
            if (selreToLayer != null) att.Layer = selreToLayer;

            // Assign Colour Source
            if (!string.IsNullOrEmpty(this.colourSource))
            {
                // Matching is case-sensitive. Example: "Material" maps to ColorFromMaterial, while
                // "object" in lower case falls to the default and becomes ColorFromLayer.
                switch (this.colourSource)
                {
                    case "Object":
                        att.Attributes.ColorSource = ObjectColorSource.ColorFromObject;
                        break;
                    case "Layer":
                        att.Attributes.ColorSource = ObjectColorSource.ColorFromLayer;
                        break;
                    case "Parent":
                        att.Attributes.ColorSource = ObjectColorSource.ColorFromParent;
                        break;
                    case "Material":
                        att.Attributes.ColorSource = ObjectColorSource.ColorFromMaterial;
                        break;
                    default:
                        att.Attributes.ColorSource = ObjectColorSource.ColorFromLayer;
                        break;
                }
            }
            if (colorIsSet)
            {
                // The remark fires when a non-"Object" source was given now, or when no source was
                // given and the current one is not ColorFromObject. Example: source "Layer" plus a
                // red colour gives the remark, yet the colour is still stored.
                if ((!string.IsNullOrEmpty(colourSource) && !this.colourSource.Equals("Object")) || colourSource == null && att.Attributes.ColorSource != ObjectColorSource.ColorFromObject)
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Remark, "If the Colour Source is not set to 'Object', then the Display Colour will not be the specified Object Colour");
                // The colour is stored whatever the source is, so a later switch to "Object" shows
                // it.
                att.Attributes.ObjectColor = objectColor;
            }

            if (!string.IsNullOrEmpty(this.printColorSource))
            {
                // The order of the cases does not affect matching. "Display" still maps to
                // PlotColorFromDisplay even though it is listed after the default.
                switch (this.printColorSource)
                {
                    case "Object":
                        att.Attributes.PlotColorSource = ObjectPlotColorSource.PlotColorFromObject;
                        break;
                    case "Layer":
                        att.Attributes.PlotColorSource = ObjectPlotColorSource.PlotColorFromLayer;
                        break;
                    case "Parent":
                        att.Attributes.PlotColorSource = ObjectPlotColorSource.PlotColorFromParent;
                        break;
                    default:
                        att.Attributes.PlotColorSource = ObjectPlotColorSource.PlotColorFromLayer;
                        break;
                    case "Display":
                        att.Attributes.PlotColorSource = ObjectPlotColorSource.PlotColorFromDisplay;
                        break;
                }
            }
            if (printColorIsSet)
            {
                // Same test as for the display colour, applied to the plot colour source.
                if ((!string.IsNullOrEmpty(printColorSource) && !this.printColorSource.Equals("Object")) || printColorSource == null && att.Attributes.PlotColorSource != ObjectPlotColorSource.PlotColorFromObject)
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Remark, "If the Print Colour Source is not set to 'Object', then the Print Colour will not be used");
                att.Attributes.PlotColor = printColor;
            }

            // Only Object, Layer and Parent are recognised here. Any other text, such as
            // "Material", becomes MaterialFromLayer.
            if (!string.IsNullOrEmpty(this.materialSource))
            {
                switch (this.materialSource)
                {
                    case "Object":
                        att.Attributes.MaterialSource = ObjectMaterialSource.MaterialFromObject;
                        break;
                    case "Layer":
                        att.Attributes.MaterialSource = ObjectMaterialSource.MaterialFromLayer;
                        break;
                    case "Parent":
                        att.Attributes.MaterialSource = ObjectMaterialSource.MaterialFromParent;
                        break;
                    default:
                        att.Attributes.MaterialSource = ObjectMaterialSource.MaterialFromLayer;
                        break;
                }
            }

            if (!string.IsNullOrEmpty(linetypeName))
            {
                // The is-pattern turns a failed lookup into a null linetype, so an unknown name
                // leaves att.Linetype as it was.
                SelreToModelComponent<Linetype> linetype = GlobalModelReference.ActiveModel.LineTypeTable.FindByName(linetypeName) is Linetype found ? GlobalModelReference.ActiveModel.LineTypeTable.GetMatch(found) : null;
                if (linetype != null)
                    att.Linetype = linetype;
            }
            if (printColorIsSet)
                att.Attributes.PlotColor = printColor;

            if (printWidthIsSet)
                att.Attributes.PlotWeight = printWidth;

            if (renderMaterial != null)
            {
                // A given material replaces any material on the incoming attributes.
                att.renderMaterial = renderMaterial;
                // Unlike the colour checks, this one only looks at a source given in this run, not
                // at the source already on att.
                if (!string.IsNullOrEmpty(materialSource) && !materialSource.Equals("Object"))
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Remark, "If the Material Source is not set to 'Object', then the returned Material will not match.");
            }

            // Any non-null name switches the linetype source to the object, even one with no
            // matching linetype.
            if(linetypeName != null) att.Attributes.LinetypeSource = ObjectLinetypeSource.LinetypeFromObject;
            // The index comes from the active Rhino document. Example: an unknown name makes
            // FindName return null, so ?? keeps the current index.
            if (linetypeName != null) att.Attributes.LinetypeIndex = RhinoDoc.ActiveDoc.Linetypes.FindName(linetypeName)?.Index ?? att.Attributes.LinetypeIndex;

            // Remove Bake Name, which only incoming attributes can carry, unless it is to be kept
            if (!booleanToggles[0].State && Params.Input.Count > 0 && Params.Input[0].Name == "Attributes")
                foreach (string key in att.Attributes.GetUserStrings())
                    if (key.StartsWith("BakeName")) att.Attributes.SetUserString(key, null);
            // =============================================================================================


            List<string> rk = new List<string>();
            // Both lists stay empty unless a Keys or Values output exists.
            List<string> rv = new List<string>();
            // Potentially Reconstruct the Keys and Valie Lists if an optional output is in use
            if (Params.Output.Any(p => p.Name == "Keys" || p.Name == "Values"))
            {
                // Keys are read after every edit, so strings removed above do not appear in the
                // output.
                rk = att.GetUserStrings().ToList();
                // Remove Bake Name if there
                rk.RemoveAll(s => s.Equals("BakeName", StringComparison.InvariantCultureIgnoreCase));
                // Each value is looked up by its key, so rk and rv keep the same length and order.
                rv = rk.Select(k => att.GetUserString(k)).ToList();
            }

            // Outputs are matched by name, so each case works at whatever index the output sits.
            // An output whose name has no case gets no data.
            for (int i = 0; i < Params.Output.Count; i++)
            {
                switch (Params.Output[i].Name)
                {
                    case "Attributes":
                        DA.SetData(i, att);
                        break;
                    case "Keys":
                        DA.SetDataList(i, rk);
                        break;
                    case "Values":
                        DA.SetDataList(i, rv);
                        break;
                    case "Name":
                        DA.SetData(i, this.att.Attributes.Name);
                        break;
                    case "Layer":
                        DA.SetData(i, this.att.Layer);
                        break;
                    case "Colour Source":
                        DA.SetData(i, this.att.Attributes.ColorSource);
                        break;
                    case "Display Colour":
                        // With a parent colour source no colour is set, so this output stays empty
                        // for the item.
                        if (this.att.Attributes.ColorSource == ObjectColorSource.ColorFromParent) break;
                        DA.SetData(i, this.att.GetColor());
                        break;
                    case "Linetype":
                        if (this.att.Linetype == null || this.att.Linetype.Value == null) break;
                        // The name is looked up from LinetypeIndex in the active document, not
                        // taken from att.Linetype.
                        DA.SetData(i, RhinoDoc.ActiveDoc.Linetypes.FindIndex(this.att.Attributes.LinetypeIndex).Name);
                        break;
                    case "Print Colour":
                        DA.SetData(i, this.att.Attributes.PlotColor);
                        break;
                    case "Print Width":
                        DA.SetData(i, this.att.Attributes.PlotWeight);
                        break;
                    case "Print Colour Source":
                        DA.SetData(i, this.att.Attributes.PlotColorSource);
                        break;
                    case "Material Name":
                        // Without a render material, Material Name gets no data.
                        if (this.att.renderMaterial == null) break;
                        DA.SetData(i, this.att.renderMaterial.Name);
                        break;
                    case "Material Source":
                        DA.SetData(i, this.att.Attributes.MaterialSource);
                        break;
                }
            }
            // Cleared so the next iteration builds from the base step or from a new SelreToData.
            att = null;
        }


        protected override System.Drawing.Bitmap Icon => Resources.ef_selreTo_Attributes;
        /// <summary>
        /// Grasshopper identifies this component type in saved files by this Guid, so it has to
        /// stay fixed for those files to reopen.
        /// </summary>
        public override Guid ComponentGuid { get { return new Guid("24DE38D3-0246-4ACE-9928-E47BC7447891"); } }

        private string GetUserStringValue(string k) => this.att.GetUserString(k);
    }
}
