/*
 * Pairs one geometry item with one set of selreTo attributes and outputs them as a single
 * attributed object. SolveInstance reads the geometry and extracts the selreTo data from whatever
 * goo arrives on the attributes input. It then wraps both in a SelreToAttributedGeometry. If
 * either input has no data, the component returns early and sets no output.
 */
using Grasshopper.Kernel;

using System;
using Rhino.DocObjects;

using SelreTo.Types;
using SelreTo.Types.Components;

using Rhino.Geometry;
using Grasshopper.Kernel.Types;
using SelreTo.Utilities;

namespace SelreTo.Components.Attributes
{
    /// <summary>
    /// Combines one geometry and one set of selreTo attributes into a single attributed object.
    /// </summary>
    public class Component_AttachAttributes : SelreToComponent
    {
        /// <summary>
        /// Tertiary exposure places the component in the third group of the "03 Attributes" panel.
        /// </summary>
        public override GH_Exposure Exposure
        {
            get { return GH_Exposure.tertiary; }
        }

        public Component_AttachAttributes() : base("Attach Attributes", "AttAtt", 
            "Attach attributes to geometry, creating a complete attributed object.",
            "selreTo", "03 Attributes")
        {
            
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGeometryParameter("Geometry", "G", "Geometry to bake", GH_ParamAccess.item);
            pManager.AddGenericParameter("Attributes", "A", "Attributes to assign to baked geometry", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.Register_GenericParam("Attributed Geometry", "AG", "Geometry with Attributes Attached");
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            IGH_GeometricGoo geometry = null;
            if (!DA.GetData(0, ref geometry)) return;

            IGH_Goo attributes = null;
            if (!DA.GetData(1, ref attributes)) return;
            // GetSelreToData is called on generic goo, so the Attributes input takes any goo that
            // this extension can read, not only a bare attributes object.
            var attributeData = attributes.GetSelreToData();

            var attributedGeo = new SelreToAttributedGeometry(geometry, attributeData);
            DA.SetData(0, attributedGeo);
        }

        protected override System.Drawing.Bitmap Icon => Properties.Resources.ef_Attach_selreTo_Attributes;
        public override Guid ComponentGuid => new Guid("4E9E622A-71E9-4D94-A4A5-9BB242521DE8");
    }
}
