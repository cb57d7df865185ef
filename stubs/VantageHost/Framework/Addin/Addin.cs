// Stand-in for the host's add-in API (Evritra.Vantage.Addin): the host finds each add-in through
// MEF as an exported IAddin, calls HandleRequest for the add-in's contracts and hands it the
// events of the event hub through the On* hooks.
using System;
using Evritra.VantageService.Utilities.Contract;
using Evritra.VantageService.Utilities.EventHub.EventArgs;

namespace Evritra.Vantage.Addin
{
	public interface IAddin
	{
		string Name { get; }

		Response HandleRequest(Request req, Action<Response> progressCallback);

		void OnAppxDeploymentEvent(AppxDeploymentEventArgs eventArgs);
		void OnRegistryChange(RegistryChangeEventArgs eventArgs);
		void OnProcMonEvent(ProcessMonitorEventArgs eventArgs);
		void OnCustomEvents(Event e);
		void OnDeviceChange(DeviceChangeEventArgs eventArgs);
		void OnNetworkChange(NetworkChangeEventArgs eventArgs);
		void OnPowerEvent(PowerEventArgs eventArgs);
		void OnSchedulerEvent(ScheduleEventArgs eventArgs);
		void OnSessionChange(SessionChangeEventArgs eventArgs);
		void OnWlanEvent(WlanEventArgs eventArgs);
	}

	/// <summary>
	/// An add-in names itself and answers requests; the event hooks do nothing unless overridden.
	/// </summary>
	public abstract class AddinBase : IAddin
	{
		public abstract string Name { get; }

		public abstract Response HandleRequest(Request req, Action<Response> progressCallback);

		public virtual void OnAppxDeploymentEvent(AppxDeploymentEventArgs eventArgs) { }
		public virtual void OnRegistryChange(RegistryChangeEventArgs eventArgs) { }
		public virtual void OnProcMonEvent(ProcessMonitorEventArgs eventArgs) { }
		public virtual void OnCustomEvents(Event e) { }
		public virtual void OnDeviceChange(DeviceChangeEventArgs eventArgs) { }
		public virtual void OnNetworkChange(NetworkChangeEventArgs eventArgs) { }
		public virtual void OnPowerEvent(PowerEventArgs eventArgs) { }
		public virtual void OnSchedulerEvent(ScheduleEventArgs eventArgs) { }
		public virtual void OnSessionChange(SessionChangeEventArgs eventArgs) { }
		public virtual void OnWlanEvent(WlanEventArgs eventArgs) { }
	}
}
