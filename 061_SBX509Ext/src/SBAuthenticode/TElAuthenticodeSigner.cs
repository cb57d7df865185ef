/*
 * Signs a PE image in place with an Authenticode signature carried in a CMS signed-data message.
 * OpenFile or OpenStream checks the image and records its header offset, PE32+ shift and alignment
 * padding. AddAuthenticode then hashes the image, skipping the checksum field and the
 * certificate-table entry, builds the indirect-data content and starts the CMS message.
 * AddSignature adds and signs a signer, optionally timestamped through the OnTimestampNeeded
 * handler. CloseFile(true) runs SignFile, which appends the encoded message as a certificate
 * entry, fills in the certificate-table directory and rewrites the header checksum; because
 * FChecksum is begun in AddAuthenticode and finished in SignFile, these calls must come in that
 * order on one open image.
 */
using SBASN1Tree;
using SBASN1;
using SBAuthenticode;
using SBCMS;
using SBConstants;
using SBEncoding;
using SBHashFunction;
using SBStrUtils;
using SBUtils;
using SBX509;
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.ComponentModel;

namespace SBAuthenticode
{
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	[ToolboxItem(true)]
	[SBTypes.PopulateAsyncMethods(true)]
	public partial class TElAuthenticodeSigner : TElAuthenticodeProcessor
	{
		/// <summary>
		/// Running image checksum: begun in AddAuthenticode over the same bytes that are hashed,
		/// extended in SignFile with the appended data, and finalized there.
		/// </summary>
		private TChecksumContext FChecksum;
		/// <summary>
		/// File offset of the PE stamp, read from offset 60; the checksum lies at +88 and the
		/// certificate-table entry at +152 plus FDelta64bit.
		/// </summary>
		private uint FHeaderOffset;
		/// <summary>
		/// Zero bytes that bring the original image length up to a multiple of 8; hashed as if
		/// already part of the file and written before the certificate entry.
		/// </summary>
		private byte[] FPadding;
		private short FStatementType;
		/// <summary>
		/// Image being signed; it must be readable, writable and seekable, since SignFile appends
		/// to it and rewrites header fields.
		/// </summary>
		private Stream FStream;
		private TSBAuthenticodeTimestampNeeded FOnTimestampNeeded;
		/// <summary>
		/// 16 for a PE32+ image and 0 otherwise, because PE32+ data directories lie 16 bytes
		/// further into the optional header.
		/// </summary>
		private uint FDelta64bit;
		/// <summary>
		/// Collects content, certificates and signatures; every Clear replaces it with a fresh
		/// message.
		/// </summary>
		private TElSignedCMSMessage FCMSMessage;
		/// <summary>
		/// True only when OpenFile created the stream, so Clear disposes it; a stream from
		/// OpenStream is only dropped.
		/// </summary>
		private bool FOwnStream;
		
