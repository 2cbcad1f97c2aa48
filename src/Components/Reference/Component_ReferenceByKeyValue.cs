/*
 * Grasshopper component that gathers every referenced Rhino object as geometry goo and keeps only
 * those whose key/value data matches the Key and Val lists. Both inputs default to "*". The Val
 * autofill is registered with the Key input as an extra argument. Solving is only allowed when
 * auto-update is disabled; otherwise it throws.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using SelreTo.Interaction;
using SelreTo.Properties;
using SelreTo.Types;
using SelreTo.Types.Blocks;
using SelreTo.Types.Components;
using SelreTo.Utilities;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.DocObjects;

namespace SelreTo.Components.Reference
{
    public class Component_ReferenceByKeyValue : SelreToReferenceComponent
    {
        public Component_ReferenceByKeyValue() : base("Reference by Key/Value", "RefKV",
                                                      "Reference objects based on Key/Value pairs", "selreTo",
                                                      "01 Reference")
        {
            // When _hasFilePaths is set, SolveInstance reads keys from index 1 and values from
            // index 2, so up to three inputs are allowed.
            BaseNumberOfInputs = 2;
            MaxNumberOfInputs  = 3;
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Key", "[]K", "Key to match with referenced objects.", GH_ParamAccess.list, "*");
            pManager.AddTextParameter("Val", "[]V", "Value to match with referenced objects.", GH_ParamAccess.list, "*");
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.Register_GenericParam("Geometry", "G", "Referenced Object(s)", GH_ParamAccess.list);
            // Registered in RegisterOutputParams because each binding also takes Params.Output[0],
            // which only exists once the output has been added.
            AutoFillValueList.RegisterParam(Params.Input[0], Params.Output[0], AutoFillValueList.ValueListType.Keys);
            AutoFillValueList.RegisterParam(Params.Input[1], Params.Output[0], AutoFillValueList.ValueListType.Values,
                                            Params.Input[0]);
        }

        public override void AppendAdditionalMenuItems(ToolStripDropDown menu)
        {
            base.AppendAdditionalMenuItems(menu);
            Menu_AppendSeparator(menu);
            Menu_AppendItem(menu, "Ignore Case", OnMenuClickIgnoreCase, true, GetValue("ignoreCase", true));
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Only run for standard updating component functionality
            // Data collection handled by GroupButton
            if (!GetValue("DisableAutoUpdate", disableAutoUpdate))
            {
                // When the stored DisableAutoUpdate value is false, the component refuses to solve
                // by throwing.
                throw SelreToException.MissingFeatureException("For this component, AutoUpdate");
            }
            AssignRhinoDoc(ref _rhinoDoc, DA);
            if (!_validInputs) return;

            var keys   = new List<string>();
            var values = new List<string>();

            // The return values are ignored, so a list that cannot be read stays empty and goes to
            // the filter as it is.
            DA.GetDataList(_hasFilePaths ? 1 : 0, keys);
            DA.GetDataList(_hasFilePaths ? 2 : 1, values);

            var SelreToReferences = new List<IGH_GeometricGoo>();
            var BakeObjectTree     = new GH_Structure<IGH_GeometricGoo>();

            // Get all references by type, name, layer, and key/value data as geometry goo
            SelreToReferences = Utilities.Reference.GetObjectsAsGeoGoo(_rhinoDoc, FilterSettings, UseGhostGeometry);

            List<IGH_GeometricGoo> removed;

            // Objects that fail the key/value match come back through removed, which is not used
            // further. Matching follows CaseSensitive.
            SelreToReferences = Utilities.Filter.ByKeyValue(SelreToReferences, keys, values, out removed,
                                                             CaseSensitive);

            DA.SetDataList(0, SelreToReferences);
        }

        #region Protected Properties

        protected override Bitmap Icon => Resources.ef_Reference_by_Key_Value;

        #endregion Protected Properties

        #region Public Properties

        public override Guid ComponentGuid => new Guid("FEBB015C-BCF2-41C9-BBF9-BC5B8C8CFA63");

        #endregion Public Properties
    }
}
