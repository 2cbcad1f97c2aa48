// Stand-in for Rhino's document (Rhino.RhinoDoc): its tables, the document events, and reading
// and writing model files in the stand-in's own format (see FileIO/ModelFile.cs). Written from the
// calls that selreTo makes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Rhino.DocObjects;
using Rhino.DocObjects.Tables;
using Rhino.FileIO;
using Rhino.Render;

namespace Rhino
{
    public enum UnitSystem
    {
        None = 0,
        Millimeters = 2,
        Centimeters = 3,
        Meters = 4,
        Inches = 8,
        Feet = 9
    }

    public class DocumentEventArgs : EventArgs
    {
        internal DocumentEventArgs(RhinoDoc document)
        {
            Document = document;
        }

        public RhinoDoc Document { get; }
    }

    public class DocumentOpenEventArgs : DocumentEventArgs
    {
        internal DocumentOpenEventArgs(RhinoDoc document, string fileName) : base(document)
        {
            FileName = fileName;
        }

        public string FileName { get; }
    }

    /// <summary>
    /// The worksession: the model files referenced beside the active one.
    /// </summary>
    public class Worksession
    {
        public string FileName { get; internal set; }
    }

    public class RhinoDoc : IDisposable
    {
        private static uint _serials;
        private static RhinoDoc _active;

        private RhinoDoc()
        {
            RuntimeSerialNumber = ++_serials;
            Layers = new LayerTable(this);
            Materials = new MaterialTable(this);
            Linetypes = new LinetypeTable(this);
            DimStyles = new DimStyleTable(this);
            HatchPatterns = new HatchPatternTable(this);
            InstanceDefinitions = new InstanceDefinitionTable(this);
            Groups = new GroupTable(this);
            Objects = new ObjectTable(this);
            RenderMaterials = new RenderMaterialTable(this);
        }

        /// <summary>
        /// The document the user works in. Setting it raises ActiveDocumentChanged.
        /// </summary>
        public static RhinoDoc ActiveDoc
        {
            get { return _active; }
            set
            {
                _active = value;
                ActiveDocumentChanged?.Invoke(null, new DocumentEventArgs(value));
            }
        }

        public uint RuntimeSerialNumber { get; }

        public LayerTable Layers { get; }
        public MaterialTable Materials { get; }
        public LinetypeTable Linetypes { get; }
        public DimStyleTable DimStyles { get; }
        public HatchPatternTable HatchPatterns { get; }
        public InstanceDefinitionTable InstanceDefinitions { get; }
        public GroupTable Groups { get; }
        public ObjectTable Objects { get; }
        public RenderMaterialTable RenderMaterials { get; }

        /// <summary>
        /// The model file this document was read from or saved to; null until then.
        /// </summary>
        public string Path { get; internal set; }

        public string TemplateFileUsed { get; internal set; }

        public DateTime DateLastEdited { get; internal set; } = DateTime.UtcNow;

        public UnitSystem ModelUnitSystem { get; set; } = UnitSystem.Millimeters;

        public UnitSystem PageUnitSystem { get; set; } = UnitSystem.Millimeters;

        public double ModelAbsoluteTolerance { get; set; } = 0.001;

        public Worksession Worksession { get; } = new Worksession();

        public bool IsOpening { get; internal set; }

        public bool IsCommandRunning { get; set; }

        public bool UndoRecordingEnabled { get; set; } = true;

        internal int FileVersion { get; set; } = ModelSerializer.CurrentVersion;

        public uint BeginUndoRecord(string description) => 1;

        public bool EndUndoRecord(uint undoRecordSerialNumber) => true;

        /// <summary>
        /// A document without a window; with the path of a model file, the file is read into it.
        /// </summary>
        public static RhinoDoc CreateHeadless(string file3dmTemplatePath)
        {
            var doc = new RhinoDoc();
            if (file3dmTemplatePath != null && File.Exists(file3dmTemplatePath))
            {
                ModelSerializer.Read(file3dmTemplatePath, doc);
                doc.Path = file3dmTemplatePath;
            }
            return doc;
        }