		/// <summary>
		/// Serializes the message, pads it, and appends it as a certificate entry, then writes the
		/// certificate-table directory and the new checksum into the header. Returns 9235 when no
		/// signature was added, 9217 when the saved message cannot be read back, else 0.
		/// </summary>
		protected int SignFile()
		{
			byte[] dwordBytes = default(byte[]);
			int count, read, size;
			byte[] alignment = null;
			byte[] signature = null;
			uint certOffset, certLength, checksum;
			System.IO.MemoryStream cmsStream;
			int result;
			if (FCMSMessage.SignatureCount == 0)
			{
				result = 9235;
				return result;
			}
			cmsStream = new System.IO.MemoryStream();
			result = 9217;
			try
			{
				FCMSMessage.UseUndefSize = false;
				FCMSMessage.UseImplicitContent = true;
				FCMSMessage.Save(cmsStream);
				// Pads the message so that message plus 8-byte header is a multiple of 8. For
				// example, 100 bytes gives (108 % 8) = 4, so 4 zero bytes are added; a length
				// already aligned still gets 8.
				count = (int) (8 - ((cmsStream.Length + 8) % 8));
				SBUtils.__Global.SetLength(ref alignment, count);
				SBUtils.__Global.FillChar(alignment, 0, (byte) count, (byte) 0);
				cmsStream.Write(alignment, 0, count);
				size = (int) cmsStream.Length;
				SBUtils.__Global.SetLength(ref signature, size);
				// Copies the padded message into one array, looping because Read may return fewer
				// bytes than asked.
				cmsStream.Seek(0, System.IO.SeekOrigin.Begin);
				count = 0;
				while (true)
				{
					if (count >= size)
					{
						break;
					}
					read = cmsStream.Read(signature, count, size - count);
					count = count + read;
					if ((read == 0) && (count < size))
					{
						return result;
					}
				}
				// Appends at the end of the image; FPadding, computed from the original length,
				// makes the entry start on a multiple of 8.
				FStream.Position = FStream.Length;
				if (FPadding != null) 
				{
					if (((System.Array) FPadding).Length > 0)
					{
						FStream.Write(FPadding, 0, (FPadding != null) ? ((System.Array) FPadding).Length : 0);
					}
				}
				// The entry's file offset, written later into the certificate-table directory.
				certOffset = (uint) FStream.Position;
				// The 8 extra bytes are the length word and the revision/type word written before
				// the message; a 104-byte padded message gives 112.
				certLength = (uint) (size + 8);
				dwordBytes = UInt32ToBytes(certLength);
				FStream.Write(dwordBytes, 0, 4);
				__Global.CalcChecksum(ref FChecksum, dwordBytes, 4);
				// Low word 0x0200 and high word 2, the revision and certificate-type fields of the
				// PE certificate header, written as 00 02 02 00.
				dwordBytes = UInt32ToBytes((2 << 16) + 512);
				FStream.Write(dwordBytes, 0, 4);
				__Global.CalcChecksum(ref FChecksum, dwordBytes, 4);
				FStream.Write(signature, 0, size);
				__Global.CalcChecksum(ref FChecksum, signature, (uint) size);
				// Fills in the certificate-table entry, offset first and then size. The digest
				// skipped these 8 bytes but the checksum needs them, so they are added here with
				// their final values.
				FStream.Position = (long) (FHeaderOffset + 152 + FDelta64bit);
				dwordBytes = UInt32ToBytes(certOffset);
				FStream.Write(dwordBytes, 0, 4);
				__Global.CalcChecksum(ref FChecksum, dwordBytes, 4);
				dwordBytes = UInt32ToBytes(certLength);
				FStream.Write(dwordBytes, 0, 4);
				__Global.CalcChecksum(ref FChecksum, dwordBytes, 4);
				// The checksum is finalized with the new file length and written last; its own 4
				// bytes are never added to it.
				FStream.Position = (long) (FHeaderOffset + 88);
				checksum = __Global.FinalizeChecksum(ref FChecksum, (uint) FStream.Length);
				dwordBytes = UInt32ToBytes(checksum);
				FStream.Write(dwordBytes, 0, 4);
				result = 0;
			}
			finally
			{
				object obj = cmsStream;
				SBUtils.__Global.FreeAndNil(ref obj);
				cmsStream = (System.IO.MemoryStream) obj;
				SBUtils.__Global.ReleaseArrays(ref alignment, ref signature, ref dwordBytes);
			}
			return result;
		}
		
		/// <summary>
		/// Checks the open stream is an unsigned PE image and notes where its optional header
		/// (FHeaderOffset, FDelta64bit for PE32+) lies and the zero padding that brings it to a
		/// multiple of 8 bytes for the certificate table. Returns 0, 9219 for a file too small,
		/// 9220 without the MZ stamp, 9221 without the PE stamp, 9225 for a signed image.
		/// </summary>
		protected int ReadPEFile()
		{
			byte[] buffer = new byte[4];
			if (FStream.Length < 64)
				return 9219;
			FStream.Position = 0;
			if ((FStream.Read(buffer, 0, 2) != 2) || (buffer[0] != 77) || (buffer[1] != 90))
				return 9220;
			// Offset 60 of the DOS header holds the file offset of the PE stamp.
			FStream.Position = 60;
			FStream.Read(buffer, 0, 4);
			FHeaderOffset = __Global.BytesToUInt32(buffer, 0);
			if ((long)FHeaderOffset + 168 > FStream.Length)
				return 9221;
			FStream.Position = FHeaderOffset;
			FStream.Read(buffer, 0, 4);
			if ((buffer[0] != 80) || (buffer[1] != 69) || (buffer[2] != 0) || (buffer[3] != 0))
				return 9221;
			FStream.Position = FHeaderOffset + 24;
			FStream.Read(buffer, 0, 2);
			// Bytes 0B 02 are the little-endian PE32+ magic at the start of the optional header.
			FDelta64bit = ((buffer[0] == 0x0B) && (buffer[1] == 2)) ? 16u : 0u;
			FStream.Position = FHeaderOffset + 152 + FDelta64bit;
			FStream.Read(buffer, 0, 4);
			if (__Global.BytesToUInt32(buffer, 0) != 0)
				return 9225;
			// A 1001-byte image gets 7 padding bytes; a 1000-byte image gets none.
			SBUtils.__Global.SetLength(ref FPadding, (int)((8 - FStream.Length % 8) % 8));
			return 0;
		}

