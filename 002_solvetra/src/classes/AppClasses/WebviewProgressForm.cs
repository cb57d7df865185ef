using System;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;
using Newtonsoft.Json;
using solvetra.classes.EfileClasses;

namespace solvetra.classes.AppClasses {
    /// <summary>
    /// Window of the embedded-browser workflows: the step text, a progress bar and the web view, which is shown
    /// only when the user must act. A run ends (ThreadAbortFunction) with a JSON status in the result file; it
    /// ends with an error when it makes no progress for the given milliseconds while the user isn't asked.
    /// </summary>
    public class WebviewProgressForm : Form {
        public WebView2 webView2;
        public CoreWebView2 webView;
        public WebViewTools webViewTools;
        protected string sourceUrl;
        protected bool isEnd = false;
        private readonly int timeout;
        private DateTime lastProgress = DateTime.Now;
        private bool waitingForUser = false;
        private Label progressLabel;
        private ProgressBar progressBar;

        public WebviewProgressForm(int timeout) {
            this.timeout = timeout;
        }

        public string Title {
            get { return Text; }
            set { Text = value; }
        }

        public void Init() {
            InitializeComponent();
            Start();
        }

        public virtual bool Start() {
            Application.Run(this);
            return true;
        }

        protected virtual void InitializeComponent() {
            Size = new Size(1024, 768);
            webView2 = new WebView2 { Dock = DockStyle.Fill };
            progressBar = new ProgressBar { Dock = DockStyle.Top, Height = 20 };
            progressLabel = new Label { Dock = DockStyle.Top, Height = 30, TextAlign = ContentAlignment.MiddleCenter };
            Controls.Add(webView2);
            Controls.Add(progressBar);
            Controls.Add(progressLabel);
            Timer timer = new Timer { Interval = 1000 };
            timer.Tick += (sender, e) => {
                if (!waitingForUser && !webView2.Visible && (DateTime.Now - lastProgress).TotalMilliseconds > timeout) {
                    ThreadAbortFunction(1, status("err", 408, "Przekroczono czas oczekiwania na stronę"));
                }
            };
            timer.Start();
        }

        /// <summary>
        /// Starts the web view's browser and opens the start address.
        /// </summary>
        protected async Task initWebview() {
            try {
                await webView2.EnsureCoreWebView2Async();
                webView = webView2.CoreWebView2;
                webViewTools = new WebViewTools(webView);
                webView.Navigate(sourceUrl);
            } catch (Exception e) {
                SaveFileLog(e.ToString(), true);
                ThreadAbortFunction(1, status("err", 500, "Nie udało się uruchomić przeglądarki WebView2: " + e.Message));
            }
        }

        public void Progress(int percent, string text) {
            progressBar.Value = percent;
            progressLabel.Text = text;
            lastProgress = DateTime.Now;
            SaveFileLog("Progress " + percent + "% " + text, false);
        }

        public void HideBrowser() {
            webView2.Visible = false;
            lastProgress = DateTime.Now;
        }

        public void ShowBrowser() {
            webView2.Visible = true;
        }

        public void WaitingForUserAction(bool waiting) {
            waitingForUser = waiting;
            lastProgress = DateTime.Now;
        }

        public string getBaseUrl() {
            return new Uri(sourceUrl).GetLeftPart(UriPartial.Authority);
        }

        public void SaveFileLog(string message, bool error) {
            new LogWriter((error ? "ERROR " : "") + message);
        }

        /// <summary>
        /// Ends the run: the result goes to the result file and the program exits with the given code.
        /// </summary>
        public void ThreadAbortFunction(int exitCode, string result) {
            LogWriter.ResultFile(result);
            Environment.Exit(exitCode);
        }

        private static string status(string type, int code, string message) {
            return JsonConvert.SerializeObject(new GeneralScriptureStatus { type = type, status = code, value = message });
        }
    }
}
