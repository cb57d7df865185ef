using System;
using SBUtils;
using SBX509;
using SBPKCS7;
using SBPKCS7Utils;
using SBTSPClient;
using SBDC;
using SBDCSec;

namespace SBMessages
{
	/// <summary>
	/// The signer's options, time-stamping and two-step signing through a DC server, as the PDF
	/// and DC units use them. SigningOptions bits: 1 adds the message-digest (and content-type)
	/// attributes, 2 keeps a signature whose time-stamp request failed, 16 adds the signing time,
	/// 32 writes it as GeneralizedTime.
	/// </summary>
	public partial class TElMessageSigner
	{
		protected short FSigningOptions;
		protected int FExtraSpace;
		protected TElCustomTSPClient FTSPClient;
		protected bool FIncludeChain;
		protected bool FInputIsHash;
		protected TSBMessageSignatureType FSignatureType;
		protected DateTime FSigningTime;
		protected byte[] FPendingDigest;
		protected byte[] FSizedInput, FSizedOutput;
		bool FAddChecked;

		/// <summary>
		/// Sign for a caller past its own licence check (the PDF handler's SignHash and the document's
		/// Close): the certificates go into the message with the storage's checked Add.
		/// </summary>
		internal int SignChecked(byte[] InBuffer, ref byte[] OutBuffer, ref int OutSize, bool Detached)
		{
			FAddChecked = true;
			try
			{
				return Sign(InBuffer, ref OutBuffer, ref OutSize, Detached);
			}
			finally
			{
				FAddChecked = false;
			}
		}

		/// <summary>As Sign, over InCount bytes of InBuffer from InStartIndex, into OutBuffer from OutStartIndex.</summary>
		public int Sign(byte[] InBuffer, int InStartIndex, int InCount, byte[] OutBuffer, int OutStartIndex, ref int OutSize, bool Detached)
		{
			FErrorInfo = "";
			TElX509Certificate Certificate = FindSigningCertificate();
			if (Certificate == null)
				return __Global.SB_MESSAGE_ERROR_NO_CERTIFICATE;
			byte[] Input = SBUtils.__Global.CloneArray(InBuffer, InStartIndex, InCount);
			byte[] Encoded = null;
			// a call that only learnt the size is followed by one with the buffer: it gets the same
			// message (a second time-stamp may differ in size)
			if ((FSizedOutput != null) && SBUtils.__Global.CompareContent(FSizedInput, Input))
				Encoded = FSizedOutput;
			else
			{
				int Result = SignMessage(Certificate, Input, Detached, ref Encoded);
				if (Result != 0)
					return Result;
			}
			int Put = PutOutput(Encoded, ref OutBuffer, OutStartIndex, ref OutSize);
			FSizedInput = (Put == __Global.SB_MESSAGE_ERROR_BUFFER_TOO_SMALL) ? Input : null;
			FSizedOutput = (Put == __Global.SB_MESSAGE_ERROR_BUFFER_TOO_SMALL) ? Encoded : null;
			return Put;
		}

		void AddSigningTime(TElPKCS7Attributes Attrs)
		{
			DateTime Time = (FSigningTime == default(DateTime)) ? DateTime.UtcNow : FSigningTime;
			Attrs.Count = Attrs.Count + 1;
			Attrs[Attrs.Count - 1] = (byte[])SBConstants.__Global.SB_OID_SIGNING_TIME;
			if ((FSigningOptions & 32) == 32)
				Attrs.get_Values(Attrs.Count - 1).Add(SBASN1.__Global.WritePrimitive(24, SBUtils.__Global.BytesOfString(SBUtils.__Global.DateTimeToGeneralizedTime(Time))));
			else
				Attrs.get_Values(Attrs.Count - 1).Add(SBASN1.__Global.WriteUTCTime(SBUtils.__Global.DateTimeToUTCTime(Time, false)));
		}

		/// <summary>
		/// A time-stamp token (RFC 3161) over Data from TSPClient: 0 with the token in ReplyCMS, or
		/// the client's error code.
		/// </summary>
		int RequestTimestamp(byte[] Data, ref byte[] ReplyCMS)
		{
			int ServerResult, FailureInfo;
			byte[] Token;
			int Result = FTSPClient.Timestamp(HashOf(FTSPClient.HashAlgorithm, Data), out ServerResult, out FailureInfo, out Token);
			if ((Result == 0) && ((Token == null) || (Token.Length == 0)))
				Result = 0x14805;
			if (Result != 0)
				FErrorInfo = string.Format("Timestamping failed (server result {0}, failure info {1})", ServerResult, FailureInfo);
			ReplyCMS = Token;
			return Result;
		}

