/*
 * Reports where the active Rhino document, its worksession and the current Grasshopper definition
 * live, with an Update button on the component. SolveInstance reads these paths on each solve and
 * splits them with System.IO.Path.
 */
using SelreTo.Types.Components;
using Grasshopper.Kernel;
using GH_IO.Serialization;
using Rhino;
using System;

namespace SelreTo.Components.Files
{
    public class Component_GetCurrentFile : Types.Components.SelreToComponent
    {
        public Component_GetCurrentFile() : base("Get Current File", "File", "Returns the file name and directory of current file.", "selreTo", "09 Files")
        {
        }
        public override void CreateAttributes()
        {
            m_attributes = new ComponentButton(this, "Update");
        }
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.Register_StringParam("Folder", "Fo", "Parent Folder", GH_ParamAccess.item);
            pManager.Register_StringParam("File Name", "Fi", "File Name", GH_ParamAccess.item);
            pManager.Register_StringParam("Worksession", "W", "File path to worksession, if available.", GH_ParamAccess.item);
            pManager.Register_StringParam("Grasshopper Folder", "GHF", "Folder housing the current Grasshopper file, if available", GH_ParamAccess.item);
            pManager.Register_StringParam("Grasshopper File Name", "GHFi", "File name of current Grasshopper file, if available", GH_ParamAccess.item);

        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var path = RhinoDoc.ActiveDoc.Path;
            DA.SetData(0, System.IO.Path.GetDirectoryName(path));
            // For "C:\jobs\plan.3dm" the outputs are "C:\jobs" and "plan", so the extension is
            // dropped.
            DA.SetData(1, System.IO.Path.GetFileNameWithoutExtension(path));
            DA.SetData(2,RhinoDoc.ActiveDoc.Worksession.FileName);
            var ghDoc = OnPingDocument();
            var ghPath = ghDoc.FilePath;
            // An unsaved definition has no file path, so the solve ends here. The two Grasshopper
            // outputs stay empty while the Rhino and worksession outputs are already set.
            if (string.IsNullOrEmpty(ghPath))
                return;
            DA.SetData(3,System.IO.Path.GetDirectoryName(ghPath));
            DA.SetData(4, System.IO.Path.GetFileNameWithoutExtension(ghPath));
        }
        protected override System.Drawing.Bitmap Icon => Properties.Resources.ef_Get_Current_Files;
        public override Guid ComponentGuid => new Guid("BADE3AA2-7D8B-40DE-9C5F-D5673EE2D0C6");
      
    }
}
