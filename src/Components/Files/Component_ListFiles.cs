/*
 * Lists the full paths of files in one folder whose names match a wildcard mask, optionally
 * descending into every subfolder. SolveInstance checks that the folder exists, then enumerates
 * and filters the files in one query and outputs the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Grasshopper.Kernel;
using Rhino.Geometry;
using System.Windows.Forms;
using System.IO;
using System.Data;

using GH_IO.Serialization;

namespace SelreTo.Components.Files
{
    public class Component_ListFiles : Types.Components.SelreToComponent
    {
        public Component_ListFiles() : base("List Files", "Files", "List all files within a directory, matching a search mask", "selreTo", "09 Files")
        {
            // Toggle 0, on by default, picks AllDirectories over TopDirectoryOnly in the search
            // below.
            AddToggleState("recursive", "Include Subfolders", "One Layer", "Subfolders", "When checked, will return files within subdirectory as well", true);
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Folder", "F", "Folder to search", GH_ParamAccess.item);
            // The mask defaults to "*", so leaving it unconnected passes "*" to both filters.
            pManager.AddTextParameter("Search Mask", "S", "Search mask for results. Supports wildcard patterns.", GH_ParamAccess.item, "*");
            Params.Input[1].Optional = true;
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.Register_StringParam("Files", "F", "Full file paths", GH_ParamAccess.list);

        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string folder = "";
            if (!DA.GetData(0, ref folder)) return;
            string searchMask = "";
            if (!DA.GetData(1, ref searchMask)) return;




            // A missing folder gives a warning and no list, rather than letting the enumeration
            // throw.
            if (!Directory.Exists(folder))
            {
                this.AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"Directory '{folder}' does not exist");
                return;
            }

            var fileOutputs = new List<string>();
            // The mask filters twice. EnumerateFiles matches it against file names, and
            // IsTextMatch then matches it again against each file name. With the Include
            // Subfolders toggle (toggle 0) on, the whole tree is searched.
            fileOutputs = Directory.EnumerateFiles(folder, searchMask, booleanToggles[0].State? SearchOption.AllDirectories:SearchOption.TopDirectoryOnly).Where(fp=>Utilities.Attributes.IsTextMatch(Path.GetFileName(fp), searchMask, false)).ToList();
            // The list is output in enumeration order, unsorted.
            DA.SetDataList(0, fileOutputs);

        }
        protected override System.Drawing.Bitmap Icon => Properties.Resources.ef_List_Files;
        public override Guid ComponentGuid => new Guid("C2716C5F-5797-4673-9435-1688EFBBAE61");


    }
}
