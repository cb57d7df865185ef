/*
 * Key material and HMAC support for an XML signature processor built on the shared XML processor
 * base. The processor creates its signature object on demand. UpdateKeyMaterial resolves the key
 * to use and stores it in FKeyMaterial, together with a flag saying whether the processor must
 * free it. It takes the inherited key data first and otherwise searches the signature's KeyInfo
 * items. Dispose and every UpdateKeyMaterial call release the material only when that flag is set.
 * CalculateHMAC stands apart: it maps a method code to an algorithm and digests a buffer with the
 * given key.
 */
using System;
using SBXMLDefs;

namespace SBXMLSig
{
	[System.ComponentModel.ToolboxItem(false)]
	public class TElXMLSigProcessor : SBXMLSec.TElXMLProcessor
	{
		/// <summary>
		/// Set once Dispose has run; later Dispose calls skip all work, including the base call.
		/// </summary>
		private Boolean FDisposed;
		protected Int16 FCanonicalizationMethod;
		protected Int16 FSignatureCompliance;
		protected Int16 FMACMethod;
		protected Int16 FSignatureMethod;
		protected Int16 FSignatureMethodType;
		protected SBXMLSec.TElXMLReferenceList FReferences;
		protected TElXMLSignature FSignature;
		protected Byte[] FSignedInfo;
		protected SBPublicKeyCrypto.TElPublicKeyMaterial FKeyMaterial;
		/// <summary>
		/// True only when FKeyMaterial was exported here (the PGP path) and must be freed here;
		/// certificate, RSA and DSA material belongs to its key info item and is only dereferenced.
		/// </summary>
		protected Boolean FOwnKeyMaterial;

		protected Byte[] CalculateHMAC(byte[] Buf, SBHashFunction.TElHMACKeyMaterial Key, Int16 aMethod)
		{
			SBHashFunction.TElHashFunction HashFunc;
			Byte[] Result = SBUtils.__Global.EmptyArray();
			int alg;
			// Method codes 0 to 6 each select one algorithm constant; any other code throws before
			// a hash object is created.
			switch (aMethod)
			{
				case (1):
					{
						alg = 29441;
					}
					break;
				case (2):
					{
						alg = 29442;
					}
					break;
				case (3):
					{
						alg = 29443;
					}
					break;
				case (4):
					{
						alg = 29444;
					}
					break;
				case (5):
					{
						alg = 29445;
					}
					break;
				case (0):
					{
						alg = 29446;
					}
					break;
				case (6):
					{
						alg = 29447;
					}
					break;
				default:
					throw new EElXMLSecurityError("HMAC method not supported.");
			}
			HashFunc = new SBHashFunction.TElHashFunction(alg, Key, FCryptoProviderManager, null);
			try {
				// A null buffer is hashed as zero bytes, giving the HMAC of empty input.
				HashFunc.Update(Buf, 0, Buf == null ? 0 : Buf.Length);
				Result = HashFunc.Finish();
			} finally {
				object Tmp = HashFunc;
				SBUtils.__Global.FreeAndNil(ref Tmp);
				HashFunc = null;
			}
			return Result;
		}

		protected TElXMLSignature GetSignature()
		{
			if (FSignature == null)
			{
				// Created on first access, and the processor's current crypto provider manager is
				// assigned to it.
				FSignature = new TElXMLSignature();
				FSignature.CryptoProviderManager = FCryptoProviderManager;
			}
			return FSignature;
		}

