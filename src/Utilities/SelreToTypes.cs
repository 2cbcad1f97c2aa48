using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using SelreTo.Types;
using SelreTo.Utilities;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Newtonsoft.Json;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;

namespace SelreTo.Utilities {
    internal static class Files {
        /// <summary>
        /// Check a rhino filepath on why it might not point to a valid 3DM rhino file.
        /// </summary>
        /// <returns>
        /// An empty string if file is okay, otherwise a descriptive message as to why it could not be considered a Valid 3DM File.
        /// </returns>
        public static string WhyRhinoDocIsNull(string filepath) {
            var toReturn = "";
            if (!Path.HasExtension(filepath)) {
                toReturn = "Filepath is missing extension:" + filepath;
                return toReturn;
            }
            // The match is case-sensitive, so a path ending in ".3DM" gets this message, not the
            // missing-file one. The extension checks come before the existence check, so the
            // message names the first rule broken.
            if (!filepath.EndsWith(".3dm")) {
                toReturn = "Filepath does not point to a 3DM file:" + filepath;
                return toReturn;
            }
            // Existence is checked last, so a wrong extension is reported even when the file also
            // does not exist.
            if (!File.Exists(filepath)) {
                toReturn = "File could not be found at this path: " + filepath;
            }
            return toReturn;
        }

        /// <summary>
        /// Test whether a file path can be written to
        /// </summary>
        /// <param name="filePath">The path to test</param>
        /// <returns>True if path is writeable.</returns>
        internal static bool FilePathIsWriteable(string filePath) {
            // A path with no file counts as writeable without checking its folder. Folder handling
            // is left to the callers.
            if (!File.Exists(filePath)) {
                return true;
            }

            var success = true;
            try {
                // Opening with FileShare.None fails while any other process holds the file, which
                // is how a locked file is detected. OpenOrCreate on an existing file does not
                // truncate it, so the content is kept.
                File.Open(filePath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None).Close();
            } catch (Exception) {
                success = false;
            }

            return success;
        }

        /// <summary>
        /// Checks whether the folder portion of a string exists, creates it if it does not.
        /// </summary>
        /// <param name="filePath">File path containing folders.</param>
        /// <returns>True if folders exists or were created, false if folder could not be created.</returns>
        private static bool CheckOrCreateFolder(string filePath) {
            // GetDirectoryName returns null for a root path and an empty text for a bare file
            // name; neither names a folder to check or create.
            var directoryPath = Path.GetDirectoryName(filePath);
            if (string.IsNullOrEmpty(directoryPath)) {
                return false;
            }

            if (Directory.Exists(directoryPath)) {
                return true;
            }

            if (directoryPath != null) {
                Directory.CreateDirectory(directoryPath);
            }

            return true;
        }

        /// <summary>
        /// Verify whether the supplied path is valid to be set to a reference file. Requires file exist and have .3dm extension
        /// </summary>
        /// <param name="filepath">The path to test</param>
        /// <returns>True if valid</returns>
        internal static bool FilePathIsValidRhinoReference(string filepath) {
            return File.Exists(filepath) && filepath.EndsWith(".3dm");
        }

        /// <summary>
        /// Determines whether the supplied path is valid to be set as the reference file, can be new or existing with write access.
        /// </summary>
        /// <param name="filepath">Path to a .3dm file that may be new or already exist.</param>
        /// <param name="createFolder">If true and folder does not exist, creates it.</param>
        /// <returns>True if filepath is valid to either be an existing 3DM file, or a filepath that could be created.</returns>
        public static bool FilePathIsValidToWriteRhinoFile(string filepath, bool createFolder = false) {
            if (!filepath.EndsWith(".3dm")) {
                return false; // Invalid File Extension
            }

            // When createFolder is false, reaching the next line means the folder already exists,
            // so CheckOrCreateFolder only confirms it.
            if (!createFolder && !Directory.Exists(Path.GetDirectoryName(filepath))) {
                return false; // does not exist and shouldn't create filepath
            }

            // An existing file must be free of locks. A new file only needs its folder, which is
            // created here when allowed.
            return File.Exists(filepath) ? FilePathIsWriteable(filepath) : CheckOrCreateFolder(filepath);
        }

