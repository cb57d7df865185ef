/*
 * Handles S/MIME message parts and can process signatures through CAdES, and it takes the place of
 * the base S/MIME handler in the global part-handler registry. On parse, OnParse calls
 * DecoderDecode, which clears earlier decode state and sends a part to one of three paths:
 * clear-signed verification, embedded-signature verification or decryption. The last two pass the
 * recovered inner MIME stream to ProcessRecursive, which parses it and decodes nested S/MIME
 * layers again with the same root handler, so signing status, encryption status and decryption
 * certificates gather at the top. When UseCAdES is set, a CAdES processor validates and creates
 * signatures, and the OnValidate and OnSign events can configure it; otherwise the base CMS paths
 * are used.
 */
using System;
using System.ComponentModel;
using System.IO;
using SBConstants;
using SBStreams;
using SBUtils;
using SBASN1Tree;
using SBMIME;
using SBMIMEEnc;
using SBMIMEStream;
using SBMessages;
using SBSMIMECore;
using SBX509;
using SBCertValidator;
using SBCustomCertStorage;
using SBCMS;
using SBCAdES;

namespace SBSMIMECAdES
{
	/// <summary>
	/// Hidden from designer toolboxes; handlers are created through the nested MetaClass factory
	/// that the static constructor puts into the registry.
	/// </summary>
	[ToolboxItem(false)]
	public class TElMessagePartHandlerSMimeCAdES : TElMessagePartHandlerSMime
	{
		/// <summary>
		/// Result code from TElMessageDecryptor.Decrypt when no certificate in the current storage
		/// could open the message; DecryptPart turns it into a readable exception.
		/// </summary>
		private const int ErrorNoCertificate = 8194;
		/// <summary>
		/// Decrypt result code for a too-small output buffer; DecryptPart expects it from its first
		/// call, which passes no buffer and only asks for the needed size.
		/// </summary>
		private const int ErrorBufferTooSmall = 8196;

		/// <summary>
		/// Outcome of the last CAdES validation in CheckSignature, read through CAdESValidity; it
		/// is assigned nowhere else.
		/// </summary>
		protected internal TSBCAdESSignatureValidity FCAdESValidity;
		/// <summary>
		/// Assigned a fixed code before validation when revocation checking is on but no CRLs or
		/// OCSP responses were supplied, and assigned the exception's ErrorCode (or -1 for other
		/// exceptions) when Validate throws.
		/// </summary>
		protected internal int FCAdESErrorCode;
		/// <summary>
		/// Filled by HandleCertValidatorFinished; when the validator reports several certificates,
		/// the last callback wins.
		/// </summary>
		protected internal TSBCertificateValidity FCAdESCertValidity;
		protected internal int FCAdESReason;
		/// <summary>
		/// Chooses between CAdES processing and the base CMS signing and validation paths; false
		/// after construction.
		/// </summary>
		protected internal bool FUseCAdES;
		protected internal TSBSMimeCAdESSign FOnSign;
		/// <summary>
		/// ProcessRecursive copies this delegate into nested handlers, but it does not copy
		/// FOnSign.
		/// </summary>
		protected internal TSBSMimeCAdESValidate FOnValidate;
		static TElMessagePartHandlerSMimeCAdES()
		{
			// Replacing the base S/MIME handler in the registry means parts it would have claimed
			// are given to this class instead once the type is initialised; the base registers first.
			System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(TElMessagePartHandlerSMime).TypeHandle);
			SBMIME.__Global.RegisteredMessagePartHandlers.RemoveHandler(TElMessagePartHandlerSMime.MetaClass.Instance);
			SBMIME.__Global.RegisteredMessagePartHandlers.AddHandler(TElMessagePartHandlerSMimeCAdES.MetaClass.Instance);
		}

