using System;
using System.Drawing;
using System.Threading;
using OpenQA.Selenium;
using OpenQA.Selenium.Support.UI;
using ExpectedConditions = SeleniumExtras.WaitHelpers.ExpectedConditions;

namespace solvetra.WebActivity {
    /// <summary>
    /// Page operations the workflows share.
    /// </summary>
    public static class WebOperations {
        /// <summary>
        /// True while the workflow drives the page; false while the user does, which pauses the inactivity check.
        /// </summary>
        public static bool checkInactivityThreadStatus = true;
        public static DateTime lastActivity = DateTime.Now;
        public static int waitSeconds = 120;

        /// <summary>
        /// Waits until the element is "visible" or "located" (in the page); throws WebDriverTimeoutException
        /// when it doesn't come.
        /// </summary>
        public static void waitForElement(IWebDriver driver, By byEl, string condition) {
            WebDriverWait wait = new WebDriverWait(driver, TimeSpan.FromSeconds(waitSeconds));
            if (condition == "visible") {
                wait.Until(ExpectedConditions.ElementIsVisible(byEl));
            } else {
                wait.Until(ExpectedConditions.ElementExists(byEl));
            }
            lastActivity = DateTime.Now;
        }

        public static bool elementVisible(IWebDriver driver, By byEl) {
            try {
                return driver.FindElement(byEl).Displayed;
            } catch (Exception) {
                return false;
            }
        }

        /// <summary>
        /// True when the element that led away from the page (a clicked button) is gone within 10 seconds.
        /// </summary>
        public static bool IsNewPageLoaded(IWebDriver driver, By byEl) {
            for (int i = 0; i < 20; i++) {
                if (!elementVisible(driver, byEl)) {
                    return true;
                }
                Thread.Sleep(500);
            }
            return false;
        }

        public static bool IsNewPageLoadedByUrl(IWebDriver driver, string oldUrl) {
            return driver.Url != oldUrl;
        }

        public static void scrollToElement(IWebDriver driver, string id) {
            ((IJavaScriptExecutor)driver).ExecuteScript("document.getElementById(arguments[0]).scrollIntoView(true);", id);
        }

        /// <summary>
        /// The browser works off screen while the workflow drives it and comes on screen when the user must act.
        /// </summary>
        public static void hideBrowser(IWebDriver driver) {
            try {
                driver.Manage().Window.Position = new Point(-10000, 0);
            } catch (Exception e) {
                new LogWriter(e + "{0} Exception caught.");
            }
        }

        public static void showBrowser(IWebDriver driver) {
            try {
                driver.Manage().Window.Position = new Point(0, 0);
                driver.Manage().Window.Maximize();
            } catch (Exception e) {
                new LogWriter(e + "{0} Exception caught.");
            }
        }

        /// <summary>
        /// Confirms the signature on the trusted-profile signing form and waits for the form to go.
        /// </summary>
        public static bool signFile(IWebDriver driver) {
            try {
                By byEl = By.Id("tp_signing_form:confirm-tp-signing-popup1");
                waitForElement(driver, byEl, "visible");
                driver.FindElement(byEl).Click();
                return IsNewPageLoaded(driver, byEl);
            } catch (Exception e) {
                new LogWriter(e + "{0} Exception caught.");
                return false;
            }
        }
    }
}
