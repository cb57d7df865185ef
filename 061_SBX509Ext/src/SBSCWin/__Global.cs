using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Security;

namespace SBSCWin
{
	/// <summary>
	/// The PC/SC reader binding: contexts, reader lists and states, card connections and APDU
	/// exchange, over the PC/SC library (libpcsclite on Linux, whose DWORD and LONG are the
	/// platform's long). Status codes are the PC/SC SCARD_ codes; 0 is success.
	/// </summary>
	public class __Global
	{
		public const uint SCARD_S_SUCCESS = 0;
		public const uint SCARD_E_INSUFFICIENT_BUFFER = 0x80100008;
		public const uint SCARD_STATE_PRESENT = 0x20;
		const int SCARD_SCOPE_SYSTEM = 2;
		const int SCARD_SHARE_SHARED = 2;
		const int SCARD_PROTOCOL_T0_T1 = 3;
		const int SCARD_LEAVE_CARD = 0;
		const string Lib = "libpcsclite.so.1";

		[DllImport(Lib)] static extern IntPtr SCardEstablishContext(IntPtr dwScope, IntPtr pvReserved1, IntPtr pvReserved2, out IntPtr phContext);
		[DllImport(Lib)] static extern IntPtr SCardReleaseContext(IntPtr hContext);
		[DllImport(Lib)] static extern IntPtr SCardListReaders(IntPtr hContext, byte[] mszGroups, byte[] mszReaders, ref IntPtr pcchReaders);
		[DllImport(Lib)] static extern IntPtr SCardGetStatusChange(IntPtr hContext, IntPtr dwTimeout, byte[] rgReaderStates, IntPtr cReaders);
		[DllImport(Lib)] static extern IntPtr SCardConnect(IntPtr hContext, byte[] szReader, IntPtr dwShareMode, IntPtr dwPreferredProtocols, out IntPtr phCard, out IntPtr pdwActiveProtocol);
		[DllImport(Lib)] static extern IntPtr SCardDisconnect(IntPtr hCard, IntPtr dwDisposition);
		[DllImport(Lib)] static extern IntPtr SCardTransmit(IntPtr hCard, byte[] pioSendPci, byte[] pbSendBuffer, IntPtr cbSendLength, IntPtr pioRecvPci, byte[] pbRecvBuffer, ref IntPtr pcbRecvLength);
		[DllImport(Lib)] static extern IntPtr pcsc_stringify_error(IntPtr pcscError);

		/// The protocol each connected card was opened with, for the transmit header.
		static readonly Dictionary<IntPtr, long> Protocols = new Dictionary<IntPtr, long>();

		static uint Code(IntPtr Status)
		{
			return unchecked((uint)Status.ToInt64());
		}

		static byte[] Z(string S)
		{
			return System.Text.Encoding.UTF8.GetBytes(S + "\0");
		}

		public static bool SCSuccess(uint Status)
		{
			return Status == SCARD_S_SUCCESS;
		}

		[SecuritySafeCritical]
		public static uint SCEstablishContext(ref IntPtr Context)
		{
			return Code(SCardEstablishContext((IntPtr)SCARD_SCOPE_SYSTEM, IntPtr.Zero, IntPtr.Zero, out Context));
		}

		[SecuritySafeCritical]
		public static uint SCReleaseContext(IntPtr Context)
		{
			return Code(SCardReleaseContext(Context));
		}

		/// <summary>
		/// Fills Readers (created when null) with the names of the readers PC/SC knows.
		/// </summary>
		[SecuritySafeCritical]
		public static uint SCListReaders(IntPtr Context, ref SBStringList.TElStringList Readers)
		{
			if (Readers == null)
				Readers = new SBStringList.TElStringList();
			IntPtr Len = IntPtr.Zero;
			uint Res = Code(SCardListReaders(Context, null, null, ref Len));
			if (!SCSuccess(Res))
				return Res;
			byte[] Buf = new byte[Len.ToInt64()];
			Res = Code(SCardListReaders(Context, null, Buf, ref Len));
			if (SCSuccess(Res))
				foreach (string Name in System.Text.Encoding.UTF8.GetString(Buf, 0, (int)Len.ToInt64()).Split('\0'))
					if (Name.Length > 0)
						Readers.Add(Name);
			return Res;
		}

