using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using SBUtils;
using SBCryptoProv;

namespace SBMessages
{
	/// <summary>
	/// The base of the PKCS#7 message processors (signer, verifier, encryptor, decryptor): the
	/// error text of the last operation, progress reporting and the crypto provider to use.
	/// </summary>
	[ToolboxItem(false)]
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElMessageProcessor : Component
	{
		protected bool FDisposed;
		protected string FErrorInfo;
		protected TSBProgressEvent FOnProgress;
		protected TElCustomCryptoProviderManager FCryptoProviderManager;
		protected TElCustomCryptoProvider FCryptoProvider;
		protected bool FUseOAEP;

		public TElMessageProcessor(Component AOwner) : base()
		{
			FErrorInfo = "";
		}

		public TElMessageProcessor() : this(null)
		{
		}

		protected override void Dispose(bool Disposing)
		{
			FDisposed = true;
			base.Dispose(Disposing);
		}

		/// <summary>
		/// Reports progress to OnProgress; false when the handler asked to cancel.
		/// </summary>
		protected bool DoProgress(long Total, long Current)
		{
			bool Cancel = false;
			if (FOnProgress != null)
				FOnProgress(this, Total, Current, ref Cancel);
			return !Cancel;
		}

		/// <summary>
		/// Passes the progress of an inner operation (a cipher) on to OnProgress.
		/// </summary>
		protected void HandleProgress(object Sender, long Total, long Current, ref bool Cancel)
		{
			Cancel = !DoProgress(Total, Current);
		}

		protected void RaiseCancelledByUserException()
		{
			throw new EElMessageException("Cancelled by user");
		}

		SBPublicKeyCrypto.TElRSAPublicKeyCrypto RSAFor(SBX509.TElX509Certificate Cert, bool OAEP)
		{
			SBPublicKeyCrypto.TElRSAPublicKeyCrypto Crypto = new SBPublicKeyCrypto.TElRSAPublicKeyCrypto(FCryptoProvider);
			Crypto.KeyMaterial = Cert.KeyMaterial;
			if (OAEP)
				Crypto.CryptoType = SBPublicKeyCrypto.TSBRSAPublicKeyCryptoType.rsapktOAEP;
			return Crypto;
		}

		/// <summary>
		/// Makes Recipient the RSA key transport of Key to Cert (PKCS#1 v1.5 or, with UseOAEP,
		/// OAEP): the certificate's issuer and serial number and the encrypted key. False for a
		/// certificate without an RSA key or when encryption fails.
		/// </summary>
		protected bool FillRecipient(SBPKCS7.TElPKCS7Recipient Recipient, SBX509.TElX509Certificate Cert, byte[] Key)
		{
			if ((Cert == null) || !(Cert.KeyMaterial is SBPublicKeyCrypto.TElRSAKeyMaterial))
				return false;
			try
			{
				SBPublicKeyCrypto.TElRSAPublicKeyCrypto Crypto = RSAFor(Cert, FUseOAEP);
				byte[] Enc = null;
				int Size = 0;
				Crypto.Encrypt(Key, 0, Key.Length, ref Enc, 0, ref Size);
				Enc = new byte[Size];
				Crypto.Encrypt(Key, 0, Key.Length, ref Enc, 0, ref Size);
				Recipient.Version = 0;
				Recipient.Issuer.Issuer.Assign(Cert.IssuerRDN);
				Recipient.Issuer.SerialNumber = SBUtils.__Global.CloneBuffer(Cert.SerialNumber);
				Recipient.KeyEncryptionAlgorithm = FUseOAEP ? (byte[])SBConstants.__Global.SB_OID_RSAOAEP : (byte[])SBConstants.__Global.SB_OID_RSAENCRYPTION;
				// RSAES-OAEP with its default parameters: an empty RSAES-OAEP-params SEQUENCE (RFC 3560)
				Recipient.KeyEncryptionAlgorithmParams = FUseOAEP ? new byte[] { 0x30, 0x00 } : SBUtils.__Global.EmptyArray();
				Recipient.EncryptedKey = SBUtils.__Global.CloneBuffer(Enc, 0, Size);
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// Decrypts the content key of Recipient with Cert's RSA private key.
		/// </summary>
		protected bool DecryptKey(SBX509.TElX509Certificate Cert, SBPKCS7.TElPKCS7Recipient Recipient, ref byte[] Key)
		{
			if ((Cert == null) || !Cert.PrivateKeyExists || !(Cert.KeyMaterial is SBPublicKeyCrypto.TElRSAKeyMaterial))
				return false;
			try
			{
				bool OAEP = SBUtils.__Global.CompareContent(Recipient.KeyEncryptionAlgorithm, SBConstants.__Global.SB_OID_RSAOAEP);
				SBPublicKeyCrypto.TElRSAPublicKeyCrypto Crypto = RSAFor(Cert, OAEP);
				byte[] Enc = Recipient.EncryptedKey;
				byte[] Dec = null;
				int Size = 0;
				Crypto.Decrypt(Enc, 0, Enc.Length, ref Dec, 0, ref Size);
				Dec = new byte[Size];
				Crypto.Decrypt(Enc, 0, Enc.Length, ref Dec, 0, ref Size);
				Key = SBUtils.__Global.CloneBuffer(Dec, 0, Size);
				return Size > 0;
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// Decrypts the content key of Recipient into key material that stays inside the crypto
		/// provider (for a private key that can't be exported).
		/// </summary>
		protected bool ImportEncryptedSymmetricKey(SBX509.TElX509Certificate Cert, SBPKCS7.TElPKCS7Recipient Recipient, SBPKCS7.TElPKCS7Message Msg, ref SBSymmetricCrypto.TElSymmetricKeyMaterial KeyMaterial)
		{
			if ((Cert == null) || !Cert.PrivateKeyExists || !(Cert.KeyMaterial is SBPublicKeyCrypto.TElRSAKeyMaterial))
				return false;
			try
			{
				bool OAEP = SBUtils.__Global.CompareContent(Recipient.KeyEncryptionAlgorithm, SBConstants.__Global.SB_OID_RSAOAEP);
				SBPublicKeyCrypto.TElRSAPublicKeyCrypto Crypto = RSAFor(Cert, OAEP);
				byte[] Enc = Recipient.EncryptedKey;
				SBPKCS7.TElPKCS7EncryptedContent Content = Msg.EnvelopedData.EncryptedContent;
				KeyMaterial = Crypto.DecryptKey(Enc, 0, Enc.Length, Content.ContentEncryptionAlgorithm, Content.ContentEncryptionAlgorithmParams) as SBSymmetricCrypto.TElSymmetricKeyMaterial;
				return KeyMaterial != null;
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// The IV of RC2-CBC content from its parameters; false when they can't be read or the
		/// effective key size isn't that of Key.
		/// </summary>
		protected bool ExtractRC2KeyParameters(SBPKCS7.TElPKCS7EncryptedContent Content, byte[] Key, ref byte[] IV)
		{
			int KeyBits = 0;
			if (!SBRC2.__Global.ParseASN1Params(Content.ContentEncryptionAlgorithmParams, ref IV, ref KeyBits))
				return false;
			return (Key == null) || (KeyBits == Key.Length * 8) || (KeyBits == 32);
		}

		public string ErrorInfo
		{
			get { return FErrorInfo; }
		}

		public TElCustomCryptoProviderManager CryptoProviderManager
		{
			get { return FCryptoProviderManager; }
			set { FCryptoProviderManager = value; }
		}

		public TElCustomCryptoProvider CryptoProvider
		{
			get { return FCryptoProvider; }
			set { FCryptoProvider = value; }
		}

		public event TSBProgressEvent OnProgress
		{
			add { FOnProgress = (TSBProgressEvent)Delegate.Combine(FOnProgress, value); }
			remove { FOnProgress = (TSBProgressEvent)Delegate.Remove(FOnProgress, value); }
		}
	}
}
