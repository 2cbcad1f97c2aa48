/*
 * Tests the components for file paths, folders, exports, merging and modifying files. Tests either
 * run a script against site.3dm, whose objects WallA, WallB and Door are chosen by id, or put
 * small JSON models (Park, Roads) on disk with Write. Written files are read back through Doc,
 * which prints a file as the host sees it. One test calls the host's Main directly with the
 * console captured, and another sets the active canvas document path so that relative roots can
 * resolve.
 */
using System.IO;
using Grasshopper;
using Rhino;
using Xunit;

namespace SelreTo.Tests
{
    public class FilesTests
    {
        /// <summary>
        /// These are object ids in site.3dm. Per the assertions, WallA is a line from 0,0,0 to
        /// 10,0,0 on Walls, WallB a polyline from 0,0,0 to 5,5,0, and Door a point at 2,0,0 on
        /// Walls::Doors.
        /// </summary>
        private const string WallA = "0a6b4a3e-0000-4000-8000-000000000101";
        private const string WallB = "0a6b4a3e-0000-4000-8000-000000000102";
        private const string Door = "0a6b4a3e-0000-4000-8000-000000000103";

        /// <summary>
        /// A model with layers Site and Site::Trees, the dimension style Arch, the block Tree, an
        /// instance of it and a text in Arch.
        /// </summary>
        private const string Park = @"{ ""Version"": 7,
  ""Layers"": [ { ""Id"": ""00000000-0000-4000-8000-000000000001"", ""Name"": ""Site"" },
    { ""Id"": ""00000000-0000-4000-8000-000000000002"", ""Name"": ""Trees"", ""ParentLayerId"": ""00000000-0000-4000-8000-000000000001"" } ],
  ""DimensionStyles"": [ { ""Id"": ""00000000-0000-4000-8000-000000000030"", ""Name"": ""Arch"", ""TextHeight"": 3 } ],
  ""InstanceDefinitions"": [ { ""Id"": ""00000000-0000-4000-8000-000000000040"", ""Name"": ""Tree"", ""ObjectIds"": [ ""00000000-0000-4000-8000-000000000100"" ] } ],
  ""Objects"": [
    { ""DefinitionGeometry"": true, ""Attributes"": { ""ObjectId"": ""00000000-0000-4000-8000-000000000100"", ""LayerIndex"": 1 },
      ""Geometry"": { ""$type"": ""Rhino.Geometry.Point, RhinoCommon"", ""Location"": { ""X"": 0, ""Y"": 0, ""Z"": 1 } } },
    { ""Attributes"": { ""ObjectId"": ""00000000-0000-4000-8000-000000000101"", ""Name"": ""oak"", ""LayerIndex"": 0 },
      ""Geometry"": { ""$type"": ""Rhino.Geometry.InstanceReferenceGeometry, RhinoCommon"", ""ParentIdefId"": ""00000000-0000-4000-8000-000000000040"" } },
    { ""Attributes"": { ""ObjectId"": ""00000000-0000-4000-8000-000000000102"", ""LayerIndex"": 1 },
      ""Geometry"": { ""$type"": ""Rhino.Geometry.TextEntity, RhinoCommon"", ""PlainText"": ""park"", ""DimensionStyleId"": ""00000000-0000-4000-8000-000000000030"" } } ] }";

