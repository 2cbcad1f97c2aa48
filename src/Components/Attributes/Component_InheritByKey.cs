/*
 * Copies user strings from a source object onto a target object, choosing source keys by wildcard
 * patterns tested with Attributes.IsTextMatch. A SelreToData target becomes a new SelreToData
 * built from its data. A geometry target becomes a new SelreToAttributedGeometry that wraps it.
 * Keys starting with "BakeName" are removed from the target and are never taken from the source.
 * Output 0 is the updated object, and output 1 lists the copied keys in the order the source's
 * AllKeys returns them.
 */
using SelreTo.Components.Params;
using SelreTo.Utilities;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using SelreTo.Interaction;
using SelreTo.Types.Components;
using System.Windows.Forms;
using SelreTo.Types;

namespace SelreTo.Components.Attributes
{
   public class Component_InheritByKey : SelreToComponent
    {
        public Component_InheritByKey() : base("Inherit Attributes by Key", "Inherit", "Inherit attributes by specifying the key", "selreTo", "03 Attributes")
        {

        }
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Target Object", "T", "Object for attaching Key/Value data", GH_ParamAccess.item);
            pManager.AddGenericParameter("Source Object", "S", "Attributed object from which Key/Value data will be inherited", GH_ParamAccess.item);
            pManager.AddTextParameter("Keys", "[]K", "Keys to pass through from Source to Target object. Supports wildcards (* and ?). Default is * (all keys).", GH_ParamAccess.list);
            // The key input is optional because an empty key list falls back to "*".
            pManager[2].Optional = true;
            RegisterAutoFills();
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.Register_GenericParam("Updated Attribute Object", "AO", "Attribute object with inherited Key/Value data", GH_ParamAccess.item);
            pManager.Register_StringParam("Found Keys", "K", "Keys that were copied from the target to source", GH_ParamAccess.list);
        }

        internal override void RegisterAutoFills()
        {
            // The key value list on input 2 is filled from the keys of the source on input 1.
            AutoFillValueList.RegisterParam(Params.Input[2], Params.Input[1], 
                AutoFillValueList.ValueListType.Keys);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            IGH_Goo unwrappedTarget = null;
            if (!DA.GetData(0, ref unwrappedTarget)) return;
            IGH_Goo unwrappedSource = null;
            if (!DA.GetData(1, ref unwrappedSource)) return;

            List<string> userKeys = new List<string>();
            // The return value of GetDataList is ignored because an empty key list is valid here.
            DA.GetDataList(2, userKeys);
            if (userKeys.Count == 0)
                userKeys.Add("*");

            // Keys are read from input 1, the source object.
            Rhino.DocObjects.ObjectAttributes sAtt = SelreTo.Utilities.Attributes.GetAttributes(unwrappedSource);
            // When the source's attributes cannot be read, a warning is raised and no output is
            // set.
            if (sAtt == null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,"Source object has no attributes");
                return;
            }

            NameValueCollection sKeyValues = sAtt.GetUserStrings();

            List<string> possibleKeyMatchList = new List<string>();
            List<string> possibleKeyMatchValList = new List<string>();

            // The prefix check here skips "BakeNameX" as well as "BakeName". Each remaining key is
            // added at most once. With patterns "Mat*" and "*Id", the key "MatId" matches the
            // first pattern, and the break stops it being added a second time.
            foreach (string key in sKeyValues.AllKeys)
            {
                if (key.StartsWith("BakeName"))
                    continue;
                foreach (string userKey in userKeys)
                {
                    if(SelreTo.Utilities.Attributes.IsTextMatch(key, userKey, false))
                    {
                        possibleKeyMatchList.Add(key);
                        // The value list is kept parallel to the key list, so both share the same
                        // index for each match.
                        possibleKeyMatchValList.Add(sKeyValues[key]);
                        break;
                    }
                }
            }
            // A target that carries no SelreToData starts from an empty one.
            SelreToData selreToData = SelreTo.Utilities.Attributes.GetSelreToData(unwrappedTarget) ?? new SelreToData();

            SelreToData attData;
            SelreToAttributedGeometry selreToAttObj = null;

            // The type of the target decides the output type: SelreToData produces SelreToData,
            // and geometry produces attributed geometry. Any other type raises an error and ends
            // the solution.
            if (unwrappedTarget is SelreToData)
                attData = new SelreToData(selreToData);
            else if (unwrappedTarget is IGH_GeometricGoo geo)
            {
                selreToAttObj = new SelreToAttributedGeometry(geo, selreToData);
                attData = selreToAttObj.SelreToData;
            }
            else
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "selreTo could not add attributes to the target object type: " + unwrappedTarget.GetType());
                return;
            }
            // Remove any bake keys from data we want to apply an object (including Collections)...
            foreach (string k in attData.Attributes.GetUserStrings().AllKeys)
            {
                if (k.StartsWith("BakeName"))
                    attData.Attributes.SetUserString(k, null);
            }

            // A source value overwrites any target value that already exists under the same key.
            for (int k = 0; k < possibleKeyMatchList.Count; k++)
            {
                attData.Attributes.SetUserString(possibleKeyMatchList[k], possibleKeyMatchValList[k]);
            }
            // Outputs the geometry wrapper when one was created, and otherwise outputs the
            // SelreToData.
            DA.SetData(0, selreToAttObj ?? (IGH_Goo)attData);
            DA.SetDataList(1, possibleKeyMatchList);
        }

        protected override System.Drawing.Bitmap Icon
        {
            get { return Properties.Resources.ef_Inherit_User_String_by_Key; }
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("4C19EA2D-C198-43A1-BE80-F82F4B7ACF7B"); }
        }

    }
}
