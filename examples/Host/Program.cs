// The example host: it plays Grasshopper's part in loading the selreTo plug-in, then runs a
// script of canvas commands against the stand-ins and prints what the plug-in computed.
using System;
using System.IO;

namespace Host
{
    public static class Program
    {
        /// <summary>
        /// Host.exe &lt;script&gt; [--model in.3dm] [--save out.3dm]
        /// </summary>
        public static int Main(string[] args)
        {
            string script = null, model = null, save = null;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--model" && i + 1 < args.Length) model = args[++i];
                else if (args[i] == "--save" && i + 1 < args.Length) save = args[++i];
                else script = args[i];
            }
            if (script == null)
            {
                Console.Error.WriteLine("usage: Host.exe <script> [--model in.3dm] [--save out.3dm]");
                return 2;
            }
            if (!File.Exists(script))
            {
                Console.Error.WriteLine($"error: script '{script}' does not exist");
                return 2;
            }
            var host = new ScriptHost(Console.Out);
            host.LoadPlugin(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SelreTo.dll"));
            if (!host.OpenModel(model)) return 1;
            // The script is the definition that Grasshopper would have opened.
            Grasshopper.Instances.ActiveCanvas.Document.FilePath = Path.GetFullPath(script);
            host.Run(File.ReadAllText(script));
            if (save != null) host.SaveModel(save);
            return 0;
        }
    }
}
