using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Drawing;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Attributes;

using Rhino;
using Rhino.Geometry;
using Rhino.FileIO;
using Rhino.DocObjects;

using SelreTo.Utilities;
using SelreTo.Types.Blocks;
using SelreTo.Types.ObjectHandlers;
using SelreTo.Types;

using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace SelreTo.Components.Blocks
{
    using Components = SelreTo.Types.Components;

    /// <summary>
    /// Creates linked block definitions from .3dm files in a folder whose names match a file name
    /// or wildcard pattern.
    /// </summary>
    public class Component_DefineLinkedBlock : Components.SelreToComponent
    {
        /// <summary>
        /// Keyed by full file path and reset every solution. A file matched by several branches is
        /// imported only once per run.
        /// </summary>
        private Dictionary<string, SelreToInstanceDefinition> createdDefinitionsDictionary;

        public override void CreateAttributes()
        {
            m_attributes = new Components.ComponentButton(this, "Update");
        }

        public Component_DefineLinkedBlock()
            : base("Define Linked Block", "DefLnkBlock",
                  "Create a Linked Block Definition. Definition can be instantiated as a block.",
                  "selreTo", "05 Blocks")
        {
            AddToggleState(
                componentAttributeName: "embedded",
                menuText: "Embedded and Linked",
                falseStateMessage: "Linked\nOnly",
                trueStateMessage: "Embedded\n+ Linked",
                tooltip: "When checked, the block type will be Embedded and Linked.",
                defaultState: false);

            AddToggleState(
                componentAttributeName: "referenceLayerStyle",
                menuText: "Set Layer Style to Reference",
                falseStateMessage: "Style: Active",
                trueStateMessage: "Style: Reference",
                tooltip: "If checked, Layer Style of Linked Block will be Reference instead of Active",
                defaultState: false);
        }
        public override GH_Exposure Exposure => GH_Exposure.primary;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Path of Folder", "F", "Specify the folder path", GH_ParamAccess.item);
            // The default "*" matches every .3dm file in the folder.
            pManager.AddTextParameter("Block Name (File Name)", "N", "Specify the Block name", GH_ParamAccess.item, "*");

        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.Register_GenericParam("Block Definition", "D", "Created Block Definition", GH_ParamAccess.list);
        }

        protected override void BeforeSolveInstance()
        {
            base.BeforeSolveInstance();

            createdDefinitionsDictionary = new Dictionary<string, SelreToInstanceDefinition>();
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string sourceFolderPath = "";
            if (!DA.GetData(0, ref sourceFolderPath)) return;

            string blockName = "";
            if (!DA.GetData(1, ref blockName)) return;

            var createdDefinitions = new List<SelreToInstanceDefinition>();

            // A folder path containing ".3dm" anywhere is rejected, including folder names that
            // merely contain that text.
            if (sourceFolderPath.Contains(".3dm"))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"Folder name {sourceFolderPath} should not include .3dm extension");
                DA.SetDataList(0, createdDefinitions);
                return;
            }

            if (!Directory.Exists(sourceFolderPath))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"Folder {sourceFolderPath} does not exist");
                DA.SetDataList(0, createdDefinitions);
                return;
            }

            if (!blockName.Contains(".3dm"))
            {
                // For example, "Chair" becomes "Chair.3dm" and "*" becomes "*.3dm".
                blockName += ".3dm";
            }

            var foundPaths = Directory.GetFiles(sourceFolderPath, blockName, System.IO.SearchOption.TopDirectoryOnly);
            // This re-filters the results because GetFiles pattern matching can also return longer
            // extensions such as ".3dmbak" for "*.3dm".
            foundPaths = foundPaths.Where(fp => fp.EndsWith(".3dm")).ToArray();
            if (foundPaths.Length == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"Folder {sourceFolderPath} contains no files that match file name {blockName}");
                DA.SetDataList(0, createdDefinitions);
                return;
            }
            foreach (var fp in foundPaths)
            {
                if (!createdDefinitionsDictionary.ContainsKey(fp))
                {
                    // booleanToggles[0] is Embedded and Linked, and booleanToggles[1] is the
                    // reference layer style.
                    var definition = Utilities.Blocks.ImportLinkedBlock(fp, booleanToggles[0].State, booleanToggles[1].State);

                    createdDefinitionsDictionary.Add(fp, definition);
                }
                createdDefinitions.Add(createdDefinitionsDictionary[fp]);
            }

            DA.SetDataList(0, createdDefinitions);
        }

        protected override System.Drawing.Bitmap Icon { get => Properties.Resources.ef_Define_Linked_Block; }
        public override Guid ComponentGuid { get => new Guid("ECFC0D0C-D460-4CED-9E00-14A678375497"); }

        #region ToggleMethods
        //  All code regarding updating the text of the toggles is here:
        //

        protected override void UpdateToggles(object sender, Components.ComponentStateToggle.ToggleClickedEventArgs eventArgs)
        {
            UpdateMessages();
        }

        /// <summary>
        /// Combine active toggle messages into a single string to display on the component, each on its own line.
        /// The second toggle's message is only shown while the first toggle is off.
        /// </summary>
        private void UpdateMessages()
        {
            string message = "";
            var toggle = booleanToggles[0];
            string nextMessage = toggle.State ? toggle.TrueStateMessage : toggle.FalseStateMessage;
            if (!string.IsNullOrEmpty(nextMessage) && !string.IsNullOrEmpty(message))
            {
                message += "\n";
            }
            message += nextMessage;

            // When Embedded and Linked is on, the layer-style message is hidden and only the first
            // message is shown.
            if (toggle.State || booleanToggles.Count <= 1) { this.Message = message; this.ExpireSolution(true); return; }

            toggle = booleanToggles[1];
            nextMessage = toggle.State ? toggle.TrueStateMessage : toggle.FalseStateMessage;
            if (!string.IsNullOrEmpty(nextMessage) && !string.IsNullOrEmpty(message))
            {
                message += "\n";
            }
            message += nextMessage;
            this.Message = message;

            this.ExpireSolution(true);
        }

        /// <summary>
        /// Add a new toggle state that is displayed in the UI as a context menu item. Can be called before Solve
        /// or during configuation, but not after SolveInstance has run.
        /// </summary>
        /// <param name="componentAttributeName">String identifier for the component. This will be stored in the object attributes.</param>
        /// <param name="menuText">This is the string that appears in the context menu, below the component name band.</param>
        /// <param name="falseStateMessage">The message to be displayed on component when the toggle state is false.</param>
        /// <param name="trueStateMessage">The message to be displayed on component when the toggle state is true.</param>
        /// <param name="tooltip">Informational field that can be displayed in a tooltip when the mouse is hovered over the component, below the Message.</param>
        /// <param name="defaultState">Set toggle to true or false initially.</param>
        protected override void AddToggleState(string componentAttributeName, string menuText, string falseStateMessage, string trueStateMessage, string tooltip, bool defaultState)
        {
            // If the attribute is already stored, the toggle was restored from a saved file, so it
            // is not added a second time.
            if (GetValue(componentAttributeName, (string)null) != null)
            {
                //If the attribute exists on the component then we ignore this.
                return;
            }
            var toggle = new Components.ComponentStateToggle(componentAttributeName, menuText, falseStateMessage, trueStateMessage, tooltip, defaultState);
            toggle.ToggleClicked += UpdateToggles;
            booleanToggles.Add(toggle);
            SetValue(componentAttributeName, defaultState);
            // The on-component message is refreshed after each toggle is added. This also expires
            // the solution.
            UpdateMessages();
        }
        #endregion

    }
}