		/// <summary>
		/// Resolves FKeyMaterial for signing (SecretKey true) or verification (false) after
		/// releasing the previous material; if nothing fits, FKeyMaterial stays null.
		/// </summary>
		protected void UpdateKeyMaterial(Boolean SecretKey)
		{
			SBX509.TElX509Certificate Cert;
			SBXMLSec.TElXMLKeyInfoData KD;
			SBXMLSec.TElXMLKeyInfoItem KI;
			SBPGPKeys.TElPGPPublicKey PubK;
			SBPGPKeys.TElPGPSecretKey SecK;
			SBPublicKeyCrypto.TElPublicKeyMaterial KM;
			int i;
			object Tmp;
			// Owned material is freed; borrowed material is only dropped, so the key info item
			// holding it stays usable.
			if (FOwnKeyMaterial)
			{
				Tmp = FKeyMaterial;
				SBUtils.__Global.FreeAndNil(ref Tmp);
				FKeyMaterial = null;
			}
			else
			{
				FKeyMaterial = null;
				FOwnKeyMaterial = false;
			}
			KD = FKeyData;
			if (KD == null)
			{
				// A secret key comes only from explicitly set key data; the signature's KeyInfo is
				// searched only for public keys.
				if (SecretKey) return;
				if (Signature.FKeyInfo != null)
				{
					// The first pass prefers X.509 items with a certificate or storage and PGP
					// items with a key; only if none exists does the second pass accept RSA or DSA
					// items whose material has a public key.
					for (i = 0; i <= Signature.KeyInfo.Count-1; i++)
					{
						KI = Signature.KeyInfo[i];
						if (((KI is SBXMLSec.TElXMLKeyInfoX509Data) && ((((SBXMLSec.TElXMLKeyInfoX509Data)(KI)).Certificate != null) || (((SBXMLSec.TElXMLKeyInfoX509Data)(KI)).CertStorage != null))) || ((KI is SBXMLSec.TElXMLKeyInfoPGPData) && ((((SBXMLSec.TElXMLKeyInfoPGPData)(KI)).PublicKey != null) || (((SBXMLSec.TElXMLKeyInfoPGPData)(KI)).SecretKey != null))))
						{
							KD = KI as SBXMLSec.TElXMLKeyInfoData;
							break;
						}
					}
					if (KD == null)
					{
						for (i = 0; i <= Signature.KeyInfo.Count-1; i++)
						{
							KI = Signature.KeyInfo[i];
							if (((KI is SBXMLSec.TElXMLKeyInfoRSAData) && (((SBPublicKeyCrypto.TElPublicKeyMaterial)(((SBXMLSec.TElXMLKeyInfoRSAData)(KI)).RSAKeyMaterial)).PublicKey)) || ((KI is SBXMLSec.TElXMLKeyInfoDSAData) && (((SBPublicKeyCrypto.TElPublicKeyMaterial)(((SBXMLSec.TElXMLKeyInfoDSAData)(KI)).DSAKeyMaterial)).PublicKey)))
							{
								KD = KI as SBXMLSec.TElXMLKeyInfoData;
								break;
							}
						}
					}
				}
				if (KD == null) return;
			}
			if (KD is SBXMLSec.TElXMLKeyInfoDSAData)
			{
				FOwnKeyMaterial = false;
				FKeyMaterial = ((SBXMLSec.TElXMLKeyInfoDSAData)(KD)).DSAKeyMaterial;
			}
			else
				if (KD is SBXMLSec.TElXMLKeyInfoRSAData)
			{
				FOwnKeyMaterial = false;
				FKeyMaterial = ((SBXMLSec.TElXMLKeyInfoRSAData)(KD)).RSAKeyMaterial;
			}
			else
				if (KD is SBXMLSec.TElXMLKeyInfoX509Data)
			{
				// A direct certificate wins over the storage; from the storage, the certificate at
				// the index given by the first chain is used, or the first certificate when there
				// are no chains.
				Cert = null;
				if (((SBXMLSec.TElXMLKeyInfoX509Data)(KD)).Certificate != null)
					Cert = ((SBXMLSec.TElXMLKeyInfoX509Data)(KD)).Certificate;
				else
					if ((((SBXMLSec.TElXMLKeyInfoX509Data)(KD)).CertStorage != null) && (((SBXMLSec.TElXMLKeyInfoX509Data)(KD)).CertStorage.Count > 0))
				{
					if (((SBXMLSec.TElXMLKeyInfoX509Data)(KD)).CertStorage.ChainCount > 0)
						Cert = ((SBXMLSec.TElXMLKeyInfoX509Data)(KD)).CertStorage.get_Certificates(((SBXMLSec.TElXMLKeyInfoX509Data)(KD)).CertStorage.get_Chains(0));
					else
						Cert = ((SBXMLSec.TElXMLKeyInfoX509Data)(KD)).CertStorage.get_Certificates(0);
					// When signing needs a private key and the chosen certificate lacks one, the
					// storage is scanned for the first certificate that has it; if none does, Cert
					// stays null and no material is set.
					if ((Cert != null) && (SecretKey) && (!Cert.PrivateKeyExists))
					{
						Cert = null;
						for (i = 0; i <= ((SBXMLSec.TElXMLKeyInfoX509Data)(KD)).CertStorage.Count-1; i++)
						{
							if (((SBXMLSec.TElXMLKeyInfoX509Data)(KD)).CertStorage.get_Certificates(i).PrivateKeyExists)
							{
								Cert = ((SBXMLSec.TElXMLKeyInfoX509Data)(KD)).CertStorage.get_Certificates(i);
								break;
							}
						}
					}
				}
				// Only certificates whose public key algorithm is one of these four codes provide
				// key material.
				if ((Cert != null) && (SecretKey ? Cert.PrivateKeyExists : true))
					if ((Cert.PublicKeyAlgorithm == 0) || (Cert.PublicKeyAlgorithm == 12) || (Cert.PublicKeyAlgorithm == 11) || (Cert.PublicKeyAlgorithm == 4))
				{
					FOwnKeyMaterial = false;
					FKeyMaterial = Cert.KeyMaterial;
				}
			}
			else
				if (KD is SBXMLSec.TElXMLKeyInfoPGPData)
			{
				// PGP keys are exported into new material objects, so this branch takes ownership.
				FOwnKeyMaterial = true;
				KM = null;
				// For verification the public key is tried first, taken from the public key or the
				// secret key's public part; exporting the secret key is the fallback and the only
				// path when signing.
				if (!SecretKey)
				{
					if (((SBXMLSec.TElXMLKeyInfoPGPData)(KD)).PublicKey != null)
						PubK = ((SBXMLSec.TElXMLKeyInfoPGPData)(KD)).PublicKey;
					else
						if (((SBXMLSec.TElXMLKeyInfoPGPData)(KD)).SecretKey != null)
						PubK = ((SBXMLSec.TElXMLKeyInfoPGPData)(KD)).SecretKey.PublicKey;
					else
						PubK = null;
					if (PubK != null)
						KM = PubK.ExportKeyMaterial() as SBPublicKeyCrypto.TElPublicKeyMaterial;
				}
				if (KM == null)
				{
					if (((SBXMLSec.TElXMLKeyInfoPGPData)(KD)).SecretKey != null)
						SecK = ((SBXMLSec.TElXMLKeyInfoPGPData)(KD)).SecretKey;
					else
						if (((SBXMLSec.TElXMLKeyInfoPGPData)(KD)).PublicKey != null)
						SecK = ((SBXMLSec.TElXMLKeyInfoPGPData)(KD)).PublicKey.SecretKey;
					else
						SecK = null;
					if (SecK != null)
						KM = SecK.ExportKeyMaterial(false) as SBPublicKeyCrypto.TElPublicKeyMaterial;
				}
				// Exported material of any type other than RSA or DSA is freed at once and not
				// used.
				if ((KM is SBPublicKeyCrypto.TElRSAKeyMaterial) || (KM is SBPublicKeyCrypto.TElDSAKeyMaterial))
					FKeyMaterial = KM;
				else
				{
					Tmp = KM;
					SBUtils.__Global.FreeAndNil(ref Tmp);
					KM = null;
				}
			}
		}
		
