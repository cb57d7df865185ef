// Stand-in for the host's event hub types (Evritra.VantageService.Utilities.EventHub): the event
// names, the event envelope (name plus JSON arguments) and the argument types handed to add-ins.
using System.Collections.Generic;
using System.ServiceProcess;
using Evritra.VantageService.Utilities.SerializeUtil;

namespace Evritra.VantageService.Utilities.EventHub
{
	public enum KnownEvents
	{
		CurrentSessionChanged,
		PowerEvent,
		DeviceChanged
	}
}

namespace Evritra.VantageService.Utilities.EventHub.EventArgs
{
	/// <summary>
	/// An event on the hub: its name and its arguments as JSON.
	/// </summary>
	public class Event : Serialization<Event>
	{
		public string Name { get; set; }
		public string EventArgs { get; set; }

		/// <summary>
		/// The keys subscribers listen on; a plain event is known by its name alone.
		/// </summary>
		public IEnumerable<string> GetEventHashes()
		{
			if (!string.IsNullOrEmpty(Name))
			{
				yield return Name;
			}
		}
	}

	public class SessionChangeEventArgs : Serialization<SessionChangeEventArgs>
	{
		public SessionChangeReason Trigger { get; set; }
		public int SessionId { get; set; }
	}

	/// <summary>
	/// The session changes that listeners switch on, as values of the service manager's reason.
	/// </summary>
	public static class SessionChangeTrigger
	{
		public const SessionChangeReason Login = SessionChangeReason.SessionLogon;
		public const SessionChangeReason Logoff = SessionChangeReason.SessionLogoff;
		public const SessionChangeReason Lock = SessionChangeReason.SessionLock;
		public const SessionChangeReason Unlock = SessionChangeReason.SessionUnlock;
	}

	public class PowerEventArgs : Serialization<PowerEventArgs>
	{
		public PowerBroadcastStatus Trigger { get; set; }
	}

	public class DeviceChangeEventArgs : Serialization<DeviceChangeEventArgs>
	{
	}

	public class AppxDeploymentEventArgs : Serialization<AppxDeploymentEventArgs>
	{
	}

	public class RegistryChangeEventArgs : Serialization<RegistryChangeEventArgs>
	{
	}

	public class ProcessMonitorEventArgs : Serialization<ProcessMonitorEventArgs>
	{
	}

	public class NetworkChangeEventArgs : Serialization<NetworkChangeEventArgs>
	{
	}

	public class ScheduleEventArgs : Serialization<ScheduleEventArgs>
	{
	}

	public class WlanEventArgs : Serialization<WlanEventArgs>
	{
	}
}
