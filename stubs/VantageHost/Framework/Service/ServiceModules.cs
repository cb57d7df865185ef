// Stand-ins for modules of the host service beside the config service: subscriptions, metrics,
// hypothesis groups, long-term custody, and the cloud settings (Evritra.VantageService.*).
// The cloud addresses are settings (environment variables), so a run points them at a local
// server; unset, they are null and every download fails and is logged.
using System;
using System.Collections.Generic;
using System.IO;
using System.ServiceProcess;
using Evritra.VantageService.Utilities;
using Evritra.VantageService.Utilities.Addin;

namespace Evritra.VantageService.Subscription
{
	public static class SubscriptionManager
	{
		/// <summary>
		/// The installed add-ins: one per folder AddinRootFolder\Name\Version.
		/// </summary>
		public static IEnumerable<UpdateComponent> GetAllAddins()
		{
			var root = new DirectoryInfo(VantageConfigUtil.AddinRootFolder);
			if (!root.Exists)
			{
				yield break;
			}
			foreach (var addin in root.GetDirectories())
			{
				foreach (var version in addin.GetDirectories())
				{
					yield return new UpdateComponent { Name = addin.Name, Version = version.Name };
				}
			}
		}
	}
}

namespace Evritra.VantageService.Metrics
{
	public static class MetricsAgent
	{
		public static void LogGenericAction(string action)
		{
			Utilities.LogUtil.Logger.Info("Metrics: " + action);
		}
	}
}

namespace Evritra.VantageService.ContractHandler.DeviceFilter.Hypothesis
{
	public static class HypothesisManager
	{
		/// <summary>
		/// The hypothesis groups this device belongs to; the stand-in knows none.
		/// </summary>
		public static Dictionary<string, string> Load()
		{
			return new Dictionary<string, string>();
		}
	}
}

namespace Evritra.VantageService.LongTermCustodyModuleService
{
	public static class LongTermCustodyService
	{
		public static void OnSessionChange(SessionChangeDescription changeDescription)
		{
			Utilities.LogUtil.Logger.Info($"LongTermCustody session change {changeDescription.Reason} {changeDescription.SessionId}");
		}
	}
}

namespace Evritra.VantageService.Configurations
{
	public static class CloudLinks
	{
		/// <summary>
		/// Base address of the config files; the edition and ".xml" are appended.
		/// </summary>
		public static string ConfigLocation => Environment.GetEnvironmentVariable("VANTAGE_CONFIG_LOCATION");

		public static string VantageCertHash => Environment.GetEnvironmentVariable("VANTAGE_CERTHASH_URL");

		/// <summary>
		/// Base address of the component packages (svc/ and Addins/ lie below it), without a closing "/".
		/// </summary>
		public static string PackagesLocation => Environment.GetEnvironmentVariable("VANTAGE_PACKAGES_LOCATION");
	}

	public static class Constants
	{
		public const string ConsumerVantagePfn = "E046963F.EvritraCompanion_k1h2ywk1493x8";
		public const string CommercialVantagePfn = "E046963F.EvritraSettingsforEnterprise_k1h2ywk1493x8";
	}
}
