/*
 * Reads an object's selreTo attribute data and splits its user text into a list of keys and a list
 * of values, with up to four further outputs that a user can add on the output side. SolveInstance
 * resolves the input through Utilities.Attributes.GetSelreToData, fills the two fixed outputs,
 * then fills whichever optional outputs exist. The variable-parameter methods only let outputs be
 * added or removed at the end. That way each output index keeps a fixed role (2 BakeName, 3 Name,
 * 4 Layer, 5 Color), which both SolveInstance and CreateParameter rely on.
 */
using System;
using System.Linq;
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
    public class Component_DeconstructAttributes_OBSOLETE : SelreToComponent, IGH_VariableParameterComponent
    {
        public Component_DeconstructAttributes_OBSOLETE()
            : base("Deconstruct Attributes", "DecAtt", "Extract all selreTo attributes from an object.", "selreTo", "03 Attributes")
        {
            AddToggleState("fullpath", "Full Layer Path", "", "Full Path", "When checked, the full layer path will be returned", false);
        }
        public override GH_Exposure Exposure { get { return GH_Exposure.hidden; } }
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Geometry", "G", "Geometry or attributes to evaluate", GH_ParamAccess.item);
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.Register_StringParam("Keys", "K", "User text Keys", GH_ParamAccess.list);
            pManager.Register_StringParam("Values", "V", "User text Values", GH_ParamAccess.list);
        }
        protected override void BeforeSolveInstance()
        {
        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            IGH_Goo obj = null;
            if (!DA.GetData(0, ref obj)) return;

            var data = Utilities.Attributes.GetSelreToData(obj);
            // Keys starting with "BakeName" are left out of the user-text lists, because the bake
            // name has its own optional output. Values are looked up key by key, so both lists
            // have the same length and order.
            var keys = data.Attributes.GetUserStrings().AllKeys.Where(key => !key.StartsWith("BakeName")).ToList();
            var values = keys.Select(key => data.Attributes.GetUserString(key)).ToList();
            DA.SetDataList(0, keys);
            DA.SetDataList(1, values);

            // With only the two fixed outputs there is nothing more to set.
            if (this.Params.Output.Count == 2) return;

            // Each index from 2 up to the last output is filled according to its fixed role. For
            // example, with four outputs the loop sets BakeName at index 2 and Name at index 3,
            // then stops.
            for (int i = 2; i < this.Params.Output.Count; i++)
            {
                switch (i)
                {
                    case 2:
                        DA.SetData(2, Utilities.Attributes.GetBakeName(data.Attributes));
                        break;
                    case 3:
                        DA.SetData(3, data.Attributes.Name);
                        break;
                    case 4:
                        if (data.Layer == null) DA.SetData(4, null);
                        else DA.SetData(4, data.Layer);
                        break;
                    case 5:
                        DA.SetData(5, data.GetColor());
                        break;
                }
            }
        }

        protected override Bitmap Icon
        {
            get
            {
                return Resources.Selreto_DeAtt;
            }
        }
        public override Guid ComponentGuid
        {
            get { return new Guid("6A5E213C-37BB-4DC2-83BD-9CCC72D9B135"); }
        }
        public bool CanInsertParameter(GH_ParameterSide side, int index)
        {
            // Inserting is allowed only on the output side, only at the end (index equal to the
            // current count), and only while there are at most five outputs, so the count tops out
            // at six.
            return side == GH_ParameterSide.Output && this.Params.Output.Count <= 5 && this.Params.Output.Count == index;
        }
        public bool CanRemoveParameter(GH_ParameterSide side, int index)
        {
            // Only the last output can be removed, and only when there are three or more, so Keys
            // and Values always remain.
            return side != GH_ParameterSide.Input && this.Params.Output.Count >= 3 && this.Params.Output.Count - 1 == index;
        }
        public IGH_Param CreateParameter(GH_ParameterSide side, int index)
        {
            // The index decides the role and matches the switch in SolveInstance; any other index
            // gets a plain string parameter.
            switch (index)
            {
                case 2:
                    return new Param_String() { Name = "BakeName", NickName = "B", Description = "Object BakeName", Optional = true, Access = GH_ParamAccess.item };
                case 3:
                    return new Param_String() { Name = "Name", NickName = "N", Description = "Object Name", Optional = true, Access = GH_ParamAccess.item };
                case 4:
                    return new Param_Layer() { Name = "Layer", NickName = "L", Description = "Object Layer", Optional = true, Access = GH_ParamAccess.item };
                case 5:
                    return new Param_GenericObject() { Name = "Color", NickName = "C", Description = "Object Color", Optional = true, Access = GH_ParamAccess.item };
                default:
                    return new Param_String();
            }
        }
        public bool DestroyParameter(GH_ParameterSide side, int index)
        {
            return true;
        }
        public void VariableParameterMaintenance()
        {
        }
    }
}
