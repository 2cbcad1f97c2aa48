/*
 * Drives the plug-in's parameters and canvas actions through host scripts: block and extended
 * geometry params, the Data param and its shift and propagate menu items, canvas commands that add
 * or remove params around a component, value lists filled from the model or with fixed choices,
 * output names, upgrades of older components, and a hidden component. Each test builds a small
 * graph, prints objects and asserts on the printed text.
 */
using Xunit;

namespace SelreTo.Tests
{
    public class ParamsTests
    {
        /// <summary>
        /// Component id passed to add; the objects it creates print as Data params and take their
        /// name from what they are wired to.
        /// </summary>
        private const string Description = "5BD835D3-A4C1-4922-839B-3A9EBEB78B67";

        [Fact]
        public void BlockParamPlacesABlockDefinition()
        {
            string output = Script.Run(@"
add d Define Embedded Block
set d.G 0,0,0 | 1,1,1
set d.N Box
add b selreTo Block
wire b <- d.BD
print b");
            // The param takes the definition from d.BD and names itself Block.
            Assert.Contains("b: selreTo Block (Block)\n  data selreTo Block (Block)\n    {0} Block: Box*\n", output);
        }

        [Fact]
        public void ExtendedGeometryTakesGuidsAndTheSelectedObjects()
        {
            string output = Script.Run(@"
add id Guid
set id 0a6b4a3e-0000-4000-8000-000000000101 | 0a6b4a3e-0000-4000-8000-000000000999 | 0a6b4a3e-0000-4000-8000-000000000103
add g Extended Geometry
wire g <- id
print g
add i Interact with Rhino Object
set i.ID 0a6b4a3e-0000-4000-8000-000000000102 | 0a6b4a3e-0000-4000-8000-000000000103
set i.A true
add s Extended Geometry
menu s Set one Extended Geometry
print s
menu s Set multiple Extended Geometry
print s", Script.Model("site.3dm"));
            // Of the three ids, the middle one gives <null> and a conversion error, while the
            // other two become geometry in the order given.
            Assert.Contains("  data Extended Geometry (ExtGeo)\n    {0} Line Curve | <null> | {2, 0, 0}\n  error: Data conversion failed from Guid to Extended Geometry\n", output);
            // Set one takes a single object from the two selected by i.
            Assert.Contains("  data Extended Geometry (ExtGeo)\n    {0} Polyline Curve\n", output);
            // Set multiple takes both selected objects.
            Assert.Contains("  data Extended Geometry (ExtGeo)\n    {0} Polyline Curve | {2, 0, 0}\n", output);
        }

        [Fact]
        public void DataDescriptionNamesItselfShiftsAndPropagates()
        {
            string output = Script.Run($@"
add g Graft Match
set g.G {{0;0}} a | {{0;1}} b | {{1;0}} c
add d {Description}
wire d <- g.G
menu d Shift +1
print d
menu d Shift -1
menu d Shift -1
print d
menu d Remove Shifting
menu d Link/Propagate
print #2");
            // Shift +1 keeps only the last index of each path: {0;0} and {1;0} become {0}, and
            // {0;1} becomes {1}.
            Assert.Contains("d: Data (Guide Tree)\n  data Data (Guide Tree)\n    {0} a | c\n    {1} b\n", output);
            // After +1 and two -1 steps the net shift is -1, which drops the last index: {0;0} and
            // {0;1} become {0}, and {1;0} becomes {1}.
            Assert.Contains("d: Data (Guide Tree)\n  data Data (Guide Tree)\n    {0} a | b\n    {1} c\n", output);
            // Link/Propagate adds a new object, printed as #2, that carries the unshifted tree and
            // the Guide Tree name.
            Assert.Contains("#2: Data (Guide Tree)\n  data Data (Guide Tree)\n    {0;0} a\n    {0;1} b\n    {1;0} c\n", output);
        }

        [Fact]
        public void DataDescriptionPassesATooShallowTreeUnshifted()
        {
            string output = Script.Run($@"
add d {Description}
set d {{0;1}} a | {{2}} b
add r {Description}
wire r <- d
menu r Shift -1
print r");
            // Branch {2} has a single index and cannot lose one, so the whole tree passes through
            // unchanged and a warning is added.
            Assert.Contains("  data Data (Data)\n    {0;1} a\n    {2} b\n  warning: Tree does not have enough depth to shift.\n", output);
        }

        [Fact]
        public void CanvasMenuAddsDescriptionsLeftAndRight()
        {
            string output = Script.Run(@"
add g Graft Match
set g.G {0} a
add u Duplicate Data Match
set u.S x
add c Duplicate Data Match
wire c.S <- g.G
wire c.1 <- u.S
add r Duplicate Data Match
wire r.1 <- c.S
select c
canvas Add param left
select c
canvas Add param right
print c
print r
print #6");
            // With the left params in place, c still names its outputs after the guide tree and
            // the source data upstream.
            Assert.Contains("  out Guide Tree (S)\n    {0} a\n  out Source Data (1)\n    {0} x\n", output);
            // r's input 1 still names itself after the guide tree, so the param added on the right
            // keeps the wire from c.S.
            Assert.Contains("  out Source Data (S)\n  out Guide Tree (1)\n", output);
            // The new param on the right carries c's output S unchanged.
            Assert.Contains("#6: Data (Guide Tree)\n  data Data (Guide Tree)\n    {0} a\n", output);
            string twoSources = Script.Run($"add p1 {Description}\nset p1 1\nadd p2 {Description}\nset p2 2\nadd c Duplicate Data Match\n"
                + "wire c.S <- p1\nwire c.S <- p2\nselect c\ncanvas Add param left\nprint #3");
            // The two sources of c.S are merged into one new param that holds both values in wire
            // order.
            Assert.EndsWith("  data Data (Data)\n    {0} 1 | 2\n", twoSources);
        }

        [Fact]
        public void CanvasMenuAddsComponentParametersOnlyWhereWired()
        {
            string output = Script.Run(@"
add g Graft Match
set g.G {0} a
add c Duplicate Data Match
set c.1 x
wire c.S <- g.G
add r Duplicate Data Match
wire r.1 <- c.S
select c
canvas Add component parameters
print c
print r
print #4
print #5");
            Assert.Contains("  out Guide Tree (S)\n    {0} a\n  out Secondary Data (1)\n", output);
            Assert.Contains("  out Source Data (S)\n  out Source Data (1)\n", output);
            // With g, c and r as #0 to #2, the command adds #3 and #4 for the wired input and
            // output S; c.1 holds only a local value and gets none, so there is no #5.
            Assert.Contains("#4: Data (Source Data)\n  data Data (Source Data)\n    {0} a\n", output);
            Assert.EndsWith("error: print #5: no object '#5'\n", output);
        }

        [Fact]
        public void CanvasMenuRemovesSelectedParamsAndKeepsTheWireOrder()
        {
            string output = Script.Run($@"
add p1 {Description}
set p1 1
add p2 {Description}
set p2 2
add p3 {Description}
set p3 3
add d {Description}
wire d <- p2
wire d <- p3
add c Duplicate Data Match
wire c.S <- p1
wire c.S <- d
select d,p1
canvas Remove selected params
print c
print d
print p1");
            // c.S now takes p1 and then d's own sources p2 and p3, so the removal keeps the order
            // 1 | 2 | 3.
            Assert.Contains("  in Source Data Tree (S)\n    {0} 1 | 2 | 3\n", output);
            // d can still be printed by name after it leaves the canvas.
            Assert.Contains("d: Data (Data) (not on the canvas)\n", output);
            // p1 was selected as well but stays on the canvas.
            Assert.Contains("p1: Data (Data)\n", output);
        }

        [Fact]
        public void ValueListsFillFromTheDocumentAndTheUpstreamData()
        {
            string output = Script.Run(@"
add a SelreTo Attributes
set a.K Type | Level
set a.V Wall | 1
add vl Value List
wire a.[]L <- vl
values vl
print a
add u Get User Value
wire u.G <- a.A
add vk Value List
wire u.[]K <- vk
values vk
print u", Script.Model("site.3dm"));
            // Filled from the document's layers.
            Assert.Contains("vl: 3 items\n  Default = \"Default\"\n  Walls = \"Walls\"\n  Walls::Doors = \"Walls::Doors\"\n", output);
            Assert.Contains("  in Layer ([]L)\n    {0} Layer: Default\n", output);
            // The keys of the upstream attributes are listed sorted, so Level comes before Type
            // even though Type was set first.
            Assert.Contains("vk: 2 items\n  Level = \"Level\"\n  Type = \"Type\"\n", output);
            // The list's first key, Level, is the one passed on, so the value read is 1.
            Assert.Contains("  out Values (V)\n    {0} 1\n", output);
        }

        [Fact]
        public void ValueListsFillWithFixedChoices()
        {
            string output = Script.Run(@"
add t Define Text Object
insert t input 3
add vj Value List
wire t.[]J <- vj
values vj
add b Bake Settings
add vb Value List
wire b.[]BN <- vb
values vb");
            // The justification list has nine fixed choices.
            Assert.Contains("vj: 9 items\n  BottomCenter = \"BottomCenter\"\n", output);
            // The bake naming list has four fixed choices, listed in alphabetical order.
            Assert.Contains("  TopRight = \"TopRight\"\nvb: 4 items\n  AddSuffix = \"AddSuffix\"\n  Overwrite = \"Overwrite\"\n  ThrowError = \"ThrowError\"\n  UseExisting = \"UseExisting\"\n", output);
        }

        [Fact]
        public void DuplicateDataMatchNamesOutputsAfterDescriptions()
        {
            string output = Script.Run($@"
add g Graft Match
set g.G {{0}} a
add d {Description}
wire d <- g.G
add c Duplicate Data Match
set c.1 x
wire c.S <- d
print c");
            // c.S is wired through d, yet the output is named after g's Guide Tree beyond it.
            Assert.Contains("  out Guide Tree (S)\n    {0} a\n  out Secondary Data (1)\n    {0} x\n", output);
        }

        [Fact]
        public void UpgradesKeepTheWires()
        {
            string output = Script.Run($@"
add k {Description}
set k Type
add v {Description}
set v Wall
add n {Description}
set n wall C
add o 20a21525-f49d-4457-b791-86f7cdb13ee6
wire o.K <- k
wire o.V <- v
wire o.N <- n
add m C62673E4-31C6-4DB0-9BF1-A183D7BFF935
wire m.A <- o.A
wire m.K <- n
wire m.V <- v
add x 6A5E213C-37BB-4DC2-83BD-9CCC72D9B135
wire x.G <- m.A
add xk {Description}
wire xk <- x.K
add l B243E218-53D0-406B-A787-CBEB312C5ACA
wire l.N <- n
add ll {Description}
wire ll <- l.L
upgrade
print o
print m
print x
print xk
print l
print ll");
            // The upgrades are reported in the order the old components were added.
            Assert.Contains("upgraded Define Object Attributes to SelreTo Attributes\nupgraded Modify selreTo Attributes to SelreTo Attributes\n"
                + "upgraded Deconstruct Attributes to SelreTo Attributes\nupgraded Define Layer to SelreTo Layer\n", output);
            // After the upgrade, o still receives k, v and n on the same inputs.
            Assert.Contains("o: SelreTo Attributes (Attributes)\n  in Keys (K)\n    {0} Type\n  in Values (V)\n    {0} Wall\n  in Name (N)\n    {0} wall C\n", output);
            Assert.Contains("m: SelreTo Attributes (ModAtt)\n  in Attributes (A)\n    {0} selreTo Attributes\n  in Keys (K)\n    {0} wall C\n", output);
            // xk gets Type from o and wall C from the key m added, so the attributes carry both
            // keys.
            Assert.Contains("xk: Data (Keys)\n  data Data (Keys)\n    {0} Type | wall C\n", output);
            // The upgraded layer component still takes wall C from n and prints the layer with an
            // asterisk, as does the param wired after it.
            Assert.Contains("l: SelreTo Layer (Layer)\n  in Full Path (Fp)\n    {0} wall C\n  out Layer (L)\n    {0} Layer: wall C*\n", output);
            Assert.Contains("ll: Data (Layer)\n  data Data (Layer)\n    {0} Layer: wall C*\n", output);
        }

        [Fact]
        public void TemplateComponentLoadsHiddenAndSolvesToNothing()
        {
            string output = Script.Run("list\nadd e 00000000-0000-0000-0000-000000000000\nset e.G 0,0,0\nset e.B true\nprint e\ndoc");
            // The list entry shows the component registered as hidden.
            Assert.Contains("  Bake Objects | Bake | Selreto | 06 Bake | hidden | 00000000-0000-0000-0000-000000000000\n", output);
            // The inputs are echoed but both outputs stay empty, and the doc listing that follows
            // holds no objects.
            Assert.EndsWith("  in Bake (B)\n    {0} True\n  out Message (S)\n  out Guids (G)\ndocument (unsaved) units Millimeters\n", output);
        }
    }
}
