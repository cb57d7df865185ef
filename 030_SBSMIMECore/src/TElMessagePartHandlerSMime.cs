using System;
using System.ComponentModel;
using System.IO;
using SBUtils;
using SBMIME;
using SBMIMEStream;
using SBCMS;
using SBMessages;
using SBCustomCertStorage;
using SBX509;

namespace SBSMIMECore
{
	/// <summary>
	/// The S/MIME part handler (RFC 8551). Assembling, it writes its part signed (application/pkcs7-mime
	/// signed-data, or multipart/signed with a detached signature in clear format), encrypted
	/// (application/pkcs7-mime enveloped-data) or both, in the order EncoderSignBeforeCrypt gives.
	/// Signers are the certificates with private keys of EncoderSignCertStorage naming the From
	/// address, recipients those of EncoderCryptCertStorage naming a To, Cc or Bcc address, unless
	/// EncoderIgnoreCertAddress takes every certificate. The parser attaches it to S/MIME parts;
	/// the decoding itself is its descendants' (the CAdES handler's).
	/// </summary>
	[ToolboxItem(false)]
	public class TElMessagePartHandlerSMime : TElMessagePartHandler
	{
		new public class MetaClass : TElMessagePartHandler.MetaClass
		{
			internal static readonly MetaClass fInstance = new MetaClass();

			public MetaClass()
			{
			}

			public static MetaClass Instance
			{
				get { return fInstance; }
			}

			public override Type ActualType
			{
				get { return typeof(TElMessagePartHandlerSMime); }
			}

			/// <summary>
			/// application/pkcs7-mime (or x-pkcs7-mime), and multipart/signed whose protocol is a
			/// PKCS #7 signature.
			/// </summary>
			protected internal override bool IsSupportedThisContentType(string wsContentType, TElMessageHeaderField ContentTypeField, TElMessageHeader Header)
			{
				return IsPkcs7Mime(wsContentType) || (wsContentType == "multipart/signed" && ContentTypeField != null && IsPkcs7Signature(ContentTypeField.GetParam("protocol")));
			}

			public override string GetDescription()
			{
				return "SMIME";
			}

			public override object @new(object aParams)
			{
				return new TElMessagePartHandlerSMime(aParams);
			}
		}

		static TElMessagePartHandlerSMime()
		{
			SBMIME.__Global.RegisteredMessagePartHandlers.AddHandler(MetaClass.Instance);
		}

		/// <summary>
		/// The micalg names and the digest algorithms they stand for.
		/// </summary>
		static readonly string[] MicalgNames = { __Global.SMIME_STR_ALG_MD5, __Global.SMIME_STR_ALG_SHA1, __Global.SMIME_STR_ALG_SHA256, __Global.SMIME_STR_ALG_SHA384, __Global.SMIME_STR_ALG_SHA512 };
		static readonly int[] MicalgAlgorithms = { SBConstants.__Global.SB_ALGORITHM_DGST_MD5, SBConstants.__Global.SB_ALGORITHM_DGST_SHA1, SBConstants.__Global.SB_ALGORITHM_DGST_SHA256, SBConstants.__Global.SB_ALGORITHM_DGST_SHA384, SBConstants.__Global.SB_ALGORITHM_DGST_SHA512 };

		protected internal SBCryptoProv.TElCustomCryptoProviderManager FCryptoProviderManager;
		protected internal TElCustomCertStorage FEncoderSignCertStorage;
		protected internal TElCustomCertStorage FEncoderCryptCertStorage;
		protected internal bool FEncoderSigned;
		protected internal bool FEncoderCrypted;
		protected internal bool FEncoderSignOnlyClearFormat;
		protected internal bool FEncoderSignBeforeCrypt = true;
		protected internal bool FEncoderSignRootHeader;
		protected internal bool FEncoderIncludeIssuerCertificates;
		protected internal bool FEncoderIgnoreCertAddress;
		protected internal bool FEncoderAlignEncryptedKey;
		protected internal string FEncoderMicalg = __Global.SMIME_STR_ALG_SHA1;
		protected internal DateTime FEncoderSignTime;
		protected internal int FEncoderCryptAlgorithm = SBConstants.__Global.SB_ALGORITHM_CNT_3DES;
		protected internal int FEncoderCryptBitsInKey = 168;
		/// <summary>
		/// The index in EncoderSignCertStorage of the one signer that Sign finds first in the
		/// storage it is handed, or -1 when every certificate with a private key signs.
		/// </summary>
		protected internal int FSigningCertIndex = -1;

