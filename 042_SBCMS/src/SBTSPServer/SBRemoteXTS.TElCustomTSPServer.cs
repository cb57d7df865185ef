/*
 * Parses RFC 3161 and Authenticode time-stamp requests and builds the signed replies.
 * ProcessRequest decodes Base64 input when present and walks the ASN.1 tree. It stores the message
 * imprint, hash algorithm, policy, nonce and certReq flag in fields, or, for Authenticode, the
 * data to sign. CreateReply then reads those fields, together with the time, serial number,
 * accuracy and TSA name placed in TSPInfo, signs through the shared FSigner and encodes the
 * response. ProcessRequest must therefore run before CreateReply for each request, because the two
 * pass state through fields rather than arguments.
 */
using System;
using System.ComponentModel;
using System.Collections;

using SBUtils;
using SBMessages;

using SBPKCS7Utils;
using SBASN1Tree;

using SBCustomCertStorage;

using SBTSPCommon; // TSP constants

namespace SBTSPServer
{
	[ToolboxItem(false)]
    public partial class TElCustomTSPServer : TElTSPClass
    {
		/// <summary>
		/// Reused from one request to the next; CreateReply sets its store, attributes and options
		/// again each time.
		/// </summary>
		protected TElMessageSigner FSigner;

		protected Boolean FCertReq;
		/// <summary>
		/// Holds the whole encoded messageImprint SEQUENCE from the request, tag and length
		/// included, so CreateTSTInfo can add it unchanged.
		/// </summary>
		protected Byte[] FMessageImprint;
		/// <summary>
		/// Holds a complete encoded OBJECT IDENTIFIER element, whereas FDefaultPolicy holds only
		/// OID content bytes and is wrapped with tag 6 when used.
		/// </summary>
		protected Byte[] FReqPolicy;
		protected Byte[] FDefaultPolicy;
		/// <summary>
		/// Set when the request carried a nonce; the nonce bytes themselves live in
		/// FTSPInfo.FNonce.
		/// </summary>
		protected Boolean FIncludeNonce;
		protected Int32 FPKIFailureInfo;

		protected TElServerTSPInfo FTSPInfo;
		protected TElMemoryCertStorage FCertificates;

		/// <summary>
		/// Set by ProcessRequest from the request's first OID; it decides which branch CreateReply
		/// takes.
		/// </summary>
		protected Boolean FIsAuthenticode;
		protected Byte[] FAuthenticodeBinary;

		/// <summary>
		/// Builds the TSTInfo SEQUENCE in RFC 3161 field order: version 1, policy, messageImprint,
		/// serialNumber and genTime, then accuracy, nonce and tsa when present.
		/// </summary>
		protected Byte[] CreateTSTInfo()
		{
			Byte[] _seq, _serial;
			Int32 _tmpLength;
			ArrayList nodes;

			// The accuracy SEQUENCE is built here but added to nodes later, after genTime.
			if (FTSPInfo.AccuracySet)
			{
				nodes = new ArrayList();
				nodes.Add(SBASN1.__Global.WriteInteger(FTSPInfo.FAccuracySec, 2)); // INTEGER
				// Millis and micros use context tags [0] and [1] as implicit primitive INTEGERs,
				// as the RFC 3161 Accuracy type defines them.
				nodes.Add(SBASN1.__Global.WriteInteger(FTSPInfo.FAccuracyMilli, 0x80)); // [0] primitive
				nodes.Add(SBASN1.__Global.WriteInteger(FTSPInfo.FAccuracyMicro, 0x81)); // [1] primitive
				_seq = SBASN1.__Global.WriteSequence(nodes);
			}
			else
			{
                _seq = null;
			}

			nodes = new ArrayList();

			nodes.Add(SBASN1.__Global.WriteInteger(1, 2));
			// A policy from the request wins; otherwise the content bytes of DefaultPolicy are
			// wrapped as an OID.
			if ((FReqPolicy != null) && (FReqPolicy.Length > 0))
				nodes.Add(FReqPolicy);
			else
				nodes.Add(SBASN1.__Global.WritePrimitive(6, FDefaultPolicy)); // OBJECT IDENTIFIER

			nodes.Add(FMessageImprint);
			_serial = FTSPInfo.FSerialNumber;
			nodes.Add(SBASN1.__Global.WriteInteger(_serial, 2));
			nodes.Add(SBASN1.__Global.WriteGeneralizedTime(FTSPInfo.Time));

			if (FTSPInfo.AccuracySet)
				nodes.Add(_seq);

			if (FIncludeNonce)
				nodes.Add(SBASN1.__Global.WritePrimitive(2, FTSPInfo.FNonce));

			// The tsa field appears only when TSANameSet is true and TSAName is not null.
			if ((FTSPInfo.TSAName != null) && (FTSPInfo.TSANameSet))
			{
				TElASN1SimpleTag _nameTag = new TElASN1SimpleTag();
				FTSPInfo.TSAName.SaveToTag(_nameTag);

				// _seq is reused here only after the accuracy bytes are already in nodes. The tag
				// is saved twice: first into an empty buffer to learn the length in _tmpLength,
				// then into a buffer of that length.
				_tmpLength = 0;
				SBUtils.__Global.SetLength(ref _seq, _tmpLength);
				_nameTag.SaveToBuffer(ref _seq, ref _tmpLength);
				SBUtils.__Global.SetLength(ref _seq, _tmpLength);
				_nameTag.SaveToBuffer(ref _seq, ref _tmpLength);
				SBUtils.__Global.SetLength(ref _seq, _tmpLength);

				object TempObject = _nameTag;
				SBUtils.__Global.FreeAndNil(ref TempObject);
				_nameTag = TempObject as TElASN1SimpleTag;

				// Wrapped in an explicit [0], as the tsa GeneralName field requires.
				_seq = SBASN1.__Global.WritePrimitive(0xA0, _seq); // [0] constructed
				nodes.Add(_seq);
			}

			Byte[] result = SBASN1.__Global.WriteSequence(nodes);
			return result;
		}

