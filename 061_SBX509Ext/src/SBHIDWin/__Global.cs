using System;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;
using SBUtils;
using SBHID;
using SBWinHIDImports;
using W = SBWinHIDImports.__Global;

namespace SBHIDWin
{
	/// <summary>
	/// HID devices on Windows: found through the HID device interface class, opened as files.
	/// Elsewhere the calls fail with SB_HID_ERROR_HID_LIBRARY_LOAD_FAILED.
	/// </summary>
	public class __Global
	{
		static void CheckWindows()
		{
			if (Environment.OSVersion.Platform != PlatformID.Win32NT)
				throw new ESecureBlackboxError(SBHID.__Global.SB_HID_ERROR_HID_LIBRARY_LOAD_FAILED, "HID devices are reached through the Windows HID library, which this system lacks");
		}

		/// <summary>
		/// Adds each present HID device to List (when given) and hands it to EnumProc (when given).
		/// </summary>
		public static void HIDEnumerateDevices(TElHIDDeviceInfoList List, TSBHIDEnumerateDevicesProc EnumProc, object Data)
		{
			CheckWindows();
			Guid hidGuid;
			W.HidD_GetHidGuid(out hidGuid);
			IntPtr set = W.SetupDiGetClassDevs(ref hidGuid, IntPtr.Zero, IntPtr.Zero, W.DIGCF_PRESENT | W.DIGCF_DEVICEINTERFACE);
			if (set == new IntPtr(-1))
				throw new ESecureBlackboxError(SBHID.__Global.SB_HID_ERROR_DEVICE_INTFS_ENUM_FAILED, "Failed to enumerate HID device interfaces");
			try
			{
				SP_DEVICE_INTERFACE_DATA intf = new SP_DEVICE_INTERFACE_DATA();
				intf.cbSize = Marshal.SizeOf(typeof(SP_DEVICE_INTERFACE_DATA));
				bool stop = false;
				for (uint i = 0; !stop && W.SetupDiEnumDeviceInterfaces(set, IntPtr.Zero, ref hidGuid, i, ref intf); i++)
				{
					uint size;
					W.SetupDiGetDeviceInterfaceDetail(set, ref intf, IntPtr.Zero, 0, out size, IntPtr.Zero);
					IntPtr detail = Marshal.AllocHGlobal((int)size);
					string path;
					try
					{
						// SP_DEVICE_INTERFACE_DETAIL_DATA_W: a DWORD cbSize, then the path.
						Marshal.WriteInt32(detail, (IntPtr.Size == 8) ? 8 : 6);
						if (!W.SetupDiGetDeviceInterfaceDetail(set, ref intf, detail, size, out size, IntPtr.Zero))
							throw new ESecureBlackboxError(SBHID.__Global.SB_HID_ERROR_DEVICE_INTF_DETAIL_GET_FAILED, "Failed to get the HID device interface details");
						path = Marshal.PtrToStringUni(detail + 4);
					}
					finally
					{
						Marshal.FreeHGlobal(detail);
					}
					TElHIDDeviceInfo info = new TElHIDDeviceInfo();
					info.DevicePath = path;
					try
					{
						using (SafeFileHandle h = W.CreateFile(path, 0, W.FILE_SHARE_READ | W.FILE_SHARE_WRITE, IntPtr.Zero, W.OPEN_EXISTING, 0, IntPtr.Zero))
							if (!h.IsInvalid)
								ReadInfo(h, info);
					}
					catch (Exception)
					{
						info.Free();
						continue;
					}
					if (EnumProc != null)
						EnumProc(Data, info, ref stop);
					if (List != null)
						List.Add(info);
					else
						info.Free();
				}
			}
			finally
			{
				W.SetupDiDestroyDeviceInfoList(set);
			}
		}

		static void ReadInfo(SafeFileHandle Handle, TElHIDDeviceInfo Info)
		{
			HIDD_ATTRIBUTES attrs = new HIDD_ATTRIBUTES();
			attrs.Size = Marshal.SizeOf(typeof(HIDD_ATTRIBUTES));
			if (W.HidD_GetAttributes(Handle, ref attrs))
			{
				Info.VendorID = attrs.VendorID;
				Info.ProductID = attrs.ProductID;
				Info.VersionNumber = attrs.VersionNumber;
			}
			IntPtr preparsed;
			if (W.HidD_GetPreparsedData(Handle, out preparsed))
				try
				{
					HIDP_CAPS caps;
					W.HidP_GetCaps(preparsed, out caps);
					Info.UsagePage = caps.UsagePage;
					Info.Usage = caps.Usage;
					Info.InputReportByteLength = caps.InputReportByteLength;
					Info.OutputReportByteLength = caps.OutputReportByteLength;
					Info.FeatureReportByteLength = caps.FeatureReportByteLength;
				}
				finally
				{
					W.HidD_FreePreparsedData(preparsed);
				}
		}

		/// <summary>
		/// Opens the device at Info.DevicePath for reading and writing reports and fills in the
		/// rest of Info.
		/// </summary>
		public static Stream HIDOpenDevice(TElHIDDeviceInfo Info)
		{
			CheckWindows();
			SafeFileHandle h = W.CreateFile(Info.DevicePath, W.GENERIC_READ | W.GENERIC_WRITE, W.FILE_SHARE_READ | W.FILE_SHARE_WRITE, IntPtr.Zero, W.OPEN_EXISTING, 0, IntPtr.Zero);
			if (h.IsInvalid)
				throw new ESecureBlackboxError(SBHID.__Global.SB_HID_ERROR_INVALID_DEVICE_HANDLE, SBHID.__Global.SHIDFailedToOpenDevice);
			ReadInfo(h, Info);
			return new FileStream(h, FileAccess.ReadWrite, 1);
		}
	}
}