		/// <summary>
		/// Verifies the first signature of a CMS SignedData blob held in DataStream and sets
		/// fDecoderSignIsCorrectly, starting from Invalid so every non-valid outcome stays Invalid.
		/// A non-empty ContentStream is treated as detached content. An empty one is filled with
		/// the content embedded in the blob, and this is how CheckSignEmbedded gets the inner MIME
		/// entity. Exceptions from opening the message propagate and skip the fDecoderSigned
		/// assignment at the end.
		/// </summary>
		protected internal void CheckSignature(MemoryStream DataStream, MemoryStream ContentStream)
		{
			fDecoderSignIsCorrectly = TElSMimeBoolState.Invalid;
			TElCAdESSignatureProcessor processor = null;
			TElCMSSignature signature;
			TElSignedCMSMessage message = new TElSignedCMSMessage();
			try
			{
				// Both streams may have just been written, so they are rewound before the CMS
				// reader uses them.
				DataStream.Position = 0L;
				ContentStream.Position = 0L;
				if (SBStreams.__Global.StreamSize(ContentStream) > 0L)
				{
					message.Open(DataStream, ContentStream, 0L, 0L);
				}
				else
				{
					message.Open(DataStream, null, 0L, 0L);
					if (message.Content.Size > 0L)
					{
						// SetLength grows the stream, so GetBuffer returns an array at least
						// Content.Size long, and reading straight into it fills the stream. For
						// example, 1500 bytes of embedded content give a stream of length 1500
						// whose buffer receives bytes 0 to 1499.
						ContentStream.SetLength(message.Content.Size);
						byte[] buffer = ContentStream.GetBuffer();
						message.Content.Read(ref buffer, 0, (int)message.Content.Size, 0L);
					}
				}
				// Only the signature at index 0 is checked; other signers in the message are not
				// examined.
				signature = message.get_Signatures(0);
				if (UseCAdES)
				{
					processor = new TElCAdESSignatureProcessor(signature);
					try
					{
						// Subscribed before validation so that certificate status from the
						// processor's validator lands in FCAdESCertValidity and FCAdESReason.
						processor.OnCertValidatorFinished += this.HandleCertValidatorFinished;
						// The OnValidate handlers run here and can change revocation settings and
						// data before the check below reads them.
						DoBeforeValidateSign(processor);
						// Revocation checking with no CRLs or OCSP responses records a fixed error
						// code, yet Validate still runs, and its catch block can overwrite that
						// code.
						if (processor.PerformRevocationCheck && processor.CustomRevocationInfo.CRLs.Count == 0 && processor.CustomRevocationInfo.OCSPResponseCount == 0)
						{
							FCAdESErrorCode = 82177;
						}
						try
						{
							// Only cadesSigValid counts as valid; any other result leaves the
							// Invalid state set at the start.
							FCAdESValidity = processor.Validate();
							if (FCAdESValidity == TSBCAdESSignatureValidity.cadesSigValid)
							{
								fDecoderSignIsCorrectly = TElSMimeBoolState.Valid;
							}
						}
						catch (Exception ex)
						{
							// Exceptions that the global handler asks to rethrow escape; the rest
							// are turned into an error code and an Invalid state so that decoding
							// can go on.
							if (SBUtils.__Global.DefaultExceptionHandler(ex))
							{
								throw;
							}
							if (ex is ESecureBlackboxError)
							{
								FCAdESErrorCode = (ex as ESecureBlackboxError).ErrorCode;
							}
							else
							{
								FCAdESErrorCode = -1;
							}
							fDecoderSignIsCorrectly = TElSMimeBoolState.Invalid;
						}
					}
					finally
					{
						// FreeAndNil takes an object reference, so the local goes through a
						// temporary and is written back as null; every owned object in this class
						// is released this way.
						object temp = processor;
						SBUtils.__Global.FreeAndNil(ref temp);
						processor = (TElCAdESSignatureProcessor)temp;
					}
				}
				else
				{
					// Without CAdES, plain CMS validation decides, and only csvValid counts as
					// valid.
					if (signature.Validate() == SBPKICommon.TSBCMSSignatureValidity.csvValid)
					{
						fDecoderSignIsCorrectly = TElSMimeBoolState.Valid;
					}
				}
			}
			finally
			{
				object temp = message;
				SBUtils.__Global.FreeAndNil(ref temp);
				message = (TElSignedCMSMessage)temp;
			}
			// Reached only when no exception escaped, and it marks the part as signed even when
			// the signature proved invalid.
			fDecoderSigned = true;
		}

		/// <summary>
		/// Verifies a clear-signed multipart. The bytes of the first subpart, header and body, are
		/// copied unchanged from the part's source stream as the signed content, and the last
		/// subpart's decoded data is used as the detached signature. Both buffers are freed
		/// afterwards, so the check leaves only the signature state behind.
		/// </summary>
		protected internal void CheckSignClearFormat(TElMessagePartHandlerSMimeCAdES RootHandler)
		{
			TElMessagePart part;
			int contentLength;
			MemoryStream contentStream;
			MemoryStream signatureStream = new MemoryStream();
			try
			{
				contentStream = new MemoryStream();
				try
				{
					part = fElMessagePart.GetPart(0);
					// The span starts at the subpart header and covers Header.BodyLen plus BodyLen
					// bytes; for example, a 120-byte header and an 880-byte body copy 1000 bytes.
					contentLength = part.Header.BodyLen + part.BodyLen;
					fElMessagePart.Stream.Position = part.Header.StreamPosBegin;
					// The original bytes are used because the signature covers the exact text as
					// sent, and any re-encoded copy would fail to verify.
					SBStreams.__Global.CopyStream(fElMessagePart.Stream, contentStream, fElMessagePart.Stream.Position, contentLength, true);
					part = fElMessagePart.GetPart(fElMessagePart.PartsCount - 1);
					SBStreams.__Global.StreamWrite(signatureStream, part.Data);
					CheckSignature(signatureStream, contentStream);
				}
				finally
				{
					object temp = contentStream;
					SBUtils.__Global.FreeAndNil(ref temp);
					contentStream = (MemoryStream)temp;
				}
			}
			finally
			{
				object temp = signatureStream;
				SBUtils.__Global.FreeAndNil(ref temp);
				signatureStream = (MemoryStream)temp;
			}
		}

		/// <summary>
		/// Verifies an opaque-signed blob taken from the part's decoded Data, then parses the
		/// extracted content as a MIME entity through ProcessRecursive. The value returned is
		/// ProcessRecursive's result, not the signature's validity.
		/// </summary>
		protected internal bool CheckSignEmbedded(TElMessagePartHandlerSMimeCAdES RootHandler, string HeaderCharSet, string BodyCharSet, bool IgnoreHeaderNativeCharset, bool IgnoreBodyNativeCharset, bool bActivatePartHandlers, short AOptions)
		{
			MemoryStream dataStream = new MemoryStream();
			MemoryStream contentStream;
			bool result;
			try
			{
				contentStream = new MemoryStream();
				try
				{
					SBStreams.__Global.StreamWrite(dataStream, fElMessagePart.Data);
					CheckSignature(dataStream, contentStream);
					// Rewinds the stream so the header reader starts at the first content byte.
					contentStream.Position = 0L;
					result = ProcessRecursive(RootHandler, contentStream, HeaderCharSet, BodyCharSet, AOptions, IgnoreHeaderNativeCharset, IgnoreBodyNativeCharset, bActivatePartHandlers);
				}
				finally
				{
					// If the decoded part kept this stream, ownership passes to the part through
					// DisposeStream; freeing the stream here would leave the part reading a
					// released stream.
					if (fDecoderDecodedPart != null && fDecoderDecodedPart.Stream == contentStream)
					{
						fDecoderDecodedPart.DisposeStream = true;
					}
					else
					{
						object temp = contentStream;
						SBUtils.__Global.FreeAndNil(ref temp);
						contentStream = (MemoryStream)temp;
					}
				}
			}
			finally
			{
				object temp = dataStream;
				SBUtils.__Global.FreeAndNil(ref temp);
				dataStream = (MemoryStream)temp;
			}
			return result;
		}

