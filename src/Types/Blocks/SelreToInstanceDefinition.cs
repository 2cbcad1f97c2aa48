using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

using Rhino;
using Rhino.Geometry;
using Rhino.DocObjects;
using Rhino.FileIO;
using Rhino.DocObjects.Tables;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using GH_IO;
using GH_IO.Serialization;
using static SelreTo.Utilities.Convert;

namespace SelreTo.Types.Blocks
{
	/// <summary>
	/// Wraps a Rhino block definition, or one built in memory, together with its parts and their
	/// attributes. A block is either embedded, with its parts stored, or linked through
	/// SourceArchive.
	/// </summary>
	public class SelreToInstanceDefinition : SelreToModelComponent<InstanceDefinition>, IGH_Goo, GH_ISerializable, IGH_PreviewData
	{
		private SelreToBlock _identityBlock;
		private SelreToBlock identityBlock
		{
			// Created on first use for previews, which draw the definition at the origin with no
			// transform.
			get => _identityBlock ?? (_identityBlock = new SelreToBlock(this, Transform.Identity));
			set => _identityBlock = value;
		}

		public Guid Id { get; }

		/// <summary>
		/// A text string of the path to a file on disk. This could be an absolute path, such as "d:/models/toaster.3dm"
		/// or relative to the current document, such as "./models/toaster.3dm" or "./toaster.3dm".
		/// </summary>
		public string SourceArchive { get; set; }
		/// <summary>
		/// True if the instance definition is defined in the current RhinoDoc session, but not in the Rhino 3dm file itself.
		/// Instance definitions whose IsInWorksession value is true will be written to the Rhino 3dm file in the same
		/// manner that an OLE instance document is written to the file, but will not be loaded back from the Rhino 3dm
		/// file in Read. For instance definitions whose IsInWorksession value is true, the SourceArchive member specifies
		/// the part of instance_file.3dm that locates the instance definition on disk.
		/// </summary>
		internal bool IsInWorksession { get; set; }
		/// <summary>
		/// For instance definitions whose IsInWorksession member is true, FullName contains the full specification of the
		/// instance definition. A full specification of an instance definition includes both the path to instance_file.3dm
		/// (the SourceArchive member of the instance definition), the character ':', and the instance definition
		/// (an alphanumeric string or empty string) that identifies the instance definition within that file.
		/// </summary>
		internal string FullName { get; set; }
		/// <summary>
		/// Name of the instance. In the case of SelreToInstanceDefinitions in a Work Session, Name is the name used for the 
		/// file on disk (see IsInWorkSession)
		/// </summary>
		public string Name { get; set; }

		/// <summary>
		/// The type of update linkage between the instance definition and the object designated by the SourceArchive member.
		/// </summary>
		public InstanceDefinitionUpdateType UpdateType { get; }
		/// <summary>
		/// The layer style of the instance definition.
		/// </summary>
		internal InstanceDefinitionLayerStyle LayerStyle { get; }

		/// <summary>
		/// (Goo is InstanceDefinition) always evaluates false, for SelreToInstanceDefinitions,
		/// so adding this check in to so they know if it is valid as an actual InstanceDefinition 
		/// already in a document
		/// </summary>
		public bool IsInDocument => RhinoDoc.ActiveDoc != null && GlobalModelReference.GetOrLoadSelreToModel(RhinoDoc.ActiveDoc).InstanceDefinitionTable.Contains(this);

		/// <summary>
		/// Matching is done through the model table for the given document, not by comparing Rhino
		/// definition Ids.
		/// </summary>
		public bool IsSynced(RhinoDoc rhinoDoc) => GlobalModelReference.GetOrLoadSelreToModel(rhinoDoc).InstanceDefinitionTable.Contains(this);

		public override bool IsValid => true;
		string IGH_Goo.IsValidWhyNot => IsValid ? string.Empty : (@"This " + TypeName + " is not valid, but I don't know why.");
		public override string ToString() => @"Block Definition: " + Name + (IsInDocument ? "" : "*");
		public override string TypeName => "SelreToInstanceDefinition";
		public override string TypeDescription => "SelreTo Block Definition";

