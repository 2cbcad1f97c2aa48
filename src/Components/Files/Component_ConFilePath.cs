/*
 * Grasshopper component that joins a list of folder names, a file name and an optional extension
 * into one path string. SolveInstance reads the three inputs and folds the folders together with
 * Path.Combine. It puts a dot in front of the extension when the extension has none, then writes
 * the result to the single output.
 */
using SelreTo.Properties;
using SelreTo.Types.Components;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;

namespace SelreTo.Components.Files
{
    public class Component_ConFilePath : SelreToComponent
    {
        public Component_ConFilePath() : base("Construct FilePath", "ConPath", "Construct a file path from folders, filename, and extension", "selreTo", "09 Files")
        {
        }

        public override GH_Exposure Exposure => GH_Exposure.secondary;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Folders", "Fo", "List of folder names to combine into a path", GH_ParamAccess.list);
            pManager.AddTextParameter("File Name", "Fn", "File name without extension", GH_ParamAccess.item);
            pManager.AddTextParameter("Extension", "Ex", "File extension (with or without leading dot)", GH_ParamAccess.item);
            // Only the extension input is optional, so the GetData call on it may fail and leave
            // extension null, which yields the bare file name.
            pManager[2].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.Register_StringParam("FilePath", "F", "Constructed file path", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var folders = new List<string>();
            string fileName = null;
            string extension = null;

            // Both the folder list and the file name are required; when either is missing the
            // component stops and sets no output.
            if (!DA.GetDataList(0, folders)) return;
            if (!DA.GetData(1, ref fileName)) return;
            DA.GetData(2, ref extension);

            // Combine folders into full directory path
            string directoryPath = "";
            if (folders.Count > 0)
            {
                // The path is seeded with the first folder and each later folder is appended.
                // Path.Combine drops everything before a later segment that is itself rooted.
                directoryPath = folders[0];
                for (int i = 1; i < folders.Count; i++)
                {
                    directoryPath = Path.Combine(directoryPath, folders[i]);
                }
            }

            // Build the filename with extension
            string file = fileName;
            // A null or empty extension leaves the file name untouched. For example, "txt" and
            // ".txt" both turn file name "x" into "x.txt".
            if (!string.IsNullOrEmpty(extension))
            {
                if (!extension.StartsWith(".")) extension = "." + extension;
                file = fileName + extension;
            }

            // Combine directory path with filename
            string fullPath = string.IsNullOrEmpty(directoryPath)
                ? file
                : Path.Combine(directoryPath, file);

            // With no folders the output is the file name alone. Folders "a" and "b" with "x.txt"
            // give "a\b\x.txt" on Windows.
            DA.SetData(0, fullPath);
        }

        protected override Bitmap Icon => Resources.ef_Construct_File_Path;
        public override Guid ComponentGuid => new Guid("B7F3E2A1-6C84-4D9E-A3B7-2E9F4C8D1A56");
    }
}
