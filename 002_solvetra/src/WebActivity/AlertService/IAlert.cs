/*
 * One boolean-returning operation that applies an alert to a driver's page.
 */
using OpenQA.Selenium;

namespace solvetra.WebActivity.AlertService
{
    public interface IAlert
    {
        bool Alert(IWebDriver driver, string message);
    }
}
