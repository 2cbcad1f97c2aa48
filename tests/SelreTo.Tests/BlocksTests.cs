/*
 * Runs short scripts of block components against a furniture model and checks the printed outputs
 * of components and the printed document. Each test builds its scene from script lines that add
 * components, set or wire their inputs, toggle menu options and press buttons, and a doc line
 * prints the document after any pushes or bakes. The linked-block tests first write small JSON
 * model files into a temporary folder through LinkedFolder and LinkedModel. One test keeps a host
 * open across two runs so that a file can change between them.
 */
using System.IO;
using Xunit;

namespace SelreTo.Tests
{
    public class BlocksTests
    {
        /// <summary>
        /// The assertions show this model already holds the blocks Chair, Table and the linked
        /// fixtures.3dm : Lamp, so a new definition gets block index 3. Chair has two objects,
        /// among them a point named seat at 1,1,0, and one Chair instance sits at 10,0,0.
        /// </summary>
        private const string Furniture = "blocks-furniture.3dm";

        [Fact]
        public void DefineEmbeddedBlockKeepsTheAttributesAndMovesTheBasePlaneToTheOrigin()
        {
            // The base plane at 10,0,0 is subtracted from each part: the point at 11,0,0 is stored
            // at 1,0,0, and the referenced line ends up from -10,0,1 to -6,0,1. The two names pair
            // with the two parts in order, while the single layer and the Kind=fence user text
            // apply to both.
            string output = Script.Run(@"
add x Detach Attributes
set x.G 11,0,0 | c0000000-0000-4000-8000-000000000203
add a SelreTo Attributes
set a.N post | rail
set a.[]L Fence
set a.K Kind
set a.V fence
add d Define Embedded Block
wire d.G <- x.G
wire d.A <- a.A
set d.N Fence
set d.P 10,0,0
print d
add p Push Block Definitions
wire p.O <- d.BD
press p
doc", Script.Model(Furniture));
            Assert.Contains("  out Block Definition (BD)\n    {0} Block Definition: Fence*\n", output);
            // Index 3 follows the three blocks the model already has.
            Assert.Contains("  block 3 Fence objects 2\n    object Point [1,0,0 to 1,0,0] | name post | layer Fence | colour ColorFromLayer | {Kind=fence} | id ", output);
            Assert.Contains("    object LineCurve [-10,0,1 to -6,0,1] | name rail | layer Fence | colour ColorFromLayer | {Kind=fence} | id ", output);
        }

        [Fact]
        public void InsertBlockPlacesTheDocumentsDefinitionOnThePlane()
        {
            // The expected transform is row-major: the 5 in the eighth slot is the Y translation
            // to the plane origin 0,5,0, and the rest is identity.
            string output = Script.Run(@"
add i Insert Block
set i.N Chair
set i.P 0,5,0
add g Get Block Info
wire g.B <- i.B
print g", Script.Model(Furniture));
            Assert.Contains("  out Name (N)\n    {0} Chair\n  out Plane (P)\n    {0} O(0,5,0) Z(0,0,1)\n  out Transform (X)\n    {0} 1,0,0,0,0,1,0,5,0,0,1,0,0,0,0,1\n  out Block Type (T)\n    {0} Static\n", output);
            Assert.Contains("  out Active (D)\n    {0} True\n", output);
        }

        [Fact]
        public void PushBlockDefinitionsPreservesOrOverwritesTheBlockOfTheSameName()
        {
            // The first press runs without Overwrite, so the model's own two-object Chair
            // survives. Toggling Overwrite Blocks and moving the base plane to 1,0,0 then replaces
            // it, which turns the point 7,7,7 into 6,7,7 while the block keeps index 0.
            string output = Script.Run(@"
add x Detach Attributes
set x.G 7,7,7
add d Define Embedded Block
wire d.G <- x.G
set d.N Chair
add p Push Block Definitions
wire p.O <- d.BD
press p
doc
menu p Overwrite Blocks
set d.P 1,0,0
press p
print p
doc", Script.Model(Furniture));
            Assert.Contains("  block 0 Chair objects 2\n    object Point [1,1,0 to 1,1,0] | name seat |", output);
            // The bracketed tag in the component header shows that the menu toggle took effect.
            Assert.Contains("p: Push Block Definitions (PushBlk) [Overwrite]\n", output);
            Assert.Contains("  block 0 Chair objects 1\n    object Point [6,7,7 to 6,7,7] | layer Default |", output);
        }

        [Fact]
        public void ExplodeBlockGivesOneLevelOrEveryNestedPartInPlace()
        {
            // Without the recursive option the Table breaks into its line and a nested Chair
            // reference. With it, the Chair's seat at 1,1,0 lands at 6,1,10: it is shifted 5,0,0
            // by the nesting and 0,0,10 by the insertion plane.
            string output = Script.Run(@"
add i Insert Block
set i.N Table
set i.P 0,0,10
add e Explode Block
wire e.B <- i.B
add x Detach Attributes
wire x.G <- e.G
print x
menu e Explode Recursively
print x", Script.Model(Furniture));
            Assert.Contains("  out Geometry (G)\n    {0} Line Curve | Block: Chair\n", output);
            Assert.Contains("  out Geometry (G)\n    {0} Line Curve | {6, 1, 10} | Line Curve\n", output);
        }

        [Fact]
        public void GetBlockInfoGivesTheShortOrTheFullDefinitionName()
        {
            // The linked Lamp is addressed by its full name. Get Block Info reports only the part
            // after the separator until Get Full Definition Name is toggled.
            string output = Script.Run(@"
add i Insert Block
set i.N fixtures.3dm : Lamp
add g Get Block Info
wire g.B <- i.B
print g
menu g Get Full Definition Name
print g", Script.Model(Furniture));
            Assert.Contains("  out Name (N)\n    {0} Lamp\n", output);
            Assert.Contains("  out Name (N)\n    {0} fixtures.3dm : Lamp\n", output);
        }

        [Fact]
        public void ListBlocksInDocumentGivesTheFullOrTheShortNames()
        {
            // This component starts on full names, marked [Full Path] in its header, so toggling
            // Return Full Name switches to short names, the opposite of Get Block Info.
            string output = Script.Run(@"
add l List Blocks In Document
press l
print l
menu l Return Full Name
print l", Script.Model(Furniture));
            Assert.Contains("l: List Blocks In Document (ListBlockD) [Full Path]\n  out Name (N)\n    {0} Chair | Table | fixtures.3dm : Lamp\n", output);
            Assert.Contains("l: List Blocks In Document (ListBlockD)\n  out Name (N)\n    {0} Chair | Table | Lamp\n", output);
        }

        [Fact]
        public void DefineLinkedBlockReadsTheFilesOfTheFolderAndPushesThemLinked()
        {
            string folder = LinkedFolder();
            // With no name input, every file in the folder becomes a definition, here Door and
            // Window.
            string output = Script.Run($@"
add d Define Linked Block
set d.F {folder}
menu d Embedded and Linked
menu d Set Layer Style to Reference
add e Explode Block
wire e.B <- d.D
add x Detach Attributes
wire x.G <- e.G
print x
add p Push Block Definitions
wire p.O <- d.D
press p
doc", Script.Model(Furniture));
            // The branch index is matched with [01] because the two files may be read in either
            // order.
            Assert.Matches(@"\n    \{0;[01]\} Line Curve\n", output);
            Assert.Matches(@"\n    \{0;[01]\} \{0, 0, 2\}\n", output);
            Assert.Contains($" Door objects 1 LinkedAndEmbedded {Path.Combine(folder, "Door.3dm")} layers Reference\n    object LineCurve [0,0,0 to 1,0,0] | name leaf | layer Doors |", output);
            Assert.Contains($" Window objects 1 LinkedAndEmbedded {Path.Combine(folder, "Window.3dm")} layers Reference\n    object Point [0,0,2 to 0,0,2] | name pane | layer Windows |", output);
        }

        [Fact]
        public void ReloadLinkedBlockDefinitionsReadsTheChangedFile()
        {
            string folder = LinkedFolder();
            // Open keeps one host alive, and its output collects the text of every later Run, so
            // the linked file can be rewritten between the two runs.
            var host = Script.Open(Script.Model(Furniture), out var output);
            host.Run($@"
add d Define Linked Block
set d.F {folder}
set d.N Door
add p Push Block Definitions
wire p.O <- d.D
press p
add i Insert Block
set i.N Door
set i.P 3,0,0
add r Reload Linked Block Definitions
wire r.O <- i.B
add e Explode Block
wire e.B <- r.O
add x Detach Attributes
wire x.G <- e.G");
            // Door.3dm now holds a point at 0,0,4 in place of the line.
            File.WriteAllText(Path.Combine(folder, "Door.3dm"), LinkedModel("Doors", "new leaf", "Point", "\"Location\": { \"X\": 0, \"Y\": 0, \"Z\": 4 }"));
            // Re-setting i.P to its own value touches the graph again after the file change, so
            // the prints reflect the new file. The exploded point reads 3,0,4, which is the new
            // 0,0,4 moved by the insertion at 3,0,0.
            host.Run(@"
set i.P 3,0,0
print r
print x
add q Push Block Definitions
menu q Overwrite Blocks
wire q.O <- r.D
press q
doc");
            string text = output.ToString();
            Assert.Contains("  out Objects (O)\n    {0} Block: Door*\n  out Definitions (D)\n    {0} Block Definition: Door*\n", text);
            Assert.Contains("  out Geometry (G)\n    {0} {3, 0, 4}\n", text);
            // The overwritten Door keeps index 3 and, with no layer style chosen, shows layers
            // Active.
            Assert.Contains($"  block 3 Door objects 1 Linked {Path.Combine(folder, "Door.3dm")} layers Active\n    object Point [0,0,4 to 0,0,4] |", text);
        }

        [Fact]
        public void ReloadLinkedBlockDefinitionsEndsOnFilesThatLinkEachOther()
        {
            string folder = Script.TempFolder();
            // Writes A.3dm and B.3dm. Each holds a linked definition named after the other file
            // with that file as its source, plus one point and one instance of it, so following
            // the links from either file leads back to the start.
            foreach (var (name, other) in new[] { ("A", "B"), ("B", "A") })
                File.WriteAllText(Path.Combine(folder, name + ".3dm"), "{ \"Version\": 8, \"Layers\": [ { \"Name\": \"" + name + "\" } ], \"InstanceDefinitions\": [ { \"Id\": \"d0000000-0000-4000-8000-000000000001\", "
                    + "\"Name\": \"" + other + "\", \"ObjectIds\": [ \"e0000000-0000-4000-8000-000000000001\" ], \"SourceArchive\": \"" + Path.Combine(folder, other + ".3dm") + "\", \"UpdateType\": \"Linked\" } ], "
                    + "\"Objects\": [ { \"DefinitionGeometry\": true, \"Attributes\": { \"ObjectId\": \"e0000000-0000-4000-8000-000000000001\" }, \"Geometry\": { \"$type\": \"Rhino.Geometry.Point, RhinoCommon\", \"Location\": { \"X\": 0, \"Y\": 0, \"Z\": 1 } } }, "
                    + "{ \"Attributes\": { }, \"Geometry\": { \"$type\": \"Rhino.Geometry.InstanceReferenceGeometry, RhinoCommon\", \"ParentIdefId\": \"d0000000-0000-4000-8000-000000000001\", \"Xform\": { \"_m\": [ [1,0,0,0], [0,1,0,0], [0,0,1,0], [0,0,0,1] ] } } } ] }");
            string output = Script.Run($"add d Define Linked Block\nset d.F {folder}\nset d.N A\nadd p Push Block Definitions\nwire p.O <- d.D\npress p\n"
                + "add i Insert Block\nset i.N A\nset i.P 0,0,0\nadd r Reload Linked Block Definitions\nwire r.O <- i.B\nprint r");
            // Reloading through the loop yields A and B once each, with no repeats.
            Assert.Contains("  out Definitions (D)\n    {0} Block Definition: A* | Block Definition: B*\n", output);
        }

        [Fact]
        public void BakedBlockReferencedBackByNameKeepsItsDefinitionAndTransform()
        {
            // Baking adds a second Chair instance, so the lookup by name finds the model's own at
            // 10,0,0 and the baked one at 0,5,0.
            string output = Script.Run(@"
add i Insert Block
set i.N Chair
set i.P 0,5,0
add b Bake Objects
wire b.G <- i.B
press b
add r Reference Block by Name
set r.[]BN Chair
add g Get Block Info
wire g.B <- r.B
print g
add e Explode Block
wire e.B <- r.B
add x Detach Attributes
wire x.G <- e.G
print x", Script.Model(Furniture));
            Assert.Contains("  out Name (N)\n    {0} Chair | Chair\n  out Plane (P)\n    {0} O(10,0,0) Z(0,0,1) | O(0,5,0) Z(0,0,1)\n", output);
            // Only the baked branch {0;1} is checked: the seat at 1,1,0 plus 0,5,0 gives 1,6,0.
            Assert.Contains("    {0;1} {1, 6, 0} | Line Curve\n", output);
        }

        [Fact]
        public void InsertBlockReportsANameTheDocumentLacks()
        {
            // A name the document lacks gives an error on the Block output and leaves no block
            // behind.
            string output = Script.Run(@"
add i Insert Block
set i.N Sofa
print i
doc", Script.Model(Furniture));
            Assert.Contains("  out Block (B)\n  error: Block 'Sofa' could not be found.\n", output);
            Assert.DoesNotContain("Sofa objects", output);
        }

        [Fact]
        public void OneAttributeServesEveryPartAndOtherCountsMustMatch()
        {
            // One attribute spreads to both points. Three names against two geometries then raise
            // the length error.
            string output = Script.Run(@"
add x Detach Attributes
set x.G 1,0,0 | 2,0,0
add a SelreTo Attributes
set a.N post
add d Define Embedded Block
wire d.G <- x.G
wire d.A <- a.A
set d.N Posts
add p Push Block Definitions
wire p.O <- d.BD
press p
doc
set a.N a | b | c
print d");
            Assert.Contains("    object Point [1,0,0 to 1,0,0] | name post |", output);
            Assert.Contains("    object Point [2,0,0 to 2,0,0] | name post |", output);
            Assert.Contains("  error: Solution exception:If there is more than one Attribute input, then it must be the same length as the Geometry input\n", output);
        }

        [Fact]
        public void BlocksInsideADefinitionArePushedAsNestedInstances()
        {
            // An instance given to the Geometry input goes into the new definition as a nested
            // reference, not as exploded parts.
            string output = Script.Run(@"
add i Insert Block
set i.N Chair
set i.P 2,0,0
add x Detach Attributes
set x.G 0,3,0
add d Define Embedded Block
wire d.G <- i.B
wire d.G <- x.G
set d.N Row
add p Push Block Definitions
wire p.O <- d.BD
press p
doc", Script.Model(Furniture));
            Assert.Contains("  block 3 Row objects 2\n    object InstanceReferenceGeometry Chair [2,0,0 to 2,0,0] | layer Default |", output);
            Assert.Contains("    object Point [0,3,0 to 0,3,0] | layer Default |", output);
        }

        [Fact]
        public void DefineLinkedBlockWarnsOfAMissingFolderOrNoMatchingFile()
        {
            string folder = LinkedFolder();
            // Three folder inputs are tried: one that is absent, one without Sofa.3dm, and one
            // that names a .3dm file instead of a folder.
            string output = Script.Run($@"
add d Define Linked Block
set d.F {Path.Combine(folder, "none")}
print d
set d.F {folder}
set d.N Sofa
print d
set d.F {Path.Combine(folder, "Door.3dm")}
print d");
            Assert.Contains($"  warning: Folder {Path.Combine(folder, "none")} does not exist\n", output);
            Assert.Contains($"  warning: Folder {folder} contains no files that match file name Sofa.3dm\n", output);
            Assert.Contains($"  warning: Folder name {Path.Combine(folder, "Door.3dm")} should not include .3dm extension\n", output);
        }

        [Fact]
        public void ALinkedBlockIsPushedInTheDocumentsUnits()
        {
            string folder = Script.TempFolder();
            // The file declares Meters, and its point at 2,0,0.5 is pushed as 2000,0,500, a factor
            // of 1000 into the document's units.
            File.WriteAllText(Path.Combine(folder, "tank.3dm"), LinkedModel("Tanks", "valve", "Point", "\"Location\": { \"X\": 2, \"Y\": 0, \"Z\": 0.5 }")
                .Replace("\"Version\": 8,", "\"Version\": 8, \"ModelUnitSystem\": \"Meters\","));
            string output = Script.Run($"add d Define Linked Block\nset d.F {folder}\nadd p Push Block Definitions\nwire p.O <- d.D\npress p\ndoc", Script.Model(Furniture));
            Assert.Contains($" tank objects 1 Linked {Path.Combine(folder, "tank.3dm")} layers Active\n    object Point [2000,0,500 to 2000,0,500] | name valve |", output);
        }

        /// <summary>
        /// A folder with the model files Door.3dm (a line) and Window.3dm (a point).
        /// </summary>
        private static string LinkedFolder()
        {
            string folder = Script.TempFolder();
            // Door is a unit line along X and Window a point at height 2; the linked tests assert
            // these coordinates.
            File.WriteAllText(Path.Combine(folder, "Door.3dm"), LinkedModel("Doors", "leaf", "LineCurve", "\"Line\": { \"From\": { \"X\": 0, \"Y\": 0, \"Z\": 0 }, \"To\": { \"X\": 1, \"Y\": 0, \"Z\": 0 } }"));
            File.WriteAllText(Path.Combine(folder, "Window.3dm"), LinkedModel("Windows", "pane", "Point", "\"Location\": { \"X\": 0, \"Y\": 0, \"Z\": 2 }"));
            return folder;
        }

        /// <summary>
        /// A model file of one layer and one object of that name, type and geometry properties.
        /// </summary>
        private static string LinkedModel(string layer, string name, string type, string properties)
            => "{ \"Version\": 8, \"Layers\": [ { \"Name\": \"" + layer + "\" } ], \"Objects\": [ { \"Attributes\": { \"Name\": \"" + name
                + "\", \"LayerIndex\": 0 }, \"Geometry\": { \"$type\": \"Rhino.Geometry." + type + ", RhinoCommon\", " + properties + " } } ] }";
    }
}
