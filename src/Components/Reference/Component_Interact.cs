/*
 * Grasshopper component that applies one action (select, deselect, hide, show or isolate) to Rhino
 * document objects given by Guid. The chosen action is stored as the "mode" value through GetValue
 * and SetValue. It is picked from the context menu and shown as the label of the ComponentButton
 * attributes. A solve acts only when the button is active or the Activate input is true; it then
 * flattens the Guid tree into one list and dispatches on the mode against RhinoDoc.ActiveDoc.
 * There are no outputs, so the only effect is on the Rhino document.
 */
using System;
using System.Linq;

using System.Windows.Forms;

using Grasshopper;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Special;
using Grasshopper.Kernel.Data;

using Rhino;
using Rhino.Geometry;
using Rhino.DocObjects;

using System.Runtime.InteropServices;
using SelreTo.Types.Components;

namespace SelreTo.Components.Reference {
    public class
            Component_Interact : SelreToComponent {

        /// <summary>
        /// Quarternary exposure puts the component in the fourth block of its toolbar group.
        /// </summary>
        public override GH_Exposure Exposure {
            get {
                return
                        GH_Exposure.quarternary;
            }
        }

        public Component_Interact()
            : base(
                "Interact with Rhino Object",
                "IntObj",
                "Interact with objects from the Rhino Document",
                "selreTo", "01 Reference") {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager) {
            // Tree access makes one solve receive every Guid at once, so each action runs once on
            // the whole set rather than once per item.
            pManager.AddParameter(
                new Grasshopper.Kernel.Parameters.Param_Guid(),
                "Object Guid",
                "ID",
                "Guid of the objects",
                GH_ParamAccess.tree);

            pManager.AddBooleanParameter(
                "Activate",
                "A",
                "Activate component",
                GH_ParamAccess.item,
                false);

            // With Activate left unconnected, its default of false applies, and pressing the
            // button is then the only way to trigger an action.
            pManager[1].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager) {
        }

        public override void CreateAttributes() {
            // The custom button attributes replace the default ones; the initial label "Select"
            // matches the default mode.
            m_attributes = new ComponentButton(this, "Select");
        }

        /// <summary>
        /// Falls back to "Select" when no mode has been stored; the menu check marks and the switch
        /// in SolveInstance compare against these exact strings.
        /// </summary>
        private string Mode {
            get {
                return GetValue("mode", "Select");
            }
        }

        public override void AppendAdditionalMenuItems(ToolStripDropDown menu) {
            base.AppendAdditionalMenuItems(menu);
            Menu_AppendSeparator(menu);

            ToolStripMenuItem tsmi;
            // The last argument checks the menu item whose name equals the current mode, so
            // exactly one of the five appears checked.
            tsmi = Menu_AppendItem(menu, "Select", new EventHandler(ClickedSelect), true, Mode.Equals("Select"));
            tsmi.ToolTipText = "Select provided objects";

            tsmi = Menu_AppendItem(menu, "Deselect", new EventHandler(ClickedDeselect), true, Mode.Equals("Deselect"));
            tsmi.ToolTipText = "Deselect provided objects";

            tsmi = Menu_AppendItem(menu, "Hide", new EventHandler(ClickedHide), true, Mode.Equals("Hide"));
            tsmi.ToolTipText = "Hide objects";

            tsmi = Menu_AppendItem(menu, "Show", new EventHandler(ClickedShow), true, Mode.Equals("Show"));
            tsmi.ToolTipText = "Show objects, if they are on a visible layer.";

            tsmi = Menu_AppendItem(menu, "Isolate", new EventHandler(ClickedIsolate), true, Mode.Equals("Isolate"));
            tsmi.ToolTipText = "Isolate objects, if they are on a visible layer.";

        }
        /// <summary>
        /// Each Clicked handler stores its mode, relabels the button and expires the solution with
        /// recompute. That solve only updates the label unless the button is active or Activate is
        /// true.
        /// </summary>
        protected void ClickedSelect(object sender, EventArgs e) {
            SetValue("mode", "Select");
            if (m_attributes is ComponentButton cb) cb.DisplayText = Mode;
            ExpireSolution(true);
        }
        protected void ClickedDeselect(object sender, EventArgs e) {
            SetValue("mode", "Deselect");
            if (m_attributes is ComponentButton cb) cb.DisplayText = Mode;
            ExpireSolution(true);
        }
        protected void ClickedShow(object sender, EventArgs e) {
            SetValue("mode", "Show");
            if (m_attributes is ComponentButton cb) cb.DisplayText = Mode;
            ExpireSolution(true);
        }
        protected void ClickedHide(object sender, EventArgs e) {
            SetValue("mode", "Hide");
            if (m_attributes is ComponentButton cb) cb.DisplayText = Mode;
            ExpireSolution(true);
        }
        protected void ClickedIsolate(object sender, EventArgs e) {
            SetValue("mode", "Isolate");
            if (m_attributes is ComponentButton cb) cb.DisplayText = Mode;
            ExpireSolution(true);
        }

        protected override void SolveInstance(IGH_DataAccess DA) {

            // Refreshing the label on every solve keeps the button text in step with the stored
            // mode.
            if (m_attributes is ComponentButton cb) cb.DisplayText = Mode;

            bool activate = false;
            DA.GetData(1, ref activate);

            // Returning before the Guid tree is read means that no document object is touched
            // unless a trigger is present.
            if (!IsButtonActive && !activate) return;

            GH_Structure<GH_Guid> tree = new GH_Structure<GH_Guid>();
            if (!DA.GetDataTree(0, out tree)) return;

            // Flatten rewrites the tree in place, so it runs on a shallow duplicate and the input
            // parameter's own tree keeps its structure.
            GH_Structure<GH_Guid> tree2 = tree.ShallowDuplicate();

            tree2.Flatten(null);

            // After Flatten(null), all items sit in one branch at index 0; GH_Guid wrappers are
            // unwrapped to plain Guid values.
            var guids = tree2.Branches[0].Select(ghGuid => ghGuid.Value).ToList();

            switch (Mode) {
                case "Select":
                    Rhino.RhinoDoc.ActiveDoc.Objects.Select(guids);
                    break;
                case "Hide":
                    foreach (Guid guid in guids)
                        RhinoDoc.ActiveDoc.Objects.Hide(guid, false);
                    break;
                case "Show":
                    foreach (Guid guid in guids)
                        RhinoDoc.ActiveDoc.Objects.Show(guid, false);
                    break;
                case "Isolate":
                    // The _Isolate command acts on the current selection, so the targets are
                    // selected first and the selection is cleared after the command runs.
                    Rhino.RhinoDoc.ActiveDoc.Objects.Select(guids);
                    Rhino.RhinoApp.RunScript(" _Isolate", false);
                    Rhino.RhinoDoc.ActiveDoc.Objects.UnselectAll();
                    break;
                case "Deselect":
                    // FindId returns null for ids not in the active document, and the
                    // null-conditional call skips those; Select(false, true) unselects and syncs
                    // the highlight.
                    foreach (Guid guid in guids)
                        RhinoDoc.ActiveDoc.Objects.FindId(guid)?.Select(false, true);
                    break;
            }
        }

        protected override System.Drawing.Bitmap Icon {
            get {
                return Properties.Resources.ef_Interact_Rhino_Object;
            }
        }
        public override Guid ComponentGuid {
            // Grasshopper identifies the component by this fixed Guid in saved definitions.
            get { return new Guid("00F624F5-E36E-49CC-A75B-C008E3BE5BE1"); }
        }
    }
}
