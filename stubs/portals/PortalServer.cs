// Stand-in for the government portals that solvetra drives, all on one HttpListener at 127.0.0.1: the
// social-insurance portal (its payer program's KEDU import and its documents area), the e-signature service and
// the letter service with its API, each behind the portals' login. What a user sends is kept in the user's
// session; each thing received is told through Received.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Web;
using System.Web.Script.Serialization;
using System.Xml;

namespace PortalStandIn {
    public class Session {
        public string User;
        public string Wid = Guid.NewGuid().ToString("N");
        public List<string> Forms;
        public string Draft;
        public List<string> DraftAttachments = new List<string>();
        public string SignFileName;
        public byte[] SignFile;
        public byte[] Signed;
        public Dictionary<string, string> LetterAttachments = new Dictionary<string, string>();
        public string LetterTitle;
        public string LetterTo;
    }

    public class PortalServer : IDisposable {
        public readonly string BaseUrl;
        public event Action<string> Received;
        private readonly Account account;
        private readonly HttpListener listener = new HttpListener();
        private readonly Dictionary<string, Session> sessions = new Dictionary<string, Session>();
        private static readonly JavaScriptSerializer json = new JavaScriptSerializer();
        private const string LetterApi = "/nforms/api/PismoOgolneDoPodmiotuPublicznego/4.0.32/";
        private const string LetterSign = "/nforms/engine/ng/document/sign";

        /// <summary>
        /// The public bodies the letter service knows, as its dictionary answers them.
        /// </summary>
        private static readonly List<Dictionary<string, string>> departments = new List<Dictionary<string, string>> {
            Department("1001", "Urząd Miasta Testowo", "/UMTestowo/SkrytkaESP", "Testowo", "mazowieckie", "warszawski zachodni", "Testowo", "Główna", "1", "", "05-800", "Testowo"),
            Department("1002", "Urząd Skarbowy w Testowie", "/USTestowo/SkrytkaESP", "Testowo", "mazowieckie", "warszawski zachodni", "Testowo", "Podatkowa", "12", "3", "05-800", "Testowo")
        };

