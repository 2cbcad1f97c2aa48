using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using SelreTo.Types;
using SelreTo.Utilities;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Special;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.DocObjects;
using Rhino.Render;

namespace SelreTo.Interaction
{
  /// <summary>
  /// Wires parameters to the value list plugged into their first input so the list refills from the
  /// open model or a file path whenever that parameter's sources change. All state is static and
  /// shared across every canvas, and entries are never removed once added.
  /// </summary>
  internal static class AutoFillValueList
  {
    /// <summary>
    /// Maps the parameter that raises the event to the parameter whose data feeds the list; for the
    /// single-argument and path overloads both are the same parameter.
    /// </summary>
    static Dictionary<IGH_Param, IGH_Param> paramDictionary = new Dictionary<IGH_Param, IGH_Param>();
    /// <summary>
    /// Only filled for Values registrations with a key parameter; FillList indexes it directly for
    /// Values, so a Values sender registered without a key parameter throws there.
    /// </summary>
    static Dictionary<IGH_Param, IGH_Param> keyValueParamDictionary = new Dictionary<IGH_Param, IGH_Param>();
    static Dictionary<IGH_Param, Func<string>> pathBuilderDictionary = new Dictionary<IGH_Param, Func<string>>();
    static Dictionary<IGH_Param, Func<bool>> includeFilesDictionary = new Dictionary<IGH_Param, Func<bool>>();
    /// <summary>
    /// The handler last subscribed for each sender, so a new registration can replace it.
    /// </summary>
    static Dictionary<IGH_Param, GH_ObjectChangedEventHandler> handlerDictionary = new Dictionary<IGH_Param, GH_ObjectChangedEventHandler>();

    public enum ValueListType
    {
      Keys,
      Values,
      Layers,
      Materials,
      BlockDefinitions,
      DimStyles,
      TextJustification,
      HatchPatterns,
      Types,
      Names,
      ColorSources,
      MaterialSources,
      BakeSettingOptions,
      Linetypes,
      PrintColorSources,
      DirectoryAncestors,
      Subdirectories
    }

    public static void RegisterParam(IGH_Param sender, ValueListType valueListType)
        => RegisterParam(sender, sender, valueListType, null);

    /// <summary>
    /// Only the first data source registered for a sender is kept; a later call with another data
    /// source or key parameter leaves the stored one in place.
    /// </summary>
    public static void RegisterParam(IGH_Param sender, IGH_Param dataSource,
      ValueListType valueListType, IGH_Param keyParam = null)
    {
      // Unregister from the ObjectChanged event, so we don't double count
      if (handlerDictionary.TryGetValue(sender, out var oldHandler))
        sender.ObjectChanged -= oldHandler;

      // Register the event 
      handlerDictionary[sender] = (send, e) => { FillList(send, e, valueListType); };
      sender.ObjectChanged += handlerDictionary[sender];

      // Add the sender and the data source to a dictionary so we can get 
      // back from the sender to the data source when we get an event
      if (!paramDictionary.ContainsKey(sender))
      {
        paramDictionary.Add(sender, dataSource);
      }

      // Also for values, add the key param
      if (keyParam != null && valueListType.Equals(ValueListType.Values) &&
          !keyValueParamDictionary.ContainsKey(sender))
      {
        keyValueParamDictionary.Add(sender, keyParam);
      }
    }

    /// <summary>
    /// Register a parameter that will automatically fill a value list
    /// based on a file drive/directory path.
    /// </summary>
    /// <param name="sender">The path parameter (text input)</param>
    /// <param name="valueListType">Must be Subdirectories</param>
    /// <param name="pathBuilder">Function that builds the drive/directory path from all file path inputs</param>
    /// <param name="includeFilesGetter">Function that returns whether to include files (not just directories)</param>
    public static void RegisterParam(IGH_Param sender, ValueListType valueListType,
      Func<string> pathBuilder, Func<bool> includeFilesGetter = null)
    {
      // Unregister from the ObjectChanged event, so we don't double count
      if (handlerDictionary.TryGetValue(sender, out var oldHandler))
        sender.ObjectChanged -= oldHandler;

      // Register the event
      handlerDictionary[sender] = (send, e) => { FillList(send, e, valueListType); };
      sender.ObjectChanged += handlerDictionary[sender];

      // Add the sender to the path dictionary
      if (!paramDictionary.ContainsKey(sender))
      {
        paramDictionary.Add(sender, sender);
      }

      // Register the path builder function
      if (pathBuilder != null)
      {
        // Unlike the data source, a later path builder replaces the earlier one, so the newest
        // registration decides the path.
        if (pathBuilderDictionary.ContainsKey(sender))
        {
          pathBuilderDictionary[sender] = pathBuilder;
        }
        else
        {
          pathBuilderDictionary.Add(sender, pathBuilder);
        }
      }

      // Register the include files getter function
      if (includeFilesGetter != null)
      {
        if (includeFilesDictionary.ContainsKey(sender))
        {
          includeFilesDictionary[sender] = includeFilesGetter;
        }
        else
        {
          includeFilesDictionary.Add(sender, includeFilesGetter);
        }
      }
    }

