/*
 * Passes the primary tree through, optionally with its empty branches removed, and for each
 * secondary input returns the branches matched against that primary result through the
 * GetMatchingBranches extension. Inputs and outputs form pairs by index, with the primary at 0 and
 * the secondaries from 1 up. The variable-parameter methods keep both lists the same length by
 * adding or removing an output whenever a secondary input is added or removed.
 * VariableParameterMaintenance then renumbers the names and nicknames after each change.
 */
using Grasshopper.Kernel;
using SelreTo.Types.Components;
using System;
using System.Drawing;
using SelreTo.Utilities;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;

namespace SelreTo.Components.Trees
{
    public class Component_GetMatchingBranches : SelreToComponent, IGH_VariableParameterComponent
    {
        public Component_GetMatchingBranches()
          : base("Get Matching Branches", "GetBrn", "Grab the branches from parallel tree with the same paths. Can remove empties.", "selreTo", "07 Trees")
        {
            // This is the first toggle registered, so SolveInstance reads it as booleanToggles[0].
            AddToggleState("removeEmpty", "Remove Empty Branches", "", "Remove Empty", "When checked, empty branches will be removed.", false);
        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Primary Data", "P", "Primary data tree to graft", GH_ParamAccess.tree);
            pManager.AddGenericParameter("Secondary Data", "1", "Optional list of branches to clean synchronously", GH_ParamAccess.tree);
            pManager[1].Optional = true;
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Primary Data", "P", "Cleaned primary data stream", GH_ParamAccess.tree);
            pManager.AddGenericParameter("Secondary Data", "1", "Synchronous data in 1", GH_ParamAccess.tree);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var treeA = new GH_Structure<IGH_Goo>();
            if (!DA.GetDataTree(0, out treeA)) { return; }
            // This copy becomes the reference tree for every secondary. When the toggle is on, it
            // is replaced by the tree without empty branches, so the secondaries are matched
            // against the cleaned primary rather than the raw one.
            var cleanTreeA = treeA.ShallowDuplicate();
            if (booleanToggles[0].State)
            {
                cleanTreeA = treeA.RemoveEmptyBranches();
            }
            DA.SetDataTree(0, cleanTreeA);

            for (var i = 1; i < Params.Input.Count; i++)
            {
                var treeB = new GH_Structure<IGH_Goo>();
                // An unconnected or empty secondary input is skipped, and its output stays empty.
                if (!DA.GetDataTree(i, out treeB)) { continue; }
                try
                {
                    // An exception from the matching becomes a warning for this input only, and
                    // the remaining secondary inputs are still processed.
                    DA.SetDataTree(i, cleanTreeA.GetMatchingBranches(treeB));
                }
                catch (Exception e)
                {
                    this.AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, e.Message);
                }
            }
        }

        protected override Bitmap Icon => Properties.Resources.ef_Get_Matching_Branches;

        public override Guid ComponentGuid => new Guid("689BEE23-2C4C-4C01-B94C-E06A2B1CC5EF");

        public bool CanInsertParameter(GH_ParameterSide side, int index)
        {
            // Index 0 is the primary, so nothing may be inserted before it, and inputs are capped
            // at ten.
            return side != GH_ParameterSide.Output && (index != 0 && (Params.Input.Count < 10));
        }

        public bool CanRemoveParameter(GH_ParameterSide side, int index)
        {
            // Requiring more than two inputs means at least one secondary remains after a removal.
            return side != GH_ParameterSide.Output && (Params.Input.Count > 2 && index != 0);
        }

        /// <summary>
        /// The output is registered at the same index as the new input so that input i and output i
        /// stay a pair. The input starts with no nickname until maintenance numbers it.
        /// </summary>
        public IGH_Param CreateParameter(GH_ParameterSide side, int index)
        {
            Param_GenericObject param = new Param_GenericObject();
            Params.RegisterOutputParam(param, index);
            Param_GenericObject input = new Param_GenericObject
            {
                NickName = string.Empty
            };
            return input;
        }

        public bool DestroyParameter(GH_ParameterSide side, int index)
        {
            Params.UnregisterOutputParameter(Params.Output[index]);
            return true;
        }

        public void VariableParameterMaintenance()
        {
            for (int i = 1; i <= Params.Input.Count - 1; i++)
            {
                IGH_Param input = Params.Input[i];
                input.Name = $"Secondary Data {i}";
                input.NickName = i.ToString();
                input.Description = $"Optional list of branches to filter synchronously";
                input.Access = GH_ParamAccess.tree;
                input.Optional = true;
            }
            // Outputs are indexed by the input count, which relies on both lists having the same
            // length.
            for (int j = 1; j <= Params.Input.Count - 1; j++)
            {
                Params.Output[j].Name = $"Secondary Data {j}";
                Params.Output[j].NickName = j.ToString();
                Params.Output[j].Description = $"Synchronous data in {j}";
                Params.Output[j].Access = GH_ParamAccess.tree;
            }
        }
    }
}
