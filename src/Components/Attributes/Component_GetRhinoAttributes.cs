/*
 * Reports the name, layer, display color, render material name and source file of geometry
 * referenced from the active Rhino document. BeforeSolveInstance captures the active model, and
 * SolveInstance then uses that model's layer table to turn the object's Rhino layer into a
 * SelreToLayer output. Inputs that are ISelreToAttObject raise an error. Any other input that is
 * not referenced geometry, or whose ID no longer resolves, leaves every output null or at its
 * default.
 */
using SelreTo.Components.Params;
using SelreTo.Interaction;
using SelreTo.Types;
using SelreTo.Types.Components;
using SelreTo.Utilities;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.DocObjects;
using Rhino.Render;
using System;
using System.Drawing;

namespace SelreTo.Components.Attributes
{
    public class Component_GetRhinoAttributes : SelreToComponent
    {
        /// <summary>
        /// SolveInstance reads this model's LayerTable, so the field must already be set by
        /// BeforeSolveInstance when a solution runs.
        /// </summary>
        private SelreToModel selreToModel;

        public Component_GetRhinoAttributes() : base("Get Rhino Attributes", "RhAtt", "Get the Rhino Attributes of an object.", "selreTo", "03 Attributes")
        {
            // This toggle is read in SolveInstance as booleanToggles[0]. Its default of false
            // means only the leaf layer name is kept.
            AddToggleState("fullpath", "Return Full Layer Path", "", "Full Path",
                           "When checked, the full layer path will be returned (i.e. including parent layers", false);
        }
        public override GH_Exposure Exposure
        {
            get { return GH_Exposure.quarternary; }
        }

 
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Geometry", "G", "Geometry to bake", GH_ParamAccess.item);
            
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.Register_StringParam("Name", "N", "Name", GH_ParamAccess.item);
            // Output 1 carries the SelreToLayer that was matched from the model, not the layer
            // path string.
            pManager.RegisterParam(new Param_Layer() { Name = "Layer", NickName = "L", Description = "Layer", Access = GH_ParamAccess.item, Optional = true });
            pManager.Register_GenericParam("Color", "C", "Color", GH_ParamAccess.item);
            pManager.Register_StringParam("Material Name", "Mn", "Name of the assigned material", GH_ParamAccess.item);
            pManager.Register_StringParam("Source File", "F", "If worksession geometry, outputs the file that the object came from.", GH_ParamAccess.item);
        }

        protected override void BeforeSolveInstance()
        {
            base.BeforeSolveInstance();
            // The model is fetched again before every solution, so a change of active model is
            // picked up before SolveInstance runs.
            selreToModel = GlobalModelReference.ActiveModel;
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            IGH_Goo wrappedGeometry = null;
            if (!DA.GetData(0, ref wrappedGeometry)) return;

            string name = null;
            string layerFullPath = null;
            // default(Color) is Color.Empty, which is what goes out when no referenced object is
            // found.
            System.Drawing.Color color = default(Color);
            string sourceFilePath = null;
            SelreToLayer selreToLayer = null;
            string materialName = null;

            // SelreTo Geometry defines a Rhino Attributes, not the other way around...
            if (wrappedGeometry is ISelreToAttObject)
            {
                // Attributes carried by selreTo objects are not read here; outputs stay null and
                // only the error is shown.
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "This component only retrieves information from objects in the Active document. In other cases, use the selreTo Attributes component.");                
            }
            else
            {

                // An object deleted since it was referenced is not found, and the outputs stay null.
                if (wrappedGeometry is IGH_GeometricGoo geo && geo.IsReferencedGeometry &&
                    Rhino.RhinoDoc.ActiveDoc.Objects.FindId(geo.ReferenceID) is RhinoObject refObj)
                {

                    name = refObj.Name;
                    // The raw path is kept in path so the ".3dm" check below can still see it.
                    // layerFullPath gets the version passed through RemoveFileNameFromLayer.
                    string path = Rhino.RhinoDoc.ActiveDoc.Layers.FindIndex(refObj.Attributes.LayerIndex).FullPath;
                    layerFullPath = SelreTo.Utilities.Attributes.RemoveFileNameFromLayer(path);



                    // The model returns a match for the Rhino layer. If that match is not a
                    // SelreToLayer, the as cast gives null and output 1 is null.
                    selreToLayer = selreToModel.LayerTable.GetMatch(Rhino.RhinoDoc.ActiveDoc.Layers.FindIndex(refObj.Attributes.LayerIndex)) as SelreToLayer;

                    // DrawColor gives the color the object is actually displayed with, for example
                    // the layer color when the object's color comes from its layer.
                    color = refObj.Attributes.DrawColor(Rhino.RhinoDoc.ActiveDoc);

                    // The material name is null when the object has no render material.
                    materialName = refObj.RenderMaterial?.Name;

                    // For a path such as "lib.3dm::Walls", splitting on ".3dm" gives "lib" and
                    // "::Walls", and the first piece plus ".3dm" yields "lib.3dm". A path without
                    // ".3dm" falls back to the active document's path.
                    if (path.Contains(".3dm"))
                        sourceFilePath = path.Split(new string[] { ".3dm" }, StringSplitOptions.RemoveEmptyEntries)[0] + ".3dm";
                    else
                        sourceFilePath = Rhino.RhinoDoc.ActiveDoc.Path;
                }

            }

            if (!booleanToggles[0].State)
            {
                // With the toggle off, a path such as "Parent::Child" is reduced to "Child".
                layerFullPath = Rhino.DocObjects.Layer.GetLeafName(layerFullPath);
            }


            // The output indices follow the order used in RegisterOutputParams.
            DA.SetData(0, name);
            DA.SetData(1, selreToLayer);
            DA.SetData(2, color);
            DA.SetData(3, materialName);
            DA.SetData(4, sourceFilePath);


        }

        protected override System.Drawing.Bitmap Icon
        {
            get { return Properties.Resources.ef_Get_Rhino_Attributes; }
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("CD005CA9-63D2-4C0E-A667-8AEA1AA85C52"); }
        }
    }
}
