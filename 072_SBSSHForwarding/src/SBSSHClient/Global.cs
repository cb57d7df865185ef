/*
 * Shared helpers for the SSH client: byte strings naming known server products, index-paired
 * tables of authentication method names and bit flags, a global tick counter, and stand-alone byte
 * routines. The routines MD5-hash a buffer, write a four-byte big-endian length prefix with a sign
 * byte when needed, search for a byte pattern forward or backward, and trim leading zero bytes.
 * They call one another nowhere, so they may be called in any order. The only mutable state is
 * G_TickCounter, which TickCounter increments.
 */
using System;
using SBUtils;
using SBHashFunction;
using SBConstants;

namespace SBSSHClient
{
	public enum TSBSSHCertAuthMode
	{
		camAuto = 0,
		camStandard = 1,
		camTectia = 2,
		camRawPublicKey = 3
	}

	public static class __Global
	{
		public const int SSH_OPEN_ADMINISTRATIVELY_PROHIBITED = 1;

		internal static readonly TByteArrayConst TECTIA_ID = (TByteArrayConst)"SSH Secure Shell";
		
		internal static readonly TByteArrayConst TECTIA_ID2 = (TByteArrayConst)"SSH Tectia Server";

		internal static readonly TByteArrayConst FREESSHD_ID = (TByteArrayConst)"WeOnlyDo";

		internal static readonly TByteArrayConst TECTIA_ES_ID = (TByteArrayConst)"SSH Secure Shell Toolkit";

		internal static readonly TByteArrayConst FRESSH_ID = (TByteArrayConst)"FreSSH";

		internal static readonly TByteArrayConst GLOBALSCAPESSH_ID = (TByteArrayConst)"GlobalScape";

		internal static readonly TByteArrayConst OPENSSH_ID = (TByteArrayConst)"OpenSSH";

		internal static readonly TByteArrayConst MIKROTIK29_ID = (TByteArrayConst)"Mikrotik_v2.9";

		internal static readonly TByteArrayConst WSFTP_ID = (TByteArrayConst)"WS_FTP";

		internal static readonly TByteArrayConst MODSFTP_ID = (TByteArrayConst)"mod_sftp/0.9";

		internal static readonly TByteArrayConst PMPSERVER_ID = (TByteArrayConst)"PMP SCP Server";

		internal static readonly TByteArrayConst ZSERVER_ID = (TByteArrayConst)"zFTPServer";

		internal static readonly TByteArrayConst F7U12_ID = (TByteArrayConst)"f7u12";

		internal static readonly TByteArrayConst FServU_ID = (TByteArrayConst)"Serv-U_";

		internal static readonly TByteArrayConst MAVERICK_ID = (TByteArrayConst)"Maverick_SSHD";

		// IMPORTANT: if the number of auth types is changed the AuthTypeCount constant *MUST* also be changed,
		// +otherwise the component's logic will break badly.
		internal const int AuthTypeCount = 7;
		
		/// <summary>
		/// Paired by index with AuthTypeConsts, and both hold seven entries to match AuthTypeCount;
		/// "publickey" appears twice (index 3 with flag 2, index 6 with flag 128), so a name alone
		/// does not pick one entry.
		/// </summary>
		public static readonly string[] AuthTypeNames = new string[] {"gssapi-keyex", "gssapi-with-mic", "keyboard-interactive", "publickey", "password", "hostbased", "publickey"};

		/// <summary>
		/// Each value is a single distinct bit, so several methods can be OR-ed into one mask and
		/// tested with AND.
		/// </summary>
		public static readonly int[] AuthTypeConsts = new int[] {64, 32, 16, 2, 4, 8, 128};

		#region internal methods

		/// <summary>
		/// Changed here only by TickCounter, which adds one per call.
		/// </summary>
		internal static long G_TickCounter = 0;

		internal static void TickCounter()
		{
			G_TickCounter++;
		}

		/// <summary>
		/// Builds a fresh MD5 hash object with no crypto provider on each call, feeds the whole
		/// buffer in one Update and returns the digest from Finish.
		/// </summary>
		internal static byte[] HashMD5(byte[] Buffer)
		{
			TElHashFunction Hash;
			Hash = new TElHashFunction(SBConstants.__Global.SB_ALGORITHM_DGST_MD5, (SBCryptoProv.TElCustomCryptoProvider)null);
			try
			{
				Hash.Update(Buffer);
				return Hash.Finish();
			}
			finally
			{
				// FreeAndNil takes an object by ref, so the hash goes through an object variable
				// and back; the finally frees it even if Update or Finish throws.
				object HashObj = Hash;
				SBUtils.__Global.FreeAndNil(ref HashObj);
				Hash = (TElHashFunction)HashObj;
			}
		}

