using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using SBUtils;
using SBConstants;
using SBX509;
using SBPKCS7;
using SBPKCS7Utils;
using SBCustomCertStorage;
using SBPublicKeyCrypto;

namespace SBMessages
{
	/// <summary>
	/// Checks a PKCS#7 SignedData message: finds the signer's certificate among the message's
	/// certificates or in CertStorage, checks the message-digest attribute against the content and
	/// the signature with the certificate's key, and returns the content.
	/// </summary>
	[ToolboxItem(true)]
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public partial class TElMessageVerifier : TElMessageProcessor
	{
		protected TElCustomCertStorage FCertStorage;
		protected TElMemoryCertStorage FCertificates;
		protected TElPKCS7Attributes FAttributes;
		protected int FHashAlgorithm;
		protected TElX509Certificate FSigningCertificate;

		public TElMessageVerifier(Component AOwner) : base(AOwner)
		{
			FCertificates = new TElMemoryCertStorage();
			FAttributes = new TElPKCS7Attributes();
		}

		public TElMessageVerifier() : this(null)
		{
		}

		protected override void Dispose(bool Disposing)
		{
			if (Disposing && !FDisposed)
			{
				FCertificates.Dispose();
				FAttributes.Dispose();
			}
			base.Dispose(Disposing);
		}

		protected TElX509Certificate FindCertificate(TElCustomCertStorage Storage, TElPKCS7Issuer Issuer)
		{
			if (Storage == null)
				return null;
			for (int i = 0; i < Storage.Count; i++)
			{
				TElX509Certificate Cert = Storage[i];
				if (__Global.CompareRDN(Cert.IssuerRDN, Issuer.Issuer) && SBUtils.__Global.CompareContent(Cert.SerialNumber, Issuer.SerialNumber))
					return Cert;
			}
			return null;
		}

		/// <summary>
		/// Checks the first signer of Message over Content; 0 when valid.
		/// </summary>
		protected internal int VerifyMessage(TElPKCS7Message Message, byte[] Content)
		{
			FCertificates.Clear();
			FAttributes.Count = 0;
			FSigningCertificate = null;
			if (Message.ContentType != TSBPKCS7ContentType.ctSignedData)
				return __Global.SB_MESSAGE_ERROR_NO_SIGNED_DATA;
			TElPKCS7SignedData Data = Message.SignedData;
			Data.Certificates.ExportToChecked(FCertificates);
			if (Data.SignerCount == 0)
				return __Global.SB_MESSAGE_ERROR_NO_SIGNED_DATA;
			TElPKCS7Signer Signer = Data[0];
			FHashAlgorithm = SBConstants.__Global.GetHashAlgorithmByOID(Signer.DigestAlgorithm);
			CollectSignerInfo(Data);
			Signer.AuthenticatedAttributes.Copy(FAttributes);
			TElX509Certificate Cert = FindCertificate(FCertificates, Signer.Issuer);
			if (Cert == null)
				Cert = FindCertificate(FCertStorage, Signer.Issuer);
			if (Cert == null)
				return __Global.SB_MESSAGE_ERROR_NO_CERTIFICATE;
			FSigningCertificate = Cert;
			byte[] Digest = FInputIsDigest ? SBUtils.__Global.CloneArray(Content) : TElMessageSigner.HashOf(FHashAlgorithm, Content);
			if (Signer.AuthenticatedAttributes.Count > 0)
			{
				int Index = Signer.AuthenticatedAttributes.FindAttribute((byte[])SBConstants.__Global.SB_OID_MESSAGE_DIGEST);
				if ((Index < 0) || (Signer.AuthenticatedAttributes.get_Values(Index).Count == 0))
					return __Global.SB_MESSAGE_ERROR_INVALID_MESSAGE_DIGEST;
				byte Tag;
				byte[] Stored = __Global.UnformatAttributeValue(Signer.AuthenticatedAttributes.get_Values(Index)[0] as byte[], out Tag);
				if (!SBUtils.__Global.CompareContent(Stored, Digest))
					return __Global.SB_MESSAGE_ERROR_INVALID_MESSAGE_DIGEST;
				Digest = TElMessageSigner.HashOf(FHashAlgorithm, Signer.AuthenticatedAttributesPlain);
			}
			TElPublicKeyCrypto Crypto;
			if (Cert.KeyMaterial is TElRSAKeyMaterial)
				Crypto = new TElRSAPublicKeyCrypto(FCryptoProvider);
			else if (Cert.KeyMaterial is TElDSAKeyMaterial)
				Crypto = new TElDSAPublicKeyCrypto(FCryptoProvider);
			else
				return __Global.SB_MESSAGE_ERROR_UNSUPPORTED_ALGORITHM;
			try
			{
				Crypto.KeyMaterial = Cert.KeyMaterial;
				Crypto.HashAlgorithm = FHashAlgorithm;
				Crypto.InputIsHash = true;
				byte[] Signature = Signer.EncryptedDigest;
				if (Crypto.VerifyDetached(Digest, 0, Digest.Length, Signature, 0, (Signature != null) ? Signature.Length : 0) != TSBPublicKeyVerificationResult.pkvrSuccess)
					return __Global.SB_MESSAGE_ERROR_INVALID_SIGNATURE;
			}
			finally
			{
				Crypto.Dispose();
			}
			return 0;
		}

		/// <summary>
		/// Verifies the SignedData message in InBuffer and writes its content to OutBuffer;
		/// returns 0, SB_MESSAGE_ERROR_BUFFER_TOO_SMALL with the size needed in OutSize, or
		/// another SB_MESSAGE_ERROR_ code.
		/// </summary>
		public virtual int Verify(byte[] InBuffer, ref byte[] OutBuffer, ref int OutSize)
		{
			SBUtils.__Global.CheckLicenseKey();
			return VerifyChecked(InBuffer, ref OutBuffer, ref OutSize);
		}

		/// <summary>What Verify does once the licence is checked (the PKCS#7 load's check).</summary>
		internal int VerifyChecked(byte[] InBuffer, ref byte[] OutBuffer, ref int OutSize)
		{
			FErrorInfo = "";
			TElPKCS7Message Message = new TElPKCS7Message();
			try
			{
				if (Message.LoadFromBufferChecked(InBuffer) != 0)
					return __Global.SB_MESSAGE_ERROR_INVALID_FORMAT;
				byte[] Content = (Message.ContentType == TSBPKCS7ContentType.ctSignedData) ? Message.SignedData.Content : null;
				int Result = VerifyMessage(Message, Content ?? SBUtils.__Global.EmptyArray());
				if (Result != 0)
					return Result;
				int Size = (Content != null) ? Content.Length : 0;
				if ((OutBuffer == null) || (OutBuffer.Length < Size) || (OutSize < Size))
				{
					OutSize = Size;
					return __Global.SB_MESSAGE_ERROR_BUFFER_TOO_SMALL;
				}
				if (Size > 0)
					Array.Copy(Content, 0, OutBuffer, 0, Size);
				OutSize = Size;
				return 0;
			}
			finally
			{
				Message.Dispose();
			}
		}

		/// <summary>
		/// Verifies the detached SignedData message in Signature over the content in Buffer;
		/// returns 0 or an SB_MESSAGE_ERROR_ code.
		/// </summary>
		public virtual int VerifyDetached(byte[] Buffer, byte[] Signature)
		{
			SBUtils.__Global.CheckLicenseKey();
			return VerifyDetachedChecked(Buffer, Signature);
		}

		/// <summary>What VerifyDetached does once the licence is checked (the PKCS#7 load's check).</summary>
		internal int VerifyDetachedChecked(byte[] Buffer, byte[] Signature)
		{
			FErrorInfo = "";
			TElPKCS7Message Message = new TElPKCS7Message();
			try
			{
				if (Message.LoadFromBufferChecked(Signature) != 0)
					return __Global.SB_MESSAGE_ERROR_INVALID_FORMAT;
				return VerifyMessage(Message, Buffer ?? SBUtils.__Global.EmptyArray());
			}
			finally
			{
				Message.Dispose();
			}
		}

		/// <summary>
		/// Whether Signature is a SignedData message that carries no content of its own.
		/// </summary>
		public static bool IsSignatureDetached(byte[] Signature)
		{
			TElPKCS7Message Message = new TElPKCS7Message();
			try
			{
				return (Message.LoadFromBuffer(Signature) == 0) && (Message.ContentType == TSBPKCS7ContentType.ctSignedData) &&
					((Message.SignedData.Content == null) || (Message.SignedData.Content.Length == 0));
			}
			finally
			{
				Message.Dispose();
			}
		}

		/// <summary>
		/// The certificates the last verified message carried.
		/// </summary>
		public TElCustomCertStorage Certificates
		{
			get { return FCertificates; }
		}

		public TElCustomCertStorage CertStorage
		{
			get { return FCertStorage; }
			set { FCertStorage = value; }
		}

		public TElPKCS7Attributes Attributes
		{
			get { return FAttributes; }
		}

		public int HashAlgorithm
		{
			get { return FHashAlgorithm; }
		}

		public TElX509Certificate SigningCertificate
		{
			get { return FSigningCertificate; }
		}

		/// <summary>
		/// Class-reference records of the verifier (two generations of them).
		/// </summary>
		[ComVisible(false)]
		[CLSCompliant(false)]
		public class MetaTElMessageVerifier : SecureBlackbox.System.TClassReference
		{
			internal static new MetaTElMessageVerifier Instance;

			public MetaTElMessageVerifier()
			{
				FInstanceTypeHandle = typeof(TElMessageVerifier).TypeHandle;
			}

			static MetaTElMessageVerifier()
			{
				Instance = new TElMessageVerifier.MetaTElMessageVerifier();
			}

			public virtual object CreateInstance(Component AOwner)
			{
				return new TElMessageVerifier(AOwner);
			}

			public override object CreateInstance()
			{
				return new TElMessageVerifier();
			}
		}

		[ComVisible(false)]
		[CLSCompliant(false)]
		public class TElMessageVerifierClass : SecureBlackbox.System.TClassReference
		{
			internal static new TElMessageVerifierClass Instance;

			public TElMessageVerifierClass()
			{
				FInstanceTypeHandle = typeof(TElMessageVerifier).TypeHandle;
			}

			static TElMessageVerifierClass()
			{
				Instance = new TElMessageVerifier.TElMessageVerifierClass();
			}

			public virtual object CreateInstance(Component AOwner)
			{
				return new TElMessageVerifier(AOwner);
			}

			public override object CreateInstance()
			{
				return new TElMessageVerifier();
			}
		}
	}
}
