/*
 * Takes one list of geometry, an optional list of attributes, a name and a base plane per solve,
 * and wraps them into a single SelreToInstanceDefinition on the one output. With list access on
 * the first two inputs and item access on the others, each input branch yields one definition.
 * This component only builds the definition object and does not touch the Rhino document.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Attributes;

using SelreTo.Types;
using Rhino.Geometry;
using SelreTo.Types.Blocks;

namespace SelreTo.Components.Blocks
{
    using Components = SelreTo.Types.Components;

    public class Component_DefineEmbeddedBlock : Components.SelreToComponent
    {
        public Component_DefineEmbeddedBlock()
          : base("Define Embedded Block", "DefEmbed",
            "Define an Embedded Block.",
            "selreTo", "05 Blocks")
        {
        }

        public override GH_Exposure Exposure => GH_Exposure.primary;


        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Geometry", "G", "Geometry in each block definition. Each branch will become a block definition.", GH_ParamAccess.list);
            pManager.AddGenericParameter("Attributes", "A", "Attributes to assign to geometry in the block definition", GH_ParamAccess.list);
            pManager.AddTextParameter("Block Name", "N", "Block name for each block definition. Each branch needs its own name. Overwrites the definition if a block definition with the same name exists in the document.", GH_ParamAccess.item);
            // Defaults to WorldXY, so an unconnected plane input still gives each definition a
            // base plane.
            pManager.AddPlaneParameter("Base Plane", "P", "Base plane for each block definition. Each branch needs its own base plane.", GH_ParamAccess.item, Plane.WorldXY);

            // Only Attributes is marked optional; a definition can be built from geometry alone.
            pManager[1].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.Register_GenericParam("Block Definition", "BD", "Block definition");
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var geometry = new List<IGH_GeometricGoo>();
            // If no geometry list can be read, the solve stops here and this branch gets no
            // output.
            if (!DA.GetDataList(0, geometry)) return;

            var attributes = new List<SelreToData>();
            // The return value is ignored: without attributes the list stays empty and is passed
            // on empty.
            DA.GetDataList(1, attributes);

            GH_String name = new GH_String();
            DA.GetData(2, ref name);

            GH_Plane bPlane = new GH_Plane();
            DA.GetData(3, ref bPlane);

            // The lists go in exactly as collected; nothing here checks that attribute and
            // geometry counts match.
            var blockDefinition = new SelreToInstanceDefinition(geometry, attributes, name.Value, bPlane.Value);

            DA.SetData(0, blockDefinition);
        }
        protected override System.Drawing.Bitmap Icon { get => Properties.Resources.ef_Define_Embedded_Block; }
        public override Guid ComponentGuid { get => new Guid("5F01981B-73F6-4485-91B6-59AED4F64D05"); }
    }
}