        public PortalServer(int port, Account account) {
            this.account = account;
            BaseUrl = "http://127.0.0.1:" + port;
            listener.Prefixes.Add(BaseUrl + "/");
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Dispose() {
            listener.Close();
        }

        private void Serve() {
            while (true) {
                HttpListenerContext context;
                try {
                    context = listener.GetContext();
                } catch (Exception) {
                    return;
                }
                ThreadPool.QueueUserWorkItem(_ => Handle(context));
            }
        }

        private void Tell(string message) {
            Received?.Invoke(message);
        }

        private void Handle(HttpListenerContext context) {
            HttpListenerRequest request = context.Request;
            try {
                Session session = SessionOf(context);
                byte[] body;
                using (MemoryStream memory = new MemoryStream()) {
                    request.InputStream.CopyTo(memory);
                    body = memory.ToArray();
                }
                string path = request.Url.AbsolutePath;
                bool post = request.HttpMethod == "POST";
                if (post && path == "/login") {
                    LogIn(context, session, HttpUtility.ParseQueryString(Encoding.UTF8.GetString(body)));
                } else if (path.StartsWith("/portal/")) {
                    SocialInsurance(context, session, path, post, request, body);
                } else if (path.Contains("/signer/")) {
                    Signer(context, session, path, post, request, body);
                } else if (path.StartsWith(LetterApi)) {
                    LetterApiCall(context, session, path.Substring(LetterApi.Length), post, request, body);
                } else if (path.StartsWith("/pismo-ogolne/") || path.StartsWith("/nforms/engine/")) {
                    LetterPages(context, session, path, post);
                } else {
                    Answer(context, 404, "text/plain", "Not found");
                }
            } catch (Exception e) {
                Answer(context, 500, "text/plain", e.Message);
            }
        }

        private Session SessionOf(HttpListenerContext context) {
            Cookie cookie = context.Request.Cookies["SID"];
            lock (sessions) {
                if (cookie != null && sessions.ContainsKey(cookie.Value)) {
                    return sessions[cookie.Value];
                }
                string id = Guid.NewGuid().ToString("N");
                sessions[id] = new Session();
                context.Response.AppendHeader("Set-Cookie", "SID=" + id + "; Path=/");
                return sessions[id];
            }
        }

        /// <summary>
        /// The login form a page shows in place of itself while nobody is logged in.
        /// </summary>
        private bool NeedsLogin(HttpListenerContext context, Session session, string error = "") {
            if (session.User != null) {
                return false;
            }
            Page(context, "Logowanie", "<h1>Logowanie</h1><form method='post' action='/login'><input type='hidden' name='next' value='"
                + Html(context.Request.Url.PathAndQuery) + "'><label>Login <input name='login'></label> <label>Hasło <input type='password' name='password'></label>"
                + " <button type='submit'>Zaloguj</button></form><p class='error'>" + Html(error) + "</p>");
            return true;
        }

        private void LogIn(HttpListenerContext context, Session session, System.Collections.Specialized.NameValueCollection form) {
            if (form["login"] == account.Login && form["password"] == account.Password) {
                session.User = account.Login;
                Redirect(context, form["next"]);
            } else {
                Tell("login refused for " + form["login"]);
                NeedsLogin(context, session, "Nieprawidłowy login lub hasło");
            }
        }

        private void SocialInsurance(HttpListenerContext context, Session session, string path, bool post, HttpListenerRequest request, byte[] body) {
            if (NeedsLogin(context, session)) {
                return;
            }
            List<FilePart> parts = post ? Multipart.Parse(request.ContentType, body) : null;
            switch (path) {
                case "/portal/eplMain.npi":
                    Page(context, "ePłatnik", "<div id='mainBorderContainer'><h1>Platforma usług elektronicznych</h1><a id='a_eplatnik' href='/portal/epl/menu'>ePłatnik</a></div>");
                    return;
                case "/portal/epl/menu":
                    Page(context, "ePłatnik", "<div id='mainBorderContainer'><span onclick=\"location.href='/portal/epl/documents'\">Dokumenty</span></div>");
                    return;
                case "/portal/epl/documents":
                    Page(context, "Dokumenty", "<table><tr><td onclick=\"location.href='/portal/epl/import?step=1'\">Import KEDU</td></tr></table>");
                    return;
                case "/portal/epl/import":
                    int step = int.Parse(request.QueryString["step"] ?? "1");
                    Page(context, "Import KEDU", step < 3
                        ? "<p>Import dokumentów, krok " + step + "</p><span onclick=\"location.href='/portal/epl/import?step=" + (step + 1) + "'\">Dalej</span>"
                        : "<div id='uploaderPlikow'><input type='file' name='uploadedFile' onchange='send(this)'></div><div id='answer'></div><script>"
                        + "function send(input) { var data = new FormData(); data.append('uploadedFile', input.files[0]);"
                        + " fetch('/portal/epl/upload', { method: 'POST', body: data }).then(function (r) { return r.json(); }).then(function (a) {"
                        + " var answer = document.getElementById('answer');"
                        + " if (!a.ok) { answer.innerHTML = \"<div class='zus-alert-error'></div>\"; answer.firstChild.textContent = a.message; return; }"
                        + " answer.innerHTML = \"<div class='zus-alert-confirm-buttons'><p></p><span>OK</span></div>\"; answer.querySelector('p').textContent = a.message;"
                        + " answer.querySelector('span').onclick = function () { answer.innerHTML = \"<span onclick=\\\"location.href='/portal/epl/forms'\\\">Dalej</span>\"; }; }); }</script>");
                    return;
                case "/portal/epl/upload":
                    ReadKedu(context, session, parts.First(p => p.FileName != null));
                    return;
                case "/portal/epl/forms":
                    Page(context, "Dokumenty", "<h1>Zaimportowane dokumenty</h1><table>" + String.Concat((session.Forms ?? new List<string>())
                        .Select(f => "<tr><td>" + Html(f) + "</td><td><span>Edytuj</span> <span>Wyślij</span></td></tr>")) + "</table>");
                    return;
                case "/portal/obszar-ogolny.npi":
                    Page(context, "Obszar ogólny", "<div id='mainBorderContainer'><h1>Obszar ogólny</h1><span id='importMenu' onclick=\"document.getElementById('importDialog').style.display = 'block'\">Importuj</span>"
                        + "<div id='importDialog' style='display:none'><div id='obwImportUploaderId'><input type='file' name='uploadedFile' onchange='read(this)'></div><p id='readAnswer'></p>"
                        + "<select id='rola'><option value=''>Wybierz rolę</option><option>Płatnik</option><option>Ubezpieczony</option></select>"
                        + " <span id='importButton' class='dijitButton dijitButtonDisabled'><span class='dijitButtonNode'><span role='button' aria-label='Importuj dokumenty Importuj' onclick='importDocument()'>Importuj</span></span></span>"
                        + "</div><div id='answer'></div></div><script>"
                        + "function post(url, data, then) { fetch(url, { method: 'POST', body: data }).then(function (r) { return r.json(); }).then(then); }"
                        + "function read(input) { var data = new FormData(); data.append('uploadedFile', input.files[0]); post('/portal/obw/read', data, function (a) {"
                        + " document.getElementById('readAnswer').textContent = a.message; if (a.ok) document.getElementById('importButton').className = 'dijitButton'; }); }"
                        + "function importDocument() { if (document.getElementById('importButton').className.indexOf('Disabled') >= 0) return;"
                        + " var data = new FormData(); data.append('rola', document.getElementById('rola').value); post('/portal/obw/import', data, function (a) {"
                        + " var answer = document.getElementById('answer'); if (!a.ok) { document.getElementById('readAnswer').textContent = a.message; return; }"
                        + " answer.innerHTML = \"<div class='zus-alert-confirm-border-container'><p></p><span>OK</span></div>\"; answer.querySelector('p').textContent = a.message;"
                        + " answer.querySelector('span').onclick = function () { answer.innerHTML = \"<span onclick=\\\"location.href='/portal/obw/draft'\\\">Szczegóły/wyślij</span>\"; }; }); }</script>");
                    return;
                case "/portal/obw/read":
                    FilePart file = parts.First(p => p.FileName != null);
                    string root = XmlRoot(file.Content);
                    session.Draft = root == null ? null : file.FileName + " (" + root + ")";
                    Json(context, 200, new { ok = root != null, message = root == null ? "Plik " + file.FileName + " nie jest poprawnym dokumentem XML" : "Wczytano dokument " + root });
                    return;
                case "/portal/obw/import":
                    string role = Encoding.UTF8.GetString(parts.First(p => p.Field == "rola").Content);
                    if (session.Draft == null || role == "") {
                        Json(context, 200, new { ok = false, message = session.Draft == null ? "Brak wczytanego dokumentu" : "Wybierz rolę" });
                        return;
                    }
                    Tell("documents: imported " + session.Draft + " as " + role);
                    Json(context, 200, new { ok = true, message = "Zaimportowano dokument " + session.Draft });
                    return;
                case "/portal/obw/draft":
                    Page(context, "Dokument roboczy", "<h1>Szczegóły dokumentu roboczego</h1><p>" + Html(session.Draft) + "</p>"
                        + "<div id='obwUploaderId'><input type='file' name='uploadedFile' onchange='attach(this)'></div><ul id='attachments'></ul><span>Edytuj</span> <span>Wyślij</span><script>"
                        + "function attach(input) { var data = new FormData(); data.append('uploadedFile', input.files[0]);"
                        + " fetch('/portal/obw/attachment', { method: 'POST', body: data }).then(function (r) { return r.json(); }).then(function (a) {"
                        + " var li = document.createElement('li'); li.textContent = a.message; document.getElementById('attachments').appendChild(li); }); }</script>");
                    return;
                case "/portal/obw/attachment":
                    FilePart attachment = parts.First(p => p.FileName != null);
                    session.DraftAttachments.Add(attachment.FileName);
                    Tell("documents: attachment " + attachment.FileName + " (" + attachment.Content.Length + " bytes) to " + session.Draft);
                    Json(context, 200, new { ok = true, message = attachment.FileName });
                    return;
            }
            Answer(context, 404, "text/plain", "Not found");
        }

        /// <summary>
        /// A KEDU file is an XML file whose root KEDU holds the payer's forms.
        /// </summary>
        private void ReadKedu(HttpListenerContext context, Session session, FilePart file) {
            List<string> forms = null;
            try {
                XmlDocument document = new XmlDocument();
                document.Load(new MemoryStream(file.Content));
                if (document.DocumentElement.LocalName == "KEDU") {
                    forms = document.DocumentElement.ChildNodes.OfType<XmlElement>().Select(e => e.LocalName).ToList();
                }
            } catch (XmlException) {
            }
            if (forms == null || forms.Count == 0) {
                Json(context, 200, new { ok = false, message = "Plik " + file.FileName + " nie jest poprawnym plikiem KEDU" });
                return;
            }
            session.Forms = forms;
            Tell("payer: imported KEDU " + file.FileName + ": " + String.Join(", ", forms));
            Json(context, 200, new { ok = true, message = "Wczytano " + forms.Count + " dokumentów" });
        }

        private void Signer(HttpListenerContext context, Session session, string path, bool post, HttpListenerRequest request, byte[] body) {
            if (path.EndsWith("/signer/upload")) {
                Page(context, "Podpisz dokument", "<h1>Podpisz dokument elektronicznie</h1><form action='/signer/file' method='post' enctype='multipart/form-data'><input type='file' name='file'></form>");
            } else if (path == "/signer/file" && post) {
                FilePart file = Multipart.Parse(request.ContentType, body).First(p => p.FileName != null);
                session.SignFileName = file.FileName;
                session.SignFile = file.Content;
                session.Signed = null;
                Redirect(context, "/signer/preview");
            } else if (path == "/signer/preview") {
                Page(context, "Podgląd", session.SignFile == null ? "<p>Nie dodano pliku</p>"
                    : "<p>Plik: " + Html(session.SignFileName) + "</p><div id='getFile_button1'><button class='signer-save-button' onclick=\"location.href='/signer/sign'\">Podpisz</button></div>");
            } else if (NeedsLogin(context, session)) {
                return;
            } else if (path == "/signer/sign") {
                Page(context, "Podpis zaufany", "<form id='tp_signing_form' method='post' action='/signer/confirm'><p>Podpisujący: " + Html(session.User) + ", plik: " + Html(session.SignFileName)
                    + "</p><button id='tp_signing_form:confirm-tp-signing-popup1' type='submit'>Podpisz podpisem zaufanym</button></form>");
            } else if (path == "/signer/confirm" && post && session.SignFile != null) {
                session.Signed = SignedDocument(session.SignFileName, session.SignFile, session.User);
                Tell("signer: signed " + session.SignFileName + " for " + session.User);
                Redirect(context, "/signer/done");
            } else if (path == "/signer/done") {
                Page(context, "Podpisano", "<h1>Dokument podpisany</h1><a id='signer-download-file' href='/signer/download'>Pobierz podpisany dokument</a>");
            } else if (path == "/signer/download" && session.Signed != null) {
                context.Response.AddHeader("Content-Disposition", "attachment; filename=\"" + session.SignFileName + "\"");
                Answer(context, 200, "application/octet-stream", session.Signed);
            } else {
                Answer(context, 404, "text/plain", "Not found");
            }
        }

        /// <summary>
        /// The stand-in's signature: the document with its SHA-256 digest, the signer and the time, as XML.
        /// </summary>
        private static byte[] SignedDocument(string name, byte[] content, string signer) {
            XmlDocument document = new XmlDocument();
            XmlElement root = document.CreateElement("SignedDocument");
            root.SetAttribute("file", name);
            root.SetAttribute("signer", signer);
            root.SetAttribute("time", DateTime.UtcNow.ToString("o"));
            using (SHA256 sha = SHA256.Create()) {
                root.SetAttribute("sha256", Convert.ToBase64String(sha.ComputeHash(content)));
            }
            root.InnerText = Convert.ToBase64String(content);
            document.AppendChild(root);
            return Encoding.UTF8.GetBytes(document.OuterXml);
        }

        private void LetterPages(HttpListenerContext context, Session session, string path, bool post) {
            if (NeedsLogin(context, session)) {
                return;
            }
            if (path == "/pismo-ogolne/usluga-online/engine/ng/index") {
                Page(context, "Pismo ogólne", "<h1>Pismo ogólne do podmiotu publicznego</h1><label>Rodzaj pisma <select id='RodzajPisma'><option>Wniosek</option><option>Skarga</option><option>Inne</option></select></label>"
                    + "<script>sessionStorage.setItem('NF_WID', '" + session.Wid + "');</script>");
            } else if (path == LetterSign && post && session.LetterTitle != null) {
                Tell("letters: letter \"" + session.LetterTitle + "\" signed and sent to " + session.LetterTo);
                Redirect(context, "/nforms/engine/ng/document/thanks");
            } else if (path == LetterSign) {
                Page(context, "Podgląd pisma", session.LetterTitle == null ? "<p>Brak pisma do podpisania</p>"
                    : "<h1>Podgląd pisma</h1><p>Tytuł: " + Html(session.LetterTitle) + "</p><p>Adresat: " + Html(session.LetterTo) + "</p>"
                    + "<form method='post' action='" + LetterSign + "'><button id='podpisz' type='submit'>Podpisz profilem zaufanym</button></form>");
            } else if (path == "/nforms/engine/ng/document/thanks") {
                Page(context, "Dziękujemy", "<h1>Dziękujemy!</h1><p>Pismo zostało wysłane do: " + Html(session.LetterTo) + "</p>");
            } else {
                Answer(context, 404, "text/plain", "Not found");
            }
        }

        /// <summary>
        /// The letter service's API: only for a logged-in user whose request carries the page's NF_WID.
        /// </summary>
        private void LetterApiCall(HttpListenerContext context, Session session, string call, bool post, HttpListenerRequest request, byte[] body) {
            if (session.User == null || request.Headers["NF_WID"] != session.Wid) {
                Json(context, 401, new { error = "Brak sesji" });
                return;
            }
            if (call == "dictionary/departments") {
                string term = request.QueryString["term"] ?? "";
                Json(context, 200, new { items = departments.Where(d => d["text"].IndexOf(term, StringComparison.OrdinalIgnoreCase) >= 0) });
            } else if (call == "init-data") {
                Json(context, 200, new { userDataFromMLZP = new { firstName = account.FirstName, secondName = account.SecondName, lastName = account.LastName,
                    pesel = account.Pesel, phoneNumber = account.Phone, email = account.Email } });
            } else if (call.StartsWith("attachments/file/") && post) {
                FilePart file = Multipart.Parse(request.ContentType, body).First(p => p.Field == "upfile");
                string id = call.Substring("attachments/file/".Length);
                session.LetterAttachments[id] = file.FileName;
                Tell("letters: attachment " + id + " " + file.FileName + " (" + file.Content.Length + " bytes)");
                Json(context, 200, new { id = id });
            } else if (call == "form-data" && post) {
                SaveLetter(context, session, Encoding.UTF8.GetString(body));
            } else {
                Json(context, 404, new { error = "Not found" });
            }
        }

        /// <summary>
        /// Keeps the letter when it is JSON, names a known public body, has a title and lists only uploaded attachments.
        /// </summary>
        private void SaveLetter(HttpListenerContext context, Session session, string text) {
            string error = null;
            try {
                dynamic letter = json.DeserializeObject(text);
                var institution = letter["Dokument"]["DaneDokumentu"]["Adresat"]["Instytucja"];
                var content = letter["Dokument"]["TrescDokumentu"]["K1"];
                string[] attachments = ((object[])letter["Dokument"]["Zalaczniki"]).Select(a => (string)((Dictionary<string, object>)a)["id"]).ToArray();
                if (!departments.Any(d => d["id"] == (string)institution["Id"])) {
                    error = "Nieznany adresat";
                } else if (String.IsNullOrEmpty((string)content["TytulPisma"])) {
                    error = "Brak tytułu pisma";
                } else if (attachments.Any(a => !session.LetterAttachments.ContainsKey(a))) {
                    error = "Brak załącznika";
                } else {
                    session.LetterTitle = (string)content["TytulPisma"];
                    session.LetterTo = (string)institution["NazwaInstytucji"];
                    Tell("letters: saved \"" + session.LetterTitle + "\" (" + content["RodzajPisma"] + ") to " + session.LetterTo + " from " + content["Imie"] + " "
                        + content["Nazwisko"] + " with " + attachments.Length + " attachments: " + String.Join(", ", attachments.Select(a => session.LetterAttachments[a])));
                }
            } catch (Exception e) {
                error = "Niepoprawne dane pisma: " + e.Message;
            }
            if (error != null) {
                Tell("letters: refused: " + error);
                Json(context, 400, new { error = error });
            } else {
                Json(context, 200, new { status = "saved" });
            }
        }

        private static Dictionary<string, string> Department(string id, string text, string uri, params string[] address) {
            return new Dictionary<string, string> {
                { "id", id }, { "text", text }, { "ss3", uri }, { "ss0", address[0] }, { "ss1", address[1] }, { "ss2", address[2] }, { "ss4", address[3] },
                { "ss8", address[4] }, { "ss9", address[5] }, { "ss10", address[6] }, { "ss11", address[7] }, { "ss12", address[8] }
            };
        }

        private static string XmlRoot(byte[] content) {
            try {
                XmlDocument document = new XmlDocument();
                document.Load(new MemoryStream(content));
                return document.DocumentElement.LocalName;
            } catch (XmlException) {
                return null;
            }
        }

        private static string Html(string text) {
            return HttpUtility.HtmlEncode(text ?? "");
        }

        private static void Page(HttpListenerContext context, string title, string body) {
            Answer(context, 200, "text/html; charset=utf-8", "<!DOCTYPE html><html><head><meta charset='utf-8'><title>" + title + "</title></head><body>" + body + "</body></html>");
        }

        private static void Json(HttpListenerContext context, int status, object value) {
            Answer(context, status, "application/json; charset=utf-8", json.Serialize(value));
        }

        private static void Redirect(HttpListenerContext context, string location) {
            context.Response.StatusCode = 303;
            context.Response.RedirectLocation = location;
            context.Response.Close();
        }

        private static void Answer(HttpListenerContext context, int status, string type, string text) {
            Answer(context, status, type, Encoding.UTF8.GetBytes(text));
        }

        private static void Answer(HttpListenerContext context, int status, string type, byte[] content) {
            context.Response.StatusCode = status;
            context.Response.ContentType = type;
            context.Response.ContentLength64 = content.Length;
            context.Response.OutputStream.Write(content, 0, content.Length);
            context.Response.Close();
        }
    }
}
