/*
 * Configures from a directory and a string parameter map, and produces a Selenium IWebDriver.
 */
using OpenQA.Selenium;
using System.Collections.Generic;

namespace solvetra.WebDriverCreator
{
    public interface IWebDriverCreator
    {
        void prepare(string directory, Dictionary<string, string> browserParams);

        IWebDriver create();
    }
}
