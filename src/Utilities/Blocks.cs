/*
 * Looks up, imports and resolves block definitions as SelreToInstanceDefinition, using the SelreTo
 * model that GlobalModelReference keeps for each Rhino document.
 */
using SelreTo.Types;
using SelreTo.Types.Blocks;
using Rhino;
using Rhino.DocObjects;
using System;
using System.IO;

namespace SelreTo.Utilities
{
    static class Blocks
    {
        public static SelreToInstanceDefinition FindDefinitionInActiveDoc(string name)
        {
            // Returns null when no definition of that name exists or the match is not a
            // SelreToInstanceDefinition.
            var activeSelreToDoc = GlobalModelReference.GetOrLoadSelreToModel(RhinoDoc.ActiveDoc);
            
            var idMatch = activeSelreToDoc.InstanceDefinitionTable.FindByName(name);
            var eleDef = idMatch == null ? null : activeSelreToDoc.InstanceDefinitionTable.GetMatch(idMatch) as SelreToInstanceDefinition;
            
            return eleDef;
        }

        /// <summary>
        /// Checks that the file exists and that its extension is exactly '.3dm' before building a
        /// linked or embedded definition from it. The comparison is case-sensitive, so '.3DM' is
        /// refused.
        /// </summary>
        public static SelreToInstanceDefinition ImportLinkedBlock(string filepath, bool embedded = false, bool layerTypeIsReference = false)
        {
            if (!File.Exists(filepath))
            {
                throw new FileNotFoundException("File {0} could not be found", Path.GetFileName(filepath));
            }

            if (!Path.GetExtension(filepath).Equals(".3dm"))
            {
                throw new FormatException("Must be a Rhino (.3dm) file");
            }
            
            return new SelreToInstanceDefinition(filepath, embedded, layerTypeIsReference);
        }

        internal static SelreToInstanceDefinition GetSelreToInstanceDefinition(InstanceObject instanceObject, RhinoDoc rhinoDoc)
        {
            var selreToDoc = GlobalModelReference.GetOrLoadSelreToModel(rhinoDoc);
            // Maps a placed block's Rhino definition to its counterpart in the document's SelreTo
            // model. Returns null when the match is not a SelreToInstanceDefinition.
            var result = selreToDoc.InstanceDefinitionTable.GetMatch(instanceObject.InstanceDefinition);
            return result as SelreToInstanceDefinition;
        }
    }
}
