/*
 * Grasshopper component that collects Rhino objects by their BakeName user string and can filter
 * them by key/value pairs. The base class allows one extra input beyond the three declared here.
 * When _hasFilePaths is set, every input index shifts by one, and objects come from _rhinoDoc
 * instead of the active document. Keys and values default to "*", which returns every match
 * unfiltered. A ValueList wired into BakeName is filled from the bake names in the active
 * document, and the Key and Val inputs are registered with AutoFillValueList.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Special;
using Grasshopper.Kernel.Data;

using Rhino;
using Rhino.Geometry;
using Rhino.DocObjects;

using System.Runtime.InteropServices;
using SelreTo.Types.Components;
using SelreTo.Utilities;
using SelreTo.Types;
using System.Windows.Forms;
using SelreTo.Interaction;
using System.Text.RegularExpressions;

namespace SelreTo.Components.Reference {
    public class
            Component_ReferenceByBakeName : SelreToReferenceComponent {

        public Component_ReferenceByBakeName()
            : base(
                "Reference by BakeName", "RefBake",
                "Reference objects based on Bake Name and User Attributes",
                "selreTo", "01 Reference") {
            // Three declared inputs plus at most one more; SolveInstance accounts for that extra
            // input by shifting the indexes.
            BaseNumberOfInputs = 3;
            MaxNumberOfInputs = 4;
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager) {

            pManager.AddTextParameter("BakeName", "[]N", "Name with which the objects were baked. Connect ValueList for possible bake names.", GH_ParamAccess.item);

            pManager.AddTextParameter("Key", "[]K", "Key to match with referenced objects.", GH_ParamAccess.list, "*");

            pManager.AddTextParameter("Val", "[]V", "Value to match with referenced objects.", GH_ParamAccess.list, "*");

            // Subscribing to the BakeName parameter's changes lets a newly connected ValueList be
            // filled with the available bake names.
            Params.Input[0].ObjectChanged += BakeNameInputUpdate;
        }

        private void BakeNameInputUpdate(IGH_DocumentObject sender, GH_ObjectChangedEventArgs e) {

            // Only changes to the parameter's sources, such as a wire being connected or removed,
            // trigger the fill.
            if (e.Type != GH_ObjectEventType.Sources) return;

            var param = (IGH_Param)sender;
            if (!AutoFillValueList.ParamHasFillableList(param)) return;

            // Only the first source is examined, and it must be a GH_ValueList for the fill to
            // proceed.
            if (!(param.Sources[0] is GH_ValueList valueList)) return;


            if (RhinoDoc.ActiveDoc == null) return;
            var data = new HashSet<string>();

            if (Params.Input.Count == BaseNumberOfInputs) { //The filetype input is not in use, we get BakeNames from the current document
                foreach (var obj in RhinoDoc.ActiveDoc.Objects.GetObjectList(FilterSettings)) {
                    foreach (string att in obj.Attributes.GetUserStrings()) {
                        // A plain "BakeName" key contributes its stored value and ends the key
                        // scan for that object.
                        if (att == "BakeName") {
                            data.Add(obj.Attributes.GetUserString("BakeName"));
                            break;
                        }
                        // For keys of the form "BakeName(x)", the text inside the parentheses is
                        // taken rather than the stored value. For example, "BakeName(Walls)" adds
                        // "Walls". Because the match is greedy and anchored at the end,
                        // "BakeName(a(b))" gives "a(b)".
                        if (att.StartsWith("BakeName(")) {
                            Regex regex = new Regex(@"BakeName\((.*)\)$");
                            Match match = regex.Match(att);
                            if (match.Success) {
                                data.Add(match.Groups[1].Value);
                            }
                        }
                    }
                }

            }
            // With no names found, the ValueList keeps its current items. The HashSet removes
            // duplicate names, and each item's expression is the name wrapped in double quotes, so
            // the list emits it as text.
            if (data.Count > 0) {
                var valueListItems = data.Select(key => new GH_ValueListItem(key, "\"" + key + "\"")).ToList();
                valueList.ListItems.Clear();
                valueList.ListItems.AddRange(valueListItems);
                AutoFillValueList.ResetValueList(valueList);
            }
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager) {

            pManager.Register_GenericParam("Geometry", "G", "Referenced Object(s)", GH_ParamAccess.list);

            // The Key list is filled from the objects on output 0, and the Val list from values
            // found under the key chosen on input 1.
            AutoFillValueList.RegisterParam(
                Params.Input[1], Params.Output[0],
                AutoFillValueList.ValueListType.Keys);

            AutoFillValueList.RegisterParam(
                Params.Input[2], Params.Output[0],
                AutoFillValueList.ValueListType.Values, Params.Input[1]);

        }

        public override void AppendAdditionalMenuItems(ToolStripDropDown menu) {
            base.AppendAdditionalMenuItems(menu);
            Menu_AppendSeparator(menu);

            ToolStripMenuItem tsmi;

            // The check mark reflects the stored "ignoreCase" value, which defaults to true.
            tsmi = Menu_AppendItem(menu, "Ignore Case",
                    new EventHandler(OnMenuClickIgnoreCase),
                    true, GetValue("ignoreCase", true));
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">The DA object can be used to retrieve data from input parameters and 
        /// to store data in output parameters.</param>
        protected override void SolveInstance(IGH_DataAccess DA) {

            // AssignRhinoDoc runs before the validity check, so _rhinoDoc is updated from the
            // inputs on every solve.
            AssignRhinoDoc(ref _rhinoDoc, DA);
            if (!_validInputs) return;

            string bakeName = "";
            List<string> key = new List<string>() ;
            List<string> val = new List<string>();

            // With file paths in use, the extra input takes index 0 and the other three move up by
            // one. A missing BakeName stops the solve, while missing keys or values leave their
            // lists empty.
            if (!DA.GetData(_hasFilePaths ? 1 : 0, ref bakeName)) return;
            DA.GetDataList(_hasFilePaths ? 2 : 1, key);
            DA.GetDataList(_hasFilePaths ? 3 : 2, val);

            List<IGH_GeometricGoo> referencedGeo = new List<IGH_GeometricGoo>();

            if (!_hasFilePaths) {
                referencedGeo = Utilities.Reference.ByBakeName(
                    RhinoDoc.ActiveDoc, FilterSettings, bakeName,
                    CaseSensitive, UseGhostGeometry, true);
            }
            else {
                referencedGeo = Utilities.Reference.ByBakeName(
                    _rhinoDoc, FilterSettings, bakeName,
                    CaseSensitive, UseGhostGeometry, true);
            }

            // No filtering happens when there are no keys, or when the only key is "*". For
            // example, ["*"] returns every match, while ["*", "Type"] goes on to ByKeyValue.
            if (key==null || key.Count == 0 || key.Count==1 && key[0].Equals("*")) {
                DA.SetDataList(0, referencedGeo);
                return;
            }

            // Objects that fail the key/value match are returned through remainder, which is not
            // used further.
            referencedGeo = Utilities.Filter.ByKeyValue(
                referencedGeo, key, val, out List<IGH_GeometricGoo> remainder,
                CaseSensitive, false);
            
            DA.SetDataList(0, referencedGeo);
            return;
        }

        /// <summary>
        /// Runs after every solve of a solution has finished, so it sees all of the output's
        /// branches together.
        /// </summary>
        protected override void AfterSolveInstance() {

            base.AfterSolveInstance();

            var OutputTree = Params.Output[0].VolatileData;
            // A single output branch is flattened to path {0}; for example, results at {0;1} come
            // out at {0}. Several branches keep their paths.
            if (OutputTree.PathCount == 1) OutputTree.Flatten(null);
                
        }

        /// <summary>
        /// Auto-updates compare objects by their "BakeName" user string.
        /// </summary>
        protected override string GetStringForAutoUpdate(ObjectAttributes att) {
            return att.GetUserString("BakeName");
        }

        protected override System.Drawing.Bitmap Icon {
            get {
                return Properties.Resources.ef_Reference_by_BakeName;
            }
        }

        public override Guid ComponentGuid {
            get { return new Guid("DA7236CB-834F-4078-9D8F-6D98450B0E28"); }
        }
    }
}