		/// <summary>
		/// Decodes one S/MIME part and returns whether decoding succeeded. RootHandler is this
		/// handler at the top level and the outermost handler when called from ProcessRecursive;
		/// decryption certificates are gathered in its store.
		/// </summary>
		protected internal bool DecoderDecode(string HeaderCharset, string BodyCharset, short AOptions, bool IgnoreHeaderNativeCharset, bool IgnoreBodyNativeCharset, bool bActivatePartHandlers, TElMessagePartHandlerSMimeCAdES RootHandler)
		{
			TElMessagePart part;
			TAnsiStringMIMEStream msgBody64;
			TAnsiStringMIMEStream msgBody;
			TElBase64Stream base64Stream;
			bool hasCertStorages;
			TElCustomCertStorage[] certStorages = new TElCustomCertStorage[2];
			bool result = false;
			part = fElMessagePart;
			// Results of an earlier decode on this handler are released first, so a reparse does
			// not mix old parts, streams or certificate stores with new ones.
			object temp = fDecoderDecodedPart;
			SBUtils.__Global.FreeAndNil(ref temp);
			fDecoderDecodedPart = (TElMessagePart)temp;
			temp = fDecryptedStream;
			SBUtils.__Global.FreeAndNil(ref temp);
			fDecryptedStream = (TAnsiStringMIMEStream)temp;
			temp = fDecoderSignCertStorage;
			SBUtils.__Global.FreeAndNil(ref temp);
			fDecoderSignCertStorage = (TElCustomCertStorage)temp;
			temp = fDecoderCryptCertStorage;
			SBUtils.__Global.FreeAndNil(ref temp);
			fDecoderCryptCertStorage = (TElCustomCertStorage)temp;
			fDecoderSigned = false;
			fDecoderCrypted = false;
			// Unknown remains for parts that turn out to be neither signed nor checked.
			fDecoderSignIsCorrectly = TElSMimeBoolState.Unknown;
			// Clear-signed parts need no body decoding; the result is just whether the signature
			// validated, and no inner part is produced.
			if (IsSignedOnlyClearFormat(part))
			{
				fDecoderSigned = true;
				CheckSignClearFormat(RootHandler);
				result = fDecoderSignIsCorrectly == TElSMimeBoolState.Valid;
				return result;
			}
			// Parts that are not PKCS data are left alone and reported as not decoded.
			if (!IsApplicationPkcsData(part))
			{
				return result;
			}
			// Storages are collected here, but CheckCertStorages demands them only on the paths
			// that decrypt.
			hasCertStorages = CollectCertStorages(certStorages);
			msgBody = null;
			base64Stream = null;
			msgBody64 = null;
			try
			{
				// DecodeBody fails only when IsBody is false, and decoding then ends with false.
				if (!DecodeBody(part, ref msgBody, ref msgBody64, ref base64Stream))
				{
					return false;
				}
				if (IsApplicationPkcsDataSMimeTypeSigned(part))
				{
					result = CheckSignEmbedded(RootHandler, HeaderCharset, BodyCharset, IgnoreHeaderNativeCharset, IgnoreBodyNativeCharset, bActivatePartHandlers, AOptions);
				}
				else if (IsApplicationPkcsDataSMimeType(part, ""))
				{
					try
					{
						result = CheckSignEmbedded(RootHandler, HeaderCharset, BodyCharset, IgnoreHeaderNativeCharset, IgnoreBodyNativeCharset, bActivatePartHandlers, AOptions);
					}
					catch (Exception ex)
					{
						if (SBUtils.__Global.DefaultExceptionHandler(ex))
						{
							throw;
						}
						CheckCertStorages(hasCertStorages);
						result = DecryptPart(part, part, msgBody64, certStorages, RootHandler, HeaderCharset, BodyCharset, AOptions, IgnoreHeaderNativeCharset, IgnoreBodyNativeCharset, bActivatePartHandlers);
					}
				}
				else
				{
					// Remaining PKCS parts are treated as encrypted, and CheckCertStorages throws
					// when no non-empty storage was set.
					CheckCertStorages(hasCertStorages);
					result = DecryptPart(part, part, msgBody64, certStorages, RootHandler, HeaderCharset, BodyCharset, AOptions, IgnoreHeaderNativeCharset, IgnoreBodyNativeCharset, bActivatePartHandlers);
				}
				// Only the root handler publishes the decoded part; nested handlers leave it in
				// fDecoderDecodedPart for the calling ProcessRecursive to take over.
				if (fDecoderDecodedPart != null && RootHandler == this)
				{
					fDecodedPart = fDecoderDecodedPart;
					fDecoderDecodedPart = null;
				}
			}
			finally
			{
				// msgBody64 holds decrypted data that ProcessRecursive parsed; if it became the
				// published part's stream, it is kept and marked for disposal with the part, and
				// otherwise it is freed with the other temporary streams.
				if (fDecodedPart == null || msgBody64 != fDecodedPart.Stream)
				{
					temp = msgBody64;
					SBUtils.__Global.FreeAndNil(ref temp);
					msgBody64 = (TAnsiStringMIMEStream)temp;
				}
				else
				{
					fDecodedPart.DisposeStream = true;
				}
				temp = msgBody;
				SBUtils.__Global.FreeAndNil(ref temp);
				msgBody = (TAnsiStringMIMEStream)temp;
				temp = base64Stream;
				SBUtils.__Global.FreeAndNil(ref temp);
				base64Stream = (TElBase64Stream)temp;
			}
			return result;
		}