		/// <summary>
		/// Returns 0 when the request was understood and -1 otherwise; any parsing exception is
		/// caught and also gives -1.
		/// </summary>
		protected Int32 ProcessRequest(Byte[] Request)
		{
			Byte[] _tmpArr = null;

			Int32 _tmp;
			TElASN1ConstrainedTag Node, ContentInfo;
			TElASN1SimpleTag _tag;
			Int32 k;

			// _tmp starts as the input length, and after decoding it holds the decoded length, to
			// which _tmpArr is trimmed.
			_tmp = (Request != null) ? Request.Length : 0;

			// Base64 text, in either UTF-16 or single-byte characters, is decoded first; any other
			// input is parsed as DER as it stands.
			if (SBPEM.__Global.IsBase64UnicodeSequence(Request))
			{
				SBUtils.__Global.SetLength(ref _tmpArr, (Request != null) ? Request.Length : 0);
				SBEncoding.__Global.Base64UnicodeDecode(Request, ref _tmpArr, ref _tmp);
				SBUtils.__Global.SetLength(ref _tmpArr, _tmp);
			}
			else if (SBPEM.__Global.IsBase64Sequence(Request))
			{
				SBUtils.__Global.SetLength(ref _tmpArr, (Request != null) ? Request.Length : 0);
				SBEncoding.__Global.Base64Decode(Request, ref _tmpArr, ref _tmp);
				SBUtils.__Global.SetLength(ref _tmpArr, _tmp);
			}
			else
				_tmpArr = Request;

			Int32 result = -1;

			// Cleared first so that flags from an earlier request can't carry into this one.
			FCertReq = false;
			FIncludeNonce = false;

			try
			{
				Node = new TElASN1ConstrainedTag(); // top
				try
				{
					if (!Node.LoadFromBuffer(_tmpArr))
						return result;
				}
				catch
				{
					return result;
				}

				if (Node.Count == 0)
					return result;

				// The first element of the loaded tree is the request SEQUENCE; for RFC 3161 its
				// fields are version and messageImprint, then optional reqPolicy, nonce and
				// certReq.
				ContentInfo = Node.GetField(0) as TElASN1ConstrainedTag; // content info
				if ((ContentInfo == null) || !ContentInfo.IsConstrained)
					return result;

				if (ContentInfo.Count < 2)
					return result;

				FIsAuthenticode = false;
				_tag = ContentInfo.GetField(0) as TElASN1SimpleTag;
				// A request whose first field is the Authenticode time-stamp OID takes the
				// separate branch below.
				if ((_tag != null) && (!_tag.IsConstrained) && (_tag.TagId == 6) && SBUtils.__Global.CompareContent(_tag.Content, SBTSPCommon.__Global.SB_TSP_OID_AUTHENTICODE_TIMESTAMP))
					FIsAuthenticode = true;

				// The second field must be a SEQUENCE that starts with an OID, and only pkcs7-data
				// content is accepted. Its inner OCTET STRING becomes the data to sign; any other
				// content type returns -1.
				if (FIsAuthenticode)
				{
					Node = ContentInfo.GetField(1) as TElASN1ConstrainedTag;
					if ((Node == null) || !Node.IsConstrained)
						return result;

					_tag = Node.GetField(0) as TElASN1SimpleTag;
					if ((_tag == null) || _tag.IsConstrained || (_tag.TagId != 6))
						return result;

					if (SBUtils.__Global.CompareContent(_tag.Content, SBTSPCommon.__Global.SB_TSP_OID_PKCS7_DATA))
					{
						Node = Node.GetField(1) as TElASN1ConstrainedTag;

						if (Node == null)
							return result;

						_tag = Node.GetField(0) as TElASN1SimpleTag;
						if ((_tag == null) || _tag.IsConstrained || (_tag.TagId != 4))
							return result;

						FAuthenticodeBinary = _tag.Content;

						result = 0;
					}

					return result;
				}

				// In the RFC 3161 path, _tag still holds field 0, which must be the INTEGER
				// version equal to 1.
				if ((_tag == null) || _tag.IsConstrained || (_tag.TagId != 2))
					return result;

				_tmp = SBASN1Tree.__Global.ASN1ReadInteger(_tag);

				if (_tmp != 1) // version
					return result;

				Node = ContentInfo.GetField(1) as TElASN1ConstrainedTag;

				if ((Node == null) || !Node.IsConstrained)
					return result;

				// Saved twice, as with the TSA name: first to learn the length, then into a buffer
				// of that size.
				_tmp = 0;
				SBUtils.__Global.SetLength(ref FMessageImprint, _tmp);
				Node.SaveToBuffer(ref FMessageImprint, ref _tmp);
				SBUtils.__Global.SetLength(ref FMessageImprint, _tmp);
				Node.SaveToBuffer(ref FMessageImprint, ref _tmp);
				SBUtils.__Global.SetLength(ref FMessageImprint, _tmp);
				// The messageImprint's first field is its AlgorithmIdentifier, and that
				// identifier's first field is the hash OID.
				Node = Node.GetField(0) as TElASN1ConstrainedTag;

				if (Node == null)
					return result;

				if (!Node.IsConstrained)
					return result;

				_tag = Node.GetField(0) as TElASN1SimpleTag;
				if ((_tag == null) || _tag.IsConstrained || (_tag.TagId != 6))
					return result;

				FTSPInfo.FHashAlgorithm = SBConstants.__Global.GetHashAlgorithmByOID(_tag.Content);

				// A result of 0xFFFF from GetHashAlgorithmByOID ends parsing with -1.
				if (FTSPInfo.FHashAlgorithm == 0xFFFF)
					return result;

				// k walks the optional fields after messageImprint, and each matched field
				// advances it. Only the order policy, nonce, certReq is recognised; a field out of
				// that order is not read.
				k = 2;

				// Cleared so that CreateTSTInfo falls back to DefaultPolicy when this request
				// names no policy.
				SBUtils.__Global.SetLength(ref FReqPolicy, 0);

				_tag = ContentInfo.GetField(k) as TElASN1SimpleTag;

				if (_tag != null && (!_tag.IsConstrained) && (_tag.TagId == 6))
				{
					_tmp = 0;
					FReqPolicy = SBASN1.__Global.WritePrimitive(6, _tag.Content);
					k++;
					_tag = ContentInfo.GetField(k) as TElASN1SimpleTag;
				}

				if ((_tag != null) && (!_tag.IsConstrained) && (_tag.TagId == 2))
				{
					// The INTEGER's content bytes are kept as they arrived, for CreateTSTInfo to
					// echo.
					FTSPInfo.FNonce = _tag.Content;
					FIncludeNonce = true;
					k++;
					_tag = ContentInfo.GetField(k) as TElASN1SimpleTag;
				}

				FCertReq = false;
				// certReq stays false when absent, and nothing after it, such as extensions, is
				// read.
				if ((_tag != null) && (!_tag.IsConstrained) && (_tag.TagId == 1))
					FCertReq = SBASN1Tree.__Global.ASN1ReadBoolean(_tag);

				result = 0;
			}
			catch
			{
				return result;
			}

			return result;
		}

