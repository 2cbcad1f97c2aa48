/*
 * Gives the canvas one button that makes every Bake and Bake To File component in the document
 * bake. On each solution expiry it rebuilds its list of those components. While pressed, it sets
 * IsButtonActive on each one and expires it; after release, if data was collected, it clears the
 * flag and expires them again. Only one instance may exist per document: adding another, or
 * remapping instance GUIDs, shows a message and removes the copy running the check.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms.VisualStyles;
using SelreTo.Properties;
using SelreTo.Types;
using SelreTo.Types.Components;
using Grasshopper.Kernel;

namespace SelreTo.Components.Bake
{
    public class Param_BakeButton : ComponentWithButtonOnly, IGH_InstanceGuidDependent
    {
        private List<SelreToComponent> allBakeComps = new List<SelreToComponent>();

        public Param_BakeButton() : base("Bake All selreTo", "Bake All", "Bake all selreTo objects with this button", "selreTo", "06 Bake")
        {
        }
        protected override Bitmap Icon => Resources.ef_Bake_All_selreTo;

        public override GH_Exposure Exposure => GH_Exposure.tertiary;

        public override Guid ComponentGuid => new Guid("379832A6-07FD-4E87-A9A8-D2C3402C4E48");

        public override void OnSolutionExpired(IGH_DocumentObject sender, GH_SolutionExpiredEventArgs e)
        {
            // Rebuilt on every expiry, so components added or deleted since the last press are
            // handled.
            FindAssociatedComponents();
            try
            {
                if (ButtonPressed)
                {
                    foreach (var bakeComp in allBakeComps)
                    {
                        // Expiring each target with IsButtonActive set makes its SolveInstance run
                        // the bake.
                        bakeComp.IsButtonActive = true;

                        bakeComp.ExpireSolution(true);
                    }
                }
                else if (!ButtonPressed && IsDataCollected)
                {
                    // Runs only after release while IsDataCollected is set. The targets are reset
                    // and recomputed, and clearing the flag keeps this reset from repeating on
                    // later expiries.
                    foreach (var bakeComp in allBakeComps)
                    {
                        bakeComp.IsButtonActive = false;
                        bakeComp.ExpireSolution(true);
                    }
                    IsDataCollected = false;
                }
            }
            catch (Exception)
            {
                // ButtonPressed is reset before rethrowing, so the button does not stay pressed
                // after a failure.
                ButtonPressed = false;
                throw new Exception("Somehow this button cannot complete the task");
            }
        }

        public override void AddedToDocument(GH_Document document)
        {
            foreach (var item in OnPingDocument().Objects)
            {
                // Compares component type GUIDs, so any other Bake All component already in the
                // document causes this one to be removed.
                if (item.ComponentGuid == ComponentGuid && item.InstanceGuid != InstanceGuid)
                {
                    System.Windows.Forms.MessageBox.Show("Only one bake all component is allowed on the canvas. Removing the excessive component.");
                    OnPingDocument().RemoveObject(this, false);
                    return;
                }
            }
            FindAssociatedComponents();
            base.AddedToDocument(document);
        }

        public void InstanceGuidsChanged(SortedDictionary<Guid, Guid> map)
        {
            foreach (var item in Grasshopper.Instances.ActiveCanvas.Document.Objects)
            {
                if (item.ComponentGuid == ComponentGuid && item.InstanceGuid != InstanceGuid)
                {
                    System.Windows.Forms.MessageBox.Show("Only one bake all component is allowed on the canvas. Removing the excessive component.");
                    OnPingDocument().RemoveObject(this, false);
                    return;
                }
            }
        }

        public override void FindAssociatedComponents()
        {

            allBakeComps = new List<SelreToComponent>();
            var doc = OnPingDocument();

            // With no document the list stays empty, and a press affects nothing.
            if (doc == null)
            {
                return;
            }

            allBakeComps.AddRange(doc.Objects.OfType<Component_Bake>());
            allBakeComps.AddRange(doc.Objects.OfType<Component_BakeToFile>());
        }
    }
}
