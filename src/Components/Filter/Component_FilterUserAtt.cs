/*
 * Grasshopper component that filters objects by user-attribute key and value matches through a
 * DefaultFilter, with optional parallel input streams trimmed to match. BeforeSolveInstance runs
 * once per solution: it checks the inputs and builds the shared filter and key count that every
 * SolveInstance iteration then uses. With exactly one key, each value gets its own output branch;
 * with more keys, all values go to the filter at once. The variable-parameter members keep every
 * added input i (from index 3) paired with output i-2, and SolveInstance relies on that pairing.
 */
using SelreTo.Interaction;
using SelreTo.Types.Components;
using SelreTo.Types.ObjectHandlers;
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
    public class Component_FilterUserAtt : SelreToComponent, IGH_VariableParameterComponent
    {
        /// <summary>
        /// Reset to true at the start of each solution and cleared when any parallel stream's tree
        /// differs from the objects input; SolveInstance then produces no output.
        /// </summary>
        private bool inputsAreValid = true;

        public Component_FilterUserAtt()
          : base("Filter by User Attributes", "FilterAtt", "Filter objects by their user attributes. Optional Parallel filtering as well.", "selreTo", "02 Filter")
        {
            // SolveInstance passes booleanToggles[0].State to every FilterList call.
            AddToggleState("invertFilter", "Invert filter", "", "Invert", "When checked, objects that satisfy the filter will be removed and all other objects will remain.", defaultState: false);
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // List access. BeforeSolveInstance flags an error when this input holds more than one
            // branch.
            pManager.AddTextParameter("Key", "[]K", "Key to match with referenced objects. Connect ValueList for possible keys.", GH_ParamAccess.list);
            pManager.AddTextParameter("Val", "[]V", "Value to match with referenced objects.", GH_ParamAccess.list);
            pManager.AddGenericParameter("Attributes", "A", "Attributes/Referenced Geometry to evaluate", GH_ParamAccess.list);
            // Must follow the three AddParameter calls because RegisterAutoFills indexes
            // Params.Input[0] to [2].
            RegisterAutoFills();
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.Register_GenericParam("Geometry", "G", "Filtered Object(s)");
        }


        public override void AppendAdditionalMenuItems(ToolStripDropDown menu)
        {
            base.AppendAdditionalMenuItems(menu);
            Menu_AppendSeparator(menu);
            // Stored under "ignoreCase", default true; SolveInstance passes its negation to
            // FilterList.
            Menu_AppendItem(menu, "Ignore Case", OnMenuClickIgnoreCase, enabled: true, GetValue("ignoreCase", defaultValue: true));
        }

        internal override void RegisterAutoFills()
        {
            // The Keys list is fed from the objects on input 2. The Values list is tied to the
            // same objects and also given the Key input.
            AutoFillValueList.RegisterParam(Params.Input[0], Params.Input[2], AutoFillValueList.ValueListType.Keys);
            AutoFillValueList.RegisterParam(Params.Input[1], Params.Input[2], AutoFillValueList.ValueListType.Values, Params.Input[0]);
        }


        protected override void BeforeSolveInstance()
        {
            base.BeforeSolveInstance();
            inputsAreValid = true;
            // A PathCount above 1 means the keys arrived as a tree rather than a single list.
            if (Params.Input[0].VolatileData.PathCount > 1)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Filter Keys must be a single list - cannot accept trees.");
            }

            // Inputs from index 3 on are parallel streams, numbered i-2 in the message, so input 3
            // is reported as stream 1.
            for (int i = 3; i < Params.Input.Count; i++)
            {
                if (!Utilities.Trees.DoParamTreesMatchExactly(Params.Input[i], Params.Input[2]))
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"Parallel streams must have the same tree structure as the primary. Stream {i - 2} does not.");
                    inputsAreValid = false;
                }
            }

            // Keys are flattened across all branches with nulls skipped. Their count selects
            // single-key or multi-key mode in SolveInstance, and the filter is built once from
            // every object across all branches.
            var keys = Params.Input[0].VolatileData.AllData(true).Select(x => x.ToString()).ToList();
            keysCount = keys.Count;
            filter = new DefaultFilter(Params.Input[2].VolatileData.AllData(false), keys);
        }
        /// <summary>
        /// Both fields are written in BeforeSolveInstance before any SolveInstance call of the same
        /// solution reads them.
        /// </summary>
        int keysCount = 0;
        DefaultFilter filter;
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

            // The output path comes from whichever of Key, Val or Attributes has the most
            // branches, with ties going to Key, then Val. For example, 1 key branch, 1 value
            // branch and 3 object branches take the objects' path at DA.Iteration.
            int lengthKeys = Params.Input[0].VolatileData.PathCount;
            int lengthValues = Params.Input[1].VolatileData.PathCount;
            int lengthGeom = Params.Input[2].VolatileData.PathCount;

            GH_Path path;
            if (lengthKeys >= lengthValues && lengthKeys >= lengthGeom) { path = Params.Input[0].VolatileData.Paths[DA.Iteration]; }
            else if (lengthValues >= lengthKeys && lengthValues >= lengthGeom) { path = Params.Input[1].VolatileData.Paths[DA.Iteration]; }
            else { path = Params.Input[2].VolatileData.Paths[DA.Iteration]; }


            // Single-key mode gives each value j its own branch path+{j}. With path {0} and values
            // "A" and "B", results land on {0;0} and {0;1}.
            if (keysCount == 1) //single key
            {
                for (int j = 0; j < filterValues.Count; j++)
                {
                    // The tree is recreated for each value, so each SetDataTree call carries only
                    // that value's branch.
                    tree = new GH_Structure<IGH_Goo>();

                    var included = filter.FilterList(geo, filterValues[j], booleanToggles[0].State, !GetValue("ignoreCase", true));

                    GH_Path currentPath = path.AppendElement(j);
                    tree.AppendRange(included, currentPath);
                    //----------------------------------------------------------------Loop for Parallel Data
                    DA.SetDataTree(0, tree);

                    for (int i = 3; i < Params.Input.Count; i++)
                    {
                        var splitData = new List<IGH_Goo>();
                        DA.GetDataList(i, splitData);
                        var treeSplit = new GH_Structure<IGH_Goo>();
                        // The loop runs backwards so RemoveAt never shifts an index still to be
                        // visited. A stream item is kept only when the object at the same index in
                        // geo is in the filtered result.
                        for (int k = geo.Count - 1; k >= 0; k--)
                        {
                            if (!included.Contains(geo[k]))
                            {
                                splitData.RemoveAt(k);
                            }
                        }
                        treeSplit.AppendRange(splitData, currentPath);

                        // Input i feeds output i-2, for example input 3 feeds output 1.
                        DA.SetDataTree(i - 2, treeSplit);
                    }
                }
                return;
            }

            //multiple keys
            List<IGH_Goo> filtered = filter.FilterList(geo, filterValues, booleanToggles[0].State, !GetValue("ignoreCase", true));
            // Parallel streams go to the same path as the filtered objects.
            tree.AppendRange(filtered, path);
            DA.SetDataTree(0, tree);
            for (int i = 3; i < Params.Input.Count; i++)
            {
                var splitData = new List<IGH_Goo>();
                DA.GetDataList(i, splitData);
                var treeSplit = new GH_Structure<IGH_Goo>();
                for (int k = geo.Count - 1; k >= 0; k--)
                {
                    if (!filtered.Contains(geo[k]))
                    {
                        splitData.RemoveAt(k);
                    }
                }
                treeSplit.AppendRange(splitData, path);

                DA.SetDataTree(i - 2, treeSplit);
            }
        }

        protected override Bitmap Icon => Resources.ef_Filter_by_User_Attributes;
        public override Guid ComponentGuid => new Guid("DD9CC658-951A-44FE-AD6A-E34135C6FC3D");

        #region Set Params Count

        /// <summary>
        /// Streams may be inserted only after the three fixed inputs, up to 10 inputs in total.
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
        /// The three fixed inputs can never be removed.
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
            // Each new input at index gets a paired output at index-2, which keeps the input i to
            // output i-2 mapping that SolveInstance uses.
            var outputParam = new Param_GenericObject();

            Params.RegisterOutputParam(outputParam, index - 2);
            var newInput = new Param_GenericObject
            {
                NickName = string.Empty
            };

            return newInput;
        }

        public bool DestroyParameter(GH_ParameterSide side, int index)
        {
            // Removes the output paired with the removed input, so the pairing stays aligned.
            Params.UnregisterOutputParameter(Params.Output[index - 2]);
            return true;
        }

        /// <summary>
        /// Renames and renumbers after every insert or remove. Stream inputs are list access and
        /// optional; their outputs, from index 1 to Input.Count-3, are tree access.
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
