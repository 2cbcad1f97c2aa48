/*
 * Replaces the attributes of an object referenced from the active Rhino document with attributes
 * read from input 1. It only does this when the component button is active or the Activate input
 * is true. The data is synced to the active document with SyncToDocument, assigned to the object,
 * and written back with CommitChanges. A status message is output only when the commit succeeds.
 */
using SelreTo.Properties;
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
using System.Drawing;

namespace SelreTo.Components.Attributes
{
    public class Component_ModifyRhinoAtt : SelreToComponent
    {
        public Component_ModifyRhinoAtt() : base("Modify Rhino Object Attributes", "ModRAtt", "Modify attributes of Rhino Object", "selreTo", "03 Attributes")
        {
        }

        public override void CreateAttributes()
        {
            // The button set up here supplies IsButtonActive, which SolveInstance checks before
            // doing any work.
            m_attributes = new ComponentButton(this, "Modify");
        }

        public override GH_Exposure Exposure
        {
            get { return GH_Exposure.quarternary; }
        }

        
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Referenced Object", "O", "Rhino object to modify", GH_ParamAccess.item);
            pManager.AddGenericParameter("Attributes", "A", "Attributes to assign to baked geometry", GH_ParamAccess.item);
            // Activate defaults to false, so the document stays unchanged until the input is set
            // to true or the button is active.
            pManager.AddBooleanParameter("Activate", "A", "Activate the change in the active document", GH_ParamAccess.item, false);
            pManager[2].Optional = true;
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.Register_StringParam("Message", "S", "Status Message");
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            #region ActivatePad Handling
            bool activateParam = false;
            DA.GetData(2, ref activateParam);

            // When the component is inactive, it returns before reading any other input and leaves
            // the output empty.
            if (!IsButtonActive && !activateParam)
                return;
            #endregion
            #region Output Gatekeeper
            // Don't run, don't output unless all needed inputs are present at run-time.
            if (RuntimeMessages(GH_RuntimeMessageLevel.Warning).Count > 0)
                return;
            #endregion

            IGH_GeometricGoo geo = null;
            // Input 0 is read directly as IGH_GeometricGoo.
            if (!DA.GetData(0, ref geo)) return;

            if (!geo.IsReferencedGeometry)
            { 
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Object must be referenced from active Rhino document.");
                return;
            }

            IGH_Goo unwrappedAtt = null;
            if (!DA.GetData(1, ref unwrappedAtt)) return;

            var selreToData = SelreTo.Utilities.Attributes.GetSelreToData(unwrappedAtt);
            // The data is synced to the document before its Attributes are assigned. The
            // assignment replaces the object's whole attribute set, including name, layer, color
            // and user strings, in a single step.
            selreToData.SyncToDocument(RhinoDoc.ActiveDoc);

            var refObj = RhinoDoc.ActiveDoc.Objects.FindId(geo.ReferenceID);
            refObj.Attributes = selreToData.Attributes;

            // When CommitChanges returns false, no message is output.
            if (refObj.CommitChanges())
                DA.SetData(0, "Object changed successfully");
        }
        protected override System.Drawing.Bitmap Icon
        {
            get { return Properties.Resources.ef_Modify_Rhino_Object_Attributes; }
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("C75526B4-8580-45C3-8DEF-308AFD13C92F"); }
        }
    }
}
