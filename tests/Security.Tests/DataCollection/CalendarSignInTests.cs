using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using BatteryCalender.Calender;
using BatteryCalender.Helper;
using Canlender;
using CalendarServer;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using Security.Tests.Http;
using Xunit;

namespace Security.Tests.DataCollection
{
	/// <summary>
	/// Calendar B signs in through the browser stand-in (stubs/Browser) on the calendar
	/// stand-in (stubs/CalendarServer), then scans its events on the timer.
	/// </summary>
	[Collection("DeviceService")]
	public class CalendarSignInTests : IClassFixture<CalendarSignInTests.Service>, IDisposable
	{
		/// <summary>
		/// One calendar stand-in for the class: GCalender reads its endpoints once per process.
		/// </summary>
		public class Service : IDisposable
		{
			public readonly CalendarEndpoint Server = new CalendarEndpoint(Loopback.FreePort())
			{
				ClientID = Constant.G_CLIENTID_PST,
				ClientSecret = Constant.G_CLIENTS_SECRECT_PST
			};
			private readonly string _path = Environment.GetEnvironmentVariable("PATH");

			public Service()
			{
				// The patched sign-in starts "msedge.exe", found on PATH.
				var browser = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../stubs/Browser"));
				Environment.SetEnvironmentVariable("PATH", browser + ":" + _path);
				Environment.SetEnvironmentVariable("GOOGLE_CALENDAR_BASE_URI", Server.CalendarURL);
			}

			public void Dispose()
			{
				Environment.SetEnvironmentVariable("PATH", _path);
				Environment.SetEnvironmentVariable("GOOGLE_CALENDAR_BASE_URI", null);
				Server.Dispose();
			}
		}

		private readonly CalendarEndpoint _server;
		private readonly Controller _controller = new Controller();

		public CalendarSignInTests(Service service)
		{
			_server = service.Server;
			DeleteTokens();
			using (var key = Registry.LocalMachine.CreateSubKey(Constant.CALENDER_REG_PATH))
			{
				key.SetValue("google_auth_uri", _server.BaseURL + "/authorize");
				key.SetValue("google_token_uri", _server.BaseURL + "/token");
				key.SetValue(Constant.SCAN_INTERVAL_NAME, 1, RegistryValueKind.DWord);
			}
			_controller.Init();
		}

		public void Dispose()
		{
			_controller.StopCalender();
			Registry.LocalMachine.DeleteSubKeyTree(Constant.CALENDER_REG_PATH, false);
			Constant.SCAN_INTERVAL = 900;
			DeleteTokens();
		}

		private static void DeleteTokens()
		{
			if (Directory.Exists(Constant.GOOGLE_MEETING_TOKEN_FOLDER))
				Directory.Delete(Constant.GOOGLE_MEETING_TOKEN_FOLDER, true);
			File.Delete(Constant.GOOGLE_MEETING_TOKEN_FOLDER + "\\loginname.login");
		}

		[Fact]
		public void SignInThroughTheBrowserThenTheTimedScanSavesTheMeeting()
		{
			var start = DateTimeOffset.FromUnixTimeSeconds(DateTimeOffset.UtcNow.ToUnixTimeSeconds()).AddHours(-1);
			lock (_server.Events)
				_server.Events.Add(new CalendarEvent { Summary = "Design review", Start = start, End = start.AddHours(3) });

			var res = _controller.StartCalenderScan("Googleカレンダー").Result;
			Assert.Equal((int)ResType.Success, res.State);
			Assert.True(_controller.IsLogin());

			string saved = "";
			for (var watch = Stopwatch.StartNew(); watch.Elapsed < TimeSpan.FromSeconds(30) && saved.Length < 3; Thread.Sleep(200))
				saved = RegistryHelperEx.GetMachineRegItemVal<string>(Constant.CALENDER_REG_PATH + "\\meeting", "meeting") ?? "";
			var meeting = Assert.Single(JArray.Parse(saved));
			Assert.Equal(start.LocalDateTime, (DateTime)meeting["meetingStart"]);
			Assert.Equal(start.AddHours(3).LocalDateTime, (DateTime)meeting["meetingEnd"]);
		}

		[Fact]
		public void ADeclinedSignInInterruptsTheLogin()
		{
			_server.Consent = false;
			try
			{
				var res = _controller.StartCalenderScan("Googleカレンダー").Result;
				Assert.Equal((int)ResType.Interrupt, res.State);
				Assert.False(_controller.IsLogin());
			}
			finally
			{
				_server.Consent = true;
			}
		}
	}
}
