/*
 * Makes leaving the page open in a Selenium WebDriver ask for confirmation, and can later arm a
 * click handler that removes that prompt. Both methods run JavaScript through the driver cast to
 * IJavaScriptExecutor, log any exception through LogWriter, and return false on failure and true
 * otherwise.
 */
using OpenQA.Selenium;
using System;

namespace solvetra.WebActivity.AlertService
{
    public class ExitAlert : IAlert
    {
        public bool Alert(IWebDriver driver, string message)
        {
            try
            {
                IJavaScriptExecutor IJavaScriptExecutor = (IJavaScriptExecutor)driver;
                // The script falls back to window.event when no event argument is passed. Setting
                // returnValue and returning the string both ask the browser for its leave-page
                // dialog.
                IJavaScriptExecutor.ExecuteScript("window.onbeforeunload = function(event) { var message = 'Please'; if (typeof event == 'undefined') { event = window.event; } if (event) { event.returnValue = message; } return message; }");
            }
            catch (Exception e)
            {
                new LogWriter(e.ToString() + "{0} Exception caught.",false);
                return false;
            }

            return true;
        }

        public bool UnHook(IWebDriver driver, string selector)
        {
            try
            {
                IJavaScriptExecutor IJavaScriptExecutor = (IJavaScriptExecutor)driver;
                // The selector goes in as arguments[0]. The script calls the page's jQuery $, so
                // on a page without jQuery it throws and the method returns false.
                IJavaScriptExecutor.ExecuteScript("$(arguments[0]).on('click', function(){ window.onbeforeunload = null; });", selector);
            }
            catch (Exception e)
            {
                new LogWriter(e.ToString() + "{0} Exception caught.",false);
                return false;
            }

            return true;
        }
    }
}
