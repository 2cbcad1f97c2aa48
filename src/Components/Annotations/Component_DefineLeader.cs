using System;
using System.Collections.Generic;
using System.Linq;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.Geometry;
using Rhino.DocObjects;

using SelreTo.Interaction;
using SelreTo.Types.Components;
using SelreTo.Types;
using SelreTo.Properties;


namespace SelreTo.Components.Annotations
{
    /// <summary>
    /// Defines leader objects from text and points.
    /// </summary>
    public class Component_DefineLeader : SelreToComponent
    {

        /// <summary>
        /// Initializes a new instance of the Component_DefineLeader class.
        /// </summary>
        public Component_DefineLeader()
            : base("Define Leader", "Leader", "Define Leader Object", "selreTo", "04 Annotations")
        {
        }



        /// <summary>
        /// Set component exposure.
        /// </summary>
        public override GH_Exposure Exposure
        {
            get { return GH_Exposure.primary; }
        }



        /// <summary>
        /// Registers all the input parameters.
        /// </summary>
        /// <param name="pManager">
        /// Provides methods to configure the input parameters.
        /// </param>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            // Text and points are both required; without either the solve returns with no output.
            pManager.AddTextParameter("Text", "T", "Leader Text", GH_ParamAccess.item);
            pManager.AddPointParameter("Points", "P", "Points defining leader geometry", GH_ParamAccess.list);
            pManager.AddPlaneParameter("Plane", "Pl", "Plane for leader placement. If omitted, World XY will be used.", GH_ParamAccess.item);
            pManager.AddTextParameter("Dimension Style", "[]DS", "Dimension style. If none provided, then the active style is used.", GH_ParamAccess.item);

            pManager[2].Optional = true;
            pManager[3].Optional = true;

            RegisterAutoFills();
        }




        /// <summary>
        /// Registers all the output parameters.
        /// </summary>
        /// <param name="pManager">
        /// Provides methods to configure the output parameters.
        /// </param>
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.Register_GenericParam("Leaders", "L", "Defined Leaders", GH_ParamAccess.item);
        }





        /// <summary>
        /// Set auto filling value lists for inputs
        /// </summary>
        internal override void RegisterAutoFills()
        {
            AutoFillValueList.RegisterParam(Params.Input[3], AutoFillValueList.ValueListType.DimStyles);
        }


        /// <summary>
        /// Method to calculate output from input.
        /// </summary>
        /// <param name="DA">
        /// Provides methods to retrieve and store data from input and output parameters.
        /// </param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            try
            {
                // Create input containers
                string _text = "";
                List<Point3d> _points = new List<Point3d>();

                // Get Data
                if (!DA.GetData(0, ref _text))
                {
                    return;
                }
                if (!DA.GetDataList(1, _points))
                {
                    return;
                }

                // The plane stays World XY when the optional plane input is not connected.
                Plane _plane = Plane.WorldXY;
                DA.GetData(2, ref _plane);

                // The current document style is the fallback when no style name is given.
                var _dimStyle = RhinoDoc.ActiveDoc.DimStyles.Current;
                string _dimStyleName = "";
                if (DA.GetData(3, ref _dimStyleName))
                {
                    // A name that is not found leaves the style null and raises a warning, yet the
                    // leader is still created with it.
                    _dimStyle = GlobalModelReference.ActiveModel.DimStyleTable.FindByName(_dimStyleName);
                    if (_dimStyle == null)
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, SelreToException.MissingModelComponent(ModelComponentType.DimStyle, _dimStyleName).Message);
                    }
                }


                // Create Leader
                Leader _leader = Leader.Create(_text, _plane, _dimStyle, _points.ToArray());

                DA.SetData(0, new SelreToGeometricGoo<Leader>(_leader));
            }
            catch (Exception ex)
            {
                // Failures here are reported as warnings, not errors, unlike the other define
                // components.
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, ex.Message);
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
                return Resources.ef_Define_Leader;
            }
        }






        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("0b82cd66-c725-415b-a5e4-66b63c952518"); }
        }




    }
}