		/// <summary>
		/// With a TSPClient, a time-stamp token over the signature value goes in the signer's
		/// unsigned attributes; a failed request fails the signing unless option bit 2 is set.
		/// </summary>
		int AddSignatureTimestamp(TElPKCS7Signer Signer)
		{
			if (FTSPClient == null)
				return 0;
			byte[] Token = null;
			int Result = RequestTimestamp(Signer.EncryptedDigest, ref Token);
			if (Result != 0)
				return ((FSigningOptions & 2) == 2) ? 0 : Result;
			TElPKCS7Attributes Attrs = Signer.UnauthenticatedAttributes;
			Attrs.Count = Attrs.Count + 1;
			Attrs[Attrs.Count - 1] = (byte[])SBConstants.__Global.SB_OID_TIMESTAMP_TOKEN;
			Attrs.get_Values(Attrs.Count - 1).Add(Token);
			return 0;
		}

		/// <summary>A time-stamp token over InCount bytes of InBuffer, into OutBuffer.</summary>
		public int Timestamp(byte[] InBuffer, int InStartIndex, int InCount, ref byte[] OutBuffer, int OutStartIndex, ref int OutSize)
		{
			FErrorInfo = "";
			if (FTSPClient == null)
				return __Global.SB_MESSAGE_ERROR_INVALID_FORMAT;
			byte[] Token = null;
			int Result = RequestTimestamp(SBUtils.__Global.CloneArray(InBuffer, InStartIndex, InCount), ref Token);
			if (Result != 0)
				return Result;
			return PutOutput(Token, ref OutBuffer, OutStartIndex, ref OutSize);
		}

		/// <summary>
		/// First step of a signature made by a DC server. With PKCS#1 the message is built here
		/// without signer identity and signature value (the pre-signature) and the server is asked
		/// to sign the digest of its signed attributes; with a dedicated PKCS#7 the server builds
		/// the message over the content digest. OutBuffer gets the pre-signature.
		/// </summary>
		public int InitiateAsyncSign(byte[] InBuffer, int InStartIndex, int InCount, ref byte[] OutBuffer, int OutStartIndex, ref int OutSize, bool Detached,
			TElDCParameters Pars, TSBDCAsyncSignMethod AsyncSignMethod, byte[] AdditionalData, ref TElDCAsyncState State)
		{
			FErrorInfo = "";
			byte[] Content = SBUtils.__Global.CloneArray(InBuffer, InStartIndex, InCount);
			byte[] Nonce = new byte[16];
			SBRandom.__Global.SBRndGenerate(Nonce, 0, Nonce.Length);
			byte[] Data = SBCMS.TElCMSSignature.EncodeAsyncData(Nonce, AdditionalData);
			byte[] Encoded = null;
			string OperationID = "";
			if (AsyncSignMethod == TSBDCAsyncSignMethod.asmPKCS1)
			{
				FUnauthenticatedAttributes.Count = FUnauthenticatedAttributes.Count + 1;
				FUnauthenticatedAttributes[FUnauthenticatedAttributes.Count - 1] = SBCMS.__Global.SB_OID_MIVAZO_PKI_CMS_ASYNCID;
				FUnauthenticatedAttributes.get_Values(FUnauthenticatedAttributes.Count - 1).Add(SBASN1.__Global.WriteOctetString(Nonce));
				int Result = SignMessage(null, Content, Detached, ref Encoded);
				FUnauthenticatedAttributes.Count = FUnauthenticatedAttributes.Count - 1;
				if (Result != 0)
					return Result;
				State = SBDCDef.__Global.DefaultDCRequestFactory().CreatePKCS1SignRequest("", FPendingDigest, FHashAlgorithm, FIncludeCertificates, Data, Pars, ref OperationID);
			}
			else
			{
				int Result = SignMessage(null, Content, Detached, ref Encoded);
				if (Result != 0)
					return Result;
				SBDCDef.TElDCPKCS7SignParameters SignPars = new SBDCDef.TElDCPKCS7SignParameters();
				try
				{
					SignPars.InsertMessageDigests = true;
					SignPars.InsertSigningTime = (FSigningOptions & 16) == 16;
					SignPars.UseGeneralizedTimeFormat = (FSigningOptions & 32) == 32;
					SignPars.IgnoreTimestampFailure = (FSigningOptions & 2) == 2;
					SignPars.IncludeCertsToSgnData = FIncludeCertificates;
					SignPars.IncludeCertChain = FIncludeChain;
					SignPars.UseUndefSize = FUseUndefSize;
					SignPars.ContentType = FContentType;
					if (FSigningTime != default(DateTime))
						SignPars.SigningTime = FSigningTime;
					FAuthenticatedAttributes.Copy(SignPars.CustomSignedAttributes);
					FUnauthenticatedAttributes.Copy(SignPars.CustomUnsignedAttributes);
					byte[] Digest = FInputIsHash ? Content : HashOf(FHashAlgorithm, Content);
					State = SBDCDef.__Global.DefaultDCRequestFactory().CreatePKCS7SignRequest("", Digest, FHashAlgorithm, SignPars, Data, Pars, ref OperationID);
				}
				finally
				{
					SignPars.Dispose();
				}
			}
			return PutOutput(Encoded, ref OutBuffer, OutStartIndex, ref OutSize);
		}