    /// <summary>
    /// Only source changes (wires added or removed) trigger a refill; the list is rebuilt from
    /// scratch, sorted, and each item's value is the text wrapped in double quotes so it reaches
    /// downstream inputs as a string.
    /// </summary>
    private static void FillList(object sender, GH_ObjectChangedEventArgs e,
        ValueListType valueListType)
    {
      if (e.Type != GH_ObjectEventType.Sources)
      {
        return;
      }

      var senderParam = (IGH_Param)sender;
      // Stops unless exactly one unlocked value list is wired in, which also makes Sources[0]
      // below safe to cast.
      if (!ParamHasFillableList(senderParam)) { return; }

      var sourceParam = paramDictionary[senderParam];

      var keySet = new List<string>();
      switch (valueListType)
      {
        case ValueListType.Keys:
          GetKeys(sourceParam, ref keySet);
          break;

        case ValueListType.Values:
          var keyParam = keyValueParamDictionary[senderParam];
          GetValues(sourceParam, keyParam, ref keySet);
          break;

        case ValueListType.DimStyles:
          keySet.AddRange(
            RhinoDoc.ActiveDoc.DimStyles
                .Where(dimStyle => !dimStyle.IsDeleted)
                .Select(dimStyle => dimStyle.Name));
          break;

        case ValueListType.Layers:
          keySet.AddRange(
            RhinoDoc.ActiveDoc.Layers
              .Where(layer => !layer.IsDeleted)
              .Select(l => l.FullPath));
          break;

        case ValueListType.Materials:
          keySet.AddRange(
            RhinoDoc.ActiveDoc.RenderMaterials
              .Select(mat => mat.Name));
          break;

        case ValueListType.BlockDefinitions:
          GetAllComponentNames(ModelComponentType.InstanceDefinition, ref keySet);
          break;

        case ValueListType.PrintColorSources:
          GetPrintColorSources(ref keySet);
          break;

        case ValueListType.ColorSources:
          GetColorSources(ref keySet);
          break;

        case ValueListType.MaterialSources:
          GetColorSources(ref keySet);
          // Material sources are the colour sources without "Material": with input "Layer,
          // Material, Object, Parent" the list becomes "Layer, Object, Parent".
          keySet.Remove("Material");
          break;

        case ValueListType.HatchPatterns:
          // Adds the default patterns to the document itself when it has none, so opening this
          // list changes the model.
          if (RhinoDoc.ActiveDoc.HatchPatterns.Count == 0)
            LoadDefaultHatches();

          keySet.AddRange(
            RhinoDoc.ActiveDoc.HatchPatterns
            .Where(hatchPattern => !hatchPattern.IsDeleted)
            .Select(hatchPattern => hatchPattern.Name));
          break;

        case ValueListType.TextJustification:
          GetJustifications(ref keySet);
          break;

        case ValueListType.Names:
          GetNames(sourceParam, ref keySet);
          break;

        case ValueListType.Types:
          GetTypes(ref keySet);
          break;

        case ValueListType.BakeSettingOptions:
          keySet.AddRange(
            Enum.GetValues(typeof(ResolveDuplicateNameMethod))
            .Cast<ResolveDuplicateNameMethod>()
            .Select(x => x.ToString()));
          break;

        case ValueListType.Linetypes:
          foreach (var lt in RhinoDoc.ActiveDoc.Linetypes)
          {
            if (!lt.IsDeleted)
            {
              keySet.Add(lt.Name);
            }
          }
          break;

        // Ancestor items carry their own relative-path values, so this case fills the list
        // directly and returns before the sort and quoting below, which would reorder the levels.
        case ValueListType.DirectoryAncestors:
          var ancestorItems = GetDirectoryAncestorItems(senderParam);
          var ancestorList = senderParam.Sources[0] as GH_ValueList;
          if (ancestorList == null) { return; }

          ancestorList.ListItems.Clear();
          ancestorList.ListItems.AddRange(ancestorItems);
          ResetValueList(ancestorList);
          return;

        case ValueListType.Subdirectories:
          GetSubdirectories(senderParam, ref keySet);
          break;

        default:
          throw new ArgumentOutOfRangeException(nameof(valueListType), valueListType, null);
      }

      // Sorting here also reorders placeholder text such as "No valid keys found" together with
      // real entries, though placeholders only appear when nothing else was found.
      keySet.Sort();
      var listItems = keySet.Select(key => new GH_ValueListItem(key, "\"" + key + "\"")).ToList();

      var list = senderParam.Sources[0] as GH_ValueList;
      if (list == null) { return; }

      list.ListItems.Clear();
      list.ListItems.AddRange(listItems);
      ResetValueList(list);
    }