		internal List<SelreToAttributedGeometry> AttributedGeos = new List<SelreToAttributedGeometry>();

		private DateTime _lastRefresh = DateTime.Now;

		internal SelreToInstanceDefinition()
		{
			Id = Guid.NewGuid();
			SourceArchive = string.Empty;
			Name = string.Empty;
		}

		internal SelreToInstanceDefinition(InstanceDefinition instanceDefinition, RhinoDoc sourceRhinoDoc)
		{
			Id = Guid.NewGuid();
			// Worksession names look like "a.3dm : Door". The last piece, "Door", becomes Name; a
			// name without the separator is kept whole.
			string[] parsedDefinitionName = instanceDefinition.Name.Split(new[] { ".3dm : " }, StringSplitOptions.RemoveEmptyEntries);

			if (instanceDefinition.Name.Contains(".3dm : "))
			{
				IsInWorksession = true;
				FullName = instanceDefinition.Name;

			}

			// Throws IndexOutOfRange if the name is empty or is only the separator, because
			// RemoveEmptyEntries then leaves no parts.
			Name = parsedDefinitionName[parsedDefinitionName.Length - 1];

			SourceArchive = String.Intern(instanceDefinition.SourceArchive ?? "");

			UpdateType = instanceDefinition.UpdateType;
			LayerStyle = instanceDefinition.LayerStyle;
			m_value = instanceDefinition;
			LoadGeometry(sourceRhinoDoc);

		}

		public SelreToInstanceDefinition(SelreToInstanceDefinition efInstanceDefinition)
		{
			Id = efInstanceDefinition.Id;
			Name = efInstanceDefinition.Name;
			SourceArchive = String.Intern(efInstanceDefinition.SourceArchive);
			UpdateType = efInstanceDefinition.UpdateType;
			// The parts list is shared with the source, not copied, so editing one changes the
			// other.
			AttributedGeos = efInstanceDefinition.AttributedGeos;
			LayerStyle = efInstanceDefinition.LayerStyle;


		}

		/// <summary>
		/// A stand-alone copy with a new Id, made so a worksession definition can be written into a
		/// document under its own identity.
		/// </summary>
		SelreToInstanceDefinition referenceConversionDefinition;

		private SelreToInstanceDefinition(SelreToInstanceDefinition source, bool _localConversion)
		{
			Id = Guid.NewGuid();
			Name = source.Name;
			SourceArchive = string.Intern(source.SourceArchive ?? string.Empty);
			UpdateType = source.UpdateType;
			AttributedGeos = source.AttributedGeos;
			LayerStyle = source.LayerStyle;

		}


		public SelreToInstanceDefinition(List<IGH_GeometricGoo> geometricGoos, List<SelreToData> selreToDatas, string blockName, Plane basePlane)
		{
			// Attributes may be empty (each part gets default data), a single item (shared by every
			// part), or one per part.
			if (selreToDatas.Count > 1 && selreToDatas.Count != geometricGoos.Count) throw new ArgumentException("If there is more than one Attribute input, then it must be the same length as the Geometry input");

			Id = Guid.NewGuid();
			Name = blockName;
			SourceArchive = string.Empty;
			UpdateType = InstanceDefinitionUpdateType.Static;

			for (int i = 0; i < geometricGoos.Count; i++)
			{
				var efData = selreToDatas.Count > 0 ? new SelreToData(selreToDatas[selreToDatas.Count == 1 ? 0 : i]) : new SelreToData();

				if (!geometricGoos[i].IsValid) throw SelreToException.InvalidObjectException(geometricGoos[i].IsValidWhyNot);


				AttributedGeos.Add(new SelreToAttributedGeometry(
					geometricGoos[i].DuplicateGeometry().Transform(Transform.ChangeBasis(Plane.WorldXY, basePlane)), efData));
			}
		}

