/*
 * Gathers the S/MIME layer's shared constants and two certificate storage helpers. The constants
 * are bit flags for verification problems, digest algorithm names, numbered error codes with their
 * messages, and MIME header templates whose {n} slots are filled with String.Format-style
 * arguments. A static field initializer forces TElMessagePartHandlerSMime's static constructor to
 * run as part of this class's type initialization. AddCertificate and MergeCertStorages copy
 * certificates into a destination storage passed by ref, creating a TElMemoryCertStorage only once
 * there is something to add.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

using SBASN1Tree;
using SBCustomCertStorage;
using SBMIME;
using SBRDN;
using SBUtils;
using SBX509;

namespace SBSMIMECore
{
	public class __Global
	{
		/// <summary>
		/// Each flag is a distinct power of two, so several can be OR-ed into one value: for
		/// example, smeInvalidSignature | smeInvalidMessageDigest = 0x8 | 0x80 = 0x88. smeMax
		/// equals the highest flag, 0x100.
		/// </summary>
		public const int
			smeUnknown = 0x1,
			smeSignaturePartNotFound = 0x2,
			smeBodyPartNotFound = 0x4,
			smeInvalidSignature = 0x8,
			smeSigningCertificateMismatch = 0x10,
			smeEncryptingCertificateMismatch = 0x20,
			smeNoData = 0x40,
			smeInvalidMessageDigest = 0x80,
			smeOmittedMessageDigest = 0x100,
			smeMax = 0x100;


		public const string
			SMIME_STR_ALG_MD5 = "md5",
			SMIME_STR_ALG_SHA1 = "sha1",
			SMIME_STR_ALG_SHA256 = "sha256",
			SMIME_STR_ALG_SHA384 = "sha384",
			SMIME_STR_ALG_SHA512 = "sha512",

			SMIME_STR_ALG_SHA3_256 = "sha3-256",
			SMIME_STR_ALG_SHA3_384 = "sha3-384",
			SMIME_STR_ALG_SHA3_512 = "sha3-512",

			SMIME_STR_ALG_BLAKE2S_128 = "blake2s-128",
			SMIME_STR_ALG_BLAKE2S_160 = "blake2s-160",
			SMIME_STR_ALG_BLAKE2S_224 = "blake2s-224",
			SMIME_STR_ALG_BLAKE2S_256 = "blake2s-256",
			SMIME_STR_ALG_BLAKE2B_160 = "blake2b-160",
			SMIME_STR_ALG_BLAKE2B_256 = "blake2b-256",
			SMIME_STR_ALG_BLAKE2B_384 = "blake2b-384",
			SMIME_STR_ALG_BLAKE2B_512 = "blake2b-512";


		/// <summary>
		/// Codes are offsets from a base value: for example, SB_SMIME_ERROR_SIGNING_FAILED =
		/// 0x14000 + 8 = 0x14008. Each code has a message string of matching name in the next
		/// block.
		/// </summary>
		public const int
			SB_SMIME_ERROR_BASE = 0x00014000,
			SB_SMIME_ERROR_NO_SIGNING_CERTIFICATE_STORAGE			= (SB_SMIME_ERROR_BASE +  1),
			SB_SMIME_ERROR_NO_SIGNING_CERTIFICATE					= (SB_SMIME_ERROR_BASE +  2),
			SB_SMIME_ERROR_HEADER_ASSEMBLING_FAILED					= (SB_SMIME_ERROR_BASE +  3),
			SB_SMIME_ERROR_NO_ENCRYPTION_CERTIFICATE_STORAGE		= (SB_SMIME_ERROR_BASE +  4),
			SB_SMIME_ERROR_NO_ENCRYPTION_CERTIFICATE				= (SB_SMIME_ERROR_BASE +  5),
			SB_SMIME_ERROR_ENCRYPTION_FAILED						= (SB_SMIME_ERROR_BASE +  6),
			SB_SMIME_ERROR_UNKNOWN_DIGEST_ALGORITHM					= (SB_SMIME_ERROR_BASE +  7),
			SB_SMIME_ERROR_SIGNING_FAILED							= (SB_SMIME_ERROR_BASE +  8)
			;

		/// <summary>
		/// Header templates use CRLF line endings, and a tab-indented continuation line folds the
		/// long Content-Type value. The {0} slot takes the charset; CSignatureHeader has no slot,
		/// and SUnknownDigestAlgorithm takes the algorithm name in {0}.
		/// </summary>
		public const string
			CEnvelopedHeader = "Content-Type: application/pkcs7-mime; smime-type=enveloped-data;\r\n\tname=smime.p7m; charset=\"{0}\"\r\nContent-Transfer-Encoding: base64\r\nContent-Disposition: attachment; filename=smime.p7m\r\n",
			CSignedHeader = "Content-Type: application/pkcs7-mime; smime-type=signed-data;\r\n\tname=smime.p7m; charset=\"{0}\"\r\nContent-Transfer-Encoding: base64\r\nContent-Disposition: attachment; filename=smime.p7m\r\n",
			CSignatureHeader = "Content-Type: application/pkcs7-signature; name=smime.p7s\r\nContent-Transfer-Encoding: base64\r\nContent-Disposition: attachment; filename=smime.p7s\r\n",
			SDefaultMIMEPrefix = "This is a multi-part message in MIME format",
			SNoSigningCertificateStorage = "No signing certificate storage",
			SNoSigningCertificate = "No signing certificate with private key available in the storage",
			SFailedToAssembleOriginalPartHeader = "Failed to assemble the original part header",
			SNoEncryptionCertificateStorage = "No encryption certificate storage",
			SNoEncryptionCertificate = "No encryption certificate available in the storage",
			SEncryptionFailed = "Failed to encrypt data",
			SSigningFailed = "Failed to sign data",
			SUnknownDigestAlgorithm = "Unknown digest algorithm specified: {0}";

		/// <summary>
		/// The multipart/signed template needs three arguments, in this order: {0} charset, {1}
		/// micalg value and {2} boundary.
		/// </summary>
		internal const string
			CMultipartSignedHeader = "Content-Type: multipart/signed; charset=\"{0}\";\r\n\tprotocol=\"application/pkcs7-signature\"; micalg={1};\r\n\tboundary=\"{2}\"\r\n",
			rsNotDefinedField = "Field \"{0}\" not defined.",
			rsNotDefinedCertStorage = "Certificate storage not specified or the storage is empty.",
			rsNotFindCertForSender = "Certificate needed to sign the message was not found.",
			rsDecodeNotFindCertificate = "Certificate needed to decode the message was not found.",
			rsUnsupportedValueForPropertyName = "Value \"{0}\" for {1} not supported",
			rsSignMessageErrorCode = "Sign message error code: {0}",
			rsSignMessageErrOutSize = "Sign message error: can not calculate destination buffer size.",
			rsUnsupportedCryptAlgorithm = "Unsupported encryption algorithm \"{0}\"",
			rsCryptMessageErrorCode = "Encrypt message error code: {0}",
			rsCryptMessageErrOutSize = "Encrypt message error: can not calculate destination buffer size.",
			rsUnSignMessageErrorCode = "Verify message error code: {0}",
			rsDecodeMessageErrorCode = "Decrypt message error code: {0}",
			rsUnSignMessageErrOutSize = "Verify message error: can not calculate destination buffer size.",
			rsDecodeMessageErrOutSize = "Decrypt message error: can not calculate destination buffer size."
			;

		/// <summary>
		/// Because this is a static field initializer, Initialize runs during __Global's type
		/// initialization, not at a point chosen by callers.
		/// </summary>
		internal static readonly bool Initialized = Initialize();

		public static bool Initialize()
		{
			// The runtime runs a type initializer at most once, so calling Initialize again does
			// not repeat TElMessagePartHandlerSMime's static constructor.
			RuntimeHelpers.RunClassConstructor(typeof(TElMessagePartHandlerSMime).TypeHandle);
			return true;
		}

		#region PRIVATE FUNCTIONS

		/// <summary>
		/// Copies the certificate at SrcCertIndex into DestCertStorage. If the source is null or
		/// the index falls outside 0..Count-1, nothing happens, and a null destination stays null.
		/// </summary>
		internal static void AddCertificate(ref TElCustomCertStorage DestCertStorage, TElCustomCertStorage SrcCertStorage, int SrcCertIndex)
		{
			if ((SrcCertStorage != null) && (SrcCertIndex > -1) && (SrcCertIndex < SrcCertStorage.Count))
			{
				// The destination is created lazily, which is why it is passed by ref.
				if (DestCertStorage == null)
					DestCertStorage = new TElMemoryCertStorage(null);

				DestCertStorage.Add(SrcCertStorage.get_Certificates(SrcCertIndex), true);
			}
		}

		/// <summary>
		/// A null or empty source returns at once without creating the destination. With
		/// bMergePubCert false, only certificates that have a private key are copied.
		/// </summary>
		internal static void MergeCertStorages(ref TElCustomCertStorage DestCertStorage, TElCustomCertStorage SrcCertStorage, bool bMergePubCert = true)
		{
			if (((SrcCertStorage == null) || (SrcCertStorage.Count == 0))) return;

			if (DestCertStorage == null)
				DestCertStorage = new TElMemoryCertStorage(null);

			for (int i = 0; i < SrcCertStorage.Count; i++ )
			{
				TElX509Certificate tmpCert = SrcCertStorage.get_Certificates(i);
				bool pkey = tmpCert.PrivateKeyExists;
				if (!bMergePubCert && !pkey)
					continue;

				// An incoming certificate with a private key displaces a matching destination
				// entry that lacks one, so the private-key copy takes its place. A matching entry
				// that already has a private key is left in place.
				if (pkey)
				{
					int cert = DestCertStorage.IndexOf(tmpCert);
					if (cert >= 0)
					{
						TElX509Certificate tmpDestCert = DestCertStorage.get_Certificates(cert);
						if (!tmpDestCert.PrivateKeyExists)
							DestCertStorage.Remove(cert);
					}
				}

				DestCertStorage.Add(SrcCertStorage.get_Certificates(i), true);
			}
		}

		#endregion PRIVATE FUNCTIONS
	}  // class __Global

} // namespace SBSMIMECore
