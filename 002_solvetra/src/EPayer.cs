/*
 * Drives a browser through login and a portal's document import wizard, then hands the browser to
 * the user. Start runs its steps in a fixed order: browser choice, driver creation, navigation,
 * login, goToDocumentsImport and importDocument. Each step runs only while the inherited AppStatus
 * is still true, so the first failure switches off every later step, yet each skipped step still
 * logs its own failure line. All helpers use the driver field set in Start and turn their own
 * exceptions into a false result.
 */
using AlertService = solvetra.WebActivity.AlertService;
using LoginService = solvetra.WebActivity.LoginService;
using System;
using OpenQA.Selenium;
using solvetra.WebActivity;
using solvetra.WebActivity.LoginService;
using solvetra.WebDriverCreator;
using System.Collections.Generic;
using Newtonsoft.Json;
using OpenQA.Selenium.Support.UI;
using OpenQA.Selenium.Interactions;
using OpenQA.Selenium.Support.Extensions;
using solvetra.ParamsParser;
using System.Windows.Forms;

namespace solvetra {
    public class EPayer : Project, IProject {
        /// <summary>
        /// Set in Start from the driver creator. A null value makes AppStatus false, so no
        /// navigation or helper runs.
        /// </summary>
        public IWebDriver driver;
        public EZusParser ParamsParser;
        /// <summary>
        /// Passed through the inherited url helper when the object is built. Start opens this page
        /// before logging in.
        /// </summary>
        private string siteUrl = url("https://www.zus.pl/portal/eplMain.npi");
        public EPayer(EZusParser ParamsParser) {
            this.ParamsParser = ParamsParser;
        }

        public void Start() {
            new LogWriter("START - Eplatnik", true);

            SystemVersion.Show();
            progress(0, false);

            BrowserDetect.Detector browserDetector = new BrowserDetect.Detector();
            List<BrowserDetect.Browsers.IBrowser> availableBrowsers = browserDetector.getBrowsers();
            String setBrowser = "";

            // The detected system default browser is the fallback, and a browser named in the
            // parameters overrides it unless that parameter is the literal "default". For example,
            // with the parameter "default" and a detected name, the detected name is used; if
            // neither gives a name, the creator receives an empty string.
            if (!String.IsNullOrEmpty(browserDetector.defaultBrowserName)) {
                setBrowser = browserDetector.defaultBrowserName;
                new LogWriter("Detected defaultBrowserName: " + setBrowser);
            }

            if (ParamsParser.browser != "default") {
                setBrowser = ParamsParser.browser;
            }

            progress(10, false);

            // The creator gets every detected browser, the folder that holds the input file, the
            // chosen name and the extra browser parameters.
            WebDriverCreator.Creator driverCreator = new WebDriverCreator.Creator(availableBrowsers, System.IO.Path.GetDirectoryName(ParamsParser.filePath), setBrowser, ParamsParser.browserParams);
            driver = driverCreator.getWebDriver();
            progress(20, false);
            if (driver == null) {
                AppStatus = false;
                new LogWriter("Wrong WebDriver type specified");
            }

            if (AppStatus) {
                driver.Navigate().GoToUrl(siteUrl);
            }
                                                                             
            progress(30, false);
            // Login is given the id of the element that marks the logged-in page, and the same id
            // is waited for as visible before going on.
            if (AppStatus && LoginService.Login.Start(driver, ParamsParser, "standard", "mainBorderContainer")) {
                WebOperations.waitForElement(driver, By.Id("mainBorderContainer"), "visible");
                new LogWriter("Logged in successfully");
            }
            else { 
                AppStatus = false;
                new LogWriter("Can't login");
            }

            progress(50, false);
            if (AppStatus && goToDocumentsImport()) {
                new LogWriter("Start document import");
            }
            else {
                AppStatus = false;
                new LogWriter("Can't go to documents import");
            }

            progress(70, false);
            if (AppStatus && importDocument()) {
                new LogWriter("Document imported successfully");
            } else {
                AppStatus = false;
                new LogWriter("Can't import document");
            }

            // Only this final milestone carries the overall result in its second argument; the
            // earlier calls pass false.
            progress(100, AppStatus);

            // Application.Run starts a Windows Forms message loop on this thread and does not
            // return until the application exits, which keeps the process and the browser open for
            // the user.
            Application.Run();
        }