		public SelreToInstanceDefinition(string filepath, bool EmbeddedAlso = false, bool layerTypeIsReference = false)
		{
			AttributedGeos = new List<SelreToAttributedGeometry>();
			_lastRefresh = DateTime.Now;

			SelreToModel selreToModel = GlobalModelReference.GetReferenceModel(filepath, true);

			// The parts come from the cached reference model for the file, not from reading the
			// file here.
			AttributedGeos = selreToModel.cachedGeoDict.Values.ToList();

			Id = Guid.NewGuid();
			Name = Path.GetFileNameWithoutExtension(filepath);
			SourceArchive = string.Intern(filepath);

			UpdateType = EmbeddedAlso ? InstanceDefinitionUpdateType.LinkedAndEmbedded : InstanceDefinitionUpdateType.Linked;
			LayerStyle = layerTypeIsReference ? InstanceDefinitionLayerStyle.Reference : InstanceDefinitionLayerStyle.Active;

		}

		internal void Refresh()
		{

			// Refresh runs at most once every 30 seconds, and replaces the parts with those in the
			// file.
			if (DateTime.Compare(_lastRefresh.AddSeconds(30), DateTime.Now) >= 0) return;
			if (this.SourceArchive == null) return;

			var refreshDoc = RhinoDoc.CreateHeadless(SourceArchive);


			AttributedGeos.Clear();
			foreach (var rhinoObject in refreshDoc.Objects)
			{
				IGH_GeometricGoo goo = RhinoObjectToGeoGoo(rhinoObject, refreshDoc);
				SelreToData efData =
					new SelreToData(rhinoObject, refreshDoc);
				AttributedGeos.Add(new SelreToAttributedGeometry(goo, efData));
			}
			_lastRefresh = DateTime.Now;
			refreshDoc.Dispose();
		}


		internal void LoadGeometry(RhinoDoc sourceRhinoDoc)
		{
			if (m_value == null) return;

			var parentDefinition =
				sourceRhinoDoc.InstanceDefinitions.FindId(m_value.Id);


			if (parentDefinition == null) return;

			// The list is replaced only after the Rhino definition is found, so a missing
			// definition leaves the current parts as they are.
			this.AttributedGeos = new List<SelreToAttributedGeometry>();

			var rhinoObjects = parentDefinition.GetObjects();
			foreach (var rhinoObject in rhinoObjects)
			{
				IGH_GeometricGoo goo = RhinoObjectToGeoGoo(rhinoObject, sourceRhinoDoc);
				SelreToData efData = new SelreToData(rhinoObject, sourceRhinoDoc);

				// One invalid object aborts the whole load, and the parts collected so far remain
				// in the new list.
				if (!goo.IsValid) throw SelreToException.InvalidObjectException(goo.IsValidWhyNot);

				AttributedGeos.Add(new SelreToAttributedGeometry(goo, efData));
			}

		}

		private int OverwriteDefinition(InstanceDefinition documentDefinition, RhinoDoc rhinoDoc)
		{
			SelreToModel selreToModel = GlobalModelReference.GetOrLoadSelreToModel(rhinoDoc);

			var index = documentDefinition.Index;
			// A linked definition is reloaded from its file and relinked. An embedded one has its
			// archive link removed and its geometry replaced.
			if (!string.IsNullOrEmpty(SourceArchive))
			{
				rhinoDoc.InstanceDefinitions.UpdateLinkedInstanceDefinition(index, SourceArchive, true, true);
				rhinoDoc.InstanceDefinitions.ModifySourceArchive(index, FileReference.CreateFromFullPath(SourceArchive), this.UpdateType, false);
				rhinoDoc.InstanceDefinitions.FindId(documentDefinition.Id).LayerStyle = LayerStyle;
				index = selreToModel.InstanceDefinitionTable.AddOrUpdate(documentDefinition, this);
				return index;
			}

			List<GeometryBase> embeddedGeos;
			List<ObjectAttributes> embeddedAtts;
			(embeddedGeos, embeddedAtts) = UnpackForEmbeddedBlock(rhinoDoc, ResolveDuplicateNameMethod.Overwrite);

			rhinoDoc.InstanceDefinitions.DestroySourceArchive(documentDefinition, true);
			rhinoDoc.InstanceDefinitions.ModifyGeometry(documentDefinition.Index, embeddedGeos, embeddedAtts);


			selreToModel.InstanceDefinitionTable.AddOrUpdate(documentDefinition, this);

			return index;


		}

