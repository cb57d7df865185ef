/*
 * Validates ASN.1 tag trees holding PKCS#7 structures and builds such trees from in-memory
 * objects. The Process* methods check tag ids and field counts, then copy fields into signer,
 * issuer and attribute objects; most return 0 or one of the error codes below, and RaisePKCS7Error
 * turns a code into an exception. The Save* methods do the reverse, writing fields in the order
 * the matching Process* method reads them, so saved data parses back. Variable-length fields are
 * read by calling SaveToBuffer twice: once to learn the size, once to fill a buffer resized to it.
 */
using SBPKCS7Utils;
namespace SBPKCS7 {    /* SBPKCS7 */
#pragma warning disable 0
	#region InteropHeader
	using System;
	using System.Runtime.InteropServices;

	[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
	#endregion


	#region Interfaces

	#endregion	/* Interfaces */

	#region SecureBlackbox Base Types

	#endregion	/* SecureBlackbox Base Types */

	#region Class
	public class __Global  
	{
		#region Constants
		/// <summary>
		/// Error codes returned by the int-valued Process* methods, where 0 means success; the
		/// values run consecutively from 7681 to 7709.
		/// </summary>
		public const int SB_PKCS7_ERROR_INVALID_ASN_DATA = 7681;
		public const int SB_PKCS7_ERROR_NO_DATA = 7682;
		public const int SB_PKCS7_ERROR_INVALID_CONTENT_INFO = 7683;
		public const int SB_PKCS7_ERROR_UNKNOWN_DATA_TYPE = 7684;
		public const int SB_PKCS7_ERROR_INVALID_DATA = 7685;
		public const int SB_PKCS7_ERROR_INVALID_ENVELOPED_DATA = 7686;
		public const int SB_PKCS7_ERROR_INVALID_ENVELOPED_DATA_VERSION = 7687;
		public const int SB_PKCS7_ERROR_INVALID_ENVELOPED_DATA_CONTENT = 7688;
		public const int SB_PKCS7_ERROR_INVALID_RECIPIENT_INFOS = 7689;
		public const int SB_PKCS7_ERROR_INVALID_RECIPIENT_INFO = 7690;
		public const int SB_PKCS7_ERROR_INVALID_RECIPIENT_INFO_VERSION = 7691;
		public const int SB_PKCS7_ERROR_INVALID_RECIPIENT_INFO_KEY = 7692;
		public const int SB_PKCS7_ERROR_INVALID_ISSUER = 7693;
		public const int SB_PKCS7_ERROR_INVALID_ALGORITHM = 7694;
		public const int SB_PKCS7_ERROR_INVALID_SIGNED_DATA = 7695;
		public const int SB_PKCS7_ERROR_INVALID_SIGNED_DATA_VERSION = 7696;
		public const int SB_PKCS7_ERROR_INVALID_SIGNER_INFOS = 7697;
		public const int SB_PKCS7_ERROR_INVALID_SIGNER_INFO_VERSION = 7698;
		public const int SB_PKCS7_ERROR_INVALID_SIGNER_INFO = 7699;
		public const int SB_PKCS7_ERROR_INTERNAL_ERROR = 7700;
		public const int SB_PKCS7_ERROR_INVALID_ATTRIBUTES = 7701;
		public const int SB_PKCS7_ERROR_INVALID_DIGESTED_DATA = 7702;
		public const int SB_PKCS7_ERROR_INVALID_DIGESTED_DATA_VERSION = 7703;
		public const int SB_PKCS7_ERROR_INVALID_ENCRYPTED_DATA = 7704;
		public const int SB_PKCS7_ERROR_INVALID_ENCRYPTED_DATA_VERSION = 7705;
		public const int SB_PKCS7_ERROR_INVALID_SIGNED_AND_ENVELOPED_DATA = 7706;
		public const int SB_PKCS7_ERROR_INVALID_SIGNED_AND_ENVELOPED_DATA_VERSION = 7707;
		public const int SB_PKCS7_ERROR_INVALID_AUTHENTICATED_DATA = 7708;
		public const int SB_PKCS7_ERROR_INVALID_AUTHENTICATED_DATA_VERSION = 7709;
		#endregion	/* Constants */

		#region Fields

		#endregion	/* Fields */

		#region Constructor
		/// <summary>
		/// Every member is static, so an instance carries no state.
		/// </summary>
		public __Global()
		{
		}

		#endregion	/*Constructor*/

		#region Error Strings
		internal const string sPKCS7Error = "PKCS#7 error";
		#endregion	/* Error Strings */

		#region Types
		#endregion	/*Types*/

		#region Methods

		/// <summary>
		/// Object identifiers held as their content bytes only, with no tag or length, which is the
		/// same form ProcessContentInfo stores in ContentType.
		/// </summary>
		public static SBUtils.TBufferTypeConst SB_OID_PKCS7_DATA = (SBUtils.TBufferTypeConst)"\u002A\u0086\u0048\u0086\u00F7\u000D\u0001\u0007\u0001";
		public static SBUtils.TBufferTypeConst SB_OID_PKCS7_SIGNED_DATA = (SBUtils.TBufferTypeConst)"\u002A\u0086\u0048\u0086\u00F7\u000D\u0001\u0007\u0002";
		public static SBUtils.TBufferTypeConst SB_OID_PKCS7_ENVELOPED_DATA = (SBUtils.TBufferTypeConst)"\u002A\u0086\u0048\u0086\u00F7\u000D\u0001\u0007\u0003";
		public static SBUtils.TBufferTypeConst SB_OID_PKCS7_SIGNED_AND_ENVELOPED_DATA = (SBUtils.TBufferTypeConst)"\u002A\u0086\u0048\u0086\u00F7\u000D\u0001\u0007\u0004";
		public static SBUtils.TBufferTypeConst SB_OID_PKCS7_DIGESTED_DATA = (SBUtils.TBufferTypeConst)"\u002A\u0086\u0048\u0086\u00F7\u000D\u0001\u0007\u0005";
		public static SBUtils.TBufferTypeConst SB_OID_PKCS7_ENCRYPTED_DATA = (SBUtils.TBufferTypeConst)"\u002A\u0086\u0048\u0086\u00F7\u000D\u0001\u0007\u0006";
		public static SBUtils.TBufferTypeConst SB_OID_PKCS7_AUTHENTICATED_DATA = (SBUtils.TBufferTypeConst)"\u002A\u0086\u0048\u0086\u00F7\u000D\u0001\u0009\u0010\u0001\u0002";
		/// <summary>
		/// Checks an algorithm-identifier tag and splits it into the identifier content (Algorithm)
		/// and the full encoding of the optional second field (Params, or empty when absent). It
		/// returns 0 or SB_PKCS7_ERROR_INVALID_ALGORITHM, and on error it leaves Algorithm and
		/// Params unchanged.
		/// </summary>
		public static int ProcessAlgorithmIdentifier(SBASN1Tree.TElASN1CustomTag Tag, ref byte[] Algorithm, ref byte[] Params, [System.Runtime.InteropServices.DefaultParameterValueAttribute(false)]bool ImplicitTagging)
		{
			int i;
			int Result = 0;
			// The tag must be constrained; its id must be 48 unless ImplicitTagging is set, in
			// which case any id is accepted.
			if (Tag.IsConstrained ? !(ImplicitTagging || Tag.TagId == 48) : true)
			{
				Result = __Global.SB_PKCS7_ERROR_INVALID_ALGORITHM;
				return Result;
			}
			// Accepts exactly one or two fields; zero or three or more fail.
			if (((Tag as SBASN1Tree.TElASN1ConstrainedTag)).Count <= 2 ? ((Tag as SBASN1Tree.TElASN1ConstrainedTag)).Count < 1 : true)
			{
				Result = __Global.SB_PKCS7_ERROR_INVALID_ALGORITHM;
				return Result;
			}
			// The first field must be primitive with tag id 6.
			if (!((Tag as SBASN1Tree.TElASN1ConstrainedTag)).GetField(0).IsConstrained ? !(((Tag as SBASN1Tree.TElASN1ConstrainedTag)).GetField(0).TagId == 6) : true)
			{
				Result = __Global.SB_PKCS7_ERROR_INVALID_ALGORITHM;
				return Result;
			}

			Algorithm = (((Tag as SBASN1Tree.TElASN1ConstrainedTag)).GetField(0) as SBASN1Tree.TElASN1SimpleTag).@Content;
			// The first else binds to the inner if and the second to the outer one, so a one-field
			// identifier yields an empty Params.
			if (((Tag as SBASN1Tree.TElASN1ConstrainedTag)).Count == 2)
				if (((Tag as SBASN1Tree.TElASN1ConstrainedTag)).GetField(1).IsConstrained)
				{
					// The first SaveToBuffer, with an empty buffer, reports the needed size in i;
					// Params is then resized and filled by the second call, which keeps the
					// field's own header.
					i = 0;
					SBUtils.__Global.SetLength(ref Params, i);
					(((Tag as SBASN1Tree.TElASN1ConstrainedTag)).GetField(1) as SBASN1Tree.TElASN1ConstrainedTag).@SaveToBuffer(ref Params, ref i);
					SBUtils.__Global.SetLength(ref Params, i);
					(((Tag as SBASN1Tree.TElASN1ConstrainedTag)).GetField(1) as SBASN1Tree.TElASN1ConstrainedTag).@SaveToBuffer(ref Params, ref i);
				}
				else
				{
					i = 0;
					SBUtils.__Global.SetLength(ref Params, i);
					(((Tag as SBASN1Tree.TElASN1ConstrainedTag)).GetField(1) as SBASN1Tree.TElASN1SimpleTag).@SaveToBuffer(ref Params, ref i);
					SBUtils.__Global.SetLength(ref Params, i);
					(((Tag as SBASN1Tree.TElASN1ConstrainedTag)).GetField(1) as SBASN1Tree.TElASN1SimpleTag).@SaveToBuffer(ref Params, ref i);
				}
			else
				SBUtils.__Global.SetLength(ref Params, 0);
			// Success returns the literal 0 after all checks have passed.
			return 0;
		}

		/// <summary>
		/// Reads a content-info tag into a caller-supplied buffer. Size is the buffer capacity on
		/// input and the content length on output. If the buffer is too small, the result is false
		/// and Size holds the length needed, so a caller can retry with a larger buffer. A
		/// content-info with no content field succeeds with Size 0.
		/// </summary>
		public static bool ProcessContentInfo(SBASN1Tree.TElASN1ConstrainedTag Tag, ref byte[] Buffer, ref int Size, ref byte[] ContentType)
		{
			bool Result = false;
			if (((SBASN1Tree.TElASN1CustomTag)(Tag)).TagId != 48)
				return Result;
			if (Tag.Count < 1 || Tag.Count > 2)
				return Result;
			if (!Tag.GetField(0).IsConstrained ? !(Tag.GetField(0).TagId == 6) : true)
				return Result;
			// ContentType is assigned before the content field is checked, so it may already be
			// set when the method later returns false.
			ContentType = (Tag.GetField(0) as SBASN1Tree.TElASN1SimpleTag).@Content;
			if (Tag.Count == 2)
			{
				// The content field must be constrained with tag id 160 and hold at least one
				// child.
				if (Tag.GetField(1).IsConstrained ? !(Tag.GetField(1).TagId == 160) : true)
					return Result;
				if (((Tag.GetField(1) as SBASN1Tree.TElASN1ConstrainedTag)).Count < 1)
					return Result;
				// A primitive child is copied raw. A constrained child with TagNum 4 is written
				// via SaveContentToBuffer, and any other constrained child is written via
				// SaveToBuffer, which includes its own header.
				if (!((Tag.GetField(1) as SBASN1Tree.TElASN1ConstrainedTag)).GetField(0).IsConstrained)
				{
					byte[] Content = (((Tag.GetField(1) as SBASN1Tree.TElASN1ConstrainedTag)).GetField(0) as SBASN1Tree.TElASN1SimpleTag).@Content;
					int ContentLength = Content != null ? Content.Length : 0;
					// Example: Size 10 and a 16-byte content set Size to 16 and return false
					// without touching Buffer.
					if (Size < ContentLength)
					{
						Size = ContentLength;
						Result = false;
					}
					else
					{
						Size = ContentLength;
						// Buffer must already hold at least Size bytes, because Move writes at
						// offset 0 without resizing.
						SBUtils.__Global.Move(Content, 0, Buffer, 0, Size);
						Result = true;
					}
				}
				else
					if ((((Tag.GetField(1) as SBASN1Tree.TElASN1ConstrainedTag)).GetField(0) as SBASN1Tree.TElASN1ConstrainedTag).TagNum == 4)
						Result = (((Tag.GetField(1) as SBASN1Tree.TElASN1ConstrainedTag)).GetField(0) as SBASN1Tree.TElASN1ConstrainedTag).@SaveContentToBuffer(ref Buffer, ref Size);
					else
						Result = (((Tag.GetField(1) as SBASN1Tree.TElASN1ConstrainedTag)).GetField(0) as SBASN1Tree.TElASN1ConstrainedTag).@SaveToBuffer(ref Buffer, ref Size);
			}
			else
			{
				// No content field means empty content, so the result is true.
				Size = 0;
				Result = true;
			}

			return Result;
		}

		/// <summary>
		/// Does the same checks as the buffer overload but hands the content to PKCS7Data through
		/// AddContentPart. Only authenticated-data and signed-data objects receive content. A
		/// digested-data object makes the method return false, and any other object type returns
		/// true with nothing added.
		/// </summary>
		public static bool ProcessContentInfo(SBASN1Tree.TElASN1ConstrainedTag Tag, object PKCS7Data, ref byte[] ContentType)
		{
			byte[] Buffer = null;
			int Size;
			bool Result = false;
			if (((SBASN1Tree.TElASN1CustomTag)(Tag)).TagId != 48)
				return Result;
			if (Tag.Count < 1 || Tag.Count > 2)
				return Result;
			if (!Tag.GetField(0).IsConstrained ? !(Tag.GetField(0).TagId == 6) : true)
				return Result;
			ContentType = (Tag.GetField(0) as SBASN1Tree.TElASN1SimpleTag).@Content;
			if (Tag.Count == 2)
			{
				if (Tag.GetField(1).IsConstrained ? !(Tag.GetField(1).TagId == 160) : true)
					return Result;
				if (((Tag.GetField(1) as SBASN1Tree.TElASN1ConstrainedTag)).Count < 1)
					return Result;
				if (!((Tag.GetField(1) as SBASN1Tree.TElASN1ConstrainedTag)).GetField(0).IsConstrained)
				{
					// A primitive child is passed as its DataSource rather than as copied bytes.
					if (PKCS7Data is TElPKCS7AuthenticatedData)
						((PKCS7Data as TElPKCS7AuthenticatedData)).@AddContentPart((((Tag.GetField(1) as SBASN1Tree.TElASN1ConstrainedTag)).GetField(0) as SBASN1Tree.TElASN1SimpleTag).@DataSource);
					else
						if (PKCS7Data is TElPKCS7SignedData)
							((PKCS7Data as TElPKCS7SignedData)).@AddContentPart((((Tag.GetField(1) as SBASN1Tree.TElASN1ConstrainedTag)).GetField(0) as SBASN1Tree.TElASN1SimpleTag).@DataSource);
						else
							if (PKCS7Data is TElPKCS7DigestedData)
							{
								Result = false;
								return Result;
							}

					// This point is also reached when PKCS7Data is none of the three tested types.
					Result = true;
				}
				else
				{
					// Size starts at 0 with a null Buffer, so the first save call only measures
					// the size; the buffer is sized and the second call fills it.
					Size = 0;
					if ((((Tag.GetField(1) as SBASN1Tree.TElASN1ConstrainedTag)).GetField(0) as SBASN1Tree.TElASN1ConstrainedTag).TagNum == 4)
					{
						(((Tag.GetField(1) as SBASN1Tree.TElASN1ConstrainedTag)).GetField(0) as SBASN1Tree.TElASN1ConstrainedTag).@SaveContentToBuffer(ref Buffer, ref Size);
						SBUtils.__Global.SetLength(ref Buffer, Size);
						(((Tag.GetField(1) as SBASN1Tree.TElASN1ConstrainedTag)).GetField(0) as SBASN1Tree.TElASN1ConstrainedTag).@SaveContentToBuffer(ref Buffer, ref Size);
					}
					else
					{
						(((Tag.GetField(1) as SBASN1Tree.TElASN1ConstrainedTag)).GetField(0) as SBASN1Tree.TElASN1ConstrainedTag).@SaveToBuffer(ref Buffer, ref Size);
						SBUtils.__Global.SetLength(ref Buffer, Size);
						(((Tag.GetField(1) as SBASN1Tree.TElASN1ConstrainedTag)).GetField(0) as SBASN1Tree.TElASN1ConstrainedTag).@SaveToBuffer(ref Buffer, ref Size);
					}

					// Trims Buffer to the final Size before it is passed on.
					SBUtils.__Global.SetLength(ref Buffer, Size);

					if (PKCS7Data is TElPKCS7AuthenticatedData)
						((PKCS7Data as TElPKCS7AuthenticatedData)).@AddContentPart(Buffer, 0, Size);
					else
						if (PKCS7Data is TElPKCS7SignedData)
							((PKCS7Data as TElPKCS7SignedData)).@AddContentPart(Buffer, 0, Size);
						else
							if (PKCS7Data is TElPKCS7DigestedData)
							{
								Result = false;
								return Result;
							}

					Result = true;
				}
			}
			else
			{
				Size = 0;
				Result = true;
			}

			return Result;
		}

		/// <summary>
		/// Builds an algorithm identifier in Tag: an identifier field holding a copy of Algorithm,
		/// then always a second field. ImplicitTag 0 gives tag id 48; any other value is used as
		/// the tag id.
		/// </summary>
		public static void SaveAlgorithmIdentifier(SBASN1Tree.TElASN1ConstrainedTag Tag, byte[] Algorithm, byte[] @Params, byte ImplicitTag)
		{
			if (ImplicitTag == 0)
				((SBASN1Tree.TElASN1CustomTag)(Tag)).TagId = (byte)48;
			else
				((SBASN1Tree.TElASN1CustomTag)(Tag)).TagId = ImplicitTag;
			// The new field's id is set to 6 so that ProcessAlgorithmIdentifier will accept it.
			SBASN1Tree.TElASN1SimpleTag Seq = Tag.GetField(Tag.@AddField(false)) as SBASN1Tree.TElASN1SimpleTag;
			((SBASN1Tree.TElASN1CustomTag)(Seq)).TagId = (byte)6;
			Seq.@Content = SBUtils.__Global.CloneBuffer(Algorithm);
			Seq = Tag.GetField(Tag.@AddField(false)) as SBASN1Tree.TElASN1SimpleTag;
			// Empty or null Params gives a tag-5 field with no content. Otherwise the header is
			// suppressed, so Params must already be a complete encoding, which is the form
			// ProcessAlgorithmIdentifier returns.
			Seq.@Content = SBUtils.__Global.CloneBuffer(@Params);
			if (((Params == null) || (Params.Length == 0)))
				((SBASN1Tree.TElASN1CustomTag)(Seq)).TagId = (byte)5;
			else
				((SBASN1Tree.TElASN1CustomTag)(Seq)).WriteHeader = false;
		}

		/// <summary>
		/// Writes a signer in the field order ProcessSignerInfo expects: version, issuer and serial
		/// number, digest algorithm, optional authenticated attributes, digest-encryption
		/// algorithm, encrypted digest and optional unauthenticated attributes.
		/// </summary>
		internal static void SaveSignerInfo(SBASN1Tree.TElASN1ConstrainedTag Tag, TElPKCS7Signer Signer)
		{
			((SBASN1Tree.TElASN1CustomTag)(Tag)).TagId = (byte)48;
			SBASN1Tree.TElASN1SimpleTag Simple = Tag.GetField(Tag.@AddField(false)) as SBASN1Tree.TElASN1SimpleTag;
			((SBASN1Tree.TElASN1CustomTag)(Simple)).TagId = (byte)2;
			// FVersion is stored as a single byte under tag id 2.
			Simple.@Content = SBUtils.__Global.GetByteArrayFromByte((byte)Signer.FVersion);
			SBASN1Tree.TElASN1ConstrainedTag Seq = Tag.GetField(Tag.@AddField(true)) as SBASN1Tree.TElASN1ConstrainedTag;
			SaveIssuerAndSerialNumber(Seq, Signer.FIssuer);
			Seq = Tag.GetField(Tag.@AddField(true)) as SBASN1Tree.TElASN1ConstrainedTag;
			// The digest algorithm is passed null parameters, so its second field is always an
			// empty tag-5 field.
			SaveAlgorithmIdentifier(Seq, Signer.FDigestAlgorithm, null, 0);
			if (Signer.FAuthenticatedAttributes.Count > 0)
			{
				Seq = Tag.GetField(Tag.@AddField(true)) as SBASN1Tree.TElASN1ConstrainedTag;
				// SaveAttributes builds the set with tag id 49, and the tag is then changed to
				// 160, the id ProcessSignerInfo looks for; the attribute block is skipped when the
				// list is empty.
				SBPKCS7Utils.__Global.SaveAttributes(Seq, Signer.FAuthenticatedAttributes, (byte)49);
				((SBASN1Tree.TElASN1CustomTag)(Seq)).TagId = (byte)160;
			}

			Seq = Tag.GetField(Tag.@AddField(true)) as SBASN1Tree.TElASN1ConstrainedTag;
			SaveAlgorithmIdentifier(Seq, Signer.FDigestEncryptionAlgorithm, Signer.FDigestEncryptionAlgorithmParams, 0);
			Simple = Tag.GetField(Tag.@AddField(false)) as SBASN1Tree.TElASN1SimpleTag;
			((SBASN1Tree.TElASN1CustomTag)(Simple)).TagId = (byte)4;
			Simple.@Content = SBUtils.__Global.CloneBuffer(Signer.FEncryptedDigest);
			// Unauthenticated attributes get tag id 161 in the same way and are written only when
			// present.
			if (Signer.FUnauthenticatedAttributes.Count > 0)
			{
				Seq = Tag.GetField(Tag.@AddField(true)) as SBASN1Tree.TElASN1ConstrainedTag;
				SBPKCS7Utils.__Global.SaveAttributes(Seq, Signer.FUnauthenticatedAttributes, (byte)49);
				((SBASN1Tree.TElASN1CustomTag)(Seq)).TagId = (byte)161;
			}
		}

		/// <summary>
		/// Parses a signer-info tag into SignerInfo, returning 0 or an error code. The attribute
		/// lists are cleared first, so they are empty after an early failure, while other fields
		/// may be partly filled. The issuer entries are appended, so SignerInfo.FIssuer should
		/// start empty.
		/// </summary>
		internal static int ProcessSignerInfo(SBASN1Tree.TElASN1CustomTag Tag, TElPKCS7Signer SignerInfo)
		{
			int Result = 0;
			SignerInfo.FAuthenticatedAttributes.Count = 0;
			SignerInfo.FUnauthenticatedAttributes.Count = 0;
			if (Tag.IsConstrained ? !(Tag.TagId == 48) : true)
			{
				Result = __Global.SB_PKCS7_ERROR_INVALID_SIGNER_INFO;
				return Result;
			}
			// The minimum is five fields: version, issuer, digest algorithm, digest-encryption
			// algorithm and encrypted digest, with no attribute block.
			if (((Tag as SBASN1Tree.TElASN1ConstrainedTag)).Count < 5)
			{
				Result = __Global.SB_PKCS7_ERROR_INVALID_SIGNER_INFO;
				return Result;
			}
			if (!((Tag as SBASN1Tree.TElASN1ConstrainedTag)).GetField(0).IsConstrained ? !(((Tag as SBASN1Tree.TElASN1ConstrainedTag)).GetField(0).TagId == 2) : true)
			{
				Result = __Global.SB_PKCS7_ERROR_INVALID_SIGNER_INFO;
				return Result;
			}
			// The version content must be exactly the single byte 1; any other value gives the
			// version error.
			if (!SBUtils.__Global.CompareContent((((Tag as SBASN1Tree.TElASN1ConstrainedTag)).GetField(0) as SBASN1Tree.TElASN1SimpleTag).@Content, (SBUtils.TBufferTypeConst)"\x0001"))
			{
				Result = __Global.SB_PKCS7_ERROR_INVALID_SIGNER_INFO_VERSION;
				return Result;
			}
			int i = 0;
			// FContent receives the whole signer-info encoding through the two-pass size query,
			// and the final SetLength trims it to i bytes.
			Tag.@SaveToBuffer(ref SignerInfo.FContent, ref i);
			SBUtils.__Global.SetLength(ref SignerInfo.FContent, i);
			Tag.@SaveToBuffer(ref SignerInfo.FContent, ref i);
			SBUtils.__Global.SetLength(ref SignerInfo.FContent, i);

			// Only version 1 can reach this point, so FVersion is set directly.
			SignerInfo.FVersion = (byte)0x01;
			Result = ProcessIssuerAndSerialNumber(((Tag as SBASN1Tree.TElASN1ConstrainedTag)).GetField(1), SignerInfo.FIssuer);
			if (Result != 0)
				return Result;

			Result = ProcessAlgorithmIdentifier(((Tag as SBASN1Tree.TElASN1ConstrainedTag)).GetField(2), ref SignerInfo.FDigestAlgorithm, ref SignerInfo.FDigestAlgorithmParams, false);
			if (Result != 0)
				return Result;

			// j indexes the field after the digest algorithm, which is either the authenticated
			// attributes or the digest-encryption algorithm.
			int j = 3;
			if (((Tag as SBASN1Tree.TElASN1ConstrainedTag)).GetField(3).IsConstrained && ((Tag as SBASN1Tree.TElASN1ConstrainedTag)).GetField(3).TagId == 160)
			{
				Result = ProcessAttributes(((Tag as SBASN1Tree.TElASN1ConstrainedTag)).GetField(3), SignerInfo.FAuthenticatedAttributes);
				if (Result != 0)
					return Result;

				i = 0;
				SBUtils.__Global.SetLength(ref SignerInfo.FAuthenticatedAttributesPlain, i);
				((Tag as SBASN1Tree.TElASN1ConstrainedTag)).GetField(3).@SaveToBuffer(ref SignerInfo.FAuthenticatedAttributesPlain, ref i);
				SBUtils.__Global.SetLength(ref SignerInfo.FAuthenticatedAttributesPlain, i);
				((Tag as SBASN1Tree.TElASN1ConstrainedTag)).GetField(3).@SaveToBuffer(ref SignerInfo.FAuthenticatedAttributesPlain, ref i);
				// FAuthenticatedAttributesPlain keeps the attribute encoding, with its first byte
				// changed from the implicit 160 to 49.
				SignerInfo.FAuthenticatedAttributesPlain[0] = (byte)49;
				j = 4;
			}

			// Example: with attributes, the fields are 0 version, 1 issuer, 2 digest, 3
			// attributes, 4 encryption algorithm and 5 encrypted digest. Without them, the
			// encryption algorithm is field 3.
			Result = ProcessAlgorithmIdentifier(((Tag as SBASN1Tree.TElASN1ConstrainedTag)).GetField(j), ref SignerInfo.FDigestEncryptionAlgorithm, ref SignerInfo.FDigestEncryptionAlgorithmParams, false);
			if (Result != 0)
				return Result;

			j++;
			// Five fields plus an attribute block leave j at 5 here, which equals Count, so the
			// signer is rejected.
			if (j >= ((Tag as SBASN1Tree.TElASN1ConstrainedTag)).Count)
			{
				Result = __Global.SB_PKCS7_ERROR_INVALID_SIGNER_INFO;
				return Result;
			}
			// The encrypted digest must be primitive with tag id 4.
			if (!((Tag as SBASN1Tree.TElASN1ConstrainedTag)).GetField(j).IsConstrained ? !(((Tag as SBASN1Tree.TElASN1ConstrainedTag)).GetField(j).TagId == 4) : true)
			{
				Result = __Global.SB_PKCS7_ERROR_INVALID_SIGNER_INFO;
				return Result;
			}

			SignerInfo.FEncryptedDigest = (((Tag as SBASN1Tree.TElASN1ConstrainedTag)).GetField(j) as SBASN1Tree.TElASN1SimpleTag).@Content;
			j++;
			// Ending right after the encrypted digest is valid.
			if (j >= ((Tag as SBASN1Tree.TElASN1ConstrainedTag)).Count)
			{
				Result = 0;
				return Result;
			}
			// A trailing field other than a constrained tag 161 is ignored, and so is anything
			// after it.
			if (((Tag as SBASN1Tree.TElASN1ConstrainedTag)).GetField(j).IsConstrained && ((Tag as SBASN1Tree.TElASN1ConstrainedTag)).GetField(j).TagId == 161)
			{
				Result = ProcessAttributes(((Tag as SBASN1Tree.TElASN1ConstrainedTag)).GetField(j), SignerInfo.FUnauthenticatedAttributes);
				if (Result != 0)
					return Result;
			}

			return 0;
		}

		/// <summary>
		/// Parses a constrained tag of attributes into Attributes, one entry per child: the
		/// identifier content plus a list of the full encodings of its values. It returns 0 or
		/// SB_PKCS7_ERROR_INVALID_ATTRIBUTES, and the outer tag's own id is not checked. An empty
		/// tag gives Count 0 and success.
		/// </summary>
		internal static int ProcessAttributes(SBASN1Tree.TElASN1CustomTag Tag, SBPKCS7Utils.TElPKCS7Attributes Attributes)
		{
			int j;
			int k;
			int Result = 0;
			// Attributes is cleared first, so after a failure it holds only the entries parsed
			// before the bad one.
			Attributes.Count = 0;
			byte[] PlainText = null;
			if (!Tag.IsConstrained)
			{
				Result = __Global.SB_PKCS7_ERROR_INVALID_ATTRIBUTES;
				return Result;
			}
			int LastIndex = ((Tag as SBASN1Tree.TElASN1ConstrainedTag)).Count - 1;
			int i = 0;
			if (i <= LastIndex)
			{
				do
				{
					// Each attribute must be a constrained tag 48 whose field 0 is a primitive tag
					// 6 and whose field 1 is a constrained tag 49.
					if (((Tag as SBASN1Tree.TElASN1ConstrainedTag)).GetField(i).IsConstrained ? !(((Tag as SBASN1Tree.TElASN1ConstrainedTag)).GetField(i).TagId == 48) : true)
					{
						Result = __Global.SB_PKCS7_ERROR_INVALID_ATTRIBUTES;
						return Result;
					}

					SBASN1Tree.TElASN1ConstrainedTag NestedSeq = ((Tag as SBASN1Tree.TElASN1ConstrainedTag)).GetField(i) as SBASN1Tree.TElASN1ConstrainedTag;
					if (!NestedSeq.GetField(0).IsConstrained ? !(NestedSeq.GetField(0).TagId == 6) : true)
					{
						Result = __Global.SB_PKCS7_ERROR_INVALID_ATTRIBUTES;
						return Result;
					}
					if (NestedSeq.GetField(1).IsConstrained ? !(NestedSeq.GetField(1).TagId == 49) : true)
					{
						Result = __Global.SB_PKCS7_ERROR_INVALID_ATTRIBUTES;
						return Result;
					}

					// Count grows by one before the slot is written, so index i is valid for both
					// the identifier and the value list.
					Attributes.Count = (int)(i + 1);
					Attributes[i] = SBUtils.__Global.CloneBuffer((NestedSeq.GetField(0) as SBASN1Tree.TElASN1SimpleTag).@Content);
					NestedSeq = NestedSeq.GetField(1) as SBASN1Tree.TElASN1ConstrainedTag;

					int LastValueIndex = NestedSeq.Count - 1;
					j = 0;
					if (j <= LastValueIndex)
					{
						do
						{
							// Each value is measured and then saved with its own header, using the
							// same two-pass pattern.
							k = 0;

							SBUtils.__Global.SetLength(ref PlainText, k);
							NestedSeq.GetField(j).@SaveToBuffer(ref PlainText, ref k);
							SBUtils.__Global.SetLength(ref PlainText, k);
							NestedSeq.GetField(j).@SaveToBuffer(ref PlainText, ref k);
							Attributes.get_Values(i).Add(PlainText);
							j++;
						}
						while(j <= LastValueIndex);
					}

					i++;
				}
				while(i <= LastIndex);
			}

			return 0;
		}

		/// <summary>
		/// Zero is a no-op; any other code throws EPKCS7Error with the number in its message.
		/// </summary>
		public static void RaisePKCS7Error(int ErrorCode)
		{
			if (ErrorCode != 0)
				throw new EPKCS7Error("PKCS#7 error#" + ErrorCode.ToString());
		}

		#endregion	/* Methods */

		#region Nested Types

		#endregion	/* Nested Types */

		#region Constants

		#endregion	/* Constants */
		/// <summary>
		/// Writes issuer and serial number: an outer tag 48 holding a name tag 48 and then the
		/// serial number. Entries that share a group number in consecutive positions go into one
		/// tag-49 set. Each entry is a tag-48 pair of identifier and value, with the value written
		/// under its stored tag.
		/// </summary>
		internal static void SaveIssuerAndSerialNumber(SBASN1Tree.TElASN1ConstrainedTag Tag, TElPKCS7Issuer @Issuer)
		{
			((SBASN1Tree.TElASN1CustomTag)(Tag)).TagId = (byte)48;
			SBASN1Tree.TElASN1ConstrainedTag Seq = Tag.GetField(Tag.@AddField(true)) as SBASN1Tree.TElASN1ConstrainedTag;
			((SBASN1Tree.TElASN1CustomTag)(Seq)).TagId = (byte)48;
			int i;
			// j holds the group number of the set currently open; the SubSeq null test forces a
			// new set for the first entry.
			int j = -1;
			SBASN1Tree.TElASN1ConstrainedTag SubSeq = null;
			SBASN1Tree.TElASN1ConstrainedTag PlainSeq;
			SBASN1Tree.TElASN1SimpleTag Simple;
			int LastIndex = @Issuer.@Issuer.Count - 1;
			i = 0;
			if (i <= LastIndex)
			{
				do
				{
					// Only the previous entry's group is compared. For example, groups 0,0,1 give
					// two sets, the first holding two pairs, while groups 0,1,0 give three sets.
					if (@Issuer.@Issuer.get_Groups(i) != j || SubSeq == null)
					{
						SubSeq = Seq.GetField(Seq.@AddField(true)) as SBASN1Tree.TElASN1ConstrainedTag;
						((SBASN1Tree.TElASN1CustomTag)(SubSeq)).TagId = (byte)49;
						j = @Issuer.@Issuer.get_Groups(i);
					}

					PlainSeq = SubSeq.GetField(SubSeq.@AddField(true)) as SBASN1Tree.TElASN1ConstrainedTag;
					((SBASN1Tree.TElASN1CustomTag)(PlainSeq)).TagId = (byte)48;
					Simple = PlainSeq.GetField(PlainSeq.@AddField(false)) as SBASN1Tree.TElASN1SimpleTag;
					((SBASN1Tree.TElASN1CustomTag)(Simple)).TagId = (byte)6;
					Simple.@Content = SBUtils.__Global.CloneBuffer(@Issuer.@Issuer.get_OIDs(i));
					Simple = PlainSeq.GetField(PlainSeq.@AddField(false)) as SBASN1Tree.TElASN1SimpleTag;
					((SBASN1Tree.TElASN1CustomTag)(Simple)).TagId = @Issuer.@Issuer.get_Tags(i);
					Simple.@Content = SBUtils.__Global.CloneBuffer(@Issuer.@Issuer.get_Values(i));
					i++;
				}
				while(i <= LastIndex);
			}

			// An issuer with no entries still gets an empty name tag before the serial number.
			Simple = Tag.GetField(Tag.@AddField(false)) as SBASN1Tree.TElASN1SimpleTag;
			((SBASN1Tree.TElASN1CustomTag)(Simple)).TagId = (byte)2;
			Simple.@Content = SBUtils.__Global.CloneBuffer(@Issuer.@SerialNumber);
		}

		internal static int ProcessIssuerAndSerialNumber(SBASN1Tree.TElASN1CustomTag Tag, TElPKCS7Issuer @Issuer)
		{
			int i;
			int j;
			SBASN1Tree.TElASN1CustomTag Container;
			SBASN1Tree.TElASN1CustomTag Rdn;
			SBASN1Tree.TElASN1CustomTag Seq;
			int BufSize;
			byte EncTag;
			byte[] TmpStr = null;
			int Result;
			// The outer tag must be a constrained tag 48 with at least two fields, and its first
			// field must also be a constrained tag 48.
			if (Tag.IsConstrained ? !(Tag.TagId == 48) : true)
			{
				Result = __Global.SB_PKCS7_ERROR_INVALID_ISSUER;
				return Result;
			}
			if (((Tag as SBASN1Tree.TElASN1ConstrainedTag)).Count < 2)
			{
				Result = __Global.SB_PKCS7_ERROR_INVALID_ISSUER;
				return Result;
			}
			Container = ((Tag as SBASN1Tree.TElASN1ConstrainedTag)).GetField(0);
			if (Container.IsConstrained ? !(Container.TagId == 48) : true)
			{
				Result = __Global.SB_PKCS7_ERROR_INVALID_ISSUER;
				return Result;
			}

			// Each set must be a constrained tag 49 holding at least one attribute.
			int LastRdnIndex = ((Container as SBASN1Tree.TElASN1ConstrainedTag)).Count - 1;
			i = 0;
			if (i <= LastRdnIndex)
			{
				do
				{
					Rdn = ((Container as SBASN1Tree.TElASN1ConstrainedTag)).GetField(i);
					if (Rdn.IsConstrained ? !(Rdn.TagId == 49) : true)
					{
						Result = __Global.SB_PKCS7_ERROR_INVALID_ISSUER;
						return Result;
					}
					if (((Rdn as SBASN1Tree.TElASN1ConstrainedTag)).Count < 1)
					{
						Result = __Global.SB_PKCS7_ERROR_INVALID_ISSUER;
						return Result;
					}

					int LastAttrIndex = ((Rdn as SBASN1Tree.TElASN1ConstrainedTag)).Count - 1;
					j = 0;
					if (j <= LastAttrIndex)
					{
						do
						{
							Seq = ((Rdn as SBASN1Tree.TElASN1ConstrainedTag)).GetField(j);
							if (Seq.IsConstrained ? !(Seq.TagId == 48) : true)
							{
								Result = __Global.SB_PKCS7_ERROR_INVALID_ISSUER;
								return Result;
							}
							// Each attribute must be a constrained tag 48 with exactly two fields,
							// and its first field must be a primitive tag 6.
							if (((Seq as SBASN1Tree.TElASN1ConstrainedTag)).Count != 2)
							{
								Result = __Global.SB_PKCS7_ERROR_INVALID_ISSUER;
								return Result;
							}
							if (!((Seq as SBASN1Tree.TElASN1ConstrainedTag)).GetField(0).IsConstrained ? !(((Seq as SBASN1Tree.TElASN1ConstrainedTag)).GetField(0).TagId == 6) : true)
							{
								Result = __Global.SB_PKCS7_ERROR_INVALID_ISSUER;
								return Result;
							}
							// A constrained value is stored as its full encoding with the recorded
							// tag set to 4. On a later save, that encoding becomes the content of
							// a tag-4 field.
							if (((Seq as SBASN1Tree.TElASN1ConstrainedTag)).GetField(1).IsConstrained)
							{
								BufSize = 0;
								SBUtils.__Global.SetLength(ref TmpStr, BufSize);
								(((Seq as SBASN1Tree.TElASN1ConstrainedTag)).GetField(1) as SBASN1Tree.TElASN1ConstrainedTag).@SaveToBuffer(ref TmpStr, ref BufSize);
								SBUtils.__Global.SetLength(ref TmpStr, BufSize);
								(((Seq as SBASN1Tree.TElASN1ConstrainedTag)).GetField(1) as SBASN1Tree.TElASN1ConstrainedTag).@SaveToBuffer(ref TmpStr, ref BufSize);
								EncTag = (byte)4;
							}
							else
							{
								// A primitive value keeps its content bytes and its own tag id.
								TmpStr = (((Seq as SBASN1Tree.TElASN1ConstrainedTag)).GetField(1) as SBASN1Tree.TElASN1SimpleTag).@Content;
								EncTag = ((Seq as SBASN1Tree.TElASN1ConstrainedTag)).GetField(1).TagId;
							}

							// Count grows by one, and the new last slot receives the identifier,
							// value, tag and group index i.
							@Issuer.@Issuer.@Count = (int)(@Issuer.@Issuer.@Count + 1);
							@Issuer.@Issuer.set_OIDs(@Issuer.@Issuer.@Count - 1, (((Seq as SBASN1Tree.TElASN1ConstrainedTag)).GetField(0) as SBASN1Tree.TElASN1SimpleTag).@Content);
							@Issuer.@Issuer.set_Values(@Issuer.@Issuer.@Count - 1, TmpStr);
							@Issuer.@Issuer.set_Tags(@Issuer.@Issuer.@Count - 1, EncTag);
							@Issuer.@Issuer.set_Groups(@Issuer.@Issuer.@Count - 1, i);
							j++;
						}
						while(j <= LastAttrIndex);
					}

					i++;
				}
				while(i <= LastRdnIndex);
			}

			// Field 1 must be a primitive tag 2, and its content becomes SerialNumber.
			Tag = ((Tag as SBASN1Tree.TElASN1ConstrainedTag)).GetField(1);
			if (!Tag.IsConstrained ? !(Tag.TagId == 2) : true)
			{
				Result = __Global.SB_PKCS7_ERROR_INVALID_ISSUER;
				return Result;
			}

			@Issuer.@SerialNumber = (Tag as SBASN1Tree.TElASN1SimpleTag).@Content;
			return 0;
		}

	}   /* Class __Global */
	#endregion
}   /* SBPKCS7 */
