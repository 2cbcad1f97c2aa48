using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.DocObjects.Tables;
using ArrayTypeMismatchException = System.ArrayTypeMismatchException;
using Grasshopper.GUI;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Special;
using Grasshopper.Kernel.Types;
using Grasshopper;
using Rhino.FileIO;
using Rhino.Commands;
using SelreTo.Types;
using SelreTo.Types.Blocks;
using SelreTo.Utilities;
using SelreTo.Types.ObjectHandlers;

namespace SelreTo.Types.ObjectHandlers
{
  internal class BakeUtility : ObjectCourier
  {
    private RhinoDoc _targetDoc;

    /// <summary>
    /// Bakes each goo with its matching SelreToData, stamps the new objects, then deletes objects
    /// that already carried the bake name. The old objects are looked up before baking and deleted
    /// only after every bake succeeds, so a failed bake throws and leaves them in place.
    /// </summary>
    public List<System.Guid> Bake<T>(RhinoDoc rhinoDoc, List<T> geometricGoos, List<SelreToData> selreToDatas, string bakeName = "", BakeSettings bakeSettings = null, bool overwriteBakeNames = true, GH_Document callingDocument = null) where T: IGH_GeometricGoo
    {
      var result = new List<Guid>();
      var bakeNameMap = new Dictionary<SelreToData, SelreToData>();
      var uniqueBakeData = new HashSet<SelreToData>();

      _targetDoc = rhinoDoc;
      BakeSettings = bakeSettings;

      // A count mismatch is only an error when attributes were supplied; an empty attribute list
      // means one shared default is used for every goo.
      if (geometricGoos.Count == selreToDatas.Count == false)
      {
        if (selreToDatas.Count > 0)
        {
          throw new System.ArgumentException("There must be an equal number of objects and attributes.");
        }
      }

      // One SelreToData instance is added once per goo, so every index maps to the same key and
      // it is synced to the document only once.
      if (selreToDatas.Count == 0)
      {
        var tempSelreToData = new SelreToData();

        tempSelreToData.Attributes.SetUserString("BakeName", bakeName);

        foreach(var geoGoo in geometricGoos)
        {
          selreToDatas.Add(tempSelreToData);
        }

        bakeNameMap.Add(tempSelreToData, tempSelreToData);
        uniqueBakeData.Add(tempSelreToData);
      }
      else
      {
        foreach (var data in selreToDatas)
        {
          // Duplicate SelreToData entries share one updated copy, so each distinct attribute set
          // is synced once however many goos use it.
          if (bakeNameMap.ContainsKey(data) == false)
          {
            // Earlier BakeName keys are cleared on the copy that gets baked; the caller's data is
            // left as it was.
            var updatedData = new SelreToData(data);
            
            foreach(var key in data.Attributes.GetUserStrings().AllKeys)
            {
              if (key.Contains("BakeName"))
              {
                updatedData.Attributes.SetUserString(key, null);
              }
            }

            updatedData.Attributes.SetUserString("BakeName", bakeName);
            
            bakeNameMap.Add(data, updatedData);
            uniqueBakeData.Add(updatedData);
          }
        }
      }

      // Stays empty when overwriting is off, which makes the final delete a no-op.
      var existingObjectsMatchingBakeName = Array.Empty<RhinoObject>();
      if (overwriteBakeNames)
      {
        // Queried before baking; querying afterwards would also match the objects about to be
        // baked and delete them.
        existingObjectsMatchingBakeName = Utilities.Bake.GetExistingGuids(rhinoDoc, bakeName);
      }

      foreach (var data in uniqueBakeData)
      {
        // Layers and other table entries referenced by the attributes must exist in the target
        // document before any object is added with them.
        data.SyncToDocument(rhinoDoc, bakeSettings);
      }

      foreach (var geometricGoo in geometricGoos)
      {
        //Ensure types are re-cast correctly
        Utilities.Bake.CheckGeometricGooIsValid(geometricGoo);
        ProcessGeometricGoo(geometricGoo);
      }

      // Reached when selreToDatas started empty and was filled once per goo, so the counts are
      // equal by then; with supplied data the earlier check already guarantees equality.
      if (geometricGoos.Count != selreToDatas.Count)
      {
        throw new Exception("Geometry could not be resolved.");
      }

      var guid = Guid.Empty;
      // _bakeReadyGoos is indexed the same as selreToDatas, which assumes each goo adds exactly
      // one entry. The list is never cleared here, so reusing this instance on a second call would
      // offset the indices.
      for (int i = 0; i < _bakeReadyGoos.Count; i++)
      {
        // Clearing ObjectId on the attributes that are handed in keeps the bake from reusing an
        // earlier id.
        guid = Guid.Empty;

        bakeNameMap[selreToDatas[i]].Attributes.ObjectId = guid;
        var successfullyBaked = _bakeReadyGoos[i].BakeGeometry(_targetDoc, bakeNameMap[selreToDatas[i]].Attributes, out guid);
        // Any single failure aborts the whole call; objects already baked in this loop stay in the
        // document and the old objects are not deleted.
        if (guid != System.Guid.Empty && successfullyBaked)
        {
          result.Add(guid);
        }
        else
        {
          throw new System.Exception("selreTo could not bake an object: " + _bakeReadyGoos[i]);
        }
      }

      var userName = System.Environment.UserName;
      var date = System.DateTime.UtcNow;
      // UniversalSortableDateTimePattern gives a form such as 2024-01-31 09:05:00Z, which sorts as
      // text; the time is UTC.
      var bakeDate = date.ToString(System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.UniversalSortableDateTimePattern);
      // "None" marks a bake with no calling document; "Unnamed File" marks a document whose
      // display name is empty.
      var script = callingDocument == null ? "None" : callingDocument.DisplayName;
      script = string.IsNullOrEmpty(script) ? "Unnamed File" : script;

      foreach (var guidToStampWithData in result)
      {
        var obsWithGuid = rhinoDoc.Objects.FindId(guidToStampWithData);
        if (obsWithGuid != null)
        {
          obsWithGuid.Geometry.SetUserString("OBJECT_GUID", guidToStampWithData.ToString());
          obsWithGuid.Geometry.SetUserString("BAKE_USER", userName);
          obsWithGuid.Geometry.SetUserString("BAKE_DATE", bakeDate);
          obsWithGuid.Geometry.SetUserString("BAKE_SCRIPT", script);
        }
      }

      DeleteObjects(rhinoDoc, existingObjectsMatchingBakeName);

      return result;
    }
    /// <summary>
    /// Deletes with quiet set to true, so locked or hidden objects are removed as well.
    /// </summary>
    internal void DeleteObjects(RhinoDoc rhinoDoc, RhinoObject[] existingObjects)
    {
      foreach (var existingObject in existingObjects)
      {
        var objRef = new ObjRef(existingObject);
        rhinoDoc.Objects.Delete(objRef, true, true);
      }
    }

