/*
 * Checks the reference components against reference-site.3dm and reference-other.3dm: finding
 * Rhino objects by layer, name, type, key/value, bake name and block name, their menu options,
 * reading a second file, updating after document changes, the update buttons, ghost geometry, and
 * the Interact component's effect on selection and visibility. Some tests inspect the live
 * RhinoDoc and canvas directly; the two helpers at the end read a menu state and count selected
 * objects.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Grasshopper;
using Grasshopper.Kernel;
using Rhino;
using Xunit;

namespace SelreTo.Tests
{
    public class ReferenceTests
    {
        /// <summary>
        /// A bare file name, resolved through Script.Model at each use.
        /// </summary>
        private const string Site = "reference-site.3dm";

        /// <summary>
        /// Resolved on every read, so each script is given the full path of the second model.
        /// </summary>
        private static string Other => Script.Model("reference-other.3dm");

        [Fact]
        public void ReferenceByLayerFollowsItsMenuOptions()
        {
            string output = Script.Run(@"
add r Reference by Layer
set r.[]L walls*
print r
menu r Ignore Case
print r
menu r Ignore Case
menu r Use Ghost Geometry
menu r Only Visible Objects
set r.[]L *
print r
menu r Only Referenced Objects
print r", Script.Model(Site));
            // With Ignore Case on, the pattern walls* matches the Walls layers, giving two curves
            // and a point.
            Assert.Contains("    {0} walls*\n  out Geometry (G)\n    {0} Line Curve | Polyline Curve | {2, 0, 0}\n", output);
            // With Ignore Case off, the same pattern matches nothing and leaves one empty branch.
            Assert.Contains("    {0} walls*\n  out Geometry (G)\n    {0} \n", output);
            // With ghost geometry, visible objects only and the pattern *, every match comes back
            // wrapped as a ghost.
            Assert.Contains("    {0} SelreToGhost:LineCurve | SelreToGhost:Polyline | SelreToGhost:Point | SelreToGhost:TextEntity | SelreToGhost:LineCurve | SelreToGhost:InstanceReferenceGeometry | SelreToGhost:InstanceReferenceGeometry\n", output);
            // Only Referenced Objects leaves a single ghost.
            Assert.EndsWith("  out Geometry (G)\n    {0} SelreToGhost:LineCurve\n", output);
        }

        [Fact]
        public void IgnoreCaseOfReferenceByLayerShowsTheStoredValue()
        {
            var host = Script.Open(Script.Model(Site), out _);
            host.Run("add r Reference by Layer");
            var component = Instances.ActiveCanvas.Document.Objects.Last();
            // Ignore Case starts checked, and a single menu click clears it.
            Assert.True(IgnoreCaseChecked(component));
            host.Run("menu r Ignore Case");
            Assert.False(IgnoreCaseChecked(component));
        }

        [Fact]
        public void ReferenceByNameReadsAnotherModelFileInTheActiveUnits()
        {
            string output = Script.Run($@"
add r Reference by Name
insert r input 0
set r.F {Other}
set r.N wall C | post
print r
add b Bake Objects
wire b.G <- r.G
press b
doc", Script.Model(Site));
            // Both names are found in the other file, and each result carries SelreTo attributes.
            Assert.Contains("  out Geometry (G)\n    {0;0} SelreTo Attributed Line Curve\n    {0;1} SelreTo Attributed Point\n", output);
            // The baked line comes out with coordinates converted into the open model's units.
            Assert.Contains("  object LineCurve [0,0,0 to 2000,0,0] | ", output);
            Assert.Contains("  object Point [1000,1000,0 to 1000,1000,0] | ", output);
        }

        [Fact]
        public void AMissingFilePathIsReportedAndTheFilesAfterItAreRead()
        {
            string output = Script.Run($@"
add r Reference by Layer
insert r input 0
set r.F nowhere.3dm
set r.[]L Walls
print r
set r.F nowhere.3dm | {Other}
print r", Script.Model(Site));
            // A missing path is reported as an error, and the output stays empty.
            Assert.Contains("  out Geometry (G)\n  error: File could not be found at this path: nowhere.3dm\nr: ", output);
            // The bad first path does not stop the second, whose results land under {0;1}.
            Assert.EndsWith("  out Geometry (G)\n    {0;1} SelreTo Attributed Line Curve\n  error: File could not be found at this path: nowhere.3dm\n", output);
        }

        [Fact]
        public void ReferenceByTypeTellsLinesFromPolylines()
        {
            string output = Script.Run(@"
add t Reference by Type
set t.[]T Line
print t
set t.[]T Polyline
print t
set t.[]T Block
print t", Script.Model(Site));
            // Line matches the two line curves but not the polyline.
            Assert.Contains("    {0} Line\n  out Geometry (G)\n    {0} Line Curve | Line Curve\n", output);
            // Polyline matches only the polyline curve.
            Assert.Contains("    {0} Polyline\n  out Geometry (G)\n    {0} Polyline Curve\n", output);
            Assert.EndsWith("    {0} Referenced Block: Chair | Referenced Block: Table\n", output);
        }

        [Fact]
        public void ReferenceByKeyValueMatchesOneOrSeveralKeys()
        {
            string output = Script.Run($@"
add k Reference by Key/Value
set k.[]K Type
set k.[]V wall
print k
set k.[]K Type | Level
set k.[]V wall | 1
print k
insert k input 0
set k.F {Other}
set k.[]K Type
set k.[]V post
print k", Script.Model(Site));
            Assert.Contains("    {0} wall\n  out Geometry (G)\n    {0} Line Curve | Polyline Curve\n", output);
            // With two key/value pairs, an object must match both, which leaves one line.
            Assert.Contains("    {0} wall | 1\n  out Geometry (G)\n    {0} Line Curve\n", output);
            Assert.EndsWith("    {0} post\n  out Geometry (G)\n    {0} SelreTo Attributed Point\n", output);
        }

        [Fact]
        public void ReferenceByBakeNameFindsWhatWasBaked()
        {
            string output = Script.Run(@"
add a SelreTo Attributes
set a.K {0} Type | {1} Type
set a.V {0} Fence | {1} Gate
add b Bake Objects
set b.G {0} 1,2,3 | {1} 4,5,6
wire b.A <- a.A
set b.N fence
press b
add r Reference by BakeName
set r.[]N FENCE
print r
set r.[]N legacy
print r
set r.[]N fence
set r.[]K Type
set r.[]V gate
print r", Script.Model(Site));
            // The search ignores case: FENCE finds both points baked under the name fence.
            Assert.Contains("  out Geometry (G)\n    {0} {1, 2, 3} | {4, 5, 6}\n", output);
            // legacy matches only an object already in the site model.
            Assert.Contains("  out Geometry (G)\n    {0} {8, 8, 0}\n", output);
            // Adding Type=gate narrows the fence objects to the one baked with Gate.
            Assert.EndsWith("  out Geometry (G)\n    {0} {4, 5, 6}\n", output);
        }

        [Fact]
        public void ReferenceBlockByNameFindsNestedBlocksInPlace()
        {
            string output = Script.Run(@"
add r Reference Block by Name
set r.[]BN chair
print r
menu r Get Nested Blocks
add b Bake Objects
wire b.G <- r.B
press b
print r
doc", Script.Model(Site));
            Assert.Contains("  out Block Instances (B)\n    {0} Referenced Block: Chair\n", output);
            // After the bake, the same name also finds the new attributed Chair instance.
            Assert.Contains("  out Block Instances (B)\n    {0} Referenced Block: Chair | SelreTo Attributed Block: Chair\n", output);
            Assert.Contains("  object InstanceReferenceGeometry Chair [20,0,0 to 20,0,0] | layer Default", output);
            Assert.Contains("  object InstanceReferenceGeometry Chair [31,2,0 to 31,2,0] | layer Default", output);
        }

        [Fact]
        public void AutoUpdateFollowsObjectsAddedChangedAndDeleted()
        {
            var host = Script.Open(Script.Model(Site), out var output);
            host.Run(@"
add n Reference by Name
set n.N post*
menu n Disable Auto Update of referenced objects
add k Reference Block by Name
set k.[]BN Chair
menu k Disable Auto Update of referenced objects
add a SelreTo Attributes
set a.N post 1
add b Bake Objects
set b.G 7,7,0
wire b.A <- a.A
press b
print n");
            // The point baked under the name post 1 matches post*.
            Assert.EndsWith("    {0} {7, 7, 0}\n", output.ToString());
            var wall = RhinoDoc.ActiveDoc.Objects.FindId(new Guid("c0000000-0000-4000-8000-000000000101"));
            // Renaming an existing object to post 2 makes it match post*.
            wall.Attributes.Name = "post 2";
            wall.CommitChanges();
            // After this delete, k's block instances come back as an empty branch.
            RhinoDoc.ActiveDoc.Objects.Delete(new Guid("c0000000-0000-4000-8000-000000000107"), true);
            host.Run("solve\nprint n\nprint k\nmenu n Disable Auto Update of referenced objects\nmenu k Disable Auto Update of referenced objects");
            Assert.Contains("    {0} Line Curve | {7, 7, 0}\n", output.ToString());
            Assert.Contains("  out Block Instances (B)\n    {0} \n", output.ToString());
        }

        [Fact]
        public void ReferenceBlockByNameTakesANewInstanceOfItsBlock()
        {
            var host = Script.Open(Script.Model("bake.3dm"), out var output);
            host.Run(@"
add k Reference Block by Name
set k.[]BN tree
menu k Disable Auto Update of referenced objects
add i Insert Block
set i.N Tree
set i.P 5,0,0
add b Bake Objects
wire b.G <- i.B
press b
solve
print k");
            // The lowercase name still matches Tree, and the instance baked at 5,0,0 is found next
            // to the existing one.
            Assert.EndsWith("  out Block Instances (B)\n    {0} Referenced Block: Tree | Referenced Block: Tree\n", output.ToString());
        }

        [Fact]
        public void UpdateButtonsReferenceAgain()
        {
            string output = Script.Run(@"
add r Reference by Layer
set r.[]L Walls
add n Reference by Name
set n.N post*
add u Update All Reference Components
add g Update Group
group grp g,r
add a SelreTo Attributes
set a.[]L Walls
set a.N post 1
add b Bake Objects
set b.G 7,7,0
wire b.A <- a.A
press b
press r
print r
set b.G 8,8,0
press b
press g
print r
print n
press u
print n", Script.Model(Site));
            // Pressing r references again and picks up the point baked onto Walls.
            Assert.Contains("    {0} Line Curve | Polyline Curve | {7, 7, 0}\nr: ", output);
            // Pressing the group's button updates r, the group member, but n is left with an empty
            // branch.
            Assert.Contains("    {0} Line Curve | Polyline Curve | {7, 7, 0} | {8, 8, 0}\nn: Reference by Name (RefName)\n  in Object Name (N)\n    {0} post*\n  out Geometry (G)\n    {0} \n", output);
            // Pressing the button that updates all reference components finds both baked points
            // for n.
            Assert.EndsWith("    {0} {7, 7, 0} | {8, 8, 0}\n", output);
        }

        [Fact]
        public void GhostsAreDeconstructedAndManifested()
        {
            string output = Script.Run($@"
add r Reference by Name
menu r Use Ghost Geometry
set r.N road
add d Deconstruct Ghost
wire d.G <- r.G
print d
add m Manifest Ghost Geometry
wire m.G <- r.G
print m
insert r input 0
set r.F {Other}
set r.N wall C
print m", Script.Model(Site));
            // A ghost breaks down into its object id, its source file and its attributes.
            Assert.Contains("  out Guids (G)\n    {0} c0000000-0000-4000-8000-000000000106\n  out Source File (F)\n    {0} linked.3dm\n  out Attributes (A)\n    {0} selreTo Attributes\n", output);
            Assert.Contains("  out Geometry (G)\n    {0} Line Curve\n", output);
            // A ghost read from the other file manifests as attributed geometry.
            Assert.EndsWith("  out Geometry (G)\n    {0} SelreTo Attributed Line Curve\n", output);
        }

        [Fact]
        public void InteractSelectsHidesShowsIsolatesAndDeselects()
        {
            var host = Script.Open(Script.Model(Site), out var output);
            host.Run(@"
add r Reference by Layer
set r.[]L Walls
add i Interact with Rhino Object
wire i.ID <- r.G
press i");
            // Pressing i selects the two objects found on Walls.
            Assert.Equal(2, Selected());
            host.Run("menu i Hide\npress i");
            Assert.Equal(2, RhinoDoc.ActiveDoc.Objects.Count(o => o.IsHidden && o.Name.StartsWith("wall", StringComparison.OrdinalIgnoreCase)));
            host.Run("menu i Show\nset i.A true\nmenu i Isolate");
            // Isolate leaves only the two walls visible and clears the selection.
            Assert.Equal(new[] { "wall A", "Wall B" }, RhinoDoc.ActiveDoc.Objects.Where(o => !o.IsHidden).Select(o => o.Name));
            Assert.Equal(0, Selected());
            host.Run("set i.A false\nmenu i Select\npress i\nadd j Interact with Rhino Object\nmenu j Deselect\nset j.ID c0000000-0000-4000-8000-000000000199 | c0000000-0000-4000-8000-000000000101\npress j\nprint j");
            // j deselects one of the two ids it is given, so one object stays selected.
            Assert.Equal(1, Selected());
            // j's Activate input reads False, as it was never set.
            Assert.EndsWith("  in Activate (A)\n    {0} False\n", output.ToString());
        }

        /// <summary>
        /// Fills a throwaway dropdown with the component's menu and returns the Checked state of
        /// Ignore Case; First throws if the item is missing.
        /// </summary>
        private static bool IgnoreCaseChecked(IGH_DocumentObject component)
        {
            var menu = new ToolStripDropDown();
            component.AppendMenuItems(menu);
            return menu.Items.OfType<ToolStripMenuItem>().First(i => i.Text == "Ignore Case").Checked;
        }

        /// <summary>
        /// Any positive IsSelected result counts as selected; sub-object selection is not checked.
        /// </summary>
        private static int Selected() => RhinoDoc.ActiveDoc.Objects.Count(o => o.IsSelected(false) > 0);
    }
}
