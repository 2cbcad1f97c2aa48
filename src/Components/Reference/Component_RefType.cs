/*
 * Grasshopper component that outputs Rhino objects of a chosen type. It passes the type text to
 * Utilities.Reference.WithFilter with the type filter and binds a value list of available type
 * filters to its input.
 */
using System;
using System.Drawing;
using SelreTo.Interaction;
using SelreTo.Properties;
using SelreTo.Types.Blocks;
using SelreTo.Types.Components;
using SelreTo.Utilities;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;

namespace SelreTo.Components.Reference
{
    public class Component_RefType : SelreToReferenceComponent
    {
        #region Public Constructors

        public Component_RefType() : base("Reference by Type", "refType", "Reference Rhino Objects by type.", "selreTo",
                                          "01 Reference")
        {
            MaxNumberOfInputs  = 2;
            BaseNumberOfInputs = 1;
        }

        #endregion Public Constructors

        #region Protected Methods

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Object Type", "[]T", "Object Type to reference. Connect ValueList for available type filters.",
                                      GH_ParamAccess.item);
            // Must follow AddTextParameter, since the autofill binds to Params.Input[0].
            RegisterAutoFills();
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.Register_GenericParam("Geometry", "G", "Referenced Object(s)", GH_ParamAccess.list);
        }
        
        /// <inheritdoc />
        internal override void RegisterAutoFills()
        {
            AutoFillValueList.RegisterParam(Params.Input[0], AutoFillValueList.ValueListType.Types);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            AssignRhinoDoc(ref _rhinoDoc, DA);
            if (!_validInputs) return;

            string type = "*";
            // The type defaults to "*", but if the input gives no value the solve returns without
            // setting output. The input shifts to index 1 when _hasFilePaths is set.
            if (!DA.GetData(_hasFilePaths ? 1 : 0, ref type)) return;

            // There is no try/catch here, so a failing lookup throws out of SolveInstance, unlike
            // the layer component, which reports it as an error message.
            var list = Utilities.Reference.WithFilter(_rhinoDoc, FilterSettings, Utilities.Filter.FilterType.Type, type, CaseSensitive, UseGhostGeometry);
            DA.SetDataList(0, list);
        }

        #endregion Protected Methods

        #region Protected Properties

        protected override Bitmap Icon => Resources.ef_Reference_by_Type;

        #endregion Protected Properties

        #region Public Properties

        public override Guid ComponentGuid => new Guid("40F44A9D-40AA-4196-96A7-C927D53A73B6");

        #endregion Public Properties
    }
}
