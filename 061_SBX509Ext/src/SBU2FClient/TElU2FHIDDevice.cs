/*
 * Wraps a HID security token and exchanges U2F request frames with it over one HID channel.
 * OpenHID must run before anything else: it opens the device path, runs the HID init exchange to
 * get a channel ID plus version and capability bytes, then sends a version request and accepts
 * only "U2F_V2". Registration and authentication build a request frame, optionally wink the
 * device, then resend it while the token answers condition-not-satisfied, sleeping between tries.
 * They return the response without its trailing two-byte status. The public HID commands refuse to
 * run while FHIDDevice is null, and Close and Destroy release the device.
 */
namespace SBU2FClient
{
	using System;
	using System.ComponentModel;

	using SBConstants;
	using SBHashFunction;
	using SBHID;
	using SBStrUtils;
	using SBU2FClient;
	using SBU2FCommon;
	using SBU2FHID;
	using SBUtils;
	using SBX509;

	/// <summary>
	/// A U2F HID token.
	/// </summary>
	[ToolboxItem(false)]
	public class TElU2FHIDDevice : TElU2FDevice
	{
		/// <summary>
		/// Null whenever no device is open; every public command checks this before touching the
		/// channel.
		/// </summary>
		protected internal TElHIDDevice FHIDDevice;
		/// <summary>
		/// Channel ID returned by U2FHIDInit in OpenHID and passed with every later message on this
		/// device.
		/// </summary>
		protected internal uint FCID;
		protected internal string FU2FVersion;
		/// <summary>
		/// Capability byte from the init exchange; bit 0 is the one this class treats as wink
		/// support, both for AutoWink and for Wink itself.
		/// </summary>
		protected internal byte FCapFlags;
		protected internal byte FVersionInterface;
		protected internal byte FVersionMajor;
		protected internal byte FVersionMinor;
		protected internal byte FVersionBuild;
		/// <summary>
		/// Set to true by the constructor, so registration and authentication wink by default when
		/// bit 0 of FCapFlags is set.
		/// </summary>
		protected internal bool FAutoWink;

		/// <summary>
		/// Sends one check-only authenticate request with empty client data and no retries or wink.
		/// It returns true only when the status equals rcConditionNotSatisfied; any other status,
		/// rcNoError included, gives false.
		/// </summary>
		protected internal override bool RecognizesKey(byte[] KeyHandle, string ApplicationID)
		{
			// Client data is an empty array because only the application ID and key handle matter
			// for the check.
			byte[] AuthRequestMessageFrame = SBU2FCommon.__Global.U2FFormatAuthRequestMessage(SBUtils.__Global.EmptyArray(), SBStrUtils.__Global.StrToUTF8(ApplicationID), KeyHandle);

			byte[] AuthRequestMessage = SBU2FCommon.__Global.U2FFormatRequestMessageFrame((byte)TElU2FCommand.cmdAppAuthenticate, (byte)TElU2FAuthenticateCommandAdditionalParameters.U2FAUTH_CONTROL_CHECKONLY, 0, AuthRequestMessageFrame, 0, (AuthRequestMessageFrame != null) ? AuthRequestMessageFrame.Length : 0);

			TElHIDDevice tempFHIDDevice = FHIDDevice;
			uint tempFCID = FCID;
			byte[] tempAuthRequestMessage = AuthRequestMessage;
			int tempAuthRequestMessage2 = 0;
			byte[] tempAuthRequestMessage3 = AuthRequestMessage;
			byte[] AuthResponseMessageFrame = SBU2FHID.__Global.U2FHIDMessage(tempFHIDDevice, tempFCID, tempAuthRequestMessage, tempAuthRequestMessage2, (tempAuthRequestMessage3 != null) ? tempAuthRequestMessage3.Length : 0);

			byte[] tempAuthResponseMessageFrame = AuthResponseMessageFrame;
			int tempAuthResponseMessageFrame2 = 0;
			byte[] tempAuthResponseMessageFrame3 = AuthResponseMessageFrame;
			ushort CmdResult = SBU2FCommon.__Global.U2FGetStatusCodeFromResponseMessageFrame(tempAuthResponseMessageFrame, tempAuthResponseMessageFrame2, (tempAuthResponseMessageFrame3 != null) ? tempAuthResponseMessageFrame3.Length : 0);
			ushort tempCmdResult = CmdResult;
			int tempCmdResult2 = (int)TElU2FResultCode.rcConditionNotSatisfied;
			bool Result = tempCmdResult >= 0 && tempCmdResult == tempCmdResult2;

			return Result;
		}

