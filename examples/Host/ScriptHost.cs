// The example host's script runner: it loads the plug-in as Grasshopper does and runs canvas
// commands one a line. It holds no logic of the plug-in; all it prints comes from the plug-in
// through the stand-ins.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Grasshopper;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Special;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.DocObjects;
using Rhino.FileIO;
using Rhino.Geometry;

namespace Host
{
    /// <summary>
    /// Each instance runs one script. The loaded plug-in and its registrations are static and
    /// shared by every host in the process, while each host after the first works on its own new
    /// canvas document. Script ids map to canvas objects through _ids.
    /// </summary>
    public class ScriptHost
    {
        /// <summary>
        /// Stays null until the first LoadPlugin. Once it is set, later hosts skip loading and
        /// registration, so the component server never gets the plug-in's types a second time.
        /// </summary>
        private static Assembly _plugin;
        /// <summary>
        /// The first GH_AssemblyInfo type found in the plug-in; List prints its Name and Version.
        /// </summary>
        private static GH_AssemblyInfo _info;
        private readonly TextWriter _out;
        /// <summary>
        /// Maps script ids to objects. Add and Group write it, and Upgrade rebinds it. Reusing an
        /// id overwrites the entry, but the earlier object stays on the canvas. Add uses its count
        /// to space objects out.
        /// </summary>
        private readonly Dictionary<string, IGH_DocumentObject> _ids = new Dictionary<string, IGH_DocumentObject>();

        public ScriptHost(TextWriter output)
        {
            _out = output;
            // AnswerDialogs is static and subscribed only once, so it prints through whichever
            // host was made last.
            _current = this;
        }

        /// <summary>
        /// Read through the active canvas on every use, so once LoadPlugin swaps in a new document,
        /// every command acts on that one.
        /// </summary>
        private GH_Document Document => Instances.ActiveCanvas.Document;

        /// <summary>
        /// Loads the plug-in once per process as Grasshopper does: its assembly info, its priority
        /// loads, every public object and upgrader registered, then the editor and canvas made.
        /// Each host after that gets a new, empty canvas document.
        /// </summary>
        public void LoadPlugin(string path)
        {
            if (_plugin == null)
            {
                _plugin = Assembly.LoadFrom(path);
                // Only public, concrete types with a parameterless constructor are kept, because
                // each one is later made with Activator.CreateInstance and no arguments.
                var types = _plugin.GetExportedTypes().Where(t => !t.IsAbstract && t.GetConstructor(Type.EmptyTypes) != null).ToList();
                // First() throws when the plug-in exports no GH_AssemblyInfo type, which stops
                // loading before anything is registered.
                _info = types.Where(t => typeof(GH_AssemblyInfo).IsAssignableFrom(t)).Select(t => (GH_AssemblyInfo)Activator.CreateInstance(t)).First();
                // Priority loads run before any object type or upgrader is registered, following
                // the order the summary gives.
                foreach (var t in types.Where(t => typeof(GH_AssemblyPriority).IsAssignableFrom(t)))
                {
                    ((GH_AssemblyPriority)Activator.CreateInstance(t)).PriorityLoad();
                }
                // List and Create later rebuild instances from ComponentServer.ObjectTypes, so
                // every object a script can add comes from this registration.
                foreach (var t in types.Where(t => typeof(IGH_DocumentObject).IsAssignableFrom(t)))
                {
                    Instances.ComponentServer.AddObjectType(t);
                }
                // Each upgrader is made once here. Upgrade picks one by comparing its UpgradeFrom
                // with an object's ComponentGuid.
                foreach (var t in types.Where(t => typeof(IGH_UpgradeObject).IsAssignableFrom(t)))
                {
                    Instances.ComponentServer.Upgraders.Add((IGH_UpgradeObject)Activator.CreateInstance(t));
                }
                // The Canvas command looks for the first GH_MenuStrip among the editor's controls,
                // so the strip must be in this list.
                var editor = new GH_DocumentEditor();
                editor.Controls.Add(new GH_MenuStrip());
                Instances.CreateCanvas(editor);
                // A modal message box runs its own message loop, and that loop raises Idle while
                // the box waits; this is when AnswerDialogs gets a chance to close it. The handler
                // is attached only once per process.
                Application.Idle += (s, e) => AnswerDialogs();
            }
            else
            {
                // A fresh document means "#n" ids in Find count only objects placed during this
                // host's script.
                Instances.ActiveCanvas.Document = new GH_Document();
            }
        }

