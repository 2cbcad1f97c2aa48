using System;
using System.Data;
using System.Drawing;
using System.Linq;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;

using Rhino.Geometry;

namespace SelreTo.Components.Blocks
{
    /// <summary>
    /// Explode a block to get its geometry.
    /// </summary>
    public class Component_ExplodeBlock : Types.Components.SelreToComponent
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public Component_ExplodeBlock()
            : base("Explode Block", "ExpBlock",
                "Explode a block to get its geometry.",
                "selreTo", "05 Blocks")
        {
            // The toggle defaults to off, so only the top level is exploded unless the user checks
            // it. Its index 0 in booleanToggles is what SolveInstance reads.
            AddToggleState("recursive", "Explode Recursively", "One Level","Recursive", "When checked, nested blocks will also be exploded.", false);
        }

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddParameter(new Params.Param_Block(), "Block", "B","Block or Block Definition to interrogate", GH_ParamAccess.item);
        }
        /// <summary>
        /// Overrides the exposure.
        /// </summary>
        public override GH_Exposure Exposure { get { return GH_Exposure.secondary; } }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.Register_StringParam("Name", "N", "Name of the Block");
            pManager.Register_TransformParam("Transform", "X", "The block's transformation");
            pManager.Register_GeometryParam("Geometry", "G", "Geometry from block", GH_ParamAccess.list);
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">The DA object is used to retrieve from inputs and store in outputs.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Types.Blocks.SelreToBlock selreToBlock = new Types.Blocks.SelreToBlock();

            // With no block on the input the component sets no outputs, so all three stay empty
            // for this iteration.
            if (!DA.GetData(0, ref selreToBlock))
                return;

            // Geometry is written first but to output 2. The output indices, not the call order,
            // decide where each value lands, so they must match RegisterOutputParams.
            DA.SetDataList(2, selreToBlock.Explode(booleanToggles[0].State));
            DA.SetData(0, selreToBlock.DefinitionName);
            // The transform of the block itself, not of any nested blocks that a recursive explode
            // may have flattened.
            DA.SetData(1, selreToBlock.xForm);
        }

        /// <summary>
        /// Provides an Icon for the component.
        /// </summary>
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Properties.Resources.ef_Explode_Block;
            }
        }

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("4DC635BF-DA73-4849-A009-B784D1BBD4B5"); }
        }
    }
}
