/*
 * Builds a new tree by placing each data item on a path given, item for item, by a second tree,
 * then adds empty branches for any requested paths that are still missing. Both input trees are
 * flattened in branch-then-item order and paired by position, so the first item goes to the first
 * path, the second item to the second path, and so on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using Grasshopper;
using Grasshopper.Kernel;
using SelreTo.Types.Components;
using SelreTo.Properties;
using SelreTo.Utilities;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Special;

namespace SelreTo.Components.Trees
{
    public class Component_CreateTree : SelreToComponent
    {
        public Component_CreateTree()
          : base("Create Tree", "Tree", "Create tree by specifying a branch path for each item", "selreTo", "07 Trees")
        {
        }

        protected override void RegisterInputParams(Grasshopper.Kernel.GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Data", "D", "Data to add to tree", GH_ParamAccess.tree);
            pManager.AddPathParameter("Path", "P", "Path for each data item", GH_ParamAccess.tree);
            pManager.AddPathParameter("Ensure", "E", "Paths that have to be created regardless of Data items", GH_ParamAccess.tree);
            pManager[2].Optional = true;
        }

        protected override void RegisterOutputParams(Grasshopper.Kernel.GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Data", "D", "Data in new tree structure", GH_ParamAccess.tree);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            GH_Structure<IGH_Goo> dat = new GH_Structure<IGH_Goo>();
            GH_Structure<GH_StructurePath> dex = new GH_Structure<GH_StructurePath>();
            GH_Structure<GH_StructurePath> ens = new GH_Structure<GH_StructurePath>();

            // Data and Path are required, and without either the solution stops with an empty
            // output; the optional Ensure input is read without checking the result.
            if (!DA.GetDataTree(0, out dat)) { return; }
            if (!DA.GetDataTree(1, out dex)) { return; }
            DA.GetDataTree(2, out ens);

            // Pairing by position needs one path per item, so a count mismatch gives a warning and
            // no output rather than a partial tree.
            if (dat.DataCount != dex.DataCount)
            {
                this.AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Input trees must have equal number of items");
                return;
            }

            List<IGH_Goo> itemsList= new List<IGH_Goo>(dat.FlattenData());
            List<GH_StructurePath> pathsList = dex.FlattenData();
            List<GH_StructurePath> ensuresList = ens.FlattenData();

            DataTree<IGH_Goo> treeNew = new DataTree<IGH_Goo>();
            // Items that share a path collect in one branch in input order; for example, items a,
            // b, c with paths {0}, {1}, {0} give {0}: a, c and {1}: b.
            for (int i = 0; i <= itemsList.Count - 1; i++)
            {
                treeNew.Add(itemsList[i], pathsList[i].Value);
            }

            // Paths that already hold data are skipped, so EnsurePath only adds empty branches
            // where no branch exists yet.
            foreach (GH_StructurePath ghPath in ensuresList.Where(ghPath => !treeNew.PathExists(ghPath.Value)))
            {
                treeNew.EnsurePath(ghPath.Value);
            }
            DA.SetDataTree(0, treeNew);
        }

        protected override Bitmap Icon => Resources.ef_Create_Tree;

        public override Guid ComponentGuid => new Guid("94D51D65-9A03-47D7-ABA6-3847B9067E30");
    }
}