        /// <summary>
        /// Nobody is there to read a message box, so it is printed and closed as soon as it waits
        /// (its text is read from Mono's dialog).
        /// </summary>
        private static void AnswerDialogs()
        {
            // The open forms are copied to a list first, because closing a form changes
            // Application.OpenForms while it is being enumerated.
            foreach (var form in Application.OpenForms.Cast<Form>().ToList())
            {
                // The private msgbox_text field is read by reflection. When GetField finds no such
                // field, the chain yields null and the form's title text is printed instead.
                var text = form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(form) ?? form.Text;
                // With no host made yet, _current is null and the box is closed without printing
                // anything.
                _current?._out.WriteLine($"message box: {text}");
                form.Close();
            }
        }

        private static ScriptHost _current;

        /// <summary>
        /// Makes the model file the active Rhino document, or an empty document without one. A
        /// file that cannot be read is reported.
        /// </summary>
        public bool OpenModel(string path)
        {
            // Rhino's command-line text goes to the same writer as the script output, so both
            // appear interleaved in order.
            RhinoApp.CommandLineOut = _out;
            if (path == null)
            {
                // Without a model path, commands still get an active document, created headless
                // with no template.
                RhinoDoc.ActiveDoc = RhinoDoc.CreateHeadless(null);
                return true;
            }
            // A false result makes Main return 1 before any script command runs.
            if (!File.Exists(path))
            {
                _out.WriteLine($"error: model file '{path}' does not exist");
                return false;
            }
            // Only IOException is turned into a report; any other exception from Open propagates
            // to the caller.
            try
            {
                RhinoDoc.Open(path);
                return true;
            }
            catch (IOException e)
            {
                _out.WriteLine($"error: {e.Message}");
                return false;
            }
        }

        /// <summary>
        /// Writes the active document to a model file.
        /// </summary>
        public void SaveModel(string path)
        {
            // This relies on OpenModel having set an active document; Main only calls it after
            // OpenModel succeeded.
            RhinoDoc.ActiveDoc.Write3dmFile(path, new FileWriteOptions());
            _out.WriteLine($"saved {path}");
        }

        /// <summary>
        /// Runs a script, one command a line; '#' starts a comment. A command that cannot run is
        /// reported and the script goes on.
        /// </summary>
        public void Run(string script)
        {
            // Lines are split on '\n' alone; the Trim below also strips the '\r' left over from
            // CRLF files.
            foreach (var raw in script.Split('\n'))
            {
                string line = raw.Trim();
                // Only a '#' at the start of a trimmed line marks a comment. A later '#', as in
                // the id "#0", stays part of the command.
                if (line.Length == 0 || line.StartsWith("#")) continue;
                try
                {
                    // A failing command is reported by the catch below, and the following lines
                    // run against whatever state it left behind.
                    Execute(line);
                }
                catch (Exception e)
                {
                    _out.WriteLine($"error: {line}: {e.Message}");
                }
            }
        }

        private void Execute(string line)
        {
            // The verb is the text before the first space, and rest is everything after it,
            // trimmed. For example, "set a.x 1 | 2" gives "set" and "a.x 1 | 2".
            string verb = line.Split(' ')[0];
            string rest = line.Substring(verb.Length).Trim();
            // Commands that change wiring, data, menus or parameters are followed by a solution.
            // add, select, group and the printing commands are not, so their effects show up only
            // after a later solve or a solving command.
            switch (verb)
            {
                case "list": List(); break;
                case "add": Add(rest); break;
                case "set": Set(rest); Solve(); break;
                case "wire": Wire(rest); Solve(); break;
                case "insert": Insert(rest); Solve(); break;
                case "menu": Menu(rest); Solve(); break;
                case "press": Press(rest); Solve(); break;
                case "select": Select(rest); break;
                case "group": Group(rest); break;
                case "canvas": Canvas(rest); Solve(); break;
                case "upgrade": Upgrade(); Solve(); break;
                case "solve": Solve(); break;
                case "print": Print(rest); break;
                case "values": Values(rest); break;
                case "doc": PrintDocument(); break;
                default: throw new InvalidOperationException($"unknown command '{verb}'");
            }
        }

