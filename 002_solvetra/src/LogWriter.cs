using System;
using System.IO;

namespace solvetra {
    /// <summary>
    /// Writes the run's log (solvetra.log) and its result (result.txt, read by the program that started this
    /// one) in the run's folder, the folder of the params file.
    /// </summary>
    public class LogWriter {
        public const string LogFileName = "solvetra.log";
        public const string ResultFileName = "result.txt";
        public static string directory = Environment.CurrentDirectory;
        private static readonly object fileLock = new object();

        /// <summary>
        /// Adds a line to the log; toConsole also prints it (start and end of a run).
        /// </summary>
        public LogWriter(string message, bool toConsole = false) {
            string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + message;
            lock (fileLock) {
                File.AppendAllText(Path.Combine(directory, LogFileName), line + Environment.NewLine);
            }
            if (toConsole) {
                Console.WriteLine(line);
            }
        }

        /// <summary>
        /// Writes the result: append adds the message to the results already written in this run, else the
        /// message replaces them.
        /// </summary>
        public static void ResultFile(string message, bool append = false) {
            new LogWriter("Result: " + message);
            lock (fileLock) {
                string path = Path.Combine(directory, ResultFileName);
                if (append) {
                    File.AppendAllText(path, message + Environment.NewLine);
                } else {
                    File.WriteAllText(path, message + Environment.NewLine);
                }
            }
        }
    }
}
