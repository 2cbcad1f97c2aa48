/*
 * Merges several Rhino files into one new file and saves it to a destination path. Every source
 * path and the destination are checked before any document is opened. Each source is then opened
 * headless in turn, and its layers, block definitions, dimension styles and objects are copied, in
 * that order, into one shared headless result document. Per-source state is reset before each file
 * is copied, and the save version defaults to the version of the first file read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Grasshopper;
using Grasshopper.GUI;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.DocObjects;
using Rhino.DocObjects.Tables;
using SelreTo.Types;

namespace SelreTo.Types.ObjectHandlers
{
    /// <summary>
    /// Combines multiple files into one, overwriting duplicate geometry.
    /// </summary>
    internal class FileMerger : ObjectCourier
    {
        private readonly IEnumerable<string> sourceFilePaths;
        private readonly string destinationPath;

        public FileMerger(IEnumerable<string> filepaths, string destinationFilePath, BakeSettings settings)
        {
            sourceFilePaths = filepaths;
            destinationPath = destinationFilePath;
            BakeSettings = settings;
        }

        /// <summary>
        /// Merge all the files to the originally defined destination.
        /// </summary>
        /// <returns>True for success, if there was no error when trying to save.</returns>
        internal bool MergeFiles(bool networkSave = false, int version = 0)
        {
            // Every source is checked before any document is created, so one bad path throws
            // FileNotFoundException and nothing is opened or written.
            foreach (var path in sourceFilePaths)
            {
                if (Utilities.Files.FilePathIsValidRhinoReference(path) == false)
                {
                    throw new FileNotFoundException($"File '{path}' is not a valid path to a Rhino model", path);
                }
            }
            
            if (Utilities.Files.FilePathIsValidToWriteRhinoFile(destinationPath) == false)
            {
                throw new AccessViolationException("File cannot be written to. Either it is locked, or is not a valid Rhino filepath.");
            }

            // The using declaration disposes the result document when the method returns, which is
            // after SaveAs or NetworkSave has finished with it.
            using var resultDoc = RhinoDoc.CreateHeadless(null);

            foreach (var path in sourceFilePaths)
            {
                using (var reader = RhinoDoc.CreateHeadless(path))
                {
                    // Version 0 takes the version of the first file read.
                    if (version == 0) version = reader.ReadFileVersion();
                    // ReInit runs once per source, because each reader is a different source
                    // document and state from the previous file must not carry over.
                    ReInit();
                    foreach (var layer in reader.Layers)
                    {
                        FindOrAddLayerToRhino(layer, reader, resultDoc);
                    }
                    foreach (var blockDef in reader.InstanceDefinitions)
                    {
                        FindOrAddInstanceDefinition(blockDef, reader, resultDoc, BakeSettings.DuplicateBlockNameMethod);
                    }
                    foreach (var dimStyle in reader.DimStyles)
                    {
                        FindOrAddDimStyle(dimStyle.Id, reader, resultDoc, BakeSettings.DuplicateDimStyle);
                    }
                    // Objects are copied last, after the layers, block definitions and dimension
                    // styles they may refer to are already in resultDoc.
                    foreach (var rhObject in reader.Objects)
                    {
                        AddRhinoObjectToFile(rhObject, reader, resultDoc);
                    }
                }
            }

            // Still zero only when no source was enumerated or the files reported version 0; the
            // result document's own version is then used.
            if (version == 0)
            {
                version = resultDoc.ReadFileVersion();
            }

            // With networkSave left false, a plain SaveAs writes the file; otherwise the save goes
            // through Utilities.Files.NetworkSave with the same version.
            if (networkSave == false)
            {
                return resultDoc.SaveAs(destinationPath, version);
            }

            return Utilities.Files.NetworkSave(resultDoc, destinationPath, version);
        }
    }
}
