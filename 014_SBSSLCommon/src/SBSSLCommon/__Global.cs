using System;
using SBUtils;

namespace SBSSLCommon
{
	/// <summary>
	/// The SBSSLCommon unit's routines: alert codes and error numbers, length-prefixed fields,
	/// curve numbers.
	/// </summary>
	public static partial class __Global
	{
		/// <summary>Error numbers of the SSL/TLS engine: ERROR_FACILITY_SSL plus the alert ordinal.</summary>
		public const int ERROR_FACILITY_SSL = 0x12000;

		/// <summary>The SSL 3.0 key-block labels 'A', 'BB', 'CCC' ... (RFC 6101 6.2.2).</summary>
		public static readonly byte[][] SingleKeys3 = {
			new byte[] { 0x41 }, new byte[] { 0x42, 0x42 }, new byte[] { 0x43, 0x43, 0x43 },
			new byte[] { 0x44, 0x44, 0x44, 0x44 }, new byte[] { 0x45, 0x45, 0x45, 0x45, 0x45 },
			new byte[] { 0x46, 0x46, 0x46, 0x46, 0x46, 0x46 }, new byte[] { 0x47, 0x47, 0x47, 0x47, 0x47, 0x47, 0x47 } };

		// the wire codes (RFC 5246 7.2, RFC 7507, RFC 8446) of TSBAlertDescription, in its order
		static readonly byte[] AlertCodes = { 0, 10, 20, 21, 22, 30, 40, 41, 42, 43, 44, 45, 46, 47, 48, 49, 50, 51, 60, 70, 71,
			80, 90, 100, 110, 40, 86, 115, 111, 112, 113, 114, 116 };

		public static int ConvertAlertDescriptionToErrorCode(TSBAlertDescription Desc)
		{
			return ERROR_FACILITY_SSL + (int)Desc;
		}

		/// <summary>The wire code of an alert.</summary>
		public static byte ConvertAlertDescriptionToSSLError(TSBAlertDescription Desc)
		{
			return AlertCodes[(int)Desc];
		}

		/// <summary>The alert with the wire code Code (an unknown code: adInternalError).</summary>
		public static TSBAlertDescription ConvertSSLError(int Code)
		{
			int i = Array.IndexOf(AlertCodes, (byte)Code);
			return (i < 0 || Code > 255) ? TSBAlertDescription.adInternalError : (TSBAlertDescription)i;
		}

		/// <summary>
		/// Reads a field of PrefixLen length bytes and that many data bytes at Index; ReadLen is
		/// the whole size. A field that runs past DataLen raises ESecureBlackboxError.
		/// </summary>
		public static byte[] ReadLengthPrefixedArray(byte[] Buffer, int Index, int DataLen, int PrefixLen, ref int ReadLen)
		{
			if (DataLen < PrefixLen || Buffer == null || Index + DataLen > Buffer.Length)
				throw new ESecureBlackboxError("Length-prefixed field is truncated");
			int len = 0;
			for (int i = 0; i < PrefixLen; i++)
				len = (len << 8) | Buffer[Index + i];
			if (len > DataLen - PrefixLen)
				throw new ESecureBlackboxError("Length-prefixed field is truncated");
			ReadLen = PrefixLen + len;
			return SBUtils.__Global.CloneArray(Buffer, Index + PrefixLen, len);
		}

		/// <summary>The TLS named-curve number (RFC 8422) of a curve of the EC key material (0: none).</summary>
		public static int GetTlsCurveByCurve(int Curve)
		{
			switch (Curve)
			{
				case 25101: return 23;
				case 25102: return 24;
				case 25103: return 25;
				default: return 0;
			}
		}

		/// <summary>The curve of the EC key material for a TLS named-curve number (0: none).</summary>
		public static int GetCurveByTlsCurve(int TlsCurve)
		{
			switch (TlsCurve)
			{
				case 23: return 25101;
				case 24: return 25102;
				case 25: return 25103;
				default: return 0;
			}
		}
	}
}
