/*
 * Takes one geometry item and gives two outputs: a duplicate of the geometry goo, and the selreTo
 * attribute data read from it by GetSelreToData. With no input the solve stops early and both
 * outputs stay empty.
 */
using Grasshopper.Kernel;

using System;

using SelreTo.Types;
using SelreTo.Types.Components;
using Rhino.Geometry;
using Grasshopper.Kernel.Types;
using SelreTo.Utilities;

namespace SelreTo.Components.Attributes
{
    /// <summary>
    /// Splits an attributed geometry into a plain geometry copy and its selreTo attributes.
    /// </summary>
    public class Component_DetachAttributes : SelreToComponent
    {
        public Component_DetachAttributes() : base("Detach Attributes", "DetAtt", "Split an object into its geometry and selreTo attributes", 
            "selreTo", "03 Attributes")
        {

        }

        public override GH_Exposure Exposure
        {
            get { return GH_Exposure.tertiary; }
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGeometryParameter("Geometry", "G", "Geometry to ", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.Register_GenericParam("Geometry", "G", "Geometry without attributes");
            pManager.Register_GenericParam("Attributes", "A", "selreTo object attributes");
        }
        
        /// <summary>
        /// This override has an empty body and does not call the base method, so no pre-solve work
        /// runs for this component.
        /// </summary>
        protected override void BeforeSolveInstance()
        {
           
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            IGH_GeometricGoo ghGeo = null;
            if (!DA.GetData(0, ref ghGeo)) return;
            
            // DuplicateGeometry gives the output its own geometry instance, so later changes to it
            // do not reach the input goo.
            DA.SetData(0, ghGeo.DuplicateGeometry());
            // The attribute data is read from the original goo, not from the duplicate.
            DA.SetData(1, ghGeo.GetSelreToData());
        }

        protected override System.Drawing.Bitmap Icon
        {
            get { return Properties.Resources.Selreto_GetEfAtt; }
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("C94520AF-6B18-4FB5-933F-FF072F46DA2F"); }
        }
    }
}