        /// <summary>
        /// A new solution, then Rhino's idle time, when the events queued during it are handled.
        /// </summary>
        private void Solve()
        {
            Document.NewSolution(false);
            // Idle is raised only after the solution, so anything queued during the solve is
            // handled before the next script line.
            RhinoApp.RaiseIdle();
        }

        private void List()
        {
            _out.WriteLine($"{_info.Name} {_info.Version}");
            // A throwaway instance of each registered type is made just to read its names,
            // category, exposure and id.
            var objects = Instances.ComponentServer.ObjectTypes.Select(t => (IGH_DocumentObject)Activator.CreateInstance(t))
                .OrderBy(o => o.Category).ThenBy(o => o.SubCategory).ThenBy(o => o.Name);
            foreach (var o in objects)
            {
                _out.WriteLine($"  {o.Name} | {o.NickName} | {o.Category} | {o.SubCategory} | {o.Exposure} | {o.ComponentGuid}");
            }
        }

        private IGH_DocumentObject Create(string what)
        {
            // These two built-in objects are made directly by name, because they are not among the
            // plug-in's registered types.
            if (what == "Value List") return new GH_ValueList();
            if (what == "Guid") return new Grasshopper.Kernel.Parameters.Param_Guid();
            // A Guid string goes to EmitObject. If that returns null, Add reports that no object
            // has that name.
            if (Guid.TryParse(what, out Guid id)) return Instances.ComponentServer.EmitObject(id);
            // Sorting on a bool puts visible objects (false) before hidden ones, and the stable
            // sort keeps registration order within each group. If a hidden and a visible object
            // share a name, the visible one is chosen.
            var objects = Instances.ComponentServer.ObjectTypes.Select(t => (IGH_DocumentObject)Activator.CreateInstance(t))
                .OrderBy(o => o.Exposure == GH_Exposure.hidden).ToList();
            // A name match anywhere in the list wins over any nickname match.
            return objects.FirstOrDefault(o => o.Name == what) ?? objects.FirstOrDefault(o => o.NickName == what);
        }

        private void Add(string rest)
        {
            // Splitting into at most two parts keeps spaces inside the name. For example, "add t
            // Define Text" gives id "t" and name "Define Text".
            var parts = rest.Split(new[] { ' ' }, 2);
            if (parts.Length < 2) throw new ArgumentException("add <id> <name | nickname | guid>");
            var obj = Create(parts[1].Trim()) ?? throw new ArgumentException($"no object named '{parts[1].Trim()}'");
            Document.AddObject(obj, false);
            // Objects are set out in a row 200 units apart, counted from the ids known before this
            // one. The third new id lands at x = 400.
            obj.Attributes.Pivot = new PointF(200 * _ids.Count, 0);
            // The layout is expired and redone so that Bounds reflects the new pivot; Press
            // depends on those bounds.
            obj.Attributes.ExpireLayout();
            obj.Attributes.PerformLayout();
            _ids[parts[0]] = obj;
        }

        /// <summary>
        /// An object by its id in the script; "#n" is the n-th object of the canvas document
        /// (from 0), as for objects that the plug-in placed.
        /// </summary>
        private IGH_DocumentObject Find(string id)
        {
            // "#n" is tried first. A non-numeric or out-of-range "#..." falls through to the
            // script ids and throws unless one happens to have that exact text. n indexes
            // Document.Objects in document order.
            if (id.StartsWith("#") && int.TryParse(id.Substring(1), out int n) && n >= 0 && n < Document.ObjectCount) return Document.Objects[n];
            return _ids.TryGetValue(id, out var obj) ? obj : throw new ArgumentException($"no object '{id}'");
        }

        /// <summary>
        /// "id.param": a parameter of the object by name, nickname or index; "id" alone is the
        /// object itself when it is a parameter.
        /// </summary>
        private IGH_Param FindParam(string reference, bool input)
        {
            int dot = reference.IndexOf('.');
            var obj = Find(dot < 0 ? reference : reference.Substring(0, dot));
            if (dot < 0) return obj as IGH_Param ?? throw new ArgumentException($"'{reference}' is not a parameter");
            string name = reference.Substring(dot + 1);
            // The input flag chooses the side of a component. A plain parameter stands alone in
            // its list, so "p.x" matches it only by its own name, its own nickname, or index 0.
            var list = obj is IGH_Component c ? (input ? c.Params.Input : c.Params.Output) : new List<IGH_Param> { (IGH_Param)obj };
            var param = list.FirstOrDefault(p => p.Name == name) ?? list.FirstOrDefault(p => p.NickName == name);
            // The index is tried only after names and nicknames fail. "c.0" picks the first
            // parameter unless one is actually named "0".
            if (param == null && int.TryParse(name, out int index) && index >= 0 && index < list.Count) param = list[index];
            return param ?? throw new ArgumentException($"no {(input ? "input" : "output")} '{name}' on '{reference}'");
        }

