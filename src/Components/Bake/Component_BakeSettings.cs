/*
 * Builds the settings object that the Bake component's S input takes. A preset chosen in the
 * context menu and stored in lowercase under the "preset" key gives the starting values. Each
 * optional input that holds data then overrides exactly one field. Empty inputs keep the preset
 * value, because DA.GetData returns false and the assignment is skipped. The three name-handling
 * inputs take text naming a ResolveDuplicateNameMethod member and get value lists auto-filled with
 * the BakeSettingOptions type.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using SelreTo.Properties;
using SelreTo.Types;
using SelreTo.Types.Components;
using Grasshopper.Kernel;

namespace SelreTo.Components.Bake
{
    public class Component_BakeSettings : SelreToComponent
    {
        public override GH_Exposure Exposure => GH_Exposure.secondary;

        public Component_BakeSettings() : base("Bake Settings", "BkSettings", "Select Preset Bake Settings, with options to override for custom settings.", "selreTo", "06 Bake")
        {
            Message = "Safest";
        }

        public override void AppendAdditionalMenuItems(ToolStripDropDown menu)
        {

            base.AppendAdditionalMenuItems(menu);
            // Values stored here are lowercase, unlike the capitalised ones Component_Bake keeps
            // under its own "preset" key. Each check mark therefore compares against lowercase
            // spellings, and an unset key counts as safest.
            var safest = Menu_AppendItem(menu, "Safest", PresentClickedSafest, enabled: true, GetValue("preset", "safest").Equals("safest"));
            safest.ToolTipText =
                "Turn off all automatic features, and throw errors on any name conflicts.";

            var moderate = Menu_AppendItem(menu, "Moderate", PresentClickedModerate, enabled: true, GetValue("preset", "safest").Equals("moderate"));
            moderate.ToolTipText =
                "Try to automatically push blocks and manifest Ghost geometry, but throw errors on any name conflicts.";

            var bulldoze = Menu_AppendItem(menu, "Bulldoze", PresentClickedBulldoze, enabled: true, GetValue("preset", "safest").Equals("bulldoze"));
            bulldoze.ToolTipText =
                "Automatically push all blocks and manifest all Ghost geometry. Block Definitions or DimStyles with the same name are overwritten. Be careful!";
        }

        /// <summary>
        /// Stores the lowercase preset, shows its capitalised name as the message and expires the
        /// solution to rebuild the output. The other two handlers follow the same pattern.
        /// </summary>
        protected void PresentClickedSafest(object sender, EventArgs e)
        {
            SetValue("preset", "safest");
            Message = "Safest";
            ExpireSolution(true);
        }

        protected void PresentClickedModerate(object sender, EventArgs e)
        {
            SetValue("preset", "moderate");
            Message = "Moderate";
            ExpireSolution(true);
        }

        protected void PresentClickedBulldoze(object sender, EventArgs e)
        {
            SetValue("preset", "bulldoze");
            Message = "Bulldoze";
            ExpireSolution(true);
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddBooleanParameter("Auto-Push Block Definition", "AP", "Set to True to automatically push any definitions that are not in the document.", GH_ParamAccess.item);
            pManager.AddBooleanParameter("Auto-Manifest Ghost Geometry", "AM", "Set to True to automatically re-read the geometry for Ghost Geometry. Note that this could slow things down if the sources files are large..", GH_ParamAccess.item);
            pManager.AddTextParameter("Block Names Handling", "[]BN", "Choose how to handle duplicate Block Names. Attach ValueList for options.", GH_ParamAccess.item);
            pManager.AddTextParameter("DimStyle Name Handling", "[]DS", "Choose how to handle duplicate DimStyles. Attach ValueList for options.", GH_ParamAccess.item);
            pManager.AddTextParameter("Material Name Handling", "[]MN", "Choose how to handle duplicate Material Names. Attach ValueList for options.", GH_ParamAccess.item);

            pManager[0].Optional = true;
            pManager[1].Optional = true;
            pManager[2].Optional = true;
            pManager[3].Optional = true;
            pManager[4].Optional = true;

            // Called after all five inputs are added, because it looks up Params.Input[2] to [4]
            // by index.
            RegisterAutoFills();
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.Register_GenericParam("Bake Settings", "BS", "Bake Settings", GH_ParamAccess.item);
        }

        internal override void RegisterAutoFills()
        {
            // Inputs 2, 3 and 4 are the block, DimStyle and material name-handling texts. The two
            // boolean inputs get no value list.
            Interaction.AutoFillValueList.RegisterParam(Params.Input[2], Interaction.AutoFillValueList.ValueListType.BakeSettingOptions);
            Interaction.AutoFillValueList.RegisterParam(Params.Input[3], Interaction.AutoFillValueList.ValueListType.BakeSettingOptions);
            Interaction.AutoFillValueList.RegisterParam(Params.Input[4], Interaction.AutoFillValueList.ValueListType.BakeSettingOptions);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var preset = GetValue("preset", "safest");
            var bakeSettings = new BakeSettings(BakeSettingPresets.Safest);
            // Moderate is Safest with AutoManifest and AutoPush on. An unrecognised stored value
            // falls through and keeps Safest.
            switch (preset)
            {
                case "moderate":
                    bakeSettings = new BakeSettings(BakeSettingPresets.Safest) { AutoManifest = true, AutoPush = true };
                    break;
                case "bulldoze":
                    bakeSettings = new BakeSettings(BakeSettingPresets.Bulldoze);
                    break;
            }

            var autoPush = false;
            // Only an input that holds data overrides the preset. With AP empty, GetData returns
            // false and the preset's AutoPush value stays.
            if (DA.GetData(0, ref autoPush))
            {
                bakeSettings.AutoPush = autoPush;
            }

            var autoManifest = false;
            if (DA.GetData(1, ref autoManifest))
            {
                bakeSettings.AutoManifest = autoManifest;
            }

            var duplicateBlockHandling = "";
            if (DA.GetData(2, ref duplicateBlockHandling))
            {
                // Enum.Parse is case-sensitive here and throws ArgumentException for text that
                // names no ResolveDuplicateNameMethod member. Text typed by hand must match a
                // member name exactly.
                bakeSettings.DuplicateBlockNameMethod = (ResolveDuplicateNameMethod)Enum.Parse(typeof(ResolveDuplicateNameMethod), duplicateBlockHandling);
            }

            var dimStyleHandling = "";
            if (DA.GetData(3, ref dimStyleHandling))
            {
                bakeSettings.DuplicateDimStyle = (ResolveDuplicateNameMethod)Enum.Parse(typeof(ResolveDuplicateNameMethod), dimStyleHandling);
            }

            var materialHandling = "";
            if (DA.GetData(4, ref materialHandling))
            {
                bakeSettings.DuplicateMaterial = (ResolveDuplicateNameMethod)Enum.Parse(typeof(ResolveDuplicateNameMethod), materialHandling);
            }

            // SelreToBakeSettingsGoo is the only type the Bake component's S input accepts without
            // throwing.
            DA.SetData(0, new SelreToBakeSettingsGoo(bakeSettings));
        }

        protected override Bitmap Icon => Resources.ef_Bake_Settings;

        public override Guid ComponentGuid => new Guid("5CFE41EA-81FA-450F-A417-1A1CA2ECB8EB");
    }
}
