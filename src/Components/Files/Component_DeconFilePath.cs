/*
 * Splits one file path text into three outputs: the parent folder, the file name without its
 * extension, and the file name with it. Each solve reads the single FilePath item and passes it
 * through System.IO.Path. Nothing is checked on disk, so the path need not exist.
 */
using Grasshopper.Kernel;
using System;
using Grasshopper.Kernel.Data;
using GH_IO.Serialization;
using SelreTo.Types;
using System.Data;
using System.Windows.Forms;
using System.IO;
using Grasshopper;
using System.Runtime.InteropServices;

namespace SelreTo.Components.Files

{
    public class Component_DeconFilePath : Types.Components.SelreToComponent

    {
        public override GH_Exposure Exposure => GH_Exposure.secondary;

        public Component_DeconFilePath() : base("Deconstruct FilePath", "DecPath", "Split a file path string into folder and filename", "selreTo", "09 Files")
        {
        }
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("FilePath", "F", "Filepath", GH_ParamAccess.item);


        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.Register_StringParam("Folder", "Fo", "Folder", GH_ParamAccess.item);
            pManager.Register_StringParam("File Name", "Fn", "File Name without extension", GH_ParamAccess.item);
            pManager.Register_StringParam("File Name with Extension", "Fn+", "File Name including extension", GH_ParamAccess.item);

        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string filePath = null;
            // With no path supplied the solve stops and all three outputs stay empty.
            if (!DA.GetData(0, ref filePath)) return;

            // For "C:\jobs\plan.3dm" the outputs are "C:\jobs", "plan" and "plan.3dm". A root such
            // as "C:\" gives a null folder.
            DA.SetData(0, System.IO.Path.GetDirectoryName(filePath));
            DA.SetData(1, System.IO.Path.GetFileNameWithoutExtension(filePath));
            DA.SetData(2, System.IO.Path.GetFileName(filePath));

        }
        protected override System.Drawing.Bitmap Icon => Properties.Resources.ef_Deconstruct_File_Path;
        public override Guid ComponentGuid => new Guid("A4898A16-5374-4F8B-89C5-F38DD92EFF21");
      

    }
}
