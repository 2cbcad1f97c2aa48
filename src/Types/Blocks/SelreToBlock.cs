/*
 * Represents a block instance as Grasshopper goo by pairing a SelreToInstanceDefinition with an
 * accumulated transform, and keeps an InstanceReferenceGeometry as the value. An instance comes
 * from a definition and a transform, from a copy, or from an instance object in a Rhino document,
 * in which case the definition is looked up or created and registered in that document's model.
 * Preview data is built on demand from the definition's attributed geometries moved by xForm, and
 * Transform empties it so bounding boxes are rebuilt on the next call. Baking needs the definition
 * to be in the model's definition table already, and Explode turns the block back into transformed
 * parts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino;
using Rhino.DocObjects.Tables;
using Rhino.DocObjects;
using Rhino.Geometry;
using SelreTo.Utilities;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Special;
using Grasshopper.Kernel.Types;


namespace SelreTo.Types.Blocks
{
	public class SelreToBlock : SelreToGeometricGoo<InstanceReferenceGeometry>
	{
		/// <summary>
		/// Shared by reference, so the copy constructor and CastTo-created blocks point at the same
		/// definition and its AttributedGeos list.
		/// </summary>
		public SelreToInstanceDefinition SelreToInstanceDefinition;

		/// <summary>
		/// Placement of the definition's parts; Transform multiplies new transforms onto the left,
		/// so they apply after the existing placement.
		/// </summary>
		public Transform xForm { get; private set; }

		/// <summary>
		/// Default constructor - sets a null Value
		/// </summary>
		public SelreToBlock() { this.xForm = Rhino.Geometry.Transform.Identity; }

		/// <summary>
		/// Copy constructor
		/// </summary>
		/// <param name="sourceSelreToBlock"></param>
		public SelreToBlock(SelreToBlock sourceSelreToBlock)
		{
			if (sourceSelreToBlock == null) return;

			// The reference Guid carries over, so a plain Duplicate still counts as referenced
			// geometry; DuplicateGeometry clears it afterwards.
			this.m_ref_guid = sourceSelreToBlock.m_ref_guid;
			this.SelreToInstanceDefinition = sourceSelreToBlock.SelreToInstanceDefinition;
			this.xForm = sourceSelreToBlock.xForm;
			// An empty list makes IsPreviewLoaded false, so the copy builds its own preview when
			// it is first needed.
			this.PreviewData = new List<IGH_PreviewData>();
			if (sourceSelreToBlock.m_value != null)
				this.m_value = sourceSelreToBlock.m_value.Duplicate() as InstanceReferenceGeometry;
		}

		/// <summary>
		/// New SelreToBlock with a specified Definition and Transform
		/// </summary>
		/// <param name="selreToInstanceDefinition"></param>
		/// <param name="xform"></param>
		public SelreToBlock(SelreToInstanceDefinition selreToInstanceDefinition, Transform xform)
		{
			this.SelreToInstanceDefinition = selreToInstanceDefinition;
			this.xForm = xform;
			// The reference points at the SelreTo definition Id, which is a fresh Guid and not
			// the Id of any Rhino definition.
			this.m_value = new InstanceReferenceGeometry(selreToInstanceDefinition.Id, xform);
		}

		/// <summary>
		/// Constructor for working with Referenced Blocks in a Rhino Document.
		/// </summary>
		internal SelreToBlock(Guid guid, RhinoDoc rhinoDoc)
		{
			LoadGeometry(guid, rhinoDoc);
		}


		/// <summary>
		/// Returns true only when the document is the active one and the object is found there. The
		/// block fields are still filled from a document that is not active.
		/// </summary>
		private bool LoadGeometry(Guid guid, RhinoDoc rhinoDoc)
		{
			this.m_ref_guid = guid;

			// Objects that are not instance objects cast to null, which leaves the definition,
			// transform and value unset.
			var iObject = rhinoDoc.Objects.FindId(m_ref_guid) as InstanceObject;


			if (iObject != null)
			{
				SelreToInstanceDefinition = Utilities.Blocks.GetSelreToInstanceDefinition(iObject, rhinoDoc);

				// The definition is not yet tracked by the model, so one is built from the Rhino
				// definition and registered so that later lookups find it.
				if (SelreToInstanceDefinition == null)
				{
					SelreToModel selreToModel = GlobalModelReference.GetOrLoadSelreToModel(rhinoDoc);

					SelreToInstanceDefinition = new SelreToInstanceDefinition(iObject.InstanceDefinition, rhinoDoc);
					selreToModel.InstanceDefinitionTable.AddOrUpdate(iObject.InstanceDefinition, SelreToInstanceDefinition);
				}

				xForm = iObject.InstanceXform;
				this.m_value = new InstanceReferenceGeometry(SelreToInstanceDefinition.Id, xForm);
			}


			if (!rhinoDoc.Equals(RhinoDoc.ActiveDoc)) return false;

			// If we are dealing witha modfying a geometry that is currently in the Active Document, First try to get the InstanceReferenceGeometry
			if (iObject != null)
				this.m_value = iObject.Geometry as InstanceReferenceGeometry;

			return iObject != null;
		}

		public override bool IsGeometryLoaded => SelreToInstanceDefinition != null;
		public override bool IsPreviewLoaded => PreviewData != null && PreviewData.Count > 0;
		public string DefinitionName => SelreToInstanceDefinition.Name;

		public override BoundingBox ClippingBox => Boundingbox;

		public override BoundingBox GetBoundingBox(Transform xform)
		{
			var bbox = Boundingbox;
			bbox.Transform(xform);
			return bbox;
		}
		public override BoundingBox Boundingbox
		{
			get
			{
				// With no drawable parts the list stays empty, so the box is BoundingBox.Empty and
				// the preview is rebuilt on every call.
				if (!IsPreviewLoaded) SetPreviewData();

				var unionBBox = BoundingBox.Empty;
				foreach (var preview in PreviewData) unionBBox.Union(preview.ClippingBox);
				return unionBBox;
			}
		}


		public override string TypeName => "Block";

		public override string TypeDescription => "Block";

		public override bool IsReferencedGeometry { get { return (m_ref_guid != Guid.Empty); } }

		#region methods
		public override IGH_Goo Duplicate()
		{
			return new SelreToBlock(this);
		}

		public override IGH_GeometricGoo DuplicateGeometry()
		{
			SelreToBlock dup = new SelreToBlock(this);
			// Dropping the Guid makes the copy unreferenced, so LoadGeometry(RhinoDoc) returns
			// false for it.
			dup.m_ref_guid = Guid.Empty; return dup;
		}

		public override void SetPreviewData()
		{

			PreviewData = new List<IGH_PreviewData>();

			foreach (var aGeo in SelreToInstanceDefinition.AttributedGeos)
			{

				// Parts whose transformed copy is not IGH_PreviewData are left out, so they draw
				// nothing and add nothing to the bounding box.
				if (aGeo.DuplicateGeometry().Transform(xForm) is IGH_PreviewData IGHdata)
					PreviewData.Add(IGHdata);
			}

		}

		/// <summary>
		/// The asterisk marks a definition that is not in the active document's definition table.
		/// </summary>
		public override string ToString() => (IsReferencedGeometry ? "Referenced " : "") + (@"Block: " + DefinitionName + (SelreToInstanceDefinition.IsInDocument ? "" : "*"));

		public override IGH_GeometricGoo Transform(Transform xform)
		{
			// Example: with xForm a move by (10,0,0) and xform a 90° turn about Z, the stored
			// origin ends at (0,10,0).
			xForm = xform * xForm;
			base.Transform(xform);
			PreviewData = new List<IGH_PreviewData>();
			return this;
		}

		public override bool BakeGeometry(RhinoDoc rhinoDoc, ObjectAttributes att, out Guid obj_Guid)
		{
			SelreToModel selreToModel = GlobalModelReference.GetOrLoadSelreToModel(rhinoDoc);
			if (!selreToModel.InstanceDefinitionTable.Contains(SelreToInstanceDefinition))
				throw SelreToException.InstanceDefinitionNotFoundException(SelreToInstanceDefinition);

			// The model table index is passed straight to AddInstanceObject as the Rhino
			// definition index.
			var definitionIndex = selreToModel.InstanceDefinitionTable.GetIndex(SelreToInstanceDefinition);


			obj_Guid = rhinoDoc.Objects.AddInstanceObject(definitionIndex, xForm, att);

			return true;

		}

		public List<IGH_GeometricGoo> Explode(bool recursive = false)
		{

			List<IGH_GeometricGoo> SelreToGooList = new List<IGH_GeometricGoo>();

			foreach (SelreToAttributedGeometry g in SelreToInstanceDefinition.AttributedGeos)
			{
				IGH_GeometricGoo goo = g.DuplicateGeometry();

				if (recursive)
				{

					// Working on a further duplicate keeps the definition's stored parts unchanged
					// when a nested block's xForm is rewritten below.
					switch (goo.DuplicateGeometry())
					{
						case SelreToBlock _ef when recursive:
							// Prepending this block's transform places the nested block's parts in
							// this block's space before they are exploded in turn.
							_ef.xForm = xForm * _ef.xForm;
							SelreToGooList.AddRange(_ef.Explode(recursive));
							break;
						case SelreToAttributedGeometry _efGeo when recursive && _efGeo.Value is SelreToBlock _genericEfBlock:
							_genericEfBlock.xForm = xForm * _genericEfBlock.xForm;
							SelreToGooList.AddRange(_genericEfBlock.Explode(recursive));
							break;
						default:
							// Leaf parts are moved by this block's transform and wrapped again
							// with the part's own SelreToData object.
							SelreToGooList.Add(new SelreToAttributedGeometry(goo.Transform(xForm), g.SelreToData));
							break;
					}

				}
				else
				{
					SelreToGooList.Add(new SelreToAttributedGeometry(goo.Transform(xForm), g.SelreToData));
				}
			}
			return SelreToGooList;
		}

		/// <summary>
		/// Blocks without a reference Guid return false and do not touch the document.
		/// </summary>
		public override bool LoadGeometry(RhinoDoc doc) => m_ref_guid != Guid.Empty && LoadGeometry(m_ref_guid, doc);



		#endregion methods



	}
}
