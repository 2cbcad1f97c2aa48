/*
 * Bakes geometry with selreTo attributes into a separate Rhino file rather than the open document.
 * BeforeSolveInstance checks the input tree shapes and keeps the preset in step with the Bake
 * Settings wire, setting a flag that SolveInstance checks first. SolveInstance gathers the inputs
 * and resolves the bake settings from the stored preset or from the wired settings. Only when the
 * button is active or the Bake toggle is true does it bake into a headless document and write the
 * file, either directly or by way of a temp file.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;

using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.FileIO;

using SelreTo.Interaction;
using SelreTo.Types;
using SelreTo.Types.Components;
using SelreTo.Types.ObjectHandlers;
using SelreTo.Utilities;

namespace SelreTo.Components.Bake
{
    public class Component_BakeToFile : SelreToComponentWithVersionInput
    {
        /// <summary>
        /// This is set in BeforeSolveInstance from the tree checks; when it is false, every
        /// SolveInstance call returns before it reads any input.
        /// </summary>
        private bool _inputsAreProper;

        private bool hasBakeName
        {
            get { return Params.Input[2].VolatileDataCount > 0; }
        }

        /// <summary>
        /// A new instance replaces this at the start of every SolveInstance call.
        /// </summary>
        private BakeUtility bakeUtility;

        public Component_BakeToFile() : base("Bake Objects To File", "BakeToFile", "Bake objects to an external Rhino File with Rhino attributes and user attributes",
            "selreTo", "06 Bake")
        {
            // This is on by default, and SolveInstance reads it as booleanToggles[0] to choose the
            // temp-file save route.
            AddToggleState("networkMode", "Network Save", "", "Network Save", "This option is best if you are saving to a network location. It will first save the file to a local directory, then copy it to the final destination. This is significantly faster than saving over the network directly.", true);
            // defaults
            Preset = BakeSettingPresets.Moderate.ToString();
            // The stored mode strings are compared as exact texts ("Add To File", "Overwrite",
            // "Overwrite BN") by the menu and by SolveInstance.
            SetValue("overwriteMode", "Add To File");
        }

        public override void CreateAttributes()
        {
            // This replaces the default attributes with a button, and IsButtonActive, read in
            // SolveInstance, is one of the two ways to start a bake.
            m_attributes = new ComponentButton(this, "Bake");
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("FilePath", "F", "Filepath for Rhino file for baking geometry", GH_ParamAccess.item);

            pManager.AddGeometryParameter("Geometry", "G", "Geometry to bake", GH_ParamAccess.list);

            pManager.AddGenericParameter("Attributes", "A", "Attributes to assign to baked geometry", GH_ParamAccess.list);

            pManager.AddTextParameter("BakeName", "N", "If specified, all objects that were previously baked with the same Bake Name will be deleted! Only supports single item input. Do not assign different Bake Names to different branches. Use Key/Value pair to assign different attributes to each branch.", GH_ParamAccess.item);
            
            pManager.AddGenericParameter("Bake Settings", "S",
                "Provide bake settings here for more control over bake behavior. This will override any presets selected on the component.", GH_ParamAccess.item);

            pManager.AddBooleanParameter("Bake", "B", "Optional toggle input to trigger baking.", GH_ParamAccess.item, false);
            
            // FilePath and Geometry stay required, while the optional inputs are read with
            // fallbacks in SolveInstance.
            pManager[2].Optional = true;
            pManager[3].Optional = true;
            pManager[4].Optional = true;
            pManager[5].Optional = true;
            // The base call comes after the six inputs, so its Version input is added after them;
            // SolveInstance checks the input count before it reads Version.
            base.RegisterInputParams(pManager);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.Register_GenericParam("Guids", "G", "Guids of Baked Geometry", GH_ParamAccess.list);
        }
        
        /// <summary>
        /// The getter gives Moderate when no preset is stored.
        /// </summary>
        protected string Preset
        {
            get => GetValue("preset", BakeSettingPresets.Moderate.ToString());
            set => SetValue("preset", value);
        }

        public override void AppendAdditionalMenuItems(ToolStripDropDown menu)
        {
            base.AppendAdditionalMenuItems(menu);
            Menu_AppendSeparator(menu);

            // The preset items are greyed out while the preset is "Custom", that is while a Bake
            // Settings wire is connected; the checked item is the one whose name equals the stored
            // preset.
            Menu_AppendItem(menu, BakeSettingPresets.Safest.ToString(), PresetClickedSafest, !Preset.Equals("Custom"),
                    Preset.Equals(BakeSettingPresets.Safest.ToString()))
                .ToolTipText = "Turn off all automatic features, and throw errors on any name conflicts.";

            Menu_AppendItem(menu, BakeSettingPresets.Moderate.ToString(), PresetClickedModerate, !Preset.Equals("Custom"),
                    Preset.Equals(BakeSettingPresets.Moderate.ToString()))
                .ToolTipText = "Try to automatically push blocks and manifest Ghost geometry, but throw errors on any name conflicts.";

            Menu_AppendItem(menu, BakeSettingPresets.Bulldoze.ToString(), PresetClickedBulldoze, !Preset.Equals("Custom"),
                    Preset.Equals(BakeSettingPresets.Bulldoze.ToString()))
                .ToolTipText = "Automatically push all blocks and manifest all Ghost geometry. Block Definitions or DimStyles with the same name are overwritten. Be careful!";
            
            Menu_AppendSeparator(menu);
            
            // The three mode items are always enabled, and each is checked by comparing the stored
            // mode with its exact text.
            Menu_AppendItem(menu, "Add to File", ModeClickedAdd, true,
                    GetValue("overwriteMode", "Add To File").Equals("Add To File"))
                .ToolTipText = "If the file already exists and this option is set, objects are added to the file. Be sure to check your bake settings.";
            
            Menu_AppendItem(menu, "Overwrite File", ModeClickedOverwrite, true,
                    GetValue("overwriteMode", "Add To File").Equals("Overwrite"))
                .ToolTipText = "If the file already exists and this option is set, the file will be saved over.";
            
            Menu_AppendItem(menu, "Overwrite BakeName", ModeClickedOverwriteBN, true,
                    GetValue("overwriteMode", "Add To File").Equals("Overwrite BN"))
                .ToolTipText = "If the file already exists and this option is set, objects with the specified Bake Name will be replaced with the new objects.";

            SetMessage();
        }

        /// <summary>
        /// Each handler stores its value, refreshes the message and expires the solution, so the
        /// new setting takes effect at once.
        /// </summary>
        protected void PresetClickedSafest(object sender, EventArgs e)
        {
            SetValue("preset", BakeSettingPresets.Safest.ToString());
            SetMessage();
            ExpireSolution(true);
        }

        protected void PresetClickedModerate(object sender, EventArgs e)
        {
            SetValue("preset", BakeSettingPresets.Moderate.ToString());
            SetMessage();
            ExpireSolution(true);
        }
        protected void PresetClickedBulldoze(object sender, EventArgs e)
        {
            SetValue("preset", BakeSettingPresets.Bulldoze.ToString());
            SetMessage();
            ExpireSolution(true);
        }

        protected void ModeClickedAdd(object sender, EventArgs e)
        {
            SetValue("overwriteMode", "Add To File");
            SetMessage();
            ExpireSolution(true);
        }
        protected void ModeClickedOverwrite(object sender, EventArgs e)
        {
            SetValue("overwriteMode", "Overwrite");
            SetMessage();
            ExpireSolution(true);
        }
        protected void ModeClickedOverwriteBN(object sender, EventArgs e)
        {
            SetValue("overwriteMode", "Overwrite BN");
            SetMessage();
            ExpireSolution(true);
        }

        /// <summary>
        /// This shows the preset and the overwrite mode on two lines under the component, for
        /// example "Moderate" and then " + Add To File".
        /// </summary>
        protected void SetMessage()
        {
            Message = $"{GetValue("preset", BakeSettingPresets.Safest.ToString())}\n" +
                      $" + {GetValue("overwriteMode", "Add To File")}";
        }

        /// <summary>
        /// This runs before the per-iteration solves, so its checks cover whole input trees rather
        /// than single branches.
        /// </summary>
        protected override void BeforeSolveInstance()
        {
            try
            {
                _inputsAreProper = true;

                SetMessage();

                // some quick input verification to provide feedback to the user
                // all the string inputs should have items in them. With same counts / structures
                IGH_Structure fileNameTree = Params.Input[0].VolatileData;
                // Each branch of the file path tree must hold exactly one path, because each
                // branch stands for one file.
                foreach (var path in fileNameTree.Paths)
                {
                    if (fileNameTree.get_Branch(path).Count != 1)
                    {
                        _inputsAreProper = false;
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Only one filepath per branch.");
                    }
                }

                int pathCount = Params.Input[0].VolatileData.PathCount;
                // This checks Geometry and Attributes: a tree with more than one branch must have
                // as many branches as the file path tree, while a single-branch tree passes for
                // any count.
                for (int i = 1; i < 3; i++)
                {
                    if (Params.Input[i].VolatileData.PathCount != pathCount && Params.Input[i].VolatileData.PathCount > 1)
                    {
                        _inputsAreProper &= false;
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, 
                            "Input trees are incorrect. Each branch should correspond to one file.");
                    }
                }

                // The paths and item counts must match Geometry only when attributes are given.
                if (Params.Input[2].VolatileDataCount > 0 &&
                    !Utilities.Trees.DoParamTreesMatchPathsAndCounts(Params.Input[1], Params.Input[2]))
                {
                    _inputsAreProper = false;
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, 
                        "The Geometry and Attributes trees must have the same structure.");
                }

                // Any wire into Bake Settings switches the stored preset to "Custom"; once no wire
                // is left, the default preset is back and the menu can pick another.
                if (Params.Input[4].SourceCount > 0)
                {
                    SetValue("preset", "Custom");
                    SetMessage();
                }
                else if (Preset.Equals("Custom"))
                {
                    Preset = BakeSettingPresets.Moderate.ToString();
                    SetMessage();
                }
            }
            catch (Exception e)
            {
                // An exception here becomes an error message, and _inputsAreProper keeps whatever
                // value it had reached.
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, e.Message);
            }
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            try
            {
                bakeUtility = new BakeUtility();
                // If BeforeSolveInstance cleared the flag, every iteration ends here with no
                // output.
                if (!_inputsAreProper) return;

                string filepath = "";
                if (!DA.GetData(0, ref filepath)) return;
                // The path is checked on every solve, even when no bake is asked for, so a path
                // that cannot be used is reported early.
                if (!Utilities.Files.FilePathIsWriteable(filepath))
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, 
                        $"Filepath '{filepath}' is either locked, not a valid Rhino filepath, or inaccessible.");
                    return;
                }

                List<IGH_GeometricGoo> ghGoo = new List<IGH_GeometricGoo>();
                // An empty Geometry list stops the solve; Attributes may be empty, which gives an
                // empty efAttributes list.
                if (!DA.GetDataList(1, ghGoo)) return;

                List<IGH_Goo> attributes = new List<IGH_Goo>();
                DA.GetDataList(2, attributes);
                // Cast throws for anything that is not SelreToData; the outer catch turns that
                // into an error message.
                List<SelreToData> efAttributes = attributes.Cast<SelreToData>().ToList();

                string bakeName = string.Empty;
                // This stays an empty string when no Bake Name is given.
                DA.GetData(3, ref bakeName);

                bool shouldBake = false;
                DA.GetData(5, ref shouldBake);
                
                int version = 0;
                // Version is read by name only if that input exists; otherwise it stays 0, which
                // leaves the write options' file version unchanged.
                if(Params.Input.Count > InputLocation)
                    DA.GetData("Version", ref version);

                var bakeSettings = new BakeSettings(BakeSettingPresets.Safest);
                var presetValue = GetValue("preset", BakeSettingPresets.Moderate.ToString());
                // If the stored value does not parse, as with "Custom", TryParse sets result to
                // the enum's default value, and that value becomes the preset.
                Enum.TryParse(presetValue, out BakeSettingPresets result);
                bakeSettings = new BakeSettings(result);

                IGH_Goo bakeSettingsFromInput = null;
                DA.GetData(4, ref bakeSettingsFromInput);

                // Wired settings replace the preset-based settings completely.
                if (bakeSettingsFromInput != null)
                {
                    switch (bakeSettingsFromInput)
                    {
                        case SelreToBakeSettingsGoo ghBakeSettings:
                            // A copy, as AutoPush is set on it below.
                            bakeSettings = ((SelreToBakeSettingsGoo)ghBakeSettings.Duplicate()).Value;
                            break;

                        default:
                            // This is thrown to the outer catch, which reports it as an error.
                            throw new ArgumentException("BakeSettings input is invalid.");
                    }
                }

                List<SelreToGhost> bakedObjects = new List<SelreToGhost>();
                // A button click or a true Bake input starts writing; otherwise only an empty list
                // is output.
                if (IsButtonActive || shouldBake)
                {
                    try
                    {
                        if (!Utilities.Files.FilePathIsValidToWriteRhinoFile(filepath, true))
                        {
                            throw new System.Exception("File path is not valid, or folder could not be created / accessed");
                        }
                        
                        // Only "Overwrite" starts from an empty headless document. For the other
                        // modes the existing file path is passed as the template, so the file's
                        // contents are the starting point for objects to be added or replaced.
                        RhinoDoc doc = RhinoDoc.CreateHeadless(GetValue("overwriteMode", "add").Equals("Overwrite") ? null : filepath);

                        // Units are copied from the open document when there is one, so baked
                        // coordinates keep the same scale.
                        if (Rhino.RhinoDoc.ActiveDoc != null)
                        {
                            doc.ModelUnitSystem = Rhino.RhinoDoc.ActiveDoc.ModelUnitSystem;
                            doc.PageUnitSystem = Rhino.RhinoDoc.ActiveDoc.PageUnitSystem;
                        }

                        // Every goo is checked before any of them is baked.
                        foreach (var geometricGoo in ghGoo)
                            SelreTo.Utilities.Bake.CheckGeometricGooIsValid(geometricGoo);

                        // set the overwrite mode
                        bool deleteBNBeforeBake = GetValue("overwriteMode", "add").Equals("Overwrite BN");

                        // enforce automatic push for bake to file
                        bakeSettings.AutoPush = true;

                        // The Guids of the baked objects are wrapped as SelreToGhost items tied to
                        // the headless document, and these become the output list.
                        bakedObjects = bakeUtility.Bake(doc, ghGoo, efAttributes, bakeName, bakeSettings,
                            deleteBNBeforeBake, OnPingDocument())
                            .Select(objId => new SelreToGhost(objId, doc))
                        .ToList();

                        // When this is true, the file is first written to the local temp folder
                        // under the same file name, then copied over the target.
                        var saveFileFirst = booleanToggles[0].State;

                        var success = false;
                        Rhino.FileIO.FileWriteOptions options = new FileWriteOptions();
                        // A version of 0 or less leaves the write options' file version as it is.
                        if (version > 0)
                        {
                            options.FileVersion = version;
                        }
                        if (saveFileFirst)
                        {
                            var tempPath = Path.GetTempPath();
                            var tempFileName = Path.GetFileName(filepath);
                            tempPath = Path.Combine(tempPath, tempFileName);
                            success = doc.Write3dmFile(tempPath, options);
                            // The copy overwrites an existing target, and the temp file is then
                            // deleted.
                            File.Copy(tempPath, filepath, true);
                            File.Delete(tempPath);
                            // Success needs both the temp write to succeed and the target file to
                            // exist after the copy.
                            success &= File.Exists(filepath);
                        }
                        else
                        {
                            success = doc.Write3dmFile(filepath, options);
                        }

                        // A failed write is raised to the inner catch below.
                        if (!success)
                            throw new Exception("Something went wrong. File not saved.");

                        doc.Dispose();
                    }
                    catch (Exception e)
                    {
                        // Bake and save errors are shown as warnings, and the output still gets
                        // bakedObjects, which is empty if the failure came before Bake returned.
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, e.Message);
                    }
                }

                DA.SetDataList(0, bakedObjects);
            }
            catch (Exception e)
            {
                // Errors outside the bake block, such as a failed attribute Cast or invalid
                // settings, become error messages and no output is set.
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, e.Message);
            }
        }

        protected override Bitmap Icon => Properties.Resources.ef_Bake_Objects_to_File;
        public override Guid ComponentGuid => new Guid("EBDA1A19-721F-4C73-9F7D-FDFE2F60A11D");
    }
}