		/// <summary>
		/// Runs the OnValidate handlers with the processor before validation; with no handlers, the
		/// processor keeps its defaults.
		/// </summary>
		protected internal void DoBeforeValidateSign(TElCAdESSignatureProcessor Processor)
		{
			if (FOnValidate != null)
			{
				FOnValidate(this, Processor);
			}
		}

		/// <summary>
		/// Runs the OnSign handlers with a processor whose Signature is already set; on the CAdES
		/// path, Sign itself calls no signing method, so that work falls to these handlers and the
		/// processor.
		/// </summary>
		protected internal void DoSign(TElCAdESSignatureProcessor Processor)
		{
			if (FOnSign != null)
			{
				FOnSign(this, Processor);
			}
		}

		/// <summary>
		/// Callback from the CAdES processor's certificate validator; when several certificates are
		/// checked, the stored validity and reason come from the last callback.
		/// </summary>
		protected internal void HandleCertValidatorFinished(object Sender, TElX509CertificateValidator CertValidator, TElX509Certificate Cert, TSBCertificateValidity Validity, int Reason)
		{
			FCAdESCertValidity = Validity;
			FCAdESReason = Reason;
		}

		/// <summary>
		/// Decodes the part once its header has been read, unless another handler already handled
		/// it and asked to stop. The result is 0 on success, 1 on success with recorded errors
		/// (fErrors non-zero) and 9 when decoding failed; ProcessRecursive accepts 0 and 1 as
		/// success.
		/// </summary>
		protected internal override int OnParse(Stream Source, string Boundary, string HeaderCharset, string BodyCharset, short AOptions, bool IgnoreHeaderNativeCharset, bool IgnoreBodyNativeCharset, bool bActivatePartHandlers, TElOnParseState State, int Item, ref bool bIsHandled, ref bool bStopParse)
		{
			int result = 0;
			if (State == TElOnParseState.AfterHeader && !(bIsHandled && bStopParse))
			{
				if (DecoderDecode(HeaderCharset, BodyCharset, AOptions, IgnoreHeaderNativeCharset, IgnoreBodyNativeCharset, bActivatePartHandlers, this))
				{
					if (fErrors != 0)
					{
						result = 1;
					}
				}
				else
				{
					result = 9;
				}
			}
			return result;
		}

		/// <summary>
		/// Parses InnerStream, which starts with a MIME header, into a new part kept in
		/// fDecoderDecodedPart under the same parent and message as this handler's part. If that
		/// part is handled by this class, the settings are passed down and the part is decoded
		/// again, so layers such as signed inside encrypted unwrap to the innermost content.
		/// </summary>
		protected internal bool ProcessRecursive(TElMessagePartHandlerSMimeCAdES RootHandler, Stream InnerStream, string HeaderCharset, string BodyCharset, short AOptions, bool IgnoreHeaderNativeCharset, bool IgnoreBodyNativeCharset, bool bActivatePartHandlers)
		{
			TElMessageHeader header;
			byte[] headerBytes = SBMIME.__Global.GetHeaderFromStream(InnerStream);
			header = new TElMessageHeader();
			string charset = HeaderCharset;
			header.Parse(headerBytes, ref charset, IgnoreHeaderNativeCharset);
			SBUtils.__Global.ReleaseString(ref headerBytes);
			// With bit 1 of AOptions set, the header is recorded as spanning the stream from
			// position 0 to where the stream stands after the header was read.
			if ((1 & AOptions) == 1)
			{
				header.StreamPosBegin = 0;
				header.BodyLen = (int)InnerStream.Position;
			}
			fDecoderDecodedPart = TElMessagePart.MetaClass.Instance.CreatePartForHeader(header, fElMessagePart.ParentMessage, fElMessagePart.Parent);
			TElMessagePartHandlerSMimeCAdES innerHandler;
			TElMessagePart previousPart;
			bool result;
			// The inner parse always adds bit 2 to the options; results 0 and 1 count as success,
			// the same codes OnParse returns.
			int parseResult = fDecoderDecodedPart.Parse(header, InnerStream, "", HeaderCharset, BodyCharset, (short)(AOptions | 2), IgnoreHeaderNativeCharset, IgnoreBodyNativeCharset, bActivatePartHandlers);
			result = parseResult == 0 || parseResult == 1;
			innerHandler = fDecoderDecodedPart.MessagePartHandler as TElMessagePartHandlerSMimeCAdES;
			if (innerHandler != null)
			{
				// Settings are copied so the nested handler decrypts and validates the same way;
				// nothing on this decoding path calls DoSign, so OnSign is not needed.
				innerHandler.CertificatesStorage = fCertificatesStorage;
				innerHandler.UseCAdES = UseCAdES;
				innerHandler.FOnValidate = FOnValidate;
				if (innerHandler.IsApplicationPkcsData(fDecoderDecodedPart))
				{
					// RootHandler is passed on so that decryption certificates from every depth
					// gather at the outermost handler; the options argument here is always 7.
					result = innerHandler.DecoderDecode(HeaderCharset, BodyCharset, 7, IgnoreHeaderNativeCharset, IgnoreBodyNativeCharset, bActivatePartHandlers, RootHandler);
					if (innerHandler.DecoderIsCrypted())
					{
						fDecoderCrypted = true;
					}
					if (innerHandler.DecoderDecodedPart != null)
					{
						// An Invalid state at this layer is never replaced by the inner layer's
						// state; otherwise the inner state is taken, so a bad inner signature is
						// reported outward.
						if (innerHandler.fDecoderSigned)
						{
							fDecoderSigned = innerHandler.fDecoderSigned;
							if (fDecoderSignIsCorrectly != TElSMimeBoolState.Invalid)
							{
								fDecoderSignIsCorrectly = innerHandler.fDecoderSignIsCorrectly;
							}
						}
						// The inner handler's decoded part replaces the wrapper part parsed here,
						// and the inner reference is cleared before the wrapper is freed.
						previousPart = fDecoderDecodedPart;
						fDecoderDecodedPart = innerHandler.DecoderDecodedPart;
						innerHandler.DecoderDecodedPart = null;
						object temp = previousPart;
						SBUtils.__Global.FreeAndNil(ref temp);
						previousPart = (TElMessagePart)temp;
					}
				}
				else if (innerHandler.DecoderIsSignedOnly())
				{
					fDecoderSigned = true;
					if (fDecoderSignIsCorrectly != TElSMimeBoolState.Invalid)
					{
						fDecoderSignIsCorrectly = innerHandler.fDecoderSignIsCorrectly;
					}
					result = fDecoderSignIsCorrectly == TElSMimeBoolState.Valid;
				}
				else
				{
					// Any other inner part handled by this class counts as decoded.
					result = true;
				}
			}
			return result;
		}

