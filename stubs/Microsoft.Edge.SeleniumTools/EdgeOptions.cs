// Stand-in for the NuGet package Microsoft.Edge.SeleniumTools (not served here): the options of the Chromium
// Edge browser, which takes Chrome's options and is driven by its own driver (msedgedriver).
using OpenQA.Selenium.Chrome;

namespace Microsoft.Edge.SeleniumTools {
    public class EdgeOptions : ChromeOptions {
        public EdgeOptions() {
            BrowserName = "MicrosoftEdge";
        }

        public bool UseChromium { get; set; }
    }
}