		internal int SyncToDocument(RhinoDoc rhinoDoc, ResolveDuplicateNameMethod duplicateResolution)
		{
			SelreToModel selreToModel = GlobalModelReference.GetOrLoadSelreToModel(rhinoDoc);


			// A worksession definition is written through its stand-alone copy, and the resulting
			// Rhino definition is then recorded against this object.
			if (IsInWorksession)
			{
				if (referenceConversionDefinition == null)
					referenceConversionDefinition =
						new SelreToInstanceDefinition(this, true);

				var syncedIndex = referenceConversionDefinition.SyncToDocument(rhinoDoc, duplicateResolution);

				InstanceDefinition syncedDefinition = rhinoDoc.InstanceDefinitions[syncedIndex];

				if (syncedDefinition != null)
				{
					selreToModel.InstanceDefinitionTable.AddOrUpdate(syncedDefinition, this, false);
				}

				return syncedIndex;
			}


			// Syncing again reuses the index already recorded, so nothing is added twice.
			if (selreToModel.InstanceDefinitionTable.Contains(this)) return selreToModel.InstanceDefinitionTable.GetIndex(this);



			var documentDefinition = rhinoDoc.InstanceDefinitions.Find(Name);

			// Name clashes are resolved only against non-reference definitions.
			if (documentDefinition != null && !documentDefinition.IsReference)
				switch (duplicateResolution)
				{
					case ResolveDuplicateNameMethod.ThrowError:
						throw SelreToException.DuplicateComponentName(documentDefinition);
					case ResolveDuplicateNameMethod.Overwrite:
						return OverwriteDefinition(documentDefinition, rhinoDoc);
					case ResolveDuplicateNameMethod.UseExisting:
						selreToModel.InstanceDefinitionTable.AddOrUpdate(documentDefinition, this, false);
						return documentDefinition.Index;
					case ResolveDuplicateNameMethod.AddSuffix:
						throw SelreToException.MissingFeatureException("Adding suffixes to Block Names");
					default:
						throw new ArgumentOutOfRangeException(nameof(duplicateResolution), duplicateResolution, null);
				}


			var tempName = Name;

			if (!string.IsNullOrEmpty(SourceArchive))
			{

				//The Rhino Definition won't be set up correctly unless the definition is current added with some geometry.
				int index = rhinoDoc.InstanceDefinitions.Add(Path.GetFileName(Name), string.Empty, Point3d.Origin
					, new List<GeometryBase> { new Sphere(Plane.WorldXY, 1).ToBrep() });

				var definition = rhinoDoc.InstanceDefinitions.Find(Name);

				rhinoDoc.InstanceDefinitions.ModifySourceArchive(index, SourceArchive, UpdateType, false);

				definition.LayerStyle = LayerStyle;

				selreToModel.InstanceDefinitionTable.AddOrUpdate(definition, this);

				Name = tempName;

				return index;
			}


			// If there are no attributed geos (either loaded into memory, or located in a rhinoDoc file),
			// then something is wrong with this InstanceDefinition.
			if (AttributedGeos.Count == 0 && RhinoDoc.ActiveDoc == null) throw SelreToException.InstanceDefinitionNotFoundException(this);


			List<GeometryBase> geos;
			List<ObjectAttributes> atts;
			(geos, atts) = UnpackForEmbeddedBlock(rhinoDoc, duplicateResolution);

			int definitionIndex = rhinoDoc.InstanceDefinitions.Add(Name, string.Empty, Point3d.Origin, new List<GeometryBase> { new Sphere(Plane.WorldXY, 1).ToBrep() });
			if (definitionIndex == -1) throw SelreToException.InstanceDefinitionNotCreated(Name);
			rhinoDoc.InstanceDefinitions.ModifyGeometry(definitionIndex, geos, atts);

			InstanceDefinition newRhinodef = rhinoDoc.InstanceDefinitions.Find(Name);

			selreToModel.InstanceDefinitionTable.AddOrUpdate(newRhinodef, this);

			identityBlock.SelreToInstanceDefinition = this;

			Name = tempName;
			return definitionIndex;
		}