    /// <summary>
    /// Order matters: the specific SelreTo types are matched before the general generic cases, and
    /// IGH_BakeAwareData is only a fallback for any other bakeable goo. Each branch should add
    /// exactly one entry to _bakeReadyGoos.
    /// </summary>
    public void ProcessGeometricGoo(IGH_GeometricGoo geometricGoo)
    {
      switch (geometricGoo)
      {
        case SelreToGhost efgh:
          {
            Visit(efgh);
            break;
          }
        case SelreToAttributedGeometry efAg:
          {
            Visit(efAg);
            break;
          }
        case SelreToBlock efbl:
          {
            Visit(efbl);
            break;
          }
        case SelreToGeometricGoo<GeometryBase> efGeoBase:
          {
            Visit(efGeoBase);
            break;
          }
        case SelreToGeometricGoo<AnnotationBase> efAnnoBase:
          {
            Visit(efAnnoBase);
            break;
          }
        case SelreToGeometricGoo<TextEntity> efText:
          {
            Visit(efText);
            break;
          }
        case SelreToGeometricGoo<Rhino.Geometry.LinearDimension> efLinearDimGoo:
          {
            Visit(efLinearDimGoo);
            break;
          }
        case SelreToGeometricGoo<Rhino.Geometry.AngularDimension> efAngularDimGoo:
          {
            Visit(efAngularDimGoo);
            break;
          }
        case SelreToGeometricGoo<Rhino.Geometry.RadialDimension> efRadialDimGoo:
          {
            Visit(efRadialDimGoo);
            break;
          }
        case SelreToGeometricGoo<Rhino.Geometry.Leader> efLeadererGoo:
          {
            Visit(efLeadererGoo);
            break;
          }
        case IGH_BakeAwareData bakeableGhGoo:
          {
            if (geometricGoo is SelreToGeometricGoo<AnnotationBase> bakeableAnnoGoo)
            {
              Visit(bakeableAnnoGoo);
            }
            _bakeReadyGoos.Add((IGH_BakeAwareData)geometricGoo.DuplicateGeometry());
            break;
          }
        default:
          {
            // Throws for goo that is neither an SelreTo type nor bake-aware, which aborts the
            // whole bake before anything is added.
            throw new ArrayTypeMismatchException($"The object is type {geometricGoo.TypeName} and cannot be baked.");
          }
      }
    }
    public void Visit(SelreToGhost efGhost)
    {
      if (BakeSettings.AutoManifest == false)
      {
        throw new ArrayTypeMismatchException("Ghost Geometry needs to be Manifested before baking, or set your Bake Settings to Auto-Manifest.");
      }

      // Each source file is opened headless only once and then cached for every ghost from that
      // file.
      if (_rhinoDocDictionary.ContainsKey(efGhost.SourceFilePath) == false)
      {
        _rhinoDocDictionary.Add(efGhost.SourceFilePath, RhinoDoc.CreateHeadless(efGhost.SourceFilePath));
      }
      var manifestedGoo = efGhost.Manifest(_rhinoDocDictionary[efGhost.SourceFilePath]);
      // The manifested goo goes back through dispatch so it is routed by its real type.
      ProcessGeometricGoo(manifestedGoo);
    }
    public void Visit(SelreToBlock efBlock)
    {
      // The selreTo model of the target document decides whether the block definition is already
      // present.
      var bufModel = GlobalModelReference.GetOrLoadSelreToModel(_targetDoc, false);

      if (bufModel.InstanceDefinitionTable.Contains(efBlock.SelreToInstanceDefinition))
      {
        _bakeReadyGoos.Add(efBlock);
      }
      else
      {
        // Without AutoPush a missing definition is an error; with it the definition is pushed to
        // the target before the block is queued.
        if (BakeSettings.AutoPush)
        {
          efBlock.SelreToInstanceDefinition.SyncToDocument(_targetDoc, BakeSettings.DuplicateBlockNameMethod);
        }
        else
        {
          throw new System.Exception($"selreTo could not find block Definition {efBlock.SelreToInstanceDefinition.Name}. Consider setting Auto-Push to true, or otherwise create the block definition.");
        }
        _bakeReadyGoos.Add(efBlock);
      }

      // Runs in every case, so a definition that already exists is synced too, following
      // DuplicateBlockNameMethod.
      efBlock.SelreToInstanceDefinition.SyncToDocument(_targetDoc, BakeSettings.DuplicateBlockNameMethod);
    }
    public void Visit(SelreToAttributedGeometry efAttGeo)
    {
      switch (efAttGeo.Value)
      {
        case SelreToBlock efBlock:
          {
            Visit(efBlock);
            break;
          }
        case SelreToGeometricGoo<AnnotationBase> efAnn:
          {
            Visit(efAnn);
            break;
          }
        default:
          {
            // Nested attributed geometry is unwrapped by recursion until a leaf value is reached.
            if(efAttGeo.Value is SelreToAttributedGeometry nestedAtt)
            {
              Visit(nestedAtt);
              break;
            }
            _bakeReadyGoos.Add(efAttGeo.DuplicateGeometry() as IGH_BakeAwareData);
            break;
          }
      }
    }
    public void Visit<T>(SelreToGeometricGoo<T> efGeoBase) where T : GeometryBase
    {
      // A referenced block instance is rebuilt from the active document's definition so the
      // definition travels to the target.
      if (efGeoBase.IsReferencedGeometry && efGeoBase.Value is InstanceReferenceGeometry)
      {
        var fileBlock = new SelreToBlock(efGeoBase.ReferenceID, RhinoDoc.ActiveDoc);
        fileBlock.SelreToInstanceDefinition.SyncToDocument(_targetDoc, BakeSettings.DuplicateBlockNameMethod);

        _bakeReadyGoos.Add(fileBlock);
        return;
     }
      if (efGeoBase is SelreToBlock efBlock)
      {
        Visit(efBlock);
        return;
      }
      if (efGeoBase.Value is AnnotationBase annoBase)
      {
        var duplicate = (AnnotationBase)annoBase.Duplicate();
        // The dimension style is mapped from the active document into the target, because the
        // style id alone may not exist there.
        duplicate.DimensionStyleId = FindOrAddDimStyle(annoBase.DimensionStyleId, RhinoDoc.ActiveDoc, _targetDoc, BakeSettings.DuplicateDimStyle);
        // Text height is copied back when the duplicate's height differs after the style change,
        // so the source height wins over the style's height.
        if (annoBase.TextHeight != duplicate.TextHeight)
        {
          duplicate.TextHeight = annoBase.TextHeight;
        }

        if (!(duplicate is TextEntity text))
        {
          _bakeReadyGoos.Add(new SelreToGeometricGoo<AnnotationBase>(duplicate));
          return;
        }

        // Justification, mask and font are copied across for text only; other annotation types
        // keep whatever the duplicate and the new style give them.
        var sourceText = annoBase as TextEntity;
        text.Justification = sourceText.Justification;
        text.TextHorizontalAlignment = sourceText.TextHorizontalAlignment;
        text.TextVerticalAlignment = sourceText.TextVerticalAlignment;
        text.MaskEnabled = sourceText.MaskEnabled;
        text.MaskColorSource = sourceText.MaskColorSource;
        text.MaskColor = sourceText.MaskColor;
        text.MaskOffset = sourceText.MaskOffset;
        text.Font = sourceText.Font;

        _bakeReadyGoos.Add(new SelreToGeometricGoo<AnnotationBase>(text));
        return;
      }

      _bakeReadyGoos.Add(efGeoBase.DuplicateGeometry() as IGH_BakeAwareData);
    }
    public void Visit(SelreToGeometricGoo<AnnotationBase> efAnnoBase)
    {
      var realReference = (SelreToGeometricGoo<AnnotationBase>)efAnnoBase.DuplicateGeometry();
      // Uses the parent style's id, so an annotation that overrides its style is mapped to that
      // parent in the target.
      realReference.Value.DimensionStyleId = FindOrAddDimStyle(efAnnoBase.Value.ParentDimensionStyle.Id, RhinoDoc.ActiveDoc, _targetDoc, BakeSettings.DuplicateDimStyle);
      _bakeReadyGoos.Add(realReference);
    }

    private List<IGH_BakeAwareData> _bakeReadyGoos = new List<IGH_BakeAwareData>();

    private List<(IGH_GeometricGoo, SelreToData)> _bakeReadyTuples = new List<(IGH_GeometricGoo, SelreToData)>();

    private Dictionary<string, RhinoDoc> _rhinoDocDictionary = new Dictionary<string, RhinoDoc>();
  }
}