		/// <summary>
		/// With UseCAdES off, signing is handed to the base S/MIME handler. Otherwise one signer is
		/// added for each selected certificate, each with an S/MIME capabilities signed attribute,
		/// and the SignedData, detached when ClearFormat is set, is written to Dest.
		/// </summary>
		protected internal override void Sign(Stream Source, Stream Dest, TElCustomCertStorage CertStorage, int DigestAlgorithm, bool Embedded, bool ClearFormat)
		{
			int attributeIndex;
			int bufferSize;
			TElSignedCMSMessage message = null;
			TElCAdESSignatureProcessor processor = null;
			TElCMSSignature signature;
			TElASN1ConstrainedTag capabilities;
			TElASN1ConstrainedTag capability;
			TElASN1SimpleTag field;
			byte[] capabilitiesData = null;
			if (!FUseCAdES)
			{
				base.Sign(Source, Dest, CertStorage, DigestAlgorithm, Embedded, ClearFormat);
				return;
			}
			if (CertStorage == null)
			{
				throw new ElSMimeException(81921, "No signing certificate storage");
			}
			int certCount;
			// When FSigningCertIndex does not point into the storage, at least one certificate
			// with a private key must exist. For example, 3 certificates with 1 key pass this
			// check, and 3 with none throw.
			if (FSigningCertIndex < 0 || FSigningCertIndex >= CertStorage.Count)
			{
				int keyCount = 0;
				certCount = CertStorage.Count;
				for (int index = 0; index < certCount; index++)
				{
					if (CertStorage.get_Certificates(index).PrivateKeyExists)
					{
						keyCount = keyCount + 1;
					}
				}
				if (keyCount == 0)
				{
					throw new ElSMimeException(81922, "No signing certificate with private key available in the storage");
				}
			}
			// Both objects are created before the try, so the single finally block frees them
			// whatever happens in the loop.
			message = new TElSignedCMSMessage();
			processor = new TElCAdESSignatureProcessor();
			try
			{
				// Detached output keeps the content out of the CMS blob, as clear-signed messages
				// need; otherwise the content is embedded.
				message.Detached = ClearFormat;
				// All of Source, from offset 0 to its size, is the signed content.
				message.CreateNew(Source, 0L, SBStreams.__Global.StreamSize(Source));
				certCount = CertStorage.Count;
				for (int index = 0; index < certCount; index++)
				{
					// With a non-negative index, only the pass for index 0 adds a signer; with a
					// negative index, every certificate that has a private key gets its own
					// signer.
					if (FSigningCertIndex >= 0 && index == 0 || FSigningCertIndex < 0 && CertStorage.get_Certificates(index).PrivateKeyExists)
					{
						signature = message.get_Signatures(message.AddSignature());
						signature.DigestAlgorithm = DigestAlgorithm;
						// Builds the capabilities value as an ASN.1 SEQUENCE (tag 48) of
						// SEQUENCEs, each holding an algorithm OBJECT IDENTIFIER (tag 6) and, for
						// the two RC2 entries, an INTEGER parameter (tag 2), in the order written
						// below.
						capabilities = TElASN1ConstrainedTag.CreateInstance();
						try
						{
							capabilities.TagId = 48;
							capability = (TElASN1ConstrainedTag)capabilities.GetField(capabilities.AddField(true));
							capability.TagId = 48;
							field = (TElASN1SimpleTag)capability.GetField(capability.AddField(false));
							field.TagId = 6;
							field.Content = (byte[])SBConstants.__Global.SB_OID_DES_EDE3_CBC;
							capability = (TElASN1ConstrainedTag)capabilities.GetField(capabilities.AddField(true));
							capability.TagId = 48;
							field = (TElASN1SimpleTag)capability.GetField(capability.AddField(false));
							field.TagId = 6;
							field.Content = (byte[])SBConstants.__Global.SB_OID_RC2_CBC;
							field = (TElASN1SimpleTag)capability.GetField(capability.AddField(false));
							field.TagId = 2;
							field.Content = SBUtils.__Global.BytesOfString("\0\u0080");
							capability = (TElASN1ConstrainedTag)capabilities.GetField(capabilities.AddField(true));
							capability.TagId = 48;
							field = (TElASN1SimpleTag)capability.GetField(capability.AddField(false));
							field.TagId = 6;
							field.Content = (byte[])SBConstants.__Global.SB_OID_AES128_CBC;
							capability = (TElASN1ConstrainedTag)capabilities.GetField(capabilities.AddField(true));
							capability.TagId = 48;
							field = (TElASN1SimpleTag)capability.GetField(capability.AddField(false));
							field.TagId = 6;
							field.Content = (byte[])SBConstants.__Global.SB_OID_AES192_CBC;
							capability = (TElASN1ConstrainedTag)capabilities.GetField(capabilities.AddField(true));
							capability.TagId = 48;
							field = (TElASN1SimpleTag)capability.GetField(capability.AddField(false));
							field.TagId = 6;
							field.Content = (byte[])SBConstants.__Global.SB_OID_AES256_CBC;
							capability = (TElASN1ConstrainedTag)capabilities.GetField(capabilities.AddField(true));
							capability.TagId = 48;
							field = (TElASN1SimpleTag)capability.GetField(capability.AddField(false));
							field.TagId = 6;
							field.Content = (byte[])SBConstants.__Global.SB_OID_RC2_CBC;
							field = (TElASN1SimpleTag)capability.GetField(capability.AddField(false));
							field.TagId = 2;
							field.Content = SBUtils.__Global.GetByteArrayFromByte(64);
							capability = (TElASN1ConstrainedTag)capabilities.GetField(capabilities.AddField(true));
							capability.TagId = 48;
							field = (TElASN1SimpleTag)capability.GetField(capability.AddField(false));
							field.TagId = 6;
							field.Content = (byte[])SBConstants.__Global.SB_OID_DES_CBC;
							capability = (TElASN1ConstrainedTag)capabilities.GetField(capabilities.AddField(true));
							capability.TagId = 48;
							field = (TElASN1SimpleTag)capability.GetField(capability.AddField(false));
							field.TagId = 6;
							field.Content = (byte[])SBConstants.__Global.SB_OID_SHA1_RSA;
							// The first SaveToBuffer call, with an empty buffer, only reports the
							// needed size in bufferSize; the array is then sized, and the second
							// call writes the encoded bytes.
							bufferSize = 0;
							SBUtils.__Global.SetLength(ref capabilitiesData, 0);
							capabilities.SaveToBuffer(ref capabilitiesData, 0, ref bufferSize);
							SBUtils.__Global.SetLength(ref capabilitiesData, bufferSize);
							capabilities.SaveToBuffer(ref capabilitiesData, 0, ref bufferSize);
						}
						finally
						{
							// The encoded bytes in capabilitiesData outlive the tree, so the tree
							// can be freed here.
							object temp = capabilities;
							SBUtils.__Global.FreeAndNil(ref temp);
							capabilities = (TElASN1ConstrainedTag)temp;
						}
						// Appends one attribute slot after any custom signed attributes already
						// present and stores the encoded capabilities SEQUENCE as its value.
						attributeIndex = signature.CustomSignedAttributes.Count;
						signature.CustomSignedAttributes.Count = attributeIndex + 1;
						signature.CustomSignedAttributes.set_Attributes(attributeIndex, (byte[])SBConstants.__Global.SB_OID_SMIME_CAPABILITIES);
						signature.CustomSignedAttributes.get_Values(attributeIndex).Add(capabilitiesData);
						SBUtils.__Global.ReleaseArray(ref capabilitiesData);
						if (FUseCAdES)
						{
							// One processor serves all signers, and each pass points it at the new
							// signature before the OnSign handlers run.
							processor.Signature = signature;
							DoSign(processor);
						}
						else
						{
							if (!SBUtils.__Global.IsEmptyDateTime(EncoderSignTime))
							{
								signature.SigningTime = SBUtils.__Global.DateTimeClone(EncoderSignTime);
							}
							else
							{
								signature.SigningTime = SBUtils.__Global.DateTimeUtcNow();
							}
							signature.Sign(CertStorage.get_Certificates(index), (TElCustomCertStorage)null);
						}
					}
				}
				// Dest is written only after all signers were added; an exception from any signer
				// means this method writes nothing to Dest.
				message.Save(Dest);
			}
			finally
			{
				object temp = processor;
				SBUtils.__Global.FreeAndNil(ref temp);
				processor = (TElCAdESSignatureProcessor)temp;
				temp = message;
				SBUtils.__Global.FreeAndNil(ref temp);
				message = (TElSignedCMSMessage)temp;
			}
		}

