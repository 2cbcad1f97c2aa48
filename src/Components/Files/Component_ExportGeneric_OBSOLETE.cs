/*
 * Hidden export component that runs only while its button is pressed. It looks up the listed
 * object IDs in the active Rhino document, copies each object into a new headless document through
 * a FileModifier, and writes that document to the destination path, either directly or through the
 * network-save helper. The two toggles are read by position, with index 0 as Overwrite and index 1
 * as Network Save, so the order of the AddToggleState calls in the constructor matters. Each
 * branch writes one file and returns one status line.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Attributes;

using Rhino;
using Rhino.Geometry;
using Rhino.FileIO;

using SelreTo.Utilities;

using SelreTo.Types.Blocks;
using SelreTo.Types;

using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.IO;
using Rhino.DocObjects;
using SelreTo.Types.ObjectHandlers;

namespace SelreTo.Components.Files
{
    using Components = SelreTo.Types.Components;

    public class Component_ExportGeneric_OBSOLETE : Components.SelreToComponent
    {
        public Component_ExportGeneric_OBSOLETE()
          : base("Export Generic", "ExpGen",
            "Export to any file type that Rhino supports.",
            "selreTo", "09 Files")
        {
            // Registered first, so it is booleanToggles[0]. SolveInstance reads it as the
            // overwrite switch.
            AddToggleState(
                componentAttributeName: "Overwrite",
                menuText: "Overwrite Files",
                falseStateMessage: "",
                trueStateMessage: "Overwrite",
                tooltip: "When checked, component will automatically overwrite the specified file.",
                defaultState: false);
            // Registered second, so it is booleanToggles[1]. It chooses between the network save
            // and a direct write.
            AddToggleState(
                componentAttributeName: "networkMode",
                menuText: "Network Save",
                falseStateMessage: "",
                trueStateMessage: "Network Save",
                tooltip: "This option is best if you are saving to a network location. It will first save the file to a local directory, then copy it to the final destination. This is significantly faster than saving over the network directly.",
                defaultState: false);
        }


        #region UserInterface
        // This region contains the ui elements for the component, with overrides

        public override GH_Exposure Exposure => GH_Exposure.hidden; // This keeps component out of the toolbar

        protected override void BeforeSolveInstance()
        {
            base.BeforeSolveInstance();
        }

        /// <summary>
        /// Called before the SolveInstance in order to get the User Interface component
        /// that reacts to clicking and other user interaction. This User Interface component will have the toggle states as 
        /// indicated by the ToggleState strings we provided when we initialized the component.
        /// </summary>
        public override void CreateAttributes()
        {
            // The button supplies IsButtonActive, which gates every solve.
            m_attributes = new Components.ComponentButton(this, "Export");
        }
        #endregion


        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Destination ", "D", "File path to save the file out to. Only one filepath per branch.", GH_ParamAccess.item);
            pManager.AddParameter(new Param_Guid(), "Rhino Object", "ID", "Rhino Objects to Export", GH_ParamAccess.list);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.Register_StringParam("Output Messages", "O", "Output Messages");
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Until the button is pressed, nothing is read or written and the output stays empty.
            if (!IsButtonActive) return;

            string filePath = "";
            if (!DA.GetData(0, ref filePath)) return;

            var ids = new List<GH_Guid>();
            if (!DA.GetDataList(1, ids)) return;
            // Unwraps the Grasshopper Guid wrappers so each ID can be passed to FindId on the
            // active document.
            var oldIds = ids.Select(x => x.Value).ToList();

            //Check Overwrite toggles
            if (File.Exists(filePath) && !booleanToggles[0].State)
            {
                // An existing file is left untouched unless Overwrite is on, and this branch then
                // gets no status message.
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"File '{filePath}' already exists. Change the file name or set component to Overwrite.");
                return;
            }

            //Bake Settings, these are hard coded here
            var bakeSettings = new BakeSettings(BakeSettingPresets.Safest)
            {
                DuplicateBlockNameMethod = ResolveDuplicateNameMethod.UseExisting,
                DuplicateDimStyle = ResolveDuplicateNameMethod.UseExisting
            };

            // This stays false if a check fails or an exception is caught, which selects the
            // failure message below.
            var fileWasSaved = false;
            try
            {
                if (!Utilities.Files.FilePathIsValidToWriteRhinoFile(filePath, true))
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"No access to '{filePath}'. It may be unreachable, or open in another session.");
                    // Returns before any document is created, so no status line is set for this
                    // branch.
                    return;
                }
                RhinoDoc doc = RhinoDoc.ActiveDoc;

                // The export target is a separate document with no template, so the active
                // document is only read, never changed.
                RhinoDoc newDoc = RhinoDoc.CreateHeadless(null);
                var fileModifier = new FileModifier(bakeSettings);
                // Each object is copied using the bake settings above, which reuse existing block
                // and dim-style names when names clash.
                foreach (var id in oldIds) { fileModifier.AddRhinoObjectToFile(doc.Objects.FindId(id), doc, newDoc); }


                var fileWriteOptions = new FileWriteOptions();
                
                // Both branches return the save result, which becomes the status. The 7 is passed
                // to the helper as is.
                fileWasSaved = booleanToggles[1].State ?
                    Utilities.Files.NetworkSave(newDoc, filePath, 7) :
                    newDoc.Write3dmFile(filePath, fileWriteOptions);
            }
            catch (Exception e) { AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"{e.Message}"); }

            // On failure, the message names the data-tree path of the destination input, so the
            // failing branch can be found.
            DA.SetData(0, fileWasSaved ? $"File saved successfully." : $"Something went wrong with branch:{DA.ParameterTargetPath(0).ToString(true)}");
        }

        protected override System.Drawing.Bitmap Icon { get => Properties.Resources.ef_Export_to_File; }
        public override Guid ComponentGuid { get => new Guid("B24E3CB2-1C7A-457B-9C44-9F70DA8CED0D"); }
    }
}