		/// <summary>
		/// Key material is freed only if owned; the base class is disposed even if this cleanup
		/// throws.
		/// </summary>
		protected override void Dispose(bool Disposing)
		{
			if (!FDisposed)
			{
				try
				{
					if (Disposing)
					{
						FReferences = null;
						if (FOwnKeyMaterial)
						{
							object Tmp = FKeyMaterial;
							SBUtils.__Global.FreeAndNil(ref Tmp);
							FKeyMaterial = null;
						}
						else
							FKeyMaterial = null;
					}
					FDisposed = true;
				}
				finally
				{
					base.Dispose(Disposing);
				}
			}
		}

		public TElXMLSigProcessor(System.ComponentModel.Component AOwner) : base( AOwner)
		{
		}

		public TElXMLSigProcessor() : this(null)
		{
		}

		public SBXMLSec.TElXMLKeyInfoData KeyData
		{
			get
			{
				return FKeyData;
			}
			set
			{
				FKeyData = value;
			}
		}

		/// <summary>
		/// The getter creates the signature on demand; the setter replaces the reference without
		/// freeing the previous signature.
		/// </summary>
		public TElXMLSignature Signature
		{
			get
			{
				return GetSignature();
			}
			set
			{
				FSignature = value;
			}
		}
	}
}