		/// <summary>
		/// Returns the registry description through the singleton MetaClass and hides the base
		/// class's static method of the same name.
		/// </summary>
		public static new string GetDescription()
		{
			return TElMessagePartHandlerSMimeCAdES.MetaClass.fInstance.GetDescription();
		}

		/// <summary>
		/// UseCAdES starts off, so a new handler signs and validates through the base CMS paths
		/// until it is enabled.
		/// </summary>
		public TElMessagePartHandlerSMimeCAdES(object aParams) : base(aParams)
		{
			FUseCAdES = false;
		}

		/// <summary>
		/// ProcessRecursive copies this value to nested handlers, so setting it on the root handler
		/// applies to every layer it decodes.
		/// </summary>
		public bool UseCAdES
		{
			
			get
			{
				return FUseCAdES;
			}
			
			set
			{
				FUseCAdES = value;
			}
			
		}

		
		/// <summary>
		/// Backed by FOnSign; handlers are combined in subscription order and all of them run from
		/// DoSign.
		/// </summary>
		public event TSBSMimeCAdESSign OnSign
		{
			
			add
			{
				FOnSign = Delegate.Combine(FOnSign, value) as TSBSMimeCAdESSign;
			}
			
			remove
			{
				FOnSign = Delegate.Remove(FOnSign, value) as TSBSMimeCAdESSign;
			}
			
		}

		
		/// <summary>
		/// Backed by FOnValidate, which ProcessRecursive copies to nested handlers, so the same
		/// handlers see the processor of every layer.
		/// </summary>
		public event TSBSMimeCAdESValidate OnValidate
		{
			
			add
			{
				FOnValidate = Delegate.Combine(FOnValidate, value) as TSBSMimeCAdESValidate;
			}
			
			remove
			{
				FOnValidate = Delegate.Remove(FOnValidate, value) as TSBSMimeCAdESValidate;
			}
			
		}

