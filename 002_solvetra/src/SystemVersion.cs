using System;
using System.Reflection;

namespace solvetra {
    /// <summary>
    /// Logs the program's version and the system and runtime it runs on, at the start of each workflow.
    /// </summary>
    public static class SystemVersion {
        public static void Show() {
            string runtime = Type.GetType("Mono.Runtime") != null ? "Mono" : ".NET Framework";
            new LogWriter("solvetra " + Assembly.GetExecutingAssembly().GetName().Version + ", " + Environment.OSVersion + ", " + runtime + " " + Environment.Version);
        }
    }
}
