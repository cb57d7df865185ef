using System;
using System.IO;
using System.Windows.Forms;
using Microsoft.Web.WebView2.Core;
using Microsoft.Win32;
using PELSANIA.RALSAVEL.RD.Base;
using PELSANIA.RALSAVEL.RD.SIG.API.Enumerators;
using PELSANIA.RALSAVEL.RD.SIG.API.Schemes;
using PELSANIA.RALSAVEL.RD.SIG.UI.Extensions;
using PELSANIA.RALSAVEL.RD.SIG.UI.TrustedProfile.Enumerators;
using Browser = Microsoft.Web.WebView2.WinForms.WebView2;

namespace PELSANIA.RALSAVEL.RD.SIG.UI.TrustedProfile.Forms;

/// <summary>
/// The trusted-profile dialog: the signing service's pages in an embedded WebView2 browser. The user
/// uploads the document, signs in and signs there; the signed document the service hands back for
/// download is written to the output, and the dialog closes with OK. The runtime is checked first.
/// </summary>
public class SignerForm : Form
{
	/// <summary>The oldest WebView2 runtime the dialog runs on (the first release of the control's API).</summary>
	public static readonly Version MinimumRuntimeVersion = new Version(86, 0, 616, 0);

	public Parameters Parameters { get; }
	public bool SignSuccess { get; private set; }
	public WebPageStage Stage { get; private set; } = WebPageStage.Unknown;
	private readonly string fileNameToSign;
	private readonly string fileNameSigned;
	private readonly Stream streamSigned;
	private readonly string temporaryFolder;
	private readonly Browser browser;
	private readonly Label labelStage;

	public SignerForm(RegistryKey settingKey, Parameters parameters, string fileNameToSign, string fileNameSigned = "", ContentType contentType = ContentType.Nieznany)
		: this(parameters)
	{
		if (!File.Exists(fileNameToSign))
			throw new FileNotFoundException(fileNameToSign);
		this.fileNameToSign = fileNameToSign;
		this.fileNameSigned = string.IsNullOrEmpty(fileNameSigned) ? fileNameToSign : fileNameSigned;
	}

	/// <summary>The buffer is put in a file of the attachment's name, for the page's upload.</summary>
	public SignerForm(RegistryKey settingKey, Parameters parameters, Stream streamToSign, Stream streamSigned, string attachmentFileName, ContentType contentType = ContentType.Nieznany)
		: this(parameters)
	{
		temporaryFolder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(temporaryFolder);
		fileNameToSign = Path.Combine(temporaryFolder, Path.GetFileName(attachmentFileName));
		using (FileStream file = File.Create(fileNameToSign))
			streamToSign.CopyTo(file);
		this.streamSigned = streamSigned;
	}

	private SignerForm(Parameters parameters)
	{
		Utilities.WebView2.Check(MinimumRuntimeVersion);
		Parameters = parameters;
		Text = "Profil zaufany";
		ClientSize = new System.Drawing.Size(1000, 700);
		browser = new Browser { Dock = DockStyle.Fill };
		labelStage = new Label { Dock = DockStyle.Bottom, Height = 24 };
		Controls.Add(browser);
		Controls.Add(labelStage);
		Shown += SignerForm_ShownAsync;
		this.InheritIconAndTitle();
	}

	private async void SignerForm_ShownAsync(object sender, EventArgs e)
	{
		try
		{
			CoreWebView2Environment environment = await CoreWebView2Environment.CreateAsync(Utilities.WebView2.BrowserExecutableFolder, Utilities.WebView2.BrowserCacheFolder);
			await browser.EnsureCoreWebView2Async(environment);
			browser.CoreWebView2.DownloadStarting += CoreWebView2_DownloadStarting;
			browser.NavigationCompleted += (s, a) => ShowStage(browser.Source.GetWebPageStage());
			ShowStage(WebPageStage.Upload);
			browser.CoreWebView2.Navigate(WebPageStage.Upload.Url().AbsoluteUri);
		}
		catch (Exception ex)
		{
			MessageBox.Show(ex.Message, "Uwaga!", MessageBoxButtons.OK, MessageBoxIcon.Warning);
			DialogResult = DialogResult.Abort;
		}
	}

	private void ShowStage(WebPageStage stage)
	{
		Stage = stage;
		labelStage.Text = stage == WebPageStage.Upload ? $"Dodaj dokument: {fileNameToSign}" : stage.Description();
	}

	/// <summary>The signed document is saved beside the input and then written to the output.</summary>
	private void CoreWebView2_DownloadStarting(object sender, CoreWebView2DownloadStartingEventArgs e)
	{
		string downloaded = Path.Combine(Path.GetDirectoryName(fileNameToSign), Guid.NewGuid().ToString("N") + Path.GetExtension(e.ResultFilePath));
		e.ResultFilePath = downloaded;
		e.Handled = true;
		e.DownloadOperation.StateChanged += (s, a) =>
		{
			if (e.DownloadOperation.State != CoreWebView2DownloadState.Completed)
				return;
			if (streamSigned != null)
				using (FileStream file = File.OpenRead(downloaded))
					file.CopyTo(streamSigned);
			else
				File.Copy(downloaded, fileNameSigned, true);
			File.Delete(downloaded);
			SignSuccess = true;
			DialogResult = DialogResult.OK;
		};
	}

	protected override void Dispose(bool disposing)
	{
		if (disposing && temporaryFolder != null && Directory.Exists(temporaryFolder))
			Directory.Delete(temporaryFolder, true);
		base.Dispose(disposing);
	}
}