		protected internal TElCustomCertStorage fCertificatesStorage;
		protected internal bool fDecoderIncludeIssuerCertificates;
		protected internal bool fDecoderSigned;
		protected internal bool fDecoderCrypted;
		protected internal TElSMimeBoolState fDecoderSignIsCorrectly;
		protected internal TElMessagePart fDecoderDecodedPart;
		protected internal TAnsiStringMIMEStream fDecryptedStream;
		protected internal TElCustomCertStorage fDecoderSignCertStorage;
		protected internal TElCustomCertStorage fDecoderCryptCertStorage;
		/// <summary>
		/// The sme* flags of what went wrong.
		/// </summary>
		protected internal int fErrors;

		public TElMessagePartHandlerSMime(object aParams) : base(aParams)
		{
		}

		public override TElMessagePartHandler.MetaClass GetMetaClass()
		{
			return MetaClass.fInstance;
		}

		static bool IsPkcs7Mime(string ContentType)
		{
			return ContentType == "application/pkcs7-mime" || ContentType == "application/x-pkcs7-mime";
		}

		static bool IsPkcs7Signature(string ContentType)
		{
			ContentType = (ContentType ?? "").ToLowerInvariant();
			return ContentType == "application/pkcs7-signature" || ContentType == "application/x-pkcs7-signature";
		}

		#region Part kinds

		/// <summary>
		/// A multipart/signed part with a PKCS #7 detached signature.
		/// </summary>
		protected internal bool IsSignedOnlyClearFormat(TElMessagePart Part)
		{
			return MetaClass.fInstance.IsSupportedThisContentType(Part.Header.ContentType, Part.Header.GetField("Content-Type", 0), Part.Header) && !IsApplicationPkcsData(Part);
		}

		protected internal bool IsApplicationPkcsData(TElMessagePart Part)
		{
			return IsPkcs7Mime(Part.Header.ContentType);
		}

		protected internal bool IsApplicationPkcsDataSMimeTypeSigned(TElMessagePart Part)
		{
			return IsApplicationPkcsDataSMimeType(Part, "signed-data");
		}

		/// <summary>
		/// A PKCS #7 part whose smime-type parameter is SMimeType ("" : one without the parameter).
		/// </summary>
		protected internal bool IsApplicationPkcsDataSMimeType(TElMessagePart Part, string SMimeType)
		{
			return IsApplicationPkcsData(Part) && SBMIME.__Global.WideSameText(Part.Header.GetField("Content-Type", 0).GetParam("smime-type"), SMimeType);
		}

		/// <summary>
		/// The part has a body to decode: its data, or a range of its stream.
		/// </summary>
		protected internal bool IsBody()
		{
			return fElMessagePart != null && !fElMessagePart.IsMultipart() && (fElMessagePart.DataSize > 0 || (fElMessagePart.Stream != null && fElMessagePart.BodyLen > 0));
		}

		protected internal bool DecoderIsCrypted()
		{
			return fDecoderCrypted;
		}

		protected internal bool DecoderIsSignedOnly()
		{
			return fDecoderSigned && !fDecoderCrypted;
		}

		#endregion

		#region Assembling

		static bool HasAddress(TElX509Certificate Cert, string Address)
		{
			if (SBMIME.__Global.WideSameText(Cert.SubjectName.EMailAddress, Address))
				return true;
			SBX509Ext.TElAlternativeNameExtension Names = Cert.Extensions.SubjectAlternativeName;
			return Names != null && Names.Content != null && Names.Content.ContainsEmailAddress(Address);
		}