        /// <summary>
        /// Values are separated by " | "; "{0;1} v" puts v on branch {0;1}, a path alone is a value,
        /// and &lt;null&gt; is an empty item.
        /// </summary>
        private void Set(string rest)
        {
            int space = rest.IndexOf(' ');
            string target = space < 0 ? rest : rest.Substring(0, space);
            // With no space after the target, values is empty, and the persistent data is replaced
            // by an empty tree.
            string values = space < 0 ? "" : rest.Substring(space + 1);
            // Only parameters that keep their own data can be set; an input that only receives
            // wires fails this cast.
            var param = FindParam(target, true) as IGH_PersistentParam ?? throw new ArgumentException($"'{target}' keeps no data of its own");
            var tree = new GH_Structure<IGH_Goo>();
            if (values.Trim().Length > 0)
            {
                // The separator is exactly " | " with spaces around the bar, so a bare "|" stays
                // inside a value.
                foreach (var value in values.Split(new[] { " | " }, StringSplitOptions.None))
                {
                    var path = new GH_Path(0);
                    string text = value.Trim();
                    // A branch prefix needs a leading "{" and a "} " after it. For "{0;1} a",
                    // split is 5, the path "{0;1}" is parsed and the value becomes "a". A lone
                    // "{0;1}" has no "} ", so it stays a text value.
                    int split = text.IndexOf("} ", StringComparison.Ordinal);
                    if (text.StartsWith("{") && split > 0 && GH_Path.TryParse(text.Substring(0, split + 1), out GH_Path p))
                    {
                        path = p;
                        text = text.Substring(split + 2).Trim();
                    }
                    // Every value is stored as a GH_String. The <null> marker appends a null item,
                    // which still takes its place in the branch.
                    tree.Append(text == "<null>" ? null : new GH_String(text), path);
                }
            }
            param.SetPersistentData(tree);
        }

        private void Wire(string rest)
        {
            // There must be exactly one "<-": the input on the left receives from the output on
            // the right.
            var parts = rest.Split(new[] { "<-" }, StringSplitOptions.None);
            if (parts.Length != 2) throw new ArgumentException("wire <id>.<input> <- <id2>.<output>");
            var input = FindParam(parts[0].Trim(), true);
            var output = FindParam(parts[1].Trim(), false);
            input.AddSource(output);
        }

        /// <summary>
        /// Adds a variable parameter as the zoomable "+" of the editor does: insert &lt;id&gt;
        /// &lt;input | output&gt; &lt;index&gt;.
        /// </summary>
        private void Insert(string rest)
        {
            // Single-space splitting means exactly three words, with no extra spaces between them.
            var parts = rest.Split(' ');
            if (parts.Length != 3) throw new ArgumentException("insert <id> <input | output> <index>");
            var component = Find(parts[0]) as IGH_Component;
            // A missing id throws in Find. An object that is not a variable-parameter component
            // ends up null here and is reported.
            var variable = component as IGH_VariableParameterComponent ?? throw new ArgumentException($"'{parts[0]}' has no variable parameters");
            // Any side word other than "output" means Input.
            var side = parts[1] == "output" ? GH_ParameterSide.Output : GH_ParameterSide.Input;
            // int.Parse throws on a non-number, and Run reports that as a failed line.
            int index = int.Parse(parts[2]);
            if (!variable.CanInsertParameter(side, index)) throw new ArgumentException($"a parameter cannot be inserted at {parts[1]} {index}");
            var param = variable.CreateParameter(side, index);
            // The new parameter is registered at the index first; the maintenance call, the change
            // notice and the expiry then follow, so the next solution sees the final parameter
            // set.
            if (side == GH_ParameterSide.Input) component.Params.RegisterInputParam(param, index);
            else component.Params.RegisterOutputParam(param, index);
            variable.VariableParameterMaintenance();
            component.Params.OnParametersChanged();
            component.ExpireSolution(false);
        }