		/// <summary>
		/// Reads from the current position up to Position in 16 KB blocks. Each block is added to
		/// FChecksum and, unless SkipDigests is set, to HashFunction. Returns false when the stream
		/// ends early or on an exception the default handler does not rethrow. A Position at or
		/// before the current one reads nothing and returns true.
		/// </summary>
		protected bool SeekStream(uint Position, bool SkipDigests, TElHashFunction HashFunction)
		{
			int remaining, read;
			byte[] buffer = null;
			bool result;
			try
			{
				SBUtils.__Global.SetLength(ref buffer, 16384);
				result = false;
				remaining = (int) (Position - FStream.Position);
				try
				{
					while (true)
					{
						if (remaining <= 0)
						{
							break;
						}
						read = FStream.Read(buffer, 0, System.Math.Min(remaining, (buffer != null) ? ((System.Array) buffer).Length : 0));
						if (read == 0)
						{
							return result;
						}
						__Global.CalcChecksum(ref FChecksum, buffer, (uint) read);
						if (!SkipDigests)
						{
							HashFunction.Update(buffer, 0, read);
						}
						remaining = remaining - read;
					}
				}
				catch (System.Exception e)
				{
					if (SBUtils.__Global.DefaultExceptionHandler(e))
					{
						throw;
					}
					return result;
				}
				result = true;
			}
			finally
			{
				SBUtils.__Global.ReleaseArray(ref buffer);
			}
			return result;
		}
		
		/// <summary>
		/// Passes the request to the OnTimestampNeeded handler, and Reply is whatever the handler
		/// leaves in it. With no handler, or on an exception the default handler chooses not to
		/// rethrow, Succeeded becomes false.
		/// </summary>
		protected void DoTimestampNeeded(byte[] Request, ref byte[] Reply, ref bool Succeeded)
		{

			try
			{
				if (FOnTimestampNeeded != null)
					FOnTimestampNeeded(this, Request, ref Reply, ref Succeeded);
				else
					Succeeded = false;
			}
			catch (Exception e)
			{
				if (SBUtils.__Global.DefaultExceptionHandler(e))
					throw;
				Succeeded = false;
			}
		}
		
		/// <summary>
		/// Starts with no open image and an empty message; OpenFile or OpenStream must succeed
		/// before hashing or signing.
		/// </summary>
		public TElAuthenticodeSigner() : base()
		{
			FCMSMessage = new TElSignedCMSMessage();
			FHeaderOffset = 0;
			SBUtils.__Global.SetLength(ref FPadding, 0);
			FStream = null;
		}
		
		/// <summary>
		/// Discards any open image without signing it, disposing the stream only if this object
		/// owns it.
		/// </summary>
		public override void Destroy()
		{
			CloseFile(false);
			object obj = FCMSMessage;
			SBUtils.__Global.FreeAndNil(ref obj);
			FCMSMessage = (TElSignedCMSMessage) obj;
			SBUtils.__Global.ReleaseArray(ref FPadding);
			base.Destroy();
		}

		/// <summary>
		/// Adds the certificate to the message once, skipping one already present; always returns
		/// true.
		/// </summary>
		public bool AddCertificate(TElX509Certificate Certificate)
		{
			if (!FCMSMessage.Certificates.IsPresent(Certificate))
				FCMSMessage.Certificates.Add(Certificate, false);
			return true;
		}
		
