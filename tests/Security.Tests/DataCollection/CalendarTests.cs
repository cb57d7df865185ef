extern alias rpcclasses;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using BatteryCalender.Helper;
using Canlender;
using Canlender.Helper;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Security.Tests.DataCollection
{
	[Collection("DeviceService")]
	public class CalendarTests
	{
		[Fact]
		public void MeetingsCloseTogetherAreJoinedShortOnesDroppedAndTheRestSavedInTheRegistry()
		{
			var now = DateTime.Now;
			var meetings = new List<MeetingData>
			{
				new MeetingData { meetingStart = now.AddHours(-1), meetingEnd = now.AddMinutes(30) },
				new MeetingData { meetingStart = now.AddHours(1), meetingEnd = now.AddHours(3) },
				new MeetingData { meetingStart = now.AddHours(10), meetingEnd = now.AddHours(10.5) }
			};
			try
			{
				var kept = MeetingHelper.DataAnalysis(meetings);
				var joined = Assert.Single(kept);
				Assert.Equal(now.AddHours(-1), joined.meetingStart);
				Assert.Equal(now.AddHours(3), joined.meetingEnd);
				Assert.True(joined.isInMeeting);
				Assert.True(joined.isOverMinutes);
				Assert.True(MeetingHelper.IsCoverMaxMeetingTime(kept));
				var saved = JArray.Parse(RegistryHelperEx.GetMachineRegItemVal<string>(Constant.CALENDER_REG_PATH + "\\meeting", "meeting"));
				Assert.Single(saved);
				Assert.Equal(1f, MeetingHelper.GetAcDcRate());
			}
			finally
			{
				Registry.LocalMachine.DeleteSubKeyTree(Constant.CALENDER_REG_PATH, false);
			}
		}

		[Fact]
		public void TokenFoldersAreDeletedThroughTheElevatedPeer()
		{
			var requests = new List<string>();
			var server = new rpcclasses::Evritra.Vantage.RpcServer("1B730CEB-F3EB-4A63-86F5-17FF8841F572");
			Assert.True(server.Start((string request, out string response, uint pid) =>
			{
				lock (requests)
					requests.Add(request);
				response = "{\"ErrorCode\":0}";
				return true;
			}));
			try
			{
				new Controller().DeleteAllToken();
				// a client of an earlier test may still be waiting (5 s) for the pipe: the last two are DeleteAllToken's
				var folders = requests.Select(JObject.Parse).ToList();
				Assert.All(folders, r => Assert.Equal("DeleteFolder", (string)r["command"]));
				Assert.Equal(new[] { Constant.GOOGLE_MEETING_TOKEN_FOLDER, Constant.OUTLOOK_MEETING_TOKEN_FOLDER },
					folders.Skip(folders.Count - 2).Select(r => (string)JObject.Parse((string)r["payload"])["path"]));
			}
			finally
			{
				server.Stop();
			}
		}

		[Fact]
		public void NoReachableSignInServerMeansNetworkFailAndNoLogin()
		{
			using (var key = Registry.LocalMachine.CreateSubKey(Constant.CALENDER_REG_PATH))
				key.SetValue("google_auth_uri", "http://127.0.0.1:1/auth");
			try
			{
				var controller = new Controller();
				var res = controller.StartCalenderScan("Googleカレンダー").Result;
				Assert.Equal((int)BatteryCalender.Calender.ResType.NetworkFail, res.State);
				Assert.False(controller.IsLogin());
				Assert.False(controller.isInNormalMeeting());
			}
			finally
			{
				Registry.LocalMachine.DeleteSubKeyTree(Constant.CALENDER_REG_PATH, false);
			}
		}
	}
}
