/*
 * Runs text scripts against a Grasshopper host loaded with a test model, then checks the printed
 * parameter dump and the document listing. Script.Run takes a script and a model path and returns
 * everything printed as one string. Each printed parameter appears as "  out Name (Abbrev)"
 * followed by one line per branch, where several items of a branch are joined by " | ". Expected
 * text is matched with Contains or EndsWith, so the order of parameters and branches in the dump
 * matters, while other printed text does not.
 */
using Xunit;

namespace SelreTo.Tests
{
    public class AttributesTests
    {
        private const string Model = "attributes.3dm";
        /// <summary>
        /// Id of the "wall A" line curve in the model; the document listing prints it after "| id
        /// ".
        /// </summary>
        private const string WallA = "a77b0000-0000-4000-8000-000000000101";

        /// <summary>
        /// Each test that calls this helper starts from the same model file.
        /// </summary>
        private static string Run(string script) => Script.Run(script, Script.Model(Model));

        [Fact]
        public void SelreToAttributesBuildsAttributesFromItsInputs()
        {
            string output = Run(@"
add a SelreTo Attributes
set a.K Zone | BakeName
set a.V North | foo
set a.N slab
set a.[]L Walls::Doors
set a.[]CS Object
set a.Oc 10,20,30
set a.[]Ms Object
set a.[]Mn Oak
set a.[]Lt Dashed
set a.Pc 5,6,7
set a.Pw 0.25
set a.[]Pcs Object
print a");
            // The BakeName key and its paired value "foo" are missing from the K and V outputs.
            // The Oc input is read back as the Dc output, and each "Object" source is printed as
            // its enum name.
            Assert.Contains("  out Keys (K)\n    {0} Zone\n  out Values (V)\n    {0} North\n  out Name (N)\n    {0} slab\n"
                + "  out Layer (L)\n    {0} Layer: Walls::Doors\n  out Colour Source (CS)\n    {0} ColorFromObject\n"
                + "  out Display Colour (Dc)\n    {0} 10,20,30\n  out Material Source (Ms)\n    {0} MaterialFromObject\n"
                + "  out Material Name (Mn)\n    {0} Oak\n  out Linetype (Lt)\n    {0} Dashed\n  out Print Colour (Pc)\n    {0} 5,6,7\n"
                + "  out Print Width (Pw)\n    {0} 0.25\n  out Print Colour Source (Pcs)\n    {0} PlotColorFromObject\n", output);
        }

        [Fact]
        public void SelreToAttributesGivesBackThePartsOfReferencedObjects()
        {
            string output = Run(@"
add d Detach Attributes
set d.G a77b0000-0000-4000-8000-000000000102 | a77b0000-0000-4000-8000-000000000103
add a SelreTo Attributes
wire a.A <- d.A
print a");
            // Keys and values come out one branch per referenced object, {0;0} and {0;1}, while
            // the other outputs hold both objects in branch {0}. The JSON point under Shape stays
            // plain text here.
            Assert.Contains("  out Keys (K)\n    {0;0} Type | Level | Shape\n    {0;1} Type | Fire\n"
                + "  out Values (V)\n    {0;0} Wall | 2 | {\"TypeHint\":\"Point3d\",\"X\":1,\"Y\":2,\"Z\":3}\n    {0;1} Door | EI30\n"
                + "  out Name (N)\n    {0} wall B | door\n  out Layer (L)\n    {0} Layer: Walls | Layer: Walls::Doors\n"
                + "  out Colour Source (CS)\n    {0} ColorFromObject | ColorFromMaterial\n  out Display Colour (Dc)\n    {0} 0,128,0 | 200,230,255\n"
                + "  out Material Source (Ms)\n    {0} MaterialFromLayer | MaterialFromObject\n  out Material Name (Mn)\n    {0} Glass\n"
                + "  out Linetype (Lt)\n    {0} Hidden\n  out Print Colour (Pc)\n    {0} 1,2,3 | 0,0,0\n  out Print Width (Pw)\n    {0} 0.5 | 0\n"
                + "  out Print Colour Source (Pcs)\n    {0} PlotColorFromObject | PlotColorFromLayer\n", output);
        }

        [Fact]
        public void HiddenAndShownParametersKeepTheirOrderAndTheIncomingLayer()
        {
            string output = Run(@"
add a SelreTo Attributes
set a.[]L Walls
add b SelreTo Attributes
add c SelreTo Attributes
wire b.A <- a.A
wire c.N <- b.N
wire c.Oc <- b.Dc
menu b Hide unconnected parameters
print b
insert b output 2
insert b output 1
print b
menu b Show all parameters
print b");
            // After "Hide unconnected parameters", b lists only the N and Dc outputs, the ones
            // wired to c. Name is empty because a sets only a layer. The trailing "b:" proves
            // nothing follows before the next print.
            Assert.Contains("b: SelreTo Attributes (EF Att)\n  in Attributes (A)\n    {0} selreTo Attributes\n"
                + "  out Name (N)\n    {0} \n  out Display Colour (Dc)\n    {0} 255,0,0\nb:", output);
            // Output 2 is inserted and then output 1, yet CS lands between N and Dc and Ms follows
            // Dc. Each insert takes its place in the full parameter order rather than at the end.
            Assert.Contains("  out Name (N)\n    {0} \n  out Colour Source (CS)\n    {0} ColorFromLayer\n"
                + "  out Display Colour (Dc)\n    {0} 255,0,0\n  out Material Source (Ms)\n    {0} MaterialFromLayer\nb:", output);
            // Inputs are still listed up to the last one, Pcs, before the first output.
            Assert.Contains("  in Print Colour Source ([]Pcs)\n  out Attributes (A)\n", output);
            // Once all parameters are shown again, L reports the layer Walls that came in through
            // the A wire from a.
            Assert.Contains("  out Layer (L)\n    {0} Layer: Walls\n  out Colour Source (CS)\n    {0} ColorFromLayer\n"
                + "  out Display Colour (Dc)\n    {0} 255,0,0\n  out Material Source (Ms)\n", output);
            // EndsWith makes sure that Pcs is the last output of the final print.
            Assert.EndsWith("  out Print Colour Source (Pcs)\n    {0} PlotColorFromLayer\n", output);
        }

        [Fact]
        public void SelreToLayerChangesALayerAndGivesItsNamesWithOrWithoutTheFullPath()
        {
            string output = Run(@"
add l SelreTo Layer
set l.[]L Walls::Doors
print l
set l.Ln Site | Trees
set l.H true
set l.Dc 0,255,0
set l.[]Lt Hidden
set l.Pc 9,9,9
set l.Pw 0.7
menu l Use Full Layer Path
print l");
            // Before the change, the layer shows the model's values, such as Locked True, Oak and
            // a Continuous linetype. Ln gives "Walls::Doors" as one name.
            Assert.Contains("  out Layer (L)\n    {0} Layer: Walls::Doors*\n  out Layer Names (Ln)\n    {0} Walls::Doors\n"
                + "  out Hidden (H)\n    {0} False\n  out Locked (Lk)\n    {0} True\n  out Display Colour (Dc)\n    {0} 0,0,255\n"
                + "  out Material Name (Mn)\n    {0} Oak\n  out Linetype (Lt)\n    {0} Continuous\n", output);
            // Ln "Site | Trees" builds the path Site::Trees. Inputs left unset, such as Locked and
            // Material Name, keep the values from the first print.
            Assert.Contains("  out Layer (L)\n    {0} Layer: Site::Trees*\n  out Layer Names (Ln)\n    {0} Site | Trees\n"
                + "  out Hidden (H)\n    {0} True\n  out Locked (Lk)\n    {0} True\n  out Display Colour (Dc)\n    {0} 0,255,0\n"
                + "  out Material Name (Mn)\n    {0} Oak\n  out Linetype (Lt)\n    {0} Hidden\n  out Print Colour (Pc)\n    {0} 9,9,9\n"
                + "  out Print Width (Pw)\n    {0} 0.7\n", output);
        }

        [Fact]
        public void DefineColorTakesEachSourceByNameAndByCode()
        {
            // Uses Script.Open instead of Run so that one host can run several scripts, while
            // output collects all of their text.
            var host = Script.Open(Script.Model(Model), out var output);
            host.Run("add c Define Color\nset c.C 10,20,30");
            var seen = new System.Collections.Generic.List<string>();
            // Names and codes are tried in the same order, so the expected list repeats itself:
            // code 1 gives Object, 0 Layer, 2 Material and 3 Parent.
            foreach (var source in new[] { "Object", "Layer", "Material", "Parent", "1", "0", "2", "3" })
            {
                // Clearing output before each run leaves only this source's print in the text.
                output.GetStringBuilder().Clear();
                host.Run("set c.[]S " + source + "\nprint c");
                string text = output.ToString();
                // 16 is the length of "  out Color (C)\n": 2 spaces, "out", a space, "Color", a
                // space, "(C)" and the newline. start therefore points at the first value line.
                int start = text.IndexOf("  out Color (C)\n") + 16;
                seen.Add(text.Substring(start, text.IndexOf('\n', start) - start).Trim());
            }
            // Only the Object source keeps the colour 10,20,30; the other sources print the source
            // alone.
            Assert.Equal(new[] { "{0} ColorFromObject : 10,20,30", "{0} ColorFromLayer", "{0} ColorFromMaterial", "{0} ColorFromParent",
                "{0} ColorFromObject : 10,20,30", "{0} ColorFromLayer", "{0} ColorFromMaterial", "{0} ColorFromParent" }, seen);
            // At least one non-object source triggers this warning while C is set.
            Assert.Contains("  warning: Object Color will not be applied if the color source is not by object. Only the color source will be applied.\n", output.ToString());
        }

        [Fact]
        public void AttachAndDetachAttributesJoinAndSplitGeometryAndAttributes()
        {
            string output = Run(@"
add a SelreTo Attributes
set a.K Zone
set a.V North
add t Attach Attributes
set t.G 1,2,3
wire t.A <- a.A
add d Detach Attributes
wire d.G <- t.AG
add k Get All Keys/Values
wire k.A <- d.A
print t
print d
print k");
            // Attach turns the point 1,2,3 into an attributed point. Detach then splits it back
            // into the plain point and its attributes.
            Assert.Contains("  out Attributed Geometry (AG)\n    {0} SelreTo Attributed Point\n", output);
            Assert.Contains("  out Geometry (G)\n    {0} {1, 2, 3}\n  out Attributes (A)\n    {0} selreTo Attributes\n", output);
            // The keys and values set on a pass through attach and detach unchanged.
            Assert.Contains("  out Keys (K)\n    {0} Zone\n  out Values (V)\n    {0} North\n", output);
        }

        [Fact]
        public void AttributesGoToJsonAndBackAndJsonWrittenByHandIsRead()
        {
            string output = Run(@"
add d Detach Attributes
set d.G " + WallA + @"
add j AttributesToJSON
wire j.G <- d.A
add f AttributesFromJSON
wire f.J <- j.J
add j2 AttributesToJSON
wire j2.G <- f.A
add h AttributesFromJSON
set h.J {""Zone"":""North"",""Size"":""3""}
add k Get All Keys/Values
wire k.A <- h.A
add b Bake Objects
set b.G 1,1,1
wire b.A <- h.A
press b
print j
print j2
print k
doc");
            // SOURCE is replaced below, by the quoted model path for j and by null for j2. Going
            // through AttributesFromJSON drops the source model. The bake name key is written as
            // "BakeName(WallA)".
            string json = "{\"Type\":\"Wall\",\"Level\":\"1\",\"BakeName(WallA)\":\"x\",\"SourceModel\":SOURCE,\"LayerFullPath\":\"Walls\"}";
            Assert.Contains("j: AttributesToJSON (AttToJSON)\n  in Geometry (G)\n    {0} selreTo Attributes\n  out JSON (J)\n    {0} " + json.Replace("SOURCE", "\"" + Script.Model("attributes.3dm") + "\"") + "\n", output);
            Assert.Contains("j2: AttributesToJSON (AttToJSON)\n  in Geometry (G)\n    {0} selreTo Attributes\n  out JSON (J)\n    {0} " + json.Replace("SOURCE", "null") + "\n", output);
            Assert.Contains("  out Keys (K)\n    {0} Zone | Size\n  out Values (V)\n    {0} North | 3\n", output);
            // Hand-written JSON keeps its key order when baked. The object also gets an empty
            // BakeName entry.
            Assert.Contains("  object Point [1,1,1 to 1,1,1] | layer Default | colour ColorFromLayer | {Zone=North; Size=3; BakeName=} | id ", output);
        }

        [Fact]
        public void GetAllKeysValuesSeparatesTheBakeName()
        {
            string output = Run("add r Reference by Name\nset r.N wall A\nadd k Get All Keys/Values\nwire k.A <- r.G\nprint k");
            // The bake name of wall A is split off into the B output and is missing from the keys
            // and values.
            Assert.Contains("  out Keys (K)\n    {0} Type | Level\n  out Values (V)\n    {0} Wall | 1\n  out BakeName (B)\n    {0} WallA\n", output);
        }

        [Fact]
        public void GetUserValueReadsValuesAndDetectsGeometry()
        {
            string output = Run(@"
add r Reference by Name
set r.N wall B
add u Get User Value
wire u.G <- r.G
set u.[]K Level | Shape | Missing
print u
menu u Detect Geometry
print u
set u.[]K level | Type
print u
menu u Ignore Case
print u");
            // Without Detect Geometry the Shape value stays JSON text, and a missing key gives
            // <null>.
            Assert.Contains("  out Values (V)\n    {0} 2 | {\"TypeHint\":\"Point3d\",\"X\":1,\"Y\":2,\"Z\":3} | <null>\n", output);
            Assert.Contains("u: Get User Value (GetUV) [Detect Geo]", output);
            // With Detect Geometry the same JSON becomes the point {1, 2, 3}.
            Assert.Contains("  out Values (V)\n    {0} 2 | {1, 2, 3} | <null>\n", output);
            // The lowercase key "level" still finds Level at this point.
            Assert.Contains("  out Values (V)\n    {0} 2 | Wall\n", output);
            // After the Ignore Case menu item, "level" no longer matches and gives <null>.
            Assert.EndsWith("  out Values (V)\n    {0} <null> | Wall\n", output);
            string json = Run("add a SelreTo Attributes\nset a.K Date | List\nset a.V \"2024-01-01T10:00:00\" | [\"5\",true,1.5]\n"
                + "add u Get User Value\nwire u.G <- a.A\nset u.[]K Date | List\nmenu u Detect Geometry\nprint u");
            // With Detect Geometry, the date text prints in the same form and the JSON array
            // ["5",true,1.5] is spread into its three items.
            Assert.EndsWith("  out Values (V)\n    {0} 2024-01-01T10:00:00 | 5 | True | 1.5\n", json);
        }

        [Fact]
        public void GetRhinoAttributesReadsTheObjectAndItsOwnLayerWithEitherToggle()
        {
            string output = Run(@"
add r Reference by Name
set r.N wall B | door
add h Get Rhino Attributes
wire h.G <- r.G
print h
menu h Return Full Layer Path
print h
add a SelreTo Attributes
wire h.G <- a.A
print h");
            // Objects are read one per branch. Wall B's missing material prints as <null>, and the
            // source file is the opened model.
            Assert.Contains("  out Name (N)\n    {0;0} wall B\n    {0;1} door\n  out Layer (L)\n    {0;0} Layer: Walls\n    {0;1} Layer: Walls::Doors\n"
                + "  out Color (C)\n    {0;0} 0,128,0\n    {0;1} 200,230,255\n  out Material Name (Mn)\n    {0;0} <null>\n    {0;1} Glass\n"
                + "  out Source File (F)\n    {0;0} " + Script.Model(Model) + "\n", output);
            // A split into 3 pieces means the block appears twice, once before and once after the
            // full-path toggle, with the same layer text both times.
            Assert.Equal(3, output.Split(new[] { "  out Layer (L)\n    {0;0} Layer: Walls\n    {0;1} Layer: Walls::Doors\n" }, System.StringSplitOptions.None).Length);
            // Attributes from SelreTo Attributes are not document objects and give this error.
            Assert.Contains("  error: This component only retrieves information from objects in the Active document. In other cases, use the selreTo Attributes component.\n", output);
            // b bakes an object named by the bake name "gone", and r references it. The second
            // press of b replaces that object, so h is left pointing at an object no longer in the
            // document.
            string deleted = Run(@"
add b Bake Objects
set b.G 5,5,5
set b.N gone
press b
add r Reference by BakeName
set r.0 gone
add h Get Rhino Attributes
wire h.G <- r.G
press b
solve
menu h Return Full Layer Path
print h");
            // For the lost object every output is <null>, except Color, which falls back to 0,0,0.
            Assert.EndsWith("  out Name (N)\n    {0} <null>\n  out Layer (L)\n    {0} <null>\n  out Color (C)\n    {0} 0,0,0\n"
                + "  out Material Name (Mn)\n    {0} <null>\n  out Source File (F)\n    {0} <null>\n", deleted);
        }

        [Fact]
        public void InheritByKeyCopiesTheMatchingKeysButNoBakeName()
        {
            string output = Run(@"
add r Reference by Name
set r.N wall A
add a SelreTo Attributes
set a.K Zone
set a.V North
add i Inherit Attributes by Key
wire i.T <- a.A
wire i.S <- r.G
set i.[]K Le* | Ty?e
add k Get All Keys/Values
wire k.A <- i.AO
print i
print k");
            // The wildcard keys "Le*" and "Ty?e" match Level and Type, which are listed in the
            // order the source object holds them.
            Assert.Contains("  out Found Keys (K)\n    {0} Type | Level\n", output);
            // The matched keys are added after a's own key Zone. The source's bake name is not
            // copied, so B stays <null>.
            Assert.Contains("  out Keys (K)\n    {0} Zone | Type | Level\n  out Values (V)\n    {0} North | Wall | 1\n  out BakeName (B)\n    {0} <null>\n", output);
        }

        [Fact]
        public void SetUserStringSetsAndRemovesKeysOnACopy()
        {
            string output = Run(@"
add r Reference by Name
set r.N wall A
add s Set User String
wire s.O <- r.G
set s.K Level | Type | BakeName
set s.V 5 | <null> | x
add k Get All Keys/Values
wire k.A <- s.O
print s
print k
doc");
            // The output is a new attributed copy of the wall line.
            Assert.Contains("  out Object (O)\n    {0} SelreTo Attributed Line Curve\n", output);
            // The <null> value removes Type, and Level becomes 5. The BakeName key does not show
            // up as a key, and B stays <null>.
            Assert.Contains("  out Keys (K)\n    {0} Level\n  out Values (V)\n    {0} 5\n  out BakeName (B)\n    {0} <null>\n", output);
            // The document object keeps its original text, so only the copy changed.
            Assert.Contains("| {Type=Wall; Level=1; BakeName(WallA)=x} | id " + WallA, output);
        }

        [Fact]
        public void ModifyRhinoObjectAttributesCommitsByButtonAndByActivate()
        {
            string output = Run(@"
add r Reference by Name
set r.N wall A | door
add a SelreTo Attributes
set a.N new
set a.K Zone
set a.V North
set a.[]L Walls::Doors
set a.[]CS Object
set a.Oc 1,2,3
add m Modify Rhino Object Attributes
wire m.O <- r.G
wire m.1 <- a.A
doc
press m
print m
doc
set m.2 true
set a.N newer
doc");
            // {0} is the name, {1} the colour, {2} the user text.
            string door = "  object Point [2,0,0 to 2,0,0] | name {0} | layer Walls::Doors | colour {1} | {2} | id a77b0000-0000-4000-8000-000000000103\n";
            string wall = "  object LineCurve [0,0,0 to 10,0,0] | name {0} | layer {1} | colour {2} | {3} | id " + WallA + "\n";
            string before = string.Format(wall, "wall A", "Walls", "ColorFromLayer", "{Type=Wall; Level=1; BakeName(WallA)=x}");
            // Appending "  object PolylineCurve" checks that the wall's line is followed directly
            // by the next object in the listing.
            string pressed = string.Format(wall, "new", "Walls::Doors", "1,2,3", "{Zone=North}")
                + "  object PolylineCurve";
            // After m.2 is set to true, renaming a to "newer" changes the document with no further
            // press.
            string activated = string.Format(wall, "newer", "Walls::Doors", "1,2,3", "{Zone=North}")
                + "  object PolylineCurve";
            Assert.Contains(before, output);
            // One success message per referenced object, in branches {0;0} and {0;1}.
            Assert.Contains("  out Message (S)\n    {0;0} Object changed successfully\n    {0;1} Object changed successfully\n", output);
            // The pressed state replaces the wall's whole user text with {Zone=North}, dropping
            // Type, Level and the bake name.
            Assert.Contains(pressed, output);
            Assert.Contains(string.Format(door, "new", "1,2,3", "{Zone=North}"), output);
            Assert.Contains(activated, output);
            Assert.Contains(string.Format(door, "newer", "1,2,3", "{Zone=North}"), output);
        }

        [Fact]
        public void RemoveUserTextClearsTheObjectInTheDocumentByButtonAndByActivate()
        {
            string output = Run(@"
add r Reference by Name
set r.N door
add u Remove User Text
wire u.G <- r.G
press u
print u
add r2 Reference by Name
set r2.N wall B
add u2 Remove User Text
wire u2.G <- r2.G
set u2.A true
doc");
            // The press removes the door's user text.
            Assert.Contains("  out Success (S)\n    {0} True\n", output);
            // With A set to true, wall B loses its user text with no press, so its line has no {…}
            // part.
            Assert.Contains("  object PolylineCurve [0,0,0 to 5,5,0] | name wall B | layer Walls | colour 0,128,0 | linetype Hidden (LinetypeFromObject) | plot colour 1,2,3 | plot weight 0.5 | id", output);
            // The door's listing ends right after its material and before the id, so no user text
            // is left.
            Assert.Contains("  object Point [2,0,0 to 2,0,0] | name door | layer Walls::Doors | colour ColorFromMaterial | material Glass (MaterialFromObject) | id", output);
            // Wall A, which no Remove User Text touched, still has its text.
            Assert.Contains("{Type=Wall; Level=1; BakeName(WallA)=x}", output);
        }

        [Fact]
        public void HarmlessMistakesAreReported()
        {
            string output = Run(@"
add s Set User String
set s.O 1,2,3
set s.K a | b
set s.V 1
print s
add d Detach Attributes
set d.G 1,2,3
add u Remove User Text
wire u.G <- d.G
set u.A true
print u
add r Reference by Name
set r.N wall B
add a SelreTo Attributes
wire a.A <- r.G
set a.[]Lt Nope
add l SelreTo Layer
set l.[]Lt Hidden
add l2 SelreTo Layer
wire l2.[]L <- l.L
set l2.[]Lt Nope
add o 5D34755C-B027-4171-864C-7E244CE3EC28
wire o.[]L <- l.L
set o.[]Lt Nope
print a
print l2
print o");
            // Two keys with one value make the component fail with this message.
            Assert.Contains("  error: Solution exception:Specified argument was out of the range of valid values.\nParameter name: The number of Keys and Values does not match.\n", output);
            // Geometry that is not referenced from the document gives an empty Success and a
            // warning.
            Assert.Contains("  out Success (S)\n  warning: This component can only operate on objects referenced from the active document\n", output);
            // An unknown linetype name leaves the linetype as it came.
            Assert.Equal(4, output.Split(new[] { "  out Linetype (Lt)\n    {0} Hidden\n" }, System.StringSplitOptions.None).Length);
        }

        [Fact]
        public void HiddenObsoleteComponentsStillPlaceAndSolve()
        {
            string output = Run(@"
add r Reference by Name
set r.N wall A
add d 6a5e213c-37bb-4dc2-83bd-9ccc72d9b135
wire d.G <- r.G
insert d output 2
insert d output 3
insert d output 4
insert d output 5
print d
add l b243e218-53d0-406b-a787-cbeb312c5aca
set l.N Roof
set l.C 1,2,3
print l
add o 20a21525-f49d-4457-b791-86f7cdb13ee6
set o.K a | b
set o.V 1 | 2
set o.N thing
set o.[]L Walls
add ko Get All Keys/Values
wire ko.A <- o.A
print ko
add m c62673e4-31c6-4db0-9bf1-a183d7bff935
wire m.A <- r.G
set m.K Level | Zone
set m.V 7 | South
insert m input 3
insert m input 4
set m.N renamed
add e SelreTo Attributes
wire e.A <- m.A
print e
add ol 5d34755c-b027-4171-864c-7e244ce3ec28
set ol.[]L Walls
set ol.Fp Site::Roof
set ol.Pc 4,5,6
print ol");
            // The first obsolete component, after four output inserts, gives keys, values, bake
            // name, name, layer and colour for wall A.
            Assert.Contains("  out Keys (K)\n    {0} Type | Level\n  out Values (V)\n    {0} Wall | 1\n  out BakeName (B)\n    {0} WallA\n"
                + "  out Name (N)\n    {0} wall A\n  out Layer (L)\n    {0} Layer: Walls\n  out Color (C)\n    {0} 255,0,0\n", output);
            // Here the layer name Roof with colour 1,2,3 prints as "Layer: Roof*".
            Assert.Contains("  out Layer (L)\n    {0} Layer: Roof*\n", output);
            Assert.Contains("  out Keys (K)\n    {0} a | b\n  out Values (V)\n    {0} 1 | 2\n", output);
            // Keys are added to wall A's existing values, giving Wall | 7 | South. Inserted inputs
            // 3 and 4 let the name be set to "renamed".
            Assert.Contains("  out Values (V)\n    {0} Wall | 7 | South\n  out Name (N)\n    {0} renamed\n  out Layer (L)\n    {0} Layer: Walls\n", output);
            // The id is given in lowercase here and in uppercase in the mistakes test. The Fp
            // input Site::Roof moves the layer, and it is printed as the full path.
            Assert.Contains("  out Layer (L)\n    {0} Layer: Site::Roof*\n  out Full Path (Fp)\n    {0} Site::Roof\n", output);
            Assert.Contains("  out Print Colour (Pc)\n    {0} 4,5,6\n", output);
        }
    }
}
