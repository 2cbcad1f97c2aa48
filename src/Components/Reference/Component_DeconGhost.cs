/*
 * Grasshopper component that takes one geometry item per solve. When the item is a SelreToGhost,
 * it puts the ghost's reference id, source file path and GetSelreToData result on three outputs.
 * Any other input gives null on all three.
 */
using System;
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

namespace SelreTo.Components.Reference {
    /// <summary>
    /// Splits an selreTo ghost into its source object id, source file path and stored attributes.
    /// </summary>
    public class
            Component_DeconGhost : SelreToComponent {

        /// <summary>
        /// Registers the display name, nickname and description, and places the component under the
        /// "selreTo" tab in the "01 Reference" group.
        /// </summary>
        public Component_DeconGhost()
            : base(
                "Deconstruct Ghost", "DeGho",
                "Split the Guid and Attributes from Ghost Geometry",
                "selreTo", "01 Reference") {
        }

        /// <summary>
        /// Secondary exposure puts the component in the second block of its toolbar group.
        /// </summary>
        public override GH_Exposure Exposure => GH_Exposure.secondary;

        protected override void RegisterInputParams(GH_InputParamManager pManager) {
            pManager.AddGeometryParameter(
                "Ghost Geometry",
                "G",
                "selreTo Ghost Geometry objects to reinstate as geometry.",
                GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager) {
            pManager.Register_StringParam("Guids", "G", "The Guid of the original geometry.", GH_ParamAccess.item);
            pManager.Register_StringParam("Source File", "F", "File path to the file owning the original object.", GH_ParamAccess.item);
            pManager.Register_GenericParam("Attributes", "A", "Attributes of object.", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA) {
            IGH_GeometricGoo iGHRhinGeoGoo_Ghost = null;
            // Input that is not an SelreToGhost, ordinary geometry included, falls through to the
            // null outputs.
            if (DA.GetData(0, ref iGHRhinGeoGoo_Ghost))
                if (iGHRhinGeoGoo_Ghost is SelreToGhost selreToGhost) {
                    // The output indexes follow the order in RegisterOutputParams: 0 is Guids, 1
                    // is Source File and 2 is Attributes.
                    DA.SetData(0, selreToGhost.ReferenceID);
                    DA.SetData(1, selreToGhost.SourceFilePath);
                    DA.SetData(2, selreToGhost.GetSelreToData());
                    // Returning here skips the block below, which would overwrite these outputs
                    // with null.
                    return;
                }

            // Each of the three outputs gets an explicit null, so every output has a value for
            // this input item.
            DA.SetData(0, null);
            DA.SetData(1, null);
            DA.SetData(2, null);
        }

        protected override System.Drawing.Bitmap Icon {
            get {
                return Properties.Resources.ef_Deconstruct_Ghost;
            }
        }
        public override Guid ComponentGuid {
            // Grasshopper identifies the component by this fixed Guid in saved definitions, so the
            // value must not change.
            get { return new Guid("B70D2F17-C09F-498D-A1FD-1CB278125177"); }
        }
    }
}
