/*
 * Constants and helpers shared by the SMTP client: error codes, per-command lists of acceptable
 * reply codes, sizes, flags and message formats. The helpers encode text as xtext over its UTF-8
 * bytes, search a byte array within a bounded range, and rank the client's SASL mechanisms by the
 * number after '=' in each entry, keeping those the server also lists. CompareSASLLists relies on
 * CompareSASLValues for each comparison. G_TickCounter is the only mutable state, and only
 * TickCounter changes it.
 */
using System;

namespace SBSMTPClient
{
	public class __Global
	{
		/// <summary>
		/// Each SMTP error code is the facility plus the flag plus a small index, e.g. 0x29000 +
		/// 0x0800 + 1 = 0x29801.
		/// </summary>
		public const int ERROR_FACILITY_SMTP					= 0x29000;
		public const int ERROR_SMTP_ERROR_FLAG					= 0x0800;

		public const int SB_SMTP_ERROR_INVALID_REPLY			= 0x29801;			// Invalid server reply
		public const int SB_SMTP_ERROR_NO_DOMAIN_FOR_LOGIN		= 0x29802;			// Unaccepted domain name for login
		public const int SB_SMTP_ERROR_INVALID_PARAMETER		= 0x29803;			// Invalid parameter
		public const int SB_SMTP_ERROR_NO_APPLICABLE_SASL_MECH	= 0x29804;			// No applicable SASL mechanism
		public const int SB_SMTP_ERROR_AUTH_FAILED				= 0x29805;			// User authentication failed

		public const int DefaultChunkSize = 65536;
		public const int DefaultBufferSize = 1 << 20;

		public const short sdnSuccess = 0x01;
		public const short sdnFailure = 0x02;
		public const short sdnDelay   = 0x04;
		public const short srtFull    = 0x01;
		public const short srtHeaders = 0x02;

		/// <summary>
		/// Each array lists the reply codes treated as acceptable for one command. EHLO's also
		/// includes 500, 502, 504 and 550 besides 250, and the SASL step accepts either 334 or 235.
		/// </summary>
		public static readonly Int16[] StartTLSAccCodes = new Int16[1]{220};
		public static readonly Int16[] EHLOAccCodes = new Int16[5]{250, 500, 502, 504, 550};
		public static readonly Int16[] FROMAccCodes = new Int16[1]{250};
		public static readonly Int16[] RCPTAccCodes = new Int16[2]{250, 251};
		public static readonly Int16[] DATAAccCodes = new Int16[1]{354};
		public static readonly Int16[] AuthPlainAccCodes = new Int16[1]{235};
		public static readonly Int16[] AuthLoginAccCodes = new Int16[1]{334};
		public static readonly Int16[] AuthLoginUserAccCodes = new Int16[1]{334};
		public static readonly Int16[] AuthLoginPassAccCodes = new Int16[1]{235};
		public static readonly Int16[] AuthLoginSASLCodes = new Int16[2]{334, 235};
		public static readonly Int16[] RSETAccCodes = new Int16[1]{250};
		public static readonly Int16[] BDATAccCodes = new Int16[1]{250};
		public static readonly Int16[] QUITAccCodes = new Int16[1]{221};
		public static readonly byte[] MessageEnd = new byte[5]{0x0d, 0x0a, 0x2e, 0x0d, 0x0a};

		internal static long G_TickCounter = 0;

		internal const string SInvalidReply = "Invalid server reply code %d";
		internal const string SErrorSSLNegotiation = "Server cannot perform SSL negotiation due to error %d";
		internal const string SMailAssemblyFailed = "Mail message assembly failed with error %d";
		internal const string SInvalidDomainForLogin = "Unaccepted domain name";
		internal const string SUnacceptedReply = "Unaccepted server reply code %d";
		internal const string SAuthFailed = "User authentication failed";
		internal const string SNoApplicableSaslMechanisms = "No SASL mechanisms supported by both the client and the server";
		internal const string SNoOriginator = "No message originator found";
		internal const string SMultipleOriginators = "Multiple message originators found";
		internal const string SNoRecipients = "No message recipients found";
		internal const string SHeaderParsingFailed = "Failed to parse message header";
		internal const string SInvalidParameter = "Invalid parameter";

		public __Global()
		{
		}

		static internal void TickCounter()
		{
			G_TickCounter++;
		}

