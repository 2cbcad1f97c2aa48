/*
 * Reads the attributes of one input object through the shared Attributes utility. It then splits
 * that object's user strings into two parallel lists, one of keys and one of values, and reports
 * the bake name on its own. The whole data path runs in SolveInstance: GetAttributes feeds
 * GetBakeName for output 2, and the user-string loop fills outputs 0 and 1.
 */
namespace SelreTo.Components.Attributes
{
    using Grasshopper.Kernel;
    using Grasshopper.Kernel.Types;
    using System;
    using Utilities;
    using Types.Components;
    using System.Collections.Generic;
    using Rhino.Render;
    using Rhino.DocObjects;

    public class Component_GetAllKV : SelreToComponent
    {
        public Component_GetAllKV() : base("Get All Keys/Values", "GetKV", "Get all Keys, Values, and BakeName from Attributes", "selreTo", "03 Attributes")
        { }
        public override GH_Exposure Exposure
        {
            get { return GH_Exposure.secondary; }
        }
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Attributes or Attributed Geometry", "A", "Attributes or Attributed Geometry", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.Register_StringParam("Keys", "K", "Keys", GH_ParamAccess.list);
            pManager.Register_StringParam("Values", "V", "Values", GH_ParamAccess.list);
            pManager.Register_StringParam("BakeName", "B", "Bake Name", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            IGH_Goo unwrappedObject = null;
            // With no input the method returns at once, so all three outputs stay empty.
            if (!DA.GetData(0, ref unwrappedObject)) return;

            Rhino.DocObjects.ObjectAttributes attributes = SelreTo.Utilities.Attributes.GetAttributes(unwrappedObject);

            // The bake name is wrapped in a one-item list so it can be set through SetDataList
            // like the other two list outputs.
            List<string> bakenameList = new List<string>()
            {
                SelreTo.Utilities.Attributes.GetBakeName(attributes)
            };

            List<string> keys = new List<string>();
            List<string> values = new List<string>();

            // The test skips the key "BakeName" exactly and keys such as "BakeName(2)", but it
            // keeps a key like "BakeNameX", because that key neither equals "BakeName" nor starts
            // with "BakeName(".
            foreach(string key in attributes.GetUserStrings().AllKeys)
            {
                // Don't include the bake name key in this list
                if (key.Equals("BakeName") || key.StartsWith("BakeName("))
                    continue;
                // The key and its value are added in the same step, so index i in the Keys output
                // always pairs with index i in the Values output.
                keys.Add(key);
                values.Add(attributes.GetUserString(key));
            }

            DA.SetDataList(0, keys);
            DA.SetDataList(1, values);
            DA.SetDataList(2, bakenameList);
        }

        protected override System.Drawing.Bitmap Icon
        {
            get { return Properties.Resources.ef_Get_All_Keys_Values; }
        }

        public override Guid ComponentGuid
        {
            // Grasshopper uses this GUID to identify the component in saved definitions, so it
            // must not change.
            get { return new Guid("B3A1317D-4E0C-43A1-B3A5-200F8B81D8EA"); }
        }
    }
}