		/// <summary>
		/// For RFC 3161, fills Reply and returns true, or returns false with an empty Reply when
		/// the token can't be signed.
		/// </summary>
		protected Boolean CreateReply(Int32 ServerResult, Int32 FailureInfo, ref Byte[] Reply)
		{
			Byte[] buf;
			Byte[] tstInfo;
			ArrayList nodes;
			Int32 bufLen;
			Byte[] _tmpArr;
			Int32 signResult;
			Int32 k;

			byte[] hashAlgOID;

			Boolean result = false;

			// Certificates should be assigned before this call, because the signer uses that
			// storage as its certificate store.
			FSigner.CertStorage = Certificates;

			// Authenticode replies always include certificates and carry content-type and
			// signing-time attributes; the signed message is Base64-encoded and followed by CRLF.
			if (FIsAuthenticode)
			{
				FSigner.IncludeCertificates = true;
				FSigner.AuthenticatedAttributes.Count = 2;
				FSigner.AuthenticatedAttributes[0] = (Byte[])SBConstants.__Global.SB_OID_CONTENT_TYPE;
				FSigner.AuthenticatedAttributes.get_Values(0).Add(SBASN1.__Global.WriteOID((Byte[])SBPKCS7.__Global.SB_OID_PKCS7_DATA));
				FSigner.AuthenticatedAttributes[1] = (Byte[])SBConstants.__Global.SB_OID_SIGNING_TIME;
				FSigner.AuthenticatedAttributes.get_Values(1).Add(SBASN1.__Global.WriteUTCTime(SBUtils.__Global.DateTimeToUTCTime(FTSPInfo.Time, false)));

				// bufLen 0 makes the first Sign call report the needed size. Reply is sized to
				// that, the second call signs, and a failure there leaves Reply empty.
				bufLen = 0;
				signResult = FSigner.Sign(FAuthenticodeBinary, ref Reply, ref bufLen, false);
				SBUtils.__Global.SetLength(ref Reply, bufLen);

				signResult = FSigner.Sign(FAuthenticodeBinary, ref Reply, ref bufLen, false);
				if (signResult == 0)
					SBUtils.__Global.SetLength(ref Reply, bufLen);
				else
					SBUtils.__Global.SetLength(ref Reply, 0);

				if ((Reply != null) && (Reply.Length > 0))
					Reply = SBUtils.__Global.BytesOfString(SBEncoding.__Global.Base64EncodeString(SBUtils.__Global.StringOfBytes(Reply), true) + "\r\n");

				return true;
			}
			else
			{
				// Certificates go into the token only when the request set certReq.
				FSigner.IncludeCertificates = FCertReq;
				FSigner.HashAlgorithm = FTSPInfo.FHashAlgorithm;
				FSigner.UseUndefSize = false;
				FSigner.ContentType = (Byte[])SBConstants.__Global.SB_OID_TSTINFO;

				// a fresh set per token: the signer is kept between requests
				FSigner.AuthenticatedAttributes.Count = 0;
				FSigner.AuthenticatedAttributes.Count = 2;
				TElPKCS7Attributes Attributes = FSigner.AuthenticatedAttributes;
				Attributes[0] = (Byte[])SBConstants.__Global.SB_OID_CONTENT_TYPE;
				// The content-type value is encoded by hand as 06, a one-byte length and the OID
				// bytes, which holds only while the OID content is shorter than 128 bytes.
				buf = (Byte[])((TBufferTypeConst)'\u0006' + (TBufferTypeConst)(char)SBConstants.__Global.SB_OID_TSTINFO.Length() + SBConstants.__Global.SB_OID_TSTINFO);
				Attributes.get_Values(0).Add(buf);
				Attributes[1] = (Byte[])SBConstants.__Global.SB_OID_SIGNING_TIME;

				// Times from 1950 through 2049 use UTCTime, and all others use GeneralizedTime,
				// following the RFC 5280 rule; a Time in 2049 gets tag 23, and one in 2050 gets
				// tag 24.
				if ((FTSPInfo.Time >= new DateTime(2050, 1, 1)) || (FTSPInfo.Time < new DateTime(1950, 1, 1)))
				{
					hashAlgOID = SBUtils.__Global.BytesOfString(SBUtils.__Global.DateTimeToGeneralizedTime(FTSPInfo.Time));
					hashAlgOID = SBMessages.__Global.FormatAttributeValue(24, hashAlgOID); // GeneralizedTime
				}
				else
				{
					hashAlgOID = SBUtils.__Global.BytesOfString(SBUtils.__Global.DateTimeToUTCTime(FTSPInfo.Time, false));
					hashAlgOID = SBMessages.__Global.FormatAttributeValue(23, hashAlgOID); // UTCTime
				}
				Attributes.get_Values(1).Add(hashAlgOID);
				// RFC 3161, 2.4.1: the token names the TSA certificate in a signing-certificate
				// attribute, SEQUENCE { SEQUENCE { ESSCertID { certHash } } } with its SHA-1 hash
				for (k = 0; k < Certificates.Count; k++)
					if (Certificates[k].PrivateKeyExists)
					{
						Attributes.Count = 3;
						Attributes[2] = (Byte[])SBConstants.__Global.SB_OID_SIGNING_CERTIFICATE;
						Attributes.get_Values(2).Add(SBASN1.__Global.WriteSequence(new Byte[][] { SBASN1.__Global.WriteSequence(new Byte[][] {
							SBASN1.__Global.WriteSequence(new Byte[][] { SBASN1.__Global.WriteOctetString(SBUtils.__Global.StructureToByteArray(Certificates[k].GetHashSHA1())) }) }) }));
						break;
					}

				// Built only now, from the fields that ProcessRequest and TSPInfo supplied.
				tstInfo = CreateTSTInfo();

				SBUtils.__Global.SetLength(ref buf, 0);
				bufLen = 0;

				if (ServerResult > 1) // a rejection carries no token (RFC 3161, 2.4.2)
					buf = null;
				else if (FSigner.Sign(tstInfo, ref buf, ref bufLen, false) == 8196) // buffer too small
				{
					// The first Sign call gets an empty buffer, so signing goes on only after the
					// answer 8196 with the needed size in bufLen; any other answer empties Reply
					// and returns false.
					SBUtils.__Global.SetLength(ref buf, bufLen);

					if (FSigner.Sign(tstInfo, ref buf, ref bufLen, false) != 0)
					{
						SBUtils.__Global.SetLength(ref Reply, 0);
						return result;
					}

					SBUtils.__Global.SetLength(ref buf, bufLen);
				}
				else
				{
					SBUtils.__Global.SetLength(ref Reply, 0);
					return result;
				}

				nodes = new ArrayList();

				// PKIStatusInfo holds the status INTEGER followed by a failInfo BIT STRING built
				// from the four bytes of FailureInfo, and failInfo is written even when it is
				// zero.
				nodes.Add(SBASN1.__Global.WriteInteger(ServerResult, 2));
				_tmpArr = SBUtils.__Global.GetByteArrayFromDWord((UInt32)FailureInfo);
				nodes.Add(SBASN1.__Global.WriteBitString(_tmpArr));

				_tmpArr = SBASN1.__Global.WriteSequence(nodes);

				// TimeStampResp holds the status info and then the signed token; ServerResult 0
				// gives status 0 with a token, while 2 gives status 2 with none.
				nodes = new ArrayList();

				nodes.Add(_tmpArr);
				if (buf != null)
					nodes.Add(buf);

				Reply = SBASN1.__Global.WriteSequence(nodes);
			}

			return true;
		}

