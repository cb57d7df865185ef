using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Newtonsoft.Json;
using OpenQA.Selenium;
using OpenQA.Selenium.Chrome;
using PortalStandIn;
using solvetra;
using Xunit;

namespace Security.Tests.Portal
{
	/// <summary>
	/// A run of solvetra.exe against the portal stand-in, started as its users start it, and the user at its
	/// browser (attached through the browser's debugging port).
	/// </summary>
	public sealed class PortalRun : IDisposable
	{
		public readonly string Folder = Path.Combine(Path.GetTempPath(), "solvetra-test-" + Guid.NewGuid().ToString("N"));
		public readonly PortalServer Server;
		public readonly List<string> Received = new List<string>();
		public Process Program;
		private IWebDriver user;

		public PortalRun()
		{
			Directory.CreateDirectory(Folder);
			LogWriter.directory = Folder;
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			Server = new PortalServer(port, new Account { Login = "jan", Password = "secret" });
			Server.Received += m => { lock (Received) Received.Add(m); };
		}

		public string Profile => Path.Combine(Folder, "profile");
		public string Log => File.Exists(Path.Combine(Folder, LogWriter.LogFileName)) ? File.ReadAllText(Path.Combine(Folder, LogWriter.LogFileName)) : "";
		public string Result => File.Exists(Path.Combine(Folder, LogWriter.ResultFileName)) ? File.ReadAllText(Path.Combine(Folder, LogWriter.ResultFileName)) : "";
		public string ReceivedText { get { lock (Received) return string.Join("\n", Received); } }

		public string Write(string name, string text)
		{
			string path = Path.Combine(Folder, name);
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.WriteAllText(path, text);
			return path;
		}

		public Dictionary<string, string> BrowserParams() => new Dictionary<string, string>
		{
			{ "--headless", "" }, { "--no-sandbox", "" }, { "--disable-gpu", "" }, { "--disable-quic", "" }, { "--no-first-run", "" },
			{ "--disable-background-networking", "" }, { "--disable-component-update", "" }, { "--disable-sync", "" }, { "--user-data-dir", Profile }
		};

		/// <summary>
		/// Writes the params file (the stand-in's address and account, a headless browser, and the given entries)
		/// and starts the program in a process group of its own, so that its driver and browser end with it.
		/// </summary>
		public void Start(string workflow, Dictionary<string, object> entries, string password = "secret")
		{
			var all = new Dictionary<string, object> { { "browserParams", BrowserParams() }, { "login", "jan" }, { "password", password }, { "portalUrl", Server.BaseUrl } };
			foreach (var e in entries) all[e.Key] = e.Value;
			string paramsPath = Write("params.json", JsonConvert.SerializeObject(all));
			string exe = Path.Combine(Path.GetDirectoryName(new Uri(typeof(EPayer).Assembly.CodeBase).LocalPath), "solvetra.exe");
			Program = Process.Start(new ProcessStartInfo("setsid", $"mono \"{exe}\" {workflow} \"{paramsPath}\"") { UseShellExecute = false, WorkingDirectory = Folder });
		}

		public void WaitFor(Func<bool> done, string what, int seconds = 120)
		{
			for (var end = DateTime.Now.AddSeconds(seconds); !done(); Thread.Sleep(250))
				Assert.True(DateTime.Now < end, $"{what} did not happen.\nLog:\n{Log}\nPortal received:\n{ReceivedText}");
		}

		/// <summary>
		/// The user, at the browser the program drives.
		/// </summary>
		public IWebDriver User
		{
			get
			{
				if (user == null)
				{
					string portFile = Path.Combine(Profile, "DevToolsActivePort");
					WaitFor(() => File.Exists(portFile), "the browser start");
					var options = new ChromeOptions { DebuggerAddress = "127.0.0.1:" + File.ReadAllLines(portFile)[0] };
					user = new ChromeDriver(Service(), options);
				}
				return user;
			}
		}

		/// <summary>
		/// A headless browser of the test's own, for the pieces that run inside the program.
		/// </summary>
		public IWebDriver Browser()
		{
			var options = new ChromeOptions();
			foreach (var p in BrowserParams()) options.AddArgument(p.Value == "" ? p.Key : p.Key + "=" + p.Value);
			return user = new ChromeDriver(Service(), options);
		}

		private static ChromeDriverService Service()
		{
			var service = ChromeDriverService.CreateDefaultService("/usr/bin", "chromedriver");
			service.HideCommandPromptWindow = true;
			service.SuppressInitialDiagnosticInformation = true;
			return service;
		}

		public void Dispose()
		{
			try { user?.Quit(); } catch (Exception) { }
			if (Program != null)
				Process.Start(new ProcessStartInfo("kill", "-KILL -- -" + Program.Id) { UseShellExecute = false, RedirectStandardError = true }).WaitForExit();
			Server.Dispose();
			try { Directory.Delete(Folder, true); } catch (Exception) { }
		}
	}
}