		/// <summary>
		/// Hashes the open image with the algorithm chosen by DigestAlgorithm and wraps the digest
		/// in the indirect-data content of the CMS message. Returns false for an unsupported
		/// algorithm or a failure while building the tree. It must follow a successful open and
		/// precede AddSignature.
		/// </summary>
		public bool AddAuthenticode(short DigestAlgorithm)
		{
			byte[] digest = default(byte[]), algorithmOID = default(byte[]);
			byte[] content = null;
			TElASN1ConstrainedTag root, sequence;
			TElASN1CustomTag tag;
			TElASN1SimpleTag simpleTag;
			int size;
			TElHashFunction hashFunction;
			bool result;
			try
			{
				result = false;
				algorithmOID = __Global.GetACHashAlgOID(DigestAlgorithm);

				if(TElHashFunction.IsAlgorithmSupported(algorithmOID, null))
					hashFunction = new TElHashFunction(algorithmOID, (SBCryptoProv.TElCustomCryptoProvider)null);
				else
				{
					return result;
				}
				object obj;
				try
				{
					FStream.Seek(0, System.IO.SeekOrigin.Begin);
					// Reset here, so the checksum SignFile writes depends on this call having run
					// on the current image.
					__Global.InitializeChecksum(ref FChecksum);
					// Hashes from offset 0 to the checksum field and skips its 4 bytes, continues
					// to the certificate-table entry and skips its 8 bytes, then runs to the end;
					// FChecksum gets the same bytes.
					SeekStream(FHeaderOffset + 88, false, hashFunction);
					FStream.Seek(4, System.IO.SeekOrigin.Current);
					SeekStream(FHeaderOffset + 152 + FDelta64bit, false, hashFunction);
					FStream.Seek(8, System.IO.SeekOrigin.Current);
					SeekStream((uint) FStream.Length, false, hashFunction);
					// The padding is hashed as though already appended, matching what SignFile
					// writes.
					if ((FPadding != null ? ((System.Array) FPadding).Length : 0) > 0)
					{
						__Global.CalcChecksum(ref FChecksum, FPadding, (uint) ((FPadding != null) ? ((System.Array) FPadding).Length : 0));
						hashFunction.Update(FPadding, 0, (FPadding != null) ? ((System.Array) FPadding).Length : 0);
					}
					digest = hashFunction.Finish();
				}
				finally
				{
					obj = hashFunction;
					SBUtils.__Global.FreeAndNil(ref obj);
					hashFunction = (TElHashFunction) obj;
				}
				try
				{
					// Builds SEQUENCE { SEQUENCE { PE-image-data OID, SEQUENCE { BIT STRING, [0] {
					// [2] { [0] stamp } } } }, SEQUENCE { SEQUENCE { hash OID, NULL }, OCTET
					// STRING digest } }.
					root = TElASN1ConstrainedTag.CreateInstance();
					try
					{
						root.TagId = 48 /* ASN1SEQUENCE */;
						// AddField returns the new child's index, which is checked against the
						// expected position. A child added with true is then used as a constrained
						// tag, and one added with false as a simple tag.
						if (root.AddField(true) != 0)
						{
							return result;
						}
						sequence = root.GetField(0) as TElASN1ConstrainedTag;
						sequence.TagId = 48 /* ASN1SEQUENCE */;
						if (sequence.AddField(false) != 0)
						{
							return result;
						}
						simpleTag = sequence.GetField(0) as TElASN1SimpleTag;
						simpleTag.TagId = 6 /* SB_ASN1_OBJECT_ID */;
						simpleTag.Content = SBConstants.__Global.SB_OID_SPC_PE_IMAGE_DATA;
						if (sequence.AddField(true) != 1)
						{
							return result;
						}
						tag = sequence.GetField(1) as TElASN1CustomTag;
						tag.TagId = 48 /* ASN1SEQUENCE */;
						if ((tag as TElASN1ConstrainedTag).AddField(false) != 0)
						{
							return result;
						}
						simpleTag = ((tag as TElASN1ConstrainedTag).GetField(0)) as TElASN1SimpleTag;
						simpleTag.TagId = 3 /* ASN1BITSTRING */;
						// A single zero byte, which encodes an empty bit string.
						simpleTag.Content = SBUtils.__Global.BytesOfString("\0");
						if ((tag as TElASN1ConstrainedTag).AddField(true) != 1)
						{
							return result;
						}
						tag = (tag as TElASN1ConstrainedTag).GetField(1) as TElASN1CustomTag;
						tag.TagId = (0x80 /* ASN1CONTEXT_SPECIFIC */ | 0x20 /* ASN1CONSTRUCTED */);
						if ((tag as TElASN1ConstrainedTag).AddField(true) != 0)
						{
							return result;
						}
						tag = (tag as TElASN1ConstrainedTag).GetField(0) as TElASN1CustomTag;
						tag.TagId = (0x80 /* ASN1CONTEXT_SPECIFIC */ | 0x20 /* ASN1CONSTRUCTED */) | 2;
						if ((tag as TElASN1ConstrainedTag).AddField(false) != 0)
						{
							return result;
						}
						tag = ((tag as TElASN1ConstrainedTag).GetField(0)) as TElASN1CustomTag;
						tag.TagId = 0x80 /* ASN1CONTEXT_SPECIFIC */;
						(tag as TElASN1SimpleTag).Content = __Global.SB_AUTHENTICODE_PE_IMAGE_DATA_STAMP;
						if (root.AddField(true) != 1)
						{
							return result;
						}
						sequence = root.GetField(1) as TElASN1ConstrainedTag;
						sequence.TagId = 48 /* ASN1SEQUENCE */;
						if (sequence.AddField(true) != 0)
						{
							return result;
						}
						tag = sequence.GetField(0) as TElASN1CustomTag;
						tag.TagId = 48 /* ASN1SEQUENCE */;
						if ((tag as TElASN1ConstrainedTag).AddField(false) != 0)
						{
							return result;
						}
						simpleTag = ((tag as TElASN1ConstrainedTag).GetField(0)) as TElASN1SimpleTag;
						simpleTag.TagId = 6 /* SB_ASN1_OBJECT_ID */;
						simpleTag.Content = algorithmOID;
						if ((tag as TElASN1ConstrainedTag).AddField(false) != 1)
						{
							return result;
						}
						simpleTag = ((tag as TElASN1ConstrainedTag).GetField(1)) as TElASN1SimpleTag;
						simpleTag.TagId = 5 /* ASN1NULL */;
						simpleTag.Content = SBUtils.__Global.EmptyArray();
						if (sequence.AddField(false) != 1)
						{
							return result;
						}
						simpleTag = sequence.GetField(1) as TElASN1SimpleTag;
						simpleTag.TagId = 4 /* SB_ASN1_OCTETSTRING */;
						simpleTag.Content = digest;
						// The first save with an empty buffer fills in size; the second writes
						// into a buffer of that length.
						size = 0;
						SBUtils.__Global.SetLength(ref content, 0);
						root.SaveToBuffer(ref content, ref size);
						SBUtils.__Global.SetLength(ref content, size);
						if (!root.SaveToBuffer(ref content, ref size))
						{
							return result;
						}
					}
					finally
					{
						obj = root;
						SBUtils.__Global.FreeAndNil(ref obj);
						root = (TElASN1ConstrainedTag) obj;
					}
					// Starts the CMS message over the encoded content and marks it as indirect
					// data, version 1.
					FCMSMessage.CreateNew(content, 0, (content != null) ? ((System.Array) content).Length : 0);
					FCMSMessage.ContentType = SBConstants.__Global.SB_OID_SPC_INDIRECT_DATA;
					FCMSMessage.ContentVersion = 1;
					result = true;
				}
				catch (System.Exception e)
				{
					if (SBUtils.__Global.DefaultExceptionHandler(e))
					{
						throw;
					}
				}
			}
			finally
			{
				SBUtils.__Global.ReleaseArrays(ref digest, ref algorithmOID, ref content);
			}
			return result;
		}
		