		/// <summary>
		/// Asks PC/SC for the current state of ReaderName, at once (no waiting).
		/// </summary>
		[SecuritySafeCritical]
		public static uint SCGetReaderStatus(IntPtr Context, string ReaderName, ref SCARD_READERSTATE State)
		{
			// SCARD_READERSTATE: szReader, pvUserData, dwCurrentState, dwEventState (pointer-sized
			// on Linux), cbAtr, rgbAtr[33], padded to the pointer size.
			int W = IntPtr.Size;
			byte[] Native = new byte[(5 * W + 33 + W - 1) / W * W];
			IntPtr Name = Marshal.AllocHGlobal(Z(ReaderName).Length);
			try
			{
				Marshal.Copy(Z(ReaderName), 0, Name, Z(ReaderName).Length);
				Put(Native, 0, Name.ToInt64());
				GCHandle Pin = GCHandle.Alloc(Native, GCHandleType.Pinned);
				uint Res;
				try
				{
					Res = Code(SCardGetStatusChange(Context, IntPtr.Zero, Native, (IntPtr)1));
				}
				finally
				{
					Pin.Free();
				}
				State.szReader = ReaderName;
				State.dwCurrentState = (uint)Get(Native, 2 * W);
				State.dwEventState = (uint)Get(Native, 3 * W);
				int AtrLen = (int)Math.Min(33, Get(Native, 4 * W));
				State.rgbAtr = new byte[AtrLen];
				Array.Copy(Native, 5 * W, State.rgbAtr, 0, AtrLen);
				return Res;
			}
			finally
			{
				Marshal.FreeHGlobal(Name);
			}
		}

		static void Put(byte[] B, int Off, long V)
		{
			byte[] Bytes = (IntPtr.Size == 8) ? BitConverter.GetBytes(V) : BitConverter.GetBytes((int)V);
			Array.Copy(Bytes, 0, B, Off, Bytes.Length);
		}

		static long Get(byte[] B, int Off)
		{
			return (IntPtr.Size == 8) ? BitConverter.ToInt64(B, Off) : BitConverter.ToUInt32(B, Off);
		}

		public static bool SCIsCardInserted(ref SCARD_READERSTATE State)
		{
			return (State.dwEventState & SCARD_STATE_PRESENT) != 0;
		}

		[SecuritySafeCritical]
		public static uint SCCardConnect(IntPtr Context, ref SCARD_READERSTATE State, ref IntPtr Card)
		{
			IntPtr Protocol;
			uint Res = Code(SCardConnect(Context, Z(State.szReader), (IntPtr)SCARD_SHARE_SHARED, (IntPtr)SCARD_PROTOCOL_T0_T1, out Card, out Protocol));
			if (SCSuccess(Res))
				lock (Protocols)
					Protocols[Card] = Protocol.ToInt64();
			return Res;
		}

		[SecuritySafeCritical]
		public static uint SCCardDisconnect(IntPtr Card)
		{
			lock (Protocols)
				Protocols.Remove(Card);
			return Code(SCardDisconnect(Card, (IntPtr)SCARD_LEAVE_CARD));
		}

		/// <summary>
		/// Sends one command APDU to the card and returns its response (data and status word).
		/// </summary>
		[SecuritySafeCritical]
		public static uint SCTransmit(IntPtr Card, byte[] Command, ref byte[] Response)
		{
			long Protocol;
			lock (Protocols)
				Protocols.TryGetValue(Card, out Protocol);
			// SCARD_IO_REQUEST: dwProtocol, cbPciLength, both DWORDs.
			byte[] Pci = new byte[2 * IntPtr.Size];
			Put(Pci, 0, (Protocol == 0) ? 2 : Protocol);
			Put(Pci, IntPtr.Size, Pci.Length);
			byte[] Buf = new byte[65538];
			IntPtr Len = (IntPtr)Buf.Length;
			uint Res = Code(SCardTransmit(Card, Pci, Command, (IntPtr)Command.Length, IntPtr.Zero, Buf, ref Len));
			Response = SCSuccess(Res) ? SBUtils.__Global.CloneArray(Buf, 0, (int)Len.ToInt64()) : SBUtils.__Global.EmptyArray();
			return Res;
		}

		[SecuritySafeCritical]
		public static string SCGetErrorNameByCode(uint Code)
		{
			try
			{
				return Marshal.PtrToStringAnsi(pcsc_stringify_error((IntPtr)(long)Code));
			}
			catch (Exception)
			{
				return "PC/SC error 0x" + Code.ToString("X8");
			}
		}
	}
}