    /// <summary>
    /// Get all metadata keys from input data
    /// </summary>
    private static void GetKeys(IGH_Param sourceParam, ref List<string> keySet)
    {
      // The cast assumes the source holds a GH_Structure of IGH_Goo and throws for any other data
      // type.
      var keyStructure = (GH_Structure<IGH_Goo>)sourceParam.VolatileData;
      foreach (var path in keyStructure.Paths)
      {
        if (keyStructure.get_Branch(path).Count == 0) { continue; }
        foreach (var goo in keyStructure.get_Branch(path))
        {
          if (goo is null)
            continue;

          var attributes = goo.GetAttributes();
          if (attributes is null)
            continue;

          foreach (var key in attributes.GetUserStrings().AllKeys)
          {
            // Keys starting with "BakeName" are hidden, and duplicates are skipped so each key
            // shows once.
            if (key.StartsWith("BakeName") || keySet.Contains(key))
              continue;

            keySet.Add(key);
          }
        }
      }

      keySet.Sort();
      if (keySet.Count == 0)
      {
        keySet.Add("No valid keys found");
      }
    }

    /// <summary>
    /// Get the names of all components from the document
    /// </summary>
    private static void GetAllComponentNames(ModelComponentType componentType,
      ref List<string> nameSet, bool ActiveOnly = false)
    {
      // The ActiveOnly argument is ignored; false is always passed on.
      nameSet.AddRange(GlobalModelReference.GetAllComponentNames(componentType, false));
      nameSet.Sort();

      if (nameSet.Count == 0)
      {
        nameSet.Add("No valid Names found");
      }
    }

    /// <summary>
    /// Get all metadata values (from input data) for the given key
    /// </summary>
    private static void GetValues(IGH_Param sourceParam, IGH_Param keyParam,
        ref List<string> keySet)
    {
      // First, get the keys from the keys param
      var keys = new HashSet<string>();
      // Every item in the key parameter counts as a key, flattened across branches; empty keys are
      // dropped and the set removes duplicates.
      foreach (var keyGoo in keyParam.VolatileData.AllData(true))
      {
        var key = keyGoo.ToString();
        if (!string.IsNullOrEmpty(key))
        {
          keys.Add(key);
        }
      }

      // Now get the values associated with these keys from the input geometry
      foreach (var goo in sourceParam.VolatileData.AllData(true))
      {
        // A value is listed once even when several objects or keys share it; objects without
        // attributes add nothing. Unlike keys, an empty result adds no placeholder.
        var attributes = goo.GetAttributes();
        if (attributes != null)
        {
          foreach (var key in keys)
          {
            string value = attributes.GetUserString(key);
            if (!string.IsNullOrEmpty(value) && !keySet.Contains(value))
            {
              keySet.Add(value);
            }
          }
        }
      }
    }

