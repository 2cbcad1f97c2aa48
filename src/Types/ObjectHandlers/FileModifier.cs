/*
 * Edits one existing Rhino file in place by copying objects into it and deleting objects from it
 * by id. ModifyFile checks that the file can be written, then SortInput splits the input goo into
 * three sets: ids to copy from the active document, ids grouped by the other file that holds them,
 * and ids to delete. Execute opens the target headless, copies the active-document objects, then
 * the objects from each other file, and deletes last. ModifyFile then saves and disposes the
 * target, while the other files stay cached until Dispose is called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper;
using Grasshopper.GUI;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Special;
using Rhino;
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.DocObjects;
using Rhino.DocObjects.Tables;
using SelreTo.Types;
using SelreTo.Types.ObjectHandlers;
using System.IO;

namespace SelreTo.Types.ObjectHandlers
{
    /// <summary>
    /// A tool to swiftly modify porportions of various files, depending on input.
    /// </summary>
    internal class FileModifier : ObjectCourier
    {
        /// <summary>
        /// Only the duplicate block name and duplicate dimension style choices are copied from the
        /// argument onto the inherited settings.
        /// </summary>
        public FileModifier(BakeSettings bakeSettings)
        {
            BakeSettings.DuplicateBlockNameMethod = bakeSettings.DuplicateBlockNameMethod;
            BakeSettings.DuplicateDimStyle = bakeSettings.DuplicateDimStyle;
        }

        /// <summary>
        /// Returns the result of the save. A path that cannot be written throws before any input is
        /// sorted or any document is opened.
        /// </summary>
        public bool ModifyFile(string filePath, List<IGH_Goo> itemsToAdd, List<IGH_Goo> itemsToDelete, bool networkSave = false)
        {
            _currentTargetFilePath = filePath;

            if (Utilities.Files.FilePathIsValidToWriteRhinoFile(filePath) == false)
            {
                throw new AccessViolationException("File cannot be written to. Either it is locked, or is not a valid Rhino filepath.");
            }

            SortInput(itemsToAdd, itemsToDelete);
            Execute();

            // A network save always writes version 7, while a local SaveAs is called without a
            // version argument.
            var isSaved = networkSave ? Utilities.Files.NetworkSave(_targetDoc, _currentTargetFilePath, 7) : _targetDoc.SaveAs(_currentTargetFilePath);

            // The target is disposed on every call, and Execute opens a new one from the path on
            // the next call.
            _targetDoc.Dispose();

            return isSaved;
        }
        /// <summary>
        /// The three collections are rebuilt here, so ids from an earlier call are not carried into
        /// this one.
        /// </summary>
        private void SortInput(List<IGH_Goo> itemsToAdd, List<IGH_Goo> itemsToDelete)
        {
            _guidsToAdd = new List<Guid>();
            _guidsToDelete = new List<Guid>();
            _objectDictionary = new Dictionary<string, List<Guid>>();

            foreach (var item in itemsToAdd)
            {
                switch (item)
                {
                    case SelreToGhost efGhost:
                        {
                            // An id that exists in the active document is copied from there;
                            // otherwise it is filed under its source path, so two ghosts from one
                            // file end up in one list.
                            if (RhinoDoc.ActiveDoc.Objects.FindId(efGhost.ReferenceID) != null)
                            {
                                _guidsToAdd.Add(efGhost.ReferenceID);
                            }
                            else
                            {
                                var otherFile = efGhost.SourceFilePath;

                                if (_objectDictionary.ContainsKey(otherFile) == false)
                                {
                                    _objectDictionary.Add(otherFile, new List<Guid>());
                                }

                                _objectDictionary[otherFile].Add(efGhost.ReferenceID);
                            }
                            break;
                        }
                    // Attributed geometry that is not referenced fails the when-guard and falls to
                    // the default branch, where it is added only if it converts to a GUID.
                    case SelreToAttributedGeometry efAtt when efAtt.IsReferencedGeometry:
                        {
                            if(RhinoDoc.ActiveDoc.Objects.FindId(efAtt.ReferenceID) != null)
                            {
                                _guidsToAdd.Add(efAtt.ReferenceID);
                            }
                            else
                            {
                                var otherFile = efAtt.GetSourceFile();

                                if (_objectDictionary.ContainsKey(otherFile) == false)
                                {
                                    _objectDictionary.Add(otherFile, new List<Guid>());
                                }

                                _objectDictionary[otherFile].Add(efAtt.ReferenceID);
                            }
                            break;
                        }
                    default:
                        {
                            // Items that convert to no GUID are skipped without an error.
                            if (GH_Convert.ToGUID(item, out var guid, GH_Conversion.Both))
                            {
                                _guidsToAdd.Add(guid);
                            }
                            break;
                        }
                }
            }
            foreach (var item in itemsToDelete)
            {
                switch (item)
                {
                    // Delete ids are used as given, without checking which document holds them;
                    // they are removed from the target file only.
                    case SelreToGhost efGhost:
                        {
                            _guidsToDelete.Add(efGhost.ReferenceID);
                            break;
                        }
                    case SelreToAttributedGeometry efAtt when efAtt.IsReferencedGeometry:
                        {
                            _guidsToDelete.Add(efAtt.ReferenceID);
                            break;
                        }
                    default:
                        {
                            if (GH_Convert.ToGUID(item, out var guid, GH_Conversion.Both))
                            {
                                _guidsToDelete.Add(guid);
                            }
                            break;
                        }
                }
            }
        }
        private bool Execute()
        {
            _targetDoc = RhinoDoc.CreateHeadless(_currentTargetFilePath);
            // Maps made for another pair of documents are cleared before each pair.
            ReInit();

            foreach (var efBake in _guidsToAdd.Select(g => RhinoDoc.ActiveDoc.Objects.FindId(g)))
            {
                AddRhinoObjectToFile(efBake, RhinoDoc.ActiveDoc, _targetDoc);
            }
            var locationCount = _objectDictionary.Keys.Count;

            // Each other source file is opened once and cached in _modelDictionary, so later calls
            // reuse it until Dispose.
            foreach (var objOrigin in _objectDictionary.Keys.ToList().Select(x => x))
            {
                if (_modelDictionary.ContainsKey(objOrigin) == false)
                {
                    _modelDictionary.Add(objOrigin, RhinoDoc.CreateHeadless(objOrigin));
                }

                var oModel = _modelDictionary[objOrigin];
                ReInit();
                foreach (var guid in _objectDictionary[objOrigin])
                {
                    // The active document is searched first, and the cached source file is
                    // searched only when the id is not found there.
                    var obj = RhinoDoc.ActiveDoc.Objects.FindId(guid) ?? oModel.Objects.FindId(guid);
                    AddRhinoObjectToFile(obj, oModel, _targetDoc);
                }
            }

            // Deletion runs after every addition. The true argument asks for a quiet delete.
            _targetDoc.Objects.Delete(_guidsToDelete, true);

            return true;
        }

        /// <summary>
        /// Releases only the cached source files; ModifyFile has already disposed the target
        /// document.
        /// </summary>
        public void Dispose()
        {
            foreach (var key in _modelDictionary.Keys)
            {
                _modelDictionary[key].Dispose();
            }
        }

        private string _currentTargetFilePath;

        private RhinoDoc _targetDoc;

        private List<Guid> _guidsToAdd = new List<Guid>();

        private List<Guid> _guidsToDelete = new List<Guid>();

        private Dictionary<string, List<Guid>> _objectDictionary = new Dictionary<string, List<Guid>>();

        private Dictionary<string, RhinoDoc> _modelDictionary = new Dictionary<string, RhinoDoc>();
    }
}
