/*
 * Writes chosen objects of the active Rhino document to a new .3dm file when the Export button is
 * pressed. SolveInstance reads the destination path, the object ids and an optional base plane. It
 * refuses an existing file unless the Overwrite toggle is on. It then builds a headless document,
 * copies each object into it through FileModifier, and writes it either directly or, with the
 * Network Save toggle on, through Utilities.Files.NetworkSave. The single message output reports
 * success or names the failing branch.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Grasshopper.Kernel;
using Rhino.Geometry;
using GH_IO.Serialization;
using Rhino.FileIO;
using SelreTo.Types.ObjectHandlers;
using Rhino.DocObjects;
using SelreTo.Types;
using SelreTo.Types.Components;

namespace SelreTo.Components.Files
{
    public class Component_Export3dm : SelreToComponentWithVersionInput
    {
        public Component_Export3dm() : base("Export to Rhino File", "Exp3dm", "Export Objects to a 3dm File", "selreTo", "09 Files")
        {
            // Toggle 0 (Overwrite, off by default) and toggle 1 (Network Save, on by default) are
            // read by index in SolveInstance, so their order here matters.
            AddToggleState("Overwrite", "Overwrite Files", "", "Overwrite", "When checked, component will automatically overwrite the specified file.", false);
            AddToggleState("networkMode", "Network Save", "", "Network Save", "This option is best if you are saving to a network location. It will first save the file to a local directory, then copy it to the final destination. This is significantly faster than saving over the network directly.", true);
        }
        public override void CreateAttributes()
        {
            m_attributes = new ComponentButton(this, "Export");
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Destination ", "D", "File path to save the file out to. Only one filepath per branch.", GH_ParamAccess.item);
            pManager.AddParameter(new Grasshopper.Kernel.Parameters.Param_Guid(), "Rhino Object", "ID", "Rhino Objects to Export", GH_ParamAccess.list);
            pManager.AddPlaneParameter("Base Plane", "P", "Base Plane for export", GH_ParamAccess.item);

            Params.Input[2].Optional = true;

            // The base call comes last, so whatever inputs it registers follow these three.
            base.RegisterInputParams(pManager);


        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.Register_StringParam("Output Messages", "O", "Output Messages", GH_ParamAccess.item);

        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {


            // Without an active button the solve ends before reading any input, leaving the output
            // empty.
            if (!IsButtonActive) return;
            string topPath = "";
            if (!DA.GetData(0, ref topPath)) return;
            var topguids = new List<Grasshopper.Kernel.Types.GH_Guid>();
            if (!DA.GetDataList(1, topguids)) return;
            var gpln = new Grasshopper.Kernel.Types.GH_Plane();
            DA.GetData(2, ref gpln);
            int smartFileVersion = 0;
            // The Version input is read only when the input list runs past InputLocation.
            // Otherwise 0 stays, and the version of the new headless document is used below.
            if (Params.Input.Count > InputLocation)
                DA.GetData("Version", ref smartFileVersion);
            Rhino.Geometry.Transform dXform = new Transform();
            if (gpln != null)
            {
                // Change of basis re-describes world coordinates relative to the base plane, so
                // the plane's origin and axes become the origin and axes of the written file.
                dXform = Transform.ChangeBasis(Plane.WorldXY, gpln.Value);
            }

            var guids = topguids.Select((x) => x.Value).ToList();
            if (File.Exists(topPath))
            {
                if (!booleanToggles[0].State)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"File '{topPath}' already exists. Change the file name or set component to Overwrite.");

                    return;
                }
            }
            // Blocks and dimension styles whose names already exist in the target keep the
            // existing definition.
            var bakeOptions = new BakeSettings(BakeSettingPresets.Safest) { DuplicateBlockNameMethod = ResolveDuplicateNameMethod.UseExisting, DuplicateDimStyle = ResolveDuplicateNameMethod.UseExisting };
            bool fileWasSaved = false;
            try
            {
                if (!Utilities.Files.FilePathIsValidToWriteRhinoFile(topPath, true))
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"No access to '{topPath}'. It may be unreachable, or open in another session.");

                    return;
                }
                using var fileToCreate = Rhino.RhinoDoc.CreateHeadless(null);
                // Unit systems are copied from the active document so the written coordinates keep
                // their scale. With no active document the headless defaults stay.
                if (Rhino.RhinoDoc.ActiveDoc != null)
                {
                    fileToCreate.ModelUnitSystem = Rhino.RhinoDoc.ActiveDoc.ModelUnitSystem;
                    fileToCreate.PageUnitSystem = Rhino.RhinoDoc.ActiveDoc.PageUnitSystem;
                }
                var fileModifier = new FileModifier(bakeOptions);
                foreach (var objID in guids)
                {
                    // Each id is looked up in the active document and handed to FileModifier
                    // together with the source and target documents.
                    fileModifier.AddRhinoObjectToFile(Rhino.RhinoDoc.ActiveDoc.Objects.FindId(objID), Rhino.RhinoDoc.ActiveDoc, fileToCreate);
                }
                FileWriteOptions options = new FileWriteOptions();
                options.IncludePreviewImage = true;
                if (gpln != null)
                    options.Xform = dXform;
                if (smartFileVersion == 0)
                    smartFileVersion = fileToCreate.ReadFileVersion();
                options.FileVersion = smartFileVersion;
                if (booleanToggles[1].State)
                {
                    fileWasSaved = Utilities.Files.NetworkSave(fileToCreate, topPath, smartFileVersion, options);
                }
                else
                {
                    fileWasSaved = fileToCreate.Write3dmFile(topPath, options);

                }
            }
            catch (Exception ex)
            {
                // Any exception becomes a warning and leaves fileWasSaved false, so the output
                // names the failing branch path.
                this.AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, ex.Message);

            }
            DA.SetData(0, fileWasSaved ? "File saved successfully." : "Something went wrong with branch:" + DA.ParameterTargetPath(0).ToString(true));

        }
        protected override System.Drawing.Bitmap Icon => Properties.Resources.ef_Export_3dm;
        public override Guid ComponentGuid => new Guid("483E37DE-CF9B-4B40-9496-6A3D94072957");


    }
}