		/// <summary>
		/// Emits a four-byte big-endian length and then S, with a 0x00 byte inserted when S's first
		/// byte has its top bit set; e.g. S = {0x80, 0x01} gives L = 3 and output 00 00 00 03 00 80
		/// 01, while null or empty S gives just 00 00 00 00.
		/// </summary>
		internal static byte[] WriteInt(byte[] S)
		{
			int L;
			bool AddSign;
			byte[] Buf = new byte[0];
			byte[] Sign;
			byte[] Res;
			L = (S == null) ? 0 : S.Length;
			AddSign = false;
			if ((L > 0) && (S[0] >= 0x80))
			{
				// The extra zero byte is counted in the written length, so the prefix covers the
				// sign byte too.
				L++;
				AddSign = true;
			}
			Buf = new byte[4];
			Buf[0] = (byte)(L >> 24);
			Buf[1] = (byte)((L >> 16) & 0xff);
			Buf[2] = (byte)((L >> 8) & 0xff);
			Buf[3] = (byte)(L & 0xff);
			if (AddSign)
			{
				Sign = SBUtils.__Global.GetByteArrayFromByte(0);
				Res = SBUtils.__Global.SBConcatMultipleArrays(new byte[][] { Buf, Sign, S });
				SBUtils.__Global.ReleaseArray(ref Sign);
			}
			else
				Res = SBUtils.__Global.SBConcatArrays(Buf, S);
			SBUtils.__Global.ReleaseArray(ref Buf);
			return Res;
		}

		internal static int MemPos(byte[] SubStr, int SubStrSize, byte[] Str, int Size)
		{
			int I = 0;
			int Result = -1;
			int Temp1 = Size - SubStrSize;

			I = 0;
			if (I <= Temp1)
			{
				// Raising the bound by one turns the loop's != test into an inclusive upper limit;
				// if SubStrSize exceeds Size, the loop is skipped and -1 is returned.
				Temp1++;
				do
				{
					if (SBUtils.__Global.CompareMem(SubStr, 0, Str, I, SubStrSize))
					{
						Result = I;
						break;
					}
					I++;
				}
				while (I != Temp1);
			}

			return Result;
		}

		/// <summary>
		/// Mirror of MemPos that scans from Size - SubStrSize down to 0, so it returns the last
		/// match or -1.
		/// </summary>
		internal static int LastMemPos(byte[] SubStr, int SubStrSize, byte[] Str, int Size)
		{
			int I = 0;
			int Result = -1;
			int Temp1 = 0;

			I = Size - SubStrSize;
			if (I >= Temp1)
			{
				// Lowering the stop value to -1 makes index 0 the last position checked.
				Temp1--;
				do
				{
					if (SBUtils.__Global.CompareMem(SubStr, 0, Str, I, SubStrSize))
					{
						Result = I;
						break;
					}
					I--;
				}
				while (I != Temp1);
			}

			return Result;
		}

		internal static int Max(int A, int B)
		{
			int result;

			if (A >= B)
				result = A;
			else
				result = B;
			return result;
		}

		/// <summary>
		/// Works on at most the first ValLength bytes. It drops leading zero bytes, or keeps or
		/// adds a single 0x00 when StripLeading is false and the first significant byte is above
		/// 0x80, then resizes the array to fit.
		/// </summary>
		internal static void TrimValueEx(ref byte[] Value, bool StripLeading, int ValLength)
		{
			int I = 0;
			int J = 0;
			int K = 0;
			int L = 0;

			if (((Value == null) ? 0 : Value.Length) == 0)
				return;
			J = 0;
			L = (int)SBUtils.__Global.Min(((Value == null) ? 0 : Value.Length), ValLength);
			I = 0;
			while ((I <= (L - 1)) && (Value[I] == 0))
				I++;
			if (I > 0)
			{
				J = 0;
				// K is the number of bytes left after the zeros, and J is where they will be moved
				// to.
				K = L - I + J;
				if ((((K > 0) && (Value[I] > 0x80)) || ((Value == null) ? 0 : Value.Length) == 0) && !StripLeading)
				{
					J++;
					K++;
					if (K > L - I + J)
						SBUtils.__Global.SetLength(ref Value, K);
					Value[0] = 0;
				}
				else if (K > L - I + J)
					SBUtils.__Global.SetLength(ref Value, K);
				// E.g. {00,00,90,01}, ValLength 4, StripLeading false: I = 2, J = 1, K = 3; moving
				// {90,01} to index 1 and cutting to 3 bytes gives {00,90,01}, while with
				// StripLeading true the result is {90,01}.
				SBUtils.__Global.SBMove(Value, I, Value, J, L - I);
				if (K <= L - I + J)
					SBUtils.__Global.SetLength(ref Value, K);
			}
			else if (((Value == null) ? 0 : Value.Length) > 0 && (Value[I] > 0x80) || ((Value == null) ? 0 : Value.Length) == 0)
			{
				if (!StripLeading)
				{
					L = (int)SBUtils.__Global.Min(((Value == null) ? 0 : Value.Length), ValLength);
					// No leading zeros but a high first byte: the array grows by one and the bytes
					// shift right so a 0x00 can go at index 0.
					SBUtils.__Global.SetLength(ref Value, ValLength + 1);
					SBUtils.__Global.SBMove(Value, 0, Value, 1, L);
					Value[0] = 0;
				}
				else
					SBUtils.__Global.SetLength(ref Value, ValLength);
			}
			else
				SBUtils.__Global.SetLength(ref Value, ValLength);
		}

		#endregion

	}
}
