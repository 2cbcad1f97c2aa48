/*
 * Clears the user strings of an object referenced from the active Rhino document, gated by the
 * component button or the Activate input. The check for referenced geometry runs before the
 * activation check, so wrong input is reported with a warning even while the component is
 * inactive.
 */
using SelreTo.Components.Params;
using SelreTo.Interaction;
using SelreTo.Types;
using SelreTo.Types.Components;
using SelreTo.Utilities;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;
using Grasshopper.Kernel.Types;
using System;
using System.Linq;
using System.Windows.Forms;

using Rhino;
namespace SelreTo.Components.Attributes
{
    public class Component_RemoveUserText : SelreToComponent
    {
        public Component_RemoveUserText() : base("Remove User Text", "RemUT", "Remove User Keys and Values from Objects in the Rhino Document", "selreTo", "03 Attributes")
        {
        }

        public override void CreateAttributes()
        {
            // This button supplies the IsButtonActive flag that SolveInstance checks.
            m_attributes = new ComponentButton(this, "Activate");
        }
        public override GH_Exposure Exposure
        {
            get { return GH_Exposure.quarternary; }
        }

        
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Geometry", "G", "Geometry to bake", GH_ParamAccess.item);
            pManager.AddBooleanParameter("Activate", "A", "Activate the components", GH_ParamAccess.item, false);
            pManager[1].Optional = true;
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.Register_BooleanParam("Success", "S", "Boolean value indicating the operation was successful");
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            IGH_Goo unwrappedObject = null;
            if (!DA.GetData(0, ref unwrappedObject)) return;

            IGH_GeometricGoo geometryGoo = unwrappedObject as IGH_GeometricGoo;
            // Input that is not geometry, or geometry that was not referenced from the document,
            // gets a warning and no output.
            if (geometryGoo == null || !geometryGoo.IsReferencedGeometry)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
                                  "This component can only operate on objects referenced from the active document");
                return;
            }

            bool activateParam = false;
            DA.GetData(1, ref activateParam);
            // When the component is inactive, it returns after validation without touching the
            // object.
            if(!activateParam && !IsButtonActive)
                return;

            var refObj = RhinoDoc.ActiveDoc.Objects.FindId(geometryGoo.ReferenceID);
            // An ID that no longer resolves, such as an object deleted after it was referenced,
            // throws an exception instead of raising a warning.
            if (refObj == null)
                throw SelreToException.RhinoObjectNotFound(geometryGoo.ReferenceID);

            // Enumerating the user-string collection yields its keys, and setting each key's value
            // to null deletes it. CommitChanges then writes the attributes back to the document.
            foreach (string key in refObj.Attributes.GetUserStrings())
            {
                refObj.Attributes.SetUserString(key, null);
            }
            refObj.CommitChanges();

            DA.SetData(0, true);
        }
        protected override System.Drawing.Bitmap Icon
        {
            get { return Properties.Resources.ef_Remove_Rhino_Object_Attributes; }
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("FF26E04E-FEB1-4BE9-8366-F8081F6A786B"); }
        }
    }
}
