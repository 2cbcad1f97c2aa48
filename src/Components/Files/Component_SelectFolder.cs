/*
 * Builds a folder or file path from a chain of text inputs. The Root input is resolved against the
 * folder of the saved Grasshopper file, or failing that the active Rhino file, and each Subfolder
 * input is appended in order. Auto-fill value lists feed these inputs: Root lists directory
 * ancestors, and each Subfolder lists the entries under the path built from the inputs before it,
 * with files shown on the last input when the toggle is on. Subfolder inputs can only be added or
 * removed at the end, and after every change the inputs are renumbered and the auto-fills are
 * registered again. The outputs are the path and whether it exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Drawing;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Attributes;

using SelreTo.Types;
using SelreTo.Interaction;
using Rhino;

namespace SelreTo.Components.Files
{
    using Components = SelreTo.Types.Components;

    public class Component_SelectFolder : Components.SelreToComponent, IGH_VariableParameterComponent
    {
        public override GH_Exposure Exposure { get { return GH_Exposure.primary; } }

        public Component_SelectFolder()
            : base("Select Folder", "SelFolder",
                  "Interactively select a folder path using auto-filled value lists. " +
                  "Connect a Value List to the Root input for directory ancestors, " +
                  "then add Subfolder inputs to navigate deeper.",
                  "selreTo", "09 Files")
        {
            // The only toggle, so it is booleanToggles[0]. The last input's includeFilesGetter
            // reads it.
            AddToggleState(
                componentAttributeName: "includeFiles",
                menuText: "Include Files in Last Input",
                falseStateMessage: "",
                trueStateMessage: "Files",
                tooltip: "When enabled, the last subfolder input will also show files " +
                         "in addition to folders",
                defaultState: false);
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // Root - ValueList via auto-fill (directory ancestors)
            // No variable params - use built-in Param_String for ValueList compatibility
            pManager.AddTextParameter("Root", "[]R", "Root folder path. Connect a Value List for directory ancestors of the current file.", GH_ParamAccess.item);

            // At registration only Root exists; Subfolder bindings are added later when
            // VariableParameterMaintenance calls RegisterAutoFills again.
            RegisterAutoFills();
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.Register_StringParam("Path", "P", "Constructed folder or file path");
            pManager.Register_BooleanParam("Valid", "V", "True if the path exists");
        }

        internal override void RegisterAutoFills()
        {
            // Root gets directory ancestors
            AutoFillValueList.RegisterParam(Params.Input[0],
                AutoFillValueList.ValueListType.DirectoryAncestors);

            // Subfolder params get subdirectories based on cumulative path
            for (int i = 1; i < Params.Input.Count; i++)
            {
                // The for-loop variable is shared across iterations, so without this copy every
                // lambda would see the final value of i.
                int capturedIndex = i;
                // Fixed at registration time, which is why RegisterAutoFills runs again whenever
                // inputs are added or removed.
                bool isLastInput = (i == Params.Input.Count - 1);
                // The path is built only when the list is filled, so it always reflects the
                // current values of the earlier inputs.
                AutoFillValueList.RegisterParam(
                    Params.Input[i],
                    AutoFillValueList.ValueListType.Subdirectories,
                    pathBuilder: () => BuildCumulativePath(capturedIndex),
                    includeFilesGetter: isLastInput
                        ? () => booleanToggles.Count > 0 && booleanToggles[0].State
                        : (Func<bool>)null);
            }
        }

        private string GetDocumentBasePath()
        {
            // Prefers the folder of the saved Grasshopper file. An unsaved definition has an empty
            // FilePath and falls through.
            var doc = OnPingDocument();
            if (doc != null && !string.IsNullOrEmpty(doc.FilePath))
            {
                return Path.GetDirectoryName(doc.FilePath);
            }

            // Fallback to active Rhino document
            string rhinoDocPath = RhinoDoc.ActiveDoc?.Path;
            if (!string.IsNullOrEmpty(rhinoDocPath))
            {
                return Path.GetDirectoryName(rhinoDocPath);
            }

            // Returns null when neither the Grasshopper file nor the Rhino file has been saved.
            return null;
        }

        private string ResolveRelativePath(string relativePath)
        {
            if (string.IsNullOrEmpty(relativePath)) return null;

            string basePath = GetDocumentBasePath();
            // A rooted path needs no base. For example, "C:\Projects" resolves to itself with no
            // open file, but a relative "Data" returns null.
            if (string.IsNullOrEmpty(basePath) && !Path.IsPathRooted(relativePath))
            {
                return null; // Can't resolve relative to no document
            }

            // GetFullPath collapses "..". For example, the base "C:\Jobs\A" with "..\Data" gives
            // "C:\Jobs\Data".
            return Path.GetFullPath(Path.Combine(basePath ?? "", relativePath));
        }

        private string BuildCumulativePath(int upToIndex)
        {
            string cumulativePath = null;

            // Uses only the inputs before upToIndex. For example, index 2 combines Root and
            // Subfolder 1.
            for (int i = 0; i < upToIndex && i < Params.Input.Count; i++)
            {
                var data = Params.Input[i].VolatileData;
                if (data.IsEmpty) return null;

                // Only the first item of each input's data is used, even if more items are
                // connected.
                var first = data.AllData(true).FirstOrDefault();
                if (first == null) return null;

                string value = first.ToString();
                if (string.IsNullOrEmpty(value)) return null;

                // Skip placeholder/error messages
                if (value.StartsWith("(") || value.StartsWith("No file") ||
                    value.StartsWith("Select") || value.StartsWith("Access") ||
                    value.StartsWith("Directory") || value.StartsWith("Path builder"))
                {
                    // A placeholder or message entry (for example one starting with "(" or
                    // "Select") means no real folder has been chosen yet, so no path is offered.
                    return null;
                }

                if (i == 0)
                {
                    // First input: resolve relative to document
                    cumulativePath = ResolveRelativePath(value);
                    // An unresolvable root stops the build, and the dependent value list gets no
                    // path.
                    if (cumulativePath == null) return null;
                }
                else
                {
                    // Subsequent inputs: append to cumulative path
                    cumulativePath = Path.Combine(cumulativePath, value);
                }
            }

            return cumulativePath;
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Collect all non-empty inputs
            var inputPaths = new List<string>();
            for (int i = 0; i < Params.Input.Count; i++)
            {
                string val = null;
                // Collection stops at the first missing or empty input. For example, with Root
                // set, S1 empty and S2 set, only Root is used.
                if (!DA.GetData(i, ref val) || string.IsNullOrEmpty(val))
                {
                    break;
                }

                // Skip placeholder/error messages from ValueList handlers
                if (val.StartsWith("(") || val.StartsWith("No file") ||
                    val.StartsWith("Select") || val.StartsWith("Access") ||
                    val.StartsWith("Directory") || val.StartsWith("Path builder"))
                {
                    // A placeholder value is warned about and ends the chain, while the segments
                    // gathered before it are kept.
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
                        $"Input {i}: {val}");
                    break;
                }

                inputPaths.Add(val);
            }

            if (inputPaths.Count == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
                    "No valid path segments provided");
                // The Path output is null and Valid is false, so downstream components get an
                // explicit failure.
                DA.SetData(0, null);
                DA.SetData(1, false);
                return;
            }

            // First path is relative to document, rest are constructed
            string result = ResolveRelativePath(inputPaths[0]);
            // A relative root needs a saved file to resolve against.
            if (string.IsNullOrEmpty(result))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
                    "Cannot resolve root path - ensure file is saved");
                DA.SetData(0, null);
                DA.SetData(1, false);
                return;
            }

            // Append remaining paths
            for (int i = 1; i < inputPaths.Count; i++)
            {
                // Path.Combine discards the earlier result if a segment is itself rooted.
                result = Path.Combine(result, inputPaths[i]);
            }

            // Counts files as well as folders, because the last input may pick a file when the
            // toggle is on.
            bool valid = Directory.Exists(result) || File.Exists(result);
            DA.SetData(0, result);
            DA.SetData(1, valid);
        }

        protected override void UpdateToggles(object sender, Components.ComponentStateToggle.ToggleClickedEventArgs eventArgs)
        {
            base.UpdateToggles(sender, eventArgs);
            // Rebuilds the auto-fill bindings after the base class has handled the toggle change.
            RegisterAutoFills();
        }

        // IGH_VariableParameterComponent implementation
        // Allow adding Subfolder inputs after Root

        public bool CanInsertParameter(GH_ParameterSide side, int index)
        {
            // Only allow adding inputs at the end (after Root)
            return side == GH_ParameterSide.Input
                && index == Params.Input.Count
                && Params.Input.Count < 15; // Max 15 inputs
        }

        /// <summary>
        /// Root is never removable. Only the last Subfolder can be removed, and only when at least
        /// one Subfolder exists.
        /// </summary>
        public bool CanRemoveParameter(GH_ParameterSide side, int index)
        {
            // Can only remove the last input if there are more than 1 inputs
            return side == GH_ParameterSide.Input
                && Params.Input.Count > 1
                && index == Params.Input.Count - 1;
        }

        public IGH_Param CreateParameter(GH_ParameterSide side, int index)
        {
            // A new input at index 3, for example, becomes an optional string named "Subfolder 3"
            // with the nickname "[]S3".
            var param = new Param_String();
            param.Name = $"Subfolder {index}";
            param.NickName = $"[]S{index}";
            param.Description = "Subfolder selection. Connect a Value List for subdirectory options.";
            param.Optional = true;
            param.Access = GH_ParamAccess.item;
            return param;
        }

        public bool DestroyParameter(GH_ParameterSide side, int index)
        {
            return true;
        }

        public void VariableParameterMaintenance()
        {
            // Update names and nicknames for all optional inputs
            for (int i = 1; i < Params.Input.Count; i++)
            {
                // Renumbers the inputs after each change so that every name matches its position,
                // which is the same index BuildCumulativePath uses.
                Params.Input[i].Name = $"Subfolder {i}";
                Params.Input[i].NickName = $"[]S{i}";
                Params.Input[i].Description = "Subfolder selection. Connect a Value List for subdirectory options.";
                Params.Input[i].Optional = true;
            }

            // Re-register auto-fills after parameter changes
            RegisterAutoFills();
        }

        protected override System.Drawing.Bitmap Icon => Properties.Resources.ef_Select_Folder;
        public override Guid ComponentGuid => new Guid("A8F2D4E6-3B7C-4A9E-8D5F-1C2E3A4B5C6D");
    }
}