		/// <summary>
		/// Set only by CAdES validation in CheckSignature, so it holds nothing useful while
		/// UseCAdES is off.
		/// </summary>
		public TSBCAdESSignatureValidity CAdESValidity
		{
			
			get
			{
				return FCAdESValidity;
			}
			
		}

		public int CAdESErrorCode
		{
			
			get
			{
				return FCAdESErrorCode;
			}
			
		}

		/// <summary>
		/// Last validity reported by the certificate validator during CAdES validation.
		/// </summary>
		public TSBCertificateValidity CAdESCertValidity
		{
			
			get
			{
				return FCAdESCertValidity;
			}
			
		}

		public int CAdESReason
		{
			
			get
			{
				return FCAdESReason;
			}
			
		}

		/// <summary>
		/// Gives registry code the class-reference object for this exact type.
		/// </summary>
		public override TElMessagePartHandler.MetaClass GetMetaClass()
		{
			return TElMessagePartHandlerSMimeCAdES.MetaClass.fInstance;
		}

		public class MetaClass : TElMessagePartHandlerSMime.MetaClass
		{
			
			internal static readonly TElMessagePartHandlerSMimeCAdES.MetaClass fInstance;
			public MetaClass() : base()
			{
			}
			
			public static TElMessagePartHandlerSMimeCAdES.MetaClass Instance
			{
				
				get
				{
					return fInstance;
				}
				
			}

			public override Type ActualType
			{
				
				get
				{
					return typeof(TElMessagePartHandlerSMimeCAdES);
				}
				
			}

			/// <summary>
			/// Reading Instance triggers this initialiser, so the outer static constructor's
			/// AddHandler call always receives a built singleton.
			/// </summary>
			static MetaClass()
			{
				fInstance = new TElMessagePartHandlerSMimeCAdES.MetaClass();
			}

			public override string GetDescription()
			{
				return "SMIMECAdES";
			}

			/// <summary>
			/// Factory used in place of a direct constructor call; aParams is passed through to the
			/// handler's constructor.
			/// </summary>
			public override object @new(object aParams)
			{
				return new TElMessagePartHandlerSMimeCAdES(aParams);
			}
		}

		/// <summary>
		/// Guards the decryption paths and throws when CollectCertStorages found no non-empty
		/// storage.
		/// </summary>
		private void CheckCertStorages(bool bIsCertStorages)
		{
			if (!bIsCertStorages)
			{
				throw new ElSMimeException("Certificate storage not specified or the storage is empty");
			}
		}

		/// <summary>
		/// Prepares the part's Data for CMS parsing; the parameter hides the field of the same
		/// name. Data already present is kept and DataSize is synced with it; otherwise the raw
		/// body is read from the source stream and base64-decoded into Data. msgBody and msgBody64
		/// are created here and handed back, so the caller frees them, and msgBody64 is reused as
		/// decryption output.
		/// </summary>
		private bool DecodeBody(TElMessagePart fElMessagePart, ref TAnsiStringMIMEStream msgBody, ref TAnsiStringMIMEStream msgBody64, ref TElBase64Stream smBase64Encoder)
		{
			if (!IsBody())
			{
				return false;
			}
			fElMessagePart.DataStream = null;
			msgBody = new TAnsiStringMIMEStream();
			msgBody64 = new TAnsiStringMIMEStream();
			byte[] data = fElMessagePart.Data;
			int dataLength = data != null ? data.Length : 0;
			if (dataLength > 0)
			{
				byte[] currentData = fElMessagePart.Data;
				fElMessagePart.DataSize = currentData != null ? currentData.Length : 0;
			}
			else if (fElMessagePart.Stream != null && fElMessagePart.BodyLen > 0)
			{
				msgBody64.Size = fElMessagePart.BodyLen;
				fElMessagePart.Stream.Position = fElMessagePart.StreamPosBegin;
				fElMessagePart.Stream.Read(msgBody64.Memory, 0, (int)msgBody64.Size);
				smBase64Encoder = new TElBase64Stream(msgBody64, -1, 0);
				// Base64 turns every 4 characters into 3 bytes, so the capacity is an upper bound
				// taken from the encoded length; for example, 400 encoded bytes reserve 300.
				msgBody.Capacity = (msgBody64.Size >> 2) * 3L;
				smBase64Encoder._CopyTo(msgBody, 0L);
				msgBody.Squeeze();
				object temp = smBase64Encoder;
				SBUtils.__Global.FreeAndNil(ref temp);
				smBase64Encoder = (TElBase64Stream)temp;
				fElMessagePart.Data = msgBody.Memory;
				byte[] decodedData = fElMessagePart.Data;
				fElMessagePart.DataSize = decodedData != null ? decodedData.Length : 0;
				// Both buffers are emptied but not freed, because the caller owns them and
				// DecryptPart later sizes msgBody64 for its output.
				msgBody.Clear(0L);
				msgBody64.Clear(0L);
			}
			return true;
		}

