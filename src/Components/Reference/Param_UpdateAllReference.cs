/*
 * Canvas button that, while active, makes every selreTo reference component in the document
 * recompute with IsButtonActive set. After the press ends, it expires them once more with the flag
 * cleared. The component list is rebuilt on every expiry. Only one instance is allowed per
 * document: an extra one removes itself when added or when its instance GUIDs change.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using SelreTo.Interaction;
using SelreTo.Properties;
using SelreTo.Types;
using SelreTo.Types.Components;
using Grasshopper;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;
using Grasshopper.Kernel.Special;
using Grasshopper.Kernel.Types;

namespace SelreTo.Components.Reference
{
    /// <summary>
    /// Handles updating of all selreTo reference compoonents in the active document.
    /// Provides basic functionality of any typical component button.
    /// </summary>
    public class Param_UpdateAllReference : ComponentWithButtonOnly, IGH_InstanceGuidDependent
    {
        public Param_UpdateAllReference() : base("Update All Reference Components", "Update Refs - All",
                                        "Update all selreTo Reference components with this button",
                                        "selreTo", "01 Reference")
        {}
        
        #region Private Fields

        /// <summary>
        /// Rebuilt from the document by FindAssociatedComponents, so reference components added
        /// later are included on the next expiry.
        /// </summary>
        private List<SelreToReferenceComponent> allReferenceComps = new List<SelreToReferenceComponent>();

        #endregion Private Fields

        #region Protected Properties

        protected override Bitmap Icon => Resources.ef_Update_All_Reference_Components;

        #endregion Protected Properties

        #region Public Properties

        public override GH_Exposure Exposure => GH_Exposure.tertiary;

        public override Guid ComponentGuid => new Guid("63EAF9FD-7214-475A-8187-20A458A69138");

        #endregion Public Properties
        
        #region Public Methods
        
        public override void OnSolutionExpired(IGH_DocumentObject sender, GH_SolutionExpiredEventArgs e)
        {
            FindAssociatedComponents();
            try
            {
                // While the button is active, each component is flagged and expired so it
                // recomputes.
                if (m_attributes is ComponentButton button && button.Active)
                {
                    foreach (var ef in allReferenceComps)
                    {
                        ef.IsButtonActive = true;
                        ef.ExpireSolution(true);
                    }
                }
                else if (!ButtonPressed && IsDataCollected)
                {
                    // Once the button is released after data was collected, each component is
                    // expired again with the flag off. IsDataCollected is then cleared, so this
                    // branch runs once per press.
                    foreach (var ef in allReferenceComps)
                    {
                        ef.IsButtonActive = false;
                        ef.ExpireSolution(true);
                    }
                    IsDataCollected = false;
                }
            }
            catch (Exception)
            {
                // Resets the pressed state, then throws a generic exception in place of the
                // original one.
                ButtonPressed = false;
                throw new Exception("Somehow this button cannot complete the task");
            }
        }
        
        public override void AddedToDocument(GH_Document document)
        {
            foreach (var comp in OnPingDocument().Objects)
            {
                // Another object with this ComponentGuid but a different InstanceGuid is a second
                // Update All button. In that case this newer one removes itself and returns before
                // base.AddedToDocument runs.
                if(comp.ComponentGuid == this.ComponentGuid && comp.InstanceGuid != InstanceGuid)
                {
                    System.Windows.Forms.MessageBox.Show("Only one Update All component is allowed on the canvas. Removing the excessive component.");
                    OnPingDocument().RemoveObject(this, false);
                    return;
                }
            }

            FindAssociatedComponents();
            
            
            base.AddedToDocument(document);
        }
        
        /// <summary>
        /// Runs the same single-instance check when Grasshopper remaps this object's instance
        /// GUIDs. The scan uses the active canvas document.
        /// </summary>
        public void InstanceGuidsChanged(SortedDictionary<Guid, Guid> map)
        {
            foreach (var comp in Instances.ActiveCanvas.Document.Objects)
            {
                if (comp.ComponentGuid == this.ComponentGuid && comp.InstanceGuid != InstanceGuid)
                {
                    System.Windows.Forms.MessageBox.Show("Only one Update All component is allowed on the canvas. Removing the excessive component.");
                    OnPingDocument().RemoveObject(this, false);
                    return;
                }
            }
        }
        
        
        public override void FindAssociatedComponents()
        {
            allReferenceComps = new List<SelreToReferenceComponent>();
            var doc = OnPingDocument();

            // Every reference component in the document is included, whatever group it belongs to.
            allReferenceComps = doc.Objects.OfType<SelreToReferenceComponent>().ToList();
        }

        #endregion Public Methods
    }
}
