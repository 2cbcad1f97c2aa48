using System;
using System.Linq;
using System.Linq.Expressions;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Grasshopper.GUI;
using Rhino.Geometry;
using Rhino.DocObjects;

using SelreTo.Interaction;
using SelreTo.Types.Components;
using SelreTo.Types;
using SelreTo.Utilities;
using SelreTo.Properties;



namespace SelreTo.Components.Annotations
{
    /// <summary>
    /// Deconstructs a geometry into its sub-components
    /// </summary>
    public class Component_DeconstructText : SelreToComponent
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
        public Component_DeconstructText()
            : base("Deconstruct Text", "DeText", "Deconstruct text object", "selreTo", "04 Annotations")
        {
        }



        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            // A generic input accepts both text entities and text dots, which are deconstructed
            // differently below.
            pManager.AddGenericParameter("Text Object", "T", "Text object to deconstruct", GH_ParamAccess.item);
        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.Register_StringParam("Text", "T", "Text");
            pManager.Register_PlaneParam("Plane", "P", "Base plane of text object");
            pManager.Register_DoubleParam("Height", "H", "Text Height");
            pManager.Register_GenericParam("Justification", "J", "Text justification");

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

                if (!DA.GetData<IGH_GeometricGoo>(0, ref _geometricGoo))
                {
                    return;
                }

                // Create output containers
                string _string = string.Empty;
                // Default values are what the outputs show when the input is neither a text entity
                // nor a text dot.
                Plane _plane = default;
                double _number = 0;
                TextJustification _just = TextJustification.None;



                // If attributed
                if (_geometricGoo is SelreToAttributedGeometry _eleGoo)
                {
                    // Attributed geometry is unwrapped so the switch sees the plain text goo.
                    _geometricGoo = _eleGoo.Value;
                }

                switch (_geometricGoo)
                {
                    // Text entity
                    case SelreToGeometricGoo<TextEntity> _textGoo:
                        _string = _textGoo.Value.PlainText;
                        _plane = _textGoo.Value.Plane;
                        _number = _textGoo.Value.TextHeight;
                        _just = _textGoo.Value.Justification;
                        break;
                    // Text dot
                    case SelreToGeometricGoo<TextDot> _textGoo:
                        _string = _textGoo.Value.Text;
                        // Text dots have no plane, so one is built at the dot point with a world Z
                        // normal.
                        _plane = new Plane(_textGoo.Value.Point, new Vector3d(0, 0, 1));
                        _number = _textGoo.Value.FontHeight;
                        // Text dots are always centred on their point, so middle center is
                        // reported for them.
                        _just = TextJustification.MiddleCenter;
                        break;
                    default:
                        break;
                }


                // Set Output
                DA.SetData(0, _string);
                DA.SetData(1, _plane);
                DA.SetData(2, _number);
                // Justification is output as the enum value itself through a generic parameter.
                DA.SetData(3, _just);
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
                return Resources.ef_Deconstruct_Text;
            }
        }

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("222DF4B5-8EAF-48EA-B2E6-A5605507F820"); }
        }
    }

}
