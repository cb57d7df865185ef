using System;
using System.IO;
using System.Runtime.InteropServices;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Asn1.Sec;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using SBCustomCertStorage;
using SBX509;

namespace SBPKCS12
{
	/// <summary>
	/// A PKCS#12 (PFX) file: the certificates it holds, with their private keys. Reading and
	/// writing the PFX structure (safe bags, PBE, MAC) is done by BouncyCastle's PKCS#12 store;
	/// keys pass to and from the certificates in their own blob formats (PKCS#1 RSA keys, the
	/// DSA SEQUENCE of P, Q, G, Y and X, SEC1 EC keys).
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElPKCS12Message : SBUtils.TSBDisposableBase
	{
		protected internal TElMemoryCertStorage FCertificates;
		protected internal string FPassword = "";
		protected internal int FIterations = 2048;
		protected internal int FKeyEncryptionAlgorithm = 29187;
		protected internal int FCertEncryptionAlgorithm = 29189;

		public TElPKCS12Message()
		{
			FCertificates = new TElMemoryCertStorage();
		}

		public override void Destroy()
		{
			object Obj = FCertificates;
			SBUtils.__Global.FreeAndNil(ref Obj);
			FCertificates = null;
			base.Destroy();
		}

		/// <summary>
		/// The PKCS#12 PBE OID (RFC 7292, 1.2.840.113549.1.12.1.x) of a PBE algorithm constant.
		/// </summary>
		static DerObjectIdentifier PBEOID(int Algorithm)
		{
			switch (Algorithm)
			{
				case 29185: return PkcsObjectIdentifiers.PbeWithShaAnd128BitRC4;
				case 29186: return PkcsObjectIdentifiers.PbeWithShaAnd40BitRC4;
				case 29187: return PkcsObjectIdentifiers.PbeWithShaAnd3KeyTripleDesCbc;
				case 29188: return PkcsObjectIdentifiers.PbeWithShaAnd128BitRC2Cbc;
				case 29189: return PkcsObjectIdentifiers.PbewithShaAnd40BitRC2Cbc;
				default: return null;
			}
		}

		static char[] Chars(string Password)
		{
			return (Password ?? "").ToCharArray();
		}

		/// <summary>
		/// The private key of a BouncyCastle key entry in the blob format the certificate's key
		/// material reads.
		/// </summary>
		static byte[] KeyBlob(AsymmetricKeyParameter Key)
		{
			if (Key is RsaPrivateCrtKeyParameters)
			{
				RsaPrivateCrtKeyParameters K = (RsaPrivateCrtKeyParameters)Key;
				return new RsaPrivateKeyStructure(K.Modulus, K.PublicExponent, K.Exponent, K.P, K.Q, K.DP, K.DQ, K.QInv).GetDerEncoded();
			}
			if (Key is DsaPrivateKeyParameters)
			{
				DsaPrivateKeyParameters K = (DsaPrivateKeyParameters)Key;
				Org.BouncyCastle.Math.BigInteger Y = K.Parameters.G.ModPow(K.X, K.Parameters.P);
				return new DerSequence(new DerInteger(0), new DerInteger(K.Parameters.P), new DerInteger(K.Parameters.Q),
					new DerInteger(K.Parameters.G), new DerInteger(Y), new DerInteger(K.X)).GetDerEncoded();
			}
			if (Key is ECPrivateKeyParameters)
				return PrivateKeyInfoFactory.CreatePrivateKeyInfo(Key).ParsePrivateKey().GetDerEncoded();
			throw new EPKCS12Error(__Global.sInvalidPrivateKey);
		}

		/// <summary>
		/// The certificate's private key as a BouncyCastle key.
		/// </summary>
		static AsymmetricKeyParameter KeyOf(TElX509Certificate Cert)
		{
			byte[] Blob;
			if (!Cert.SaveKeyToBuffer(out Blob) || (Blob == null) || (Blob.Length == 0))
				return null;
			Asn1Sequence Seq = Asn1Sequence.GetInstance(Asn1Object.FromByteArray(Blob));
			switch (Cert.PublicKeyAlgorithm)
			{
				case 0:
				case 11:
				case 12:
					RsaPrivateKeyStructure R = RsaPrivateKeyStructure.GetInstance(Seq);
					return new RsaPrivateCrtKeyParameters(R.Modulus, R.PublicExponent, R.PrivateExponent, R.Prime1, R.Prime2, R.Exponent1, R.Exponent2, R.Coefficient);
				case 4:
					return new DsaPrivateKeyParameters(DerInteger.GetInstance(Seq[5]).Value,
						new DsaParameters(DerInteger.GetInstance(Seq[1]).Value, DerInteger.GetInstance(Seq[2]).Value, DerInteger.GetInstance(Seq[3]).Value));
				default:
					return PrivateKeyFactory.CreateKey(new PrivateKeyInfo(
						SubjectPublicKeyInfoOf(Cert).Algorithm, ECPrivateKeyStructure.GetInstance(Seq)));
			}
		}

		static Org.BouncyCastle.Asn1.X509.SubjectPublicKeyInfo SubjectPublicKeyInfoOf(TElX509Certificate Cert)
		{
			byte[] Der;
			Cert.SaveToBuffer(out Der);
			return Org.BouncyCastle.Asn1.X509.X509CertificateStructure.GetInstance(Asn1Object.FromByteArray(Der)).SubjectPublicKeyInfo;
		}

		/// <summary>
		/// Reads a PFX: every certificate goes into Certificates, with the private key of its key
		/// entry. Returns 0 or an SB_PKCS12_ERROR_ code.
		/// </summary>
		public int LoadFromBuffer(byte[] Buffer)
		{
			if ((Buffer == null) || (Buffer.Length == 0))
				return __Global.SB_PKCS12_ERROR_NO_DATA;
			Pkcs12Store Store = new Pkcs12StoreBuilder().Build();
			try
			{
				Store.Load(new MemoryStream(Buffer), Chars(FPassword));
			}
			catch (IOException E)
			{
				return E.Message.IndexOf("MAC", StringComparison.Ordinal) >= 0 ? __Global.SB_PKCS12_ERROR_INVALID_PASSWORD : __Global.SB_PKCS12_ERROR_INVALID_DATA;
			}
			catch (Exception)
			{
				return __Global.SB_PKCS12_ERROR_INVALID_DATA;
			}
			FCertificates.Clear();
			System.Collections.Generic.List<byte[]> Seen = new System.Collections.Generic.List<byte[]>();
			foreach (string Alias in Store.Aliases)
			{
				if (Store.IsKeyEntry(Alias))
				{
					X509CertificateEntry[] Chain = Store.GetCertificateChain(Alias);
					if ((Chain == null) || (Chain.Length == 0))
						continue;
					TElX509Certificate Cert = new TElX509Certificate(null);
					byte[] Der = Chain[0].Certificate.GetEncoded();
					Cert.LoadFromBuffer(Der);
					try
					{
						Cert.LoadKeyFromBuffer(KeyBlob(Store.GetKey(Alias).Key));
					}
					catch (Exception)
					{
						return __Global.SB_PKCS12_ERROR_INVALID_PRIVATE_KEY;
					}
					FCertificates.Add(Cert, true);
					Seen.Add(Der);
				}
			}
			foreach (string Alias in Store.Aliases)
			{
				X509CertificateEntry[] Entries = Store.IsKeyEntry(Alias) ? Store.GetCertificateChain(Alias) : new X509CertificateEntry[] { Store.GetCertificate(Alias) };
				if (Entries == null)
					continue;
				foreach (X509CertificateEntry E in Entries)
				{
					if (E == null)
						continue;
					byte[] Der = E.Certificate.GetEncoded();
					if (Seen.Exists(D => SBUtils.__Global.CompareContent(D, Der)))
						continue;
					TElX509Certificate Cert = new TElX509Certificate(null);
					Cert.LoadFromBuffer(Der);
					FCertificates.Add(Cert, false);
					Seen.Add(Der);
				}
			}
			return FCertificates.Count == 0 ? __Global.SB_PKCS12_ERROR_NO_CERTIFICATES : 0;
		}

		/// <summary>
		/// Writes the certificates (each with its private key, when it has one) as a PFX
		/// protected by Password. Size 0, or too small a Size, asks for the length needed:
		/// SB_PKCS12_ERROR_BUFFER_TOO_SMALL comes back with Size set.
		/// </summary>
		public int SaveToBuffer(ref byte[] Buffer, ref int Size)
		{
			if (FCertificates.Count == 0)
				return __Global.SB_PKCS12_ERROR_NO_CERTIFICATES;
			DerObjectIdentifier KeyAlg = PBEOID(FKeyEncryptionAlgorithm), CertAlg = PBEOID(FCertEncryptionAlgorithm);
			if ((KeyAlg == null) || (CertAlg == null))
				return __Global.SB_PKCS12_ERROR_UNKNOWN_PBE_ALGORITHM;
			Pkcs12Store Store = new Pkcs12StoreBuilder().SetKeyAlgorithm(KeyAlg).SetCertAlgorithm(CertAlg).Build();
			Org.BouncyCastle.X509.X509CertificateParser Parser = new Org.BouncyCastle.X509.X509CertificateParser();
			byte[] Result;
			try
			{
				for (int i = 0; i < FCertificates.Count; i++)
				{
					TElX509Certificate Cert = FCertificates[i];
					byte[] Der;
					Cert.SaveToBuffer(out Der);
					X509CertificateEntry Entry = new X509CertificateEntry(Parser.ReadCertificate(Der));
					string Alias = "cert" + i.ToString();
					AsymmetricKeyParameter Key = Cert.PrivateKeyExists ? KeyOf(Cert) : null;
					if (Key != null)
						Store.SetKeyEntry(Alias, new AsymmetricKeyEntry(Key), new X509CertificateEntry[] { Entry });
					else
						Store.SetCertificateEntry(Alias, Entry);
				}
				MemoryStream Ms = new MemoryStream();
				Store.Save(Ms, Chars(FPassword), new SecureRandom());
				Result = Ms.ToArray();
			}
			catch (Exception)
			{
				return __Global.SB_PKCS12_ERROR_INTERNAL_ERROR;
			}
			if ((Buffer == null) || (Size < Result.Length) || (Buffer.Length < Result.Length))
			{
				Size = Result.Length;
				return __Global.SB_PKCS12_ERROR_BUFFER_TOO_SMALL;
			}
			Array.Copy(Result, 0, Buffer, 0, Result.Length);
			Size = Result.Length;
			return 0;
		}

		public TElMemoryCertStorage Certificates
		{
			get { return FCertificates; }
		}

		public string Password
		{
			get { return FPassword; }
			set { FPassword = value; }
		}

		public int Iterations
		{
			get { return FIterations; }
			set { FIterations = value; }
		}

		public int KeyEncryptionAlgorithm
		{
			get { return FKeyEncryptionAlgorithm; }
			set { FKeyEncryptionAlgorithm = value; }
		}

		public int CertEncryptionAlgorithm
		{
			get { return FCertEncryptionAlgorithm; }
			set { FCertEncryptionAlgorithm = value; }
		}
	}
}
