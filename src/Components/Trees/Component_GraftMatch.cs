/*
 * Matches one or more secondary trees against a guide tree using the GraftMatch extension, with
 * one output per secondary input, and can trim the guide to the branches that were matched. Each
 * secondary is handled on its own: its matched tree goes to the output with the same index, and
 * its counts of unmatched guide and secondary branches become warnings. The paths of every matched
 * result are gathered into one set, which decides the guide output when the Matching Only toggle
 * is on. The variable-parameter methods keep inputs and outputs paired by index.
 */
using Grasshopper.Kernel;
using SelreTo.Types.Components;
using System;
using System.Collections.Generic;
using System.Drawing;
using SelreTo.Utilities;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Parameters;

namespace SelreTo.Components.Trees
{
    public class Component_GraftMatch : SelreToComponent, IGH_VariableParameterComponent
    {
        public Component_GraftMatch()
          : base("Graft Match", "GraftM", "Match secondary trees to guide tree using path prefix matching. Secondary branches are matched when guide paths start with the secondary path.", "selreTo", "07 Trees")
        {
            // This toggle is registered first, so SolveInstance reads it as booleanToggles[0] and
            // also passes it on to GraftMatch.
            AddToggleState("matchingOnly", "Matching Branches Only", "", "Matching Only", "When checked, only matching branches will be included in output.", false);
        }

          protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
          {
            pManager.AddGenericParameter("Guide Tree", "G", "Primary tree with full-depth paths", GH_ParamAccess.tree);
            pManager.AddGenericParameter("Secondary Data", "1", "Optional secondary tree to match", GH_ParamAccess.tree);
            pManager[1].Optional = true;
          }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Guide Tree", "G", "Guide tree (filtered if Matching Only enabled)", GH_ParamAccess.tree);
            pManager.AddGenericParameter("Secondary Data", "1", "Matched secondary data", GH_ParamAccess.tree);
        }

            protected override void SolveInstance(IGH_DataAccess DA)
            {
                var guideTree = new GH_Structure<IGH_Goo>();
                if (!DA.GetDataTree(0, out guideTree)) { return; }

                var matchingOnly = booleanToggles[0].State;
                // Collects the union of result paths across all secondary inputs, so a guide
                // branch is kept if its path appears in any secondary result.
                var matchedPaths = new HashSet<GH_Path>();

                for (var i = 1; i < Params.Input.Count; i++)
                {
                    var secondaryTree = new GH_Structure<IGH_Goo>();
                    // A missing secondary input is skipped; it adds no paths to the set and leaves
                    // its output empty.
                    if (!DA.GetDataTree(i, out secondaryTree)) { continue; }

                    try
                    {
                        int unmatchedGuideCount, unmatchedSecondaryCount;
                        // The toggle is passed to the extension as well, so the secondary results
                        // depend on it too. The two out counts are used only for the warnings
                        // below.
                        var matchedPairs = guideTree.GraftMatch(secondaryTree, matchingOnly, out unmatchedGuideCount, out unmatchedSecondaryCount);
                        foreach (var path in matchedPairs.Paths)
                        {
                            matchedPaths.Add(path);
                        }

                        if (unmatchedGuideCount > 0)
                        {
                            AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"Input {i}: {unmatchedGuideCount} Guide branches were not matched by any Secondary branches");
                        }
                        if (unmatchedSecondaryCount > 0)
                        {
                            AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"Input {i}: {unmatchedSecondaryCount} Secondary branches did not match any Guide branches");
                        }

                        DA.SetDataTree(i, matchedPairs);
                    }
                    catch (Exception e)
                    {
                        // A failing input reports a warning tagged with its index and leaves its
                        // output empty, while the loop carries on with the remaining inputs.
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"Input {i}: {e.Message}");
                    }
                }

                // When no paths were collected, for example because every secondary is missing or
                // failed, the guide passes through whole instead of becoming empty.
                if (matchingOnly && matchedPaths.Count > 0)
                {
                    var filteredGuideTree = new GH_Structure<IGH_Goo>();
                    foreach (var path in matchedPaths)
                    {
                        // Only paths that also exist in the guide are copied. Branches are added
                        // in the order the set yields them, which is not necessarily the guide's
                        // own order.
                        if (guideTree.PathExists(path))
                        {
                            filteredGuideTree.AppendRange(guideTree.get_Branch(path), path);
                        }
                    }
                    DA.SetDataTree(0, filteredGuideTree);
                }
                else
                {
                    DA.SetDataTree(0, guideTree);
                }
            }

        protected override Bitmap Icon => Properties.Resources.ef_Graft_Match;

        public override Guid ComponentGuid => new Guid("F2A1B3C4-D5E6-4F78-9A0B-1C2D3E4F5A6B");

        public bool CanInsertParameter(GH_ParameterSide side, int index)
        {
            // Index 0 is the guide and must stay first, and inputs are capped at ten.
            return side != GH_ParameterSide.Output && (index != 0 && (Params.Input.Count < 10));
        }

        public bool CanRemoveParameter(GH_ParameterSide side, int index)
        {
            return side != GH_ParameterSide.Output && (Params.Input.Count > 2 && index != 0);
        }

        public IGH_Param CreateParameter(GH_ParameterSide side, int index)
        {
            Param_GenericObject param = new Param_GenericObject();
            // Registering an output at the same index keeps input i and output i paired.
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
                input.Description = $"Optional secondary tree to match against guide";
                input.Access = GH_ParamAccess.tree;
                input.Optional = true;
            }
            // Outputs are indexed by the input count, relying on both lists staying the same
            // length.
            for (int j = 1; j <= Params.Input.Count - 1; j++)
            {
                Params.Output[j].Name = $"Secondary Data {j}";
                Params.Output[j].NickName = j.ToString();
                Params.Output[j].Description = $"Matched data from input {j}";
                Params.Output[j].Access = GH_ParamAccess.tree;
            }
        }
    }
}
