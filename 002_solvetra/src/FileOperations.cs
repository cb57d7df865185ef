using System;
using System.IO;
using System.Threading;

namespace solvetra {
    /// <summary>
    /// File helpers of the workflows.
    /// </summary>
    public static class FileOperations {
        /// <summary>
        /// Waits until the browser has finished downloading to path: the file exists and no partial download
        /// (.crdownload, .part) beside it remains. Throws TimeoutException after the given seconds.
        /// </summary>
        public static void WaitForFileDownload(string path, int seconds = 60) {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            string folder = Path.GetDirectoryName(path);
            while (!File.Exists(path) || Directory.GetFiles(folder, "*.crdownload").Length > 0 || Directory.GetFiles(folder, "*.part").Length > 0) {
                if (DateTime.Now > end) {
                    throw new TimeoutException("File not downloaded: " + path);
                }
                Thread.Sleep(500);
            }
        }
    }
}
