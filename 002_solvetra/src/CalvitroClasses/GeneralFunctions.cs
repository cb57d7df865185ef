using System;
using System.IO;
using System.Net;
using System.Text;
using OpenQA.Selenium;

namespace solvetra.CalvitroClasses {
    /// <summary>
    /// Calls to the portal's API from outside the page, in the page's session: the requests carry the browser's
    /// cookies and the given "Name: value" headers.
    /// </summary>
    public class GeneralFunctions {
        /// <summary>
        /// Result of a script run in the page, as text (null for none).
        /// </summary>
        public string ExecuteScript(IWebDriver driver, string script) {
            object result = ((IJavaScriptExecutor)driver).ExecuteScript(script);
            return result == null ? null : result.ToString();
        }

        public HttpWebRequest webRequest(string url, IWebDriver driver, string[] headers) {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "POST";
            request.CookieContainer = new CookieContainer();
            foreach (OpenQA.Selenium.Cookie cookie in driver.Manage().Cookies.AllCookies) {
                request.CookieContainer.Add(request.RequestUri, new System.Net.Cookie(cookie.Name, cookie.Value));
            }
            foreach (string header in headers ?? new string[0]) {
                int colon = header.IndexOf(':');
                request.Headers[header.Substring(0, colon).Trim()] = header.Substring(colon + 1).Trim();
            }
            return request;
        }

        /// <summary>
        /// Sends the request (postData as its body when given) and returns the answer's text, or null when it
        /// fails or the server answers with an error.
        /// </summary>
        public string readRequest(string url, string contentType, string method, string postData, IWebDriver driver, string[] headers) {
            try {
                HttpWebRequest request = webRequest(url, driver, headers);
                request.Method = method;
                if (contentType != null) {
                    request.Accept = contentType;
                }
                if (postData != null) {
                    byte[] body = Encoding.UTF8.GetBytes(postData);
                    request.ContentType = contentType;
                    request.ContentLength = body.Length;
                    using (Stream stream = request.GetRequestStream()) {
                        stream.Write(body, 0, body.Length);
                    }
                }
                using (WebResponse response = request.GetResponse())
                using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8)) {
                    return reader.ReadToEnd();
                }
            } catch (Exception e) {
                new LogWriter(url + ": " + e.Message);
                return null;
            }
        }

        /// <summary>
        /// Posts the file as multipart/form-data under paramName; true when the server accepts it.
        /// </summary>
        public bool HttpUploadFile(HttpWebRequest request, string filePath, string paramName, string contentType) {
            try {
                string boundary = "----solvetra" + DateTime.Now.Ticks.ToString("x");
                request.ContentType = "multipart/form-data; boundary=" + boundary;
                byte[] head = Encoding.UTF8.GetBytes("--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + paramName + "\"; filename=\""
                    + Path.GetFileName(filePath) + "\"\r\nContent-Type: " + contentType + "\r\n\r\n");
                byte[] file = File.ReadAllBytes(filePath);
                byte[] tail = Encoding.UTF8.GetBytes("\r\n--" + boundary + "--\r\n");
                request.ContentLength = head.Length + file.Length + tail.Length;
                using (Stream stream = request.GetRequestStream()) {
                    stream.Write(head, 0, head.Length);
                    stream.Write(file, 0, file.Length);
                    stream.Write(tail, 0, tail.Length);
                }
                using (request.GetResponse()) {
                    return true;
                }
            } catch (Exception e) {
                new LogWriter(request.RequestUri + ": " + e.Message);
                return false;
            }
        }
    }
}
