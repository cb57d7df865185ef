extern alias provider;
extern alias core;
extern alias rpcclasses;
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using Newtonsoft.Json;
using Xunit;
using ProviderRpc = provider::DataCollection.Rpc.RpcHelper;
using CoreRpc = core::DataCollection.Rpc.RpcHelper;

namespace Security.Tests.DataCollection
{
	/// <summary>
	/// The two halves on the host stand-in's RPC: the core (005) serves the fixed endpoint, the
	/// user-session provider (004) announces its own endpoint, and the core then queries it. The
	/// tests that serve the core's endpoint or write HKLM\SOFTWARE\CALTETIX run in one collection
	/// with the device-service tests, which clear that key.
	/// </summary>
	[Collection("DeviceService")]
	public class RpcPeerTests
	{
		[Fact]
		public void CoreAndProviderReconnectAndAnswerEachOther()
		{
			try
			{
				CoreRpc.Instance.Initialize();
				string before = CoreRpc.Instance.MakeRequest("app", "get_apps");
				Assert.Equal(string.Empty, before);

				ProviderRpc.Instance.Initialize();
				var reply = JsonConvert.DeserializeAnonymousType(CoreRpc.Instance.MakeRequest("app", "get_apps"), new { payload = "" });
				var apps = JsonConvert.DeserializeAnonymousType(reply.payload, new[] { new { app_name = "", ids = new int[0] } });
				int self = Process.GetCurrentProcess().Id;
				Assert.Contains(apps, a => Array.IndexOf(a.ids, self) >= 0);

				var change = new provider::DataCollection.Rpc.DataMessage<string, string, string>("DataChange", "DisplaySizeChanged", "15.6");
				ProviderRpc.Instance.SendMessageToServer(JsonConvert.SerializeObject(change));
				Assert.Equal("15.6", core::DataCollection.DataItems.Sku_hw.DisplaySizeData.Instance.DisplaySize);
			}
			finally
			{
				StopCoreServer();
			}
		}

		[Fact]
		public void BadChangePayloadIsAnsweredAndKeepsTheItem()
		{
			var before = core::DataCollection.DataItems.State_overall.MovieFlagData.Instance.RealTimeValue();
			var result = core::DataCollection.Rpc.Handler.DataChangeHandler.HandleCommand("OnSystemExecutionStateChanged", "not json");
			Assert.Equal(0, result.ErrorCode);
			Assert.Equal(before, core::DataCollection.DataItems.State_overall.MovieFlagData.Instance.RealTimeValue());
		}

		/// <summary>
		/// The core's server is a singleton that never stops; the test frees the endpoint.
		/// </summary>
		internal static void StopCoreServer()
		{
			var service = typeof(CoreRpc).GetField("_rpc_server", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(CoreRpc.Instance);
			var server = service?.GetType().GetField("_rpc_server", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(service) as rpcclasses::Evritra.Vantage.RpcServer;
			server?.Stop();
		}
	}
}
