using Xunit;

namespace Security.Tests.DeviceService
{
	/// <summary>
	/// The device-service tests share the CALTETIX registry keys and read the machine's process list, so
	/// they run alone, after the parallel collections, with no other test starting or ending processes.
	/// </summary>
	[CollectionDefinition("DeviceService", DisableParallelization = true)]
	public class DeviceServiceCollection
	{
	}
}
