/*
 * Reads the tax portal session from the page's sessionStorage entry authorizationState and
 * deserializes it into SessionModel, but only when the view is on the form URL or on the portal
 * address followed by ?code.
 */
using solvetra.classes.Models;
using Microsoft.Web.WebView2.Core;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace solvetra.Managers
{
    internal class ETaxSessionManager : BaseSessionManager<SessionModel>
    {
        public ETaxSessionManager(CoreWebView2 webView, string formUrl) : base(webView, formUrl) { }
        internal override async Task<SessionModel> GetSessionInfoAsync()
        {
            var session = new SessionModel();
            var sessionStorageData = string.Empty;
            var authorizationState = string.Empty;

            if (webView.Source.Contains(_baseUrl) || webView.Source.Contains("https://urzadskarbowy.gov.pl/?code"))
            {
                try
                {
                    await webView.CookieManager.GetCookiesAsync("https://urzadskarbowy.gov.pl");

                    // ExecuteScriptAsync returns JSON, so the joined key list arrives as a quoted
                    // string, or as the literal null, and is decoded before it is split on commas.
                    var allKeys = await webView.ExecuteScriptAsync("Object.keys(sessionStorage).join(',');");
                    if (allKeys != "null" && JsonConvert.DeserializeObject<string>(allKeys).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList().Contains("authorizationState")){

                        // Polls every 500 ms, with no limit, until the value is neither empty nor an
                        // encoded "{}"; it only returns once the page has filled in the state.
                        do
                        {
                            authorizationState = await webView.ExecuteScriptAsync("sessionStorage.getItem('authorizationState')");
                            await Task.Delay(500);
                        } while (string.IsNullOrEmpty(authorizationState) || authorizationState.Equals("\"{}\""));
                    }


                    // The stored value is JSON text inside a JSON string, so it is decoded twice:
                    // first to a plain string, then into SessionModel. If the key was absent,
                    // authorizationState is still empty, and the emptiness check after the first
                    // decode skips the second.
                    if (authorizationState != "null")
                    {
                        sessionStorageData = JsonConvert.DeserializeObject<string>(authorizationState);

                        if (!string.IsNullOrEmpty(sessionStorageData))
                        {
                            session = JsonConvert.DeserializeObject<SessionModel>(sessionStorageData);
                        }
                    }



                }
                catch (Exception)
                {


                }
            }
            return session;


        }
    }
}