        /// <summary>
        /// Will merge the objects of an arbitrary set of source files into a destination file.
        /// All objects from the source files will be added to the destination file if the destination
        /// file exists, in which case all additions will be merged into it.
        /// </summary>
        /// <param name="sourceFiles">The source file paths we want to merge</param>
        /// <param name="destinationFile">The destination file we want to merge the source files into</param>
        /// <param name="bakeSettings">Any baking settings for the destinationFile</param>
        /// <param name="networkSave">If true, all saves will be local refs then copied.</param>
        /// <param name="version">The rhino version, a value 0 will attempt to use the last file version of the destination file</param>
        /// <returns>Returns true if merge was successful.</returns>
        public static bool MergeFiles(IEnumerable<string> sourceFiles, string destinationFile,
            BakeSettings bakeSettings, bool networkSave = false, int version = 0) {
            var fileMerger = new Types.ObjectHandlers.FileMerger(
                sourceFiles, destinationFile, bakeSettings
            );

            return fileMerger.MergeFiles(networkSave, version);
        }
        /// <summary>
        /// Replacement for save to destination path to avoid issues of repeated saved to a directory on the network.
        /// </summary>
        public static bool NetworkSave(RhinoDoc rhinoDoc, string destinationPath, int version = 7, Rhino.FileIO.FileWriteOptions options = null) {
            // Attempt to save to a local directory first then copy to network
            var tempDir = Path.GetTempPath(); //  C:\Users\username\AppData\Local\Temp
            var fileName = Path.GetFileName(destinationPath);
            // The temporary copy takes the destination's file name, so "\\server\share\a.3dm" is
            // first written to "%TEMP%\a.3dm".
            tempDir = Path.Combine(tempDir, fileName);
            // A version of 0 or below falls back to the version the document was read with. Write
            // options, when given, are used as they are, their version included.
            var successSave = options != null ? rhinoDoc.Write3dmFile(tempDir, options) : rhinoDoc.SaveAs(tempDir, version > 0 ? version : rhinoDoc.ReadFileVersion());
            // A failed save leaves nothing of this document to copy.
            if (!successSave) return false;
            // The copy overwrites any existing destination, and the local temporary file is
            // removed right after.
            File.Copy(tempDir, destinationPath, true);
            File.Delete(tempDir);
            return (successSave && File.Exists(destinationPath));
        }
    }

    /// <summary>
    /// Class dealing with filtering tree or list, uses the values of a key.
    /// </summary>
    internal static class Filter {
        /// <summary>
        /// An enum for various data to filter on
        /// </summary>
        public enum FilterType {
            Key,
            Layer,
            BakeName,
            Type,
            Names
        }