		/// <summary>
		/// Sends a register request, retrying only while the status is rcConditionNotSatisfied, and
		/// returns the response frame without its last two status bytes. The license check runs
		/// first, so an unlicensed call throws before the device is used.
		/// </summary>
		protected internal override byte[] RegisterUser(string JSONClientData, string ApplicationID, int RetryIterations, int RetryInterval)
		{
			SBUtils.__Global.CheckLicenseKey(5);

			if (!SBUtils.__Global.SwSPackageIncluded(1))
			{
				throw new EElLicenseError("Your SecureBlackbox license key doesn't enable the requested functionality. " + "Please check if you have a license for the components that you are trying to use.");
			}

			byte[] RegisterRequestMessageFrame = SBU2FCommon.__Global.U2FFormatRegistrationRequestMessage(SBStrUtils.__Global.StrToUTF8(JSONClientData), SBStrUtils.__Global.StrToUTF8(ApplicationID));

			byte[] RegisterRequestMessage = SBU2FCommon.__Global.U2FFormatRequestMessageFrame((byte)TElU2FCommand.cmdAppRegister, 0, 0, RegisterRequestMessageFrame, 0, (RegisterRequestMessageFrame != null) ? RegisterRequestMessageFrame.Length : 0);

			// The wink happens once, before the first send, not on each retry.
			if (FAutoWink && ((FCapFlags & 1) != 0))
			{
				Wink();
			}

			ushort CmdResult = 0;
			int Retries = 0;

			byte[] RegisterResponseMessageFrame = null;
			// Example with RetryIterations = 2: attempts one and two return
			// condition-not-satisfied, so Retries becomes 1 then 2 with a sleep after each.
			// Attempt three makes Retries 3, which exceeds 2, so it throws. At most
			// RetryIterations + 1 sends are made.
			while (true)
			{
				TElHIDDevice tempFHIDDevice = FHIDDevice;
				uint tempFCID = FCID;
				byte[] tempRegisterRequestMessage = RegisterRequestMessage;
				int tempRegisterRequestMessage2 = 0;
				byte[] tempRegisterRequestMessage3 = RegisterRequestMessage;
				RegisterResponseMessageFrame = SBU2FHID.__Global.U2FHIDMessage(tempFHIDDevice, tempFCID, tempRegisterRequestMessage, tempRegisterRequestMessage2, (tempRegisterRequestMessage3 != null) ? tempRegisterRequestMessage3.Length : 0);

				byte[] tempRegisterResponseMessageFrame = RegisterResponseMessageFrame;
				int tempRegisterResponseMessageFrame2 = 0;
				byte[] tempRegisterResponseMessageFrame3 = RegisterResponseMessageFrame;
				CmdResult = SBU2FCommon.__Global.U2FGetStatusCodeFromResponseMessageFrame(tempRegisterResponseMessageFrame, tempRegisterResponseMessageFrame2, (tempRegisterResponseMessageFrame3 != null) ? tempRegisterResponseMessageFrame3.Length : 0);
				ushort tempCmdResult = CmdResult;
				int tempCmdResult2 = (int)TElU2FResultCode.rcNoError;
				if (tempCmdResult >= 0 && tempCmdResult == tempCmdResult2)
				{
					break;
				}

				Retries++;

				ushort tempCmdResult3 = CmdResult;
				int tempCmdResult32 = (int)TElU2FResultCode.rcConditionNotSatisfied;
				// Any status other than success or condition-not-satisfied throws at once, without
				// sleeping or retrying.
				if (!(tempCmdResult3 >= 0 && tempCmdResult3 == tempCmdResult32) || (Retries > RetryIterations))
				{
					throw new SBU2FCommon.EElU2FProtocolError(141828, (int)CmdResult, SBU2FCommon.__Global.U2FStatusCodeToMessage(CmdResult));
				}

				System.Threading.Thread.Sleep(RetryInterval);
			}

			byte[] Result = null;

			// The last two bytes of the response are the status word checked above, so the copied
			// length is the frame length minus 2.
			int tempResult = (RegisterResponseMessageFrame != null) ? RegisterResponseMessageFrame.Length : 0;
			SBUtils.__Global.SetLength(ref Result, tempResult - 2);

			byte[] tempRegisterResponseMessageFrame4 = RegisterResponseMessageFrame;
			int tempRegisterResponseMessageFrame5 = 0;
			byte[] tempResult2 = Result;
			int tempResult3 = 0;
			byte[] tempResult4 = Result;
			SBUtils.__Global.SBMove(tempRegisterResponseMessageFrame4, tempRegisterResponseMessageFrame5, tempResult2, tempResult3, (tempResult4 != null) ? tempResult4.Length : 0);

			return Result;
		}

