/*
 * Grasshopper component that outputs Rhino block instances whose definition name matches a text
 * pattern, and can also return matched blocks that sit inside other blocks. SolveInstance stores
 * the indexes of matching definitions in definitionIndices, keeps the document instances of those
 * definitions and converts each one to regular or ghost geometry goo. With nesting on, instances
 * of definitions that contain a matched one go to GetNestedBlocks. That method reads
 * definitionIndices and recurses through the nesting levels, composing placement transforms.
 * Nested results are appended after the top-level ones.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using SelreTo.Interaction;
using SelreTo.Properties;
using SelreTo.Types;
using SelreTo.Types.Blocks;
using SelreTo.Types.Components;
using SelreTo.Utilities;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.DocObjects;

namespace SelreTo.Components.Reference
{
    public class Component_RefBlockName : SelreToReferenceComponent
    {
        #region Private Fields

        /// <summary>
        /// Indexes of the definitions whose names match the current input. It is rebuilt on each
        /// solve and read by GetNestedBlocks, so it must be filled before that method runs.
        /// </summary>
        internal HashSet<int> definitionIndices = new HashSet<int>();

        #endregion Private Fields

        #region Public Constructors

        /// <inheritdoc />
        public Component_RefBlockName() : base("Reference Block by Name", "RefBlock",
                                               "Reference Block Instance by Block Name", "selreTo", "01 Reference")
        {
            // SolveInstance reads the name from index 0, or from index 1 when _hasFilePaths is
            // set, so up to two inputs are allowed.
            MaxNumberOfInputs  = 2;
            BaseNumberOfInputs = 1;
            AddToggleState("getNestedBlocks", "Get Nested Blocks", "", "+ Nested",
                           "If checked, nested blocks will also be returned.", false);
        }

        #endregion Public Constructors

        #region Protected Methods

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Block Name", "[]BN",
                                      "Block Names to reference. Connect Value list to populate with names of blocks in the active document.",
                                      GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.Register_GenericParam("Block Instances", "B", "Referenced Block(s)", GH_ParamAccess.list);
            // Called here, after the input is registered, because it binds to Params.Input[0].
            RegisterAutoFills();
        }

        /// <inheritdoc />
        internal override void RegisterAutoFills()
        {
            AutoFillValueList.RegisterParam(Params.Input[0], AutoFillValueList.ValueListType.BlockDefinitions);
        }

        /// <inheritdoc />
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            AssignRhinoDoc(ref _rhinoDoc, DA);
            if (!_validInputs) return;

            string Name          = "*";
            bool   getNestedData = booleanToggles[1].State;

            // Name defaults to "*", but if no value arrives the solve stops with no output set.
            if (!DA.GetData(_hasFilePaths ? 1 : 0, ref Name)) return;

            // Filter definitions based on user specifications
            // At minimum, the object name will be passed - with "*" in the simplest case
            definitionIndices = new HashSet<int>();

            foreach (var definition in _rhinoDoc.InstanceDefinitions)
                if (Utilities.Attributes.IsTextMatch(definition.Name, Name, CaseSensitive))
                    definitionIndices.Add(definition.Index);

            // Holds definitions that contain a matched definition. A UsesDefinition result of 1 or
            // more means the definition is used, either directly or through deeper nesting.
            var nestedDefs = new HashSet<int>();
            if (getNestedData)
            {
                foreach (var def in _rhinoDoc.InstanceDefinitions)
                {
                    foreach (var index in definitionIndices)
                    {
                        if (def.UsesDefinition(index) >= 1) nestedDefs.Add(def.Index);
                    }
                }
            }

            if (definitionIndices.Count == 0) return;

            // Find all the instance references assigned to the base definitions from above
            List<InstanceObject> blockObjects =
                _rhinoDoc.Objects.GetObjectsByType<InstanceObject>(FilterSettings).ToList();
            List<SelreToAttributedGeometry> references = new List<SelreToAttributedGeometry>();

            // Walks backwards so RemoveAt does not shift entries not yet visited. Nested blocks
            // are gathered before the removal test, so an instance of a non-matching container
            // still yields its matched inner blocks. For example, with Door matched and Wall
            // containing Door, a Wall instance is dropped but its Door copies are added.
            for (int i = blockObjects.Count() - 1; i >= 0; i--)
            {
                if (nestedDefs.Contains(blockObjects[i].InstanceDefinition.Index) && getNestedData)
                {
                    references.AddRange(GetNestedBlocks(blockObjects[i]));
                }

                // if this instance definition isn't in the list, remove it
                if (!definitionIndices.Contains(blockObjects[i].InstanceDefinition.Index))
                {
                    blockObjects.RemoveAt(i);
                }
            }

            List<IGH_GeometricGoo> references_GeoGoo = new List<IGH_GeometricGoo>();
            int                    goo_null_count    = 0;

            foreach (var instance in blockObjects)
            {
                IGH_GeometricGoo geo_goo;

                if (!UseGhostGeometry) geo_goo = Utilities.Convert.RhinoObjectToGeoGoo(instance, _rhinoDoc);
                else geo_goo                   = Utilities.Convert.RhinoObjectToSelreToGhost(instance, _rhinoDoc);

                // A failed conversion is still added as null, so the output keeps one entry per
                // kept instance. The count feeds the warning below.
                if (geo_goo == null) goo_null_count++;
                references_GeoGoo.Add(geo_goo);
            }

            // add nested geometry that came from outside the blockObjects list
            references_GeoGoo.AddRange(references);

            if (goo_null_count > 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
                                  $"{goo_null_count} block(s) failed to load due to invalid geometry. Check Rhino command line for details.");
            }

            // The top-level instances come first, then the nested blocks, which may include nulls
            // for nested loads that failed.
            DA.SetDataList(0, references_GeoGoo);
        }

        #endregion Protected Methods

        #region Protected Properties

        protected override Bitmap Icon => Resources.ef_Reference_Block_by_Name;

        #endregion Protected Properties

        #region Public Properties

        public override Guid ComponentGuid => new Guid("773F97ED-F9E3-4C9C-ACA9-FC5062DFC61F");

        #endregion Public Properties

        /// <summary>
        /// Returns the matched blocks nested in topInstanceObject's definition. Each direct match
        /// gets the parent transform times its own local one, so a parent moved by (10,0,0) holding
        /// a child at (0,5,0) places the child at (10,5,0).
        /// </summary>
        private List<SelreToAttributedGeometry> GetNestedBlocks(InstanceObject topInstanceObject)
        {
            var atts = new List<SelreToAttributedGeometry>();
            var def = topInstanceObject.InstanceDefinition; 
            var xform = topInstanceObject.InstanceXform;
            var model = GlobalModelReference.GetOrLoadSelreToModel(_rhinoDoc, false);

            for (int objectIndex = 0; objectIndex < def.ObjectCount; objectIndex++)
            {
                if (def.Object(objectIndex) is InstanceObject instanceObject)
                {
                    if (definitionIndices.Contains(instanceObject.InstanceDefinition.Index))
                    {
                        try
                        {
                            // Reuses the model's converted definition, or builds one and stores it
                            // so that later copies of the same definition share it.
                            var craftedDefinition =
                                (SelreToInstanceDefinition) model.InstanceDefinitionTable.GetMatch(instanceObject.InstanceDefinition);
                            if (craftedDefinition == null)
                            {
                                craftedDefinition = new SelreToInstanceDefinition(instanceObject.InstanceDefinition, _rhinoDoc);
                                model.InstanceDefinitionTable.AddOrUpdate(instanceObject.InstanceDefinition,
                                                                          craftedDefinition);
                            }

                            var craftedNestedBlock = new SelreToBlock(craftedDefinition, xform * instanceObject.InstanceXform);

                            atts.Add(new SelreToAttributedGeometry(craftedNestedBlock,
                                                                    new SelreToData(instanceObject, _rhinoDoc)));
                        }
                        catch (Exception e)
                        {
                            AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, 
                                              "Failed to load nested block '" + instanceObject.InstanceDefinition.Name + "': " + e.Message);
                            // A null keeps the failed block's place in the results; the recursion
                            // below passes nulls through.
                            atts.Add(null);
                        }
                    }

                    // Recurses into an inner block that contains any matched definition. The
                    // recursive results are placed relative to that inner block, so each one is
                    // then moved by this level's xform. The break keeps a block that uses several
                    // matched definitions from being recursed, and its results duplicated, once
                    // per index.
                    foreach (var i in definitionIndices)
                    {
                        if (instanceObject.InstanceDefinition.UsesDefinition(i) >= 1)
                        {
                            foreach (var attribute in GetNestedBlocks(instanceObject))
                            {
                                attribute?.Transform(xform);
                                atts.Add(attribute);
                            }
                            break;
                        }
                    }
                }
            }

            return atts;
        }
    }
}
