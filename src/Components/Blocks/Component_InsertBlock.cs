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
    /// Insert a block from the active document.
    /// </summary>
    public class Component_InsertBlock : Types.Components.SelreToComponent
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public Component_InsertBlock()
            : base("Insert Block", "Insert",
                "Insert a block from the active document",
                "selreTo", "05 Blocks")
        {
            
        }

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Block Name", "N", "Name of block", GH_ParamAccess.item);
            // Defaults to WorldXY, so an unconnected plane input gives the identity transform.
            pManager.AddPlaneParameter("Plane", "P", "Insertion Plane", GH_ParamAccess.item, Plane.WorldXY);
        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.Register_GenericParam("Block", "B", "Block");
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">The DA object is used to retrieve from inputs and store in outputs.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Inputs
            string blockName = "";
            if (!DA.GetData(0, ref blockName))
                return;

            GH_Plane ghPlane = new GH_Plane();
            // The return value is ignored on purpose. A failed read leaves ghPlane as a fresh
            // GH_Plane, or null, which the next lines handle.
            DA.GetData(1, ref ghPlane);

            Transform xForm = new Transform();
            // ChangeBasis from WorldXY to the input plane maps definition coordinates onto the
            // plane. For example, a plane at origin (10,0,0) moves the block +10 in X.
            if (ghPlane != null) xForm = Transform.ChangeBasis(ghPlane.Value, Plane.WorldXY);
            else xForm = Transform.Identity;

            Types.Blocks.SelreToInstanceDefinition def = Utilities.Blocks.FindDefinitionInActiveDoc(blockName);
            // A name that is not found is an error. No output is set, and nothing is created in
            // the document.
            if (def == null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Block '" + blockName + "' could not be found.");
                return;
            }

            // Only wraps the definition and transform. The document is not touched here.
            Types.Blocks.SelreToBlock selreToBlock = new Types.Blocks.SelreToBlock(def, xForm);

            // Outputs
            DA.SetData(0, selreToBlock);
        }

        /// <summary>
        /// Provides an Icon for the component.
        /// </summary>
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Properties.Resources.ef_Insert_Block;
            }
        }

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("A3864A75-9CFD-4403-A3B8-C81076E60D1E"); }
        }
    }
}
