/*
 * Base for components that reference objects either from the active Rhino document or from files
 * opened headlessly when a file-path input is added at index 0. Before each solve, the input count
 * decides whether file-path mode is on. GetRhinoDoc and AssignRhinoDoc then resolve the document
 * to read from, caching headless documents per path until AfterSolveInstance purges and disposes
 * them. After a solve, the component records the reference ids of its first output and listens to
 * Rhino object events. When auto-update is enabled, an added, changed, deleted or undeleted object
 * that matches a cached id or the search masks schedules a recompute, while menu items toggle the
 * stored filter and auto-update settings that FilterSettings turns into enumeration settings.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

using components = SelreTo.Components;
using Rhino;
using Rhino.DocObjects;
using SelreTo.Utilities;
using System.IO;

namespace SelreTo.Types.Components
{
    public abstract class SelreToReferenceComponent : SelreToComponent, IGH_VariableParameterComponent
    {
        /// <summary>
        /// True from construction and after every ExpireSolution until AfterSolveInstance clears
        /// it; the Rhino event handlers do nothing while it is true, so a burst of events schedules
        /// at most one pending solution.
        /// </summary>
        protected bool m_expired;
        /// <summary>
        /// ReferenceIDs of the items in output 0 after the last solve; an event on any of these
        /// objects counts as relevant even if the object no longer matches the masks.
        /// </summary>
        protected List<Guid> m_idCache = new List<Guid>();
        /// <summary>
        /// Headless documents opened during one file-path solve, keyed by path; created in
        /// BeforeSolveInstance and emptied, with each document disposed, in AfterSolveInstance.
        /// </summary>
        protected Dictionary<string, RhinoDoc> modelDictionary;
        /// <summary>
        /// A property providing access to item 0 of the booleanToggles collection, which is typically assigned to the state of the 'use ghost geometry' toggle.
        /// </summary>
        public bool UseGhostGeometry
        {
            get
            {
                return booleanToggles[0].State;
            }
        }

        /// <summary>
        /// A property exposing the ignoreCase bool, which is the inverse of CaseSensitive. 
        /// </summary>
        public bool CaseSensitive
        {
            get
            {
                // The stored ignoreCase value defaults to true, so matching is case-insensitive
                // until that value is set to false.
                return !GetValue("ignoreCase", true);
            }
        }
        /// <summary>
        /// Set in BeforeSolveInstance when there are more inputs than BaseNumberOfInputs; it moves
        /// the search masks from input 0 to input 1 and turns off attribute-based matching.
        /// </summary>
        protected bool _hasFilePaths;
        /// <summary>
        /// Reset to true at the start of each solve and set by AssignRhinoDoc to whether a document
        /// could be resolved.
        /// </summary>
        protected bool _validInputs = true;
        /// <summary>
        /// Default for the stored DisableAutoUpdate value, so auto-update stays off until the menu
        /// item is unchecked.
        /// </summary>
        protected bool disableAutoUpdate = true;
        /// <summary>
        /// Text of the mask input's data, refreshed by ExpireIfRelevant just before each relevance
        /// test.
        /// </summary>
        internal IEnumerable<string> searchMasks = new List<string>();
        private int baseNumberOfInputs;
        /// <summary>
        /// The minimum number of inputs on the component, before variable parameters are added
        /// </summary>
        public int BaseNumberOfInputs
        {
            get { return baseNumberOfInputs; }
            set { baseNumberOfInputs = value; }
        }
        /// <summary>
        /// Upper bound checked by CanInsertParameter; while it stays 0, no input can be inserted.
        /// </summary>
        private int maxNumberOfInputs;
        public int MaxNumberOfInputs
        {
            get { return maxNumberOfInputs; }
            set { maxNumberOfInputs = value; }
        }
        internal RhinoDoc _rhinoDoc;
        protected SelreToReferenceComponent(string name, string nickname, string description, string category, string subCategory) :
            base(name, nickname, description, category, subCategory)
        {
            m_expired = true;
            m_idCache = new List<Guid>();
            AddToggleState("lightweight", "Use Ghost Geometry", "", "Ghost", "If checked, will use a bounding box representation of the geometry.", false);
        }

        /// <summary>
        /// Appends the component drop down.
        /// </summary>
        /// <param name="menu">The menu.</param>
        public override void AppendAdditionalMenuItems(ToolStripDropDown menu)
        {
            base.AppendAdditionalMenuItems(menu);

            // Forces a full recompute, which is the manual path when auto-update is disabled.
            GH_DocumentObject.Menu_AppendItem(menu, "Update Component", new EventHandler(UpdateComponents)).ToolTipText = "Update component when the Rhino context has changed and you wish to re-reference the appropriate objects";

            //filter options
            GH_DocumentObject.Menu_AppendItem(menu, "Only Visible Objects", new EventHandler(OnOnlyVisibleClicked), true, GetValue("OnlyVisible", false)).ToolTipText = "When checked, OnlyVisible objects will be referenced";
            // Each filter item shows its stored value with the same default that its click handler
            // and FilterSettings use, so the check mark matches the active setting.
            var referencedSW = GH_DocumentObject.Menu_AppendItem(menu, "Only Referenced Objects", new EventHandler(OnOnlyReferencedClicked), true, GetValue("OnlyReferenced", false));
            referencedSW.ToolTipText = "When checked, only objects from worksession files will be referenced";

            // Defaults to disableAutoUpdate, the same default the Rhino event handlers read.
            var autoUpdateSW = GH_DocumentObject.Menu_AppendItem(menu, "Disable Auto Update of referenced objects", new EventHandler(OnAutoUpdateClicked), true, GetValue("DisableAutoUpdate", disableAutoUpdate));
            autoUpdateSW.ToolTipText = "When checked, Auto update will be disabled. Press Update button to update manually.";
        }

        protected virtual void UpdateComponents(object sender, EventArgs e)
        {
            // Goes through the overridden ExpireSolution, so m_expired is set and Rhino events are
            // ignored until the recompute finishes.
            ExpireSolution(true);
            Grasshopper.Instances.RedrawAll();
        }

        /// <summary>
        /// item 0: only visible
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void OnOnlyVisibleClicked(object sender, EventArgs e)
        {
            // Each handler flips its stored value and recomputes at once so the new filter takes
            // effect.
            SetValue("OnlyVisible", !GetValue("OnlyVisible", false));
            ExpireSolution(true);
        }
        protected void OnOnlyReferencedClicked(object sender, EventArgs e)
        {
            SetValue("OnlyReferenced", !GetValue("OnlyReferenced", false));
            ExpireSolution(true);
        }
        protected void OnAutoUpdateClicked(object sender, EventArgs e)
        {
            SetValue("DisableAutoUpdate", !GetValue("DisableAutoUpdate", disableAutoUpdate));
            ExpireSolution(true);
        }

        public override void CreateAttributes()
        {
            m_attributes = new ComponentButton(this, "Update");
        }

        #region IGH_VariableParameterComponent
        /// <summary>
        /// The filepath input can only be added if there are less inputs than maxInputCount at the 0 index
        /// </summary>
        /// <param name="side"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        public bool CanInsertParameter(GH_ParameterSide side, int index)
        {
            // Only a file-path input at index 0 can be added; once the count reaches
            // MaxNumberOfInputs, e.g. 3 of 3, insertion is refused.
            return side == GH_ParameterSide.Input && Params.Input.Count < maxNumberOfInputs && index == 0;
        }

        /// <summary>
        /// The filepath input can only be deleted if there are more than two inputs
        /// </summary>
        /// <param name="side"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        public bool CanRemoveParameter(GH_ParameterSide side, int index)
        {
            // Removal is allowed only at index 0 and only while the count exceeds
            // BaseNumberOfInputs, so the base inputs themselves cannot be removed.
            return side == GH_ParameterSide.Input && Params.Input.Count > baseNumberOfInputs && index == 0;
        }
        public IGH_Param CreateParameter(GH_ParameterSide side, int index)
        {
            return AddFilePathInput();
        }
        public bool DestroyParameter(GH_ParameterSide side, int index)
        {
            // No bookkeeping is needed here because BeforeSolveInstance recomputes file-path mode
            // from the input count on the next solve.
            return true;
        }
        public void VariableParameterMaintenance()
        {
            // Indeed, we don't want to edit the name or nickname for this param.
            // That can stay aligned and neat.
        }
        #endregion

        #region Rhino Events
        public override void AddedToDocument(GH_Document document)
        {
            base.AddedToDocument(document);

            // A locked component stops listening to Rhino events; an unlocked one subscribes.
            if (this.Locked)
            {
                RemoveHandlers();
            }
            else
            {
                AddHandlers();
            }
        }

        private void OnObjectAdded(object sender, RhinoObjectEventArgs e)
        {
            if (GetValue("DisableAutoUpdate", disableAutoUpdate))
                return;
            if (!m_expired)
            {
                ExpireIfRelevant(e.TheObject);
            }
        }
        private void OnObjectAttributesChanged(object sender, RhinoModifyObjectAttributesEventArgs e)
        {
            if (GetValue("DisableAutoUpdate", disableAutoUpdate))
                return;
            if (!m_expired)
            {
                // Both new and old attributes are tested, so an object that starts or stops
                // matching a mask triggers an update; once the first call schedules, m_expired is
                // true and the second call does nothing.
                ExpireIfRelevant(e.NewAttributes);
                ExpireIfRelevant(e.OldAttributes);
            }
        }
        private void RhinoDoc_DeleteRhinoObject(object sender, RhinoObjectEventArgs e)
        {
            if (GetValue("DisableAutoUpdate", disableAutoUpdate))
                return;
            if (!m_expired)
            {
                ExpireIfRelevant(e.TheObject);
            }
        }
        private void RhinoDoc_UndeleteRhinoObject(object sender, RhinoObjectEventArgs e)
        {
            if (GetValue("DisableAutoUpdate", disableAutoUpdate))
                return;
            if (!m_expired)
            {
                ExpireIfRelevant(e.TheObject);
            }
        }

        private void ExpireIfRelevant(RhinoObject rhinoObject)
        {
            // Masks come from input 1 in file-path mode, since input 0 then holds the path, and
            // from input 0 otherwise; AllData(true) skips null items.
            searchMasks = Params.Input[_hasFilePaths ? 1 : 0].VolatileData.AllData(true).Select(mask => mask.ToString());
            if (!m_expired && IsRelevantObject(rhinoObject))
            {
                // Set before scheduling so further events during the 50 ms delay are ignored.
                m_expired = true;
                // UpdateCallBack expires the component without recomputing, and the scheduled
                // solution then recomputes it.
                OnPingDocument().ScheduleSolution(50, UpdateCallBack);
            }
        }
        private void ExpireIfRelevant(ObjectAttributes att)
        {
            searchMasks = Params.Input[_hasFilePaths ? 1 : 0].VolatileData.AllData(true).Select(mask => mask.ToString());
            if (!m_expired && IsRelevantObject(att))
            {
                m_expired = true;
                OnPingDocument().ScheduleSolution(50, UpdateCallBack);
            }
        }
        public void UpdateCallBack(GH_Document doc)
        {
            ExpireSolution(false);
        }
        public override void RemovedFromDocument(GH_Document document)
        {
            RemoveHandlers();
        }

        private void AddHandlers()
        {
            // Unsubscribing first means repeated calls never attach a handler twice, which would
            // run each event handler twice.
            RemoveHandlers();
            RhinoDoc.AddRhinoObject += OnObjectAdded;
            RhinoDoc.DeleteRhinoObject += RhinoDoc_DeleteRhinoObject;
            RhinoDoc.ModifyObjectAttributes += OnObjectAttributesChanged;
            RhinoDoc.UndeleteRhinoObject += RhinoDoc_UndeleteRhinoObject;
            RhinoDoc.EndOpenDocument += RhinoDoc_EndOpenDocument;
        }
        private void RemoveHandlers()
        {
            RhinoDoc.AddRhinoObject -= OnObjectAdded;
            RhinoDoc.ModifyObjectAttributes -= OnObjectAttributesChanged;
            RhinoDoc.DeleteRhinoObject -= RhinoDoc_DeleteRhinoObject;
            RhinoDoc.UndeleteRhinoObject -= RhinoDoc_UndeleteRhinoObject;
            RhinoDoc.EndOpenDocument -= RhinoDoc_EndOpenDocument;
        }
        public override void ExpireSolution(bool recompute)
        {
            // Every expiry, including UpdateCallBack and the menu handlers, marks the component
            // expired until AfterSolveInstance runs.
            m_expired = true;
            base.ExpireSolution(recompute);
        }
        #endregion

        /// <summary>
        /// Determines whether [is relevant object] [the specified object].
        /// </summary>
        /// <param name="obj">The object.</param>
        /// <returns>
        ///   <c>true</c> if [is relevant object] [the specified object]; otherwise, <c>false</c>.
        /// </returns>
        protected bool IsRelevantObject(RhinoObject obj)
        {
            //if the object is important to the component, return true
            if (obj.Attributes.GetUserString("Do_Not_Trigger_Update") == "True")
                return false;
            // Any object this component output in the last solve is relevant regardless of the
            // current masks, so edits or deletions of referenced objects trigger an update.
            if (m_idCache.Contains(obj.Id))
                return true;
            // Type-reference components match by geometry type: the object is converted against
            // the active document and tested against each mask.
            if (this is components.Reference.Component_RefType)
            {
                var testGoo = Utilities.Convert.RhinoObjectToGeoGoo(obj, RhinoDoc.ActiveDoc);
                return searchMasks.Any(searchMask => Utilities.Attributes.IsGeometryTypeMatch(testGoo, searchMask));
            }
            // The block name filter matches a new instance by its definition's name.
            if (this is components.Reference.Component_RefBlockName && obj is InstanceObject instance)
                return !_hasFilePaths && searchMasks.Any(searchMask => Utilities.Attributes.IsTextMatch(instance.InstanceDefinition.Name, searchMask, CaseSensitive));
            // Other cases fall back to matching the object's attributes.
            return IsRelevantObject(obj.Attributes);
        }

        /// <summary>
        /// Determines whether [is relevant object] [the specified object attributes].
        /// </summary>
        /// <param name="att">The att.</param>
        /// <returns>
        ///   <c>true</c> if [is relevant object] [the specified object attributes]; otherwise, <c>false</c>.
        /// </returns>
        protected virtual bool IsRelevantObject(ObjectAttributes att)
        {
            // In file-path mode attribute events never count as relevant.
            if (_hasFilePaths)
                return false;
            if (this is components.Reference.Component_ReferenceByKeyValue)
                throw SelreToException.MissingFeatureException("Auto Update is not enabled for Reference by KeyValue");
            // A "*" mask makes every object relevant without calling GetStringForAutoUpdate.
            if (searchMasks.Contains("*"))
                return true;
            // The derived class chooses which attribute text is matched; the base version returns
            // an empty string.
            var testString = GetStringForAutoUpdate(att);
            return searchMasks.Any(searchMask =>
                       Utilities.Attributes.IsTextMatch(testString, searchMask, CaseSensitive));
        }
        /// <summary>
        /// Must override this method when deriving.
        /// </summary>
        /// <param name="att">The att.</param>
        /// <returns></returns>
        protected virtual string GetStringForAutoUpdate(ObjectAttributes att)
        {
            return "";
        }


        private void RhinoDoc_EndOpenDocument(object sender, DocumentOpenEventArgs e)
        {
            // Requests a solution 100 ms after a Rhino file finishes opening; unlike the object
            // events, this is not gated by DisableAutoUpdate or m_expired.
            OnPingDocument().ScheduleSolution(100);
        }
        #region Filtering
        protected ObjectEnumeratorSettings FilterSettings
        {
            get
            {
                // A new settings object per access reflects the current menu state: OnlyReferenced
                // turns off active objects so only reference objects remain, and OnlyVisible
                // enables the visible filter and excludes hidden objects.
                return new ObjectEnumeratorSettings()
                {
                    ActiveObjects = !GetValue("OnlyReferenced", false),
                    VisibleFilter = GetValue("OnlyVisible", false),
                    HiddenObjects = !GetValue("OnlyVisible", false),
                    ReferenceObjects = true,
                    IncludeLights = true
                };
            }
        }
        #endregion

        protected override void BeforeSolveInstance()
        {
            base.BeforeSolveInstance();
            _validInputs = true;
            // Any input beyond the base count is a file-path input, e.g. BaseNumberOfInputs 2 with
            // 3 inputs means file-path mode, and a fresh dictionary starts each such solve.
            if (Params.Input.Count() > BaseNumberOfInputs)
            {
                _hasFilePaths = true;
                modelDictionary = new Dictionary<string, RhinoDoc>();
            }
            else
            {
                _hasFilePaths = false;
            }
        }

        protected override void AfterSolveInstance()
        {
            base.AfterSolveInstance();
            // Clearing m_expired here re-enables the Rhino event handlers for the result just
            // produced.
            m_expired = false;
            m_idCache.Clear();
            //Cache the ids, so different geometry can be compared for the same id
            foreach (var item in Params.Output[0].VolatileData.AllData(true))
            {
                // Each item in output 0 is taken as geometric goo, and its ReferenceID is cached
                // for IsRelevantObject.
                var geoRef = item as IGH_GeometricGoo;
                m_idCache.Add(geoRef.ReferenceID);
            }
            // modelDictionary is created only in file-path mode, so without it there are no
            // headless documents to release.
            if (modelDictionary == null)
                return;
            foreach (var file in modelDictionary.Keys)
            {
                // Normal, hidden and locked objects are all enumerated so they are purged before
                // the headless document is disposed.
                var settings = new ObjectEnumeratorSettings();
                settings.NormalObjects = true;
                settings.HiddenObjects = true;
                settings.LockedObjects = true;

                var objs = modelDictionary[file].Objects.GetObjectList(settings);
                foreach (var obj in objs)
                {
                    modelDictionary[file].Objects.Purge(obj);
                }
                modelDictionary[file].Dispose();
            }
            // The dictionary is emptied but kept; BeforeSolveInstance replaces it on the next
            // file-path solve.
            modelDictionary.Clear();
        }

        /// <summary>
        /// Gets the rhino doc.
        /// </summary>
        /// <param name="localModelDictionary">The local model dictionary.</param>
        /// <param name="filepath">The filepath.</param>
        /// <param name="adjustUnitSystem">if set to <c>true</c> [adjust unit system].</param>
        /// <returns>RhinoDoc.</returns>
        public static RhinoDoc GetRhinoDoc(ref Dictionary<string, RhinoDoc> localModelDictionary, string filepath, bool adjustUnitSystem = true)
        {
            // A path that does not exist yields null and is not cached.
            if (File.Exists(filepath))
            {
                // Within one solve, each path is opened once and later calls reuse the same
                // headless document.
                if (localModelDictionary.ContainsKey(filepath))
                {
                    return localModelDictionary[filepath];
                }

                var rhinoDoc = RhinoDoc.CreateHeadless(filepath);
                // When an active document has different model units, the headless copy is emptied,
                // switched to the active units with scaling, and the file is imported into it
                // again; passing adjustUnitSystem false skips this.
                if (RhinoDoc.ActiveDoc != null && rhinoDoc.ModelUnitSystem != RhinoDoc.ActiveDoc.ModelUnitSystem && adjustUnitSystem)
                {
                    foreach (var obj in rhinoDoc.Objects)
                    {
                        rhinoDoc.Objects.Purge(obj);
                    }
                    rhinoDoc.AdjustModelUnitSystem(RhinoDoc.ActiveDoc.ModelUnitSystem, true);
                    rhinoDoc.Import(filepath);
                }
                // Cached by path so AfterSolveInstance can purge and dispose the document.
                localModelDictionary.Add(filepath, rhinoDoc);
                return localModelDictionary[filepath];
            }
            //nullify the rhinoDoc to make sure we are not using a completely different model
            return null;
        }

        protected void AssignRhinoDoc(ref RhinoDoc rhinoDoc, IGH_DataAccess DA)
        {
            if (_hasFilePaths)
            {
                string filepath = string.Empty;
                // If no path arrives, rhinoDoc and _validInputs are left as they were.
                if (!DA.GetData(0, ref filepath)) { return; }
                rhinoDoc = GetRhinoDoc(ref modelDictionary, filepath);
                // A null document marks the inputs invalid, and the reason from
                // Files.WhyRhinoDocIsNull is reported as an error.
                _validInputs = rhinoDoc != null;
                if (rhinoDoc == null)
                {
                    var whyNull = Files.WhyRhinoDocIsNull(filepath);
                    this.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, whyNull);
                    return;
                }
            }
            else
            {
                // Without file-path inputs, all objects come from the active Rhino document.
                rhinoDoc = RhinoDoc.ActiveDoc;
            }
        }
    }
}
