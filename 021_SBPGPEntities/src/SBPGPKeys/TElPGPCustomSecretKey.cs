using System;
using System.IO;

using SBUtils;
using SBPGPExceptions;
using Org.BouncyCastle.Bcpg.OpenPgp;

namespace SBPGPKeys
{
	/// <summary>
	/// An OpenPGP secret key or subkey (RFC 4880, 5.5.3), kept protected by its passphrase until the
	/// private key is needed.
	/// </summary>
	public class TElPGPCustomSecretKey : TSBDisposableBase
	{
		protected internal PgpSecretKey FKey;
		protected internal string FPassphrase = "";

		internal PgpSecretKey Key
		{
			get
			{
				if (FKey == null)
					throw new EElPGPError("No key loaded");
				return FKey;
			}
		}

		/// <summary>
		/// Unlocks the private key with Passphrase; a wrong passphrase raises EElPGPError.
		/// </summary>
		internal PgpPrivateKey GetPrivateKey()
		{
			try
			{
				return Key.ExtractPrivateKey((FPassphrase ?? "").ToCharArray());
			}
			catch (PgpException E)
			{
				throw new EElPGPError("Invalid passphrase", E);
			}
		}

		public bool PassphraseValid()
		{
			try
			{
				GetPrivateKey();
				return true;
			}
			catch (EElPGPError)
			{
				return false;
			}
		}

		public byte[] KeyID()
		{
			return TElPGPKeyring.KeyIDToBytes(Key.KeyId);
		}

		public byte[] KeyFP()
		{
			return Key.PublicKey.GetFingerprint();
		}

		public int PublicKeyAlgorithm
		{
			get { return (int)Key.PublicKey.Algorithm; }
		}

		public int BitsInKey
		{
			get { return Key.PublicKey.BitStrength; }
		}

		public bool IsSigningKey
		{
			get { return Key.IsSigningKey; }
		}

		public string Passphrase
		{
			get { return FPassphrase; }
			set { FPassphrase = value; }
		}

		/// <summary>
		/// The key as RSA or DSA key material; unless PublicOnly, the private part is unlocked with
		/// Passphrase and loaded too.
		/// </summary>
		public SBPublicKeyCrypto.TElPublicKeyMaterial ExportKeyMaterial(bool PublicOnly)
		{
			return TElPGPCustomPublicKey.ExportKeyMaterial(Key.PublicKey.GetKey(), PublicOnly ? null : GetPrivateKey().Key);
		}

		public virtual void SaveToStream(Stream Stream, bool Armor)
		{
			TElPGPKeyring.WritePackets(Stream, Armor, Key.GetEncoded());
		}

		public virtual void AssignTo(TElPGPCustomSecretKey Dest)
		{
			if (Dest == null)
				throw new EElPGPInvalidTypeCastException("Invalid type cast");
			Dest.FKey = FKey;
			Dest.FPassphrase = FPassphrase;
		}

		public override void Destroy()
		{
			SBUtils.__Global.ReleaseString(ref FPassphrase);
			FKey = null;
			base.Destroy();
		}
	

		/// <summary>
		/// Makes Signature a v4 signature of class SignatureType by this key over what Hash was fed
		/// with (Hash is finished), with its creation time signed and its issuer key ID.
		/// RSA and DSA keys; the key is unlocked with Passphrase.
		/// </summary>
		public void Sign(SBHashFunction.TElHashFunction Hash, TElPGPSignature Signature, int SignatureType)
		{
			PgpPrivateKey Private = GetPrivateKey();
			int HashAlg = TElPGPSignature.PGPHashAlgorithm(Hash.Algorithm);
			if (HashAlg < 0)
				throw new EElPGPError("Unsupported hash algorithm");
			Org.BouncyCastle.Bcpg.PublicKeyAlgorithmTag KeyAlg = Key.PublicKey.Algorithm;
			PgpSignatureSubpacketGenerator Gen = new PgpSignatureSubpacketGenerator();
			Gen.SetSignatureCreationTime(false, DateTime.UtcNow);
			Org.BouncyCastle.Bcpg.SignatureSubpacket[] Hashed = Gen.Generate().ToArray();
			MemoryStream Sub = new MemoryStream();
			foreach (Org.BouncyCastle.Bcpg.SignatureSubpacket P in Hashed)
				P.Encode(Sub);
			// RFC 4880, 5.2.4: version, class, algorithms, the hashed subpackets, then 0x04 0xFF and their length
			MemoryStream T = new MemoryStream();
			T.Write(new byte[] { 4, (byte)SignatureType, (byte)KeyAlg, (byte)HashAlg, (byte)(Sub.Length >> 8), (byte)Sub.Length }, 0, 6);
			Sub.WriteTo(T);
			int Len = (int)T.Length;
			T.Write(new byte[] { 4, 0xFF, (byte)(Len >> 24), (byte)(Len >> 16), (byte)(Len >> 8), (byte)Len }, 0, 6);
			byte[] D = TElPGPSignature.Digest(Hash, T.ToArray());
			Org.BouncyCastle.Bcpg.MPInteger[] Values;
			if (Private.Key is Org.BouncyCastle.Crypto.Parameters.RsaKeyParameters)
			{
				Org.BouncyCastle.Crypto.Encodings.Pkcs1Encoding E = new Org.BouncyCastle.Crypto.Encodings.Pkcs1Encoding(new Org.BouncyCastle.Crypto.Engines.RsaBlindedEngine());
				E.Init(true, Private.Key);
				byte[] DI = TElPGPSignature.DigestInfo(HashAlg, D);
				Values = new[] { new Org.BouncyCastle.Bcpg.MPInteger(new Org.BouncyCastle.Math.BigInteger(1, E.ProcessBlock(DI, 0, DI.Length))) };
			}
			else if (Private.Key is Org.BouncyCastle.Crypto.Parameters.DsaPrivateKeyParameters)
			{
				Org.BouncyCastle.Crypto.Signers.DsaSigner S = new Org.BouncyCastle.Crypto.Signers.DsaSigner();
				S.Init(true, Private.Key);
				Org.BouncyCastle.Math.BigInteger[] RS = S.GenerateSignature(D);
				Values = new[] { new Org.BouncyCastle.Bcpg.MPInteger(RS[0]), new Org.BouncyCastle.Bcpg.MPInteger(RS[1]) };
			}
			else
				throw new EElPGPError("Unsupported key algorithm");
			Org.BouncyCastle.Bcpg.SignaturePacket Packet = new Org.BouncyCastle.Bcpg.SignaturePacket(4, SignatureType, Key.KeyId, KeyAlg, (Org.BouncyCastle.Bcpg.HashAlgorithmTag)HashAlg,
				Hashed, new Org.BouncyCastle.Bcpg.SignatureSubpacket[] { new Org.BouncyCastle.Bcpg.Sig.IssuerKeyId(false, Key.KeyId) }, new[] { D[0], D[1] }, Values);
			MemoryStream Out = new MemoryStream();
			Org.BouncyCastle.Bcpg.BcpgOutputStream B = new Org.BouncyCastle.Bcpg.BcpgOutputStream(Out);
			Packet.Encode(B);
			B.Flush();
			Out.Position = 0;
			Signature.LoadFromStream(Out);
		}
	}
}
