/*
 * Turns one JSON text input into selreTo attributes by passing it to Utilities.Attributes.FromJSON
 * and outputting the result.
 */
using System;
using System.Drawing;
using Grasshopper.Kernel;
using Newtonsoft.Json;
using SelreTo.Types;
using Rhino;

namespace SelreTo.Components.Attributes
{
    /// <summary>
    /// Builds selreTo attributes from a JSON string; an empty or missing string produces no
    /// output.
    /// </summary>
    public class Component_AttributesFromJSON : GH_Component
    {
        public Component_AttributesFromJSON() : base ("AttributesFromJSON", "AttFromJSON",
            "Deserialize a JSON Object into selreTo Attributes.",
            "selreTo", "03 Attributes")
        {
        }
        public override GH_Exposure Exposure => GH_Exposure.tertiary;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("JSON String", "J", "Text of JSON object", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.Register_GenericParam("selreTo Attributes", "A", "If successful, selreTo Attribute");
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string jsonString = "";
            // If there is no text on the input, the solve ends here with no output.
            if (!DA.GetData(0, ref jsonString)) return;

            // This also stops on an empty string, so FromJSON only ever gets non-empty text; text
            // made only of whitespace still gets through.
            if (String.IsNullOrEmpty(jsonString)) return;
           
            // The result of FromJSON is set as it is, with no further check in this component.
            DA.SetData(0, Utilities.Attributes.FromJSON(jsonString));
        }

        protected override Bitmap Icon
        {
            get { return Properties.Resources.ef_Attributes_From_JSON; }
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("768F7CF3-6306-4794-A440-0ED692A38897"); }
        }
        
    }
}
