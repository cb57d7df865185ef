using System;
using System.Collections.Generic;
using System.IO;

using SBUtils;
using SBPGPExceptions;
using Org.BouncyCastle.Bcpg.OpenPgp;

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
	}
}
