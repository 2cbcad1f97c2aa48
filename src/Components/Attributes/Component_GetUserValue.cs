/*
 * Reads the key list from input 1 and asks Attributes.GetUserValues for the matching values on
 * input 0. Case handling comes from GetValue("ignoreCase", true), the same value that backs the
 * context menu check. When the Detect Geometry toggle is on, each value goes through
 * JsonSerialization: values that deserialize become wrapped goo, and values that do not stay as
 * text. RegisterAutoFills connects the key input to a value list built from the keys of the object
 * on input 0.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using System;
using SelreTo.Utilities;
using System.Collections.Generic;
using SelreTo.Types.Components;
using System.Linq;
using SelreTo.Interaction;
using SelreTo.Types;
using System.Windows.Forms;

namespace SelreTo.Components.Attributes
{
    /// <summary>
    /// Looks up values for one or more keys on referenced geometry or selreTo attributes,
    /// optionally turning JSON values back into geometry.
    /// </summary>
    public class Component_GetUserValue : SelreToComponent
    {
        public Component_GetUserValue() : base("Get User Value", "GetUV", "Returns a User Attributes value corresponding to a User Attributes key.Works on either referenced geometry or SelreTo Attributes", "selreTo", "03 Attributes")
        {
            AddToggleState("detectGeometry", "Detect Geometry", "", "Detect Geo", "When checked, attempts to deserialize values as geometry from JSON.", false);
        }
        public override GH_Exposure Exposure
        {
            get { return GH_Exposure.secondary; }
        }

        
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Geometry", "G", "Geometry or attributes to evaluate", GH_ParamAccess.item);
            pManager.AddTextParameter("Key", "[]K", "Key(s) to return Value for. Connect ValueList for possible keys.", GH_ParamAccess.list);
            // RegisterAutoFills indexes Params.Input[0] and Params.Input[1], so it has to run
            // after both inputs have been added.
            RegisterAutoFills();
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.Register_GenericParam("Values", "V", "Values associated with Keys", GH_ParamAccess.item);
        }

        internal override void RegisterAutoFills()
        {
            // This attaches an auto-fill of the Keys type to input 1, sourced from the object
            // connected to input 0.
            AutoFillValueList.RegisterParam(Params.Input[1], Params.Input[0], 
                AutoFillValueList.ValueListType.Keys);
        }

        public override void AppendAdditionalMenuItems(ToolStripDropDown menu)
        {
            base.AppendAdditionalMenuItems(menu);
            GH_DocumentObject.Menu_AppendSeparator(menu);
            // The checked state shows the same ignoreCase value, defaulting to true, that
            // SolveInstance passes to GetUserValues.
            GH_DocumentObject.Menu_AppendItem(menu, "Ignore Case", OnMenuClickIgnoreCase, true, GetValue("ignoreCase", true));
        }

        protected override void BeforeSolveInstance()
        { }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
     
            IGH_Goo unwrappedObject = null;
            if (!DA.GetData(0, ref unwrappedObject))
                return;

            List<string> userKeys = new List<string>();
            // A missing key list ends the solution before any lookup is made.
            if (!DA.GetDataList(1, userKeys))
                return;

            List<string> userValues = SelreTo.Utilities.Attributes.GetUserValues(unwrappedObject, userKeys, GetValue("ignoreCase", true));
            // A null result from the lookup sets output 0 to null and skips geometry detection.
            if (userValues == null)
            {
                DA.SetData(0, null);
                return;
            }

            // The Count guard makes a component with no registered toggles treat detection as off.
            bool attemptToDetectGeometry = (booleanToggles.Count > 0) ? booleanToggles[0].State : false;
            if (attemptToDetectGeometry)
            {
                List<IGH_Goo> geoms = new List<IGH_Goo>();
                foreach(var userValue in userValues)
                {
                    // A null or empty value adds a null item instead of attempting
                    // deserialization.
                    if(string.IsNullOrEmpty(userValue))
                    {
                        geoms.Add(null);
                        continue;
                    }
                    try
                    {
                        // One value can add several items. Every object in the deserialized list
                        // adds its own entry, so JSON holding two curves adds two goo items.
                        var objList = JsonSerialization.Deserialize(userValue, true);
                        if (objList != null && objList.Count > 0)
                        {
                            foreach (var obj in objList)
                            {
                                // Non-string objects are wrapped as goo. If wrapping returns null,
                                // the entire original value is added as text. String objects are
                                // added as text, and null objects are added as null.
                                if (obj != null && !(obj is string))
                                {
                                    IGH_Goo goo = JsonSerialization.WrapInGoo(obj);
                                    if (goo != null)
                                        geoms.Add(goo);
                                    else
                                        geoms.Add(new GH_String(userValue));
                                }
                                else if (obj is string text)
                                    geoms.Add(new GH_String(text));
                                else
                                    geoms.Add(null);
                            }
                            // The continue skips the text fallback below, which only applies when
                            // deserialization yields null or an empty list.
                            continue;
                        }

                        geoms.Add(new GH_String(userValue));
                    }
                    catch
                    {
                        // If any exception occurs, the raw value is added as text so the solution
                        // carries on. Items already added from this value before the exception
                        // stay in the list.
                        geoms.Add(new GH_String(userValue));
                    }
                }
                DA.SetDataList(0, geoms);
                return;
            }
            // Without detection, the strings are output unchanged.
            DA.SetDataList(0, userValues);

        }

        protected override System.Drawing.Bitmap Icon
        {
            get { return Properties.Resources.ef_Get_User_Value; }
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("21D06EA1-0FCD-4728-8F2E-A4AB311D2BD0"); }
        }
    }
}
