/*
 * Grasshopper component that filters a list of geometry by name text, using the Names mode of
 * Filter.FilterGeoGoo, and returns included and excluded lists. SolveInstance stops early when the
 * base class reports invalid inputs or when either input has no data. After writing both outputs,
 * it passes the full and included lists to FilterParallelStreams from SelreToFilterComponent.
 */
using SelreTo.Components.Params;
using SelreTo.Interaction;
using SelreTo.Properties;
using SelreTo.Types.Components;
using SelreTo.Utilities;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace SelreTo.Components.Filter
{
    public class Component_FilterName : SelreToFilterComponent
    {
        public Component_FilterName()
            : base("Filter By Name",
                    "FilterName",
                    "Filter Objects by their Name",
                    "selreTo",
                    "02 Filter")
        {           
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // The default "*" stands in for this input while nothing is connected.
            pManager.AddTextParameter("Name", "[]N", "Name to match with referenced objects", GH_ParamAccess.list, "*");
            pManager.AddParameter(new Param_ExtendedGeometry(), "Geometry", "G", "Geometry to Filter", GH_ParamAccess.list);
            // Must follow both AddParameter calls because it takes the two inputs by index; the
            // Names list type selects what the value list is filled with.
            AutoFillValueList.RegisterParam(Params.Input[0], Params.Input[1], AutoFillValueList.ValueListType.Names);
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            // Registration order fixes Excluded as output 0 and Included as output 1, and
            // SolveInstance relies on those indexes.
            pManager.Register_GenericParam("Excluded Geometry", "Ex", "Objects that did not pass filter criteria.", GH_ParamAccess.list);
            pManager.Register_GenericParam("Included Geometry", "G", "Objects matching filter criteria", GH_ParamAccess.list);          
        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            if (!inputsAreValid) return;
            List<IGH_GeometricGoo> list = new List<IGH_GeometricGoo>();          
            // Missing geometry ends the solve with both outputs empty.
            if (!DA.GetDataList(1, list)) return;
            string target = string.Empty;
            if (!DA.GetData(0, ref target)) return;
            // The false argument and the base ReturnNulls and Invert options are passed unchanged,
            // so toggling them on the base component changes the split here.
            List<IGH_GeometricGoo> included = SelreTo.Utilities.Filter.FilterGeoGoo<IGH_GeometricGoo>(list, SelreTo.Utilities.Filter.FilterType.Names, target, out List<IGH_GeometricGoo> excluded, false, base.ReturnNulls, base.Invert);
            DA.SetDataList(1, included);
            DA.SetDataList(0, excluded);
            this.FilterParallelStreams(list, included, DA);
        }

        protected override Bitmap Icon =>
            Resources.ef_Filter_by_Name;
        public override System.Guid ComponentGuid =>
            new System.Guid("1706A906-CF60-4290-A458-4BD7D7DE5AB6");
    }
}
