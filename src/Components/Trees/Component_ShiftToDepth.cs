/*
 * Grasshopper component that reshapes one data tree to a given path depth with
 * Utilities.Trees.ShiftMatch. A toggle chooses whether shifting starts at the front of the paths.
 * An exception from the shift becomes a warning and leaves the output unset.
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
            Component_ShiftToDepth : SelreToComponent {

        public Component_ShiftToDepth()
            : base(
                "Shift To Depth", "ShfDep",
                "Shift a data tree to a specified depth",
                "selreTo", "07 Trees") {

            // This is the only toggle registered, so SolveInstance reads it as booleanToggles[0].
            AddToggleState(
                componentAttributeName: "shiftFromStart",
                menuText: "Shift From Start",
                falseStateMessage: "", trueStateMessage: "Shift Start",
                tooltip: "When checked, will shift from the top levels of the tree (the beginning of the paths)",
                defaultState: false
            );
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager) {
            pManager.AddGenericParameter("Tree", "T", "Tree to shift", GH_ParamAccess.tree);
            // Because Depth has item access and Tree has tree access, each depth value gets its
            // own solve that receives the whole tree.
            pManager.AddIntegerParameter("Depth", "D", "Depth of branch", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager) {
            pManager.AddGenericParameter("Shifted Tree", "S", "Shifted Tree", GH_ParamAccess.tree);
        }

        protected override void SolveInstance(IGH_DataAccess DA) {

            GH_Structure<IGH_Goo> tree = new GH_Structure<IGH_Goo>();
            if (!DA.GetDataTree(0, out tree)) return;

            int target_depth = 0;
            // Without a depth value, the solve returns and the output stays empty.
            if (!DA.GetData(1,ref target_depth)) return;

            try {
                // This overload of ShiftMatch takes an integer target depth in place of a guide
                // tree.
                DA.SetDataTree(0, Utilities.Trees.ShiftMatch(
                        tree, target_depth,
                        booleanToggles[0].State));
            }
            catch (Exception e) {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, e.Message);
            }
            
        }

        protected override System.Drawing.Bitmap Icon {
            get {
                return Properties.Resources.ef_Shift_to_Depth;
            }
        }
        public override Guid ComponentGuid {
            get { return new Guid("4E394574-0FA4-48BB-B251-3EBD8A15C16F"); }
        }
    }
}
