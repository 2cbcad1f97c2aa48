/*
 * Grasshopper component that regroups a tree of objects by the user-text values found under one or
 * more keys. Each key input after the first adds another Sort pass over the tree produced by the
 * previous pass. Each key input i writes the values it found to output i, and the sorted objects
 * go to output 0 last. The variable-parameter members add and remove key inputs and value outputs
 * at the same index.
 */
using SelreTo.Interaction;
using SelreTo.Properties;
using SelreTo.Types.Components;
using SelreTo.Utilities;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using System;
using System.Drawing;
using System.Linq;

namespace SelreTo.Components.Filter
{
    public class Component_SortByKey : SelreToComponent, IGH_VariableParameterComponent
    {
        public Component_SortByKey() : base("Sort By Key", "SortKey", "Graft a tree by its User Text keys. Will create a new branch for each unique key.", "selreTo", "02 Filter") { }
        public override GH_Exposure Exposure => GH_Exposure.secondary;
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Attributes", "A", "Attributes/Referenced Geometry to evaluate", GH_ParamAccess.tree);
            pManager.AddTextParameter("Key 1", "[]K1", "Key to match with referenced objects. Connect ValueList for possible keys.", GH_ParamAccess.item);
            AutoFillValueList.RegisterParam(Params.Input[1], Params.Input[0], AutoFillValueList.ValueListType.Keys);
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.Register_GenericParam("Sorted Objects", "O", "Sorted Objects");
            pManager.Register_StringParam("Values", "V1", "Found Values");
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var geo = new GH_Structure<IGH_Goo>();
            // Tree access, so the whole object tree is read in one iteration.
            DA.GetDataTree(0, out geo);

            var filterKey1 = "";
            // The first key is required; without it nothing is output.
            if (!DA.GetData(1, ref filterKey1)) return;
            var valuesStruct = new GH_Structure<GH_String>();
            // Sort groups the objects by the values of filterKey1 and returns the values it found
            // through valuesStruct for output 1.
            var newGeo = geo.Sort(Utilities.Filter.FilterType.Key, out valuesStruct, filterKey1);
            DA.SetDataTree(1, valuesStruct);


            for (int i = 2; i < Params.Input.Count; i++)
            {
                // Each later key sorts the previous result, so the keys apply in input order. A
                // missing later key stops before output 0 is set, but value outputs already
                // written stay.
                if (!DA.GetData(i, ref filterKey1)) return;
                newGeo = newGeo.Sort(Utilities.Filter.FilterType.Key, out valuesStruct, filterKey1);
                DA.SetDataTree(i, valuesStruct);
            }

            DA.SetDataTree(0, newGeo);
        }

        public bool CanInsertParameter(GH_ParameterSide side, int index)
        {
            //Only support adding parameters on the input side
            if (side == GH_ParameterSide.Output)
                return false;

            // Key inputs may be inserted only after Attributes and Key 1.
            if (index < 2)
                return false;

            return true;
        }

        public bool CanRemoveParameter(GH_ParameterSide side, int index)
        {
            if (side == GH_ParameterSide.Output) { return false; }
            // Attributes and Key 1 are fixed; only added keys can be removed.
            if (Params.Input.Count <= 2) { return false; }
            if (index < 2) { return false; }

            return true;
        }


        /// <summary>
        ///gets called when you add a new parameter using the menu
        /// </summary>
        public IGH_Param CreateParameter(GH_ParameterSide side, int index)
        {
            var newInput = new Grasshopper.Kernel.Parameters.Param_String();

            // The value output takes the same index as its key input, keeping input i paired with
            // output i.
            Params.RegisterOutputParam(new Grasshopper.Kernel.Parameters.Param_String(), index);

            return newInput;
        }

        public bool DestroyParameter(GH_ParameterSide side, int index)
        {
            // Removes the value output at the removed key's index.
            Params.UnregisterOutputParameter(Params.Output[index]);


            return true;
        }

        /// <summary>
        /// Renames every added key and its value output after each change and registers the
        /// auto-fill key list on each added key.
        /// </summary>
        public void VariableParameterMaintenance()
        {
            for (int i = 2; i < Params.Input.Count; i++)
            {
                var param = Params.Input[i];
                param.Name = $"Search Key {i}";
                param.NickName = $"[]K{i}";
                param.Description = "Additional Search Key. Will create another layer to the tree.";
                param.Access = GH_ParamAccess.item;

                // Every added key offers the keys found on the objects input, like Key 1.
                AutoFillValueList.RegisterParam(param, Params.Input[0], AutoFillValueList.ValueListType.Keys);

                var valParam = Params.Output[i];
                valParam.Name = "Values";
                valParam.NickName = $"V{i}";
                valParam.Description = "Found values, structured in parallel";
                valParam.Access = GH_ParamAccess.tree;
            }
        }


        protected override Bitmap Icon => Resources.ef_Sort_by_Key;
        public override Guid ComponentGuid => new Guid("EDF795F1-FE2C-484A-92D6-B40601D8E10A");


    }
}