		/// <summary>
		/// The certificates of Source (with private keys for Secret) naming the addresses of the
		/// header's fields, copied into a new storage; the whole Source with EncoderIgnoreCertAddress.
		/// Index is the place in Source of the last one found. Null when an address has none.
		/// </summary>
		TElCustomCertStorage SelectCertificates(TElCustomCertStorage Source, bool Secret, string[] Fields, ref int Index)
		{
			Index = -1;
			if (FEncoderIgnoreCertAddress)
				return Source;
			TElCustomCertStorage Result = null;
			foreach (string Name in Fields)
				for (int f = 0; fElMessagePart.Header.GetField(Name, f) != null; f++)
					foreach (TElMailAddress Address in TElMailAddress.ParseList(fElMessagePart.Header.GetField(Name, f).Value))
					{
						int Found = -1;
						for (int i = 0; i < Source.Count && Found < 0; i++)
							if ((!Secret || Source.get_Certificates(i).PrivateKeyExists) && HasAddress(Source.get_Certificates(i), Address.Address))
								Found = i;
						if (Found < 0)
							return null;
						__Global.AddCertificate(ref Result, Source, Found);
						Index = Found;
					}
			return Result;
		}

		static bool IsContentField(TElMessageHeaderField Field)
		{
			return Field.Name.StartsWith("Content-", StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// The part as it is without this handler, with only its Content-* fields unless AllFields:
		/// the entity that is signed or encrypted.
		/// </summary>
		protected internal byte[] InnerEntity(string Charset, TElHeaderEncoding HeaderEncoding, string BodyEncoding, string AttachEncoding, bool AllFields, ref int Result)
		{
			TElMessagePart Part = fElMessagePart;
			TElMessageHeader Outer = Part.FHeader;
			TElMessageHeader Inner = new TElMessageHeader();
			foreach (TElMessageHeaderField F in Outer.FFields)
				if (AllFields || IsContentField(F))
					Inner.FFields.Add(F);
			TAnsiStringMIMEStream Buffer = new TAnsiStringMIMEStream();
			Part.FHandler = null;
			Part.FHeader = Inner;
			try
			{
				Result = Part.Assemble(Buffer, Charset, HeaderEncoding, BodyEncoding, AttachEncoding);
			}
			finally
			{
				Part.FHeader = Outer;
				Part.FHandler = this;
			}
			byte[] Data = SBUtils.__Global.CloneArray(Buffer.Memory, 0, (int)Buffer.Size);
			Buffer.Dispose();
			return Data;
		}

		/// <summary>
		/// The digest algorithm of EncoderMicalg.
		/// </summary>
		protected internal int MicalgAlgorithm()
		{
			int i = Array.IndexOf(MicalgNames, (FEncoderMicalg ?? "").ToLowerInvariant());
			if (i < 0)
				throw new ElSMimeException(__Global.SB_SMIME_ERROR_UNKNOWN_DIGEST_ALGORITHM, __Global.SUnknownDigestAlgorithm, FEncoderMicalg);
			return MicalgAlgorithms[i];
		}

		static string Base64Lines(byte[] Data)
		{
			return Convert.ToBase64String(Data, Base64FormattingOptions.InsertLineBreaks) + "\r\n";
		}

		/// <summary>
		/// Entity signed by Signers: a multipart/signed entity with the detached signature in clear
		/// format, else a signed-data entity holding it.
		/// </summary>
		protected internal byte[] SignEntity(byte[] Entity, TElCustomCertStorage Signers, string Charset)
		{
			int Algorithm = MicalgAlgorithm();
			MemoryStream Signed = new MemoryStream();
			Sign(new MemoryStream(Entity), Signed, Signers, Algorithm, !FEncoderSignOnlyClearFormat, FEncoderSignOnlyClearFormat);
			return SignedEntity(Entity, Signed.ToArray(), Charset);
		}

		/// <summary>
		/// The MIME entity of a signature made over Entity by Sign.
		/// </summary>
		protected internal byte[] SignedEntity(byte[] Entity, byte[] Signature, string Charset)
		{
			if (!FEncoderSignOnlyClearFormat)
				return SBUtils.__Global.BytesOfString(string.Format(__Global.CSignedHeader, Charset) + "\r\n" + Base64Lines(Signature));
			string Boundary = "=_SMIME_" + Guid.NewGuid().ToString("N");
			return SBUtils.__Global.SBConcatArrays(SBUtils.__Global.BytesOfString(string.Format(__Global.CMultipartSignedHeader, Charset, FEncoderMicalg.ToLowerInvariant(), Boundary) + "\r\n" +
				__Global.SDefaultMIMEPrefix + "\r\n\r\n--" + Boundary + "\r\n"), Entity, SBUtils.__Global.BytesOfString("\r\n--" + Boundary + "\r\n" +
				__Global.CSignatureHeader + "\r\n" + Base64Lines(Signature) + "\r\n--" + Boundary + "--\r\n"));
		}

		/// <summary>
		/// Entity encrypted for Recipients, as an enveloped-data entity.
		/// </summary>
		protected internal byte[] EncryptEntity(byte[] Entity, TElCustomCertStorage Recipients, string Charset)
		{
			TElMessageEncryptor Encryptor = new TElMessageEncryptor();
			try
			{
				Encryptor.CryptoProviderManager = FCryptoProviderManager;
				Encryptor.CertStorage = Recipients;
				Encryptor.Algorithm = FEncoderCryptAlgorithm;
				Encryptor.BitsInKey = FEncoderCryptBitsInKey;
				byte[] Output = null;
				int Size = 0;
				int Result = Encryptor.Encrypt(Entity, ref Output, ref Size);
				if (Result == SBMessages.__Global.SB_MESSAGE_ERROR_BUFFER_TOO_SMALL)
				{
					Output = new byte[Size];
					Result = Encryptor.Encrypt(Entity, ref Output, ref Size);
				}
				if (Result != 0)
					throw new ElSMimeException(__Global.SB_SMIME_ERROR_ENCRYPTION_FAILED, Result, __Global.SEncryptionFailed);
				return SBUtils.__Global.BytesOfString(string.Format(__Global.CEnvelopedHeader, Charset) + "\r\n" + Base64Lines(SBUtils.__Global.CloneArray(Output, 0, Size)));
			}
			finally
			{
				Encryptor.Dispose();
			}
		}

		/// <summary>
		/// Signs Source into Dest as CMS signed data (the content left out with ClearFormat): each
		/// certificate of CertStorage with a private key signs, or, with a signer chosen
		/// (SigningCertIndex), the first one. Each signature carries the signing time and the S/MIME
		/// capabilities; with EncoderIncludeIssuerCertificates the storage's other certificates go
		/// with it.
		/// </summary>
		protected internal virtual void Sign(Stream Source, Stream Dest, TElCustomCertStorage CertStorage, int DigestAlgorithm, bool Embedded, bool ClearFormat)
		{
			if (CertStorage == null)
				throw new ElSMimeException(__Global.SB_SMIME_ERROR_NO_SIGNING_CERTIFICATE_STORAGE, __Global.SNoSigningCertificateStorage);
			TElSignedCMSMessage Message = new TElSignedCMSMessage();
			try
			{
				Message.Detached = ClearFormat;
				Message.CreateNew(Source, 0L, SBStreams.__Global.StreamSize(Source));
				SignMessage(Message, CertStorage, DigestAlgorithm);
				Message.Save(Dest);
			}
			finally
			{
				Message.Dispose();
			}
		}

		/// <summary>
		/// The signatures of Sign, added to Message.
		/// </summary>
		protected internal void SignMessage(TElSignedCMSMessage Message, TElCustomCertStorage CertStorage, int DigestAlgorithm)
		{
			for (int i = 0; i < CertStorage.Count; i++)
			{
				TElX509Certificate Cert = CertStorage.get_Certificates(i);
				if (!(FSigningCertIndex >= 0 ? i == 0 : Cert.PrivateKeyExists))
					continue;
				NewSignature(Message, DigestAlgorithm).Sign(Cert, FEncoderIncludeIssuerCertificates ? CertStorage : null);
			}
			if (Message.SignatureCount == 0)
				throw new ElSMimeException(__Global.SB_SMIME_ERROR_NO_SIGNING_CERTIFICATE, __Global.SNoSigningCertificate);
		}

		/// <summary>
		/// A signature added to Message, to be signed: its digest, signing time and S/MIME
		/// capabilities set.
		/// </summary>
		protected internal TElCMSSignature NewSignature(TElSignedCMSMessage Message, int DigestAlgorithm)
		{
			TElCMSSignature Signature = Message.get_Signatures(Message.AddSignature());
			Signature.DigestAlgorithm = DigestAlgorithm;
			int Index = Signature.CustomSignedAttributes.Count;
			Signature.CustomSignedAttributes.Count = Index + 1;
			Signature.CustomSignedAttributes.set_Attributes(Index, (byte[])SBConstants.__Global.SB_OID_SMIME_CAPABILITIES);
			Signature.CustomSignedAttributes.get_Values(Index).Add(Capabilities());
			Signature.SigningTime = SBUtils.__Global.IsEmptyDateTime(FEncoderSignTime) ? DateTime.UtcNow : FEncoderSignTime;
			return Signature;
		}

		/// <summary>
		/// The S/MIME capabilities (RFC 8551, 2.5.2): the content ciphers this side reads, strongest
		/// first.
		/// </summary>
		static byte[] Capabilities()
		{
			byte[][] OIDs = { (byte[])SBConstants.__Global.SB_OID_AES256_CBC, (byte[])SBConstants.__Global.SB_OID_AES192_CBC, (byte[])SBConstants.__Global.SB_OID_AES128_CBC, (byte[])SBConstants.__Global.SB_OID_DES_EDE3_CBC };
			byte[][] Items = new byte[OIDs.Length][];
			for (int i = 0; i < OIDs.Length; i++)
				Items[i] = SBASN1.__Global.WriteSequence(new byte[][] { SBASN1.__Global.WriteOID(OIDs[i]) });
			return SBASN1.__Global.WriteSequence(Items);
		}

		protected internal override int OnAssemble(TAnsiStringMIMEStream Destination, string Charset, TElHeaderEncoding HeaderEncoding, string BodyEncoding, string AttachEncoding, TElOnAssembleState State, int Item, string sBoundary, ref bool bIsHandled, ref bool bStopAssemble)
		{
			if (State != TElOnAssembleState.asStarted || !(FEncoderSigned || FEncoderCrypted))
				return 0;
			TElCustomCertStorage Signers = null, Recipients = null;
			int Unused = -1;
			if (FEncoderSigned)
			{
				if (FEncoderSignCertStorage == null)
					throw new ElSMimeException(__Global.SB_SMIME_ERROR_NO_SIGNING_CERTIFICATE_STORAGE, __Global.SNoSigningCertificateStorage);
				Signers = SelectCertificates(FEncoderSignCertStorage, true, new string[] { "From" }, ref FSigningCertIndex);
				if (Signers == null || Signers.Count == 0)
					throw new ElSMimeException(__Global.SB_SMIME_ERROR_NO_SIGNING_CERTIFICATE, __Global.SNoSigningCertificate);
			}
			if (FEncoderCrypted)
			{
				if (FEncoderCryptCertStorage == null)
					throw new ElSMimeException(__Global.SB_SMIME_ERROR_NO_ENCRYPTION_CERTIFICATE_STORAGE, __Global.SNoEncryptionCertificateStorage);
				Recipients = SelectCertificates(FEncoderCryptCertStorage, false, new string[] { "To", "Cc", "Bcc" }, ref Unused);
				if (Recipients == null || Recipients.Count == 0)
					throw new ElSMimeException(__Global.SB_SMIME_ERROR_NO_ENCRYPTION_CERTIFICATE, __Global.SNoEncryptionCertificate);
			}
			int Result = 0;
			byte[] Entity = InnerEntity(Charset, HeaderEncoding, BodyEncoding, AttachEncoding, FEncoderSigned && FEncoderSignRootHeader, ref Result);
			if (Result != 0)
				throw new ElSMimeException(__Global.SB_SMIME_ERROR_HEADER_ASSEMBLING_FAILED, Result, __Global.SFailedToAssembleOriginalPartHeader);
			if (FEncoderSigned && (!FEncoderCrypted || FEncoderSignBeforeCrypt))
				Entity = SignEntity(Entity, Signers, Charset);
			if (FEncoderCrypted)
				Entity = EncryptEntity(Entity, Recipients, Charset);
			if (FEncoderSigned && FEncoderCrypted && !FEncoderSignBeforeCrypt)
				Entity = SignEntity(Entity, Signers, Charset);
			foreach (TElMessageHeaderField F in fElMessagePart.Header.FFields)
				if (!IsContentField(F))
					TElMessagePart.Write(Destination, TElMessageHeader.FieldLine(F));
			TElMessagePart.Write(Destination, Entity);
			bIsHandled = true;
			return 0;
		}

		#endregion

		public override void Destroy()
		{
			if (fDecoderDecodedPart != null)
				fDecoderDecodedPart.Dispose();
			fDecoderDecodedPart = null;
			if (fDecryptedStream != null)
				fDecryptedStream.Dispose();
			fDecryptedStream = null;
			base.Destroy();
		}

		public SBCryptoProv.TElCustomCryptoProviderManager CryptoProviderManager { get { return FCryptoProviderManager; } set { FCryptoProviderManager = value; } }
		public TElCustomCertStorage EncoderSignCertStorage { get { return FEncoderSignCertStorage; } set { FEncoderSignCertStorage = value; } }
		public TElCustomCertStorage EncoderCryptCertStorage { get { return FEncoderCryptCertStorage; } set { FEncoderCryptCertStorage = value; } }
		public bool EncoderSigned { get { return FEncoderSigned; } set { FEncoderSigned = value; } }
		public bool EncoderCrypted { get { return FEncoderCrypted; } set { FEncoderCrypted = value; } }
		public bool EncoderSignOnlyClearFormat { get { return FEncoderSignOnlyClearFormat; } set { FEncoderSignOnlyClearFormat = value; } }
		public bool EncoderSignBeforeCrypt { get { return FEncoderSignBeforeCrypt; } set { FEncoderSignBeforeCrypt = value; } }
		public bool EncoderSignRootHeader { get { return FEncoderSignRootHeader; } set { FEncoderSignRootHeader = value; } }
		public bool EncoderIncludeIssuerCertificates { get { return FEncoderIncludeIssuerCertificates; } set { FEncoderIncludeIssuerCertificates = value; } }
		public bool EncoderIgnoreCertAddress { get { return FEncoderIgnoreCertAddress; } set { FEncoderIgnoreCertAddress = value; } }
		public bool EncoderAlignEncryptedKey { get { return FEncoderAlignEncryptedKey; } set { FEncoderAlignEncryptedKey = value; } }
		public string EncoderMicalg { get { return FEncoderMicalg; } set { FEncoderMicalg = value; } }
		public DateTime EncoderSignTime { get { return FEncoderSignTime; } set { FEncoderSignTime = value; } }
		public int EncoderCryptAlgorithm { get { return FEncoderCryptAlgorithm; } set { FEncoderCryptAlgorithm = value; } }
		public int EncoderCryptBitsInKey { get { return FEncoderCryptBitsInKey; } set { FEncoderCryptBitsInKey = value; } }
		/// <summary>
		/// The certificates that decrypt parts when parsing.
		/// </summary>
		public TElCustomCertStorage CertificatesStorage { get { return fCertificatesStorage; } set { fCertificatesStorage = value; } }
		public bool DecoderIncludeIssuerCertificates { get { return fDecoderIncludeIssuerCertificates; } set { fDecoderIncludeIssuerCertificates = value; } }
		public bool DecoderSigned { get { return fDecoderSigned; } }
		public bool DecoderCrypted { get { return fDecoderCrypted; } }
		public TElSMimeBoolState DecoderSignIsCorrectly { get { return fDecoderSignIsCorrectly; } }
		/// <summary>
		/// The part a nested handler decoded, taken over by the handler above it.
		/// </summary>
		public TElMessagePart DecoderDecodedPart { get { return fDecoderDecodedPart; } set { fDecoderDecodedPart = value; } }
	}
}
