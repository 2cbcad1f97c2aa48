using System;
using System.Collections.Generic;
using System.Linq;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;

using SelreTo.Types;
using SelreTo.Types.Blocks;
using SelreTo.Utilities;

namespace SelreTo.Components.Blocks
{
    /// <summary>
    /// Reload linked block definitions from disk at their SourceArchive paths.
    /// Non-block input objects pass through unchanged.
    /// </summary>
    public class Component_ReloadLinkedBlockDefinitions : Types.Components.SelreToComponent
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public Component_ReloadLinkedBlockDefinitions()
            : base("Reload Linked Block Definitions", "ReloadBlk",
                "Reloads linked block definitions from disk. Non-block objects and embedded blocks pass through unchanged.",
                "selreTo", "05 Blocks")
        {
        }

        /// <summary>
        /// Overrides the exposure.
        /// </summary>
        public override GH_Exposure Exposure { get { return GH_Exposure.secondary; } }

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Objects", "O", "Tree of objects containing block instances to reload. Non-blocks and embedded blocks pass through unchanged.", GH_ParamAccess.tree);
        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Objects", "O", "Objects with linked block definitions reloaded from disk", GH_ParamAccess.tree);
            pManager.Register_GenericParam("Definitions", "D", "Unique block definitions that were reloaded");
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">The DA object is used to retrieve from inputs and store in outputs.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            GH_Structure<IGH_Goo> tree = new GH_Structure<IGH_Goo>();
            if (!DA.GetDataTree(0, out tree)) return;

            // Step 1: scan input tree for block instance definitions, group by SourceArchive
            Dictionary<string, (bool embedded, bool layerTypeIsReference)> archiveAttributes =
                new Dictionary<string, (bool, bool)>(StringComparer.OrdinalIgnoreCase);

            foreach (GH_Path path in tree.Paths)
            {
                List<IGH_Goo> branch = tree[path];
                foreach (IGH_Goo item in branch)
                {
                    SelreToBlock block = TryGetBlock(item);
                    if (block?.SelreToInstanceDefinition == null) continue;

                    SelreToInstanceDefinition def = block.SelreToInstanceDefinition;
                    if (string.IsNullOrEmpty(def.SourceArchive)) continue;
                    // The first block seen for an archive decides the options used when it is
                    // reloaded. Later blocks with other settings are ignored.
                    if (archiveAttributes.ContainsKey(def.SourceArchive)) continue;

                    // Capture attributes from the existing definition to preserve on reload
                    bool embedded = def.UpdateType == Rhino.DocObjects.InstanceDefinitionUpdateType.LinkedAndEmbedded;
                    bool layerTypeIsReference = def.LayerStyle == Rhino.DocObjects.InstanceDefinitionLayerStyle.Reference;
                    archiveAttributes[def.SourceArchive] = (embedded, layerTypeIsReference);
                }
            }

            // Step 2: BFS reload — load each batch; push nested paths for next batch
            const bool recursive = true;
            Dictionary<string, SelreToInstanceDefinition> freshDefinitions =
                new Dictionary<string, SelreToInstanceDefinition>(StringComparer.OrdinalIgnoreCase);

            // Reloads level by level: first the archives in the input, then the linked archives
            // nested in what was loaded.
            Dictionary<string, (bool embedded, bool layerTypeIsReference)> currentBatch = archiveAttributes;
            while (currentBatch.Count > 0)
            {
                Dictionary<string, (bool embedded, bool layerTypeIsReference)> nextBatch =
                    new Dictionary<string, (bool, bool)>(StringComparer.OrdinalIgnoreCase);

                foreach (KeyValuePair<string, (bool embedded, bool layerTypeIsReference)> path in currentBatch)
                {
                    string sourceArchive = path.Key;
                    // Archives already loaded are skipped. This ends the loop even when linked
                    // files refer to each other in a cycle.
                    if (freshDefinitions.ContainsKey(sourceArchive)) continue;

                    try
                    {
                        SelreToInstanceDefinition freshDef = Utilities.Blocks.ImportLinkedBlock(
                            sourceArchive, path.Value.embedded, path.Value.layerTypeIsReference);
                        freshDefinitions[sourceArchive] = freshDef;

                        if (recursive)
                            CollectNestedLinkedPaths(freshDef, freshDefinitions, nextBatch);
                    }
                    catch (Exception e)
                    {
                        // A failed import is left out of freshDefinitions, so its blocks pass
                        // through unchanged in step 3 and are not listed in Definitions.
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Could not reload definition from '{sourceArchive}': {e.Message}");
                    }
                }

                currentBatch = nextBatch;
            }

            // Wire nested block references to point to their fresh definitions
            if (recursive)
            {
                // Runs only after every level is loaded, so each nested reference can be matched
                // to a fresh definition no matter which level loaded it.
                foreach (SelreToInstanceDefinition def in freshDefinitions.Values)
                    ReplaceNestedBlocks(def, freshDefinitions);
            }

