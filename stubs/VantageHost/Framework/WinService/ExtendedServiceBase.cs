// Stand-in for the host's service base (Evritra.VantageService.Utilities.WinService): a
// ServiceBase that also reports device changes. Device notifications come from the Windows
// service manager; under mono-service there are none, so OnDeviceChange is never raised here,
// and the request for more start or stop time is dropped.
using System.ServiceProcess;
using Evritra.VantageService.Utilities.EventHub.EventArgs;

namespace Evritra.VantageService.Utilities.WinService
{
	public class ExtendedServiceBase : ServiceBase
	{
		/// <summary>
		/// Asks for device-change notifications; none arrive here.
		/// </summary>
		public bool CanHandleDeviceEvent { get; set; }

		/// <summary>
		/// Asks the service manager for more time; Mono's service runner has no such timeout and
		/// throws NotImplementedException, so there the request is dropped.
		/// </summary>
		public new void RequestAdditionalTime(int milliseconds)
		{
			try
			{
				base.RequestAdditionalTime(milliseconds);
			}
			catch (System.NotImplementedException)
			{
			}
		}

		protected virtual void OnDeviceChange(DeviceChangeEventArgs deviceChangeEventArg)
		{
		}
	}
}
