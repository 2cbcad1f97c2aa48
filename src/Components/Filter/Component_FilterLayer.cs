/*
 * Grasshopper component that splits a list of geometry into included and excluded lists, using the
 * text from its first input and the Layer mode of Filter.FilterGeoGoo. The inputsAreValid guard,
 * the ReturnNulls and Invert options and FilterParallelStreams come from SelreToFilterComponent.
 * SolveInstance reads both inputs, filters, writes both outputs, and then hands the full and
 * included lists to FilterParallelStreams.
 */
using SelreTo.Components.Params;
using SelreTo.Interaction;
using SelreTo.Properties;
using SelreTo.Types.Components;
using SelreTo.Utilities;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using System.Collections.Generic;
using System.Drawing;

namespace SelreTo.Components.Filter
{
    public class Component_FilterLayer : SelreToFilterComponent
    {
        public Component_FilterLayer()
            : base("Filter By Layer",
                    "FilterLay",
                    "Filter Objects by their Layer",
                    "selreTo",
                    "02 Filter")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // The default value "*" is used whenever nothing is connected to this input.
            pManager.AddTextParameter("Layer", "[]L", "Layer to match with referenced objects. Connect ValueList for active layers.", GH_ParamAccess.list, "*");
            pManager.AddParameter(new Param_ExtendedGeometry(), "Geometry", "G", "Geometry to Filter", GH_ParamAccess.list);
            // AutoFillValueList reads Params.Input[0] and Params.Input[1], so this call must come
            // after both inputs are added.
            AutoFillValueList.RegisterParam(Params.Input[0], Params.Input[1], AutoFillValueList.ValueListType.Layers);
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            // Excluded is registered first, so it is output 0 and Included is output 1;
            // SolveInstance writes by these indexes, so reordering the registrations swaps the two
            // results.
            pManager.Register_GenericParam("Excluded Geometry", "Ex", "Objects that did not pass filter criteria.", GH_ParamAccess.list);
            pManager.Register_GenericParam("Included Geometry", "G", "Objects matching filter criteria", GH_ParamAccess.list);
        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            if (!inputsAreValid) return;
            List<IGH_GeometricGoo> list = new List<IGH_GeometricGoo>();
            // With no geometry the solve stops before either output is set.
            if (!DA.GetDataList(1, list)) return;
            string target = string.Empty;
            if (!DA.GetData(0, ref target)) return;
            List<IGH_GeometricGoo> included = SelreTo.Utilities.Filter.FilterGeoGoo<IGH_GeometricGoo>(list, SelreTo.Utilities.Filter.FilterType.Layer, target, out List<IGH_GeometricGoo> excluded, false, base.ReturnNulls, base.Invert);
            DA.SetDataList(1, included);
            DA.SetDataList(0, excluded);
            // Runs last because it needs both the unfiltered list and the included list.
            this.FilterParallelStreams(list, included, DA);
        }

        protected override Bitmap Icon =>
            Resources.ef_Filter_by_Layer;

        public override System.Guid ComponentGuid =>
            new System.Guid("626AB3B4-358E-4223-A425-449222E78D98");
    }
}
