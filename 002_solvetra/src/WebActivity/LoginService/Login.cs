using System;
using System.Threading;
using OpenQA.Selenium;
using solvetra.ParamsParser;

namespace solvetra.WebActivity.LoginService {
    /// <summary>
    /// Logs in to the portal in the driven browser.
    /// </summary>
    public static class Login {
        /// <summary>
        /// "standard" login: when the page asks for a login (a password field), types the login and password
        /// from the params and submits; without them the user logs in in the shown browser. True once the
        /// element with id elementId, which only a logged-in user sees, is visible; false when the portal
        /// shows its login form again (login refused) or the element doesn't come.
        /// </summary>
        public static bool Start(IWebDriver driver, BaseParser parser, string loginType, string elementId) {
            if (loginType != "standard") {
                new LogWriter("Unknown login type: " + loginType);
                return false;
            }
            try {
                By loggedIn = By.Id(elementId);
                By passwordField = By.CssSelector("input[type='password']");
                DateTime end = DateTime.Now.AddSeconds(WebOperations.waitSeconds);
                IWebElement submitted = null;
                while (DateTime.Now < end) {
                    if (WebOperations.elementVisible(driver, loggedIn)) {
                        if (!WebOperations.checkInactivityThreadStatus) {
                            AlertService.Alert.Show(driver, "", "alertdelete");
                            WebOperations.hideBrowser(driver);
                            WebOperations.checkInactivityThreadStatus = true;
                        }
                        return true;
                    }
                    if (submitted == null && driver.FindElements(passwordField).Count > 0) {
                        submitted = driver.FindElement(passwordField);
                        if (String.IsNullOrEmpty(parser.password)) {
                            AlertService.Alert.Show(driver, "Zaloguj się", "text");
                            WebOperations.showBrowser(driver);
                            WebOperations.checkInactivityThreadStatus = false;
                            end = DateTime.MaxValue;
                        } else {
                            IWebElement form = submitted.FindElement(By.XPath("./ancestor::form"));
                            form.FindElement(By.CssSelector("input:not([type='password']):not([type='hidden'])")).SendKeys(parser.login);
                            submitted.SendKeys(parser.password);
                            form.Submit();
                        }
                    } else if (submitted != null && !String.IsNullOrEmpty(parser.password) && isStale(submitted) && driver.FindElements(passwordField).Count > 0) {
                        new LogWriter("Login refused by the portal");
                        return false;
                    }
                    Thread.Sleep(500);
                }
            } catch (Exception e) {
                new LogWriter(e + "{0} Exception caught.");
            }
            return false;
        }

        private static bool isStale(IWebElement element) {
            try {
                return element.TagName == null;
            } catch (StaleElementReferenceException) {
                return true;
            }
        }
    }
}
