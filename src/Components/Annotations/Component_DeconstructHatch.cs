using System;
using System.Collections.Generic;
using System.Linq;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;

using SelreTo.Types.Components;
using SelreTo.Types;
using SelreTo.Properties;

namespace SelreTo.Components.Annotations
{
    /// <summary>
    /// Deconstructs a geometry into its sub-components
    /// </summary>
    public class Component_DeconstructHatch : SelreToComponent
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
        public Component_DeconstructHatch()
            : base("Deconstruct Hatch", "DeHatch", "Deconstruct hatch", "selreTo", "04 Annotations")
        {
        }



        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddGeometryParameter("Hatch", "H", "Hatch object", GH_ParamAccess.item);
        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.Register_GeometryParam("Hatch Geometry", "C", "Exploded hatch geometry", GH_ParamAccess.list);
            pManager.Register_CurveParam("Boundary", "B", "Hatch boundary", GH_ParamAccess.list);
            pManager.Register_StringParam("Name", "N", "Hatch pattern name", GH_ParamAccess.list);
            pManager.Register_DoubleParam("Scale", "S", "Hatch scale", GH_ParamAccess.list);
            pManager.Register_DoubleParam("Rotation", "R", "Pattern rotation", GH_ParamAccess.list);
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
            try
            {
                IGH_GeometricGoo _geometricGoo = null;

                // A missing input is not checked here; a null goo falls through to the default
                // case and every output is set empty.
                DA.GetData<IGH_GeometricGoo>(0, ref _geometricGoo);

                // If attributed
                if (_geometricGoo is SelreToAttributedGeometry _eleGoo)
                {
                    _geometricGoo = _eleGoo.Value;
                }


                // Create containers
                var _geometryValues = new List<GeometryBase>();
                var _curveValues = new List<Curve>();
                var _stringValues = new List<string>();
                var _numberValues = new List<double>();
                var _rotationValues = new List<double>();

                switch (_geometricGoo)
                {
                    // Only hatches are handled; any other geometry yields empty lists without a
                    // warning.
                    case SelreToGeometricGoo<Hatch> _hatch:
                        _geometryValues.AddRange(_hatch.Value.Explode());
                        // Passing true asks for the outer boundary curves only.
                        _curveValues.AddRange(_hatch.Value.Get3dCurves(true));
                        // The pattern name is looked up in the active document by index, so the
                        // output depends on which document is open.
                        string _name = Rhino.RhinoDoc.ActiveDoc.HatchPatterns[_hatch.Value.PatternIndex].Name;
                        _stringValues.Add(_name);
                        double _scale = _hatch.Value.PatternScale;
                        _numberValues.Add(_scale);
                        // Rhino stores pattern rotation in radians; it is output in degrees to
                        // match the Define Hatch input.
                        double _rotation = RadianToDegree(_hatch.Value.PatternRotation);
                        _rotationValues.Add(_rotation);
                        break;
                    default:
                        break;
                }

                DA.SetDataList(0, _geometryValues);
                DA.SetDataList(1, _curveValues);
                DA.SetDataList(2, _stringValues);
                DA.SetDataList(3, _numberValues);
                DA.SetDataList(4, _rotationValues);
            }
            catch (Exception ex)
            {
                // Any failure, including a pattern index missing from the active document, becomes
                // one error message on the component.
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, ex.Message);
            }
        }

        /// <summary>
        /// Converts to degree
        /// </summary>
        private static double RadianToDegree(double angle)
        {
            // Example: PI/2 radians gives 90 degrees.
            return (angle * (180.0 / Math.PI));
        }

        /// <summary>
        /// Provides an Icon for the component.
        /// </summary>
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                //You can add image files to your project resources and access them like this:
                return Resources.ef_Deconstruct_Hatch;
            }
        }

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("91DEB854-7F4F-4E1E-8667-B36ED37A735A"); }
        }
    }

}