		/// <summary>
		/// Converts the string to UTF-8 and writes each byte that is below 33, above 126, '+' or
		/// '=' as '+' followed by two uppercase hex digits, copying the rest as characters. For
		/// example, "a b=" becomes "a+20b+3D". An empty input returns the empty string.
		/// </summary>
		static internal string EncodeXtext(string S)
		{
			string result = SBStrUtils.__Global.EmptyString;
			byte[] Bts = null;
			int J;
			byte Cd;
			System.Text.StringBuilder SB;

			if (SBStrUtils.__Global.StringIsEmpty(S))
			{
				return result;
			}
			Bts = SBStrUtils.__Global.StrToUTF8(S);
			SB = new System.Text.StringBuilder();
			// ToVal is raised past the last index so the do-while stops after index Length-1; with
			// no bytes the loop is skipped.
			int ToVal = (Bts != null ? Bts.Length : 0) - 1;
			J = 0;
			if (J <= ToVal)
			{
				ToVal++;
				do
				{
					Cd = Bts[J];
					if (Cd < 33 || Cd > 126 || Cd == 43/* + */ || Cd == 61/* = */)
					{
						SB.Append('+');
						SB.Append(SBStrUtils.__Global.StringToUpper(SBUtils.__Global.IntToHex(Cd, 2)));
					}
					else
					{
						SB.Append((char)Cd);
					}
					J++;
				}
				while (!(J == ToVal));
			}
			result = SB.ToString();
			SBUtils.__Global.ReleaseArray(ref Bts);
			return result;
		}

		/// <summary>
		/// Returns the index of the first byte equal to What in Arr[StartIndex ..
		/// StartIndex+Count-1], or -1. A null array counts as empty, and a StartIndex outside the
		/// array gives -1.
		/// </summary>
		static internal int ArrayIndexOf(byte[] Arr, byte What, int StartIndex, int Count)
		{
			int result;
			int I;

			if (StartIndex < 0 || StartIndex >= (Arr != null ? Arr.Length : 0))
    	    {
				result = -1;
    	    	return result;
    	    }
			// A range running past the end is cut to fit: with length 10, StartIndex 8 and Count
			// 5, Count becomes 2 and only indexes 8 and 9 are checked.
			if (StartIndex + Count > (Arr != null ? Arr.Length : 0))
    	    {
				Count = (Arr != null ? Arr.Length : 0) - StartIndex;
    	    }
    	    if (Count > 0)
    	    {
				int ToVal = StartIndex + Count - 1;
				I = StartIndex;
				if (I <= ToVal)
				{
					ToVal++;
					do
					{
						if (Arr[I] == What)
						{
							return I;
						}
						I++;
					}
					while (!(I == ToVal));
				}
    	    }
    	    result = -1;
    	    return result;
		}

		static internal bool CompareSASLValues(SBStringList.TElStringList CompareList, int I, int K)
		{
			bool result = false;
			int U;
			int M;
			int Z;
			int Y;
			string S1;
			string S2;

			S1 = CompareList.get_Strings(I);
			S2 = CompareList.get_Strings(K);

			Z = SBStrUtils.__Global.StringIndexOf(S1, '=');
			Y = SBStrUtils.__Global.StringIndexOf(S2, '=');

			S1 = SBStrUtils.__Global.StringSubstring(S1, Z + 1);
			S2 = SBStrUtils.__Global.StringSubstring(S2, Y + 1);

			U = SBStrUtils.__Global.StrToIntDef(S1, -1);
			M = SBStrUtils.__Global.StrToIntDef(S2, -1);

			if (U != -1 && (M != -1) && (U > M))
			{
				result = true;
			}

			SBUtils.__Global.ReleaseString(ref S1);
			SBUtils.__Global.ReleaseString(ref S2);
			return result;
		}

		/// <summary>
		/// Repeatedly finds the entry with the largest value in a copy of ClientList, keeping the
		/// earliest on ties, appends its name to the result if ServerList contains it, then removes
		/// it. For example, client {A=1, B=3, C=2} with server {A, C} yields [C, A]. Returns null
		/// when nothing matches, and ClientList itself is left unchanged.
		/// </summary>
		static internal string[] CompareSASLLists(SBStringList.TElStringList ClientList, SBStringList.TElStringList ServerList)
		{
			string[] result = null;
			int I;
			int J;
			int K;
			string S;
			
			SBStringList.TElStringList CopyList = new SBStringList.TElStringList();
			try
			{
				CopyList.Assign(ClientList);

				K = 1;
				while (CopyList.Count > 0)
				{
					J = 0;
					int ToVal = CopyList.Count - 1;
					I = 0;
					if (I <= ToVal)
					{
						ToVal++;
						do
						{
							if (CompareSASLValues(CopyList, I, J))
							{
								J = I;
							}
							I++;
						}
						while(!(I==ToVal));
					}
					S = CopyList.Name(J);
					if (ServerList.IndexOf(S) >= 0)
					{
						SBUtils.__Global.SetLength(ref result, K);
						result[K - 1] = S;
						K++;
					}
					SBUtils.__Global.ReleaseString(ref S);
					CopyList.RemoveAt(J);
				}
			}
			finally
			{
				// The copy is freed even when an exception escapes the loop.
				object ListObj = CopyList;
				SBUtils.__Global.FreeAndNil(ref ListObj);
				CopyList = (SBStringList.TElStringList)ListObj;
			}
			return result;
		}
	}

	/// <summary>
	/// Derives from __Global without adding members, so the same statics are reachable through this
	/// name.
	/// </summary>
	public class Unit : __Global
	{
		public Unit()
		{
		}
	}
}
