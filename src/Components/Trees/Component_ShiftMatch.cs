/*
 * Grasshopper component that reshapes one or more secondary data trees against a guide tree using
 * Utilities.Trees.ShiftMatch. A menu toggle chooses whether shifting starts at the front of the
 * paths. The guide tree passes through unchanged on output 0, and each secondary input i produces
 * output i. As a variable-parameter component, it lets the user add secondary inputs; creating or
 * destroying an input also creates or removes the output at the same index, keeping the two lists
 * paired. VariableParameterMaintenance then renumbers the names.
 */
using System;
using System.Linq;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Special;
using Grasshopper.Kernel.Data;

using Rhino;
using Rhino.Geometry;
using Rhino.DocObjects;

using System.Runtime.InteropServices;
using SelreTo.Types.Components;


namespace SelreTo.Components.Trees {
    public class
            Component_ShiftMatch : SelreToComponent, IGH_VariableParameterComponent {

        public Component_ShiftMatch()
            : base(
                "ShiftMatch", "ShiftM",
                "Shift a data tree to match the structure of a guide tree",
                "selreTo", "07 Trees") {

            // This is the only toggle registered, so SolveInstance reads its state as
            // booleanToggles[0].
            AddToggleState(
                componentAttributeName: "shiftFromStart",
                menuText: "Shift From Start",
                falseStateMessage: "", trueStateMessage: "Shift Start",
                tooltip: "When checked, will shift from the top levels of the tree (the beginning of the paths)",
                defaultState: false
            );
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager) {
            pManager.AddGenericParameter("Guide Tree", "G", "Tree that will determine the depth of shifting", GH_ParamAccess.tree);
            pManager.AddGenericParameter("Secondary Data", "1", "Optional list of branches to graft synchronously", GH_ParamAccess.tree);

            pManager[1].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager) {
            pManager.AddGenericParameter("Guide Tree", "G", "Guide Tree", GH_ParamAccess.tree);
            pManager.AddGenericParameter("Secondary Data", "1", "Synchronous data in 1", GH_ParamAccess.tree);
        }

        protected override void SolveInstance(IGH_DataAccess DA) {

            GH_Structure<IGH_Goo> guide_tree = new GH_Structure<IGH_Goo>();
            // Without a guide tree, the solve returns before any output is set.
            if (!DA.GetDataTree(0, out guide_tree)) return;
            DA.SetDataTree(0, guide_tree);

            // Starting at 1 skips the guide tree; bounding by Params.Input.Count includes every
            // secondary input the user has added.
            for (int ig = 1; ig < Params.Input.Count; ig++) {

                GH_Structure<IGH_Goo> tree = new GH_Structure<IGH_Goo>();

                // An unconnected optional secondary input returns false here, and its output stays
                // empty.
                if (DA.GetDataTree(ig, out tree)) {

                    try {
                        DA.SetDataTree(ig, Utilities.Trees.ShiftMatch(
                                guide_tree, tree,
                                booleanToggles[0].State));
                    }
                    catch (Exception e) {
                        // A failed shift becomes a warning and leaves that one output unset, while
                        // the loop still processes the remaining inputs.
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, e.Message);
                    }
                }
            }
        }

        protected override System.Drawing.Bitmap Icon {
            get {
                return Properties.Resources.ef_ShiftMatch;
            }
        }
        public override Guid ComponentGuid {
            get { return new Guid("CF253C7B-4597-4EB1-B82D-35C77505929C"); }
        }

        #region component manager
        /// <summary>
        /// Index 0 belongs to the guide tree; the limit of 10 inputs allows the guide plus at most
        /// nine secondary trees.
        /// </summary>
        public bool CanInsertParameter(GH_ParameterSide side, int index) {
            if (side == GH_ParameterSide.Output) return false;
            if (index == 0) return false;
            if (Params.Input.Count >= 10) return false;

            return true;
        }

        public bool CanRemoveParameter(GH_ParameterSide side, int index) {
            if (side == GH_ParameterSide.Output) return false;
            // At least the guide and one secondary input always remain, and the guide itself can
            // never be removed.
            if (Params.Input.Count <= 2) return false;
            if (index == 0) return false;

            return true;
        }

        /// <summary>
        /// The matching output is registered at the same index before the new input is returned.
        /// For example, inserting at index 2 adds output 2 and moves the old output 2 to index 3,
        /// which keeps input i paired with output i.
        /// </summary>
        public IGH_Param CreateParameter(GH_ParameterSide side, int index) {

            IGH_Param output = new Grasshopper.Kernel.Parameters.Param_GenericObject();

            Params.RegisterOutputParam(output, index);

            IGH_Param input = new Grasshopper.Kernel.Parameters.Param_GenericObject();
            input.NickName = string.Empty;
            return input;
        }

        public bool DestroyParameter(GH_ParameterSide side, int index) {
            // Only the output is removed here; Grasshopper removes the input at the same index
            // itself.
            Params.UnregisterOutputParameter(Params.Output[index]);

            return true;
        }

        public void VariableParameterMaintenance() {

            // Secondary inputs are renumbered from 1 on every change; after input 1 of three
            // secondaries is removed, the remaining two become "Secondary Data 1" and "Secondary
            // Data 2".
            for (int i = 1; i <= Params.Input.Count - 1; i++) {

                var input = Params.Input[i];

                input.Name = string.Format("Secondary Data {0}", i);
                input.NickName = i.ToString();

                input.Description = "Optional list of branches to shift.";

                input.Access = GH_ParamAccess.tree;
                input.Optional = true;
            }

            // Output i gets the same number as input i; indexing Params.Output by input positions
            // relies on the two lists having equal length.
            for (int i = 1; i <= Params.Input.Count - 1; i++) {
                var output = Params.Output[i];
                
                output.Name = string.Format("Secondary Data {0}", i);
                output.NickName = i.ToString();
                output.Description = string.Format("Synchronous data in {0}", i);

                output.Access = GH_ParamAccess.tree;

            }
        }
        #endregion
    }
}