        public static List<T> FilterGeoGoo<T>(IEnumerable<T> geometricGoos, FilterType filterType, string patternToMatch,
                                              out List<T> inverseList,
                                              bool caseSensitive = false, bool returnNulls = false, bool invertFilter = false)
            where T : class, IGH_GeometricGoo {
            var toReturn = new List<T>();
            inverseList = new List<T>();
            // Empty input gives two empty lists.
            if (!geometricGoos.Any()) {
                return toReturn;
            }
            Func<T, string> filterFunction;
            switch (filterType) {
                case FilterType.BakeName:
                    filterFunction = obj => Attributes.GetBakeName(obj.GetAttributes());
                    break;
                case FilterType.Layer:
                    filterFunction = Attributes.GetFullLayerPath;
                    break;
                case FilterType.Type:
                    // The lambda captures this copy, not patternToMatch, because patternToMatch is
                    // overwritten on the next lines. Without the copy the type test would compare
                    // against "True".
                    var match = patternToMatch;
                    filterFunction = obj => Attributes.IsGeometryTypeMatch(obj, match).ToString();
                    // The type filter turns each object into "True" or "False", so the match
                    // pattern becomes "True" and the shared match loop below can serve every
                    // filter type.
                    patternToMatch = "True";
                    break;
                case FilterType.Names:
                    filterFunction = obj => obj.GetAttributes().Name;
                    break;
                case FilterType.Key:
                default:
                    // Key filtering is not handled by this method and throws.
                    throw new ArgumentOutOfRangeException($"Filter Type {filterType} has not been implemented");
            }

            // With returnNulls, both lists keep the input length and a null stands in the other
            // list at each position. For example, input [a, b] where only a matches gives [a,
            // null] and [null, b], so the items stay index-aligned with the source.
            if (returnNulls) {
                foreach (var obj in geometricGoos) {
                    if (Attributes.IsTextMatch(filterFunction(obj), patternToMatch, caseSensitive)) {
                        toReturn.Add(!invertFilter ? obj : default);
                        inverseList.Add(!invertFilter ? default : obj);
                    } else {
                        toReturn.Add(invertFilter ? obj : default);
                        inverseList.Add(invertFilter ? default : obj);
                    }
                }
            } else {
                foreach (var obj in geometricGoos) {
                    if (Attributes.IsTextMatch(filterFunction(obj), patternToMatch, caseSensitive)) {
                        (invertFilter ? inverseList : toReturn).Add(obj);
                    } else {
                        (invertFilter ? toReturn : inverseList).Add(obj);
                    }
                }
            }
            return toReturn;
        }
        /// <summary>
        /// Will filter a Grasshopper Tree containing Goo Types based on an attribute key and value, optionally can be case-sensitive and can also
        /// invert the tree, i.e. the objects that did not match the key and value would be returned instead.
        /// </summary>
        /// <param name="sourceGoo">A Tree from the Grasshopper interface</param>
        /// <param name="searchKey">The user text key to search</param>
        /// <param name="searchValue">The value for the key to match</param>
        /// <param name="inverseTree">A tree for the list of objects that did not match the key and value</param>
        /// <param name="caseSensitive">Whether the match should be case sensitive</param>
        /// <param name="invert">Whether to invert the results, i.e. return items that did not match the criteria</param>
        /// <typeparam name="T">The type that will be returned</typeparam>
        /// <returns>Tree of items that did (or did not) match the criteria</returns>
        public static GH_Structure<IGH_Goo> BySingleKeyValue<T>(GH_Structure<IGH_Goo> sourceGoo, string searchKey, string searchValue, out GH_Structure<IGH_Goo> inverseTree, bool caseSensitive = false, bool invert = false) where T : IGH_Goo {
            var toReturn = new GH_Structure<IGH_Goo>();
            inverseTree = new GH_Structure<IGH_Goo>();
            // Each distinct goo is read once and reused for every branch it appears in. Keys
            // follow the goo's own equality, so duplicates share one lookup.
            var sourceAttDictionary = new Dictionary<IGH_Goo, string>();
            foreach (IGH_Goo goo in sourceGoo) {
                if (!sourceAttDictionary.ContainsKey(goo)) {
                    sourceAttDictionary.Add(goo, Attributes.GetUserString(goo, searchKey));
                }
            }

            // Output paths mirror the source paths, and each item goes to exactly one of the two
            // trees.
            foreach (var path in sourceGoo.Paths) {
                foreach (var item in sourceGoo.get_Branch(path)) {
                    if (Attributes.IsTextMatch(sourceAttDictionary[item], searchValue, caseSensitive) != invert) {
                        toReturn.Append(item, path);
                        continue;
                    }
                    inverseTree.Append(item, path);
                }
            }

            return toReturn;
        }
        public static GH_Structure<IGH_Goo> ByKeyValueList<T>(GH_Structure<IGH_Goo> sourceGoo, List<string> searchKeys, List<string> searchValues, out GH_Structure<IGH_Goo> inverseTree, bool caseSensitive = false, bool invert = false) where T : IGH_Goo {
            // The counts must be equal even when there is only one key.
            if (searchValues.Count != searchKeys.Count) {
                throw new ArgumentOutOfRangeException($"If there is more than one key, then the number of values should match.");
            }
            var toReturn = new GH_Structure<IGH_Goo>();
            inverseTree = new GH_Structure<IGH_Goo>();
            // A single key/value pair is handed to the single-key filter with the same options.
            if (searchKeys.Count == 1 && searchValues.Count == 1) {
                return BySingleKeyValue<T>(sourceGoo, searchKeys[0], searchValues[0],
                    out inverseTree, caseSensitive, invert);
            }
            // Each array holds the goo's values in searchKeys order, so index keyI lines up with
            // searchValues[keyI].
            var sourceAttDictionary = new Dictionary<IGH_Goo, string[]>();

            foreach (IGH_Goo goo in sourceGoo) {
                if (!sourceAttDictionary.ContainsKey(goo)) {
                    var att = goo.GetAttributes();
                    var attArray = searchKeys
                        .Select(key => att.GetUserString(key))
                        .ToArray();
                    sourceAttDictionary.Add(goo, attArray);
                }
            }
            foreach (var path in sourceGoo.Paths) {
                foreach (var item in sourceGoo.get_Branch(path)) {
                    var isMatch = true;
                    // Every key must match (AND). The loop stops at the first key that fails.
                    for (var keyI = 0; keyI < searchValues.Count; keyI++) {
                        if (!Attributes.IsTextMatch(sourceAttDictionary[item][keyI], searchValues[keyI], caseSensitive)) {
                            isMatch = false;
                            break;
                        }
                    }

                    if (isMatch != invert) {
                        toReturn.Append(item, path);
                    } else {
                        inverseTree.Append(item, path);
                    }
                }
            }

            return toReturn;
        }
        public static GH_Structure<IGH_Goo> ByKeyValueTree<T>(GH_Structure<IGH_Goo> sourceGoo, List<string> searchKeys, GH_Structure<GH_String> searchValues, out GH_Structure<IGH_Goo> inverseTree, bool caseSensitive = false, bool invert = false) where T : IGH_Goo {
            inverseTree = new GH_Structure<IGH_Goo>();
            var toReturn = new GH_Structure<IGH_Goo>();
            // Exactly one key and one value across the whole values tree goes to the single-key
            // filter.
            if (searchKeys.Count == 1 && searchValues.DataCount == 1) {
                return BySingleKeyValue<T>(sourceGoo, searchKeys[0],
                    searchValues.get_FirstItem(true).ToString(), out inverseTree, caseSensitive, invert);
            }

            // Only a single-branch value tree is supported. Its items are read in order as one
            // value per key.
            if (searchValues.PathCount == 1) {
                var v = searchValues.get_Branch(0);
                if (searchKeys.Count > 1 && v.Count != searchKeys.Count) {
                    throw new ArgumentException("If more than one key is used, the number of values must match");
                }

                // With one key and several values in the branch, the counts differ and nothing is
                // returned here.
                if (v.Count == searchKeys.Count) {
                    var keyValues = v
                        .Cast<GH_String>()
                        .Select(ghString => ghString.ToString())
                        .ToList();
                    return ByKeyValueList<T>(sourceGoo, searchKeys, keyValues, out inverseTree, caseSensitive, invert);
                }
            }

            // Any other shape of values gives an empty result, and the inverse tree is empty too.
            toReturn = new GH_Structure<IGH_Goo>();
            return toReturn;
        }
        /// <summary>
        /// Will filter a list of items containing Goo Types based on an attribute key and value, optionally can be case-sensitive and can also
        /// invert the list, i.e. the objects that did not match the key and value would be returned instead.
        /// </summary>
        /// <param name="sourceGoo">List of Goo class types</param>
        /// <param name="searchKeys">List of user-text keys to search</param>
        /// <param name="values">List of values for the key to match</param>
        /// <param name="inverseList">List of the objects that did not match the key and value</param>
        /// <param name="caseSensitive">Whether the match should be case sensitive</param>
        /// <param name="invert">Whether to invert the results, i.e. return items that did not match the criteria</param>
        /// <typeparam name="T">The type that will be returned</typeparam>
        /// <returns>List of items that did (or did not) match the criteria</returns>
        public static List<T> ByKeyValue<T>(List<T> sourceGoo, List<string> searchKeys, List<string> values, out List<T> inverseList, bool caseSensitive = false, bool invert = false) where T : IGH_Goo {
            var toReturn = new List<T>();
            inverseList = new List<T>();
            if (searchKeys.Count == 0) {
                throw new Exception("Filtering did not receive any keys.");
            }
            // One key with several values is allowed, and any of those values then matches. With
            // more than one key the counts must be equal.
            if (searchKeys.Count != values.Count && searchKeys.Count > 1) {
                throw new Exception("Key and Value lists were not compatible.");
            }

            foreach (var goo in sourceGoo) {
                var isMatch = false;
                
                var att = goo.GetAttributes();
                if (searchKeys.Count == 1) {
                    // The key "*" matches every item, whatever the values are.
                    if (searchKeys[0].Equals("*")) {
                        isMatch = true;
                    } else {
                        var attValue = att.GetUserString(searchKeys[0]);
                        // With a single key, the values are alternatives (OR): the first match is
                        // enough.
                        foreach (var value in values) {
                            if (!Attributes.IsTextMatch(attValue, value, caseSensitive)) {
                                continue;
                            }
                            isMatch = true;
                            break;
                        }
                    }
                } else {
                    isMatch = true;
                    // key count > 1, match key,value first key with first value, second with second, etc.
                    for (var i = 0; i < searchKeys.Count; i++) {
                        var attValue = att.GetUserString(searchKeys[i]);
                        // With several keys, every key/value pair must match (AND). Once isMatch
                        // is false, the && skips further text comparisons.
                        isMatch = isMatch && Attributes.IsTextMatch(attValue, values[i], caseSensitive);
                    }
                }

                // Inverting only swaps which list an item goes to, so each item lands in exactly
                // one of the two lists.
                if (invert) {
                    isMatch = !isMatch;
                }

                if (isMatch) {
                    toReturn.Add(goo);
                } else {
                    inverseList.Add(goo);
                }
            }
            return toReturn;
        }
        /// <summary>
        /// Sort two Grasshopper Data structures based on a user key and corresponding values.
        /// </summary>
        /// <param name="filterType">Whether to sort by key value, bake name, or layer</param>
        public static GH_Structure<T> Sort<T>(this GH_Structure<T> sourceGoo, FilterType filterType, out GH_Structure<GH_String> values, string sortingKey = "") where T : class, IGH_Goo {
            var valuesOut = new GH_Structure<GH_String>();
            var outputTree = new GH_Structure<T>();
            // Layer and BakeName sorting do not need sortingKey. Any other filter type leaves
            // testValue empty, so its items are dropped.
            if (filterType == FilterType.Key && string.IsNullOrEmpty(sortingKey)) {
                throw new ArgumentException("If sorting by Key, then a string for the key must be provided.");
            }
            for (var i = 0; i < sourceGoo.PathCount; i++) {
                var path = sourceGoo.Paths[i];
                var pathGoo = sourceGoo.Branches[i];

                var sortDictionary = new Dictionary<string, List<T>>();

                foreach (var goo in pathGoo) {
                    var data = goo.GetSelreToData();
                    var testValue = "";
                    switch (filterType) {
                        case FilterType.Key:
                            testValue = data.Attributes.GetUserString(sortingKey);
                            break;
                        case FilterType.Layer:
                            testValue = data.Layer.FullPath;
                            break;
                        case FilterType.BakeName:
                            testValue = data.Attributes.GetUserString("BakeName");
                            break;
                    }
                    // Items with no value for the sort criterion appear in neither the output tree
                    // nor the values tree.
                    if (string.IsNullOrEmpty(testValue)) {
                        continue;
                    }
                    if (!sortDictionary.ContainsKey(testValue)) {
                        sortDictionary.Add(testValue, new List<T>());
                    }

                    sortDictionary[testValue].Add(goo);
                }

                var sortIndex = 0;
                // Groups are ordered by the sorted key text, not by the order items were first
                // seen. For example, values B, A, B give group A at index 0 and group B (two
                // items) at index 1.
                var sortKeys = sortDictionary.Keys.ToList();
                sortKeys.Sort();
                foreach (var key in sortKeys) {
                    // A tree with only the path {0} becomes flat paths {0}, {1}, …. Otherwise the
                    // group index is appended, so path {2} with two groups gives {2;0} and {2;1}.
                    var indexPath = path.ToString().Equals("{0}") && sourceGoo.PathCount == 1
                        ? new GH_Path(sortIndex)
                        : path.AppendElement(sortIndex);
                    outputTree.AppendRange(sortDictionary[key], indexPath);
                    // The values tree uses the same paths as the output tree, with one key string
                    // per group branch.
                    valuesOut.Append(new GH_String(key), indexPath);
                    sortIndex++;
                }
            }
            values = valuesOut;
            return outputTree;
        }
    }
}
