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
    /// Generates hatches from planar boundary curves.
    /// </summary>
    public class Component_DefineHatch : SelreToComponent
    {

        /// <summary>
        /// Initializes a new instance of the Component_DefineHatch class.
        /// </summary>
        public Component_DefineHatch()
            : base("Define Hatch", "Hatch", "Define hatch object to send to selreTo bake component",
                  "selreTo", "04 Annotations")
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
            // Boundary curves come in as one list so a single solve can make hatches from several
            // closed curves.
            pManager.AddCurveParameter("Curve", "C", "Planar curve that represents hatch boundary", GH_ParamAccess.list);
            pManager.AddTextParameter("Pattern", "[]P", "Hatch pattern name. Connect ValueList for active patterns.", GH_ParamAccess.item, "Solid");
            pManager.AddNumberParameter("Rotation", "R", "Pattern rotation degrees", GH_ParamAccess.item, 0.0);
            pManager.AddNumberParameter("Scale", "S", "Pattern scale", GH_ParamAccess.item, 1.0);

            pManager[1].Optional = true;
            pManager[2].Optional = true;
            pManager[3].Optional = true;

            // Binds the pattern input to a value list of the document's hatch patterns.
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
            pManager.Register_GenericParam("Hatch", "H", "Hatch Object");
        }





        /// <summary>
        /// Set auto filling value lists for inputs
        /// </summary>
        internal override void RegisterAutoFills()
        {
            AutoFillValueList.RegisterParam(Params.Input[1], AutoFillValueList.ValueListType.HatchPatterns);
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
                List<Curve> _curves = new List<Curve>();

                // Get Data
                if (!DA.GetDataList(0, _curves))
                {
                    return;
                }


                string _patternName = string.Empty;
                DA.GetData(1, ref _patternName);
                // An empty or missing pattern name falls back to Solid, matching the input
                // default.
                if (string.IsNullOrEmpty(_patternName))
                {
                    _patternName = "Solid";
                }
                double _rotation = 0;
                DA.GetData(2, ref _rotation);
                // Rotation is entered in degrees but Hatch.Create expects radians; 90 becomes
                // about 1.5708.
                _rotation = (Math.PI / 180) * _rotation;
                double _scale = 1;
                DA.GetData(3, ref _scale);


                string _sPatternName = string.Empty;
                // Trimming lets names picked from a value list with stray spaces still match the
                // document pattern.
                _sPatternName = _patternName.Trim();

                try
                {
                    // The lookup is against the active document, so the same definition can fail
                    // in a document without the pattern.
                    var _pattern = RhinoDoc.ActiveDoc.HatchPatterns.FindName(_sPatternName);
                    if (_pattern == null)
                    {
                        throw new ArgumentException("No Hatch Pattern with that name could be found");
                    }
                    else
                    {
                        // Hatch.Create can return several hatches from one curve list; each is
                        // wrapped for the bake component.
                        List<SelreToGeometricGoo<Hatch>> _hatch = Hatch.Create(_curves, _pattern.Index, _rotation, _scale, RhinoDoc.ActiveDoc.ModelAbsoluteTolerance)
                            .Select(h => new SelreToGeometricGoo<Hatch>(h)).ToList();
                        DA.SetDataList(0, _hatch);
                    }
                }
                catch (Exception ex)
                {
                    // A missing pattern or failed creation is a warning, leaving the output empty,
                    // while outer failures are errors.
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, ex.Message);
                }
            }
            catch (Exception ex)
            {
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
                return Resources.ef_Define_Hatch;
            }
        }






        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("1dc226da-1214-40a9-9708-3e2ab8917594"); }
        }




    }
}
