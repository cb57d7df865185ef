using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using OpenQA.Selenium;
using solvetra.BrowserDetect.Browsers;
using solvetra.WebActivity;

namespace solvetra.WebDriverCreator {
    /// <summary>
    /// Starts the browser a workflow drives, hidden, with two working threads: "checkBrowserThread" ends the
    /// program when the user closes the browser, "checkInactivityThread" ends it when the workflow has waited
    /// for nothing for too long while it, not the user, is in control.
    /// </summary>
    public class Creator {
        public static int inactivitySeconds = 600;
        private readonly List<IBrowser> browsers;
        private readonly string directory;
        private readonly string browserName;
        private readonly Dictionary<string, string> browserParams;
        private readonly Dictionary<string, Thread> workingThreads = new Dictionary<string, Thread>();
        private IWebDriver driver;

        public Creator(List<IBrowser> browsers, string directory, string browserName, Dictionary<string, string> browserParams) {
            this.browsers = browsers;
            this.directory = directory;
            this.browserName = browserName;
            this.browserParams = browserParams;
        }

        /// <summary>
        /// The driver of the named browser (the first found when no name is given), or null when that browser
        /// is not installed or can't be driven.
        /// </summary>
        public IWebDriver getWebDriver() {
            IBrowser browser = browsers.FirstOrDefault(b => String.IsNullOrEmpty(browserName) || b.getName() == browserName);
            if (browser == null) {
                new LogWriter("Browser not available: " + browserName);
                return null;
            }
            try {
                IWebDriverCreator creator = new ChromiumCreator(browser);
                creator.prepare(directory, browserParams);
                driver = creator.create();
            } catch (Exception e) {
                new LogWriter(e + "{0} Exception caught.");
                driver = null;
            }
            if (driver != null) {
                WebOperations.hideBrowser(driver);
                startWorkingThread("checkBrowserThread", checkBrowser);
                startWorkingThread("checkInactivityThread", checkInactivity);
            }
            return driver;
        }

        public void deleteWorkingThread(string name) {
            lock (workingThreads) {
                workingThreads.Remove(name);
            }
        }

        private bool isWorking(string name) {
            lock (workingThreads) {
                return workingThreads.ContainsKey(name);
            }
        }

        private void startWorkingThread(string name, Func<bool> check) {
            Thread thread = new Thread(() => {
                while (isWorking(name)) {
                    Thread.Sleep(1000);
                    if (isWorking(name) && !check()) {
                        return;
                    }
                }
            });
            lock (workingThreads) {
                workingThreads[name] = thread;
            }
            thread.Start();
        }

        private bool checkBrowser() {
            try {
                if (driver.WindowHandles.Count > 0) {
                    return true;
                }
            } catch (Exception) {
            }
            end("Browser closed", 0);
            return false;
        }

        private bool checkInactivity() {
            if (!WebOperations.checkInactivityThreadStatus) {
                WebOperations.lastActivity = DateTime.Now;
            } else if ((DateTime.Now - WebOperations.lastActivity).TotalSeconds > inactivitySeconds) {
                LogWriter.ResultFile("Przekroczono czas oczekiwania na stronę", true);
                end("Inactivity, run stopped", 1);
                return false;
            }
            return true;
        }

        private void end(string message, int exitCode) {
            new LogWriter(message, true);
            try {
                driver.Quit();
            } catch (Exception) {
            }
            Environment.Exit(exitCode);
        }
    }
}
