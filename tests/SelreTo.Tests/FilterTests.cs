/*
 * Checks the filter and sort components against every object of reference-site.3dm, referenced by
 * name through the All prefix. Outputs keep the reference order of the eight objects, so lists of
 * secondary data with the eight items a to h line up with those objects by position.
 */
using Xunit;

namespace SelreTo.Tests
{
    public class FilterTests
    {
        private const string Site = "reference-site.3dm";

        /// <summary>
        /// Every object of the model, referenced by name.
        /// </summary>
        private const string All = "add r Reference by Name\nset r.N *\n";

        [Fact]
        public void FilterByLayerSplitsByLayerPath()
        {
            // Walls::* matches only sublayers of Walls. The walls on Walls itself are therefore
            // excluded, and only the point on a sublayer is kept.
            string output = Script.Run(All + "add f Filter By Layer\nset f.[]L Walls::*\nwire f.G <- r.G\nprint f", Script.Model(Site));
            Assert.EndsWith("  out Excluded Geometry (Ex)\n    {0} Line Curve | Polyline Curve | {8, 8, 0} | Referenced TextEntity | Line Curve | Referenced Block: Chair | Referenced Block: Table\n  out Included Geometry (G)\n    {0} {2, 0, 0}\n", output);
        }

        [Fact]
        public void FilterByNameInvertsAndReturnsNulls()
        {
            // Invert swaps the two outputs. Return Nulls keeps every position and fills the other
            // side with <null>, so both lists stay eight long and aligned.
            string output = Script.Run(All + @"
add f Filter By Name
set f.[]N WALL*
wire f.G <- r.G
print f
menu f Invert filter
menu f Return Nulls
print f", Script.Model(Site));
            Assert.Contains("  out Included Geometry (G)\n    {0} Line Curve | Polyline Curve\n", output);
            Assert.EndsWith("  out Excluded Geometry (Ex)\n    {0} Line Curve | Polyline Curve | <null> | <null> | <null> | <null> | <null> | <null>\n  out Included Geometry (G)\n    {0} <null> | <null> | {2, 0, 0} | {8, 8, 0} | Referenced TextEntity | Line Curve | Referenced Block: Chair | Referenced Block: Table\n", output);
        }

        [Fact]
        public void FilterByTypeCarriesSecondaryDataAndReportsAnUnknownType()
        {
            // Input 2 carries a to h parallel to the objects. The Polyline is second, so it takes
            // b; the two Lines are first and sixth, so they take a and f. An unknown type name
            // throws.
            string output = Script.Run(All + @"
add f Filter by Type
set f.[]T Polyline
wire f.G <- r.G
insert f input 2
set f.1 a | b | c | d | e | f | g | h
print f
set f.[]T Line
print f
set f.[]T Foo
print f", Script.Model(Site));
            Assert.Contains("  out Included Geometry (G)\n    {0} Polyline Curve\n  out Secondary Data 1 (1)\n    {0} b\n", output);
            Assert.Contains("  out Included Geometry (G)\n    {0} Line Curve | Line Curve\n  out Secondary Data 1 (1)\n    {0} a | f\n", output);
            Assert.EndsWith("  out Secondary Data 1 (1)\n  error: Solution exception:No valid search type provided\nParameter name: searchGeometryType\nActual value was Foo.\n", output);
        }

        [Fact]
        public void FilterByUserAttributesMatchesValuesKeysAndCase()
        {
            // The sort results show the Type values Door, Road, Tree, wall and Wall. The first
            // match on wall | door finds both walls and the door, in one branch per value. After
            // Ignore Case is toggled, only the exact-case wall matches, so the door branch is
            // empty. Type=Wall with Level=1 then picks one line, with a as its data.
            string output = Script.Run(All + @"
add f Filter by User Attributes
set f.[]K Type
set f.[]V wall | door
wire f.A <- r.G
print f
menu f Ignore Case
print f
set f.[]K Type | Level
set f.[]V Wall | 1
insert f input 3
set f.1 a | b | c | d | e | f | g | h
print f
menu f Invert filter
print f", Script.Model(Site));
            Assert.Contains("  out Geometry (G)\n    {0;0} Line Curve | Polyline Curve\n    {0;1} {2, 0, 0}\n", output);
            Assert.Contains("  out Geometry (G)\n    {0;0} Polyline Curve\n    {0;1} \n", output);
            Assert.Contains("  out Geometry (G)\n    {0} Line Curve\n  out Secondary Data 1 (1)\n    {0} a\n", output);
            Assert.EndsWith("  out Geometry (G)\n    {0} Polyline Curve | {2, 0, 0} | {8, 8, 0} | Referenced TextEntity | Line Curve | Referenced Block: Chair | Referenced Block: Table\n  out Secondary Data 1 (1)\n    {0} b | c | d | e | f | g | h\n", output);
            // A null id in the input never matches, and in the inverted output it keeps its place
            // as <null> at the end.
            string withNull = Script.Run(All + "add n Guid\nset n <null>\nadd f Filter by User Attributes\nset f.[]K Type | Level\n"
                + "set f.[]V Wall | 1\nwire f.A <- r.G\nwire f.A <- n\nprint f\nmenu f Invert filter\nprint f", Script.Model(Site));
            Assert.Contains("  out Geometry (G)\n    {0} Line Curve\n", withNull);
            Assert.EndsWith("  out Geometry (G)\n    {0} Polyline Curve | {2, 0, 0} | {8, 8, 0} | Referenced TextEntity | Line Curve | Referenced Block: Chair | Referenced Block: Table | <null>\n", withNull);
        }

        [Fact]
        public void OldFilterByUserAttributesPairsKeysWithValues()
        {
            // This component, added by its id, pairs the i-th key with the i-th value when there
            // are several keys. One key with several values gives one branch per value, and two
            // keys with one value is an error.
            string output = Script.Run(All + @"
add f CFA44321-B911-4401-BFCC-6D8329ED2356
set f.[]K Type
set f.V wall | door
wire f.A <- r.G
print f
set f.[]K Type | Level
set f.V wall | 1
print f
set f.V wall
print f", Script.Model(Site));
            // Secondary data on input 3 is split into the same branches as the geometry: a | b go
            // with the walls and c with the door.
            string streams = Script.Run(All + "add f CFA44321-B911-4401-BFCC-6D8329ED2356\nset f.[]K Type\nset f.V wall | door\nwire f.A <- r.G\n"
                + "insert f input 3\nset f.3 a | b | c | d | e | f | g | h\nprint f", Script.Model(Site));
            Assert.EndsWith("  out Secondary Data 1 (1)\n    {0;0} a | b\n    {0;1} c\n", streams);
            Assert.Contains("  out Geometry (G)\n    {0;0} Line Curve | Polyline Curve\n    {0;1} {2, 0, 0}\n", output);
            Assert.Contains("  out Geometry (G)\n    {0} Line Curve\n", output);
            Assert.EndsWith("  error: If there is more than one Key input, then the list of Values must be the same length.\n", output);
        }

        [Fact]
        public void SortByKeySortsByOneKeyThenAnother()
        {
            // One key gives one branch per object, ordered by value, with lowercase wall ahead of
            // Wall. Adding Level sorts within those and drops the objects that lack it, leaving
            // branches 0, 3 and 4.
            string output = Script.Run(All + @"
add s Sort By Key
wire s.A <- r.G
set s.[]K1 Type
print s
insert s input 2
set s.[]K2 Level
print s", Script.Model(Site));
            Assert.Contains("  out Sorted Objects (O)\n    {0} {2, 0, 0}\n    {1} Line Curve\n    {2} {8, 8, 0}\n    {3} Polyline Curve\n    {4} Line Curve\n  out Values (V1)\n    {0} Door\n    {1} Road\n    {2} Tree\n    {3} wall\n    {4} Wall\n", output);
            Assert.EndsWith("  out Sorted Objects (O)\n    {0;0} {2, 0, 0}\n    {3;0} Polyline Curve\n    {4;0} Line Curve\n  out Values (V1)\n    {0} Door\n    {1} Road\n    {2} Tree\n    {3} wall\n    {4} Wall\n  out Values (V2)\n    {0;0} 1\n    {3;0} 2\n    {4;0} 1\n", output);
        }
    }
}