		/// <summary>
		/// Only keeps the reference; Dispose frees FTSPInfo and FSigner but not this storage.
		/// </summary>
		protected void SetCertificates(TElMemoryCertStorage Value)
		{
			if (FCertificates != Value)
				FCertificates = Value;
		}

		/// <summary>
		/// Freeing runs once, guarded by FDisposed, and base.Dispose runs even if freeing throws.
		/// </summary>
		protected override void Dispose(Boolean Disposing)
		{
			if (!FDisposed)
				try
				{
					if (Disposing)
					{
						// FreeAndNil takes an object by ref, hence the temporary and the cast
						// back, which leaves the field null.
						object TempObject = FTSPInfo;
						SBUtils.__Global.FreeAndNil(ref TempObject);
						FTSPInfo = TempObject as TElServerTSPInfo;

						TempObject = FSigner;
						SBUtils.__Global.FreeAndNil(ref TempObject);
						FSigner = TempObject as TElMessageSigner;
					}
				}
				finally
				{
					base.Dispose(Disposing);
				}
		}

		public TElCustomTSPServer(TSBComponentBase Owner)
		{
			FTSPInfo = new TElServerTSPInfo();
			FSigner = new TElMessageSigner(null);

			FDisposed = false;
			// FDefaultPolicy holds bare OID content bytes and should be set before replying to
			// requests that name no policy.
			FDefaultPolicy = (Byte[])(TBufferTypeConst)"";
		}

		public TElCustomTSPServer() : this(null)
		{
		}

		public TElServerTSPInfo TSPInfo
		{
			get
			{
				return FTSPInfo;
			}
		}

		public Byte[] DefaultPolicy
		{
			get
			{
				return FDefaultPolicy;
			}
			set
			{
				FDefaultPolicy = value;
			}
		}

		public Boolean IsAuthenticode
		{
			get
			{
				return FIsAuthenticode;
			}
		}

		public TElMemoryCertStorage Certificates
		{
			get
			{
				return FCertificates;
			}

			set
			{
				this.SetCertificates(value);
			}
		}
    }
}
