namespace SBHID
{
	/// <summary>
	/// Called for each HID device found; setting Stop ends the enumeration.
	/// </summary>
	public delegate void TSBHIDEnumerateDevicesProc(object Data, TElHIDDeviceInfo DeviceInfo, ref bool Stop);
}
