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
            var output = new StringWriter { NewLine = "\n" };
            var host = new Host.ScriptHost(output);
            host.LoadPlugin(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SelreTo.dll"));
            host.OpenModel(model);
            host.Run(script);
            return output.ToString();
        }
    }
}
