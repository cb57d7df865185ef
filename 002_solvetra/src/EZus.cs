/*
 * Logs into a web portal in a browser, imports the input file as a working document, adds
 * attachments from a folder and leaves the final edit and sending to the user. Start chains the
 * steps: browser choice, driver creation, navigation, login, a second navigation,
 * goToDocumentsImport, uploadFile, sendDocuments, uploadAttachements and showEndMessage. Each step
 * is gated on AppStatus, so the first failure turns off the rest while every skipped step still
 * logs a failure. uploadFile pauses automation while the user picks a role and imports, and
 * resumes once a confirmation OK appears. Application.Run keeps the process alive at the end.
 */
using AlertService = solvetra.WebActivity.AlertService;
using LoginService = solvetra.WebActivity.LoginService;
using System;
using OpenQA.Selenium;
using solvetra.WebActivity;
using solvetra.WebActivity.LoginService;
using solvetra.WebDriverCreator;
using solvetra.ParamsParser;
using System.Collections.Generic;
using Newtonsoft.Json;
using OpenQA.Selenium.Support.UI;
using OpenQA.Selenium.Interactions;
using OpenQA.Selenium.Support.Extensions;
using System.Windows.Forms;
using System.IO;
using System.Threading;

namespace solvetra {
    public class EZus : Project, IProject {
        public IWebDriver driver;
        public EZusParser ParamsParser;
        /// <summary>
        /// Passed through the inherited url helper. Start opens this page once before login and
        /// once after it.
        /// </summary>
        private string siteUrl = url("https://www.zus.pl/portal/obszar-ogolny.npi#OBW0031");
        public EZus(EZusParser ParamsParser) {
            this.ParamsParser = ParamsParser;
        }

        public void Start() {
            new LogWriter("START - EZus", true);

            SystemVersion.Show();
            progress(0, false);

            BrowserDetect.Detector browserDetector = new BrowserDetect.Detector();
            List<BrowserDetect.Browsers.IBrowser> availableBrowsers = browserDetector.getBrowsers();
            String setBrowser = "";

            if (!String.IsNullOrEmpty(browserDetector.defaultBrowserName)) {
                setBrowser = browserDetector.defaultBrowserName;
                new LogWriter("Detected defaultBrowserName: " + setBrowser);
            }

            // A browser named in the parameters wins over the detected default unless the
            // parameter is the literal "default"; with no name from either source, the creator
            // gets an empty string.
            if (ParamsParser.browser != "default") {
                setBrowser = ParamsParser.browser;
            }

            progress(10, false);

            WebDriverCreator.Creator driverCreator = new WebDriverCreator.Creator(availableBrowsers, Path.GetDirectoryName(ParamsParser.filePath), setBrowser, ParamsParser.browserParams);
            driver = driverCreator.getWebDriver();

            progress(20, false);
            // A null driver turns AppStatus false, so every gated step below is skipped but still
            // logs its failure.
            if (driver == null) {
                AppStatus = false;
                new LogWriter("Wrong WebDriver type specified");
            }

            if (AppStatus) {
                driver.Navigate().GoToUrl(siteUrl);
            }

            progress(30, false);
            if (AppStatus && LoginService.Login.Start(driver, this.ParamsParser, "standard", "mainBorderContainer")) {
                WebOperations.waitForElement(driver, By.Id("mainBorderContainer"), "visible");
                new LogWriter("Logged in successfully");
            }
            else {
                AppStatus = false;
                new LogWriter("Can't login");
            }

            progress(50, false);
            if (AppStatus) {
                driver.Navigate().GoToUrl(siteUrl);
            }
            // This fixed three-second pause also runs when AppStatus is already false.
            Thread.Sleep(3000);
            if (AppStatus && goToDocumentsImport()) {
                new LogWriter("Start document import");
            }
            else {
                AppStatus = false;
                new LogWriter("Can't go to documents import");
            }

            progress(60, false);
            if(AppStatus && uploadFile()) {
                new LogWriter("File uploaded successfully");
            }
            else {
                AppStatus = false;
                new LogWriter("Can't upload file");
            }

            progress(70, false);
            if(AppStatus && sendDocuments()) {  
                new LogWriter("sendDocuments OK");
            }
            else {
                AppStatus = false;
                new LogWriter("Can't sendDocuments");
            }

            // The attachment upload runs on the details page opened by sendDocuments and has no
            // progress milestone of its own.
            if(AppStatus && uploadAttachements()) {
                new LogWriter("Attachements uploaded successfully");
            }
            else {
                AppStatus = false;
                new LogWriter("Can't upload attachements");
            }

            progress(80, false);
            if(AppStatus && showEndMessage()) {
                new LogWriter("Message shown successfully");
            }
            else {
                AppStatus = false;
                new LogWriter("Can't show message");
            }

            progress(100, AppStatus);

            Application.Run();
        }

