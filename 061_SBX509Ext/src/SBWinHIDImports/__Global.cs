using System;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace SBWinHIDImports
{
	[StructLayout(LayoutKind.Sequential)]
	public struct HIDD_ATTRIBUTES
	{
		public int Size;
		public ushort VendorID;
		public ushort ProductID;
		public ushort VersionNumber;
	}

	[StructLayout(LayoutKind.Sequential)]
	public struct HIDP_CAPS
	{
		public ushort Usage;
		public ushort UsagePage;
		public ushort InputReportByteLength;
		public ushort OutputReportByteLength;
		public ushort FeatureReportByteLength;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 27)]
		public ushort[] Reserved;
	}

	[StructLayout(LayoutKind.Sequential)]
	public struct SP_DEVICE_INTERFACE_DATA
	{
		public int cbSize;
		public Guid InterfaceClassGuid;
		public int Flags;
		public IntPtr Reserved;
	}

	/// <summary>
	/// The Windows HID class driver (hid.dll), device setup (setupapi.dll) and file functions the
	/// HID devices are reached through.
	/// </summary>
	public static class __Global
	{
		public const uint DIGCF_PRESENT = 0x2, DIGCF_DEVICEINTERFACE = 0x10;
		public const uint GENERIC_READ = 0x80000000, GENERIC_WRITE = 0x40000000;
		public const uint FILE_SHARE_READ = 1, FILE_SHARE_WRITE = 2, OPEN_EXISTING = 3;

		[DllImport("hid.dll")]
		public static extern void HidD_GetHidGuid(out Guid HidGuid);
		[DllImport("hid.dll")]
		public static extern bool HidD_GetAttributes(SafeFileHandle Device, ref HIDD_ATTRIBUTES Attributes);
		[DllImport("hid.dll")]
		public static extern bool HidD_GetPreparsedData(SafeFileHandle Device, out IntPtr PreparsedData);
		[DllImport("hid.dll")]
		public static extern bool HidD_FreePreparsedData(IntPtr PreparsedData);
		[DllImport("hid.dll")]
		public static extern int HidP_GetCaps(IntPtr PreparsedData, out HIDP_CAPS Capabilities);
		[DllImport("setupapi.dll", CharSet = CharSet.Unicode, SetLastError = true)]
		public static extern IntPtr SetupDiGetClassDevs(ref Guid ClassGuid, IntPtr Enumerator, IntPtr Parent, uint Flags);
		[DllImport("setupapi.dll", SetLastError = true)]
		public static extern bool SetupDiEnumDeviceInterfaces(IntPtr DeviceInfoSet, IntPtr DeviceInfoData, ref Guid InterfaceClassGuid, uint MemberIndex, ref SP_DEVICE_INTERFACE_DATA DeviceInterfaceData);
		[DllImport("setupapi.dll", CharSet = CharSet.Unicode, SetLastError = true)]
		public static extern bool SetupDiGetDeviceInterfaceDetail(IntPtr DeviceInfoSet, ref SP_DEVICE_INTERFACE_DATA DeviceInterfaceData, IntPtr DeviceInterfaceDetailData, uint DeviceInterfaceDetailDataSize, out uint RequiredSize, IntPtr DeviceInfoData);
		[DllImport("setupapi.dll")]
		public static extern bool SetupDiDestroyDeviceInfoList(IntPtr DeviceInfoSet);
		[DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
		public static extern SafeFileHandle CreateFile(string FileName, uint DesiredAccess, uint ShareMode, IntPtr SecurityAttributes, uint CreationDisposition, uint FlagsAndAttributes, IntPtr TemplateFile);
	}
}
