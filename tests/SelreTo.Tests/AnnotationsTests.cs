/*
 * Drives selreTo's annotation components through text scripts given to Script.Run, mostly against
 * the plan model, and checks what comes back. A script adds components, sets or clears their
 * inputs, and wires their outputs into Deconstruct components before printing them. An assertion
 * then matches a fragment of the printed text: an output line with its nickname, then one line per
 * branch path with the items joined by " | ". The font and bake tests instead read the objects
 * that Bake Objects puts into the active document, or list them with the doc command.
 */
using System.Linq;
using Rhino;
using Rhino.Geometry;
using Xunit;

namespace SelreTo.Tests
{
    public class AnnotationsTests
    {
        /// <summary>
        /// Model file the annotation scripts open; the hatch tests take their boundary curve from
        /// it by id, and the Large style and Grid pattern are looked up in it by name.
        /// </summary>
        private const string Plan = "annotations-plan.3dm";

        [Fact]
        public void DefineTextTakesItsVariableInputsAndEachOutputMode()
        {
            string output = Script.Run(@"
add t Define Text Object
set t.T Hello
set t.P 1,2,0
set t.[]DS Large
insert t input 3
insert t input 4
insert t input 5
insert t input 6
insert t input 7
set t.[]J BottomLeft | MiddleLeft | TopLeft | BottomCenter | MiddleCenter | TopCenter | BottomRight | MiddleRight | TopRight
set t.S 4
set t.C 255,0,0
set t.M 0.5
add d Deconstruct Text
wire d.T <- t.T
print d
set t.[]J <null>
set t.S <null>
print d
menu t Curve Output
print t
menu t Surface Output
print t", Script.Model(Plan));
            // Nine justifications with one text, point and size give nine annotations, so plane
            // and height repeat once per justification.
            Assert.Contains("  out Plane (P)\n    {0} O(1,2,0) Z(0,0,1) | O(1,2,0) Z(0,0,1)", output);
            Assert.Contains("  out Height (H)\n    {0} 4 | 4 | 4 | 4 | 4 | 4 | 4 | 4 | 4\n", output);
            Assert.Contains("  out Justification (J)\n    {0} BottomLeft | MiddleLeft | TopLeft | BottomCenter | MiddleCenter | TopCenter | BottomRight | MiddleRight | TopRight\n", output);
            // Once the justification and size inputs are cleared, the expected output is height 10
            // and BottomLeft, not the 4 that was set before.
            Assert.Contains("  out Text (T)\n    {0} Hello\n  out Plane (P)\n    {0} O(1,2,0) Z(0,0,1)\n  out Height (H)\n    {0} 10\n  out Justification (J)\n    {0} BottomLeft\n", output);
            // Switching the output mode changes the T output from text to a Polyline Curve, and
            // then to an Open Brep.
            Assert.Contains("  out Text (T)\n    {0} Polyline Curve\n", output);
            Assert.Contains("  out Text (T)\n    {0} Open Brep\n", output);
        }

        [Fact]
        public void DefineTextKeepsTheStyleFontUnlessAFontIsGiven()
        {
            Script.Run(@"
add t Define Text Object
set t.T plain
set t.[]DS Large
add f Define Text Object
set f.T font
set f.[]DS Large
insert f input 3
insert f input 4
insert f input 5
add v Define Text Object
set v.T verdana
set v.[]DS Large
insert v input 3
insert v input 4
insert v input 5
set v.F Verdana
add b Bake Objects
wire b.G <- t.T
wire b.G <- f.T
wire b.G <- v.T
press b", Script.Model(Plan));
            // Objects are expected in bake order (t, f, v). Only v sets a font, so the other two
            // keep the face name Courier, including f, whose font input was added but left empty.
            var fonts = RhinoDoc.ActiveDoc.Objects.Select(o => o.Geometry).OfType<TextEntity>().Select(t => t.PlainText + " " + t.Font.FaceName);
            Assert.Equal(new[] { "plain Courier", "font Courier", "verdana Verdana" }, fonts);
        }

        [Fact]
        public void DefineTextDotIsDeconstructedAsText()
        {
            string output = Script.Run(@"
add td Define Text Dot
set td.T dot
set td.P 3,4,5
set td.S 20
add d Deconstruct Text
wire d.T <- td.T
print d");
            // A dot's size of 20 comes back as its height, and its justification is expected to be
            // MiddleCenter.
            Assert.Contains("  out Text (T)\n    {0} dot\n  out Plane (P)\n    {0} O(3,4,5) Z(0,0,1)\n  out Height (H)\n    {0} 20\n  out Justification (J)\n    {0} MiddleCenter\n", output);
        }

        [Fact]
        public void DefineLinearDimensionMeasuresBetweenItsPoints()
        {
            string output = Script.Run(@"
add l Define Linear Dimension
set l.P1 0,0,0
set l.P2 10.4,0,0
set l.O 2
set l.[]DS Large
set l.T <> TYP
add a Define Linear Dimension
set a.P1 1,1,0
set a.P2 4,5,0
menu a Internalize Values
add d Deconstruct Dimension
wire d.D <- l.LD
wire d.D <- a.LD
print d
set a.Pl 0,0,0
print d", Script.Model(Plan));
            // The <> in "<> TYP" becomes the measured value, printed as 10 although the value is
            // 10.4. The internalized dimension from (1,1,0) to (4,5,0) measures 5, since sqrt(3² +
            // 4²) = 5.
            Assert.Contains("  out Value (V)\n    {0;0} 10.4\n    {0;1} 5\n  out Text (T)\n    {0;0} 10 TYP\n    {0;1} 5\n", output);
            // The dimension with no style set reports Default.
            Assert.Contains("  out Points (C)\n    {0;0} {0, 0, 0} | {10.4, 0, 0}\n    {0;1} {1, 1, 0} | {4, 5, 0}\n  out Style (S)\n    {0;0} Large\n    {0;1} Default\n", output);
            // After a.Pl is set, the expected value is 3, the x difference 4 − 1, where before it
            // was the straight distance 5.
            Assert.Contains("  out Value (V)\n    {0;0} 10.4\n    {0;1} 3\n  out Text (T)\n    {0;0} 10 TYP\n    {0;1} 3\n", output);
        }

        [Fact]
        public void DefineAngularDimensionMeasuresTheAngleOnTheFlippedSideToo()
        {
            string output = Script.Run(@"
add a Define Angular Dimension
set a.PO 0,0,0
set a.P1 5,0,0
set a.P2 0,5,0
set a.O 3
set a.T A=<>
add f Define Angular Dimension
set f.PO 0,0,0
set f.P1 5,0,0
set f.P2 0,5,0
set f.F true
set f.[]DS Large
menu f Internalize Values
add d Deconstruct Dimension
wire d.D <- a.AD
wire d.D <- f.AD
print d", Script.Model(Plan));
            // Points at 0° and 90° around the origin give 90; the flipped dimension measures the
            // other side, 360 − 90 = 270. Its text is empty, so it shows the bare value with a
            // degree sign.
            Assert.Contains("  out Value (V)\n    {0;0} 90\n    {0;1} 270\n  out Text (T)\n    {0;0} A=90°\n    {0;1} 270°\n", output);
        }

        [Fact]
        public void DefineRadialDimensionMeasuresFromCentreToTip()
        {
            string output = Script.Run(@"
add r Define Radial Dimension
set r.C 1,1,0
set r.T 4,5,0
set r.D 2,3,0
set r.5 <> R
add i Define Radial Dimension
set i.C 0,0,0
set i.T 0,2.5,0
set i.D 0,1,0
menu i Internalize Values
add d Deconstruct Dimension
wire d.D <- r.RD
wire d.D <- i.RD
print d", Script.Model(Plan));
            // Centre (1,1,0) to tip (4,5,0) is 5, so "<> R" reads "5 R"; centre 0 to tip (0,2.5,0)
            // is 2.5.
            Assert.Contains("  out Value (V)\n    {0;0} 5\n    {0;1} 2.5\n  out Text (T)\n    {0;0} 5 R\n    {0;1} 2.5\n", output);
            Assert.Contains("  out Points (C)\n    {0;0} {1, 1, 0} | {4, 5, 0} | {2, 3, 0} | {2, 3, 0}\n", output);
        }

        [Fact]
        public void DefineRadialDimensionOfZeroLengthWarnsAndGivesNothing()
        {
            string output = Script.Run(@"
add r Define Radial Dimension
set r.C 1,1,0
set r.T 1,1,0
set r.D 2,3,0
set r.5 <> R
menu r Internalize Values
print r", Script.Model(Plan));
            // With the tip on the centre the radius is zero, so the output stays empty and the
            // component warns.
            Assert.Contains("  out Radial Dimension (RD)\n  warning: Radial Dimension is not valid. Might be zero length.\n", output);
        }

        [Fact]
        public void DefineLeaderKeepsItsPointsTextAndStyle()
        {
            string output = Script.Run(@"
add l Define Leader
set l.T note
set l.P 0,0,0 | 5,5,0 | 8,5,0
set l.[]DS Large
add d Deconstruct Dimension
wire d.D <- l.L
print d", Script.Model(Plan));
            // A leader measures nothing, so its value is 0.
            Assert.Contains("  out Value (V)\n    {0} 0\n  out Text (T)\n    {0} note\n  out Plane (P)\n    {0} O(0,0,0) Z(0,0,1)\n  out Points (C)\n    {0} {0, 0, 0} | {5, 5, 0} | {8, 5, 0}\n  out Style (S)\n    {0} Large\n", output);
        }

        [Fact]
        public void DefineHatchFillsAModelCurveWithADocumentPattern()
        {
            string output = Script.Run(@"
add h Define Hatch
set h.C a0000000-0000-4000-8000-000000000101
set h.[]P Grid
set h.R 90
set h.S 2
add d Deconstruct Hatch
wire d.H <- h.H
print d", Script.Model(Plan));
            // The boundary curve is given by the id of an object in the plan model.
            Assert.Contains("  out Boundary (B)\n    {0} Polyline Curve\n  out Name (N)\n    {0} Grid\n  out Scale (S)\n    {0} 2\n  out Rotation (R)\n    {0} 90\n", output);
        }

        [Fact]
        public void MissingPatternOrStyleWarns()
        {
            string output = Script.Run(@"
add h Define Hatch
set h.C a0000000-0000-4000-8000-000000000101
set h.[]P Nope
print h
add l Define Leader
set l.T note
set l.P 0,0,0 | 5,5,0
set l.[]DS Missing
print l", Script.Model(Plan));
            // An unknown pattern gives no hatch at all, while an unknown style still gives a
            // leader, with a warning.
            Assert.Contains("  out Hatch (H)\n  warning: No Hatch Pattern with that name could be found\n", output);
            Assert.Contains("  out Leaders (L)\n    {0} Leader\n  warning: ", output);
            Assert.Contains("selreTo could not find a DimStyle with name Missing\n", output);
        }

        [Fact]
        public void BakedAnnotationsAreReadBackFromTheDocument()
        {
            string output = Script.Run(@"
add t Define Text Object
set t.T Hello
set t.P 1,2,0
set t.[]DS Large
insert t input 3
insert t input 4
set t.[]J TopRight
set t.S 4
add l Define Linear Dimension
set l.P1 0,0,0
set l.P2 10,0,0
set l.O 2
set l.[]DS Large
set l.T <> TYP
add h Define Hatch
set h.C a0000000-0000-4000-8000-000000000101
set h.[]P Grid
set h.R 90
add td Define Text Dot
set td.T dot
set td.P 3,4,5
add b Bake Objects
wire b.G <- t.T
wire b.G <- l.LD
wire b.G <- h.H
wire b.G <- td.T
set b.N ann
press b
doc
add r Reference by BakeName
set r.0 ann
add dt Deconstruct Text
wire dt.T <- r.0
print dt
add dd Deconstruct Dimension
wire dd.D <- r.0
print dd
add dh Deconstruct Hatch
wire dh.H <- r.0
print dh", Script.Model(Plan));
            // The doc listing shows each baked object with its bounding box. The dimension's box
            // reaches y = 2 because its offset is 2.
            Assert.Contains("  object TextEntity \"Hello\" style Large [1,2,0 to 13,6,0] | layer Default | colour ColorFromLayer | {BakeName=ann} | id ", output);
            Assert.Contains("  object LinearDimension \"10 TYP\" style Large [0,0,0 to 10,2,0] | layer Default | colour ColorFromLayer | {BakeName=ann} | id ", output);
            Assert.Contains("  object Hatch pattern Grid [0,0,0 to 4,3,0] | layer Default | colour ColorFromLayer | {BakeName=ann} | id ", output);
            Assert.Contains("  object TextDot \"dot\" [3,4,5 to 3,4,5] | layer Default | colour ColorFromLayer | {BakeName=ann} | id ", output);
            // Reference by BakeName yields the four objects in bake order: text, dimension, hatch,
            // dot. Deconstruct Text gives empty text for the dimension and the hatch, with height
            // 0 and None.
            Assert.Contains("  out Text (T)\n    {0} Hello |  |  | dot\n", output);
            // The dot, whose size was never set, is expected to have height 14.
            Assert.Contains("  out Height (H)\n    {0} 4 | 0 | 0 | 14\n  out Justification (J)\n    {0} TopRight | None | None | MiddleCenter\n", output);
            Assert.Contains("  out Value (V)\n    {0;1} 10\n  out Text (T)\n    {0;1} 10 TYP\n", output);
            // Only the hatch, on path {0;2}, has pattern data; the other paths stay empty.
            Assert.Contains("  out Name (N)\n    {0;0} \n    {0;1} \n    {0;2} Grid\n    {0;3} \n  out Scale (S)\n", output);
            Assert.Contains("  out Rotation (R)\n    {0;0} \n    {0;1} \n    {0;2} 90\n    {0;3} \n", output);
        }
    }
}