		/// <summary>
		/// Follows the same send, retry and strip sequence as RegisterUser, with no license check.
		/// It uses the enforce control byte and the caller's client data and key handle.
		/// </summary>
		protected internal override byte[] AuthenticateUser(string JSONClientData, string ApplicationID, byte[] KeyHandle, int RetryIterations, int RetryInterval)
		{
			byte[] AuthRequestMessageFrame = SBU2FCommon.__Global.U2FFormatAuthRequestMessage(SBStrUtils.__Global.StrToUTF8(JSONClientData), SBStrUtils.__Global.StrToUTF8(ApplicationID), KeyHandle);

			byte[] AuthRequestMessage = SBU2FCommon.__Global.U2FFormatRequestMessageFrame((byte)TElU2FCommand.cmdAppAuthenticate, (byte)TElU2FAuthenticateCommandAdditionalParameters.U2FAUTH_CONTROL_ENFORCE, 0, AuthRequestMessageFrame, 0, (AuthRequestMessageFrame != null) ? AuthRequestMessageFrame.Length : 0);

			if (FAutoWink && ((FCapFlags & 1) != 0))
			{
				Wink();
			}

			ushort CmdResult = 0;
			int Retries = 0;

			byte[] AuthResponseMessageFrame = null;
			while (true)
			{
				TElHIDDevice tempFHIDDevice = FHIDDevice;
				uint tempFCID = FCID;
				byte[] tempAuthRequestMessage = AuthRequestMessage;
				int tempAuthRequestMessage2 = 0;
				byte[] tempAuthRequestMessage3 = AuthRequestMessage;
				AuthResponseMessageFrame = SBU2FHID.__Global.U2FHIDMessage(tempFHIDDevice, tempFCID, tempAuthRequestMessage, tempAuthRequestMessage2, (tempAuthRequestMessage3 != null) ? tempAuthRequestMessage3.Length : 0);

				byte[] tempAuthResponseMessageFrame = AuthResponseMessageFrame;
				int tempAuthResponseMessageFrame2 = 0;
				byte[] tempAuthResponseMessageFrame3 = AuthResponseMessageFrame;
				CmdResult = SBU2FCommon.__Global.U2FGetStatusCodeFromResponseMessageFrame(tempAuthResponseMessageFrame, tempAuthResponseMessageFrame2, (tempAuthResponseMessageFrame3 != null) ? tempAuthResponseMessageFrame3.Length : 0);
				ushort tempCmdResult = CmdResult;
				int tempCmdResult2 = (int)TElU2FResultCode.rcNoError;
				if (tempCmdResult >= 0 && tempCmdResult == tempCmdResult2)
				{
					break;
				}

				Retries++;

				ushort tempCmdResult3 = CmdResult;
				int tempCmdResult32 = (int)TElU2FResultCode.rcConditionNotSatisfied;
				if (!(tempCmdResult3 >= 0 && tempCmdResult3 == tempCmdResult32) || (Retries > RetryIterations))
				{
					throw new SBU2FCommon.EElU2FProtocolError(141828, (int)CmdResult, SBU2FCommon.__Global.U2FStatusCodeToMessage(CmdResult));
				}

				System.Threading.Thread.Sleep(RetryInterval);
			}

			byte[] Result = null;

			int tempResult = (AuthResponseMessageFrame != null) ? AuthResponseMessageFrame.Length : 0;
			SBUtils.__Global.SetLength(ref Result, tempResult - 2);

			byte[] tempAuthResponseMessageFrame4 = AuthResponseMessageFrame;
			int tempAuthResponseMessageFrame5 = 0;
			byte[] tempResult2 = Result;
			int tempResult3 = 0;
			byte[] tempResult4 = Result;
			SBUtils.__Global.SBMove(tempAuthResponseMessageFrame4, tempAuthResponseMessageFrame5, tempResult2, tempResult3, (tempResult4 != null) ? tempResult4.Length : 0);

			return Result;
		}