		/// <summary>
		/// Adds a signer to the message, signs the content with Signer's private key, and
		/// optionally gets a timestamp. Returns 9234 before AddAuthenticode has run, 9233 for a
		/// null signer, 9231 without a private key, 9240 when the timestamp step fails, else 0. On
		/// any nonzero result the new signature is removed again.
		/// </summary>
		public int AddSignature(string Description, string URL, short Algorithm, TElX509Certificate Signer, bool AddSigner, bool AddTimestamp, bool TrustedTimestamp)
		{
			byte[] hashOID = default(byte[]), request = default(byte[]), reply = default(byte[]);
			TElCMSSignature signature;
			TElSignedCMSMessage timestampMessage;
			System.IO.MemoryStream replyStream;
			byte[] replyData = null;
			bool succeeded;
			int index, i;
			TElHashFunction hashFunction;
			byte[] hash;
			byte[] encryptedDigest = null;
			TElCMSTimestamp timestamp;
			int result;
			try
			{
				request = SBUtils.__Global.EmptyArray();
				reply = SBUtils.__Global.EmptyArray();
				result = 9217;
				if (FCMSMessage.Content.Size == 0)
				{
					result = 9234;
					return result;
				}
				if (Signer == null)
				{
					result = 9233;
					return result;
				}
				if (!Signer.PrivateKeyExists)
				{
					result = 9231;
					return result;
				}
				index = FCMSMessage.AddSignature();
				signature = FCMSMessage[index];
				try
				{
					signature.Signer.SerialNumber = Signer.SerialNumber;
					signature.Signer.Issuer.Assign(Signer.IssuerRDN);
					hashOID = __Global.GetACHashAlgOID(Algorithm);
					signature.DigestAlgorithm = SBConstants.__Global.GetHashAlgorithmByOID(hashOID);
					// Two signed attributes: the description and URL, and the statement type
					// chosen from StatementType.
					signature.CustomSignedAttributes.Count = 2;
					signature.CustomSignedAttributes.set_Attributes(0, SBConstants.__Global.SB_OID_SPC_SP_OPUS_INFO);
					signature.CustomSignedAttributes.get_Values(0).Add(__Global.FormatSignatureInfo(Description, URL));
					signature.CustomSignedAttributes.set_Attributes(1, SBConstants.__Global.SB_OID_SPC_STATEMENT_TYPE);
					if (FStatementType == (0))
					{
						signature.CustomSignedAttributes.get_Values(1).Add(SBASN1.__Global.WritePrimitive(48 /* ASN1SEQUENCE */, SBASN1Tree.__Global.FormatAttributeValue(6 /* SB_ASN1_OBJECT_ID */, SBConstants.__Global.SB_OID_SPC_INDIVIDUAL_SP_KEY_PURPOSE)));
					}
					else
					{
						signature.CustomSignedAttributes.get_Values(1).Add(SBASN1.__Global.WritePrimitive(48 /* ASN1SEQUENCE */, SBASN1Tree.__Global.FormatAttributeValue(6 /* SB_ASN1_OBJECT_ID */, SBConstants.__Global.SB_OID_SPC_COMMERCIAL_SP_KEY_PURPOSE)));
					}
					if (AddSigner)
					{
						AddCertificate(Signer);
					}
					signature.AuthenticodeMode = true;
					signature.Sign(Signer, null);
					result = 0;
					// Signing has already succeeded here, but a failed timestamp still sets a
					// nonzero result, which removes the whole signature in the finally below.
					if (AddTimestamp)
					{
						object obj;
						if (TrustedTimestamp)
						{
							// In this path the request is the hash, with the signing algorithm, of
							// the signature's encrypted digest, and the handler's reply is stored
							// unchanged as an unsigned attribute.
							if(TElHashFunction.IsAlgorithmSupported(__Global.GetACHashAlgOID(Algorithm), null))
								hashFunction = new TElHashFunction(__Global.GetACHashAlgOID(Algorithm), (SBCryptoProv.TElCustomCryptoProvider)null);
							
							else
							{
								result = 9240;
								return result;
							}
							try
							{
								encryptedDigest = SBUtils.__Global.CloneArray(signature.EncryptedDigest);
								hashFunction.Update(encryptedDigest, 0, (encryptedDigest != null) ? ((System.Array) encryptedDigest).Length : 0);
								hash = hashFunction.Finish();
							}
							finally
							{
								obj = hashFunction;
								SBUtils.__Global.FreeAndNil(ref obj);
								hashFunction = (TElHashFunction) obj;
							}
							request = hash;
							succeeded = false;
							DoTimestampNeeded(request, ref reply, ref succeeded);
							if (!succeeded)
							{
								result = 9240;
							}
							else
							{
								try
								{
									// Built and freed at once; an exception while building it ends
									// in 9240 unless the default handler rethrows it.
									timestamp = new TElCMSTimestamp(signature, reply);
									obj = timestamp;
									SBUtils.__Global.FreeAndNil(ref obj);
									timestamp = (TElCMSTimestamp) obj;
									signature.CustomUnsignedAttributes.Count = 1;
									signature.CustomUnsignedAttributes.set_Attributes(0, SBStrUtils.__Global.StrToOID("1.3.6.1.4.1.311.3.3.1"));
									signature.CustomUnsignedAttributes.get_Values(0).Add(reply);
									result = 0;
								}
								catch (System.Exception e)
								{
									if (SBUtils.__Global.DefaultExceptionHandler(e))
									{
										throw;
									}
									result = 9240;
								}
							}
						}
						else
						{
							// In this path the handler gets the encrypted digest wrapped by
							// CreateTSPRequest, base64-encoded with a trailing CRLF. The reply
							// must be a base64 signed message.
							request = SBUtils.__Global.BytesOfString(SBEncoding.__Global.Base64EncodeArray(CreateTSPRequest(signature.EncryptedDigest), true)
								+ "\r\n");
							succeeded = false;
							DoTimestampNeeded(request, ref reply, ref succeeded);
							if (!succeeded)
							{
								result = 9240;
							}
							else
							{
								replyData = SBEncoding.__Global.Base64DecodeArray(SBUtils.__Global.StringOfBytes(reply));
								timestampMessage = new TElSignedCMSMessage();
								replyStream = new System.IO.MemoryStream();
								try
								{
									replyStream.Write(replyData, 0, (replyData != null) ? ((System.Array) replyData).Length : 0);
									replyStream.Position = 0;
									// Preset so that any early return from here reports failure.
									result = 9240;
									timestampMessage.Open(replyStream, null, 0, 0);
									if (timestampMessage.SignatureCount < 1)
									{
										result = 9240;
										return result;
									}
									// The content of the reply's first signature becomes a
									// countersignature, and each certificate the reply carries is
									// added to this message once.
									signature.AddCountersignature(timestampMessage[0].Content);
									{
										// Runs i from 0 to Count-1; an empty certificate list
										// skips the loop.
										int last = timestampMessage.Certificates.Count - 1;
										i = 0;
										if (i <= last)
										{
											last++;
											do 
											{
												AddCertificate(timestampMessage.Certificates.get_Certificates(i));
												i++;
											} while(i != last);
										}
									}
									result = 0;
								}
								finally
								{
									obj = timestampMessage;
									SBUtils.__Global.FreeAndNil(ref obj);
									timestampMessage = (TElSignedCMSMessage) obj;
									obj = replyStream;
									SBUtils.__Global.FreeAndNil(ref obj);
									replyStream = (System.IO.MemoryStream) obj;
								}
							}
						}
					}
				}
				finally
				{
					// Rolls back the signature added above on any nonzero result, including early
					// returns.
					if (result != 0)
					{
						FCMSMessage.RemoveSignature(index);
					}
				}
			}
			finally
			{
				SBUtils.__Global.ReleaseArrays(ref replyData, ref request, ref reply, ref hashOID, ref encryptedDigest);
			}
			return result;
		}
		
