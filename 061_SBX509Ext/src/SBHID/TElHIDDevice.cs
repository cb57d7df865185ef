using System;
using System.IO;
using SBUtils;

namespace SBHID
{
	/// <summary>
	/// An open HID device: whole reports are written to and read from it, each starting with its
	/// report-id byte.
	/// </summary>
	public class TElHIDDevice : TSBDisposableBase
	{
		protected TElHIDDeviceInfo FInfo;
		protected Stream FStream;

		public void Open(string DevicePath)
		{
			Close();
			TElHIDDeviceInfo Info = new TElHIDDeviceInfo();
			Info.DevicePath = DevicePath;
			FStream = SBHIDWin.__Global.HIDOpenDevice(Info);
			FInfo = Info;
		}

		public void Close()
		{
			if (FStream != null)
			{
				FStream.Dispose();
				FStream = null;
			}
			if (FInfo != null)
			{
				FInfo.Free();
				FInfo = null;
			}
		}

		public override void Destroy()
		{
			Close();
			base.Destroy();
		}

		void CheckOpen()
		{
			if (FStream == null)
				throw new ESecureBlackboxError(__Global.SB_HID_ERROR_DEVICE_NOT_OPEN, __Global.SHIDDeviceNotOpened);
		}

		/// <summary>
		/// Writes one output report; returns the number of bytes written.
		/// </summary>
		public int Write(byte[] Buffer, int StartIndex, int Count)
		{
			CheckOpen();
			if (FInfo.OutputReportByteLength == 0)
				throw new ESecureBlackboxError(__Global.SB_HID_ERROR_DEVICE_READ_ONLY, __Global.SHIDReadOnly);
			FStream.Write(Buffer, StartIndex, Count);
			return Count;
		}

		/// <summary>
		/// Reads one input report (waiting for it); returns the number of bytes read.
		/// </summary>
		public int Read(byte[] Buffer, int StartIndex, int Count)
		{
			CheckOpen();
			if (FInfo.InputReportByteLength == 0)
				throw new ESecureBlackboxError(__Global.SB_HID_ERROR_DEVICE_WRITE_ONLY, __Global.SHIDWriteOnly);
			return FStream.Read(Buffer, StartIndex, Count);
		}

		public TElHIDDeviceInfo Info { get { return FInfo; } }

		public bool Opened { get { return FStream != null; } }
	}
}
