/*
 * Grafts the primary tree so that every item sits in its own branch. For each secondary input, it
 * produces the per-item data returned by the GraftParallel extension, called with the ungrafted
 * primary. Secondary inputs are processed independently, and a failure on one becomes a warning
 * naming that input. The variable-parameter methods add or remove an output with each secondary
 * input so that input i and output i stay paired, and maintenance then renumbers them.
 */
using Grasshopper.Kernel;
using SelreTo.Types.Components;
using System;
using System.Drawing;
using SelreTo.Properties;
using SelreTo.Utilities;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;

namespace SelreTo.Components.Trees
{
    public class Component_GraftParallel : SelreToComponent, IGH_VariableParameterComponent
    {
        public Component_GraftParallel()
          : base("Graft Parallel", "GraftP", "Graft the primary data tree and output all respective secondary objects per item", "selreTo", "07 Trees") { }

          protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
          {
            pManager.AddGenericParameter("Primary Data", "P", "Primary data tree to graft", GH_ParamAccess.tree);
            pManager.AddGenericParameter("Secondary Data", "1", "Optional list of branches to graft synchronously", GH_ParamAccess.tree);
            pManager[1].Optional = true;
          }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Primary Data", "P", "Grafted primary data stream", GH_ParamAccess.tree);
            pManager.AddGenericParameter("Secondary Data", "1", "Synchronous data in 1", GH_ParamAccess.tree);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var treeA = new GH_Structure<IGH_Goo>();
            if (!DA.GetDataTree(0, out treeA)) { return; }
            // Grafting happens on a shallow copy so that treeA keeps its original structure, which
            // the secondary calls below still use.
            var graftedTreeA = treeA.ShallowDuplicate();
            graftedTreeA.Graft(GH_GraftMode.GraftAll);
            DA.SetDataTree(0, graftedTreeA);

            for (var i = 1; i < Params.Input.Count; i++)
            {
                var treeB = new GH_Structure<IGH_Goo>();
                // An absent secondary input is skipped, and its output is left empty.
                if (!DA.GetDataTree(i, out treeB)) { continue; }
                try
                {
                    // Each secondary is paired with the original primary, not the grafted copy.
                    DA.SetDataTree(i, treeA.GraftParallel(treeB));
                }
                catch (Exception e)
                {
                    // The input index is appended to the message so the user can tell which
                    // secondary failed, and the loop continues with the others.
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"{e.Message} Check Input {i}.");
                }
            }
        }

        protected override Bitmap Icon => Resources.ef_Graft_Parallel;

        public override Guid ComponentGuid => new Guid("E30BA21E-490D-4B30-B744-AD163434137D");

          public bool CanInsertParameter(GH_ParameterSide side, int index)
          {
            // Nothing may be inserted before the primary at index 0, and inputs are capped at ten.
            return side != GH_ParameterSide.Output && (index != 0 && (Params.Input.Count < 10));
          }

          public bool CanRemoveParameter(GH_ParameterSide side, int index)
          {
            // More than two inputs are required so that one secondary is always left after a
            // removal.
            return side != GH_ParameterSide.Output && (Params.Input.Count > 2 && index != 0);
          }

          public IGH_Param CreateParameter(GH_ParameterSide side, int index)
          {
            Param_GenericObject param = new Param_GenericObject();
            // The matching output is registered at the same index as the new input.
            Params.RegisterOutputParam(param, index);
            Param_GenericObject input = new Param_GenericObject
            {
              NickName = string.Empty
            };
            return input;
          }

          public bool DestroyParameter(GH_ParameterSide side, int index)
          {
            // Removes the output at the index of the input being removed; returning true allows
            // the input removal to go ahead.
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
            // Outputs are looped with the input count, so both lists must stay the same length.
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