		/// <summary>
		/// Drops the open image, disposing its stream only when owned, and replaces the message
		/// with an empty one, so content and signatures added so far are lost.
		/// </summary>
		public void Clear()
		{
			object obj;
			if (FStream != null)
			{
				if (FOwnStream)
				{
					obj = FStream;
					SBUtils.__Global.FreeAndNil(ref obj);
					FStream = (Stream) obj;
				}
				else
				{
					FStream = null;
				}
			}
			obj = FCMSMessage;
			SBUtils.__Global.FreeAndNil(ref obj);
			FCMSMessage = (TElSignedCMSMessage) obj;
			FCMSMessage = new TElSignedCMSMessage();
			FHeaderOffset = 0;
			SBUtils.__Global.SetLength(ref FPadding, 0);
		}
		
		/// <summary>
		/// With Apply set, SignFile runs first; if it fails, its code is returned and nothing is
		/// cleared, so the image and message stay open. Otherwise the state is cleared and 0 is
		/// returned.
		/// </summary>
		public int CloseFile(bool Apply)
		{
			var result = 0;
			int code;
			if (Apply)
			{
				code = SignFile();
				if (code != 0)
				{
					result = code;
					return result;
				}
			}
			Clear();
			code = 0;
			result = code;
			return result;
		}
		
