using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Grasshopper.GUI;
using Rhino.Geometry;
using Rhino.DocObjects;

using SelreTo.Types.Components;
using SelreTo.Types;
using SelreTo.Utilities;
using SelreTo.Properties;


namespace SelreTo.Components.Annotations
{
    /// <summary>
    /// Deconstructs a geometry into its sub-components
    /// </summary>
    public class Component_DeconstructDimension : SelreToComponent
    {

        /// <summary>
        /// Set component exposure
        /// </summary>
        public override GH_Exposure Exposure
        {
            get { return GH_Exposure.secondary; }
        }




        /// <summary>
        /// Component constructor
        /// </summary>
        public Component_DeconstructDimension()
            : base("Deconstruct Dimension", "DeDim", "Deconstruct dimension object", "selreTo", "04 Annotations")
        {
        }



        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddGeometryParameter("Dimension", "D", "Dimension object", GH_ParamAccess.item);
        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.Register_DoubleParam("Value", "V", "Measured value", GH_ParamAccess.list);
            pManager.Register_StringParam("Text", "T", "Text override", GH_ParamAccess.list);
            pManager.Register_PlaneParam("Plane", "P", "Base plane of text object", GH_ParamAccess.list);
            pManager.Register_PointParam("Points", "C", "Dimension control points", GH_ParamAccess.list);
            pManager.Register_StringParam("Style", "S", "Dimension style", GH_ParamAccess.list);
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">
        /// The DA object can be used to retrieve data from input parameters and
        /// to store data in output parameters.
        /// </param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {


            IGH_GeometricGoo _geometricGoo = null;

            // Without a connected dimension the solve stops here and every output stays empty.
            if (!DA.GetData<IGH_GeometricGoo>(0, ref _geometricGoo))
            {
                return;
            }

            // Each output gets exactly one entry per solve, so all lists except the points line up
            // item for item.
            List<double> _numberValues = new();
            List<string> _strings = new();
            List<Plane> _planes = new();
            List<string> _dimStyles = new();


            // Leaders carry no measured value, so this zero is what the Value output gives for a
            // leader.
            double _numberValue = 0;
            string _string;
            Plane _plane = Plane.WorldXY;
            List<Point3d> _pointsTemp = new();
            string _dimStyle;

            // If attributed
            if (_geometricGoo is SelreToAttributedGeometry _eleGoo)
            {
                _geometricGoo = _eleGoo.Value;
            }

            switch (_geometricGoo)
            {
                case SelreToGeometricGoo<LinearDimension> _dim:
                    _plane = _dim.Value.Plane;
                    // Extension line ends are 2D coordinates in the dimension plane and are mapped
                    // through it to world points.
                    _pointsTemp.Add(PtOnPln(_dim.Value.ExtensionLine1End, _plane));
                    _pointsTemp.Add(PtOnPln(_dim.Value.ExtensionLine2End, _plane));
                    // AddInfo overwrites the plane set above with the same dimension plane, so the
                    // earlier assignment only feeds the point mapping.
                    AddInfo(_dim.Value, out _numberValue, out _string, out _plane, out _dimStyle);
                    break;
                case SelreToGeometricGoo<AngularDimension> _dim:
                    _plane = _dim.Value.Plane;
                    // Angular dimensions give seven control points, always in this fixed order, so
                    // the Points list length tells the type apart from linear (2) and radial (4).
                    _dim.Value.Get3dPoints(out Point3d pt1, out Point3d pt2, out Point3d pt3, out Point3d pt4, out Point3d pt5, out Point3d pt6, out Point3d pt7);
                    _pointsTemp.AddRange(new List<Point3d> { pt1, pt2, pt3, pt4, pt5, pt6, pt7 });
                    AddInfo(_dim.Value, out _numberValue, out _string, out _plane, out _dimStyle);
                    break;
                case SelreToGeometricGoo<Leader> _leader:
                    // Leader is not a Dimension, so AddInfo cannot be used and text, plane and
                    // style are read directly.
                    _string = _leader.Value.PlainText;
                    _plane = _leader.Value.Plane;
                    _dimStyle = _leader.Value.DimensionStyle.Name;
                    _pointsTemp.AddRange(_leader.Value.Points3D);
                    break;
                case SelreToGeometricGoo<RadialDimension> _dim:
                    _plane = _dim.Value.Plane;
                    _dim.Value.Get3dPoints(out Point3d _cntr, out Point3d _start, out Point3d _side, out Point3d _end);
                    _pointsTemp.AddRange(new List<Point3d> { _cntr, _start, _side, _end });
                    AddInfo(_dim.Value, out _numberValue, out _string, out _plane, out _dimStyle);
                    break;
                default:
                    // Unsupported annotation types leave all outputs empty rather than emitting
                    // partial data.
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Annotation type not yet implemented");
                    return;
            }

            _numberValues.Add(_numberValue);
            _strings.Add(_string);
            _planes.Add(_plane);
            _dimStyles.Add(_dimStyle);

            DA.SetDataList(0, _numberValues);
            DA.SetDataList(1, _strings);
            DA.SetDataList(2, _planes);
            // Points are set as a flat list whose length depends on the annotation type.
            DA.SetDataList(3, _pointsTemp);
            DA.SetDataList(4, _dimStyles);
        }

        /// <summary>
        /// Compute 3D Pt of a 2D Pt on a Plane
        /// </summary>
        public Point3d PtOnPln(Point2d pt2d, Plane pln)
        {
            // Example: with WorldXY and pt2d (3, 4), the result is (3, 4, 0); any other plane adds
            // its origin and axes.
            return pln.PointAt(pt2d.X, pt2d.Y);
        }

        /// <summary>
        /// Add geometry info
        /// </summary>
        public static void AddInfo(Dimension dimension, out double numVal, out string plainText, out Plane plane, out string dimStyleName)
        {
            // All four values come straight from the Dimension base class, so this works for
            // linear, angular and radial dimensions alike.
            numVal = dimension.NumericValue;
            plainText = dimension.PlainText;
            plane = dimension.Plane;
            dimStyleName = dimension.DimensionStyle.Name;
        }

        /// <summary>
        /// Provides an Icon for the component.
        /// </summary>
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                //You can add image files to your project resources and access them like this:
                return Resources.ef_Deconstruct_Dimension;
            }
        }

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("db18b89e-83e2-4935-bcb2-c8b12da0f607"); }
        }
    }

}
