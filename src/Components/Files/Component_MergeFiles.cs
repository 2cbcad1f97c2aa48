/*
 * Merges the Rhino files listed in each Source Files branch into one new file named by the
 * matching Destination branch, when the Merge button is pressed. BeforeSolveInstance checks the
 * whole Destination tree first. SolveInstance then reads the paths, the duplicate-name handling
 * texts and an optional version, refuses an existing destination unless Overwrite is on, and hands
 * the work to Utilities.Files.MergeFiles. Toggle 0 is Overwrite and toggle 1 is Network Save, both
 * read by index.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Grasshopper.Kernel;
using Rhino.Geometry;
using GH_IO.Serialization;
using Rhino.FileIO;
using SelreTo.Types.ObjectHandlers;
using Rhino.DocObjects;
using SelreTo.Types;
using SelreTo.Types.Components;
using SelreTo.Utilities;
using SelreTo.Interaction;
namespace SelreTo.Components.Files
{
    public class Component_MergeFiles : SelreToComponentWithVersionInput
    {
        public Component_MergeFiles() : base("Merge Rhino Files", "MergeF", "Merge Rhino files into a single, with various settings.", "selreTo", "09 Files")
        {
            AddToggleState("Overwrite", "Overwrite Files", "", "Overwrite", "When checked, component will automatically overwrite the specified file.", false);
            AddToggleState("networkMode", "Network Save", "", "Network Save", "This option is best if you are saving to a network location. It will first save the file to a local directory, then copy it to the final destination. This is significantly faster than saving over the network directly.", true);


        }

        protected override void BeforeSolveInstance()
        {
            base.BeforeSolveInstance();
            // VolatileData is the whole Destination tree gathered for this run, so the check
            // covers every branch before any branch is solved.
            var destinationTree = Params.Input[1].VolatileData;

            // A branch with zero or several paths throws before SolveInstance runs for any branch.
            if (destinationTree.Paths.Any(path => destinationTree.get_Branch(path).Count != 1))
                throw new ArgumentException("Each branch of the Destination input must have exactly one filepath.");

        }

        public override void CreateAttributes()
        {
            m_attributes = new ComponentButton(this, "Merge");
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Source Files", "S", "Paths for files to merge together. The list within each branch will be merged.", GH_ParamAccess.list);
            pManager.AddTextParameter("Destination ", "D", "File path to save the file out to. Only one filepath per branch.", GH_ParamAccess.list);
            pManager.AddTextParameter("Block Name Handling", "[]BN", "Choose how to handle duplicate Block Names. Attach ValueList for options.", GH_ParamAccess.item);
            pManager.AddTextParameter("DimStyle Name Handling", "[]DS", "Choose how to handle duplicate DimStyles. Attach ValueList for options.", GH_ParamAccess.item);

            Params.Input[2].Optional = true;
            Params.Input[3].Optional = true;

           RegisterAutoFills();

            base.RegisterInputParams(pManager);


        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.Register_StringParam("Output Messages", "O", "Output Messages", GH_ParamAccess.item);

        }
        /// <summary>
        /// Both name-handling inputs get the same BakeSettingOptions list type.
        /// </summary>
        internal override void RegisterAutoFills()
        {
            AutoFillValueList.RegisterParam(Params.Input[2], AutoFillValueList.ValueListType.BakeSettingOptions);
            AutoFillValueList.RegisterParam(Params.Input[3], AutoFillValueList.ValueListType.BakeSettingOptions);
        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {


            // Without an active Merge button the solve returns before reading inputs.
            if (!IsButtonActive) return;
            var sourceFilePaths = new List<string>();
            if (!DA.GetDataList(0, sourceFilePaths)) return;
            var destFilePaths = new List<string>();
            if (!DA.GetDataList(1, destFilePaths)) return;
            int smartFileVersion = 0;
            if (Params.Input.Count > InputLocation)
                DA.GetData("Version", ref smartFileVersion);


            // Only the first path of the branch is used, and BeforeSolveInstance has already made
            // sure there is exactly one.
            var filePath = destFilePaths[0];
            if (System.IO.File.Exists(filePath))
            {
                if (!booleanToggles[0].State)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"File '{filePath}' already exists. Change the file name or set component to Overwrite.");

                    return;
                }
            }
            var bakeOptions = new BakeSettings(BakeSettingPresets.Safest);
            string blockResolve = "";
            // The text must be a member name of ResolveDuplicateNameMethod, matched
            // case-sensitively by Enum.Parse. When the input is empty the Safest preset's choice
            // stays.
            if (DA.GetData(2, ref blockResolve)) { bakeOptions.DuplicateBlockNameMethod = (ResolveDuplicateNameMethod)Enum.Parse(typeof(ResolveDuplicateNameMethod), blockResolve); }
            string dimstResolve = "";
            if (DA.GetData(3, ref dimstResolve)) { bakeOptions.DuplicateDimStyle = (ResolveDuplicateNameMethod)Enum.Parse(typeof(ResolveDuplicateNameMethod), dimstResolve); }

            // Exceptions from the merge become warnings and leave fileWasSaved false, so the
            // output then names the branch path that failed.
            bool fileWasSaved = false;
            try
            {
                // The Network Save toggle and the version are passed on unchanged. A version of 0
                // means no Version input was read.
                fileWasSaved = Utilities.Files.MergeFiles(sourceFilePaths, filePath, bakeOptions, booleanToggles[1].State, smartFileVersion);

            }
            catch (Exception ex)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, ex.Message);

            }
            DA.SetData(0, fileWasSaved ? "File saved successfully." : "Something went wrong with branch:" + DA.ParameterTargetPath(0).ToString(true));

        }
        protected override System.Drawing.Bitmap Icon => Properties.Resources.ef_Merge_3dm;
        public override Guid ComponentGuid => new Guid("EEDCFE4D-5C87-4750-9C48-ECC0F18406BA");


    }
}
