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
	}
}
