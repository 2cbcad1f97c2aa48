using System;
using System.Linq;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using Rhino.DocObjects;

using SelreTo.Interaction;
using SelreTo.Types.Components;
using SelreTo.Types;
using SelreTo.Properties;
using SelreTo.Utilities;


namespace SelreTo.Components.Annotations
{
    /// <summary>
    /// Define an Angular Dimension object.
    /// </summary>
    public class Component_DefineAngularDimension : SelreToComponent
    {

        public Component_DefineAngularDimension()
            : base("Define Angular Dimension", "AngularDim",
                "Define Angular Dimension Object", "selreTo", "04 Annotations")
        {
            // The first toggle is read in SolveInstance as booleanToggles[0], so toggle order must
            // stay fixed.
            AddToggleState("internalize", "Internalize Values", "", "Internalize", "When checked, the measured value will be used as overwrite text.", false);

        }


        /// <summary>
        /// Set component exposure.
        /// </summary>
        public override GH_Exposure Exposure
        {
            get { return GH_Exposure.primary; }
        }



        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddPointParameter("Origin", "PO", "Center of angular dimension", GH_ParamAccess.item);
            pManager.AddPointParameter("Point 1", "P1", "First dimension point", GH_ParamAccess.item);
            pManager.AddPointParameter("Point 2", "P2", "Second dimension point", GH_ParamAccess.item);
            // The offset defaults to 100 model units and is used both for the arc radius and for
            // the dimension.
            pManager.AddNumberParameter("Offset", "O", "Dimension offset from plane origin", GH_ParamAccess.item, 100.0);
            pManager.AddBooleanParameter("Flip", "F", "Flip dimension to return largest angle", GH_ParamAccess.item);
            pManager.AddTextParameter("Dimension style", "[]DS", "Dimension style. If none provided, then the active style is used.", GH_ParamAccess.item);
            pManager.AddTextParameter("Overwrite Text", "T", "Overwrite Dimension Text", GH_ParamAccess.item);

            pManager[3].Optional = true;
            pManager[4].Optional = true;
            pManager[5].Optional = true;
            pManager[6].Optional = true;

            // The value list for dimension styles is bound to input index 5, which must stay the
            // style input.
            AutoFillValueList.RegisterParam(Params.Input[5], Params.Input[5], AutoFillValueList.ValueListType.DimStyles);

        }






        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.Register_GenericParam("Angular Dimension", "AD", "Angular Dimension", GH_ParamAccess.item);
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
                // Get Data
                Point3d _origin = new();
                // Origin and both points are required; if any is missing the solve returns with no
                // output.
                if (!DA.GetData(0, ref _origin))
                {
                    return;
                }

                Point3d _pointA = new();
                if (!DA.GetData(1, ref _pointA))
                {
                    return;
                }

                Point3d _pointB = new();
                if (!DA.GetData(2, ref _pointB))
                {
                    return;
                }

                // When the offset input is disconnected its registered default is delivered, so
                // this zero is seldom used.
                double _offsetVal = 0;
                DA.GetData(3, ref _offsetVal);

                bool _flip = false;
                DA.GetData(4, ref _flip);

                string _dimStyleName = string.Empty;
                DA.GetData(5, ref _dimStyleName);
                string _text = string.Empty;
                DA.GetData(6, ref _text);


                // Create arc
                var _arc = Utilities.Annotations.GetArcFromCenterAnd2Pts(_origin, _pointA, _pointB, _offsetVal, _flip);

                // Create dimension
                var _dim = new AngularDimension(_arc, _offsetVal);

                // Set Dimstyle
                var _dimStyle = SelreTo.Utilities.Annotations.GetDimensionStyle(_dimStyleName);
                // The style returned for the given name is assigned as the parent style of the
                // dimension.
                _dim.ParentDimensionStyle = _dimStyle;

                // Set overwrite text
                if (_text != string.Empty)
                {
                    SelreTo.Utilities.Annotations.SetOverwriteText(_dim, _text);
                }

                // Internalize value
                if (booleanToggles[0].State)
                {
                    SelreTo.Utilities.Annotations.InternalizeValue(_dim);
                }

                // Set Completed
                DA.SetData(0, new SelreToGeometricGoo<AngularDimension>(_dim));
            }
            catch (Exception ex)
            {
                // Geometry or lookup failures surface as one error instead of stopping the canvas.
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, ex.Message);
            }
        }

        /// <summary>
        /// Provides an Icon for the component.
        /// </summary>
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                //You can add image files to your project resources and access them like this:
                return Resources.ef_Define_Angular_Dimension;
            }
        }

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("59120a68-322d-4613-9c16-69a1609bc7ca"); }
        }
    }

}
