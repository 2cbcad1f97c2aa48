/*
 * Hidden variant of the user-attribute filter that calls Utilities.Filter.ByKeyValue in every
 * iteration instead of using a filter prebuilt per solution. SolveInstance picks one of three
 * cases. Equal key and value counts filter all pairs into one branch; a single key with a
 * different number of values gives one branch per value; any other count combination reports an
 * error. Parallel streams are rebuilt by copying forward the items whose object was kept. The
 * variable-parameter members keep input i paired with output i-2, as in the current component.
 */
using SelreTo.Interaction;
using SelreTo.Types.Components;
using SelreTo.Utilities;
using SelreTo.Properties;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace SelreTo.Components.Filter
{
    public class Component_FilterUserAtt_Old : SelreToComponent, IGH_VariableParameterComponent
    {
        /// <summary>
        /// Hidden exposure keeps it off the component tabs, and its distinct ComponentGuid keeps it
        /// separate from Component_FilterUserAtt.
        /// </summary>
        public override GH_Exposure Exposure => GH_Exposure.hidden;
        private bool inputsAreValid = true;
        public Component_FilterUserAtt_Old()
          : base("Filter by User Attributes", "FilterAtt", "Filter objects by their user attributes. Optional Parallel filtering as well.", "selreTo", "02 Filter")
        {
            AddToggleState("invertFilter", "Invert filter", "", "Invert", "When checked, objects that satisfy the filter will be removed and all other objects will remain.", defaultState: false);
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Key", "[]K", "Key to match with referenced objects. Connect ValueList for possible keys.", GH_ParamAccess.list);
            pManager.AddTextParameter("Val", "V", "Value to match with referenced objects.", GH_ParamAccess.list);
            pManager.AddGenericParameter("Attributes", "A", "Attributes/Referenced Geometry to evaluate", GH_ParamAccess.list);
            // Only the Key input gets an auto-fill list here; values are typed or wired by hand.
            AutoFillValueList.RegisterParam(Params.Input[0], Params.Input[2], AutoFillValueList.ValueListType.Keys);
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.Register_GenericParam("Geometry", "G", "Filtered Object(s)");
        }


        public override void AppendAdditionalMenuItems(ToolStripDropDown menu)
        {
            base.AppendAdditionalMenuItems(menu);
            Menu_AppendSeparator(menu);
            Menu_AppendItem(menu, "Ignore Case", OnMenuClickIgnoreCase, enabled: true, GetValue("ignoreCase", defaultValue: true));
        }

        protected override void BeforeSolveInstance()
        {
            base.BeforeSolveInstance();
            inputsAreValid = true;

            // Only the parallel streams are checked; no single-list check is made on the keys.
            for (int i = 3; i < Params.Input.Count; i++)
            {
                if (!Utilities.Trees.DoParamTreesMatchExactly(Params.Input[i], Params.Input[2]))
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"Parallel streams must have the same tree structure as the primary. Stream {i - 2} does not.");
                    inputsAreValid = false;
                }
            }
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            if (!inputsAreValid) { return; }

            List<IGH_Goo> geo = new List<IGH_Goo>();
            DA.GetDataList(2, geo);
            List<string> filterKeys = new List<string>();
            DA.GetDataList(0, filterKeys);
            List<string> filterValues = new List<string>();
            DA.GetDataList(1, filterValues);

            GH_Structure<IGH_Goo> tree = new GH_Structure<IGH_Goo>();

            //we should do this to make sure the relationship is maintained
            int lengthKeys = Params.Input[0].VolatileData.PathCount;
            int lengthValues = Params.Input[1].VolatileData.PathCount;
            int lengthGeom = Params.Input[2].VolatileData.PathCount;

            GH_Path path;
            // The output path comes from the input with the most branches, with ties favouring
            // Key, then Val, then Attributes, indexed by DA.Iteration.
            if (lengthKeys >= lengthValues && lengthKeys >= lengthGeom) { path = Params.Input[0].VolatileData.Paths[DA.Iteration]; }
            else if (lengthValues >= lengthKeys && lengthValues >= lengthGeom) { path = Params.Input[1].VolatileData.Paths[DA.Iteration]; }
            else { path = Params.Input[2].VolatileData.Paths[DA.Iteration]; }

            // Matching counts send both lists to ByKeyValue together. This case also catches one
            // key with one value, so that result has no extra path index.
            if (filterKeys.Count == filterValues.Count)
            {
                List<IGH_Goo> included = Utilities.Filter.ByKeyValue(geo, filterKeys, filterValues, out List<IGH_Goo> excluded,
                    caseSensitive: !GetValue("ignoreCase", defaultValue: true), invert: booleanToggles[0].State);

                tree.AppendRange(included, path);
                DA.SetDataList(0, tree);
                //----------------------------------------------------------------Loop for Parallel Data
                for (int i = 3; i < Params.Input.Count; i++)
                {
                    var splitData = new List<IGH_Goo>();
                    DA.GetDataList(i, splitData);
                    var splitData2 = new List<IGH_Goo>();
                    var treeSplit = new GH_Structure<IGH_Goo>();
                    // A stream item at index k is copied when geo[k] survived the filter. This
                    // relies on each stream having an item at every index of geo.
                    for (int k = 0; k < geo.Count; k++)
                    {
                        if (included.Contains(geo[k]))
                        {
                            splitData2.Add(splitData[k]);
                        }
                    }

                    treeSplit.AppendRange(splitData2, path);

                    DA.SetDataList(i - 2, treeSplit);
                }
                return;
            }
            // One key with a different number of values: each value is filtered on its own as a
            // one-item list.
            if (filterKeys.Count == 1)
            {
                var included = new List<IGH_Goo>();
                // Each value's result, for the streams below.
                var includedByValue = new List<List<IGH_Goo>>();

                for (int j = 0; j < filterValues.Count; j++)
                {
                    GH_Path currentPath = path.AppendElement(j);

                    // The single value is wrapped in a list because ByKeyValue takes lists for
                    // both keys and values.
                    List<string> newKeyList = new List<string>
                    {
                        filterValues[j]
                    };

                    // Case sensitivity is the inverse of ignoreCase, as in the current component.
                    included  = Utilities.Filter.ByKeyValue(geo, filterKeys, newKeyList, out List<IGH_Goo> _,
                        caseSensitive: !GetValue("ignoreCase", defaultValue: true), booleanToggles[0].State);

                    tree.AppendRange(included, currentPath);
                    // Each value's result is kept so the stream loop below can rebuild one branch
                    // per value.
                    includedByValue.Add(included);
                }
                //----------------------------------------------------------------Loop for Parallel Data
                DA.SetDataTree(0, tree);

                for (int i = 3; i < Params.Input.Count; i++)
                {
                    var splitData = new List<IGH_Goo>();
                    DA.GetDataList(i, splitData);
                    var treeSplit = new GH_Structure<IGH_Goo>();
                    // Each value's branch of a stream keeps the items of the objects that value kept.
                    for (int j = 0; j < includedByValue.Count; j++)
                    {
                        var splitData2 = new List<IGH_Goo>();
                        for (int k = 0; k < geo.Count; k++)
                        {
                            if (includedByValue[j].Contains(geo[k]))
                            {
                                splitData2.Add(splitData[k]);
                            }
                        }

                        // The stream branch uses the same path+{j} as the objects branch for value
                        // j.
                        treeSplit.AppendRange(splitData2, path.AppendElement(j));
                    }

                    DA.SetDataTree(i - 2, treeSplit);
                }
                return;
            }
            // Reached when the counts differ and there is more than one key, or none. For example,
            // 2 keys with 3 values, or 0 keys with 2 values.
            AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "If there is more than one Key input, then the list of Values must be the same length.");
        }

        protected override Bitmap Icon => Resources.ef_Filter_by_User_Attributes;
        public override Guid ComponentGuid => new Guid("CFA44321-B911-4401-BFCC-6D8329ED2356");

        #region Set Params Count

        /// <summary>
        /// Same rule as the current component: streams may be inserted only after index 3, up to 10
        /// inputs.
        /// </summary>
        public bool CanInsertParameter(GH_ParameterSide side, int index)
        {
            //Only support adding parameters on the input side
            if (side == GH_ParameterSide.Output)
                return false;

            if (index < 3)
                return false;

            //Limit the number of additional filter parameters
            if (Params.Input.Count >= 10)
                return false;

            return true;
        }

        /// <summary>
        /// The three fixed inputs cannot be removed.
        /// </summary>
        public bool CanRemoveParameter(GH_ParameterSide side, int index)
        {
            if (side == GH_ParameterSide.Output) { return false; }
            if (Params.Input.Count <= 3) { return false; }
            if (index < 3) { return false; }

            return true;
        }


        /// <summary>
        ///gets called when you add a new parameter using the menu
        /// </summary>
        public IGH_Param CreateParameter(GH_ParameterSide side, int index)
        {
            var outputParam = new Param_GenericObject();

            Params.RegisterOutputParam(outputParam, index - 2);
            var newInput = new Param_GenericObject
            {
                NickName = string.Empty
            };

            return newInput;
        }

        /// <summary>
        /// Drops the output paired with the removed input.
        /// </summary>
        public bool DestroyParameter(GH_ParameterSide side, int index)
        {
            Params.UnregisterOutputParameter(Params.Output[index - 2]);


            return true;
        }

        /// <summary>
        /// Renumbers the stream inputs and outputs after each change so names match the i-2
        /// pairing.
        /// </summary>
        public void VariableParameterMaintenance()
        {
            for (int i = 3; i <= Params.Input.Count - 1; i++)
            {
                var param = Params.Input[i];
                param.Name = $"Secondary Data {i - 2}";
                param.NickName = (i - 2).ToString();
                param.Description = "Optional list of branches to filter synchronously";
                param.Access = GH_ParamAccess.list;
                param.Optional = true;
            }

            for (int i = 1; i <= Params.Input.Count - 3; i++)
            {
                Params.Output[i].Name = $"Secondary Data {i}";
                Params.Output[i].NickName = i.ToString();
                Params.Output[i].Description = $"Synchronous data in {i}";
                Params.Output[i].Access = GH_ParamAccess.tree;
            }
        }

        #endregion
    }
}
