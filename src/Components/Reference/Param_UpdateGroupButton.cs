using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using SelreTo.Interaction;
using SelreTo.Properties;
using SelreTo.Types.Components;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;
using Grasshopper.Kernel.Special;
using Grasshopper.Kernel.Types;

namespace SelreTo.Components.Reference
{
    /// <summary>
    /// Handles updating of all selreTo basic selreTo components with a matching group ID.
    /// Provides basic functionality of any typical component button.
    /// </summary>
    public class Param_UpdateGroupButton : ComponentWithButtonOnly
    {
        /// <summary>
        /// Button that expires every selreTo component in any group containing this button,
        /// including nested groups.
        /// </summary>
        public Param_UpdateGroupButton() : base("Update Group", "Update Group",
                                          "Activate all SelreTo components that share this button's group",
                                          "selreTo", "01 Reference")
        {}

        #region Private Fields

        private List<SelreToComponent> allGroupComps = new List<SelreToComponent>();

        #endregion Private Fields

        #region Protected Properties

        protected override Bitmap Icon => Resources.ef_Update_Group;

        #endregion Protected Properties

        #region Public Properties

        public override GH_Exposure Exposure => GH_Exposure.tertiary;

        public override Guid ComponentGuid => new Guid("7F88E70F-E456-40EE-A795-78FBACEB82CE");

        #endregion Public Properties
        
        #region Public Methods
        
        public override void OnSolutionExpired(IGH_DocumentObject sender, GH_SolutionExpiredEventArgs e)
        {
            FindAssociatedComponents();
            try
            {
                // Same flow as the update-all button, but targets are limited to group members.
                if (ButtonPressed)
                {
                    foreach (var ef in allGroupComps)
                    {
                        ef.IsButtonActive = true;
                        ef.ExpireSolution(true);
                    }
                }
                else if (!ButtonPressed && IsDataCollected)
                {
                    foreach (var ef in allGroupComps)
                    {
                        ef.IsButtonActive = false;
                        ef.ExpireSolution(true);
                    }
                    // Reset so the collected-data pass runs once per collection.
                    IsDataCollected = false;
                }
            }
            catch (Exception)
            {
                ButtonPressed = false;
                throw new Exception("Somehow this button cannot complete the task");
            }
        }

        public override void FindAssociatedComponents()
        {
            allGroupComps = new List<SelreToComponent>();
            var doc      = OnPingDocument();

            // Get groups attached to this and extract attached selreTo components
            foreach (var ef in doc.Objects.OfType<GH_Group>()
                                              .ToList()
                                              .Where(gh_Group => gh_Group.ObjectIDs.Contains(InstanceGuid))
                                              .SelectMany(gh_Group => gh_Group.ObjectsRecursive())
                                              .OfType<SelreToComponent>())
            {
                // A component in several of the same groups would otherwise be expired more than
                // once; the button itself is left out, as expiring it would press it again.
                if (ef != this && !allGroupComps.Contains(ef))
                    allGroupComps.Add(ef);
            }
        }

        #endregion Public Methods
    }
}