        private void Menu(string rest)
        {
            int space = rest.IndexOf(' ');
            if (space < 0) throw new ArgumentException("menu <id> <item text>");
            string target = rest.Substring(0, space);
            // A dotted target is always looked up among inputs. A plain id gives the object
            // itself.
            var obj = target.Contains('.') ? FindParam(target, true) : Find(target);
            // A fresh drop-down is filled by the object each time, so its items reflect the
            // object's current state.
            var menu = new ToolStripDropDown();
            obj.AppendMenuItems(menu);
            Click(menu.Items, rest.Substring(space + 1).Trim());
        }

        /// <summary>
        /// Clicks a menu item by its text; nested items are written "a > b".
        /// </summary>
        private void Click(ToolStripItemCollection items, string path)
        {
            // For example, "Sort > By name" clicks "By name" inside the "Sort" item's drop-down.
            var names = path.Split(new[] { " > " }, StringSplitOptions.None);
            ToolStripItem item = null;
            foreach (var name in names)
            {
                item = items.Cast<ToolStripItem>().FirstOrDefault(i => i.Text == name.Trim()) ?? throw new ArgumentException($"no menu item '{name.Trim()}'");
                if (item is ToolStripMenuItem m) items = m.DropDownItems;
            }
            // Only the last item's Enabled flag is checked before it is clicked.
            if (!item.Enabled) throw new ArgumentException($"menu item '{path}' is disabled");
            item.PerformClick();
        }

        /// <summary>
        /// Clicks the button strip at the bottom of the object's laid-out box.
        /// </summary>
        private void Press(string rest)
        {
            var obj = Find(rest.Trim());
            // The layout is refreshed first so that Bounds matches the object's current size and
            // place.
            obj.Attributes.ExpireLayout();
            obj.Attributes.PerformLayout();
            var bounds = obj.Attributes.Bounds;
            // The click lands at the horizontal middle, 11 units above the bottom edge. For bounds
            // X 0, width 100 and bottom 60, that is (50, 49).
            var e = new GH_CanvasMouseEvent(MouseButtons.Left, new PointF(bounds.X + bounds.Width / 2, bounds.Bottom - 11));
            var down = obj.Attributes.RespondToMouseDown(Instances.ActiveCanvas, e);
            var up = obj.Attributes.RespondToMouseUp(Instances.ActiveCanvas, e);
            // The same event is used for both down and up. Only when both are ignored is the
            // object taken to have no button there.
            if (down == GH_ObjectResponse.Ignore && up == GH_ObjectResponse.Ignore) throw new ArgumentException($"'{rest.Trim()}' has no button");
        }

        private void Select(string rest)
        {
            Document.DeselectAll();
            // Ids are comma-separated. An unknown id throws after the ones before it have already
            // been selected.
            foreach (var id in rest.Split(',')) Find(id.Trim()).Attributes.Selected = true;
        }

        /// <summary>
        /// Makes a group of objects: group &lt;id&gt; &lt;id1&gt;,&lt;id2&gt;...
        /// </summary>
        private void Group(string rest)
        {
            var parts = rest.Split(new[] { ' ' }, 2);
            if (parts.Length != 2) throw new ArgumentException("group <id> <id1>,<id2>...");
            var group = new GH_Group();
            // The group holds instance ids, and it is given no pivot of its own.
            foreach (var id in parts[1].Split(',')) group.AddObject(Find(id.Trim()).InstanceGuid);
            Document.AddObject(group, false);
            _ids[parts[0]] = group;
        }

        private void Canvas(string rest)
        {
            var strip = Instances.DocumentEditor.Controls.OfType<GH_MenuStrip>().First();
            // The top-level item must be titled exactly "selreTo"; the command text then walks its
            // drop-down as in Menu.
            var menu = strip.Items.Cast<ToolStripItem>().OfType<ToolStripMenuItem>().FirstOrDefault(i => i.Text == "selreTo")
                ?? throw new ArgumentException("the canvas has no selreTo menu");
            Click(menu.DropDownItems, rest.Trim());
        }

