/*
 * Grasshopper parameter that carries SelreToLayer values; it is hidden from the toolbar and has no
 * icon. Text, plain or GH_String, is matched against the full paths of layers in the global active
 * model, and when nothing matches a new layer is built from the text. Existing SelreToLayer values
 * pass through unchanged.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using Grasshopper.GUI.Canvas;
using Rhino;
using SelreTo.Types;
using System.Drawing;

namespace SelreTo.Components.Params
{
    public class Param_Layer : GH_PersistentParam<SelreToLayer>
    {
        public override GH_Exposure Exposure => GH_Exposure.hidden;
        protected override Bitmap Icon =>
            null;
        public override string TypeName =>
            "Layer";
        public override System.Guid ComponentGuid =>
            new System.Guid("3FB43AF7-D691-4A49-9FDD-502ABB1F13F5");

        public Param_Layer() :
            base(new GH_InstanceDescription(
                "selreToLayer",                //name
                "Layer",                               //nickname
                "Contains Layer",    //description
                "selreTo",                           //category
                "08 Params")               //subcategory
                )
        {
        }

        protected override SelreToLayer InstantiateT()
        {
            return new SelreToLayer();
        }
        protected override SelreToLayer PreferredCast(object data)
        {
            string str = data as string;
            // Strings are checked first; any type other than string, SelreToLayer or GH_String
            // gives null, so the cast fails.
            if (str != null) return FindLayer(str) ?? new SelreToLayer(str);
            var elflayer = data as SelreToLayer;
            if (elflayer != null) return elflayer;
            var gsstr = data as GH_String;
            if (gsstr != null) return FindLayer(gsstr.Value) ?? new SelreToLayer(gsstr.Value);
            return null;
        }
        private SelreToLayer FindLayer(string fullpath)
        {
            // With no active Rhino document there is no lookup, and PreferredCast falls back to a
            // new layer made from the text.
            if (RhinoDoc.ActiveDoc == null) return null;
            // The first layer whose FullPath equals the text wins, and the == comparison is
            // case-sensitive.
            foreach (SelreToLayer layer in GlobalModelReference.ActiveModel.LayerTable.SelreToModelComponents.ToArray())
            {
                if(layer.FullPath == fullpath) return layer;
            }
            return null;
        }
        protected override GH_GetterResult Prompt_Singular(ref SelreToLayer value)
        {
            // Picking from the viewport is not offered, since both prompts cancel.
            return GH_GetterResult.cancel;
        }
        protected override GH_GetterResult Prompt_Plural(ref List<SelreToLayer> values)
        {
            return GH_GetterResult.cancel;
        }
    }
}