		public int InitiateAsyncSign(byte[] InBuffer, int InStartIndex, int InCount, ref byte[] OutBuffer, int OutStartIndex, ref int OutSize, bool Detached, ref TElDCAsyncState State)
		{
			return InitiateAsyncSign(InBuffer, InStartIndex, InCount, ref OutBuffer, OutStartIndex, ref OutSize, Detached, null, TSBDCAsyncSignMethod.asmPKCS1, null, ref State);
		}

		/// <summary>
		/// Second step: the server's answer in State completes the pre-signature (PKCS#1: the
		/// signature value, the signer's identity and certificates; dedicated PKCS#7: the
		/// server's message). With a TSPClient the signature is time-stamped. OutBuffer gets
		/// the signature.
		/// </summary>
		public int CompleteAsyncSign(byte[] InBuffer, int InStartIndex, int InCount, ref byte[] OutBuffer, int OutStartIndex, ref int OutSize, TElDCAsyncState State)
		{
			SBUtils.__Global.CheckLicenseKey();
			return CompleteAsyncSignChecked(InBuffer, InStartIndex, InCount, ref OutBuffer, OutStartIndex, ref OutSize, State);
		}

		/// <summary>What CompleteAsyncSign does once the licence is checked (the PKCS#7 load's check).</summary>
		internal int CompleteAsyncSignChecked(byte[] InBuffer, int InStartIndex, int InCount, ref byte[] OutBuffer, int OutStartIndex, ref int OutSize, TElDCAsyncState State)
		{
			FErrorInfo = "";
			TElDCOperationResponseMessage Response = null;
			for (int i = 0; (i < State.Messages.Count) && (Response == null); i++)
			{
				if (State.Messages.get_Messages(i) is TElDCErrorMessage)
				{
					FErrorInfo = (State.Messages.get_Messages(i) as TElDCErrorMessage).ErrorMessage;
					return __Global.SB_MESSAGE_ERROR_INVALID_FORMAT;
				}
				Response = State.Messages.get_Messages(i) as TElDCOperationResponseMessage;
			}
			if ((Response == null) || (Response.OperationResult == null) || (Response.OperationResult.Length == 0))
				return __Global.SB_MESSAGE_ERROR_INVALID_FORMAT;
			byte[] Nonce = null, Data = null;
			SBCMS.TElCMSSignature.DecodeAsyncData(SBDCDef.__Global.DefaultDCRequestFactory().ExtractAdditionalData(State), ref Nonce, ref Data);
			TElPKCS7Message Message = new TElPKCS7Message();
			try
			{
				bool PKCS1 = State.SubtypePresent("pkcs1sig");
				if (Message.LoadFromBufferChecked(PKCS1 ? SBUtils.__Global.CloneArray(InBuffer, InStartIndex, InCount) : Response.OperationResult) != 0)
					return __Global.SB_MESSAGE_ERROR_INVALID_FORMAT;
				if ((Message.ContentType != TSBPKCS7ContentType.ctSignedData) || (Message.SignedData.SignerCount == 0))
					return __Global.SB_MESSAGE_ERROR_NO_SIGNED_DATA;
				TElPKCS7Signer Signer = Message.SignedData[0];
				if (PKCS1)
				{
					TElPKCS7Attributes Attrs = Signer.UnauthenticatedAttributes;
					int Index = Attrs.FindAttribute(SBCMS.__Global.SB_OID_MIVAZO_PKI_CMS_ASYNCID);
					byte Tag;
					if ((Index < 0) || (Attrs.get_Values(Index).Count == 0) || !SBUtils.__Global.CompareContent(__Global.UnformatAttributeValue((byte[])Attrs.get_Values(Index)[0], out Tag), Nonce))
						return __Global.SB_MESSAGE_ERROR_INVALID_FORMAT;
					Attrs.Remove(Index);
					TElX509Certificate Cert = null;
					for (int i = 0; i < Response.KeysRDN.Count; i++)
					{
						bool Signing = SBUtils.__Global.CompareContent(Response.KeysRDN.get_OIDs(i), SBDCPKIConstants.__Global.SB_OID_DC_SIGNING_CERTIFICATE);
						if (!Signing && !SBUtils.__Global.CompareContent(Response.KeysRDN.get_OIDs(i), SBDCPKIConstants.__Global.SB_OID_DC_CERTIFICATE))
							continue;
						TElX509Certificate Item = new TElX509Certificate(null);
						Item.LoadFromBufferChecked(Response.KeysRDN.get_Values(i), 0, Response.KeysRDN.get_Values(i).Length);
						if (Signing && (Cert == null))
							Cert = Item;
						if (FIncludeCertificates && (Message.SignedData.Certificates.IndexOfChecked(Item) < 0))
							Message.SignedData.Certificates.AddChecked(Item, true);
					}
					if (Cert == null)
						return __Global.SB_MESSAGE_ERROR_NO_CERTIFICATE;
					Signer.Issuer.Issuer.Assign(Cert.IssuerRDN);
					Signer.Issuer.SerialNumber = Cert.SerialNumber;
					Signer.EncryptedDigest = Response.OperationResult;
				}
				int TSResult = AddSignatureTimestamp(Signer);
				if (TSResult != 0)
					return TSResult;
				byte[] Encoded = null;
				int Size = 0;
				Message.SaveToBuffer(ref Encoded, ref Size);
				Encoded = new byte[Size];
				if (!Message.SaveToBuffer(ref Encoded, ref Size))
					return __Global.SB_MESSAGE_ERROR_INVALID_FORMAT;
				return PutOutput(SBUtils.__Global.CloneArray(Encoded, 0, Size), ref OutBuffer, OutStartIndex, ref OutSize);
			}
			catch (Exception E)
			{
				FErrorInfo = E.Message;
				return __Global.SB_MESSAGE_ERROR_INVALID_FORMAT;
			}
			finally
			{
				Message.Dispose();
			}
		}

