using System;
using OpenQA.Selenium;

namespace solvetra.WebActivity.AlertService {
    /// <summary>
    /// Tells the user in the page what to do: type "text" shows the message in a bar at the top of the page,
    /// "alertdelete" removes the bar.
    /// </summary>
    public static class Alert {
        public static bool Show(IWebDriver driver, string message, string type) {
            try {
                IJavaScriptExecutor js = (IJavaScriptExecutor)driver;
                if (type == "alertdelete") {
                    js.ExecuteScript("var a = document.getElementById('solvetra-alert'); if (a) a.remove();");
                } else {
                    js.ExecuteScript("var a = document.getElementById('solvetra-alert') || document.body.appendChild(document.createElement('div'));"
                        + "a.id = 'solvetra-alert'; a.style.cssText = 'position:fixed;top:0;left:0;right:0;z-index:2147483647;pointer-events:none;padding:12px;background:#fff3cd;font:16px sans-serif;text-align:center';"
                        + "a.textContent = arguments[0];", message);
                }
            } catch (Exception e) {
                new LogWriter(e + "{0} Exception caught.");
                return false;
            }
            return true;
        }
    }
}
