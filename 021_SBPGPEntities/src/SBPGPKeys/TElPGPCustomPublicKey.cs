using System;
using System.Collections.Generic;
using System.IO;

using SBUtils;
using SBPGPExceptions;
using Org.BouncyCastle.Bcpg.OpenPgp;
using Org.BouncyCastle.Crypto.Parameters;
using SBPublicKeyCrypto;

namespace SBPGPKeys
{
	/// <summary>
	/// An OpenPGP public key or subkey (RFC 4880, 5.5.2) with the signatures made over it; the key
	/// packets are read and written by the BouncyCastle OpenPGP layer.
	/// </summary>
	public class TElPGPCustomPublicKey : TSBDisposableBase
	{
		protected internal PgpPublicKey FKey;
		protected internal List<TElPGPSignature> FSignatures = new List<TElPGPSignature>();

		internal virtual void SetKey(PgpPublicKey Key)
		{
			FKey = Key;
			FSignatures.Clear();
			if (Key != null)
				foreach (PgpSignature Sig in Key.GetSignatures())
					FSignatures.Add(new TElPGPSignature(Sig));
		}

		internal PgpPublicKey Key
		{
			get
			{
				if (FKey == null)
					throw new EElPGPError("No key loaded");
				return FKey;
			}
		}

		/// <summary>
		/// The eight-byte key ID (the low 64 bits of the fingerprint), most significant byte first.
		/// </summary>
		public byte[] KeyID()
		{
			return TElPGPKeyring.KeyIDToBytes(Key.KeyId);
		}

		public byte[] KeyFP()
		{
			return Key.GetFingerprint();
		}

		public int BitsInKey
		{
			get { return Key.BitStrength; }
		}

		public DateTime Timestamp
		{
			get { return Key.CreationTime; }
		}

		/// <summary>
		/// Days from Timestamp until the key expires; 0 for a key that never does.
		/// </summary>
		public int Expires
		{
			get { return (int)(Key.GetValidSeconds() / 86400); }
		}

		public bool Revoked
		{
			get { return Key.IsRevoked(); }
		}

		public int PublicKeyAlgorithm
		{
			get { return (int)Key.Algorithm; }
		}

		public bool IsEncryptionKey
		{
			get { return Key.IsEncryptionKey; }
		}

		public int SignatureCount
		{
			get { return FSignatures.Count; }
		}

		public TElPGPSignature get_Signatures(int Index)
		{
			return FSignatures[Index];
		}

		/// <summary>
		/// Writes the key's packets, in ASCII armour when Armor is set.
		/// </summary>
		/// <summary>
		/// The key as RSA or DSA key material (public part only); null for other algorithms.
		/// </summary>
		public TElPublicKeyMaterial ExportKeyMaterial()
		{
			return ExportKeyMaterial(Key.GetKey(), null);
		}

