using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using SBUtils;
using SBConstants;
using SBX509;
using SBPKCS7;
using SBPKCS7Utils;
using SBCustomCertStorage;
using SBHashFunction;
using SBPublicKeyCrypto;

namespace SBMessages
{
	/// <summary>
	/// Signs data as a PKCS#7 SignedData message with the first certificate of CertStorage that
	/// has a private key. With authenticated attributes, the content-type and message-digest
	/// attributes are added when missing and the signature covers the attributes.
	/// </summary>
	[ToolboxItem(true)]
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public partial class TElMessageSigner : TElMessageProcessor
	{
		protected TElCustomCertStorage FCertStorage;
		protected int FHashAlgorithm;
		protected bool FIncludeCertificates;
		protected bool FUseUndefSize;
		protected byte[] FContentType;
		protected TElPKCS7Attributes FAuthenticatedAttributes;
		protected TElPKCS7Attributes FUnauthenticatedAttributes;

		public TElMessageSigner(Component AOwner) : base(AOwner)
		{
			FHashAlgorithm = SBConstants.__Global.SB_ALGORITHM_DGST_SHA1;
			FIncludeCertificates = true;
			FUseUndefSize = true;
			FContentType = (byte[])SBPKCS7.__Global.SB_OID_PKCS7_DATA;
			FAuthenticatedAttributes = new TElPKCS7Attributes();
			FUnauthenticatedAttributes = new TElPKCS7Attributes();
		}

		public TElMessageSigner() : this(null)
		{
		}

		protected override void Dispose(bool Disposing)
		{
			if (Disposing && !FDisposed)
			{
				FAuthenticatedAttributes.Dispose();
				FUnauthenticatedAttributes.Dispose();
			}
			base.Dispose(Disposing);
		}

		protected TElX509Certificate FindSigningCertificate()
		{
			if (FCertStorage == null)
				return null;
			for (int i = 0; i < FCertStorage.Count; i++)
				if (FCertStorage[i].PrivateKeyExists)
					return FCertStorage[i];
			return null;
		}

		protected internal static byte[] HashOf(int Algorithm, byte[] Data)
		{
			TElHashFunction HashFunction = new TElHashFunction(Algorithm);
			try
			{
				HashFunction.Update(Data, 0, (Data != null) ? Data.Length : 0);
				return HashFunction.Finish();
			}
			finally
			{
				HashFunction.Dispose();
			}
		}

		/// <summary>
		/// Signs Digest (the hash of the content or of the attributes) with the certificate's key
		/// and sets the signature algorithm of Signer.
		/// </summary>
		protected virtual byte[] SignDigest(TElX509Certificate Certificate, byte[] Digest, TElPKCS7Signer Signer)
		{
			TElPublicKeyCrypto Crypto;
			if (Certificate.KeyMaterial is TElRSAKeyMaterial)
			{
				Crypto = new TElRSAPublicKeyCrypto(FCryptoProvider);
				Signer.DigestEncryptionAlgorithm = (byte[])SBConstants.__Global.SB_OID_RSAENCRYPTION;
				Signer.DigestEncryptionAlgorithmParams = new byte[] { 0x05, 0x00 };
			}
			else if (Certificate.KeyMaterial is TElDSAKeyMaterial)
			{
				Crypto = new TElDSAPublicKeyCrypto(FCryptoProvider);
				Signer.DigestEncryptionAlgorithm = (byte[])SBConstants.__Global.SB_OID_DSA_SHA1;
				Signer.DigestEncryptionAlgorithmParams = SBUtils.__Global.EmptyArray();
			}
			else
				return null;
			try
			{
				Crypto.KeyMaterial = Certificate.KeyMaterial;
				Crypto.HashAlgorithm = FHashAlgorithm;
				Crypto.InputIsHash = true;
				byte[] Signature = null;
				int Size = 0;
				Crypto.SignDetached(Digest, 0, Digest.Length, ref Signature, 0, ref Size);
				Signature = new byte[Size];
				Crypto.SignDetached(Digest, 0, Digest.Length, ref Signature, 0, ref Size);
				return SBUtils.__Global.CloneArray(Signature, 0, Size);
			}
			finally
			{
				Crypto.Dispose();
			}
		}

		/// <summary>
		/// Writes the SignedData message of InBuffer (without the content when Detached) to
		/// OutBuffer; returns 0, or SB_MESSAGE_ERROR_BUFFER_TOO_SMALL with the size needed in
		/// OutSize, or another SB_MESSAGE_ERROR_ code.
		/// </summary>
		public virtual int Sign(byte[] InBuffer, ref byte[] OutBuffer, ref int OutSize, bool Detached = false)
		{
			FErrorInfo = "";
			TElX509Certificate Certificate = FindSigningCertificate();
			if (Certificate == null)
				return __Global.SB_MESSAGE_ERROR_NO_CERTIFICATE;
			byte[] Encoded = null;
			int Result = SignMessage(Certificate, InBuffer, Detached, ref Encoded);
			if (Result != 0)
				return Result;
			return PutOutput(Encoded, ref OutBuffer, 0, ref OutSize);
		}

		/// <summary>
		/// Copies Encoded to OutBuffer from StartIndex; when it does not fit, returns
		/// SB_MESSAGE_ERROR_BUFFER_TOO_SMALL with the size needed (and ExtraSpace) in OutSize.
		/// </summary>
		protected int PutOutput(byte[] Encoded, ref byte[] OutBuffer, int StartIndex, ref int OutSize)
		{
			int Size = Encoded.Length;
			if ((OutBuffer == null) || (OutBuffer.Length - StartIndex < Size) || (OutSize < Size))
			{
				OutSize = Size + FExtraSpace;
				return __Global.SB_MESSAGE_ERROR_BUFFER_TOO_SMALL;
			}
			Array.Copy(Encoded, 0, OutBuffer, StartIndex, Size);
			OutSize = Size;
			return 0;
		}

		/// <summary>
		/// Builds the SignedData message of InBuffer (without the content when Detached). Without
		/// a certificate (a signature made elsewhere later) the signer stays without issuer and
		/// signature value, and the digest to sign is kept in FPendingDigest.
		/// </summary>
		protected int SignMessage(TElX509Certificate Certificate, byte[] InBuffer, bool Detached, ref byte[] Encoded)
		{
			byte[] HashOID = SBConstants.__Global.GetOIDByHashAlgorithm(FHashAlgorithm);
			if ((HashOID == null) || (HashOID.Length == 0))
				return __Global.SB_MESSAGE_ERROR_UNSUPPORTED_ALGORITHM;
			byte[] Content = InBuffer ?? SBUtils.__Global.EmptyArray();
			TElPKCS7Message Message = new TElPKCS7Message();
			try
			{
				Message.ContentType = TSBPKCS7ContentType.ctSignedData;
				Message.UseUndefSize = FUseUndefSize;
				TElPKCS7SignedData Data = Message.SignedData;
				Data.Version = 1;
				Data.ContentType = FContentType;
				if (!Detached)
					Data.Content = Content;
				if ((FIncludeCertificates || FIncludeChain) && (FCertStorage != null))
					for (int i = 0; i < FCertStorage.Count; i++)
						if (FAddChecked)
							Data.Certificates.AddChecked(FCertStorage[i], false);
						else
							Data.Certificates.Add(FCertStorage[i], false);
				TElPKCS7Signer Signer = Data[Data.AddSigner()];
				Signer.Version = 1;
				if (Certificate != null)
				{
					Signer.Issuer.Issuer.Assign(Certificate.IssuerRDN);
					Signer.Issuer.SerialNumber = Certificate.SerialNumber;
				}
				Signer.DigestAlgorithm = HashOID;
				Signer.DigestAlgorithmParams = new byte[] { 0x05, 0x00 };
				byte[] Digest = FInputIsHash ? SBUtils.__Global.CloneArray(Content) : HashOf(FHashAlgorithm, Content);
				if ((FAuthenticatedAttributes.Count > 0) || ((FSigningOptions & 1) == 1) || ((FSigningOptions & 16) == 16))
				{
					FAuthenticatedAttributes.Copy(Signer.AuthenticatedAttributes);
					TElPKCS7Attributes Attrs = Signer.AuthenticatedAttributes;
					if (Attrs.FindAttribute((byte[])SBConstants.__Global.SB_OID_CONTENT_TYPE) < 0)
					{
						Attrs.Count = Attrs.Count + 1;
						Attrs[Attrs.Count - 1] = (byte[])SBConstants.__Global.SB_OID_CONTENT_TYPE;
						Attrs.get_Values(Attrs.Count - 1).Add(SBASN1.__Global.WriteOID(FContentType));
					}
					if (((FSigningOptions & 16) == 16) && (Attrs.FindAttribute((byte[])SBConstants.__Global.SB_OID_SIGNING_TIME) < 0))
						AddSigningTime(Attrs);
					if (Attrs.FindAttribute((byte[])SBConstants.__Global.SB_OID_MESSAGE_DIGEST) < 0)
					{
						Attrs.Count = Attrs.Count + 1;
						Attrs[Attrs.Count - 1] = (byte[])SBConstants.__Global.SB_OID_MESSAGE_DIGEST;
						Attrs.get_Values(Attrs.Count - 1).Add(SBASN1.__Global.WriteOctetString(Digest));
					}
					Signer.RecalculateAuthenticatedAttributes();
					Digest = HashOf(FHashAlgorithm, Signer.AuthenticatedAttributesPlain);
				}
				FUnauthenticatedAttributes.Copy(Signer.UnauthenticatedAttributes);
				byte[] Signature;
				if (Certificate == null)
				{
					FPendingDigest = Digest;
					Signer.DigestEncryptionAlgorithm = (byte[])SBConstants.__Global.SB_OID_RSAENCRYPTION;
					Signer.DigestEncryptionAlgorithmParams = new byte[] { 0x05, 0x00 };
					Signature = SBUtils.__Global.EmptyArray();
				}
				else
					Signature = SignDigest(Certificate, Digest, Signer);
				if (Signature == null)
					return __Global.SB_MESSAGE_ERROR_UNSUPPORTED_ALGORITHM;
				Signer.EncryptedDigest = Signature;
				if (Certificate != null)
				{
					int TSResult = AddSignatureTimestamp(Signer);
					if (TSResult != 0)
						return TSResult;
				}
				Encoded = null;
				int Size = 0;
				Message.SaveToBuffer(ref Encoded, ref Size);
				Encoded = new byte[Size];
				if (!Message.SaveToBuffer(ref Encoded, ref Size))
					return __Global.SB_MESSAGE_ERROR_INVALID_FORMAT;
				Encoded = SBUtils.__Global.CloneArray(Encoded, 0, Size);
				return 0;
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

		public TElCustomCertStorage CertStorage
		{
			get { return FCertStorage; }
			set { FCertStorage = value; }
		}

		public int HashAlgorithm
		{
			get { return FHashAlgorithm; }
			set { FHashAlgorithm = value; }
		}

		public bool IncludeCertificates
		{
			get { return FIncludeCertificates; }
			set { FIncludeCertificates = value; }
		}

		public bool UseUndefSize
		{
			get { return FUseUndefSize; }
			set { FUseUndefSize = value; }
		}

		public byte[] ContentType
		{
			get { return FContentType; }
			set { FContentType = SBUtils.__Global.CloneArray(value); }
		}

		public TElPKCS7Attributes AuthenticatedAttributes
		{
			get { return FAuthenticatedAttributes; }
		}

		public TElPKCS7Attributes UnauthenticatedAttributes
		{
			get { return FUnauthenticatedAttributes; }
		}

		/// <summary>
		/// Class-reference records of the signer (two generations of them).
		/// </summary>
		[ComVisible(false)]
		[CLSCompliant(false)]
		public class MetaTElMessageSigner : SecureBlackbox.System.TClassReference
		{
			internal static new MetaTElMessageSigner Instance;

			public MetaTElMessageSigner()
			{
				FInstanceTypeHandle = typeof(TElMessageSigner).TypeHandle;
			}

			static MetaTElMessageSigner()
			{
				Instance = new TElMessageSigner.MetaTElMessageSigner();
			}

			public virtual object CreateInstance(Component AOwner)
			{
				return new TElMessageSigner(AOwner);
			}

			public override object CreateInstance()
			{
				return new TElMessageSigner();
			}
		}

		[ComVisible(false)]
		[CLSCompliant(false)]
		public class TElMessageSignerClass : SecureBlackbox.System.TClassReference
		{
			internal static new TElMessageSignerClass Instance;

			public TElMessageSignerClass()
			{
				FInstanceTypeHandle = typeof(TElMessageSigner).TypeHandle;
			}

			static TElMessageSignerClass()
			{
				Instance = new TElMessageSigner.TElMessageSignerClass();
			}

			public virtual object CreateInstance(Component AOwner)
			{
				return new TElMessageSigner(AOwner);
			}

			public override object CreateInstance()
			{
				return new TElMessageSigner();
			}
		}
	}
}
