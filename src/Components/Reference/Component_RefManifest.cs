/*
 * Grasshopper component that turns a SelreToGhost back into real geometry. It first looks for the
 * ghost's reference id in the active Rhino document and converts that object if it is found.
 * Otherwise it calls the ghost's Manifest with a document obtained from GetRhinoDoc for the
 * ghost's source file path. Documents obtained this way are held in modelDictionary, which is
 * replaced before each solution.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Special;
using Grasshopper.Kernel.Data;

using Rhino;
using Rhino.Geometry;
using Rhino.DocObjects;

using System.Runtime.InteropServices;
using SelreTo.Types.Components;
using SelreTo.Types;
using SelreTo.Utilities;

namespace SelreTo.Components.Reference {
    public class
            Component_RefManifest : SelreToReferenceComponent {

        public Component_RefManifest()
            : base(
                "Manifest Ghost Geometry", "Man",
                "Import the real geometry for a ghost object.",
                "selreTo", "01 Reference") {
        }

        public override GH_Exposure Exposure => GH_Exposure.secondary;

        protected override void RegisterInputParams(GH_InputParamManager pManager) {
            pManager.AddGeometryParameter(
                "Ghost Geometry",
                "G",
                "selreTo Ghost Geometry objects to reinstate as geometry.",
                GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager) {
            pManager.Register_GenericParam("Geometry", "G", "Referenced Object(s)", GH_ParamAccess.item);
        }

        /// <summary>
        /// All SelreToGhost items handled in one solution are passed this same dictionary, keyed by
        /// file path string; a new solution starts with an empty one.
        /// </summary>
        protected override void BeforeSolveInstance() {
            base.BeforeSolveInstance();
            modelDictionary = new Dictionary<string, RhinoDoc>();
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">The DA object can be used to retrieve data from input parameters and 
        /// to store data in output parameters.</param>
        protected override void SolveInstance(IGH_DataAccess DA) {

            // When the base class flag _validInputs is false, the solve ends without setting any
            // output.
            if (!_validInputs) return;

            IGH_GeometricGoo iGHRhinGeoGoo_Ghost = null;

            // Missing data, and geometry that is not a SelreToGhost, both yield a null output
            // item.
            if (!DA.GetData(0, ref iGHRhinGeoGoo_Ghost) || !(iGHRhinGeoGoo_Ghost is SelreToGhost selreToGhost)) {
                DA.SetData(0, null);
                return;
            }

            // ActiveDoc can be null, and in that case the lookup is skipped and the ghost is
            // manifested from its source file.
            if (RhinoDoc.ActiveDoc != null) {

                var refid = selreToGhost.ReferenceID;

                RhinoObject rhinoObject = RhinoDoc.ActiveDoc.Objects.FindId(refid);

                if (rhinoObject != null) {
                    // When the object exists in the active document, it is converted from there,
                    // and the ghost's source file is not consulted.
                    DA.SetData(0, Utilities.Convert.RhinoObjectToGeoGoo(rhinoObject, RhinoDoc.ActiveDoc));
                    return;
                }
            }
            // otherwise
            DA.SetData(0, selreToGhost.Manifest(GetRhinoDoc(ref modelDictionary, selreToGhost.SourceFilePath, true)));
        }

        protected override System.Drawing.Bitmap Icon {
            get {
                return Properties.Resources.ef_Maifest_Ghost_Geometry;
            }
        }
        public override Guid ComponentGuid {
            get { return new Guid("DA0244F3-3CE9-450A-BDC2-9E992817A3D1"); }
        }
    }
}
