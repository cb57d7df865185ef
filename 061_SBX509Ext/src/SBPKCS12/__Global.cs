/*
 * Defines the PKCS#12 error codes and messages, with RaisePKCS12Error turning a code into an
 * exception and returning only for 0. BufToInt and IntToBuf convert between an int and the
 * big-endian content bytes of an ASN.1 INTEGER. ProcessPBEAlgorithmParams and
 * SavePBEAlgorithmParams parse and build a SEQUENCE of OCTET STRING salt and INTEGER iteration
 * count, using those two converters for the count. CompareLongIntMem compares integer buffers
 * while allowing one leading zero byte. The bag type OID aliases at the end re-expose constants
 * from SBPKCS7Utils under local names.
 */
using System;
using System.Runtime.InteropServices;

using SBConstants;
using SBPKCS7Utils;
using SBUtils;
using SBX509;
using SBHashFunction;
using SBRSA;
using SBBlowfish;
using SBRDN;
using SBASN1;
using SBASN1Tree;
using SBPublicKeyCrypto;
using SBAlgorithmIdentifier;
using SBPKCS8;
using SBCustomCertStorage;
using SBRandom;

namespace SBPKCS12
{
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class __Global //All Unit-scoped constants,types,variables and routines go here
	{
		
		/// <summary>
		/// Twenty consecutive codes from 7937 to 7956; each name below is the previous one plus 1,
		/// so inserting a name shifts every later value.
		/// </summary>
		public const int SB_PKCS12_ERROR_INVALID_ASN_DATA = 7937;
		public const int SB_PKCS12_ERROR_NO_DATA = SB_PKCS12_ERROR_INVALID_ASN_DATA + 1;
		public const int SB_PKCS12_ERROR_INVALID_DATA = SB_PKCS12_ERROR_NO_DATA + 1;
		public const int SB_PKCS12_ERROR_INVALID_VERSION = SB_PKCS12_ERROR_INVALID_DATA + 1;
		public const int SB_PKCS12_ERROR_INVALID_CONTENT = SB_PKCS12_ERROR_INVALID_VERSION + 1;
		public const int SB_PKCS12_ERROR_INVALID_AUTHENTICATED_SAFE_DATA = SB_PKCS12_ERROR_INVALID_CONTENT + 1;
		public const int SB_PKCS12_ERROR_INVALID_MAC_DATA = SB_PKCS12_ERROR_INVALID_AUTHENTICATED_SAFE_DATA + 1;
		public const int SB_PKCS12_ERROR_INVALID_SAFE_CONTENTS = SB_PKCS12_ERROR_INVALID_MAC_DATA + 1;
		public const int SB_PKCS12_ERROR_INVALID_SAFE_BAG = SB_PKCS12_ERROR_INVALID_SAFE_CONTENTS + 1;
		public const int SB_PKCS12_ERROR_INVALID_SHROUDED_KEY_BAG = SB_PKCS12_ERROR_INVALID_SAFE_BAG + 1;
		public const int SB_PKCS12_ERROR_UNKNOWN_PBE_ALGORITHM = SB_PKCS12_ERROR_INVALID_SHROUDED_KEY_BAG + 1;
		public const int SB_PKCS12_ERROR_INTERNAL_ERROR = SB_PKCS12_ERROR_UNKNOWN_PBE_ALGORITHM + 1;
		public const int SB_PKCS12_ERROR_INVALID_PBE_ALGORITHM_PARAMS = SB_PKCS12_ERROR_INTERNAL_ERROR + 1;
		public const int SB_PKCS12_ERROR_INVALID_CERT_BAG = SB_PKCS12_ERROR_INVALID_PBE_ALGORITHM_PARAMS + 1;
		public const int SB_PKCS12_ERROR_UNSUPPORTED_CERTIFICATE_TYPE = SB_PKCS12_ERROR_INVALID_CERT_BAG + 1;
		public const int SB_PKCS12_ERROR_INVALID_PRIVATE_KEY = SB_PKCS12_ERROR_UNSUPPORTED_CERTIFICATE_TYPE + 1;
		public const int SB_PKCS12_ERROR_INVALID_MAC = SB_PKCS12_ERROR_INVALID_PRIVATE_KEY + 1;
		public const int SB_PKCS12_ERROR_NO_CERTIFICATES = SB_PKCS12_ERROR_INVALID_MAC + 1;
		public const int SB_PKCS12_ERROR_INVALID_PASSWORD = SB_PKCS12_ERROR_NO_CERTIFICATES + 1;
		public const int SB_PKCS12_ERROR_BUFFER_TOO_SMALL = SB_PKCS12_ERROR_INVALID_PASSWORD + 1;

		internal const string sInvalidASNData = "Invalid ASN.1 sequence";
		internal const string sNoData = "No data";
		internal const string sInvalidData = "Invalid data";
		internal const string sInvalidVersion = "Invalid version";
		internal const string sInvalidContent = "Invalid content";
		internal const string sInvalidAuthSafeData = "Invalid authenticated safe data";
		internal const string sInvalidMACData = "Invalid MAC data";
		internal const string sInvalidSafeContents = "Invalid safe contents";
		internal const string sInvalidSafeBag = "Invalid safe bag";
		internal const string sShroudedKeyBag = "Shrowded key bag";
		internal const string sInvalidPBEAlgorithm = "invalid PBE algorithm";
		internal const string sInternalError = "Internal error";
		internal const string sInvalidPBEAlgoParams = "Invalid PBE algorithm";
		internal const string sInvalidCertBag = "Invalid certificate bag";
		internal const string sUnsupportedCertType = "Unsupported certificate type";
		internal const string sInvalidPrivateKey = "Invalid private key";
		internal const string sInvalidMAC = "Invalid MAC";
		internal const string sNoCertificates = "No certificates found";
		internal const string sInvalidPassword = "Invalid password";
		internal const string sBufferTooSmall = "Buffer too small";
		internal const string sPKCS12Error = "PKCS#12 error";
		/// <summary>
		/// Identifiers 1, 2 and 3 used for key, IV and MAC derivation.
		/// </summary>
		internal const int SB_PKCS12_KEYDERIVATION_ID_KEY = 1;
		internal const int SB_PKCS12_KEYDERIVATION_ID_IV = 2;
		internal const int SB_PKCS12_KEYDERIVATION_ID_MAC = 3;

		/// <summary>
		/// Reads an unsigned big-endian value; null, empty or longer than four bytes gives 0, e.g.
		/// {0x01, 0x00} gives 0*1 + 1*256 = 256.
		/// </summary>
		public static int BufToInt(byte[] Buffer)
		{
			byte[] tempVar = Buffer;
			int tempVar_2 = Buffer != null ? tempVar.Length : 0;
			int i, p;
			int n = tempVar_2;
			int result = 0;
			// Anything wider than an int returns 0 instead of a truncated value.
			if (n > 4) return result;
			p = 1;
			{
				var stop = 0;
				for (i = n - 1; i >= stop; i--)
				{
					result += Buffer[i] * p;
					p <<= 8;
				}
			}
			return result;
		}

		/// <summary>
		/// Produces the shortest big-endian bytes for a positive value, with a leading zero when
		/// the top bit is set; e.g. 2048 gives {0x08, 0x00} and 200 gives {0x00, 0xC8}.
		/// </summary>
		public static byte[] IntToBuf(int Number)
		{
			byte[] t;
			int i;
			byte[] result = null;
			if (Number == 0)
				result = SBUtils.__Global.GetByteArrayFromByte(0);
			else
			{
				// Five bytes leave room for four value bytes plus one leading zero.
				i = 5;
				t = new byte[i];
				// Fills t from the end, one low byte per pass, until the remaining value reaches
				// 0; i ends at the first written byte.
				while (true)
				{
					if (Number <= 0) break;
					i--;
					t[i] = (byte) ((Number) & 0xff);
					Number >>= 8;
				}
				// A leading byte of 0x80 or more would read as negative in an ASN.1 INTEGER, so a
				// zero byte is put before it.
				if (t[i] >= 0x80)
				{
					i--;
					t[i] = 0;
				}
				SBUtils.__Global.SetLength(ref result, t.Length - i);
				SBUtils.__Global.Move(t, i, result, 0, result.Length);
			}
			return result;
		}

		/// <summary>
		/// Returns for 0; every other code throws EPKCS12Error, with unlisted codes such as 9000
		/// giving "PKCS#12 error#9000".
		/// </summary>
		public static void RaisePKCS12Error(int ErrorCode)
		{
			switch (ErrorCode)
			{
				case SB_PKCS12_ERROR_INVALID_ASN_DATA:
					throw new EPKCS12Error(sInvalidASNData);
				case SB_PKCS12_ERROR_NO_DATA:
					throw new EPKCS12Error(sNoData);
				case SB_PKCS12_ERROR_INVALID_DATA:
					throw new EPKCS12Error(sInvalidData);
				case SB_PKCS12_ERROR_INVALID_VERSION:
					throw new EPKCS12Error(sInvalidVersion);
				case SB_PKCS12_ERROR_INVALID_CONTENT:
					throw new EPKCS12Error(sInvalidContent);
				case SB_PKCS12_ERROR_INVALID_AUTHENTICATED_SAFE_DATA:
					throw new EPKCS12Error(sInvalidAuthSafeData);
				case SB_PKCS12_ERROR_INVALID_MAC_DATA:
					throw new EPKCS12Error(sInvalidMACData);
				case SB_PKCS12_ERROR_INVALID_SAFE_CONTENTS:
					throw new EPKCS12Error(sInvalidSafeContents);
				case SB_PKCS12_ERROR_INVALID_SAFE_BAG:
					throw new EPKCS12Error(sInvalidSafeBag);
				case SB_PKCS12_ERROR_INVALID_SHROUDED_KEY_BAG:
					throw new EPKCS12Error(sShroudedKeyBag);
				case SB_PKCS12_ERROR_UNKNOWN_PBE_ALGORITHM:
					throw new EPKCS12Error(sInvalidPBEAlgorithm);
				case SB_PKCS12_ERROR_INTERNAL_ERROR:
					throw new EPKCS12Error(sInternalError);
				case SB_PKCS12_ERROR_INVALID_PBE_ALGORITHM_PARAMS:
					throw new EPKCS12Error(sInvalidPBEAlgoParams);
				case SB_PKCS12_ERROR_INVALID_CERT_BAG:
					throw new EPKCS12Error(sInvalidCertBag);
				case SB_PKCS12_ERROR_UNSUPPORTED_CERTIFICATE_TYPE:
					throw new EPKCS12Error(sUnsupportedCertType);
				case SB_PKCS12_ERROR_INVALID_PRIVATE_KEY:
					throw new EPKCS12Error(sInvalidPrivateKey);
				case SB_PKCS12_ERROR_INVALID_MAC:
					throw new EPKCS12Error(sInvalidMAC);
				case SB_PKCS12_ERROR_NO_CERTIFICATES:
					throw new EPKCS12Error(sNoCertificates);
				case SB_PKCS12_ERROR_INVALID_PASSWORD:
					throw new EPKCS12Error(sInvalidPassword);
				case SB_PKCS12_ERROR_BUFFER_TOO_SMALL:
					throw new EPKCS12Error(sBufferTooSmall);
				default :
					throw new EPKCS12Error(sPKCS12Error + '#' + ErrorCode.ToString());
				case 0 :
					return;
			}
		}

		/// <summary>
		/// Buffer must hold exactly one SEQUENCE of exactly two children, OCTET STRING then
		/// INTEGER; on any mismatch it returns false and leaves Salt and Iterations unchanged.
		/// </summary>
		internal static bool ProcessPBEAlgorithmParams(byte[] Buffer, ref byte[] Salt, ref int Iterations)
		{
			TElASN1ConstrainedTag vTag;
			bool result = false;
			byte[] t;
			vTag = new TElASN1ConstrainedTag();
			try
			{
				if (!vTag.LoadFromBuffer(Buffer)) return result;
				if (vTag.Count != 1) return result;
				if (!vTag.GetField(0).IsConstrained || (vTag.GetField(0).TagId != SBASN1.__Global.SB_ASN1_SEQUENCE)) return result;
				if (((TElASN1ConstrainedTag) vTag.GetField(0)).Count != 2) return result;
				if ((((TElASN1ConstrainedTag) vTag.GetField(0)).GetField(0).IsConstrained || (((TElASN1ConstrainedTag) vTag.GetField(0)).GetField(0).TagId != SBASN1.__Global.SB_ASN1_OCTETSTRING)) ||
					(((TElASN1ConstrainedTag) vTag.GetField(0)).GetField(1).IsConstrained || (((TElASN1ConstrainedTag) vTag.GetField(0)).GetField(1).TagId != SBASN1.__Global.SB_ASN1_INTEGER))) return result;
				// Salt receives the tag's Content array as it is, not a CloneBuffer copy.
				Salt = ((TElASN1SimpleTag) ((TElASN1ConstrainedTag) vTag.GetField(0)).GetField(0)).Content;
				t = ((TElASN1SimpleTag) ((TElASN1ConstrainedTag) vTag.GetField(0)).GetField(1)).Content;
				// An iteration count longer than four bytes comes back as 0 through BufToInt.
				Iterations = BufToInt(t);
				result = true;
			}
			finally
			{
				// Runs on every return path, including the early false returns inside try.
				object tempVar = vTag;
				SBUtils.__Global.FreeAndNil(ref tempVar);
				vTag = tempVar as TElASN1ConstrainedTag;
			}
			return result;
		}

		/// <summary>
		/// Inverse of ProcessPBEAlgorithmParams: turns Tag into a SEQUENCE, appends the salt and
		/// the count, and always returns true; e.g. 2048 is written as INTEGER content 08 00, which
		/// BufToInt reads back as 2048.
		/// </summary>
		internal static bool SavePBEAlgorithmParams(byte[] Salt, int Iterations, TElASN1ConstrainedTag Tag)
		{
			TElASN1SimpleTag vTag;

			Tag.TagId = SBASN1.__Global.SB_ASN1_SEQUENCE;
			vTag = (TElASN1SimpleTag) Tag.GetField(Tag.AddField(false));
			vTag.TagId = SBASN1.__Global.SB_ASN1_OCTETSTRING;
			vTag.Content = SBUtils.__Global.CloneBuffer(Salt);
			vTag = (TElASN1SimpleTag) Tag.GetField(Tag.AddField(false));
			vTag.TagId = SBASN1.__Global.SB_ASN1_INTEGER;
			vTag.Content = IntToBuf(Iterations);
			return true;
		}

		/// <summary>
		/// Treats two big-endian integers as equal when their bytes match, or when the longer is
		/// one byte longer, starts with 0 and the rest match; e.g. {0x00, 0x81} equals {0x81}.
		/// Lengths differing by more than one give false.
		/// </summary>
		internal static bool CompareLongIntMem(byte[] Buffer1, byte[] Buffer2)
		{
			int l1, l2;
			bool result = false;
			byte[] tempVar = Buffer1;
			int tempVar_2 = Buffer1 != null ? tempVar.Length : 0;
			l1 = tempVar_2;
			byte[] tempVar_3 = Buffer2;
			int tempVar_4 = Buffer2 != null ? tempVar_3.Length : 0;
			l2 = tempVar_4;
			if (l1 != l2 &&
				l1 + 1 != l2 &&
				l1 - 1 != l2) return result;
			if (l1 == l2)
				result = SBUtils.__Global.CompareMem(Buffer1, 0, Buffer2, 0);
			else if (l1 + 1 == l2)
				result = Buffer2[0] == 0 && SBUtils.__Global.CompareMem(Buffer1, 0, Buffer2, 1);
			else if (l1 - 1 == l2)
				result = Buffer1[0] == 0 && SBUtils.__Global.CompareMem(Buffer1, 1, Buffer2, 0);
			return result;
		}

        /// <summary>
        /// Local names for the bag and certificate type OIDs defined in SBPKCS7Utils.
        /// </summary>
        internal static SBUtils.TBufferTypeConst SB_OID_KEY_BAG = (SBUtils.TBufferTypeConst) SBPKCS7Utils.__Global.SB_OID_BAGTYPE_KEY;
        internal static SBUtils.TBufferTypeConst SB_OID_PKCS8_SHROUDED_KEY_BAG = (SBUtils.TBufferTypeConst) SBPKCS7Utils.__Global.SB_OID_BAGTYPE_SHROUDEDKEY;
        internal static SBUtils.TBufferTypeConst SB_OID_CERT_BAG = (SBUtils.TBufferTypeConst) SBPKCS7Utils.__Global.SB_OID_BAGTYPE_CERT;
        internal static SBUtils.TBufferTypeConst SB_OID_CRL_BAG = (SBUtils.TBufferTypeConst) SBPKCS7Utils.__Global.SB_OID_BAGTYPE_CRL;
        internal static SBUtils.TBufferTypeConst SB_OID_SECRET_BAG = (SBUtils.TBufferTypeConst) SBPKCS7Utils.__Global.SB_OID_BAGTYPE_SECRET;
        internal static SBUtils.TBufferTypeConst SB_OID_SAFE_CONTENTS_BAG = (SBUtils.TBufferTypeConst) SBPKCS7Utils.__Global.SB_OID_BAGTYPE_SAFECONTENTS;
        internal static SBUtils.TBufferTypeConst SB_OID_CERT_TYPE_X509 = (SBUtils.TBufferTypeConst) SBPKCS7Utils.__Global.SB_OID_CERTTYPE_X509;
	}
	
}
