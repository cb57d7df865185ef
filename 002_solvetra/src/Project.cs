using System;

namespace solvetra {
    /// <summary>
    /// Base of the browser workflows: the run's status, its error message and progress reports, and the
    /// portal address setting.
    /// </summary>
    public class Project {
        /// <summary>
        /// Stays true while every step has succeeded; each step runs only while it is true.
        /// </summary>
        public bool AppStatus = true;
        public string AppErrorMessage = "Wystąpiły błędy podczas pracy programu, szczegóły w pliku " + LogWriter.LogFileName;
        /// <summary>
        /// Setting "portalUrl" of the params file: when set, it replaces the scheme and host of every portal
        /// address, so the workflows run against other pages (such as local stand-ins).
        /// </summary>
        public static string portalUrl = "";

        public static string url(string realUrl) {
            if (String.IsNullOrEmpty(portalUrl)) {
                return realUrl;
            }
            Uri uri = new Uri(realUrl);
            return portalUrl.TrimEnd('/') + uri.PathAndQuery + uri.Fragment;
        }

        /// <summary>
        /// Reports how far the run is; done is true only when it has ended well.
        /// </summary>
        protected void progress(int percent, bool done) {
            new LogWriter("Progress " + percent + "%" + (done ? " - done" : ""));
        }
    }
}