        /// <summary>
        /// Runs every registered upgrader on the objects it upgrades from.
        /// </summary>
        private void Upgrade()
        {
            // The objects are copied to a list first, because an upgrade can change the document's
            // object list.
            foreach (var obj in Document.Objects.ToList())
            {
                var upgrader = Instances.ComponentServer.Upgraders.FirstOrDefault(u => u.UpgradeFrom == obj.ComponentGuid);
                if (upgrader == null) continue;
                var upgraded = upgrader.Upgrade(obj, Document);
                if (upgraded == null)
                {
                    _out.WriteLine($"upgrade of {obj.Name} failed");
                    continue;
                }
                // Every script id that named the old object now names the upgraded one, so later
                // commands reach the replacement.
                foreach (var key in _ids.Where(p => p.Value == obj).Select(p => p.Key).ToList()) _ids[key] = upgraded;
                _out.WriteLine($"upgraded {obj.Name} to {upgraded.Name}");
            }
        }

        private void Print(string rest)
        {
            var obj = Find(rest.Trim());
            // Newlines in the message are turned into "; " so the header stays on one line.
            string message = obj is IGH_Component c && !string.IsNullOrEmpty(c.Message) ? $" [{c.Message.Replace("\n", "; ")}]" : "";
            // A null OnPingDocument means the object no longer belongs to a document.
            string removed = obj.OnPingDocument() == null ? " (not on the canvas)" : "";
            _out.WriteLine($"{rest.Trim()}: {obj.Name} ({obj.NickName}){message}{removed}");
            if (obj is IGH_Component component)
            {
                foreach (var p in component.Params.Input) PrintParam("in", p);
                foreach (var p in component.Params.Output) PrintParam("out", p);
            }
            else if (obj is IGH_Param param)
            {
                PrintParam("data", param);
            }
            if (obj is IGH_ActiveObject active)
            {
                // Runtime messages are printed in a fixed order: errors, then warnings, then
                // remarks.
                foreach (var level in new[] { GH_RuntimeMessageLevel.Error, GH_RuntimeMessageLevel.Warning, GH_RuntimeMessageLevel.Remark })
                {
                    foreach (var m in active.RuntimeMessages(level)) _out.WriteLine($"  {level.ToString().ToLowerInvariant()}: {m}");
                }
            }
        }

        private void PrintParam(string side, IGH_Param p)
        {
            _out.WriteLine($"  {side} {p.Name} ({p.NickName})");
            // VolatileData is the data from the last solution, not the persistent data that Set
            // writes.
            var data = p.VolatileData;
            for (int i = 0; i < data.PathCount; i++)
            {
                // Each branch prints as its path followed by its items, using the same " | "
                // separator and <null> marker that Set accepts.
                var items = data.get_Branch(i).Cast<object>().Select(o => o == null ? "<null>" : o.ToString());
                _out.WriteLine($"    {data.get_Path(i)} {string.Join(" | ", items)}");
            }
        }

        private void Values(string rest)
        {
            // Only a Value List has items to print; any other object is reported.
            var list = Find(rest.Trim()) as GH_ValueList ?? throw new ArgumentException($"'{rest.Trim()}' is not a Value List");
            _out.WriteLine($"{rest.Trim()}: {list.ListItems.Count} items");
            foreach (var item in list.ListItems) _out.WriteLine($"  {item.Name} = {item.Expression}");
        }
            /// <summary>
        /// Prints the active Rhino document: its tables, then its objects with their attributes
        /// and user strings.
        /// </summary>
        private void PrintDocument()
        {
            var doc = RhinoDoc.ActiveDoc;
            // A document that has never been saved has a null Path.
            _out.WriteLine($"document {doc.Path ?? "(unsaved)"} units {doc.ModelUnitSystem}");
            // Deleted table entries are skipped throughout; "current" marks the layer new objects
            // would go on.
            foreach (var l in doc.Layers.Where(l => !l.IsDeleted))
            {
                string current = l.Index == doc.Layers.CurrentLayerIndex ? " current" : "";
                string material = l.RenderMaterialIndex >= 0 ? $" material {doc.Materials[l.RenderMaterialIndex]?.Name}" : "";
                _out.WriteLine($"  layer {l.Index} {l.FullPath} colour {Colour(l.Color)}{material}{(l.IsVisible ? "" : " hidden")}{(l.IsLocked ? " locked" : "")}{current}");
            }
            foreach (var m in doc.Materials.Where(m => !m.IsDeleted)) _out.WriteLine($"  material {m.Index} {m.Name} colour {Colour(m.DiffuseColor)}");
            foreach (var r in doc.RenderMaterials) _out.WriteLine($"  render material {r.Name} colour {Colour(r.DiffuseColor)}");
            foreach (var t in doc.Linetypes.Where(t => !t.IsDeleted)) _out.WriteLine($"  linetype {t.Index} {t.Name}");
            foreach (var d in doc.DimStyles.Where(d => !d.IsDeleted)) _out.WriteLine($"  dimension style {d.Index} {d.Name} height {d.TextHeight} font {d.FontName}");
            foreach (var h in doc.HatchPatterns.Where(h => !h.IsDeleted)) _out.WriteLine($"  hatch pattern {h.Index} {h.Name}");
            foreach (var b in doc.InstanceDefinitions.Where(b => !b.IsDeleted))
            {
                // Link details appear only for blocks that name a source archive.
                string link = string.IsNullOrEmpty(b.SourceArchive) ? "" : $" {b.UpdateType} {b.SourceArchive} layers {b.LayerStyle}";
                _out.WriteLine($"  block {b.Index} {b.Name} objects {b.ObjectCount}{link}");
                // A block's own objects are printed one level deeper, right under their block.
                foreach (var o in b.GetObjects()) _out.WriteLine("    " + Describe(doc, o));
            }
            foreach (var o in doc.Objects) _out.WriteLine("  " + Describe(doc, o));
        }

