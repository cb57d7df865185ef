using System;
using Newtonsoft.Json;
using solvetra.classes.AppClasses;
using solvetra.ParamsParser;

namespace solvetra.WebActivity.LoginService {
    /// <summary>
    /// Follows the login pages in the web view: a page off the portal that asks for a password gets the login
    /// and password of the params, or, without them, is shown for the user to log in; back on the portal the
    /// web view is hidden again. waitForUser is true while the user is asked.
    /// </summary>
    public class StandardLogin {
        public bool waitForUser = false;
        private readonly WebviewProgressForm form;
        private readonly BaseParser parser;

        public StandardLogin(WebviewProgressForm form, BaseParser parser) {
            this.form = form;
            this.parser = parser;
        }

        public void HandleLoginSteps() {
            form.webView.NavigationCompleted += async (sender, e) => {
                if (form.webView.Source.StartsWith(form.getBaseUrl())) {
                    if (waitForUser) {
                        waitForUser = false;
                        form.WaitingForUserAction(false);
                        form.HideBrowser();
                    }
                    return;
                }
                if (await form.webView.ExecuteScriptAsync("!!document.querySelector(\"input[type='password']\")") != "true") {
                    return;
                }
                if (String.IsNullOrEmpty(parser.password)) {
                    waitForUser = true;
                    form.WaitingForUserAction(true);
                    form.ShowBrowser();
                } else {
                    await form.webView.ExecuteScriptAsync("var p = document.querySelector(\"input[type='password']\"), f = p.form;"
                        + "f.querySelector(\"input:not([type='password']):not([type='hidden'])\").value = " + JsonConvert.SerializeObject(parser.login) + ";"
                        + "p.value = " + JsonConvert.SerializeObject(parser.password) + "; f.submit();");
                }
            };
        }
    }
}
