using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

using Grasshopper.Kernel;

using Rhino;
using Rhino.Geometry;

using System.Windows.Forms;

namespace SelreTo.Components.Blocks
{
    /// <summary>
    /// List all block names from the Rhino document.
    /// </summary>
    public class Component_ListBlocksInDocument : Types.Components.SelreToComponent
    {
        /// <summary>
        /// Overrides the exposure.
        /// </summary>
        public override GH_Exposure Exposure { get { return GH_Exposure.tertiary; } }

        /// <summary>
        /// Constructor
        /// </summary>
        public Component_ListBlocksInDocument()
            : base("List Blocks In Document", "ListBlockD",
                "List all block names from the Rhino document",
                "selreTo", "05 Blocks")
        {
            // Defaults to true. When off, only the text after the last ':' is kept, e.g. "Ref :
            // Door" becomes "Door".
            AddToggleState("fullName", "Return Full Name", "", "Full Path", "When checked, it will include the prefix if the block came from a referenced model.", true);
        }

        /// <summary>
        /// Attribute for custom button.
        /// </summary>
        public override void CreateAttributes()
        {
            // The Update button only forces a new solve. The list is always read fresh from the
            // active document.
            m_attributes = new Types.Components.ComponentButton(this, "Update");
        }

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.Register_StringParam("Name", "N", "Name of Blocks");
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">The DA object is used to retrieve from inputs and store in outputs.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Inputs
            List<string> blockNames = new List<string>();

            // Do
            foreach (Rhino.DocObjects.InstanceDefinition instDef in Rhino.RhinoDoc.ActiveDoc.InstanceDefinitions)
            {
                // Deleted definitions stay in the table, so they are skipped. Without this,
                // removed blocks would still be listed.
                if (!instDef.IsDeleted)
                    if (this.booleanToggles[0].State) blockNames.Add(instDef.Name);
                    else
                    {
                        string[] splits = instDef.Name.Split(':');
                        // A name with no ':' gives one split, so the whole trimmed name is kept.
                        // Identical short names from different references show up as duplicates.
                        blockNames.Add(splits[splits.Length - 1].Trim());
                    }
                        
            }

            // Output
            DA.SetDataList(0, blockNames);
        }

        /// <summary>
        /// Provides an Icon for the component.
        /// </summary>
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Properties.Resources.ef_List_Blocks_In_Document;
            }
        }

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("2169A2C7-8EB2-41B9-9292-76D4A626A167"); }
        }
    }
}
