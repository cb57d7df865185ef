using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using Newtonsoft.Json;
using OpenQA.Selenium;
using solvetra;
using solvetra.BrowserDetect;
using solvetra.CalvitroClasses;
using solvetra.classes.Helpers;
using solvetra.ParamsParser;
using solvetra.projects.eDelivery;
using solvetra.WebActivity.LoginService;
using solvetra.WebDriverCreator;
using Xunit;

namespace Security.Tests.Portal
{
	/// <summary>
	/// The rules and error paths the portal workflows rest on.
	/// </summary>
	[Collection("Portal")]
	public class PortalRuleTests
	{
		[Fact]
		public void StartPicksTheWorkflowAndPointsThePortalAddressesAtTheSetting()
		{
			using (var run = new PortalRun())
			{
				string paramsPath = run.Write("params.json", "{\"filePath\": \"/tmp/dokument.xml\", \"portalUrl\": \"http://127.0.0.1:9/\"}");
				var project = Assert.IsType<EZus>(Program.Create(new[] { "EZus", paramsPath }));
				Assert.Equal("default", project.ParamsParser.browser);
				Assert.Equal("/tmp/dokument.xml", project.ParamsParser.filePath);
				Assert.Equal("http://127.0.0.1:9/portal/obszar-ogolny.npi#OBW0031", Project.url("https://www.zus.pl/portal/obszar-ogolny.npi#OBW0031"));
				Assert.Throws<ArgumentException>(() => Program.Create(new[] { "ePUAP", paramsPath }));
				Assert.Throws<ArgumentException>(() => Program.Create(new[] { "EZus" }));
				Assert.Throws<FileNotFoundException>(() => Program.Create(new[] { "EZus", paramsPath + ".missing" }));
				Project.portalUrl = "";
				Assert.Equal("https://www.zus.pl/portal/eplMain.npi", Project.url("https://www.zus.pl/portal/eplMain.npi"));
			}
		}

		[Fact]
		public void LoginRefusedByThePortalFailsAtOnce()
		{
			using (var run = new PortalRun())
			{
				var browser = run.Browser();
				browser.Navigate().GoToUrl(run.Server.BaseUrl + "/portal/eplMain.npi");
				var started = DateTime.Now;
				Assert.False(Login.Start(browser, new EZusParser { login = "jan", password = "wrong" }, "standard", "mainBorderContainer"));
				Assert.True(DateTime.Now - started < TimeSpan.FromSeconds(30));
				Assert.Contains("login refused for jan", run.ReceivedText);
				Assert.Contains("Login refused by the portal", run.Log);
			}
		}

		[Fact]
		public void NoDriverForABrowserThatIsNotInstalled()
		{
			using (var run = new PortalRun())
			{
				Assert.Null(new Creator(new Detector().getBrowsers(), "", "firefox", new Dictionary<string, string>()).getWebDriver());
				Assert.Contains("Browser not available: firefox", run.Log);
			}
		}

		[Fact]
		public void DownloadWaitEndsOnlyOnceThePartialFileIsGone()
		{
			using (var run = new PortalRun())
			{
				string file = run.Write("download/umowa.txt", "podpisany");
				string partial = run.Write("download/umowa.txt.crdownload", "");
				Assert.Throws<TimeoutException>(() => FileOperations.WaitForFileDownload(file, 1));
				File.Delete(partial);
				FileOperations.WaitForFileDownload(file, 1);
			}
		}

		[Fact]
		public void AttachmentUploadFailsWhenThePortalRefusesIt()
		{
			using (var run = new PortalRun())
			{
				var request = (HttpWebRequest)WebRequest.Create(run.Server.BaseUrl + "/nforms/api/PismoOgolneDoPodmiotuPublicznego/4.0.32/attachments/file/ZalacznikiDoPismaPlik_id_0");
				request.Method = "POST";
				Assert.False(new GeneralFunctions().HttpUploadFile(request, run.Write("wniosek.pdf", "%PDF-1.4"), "upfile", "application/octet-stream"));
				Assert.Contains("(401) Unauthorized", run.Log);
			}
		}

		[Fact]
		public void EDeliveryScriptPutsTheFilesIntoThePageAndReportsThem()
		{
			using (var run = new PortalRun())
			{
				var browser = run.Browser();
				browser.Navigate().GoToUrl("data:text/html,<input type='file' multiple>");
				var js = (IJavaScriptExecutor)browser;
				js.ExecuteScript(EmbeddedResourceReader.ReadEmbeddedResource("solvetra.projects.eTaxOffice.ETaxScripts.js"));
				js.ExecuteScript("eFile.uploadFileToWebView('pismo.txt', btoa('hello')); eFile.uploadFileToWebView('zal.pdf', btoa('%PDF'));");
				var files = JsonConvert.DeserializeObject<List<UploadedFileInfo>>((string)js.ExecuteScript("return eFile.checkUploadedFiles();"));
				Assert.Equal(new[] { "pismo.txt", "zal.pdf" }, files.Select(f => f.FileName));
				Assert.Equal(5L, js.ExecuteScript("return document.querySelector('input').files[0].size;"));
			}
		}
	}
}
