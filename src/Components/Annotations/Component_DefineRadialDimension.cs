/*
 * Builds a radius dimension from a center, a tip point on the circle and a dimension point, and
 * outputs it wrapped as Grasshopper geometry. The plane has its origin moved onto the center.
 * RadialDimension.Create builds the object from the resolved style. The optional overwrite text is
 * applied next, and the Internalize toggle is applied last. If the result is null or invalid, the
 * component emits a warning and produces no output.
 */
using System;
using System.Drawing;

using Grasshopper.Kernel;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;

using SelreTo.Interaction;
using SelreTo.Types;
using SelreTo.Types.Components;
using SelreTo.Utilities;

namespace SelreTo.Components.Annotations
{
    public class Component_DefineRadialDimension : SelreToComponent
    {
        public Component_DefineRadialDimension() : base("Define Radial Dimension", "RadialDim", "Define Radial Dimension Object", "selreTo", "04 Annotations")
        {
            this.AddToggleState("internalize", "Internalize Values", "", "Internalize", "When checked, the measured value will be used as overwrite text.", false);
        }

        public override GH_Exposure Exposure => GH_Exposure.primary;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddPointParameter("Center", "C", "Center", GH_ParamAccess.item);
            pManager.AddPointParameter("Tip", "T", "Point for the tip of dimension on circle", GH_ParamAccess.item);
            pManager.AddPointParameter("Dimension Point", "D", "Location of the dimension", GH_ParamAccess.item);
            // The default is WorldXY, so an unconnected plane still yields a value. Its origin is
            // replaced later anyway.
            pManager.AddPlaneParameter("Dimension Plane", "P", "Plane of the dimension. If omitted, XY will be used.", GH_ParamAccess.item, Plane.WorldXY);
            pManager.AddTextParameter("Dimension Style", "[]DS", "Dimension style. If none provided, then the active style is used.", GH_ParamAccess.item);
            pManager.AddTextParameter("Overwrite Text", "T", "Overwrite Dimension Text", GH_ParamAccess.item);

            pManager[4].Optional = true;
            pManager[5].Optional = true;

            AutoFillValueList.RegisterParam(this.Params.Input[4], this.Params.Input[4], 
                AutoFillValueList.ValueListType.DimStyles);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.Register_GenericParam("Radial Dimension", "RD", "Radial Dimension");
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var tempPoint = new Point3d();
            if (!DA.GetData(0, ref tempPoint)) return;
            var center = tempPoint; tempPoint = new Point3d();
            if (!DA.GetData(1, ref tempPoint)) return;
            var tip = tempPoint; tempPoint = new Point3d();

            // This distance is 90% of the radius and is only used for the fallback dimension
            // point. For example, center (0,0,0) and tip (10,0,0) give 9.
            var placementDistance = new Vector3d(tip - center).Length * 0.9;

            // The dimension point is required. The Unset fallback below only applies when the
            // supplied point itself is Point3d.Unset.
            if (!DA.GetData(2, ref tempPoint)) return;
            var dimPoint = tempPoint; tempPoint = new Point3d();

            Plane dimPlane = new Plane();
            DA.GetData(3, ref dimPlane);
            // Moving the origin to the center keeps the center on the dimension plane, whatever
            // plane was supplied.
            dimPlane.Origin = center;

            var dimStyleString = "";
            DA.GetData(4, ref dimStyleString);
            var dimStyle = Utilities.Annotations.GetDimensionStyle(dimStyleString);

            var overRide = "";
            DA.GetData(5, ref overRide);

            // If tip equals center, this vector has zero length. The dimension then typically
            // fails validation and triggers the zero-length warning below.
            var tipDirVec = new Vector3d(tip - center);
            tipDirVec.Unitize();
            if (dimPoint == Point3d.Unset)
                dimPoint = center + tipDirVec * placementDistance;

            RadialDimension dim = RadialDimension.Create(dimStyle, AnnotationType.Radius, dimPlane, center, tip, dimPoint);
            if (dim == null || !dim.IsValid)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Radial Dimension is not valid. Might be zero length.");
                return;
            }

            // Overwrite text is set before internalizing, so when both are used, InternalizeValue
            // runs on the dimension after its text was overridden.
            if (overRide != string.Empty)
                Utilities.Annotations.SetOverwriteText(dim, overRide);

            if (this.booleanToggles[0].State)
                Utilities.Annotations.InternalizeValue(dim);

            DA.SetData(0, new SelreToGeometricGoo<RadialDimension>(dim));
        }

        protected override Bitmap Icon => Properties.Resources.ef_Define_Radial_Dimension;
        public override Guid ComponentGuid => new Guid("E6A50221-A9CE-4EBE-ACFA-7771D1C2C358");
    }
}