		/// <summary>
		/// Key material from BouncyCastle key parameters; with Secret, the private values are loaded too.
		/// </summary>
		internal static TElPublicKeyMaterial ExportKeyMaterial(Org.BouncyCastle.Crypto.AsymmetricKeyParameter Public, Org.BouncyCastle.Crypto.AsymmetricKeyParameter Secret)
		{
			byte[] Blob = null;
			int Size = 0;
			if (Public is RsaKeyParameters R)
			{
				TElRSAKeyMaterial Result = new TElRSAKeyMaterial();
				byte[] N = R.Modulus.ToByteArrayUnsigned(), E = R.Exponent.ToByteArrayUnsigned();
				if (Secret is RsaPrivateCrtKeyParameters S)
				{
					byte[] D = S.Exponent.ToByteArrayUnsigned(), P = S.P.ToByteArrayUnsigned(), Q = S.Q.ToByteArrayUnsigned();
					byte[] DP = S.DP.ToByteArrayUnsigned(), DQ = S.DQ.ToByteArrayUnsigned(), QInv = S.QInv.ToByteArrayUnsigned();
					for (int Pass = 0; Pass < 2; Pass++)
						if (!Result.EncodePrivateKey(N, 0, N.Length, E, 0, E.Length, D, 0, D.Length, P, 0, P.Length, Q, 0, Q.Length, DP, 0, DP.Length, DQ, 0, DQ.Length, QInv, 0, QInv.Length, ref Blob, 0, ref Size))
							Blob = new byte[Size];
					Result.LoadSecret(Blob, 0, Size);
				}
				else
					Result.LoadPublic(N, 0, N.Length, E, 0, E.Length);
				return Result;
			}
			if (Public is DsaPublicKeyParameters K)
			{
				TElDSAKeyMaterial Result = new TElDSAKeyMaterial();
				byte[] P = K.Parameters.P.ToByteArrayUnsigned(), Q = K.Parameters.Q.ToByteArrayUnsigned();
				byte[] G = K.Parameters.G.ToByteArrayUnsigned(), Y = K.Y.ToByteArrayUnsigned();
				if (Secret is DsaPrivateKeyParameters S)
				{
					byte[] X = S.X.ToByteArrayUnsigned();
					for (int Pass = 0; Pass < 2; Pass++)
						if (!Result.EncodePrivateKey(P, 0, P.Length, Q, 0, Q.Length, G, 0, G.Length, Y, 0, Y.Length, X, 0, X.Length, ref Blob, 0, ref Size))
							Blob = new byte[Size];
					Result.LoadSecret(Blob, 0, Size);
				}
				else
					Result.ImportPublicKey(P, 0, P.Length, Q, 0, Q.Length, G, 0, G.Length, Y, 0, Y.Length);
				return Result;
			}
			return null;
		}

		public virtual void SaveToStream(Stream Stream, bool Armor)
		{
			TElPGPKeyring.WritePackets(Stream, Armor, Key.GetEncoded());
		}

		public virtual void AssignTo(TElPGPCustomPublicKey Dest)
		{
			if (Dest == null)
				throw new EElPGPInvalidTypeCastException("Invalid type cast");
			Dest.SetKey(FKey);
		}

		public override void Destroy()
		{
			FSignatures.Clear();
			FKey = null;
			base.Destroy();
		}
	

		/// <summary>
		/// Whether Signature, made by this key, signs what Hash was fed with; Hash is finished.
		/// RSA and DSA keys.
		/// </summary>
		public bool Verify(SBHashFunction.TElHashFunction Hash, TElPGPSignature Signature)
		{
			PgpSignature S = Signature.Signature;
			if (S.KeyId != Key.KeyId)
				return false;
			byte[] D = TElPGPSignature.Digest(Hash, S.GetSignatureTrailer());
			byte[] Sig = S.GetSignature();
			try
			{
				if (Key.GetKey() is RsaKeyParameters)
				{
					Org.BouncyCastle.Crypto.Encodings.Pkcs1Encoding E = new Org.BouncyCastle.Crypto.Encodings.Pkcs1Encoding(new Org.BouncyCastle.Crypto.Engines.RsaBlindedEngine());
					E.Init(false, Key.GetKey());
					return SBUtils.__Global.CompareContent(E.ProcessBlock(Sig, 0, Sig.Length), TElPGPSignature.DigestInfo((int)S.HashAlgorithm, D));
				}
				if (Key.GetKey() is DsaPublicKeyParameters)
				{
					Org.BouncyCastle.Asn1.Asn1Sequence RS = Org.BouncyCastle.Asn1.Asn1Sequence.GetInstance(Sig);
					Org.BouncyCastle.Crypto.Signers.DsaSigner V = new Org.BouncyCastle.Crypto.Signers.DsaSigner();
					V.Init(false, Key.GetKey());
					return V.VerifySignature(D, Org.BouncyCastle.Asn1.DerInteger.GetInstance(RS[0]).Value, Org.BouncyCastle.Asn1.DerInteger.GetInstance(RS[1]).Value);
				}
			}
			catch (Org.BouncyCastle.Crypto.InvalidCipherTextException)
			{
			}
			return false;
		}
	}
}
