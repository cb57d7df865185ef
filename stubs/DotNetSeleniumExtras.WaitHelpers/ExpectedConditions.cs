// Stand-in for the NuGet package DotNetSeleniumExtras.WaitHelpers (not served here): the wait conditions that
// solvetra calls, on Selenium's own types.
using System;
using OpenQA.Selenium;

namespace SeleniumExtras.WaitHelpers {
    public static class ExpectedConditions {
        /// <summary>
        /// The element once it is in the page.
        /// </summary>
        public static Func<IWebDriver, IWebElement> ElementExists(By locator) {
            return driver => driver.FindElement(locator);
        }

        /// <summary>
        /// The element once it is in the page and shown; null (keep waiting) while it is hidden or replaced.
        /// </summary>
        public static Func<IWebDriver, IWebElement> ElementIsVisible(By locator) {
            return driver => {
                try {
                    IWebElement element = driver.FindElement(locator);
                    return element.Displayed ? element : null;
                } catch (StaleElementReferenceException) {
                    return null;
                }
            };
        }
    }
}
