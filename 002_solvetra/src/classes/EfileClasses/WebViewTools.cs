using System.Threading.Tasks;
using Microsoft.Web.WebView2.Core;
using Newtonsoft.Json;

namespace solvetra.classes.EfileClasses {
    /// <summary>
    /// Finds, fills and clicks page elements in the web view by script. Waits poll every 500 ms for the given
    /// number of tries, 0 meaning 60 (30 s).
    /// </summary>
    public class WebViewTools {
        private readonly CoreWebView2 webView;

        public WebViewTools(CoreWebView2 webView) {
            this.webView = webView;
        }

        public Task<bool> WaitForDynamicElement(string selector, int tries = 0) {
            return waitFor("document.querySelector(" + js(selector) + ")", tries);
        }

        public Task<bool> WaitForDynamicDiv(string attribute, string value, int tries = 0) {
            return waitFor(byAttribute("div", attribute, value), tries);
        }

        public async Task clickElementBySelector(string selector) {
            await webView.ExecuteScriptAsync("var e = document.querySelector(" + js(selector) + "); if (e) e.click();");
        }

        /// <summary>
        /// Sets an input and tells the page it changed. The selector is CSS; selectorKind says how the caller
        /// built it ("class" when from the element's classes).
        /// </summary>
        public async Task SetInputBySelector(string selector, string value, string selectorKind = "css") {
            await setValue("document.querySelector(" + js(selector) + ")", value);
        }

        /// <summary>
        /// Sets the textarea that is, or is inside, the element whose attribute has the given value.
        /// </summary>
        public async Task SetValueInTextarea(string value, string text, string attribute = "id") {
            string element = byAttribute("*", attribute, value);
            await setValue("(" + element + " && (" + element + ".tagName == 'TEXTAREA' ? " + element + " : " + element + ".querySelector('textarea')))", text);
        }

        public async Task ClickDynamicButton(string value, string attribute) {
            await ClickOnElement(attribute, value);
        }

        public async Task ClickOnElement(string attribute, string value) {
            await webView.ExecuteScriptAsync("var e = " + byAttribute("*", attribute, value) + "; if (e) e.click();");
        }

        /// <summary>
        /// Clicks the first list item holding the text; false when there is none.
        /// </summary>
        public async Task<bool> ClickOnUlElement(string text) {
            string result = await webView.ExecuteScriptAsync("(function () { var li = Array.prototype.find.call(document.querySelectorAll('ul li'), function (e) { return e.textContent.indexOf("
                + js(text) + ") >= 0; }); if (li) li.click(); return !!li; })()");
            return result == "true";
        }

        private async Task<bool> waitFor(string expression, int tries) {
            for (int i = 0; i < (tries == 0 ? 60 : tries); i++) {
                if (await webView.ExecuteScriptAsync("!!(" + expression + ")") == "true") {
                    return true;
                }
                await Task.Delay(500);
            }
            return false;
        }

        private async Task setValue(string element, string value) {
            await webView.ExecuteScriptAsync("(function (e) { if (e) { e.value = " + js(value) + "; e.dispatchEvent(new Event('input', { bubbles: true })); e.dispatchEvent(new Event('change', { bubbles: true })); } })(" + element + ")");
        }

        private static string byAttribute(string tag, string attribute, string value) {
            return "document.querySelector(" + js(tag + "[" + attribute + "=" + JsonConvert.SerializeObject(value) + "]") + ")";
        }

        private static string js(string s) {
            return JsonConvert.SerializeObject(s);
        }
    }
}
