/*
 * Signs a file through an online signing service in the browser and puts the signed copy at the
 * input file's path. Start uploads the file first, then logs in, signs through
 * WebOperations.signFile and downloads the result. Each step is gated on AppStatus, so the first
 * failure skips the rest while every skipped step logs its own failure. Unlike flows that keep a
 * message loop running, it ends the process itself after writing the result file.
 */
using AlertService = solvetra.WebActivity.AlertService;
using LoginService = solvetra.WebActivity.LoginService;
using System;
using OpenQA.Selenium;
using solvetra.WebActivity;
using solvetra.WebActivity.LoginService;
using solvetra.WebDriverCreator;
using System.Collections.Generic;
using System.Threading;
using solvetra.ParamsParser;

namespace solvetra {
    public class FileSign : Project, IProject {
        public IWebDriver driver;
        public FileSignParser ParamsParser;
        private string siteUrl = url("https://moj.gov.pl/praca-i-biznes/podpisz-dokument-elektronicznie-wykorzystaj-podpis-zaufany/usluga-online/signer/upload?xFormsAppName=SIGNER&amp;xFormsOrigin=EXTERNAL");
        public FileSign(FileSignParser ParamsParser) {
            this.ParamsParser = ParamsParser;
        }

        public void Start() {
            new LogWriter("START - FileSign", true);

            SystemVersion.Show();
            progress(0, false);

            BrowserDetect.Detector browserDetector = new BrowserDetect.Detector();
            List<BrowserDetect.Browsers.IBrowser> availableBrowsers = browserDetector.getBrowsers();
            String setBrowser = "";

            if (!String.IsNullOrEmpty(browserDetector.defaultBrowserName)) {
                setBrowser = browserDetector.defaultBrowserName;
                new LogWriter("Detected defaultBrowserName: " + setBrowser);
            }

            if (ParamsParser.browser != "default") {
                setBrowser = ParamsParser.browser;
            }

            progress(10, false);

            Creator driverCreator = new Creator(availableBrowsers, System.IO.Path.GetDirectoryName(ParamsParser.filePath), setBrowser, ParamsParser.browserParams);
            driver = driverCreator.getWebDriver();

            progress(20, false);

            if (driver == null) {
                AppStatus = false;
                new LogWriter("Wrong WebDriver type specified");
            }

            if(AppStatus) {
                driver.Navigate().GoToUrl(siteUrl);
            }

            progress(30, false);
            if (AppStatus && uploadFile()) {
                new LogWriter("File uploaded successfully");
            } else {
                AppStatus = false;
                new LogWriter("Can't upload file");
            }

            progress(40, false);
            // Login waits for the signing confirmation popup's element id, since the file was
            // already uploaded before login.
            if (AppStatus && LoginService.Login.Start(driver, ParamsParser, "standard", "tp_signing_form:confirm-tp-signing-popup1")) {
                new LogWriter("Logged in successfully");
            } else {
                AppStatus = false;
                new LogWriter("Can't login");
            }
      
            progress(60, false);
            if (AppStatus && WebOperations.signFile(driver)) {
                new LogWriter("File signed successfully");
            } else {
                AppStatus = false;
                new LogWriter("Can't sign file");
            }

            progress(80, false);
            if (AppStatus && downloadSignedFile()) {
                new LogWriter("File downloaded successfully");
            } else {
                AppStatus = false;
                new LogWriter("Can't download file");
            }

            // This final milestone passes false; the outcome is reported through the result file
            // below.
            progress(100, false);

            // On success, the creator's two named background threads are removed before OK is
            // written; on failure, the result file receives AppErrorMessage.
            if (AppStatus) {
                driverCreator.deleteWorkingThread("checkBrowserThread");
                driverCreator.deleteWorkingThread("checkInactivityThread");
                LogWriter.ResultFile("OK");
                new LogWriter("END - Scraping finished without errors");
            } else {
                new LogWriter("ERRORS occured while scraping AppStatus");
                LogWriter.ResultFile(AppErrorMessage, true);
            }

            // The exit code is 0 on both outcomes, even when closing the browser throws, so the
            // result file is the only place the outcome is recorded.
            try {
                driver.Close();
                driver.Quit();
                Environment.Exit(0);
            } catch(Exception e) {
                Environment.Exit(0);
            }

            new LogWriter("END - FileSign", true);
        }

