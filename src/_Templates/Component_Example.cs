/*
 * Declares a hidden Grasshopper component on the SelreToComponent base, registering geometry,
 * attribute, bake-name and bake-toggle inputs along with message and guid outputs.
 */
using System;
using System.Drawing;

using Rhino.Geometry;
using Grasshopper.Kernel;
using SelreTo.Types.Components;
using Rhino.DocObjects;
using Grasshopper.Kernel.Types;

namespace SelreTo._Templates
{
    public class Component_Example : SelreToComponent
    {

        /// <summary>
        /// Hidden exposure keeps the component off the Grasshopper component ribbon.
        /// </summary>
        public override GH_Exposure Exposure
        {
            get
            {
                return GH_Exposure.hidden;
            }
        }
        /// <summary>
        /// The last two base arguments set the tab and panel the component belongs to.
        /// </summary>
        public Component_Example()
        : base("Bake Objects", "Bake", "Bake objects to Rhino with Rhino attributes and user attributes",
           "Selreto", "06 Bake")
        { }


        /// <summary>
        /// Only Geometry is required; Attributes, BakeName and Bake are optional, and Bake defaults
        /// to false. Geometry and Attributes arrive as whole trees, while BakeName and Bake arrive
        /// as single items.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Geometry", "G", "Geometry to bake", GH_ParamAccess.tree);
            pManager.AddGenericParameter("Attributes", "A", "Attributes to assign to baked geometry", GH_ParamAccess.tree);
            pManager.AddTextParameter("BakeName", "N", "If specified, all objects that were previously baked with the same Bake Name will be deleted! Only supports single item input. Do not assign different Bake Names to different branches. Use Key/Value pair to assign different attributes to each branch.", GH_ParamAccess.item);
            pManager.AddBooleanParameter("Bake", "B", "Activate. Bake all objects to Rhino", GH_ParamAccess.item, false);

            pManager[1].Optional = true;
            pManager[2].Optional = true;
            pManager[3].Optional = true;
        }

        /// <summary>
        /// Both outputs are lists: status strings under S and guids under G.
        /// </summary>
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.Register_StringParam("Message", "S", "Status Message", GH_ParamAccess.list);
            pManager.Register_GenericParam("Guids", "G", "Guids of Baked Geometry", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
          

        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return null;
            }
        }



        public override Guid ComponentGuid { get; }
    }
}
