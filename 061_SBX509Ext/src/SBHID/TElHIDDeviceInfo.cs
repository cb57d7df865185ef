using SBUtils;

namespace SBHID
{
	/// <summary>
	/// What the system reports of one HID device: where to open it, who made it and its top-level
	/// usage and report sizes (the report sizes include the report-id byte).
	/// </summary>
	public class TElHIDDeviceInfo : TSBDisposableBase
	{
		public string DevicePath = "";
		public ushort VendorID;
		public ushort ProductID;
		public ushort VersionNumber;
		public ushort UsagePage;
		public ushort Usage;
		public ushort InputReportByteLength;
		public ushort OutputReportByteLength;
		public ushort FeatureReportByteLength;
	}
}
