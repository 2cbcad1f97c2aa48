/*
 * Builds a SelreToLayer from a required name and an optional colour and outputs it as a layer
 * value that other components can assign to objects or bake. It handles one item per solve and
 * keeps no state between solves.
 */
using System;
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
    public class Component_DefineLayer_OBSOLETE : SelreToComponent
    {
        public Component_DefineLayer_OBSOLETE()
            : base("Define Layer", "Layer", "Define Layer. It can be assigned to Object attributes, or baked with \"Bake Layer\"", "selreTo", "03 Attributes")
        {
        }
        public override GH_Exposure Exposure { get { return GH_Exposure.hidden; } }
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Name", "N", "Layer Name", GH_ParamAccess.item);
            pManager.AddColourParameter("Color", "C", "Layer Color", GH_ParamAccess.item);
            // Only the colour input may be left empty; the name is required.
            pManager[1].Optional = true;
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new Param_Layer(), "Layer", "L", "Layer", GH_ParamAccess.item);
        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string layerName = null;
            // Without a name, no layer is produced for this iteration.
            if (!DA.GetData(0, ref layerName)) return;
            SelreToLayer layer = new SelreToLayer(layerName);

            Color layerColour = default(Color);
            // The colour is applied only when one is supplied; otherwise the layer keeps whatever
            // colour the SelreToLayer constructor gives it.
            if (DA.GetData(1, ref layerColour))
                layer.Color = layerColour;

            DA.SetData(0, layer);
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
            get { return new Guid("B243E218-53D0-406B-A787-CBEB312C5ACA"); }
        }
    }
}
