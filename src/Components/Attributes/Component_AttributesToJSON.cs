/*
 * Reads one item of any goo and pulls the selreTo data out of it with GetSelreToData. It outputs
 * that data serialised by its own ToJSON method, and nothing if the input is empty.
 */
using System;
using System.Drawing;
using Grasshopper.Kernel;
using Newtonsoft.Json;
using SelreTo.Types;
using SelreTo.Utilities;
using Rhino;
using Grasshopper.Kernel.Types;

namespace SelreTo.Components.Attributes
{
    /// <summary>
    /// Serialises the selreTo attributes of an attributed object, or of attributes passed
    /// directly, to JSON.
    /// </summary>
    public class Component_AttributesToJSON : GH_Component
    {
        public Component_AttributesToJSON() : base ("AttributesToJSON", "AttToJSON",
            "Serialize SelreToAttributes into a JSON format", 
            "selreTo", "03 Attributes")
        {
        }
        public override GH_Exposure Exposure => GH_Exposure.tertiary;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // This is a generic parameter rather than a geometry parameter, so attribute objects
            // without geometry can be wired in as well.
            pManager.AddGenericParameter("Geometry", "G", "Geometry or attributes to evaluate", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.Register_StringParam("JSON", "J", "JSON format");
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            IGH_Goo attributedGeoGoo = null;
            // An empty input ends the solve here and leaves the JSON output without data.
            if (!DA.GetData(0, ref attributedGeoGoo)) return;
            // Accepts either geometry or plain attributes, because GetSelreToData reads from
            // both.
            var attData = attributedGeoGoo.GetSelreToData();
            // The parameter has item access, so this gives one JSON string per input item.
            DA.SetData(0, attData.ToJSON());
        }
        
        protected override System.Drawing.Bitmap Icon
        {
            get { return Properties.Resources.ef_Attributes_To_JSON; }
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("28A42552-14C4-4A64-B56D-7156BBF26D7B"); }
        }
    }
}
