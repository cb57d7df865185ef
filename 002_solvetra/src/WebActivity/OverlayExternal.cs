using System;
using OpenQA.Selenium;

namespace solvetra.WebActivity {
    /// <summary>
    /// Frames the page while it is handed to the user; the frame lets clicks through.
    /// </summary>
    public static class OverlayExternal {
        public static bool Show(IWebDriver driver) {
            return run(driver, "var o = document.getElementById('solvetra-overlay') || document.body.appendChild(document.createElement('div'));"
                + "o.id = 'solvetra-overlay'; o.style.cssText = 'position:fixed;top:0;left:0;right:0;bottom:0;border:6px solid #e0a800;pointer-events:none;z-index:2147483646';");
        }

        public static bool Hide(IWebDriver driver) {
            return run(driver, "var o = document.getElementById('solvetra-overlay'); if (o) o.remove();");
        }

        private static bool run(IWebDriver driver, string script) {
            try {
                ((IJavaScriptExecutor)driver).ExecuteScript(script);
            } catch (Exception e) {
                new LogWriter(e + "{0} Exception caught.");
                return false;
            }
            return true;
        }
    }
}
