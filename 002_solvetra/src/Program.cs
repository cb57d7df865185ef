using System;
using System.IO;
using solvetra.ParamsParser;

namespace solvetra {
    /// <summary>
    /// Start of the program: solvetra.exe &lt;workflow&gt; &lt;params.json&gt;. The workflow name picks the project,
    /// the params file holds its settings; log and result files are written beside the params file.
    /// </summary>
    public static class Program {
        [STAThread]
        public static int Main(string[] args) {
            IProject project;
            try {
                project = Create(args);
            } catch (Exception e) {
                Console.Error.WriteLine(e.Message);
                Console.Error.WriteLine("usage: solvetra.exe EPayer|EZus|FileSign|GeneralScripture|EDelivery <params.json>");
                return 1;
            }
            project.Start();
            return 0;
        }

        /// <summary>
        /// Reads the arguments, loads the params file into the workflow's parser and creates the workflow.
        /// </summary>
        public static IProject Create(string[] args) {
            if (args.Length != 2) {
                throw new ArgumentException("Expected a workflow name and a params file");
            }
            string paramsPath = Path.GetFullPath(args[1]);
            if (!File.Exists(paramsPath)) {
                throw new FileNotFoundException("Params file not found: " + paramsPath);
            }
            LogWriter.directory = Path.GetDirectoryName(paramsPath);

            switch (args[0]) {
                case "EPayer": return new EPayer(Load<EZusParser>(paramsPath));
                case "EZus": return new EZus(Load<EZusParser>(paramsPath));
                case "FileSign": return new FileSign(Load<FileSignParser>(paramsPath));
                case "GeneralScripture": return new GeneralScripture(Load<GeneralScriptureParser>(paramsPath));
                case "EDelivery": return new projects.eDelivery.EDelivery(Load<EDeliveryParser>(paramsPath));
                default: throw new ArgumentException("Unknown workflow: " + args[0]);
            }
        }

        private static T Load<T>(string paramsPath) where T : BaseParser {
            T parser = BaseParser.Parse<T>(paramsPath);
            Project.portalUrl = parser.portalUrl;
            return parser;
        }
    }
}
