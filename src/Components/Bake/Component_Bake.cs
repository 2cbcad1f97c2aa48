/*
 * Bakes Grasshopper geometry into the active Rhino document with paired attribute data and outputs
 * ghost objects for what was baked. BeforeSolveInstance checks the input trees once per solution
 * and stores the result in _inputsAreProper, which SolveInstance reads before touching any input.
 * A preset chosen in the context menu and stored under the "preset" key sets the starting
 * settings, and a settings object on the S input replaces them. Baking runs only while the canvas
 * button is active or B is true, inside one Rhino undo record, and can group the baked objects
 * branch by branch.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using SelreTo.Components.Params;
using SelreTo.Interaction;
using SelreTo.Properties;
using SelreTo.Types;
using SelreTo.Types.Components;
using SelreTo.Types.ObjectHandlers;
using SelreTo.Utilities;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Newtonsoft.Json;
using Rhino;

namespace SelreTo.Components.Bake
{
    public class Component_Bake : SelreToComponent
    {
        /// <summary>
        /// Set in BeforeSolveInstance. When it is false, SolveInstance returns without reading
        /// inputs, so mismatched trees or several bake names produce no bake and no output.
        /// </summary>
        private bool _inputsAreProper;

        private BakeUtility bakeUtility;

        private bool hasBakeName
        {
            get
            {
                return Params.Input[2].VolatileDataCount > 0;
            }
        }

        public Component_Bake() : base("Bake Objects", "Bake", "Bake objects to Rhino with Rhino attributes and user attributes", "selreTo", "06 Bake")
        {
            Message = "Safest";

            // Off by default. SolveInstance reads booleanToggles[0] to decide whether the objects
            // baked from each input branch go into one Rhino group.
            AddToggleState("createGroups", "Group Objects in Same Branch", "", "Grouped", "When checked, objects on the same branch will be grouped",
         false);
        }

        public override void CreateAttributes()
        {
            m_attributes = new ComponentButton(this, "Bake");
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGeometryParameter("Geometry", "G", "Geometry to bake", GH_ParamAccess.tree);
            pManager.AddGenericParameter("Attributes", "A", "Attributes to assign to baked geometry", GH_ParamAccess.tree);
            pManager.AddTextParameter("BakeName", "N", "If specified, all objects that were previously baked with the same Bake Name will be deleted! Only supports single item input. Do not assign different Bake Names to different branches. Use Key/Value pair to assign different attributes to each branch.", GH_ParamAccess.item);
            pManager.AddGenericParameter("Bake Settings", "S", "Provide bake settings here for more control over bake behavior. This will override any presets selected on the component.", GH_ParamAccess.item);
            pManager.AddBooleanParameter("Bake", "B", "Optional toggle input to trigger baking.", GH_ParamAccess.item, false);
            pManager[1].Optional = true;
            pManager[2].Optional = true;
            pManager[3].Optional = true;
            pManager[4].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.Register_StringParam("Message", "S", "Status Message", GH_ParamAccess.list);
            pManager.Register_GenericParam("Ghosts", "G", "Ghost Objects of Baked Geometry", GH_ParamAccess.list);
        }

        public override void AppendAdditionalMenuItems(ToolStripDropDown menu)
        {
            base.AppendAdditionalMenuItems(menu);
            // Presets are stored with capitalised values, and each check mark compares against
            // that same spelling. An unset key counts as Safest.
            var safest = Menu_AppendItem(menu, "Safest", PresentClickedSafest, enabled: true, GetValue("preset", "Safest").Equals("Safest"));
            safest.ToolTipText =
                "Turn off all automatic features, and throw errors on any name conflicts.";

            var moderate = Menu_AppendItem(menu, "Moderate", PresentClickedModerate, enabled: true, GetValue("preset", "Safest").Equals("Moderate"));
            moderate.ToolTipText =
                "Try to automatically push blocks and manifest Ghost geometry, but throw errors on any name conflicts.";

            var bulldoze = Menu_AppendItem(menu, "Bulldoze", PresentClickedBulldoze, enabled: true, GetValue("preset", "Safest").Equals("Bulldoze"));
            bulldoze.ToolTipText =
                "Automatically push all blocks and manifest all Ghost geometry. Block Definitions or DimStyles with the same name are overwritten. Be careful!";
        }

        /// <summary>
        /// Stores the preset, shows it as the component message and expires the solution so the
        /// next run uses it. The other two handlers differ only in the value.
        /// </summary>
        protected void PresentClickedSafest(object sender, EventArgs e)
        {
            SetValue("preset", "Safest");
            Message = "Safest";
            ExpireSolution(true);
        }

        protected void PresentClickedModerate(object sender, EventArgs e)
        {
            SetValue("preset", "Moderate");
            Message = "Moderate";
            ExpireSolution(true);
        }

        protected void PresentClickedBulldoze(object sender, EventArgs e)
        {
            SetValue("preset", "Bulldoze");
            Message = "Bulldoze";
            ExpireSolution(true);
        }

        protected override void BeforeSolveInstance()
        {
            // With no attributes there is nothing to match, so the inputs count as proper.
            if (Params.Input[1].VolatileDataCount == 0)
            {
                _inputsAreProper = true;
            }
            else
            {
                // Paths and item counts must agree exactly, because SolveInstance flattens both
                // trees and pairs them only by position.
                _inputsAreProper = Utilities.Trees.DoParamTreesMatchPathsAndCounts(Params.Input[0], Params.Input[1]);
                if (!_inputsAreProper)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The Geometry and Attributes tree must match exactly.");
                }
            }

            if (Params.Input[2].VolatileDataCount > 1)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Specify only one BakeName. If you need more detail, use Attributes or multiple Bake components.");
                _inputsAreProper = false;
            }


            // A connected S input overrides any preset, so the message reads Custom. Otherwise it
            // shows the stored preset name.
            Message = Params.Input[3].VolatileDataCount > 0 ? "Custom" : GetValue("preset", "Safest");
            bakeUtility = new BakeUtility();
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            if (!_inputsAreProper)
            {
                return;
            }

            if (!DA.GetDataTree(0, out GH_Structure<IGH_GeometricGoo> geoInput))
            {
                return;
            }

            DA.GetDataTree(1, out GH_Structure<IGH_Goo> attInput);
            // Flatten changes a structure in place, so both trees are shallow-copied first and the
            // parameters' own data is left untouched. unflattenedGeo keeps the original branches
            // for grouping.
            attInput = attInput.ShallowDuplicate();
            geoInput = geoInput.ShallowDuplicate();
            var unflattenedGeo = geoInput.ShallowDuplicate();

            // After flattening, attribute i goes with geometry item i.
            attInput.Flatten();
            geoInput.Flatten();

            // The cast throws if any attribute item is not SelreToData.
            var attributes = attInput.Cast<SelreToData>().ToList();

            var bakeName = string.Empty;
            DA.GetData(2, ref bakeName);

            var forceBake = false;
            DA.GetData(4, ref forceBake);

            // Starts from Safest. The lowercase default passed to GetValue matches neither case,
            // so an unset preset, like any unrecognised value, keeps Safest. Moderate is Safest
            // with AutoPush and AutoManifest turned on.
            var bakeSettings = new BakeSettings(BakeSettingPresets.Safest);
            switch (GetValue("preset", "safest"))
            {
                case "Moderate":
                    bakeSettings.AutoPush = true;
                    bakeSettings.AutoManifest = true;
                    break;

                case "Bulldoze":
                    bakeSettings = new BakeSettings(BakeSettingPresets.Bulldoze);
                    break;
            }

            IGH_Goo bakeSettingsInput = null;
            DA.GetData(3, ref bakeSettingsInput);

            // A settings object replaces the preset result entirely rather than adjusting it. Any
            // other goo type throws before anything is baked.
            if (bakeSettingsInput != null)
            {
                if (bakeSettingsInput is SelreToBakeSettingsGoo selreToBakeSettingsGoo)
                {
                    bakeSettings = selreToBakeSettingsGoo.Value;
                }
                else
                {
                    throw new ArgumentException("BakeSettings input is invalid.");
                }
            }

            var ghosts = new List<SelreToGhost>();
            // Either the canvas button or a true B input starts the bake. Otherwise Ghosts is
            // output as an empty list.
            if (IsButtonActive | forceBake)
            {
                uint undoRecord = 0;
                try
                {
                    var doc = RhinoDoc.ActiveDoc;
                    // One undo record covers both the bake and the grouping, so a single undo in
                    // Rhino reverses both. undoRecord stays 0 if BeginUndoRecord is never reached,
                    // and then nothing is ended.
                    undoRecord = doc.BeginUndoRecord("selreTo Bake");
                    // Branches[0] is the only branch left after flattening and holds every
                    // geometry item in order. Each object that Bake returns is wrapped as a
                    // SelreToGhost.
                    ghosts = bakeUtility.Bake(doc, geoInput.Branches[0], attributes, bakeName, bakeSettings, true, OnPingDocument()).Select(g => new SelreToGhost(g, RhinoDoc.ActiveDoc)).ToList();

                    if (booleanToggles[0].State)
                    {
                        // counter steps through ghosts in flattened order while the loops walk the
                        // original branches. For example, branches of 2 and 3 items group ghosts
                        // 0–1 and 2–4. This expects one ghost per item; a shorter list throws out
                        // of range.
                        var counter = 0;
                        foreach (var branch in unflattenedGeo.Branches)
                        {
                            var groupGuids = new List<Guid>();
                            foreach (var item in branch)
                            {
                                groupGuids.Add(ghosts[counter].ReferenceID);
                                counter++;
                            }
                            doc.Groups.Add(groupGuids);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A failure in baking or grouping is reported as a warning. If Bake itself
                    // threw, ghosts is still the empty list.
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, ex.Message);
                }
                finally
                {
                    // Ended after a failure too, so no undo record is left open.
                    if (undoRecord != 0) RhinoDoc.ActiveDoc.EndUndoRecord(undoRecord);
                }

            }

            DA.SetDataList(1, ghosts);
        }

        protected override Bitmap Icon => Resources.ef_Bake_Objects;

        public override Guid ComponentGuid => new Guid("952406AE-3C7C-4BEC-9F73-13B48F514FCF");
    }
}
