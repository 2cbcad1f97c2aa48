using System;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SelreTo.Tests
{
    /// <summary>
    /// Runs a host script against the plug-in, as the example host does, and returns what it
    /// printed.
    /// </summary>
    internal static class Script
    {
        internal static string Run(string script, string model = null)
        {
            var host = Open(model, out StringWriter output);
            host.Run(script);
            return output.ToString();
        }

        /// <summary>
        /// A host with the plug-in loaded and the model open (an empty one without a path).
        /// </summary>
        internal static Host.ScriptHost Open(string model, out StringWriter output)
        {
            output = new StringWriter { NewLine = "\n" };
            var host = new Host.ScriptHost(output);
            host.LoadPlugin(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SelreTo.dll"));
            host.OpenModel(model);
            return host;
        }

        /// <summary>
        /// A model file of the examples.
        /// </summary>
        internal static string Model(string name)
        {
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "SelreTo.sln"))) dir = dir.Parent;
            return Path.Combine(dir.FullName, "examples", "models", name);
        }

        /// <summary>
        /// A new empty folder for the files a test writes.
        /// </summary>
        internal static string TempFolder()
        {
            var path = Path.Combine(Path.GetTempPath(), "selreto-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(path);
            return path;
        }
    }
}
