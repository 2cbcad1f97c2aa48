/*
 * Exercises the host's model handling: opening a .3dm file, printing it, saving it and reading the
 * copy back, reporting a path that does not exist, and whether layers and block definitions added
 * to the live Rhino document afterwards reach components through the model cache. Each test drives
 * the host with script text and asserts on the printed output.
 */
using System.Drawing;
using System.IO;
using Rhino;
using Rhino.Geometry;
using Xunit;

namespace SelreTo.Tests
{
    public class ModelTests
    {
        [Fact]
        public void ModelFileOpensPrintsAndSavesBack()
        {
            // The copy goes into a new temp folder, so every run writes its own file and never
            // overwrites the example model.
            string saved = Path.Combine(Script.TempFolder(), "site.3dm");
            var host = Script.Open(Script.Model("site.3dm"), out var output);
            host.Run("doc");
            host.SaveModel(saved);
            // The writer holds everything printed so far: the open line, the doc listing and the
            // line reporting the save.
            string first = output.ToString();
            Assert.Contains("  layer 2 Walls::Doors colour 0,0,255 material Oak\n", first);
            Assert.Contains("  object PolylineCurve [0,0,0 to 5,5,0] | name wall B | layer Walls | colour 0,128,0 | {Type=Wall; Level=2} | id 0a6b4a3e-0000-4000-8000-000000000102\n", first);
            string second = Script.Run("doc", saved);
            // The first line of each output names the file that was opened, so it is cut off, and
            // the saved line is removed from the first output; what is left must match, so the
            // reopened copy keeps every layer, object, colour, user text and id.
            Assert.Equal(first.Substring(first.IndexOf('\n')).Replace("saved " + saved + "\n", ""), second.Substring(second.IndexOf('\n')));
        }

        [Fact]
        public void MissingModelFileIsReported()
        {
            var host = Script.Open("nowhere.3dm", out var output);
            Assert.Equal("error: model file 'nowhere.3dm' does not exist\n", output.ToString());
        }

        [Fact]
        public void LayersAddedToTheDocumentReachTheModelCache()
        {
            var host = Script.Open(Script.Model("site.3dm"), out var output);
            host.Run("add p selreToLayer\nset p Walls::Doors | Roof\nprint p");
            // Roof is not yet a layer of the document and is printed with a trailing asterisk,
            // while Walls::Doors is printed plain.
            Assert.Contains("    {0} Layer: Walls::Doors | Layer: Roof*\n", output.ToString());
            RhinoDoc.ActiveDoc.Layers.Add("Roof", Color.Gray);
            host.Run("set p Roof\nprint p");
            // Once Roof is added to the document, the next run prints it without the asterisk.
            Assert.EndsWith("    {0} Layer: Roof\n", output.ToString());
        }

        [Fact]
        public void BlockDefinitionsAddedDuringACommandReachTheModelCacheAtIdle()
        {
            var host = Script.Open(Script.Model("bake.3dm"), out var output);
            host.Run("add i Insert Block\nset i.N Bush");
            var doc = RhinoDoc.ActiveDoc;
            // The definitions are added while a command is flagged as running, which the cache is
            // expected to hold back until idle.
            doc.IsCommandRunning = true;
            doc.InstanceDefinitions.Add("Bush", "", Point3d.Origin, new GeometryBase[] { new Rhino.Geometry.Point(new Point3d(0, 0, 1)) });
            doc.InstanceDefinitions.Add("Shrub", "", Point3d.Origin, new GeometryBase[] { new Rhino.Geometry.Point(new Point3d(0, 0, 2)) });
            doc.IsCommandRunning = false;
            host.Run("set i.N Bush\nprint i");
            // The first run after the flag is cleared still reports Bush as missing.
            Assert.EndsWith("  error: Block 'Bush' could not be found.\n", output.ToString());
            host.Run("set i.N Bush | Shrub\nprint i");
            // The following run finds both definitions.
            Assert.EndsWith("  out Block (B)\n    {0} Block: Bush | Block: Shrub\n", output.ToString());
        }
    }
}
