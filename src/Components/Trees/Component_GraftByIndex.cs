/*
 * Moves each data item into a branch formed by its current path plus an integer taken from a
 * parallel index tree. A check in BeforeSolveInstance, stored in a field, confirms that both trees
 * have matching branch paths and item counts. SolveInstance does nothing when that check fails;
 * otherwise it pairs branches and items by position.
 */
using System;
using System.Drawing;
using SelreTo.Properties;
using SelreTo.Types.Components;
using SelreTo.Utilities;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;

namespace SelreTo.Components.Trees
{
    public class Component_GraftByIndex : SelreToComponent
    {
        /// <summary>
        /// Holds the outcome of the path and count check. BeforeSolveInstance sets it ahead of the
        /// solution, and SolveInstance reads it.
        /// </summary>
        private bool _inputsAreProper;

        public Component_GraftByIndex()
          : base(
            "Graft By Index",
            "GraftI",
            "Graft items into new branches, but using an index for the target branch. Each item in the data tree is assigned to a new path based on its corresponding index.",
            "selreTo", "07 Trees") {}

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter(
              "Data",
              "D",
              "Tree of data to restructure",
              GH_ParamAccess.tree);
            pManager.AddIntegerParameter(
              "Indices",
              "I",
              "Tree of indices to append to paths. Must have matching branches and item counts with the data tree. Each item's index determines its new branch.",
              GH_ParamAccess.tree);
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter(
              "Data",
              "D",
              "Restructured data tree with appended path indices",
              GH_ParamAccess.tree);
        }

        protected override void BeforeSolveInstance()
        {
            // Compares the two input parameters as a whole before any solving, so one error
            // message covers the run.
            _inputsAreProper = Utilities.Trees.DoParamTreesMatchPathsAndCounts(Params.Input[0], Params.Input[1]);

            if (!_inputsAreProper)
                AddRuntimeMessage(
                  GH_RuntimeMessageLevel.Error,
                  "The Data and Indices trees must have matching branch paths and item counts.");
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
          if (!_inputsAreProper)
            return;

          var dataTree = new GH_Structure<IGH_Goo>();
          if (!DA.GetDataTree(0, out dataTree))
            return;

          var indicesTree = new GH_Structure<GH_Integer>();
          if (!DA.GetDataTree(1, out indicesTree))
            return;

          var outputTree = new GH_Structure<IGH_Goo>();

          // Branch i of the indices is treated as the partner of branch i of the data, which holds
          // only because the check above passed.
          for (int i = 0; i < dataTree.Branches.Count; i++)
          {
            var sourcePath = dataTree.Paths[i];
            var items = dataTree.Branches[i];
            var indices = indicesTree.Branches[i];

            for (int j = 0; j < items.Count; j++)
            {
              var item = items[j];
              var indexGoo = indices[j];

              // A null index gives a warning, and its item is left out of the output.
              if (indexGoo == null)
              {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
                  $"Null index at branch {sourcePath}, item {j}. Skipping.");
                continue;
              }

              int index = indexGoo.Value;
              // For example, an item at {0;2} with index 5 goes to {0;2;5}. Items from the same
              // source branch with equal indices end up together in one branch, in their original
              // order.
              var newPath = new GH_Path(sourcePath);
              newPath = newPath.AppendElement(index);

              outputTree.Append(item, newPath);
            }
          }

          DA.SetDataTree(0, outputTree);
        }

        protected override Bitmap Icon => Resources.ef_Graft_By_Index;

        public override Guid ComponentGuid => new Guid("A3E5F2B1-7C4D-4E8A-B6F9-2D1C8A5E3B7F");
    }
}