		/// <summary>
		/// Opens the HID device at DevicePath and completes the U2F handshake, leaving the device
		/// open only if every step succeeds. Close runs first, so calling this again replaces any
		/// previously opened device.
		/// </summary>
		protected internal void OpenHID(string DevicePath)
		{
			Close();

			FHIDDevice = new TElHIDDevice();

			try
			{
				FHIDDevice.Open(DevicePath);

				// The init exchange fills the four version bytes and the capability byte by
				// reference and returns the channel ID. Every later message in this method and in
				// the class depends on that ID.
				FCID = SBU2FHID.__Global.U2FHIDInit(FHIDDevice, ref FVersionInterface, ref FVersionMajor, ref FVersionMinor, ref FVersionBuild, ref FCapFlags);

				// The version request carries no data, so both the start index and the count are
				// 0.
				byte[] VersionRequestMessage = SBU2FCommon.__Global.U2FFormatRequestMessageFrame((byte)TElU2FCommand.cmdAppVersion, 0, 0, SBUtils.__Global.EmptyArray(), 0, 0);
				TElHIDDevice tempFHIDDevice = FHIDDevice;
				uint tempFCID = FCID;
				byte[] tempVersionRequestMessage = VersionRequestMessage;
				int tempVersionRequestMessage2 = 0;
				byte[] tempVersionRequestMessage3 = VersionRequestMessage;
				byte[] VersionResponseMessageFrame = SBU2FHID.__Global.U2FHIDMessage(tempFHIDDevice, tempFCID, tempVersionRequestMessage, tempVersionRequestMessage2, (tempVersionRequestMessage3 != null) ? tempVersionRequestMessage3.Length : 0);

				byte[] tempVersionResponseMessageFrame = VersionResponseMessageFrame;
				int tempVersionResponseMessageFrame2 = 0;
				byte[] tempVersionResponseMessageFrame3 = VersionResponseMessageFrame;
				ushort CmdResult = SBU2FCommon.__Global.U2FGetStatusCodeFromResponseMessageFrame(tempVersionResponseMessageFrame, tempVersionResponseMessageFrame2, (tempVersionResponseMessageFrame3 != null) ? tempVersionResponseMessageFrame3.Length : 0);

				ushort tempCmdResult = CmdResult;
				int tempCmdResult2 = (int)TElU2FResultCode.rcNoError;

				// A non-success status throws here, before the payload is read as a version
				// string.
				if (!(tempCmdResult >= 0 && tempCmdResult == tempCmdResult2))
				{
					throw new SBU2FCommon.EElU2FProtocolError(141828, (int)CmdResult, SBU2FCommon.__Global.U2FStatusCodeToMessage(CmdResult));
				}

				byte[] tempVersionResponseMessageFrame4 = VersionResponseMessageFrame;
				int tempVersionResponseMessageFrame5 = 0;
				byte[] tempVersionResponseMessageFrame6 = VersionResponseMessageFrame;
				// The version string is taken from the response bytes without the trailing
				// two-byte status.
				FU2FVersion = SBUtils.__Global.StringOfBytes(tempVersionResponseMessageFrame4, tempVersionResponseMessageFrame5, ((tempVersionResponseMessageFrame6 != null) ? tempVersionResponseMessageFrame6.Length : 0) - 2);

				if (FU2FVersion != "U2F_V2")
				{
					// The exception carries the version string the device reported.
					throw new SBU2FCommon.EElU2FError(141832, "Unsupported U2F protocol version: {0}", FU2FVersion);
				}
			}
			catch (System.Exception)
			{
				// FHIDDevice is passed through an object local because the by-reference argument
				// is typed object. The value is written back so the field reflects the freed
				// device before the original exception is rethrown.
				object tempFHIDDevice2 = FHIDDevice;
				SBUtils.__Global.FreeAndNil(ref tempFHIDDevice2);
				FHIDDevice = (TElHIDDevice)tempFHIDDevice2;
				throw;
			}
		}

		/// <summary>
		/// Releases the open HID device, if any. The field is again routed through an object local
		/// for FreeAndNil and the result is written back.
		/// </summary>
		protected internal override void Close()
		{
			if (FHIDDevice!= null)
			{
				object tempFHIDDevice = FHIDDevice;
				SBUtils.__Global.FreeAndNil(ref tempFHIDDevice);
				FHIDDevice = (TElHIDDevice)tempFHIDDevice;
			}
		}

		/// <summary>
		/// The device starts closed, so every public command throws "Device not opened" until
		/// OpenHID succeeds.
		/// </summary>
		public TElU2FHIDDevice() : base()
		{
			FHIDDevice = null;
			FAutoWink = true;
		}

