using System.Collections.Generic;
using System.Windows.Forms;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using SelreTo.Types;
using SelreTo.Utilities;
using System.Linq;
using System.Drawing;
using Rhino;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.DocObjects;
using Rhino.Commands;
using GH_IO.Serialization;

namespace SelreTo.Components.Params
{
    /// <summary>
    /// Parameter that takes any model object, including types Grasshopper has no native goo for,
    /// picked from the document or given by object id.
    /// </summary>
    public class Param_ExtendedGeometry : GH_PersistentParam<IGH_GeometricGoo>, IGH_PreviewObject
    {
        protected override Bitmap Icon =>
            Properties.Resources.ef_Extended_Geometry;
        public override string TypeName =>
            "Extended Geometry";
        public override System.Guid ComponentGuid =>
                                    new System.Guid("C2227B9F-98A7-4964-AB73-3DFD4330CAC0");

        /// <summary>
        /// Initializes a new instance of the <see cref="Param_ExtendedGeometry"/> class.
        /// </summary>
        public Param_ExtendedGeometry() :
            base(new GH_InstanceDescription(
                "Extended Geometry",                //name
                "ExtGeo",                               //nickname
                "Parameter for all Geometry Types, including those not native to Grasshopper",    //description
                "selreTo",                           //category
                "08 Params")               //subcategory
                )
        {
        }
        /// <summary>
        /// Optional.
        /// <para>If you want to provide an instance member as a value, this is the method to override.</para>
        /// </summary>
        protected override IGH_GeometricGoo InstantiateT()
        {
            return new SelreToGeometricGoo<GeometryBase>();
        }
        /// <summary>
        /// Optional.
        /// <para>For instance, to add support for strings, override this by returning new GH_String(data.ToString));</para>
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        protected override IGH_GeometricGoo PreferredCast(object data)
        {

            // Goo that is already geometric passes through as it is.
            IGH_GeometricGoo rh_data = data as IGH_GeometricGoo;
            if (rh_data != null)
            {
                return rh_data;
            }

            // An object id is looked up in the active document and converted; an id not found
            // there gives no geometry.
            GH_Guid gh_data = data as GH_Guid;
            if (gh_data != null)
            {
                var rhinoObject = RhinoDoc.ActiveDoc.Objects.FindId(gh_data.Value);
                if (rhinoObject == null) return null;
                return SelreTo.Utilities.Convert.RhinoObjectToGeoGoo(rhinoObject, RhinoDoc.ActiveDoc);
            }

            return null;
        }

        /// <summary>
        /// Optional but recommended
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        protected override GH_GetterResult Prompt_Singular(ref IGH_GeometricGoo value)
        {
            // A null result, from a cancelled pick or an object that cannot be converted, is
            // reported as a cancel.
            value = GetObject();
            if (value != null) return GH_GetterResult.success;
            return GH_GetterResult.cancel;


        }
        /// <summary>
        /// Optional but recommended
        /// </summary>
        /// <param name="values"></param>
        /// <returns></returns>
        protected override GH_GetterResult Prompt_Plural(ref List<IGH_GeometricGoo> values)
        {
            values = GetObjects();           
                // A null or empty selection counts as cancelled.
                if (values == null || values.Count == 0) return GH_GetterResult.cancel;             
                    return GH_GetterResult.success;  
        }
        static IGH_GeometricGoo GetObject()
        {
            ObjRef objref;
            Result rc = RhinoGet.GetOneObject("Select Any Object", true, ObjectType.AnyObject, out objref);
            if (rc != Result.Success)
            {
                return null;
            }

            if(objref is not null)
            {
                RhinoObject ro = objref.Object();
                IGH_GeometricGoo returnValue = SelreTo.Utilities.Convert.RhinoObjectToGeoGoo(ro, RhinoDoc.ActiveDoc);
                if (returnValue == null) return null;
                return returnValue;
            }
            return null;
        }
        static List<IGH_GeometricGoo> GetObjects()
        {
            ObjRef[] objrefs;
            Result rc = RhinoGet.GetMultipleObjects(
                "Select Any Objects", /* acceptNothing */ true,
                ObjectType.AnyObject, out objrefs);
            if (rc != Result.Success || objrefs == null)
            {
                return null;
            }            
            // Items that fail conversion stay in the list, so its length matches the selection
            // count.
            return objrefs.Select(t => SelreTo.Utilities.Convert.RhinoObjectToGeoGoo(t.Object(), RhinoDoc.ActiveDoc)).ToList();            
        }
        /// <summary>
        /// Optional.
        ///<para>If you need custom menu items for this parameter, override this.</para>
        /// </summary>
        /// <param name="menu"></param>

        protected override void Menu_AppendManageCollection(ToolStripDropDown menu) { return; }
        protected override void Menu_AppendInternaliseData(ToolStripDropDown menu) { return; }

        public void DrawViewportWires(Grasshopper.Kernel.IGH_PreviewArgs args)
        {
            Preview_DrawWires(args);
        }

        public void DrawViewportMeshes(Grasshopper.Kernel.IGH_PreviewArgs args)
        {
            Preview_DrawMeshes(args);
        }

        public bool Hidden { get; set; }

        public bool IsPreviewCapable =>
            true;
        public BoundingBox ClippingBox =>
            this.Preview_ComputeClippingBox();

        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            return base.Read(reader);
        }
        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            return base.Write(writer);
        }
    }
}