            // Step 3: preserve tree structure, update SourceArchive blocks, pass-through others
            GH_Structure<IGH_Goo> outputTree = new GH_Structure<IGH_Goo>();
            foreach (GH_Path path in tree.Paths)
            {
                foreach (IGH_Goo item in tree[path])
                {
                    SelreToBlock block = TryGetBlock(item);
                    // Blocks with no archive, or whose archive failed to load, go out as they came
                    // in, at the same path and position.
                    if (block?.SelreToInstanceDefinition == null || string.IsNullOrEmpty(block.SelreToInstanceDefinition.SourceArchive) ||
                        !freshDefinitions.ContainsKey(block.SelreToInstanceDefinition.SourceArchive))
                    {
                        outputTree.Append(item, path); // not a reloadable block — pass through unchanged
                        continue;
                    }

                    SelreToInstanceDefinition freshDef = freshDefinitions[block.SelreToInstanceDefinition.SourceArchive];
                    // The instance transform is kept. Only the definition it points to is swapped.
                    SelreToBlock reloadedBlock = new SelreToBlock(freshDef, block.xForm);

                    // The attribute data is carried over, so attributed blocks stay attributed
                    // after reload.
                    if (item is SelreToAttributedGeometry attGeo)
                        outputTree.Append(new SelreToAttributedGeometry(reloadedBlock, attGeo.SelreToData), path);
                    else
                        outputTree.Append(reloadedBlock, path);
                }
            }
            DA.SetDataTree(0, outputTree);
            // One entry for each archive that loaded, in the order the dictionary enumerates.
            DA.SetDataList(1, freshDefinitions.Values.ToList());
        }
        /// <summary>
        /// Scans attributed geos in freshDef for block instances pointing to external archives
        /// not yet in alreadyLoaded, and adds them to nextBatch for the next BFS level.
        /// </summary>
        private static void CollectNestedLinkedPaths(
            SelreToInstanceDefinition freshDef,
            Dictionary<string, SelreToInstanceDefinition> alreadyLoaded,
            Dictionary<string, (bool embedded, bool layerTypeIsReference)> nextBatch)
        {
            foreach (SelreToAttributedGeometry attGeo in freshDef.AttributedGeos)
            {
                if (!(attGeo.Value is SelreToBlock nestedBlock)) continue;
                if (nestedBlock.SelreToInstanceDefinition is not SelreToInstanceDefinition nestedDef) continue;
                if (string.IsNullOrEmpty(nestedDef.SourceArchive)) continue;
                if (alreadyLoaded.ContainsKey(nestedDef.SourceArchive)) continue;
                // The checks against both alreadyLoaded and nextBatch stop one archive from being
                // queued twice.
                if (nextBatch.ContainsKey(nestedDef.SourceArchive)) continue;

                bool embedded = nestedDef.UpdateType == Rhino.DocObjects.InstanceDefinitionUpdateType.LinkedAndEmbedded;
                bool layerTypeIsReference = nestedDef.LayerStyle == Rhino.DocObjects.InstanceDefinitionLayerStyle.Reference;
                nextBatch[nestedDef.SourceArchive] = (embedded, layerTypeIsReference);
            }
        }

        /// <summary>
        /// Recursively walks attributed geos in def and replaces any nested block instances
        /// that point to externally-linked archives with their fresh counterpart from freshDefinitions.
        /// </summary>
        private static void ReplaceNestedBlocks(SelreToInstanceDefinition def, Dictionary<string, SelreToInstanceDefinition> freshDefinitions)
        {
            for (int i = 0; i < def.AttributedGeos.Count; i++)
            {
                SelreToAttributedGeometry attGeo = def.AttributedGeos[i];
                if (!(attGeo.Value is SelreToBlock nestedBlock)) continue;
                if (nestedBlock.SelreToInstanceDefinition is not SelreToInstanceDefinition nestedDef) continue;
                if (string.IsNullOrEmpty(nestedDef.SourceArchive)) continue;
                if (!freshDefinitions.TryGetValue(nestedDef.SourceArchive, out SelreToInstanceDefinition freshNestedDef)) continue;
                // An entry already on its fresh definition has been walked, so linked files that
                // point at each other end here.
                if (nestedDef == freshNestedDef) continue;

                SelreToBlock newNestedBlock = new SelreToBlock(freshNestedDef, nestedBlock.xForm);
                // The entry in the list is replaced in place, keeping index i, so the order of the
                // definition's geometry does not change.
                def.AttributedGeos[i] = new SelreToAttributedGeometry(newNestedBlock, attGeo.SelreToData);
                // The nested definition is rewired after its entry here is rebuilt.
                ReplaceNestedBlocks(freshNestedDef, freshDefinitions);
            }
        }

        /// <summary>
        /// Returns the SelreToBlock from a goo item, handling direct SelreToBlock,
        /// SelreToAttributedGeometry and object wrappers. Returns null for non-block items.
        /// </summary>
        private static SelreToBlock TryGetBlock(IGH_Goo goo)
        {
            if (goo is SelreToBlock block) return block;
            if (goo is SelreToAttributedGeometry attGeo && attGeo.Value is SelreToBlock attBlock) return attBlock;
            // Blocks wrapped in a generic GH_ObjectWrapper count as blocks too. In step 3 such an
            // item is replaced by a bare SelreToBlock.
            if (goo is GH_ObjectWrapper wrapper && wrapper.Value is SelreToBlock wrapBlock) return wrapBlock;
            return null;
        }

        /// <summary>
        /// Provides an Icon for the component.
        /// </summary>
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Properties.Resources.ef_Reload_Block_Definitions;
            }
        }

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("F7A3B2C1-9D4E-4F5A-8B6C-1E2D3A4F5B6C"); }
        }
    }
}
