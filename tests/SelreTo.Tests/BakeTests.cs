/*
 * Tests baking into the active Rhino document and into files, driven by script commands on a
 * Grasshopper host. Most tests open a model and run one script, then read the "doc" listing of
 * layers and objects. A few check the RhinoDoc or the component directly. Bake names decide what
 * an earlier bake replaces. Bake settings presets (Custom, Moderate, Bulldoze) decide how ghosts,
 * blocks and file writes behave.
 */
using System.IO;
using System.Linq;
using Grasshopper;
using Grasshopper.Kernel;
using Rhino;
using Xunit;

namespace SelreTo.Tests
{
    public class BakeTests
    {
        private const string Site = "site.3dm";
        private const string Bake = "bake.3dm";

        [Fact]
        public void BakeObjectsBakesWithAttributesAndReplacesTheSameBakeName()
        {
            string output = Script.Run(@"
add a SelreTo Attributes
set a.N p1 | wall copy
set a.[]L Site::Trees
set a.K Kind
set a.V tree
add b Bake Objects
set b.G 1,2,3 | 0a6b4a3e-0000-4000-8000-000000000101
wire b.A <- a.A
set b.N first
press b
set a.V bush
press b
print b
doc", Script.Model(Site));
            // Baking returns ghosts, one per input geometry, typed after the point and the curve.
            Assert.Contains("  out Ghosts (G)\n    {0} SelreToGhost:Point | SelreToGhost:Curve\n", output);
            // The Site::Trees layer is made at index 4 because site.3dm does not have it yet.
            Assert.Contains("  layer 4 Site::Trees colour 0,0,0\n", output);
            Assert.Contains("  object Point [1,2,3 to 1,2,3] | name p1 | layer Site::Trees | colour ColorFromLayer | {Kind=bush; BakeName=first} | id ", output);
            Assert.Contains("  object LineCurve [0,0,0 to 10,0,0] | name wall copy | layer Site::Trees | colour ColorFromLayer | {Kind=bush; BakeName=first} | id ", output);
            // The second press, with value bush, replaced the objects of the first press that
            // carry the same bake name "first", so no "tree" value is left.
            Assert.DoesNotContain("Kind=tree", output);
            var baked = RhinoDoc.ActiveDoc.Objects.First(o => o.Name == "p1");
            // Each baked object keeps its own document id as the OBJECT_GUID user string on its
            // geometry.
            Assert.Equal(baked.Id.ToString(), baked.Geometry.GetUserString("OBJECT_GUID"));
        }

        [Fact]
        public void BakeNameKeysOfTheInputAreReplacedOnTheCopyOnly()
        {
            string output = Script.Run(@"
add d Detach Attributes
set d.G b0000000-0000-4000-8000-000000000103
add b Bake Objects
wire b.G <- d.G
wire b.A <- d.A
set b.N new
press b
add kv Get All Keys/Values
wire kv.0 <- d.A
print kv
doc", Script.Model(Bake));
            // The detached attributes still carry the old bake name after baking.
            Assert.Contains("  out BakeName (B)\n    {0} old\n", output);
            // The bake name of the baked copy is replaced by the value of b.N.
            Assert.Contains("  object Point [7,0,0 to 7,0,0] | name marker | layer Notes | colour ColorFromLayer | {Kind=marker; BakeName=new} | id ", output);
        }

        [Fact]
        public void BakeObjectsBakesTextAndBlocksReferencedFromTheModel()
        {
            string output = Script.Run(@"
add r Reference by Name
set r.N note | tree 1
add b Bake Objects
wire b.G <- r.G
set b.N annot
press b
doc", Script.Model(Bake));
            // Text and block instances referenced from the model are baked too, and each gets the
            // bake name.
            Assert.Contains("  object TextEntity \"Hello\" style Default [5,5,0 to 12.5,7.5,0] | layer Default | colour ColorFromLayer | {BakeName=annot} | id ", output);
            Assert.Contains("  object InstanceReferenceGeometry Tree [10,0,0 to 10,0,0] | layer Default | colour ColorFromLayer | {BakeName=annot} | id ", output);
        }

        [Fact]
        public void GhostsBakeOnlyWhenTheSettingsManifestThem()
        {
            string output = Script.Run(@"
add r Reference by Name
menu r Use Ghost Geometry
set r.N note | tree 1
add b Bake Objects
wire b.G <- r.G
press b
print b
menu b Moderate
press b
print b
menu b Bulldoze
press b
print b", Script.Model(Bake));
            // The first press, with the default settings, refuses ghosts until they are
            // manifested.
            Assert.Contains("  warning: Ghost Geometry needs to be Manifested before baking, or set your Bake Settings to Auto-Manifest.\n", output);
            // Under Moderate the block definition Tree already exists, so the name clash is
            // reported.
            Assert.Contains("  warning: InstanceDefinition with name Tree already exists. Change name or change name resolution options (e.g. Overwrite)\n", output);
            // Under Bulldoze the last print has no warning after the ghosts.
            Assert.EndsWith("  out Ghosts (G)\n    {0} SelreToGhost:Annotation | SelreToGhost:InstanceReference\n", output);
        }

        [Fact]
        public void BakeSettingsAndGroupingApplyWhenTheBakeInputIsTrue()
        {
            string output = Script.Run(@"
add s Bake Settings
set s.AP true
add b Bake Objects
set b.G {0} 1,1,0 | {0} 2,2,0 | {1} 3,3,0
wire b.S <- s.BS
menu b Group Objects in Same Branch
set b.B true
print b
doc");
            // A wired Bake Settings component shows as the Custom preset.
            Assert.Contains("b: Bake Objects (Bake) [Custom]\n", output);
            // Items of branch {0} share group 0 and branch {1} gets group 1. The bake runs from B
            // = true without a press.
            Assert.Contains("  object Point [2,2,0 to 2,2,0] | layer Default | colour ColorFromLayer | groups 0 | {BakeName=} | id ", output);
            Assert.Contains("  object Point [3,3,0 to 3,3,0] | layer Default | colour ColorFromLayer | groups 1 | {BakeName=} | id ", output);
        }

        [Fact]
        public void BakeLayersAddsTheLayerPathByButtonAndByInput()
        {
            string output = Script.Run(@"
add l Bake Layers
set l.L Plans::Level 1
press l
set l.L Plans::Level 2
set l.B true
doc");
            // The parent Plans is made once, then Level 1 from the press and Level 2 from the B
            // input.
            Assert.Contains("  layer 0 Default colour 0,0,0 current\n  layer 1 Plans colour 0,0,0\n  layer 2 Plans::Level 1 colour 0,0,0\n  layer 3 Plans::Level 2 colour 0,0,0\n", output);
            string nested = Script.Run("add l SelreTo Layer\nset l.Ln Site | Trees\nset l.[]Mn Oak\nadd b Bake Layers\nwire b.L <- l.L\npress b\ndoc", Script.Model(Site));
            // Layers that come from SelreTo Layer bake with their material. The parent Site is
            // made first, at index 3.
            Assert.Contains("  layer 3 Site colour 0,0,0\n  layer 4 Site::Trees colour 0,0,0 material Oak\n", nested);
        }

        [Fact]
        public void BakeObjectsToFileAddsReplacesTheBakeNameOrOverwrites()
        {
            string file = Path.Combine(Script.TempFolder(), "out.3dm");
            var host = Script.Open(null, out var output);
            // Both presses add to the file: 1,1,1 and 2,2,2 named first, then 3,3,3 named second.
            host.Run($"add t Bake Objects To File\nset t.F {file}\nset t.G 1,1,1 | 2,2,2\nset t.N first\npress t\nset t.G 3,3,3\nset t.N second\npress t");
            string added = Script.Run("doc", file);
            // With Overwrite BakeName, 4,4,4 named second replaces 3,3,3 and leaves the points
            // named first.
            host.Run("menu t Overwrite BakeName\nset t.G 4,4,4\npress t");
            string replaced = Script.Run("doc", file);
            // Overwrite File replaces the whole file with 5,5,5. The inserted input 6 sets the
            // value 7, which the file text holds as "Version": 7.
            host.Run("menu t Network Save\ninsert t input 6\nset t.V 7\nmenu t Overwrite File\nset t.G 5,5,5\npress t\nprint t");
            string overwritten = Script.Run("doc", file);
            Assert.Contains("[1,1,1 to 1,1,1]", added);
            Assert.Contains("[3,3,3 to 3,3,3]", added);
            Assert.Contains("[1,1,1 to 1,1,1]", replaced);
            Assert.Contains("[4,4,4 to 4,4,4]", replaced);
            Assert.DoesNotContain("[3,3,3 to 3,3,3]", replaced);
            Assert.Contains("t: Bake Objects To File (BakeToFile) [Moderate;  + Overwrite]\n", output.ToString());
            Assert.Contains("  object Point [5,5,5 to 5,5,5] | layer Default | colour ColorFromLayer | {BakeName=second} | id ", overwritten);
            Assert.DoesNotContain("[4,4,4 to 4,4,4]", overwritten);
            Assert.Contains("\"Version\": 7,", File.ReadAllText(file));
            // A relative path such as out.3dm makes the component warn instead of writing.
            host.Run("set t.F out.3dm\npress t\nprint t");
            Assert.EndsWith("  warning: File path is not valid, or folder could not be created / accessed\n", output.ToString());
        }

        [Fact]
        public void BakeObjectsToFileLeavesTheSettingsItSharesAsTheyWere()
        {
            string output = Script.Run($@"
add s Bake Settings
add t Bake Objects To File
set t.F {Path.Combine(Script.TempFolder(), "out.3dm")}
set t.G 1,1,1
wire t.S <- s.BS
press t
add r Reference by Name
insert r input 0
set r.F {Script.Model("reference-other.3dm")}
set r.N bench 1
add b Bake Objects
wire b.G <- r.G
wire b.S <- s.BS
press b
print b");
            // b shares s with t. Its bake still ends with the missing block warning that the
            // current settings give.
            Assert.EndsWith("  warning: selreTo could not find block Definition Bench. Consider setting Auto-Push to true, or otherwise create the block definition.\n", output);
        }

        [Fact]
        public void BakeObjectsToFileTakesAPresetAgainOnceItsSettingsWireIsGone()
        {
            var host = Script.Open(null, out var output);
            host.Run("add s Bake Settings\nadd t Bake Objects To File\nwire t.S <- s.BS\nprint t");
            // t was added last, so it is the last object on the canvas.
            var bakeToFile = (IGH_Component)Instances.ActiveCanvas.Document.Objects.Last();
            // Removes the settings wire directly, without a script command. The next solve shows
            // the preset that t then falls back to.
            bakeToFile.Params.Input[4].RemoveAllSources();
            host.Run("solve\nprint t\nmenu t Bulldoze\nprint t");
            // Custom while wired, Moderate once the wire is gone, Bulldoze after the menu choice.
            Assert.Contains("t: Bake Objects To File (BakeToFile) [Custom;  + Add To File]\n", output.ToString());
            Assert.Contains("t: Bake Objects To File (BakeToFile) [Moderate;  + Add To File]\n", output.ToString());
            Assert.Contains("t: Bake Objects To File (BakeToFile) [Bulldoze;  + Add To File]\n", output.ToString());
        }

        [Fact]
        public void BakeAllAndBakeGroupPressEveryBakeComponentOrTheGroupsOnly()
        {
            string output = Script.Run(@"
add b1 Bake Objects
set b1.G 1,0,0
add b2 Bake Objects
set b2.G 2,0,0
add all Bake All selreTo
press all
add g Bake Group
group grp g,b1
press g
add all2 Bake All selreTo
print all2
doc");
            // b1 is baked twice, by Bake All and by the group bake, while b2 outside the group is
            // baked only once.
            Assert.Equal(2, CountOf(output, "  object Point [1,0,0 to 1,0,0]"));
            Assert.Equal(1, CountOf(output, "  object Point [2,0,0 to 2,0,0]"));
            // A second Bake All is removed right away with a message box, so it is no longer on
            // the canvas.
            Assert.Contains("message box: Only one bake all component is allowed on the canvas. Removing the excessive component.\nall2: Bake All selreTo (Bake All) (not on the canvas)\n", output);
        }

        [Fact]
        public void BakeReportsManyBakeNamesAndTreesThatDoNotMatch()
        {
            string output = Script.Run(@"
add e Bake Objects
set e.G 1,1,1
set e.N one | two
print e
add f Bake Objects
set f.G {0} 1,1,1 | {1} 2,2,2
add fa SelreTo Attributes
set fa.N a | b | c
wire f.A <- fa.A
print f");
            // Two bake names on one component give a warning.
            Assert.Contains("  warning: Specify only one BakeName. If you need more detail, use Attributes or multiple Bake components.\n", output);
            // Three names in one branch against two geometry branches give an error.
            Assert.Contains("  error: The Geometry and Attributes tree must match exactly.\n", output);
        }

        private static int CountOf(string text, string part)
        {
            int count = 0;
            // The search starts again one character after each match, so overlaps count: "aaa"
            // holds "aa" twice, at 0 and 1.
            for (int i = text.IndexOf(part); i >= 0; i = text.IndexOf(part, i + 1)) count++;
            return count;
        }
    }
}