		private (List<GeometryBase>, List<ObjectAttributes>) UnpackForEmbeddedBlock(RhinoDoc rhinoDoc, ResolveDuplicateNameMethod duplicateResolution)
		{
			List<GeometryBase> geos = new List<GeometryBase>();
			List<ObjectAttributes> atts = new List<ObjectAttributes>();

			foreach (SelreToAttributedGeometry aGeo in AttributedGeos)
			{
				GeometryBase geoBase;

				if (aGeo.Value is SelreToBlock _childBlock)
				{
					// A child block becomes an instance reference to its own synced definition,
					// keeping the child's transform.
					int definitionIndex = _childBlock.SelreToInstanceDefinition.SyncToDocument(rhinoDoc, duplicateResolution);

					geoBase = new InstanceReferenceGeometry(rhinoDoc.InstanceDefinitions[definitionIndex].Id, _childBlock.xForm);

				}
				else
				{
					geoBase = GH_Convert.ToGeometryBase(aGeo.Value);

					if (geoBase == null)
					{
						if (aGeo.Value is ISelreToGeometricGoo _geoGoo)
							geoBase = _geoGoo.Geometry;
					}

					if (geoBase is AnnotationBase _aBase)
					{
						// The dimension style is synced into the document first, so the annotation
						// points at a style that exists there.
						_aBase.DimensionStyleId =
							Utilities.Annotations.SyncDimensionStyle(_aBase.DimensionStyle, rhinoDoc, ResolveDuplicateNameMethod.UseExisting).Id;
					}

				}

				try
				{
					if (geoBase == null)
						throw new InvalidCastException("selreTo could not get geometry from block '" + Name + "'");

					geos.Add(geoBase);
					aGeo.SelreToData.SyncToDocument(rhinoDoc);

					atts.Add(aGeo.SelreToData.Attributes);
				}
				catch (Exception ex)
				{
					// Any failure, including a part with no convertible geometry, stops the whole
					// unpack. The error names the block.
					throw new ApplicationException(
							"selreTo could not create Embedded Block: " + Name + ", with error: " + ex.Message);
				}
			}

			return (geos, atts);
		}

		#region IGH_Goo
		IGH_Goo IGH_Goo.Duplicate()
		{
			return new SelreToInstanceDefinition(this);
		}

		IGH_GooProxy IGH_Goo.EmitProxy() => null;

		bool IGH_Goo.CastFrom(object source) => false;

		bool IGH_Goo.CastTo<T>(out T target)
		{
			// The cast succeeds for SelreToBlock and any base type, giving a block at the origin.
			if (typeof(T).IsAssignableFrom(typeof(SelreToBlock)))
			{
				target = (T)(object)new SelreToBlock(this, Transform.Identity);
				return true;
			}
			target = default(T);
			return false;
		}

		object IGH_Goo.ScriptVariable()
		{
			return this;
		}

		/// <summary>
		/// Writing and reading store nothing and always report success, so a definition is not kept
		/// across saving.
		/// </summary>
		bool GH_ISerializable.Write(GH_IWriter writer) => true;

		bool GH_ISerializable.Read(GH_IReader reader) => true;

		#endregion IGH_Goo

		#region IGH_PreviewData


		public BoundingBox ClippingBox => identityBlock.ClippingBox;

		public void DrawViewportWires(GH_PreviewWireArgs args)
		{
			identityBlock.DrawViewportWires(args);
		}

		public void DrawViewportMeshes(GH_PreviewMeshArgs args)
		{
			identityBlock.DrawViewportMeshes(args);
		}
		#endregion IGH_PreviewData
	}
}