        /// <summary>
        /// Opens the import control from the Importuj menu. It waits for the Importuj entry, pauses
        /// one second, then probes for the first menu item. FindElement throws when nothing
        /// matches, and the inner catch turns that into null. When no item is shown, the Importuj
        /// entry is clicked to open the menu. When the item is already there, it is clicked through
        /// JavaScript instead. A failure writes a message to the result file rather than the usual
        /// log line.
        /// </summary>
        private bool goToDocumentsImport() {
            try {
                IWebElement el;
                By byEl = By.XPath("//span[contains(text(), 'Importuj')]");
                WebOperations.waitForElement(driver, byEl, "located");
                Thread.Sleep(1000);

                byEl = By.Id("dijit_MenuItem_0_text");

                //weryfikacja czy jest wyswietlane menu
                try {
                    el = driver.FindElement(byEl);
                }
                catch (Exception e) {
                    el = null;
                }

                if (el == null) {
                    //wyswietlenie menu do importu i wczytanie kontrolki
                    el = driver.FindElement(By.XPath("//span[contains(text(), 'Importuj')]"));

                    if (el == null) {
                        return false;
                    }
                    el.Click();
                }
                else {
                    //klikniecie w kontrolke jezeli menu juz jest wyswietlone (menu zamyka sie po przeladowaniu)
                    IJavaScriptExecutor jse = (IJavaScriptExecutor)driver;
                    jse.ExecuteScript("document.getElementById('dijit_MenuItem_0_text').click()");
                }
            }
            catch (Exception e) {
                LogWriter.ResultFile("Nie udało się przejść do strony importu pliku XML", true);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Selects the input file in the import uploader and waits for the user to complete the
        /// import. Typing the path into the file input selects the file without a dialog. After a
        /// two-second pause, the Importuj button's state is read from the class of the span's
        /// grandparent. A class containing Disabled is reported to the result file and to the user,
        /// and the method returns false. Otherwise it waits for the confirmation OK, clicks it,
        /// hides the overlay and sets the inactivity flag back to true.
        /// </summary>
        private bool uploadFile() {
            try {
                IWebElement uploader = driver.FindElement(By.Id("obwImportUploaderId"));
                uploader.FindElement(By.Name("uploadedFile")).SendKeys(ParamsParser.filePath);

                By byEl = By.XPath("//span[@aria-label='Importuj dokumenty Importuj']");
                WebOperations.waitForElement(driver, byEl, "visible");

                AlertService.Alert.Show(driver, "Wybierz odpowiednią rolę i kliknij Importuj, a następnie Wyślij", "text");
                OverlayExternal.Show(driver);
                WebOperations.showBrowser(driver);
                WebOperations.checkInactivityThreadStatus = false;

                /*Wczytanie pliku zapisywane jest w logu - jezeli wystapil problem wczytywania, system zglosi blad*/
                Thread.Sleep(2000);
                IWebElement btnImport = driver.FindElement(byEl);
                // Each "././.." step moves one level up from the current node, so two of them go
                // from the span to its parent and then to its grandparent.
                string btnClass = btnImport.FindElement(By.XPath("././..")).FindElement(By.XPath("././..")).GetAttribute("class");

                if (btnClass.Contains("Disabled")) {
                    LogWriter.ResultFile("Nie udało się poprawnie wczytać plików", false);
                    AlertService.Alert.Show(driver, "Nie udało się poprawnie wczytać plików", "text");
                    return false;
                }

                byEl = By.XPath("//div[contains(@class, 'zus-alert-confirm-border-container')]//span[text() = 'OK']");
                WebOperations.waitForElement(driver, byEl, "visible");
                driver.FindElement(byEl).Click();

                OverlayExternal.Hide(driver);
                WebOperations.checkInactivityThreadStatus = true;
                AlertService.Alert.Show(driver, "", "alertdelete");

            } catch (Exception e) {
                new LogWriter(e + "{0} Exception caught.");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Sends every file directly inside the attachments folder to the document's uploader, one
        /// second apart; three files take about three seconds. An empty path, or a folder that does
        /// not exist, uploads nothing and returns true, and Directory.Exists also returns false for
        /// null. Subfolders are not searched, and the file order is whatever Directory.GetFiles
        /// returns.
        /// </summary>
        private bool uploadAttachements() {
            try {
                if (ParamsParser.attachmentsPath != "") {  
                    if (Directory.Exists(ParamsParser.attachmentsPath)) {  
                        By byEl = By.XPath("//h1[text() ='Szczegóły dokumentu roboczego']");
                        // Waiting for the working-document heading gives the uploader time to
                        // exist before it is looked up.
                        WebOperations.waitForElement(driver, byEl, "located");

                        IWebElement uploader = driver.FindElement(By.Id("obwUploaderId"));

                        string[] files = Directory.GetFiles(ParamsParser.attachmentsPath);
                        foreach (var file in files) {  
                            // The uploadedFile input is looked up again inside the same uploader
                            // element for every file.
                            uploader.FindElement(By.Name("uploadedFile")).SendKeys(file);

                            Thread.Sleep(1000);
                        }
                    }
                }

            } catch (Exception e) {
                new LogWriter(e + "{0} Exception caught.");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Pauses three seconds, then opens the details view; uploadAttachements, which runs next,
        /// waits for a heading on that view.
        /// </summary>
        private bool sendDocuments() {
            try {
                Thread.Sleep(3000);
                By byEl = By.XPath("//span[text() = 'Szczegóły/wyślij']");
                WebOperations.waitForElement(driver, byEl, "located");
                driver.FindElement(byEl).Click();
            } catch (Exception e) {
                new LogWriter(e + "{0} Exception caught.");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Switches into the html-form-iframe frame, because elements there cannot be found from
        /// the top document. It clicks the close and send controls in sequence, then returns to the
        /// main document with DefaultContent.
        /// </summary>
        private bool verifyDocuments() {
            try {
                By byEl = By.XPath("//span[text() = 'Edytuj']");
                WebOperations.waitForElement(driver, byEl, "located");
                driver.FindElement(byEl).Click();

                WebOperations.waitForElement(driver, By.Id("html-form-iframe"), "located");
                driver.SwitchTo().Frame("html-form-iframe");

                byEl = By.XPath("//span[contains(@class, 'pm-close') and text() = 'Zamknij']");
                WebOperations.waitForElement(driver, byEl, "located");
                driver.FindElement(byEl).Click();

                byEl = By.Id("send-form");
                WebOperations.waitForElement(driver, byEl, "located");
                driver.FindElement(byEl).Click();

                byEl = By.XPath("//span[contains(@class, 'pm-close') and text() = 'Zamknij']");
                WebOperations.waitForElement(driver, byEl, "located");
                driver.FindElement(byEl).Click();

                byEl = By.Id("close-form-fake");
                WebOperations.waitForElement(driver, byEl, "located");
                driver.FindElement(byEl).Click();

                byEl = By.Id("popup-close-form-btn");
                WebOperations.waitForElement(driver, byEl, "located");
                driver.FindElement(byEl).Click();

                driver.SwitchTo().DefaultContent();
            } catch (Exception e) {
                new LogWriter(e + "{0} Exception caught.");
                return false;
            }

            return true;
        }

        private bool signDocuments() {
            try {
                
            } catch (Exception e) {
                new LogWriter(e + "{0} Exception caught.");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Waits until the Edytuj button is present and then shows the user a closing instruction;
        /// the button itself is not clicked.
        /// </summary>
        private bool showEndMessage() {
            try {
                By byEl = By.XPath("//span[text() = 'Edytuj']");
                WebOperations.waitForElement(driver, byEl, "located");

                AlertService.Alert.Show(driver, "Wejdź w edycję dokumentu, a następnie go wyślij", "text");

            } catch (Exception e) {
                new LogWriter(e + "{0} Exception caught.");
                return false;
            }

            return true;
        }
    }
}
