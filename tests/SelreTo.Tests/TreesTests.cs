/*
 * Checks the plug-in's tree components through host scripts: the component listing, building trees
 * from paths, grafting by index, by guide prefix and in parallel, shifting to a guide depth or a
 * given depth, cleaning items beside nulls, keeping matching branches and duplicating data per
 * source item. Each test prints a component, often before and after a menu option, and asserts on
 * the branches, warnings and errors.
 */
using Xunit;

namespace SelreTo.Tests
{
    public class TreesTests
    {
        [Fact]
        public void LoadingListsThePluginAndItsComponents()
        {
            string output = Script.Run("list");
            // The first printed line is the plug-in name and version.
            Assert.StartsWith("selreTo 5.4.1\n", output);
            Assert.Contains("  Create Tree | Tree | selreTo | 07 Trees | primary | 94d51d65-9a03-47d7-aba6-3847b9067e30\n", output);
            Assert.Contains("  Duplicate Data Match | Dup | selreTo | 07 Trees | primary | fc5e2af7-ac33-445a-a114-6ed6f9a16921\n", output);
        }

        [Fact]
        public void CreateTreePlacesItemsOnTheirPathsAndEnsuresEmptyBranches()
        {
            string output = Script.Run(@"
add t Create Tree
set t.D a | b | c
set t.P {0;1} | {0;1} | {2}
set t.E {5} | {2}
print t");
            // a and b share {0;1} and c sits on {2}; E adds an empty {5}, while {2}, already
            // present, is not repeated.
            Assert.Contains("  out Data (D)\n    {0;1} a | b\n    {2} c\n    {5} \n", output);
        }

        [Fact]
        public void CreateTreeWarnsOnUnequalCounts()
        {
            string output = Script.Run("add t Create Tree\nset t.D a | b\nset t.P {0}\nprint t");
            // Two data items against one path give the warning and no output branches.
            Assert.Contains("  out Data (D)\n  warning: Input trees must have equal number of items\n", output);
        }

        [Fact]
        public void GraftByIndexAppendsEachItemsIndex()
        {
            string output = Script.Run(@"
add g Graft By Index
set g.D {0} x | {0} y | {1} z
set g.I {0} 3 | {0} 3 | {1} 4
print g
set g.I {0} 1 | {1} 4
print g");
            // Each item's index is appended to its branch path: x and y with 3 give {0;3}, and z
            // with 4 gives {1;4}.
            Assert.Contains("  out Data (D)\n    {0;3} x | y\n    {1;4} z\n", output);
            // Branch {0} has two items but only one index, which is an error.
            Assert.Contains("  out Data (D)\n  error: The Data and Indices trees must have matching branch paths and item counts.\n", output);
        }

        [Fact]
        public void GraftMatchRepeatsSecondaryBranchesUnderGuidePathsTheyPrefix()
        {
            string output = Script.Run(@"
add g Graft Match
set g.G {0;0} a | {0;1} b | {1;0} c
set g.1 {0} x | {3} y
print g
menu g Matching Branches Only
print g");
            // {0} is a prefix of {0;0} and {0;1}, so x is repeated under both; {1;0} has no match,
            // and {3} matches no guide.
            Assert.Contains("  out Secondary Data (1)\n    {0;0} x\n    {0;1} x\n  warning: Input 1: 1 Guide branches were not matched by any Secondary branches\n  warning: Input 1: 1 Secondary branches did not match any Guide branches\n", output);
            Assert.Contains("g: Graft Match (GraftM) [Matching Only]", output);
            // Matching Only drops c, whose {1;0} had no secondary match.
            Assert.Contains("  out Guide Tree (G)\n    {0;0} a\n    {0;1} b\n  out Secondary Data (1)", output);
        }

        [Fact]
        public void GraftParallelGivesEachPrimaryItemItsSecondaryBranch()
        {
            string output = Script.Run(@"
add g Graft Parallel
set g.P {0} a | {0} b | {1} c
set g.1 {0} x | {0} y | {1} z
insert g input 2
set g.2 {0} q
print g");
            // Each primary item gets its own branch: {0} a, b become {0;0} and {0;1}.
            Assert.Contains("  out Primary Data (P)\n    {0;0} a\n    {0;1} b\n    {1;0} c\n", output);
            // Each new branch receives the whole secondary branch of its parent.
            Assert.Contains("  out Secondary Data 1 (1)\n    {0;0} x | y\n    {0;1} x | y\n    {1;0} z\n", output);
            // Input 2 has one branch where the primary tree has two.
            Assert.Contains("  warning: Trees must have the same number of branches. Check Input 2.\n", output);
        }

        [Fact]
        public void ShiftMatchShiftsToTheGuideDepthFromEitherEnd()
        {
            string output = Script.Run(@"
add s ShiftMatch
set s.G {0;1} a | {1;2} b
set s.1 {0;1;2} x | {0;1;3} y | {4;5;6} z
print s
menu s Shift From Start
print s
set s.1 {7} w
print s");
            // The guide has depth 2; by default the trailing indices are dropped: {0;1;2} and
            // {0;1;3} join in {0;1}.
            Assert.Contains("  out Secondary Data (1)\n    {0;1} x | y\n    {4;5} z\n", output);
            Assert.Contains("s: ShiftMatch (ShiftM) [Shift Start]", output);
            // From the start the leading index is dropped instead: {0;1;2} becomes {1;2}.
            Assert.Contains("  out Secondary Data (1)\n    {1;2} x\n    {1;3} y\n    {5;6} z\n", output);
            // {7} has only one level, fewer than the guide's two.
            Assert.Contains("  warning: Secondary tree has branches with fewer levels than guide tree.\n", output);
        }

        [Fact]
        public void ShiftToDepthKeepsTheGivenNumberOfIndices()
        {
            string output = Script.Run(@"
add s Shift To Depth
set s.T {0;1;2} x | {0;1;3} y | {1;1;3} z
set s.D 2
print s
menu s Shift From Start
print s");
            // Two indices are kept from the start of each path: {0;1;2} and {0;1;3} join in {0;1}.
            Assert.Contains("  out Shifted Tree (S)\n    {0;1} x | y\n    {1;1} z\n", output);
            // Kept from the end instead, {0;1;3} and {1;1;3} both become {1;3}.
            Assert.Contains("  out Shifted Tree (S)\n    {1;2} x\n    {1;3} y | z\n", output);
        }

        [Fact]
        public void CleanParallelDropsTheItemsBesideNulls()
        {
            string output = Script.Run(@"
add c Clean Parallel
set c.P {0} a | {0} <null> | {0} c | {1} <null>
set c.1 {0} x | {0} y | {0} z | {1} w
insert c input 2
set c.2 {0} x
print c
menu c Remove Empty Branches
print c");
            // The nulls at {0} index 1 and {1} index 0 remove y and w, leaving {1} empty; input 2
            // does not match the primary shape and is an error.
            Assert.Contains("  out Secondary Data 1 (1)\n    {0} x | z\n    {1} \n  out Secondary Data 2 (2)\n  error: Secondary Tree must match the primary tree exactly. This is not the case for input 2.\n", output);
            // Remove Empty Branches drops the branch that the nulls emptied.
            Assert.Contains("  out Primary Data (P)\n    {0} a | c\n  out Secondary Data 1 (1)\n    {0} x | z\n  out", output);
        }

        [Fact]
        public void GetMatchingBranchesKeepsTheSecondaryBranchesOnPrimaryPaths()
        {
            string output = Script.Run(@"
add g Get Matching Branches
set g.P {0} a | {1} b
set g.1 {0} x | {1} y | {5} z
insert g input 2
set g.2 {1} q | {7} r
print g");
            // Only branches whose paths appear in the primary tree are kept: z on {5} and r on {7}
            // are dropped.
            Assert.Contains("  out Secondary Data 1 (1)\n    {0} x\n    {1} y\n  out Secondary Data 2 (2)\n    {1} q\n", output);
        }

        [Fact]
        public void DuplicateDataRepeatsSecondaryDataPerSourceItem()
        {
            string output = Script.Run(@"
add d Duplicate Data Match
set d.S a | <null> | c
set d.1 x | y
print d
menu d Don't Clean Tree
print d");
            // The secondary list repeats once per non-null source item: two items, so x | y twice.
            Assert.Contains("  out Secondary Data (1)\n    {0} x | y | x | y\n", output);
            Assert.Contains("d: Duplicate Data Match (Dup) [No Clean]", output);
            // Don't Clean Tree counts the null as well, so x | y appears three times.
            Assert.Contains("  out Secondary Data (1)\n    {0} x | y | x | y | x | y\n", output);
        }
    }
}