        /// <summary>
        /// Opens a model file as the active document.
        /// </summary>
        public static RhinoDoc Open(string filePath)
        {
            var doc = new RhinoDoc { IsOpening = true };
            ModelSerializer.Read(filePath, doc);
            doc.Path = filePath;
            doc.IsOpening = false;
            ActiveDoc = doc;
            EndOpenDocument?.Invoke(null, new DocumentOpenEventArgs(doc, filePath));
            return doc;
        }

        /// <summary>
        /// Adds the contents of a model file to this document, scaled to this document's units.
        /// </summary>
        public bool Import(string filePath)
        {
            if (!File.Exists(filePath)) return false;
            var source = CreateHeadless(filePath);
            source.AdjustModelUnitSystem(ModelUnitSystem, true);
            ModelSerializer.Merge(source, this);
            return true;
        }

        public int ReadFileVersion() => FileVersion;

        public bool SaveAs(string file3dmPath) => SaveAs(file3dmPath, FileVersion);

        public bool SaveAs(string file3dmPath, int version)
        {
            if (!Write3dmFile(file3dmPath, new FileWriteOptions { FileVersion = version })) return false;
            Path = file3dmPath;
            return true;
        }

        public bool Write3dmFile(string path, FileWriteOptions options)
        {
            ModelSerializer.Write(this, path, options);
            return true;
        }

        /// <summary>
        /// Changes the unit system; with scale the objects are scaled to keep their real size.
        /// </summary>
        public void AdjustModelUnitSystem(UnitSystem newUnitSystem, bool scale)
        {
            if (scale && newUnitSystem != ModelUnitSystem && newUnitSystem != UnitSystem.None && ModelUnitSystem != UnitSystem.None)
            {
                double factor = UnitScale(ModelUnitSystem) / UnitScale(newUnitSystem);
                var xform = Geometry.Transform.Scale(Geometry.Point3d.Origin, factor);
                foreach (var obj in Objects.All) obj.Record.Geometry.Transform(xform);
            }
            ModelUnitSystem = newUnitSystem;
        }

        private static double UnitScale(UnitSystem units)
        {
            switch (units)
            {
                case UnitSystem.Centimeters: return 10;
                case UnitSystem.Meters: return 1000;
                case UnitSystem.Inches: return 25.4;
                case UnitSystem.Feet: return 304.8;
                default: return 1;
            }
        }

        public void Dispose() { }

        #region events
        internal enum ObjectEvent
        {
            Added,
            Deleted,
            Undeleted
        }

        public static event EventHandler<DocumentEventArgs> ActiveDocumentChanged;
        public static event EventHandler<DocumentOpenEventArgs> EndOpenDocument;
        public static event EventHandler<LayerTableEventArgs> LayerTableEvent;
        public static event EventHandler<MaterialTableEventArgs> MaterialTableEvent;
        public static event EventHandler<DimStyleTableEventArgs> DimensionStyleTableEvent;
        public static event EventHandler<InstanceDefinitionTableEventArgs> InstanceDefinitionTableEvent;
        public static event EventHandler<RhinoObjectEventArgs> AddRhinoObject;
        public static event EventHandler<RhinoObjectEventArgs> DeleteRhinoObject;
        public static event EventHandler<RhinoObjectEventArgs> UndeleteRhinoObject;
        public static event EventHandler<RhinoModifyObjectAttributesEventArgs> ModifyObjectAttributes;

        internal static void RaiseObjectEvent(ObjectEvent type, RhinoObject obj)
        {
            obj.Document.DateLastEdited = DateTime.UtcNow;
            var args = new RhinoObjectEventArgs(obj);
            switch (type)
            {
                case ObjectEvent.Added: AddRhinoObject?.Invoke(obj.Document, args); break;
                case ObjectEvent.Deleted: DeleteRhinoObject?.Invoke(obj.Document, args); break;
                default: UndeleteRhinoObject?.Invoke(obj.Document, args); break;
            }
        }