		/// <summary>
		/// Opens the named file for reading and writing as an owned stream and checks it with
		/// ReadPEFile. Returns 9218 when the file cannot be opened and the ReadPEFile code
		/// otherwise. Any nonzero code closes the file again, and an exception in ReadPEFile that
		/// is not rethrown yields 9217.
		/// </summary>
		public int OpenFile(string FileName)
		{
			SBUtils.__Global.CheckLicenseKey();			
			if (!SBUtils.TElSet.op_In(SBUtils.TSBLicenseType.sbSDK, SBUtils.__Global.GetLicense()))
			 throw new EElLicenseError("Your SecureBlackbox license key doesn't enable the requested functionality. Please check if you have a license for the components that you are trying to use.");
			

		   	if (SBUtils.__Global.GetVersion() != 0 || SBUtils.__Global.GetUserName() != SBUtils.__Global.GetCompanyName())
				__Global.TickCounter();
			
			// An image already open is discarded unsigned.
			if (FStream != null)
			{
				CloseFile(false);
			}
			int result = 0;
			int code;
			System.Exception error;
			try
			{
				FStream = new FileStream(FileName, System.IO.FileMode.Open, System.IO.FileAccess.Read | System.IO.FileAccess.Write);
				FOwnStream = true;
			}
			catch (System.Exception e)
			{
				error = e;
				if (SBUtils.__Global.DefaultExceptionHandler(error))
				{
					throw;
				}
				code = 9218;
				return code;
			}
			code = 9217;
			try
			{
				try
				{
					code = ReadPEFile();
				}
				finally
				{
					if (code != 0)
					{
						CloseFile(false);
					}
				}
				
			}
			catch (System.Exception e)
			{
				error = e;
				if (SBUtils.__Global.DefaultExceptionHandler(error))
				{
					throw;
				}
			}

			result = code;
			return result;
		}
		
