using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;
using solvetra.BrowserDetect.Browsers;

namespace solvetra.BrowserDetect {
    /// <summary>
    /// Finds the browsers a workflow can drive and the user's default browser.
    /// </summary>
    public class Detector {
        /// <summary>
        /// Name of the default browser when it is one of the known ones, else empty.
        /// </summary>
        public string defaultBrowserName = "";

        private static readonly Dictionary<string, string[]> knownPaths = new Dictionary<string, string[]> {
            { "chrome", new[] { @"%ProgramFiles%\Google\Chrome\Application\chrome.exe", @"%ProgramFiles(x86)%\Google\Chrome\Application\chrome.exe",
                @"%LocalAppData%\Google\Chrome\Application\chrome.exe", "/usr/bin/google-chrome", "/usr/bin/chromium" } },
            { "edge", new[] { @"%ProgramFiles(x86)%\Microsoft\Edge\Application\msedge.exe", @"%ProgramFiles%\Microsoft\Edge\Application\msedge.exe", "/usr/bin/microsoft-edge" } }
        };

        private static readonly Dictionary<string, string> progIds = new Dictionary<string, string> {
            { "ChromeHTML", "chrome" }, { "MSEdgeHTM", "edge" }
        };

        public Detector() {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\Shell\Associations\UrlAssociations\https\UserChoice")) {
                string progId = key?.GetValue("ProgId") as string;
                if (progId != null && progIds.ContainsKey(progId)) {
                    defaultBrowserName = progIds[progId];
                }
            }
        }

        public List<IBrowser> getBrowsers() {
            List<IBrowser> browsers = new List<IBrowser>();
            foreach (var known in knownPaths) {
                foreach (string candidate in known.Value) {
                    string path = Environment.ExpandEnvironmentVariables(candidate);
                    if (File.Exists(path)) {
                        browsers.Add(new InstalledBrowser(known.Key, path));
                        break;
                    }
                }
            }
            return browsers;
        }
    }
}
