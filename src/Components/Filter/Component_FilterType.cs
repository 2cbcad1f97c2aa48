/*
 * Grasshopper component that sorts geometry into included and excluded lists by object type, using
 * the Type mode of Filter.FilterGeoGoo with the text from its first input. The steps match the
 * layer and name filters: check inputsAreValid, read geometry, then read the text. Next it
 * filters, writes Excluded to output 0 and Included to output 1, and finally calls
 * FilterParallelStreams.
 */
using SelreTo.Components.Params;
using SelreTo.Interaction;
using SelreTo.Types.Components;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace SelreTo.Components.Filter
{
    public class Component_FilterType : SelreToFilterComponent
    {
        public Component_FilterType()
            : base("Filter by Type",
                    "FilterType",
                    "Filter objects by their Object Type.",
                    "selreTo",
                    "02 Filter")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // When this input is not connected, the default "*" is used.
            pManager.AddTextParameter("Object Type", "[]T", "Object Type to match. Connect ValueList for possible types.", GH_ParamAccess.list, "*");
            pManager.AddParameter(new Param_ExtendedGeometry(), "Geometry", "G", "Geometry to Filter", GH_ParamAccess.list);
            // Takes both inputs by index, so it must run after they are added; the Types list type
            // decides which values it offers.
            AutoFillValueList.RegisterParam(Params.Input[0], Params.Input[1], AutoFillValueList.ValueListType.Types);
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            // Output 0 is Excluded and output 1 is Included; SetDataList in SolveInstance uses
            // these indexes.
            pManager.Register_GenericParam("Excluded Geometry", "Ex", "Objects that did not pass filter criteria.", GH_ParamAccess.list);
            pManager.Register_GenericParam("Included Geometry", "G", "Objects matching filter criteria", GH_ParamAccess.list);
        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            if (!inputsAreValid) return;
            List<IGH_GeometricGoo> list = new List<IGH_GeometricGoo>();
            if (!DA.GetDataList(1, list)) return;
            string target = string.Empty;
            if (!DA.GetData(0, ref target)) return;
            // The type argument is inferred from the list, so the call matches the explicit
            // IGH_GeometricGoo form in the sibling filters.
            List<IGH_GeometricGoo> included = SelreTo.Utilities.Filter.FilterGeoGoo(list, SelreTo.Utilities.Filter.FilterType.Type, target, out List<IGH_GeometricGoo> excluded, false, base.ReturnNulls, base.Invert);
            DA.SetDataList(1, included);
            DA.SetDataList(0, excluded);
            // Needs both the original list and the included list, so it comes after filtering.
            this.FilterParallelStreams(list, included, DA);
        }

        protected override Bitmap Icon =>
            Properties.Resources.ef_Filter_by_Type;

        public override System.Guid ComponentGuid =>
            new System.Guid("8F3DB753-D59C-4B9D-89E1-CEF927AD5F0F");
    }
}
