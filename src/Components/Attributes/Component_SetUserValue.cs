/*
 * Sets key/value pairs taken from parallel Keys and Values lists on geometry or SelreToData, and
 * outputs the updated object. Geometry is wrapped in a new SelreToAttributedGeometry, and
 * SelreToData becomes a new SelreToData built from the input. Existing keys starting with
 * "BakeName" are cleared first. Input keys with that prefix are then ignored.
 */
using SelreTo.Components.Params;
using SelreTo.Types;
using SelreTo.Utilities;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelreTo.Components.Attributes
{
    public class Component_SetUserValue : Types.Components.SelreToComponent
    {
        public Component_SetUserValue() : base("Set User String", "Set US", "Set user string key/value pairs on an object", "selreTo", "03 Attributes")
        {

        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Object", "O", "Object to modify (geometry or SelreTo Data)", GH_ParamAccess.item);
            pManager.AddTextParameter("Keys", "K", "User string keys to set", GH_ParamAccess.list);
            pManager.AddTextParameter("Values", "V", "User string values to set. Empty values remove the key.", GH_ParamAccess.list);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.Register_GenericParam("Object", "O", "Object with updated user strings", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            IGH_Goo unwrappedObject = null;
            if (!DA.GetData(0, ref unwrappedObject)) return;

            List<string> userKeys = new List<string>();
            if (!DA.GetDataList(1, userKeys)) return;

            List<string> userValues = new List<string>();
            if (!DA.GetDataList(2, userValues)) return;

            // The keys and values pair up by index, so a count mismatch throws. For example, three
            // keys with two values throw.
            if (userKeys.Count != userValues.Count)
                throw SelreToException.KeyValueCountMistmatch();

            // Get or create SelreToData from the input object
            SelreToData selreToData = SelreTo.Utilities.Attributes.GetSelreToData(unwrappedObject)
                                        ?? new SelreToData();

            SelreToData attData;
            SelreToAttributedGeometry selreToAttObj = null;

            // The input type decides the output type: SelreToData produces SelreToData, and
            // geometry produces attributed geometry. Any other type raises an error and ends the
            // solution.
            if (unwrappedObject is SelreToData)
                attData = new SelreToData(selreToData);
            else if (unwrappedObject is IGH_GeometricGoo geo)
            {
                selreToAttObj = new SelreToAttributedGeometry(geo, selreToData);
                attData = selreToAttObj.SelreToData;
            }
            else
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error,
                    string.Format("selreTo could not set user strings on the input object type: {0}", unwrappedObject.GetType()));
                return;
            }

            // Remove any bake keys from data we want to apply to the object
            foreach (string k in attData.Attributes.GetUserStrings().AllKeys)
            {
                if (k.StartsWith("BakeName"))
                    attData.Attributes.SetUserString(k, null);
            }

            // Apply the key-value pairs, skipping any bake-name keys
            for (int i = 0; i < userKeys.Count; i++)
            {
                // With keys ["Room", "BakeName", "Tag"] and values ["101", "x", ""], Room is set
                // to "101" and BakeName is skipped. Tag receives null, which deletes it.
                if (!userKeys[i].StartsWith("BakeName"))
                    attData.Attributes.SetUserString(userKeys[i], string.IsNullOrEmpty(userValues[i]) ? null : userValues[i]);
            }

            // Outputs the geometry wrapper when one was created, and otherwise outputs the
            // SelreToData.
            DA.SetData(0, selreToAttObj ?? (IGH_Goo)attData);
        }

        protected override System.Drawing.Bitmap Icon
        {
            get { return Properties.Resources.ef_Set_User_String; }
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("A7F3B2E1-5D84-4C09-9E6A-1B2F8D3A7C50"); }
        }
    }
}
