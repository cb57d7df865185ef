// Stand-in for the host's service base (Evritra.VantageService.Utilities.WinService): a
// ServiceBase that also reports device changes. Device notifications come from the Windows
// service manager; under mono-service there are none, so OnDeviceChange is never raised here.
using System.ServiceProcess;
using Evritra.VantageService.Utilities.EventHub.EventArgs;

namespace Evritra.VantageService.Utilities.WinService
{
	public class ExtendedServiceBase : ServiceBase
	{
		protected virtual void OnDeviceChange(DeviceChangeEventArgs deviceChangeEventArg)
		{
		}
	}
}