        /// <summary>
        /// Only red, green and blue are printed; alpha is left out.
        /// </summary>
        private static string Colour(Color c) => $"{c.R},{c.G},{c.B}";

        private static string Describe(RhinoDoc doc, RhinoObject o)
        {
            var a = o.Attributes;
            var g = o.Geometry;
            // Passing true to GetBoundingBox asks for the accurate box rather than a quick
            // estimate.
            var box = g.GetBoundingBox(true);
            string what = g.GetType().Name;
            switch (o)
            {
                case InstanceObject i: what += $" {i.InstanceDefinition?.Name}"; break;
                case AnnotationObjectBase t: what += $" \"{t.AnnotationGeometry.PlainText}\" style {t.AnnotationGeometry.DimensionStyle.Name}"; break;
            }
            if (g is TextDot dot) what += $" \"{dot.Text}\"";
            if (g is Hatch hatch) what += $" pattern {doc.HatchPatterns.FindIndex(hatch.PatternIndex)?.Name}";
            var text = new List<string> { $"object {what} [{box.Min} to {box.Max}]" };
            if (!string.IsNullOrEmpty(a.Name)) text.Add($"name {a.Name}");
            text.Add($"layer {doc.Layers.FindIndex(a.LayerIndex)?.FullPath}");
            // The RGB value is printed only when the colour comes from the object itself;
            // otherwise the colour source is named.
            text.Add(a.ColorSource == ObjectColorSource.ColorFromObject ? $"colour {Colour(a.ObjectColor)}" : $"colour {a.ColorSource}");
            if (a.MaterialIndex >= 0) text.Add($"material {doc.Materials[a.MaterialIndex]?.Name} ({a.MaterialSource})");
            if (a.LinetypeIndex >= 0) text.Add($"linetype {doc.Linetypes.FindIndex(a.LinetypeIndex)?.Name} ({a.LinetypeSource})");
            if (a.PlotColorSource == ObjectPlotColorSource.PlotColorFromObject) text.Add($"plot colour {Colour(a.PlotColor)}");
            if (a.PlotWeightSource == ObjectPlotWeightSource.PlotWeightFromObject) text.Add($"plot weight {a.PlotWeight}");
            if (o.IsHidden) text.Add("hidden");
            if (o.IsLocked) text.Add("locked");
            // IsSelected(false) returns a count greater than 0 for a selected object.
            if (o.IsSelected(false) > 0) text.Add("selected");
            if (a.GroupCount > 0) text.Add($"groups {string.Join(",", a.GetGroupList())}");
            var strings = a.GetUserStrings();
            // User strings are printed as key=value pairs joined by "; " inside braces.
            if (strings.Count > 0) text.Add("{" + string.Join("; ", strings.AllKeys.Select(k => $"{k}={strings[k]}")) + "}");
            text.Add($"id {o.Id}");
            return string.Join(" | ", text);
        }
    }
}
