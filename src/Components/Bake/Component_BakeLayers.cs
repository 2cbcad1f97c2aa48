/*
 * Adds or updates one Rhino layer from the Layers input, but only when triggered by the canvas
 * button or a true B input. The input is read as a plain object and converted to a selreTo layer,
 * then synced into the active document.
 */
using System;
using System.Drawing;
using SelreTo.Components.Params;
using SelreTo.Properties;
using SelreTo.Types;
using SelreTo.Types.Components;
using SelreTo.Utilities;
using Grasshopper.Kernel;
using Rhino;

namespace SelreTo.Components.Bake
{
    public class Component_BakeLayers : SelreToComponent
    {
        public override GH_Exposure Exposure => GH_Exposure.quarternary;

        public Component_BakeLayers() : base("Bake Layers", "BkLay", "Bake Layers to Rhino", "selreTo", "06 Bake")
        {
        }
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(new Param_Layer(), "Layers", "L", "Object Layers.", GH_ParamAccess.item);
            pManager.AddBooleanParameter("Bake", "B", "Bake Layers", GH_ParamAccess.item, false);
            pManager[1].Optional = true;
        }

        public override void CreateAttributes()
        {
            m_attributes = new ComponentButton(this, "Bake");
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.Register_StringParam("Message", "S", "Status Message", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var forceBake = false;
            DA.GetData(1, ref forceBake);

            // Returns before reading any layer unless triggered, so ordinary recomputes do no
            // document work.
            if (!IsButtonActive && (!forceBake))
            {
                return;
            }


            object layerInput = null;
            DA.GetData("Layers", ref layerInput);

            var layer = Utilities.Attributes.GetSelreToLayerFromGeneric(layerInput);

            // Bulldoze settings are fixed here, because the component has no preset menu or
            // settings input.
            var layerIndex = layer.SyncToDocument(RhinoDoc.ActiveDoc, new BakeSettings(BakeSettingPresets.Bulldoze));

            // A negative index means the sync did not add the layer.
            if (layerIndex < 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"Could not add layer '{layer.Name}'");
            }
        }

        protected override Bitmap Icon => Resources.ef_Bake_Layers;

        public override Guid ComponentGuid => new Guid("3B638F29-566A-45FA-802E-A92D0D64A8DF");
    }
}
