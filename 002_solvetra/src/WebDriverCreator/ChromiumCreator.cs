using System;
using System.Collections.Generic;
using System.IO;
using OpenQA.Selenium;
using OpenQA.Selenium.Chrome;
using Microsoft.Edge.SeleniumTools;
using solvetra.BrowserDetect.Browsers;

namespace solvetra.WebDriverCreator {
    /// <summary>
    /// Creates a driver for a Chromium browser (Chrome or Edge): downloads go to the given folder, and each
    /// browser param is a start argument ("--name" or "--name=value").
    /// </summary>
    public class ChromiumCreator : IWebDriverCreator {
        private readonly IBrowser browser;
        private ChromeOptions options;

        public ChromiumCreator(IBrowser browser) {
            this.browser = browser;
        }

        public void prepare(string directory, Dictionary<string, string> browserParams) {
            options = browser.getName() == "edge" ? new EdgeOptions { UseChromium = true } : new ChromeOptions();
            options.BinaryLocation = browser.getPath();
            if (!String.IsNullOrEmpty(directory)) {
                options.AddUserProfilePreference("download.default_directory", directory);
                options.AddUserProfilePreference("download.prompt_for_download", false);
            }
            foreach (var param in browserParams ?? new Dictionary<string, string>()) {
                options.AddArgument(String.IsNullOrEmpty(param.Value) ? param.Key : param.Key + "=" + param.Value);
            }
        }

        public IWebDriver create() {
            string driverFile = browser.getName() == "edge" ? "msedgedriver" : "chromedriver";
            string driverPath = findDriver(Environment.OSVersion.Platform == PlatformID.Unix ? driverFile : driverFile + ".exe");
            if (driverPath == null) {
                new LogWriter("Driver not found: " + driverFile);
                return null;
            }
            ChromeDriverService service = ChromeDriverService.CreateDefaultService(Path.GetDirectoryName(driverPath), Path.GetFileName(driverPath));
            service.HideCommandPromptWindow = true;
            service.SuppressInitialDiagnosticInformation = true;
            return new ChromeDriver(service, options, TimeSpan.FromSeconds(60));
        }

        /// <summary>
        /// Looks for the driver beside the program, then on the PATH.
        /// </summary>
        private static string findDriver(string fileName) {
            List<string> folders = new List<string> { AppDomain.CurrentDomain.BaseDirectory };
            folders.AddRange((Environment.GetEnvironmentVariable("PATH") ?? "").Split(Path.PathSeparator));
            foreach (string folder in folders) {
                if (folder != "" && File.Exists(Path.Combine(folder, fileName))) {
                    return Path.Combine(folder, fileName);
                }
            }
            return null;
        }
    }
}
