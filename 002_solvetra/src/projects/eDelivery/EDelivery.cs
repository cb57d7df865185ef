/*
 * Automates sending one letter through the e-Delivery web app in a hidden WebView2 form; after
 * StandardLogin handles sign-in, network responses and completed navigations drive the rest. The
 * mailbox-list response leads to choosing a sender mailbox and navigating to its inbox. The app
 * page then gets its new-message form filled from EDeliveryModel and its attachments pushed
 * through page-side script, and the result is checked against the expected names. The send
 * response stores a message task id, and the later sent-list response is matched against it to
 * build the final report. Flags such as isEnd, _hasUploaded, _showListEdelivery, messageId and
 * waitingForUpo stop each step from repeating across repeated events, and outcomes leave through
 * SendDataStatus.
 */
using solvetra.classes.Helpers;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Web;
using System.Windows.Forms;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;
using Newtonsoft.Json;
using System.Security.Principal;
using MessageBox = solvetra.WebActivity.MessageBox;

namespace solvetra.projects.eDelivery
{
    class EDelivery : solvetra.classes.AppClasses.WebviewProgressForm, IProject
    {
        /// <summary>
        /// Task id from the send response; it stays empty until the first send is seen, which stops
        /// the send branch from capturing a second id and gates the sent-list matching.
        /// </summary>
        private string messageId = "";
        /// <summary>
        /// Set once the received-folder button has been clicked after sending; cleared when the
        /// sent list lacks the message.
        /// </summary>
        bool waitingForUpo = false;
        bool _statusSent = false;
        /// <summary>
        /// Set on the first mailbox-list response so the mailbox choice happens only once.
        /// </summary>
        bool _showListEdelivery = false;
        private solvetra.WebActivity.LoginService.StandardLogin standardLogin;
        private EDeliveryModel eDeliveryModel;
        private readonly solvetra.ParamsParser.EDeliveryParser eDeliveryParser;
        private bool _isWarningHandled = false;
        /// <summary>
        /// Guarded by _uploadLock so attachments are pushed into the page only once.
        /// </summary>
        private bool _hasUploaded = false;

        private readonly string _eDeliveryBaseUrl = Project.url("https://edoreczenia.gov.pl/");
        private readonly object _uploadLock = new object();
        private const string FirstButtonSelector = "gds-button.d-block.mt-15";
        private const string NewMessageButton = "button.gds-button.gds-button--primary";
        /// <summary>
        /// Keeps the parsed model and the parser, and makes the app's base address the starting
        /// source.
        /// </summary>
        public EDelivery(solvetra.ParamsParser.EDeliveryParser param) : base(80000)
        {
            eDeliveryModel = param.Model;
            sourceUrl = _eDeliveryBaseUrl;
            eDeliveryParser = param;
        }
        void IProject.Start()
        {
            Init();
        }
        /// <summary>
        /// Sets the window title, centring and first progress text with the browser hidden before
        /// the base start runs.
        /// </summary>
        public override bool Start()
        {
            SystemVersion.Show();
            StartPosition = FormStartPosition.CenterScreen;
            Progress(0, "Wczytywanie strony");
            Title = $"e-Doręczenia";
            HideBrowser();
            return base.Start();
        }

        /// <summary>
        /// The WebView must be initialised before CoreWebView2 is used, so login setup and handler
        /// wiring follow the awaited initWebview. The "*" filter for all resource contexts is what
        /// makes WebResourceRequested fire for every request; responses are watched through
        /// WebResourceResponseReceived.
        /// </summary>
        protected override async void InitializeComponent()
        {
            base.InitializeComponent();
            await initWebview();
            standardLogin = new solvetra.WebActivity.LoginService.StandardLogin(this, eDeliveryParser);
            standardLogin.HandleLoginSteps();
            webView2.CoreWebView2.NavigationCompleted += CheckUrl;
            webView2.CoreWebView2.AddWebResourceRequestedFilter("*", CoreWebView2WebResourceContext.All);
            webView2.CoreWebView2.WebResourceRequested += WebResourceRequestedHandler;
            webView2.CoreWebView2.WebResourceResponseReceived += WebResourceResponseReceivedHandler;
            HideBrowser();
        }
        