        /// <summary>
        /// Opens the import screen by clicking three menu entries in turn. Each entry is waited for
        /// before its click, so the next entry has time to appear after the previous click. The
        /// second and third entries are matched by contained text, and FindElement takes the first
        /// match in document order.
        /// </summary>
        private bool goToDocumentsImport() {
            try {
                By byEl = By.Id("a_eplatnik");
                WebOperations.waitForElement(driver, byEl, "visible");
                driver.FindElement(byEl).Click();

                byEl = By.XPath("//span[contains(text(), 'Dokumenty')]");
                WebOperations.waitForElement(driver, byEl, "visible");
                driver.FindElement(byEl).Click();

                byEl = By.XPath("//td[contains(text(), 'Import KEDU')]");
                WebOperations.waitForElement(driver, byEl, "visible");
                driver.FindElement(byEl).Click();
            } catch (Exception e) {
                new LogWriter(e + "{0} Exception caught.");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Moves through the import wizard and then leaves the rest to the user. The same Dalej
        /// locator is waited for and clicked twice, which advances two screens that share a button
        /// of that text.
        /// </summary>
        private bool importDocument() {
            try {
                By byEl = By.XPath("//span[contains(text(), 'Dalej')]");
                WebOperations.waitForElement(driver, byEl, "located");
                driver.FindElement(byEl).Click();

                WebOperations.waitForElement(driver, byEl, "located");
                driver.FindElement(byEl).Click();

                WebOperations.waitForElement(driver, By.Id("uploaderPlikow"), "located");
                IWebElement uploader = driver.FindElement(By.Id("uploaderPlikow"));
                // Typing a path into a file input selects that file for upload without opening a
                // system dialog.
                uploader.FindElement(By.Name("uploadedFile")).SendKeys(ParamsParser.filePath);

                // The OK button is matched only inside the confirm-buttons container, so OK
                // buttons elsewhere on the page are ignored.
                byEl = By.XPath("//div[contains(@class, 'zus-alert-confirm-buttons')]//span[text() = 'OK']");
                WebOperations.waitForElement(driver, byEl, "located");
                driver.FindElement(byEl).Click();

                byEl = By.XPath("//span[contains(text(), 'Dalej')]");
                WebOperations.waitForElement(driver, byEl, "located");
                driver.FindElement(byEl).Click();

                // From here the user finishes by hand: instructions are shown, the browser is
                // brought forward, and the shared inactivity flag is cleared.
                AlertService.Alert.Show(driver, "Wybierz formularz i następnie kliknij Edytuj lub Wyślij", "text");
                WebOperations.showBrowser(driver);
                WebOperations.checkInactivityThreadStatus = false;
            } catch (Exception e) {
                new LogWriter(e + "{0} Exception caught.");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Opens the details view and runs verifyDocuments. Only when that succeeds does it click
        /// send, tick the declaration checkbox and confirm two dialogs. Each OK button is found
        /// through the parent of a dialog matched by its title, which tells the two OK buttons
        /// apart.
        /// </summary>
        private bool sendDocuments() {
            try {
                By byEl = By.XPath("//span[text() = 'Szczegóły/wyślij']");
                WebOperations.waitForElement(driver, byEl, "located");
                driver.FindElement(byEl).Click();

                if (verifyDocuments()) {
                    new LogWriter("Documents verified successfully");
                    progress(75, false);

                    byEl = By.XPath("//span[text() = 'Wyślij']");
                    WebOperations.waitForElement(driver, byEl, "located");
                    driver.FindElement(byEl).Click();

                    byEl = By.Id("oswiadczamCheckboxId");
                    WebOperations.waitForElement(driver, byEl, "visible");
                    driver.FindElement(byEl).Click();

                    byEl = By.XPath("//div[@title='Oświadczenie']/parent::div//span[text() = 'OK']");
                    WebOperations.waitForElement(driver, byEl, "located");
                    driver.FindElement(byEl).Click();

                    byEl = By.XPath("//div[contains(@title, 'Wybór sposobu')]/parent::div//span[text() = 'OK']");
                    WebOperations.waitForElement(driver, byEl, "visible");
                    driver.FindElement(byEl).Click();
                } else {
                    AppStatus = false;
                    new LogWriter("Can't verify documents");
                }

            } catch (Exception e) {
                new LogWriter(e + "{0} Exception caught.");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Opens the editor and switches into the html-form-iframe frame, because elements inside a
        /// frame cannot be found from the top document. It then clicks, in order: close, send-form,
        /// close again, the close control and the popup close button. DefaultContent at the end
        /// returns lookups to the main page.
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
    }
}
