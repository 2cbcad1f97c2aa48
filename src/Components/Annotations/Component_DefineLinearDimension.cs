/*
 * Builds a linear dimension from two points and outputs it wrapped as Grasshopper geometry. The
 * points are required; the plane, offset, style name and overwrite text are optional. The helper
 * CreateLinearDimension in Utilities.Annotations does the actual work, and it also receives the
 * Internalize toggle. The solve reads every input first, then resolves the style, and only then
 * creates the dimension.
 */
using System;
using System.Drawing;

using Grasshopper.Kernel;
using Rhino.DocObjects;
using Rhino.Geometry;

using SelreTo.Interaction;
using SelreTo.Types;
using SelreTo.Types.Components;
using SelreTo.Utilities;

namespace SelreTo.Components.Annotations
{
    public class Component_DefineLinearDimension : SelreToComponent
    {
        public Component_DefineLinearDimension() : base("Define Linear Dimension", "Linear Dim", "Define Linear Dimension", "selreTo", "04 Annotations")
        {
            // This toggle is the first one added, so SolveInstance reads it as booleanToggles[0].
            this.AddToggleState("internalize", "Internalize Values", "", "Internalize", "When checked, the measured value will be used as overwrite text.", false);
        }

        public override GH_Exposure Exposure => GH_Exposure.primary;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddPointParameter("Point 1", "P1", "First dimension point", GH_ParamAccess.item);
            pManager.AddPointParameter("Point 2", "P2", "Second dimension point", GH_ParamAccess.item);
            pManager.AddPlaneParameter("Plane", "Pl", "Plane for dimension. If omitted, dimension will be aligned.", GH_ParamAccess.item);
            pManager.AddNumberParameter("Offset", "O", "Dimension Offset from P1", GH_ParamAccess.item, 0.0);
            pManager.AddTextParameter("Dimension style", "[]DS", "Dimension style. If none provided, then the active style is used.", GH_ParamAccess.item);
            pManager.AddTextParameter("Overwrite Text", "T", "Overwrite Dimension Text", GH_ParamAccess.item);

            // When the plane is not connected, the default-constructed Plane is passed on
            // unchanged, and CreateLinearDimension decides what happens with it.
            pManager[2].Optional = true;
            pManager[3].Optional = true;
            pManager[4].Optional = true;
            pManager[5].Optional = true;

            // Attaches a value list of the document's dimension styles to the style input.
            AutoFillValueList.RegisterParam(this.Params.Input[4], this.Params.Input[4],
                AutoFillValueList.ValueListType.DimStyles);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.Register_GenericParam("Linear Dimension", "LD", "Linear Dimension");
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var tempPoint = new Point3d();
            // If either point is missing, the solve returns with no output. tempPoint is reset
            // after each read so the two reads do not share a value.
            if (!DA.GetData(0, ref tempPoint)) return;
            var point1 = tempPoint; tempPoint = new Point3d();
            if (!DA.GetData(1, ref tempPoint)) return;
            var point2 = tempPoint; tempPoint = new Point3d();

            var plane = new Plane();
            DA.GetData(2, ref plane);

            var offset = 0.0;
            DA.GetData(3, ref offset);

            // If no style is given, an empty string is passed to GetDimensionStyle.
            string dimStyleString = string.Empty;
            DA.GetData(4, ref dimStyleString);

            string overRide = string.Empty;
            DA.GetData(5, ref overRide);

            var dimStyle = Utilities.Annotations.GetDimensionStyle(dimStyleString);

            // The Internalize toggle state is the last argument, so the measured value handling is
            // left to the helper.
            var dim = Utilities.Annotations.CreateLinearDimension(plane, point1, point2, offset, dimStyle, overRide, this.booleanToggles[0].State);
            DA.SetData(0, new SelreToGeometricGoo<LinearDimension>(dim));
        }

        protected override Bitmap Icon => Properties.Resources.ef_Define_Linear_Dimension;
        public override Guid ComponentGuid => new Guid("DC43C1BF-36AC-431C-9C89-7D983723CB79");
    }
}
