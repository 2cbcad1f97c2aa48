/*
 * Grasshopper component that outputs Rhino objects whose names match a text pattern. It uses
 * Utilities.Reference.WithFilter with the name filter type and the component's case and
 * ghost-geometry settings.
 */
using System;
using System.Drawing;
using SelreTo.Properties;
using SelreTo.Types.Components;
using SelreTo.Types.Blocks;
using SelreTo.Utilities;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.DocObjects;

namespace SelreTo.Components.Reference
{
    /// <inheritdoc />
    public class Component_RefName : SelreToReferenceComponent
    {
        public Component_RefName() : base("Reference by Name", "RefName", "Reference Rhino objects by name.", "selreTo",
                                          "01 Reference")
        {
            MaxNumberOfInputs  = 2;
            BaseNumberOfInputs = 1;
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // Unlike the layer, type, block and key/value components, this one binds no value-list
            // autofill to its input.
            pManager.AddTextParameter("Object Name", "N", "Object Names to reference.", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.Register_GenericParam("Geometry", "G", "Referenced Object(s)", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            AssignRhinoDoc(ref _rhinoDoc, DA);
            if (!_validInputs) return;

            string name = "*";
            // Read from index 1 when _hasFilePaths is set. Without a value, the solve ends before
            // any output is set.
            if (!DA.GetData(_hasFilePaths ? 1 : 0, ref name)) return;

            // Exceptions from the lookup are not caught here, so they leave SolveInstance.
            var list =
                Utilities.Reference.WithFilter(_rhinoDoc, FilterSettings, Utilities.Filter.FilterType.Names, name, CaseSensitive, UseGhostGeometry);
            DA.SetDataList(0, list);
        }

        /// <inheritdoc />
        protected override string GetStringForAutoUpdate(ObjectAttributes att)
        {
            // The object's own name is the text used for auto-updates, matching the name filter
            // used in SolveInstance.
            return att.Name;
        }

        #region Protected Properties

        protected override Bitmap Icon => Resources.ef_Reference_by_Name;

        #endregion Protected Properties

        #region Public Properties

        public override Guid ComponentGuid => new Guid("60A419BB-FB33-4795-B8C2-76725246FB8F");

        #endregion Public Properties
    }
}
