/*
 * Grasshopper component that outputs Rhino objects on layers matching a name pattern. It hands the
 * search and conversion to Utilities.Reference.WithFilter with the layer filter type, the case
 * setting and the ghost-geometry setting.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using SelreTo.Interaction;
using SelreTo.Properties;
using SelreTo.Types.Components;
using SelreTo.Utilities;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.DocObjects;

namespace SelreTo.Components.Reference
{
    public class Component_RefLayer : SelreToReferenceComponent
    {
        public Component_RefLayer() : base("Reference by Layer", "RefLay", "Reference Rhino objects by Layer.", "selreTo",
                                           "01 Reference")
        {
            MaxNumberOfInputs  = 2;
            BaseNumberOfInputs = 1;
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Layer name", "[]L", "Layer name to reference objects from. Connect ValueList for active layers.",
                                      GH_ParamAccess.item);
            // Registered here, after the text input exists, since it binds to Params.Input[0].
            RegisterAutoFills();
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.Register_GenericParam("Geometry", "G", "Referenced Object(s)", GH_ParamAccess.list);
        }

        /// <inheritdoc />
        internal override void RegisterAutoFills()
        {
            AutoFillValueList.RegisterParam(Params.Input[0], AutoFillValueList.ValueListType.Layers);
        }

        public override void AppendAdditionalMenuItems(ToolStripDropDown menu)
        {
            base.AppendAdditionalMenuItems(menu);
            Menu_AppendSeparator(menu);
            // Adds a checkable Ignore Case item whose tick reflects the stored ignoreCase value,
            // which is true when none is stored.
            Menu_AppendItem(menu, "Ignore Case", OnMenuClickIgnoreCase, true, GetValue("ignoreCase", true));
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            AssignRhinoDoc(ref _rhinoDoc, DA);
            if (!_validInputs) return;

            string layer = "*";
            // The layer input moves to index 1 when _hasFilePaths is set. With no value, the solve
            // stops and sets nothing.
            if (!DA.GetData(_hasFilePaths ? 1 : 0, ref layer)) return;

            try
            {
                var list = Utilities.Reference.WithFilter(_rhinoDoc, FilterSettings, Utilities.Filter.FilterType.Layer, layer, CaseSensitive, UseGhostGeometry);
                DA.SetDataList(0, list);
            }
            catch (Exception e)
            {
                // Any failure in the lookup becomes an error message on the component instead of
                // propagating, and the output is left unset.
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "selreTo encountered an error: " + e.Message);
            }
        }

        /// <inheritdoc />
        protected override string GetStringForAutoUpdate(ObjectAttributes att)
        {
            // Returns the full path of the object's layer, found by layer index in Rhino's active
            // document.
            return Rhino.RhinoDoc.ActiveDoc.Layers.FindIndex(att.LayerIndex).FullPath;
        }

        #region Protected Properties

        protected override Bitmap Icon => Resources.ef_Reference_by_Layer;

        #endregion Protected Properties

        #region Public Properties

        public override Guid ComponentGuid => new Guid("BA27BDB1-E99E-4D4D-9228-24AA0C27D613");

        #endregion Public Properties
    }
}