		/// <summary>
		/// Close runs before the base teardown so the HID handle is released first.
		/// </summary>
		public override void Destroy()
		{
			Close();
			base.Destroy();
		}

		/// <summary>
		/// Locks the channel for TimePeriod. Values outside 0 to 30000 inclusive throw before any
		/// HID traffic.
		/// </summary>
		public void Lock(int TimePeriod)
		{
			if (FHIDDevice == null)
			{
				throw new SBU2FCommon.EElU2FError(141825, "Device not opened");
			}

			if (TimePeriod < 0 || TimePeriod > 30000)
			{
				throw new SBU2FCommon.EElU2FError(141827, "Invalid lock time");
			}

			SBU2FHID.__Global.U2FHIDLock(FHIDDevice, FCID, TimePeriod);
		}

		public void Unlock()
		{
			// Unlocking is a lock request with a period of 0, which passes the range check in
			// Lock.
			Lock(0);
		}

		public void Ping(byte[] Data)
		{
			if (FHIDDevice == null)
			{
				throw new SBU2FCommon.EElU2FError(141825, "Device not opened");
			}

			// Data goes to the HID ping command unchanged, without a check for null or empty
			// input.
			SBU2FHID.__Global.U2FHIDPing(FHIDDevice, FCID, Data);
		}

		public void Sync()
		{
			if (FHIDDevice == null)
			{
				throw new SBU2FCommon.EElU2FError(141825, "Device not opened");
			}

			SBU2FHID.__Global.U2FHIDSync(FHIDDevice, FCID);
		}

		public void Wink()
		{
			if (FHIDDevice == null)
			{
				throw new SBU2FCommon.EElU2FError(141825, "Device not opened");
			}

			// The capability bit is checked before sending, so this call can throw even on an open
			// device.
			if ((FCapFlags & 1) == 0)
			{
				throw new SBU2FCommon.EElU2FError(141826, "Wink command not supported by the device");
			}

			SBU2FHID.__Global.U2FHIDWink(FHIDDevice, FCID);
		}

		/// <summary>
		/// Passes a caller-built frame straight to the channel, with no license check, retry or
		/// wink. Unlike RegisterUser and AuthenticateUser, it returns the response with its
		/// trailing status bytes still in place.
		/// </summary>
		public byte[] SendMessage(byte[] Data, int StartIndex, int Count)
		{
			if (FHIDDevice == null)
			{
				throw new SBU2FCommon.EElU2FError(141825, "Device not opened");
			}

			return SBU2FHID.__Global.U2FHIDMessage(FHIDDevice, FCID, Data, StartIndex, Count);
		}

		/// <summary>
		/// Sends Command with the given slice of Data as a raw HID command on the current channel.
		/// </summary>
		public byte[] SendVendorCommand(byte Command, byte[] Data, int StartIndex, int Count)
		{
			if (FHIDDevice == null)
			{
				throw new SBU2FCommon.EElU2FError(141825, "Device not opened");
			}

			return SBU2FHID.__Global.U2FHIDSendCmd(FHIDDevice, FCID, Command, Data, StartIndex, Count);
		}

		/// <summary>
		/// Shows the channel ID from the last successful init; it keeps its old value after Close
		/// because Close does not reset FCID.
		/// </summary>
		protected internal uint ChannelID
		{
			get
			{
				return FCID;
			}
		}

		public bool AutoWink
		{
			get
			{
				return FAutoWink;
			}
			set
			{
				FAutoWink = value;
			}
		}

		/// <summary>
		/// Raw capability byte; bit 0 is the one Wink and AutoWink rely on.
		/// </summary>
		public byte CapabilitiesFlags
		{
			get
			{
				return FCapFlags;
			}
		}

		public byte VersionInterface
		{
			get
			{
				return FVersionInterface;
			}
		}

		public byte VersionMajor
		{
			get
			{
				return FVersionMajor;
			}
		}

		public byte VersionMinor
		{
			get
			{
				return FVersionMinor;
			}
		}

		public byte VersionBuild
		{
			get
			{
				return FVersionBuild;
			}
		}

		/// <summary>
		/// Holds the version string read in OpenHID; after a successful open it is "U2F_V2".
		/// </summary>
		public string U2FVersion
		{
			get
			{
				return FU2FVersion;
			}
		}

		/// <summary>
		/// Returns null while no device is open.
		/// </summary>
		public TElHIDDevice HIDDevice
		{
			get
			{
				return FHIDDevice;
			}
		}
	}
}