		/// <summary>
		/// Fills only slot 0, with the handler's certificate storage when it holds at least one
		/// certificate; slot 1 stays null, and DecryptPart skips null slots. Returns whether a
		/// storage was placed.
		/// </summary>
		private bool CollectCertStorages(TElCustomCertStorage[] CertStorages)
		{
			CertStorages[0] = null;
			CertStorages[1] = null;
			int count = 0;
			if (fCertificatesStorage != null && fCertificatesStorage.Count > 0)
			{
				CertStorages[count] = fCertificatesStorage;
				count++;
			}
			return count > 0;
		}

		/// <summary>
		/// Decrypts the part's enveloped data into msgBody64, trying each non-null storage in order
		/// until one succeeds. It then records the certificate used, and optionally that
		/// certificate's issuers, in the root handler's store, and parses the plaintext with
		/// ProcessRecursive. fDecoderCrypted is set before anything can fail, so a failed attempt
		/// still reports the part as encrypted.
		/// </summary>
		private bool DecryptPart(TElMessagePart mp, TElMessagePart fElMessagePart, TAnsiStringMIMEStream msgBody64, TElCustomCertStorage[] CertStorages, TElMessagePartHandlerSMimeCAdES RootHandler, string HeaderCharset, string BodyCharset, short AOptions, bool IgnoreHeaderNativeCharset, bool IgnoreBodyNativeCharset, bool bActivatePartHandlers)
		{
			bool decrypted;
			int issuerIndex;
			int resultCode;
			int requiredSize;
			int size;
			TElMessageDecryptor decryptor;
			TElX509Certificate certificate;
			byte[] buffer;
			bool result = false;
			fDecoderCrypted = true;
			decryptor = new TElMessageDecryptor((Component)null);
			decryptor.CryptoProviderManager = FCryptoProviderManager;
			try
			{
				size = 0;
				buffer = null;
				// The first call passes no buffer and a size of 0 and must return
				// ErrorBufferTooSmall with the needed size in size; any other code, success
				// included, aborts.
				resultCode = decryptor.Decrypt(fElMessagePart.Data, ref buffer, ref size);
				if (resultCode != ErrorBufferTooSmall)
				{
					throw new ElSMimeException(string.Format("Message decryption error code: {0}", resultCode));
				}
				if (size <= 0)
				{
					throw new ElSMimeException("Failed to decrypt message: cannot calculate destination buffer size");
				}
				msgBody64.Size = size;
				requiredSize = size;
				decrypted = false;
				resultCode = 0;
				int storageCount = CertStorages != null ? CertStorages.Length : 0;
				for (int index = 0; index < storageCount; index++)
				{
					if (CertStorages[index] == null)
					{
						continue;
					}
					decryptor.CertStorage = CertStorages[index];
					// Each attempt starts again from the size the first call reported.
					size = requiredSize;
					buffer = msgBody64.Memory;
					resultCode = decryptor.Decrypt(mp.Data, ref buffer, ref size);
					// The decryptor may return a different array through the ref parameter, so the
					// array is stored back into msgBody64.
					msgBody64.Memory = buffer;
					if (resultCode == 0)
					{
						decrypted = true;
						msgBody64.Size = size;
						break;
					}
					// A failed attempt empties msgBody64 so that no partial output carries over to
					// the next storage.
					msgBody64.Size = 0L;
				}
				// When every storage fails, the last attempt's code picks the message; if no
				// storage was non-null, the code is still 0 and is reported as 0.
				if (!decrypted)
				{
					if (resultCode == ErrorNoCertificate)
					{
						throw new ElSMimeException("Certificate needed to decode the message was not found");
					}
					throw new ElSMimeException(string.Format("Message decryption error code: {0}", resultCode));
				}
				if (decryptor.UsedCertificate < 0)
				{
					throw new ElSMimeException("Certificate needed to decode the message was not found");
				}
				__Global.AddCertificate(ref RootHandler.fDecoderCryptCertStorage, decryptor.CertStorage, decryptor.UsedCertificate);
				// With DecoderIncludeIssuerCertificates set, issuers found in the same storage are
				// added too, and ones already present are skipped; the walk ends when
				// GetIssuerCertificate returns a negative index.
				if (DecoderIncludeIssuerCertificates && decryptor.CertStorage != null)
				{
					certificate = decryptor.CertStorage.get_Certificates(decryptor.UsedCertificate);
					issuerIndex = decryptor.CertStorage.GetIssuerCertificate(certificate);
					while (issuerIndex >= 0)
					{
						certificate = decryptor.CertStorage.get_Certificates(issuerIndex);
						if (!RootHandler.fDecoderCryptCertStorage.IsPresent(certificate))
						{
							RootHandler.fDecoderCryptCertStorage.Add(certificate, false);
						}
						issuerIndex = decryptor.CertStorage.GetIssuerCertificate(certificate);
					}
				}
				// The plaintext in msgBody64 is parsed as the inner MIME entity; DecoderDecode
				// later decides whether this stream is freed or owned by the decoded part.
				result = ProcessRecursive(RootHandler, msgBody64, HeaderCharset, BodyCharset, AOptions, IgnoreHeaderNativeCharset, IgnoreBodyNativeCharset, bActivatePartHandlers);
			}
			finally
			{
				object temp = decryptor;
				SBUtils.__Global.FreeAndNil(ref temp);
				decryptor = (TElMessageDecryptor)temp;
			}
			return result;
		}
	}
}
