using System;
using System.Data;
using System.Drawing;
using System.Linq;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;

namespace SelreTo.Components.Blocks
{
    /// <summary>
    /// Returns information about a block instance.
    /// </summary>
    public class Component_GetBlockInfo : Types.Components.SelreToComponent
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public Component_GetBlockInfo()
            : base("Get Block Info", "Block Info",
                "Returns information about a block instance",
                "selreTo", "05 Blocks")
        {
            // Index 0 in booleanToggles. When off, the short definition Name is returned, and
            // FullName is used only when the user checks it.
            AddToggleState("getFullDefinitionName", "Get Full Definition Name", "","Full Name", "When checked, blocks that are defined in Worksession files will include the file name", false);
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
            pManager.Register_PlaneParam("Plane", "P", "Transformed Base Plane");
            pManager.Register_TransformParam("Transform", "X", "The block's transformation");
            pManager.Register_StringParam("Block Type", "T", "Block Type");
            pManager.Register_StringParam("FilePath", "F", "Filepath if the block is linked. Otherwise returns null");
            pManager.Register_BooleanParam("Active", "D", "True if the block's definition is present and up-to-date in the active document.");
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">The DA object is used to retrieve from inputs and store in outputs.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Types.Blocks.SelreToBlock selreToBlock = new Types.Blocks.SelreToBlock();

            if (!DA.GetData(0, ref selreToBlock))
                return;

            // GetData can succeed and still hand back a null block, so this second check guards
            // every dereference below.
            if (selreToBlock == null)
                return;

            string defName;
            if (booleanToggles[0].State) defName = selreToBlock.SelreToInstanceDefinition.FullName;
            else defName = selreToBlock.SelreToInstanceDefinition.Name;

            DA.SetData(0, defName);
            // WorldXY is pushed through the block transform, so the Plane output shows where the
            // definition's origin and axes end up. Identity leaves WorldXY.
            Rhino.Geometry.Plane plane = Rhino.Geometry.Plane.WorldXY;
            plane.Transform(selreToBlock.xForm);
            DA.SetData(1, plane);
            DA.SetData(2, selreToBlock.xForm);

            DA.SetData(3, selreToBlock.SelreToInstanceDefinition.UpdateType.ToString());
            // Written as-is even when empty. For a block that is not linked, the output carries
            // whatever SourceArchive holds.
            DA.SetData(4, selreToBlock.SelreToInstanceDefinition.SourceArchive);
            // IsInDocument is reported unchanged. Here it decides the "Active" output.
            DA.SetData(5, selreToBlock.SelreToInstanceDefinition.IsInDocument);
        }

        /// <summary>
        /// Provides an Icon for the component.
        /// </summary>
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Properties.Resources.ef_Get_Block_Info;
            }
        }

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("A3AB6691-48C0-47A9-956F-A7EC22CC04C6"); }
        }
    }
}