    /// <summary>
    /// Get the Name from the Geometry's Attributes
    /// </summary>
    private static void GetNames(IGH_Param sourceParam, ref List<string> keySet)
    {
      // The cast assumes geometry data and throws for other structure types.
      var geoStructure = (GH_Structure<IGH_GeometricGoo>)sourceParam.VolatileData;

      foreach (var path in geoStructure.Paths)
      {
        if (geoStructure.get_Branch(path).Count == 0) { continue; }
        foreach (var goo in geoStructure.get_Branch(path))
        {
          if (goo is null)
            continue;

          var attributes = goo.GetAttributes();
          if (attributes is null)
            continue;

          // Unnamed objects are skipped, and each name appears once.
          if (keySet.Contains(attributes.Name) || String.IsNullOrEmpty(attributes.Name))
            continue;

          keySet.Add(attributes.Name);
        }
      }

      keySet.Sort();
      if (keySet.Count == 0)
      {
        keySet.Add("No valid Names found");
      }
    }

    /// <summary>
    /// Fill value list with text dot justification strings
    /// </summary>
    private static void GetJustifications(ref List<string> keySet)
    {
      var justifications = new string[]
      {
        "BottomLeft",
        "MiddleLeft",
        "TopLeft",
        "BottomCenter",
        "MiddleCenter",
        "TopCenter",
        "BottomRight",
        "MiddleRight",
        "TopRight"
      };

      keySet.AddRange(justifications);
      keySet.Sort();
    }

    /// <summary>
    /// Fill value list with geometry type names
    /// </summary>
    private static void GetTypes(ref List<string> keySet)
    {
      var selectedTypes = new string[]
      {
        "Point",
        "Curve",
        "Arc",
        "Circle",
        "Ellipse",
        "Line",
        "Polyline",
        "Brep",
        "Surface",
        "Polysurface",
        "Extrusion",
        "Mesh",
        "Block",
        "Text",
        "TextDot",
        "Dimension",
        "LinearDimension",
        "AngularDimension",
        "RadialDimension",
        "Hatch",
        "Leader"
      };

      // Not sorted here, but FillList sorts the whole list afterwards.
      keySet.AddRange(selectedTypes);
    }

    /// <summary>
    /// Fill value list with geometry color sources
    /// </summary>
    private static void GetColorSources(ref List<string> keySet)
    {
      var sources = new string[]
      {
        "Object",
        "Layer",
        "Parent",
        "Material"
      };

      keySet.AddRange(sources);
      keySet.Sort();
    }

    /// <summary>
    /// Fill value list with geometry print color sources
    /// </summary>
    private static void GetPrintColorSources(ref List<string> keySet)
    {
      var sources = new string[]
      {
        "Object",
        "Layer",
        "Parent",
        "Display"
      };

      keySet.AddRange(sources);
      keySet.Sort();
    }

    /// <summary>
    /// Adds some default hatch patterns to the current document
    /// </summary>
    private static void LoadDefaultHatches()
    {
      RhinoDoc.ActiveDoc.HatchPatterns.Add(HatchPattern.Defaults.Dash);
      RhinoDoc.ActiveDoc.HatchPatterns.Add(HatchPattern.Defaults.Grid);
      RhinoDoc.ActiveDoc.HatchPatterns.Add(HatchPattern.Defaults.Grid60);
      RhinoDoc.ActiveDoc.HatchPatterns.Add(HatchPattern.Defaults.Hatch1);
      RhinoDoc.ActiveDoc.HatchPatterns.Add(HatchPattern.Defaults.Hatch2);
      RhinoDoc.ActiveDoc.HatchPatterns.Add(HatchPattern.Defaults.Hatch3);
      RhinoDoc.ActiveDoc.HatchPatterns.Add(HatchPattern.Defaults.Plus);
      RhinoDoc.ActiveDoc.HatchPatterns.Add(HatchPattern.Defaults.Solid);
      RhinoDoc.ActiveDoc.HatchPatterns.Add(HatchPattern.Defaults.Squares);
    }

