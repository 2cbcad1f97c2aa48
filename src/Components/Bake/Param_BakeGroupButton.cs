/*
 * A button that triggers only the Bake and Bake To File components sharing a Grasshopper group
 * with it. It rebuilds that list on every solution expiry. It activates and expires the targets
 * while pressed, then resets and expires them once after release when IsDataCollected is set.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using SelreTo.Properties;
using SelreTo.Types;
using SelreTo.Types.Components;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;

namespace SelreTo.Components.Bake
{
    public class Param_BakeGroupButton : ComponentWithButtonOnly
    {
        private List<SelreToComponent> allBakeComps = new List<SelreToComponent>();

        public Param_BakeGroupButton() : base("Bake Group", "Bake Group", "Activate all Bake components that share this button's group", "selreTo", "06 Bake")
        {
        }
        protected override Bitmap Icon => Resources.ef_Bake_Group;

        public override GH_Exposure Exposure => GH_Exposure.tertiary;

        public override Guid ComponentGuid => new Guid("9FC3573F-C9C0-40AD-ADD5-63F813E8492F");

        public override void OnSolutionExpired(IGH_DocumentObject sender, GH_SolutionExpiredEventArgs e)
        {
            FindAssociatedComponents();
            try
            {
                if (ButtonPressed)
                {
                    foreach (var bakeComp in allBakeComps)
                    {
                        bakeComp.IsButtonActive = true;

                        bakeComp.ExpireSolution(true);
                    }
                }
                else if (!ButtonPressed && IsDataCollected)
                {
                    foreach (var bakeComp in allBakeComps)
                    {
                        // Resets and recomputes each target once after release, so IsButtonActive
                        // is not left on.
                        bakeComp.IsButtonActive = false;
                        bakeComp.ExpireSolution(true);
                    }
                    IsDataCollected = false;
                }
            }
            catch (Exception)
            {
                // Clears ButtonPressed before rethrowing, so a failed run does not leave the
                // button pressed.
                ButtonPressed = false;
                throw new Exception("Somehow this button cannot complete the task");
            }
        }

        public override void FindAssociatedComponents()
        {
            // Started fresh each time, so components that left the group are dropped. If no group
            // contains this button, the list stays empty.
            allBakeComps = new List<SelreToComponent>();
            //go through all groups, find ones that are in this group
            foreach (var groupObj in OnPingDocument().Objects.OfType<GH_Group>().ToList().Where(gh_Group => gh_Group.ObjectIDs.Contains(InstanceGuid)).SelectMany(gh_Group => gh_Group.ObjectsRecursive()))
            {

                // ObjectsRecursive also yields objects inside nested groups. The Contains checks
                // add a component reached through several groups or nesting levels only once.
                if (groupObj is Component_Bake bakeObj && !allBakeComps.Contains(bakeObj))
                {
                    allBakeComps.Add(bakeObj);
                }
                else if (groupObj is Component_BakeToFile bakeToFileObj && !allBakeComps.Contains(bakeToFileObj))
                {
                    allBakeComps.Add(bakeToFileObj);
                }
            }
        }
    }
}
