/*
 * Provides PKCS#12 bag-type OIDs and helpers that write and read PKCS#7 attribute sets and
 * AlgorithmIdentifiers. The read helpers delegate directly to SBPKCS7.__Global.
 * SaveAlgorithmIdentifier delegates too and can then drop the parameters field. SaveAttributes
 * builds the attribute tree itself.
 */
using SBUtils;
using SBConstants;
using SBASN1;
using SBASN1Tree;
using SBCustomCertStorage;
using SBX509;
using SBPKCS7;
using SBCryptoProv;

namespace SBPKCS7Utils
{
	public class __Global
	{
		// PKCS#12 bag types (RFC 7292, 1.2.840.113549.1.12.10.1.x) and the X.509 certificate type
		// of a CertBag (1.2.840.113549.1.9.22.1)
		public static readonly TBufferTypeConst SB_OID_BAGTYPE_KEY = new byte[] { 0x2A, 0x86, 0x48, 0x86, 0xF7, 0x0D, 0x01, 0x0C, 0x0A, 0x01, 0x01 };
		public static readonly TBufferTypeConst SB_OID_BAGTYPE_SHROUDEDKEY = new byte[] { 0x2A, 0x86, 0x48, 0x86, 0xF7, 0x0D, 0x01, 0x0C, 0x0A, 0x01, 0x02 };
		public static readonly TBufferTypeConst SB_OID_BAGTYPE_CERT = new byte[] { 0x2A, 0x86, 0x48, 0x86, 0xF7, 0x0D, 0x01, 0x0C, 0x0A, 0x01, 0x03 };
		public static readonly TBufferTypeConst SB_OID_BAGTYPE_CRL = new byte[] { 0x2A, 0x86, 0x48, 0x86, 0xF7, 0x0D, 0x01, 0x0C, 0x0A, 0x01, 0x04 };
		public static readonly TBufferTypeConst SB_OID_BAGTYPE_SECRET = new byte[] { 0x2A, 0x86, 0x48, 0x86, 0xF7, 0x0D, 0x01, 0x0C, 0x0A, 0x01, 0x05 };
		public static readonly TBufferTypeConst SB_OID_BAGTYPE_SAFECONTENTS = new byte[] { 0x2A, 0x86, 0x48, 0x86, 0xF7, 0x0D, 0x01, 0x0C, 0x0A, 0x01, 0x06 };
		public static readonly TBufferTypeConst SB_OID_CERTTYPE_X509 = new byte[] { 0x2A, 0x86, 0x48, 0x86, 0xF7, 0x0D, 0x01, 0x09, 0x16, 0x01 };

		/// <summary>
		/// Reads a SET of attributes as SBPKCS7 does.
		/// </summary>
		public static int ProcessAttributes(TElASN1CustomTag Tag, TElPKCS7Attributes Attributes)
		{
			return SBPKCS7.__Global.ProcessAttributes(Tag, Attributes);
		}

		/// <summary>
		/// An AlgorithmIdentifier as SBPKCS7 reads it.
		/// </summary>
		public static int ProcessAlgorithmIdentifier(TElASN1CustomTag Tag, ref byte[] Algorithm, ref byte[] Params, bool ImplicitTagging)
		{
			return SBPKCS7.__Global.ProcessAlgorithmIdentifier(Tag, ref Algorithm, ref Params, ImplicitTagging);
		}

		/// <summary>
		/// An AlgorithmIdentifier as SBPKCS7 writes it; with WriteNullParams unset and no
		/// parameters, the parameters field is left out instead of written as NULL.
		/// </summary>
		public static void SaveAlgorithmIdentifier(TElASN1ConstrainedTag Tag, byte[] Algorithm, byte[] Params, byte ImplicitTag, bool WriteNullParams)
		{
			SBPKCS7.__Global.SaveAlgorithmIdentifier(Tag, Algorithm, Params, ImplicitTag);
			// Field 1 is the parameters entry that follows the OID at field 0. It is removed only
			// when WriteNullParams is false and Params is null or empty.
			if (!WriteNullParams && ((Params == null) || (Params.Length == 0)))
				Tag.RemoveField(1);
		}

		public static void SaveAttributes(TElASN1ConstrainedTag Tag, TElPKCS7Attributes Attributes, byte TagID)
		{
			(Tag as TElASN1CustomTag).TagId = TagID;
			TElASN1ConstrainedTag h;
			TElASN1SimpleTag Field;
			for (int j = 0; j <= Attributes.Count - 1; j++)
			{
				h = Tag.GetField(Tag.AddField(true)) as TElASN1ConstrainedTag;
				(h as TElASN1CustomTag).TagId = 0x30;

				Field = h.GetField(h.AddField(false)) as TElASN1SimpleTag;
				(Field as TElASN1CustomTag).TagId = 6;
				Field.Content = SBUtils.__Global.CloneBuffer(Attributes.FAttributes[j] as byte[]);

				// h now moves to the SET; the SEQUENCE is already attached to Tag.
				h = h.GetField(h.AddField(true)) as TElASN1ConstrainedTag;
				(h as TElASN1CustomTag).TagId = 0x31;
				for (int i = 0; i <= Attributes.get_Values(j).Count - 1; i++)
				{
					Field = h.GetField(h.AddField(false)) as TElASN1SimpleTag;
					(Field as TElASN1CustomTag).WriteHeader = false;
					Field.Content = SBUtils.__Global.CloneBuffer(Attributes.get_Values(j)[i] as byte[]);
				}
			}

		}
	}
}
