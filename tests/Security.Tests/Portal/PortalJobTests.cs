using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Xml;
using OpenQA.Selenium;
using OpenQA.Selenium.Support.UI;
using Xunit;

namespace Security.Tests.Portal
{
	/// <summary>
	/// Each workflow of solvetra.exe, started as its users start it, against the portal stand-in in headless
	/// Chromium; the test plays the user where the workflow hands the browser over.
	/// </summary>
	[Collection("Portal")]
	public class PortalJobTests
	{
		private const string Kedu = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><KEDU><ZUSDRA/><ZUSRCA/></KEDU>";

		[Fact]
		public void EPayerImportsTheKeduFileAndEndsWhenTheUserClosesTheBrowser()
		{
			using (var run = new PortalRun())
			{
				run.Start("EPayer", new Dictionary<string, object> { { "filePath", run.Write("kedu.xml", Kedu) } });
				run.WaitFor(() => run.Log.Contains("Progress 100% - done"), "the import");
				Assert.Contains("payer: imported KEDU kedu.xml: ZUSDRA, ZUSRCA", run.ReceivedText);
				Assert.Contains("ZUSRCA", run.User.FindElement(By.TagName("table")).Text);
				Assert.StartsWith("Wybierz formularz", run.User.FindElement(By.Id("solvetra-alert")).Text);
				run.User.Close();
				Assert.True(run.Program.WaitForExit(30000), "the program did not end with the browser");
				Assert.Contains("Browser closed", run.Log);
			}
		}

		[Fact]
		public void EZusImportsTheDocumentAsTheChosenRoleAndAddsTheAttachments()
		{
			using (var run = new PortalRun())
			{
				run.Write("attachments/zal1.txt", "pierwszy");
				run.Write("attachments/zal2.txt", "drugi");
				run.Start("EZus", new Dictionary<string, object> { { "filePath", run.Write("dokument.xml", Kedu) }, { "attachmentsPath", Path.Combine(run.Folder, "attachments") } });
				run.WaitFor(() => run.User.FindElements(By.CssSelector("#importButton.dijitButton:not(.dijitButtonDisabled)")).Count > 0, "the document read");
				new SelectElement(run.User.FindElement(By.Id("rola"))).SelectByText("Płatnik");
				run.User.FindElement(By.XPath("//span[@aria-label='Importuj dokumenty Importuj']")).Click();
				run.WaitFor(() => run.Log.Contains("Progress 100%"), "the end of the workflow");
				Assert.Contains("Message shown successfully", run.Log);
				Assert.Contains("documents: imported dokument.xml (KEDU) as Płatnik", run.ReceivedText);
				Assert.Contains("documents: attachment zal1.txt (8 bytes)", run.ReceivedText);
				Assert.Contains("documents: attachment zal2.txt (5 bytes)", run.ReceivedText);
			}
		}

		[Fact]
		public void FileSignReplacesTheFileWithTheSignedOne()
		{
			using (var run = new PortalRun())
			{
				string file = run.Write("sign/umowa.txt", "Umowa najmu");
				run.Start("FileSign", new Dictionary<string, object> { { "filePath", file } });
				Assert.True(run.Program.WaitForExit(120000), "FileSign did not end");
				Assert.Equal(0, run.Program.ExitCode);
				Assert.Equal("OK", run.Result.Trim());
				var signed = new XmlDocument();
				signed.Load(file);
				using (var sha = SHA256.Create())
					Assert.Equal(Convert.ToBase64String(sha.ComputeHash(System.Text.Encoding.UTF8.GetBytes("Umowa najmu"))), signed.DocumentElement.GetAttribute("sha256"));
				Assert.Equal("jan", signed.DocumentElement.GetAttribute("signer"));
			}
		}

		[Fact]
		public void FileSignKeepsTheFileWhenTheSignedOneIsNotDownloaded()
		{
			using (var run = new PortalRun())
			{
				string file = run.Write("sign/umowa.txt", "Umowa najmu");
				run.Start("FileSign", new Dictionary<string, object> { { "filePath", file } });
				run.WaitFor(() => run.Log.Contains("File signed successfully"), "the signature");
				// the portal goes away before the signed file is downloaded
				run.Server.Dispose();
				Assert.True(run.Program.WaitForExit(120000), "FileSign did not end");
				Assert.Contains("Can't download file", run.Log);
				Assert.NotEqual("OK", run.Result.Trim());
				Assert.Equal("Umowa najmu", File.ReadAllText(file));
			}
		}

		[Fact]
		public void GeneralScriptureFilesTheLetterWithAttachmentsAndWaitsForTheUsersSignature()
		{
			using (var run = new PortalRun())
			{
				run.Write("attachments/wniosek.pdf", "%PDF-1.4");
				run.Start("GeneralScripture", Letter(run, "/USTestowo/SkrytkaESP"));
				run.WaitFor(() => run.Log.Contains("Progress 80%"), "the letter upload");
				Assert.Contains("letters: saved \"Zwrot nadpłaty\" (Wniosek) to Urząd Skarbowy w Testowie from Jan Kowalski with 1 attachments: wniosek.pdf", run.ReceivedText);
				run.User.FindElement(By.Id("podpisz")).Click();
				Assert.True(run.Program.WaitForExit(120000), "GeneralScripture did not end");
				Assert.Equal("OK", run.Result.Trim());
				Assert.Contains("letters: letter \"Zwrot nadpłaty\" signed and sent to Urząd Skarbowy w Testowie", run.ReceivedText);
			}
		}

		[Fact]
		public void GeneralScriptureReportsAnAddresseeThePortalDoesNotKnow()
		{
			using (var run = new PortalRun())
			{
				run.Start("GeneralScripture", Letter(run, "/Nieznany/SkrytkaESP"));
				run.WaitFor(() => run.Log.Contains("ERRORS occured while scraping AppStatus"), "the end of the workflow");
				Assert.Contains("Can't fiil and upload form", run.Log);
				Assert.Contains("Nie udało się wczytać danych urzędu: Urząd", run.Result);
				Assert.DoesNotContain("Nie udało się zapisać pisma w ePUAP", run.Result);
				Assert.DoesNotContain("letters: refused", run.ReceivedText);
			}
		}

		[Fact]
		public void EDeliveryRunsHereUpToStartingTheWebView()
		{
			using (var run = new PortalRun())
			{
				run.Start("EDelivery", new Dictionary<string, object> { { "Model", new { AddressUri = "AE:PL-12345-67890-ABCDE-12", Topic = "Pismo", Attachments = new string[0] } } });
				Assert.True(run.Program.WaitForExit(60000), "EDelivery did not end");
				Assert.Equal(1, run.Program.ExitCode);
				Assert.Contains("\"status\":500,\"value\":\"Nie udało się uruchomić przeglądarki WebView2", run.Result);
			}
		}

		private static Dictionary<string, object> Letter(PortalRun run, string departmentUri) => new Dictionary<string, object>
		{
			{ "departmentName", "Urząd" }, { "departmentUri", departmentUri }, { "attachmentsPath", Path.Combine(run.Folder, "attachments") },
			{ "signatureKind", "Wniosek" }, { "sgnatureTitle", "Zwrot nadpłaty" }, { "sgnatureDescription", "Proszę o \"zwrot\" nadpłaty." }
		};
	}
}
