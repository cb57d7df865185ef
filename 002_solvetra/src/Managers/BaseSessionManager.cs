/*
 * Wraps a WebView2 instance for session checks on government portals. The generic base holds the
 * view, a WebViewTools helper built on it and the form URL, and leaves GetSessionInfoAsync to
 * subclasses. It also gives subclasses a shared ChangeContext that switches the active account
 * through the page's user menu. The CEIDG subclass counts the user as logged in when a cookie for
 * the business portal domain, with a name containing hjSession, has a non-empty value.
 */
using solvetra.classes.EfileClasses;
using solvetra.classes.Models;
using Microsoft.Web.WebView2.Core;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
namespace solvetra.Managers
{
    /// <summary>
    /// T is the session type that GetSessionInfoAsync yields; the subclasses here use SessionModel.
    /// </summary>
    internal abstract class BaseSessionManager<T> where T : class
    {
        protected readonly CoreWebView2 webView;
        protected readonly WebViewTools _webViewTools;
        protected readonly string _baseUrl;
        internal BaseSessionManager(CoreWebView2 webView, string formUrl)
        {
            this.webView = webView;
            _webViewTools = new WebViewTools(webView);
            _baseUrl = formUrl;
        }
        internal abstract Task<T> GetSessionInfoAsync();
        /// <summary>
        /// Runs a fixed sequence: wait for the desktop user dropdown trigger and click it, wait for
        /// the opened menu and its change-account entry and click that entry, then let
        /// ClickOnUlElement pick the list item matching nip. That last call's result is the return
        /// value, and each wait comes before the click on the element it waits for.
        /// </summary>
        internal virtual async Task<bool> ChangeContext(string nip)
        {
            if (_webViewTools != null)
            {
                await _webViewTools.WaitForDynamicDiv("data-testid", "user-dropdown-desktop-bar");
                await _webViewTools.ClickDynamicButton("user-dropdown-desktop-bar", "data-testid");
                await _webViewTools.WaitForDynamicDiv("data-testid", "desktop-header-user-dropdown");
                await _webViewTools.WaitForDynamicDiv("data-testid", "user-dropdown-change-account");

                await _webViewTools.ClickOnElement("data-testid", "user-dropdown-change-account");

                return await _webViewTools.ClickOnUlElement(nip);
            }
            return false;
        }
    }

    internal class CeidgSessionManager : BaseSessionManager<SessionModel>
    {
        public CeidgSessionManager(CoreWebView2 webView, string formUrl) : base(webView, formUrl) { }

        internal override async Task<SessionModel> GetSessionInfoAsync()
        {
            var session = new SessionModel();
            // The cookie check runs only when the current page is under the form URL or the
            // business portal; otherwise, and whenever a step throws, the default SessionModel is
            // returned.
            if (webView.Source.Contains(_baseUrl) || webView.Source.Contains("https://www.biznes.gov.pl"))
            {
                try
                {
                    var cookies = await webView.CookieManager.GetCookiesAsync("https://www.biznes.gov.pl");
                    await webView.ExecuteScriptAsync("document.cookie;");



                    bool result = false;
                    foreach (var x in cookies)
                    {
                        if (x.Name.Contains("hjSession") && x.Value.Length > 0)
                        {
                            result = true;
                        }
                    }

                    if (result)
                    {
                        session = new SessionModel { AccessToken = null, IsLogged = true };
                    }
                }
                catch (Exception)
                {


                }
            }
            return session;


        }

        /// <summary>
        /// Splits a string such as "a=1; b=2" into a→1 and b→2; a pair whose value itself contains
        /// '=' splits into more than two parts and is dropped, and a repeated name keeps its last
        /// value.
        /// </summary>
        private Dictionary<string, string> ParseCookies(string input)
        {
            var cookies = new Dictionary<string, string>();
            var cookiePairs = input.Split(';');
            foreach (var pair in cookiePairs)
            {
                var keyValue = pair.Split('=');
                if (keyValue.Length == 2)
                {
                    var key = keyValue[0].Trim();
                    var value = keyValue[1].Trim();
                    cookies[key] = value;
                }
            }
            return cookies;
        }

    }
}
