/*
 * Adds a "selreTo" menu to the Grasshopper editor and to canvas shortcut menus. Its items schedule
 * edits that insert description parameters beside selected parameters or components, or that
 * remove selected floating parameters and rejoin their wires. Each edit first snapshots and clears
 * the canvas selection, then rewires through ParameterUtilities. It collects every wire, add and
 * remove change into one undo record, which is registered only when it holds actions. The static
 * OnlyConnected flag is set by each insert entry point before InsertParam reads it, and it decides
 * whether parameters without wires are skipped.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using SelreTo.Components.Params;
using SelreTo.Properties;
using Grasshopper;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Undo;
using Grasshopper.Kernel.Undo.Actions;

namespace SelreTo.Interaction
{
    /// <summary>
    /// Static state shared by the edit routines: the last selection snapshot and the insert mode
    /// flag.
    /// </summary>
    internal static class CanvasComponentManager
    {
        /// <summary>
        /// Snapshot written by UpdateSelection; it is null until UpdateSelection first runs, so
        /// both getters below need it called first.
        /// </summary>
        internal static List<IGH_DocumentObject> SelectedObjects { get; private set; }

        /// <summary>
        /// When true, InsertParam returns null for a parameter with no wires on the side being
        /// wrapped, so only wired sides get descriptions.
        /// </summary>
        internal static bool OnlyConnected;

        /// <summary>
        /// Each getter builds a new filtered list from the snapshot, so later selection changes do
        /// not alter a list already returned.
        /// </summary>
        internal static List<IGH_Param> GetSelectedParameters()
            => SelectedObjects.Where(p => p is IGH_Param).Cast<IGH_Param>().ToList();
        
        internal static List<IGH_Component> GetSelectedComponents()
            => SelectedObjects.Where(o => o is IGH_Component).Cast<IGH_Component>().ToList();

        /// <summary>
        /// Stores the selection and then deselects everything, so after an edit the only selected
        /// objects are the new parameters that AddedParamAdmin selects.
        /// </summary>
        internal static void UpdateSelection()
        {
            var doc = Instances.ActiveCanvas.Document;
            var newSelection = doc.SelectedObjects();
            SelectedObjects = newSelection;
            // With nothing selected there is nothing to clear, and the empty list still replaces
            // the old snapshot.
            if (newSelection.Count == 0) return;
            doc.DeselectAll();
        }

        /// <summary>
        /// Wraps both sides of each selected component, inputs to the left and outputs to the
        /// right, but only where wires exist, because OnlyConnected is true.
        /// </summary>
        public static void InsertDescriptionsComponent(GH_Document doc)
        {
            // Must be set before any InsertParam call, since that method reads the flag rather
            // than taking it as an argument.
            OnlyConnected = true;
            
            UpdateSelection();
            var components = GetSelectedComponents();
            var record = new GH_UndoRecord($"Insert descriptions components");

            foreach (var component in components)
            {
                // isInput defaults to true here, so the new descriptions take over the component
                // inputs' incoming wires; the output call below passes false.
                var addedParams = CreateParams(component.Params.Input, record);
                ParameterUtilities.AlignParams(component, addedParams, true, 40f);
                addedParams = CreateParams(component.Params.Output, record, false);
                ParameterUtilities.AlignParams(component, addedParams, false, 40f);
            }

            // A record with no actions is not registered, so a click that changed nothing leaves
            // no empty undo step.
            if (record.ActionCount > 0)
                doc.UndoUtil.RecordEvent(record);
        }

        public static void OnInsertLeftClick(GH_Document doc) => InsertDescriptions(doc, isAddingLeft:true);

        public static void OnInsertRightClick(GH_Document doc) => InsertDescriptions(doc, isAddingLeft:false);

        /// <summary>
        /// Unlike component mode, every parameter is wrapped, even an unwired one, because
        /// OnlyConnected is false.
        /// </summary>
        private static void InsertDescriptions(GH_Document doc, bool isAddingLeft)
        {
            // Example: adding left gives -60, so each floating description is moved 60 units left
            // of the edge where AddParam placed it.
            float offset = isAddingLeft ? -60: 60;
            
            OnlyConnected = false;
            
            UpdateSelection();
            var record = new GH_UndoRecord($"Insert descriptions {(isAddingLeft ? "left" : "right")}");
            var selectedParameters = GetSelectedParameters();

            // Selected floating parameters are treated as inputs when adding left and as outputs
            // when adding right.
            var addedParams = CreateParams(selectedParameters, record, isAddingLeft);
            ParameterUtilities.PlaceFloatingParams(addedParams, offset);

            foreach (var component in GetSelectedComponents().Cast<GH_Component>())
            {
                // Left works on component inputs and right on component outputs, so only one side
                // of each component is wrapped.
                var parameters = isAddingLeft ? component.Params.Input : component.Params.Output;
                addedParams = CreateParams(parameters, record, isAddingLeft);
                ParameterUtilities.AlignParams(component, addedParams, isAddingLeft, 40f);
            }

            if (record.ActionCount > 0)
                doc.UndoUtil.RecordEvent(record);
        }

        /// <summary>
        /// Returns only the parameters actually inserted; null results from InsertParam in
        /// OnlyConnected mode are dropped, so the list can be shorter than the input.
        /// </summary>
        private static List<IGH_Param> CreateParams(List<IGH_Param> parameters, GH_UndoRecord undoRecord, bool isInput = true)
        {
            var addedParams = new List<IGH_Param>();
            if (parameters.Count == 0) return addedParams;
            foreach (var param in parameters)
            {
                var addedParam = InsertParam(param, undoRecord, isInput);
                if (addedParam != null) addedParams.Add(addedParam);
            }

            return addedParams;
        }

        /// <summary>
        /// On the input side the description takes over param's sources and then feeds param, so
        /// A→P becomes A→D→P. On the output side it is fed by param and takes over param's
        /// recipients, so P→B becomes P→D→B.
        /// </summary>
        private static IGH_Param InsertParam(IGH_Param param, GH_UndoRecord undoRecord, bool addToInput = true)
        {
            // Read before any rewiring, because FindParameterNickName looks at the current sources
            // or recipients for an existing description.
            var nickname = ParameterUtilities.FindParameterNickName(param, addToInput);

            // A copy is needed because RemoveSource changes the live Sources and Recipients lists
            // while the loops below run.
            var connectedParams = ParameterUtilities.CopyList(addToInput ? param.Sources.ToList() : param.Recipients.ToList());

            // If we only insert params on connected, we only need to insert if we have connected sources
            if (connectedParams.Count == 0 && OnlyConnected) return null;

            // AddParam places the description at param's left or right bounds edge and records the
            // add in the same undo record.
            var newParam = ParameterUtilities.AddParam(param, addToInput, undoRecord:undoRecord);

            // The wire from param into an output-side description is added at once, while the
            // input side's wire into param is added only after the old sources are detached.
            if (!addToInput)
                newParam.AddSource(param);

            if (nickname != string.Empty && newParam is not Param_DataDesc)
                newParam.NickName = nickname;

            if (addToInput)
            {
                foreach (var sourceParam in connectedParams)
                {
                    // The index is read from the snapshot, so the wire keeps its place in the new
                    // parameter's source order.
                    int connectionIndex = connectedParams.IndexOf(sourceParam);
                    // The wire action is recorded before param's sources change, so undo can
                    // restore the old wiring.
                    var undoAction = new GH_WireAction(param);
                    undoRecord.AddAction(undoAction);

                    param.RemoveSource(sourceParam);

                    newParam.AddSource(sourceParam, connectionIndex);
                }
            }
            else
            {
                foreach (var recipientParam in connectedParams)
                {
                    // The index is read before the removal, so the description takes the same slot
                    // in the recipient's source order.
                    int connectionIndex = recipientParam.Sources.IndexOf(param);
                    var undoAction = new GH_WireAction(recipientParam);
                    undoRecord.AddAction(undoAction);
                    
                    //remove outgoing wires
                    recipientParam.RemoveSource(param);
                    //add wires from description to outgoing params
                    recipientParam.AddSource(newParam, connectionIndex);
                }
            }

            // Refreshes the description's layout, marks it for recomputation and selects it.
            ParameterUtilities.AddedParamAdmin(newParam, addToInput);
            // The wrapped parameter is deselected, so only the new descriptions stay selected.
            param.Attributes.Selected = false;

            // make wire from source to description component
            if (addToInput)
                param.AddSource(newParam);

            return newParam;
        }

        //remove selected parameters from canvas
        public static void RemoveSelectedParameters(GH_Document doc)
        {
            // Only floating parameters are removed; component inputs and outputs in the selection
            // are skipped.
            UpdateSelection();
            var record = new GH_UndoRecord("Remove Selected Parameters");

            foreach (IGH_Param param in GetSelectedParameters())
            {
                if (param.Kind != GH_ParamKind.floating) continue;
                RemoveParameter(param, record);
            }

            if (record.ActionCount > 0)
                doc.UndoUtil.RecordEvent(record);
        }

        //remove parameter
        private static void RemoveParameter(IGH_Param parm, GH_UndoRecord undoRecord)
        {
            //get sources and recipients
            var connectedParams = ParameterUtilities.CopyList(parm.Sources.ToList());
            // Both lists are copies because rewiring the recipients changes the live lists; a
            // parameter lacking either sources or recipients is left untouched and is not removed.
            var recipientParams = ParameterUtilities.CopyList(parm.Recipients.ToList());

            //if no connections, return
            if (connectedParams.Count == 0 || recipientParams.Count == 0) return;
            
            foreach (IGH_Param recipientParam in recipientParams)
            {
                // One wire action is recorded per recipient, before its sources change.
                var undoAction = new GH_WireAction(recipientParam);
                undoRecord.AddAction(undoAction);

                // The sources of the removed parameter take the slot it held in the recipient, one
                // after another in their order.
                int connectionIndex = recipientParam.Sources.IndexOf(parm);
                foreach (var sourceParam in connectedParams)
                {
                    // Example: a recipient with sources [X, P, Y], where P has sources [A, B]. A
                    // goes in at slot 1 and P is removed, giving [X, A, Y]. Then B goes in at slot
                    // 2, giving [X, A, B, Y].
                    recipientParam.AddSource(sourceParam, connectionIndex++);
                    recipientParam.RemoveSource(parm);
                }
            }

            var doc = Instances.ActiveCanvas.Document;
            // The object is removed only after every recipient is rewired, and its removal goes
            // into the same undo record.
            var action = new GH_RemoveObjectAction(parm);
            undoRecord.AddAction(action);
            doc.RemoveObject(parm, false);
        }
    }

    /// <summary>
    /// Hooked into Grasshopper's priority load; it builds the menu only once a canvas exists.
    /// </summary>
    public class SelreToMenu : GH_AssemblyPriority
    {
        private static ToolStripMenuItem insertLeft;
        private static ToolStripMenuItem insertRight;
        private static ToolStripMenuItem insertComp;
        private static ToolStripMenuItem remSelParm;
        /// <summary>
        /// One list feeds both the editor menu and the canvas shortcut menu.
        /// </summary>
        private static List<ToolStripMenuItem> menuItems;

        public override GH_LoadingInstruction PriorityLoad()
        {
            // Menu building waits for CanvasCreated, because the document editor and canvas may
            // not exist yet during priority load.
            Instances.CanvasCreated += RegisterMenuItems;
            Types.GlobalModelReference.Initialize();
            return GH_LoadingInstruction.Proceed;
        }

        protected void RegisterMenuItems(GH_Canvas canvas)
        {
            // Unsubscribing on the first call means the menu is built once, for the first canvas
            // created.
            Instances.CanvasCreated -= RegisterMenuItems;

            var editor = Instances.DocumentEditor;
            if (editor != null)
            {
                CreateMenu(editor, canvas);
            }
        }

        private static void CreateMenu(GH_DocumentEditor editor, GH_Canvas canvas)
        {
            if (editor == null) return;
            GH_MenuStrip strip = null;
            // Takes the first GH_MenuStrip among the editor's direct controls; without one, no
            // menu is added and no shortcut hook is attached.
            foreach (var ctrl in editor.Controls)
            {
                strip = ctrl as GH_MenuStrip;
                if (strip != null)
                    break;
            }

            if (strip == null) return;

            var insertMenu = new ToolStripMenuItem();
            insertMenu.Text = "selreTo";
            SetMenuItems(canvas);
            insertMenu.DropDownItems.AddRange(menuItems.ToArray());
            strip.Items.Add(insertMenu);
            // From here on, the same item list is appended each time Grasshopper gathers shortcut
            // menu items.
            GH_DocumentEditor.AggregateShortcutMenuItems += AggregateMenuItems;
        }

        /// <summary>
        /// Recreates the list and four items with Alt-digit shortcuts, storing them in the static
        /// fields.
        /// </summary>
        private static void SetMenuItems(GH_Canvas canvas)
        {
            var doc = canvas.Document;
            menuItems = new List<ToolStripMenuItem>();

            if (!menuItems.Contains(insertLeft))
            {
                insertLeft = new ToolStripMenuItem
                {
                    Text = "Add param left",
                    ShortcutKeys = Keys.Alt | Keys.D1,
                    ToolTipText = "Insert description parameters to the left of selected objects"
                };
                // Detaching before attaching keeps exactly one Click handler on the item.
                insertLeft.Click -= InsertLeftClick;
                insertLeft.Click += InsertLeftClick;
                menuItems.Add(insertLeft);
            }

            if (!menuItems.Contains(insertRight))
            {
                insertRight = new ToolStripMenuItem
                {
                    Text = "Add param right",
                    ShortcutKeys = Keys.Alt | Keys.D2,
                    ToolTipText = "Insert description parameters to the right of selected objects"
                };
                insertRight.Click -= InsertRightClick;
                insertRight.Click += InsertRightClick;
                menuItems.Add(insertRight);
            }

            if (!menuItems.Contains(insertComp))
            {
                insertComp = new ToolStripMenuItem
                {
                    Text = "Add component parameters",
                    ShortcutKeys = Keys.Shift | Keys.Alt | Keys.D1,
                    ToolTipText = "Add params to all connected component parameters"
                };
                insertComp.Click -= InsertCompClick;
                insertComp.Click += InsertCompClick;
                menuItems.Add(insertComp);
            }
            
            if (!menuItems.Contains(remSelParm))
            {
                remSelParm = new ToolStripMenuItem
                {
                    Text = "Remove selected params",
                    ShortcutKeys = Keys.Shift | Keys.Alt | Keys.D2,
                    ToolTipText = "Remove all selected description parameters and reconnect the remaining wires"
                };
                remSelParm.Click -= RemSelParamClick;
                remSelParm.Click += RemSelParamClick;
                menuItems.Add(remSelParm);
            }
        }

        /// <summary>
        /// Null entries are skipped before the items are appended to the shortcut menu.
        /// </summary>
        private static void AggregateMenuItems(object sender, GH_MenuShortcutEventArgs e)
        {
            foreach (var item in menuItems)
            {
                if(item != null)
                    e.AppendItem(item);
            }
        }
        
        /// <summary>
        /// Each click hands its edit to ScheduleSolution with a delay of 1, so the edit runs as a
        /// document callback that receives the active document.
        /// </summary>
        private static void RemSelParamClick(object sender, System.EventArgs e) => Instances.ActiveCanvas.Document.ScheduleSolution(1, CanvasComponentManager.RemoveSelectedParameters);
        private static void InsertLeftClick(object sender, System.EventArgs e) => Instances.ActiveCanvas.Document.ScheduleSolution(1, CanvasComponentManager.OnInsertLeftClick);        
        private static void InsertRightClick(object sender, System.EventArgs e) => Instances.ActiveCanvas.Document.ScheduleSolution(1, CanvasComponentManager.OnInsertRightClick);
        private static void InsertCompClick(object sender, System.EventArgs e) => Instances.ActiveCanvas.Document.ScheduleSolution(1, CanvasComponentManager.InsertDescriptionsComponent);
    }
}