        /// <summary>
        /// A model with the layer Roads, the dimension style Eng and one line on Roads.
        /// </summary>
        private const string Roads = @"{ ""Version"": 7,
  ""Layers"": [ { ""Id"": ""00000000-0000-4000-8000-000000000201"", ""Name"": ""Roads"" } ],
  ""DimensionStyles"": [ { ""Id"": ""00000000-0000-4000-8000-000000000230"", ""Name"": ""Eng"", ""TextHeight"": 5 } ],
  ""Objects"": [ { ""Attributes"": { ""ObjectId"": ""00000000-0000-4000-8000-000000000300"", ""Name"": ""main"", ""LayerIndex"": 0 },
    ""Geometry"": { ""$type"": ""Rhino.Geometry.LineCurve, RhinoCommon"", ""Line"": { ""From"": { ""X"": 0, ""Y"": 0, ""Z"": 0 }, ""To"": { ""X"": 0, ""Y"": 9, ""Z"": 0 } } } } ] }";

        /// <summary>
        /// Missing parent folders are created first, so names such as sub/a2.3dm or
        /// defs/plans/level1.3dm work. The default empty text gives an empty file for tests that
        /// only need the file to exist.
        /// </summary>
        private static string Write(string folder, string name, string text = "")
        {
            string path = Path.Combine(folder, name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }

        /// <summary>
        /// What the host prints for the model file, without its first line.
        /// </summary>
        private static string Doc(string path)
        {
            string output = Script.Run("doc", path);
            // If the output had no newline, IndexOf returns -1 and Substring(0) returns the whole
            // text.
            return output.Substring(output.IndexOf('\n') + 1);
        }

        [Fact]
        public void ConstructFilePathJoinsFoldersNameAndExtension()
        {
            // Folder parts are joined with '/', and the extension is given without its dot: /data
            // + site + plans + level1 + 3dm gives /data/site/plans/level1.3dm.
            string output = Script.Run("add c Construct FilePath\nset c.Fo /data | site | plans\nset c.Fn level1\nset c.Ex 3dm\nprint c");
            Assert.Contains("  out FilePath (F)\n    {0} /data/site/plans/level1.3dm\n", output);
        }

        [Fact]
        public void DeconstructFilePathSplitsFolderAndName()
        {
            string output = Script.Run("add d Deconstruct FilePath\nset d.F /data/site/level1.3dm\nprint d");
            Assert.Contains("  out Folder (Fo)\n    {0} /data/site\n  out File Name (Fn)\n    {0} level1\n  out File Name with Extension (Fn+)\n    {0} level1.3dm\n", output);
        }

        [Fact]
        public void ListFilesMatchesTheMaskOnFileNamesInOneFolderOrAll()
        {
            string folder = Script.TempFolder();
            Write(folder, "a.3dm");
            Write(folder, "b.3dm");
            Write(folder, "sub/a2.3dm");
            // The mask a* matches a.3dm and, once Include Subfolders is toggled, sub/a2.3dm as
            // well; b.3dm never matches.
            string output = Script.Run($"add l List Files\nset l.F {folder}\nset l.S a*\nprint l\nmenu l Include Subfolders\nprint l");
            Assert.Contains($"  out Files (F)\n    {{0}} {folder}/a.3dm | {folder}/sub/a2.3dm\n", output);
            Assert.Contains($"  out Files (F)\n    {{0}} {folder}/a.3dm\n", output);
        }

        [Fact]
        public void SelectFolderWalksFromTheSavedDefinitionIntoSubfoldersAndFiles()
        {
            string folder = Script.TempFolder();
            Write(folder, "defs/plans/level1.3dm");
            var host = Script.Open(null, out var output);
            // This gives the canvas document a saved path inside defs, so the root list resolves .
            // to defs and .. to the temporary folder.
            Instances.ActiveCanvas.Document.FilePath = Path.Combine(folder, "defs", "site.gh");
            // Include Files in Last Input lets the last Subfolder list offer level1.3dm. The
            // resulting path runs through plans at Subfolder 1 and ends at that file.
            host.Run(@"
add f Select Folder
add r Value List
wire f.Root <- r
values r
print f
menu f Include Files in Last Input
insert f input 1
insert f input 2
add s1 Value List
wire f.Subfolder 1 <- s1
add s2 Value List
wire f.Subfolder 2 <- s2
values s2
print f");
            string text = output.ToString();
            Assert.Contains($"  ./defs = \".\"\n  .../{Path.GetFileName(folder)} = \"..\"\n", text);
            Assert.Contains($"  out Path (P)\n    {{0}} {folder}/defs\n  out Valid (V)\n    {{0}} True\n", text);
            Assert.Contains("s2: 1 items\n  level1.3dm = \"level1.3dm\"\n", text);
            Assert.Contains($"  out Path (P)\n    {{0}} {folder}/defs/plans/level1.3dm\n  out Valid (V)\n    {{0}} True\n", text);
        }

        [Fact]
        public void SelectFolderTakesAnAbsoluteRootWhenNothingIsSaved()
        {
            string folder = Script.TempFolder();
            // An absolute root works with nothing saved. The relative root plans cannot be
            // resolved, so it gives Valid False and a warning.
            string output = Script.Run($"add f Select Folder\nset f.Root {folder}\nprint f\nset f.Root plans\nprint f");
            Assert.Contains($"  out Path (P)\n    {{0}} {folder}\n  out Valid (V)\n    {{0}} True\n", output);
            Assert.Contains("  out Valid (V)\n    {0} False\n  warning: Cannot resolve root path - ensure file is saved\n", output);
        }

        [Fact]
        public void GetCurrentFileGivesTheModelsAndTheScriptsFolderAndName()
        {
            string folder = Script.TempFolder();
            string model = Write(folder, "site.3dm", File.ReadAllText(Script.Model("site.3dm")));
            string script = Write(folder, "defs/park.txt", "add g Get Current File\npress g\nprint g");
            // Console output is captured with \n line endings to match the expected strings. The
            // original writer is restored in finally, so a failing run does not leave later tests
            // writing into this buffer.
            var output = new StringWriter { NewLine = "\n" };
            var console = System.Console.Out;
            System.Console.SetOut(output);
            try { Host.Program.Main(new[] { script, "--model", model }); }
            finally { System.Console.SetOut(console); }
            Assert.Contains($"  out Folder (Fo)\n    {{0}} {folder}\n  out File Name (Fi)\n    {{0}} site\n", output.ToString());
            // The script's folder and name serve as the Grasshopper ones, and the model's as the
            // Rhino ones.
            Assert.Contains($"  out Grasshopper Folder (GHF)\n    {{0}} {folder}/defs\n  out Grasshopper File Name (GHFi)\n    {{0}} park\n", output.ToString());
        }

        [Fact]
        public void ExportToRhinoFileWritesTheObjectsRelativeToThePlaneInTheVersionAskedFor()
        {
            string path = Path.Combine(Script.TempFolder(), "out", "walls.3dm");
            // With the plane at 10,0,0 the objects are written relative to it: WallA from 0 to 10
            // becomes -10 to 0, and Door at 2 becomes -8. Input 3 is inserted to carry Version 6.
            string output = Script.Run($@"
add e Export to Rhino File
set e.D {path}
set e.ID {WallA} | {Door}
set e.P 10,0,0
insert e input 3
set e.Version 6
press e
print e", Script.Model("site.3dm"));
            Assert.Contains("  out Output Messages (O)\n    {0} File saved successfully.\n", output);
            Assert.Contains("\"Version\": 6,", File.ReadAllText(path));
            string doc = Doc(path);
            // Door's parent layer Walls is written as well, so Walls::Doors keeps its path.
            Assert.Contains("  layer 0 Walls colour 255,0,0 current\n  layer 1 Walls::Doors colour 0,0,255\n", doc);
            Assert.Contains($"  object LineCurve [-10,0,0 to 0,0,0] | name wall A | layer Walls | colour ColorFromLayer | {{Type=Wall; Level=1}} | id {WallA}\n", doc);
            Assert.Contains($"  object Point [-8,0,0 to -8,0,0] | name door | layer Walls::Doors |", doc);
        }

        [Fact]
        public void AnExistingFileIsKeptWhileOverwriteIsOff()
        {
            // The file already exists with the content old. Without Overwrite the export fails,
            // and the content must stay unchanged.
            string path = Write(Script.TempFolder(), "walls.3dm", "old");
            string output = Script.Run($@"
add e Export to Rhino File
set e.D {path}
set e.ID {WallB}
press e
print e", Script.Model("site.3dm"));
            Assert.Contains($"  out Output Messages (O)\n  error: File '{path}' already exists. Change the file name or set component to Overwrite.\n", output);
            Assert.Equal("old", File.ReadAllText(path));
            // The same export with Overwrite Files and Network Save turned on writes WallB with
            // its own colour and user text.
            output = Script.Run($@"
add e Export to Rhino File
set e.D {path}
set e.ID {WallB}
menu e Overwrite Files
menu e Network Save
press e
print e", Script.Model("site.3dm"));
            Assert.Contains("e: Export to Rhino File (Exp3dm) [Overwrite]\n", output);
            Assert.Contains($"  object PolylineCurve [0,0,0 to 5,5,0] | name wall B | layer Walls | colour 0,128,0 | {{Type=Wall; Level=2}} | id {WallB}\n", Doc(path));
        }

        [Fact]
        public void ExportGenericExportsTheObjectsUnderTheNameAndExtensionGiven()
        {
            string folder = Path.Combine(Script.TempFolder(), "gen");
            // The first export keeps walls.dwg as given with the extension dwg. The unknown id
            // ending in 09ff adds nothing, and Door is absent because it is not in the list. The
            // second uses .3dm with a leading dot and the plane 0,5,0, which moves WallB to 0,-5,0
            // and 5,0,0. The third uses the save option Nope, is pressed twice, and reports a
            // failed save.
            string output = Script.Run($@"
add x Export Generic
set x.F {folder}
set x.N walls.dwg
set x.E dwg
set x.ID {WallA} | {WallB} | 0a6b4a3e-0000-4000-8000-0000000009ff
press x
print x
set x.N moved
set x.E .3dm
set x.P 0,5,0
press x
print x
doc
set x.N failed
set x.S Nope
press x
press x
print x", Script.Model("site.3dm"));
            // After the failed exports, the document's undo recording must be switched on again.
            Assert.True(RhinoDoc.ActiveDoc.UndoRecordingEnabled);
            Assert.EndsWith($"    {{0}} name is: failed | Error saving file: {folder}\\failed.3dm it may be open in another application\n", output);
            Assert.Contains($"  out Output Messages (O)\n    {{0}} name is: walls.dwg | File was successfully saved to: {folder}\\walls.dwg\n", output);
            Assert.Contains($"    {{0}} name is: moved | File was successfully saved to: {folder}\\moved.3dm\n", output);
            string doc = Doc(folder + "\\walls.dwg");
            Assert.Contains($"  object LineCurve [0,0,0 to 10,0,0] | name wall A | layer Walls | colour ColorFromLayer | {{Type=Wall; Level=1}} | id {WallA}\n", doc);
            Assert.DoesNotContain("name door", doc);
            Assert.Contains("  object PolylineCurve [0,-5,0 to 5,0,0] | name wall B |", Doc(folder + "\\moved.3dm"));
            // The active model is not moved; only the written file holds the shifted WallB.
            Assert.DoesNotContain("[0,-5,0", output);
        }

        [Fact]
        public void HiddenExportGenericWritesARhinoFile()
        {
            string path = Path.Combine(Script.TempFolder(), "door.3dm");
            // The component is added by its id and, as asserted, comes up as Export Generic with
            // the inputs and message of the Rhino-file export.
            string output = Script.Run($@"
add o b24e3cb2-1c7a-457b-9c44-9f70da8ced0d
set o.D {path}
set o.ID {Door}
press o
print o", Script.Model("site.3dm"));
            Assert.Contains("o: Export Generic (ExpGen)\n", output);
            Assert.Contains("  out Output Messages (O)\n    {0} File saved successfully.\n", output);
            Assert.Contains($"  layer 0 Walls colour 255,0,0 current\n  layer 1 Walls::Doors colour 0,0,255\n  object Point [2,0,0 to 2,0,0] | name door | layer Walls::Doors |", Doc(path));
        }

        [Fact]
        public void MergeRhinoFilesBringsLayersBlocksStylesAndObjectsOfBothSources()
        {
            string folder = Script.TempFolder();
            string park = Write(folder, "park.3dm", Park), roads = Write(folder, "roads.3dm", Roads);
            string merged = Path.Combine(folder, "merged.3dm");
            // Two sources go into one destination: layers, dimension styles, blocks and objects
            // are appended in source order, park first and roads second.
            string output = Script.Run($"add m Merge Rhino Files\nset m.S {park} | {roads}\nset m.D {merged}\npress m\nprint m");
            Assert.Contains("  out Output Messages (O)\n    {0} File saved successfully.\n", output);
            // The verbatim literal may carry carriage returns from the source's line endings, so
            // they are removed before the exact comparison.
            Assert.Equal(@"  layer 0 Site colour 0,0,0 current
  layer 1 Site::Trees colour 0,0,0
  layer 2 Roads colour 0,0,0
  dimension style 0 Arch height 3 font Arial
  dimension style 1 Eng height 5 font Arial
  block 0 Tree objects 1
    object Point [0,0,1 to 0,0,1] | layer Site::Trees | colour ColorFromLayer | id 00000000-0000-4000-8000-000000000100
  object InstanceReferenceGeometry Tree [0,0,0 to 0,0,0] | name oak | layer Site | colour ColorFromLayer | id 00000000-0000-4000-8000-000000000101
  object TextEntity ""park"" style Arch [0,0,0 to 7.2,3,0] | layer Site::Trees | colour ColorFromLayer | id 00000000-0000-4000-8000-000000000102
  object LineCurve [0,0,0 to 0,9,0] | name main | layer Roads | colour ColorFromLayer | id 00000000-0000-4000-8000-000000000300
".Replace("\r", ""), Doc(merged));
        }

        [Fact]
        public void MergeRhinoFilesRefusesTwoDestinationsInOneBranch()
        {
            string folder = Script.TempFolder();
            string park = Write(folder, "park.3dm", Park);
            // Two paths in one branch of Destination are refused before any file is written, so
            // the folder still holds only park.3dm.
            string output = Script.Run($"add m Merge Rhino Files\nset m.S {park}\nset m.D {folder}/a.3dm | {folder}/b.3dm\npress m\nprint m");
            Assert.Contains("  out Output Messages (O)\n  error: Each branch of the Destination input must have exactly one filepath.\n", output);
            Assert.Equal(new[] { park }, Directory.GetFiles(folder));
        }

        [Fact]
        public void ModifyRhinoFileAddsAndDeletesObjectsAloneOrTogether()
        {
            string target = Write(Script.TempFolder(), "park.3dm", Park);
            // Three presses act on one file. The first adds WallA. The second clears A and deletes
            // the text ...0102. The third adds WallB and deletes the oak instance ...0101. Walls
            // is added as layer 2, after Site and Site::Trees.
            string output = Script.Run($@"
add f Modify Rhino File
set f.F {target}
set f.A {WallA}
press f
set f.A
set f.D 00000000-0000-4000-8000-000000000102
press f
set f.A {WallB}
set f.D 00000000-0000-4000-8000-000000000101
press f
print f", Script.Model("site.3dm"));
            Assert.Contains("  out Output Messages (O)\n    {0} File saved successfully.\n", output);
            string doc = Doc(target);
            Assert.Contains("  layer 2 Walls colour 255,0,0\n", doc);
            Assert.DoesNotContain("name oak", doc);
            Assert.DoesNotContain("\"park\"", doc);
            Assert.Contains($"  object LineCurve [0,0,0 to 10,0,0] | name wall A | layer Walls | colour ColorFromLayer | {{Type=Wall; Level=1}} | id {WallA}\n  object PolylineCurve [0,0,0 to 5,5,0] | name wall B | layer Walls |", doc);
        }

        [Fact]
        public void ModifyRhinoFileLeavesTheActiveModelsTextInItsStyle()
        {
            string folder = Script.TempFolder();
            // The copy changes the Arch style id, and the text's reference to it, from ...0030 to
            // ...0031, so the target's Arch differs from the model's. With AddSuffix the added
            // text gets a new style, Arch 01, in the target, while the active model keeps Arch.
            string model = Write(folder, "park.3dm", Park), target = Write(folder, "copy.3dm", Park.Replace("0030", "0031"));
            string output = Script.Run($"add f Modify Rhino File\nset f.F {target}\nset f.A 00000000-0000-4000-8000-000000000102\nset f.[]DS AddSuffix\npress f\ndoc", model);
            Assert.Contains("  object TextEntity \"park\" style Arch [", output);
            Assert.Contains("  object TextEntity \"park\" style Arch 01 [", Doc(target));
        }

        [Fact]
        public void ModifyRhinoFileMapsLayersAfreshForEachFile()
        {
            string folder = Script.TempFolder();
            string park = Write(folder, "park.3dm", Park), roads = Write(folder, "roads.3dm", Roads);
            // Branch {0} goes to park and branch {1} to roads, and {{0}} in the interpolated
            // string prints a literal {0}. Walls lands at index 2 in park but at index 1 in roads,
            // so each file gets its own layer mapping.
            Script.Run($"add f Modify Rhino File\nset f.F {{0}} {park} | {{1}} {roads}\nset f.A {{0}} {WallA} | {{1}} {WallB}\npress f", Script.Model("site.3dm"));
            Assert.Contains("  layer 2 Walls colour 255,0,0\n", Doc(park));
            string doc = Doc(roads);
            Assert.Contains("  layer 1 Walls colour 255,0,0\n", doc);
            Assert.Contains($"  object PolylineCurve [0,0,0 to 5,5,0] | name wall B | layer Walls |", doc);
            // An id the model lacks fails the branch of each file, giving one message per file.
            string output = Script.Run($"add f Modify Rhino File\nset f.F {park} | {roads}\nset f.A 0a6b4a3e-0000-4000-8000-0000000009ff\npress f\nprint f", Script.Model("site.3dm"));
            Assert.Contains("  out Output Messages (O)\n    {0} Something went wrong with branch:{0} | Something went wrong with branch:{0}\n", output);
        }
    }
}
