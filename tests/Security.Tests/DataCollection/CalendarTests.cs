extern alias core;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using BatteryCalender.Helper;
using Canlender;
using Canlender.Helper;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using Xunit;
using CoreRpc = core::DataCollection.Rpc.RpcHelper;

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
		public void TokenFoldersAreMadeAndDeletedThroughTheElevatedPeer()
		{
			try
			{
				CoreRpc.Instance.Initialize();
				TokenCacheHelper.CreateTokenFolder(Constant.GOOGLE_MEETING_TOKEN_FOLDER);
				File.WriteAllText(Constant.GOOGLE_MEETING_TOKEN_FOLDER + "\\loginname.login", "jan");
				new Controller().DeleteAllToken();
				Assert.False(Directory.Exists(Constant.GOOGLE_MEETING_TOKEN_FOLDER));
			}
			finally
			{
				RpcPeerTests.StopCoreServer();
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