		/// <summary>
		/// Works like OpenFile, but the caller keeps ownership of Stream, which is never disposed
		/// here and must be readable, writable and seekable.
		/// </summary>
		public int OpenStream(Stream Stream)
		{
			int result = 0;
			
			SBUtils.__Global.CheckLicenseKey();			
			if (!SBUtils.TElSet.op_In(SBUtils.TSBLicenseType.sbSDK, SBUtils.__Global.GetLicense()))
			 throw new EElLicenseError("Your SecureBlackbox license key doesn't enable the requested functionality. Please check if you have a license for the components that you are trying to use.");
			
		   	if (SBUtils.__Global.GetVersion() != 0 || SBUtils.__Global.GetUserName() != SBUtils.__Global.GetCompanyName())
				__Global.TickCounter();
			
			if (FStream != null)
			{
				CloseFile(false);
			}
			FStream = Stream;
			FOwnStream = false;
			int code = 9217;
			try
			{
				try
				{
					code = ReadPEFile();
				}
				finally
				{
					if (code != 0)
					{
						CloseFile(false);
					}
				}
				
			}
			catch (System.Exception e)
			{
				if (SBUtils.__Global.DefaultExceptionHandler(e))
				{
					throw;
				}
			}

			result = code;
			return result;
		}

		/// <summary>
		/// 0 makes AddSignature use the individual key-purpose OID; any other value uses the
		/// commercial one.
		/// </summary>
		public short StatementType
		{
			get 
			{
				return FStatementType;
			}
			set 
			{
				FStatementType = value;
			}
		}

		/// <summary>
		/// Handler that AddSignature calls to exchange a timestamp request for a reply; without
		/// one, timestamping fails with 9240.
		/// </summary>
		public event TSBAuthenticodeTimestampNeeded OnTimestampNeeded
		{
			add 
			{
				FOnTimestampNeeded = System.Delegate.Combine(FOnTimestampNeeded, value) as TSBAuthenticodeTimestampNeeded;
			}
			remove 
			{
				FOnTimestampNeeded = System.Delegate.Remove(FOnTimestampNeeded, value) as TSBAuthenticodeTimestampNeeded;
			}
		}

		/// <summary>
		/// Little-endian: 0x12345678 becomes 78 56 34 12.
		/// </summary>
		private byte[] UInt32ToBytes(uint V)
		{
			byte[] result = default(byte[]);
			SBUtils.__Global.SetLength(ref result, 4);
			result[0] = (byte) (V & 255);
			result[1] = (byte) ((V >> 8) & 255);
			result[2] = (byte) ((V >> 16) & 255);
			result[3] = (byte) ((V >> 24) & 255);
			return result;
		}
	}
}