		/// <summary>The caller's additional data that InitiateAsyncSign put in the state.</summary>
		public static byte[] ExtractAdditionalDataFromAsyncState(TElDCAsyncState State)
		{
			byte[] Nonce = null, Data = null;
			SBCMS.TElCMSSignature.DecodeAsyncData(SBDCDef.__Global.DefaultDCRequestFactory().ExtractAdditionalData(State), ref Nonce, ref Data);
			return Data;
		}

		public short SigningOptions
		{
			get { return FSigningOptions; }
			set { FSigningOptions = value; }
		}

		/// <summary>Bytes added to the size a too-small output buffer is told to grow to.</summary>
		public int ExtraSpace
		{
			get { return FExtraSpace; }
			set { FExtraSpace = value; }
		}

		public TElCustomTSPClient TSPClient
		{
			get { return FTSPClient; }
			set { FTSPClient = value; }
		}

		public bool IncludeChain
		{
			get { return FIncludeChain; }
			set { FIncludeChain = value; }
		}

		/// <summary>The input to sign is already the digest of the content.</summary>
		public bool InputIsHash
		{
			get { return FInputIsHash; }
			set { FInputIsHash = value; }
		}

		public TSBMessageSignatureType SignatureType
		{
			get { return FSignatureType; }
			set { FSignatureType = value; }
		}

		public DateTime SigningTime
		{
			get { return FSigningTime; }
			set { FSigningTime = value; }
		}
	}
}