        /// <summary>
        /// Runs after every completed navigation, so each step below must tolerate repeats. The
        /// script loader and the warning handler are async void and are not awaited, so they run
        /// alongside the URL checks.
        /// </summary>
        private async void CheckUrl(object sender, CoreWebView2NavigationCompletedEventArgs e)
        {
            string currentUrl = webView2.CoreWebView2.Source;

            LoadJsScript();

            if (!_isWarningHandled)
                HandleAndHideWarningInfo();

            // An address of the form base + "?state" only moves progress to 30 and keeps the
            // browser hidden; the mailbox choice itself happens in the response handler.
            if (currentUrl.Contains(_eDeliveryBaseUrl + "?state"))
            {
                Progress(30, "Wybieranie skrzynki");
                HideBrowser();
            }
            if (currentUrl.Contains(_eDeliveryBaseUrl + "aplikacja/"))
            {
                HideBrowser();
                // isEnd is set once the form has been filled, so later navigations inside the app
                // neither fill the form nor upload again.
                if (isEnd)
                    return;

                Progress(50, "Wypełnianie pisma");
                if (await webViewTools.WaitForDynamicElement(NewMessageButton, 0))
                    await webViewTools.clickElementBySelector(NewMessageButton);
                if (await webViewTools.WaitForDynamicDiv("class", "new-message-container", 0))
                {
                    await webViewTools.SetInputBySelector("input#searchInput", eDeliveryModel.AddressUri);
                    await webViewTools.SetValueInTextarea("message-content-container mt-20", eDeliveryModel.Message, "class");
                    await webViewTools.SetInputBySelector("app-input-text.ng-pristine input", eDeliveryModel.Symbol, "class");
                    await webViewTools.SetInputBySelector("div.topic-input.w-100 input", eDeliveryModel.Topic);
                    Progress(90, "Załączanie plików");
                    await UploadFiles(eDeliveryModel.Attachments);
                    Progress(100, "Wysyłka pisma");
                    // Fires a bubbling input event on the message textarea so that page listeners
                    // pick up the content written earlier through SetValueInTextarea.
                    await webView.ExecuteScriptAsync(@"
                        const textarea = document.getElementById('message-content');
                        if (textarea) {
                                textarea.dispatchEvent(new Event('input', { bubbles: true }));
                        }
                    ");
                    // The browser is shown before the check so the user sees the filled form;
                    // isEnd is set before validation, so even a failed check is not retried on the
                    // next navigation.
                    ShowBrowser();
                    var uploadedFiles = await CheckUploadedFiles();
                    isEnd = true;
                    // ValidateFiles returns false when either list holds a message; the status
                    // reports both lists.
                    if (!ValidateFiles(uploadedFiles, eDeliveryModel.Attachments, out List<string> missingFiles, out List<string> warningFiles))
                    {
                        if (missingFiles.Any() == true || warningFiles.Any() == true)
                            SendDataStatus("err", 400, string.Join(Environment.NewLine, missingFiles) + "\n" + string.Join(Environment.NewLine, warningFiles));
                        return;
                    }
                } // wyszukanie skrzynki
            } // wypełnianie pisma

        }


        /// <summary>
        /// Injects the embedded script again on each navigation, because a new document does not
        /// keep script run in the previous one.
        /// </summary>
        private async void LoadJsScript()
        {
            if (webView != null)
            {
                string script = EmbeddedResourceReader.ReadEmbeddedResource("solvetra.projects.eTaxOffice.ETaxScripts.js");
                await webView.ExecuteScriptAsync(script);
            }
        }

        /// <summary>
        /// Polls for the warning modal every 500 ms for up to 5000 ms of delay, at most ten rounds,
        /// and clicks the page body once the modal is found. _isWarningHandled then stops later
        /// navigations from polling again; a timeout leaves it false, so the next navigation tries
        /// again.
        /// </summary>
        private async void HandleAndHideWarningInfo()
        {
            int elapsed = 0;
            if (webView != null)
            {
                while (elapsed < 5000)
                {
                    if (await webViewTools.WaitForDynamicDiv("class", "warning-modal set-focus ng-tns-c18-3 ng-trigger ng-trigger-flyInOut ng-star-inserted",1))
                    {
                        string clickScript = @"document.body.click();";
                        await webView.ExecuteScriptAsync(clickScript);
                        _isWarningHandled = true;
                        break;
                    }
                    await Task.Delay(500);
                    elapsed += 500;
                }
            }
        }
        /// <summary>
        /// The lock guards only the check-and-set of _hasUploaded, since await can't run inside a
        /// lock. The flag is set before any file is sent, so a second call returns at once even
        /// while the first is still uploading.
        /// </summary>
        private async Task UploadFiles(List<string> filePaths)
        {
            lock (_uploadLock)
            {
                if (_hasUploaded) return;
                _hasUploaded = true;
            }

            // Paths that do not exist are skipped here, while ValidateFiles expects every path, so
            // a skipped file later shows up as missing.
            var filesContent = eDeliveryModel.Attachments
                .Where(File.Exists)
                .Select(filePath => new
                {
                    Name = Path.GetFileName(filePath),
                    Content = Convert.ToBase64String(File.ReadAllBytes(filePath))
                })
                .ToList();

            if (!filesContent.Any()) return;

            foreach (var file in filesContent)
            {
                Progress(90, "Dodawanie pliku - " + file.Name);
                // The name is JSON-encoded into a quoted, escaped JavaScript string; the Base64
                // content uses only letters, digits, '+', '/' and '=', so single quotes can hold
                // it as it is.
                await webView.ExecuteScriptAsync($"eFile.uploadFileToWebView({JsonConvert.SerializeObject(file.Name)}, '{file.Content}');");
            }



        }



        /// <summary>
        /// A string result comes back JSON-quoted with escaped inner quotes, so the outer quotes
        /// are trimmed and Regex.Unescape restores the inner JSON; for example, a quoted
        /// [{\"file\":\"a.pdf\"}] becomes [{"file":"a.pdf"}]. A null result stays an empty list.
        /// </summary>
        private async Task<List<UploadedFileInfo>> CheckUploadedFiles()
        {
            string script = "eFile.checkUploadedFiles();";
            string result = await webView.ExecuteScriptAsync(script);
            var filesStatus = new List<UploadedFileInfo>();
            result = Regex.Unescape(result.Trim('"'));
            if (result != null && result != "null")
            {
                filesStatus = JsonConvert.DeserializeObject<List<UploadedFileInfo>>(result);
            }
            return filesStatus;
        }

        /// <summary>
        /// Collects three kinds of error: a count mismatch, uploaded names missing from the
        /// expected list, and expected names missing from the upload. It also collects per-file
        /// warnings from the page. Expected [a.pdf, b.pdf] against uploaded [a.pdf] yields the
        /// count error and the b.pdf error, so the result is false; a warning on its own also makes
        /// the result false. Names are compared exactly, case included.
        /// </summary>
        private bool ValidateFiles(List<UploadedFileInfo> uploadedFiles, List<string> filePaths,
            out List<string> errorMessages, out List<string> warningMessages)
        {
            errorMessages = new List<string>();
            warningMessages = new List<string>();
            var expectedFileNames = filePaths.Select(path => Path.GetFileName(path)).ToList();

            if (uploadedFiles.Count != expectedFileNames.Count)
                errorMessages.Add($"Ilość plików nie zgadza się. Dodane pliki w formularzu: {uploadedFiles.Count}, przekazane pliki do solveTra: {expectedFileNames.Count}");

            foreach (var uploaded in uploadedFiles)
            {
                if (!expectedFileNames.Contains(uploaded.FileName))
                    errorMessages.Add($"Plik {uploaded.FileName} nie został znaleziony w liście plików.");
                if (uploaded.HasWarning)
                    warningMessages.Add($"Plik {uploaded.FileName} ma ostrzeżenie: {uploaded.WarningContent}");
            }

            foreach (var fileName in expectedFileNames)
            {
                if (!uploadedFiles.Any(u => u.FileName == fileName))
                    errorMessages.Add($"Plik {fileName} jest na liście plików przekazanych do solveTra, ale nie został znaleziony w dodanych plikach w formularzu.");
            }

            return !errorMessages.Any() && !warningMessages.Any();
        }


        /// <summary>
        /// Logs the message, then passes type, status code and message as JSON to
        /// ThreadAbortFunction together with 0.
        /// </summary>
        private void SendDataStatus(string type, int status, string message)
        {
            GeneralScriptureStatus dataStatus = new GeneralScriptureStatus();
            dataStatus.status = status;
            dataStatus.value = message;
            dataStatus.type = type;
            SaveFileLog(message, true);
            ThreadAbortFunction(0, JsonConvert.SerializeObject(dataStatus));

        }

        private async void WebResourceResponseReceivedHandler(object sender, CoreWebView2WebResourceResponseReceivedEventArgs e)
        {
            var request = e.Request;
     
            

            // Handles only the first authorized-addresses response that arrives while
            // _showListEdelivery is still clear.
            if (request.Method == "POST" && request.Uri.Contains("/api/spdp/v1/discoveryPlus/authorizedAddresses") && !_showListEdelivery)
            {
                using var stream = await e.Response.GetContentAsync();
                using var reader = new StreamReader(stream);
                var addressData = await reader.ReadToEndAsync();
                var receivedMessageData = JsonConvert.DeserializeObject<EDeliveryAddressList>(addressData);
                // The appended blank entry survives the null filter because its address is empty
                // rather than null, and its empty description sorts before any non-empty one. With
                // one real mailbox the list therefore has two entries and that mailbox is taken
                // without asking. A list holding only the blank entry fails the check below with
                // status 100.
                receivedMessageData.eDeliveryAddressData.Add(new EDeliveryAddressData { EDADescription = "", eDeliveryAddress = "" });
                var sortedAddresses = receivedMessageData.eDeliveryAddressData.Where(x=>(x.eDeliveryAddress!=null)).OrderBy(x => x.EDADescription).ToList();
                _showListEdelivery = true;
                if (!sortedAddresses.Any(x => !string.IsNullOrEmpty(x.eDeliveryAddress)))
                {
                    SendDataStatus("err", 100, "Lista dostępnych skrzynek jest pusta");
                    return;
                }

                var messageBox = new MessageBox();
                // Both wait flags stay set while the mailbox is chosen and are cleared before
                // navigating to the chosen mailbox's inbox.
                standardLogin.waitForUser = true;
                WaitingForUserAction(true);
                string selectedEdel = "";


                if (sortedAddresses.Count == 2)
                {
                    var edel = sortedAddresses.FirstOrDefault(x => !string.IsNullOrEmpty(x.eDeliveryAddress));
                    if (edel == null)
                    {
                        SendDataStatus("err", 100, "Nie znaleziono żadnej skrzynki e-Doręczeń");
                        return;
                    }
                    selectedEdel = edel.eDeliveryAddress;
                    
                }
                else
                {
                    // With more mailboxes the user picks from a list that shows descriptions and
                    // returns the address; the blank entry is among the choices.
                    selectedEdel = messageBox.SelectFromList(sortedAddresses, "EDADescription", "eDeliveryAddress",
                      "Wybór skrzynki", "Wybierz skrzynkę, z której chcesz wysłać wiadomość.");
                }

                if (string.IsNullOrEmpty(selectedEdel))
                { 
                    SendDataStatus("err", 100, "Nie została wybrana żadna skrzynka");
                }
                standardLogin.waitForUser = false;
                WaitingForUserAction(false);

                webView.Navigate($"{getBaseUrl()}/aplikacja/{selectedEdel}/list/inbox");
            }
            // Captures the task id from the first send response only. After a one-second delay,
            // the button in the second catalogue entry is clicked once, guarded by waitingForUpo.
            // A body that fails to parse is only written to the console.
            if (request.Method == "POST" && request.Uri.Contains("/drafts/send") && string.IsNullOrEmpty(messageId))
            {
                try
                {
                    using var stream = await e.Response.GetContentAsync();
                    using var reader = new StreamReader(stream);
                    var responseContent = await reader.ReadToEndAsync();
                    var messageIdData = JsonConvert.DeserializeObject<MessageData>(responseContent);
                    messageId = messageIdData?.messageTaskId;
                    await Task.Delay(1000);
                    if (!waitingForUpo)
                    {
                        await webView.ExecuteScriptAsync(@"
                        var odebrane = document.querySelector('.catalogues.edor li:nth-child(2) app-link-button button');
                            if (odebrane) {
                                    odebrane.click();
                            }
                        ");
                        waitingForUpo = true;
                    }
                }
                catch (JsonException ex)
                {
                    Console.WriteLine("Błąd parsowania JSON: " + ex.Message);
                }
            }

            // Matches the sent-messages listing against the stored task id. A hit builds an HTML
            // summary of the sender, the first recipient, and the message id and date, reported
            // with status 200; a miss clears waitingForUpo.
            if (request.Method == "POST" && request.Uri.Contains("api/beuis/v2/messages?offset=0&limit=20&format=metadata&massMessagesGrouped=true&label=SENT&service=eDelivery"))
            {
                if (!string.IsNullOrEmpty(messageId))
                {
                    using var stream1 = await e.Response.GetContentAsync();
                    using var reader1 = new StreamReader(stream1);
                    var responseContent1 = await reader1.ReadToEndAsync();
                    var receivedMessageData = JsonConvert.DeserializeObject<ReceivedMessageData>(responseContent1);
                    // Znajdź wysłaną wiadomość o tym samym messageTaskId
                    var targetMessage = receivedMessageData.Messages
                        .FirstOrDefault(x => x.MessageControlData.MessageTaskId == messageId);
                    string message;
                    if (targetMessage != null)
                    {

                        var to = targetMessage.MessageMetadata.To.FirstOrDefault();
                        message = $@"<span class='naglowek'>Nadawca</span><br>" +
                          $@"<span class='element'>Adres do e-doręczeń nadawcy:</span> {targetMessage.MessageMetadata.From.EDeliveryAddress}<br>" +
                          $@"<span class='element'>Dane nadawcy:</span> {targetMessage.MessageMetadata.From.Contributor.CompanyName}" +
                          $@"<br><br><br><span class='naglowek'>Adresat</span><br>" +
                          $@"<span class='element'>Adres do e-doręczeń adresata:</span> {to.EDeliveryAddress}<br>" +
                          $@"<span class='element'>Dane adresata:</span> {to.Contributor.CompanyName}" +
                          $@"<br><br><br><span class='naglowek'>Dane wiadomości<br></span>" +
                          $@"<span class='element'>Identyfikator wiadomości:</span> {targetMessage.MessageMetadata.MessageId}<br>" +
                          $@"<span class='element'>Data:</span> {targetMessage.MessageMetadata.SubmissionDate.ToString()}" +
                          $@"<br>";
                        SendDataStatus("value", 200, message);
                        return;

                    }
                    else waitingForUpo = false;
                }
            }
        }
        private async void WebResourceRequestedHandler(object sender, CoreWebView2WebResourceRequestedEventArgs e)
        {
            var request = e.Request;
           
        }

    
    }
    /// <summary>
    /// Body of the send response; only the task id is read.
    /// </summary>
    public class MessageData
    {
        public string messageTaskId { get; set; }
    }

    /// <summary>
    /// One mailbox in the authorized-addresses response; the handler reads only its address and
    /// description.
    /// </summary>
    public class EDeliveryAddressData
    {
        public string eDeliveryAddress { get; set; }
        public string EDADescription { get; set; }
        public string EDARelationshipStatus { get; set; }
        public string userRole { get; set; }
        public string context { get; set; }
        public string EDAStatus { get; set; }
        public DateTime? validTo { get; set; }
        public string additionalData { get; set; }
        public string professionalTitle { get; set; }
        public string legalForm { get; set; }
        public string notification { get; set; }
        public string organizationEpuapId { get; set; }
        public string organizationFullName { get; set; }
        public string oidcApiUrl { get; set; }
        public string uaApiUrl { get; set; }
        public string providerName { get; set; }
    }

    public class EDeliveryAddressList
    {
        public List<EDeliveryAddressData> eDeliveryAddressData { get; set; }
    }

    public class ReceivedMessageData
    {
        public List<Message> Messages { get; set; }
    }

    public class Message
    {
        public MessageControlData MessageControlData { get; set; }
        public MessageMetadata MessageMetadata { get; set; }
    }

    public class MessageControlData
    {
        public string MessageTaskId { get; set; }
        public bool MassMessage { get; set; }
        public bool Opened { get; set; }
        public string Status { get; set; }
        public string StatusDescription { get; set; }
        public string MessageType { get; set; }
        public List<LabelData> Labels { get; set; }
    }

    public class LabelData
    {
        public string Label { get; set; }
        public string MessageLocation { get; set; }
    }

    public class MessageMetadata
    {
        public Participant From { get; set; }
        public List<Participant> To { get; set; }
        public string Subject { get; set; }
        public string MessageId { get; set; }
        public string ThreadId { get; set; }
        public string CaseId { get; set; }
        public DateTime Timestamp { get; set; }
        public DateTime SubmissionDate { get; set; }
        public string ShippingService { get; set; }
        public Dictionary<string, object> AdditionalData { get; set; }
        public string Service { get; set; }
    }

    public class Participant
    {
        public string EDeliveryAddress { get; set; }
        public Contributor Contributor { get; set; }
    }

    public class Contributor
    {
        public string CompanyName { get; set; }
    }

    /// <summary>
    /// Letter data from the parser: recipient address, topic, symbol, message body and attachment
    /// paths.
    /// </summary>
    internal class EDeliveryModel
    {
        public string AddressUri { get; set; }
        public string AddressDescription { get; set; }
        public string Topic { get; set; }
        public string Symbol { get; set; }
        public string Message { get; set; }
        public string CaseIdentifier { get; set; }
        public List<string> Attachments { get; set; }
    }

    /// <summary>
    /// Per-file entry from the page's upload check, with the JSON names mapped onto the properties.
    /// </summary>
    public class UploadedFileInfo
    {
        [JsonProperty("file")]
        public string FileName { get; set; }

        [JsonProperty("hasWarning")]
        public bool HasWarning { get; set; }

        [JsonProperty("warningContent")]
        public string WarningContent { get; set; }
    }
}