        internal static void RaiseModifyAttributes(RhinoObject obj, ObjectAttributes oldAttributes, ObjectAttributes newAttributes)
        {
            obj.Document.DateLastEdited = DateTime.UtcNow;
            ModifyObjectAttributes?.Invoke(obj.Document, new RhinoModifyObjectAttributesEventArgs(obj, oldAttributes, newAttributes));
        }

        internal void RaiseLayerEvent(LayerTableEventType type, Layer newState, Layer oldState)
            => LayerTableEvent?.Invoke(this, new LayerTableEventArgs(this, type, newState, oldState));

        internal void RaiseMaterialEvent(MaterialTableEventType type, int index)
            => MaterialTableEvent?.Invoke(this, new MaterialTableEventArgs(this, type, index));

        internal void RaiseDimStyleEvent(DimStyleTableEventType type, DimensionStyle newState, DimensionStyle oldState)
            => DimensionStyleTableEvent?.Invoke(this, new DimStyleTableEventArgs(this, type, newState, oldState));

        internal void RaiseInstanceDefinitionEvent(InstanceDefinitionTableEventType type, InstanceDefinition newState, InstanceDefinition oldState)
            => InstanceDefinitionTableEvent?.Invoke(this, new InstanceDefinitionTableEventArgs(this, type, newState, oldState));
        #endregion
    }

    /// <summary>
    /// The application: its command line, its idle time and its closing.
    /// </summary>
    public static class RhinoApp
    {
        public static event EventHandler Idle;

        public static event EventHandler Closing;

        /// <summary>
        /// Where WriteLine goes; the console unless the host sets another writer.
        /// </summary>
        public static TextWriter CommandLineOut { get; set; } = Console.Out;

        public static void WriteLine(string message) => CommandLineOut.WriteLine(message);

        /// <summary>
        /// Raised by the host when the application is idle, after each solution.
        /// </summary>
        public static void RaiseIdle() => Idle?.Invoke(null, EventArgs.Empty);

        /// <summary>
        /// Runs the command strings that selreTo sends: "_-Export path ..." writes the selected
        /// objects of the active document to that path as a model file; "_Isolate" hides every
        /// object that is not selected.
        /// </summary>
        public static bool RunScript(string script, bool echo)
        {
            var doc = RhinoDoc.ActiveDoc;
            if (doc == null) return false;
            var words = SplitCommand(script);
            if (words.Count == 0) return false;
            switch (words[0].TrimStart('_', '-').ToLowerInvariant())
            {
                case "export":
                    if (words.Count < 2) return false;
                    // "S" names the export scheme; Enter at its prompt keeps the last used one. The
                    // stand-in knows the scheme "Default" only.
                    int scheme = words.FindIndex(2, w => w.Equals("S", StringComparison.OrdinalIgnoreCase)) + 1;
                    if (scheme > 0 && scheme < words.Count && words[scheme] != "Enter" && words[scheme] != "Default")
                    {
                        WriteLine($"Unknown export scheme \"{words[scheme]}\"");
                        return false;
                    }
                    ModelSerializer.Write(doc, words[1], new FileWriteOptions { WriteSelectedObjectsOnly = true });
                    return true;
                case "isolate":
                    foreach (var obj in doc.Objects.ToList())
                    {
                        if (obj.IsSelected(false) == 0) doc.Objects.Hide(obj.Id, true);
                    }
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// The words of a command string; a quoted word may hold spaces.
        /// </summary>
        private static List<string> SplitCommand(string script)
        {
            var words = new List<string>();
            var matches = System.Text.RegularExpressions.Regex.Matches(script, "\"([^\"]*)\"|(\\S+)");
            foreach (System.Text.RegularExpressions.Match m in matches) words.Add(m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Value);
            return words;
        }
    }
}
