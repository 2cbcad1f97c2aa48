using SelreTo.Types;
using SelreTo.Types.Blocks;
using SelreTo.Utilities;
using Grasshopper.Kernel;

using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino;
using System;

using System.Collections.Generic;

using System.Data;
using System.Drawing;

using System.Linq;



namespace SelreTo.Components.Blocks
{
    /// <summary>
    /// Push block definitions to Rhino document.
    /// </summary>
    public class Component_PushBlockDef : Types.Components.SelreToComponent
    {
        /// <summary>
        /// Filled in BeforeSolveInstance and read by every SolveInstance call in the same solution.
        /// Each definition is pushed once per solution, not once per branch.
        /// </summary>
        HashSet<SelreToInstanceDefinition> _selreToInstanceDefinitions = new HashSet<SelreToInstanceDefinition>();
        /// <summary>
        /// Constructor
        /// </summary>
        public Component_PushBlockDef()
            : base("Push Block Definitions", "PushBlk",
                "Push block definitions to Rhino document",
                "selreTo", "05 Blocks")
        {
            // Index 0 in booleanToggles. Checked means Overwrite, and unchecked means use the block
            // of the same name already in the document.
            AddToggleState("overwriteBlocks", "Overwrite Blocks", "Preserve", "Overwrite", "When checked, this will overwrite the definition of the block of the same name in the Active Document.", false);
            SetValue("activate", false);
        }

        /// <summary>
        /// Overrides the exposure.
        /// </summary>
        public override GH_Exposure Exposure { get { return GH_Exposure.primary; } }

        /// <summary>
        /// Attribute for custom button.
        /// </summary>
        public override void CreateAttributes()
        {
            m_attributes = new Types.Components.ComponentButton(this, "Push");
        }

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Objects", "O", "Blocks to Define", GH_ParamAccess.tree);
            pManager.AddBooleanParameter("Activate", "A", "Push definitions to Rhino", GH_ParamAccess.item);
            // Optional, so the button alone can trigger a push without anything wired to Activate.
            pManager[1].Optional = true;
        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.Register_GenericParam("Objects", "O", "Pass-through of input objects. If component was activated, the blocks within this stream will have been pushed.", GH_ParamAccess.tree);
            pManager.Register_StringParam("Message", "S", "Status Message", GH_ParamAccess.list);
        }
        /// <summary>
        /// This is the method that is executed before assigning value to the output.
        /// </summary>
        protected override void BeforeSolveInstance()
        {
            // Reset before any early return, so a solution that does not push never reuses the
            // definitions from the last run.
            _selreToInstanceDefinitions = new HashSet<SelreToInstanceDefinition>();
            base.BeforeSolveInstance();

            // The activation value is read once for the whole solution, so more than one value is
            // refused instead of being matched per branch.
            if (Params.Input[1].VolatileData.DataCount > 1)
                throw new ArgumentOutOfRangeException("Only one value is allowed for the activation input.");

            if (Params.Input[1].VolatileData.DataCount == 0 && !IsButtonActive) return;

            bool activate = false;
            // Only the first item of the first branch is read. The check above ensures there is at
            // most one.
            if (!Params.Input[1].VolatileData.IsEmpty) activate = ((GH_Boolean)Params.Input[1].VolatileData.get_Branch(0)[0]).Value;

            // Collection runs only when a push will happen. Otherwise the set stays empty and
            // SolveInstance pushes nothing.
            if (!IsButtonActive && !activate) return;


            // Collect Blocks
            foreach (object item in Params.Input[0].VolatileData.AllData(true))
            {
                // definitions
                SelreToInstanceDefinition def = item as SelreToInstanceDefinition;
                if (def != null)
                {
                    // A HashSet, so a definition reached through several blocks is added once, as
                    // far as its equality allows.
                    _selreToInstanceDefinitions.Add(def);
                    continue;
                }

                // blocks
                SelreToBlock block = item as SelreToBlock;
                if (block != null)
                {
                    _selreToInstanceDefinitions.Add(block.SelreToInstanceDefinition);
                    continue;
                }

                // geos
                SelreToAttributedGeometry geoAtt = item as SelreToAttributedGeometry;
                if (geoAtt != null)
                {
                    // Attributed geometry adds a definition only when it wraps a block. Other
                    // wrapped geometry is passed through untouched.
                    SelreToBlock geoAttBlock = geoAtt.Value as SelreToBlock;
                    if (geoAttBlock != null) _selreToInstanceDefinitions.Add(geoAttBlock.SelreToInstanceDefinition);
                }
            }
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">The DA object is used to retrieve from inputs and store in outputs.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            bool activate = false;

            GH_Structure<IGH_Goo> objects;
            if (!DA.GetDataTree(0, out objects)) return;
            // A shallow copy keeps the output tree separate from the input structure while the
            // items stay shared.
            objects = objects.ShallowDuplicate();


            // Evaluated in every iteration, so the pushes repeat for each SolveInstance call in a
            // solution.
            if ((DA.GetData(1, ref activate) && activate) || IsButtonActive)
            {
                foreach (SelreToInstanceDefinition selreToInstanceDefinition in _selreToInstanceDefinitions)
                {
                    // A failure on one definition is reported, and the loop carries on with the
                    // rest.
                    try { selreToInstanceDefinition.SyncToDocument(RhinoDoc.ActiveDoc, booleanToggles[0].State ? ResolveDuplicateNameMethod.Overwrite : ResolveDuplicateNameMethod.UseExisting); }
                    catch (Exception e) { AddRuntimeMessage(GH_RuntimeMessageLevel.Error, e.Message); }
                }
            }

            // The pass-through is always set, whether or not anything was pushed.
            DA.SetDataTree(0, objects);
        }

        /// <summary>
        /// Provides an Icon for the component.
        /// </summary>
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Properties.Resources.ef_Push_Block_Definitions;
            }
        }

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("5FD51359-F4C2-4EDE-9B0F-7E5971D2FF95"); }
        }
    }
}