    /// <summary>
    /// Build a list of value list items representing directory ancestors.
    /// Values are relative paths from the current file's directory.
    /// </summary>
    private static List<GH_ValueListItem> GetDirectoryAncestorItems(IGH_Param senderParam)
    {
      var items = new List<GH_ValueListItem>();

      // Get document file path and find its directory
      string filePath = null;
      // The Grasshopper definition's folder takes priority; the Rhino model's folder is used only
      // when the definition is unsaved.
      var doc = senderParam.OnPingDocument();
      if (doc != null && !string.IsNullOrEmpty(doc.FilePath))
      {
        filePath = System.IO.Path.GetDirectoryName(doc.FilePath);
      }

      // Fall back to Rhino's document path if Grasshopper document not saved
      if (string.IsNullOrEmpty(filePath))
      {
        var rhinoDocPath = RhinoDoc.ActiveDoc?.Path;
        if (!string.IsNullOrEmpty(rhinoDocPath))
        {
          filePath = System.IO.Path.GetDirectoryName(rhinoDocPath);
        }
      }

      if (string.IsNullOrEmpty(filePath))
      {
        items.Add(new GH_ValueListItem("No file saved - please save file first", "\"\""));
        return items;
      }

      // Build directory list by walking up the tree
      var directory = new System.IO.DirectoryInfo(filePath);
      // Walks from the file's folder to the drive root. For a file in C:\a\b the items are "./b" →
      // ".", ".../a" → "..", ".../C:\" → "../..", each value quoted.
      var level = 0;
      while (directory != null)
      {
        string displayName;
        string relativePath;

        if (level == 0)
        {
          displayName = "./" + directory.Name;
          relativePath = ".";  // Current file's directory
        }
        else
        {
          displayName = ".../" + directory.Name;
          relativePath = string.Join("/", Enumerable.Repeat("..", level));
        }

        items.Add(new GH_ValueListItem(displayName, "\"" + relativePath + "\""));
        directory = directory.Parent;
        level++;
      }

      // Only reachable if the loop never runs, since a non-empty path always yields at least the
      // level-0 entry.
      if (items.Count == 0)
      {
        items.Add(new GH_ValueListItem("No file saved - please save file first", "\"\""));
      }

      return items;
    }

    /// <summary>
    /// Populate value list with subdirectories (and optionally files) from
    /// the path built by the registered path builder function.
    /// </summary>
    private static void GetSubdirectories(IGH_Param senderParam, ref List<string> keySet)
    {
      // Get the path builder function
      if (!pathBuilderDictionary.TryGetValue(senderParam, out var pathBuilder))
      {
        keySet.Add("Path builder not configured");
        return;
      }

      // Build the path from input
      var path = pathBuilder?.Invoke();
      // A missing or nonexistent path gives one placeholder instead of an empty list.
      if (string.IsNullOrEmpty(path) || !System.IO.Directory.Exists(path))
      {
        keySet.Add("Select a valid path");
        return;
      }

      try
      {
        // Get subdirectories
        foreach (var dir in System.IO.Directory.GetDirectories(path))
        {
          // Only the last segment of each entry is listed, so values are names relative to the
          // built path, not full paths.
          keySet.Add(System.IO.Path.GetFileName(dir));
        }

        // Check if files should be included
        if (includeFilesDictionary.TryGetValue(senderParam, out var includeFiles) &&
            includeFiles != null && includeFiles())
        {
          // Files are added only when an include-files getter was registered and returns true;
          // they share the list with folders, and a folder and file with the same name both
          // appear.
          foreach (var file in System.IO.Directory.GetFiles(path))
          {
            keySet.Add(System.IO.Path.GetFileName(file));
          }
        }

        if (keySet.Count == 0)
        {
          keySet.Add("(Empty directory)");
        }
      }
      catch (UnauthorizedAccessException)
      {
        keySet.Add("Access denied");
      }
      catch (System.IO.DirectoryNotFoundException)
      {
        keySet.Add("Directory not found");
      }
    }

    internal static bool ParamHasFillableList(IGH_Param param)
    {
      if (param.Sources.Count != 1) { return false; }
      if (!(param.Sources[0] is GH_ValueList valueList)) { return false; }
      if (valueList.Locked) { return false; }
      return true;
    }

    internal static void ResetValueList(GH_ValueList valueList)
    {
      // Relayout changes the list's width; moving the pivot left by the growth keeps the right
      // edge, and so the output grip and its wire, in place. Growing from 100 to 140 shifts the
      // pivot 40 left.
      var attrW = valueList.Attributes.Bounds.Width;
      valueList.Attributes.ExpireLayout();
      valueList.Attributes.PerformLayout();
      var newW = valueList.Attributes.Bounds.Width;
      var newPivot = valueList.Attributes.Pivot;
      newPivot = new PointF(newPivot.X - (newW - attrW), newPivot.Y);
      valueList.Attributes.Pivot = newPivot;
      // Recomputes the list so downstream components get the new selection.
      valueList.ExpireSolution(true);
    }
  }
}
