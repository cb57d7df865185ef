using System;
using System.Security.Cryptography;

	#if NET_2_0
    #endif
#pragma warning disable 1591

namespace SBHIDWin
{
	public class Unit : __Global
	{
	}
}
namespace SBHID
{
	public class __Global
	{
		public const int ERROR_FACILITY_HID = 147456;
		public const int ERROR_HID_ERROR_FLAG = 2048;
		public const int ERROR_HID_CORE_ERROR_FLAG = 2304;
		
		public const int SB_HID_ERROR_DEVICE_NOT_OPEN = 149505;
		public const int SB_HID_ERROR_DEVICE_WRITE_ONLY = 149506;
		public const int SB_HID_ERROR_DEVICE_READ_ONLY = 149507;
		public const int SB_HID_ERROR_FAILED_SET_INPUT_BUFNUM = 149508;
		public const int SB_HID_ERROR_INDEX_OUT_OF_BOUNDS = 149509;
		public const int SB_HID_ERROR_DEVICE_NO_FEATURE_REPORTS = 149510;
		public const int SB_HID_ERROR_INVALID_DEVICE_HANDLE = 149761;
		public const int SB_HID_ERROR_INVALID_DEVICE_OBJECT_CLASS = 149762;
		public const int SB_HID_ERROR_HID_LIBRARY_LOAD_FAILED = 149776;
		public const int SB_HID_ERROR_SETUP_API_LIBRARY_LOAD_FAILED = 149777;
		public const int SB_HID_ERROR_DEVICE_INTFS_ENUM_FAILED = 149778;
		public const int SB_HID_ERROR_DEVICE_INTF_DETAIL_GET_FAILED = 149779;
		public const int SB_HID_ERROR_UDEV_LIBRARY_LOAD_FAILED = 149808;
		public const int SB_HID_ERROR_UDEV_INIT_FAILED = 149809;
		public const int SB_HID_ERROR_UDEV_INIT_ENUM_FAILED = 149810;
		public const int SB_HID_ERROR_UDEV_ADD_MATCH_SUBSYSTEM_FAILED = 149811;
		public const int SB_HID_ERROR_UDEV_DEVICES_ENUM_FAILED = 149812;
		public const int SB_HID_ERROR_IOKIT_LIBRARY_LOAD_FAILED = 149840;
		public const int SB_HID_ERROR_IOKIT_INIT_FAILED = 149841;
		public const string SHIDInvalidDeviceObjectClass = @"Invalid HID device object class";
		public const string SHIDInvalidDeviceHandle = @"Invalid handle for HID device";
		internal const string SFHIDIndexOutOfBounds = @"Index out of bounds ({0}).";
		internal const string SHIDDeviceNotOpened = @"Device not opened";
		internal const string SHIDFailedToOpenDevice = @"Failed to open device";
		internal const string SHIDReadOnly = @"HID device does not support writing";
		internal const string SHIDWriteOnly = @"HID device does not support reading";
		internal const string SHIDNoFeatureReports = @"HID device does not support feature reports";
		public static TElHIDDeviceInfoList HIDEnumerateDevices()
		{
			TSBHIDEnumerateDevicesProc b;
			TElHIDDeviceInfoList d = new TElHIDDeviceInfoList();
			b = null;
			SBHIDWin.__Global.HIDEnumerateDevices(d, b, null);
			return d;
		}
		
		public static void HIDEnumerateDevices(TSBHIDEnumerateDevicesProc EnumProc, object Data)
		{
			SBHIDWin.__Global.HIDEnumerateDevices(null, EnumProc, Data);
		}
	}
	
	public class Unit : __Global
	{
	}
}
