/*
 * Gathers user keys and values, an object name and a layer into one SelreToData output that can be
 * baked with objects. Every input is optional, so the component still runs with nothing connected.
 * The layer input is resolved from any kind of value through
 * Utilities.Attributes.GetSelreToLayerFromGeneric. If building the SelreToData throws, the
 * exception becomes an error message on the component.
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
using Grasshopper.Kernel.Special;
using SelreTo.Interaction;

namespace SelreTo.Components.Attributes
{
    public class Component_DefineObjAtt_OBSOLETE : SelreToComponent
    {
        [Obsolete]
        public Component_DefineObjAtt_OBSOLETE()
            : base("Define Object Attributes", "Attributes", "Define a set of attributes to bake with objects", "selreTo", "03 Attributes")
        {
        }
        public override GH_Exposure Exposure { get { return GH_Exposure.hidden; } }
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("User Keys", "K", "User keys to relate to user values of the next input", GH_ParamAccess.list);
            pManager.AddTextParameter("User Values", "V", "User values to relate to user keys of the previous input", GH_ParamAccess.list);
            pManager.AddTextParameter("Name", "N", "Name of baked object", GH_ParamAccess.item);
            pManager.AddParameter(new Param_Layer(), "Layer", "[]L", "Object Layer. Connect ValueList for active layers.", GH_ParamAccess.item);
            pManager.AddGenericParameter("Color", "C", "Color input", GH_ParamAccess.item);

            pManager[0].Optional = true;
            pManager[1].Optional = true;
            pManager[2].Optional = true;
            pManager[3].Optional = true;
            pManager[4].Optional = true;

            // This must come after the layer parameter is added, because that parameter is looked
            // up here by index 3. It marks the layer input for auto-filling with a layer value
            // list.
            AutoFillValueList.RegisterParam(Params.Input[3], AutoFillValueList.ValueListType.Layers);
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.Register_GenericParam("Attributes", "A", "Attributes");
        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            List<string> Keys = new List<string>();
            // Inputs are read by parameter name, so renaming a parameter above would leave its
            // list empty or its value null.
            DA.GetDataList("User Keys", Keys);
            List<string> Vals = new List<string>();
            DA.GetDataList("User Values", Vals);
            string name = null;
            DA.GetData("Name", ref name);
            object o = null;
            // The layer is read as a plain object so that layer values and other kinds of data can
            // both reach the generic conversion below.
            DA.GetData("Layer", ref o);
            var layer = Utilities.Attributes.GetSelreToLayerFromGeneric(o);

            // Whatever the SelreToData constructor throws is shown as an error message, and the
            // output stays unset for this iteration.
            try
            {
                DA.SetData(0, new SelreToData(Keys, Vals, name, layer));
            }
            catch (Exception e)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, e.Message);
            }
        }
        protected override Bitmap Icon
        {
            get
            {
                return Resources.ObjAttr;
            }
        }
        public override Guid ComponentGuid
        {
            get { return new Guid("20A21525-F49D-4457-B791-86F7CDB13EE6"); }
        }
    }
}