        private bool uploadFile() {
            try { 
                WebOperations.waitForElement(driver, By.XPath("//form[contains(@action, 'signer/file')]"), "located");

                IWebElement form = driver.FindElement(By.XPath("//form[contains(@action, 'signer/file')]"));
                form.FindElement(By.TagName("input")).SendKeys(ParamsParser.filePath);
                try { 
                    form.Submit();
                } catch(StaleElementReferenceException se) {
                    // Problem wynika z braku aktualizacji DOM
                    // Wykonujemy form.Submit() ale potem natychmiast szukamy kolejnego elementu na stronie
                    // Problem występuje zarówno dla Chrome i Firefox
                }
                Thread.Sleep(2000);

                string elId = "getFile_button1";
                if (WebOperations.elementVisible(driver, By.Id("getFile_button1_signed"))) {
                    elId = "getFile_button1_signed";
                }
                else if (WebOperations.elementVisible(driver, By.Id("getFile_button1_add_signed"))) {
                    elId = "getFile_button1_add_signed";
                }

                By byEl = By.XPath("//*[@id='" + elId + "']//*[contains(@class,'signer-save-button')]");
                Thread.Sleep(1000);

                WebOperations.waitForElement(driver, byEl, "visible");
                TryClick(byEl, "Błąd podczas kliknięcia"); 
                Thread.Sleep(500);

                // If the click did not lead to a new page, the user fills in the form by hand
                // while the overlay and browser are shown. Afterwards both are hidden and the step
                // counts as a success.
                if (!WebOperations.IsNewPageLoaded(driver, byEl)) {
                    OverlayExternal.Show(driver);
                    AlertService.Alert.Show(driver, "Wypełnij formularz ręcznie", "text");
                    WebOperations.showBrowser(driver);
                    WebOperations.checkInactivityThreadStatus = false;

                    WebOperations.waitForElement(driver, By.Id(""), "visible");

                    OverlayExternal.Hide(driver);
                    WebOperations.hideBrowser(driver);
                    return true;
                }
            }
            catch(Exception e) {
                new LogWriter(e + "{0} Exception caught.");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Downloads the signed file onto the input file's path. The original is first copied to a
        /// new temp file; GetTempFileName creates that file empty, hence the overwrite flag. The
        /// original is then deleted, so the file that appears at the input path is the download
        /// that WaitForFileDownload waits for. On success the temp copy is removed.
        /// </summary>
        private bool downloadSignedFile() {
            string original = null;
            try {
                WebOperations.waitForElement(driver, By.Id("signer-download-file"), "visible");
                WebOperations.scrollToElement(driver, "signer-download-file");
                // Odkładamy oryginał na bok przed pobraniem podpisanego pliku
                original = System.IO.Path.GetTempFileName();
                System.IO.File.Copy(ParamsParser.filePath, original, true);
                System.IO.File.Delete(ParamsParser.filePath);

                Thread.Sleep(1000);
                TryClick(By.Id("signer-download-file"), "Błąd pobrania podpisanego pliku");

                FileOperations.WaitForFileDownload(ParamsParser.filePath);
                System.IO.File.Delete(original);
            }
            catch (Exception e) {
                new LogWriter(e + "{0} Exception caught.");
                // Bez podpisanego pliku oryginał wraca na miejsce
                if (original != null && !System.IO.File.Exists(ParamsParser.filePath)) System.IO.File.Move(original, ParamsParser.filePath);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Finds and clicks the element, pausing one second after each failed attempt, and throws
        /// msg when no attempt succeeds. Because of the post-increment, tryNr is compared as 0, 1
        /// and 2 before attempts two to four, and as 3 after the fourth, which ends the loop: four
        /// attempts in all. Each attempt looks the element up again, so a stale reference from an
        /// earlier try is never reused.
        /// </summary>
        private void TryClick(By byEl, string msg = "Błąd podczas kliknięcia") {
            bool elementFound = false;
            int tryNr = 0;
            
            do {
                try { 
                    IWebElement el = driver.FindElement(byEl);
                    el.Click();
                    elementFound = true;
                } catch(Exception e) {
                    Thread.Sleep(1000);
                }
            } while(!elementFound && tryNr++ < 3);
            
            if(!elementFound) {
                throw new Exception(msg);
            }
        }
    }
}
