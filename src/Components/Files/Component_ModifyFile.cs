/*
 * Adds objects to and deletes objects from an existing .3dm file, and runs only while its button
 * is pressed. A single FileModifier is created in BeforeSolveInstance, shared by every branch
 * solved in that run, and disposed in AfterSolveInstance. Its lifetime therefore covers exactly
 * one solution, and each branch sets its own bake settings on it before calling ModifyFile.
 * Duplicate block-name and dim-style handling come from optional text inputs that are auto-filled
 * with value lists and parsed into ResolveDuplicateNameMethod values. The only toggle selects
 * network saving and is on by default.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.IO;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Attributes;

using Rhino;
using Rhino.Geometry;
using Rhino.FileIO;
using Rhino.DocObjects;

using SelreTo.Utilities;
using SelreTo.Types.Blocks;
using SelreTo.Types;
using SelreTo.Types.ObjectHandlers;
using SelreTo.Interaction;

using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace SelreTo.Components.Files
{
    using Components = SelreTo.Types.Components;

    public class Component_ModifyFile : Components.SelreToComponent
    {
        /// <summary>
        /// Exists only between BeforeSolveInstance and AfterSolveInstance, and is reused for every
        /// branch in between.
        /// </summary>
        private FileModifier _fileModifier;

        public Component_ModifyFile()
          : base("Modify Rhino File", "Modify3dm",
            "Add or remove objects from an external Rhino file.",
            "selreTo", "09 Files")
        {
            // The only toggle, so it is booleanToggles[0], which is passed to ModifyFile as the
            // network-mode flag. Unlike the export component, it starts as true.
            AddToggleState(
                componentAttributeName: "networkMode",
                menuText: "Network Save",
                falseStateMessage: "",
                trueStateMessage: "Network Save",
                tooltip: "This option is best if you are saving to a network location. It will first save the file to a local directory, then copy it to the final destination. This is significantly faster than saving over the network directly.",
                defaultState: true);
        }

        public override void CreateAttributes()
        {
            m_attributes = new Components.ComponentButton(this, "Activate");
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager) {
            pManager.AddTextParameter("File to Modify", "F", "Path for file to modify.", GH_ParamAccess.item);
            pManager.AddGenericParameter("Objects to Add", "A", "Objects to add to the file. These should be either Reference Geometry, Ghost Geometry, or a Guid", GH_ParamAccess.list);
            pManager.AddGenericParameter("Objects to Delete", "D", "Objects to delete from the file. These should be Ghost Geometry (from the same model), or a Guid", GH_ParamAccess.list);

            pManager.AddTextParameter(
                "Block Name Handling", "[]BN",
                "Choose how to handle duplicate Block Names. Attach ValueList for options.",
                GH_ParamAccess.item);

            pManager.AddTextParameter(
                "DimStyle Name Handling", "[]DS",
                "Choose how to handle duplicate DimStyles. Attach ValueList for options.",
                GH_ParamAccess.item);

            // Everything except the file path is optional, so a branch can add only, delete only,
            // or rely on the preset bake settings.
            pManager[1].Optional = true;
            pManager[2].Optional = true;
            pManager[3].Optional = true;
            pManager[4].Optional = true;

            // Binds value lists to inputs 3 and 4, so it must run after those inputs are added
            // above.
            RegisterAutoFills();
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.Register_StringParam("Output Messages", "O", "Output Messages");
        }

        internal override void RegisterAutoFills()
        {
            // Both inputs list the bake-setting options, and the text of each option is later
            // parsed with Enum.Parse.
            AutoFillValueList.RegisterParam(Params.Input[3], AutoFillValueList.ValueListType.BakeSettingOptions);
            AutoFillValueList.RegisterParam(Params.Input[4], AutoFillValueList.ValueListType.BakeSettingOptions);
        }

        protected override void BeforeSolveInstance()
        {
            base.BeforeSolveInstance();

            // A placeholder setting only. Each branch replaces it before ModifyFile is called.
            _fileModifier = new FileModifier(new BakeSettings());
        }
        protected override void AfterSolveInstance()
        {
            base.AfterSolveInstance();

            // Frees the modifier after every solution. The next solution's BeforeSolveInstance
            // creates a fresh one.
            _fileModifier.Dispose();
        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Without a button press the component does nothing, so connected inputs alone never
            // change a file.
            if (!IsButtonActive) return;

            string filePath = null;
            if (!DA.GetData(0, ref filePath)) return;

            var objectsToAdd = new List<IGH_Goo>();
            // Either list may be empty: a branch can only add or only delete.
            DA.GetDataList(1, objectsToAdd);

            var ObjectsToDelete = new List<IGH_Goo>();
            // Return values are ignored, so a missing input leaves its list empty rather than
            // stopping the solve.
            DA.GetDataList(2, ObjectsToDelete);


            // A missing target file is reported as an error, and no status line is set for this
            // branch.
            if (!File.Exists(filePath))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"File '{filePath}' does not exist.");
                return;
            }

            // Starts from the Safest preset, and each duplicate-name rule is overridden only when
            // its input is supplied.
            var bakeSettings = new BakeSettings(BakeSettingPresets.Safest);
            //Evaluate settings for how to handle duplicate names
            string BlockNameHandling = "";
            if (DA.GetData(3, ref BlockNameHandling))
            {
                // The text must name a ResolveDuplicateNameMethod member such as UseExisting;
                // Enum.Parse here matches case-sensitively. The parse runs outside the try block
                // below.
                bakeSettings.DuplicateBlockNameMethod = (ResolveDuplicateNameMethod)Enum.Parse(typeof(ResolveDuplicateNameMethod), BlockNameHandling);
            }

            string DimStyleHandling = "";
            if (DA.GetData(4, ref DimStyleHandling))
            {
                bakeSettings.DuplicateDimStyle = (ResolveDuplicateNameMethod)Enum.Parse(typeof(ResolveDuplicateNameMethod), DimStyleHandling);
            }

            var fileWasSaved = false;
            try
            {
                // Because the modifier is shared across branches, this branch's settings must be
                // assigned before ModifyFile runs.
                _fileModifier.BakeSettings = bakeSettings;
                fileWasSaved = _fileModifier.ModifyFile(filePath, objectsToAdd, ObjectsToDelete, booleanToggles[0].State);
            }
            catch (Exception e) { AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"{e.Message}"); }

            // On failure, the message includes the data-tree path of the file input, so the
            // failing branch can be identified.
            DA.SetData(0, fileWasSaved ? $"File saved successfully." : $"Something went wrong with branch:{DA.ParameterTargetPath(0).ToString(true)}");
        }

        protected override System.Drawing.Bitmap Icon { get => Properties.Resources.ef_Modify_3dm; }
        public override Guid ComponentGuid { get => new Guid("4ACA5B18-6228-4883-86AD-F2E0C95D3E01"); }


    }
}
