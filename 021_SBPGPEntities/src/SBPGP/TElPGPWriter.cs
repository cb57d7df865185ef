using System;
using System.Collections.Generic;
using System.IO;

using SBUtils;
using SBStringList;
using SBPGPConstants;
using SBPGPExceptions;
using SBPGPKeys;
using Org.BouncyCastle.Bcpg;
using Org.BouncyCastle.Bcpg.OpenPgp;
using Org.BouncyCastle.Security;

namespace SBPGP
{
	/// <summary>
	/// Writes OpenPGP messages (RFC 4880): detached signatures, and data encrypted for the keys of
	/// EncryptingKeys and/or for Passphrases, optionally signed by the keys of SigningKeys and
	/// compressed. Output is armoured (with ArmorHeaders) when Armor is set. Secret keys are unlocked
	/// with their Passphrase, else with what OnKeyPassphrase gives.
	/// </summary>
	public class TElPGPWriter : TSBComponentBase
	{
		protected internal bool FArmor = true;
		protected internal TElStringList FArmorHeaders = new TElStringList();
		protected internal bool FCompress;
		protected internal int FCompressionAlgorithm;
		protected internal int FHashAlgorithm;
		protected internal int FSymmetricKeyAlgorithm = SBPGPConstants.__Global.SB_PGP_ALGORITHM_SK_CAST5;
		protected internal TSBPGPProtectionType FProtection = TSBPGPProtectionType.ptNormal;
		protected internal TSBPGPEncryptionType FEncryptionType = TSBPGPEncryptionType.etPublicKey;
		protected internal TElStringList FPassphrases = new TElStringList();
		protected internal TElPGPKeyring FEncryptingKeys;
		protected internal TElPGPKeyring FSigningKeys;
		protected internal TSBPGPKeyPassphraseEvent FOnKeyPassphrase;

		HashAlgorithmTag HashTag
		{
			get { return FHashAlgorithm == 0 ? HashAlgorithmTag.Sha256 : (HashAlgorithmTag)FHashAlgorithm; }
		}

		/// <summary>
		/// The OpenPGP name of the hash used ("pgp-sha256"), as PGP/MIME's micalg parameter gives it.
		/// </summary>
		public string HashAlgorithmName
		{
			get { return "pgp-" + HashTag.ToString().ToLowerInvariant(); }
		}

		/// <summary>
		/// A signature generator for each signing key, unlocked.
		/// </summary>
		List<PgpSignatureGenerator> SignatureGenerators(int SignatureType)
		{
			List<PgpSignatureGenerator> Result = new List<PgpSignatureGenerator>();
			if (FSigningKeys == null || FSigningKeys.SecretCount == 0)
				throw new EElPGPError("No signing keys");
			foreach (TElPGPSecretKey Key in FSigningKeys.FSecretKeys)
			{
				TElPGPCustomSecretKey Signing = Key.Key.IsSigningKey ? (TElPGPCustomSecretKey)Key : null;
				foreach (TElPGPSecretSubkey Sub in Key.FSubkeys)
					if (Signing == null && Sub.Key.IsSigningKey)
						Signing = Sub;
				if (Signing == null)
					throw new EElPGPError("The key " + SBPGPUtils.__Global.KeyID2Str(Key.KeyID(), false) + " can't sign");
				PgpSignatureGenerator Gen = new PgpSignatureGenerator(Signing.Key.PublicKey.Algorithm, HashTag);
				Gen.InitSign(SignatureType, Unlock(Signing));
				Result.Add(Gen);
			}
			return Result;
		}

		PgpPrivateKey Unlock(TElPGPCustomSecretKey Key)
		{
			while (!Key.PassphraseValid())
			{
				string Passphrase = Key.Passphrase;
				bool Cancel = FOnKeyPassphrase == null;
				if (!Cancel)
					FOnKeyPassphrase(this, Key, ref Passphrase, ref Cancel);
				if (Cancel)
					throw new EElPGPError("No valid passphrase for the key " + SBPGPUtils.__Global.KeyID2Str(Key.KeyID(), false));
				Key.Passphrase = Passphrase;
			}
			return Key.GetPrivateKey();
		}

		Stream OpenOutput(Stream Dest)
		{
			if (!FArmor)
				return Dest;
			ArmoredOutputStream Arm = new ArmoredOutputStream(Dest);
			Arm.ResetHeaders();
			for (int i = 0; i < FArmorHeaders.Count; i++)
			{
				string Line = FArmorHeaders.get_Strings(i);
				int Colon = Line.IndexOf(':');
				if (Colon > 0)
					Arm.AddHeader(Line.Substring(0, Colon).Trim(), Line.Substring(Colon + 1).Trim());
			}
			return Arm;
		}

		static byte[] ReadAll(Stream Source)
		{
			MemoryStream Data = new MemoryStream();
			Source.CopyTo(Data);
			return Data.ToArray();
		}

		/// <summary>
		/// Writes a detached signature of Source by every signing key (RFC 4880, 11.4).
		/// </summary>
		public void SignDetached(Stream Source, Stream Dest)
		{
			byte[] Data = ReadAll(Source);
			List<PgpSignatureGenerator> Gens = SignatureGenerators(PgpSignature.BinaryDocument);
			Stream Output = OpenOutput(Dest);
			BcpgOutputStream Bcpg = new BcpgOutputStream(Output);
			foreach (PgpSignatureGenerator Gen in Gens)
			{
				Gen.Update(Data, 0, Data.Length);
				Gen.Generate().Encode(Bcpg);
			}
			Bcpg.Flush();
			if (Output != Dest)
				Output.Dispose();
		}

		/// <summary>
		/// Encrypts Source, signed first by every signing key when Sign is set and compressed when
		/// Compress is set, for the keys of EncryptingKeys and/or for Passphrases.
		/// </summary>
		public void Encrypt(Stream Source, Stream Dest, bool Sign)
		{
			byte[] Data = ReadAll(Source);
			List<PgpSignatureGenerator> Gens = Sign ? SignatureGenerators(PgpSignature.BinaryDocument) : new List<PgpSignatureGenerator>();
			PgpEncryptedDataGenerator Enc = new PgpEncryptedDataGenerator((SymmetricKeyAlgorithmTag)FSymmetricKeyAlgorithm,
				FProtection != TSBPGPProtectionType.ptLow && FProtection != TSBPGPProtectionType.ptNone, new SecureRandom());
			int Methods = 0;
			if (FEncryptionType != TSBPGPEncryptionType.etPassphrase && FEncryptingKeys != null)
				foreach (TElPGPPublicKey Key in FEncryptingKeys.FPublicKeys)
				{
					PgpPublicKey EncKey = Key.EncryptionKey;
					if (EncKey == null)
						throw new EElPGPError("The key " + SBPGPUtils.__Global.KeyID2Str(Key.KeyID(), false) + " can't encrypt");
					Enc.AddMethod(EncKey);
					Methods++;
				}
			if (FEncryptionType != TSBPGPEncryptionType.etPublicKey)
				for (int i = 0; i < FPassphrases.Count; i++)
				{
					Enc.AddMethod(FPassphrases.get_Strings(i).ToCharArray(), HashAlgorithmTag.Sha256);
					Methods++;
				}
			if (Methods == 0)
				throw new EElPGPError("No recipients to encrypt for");
			Stream Output = OpenOutput(Dest);
			Stream EncOut = Enc.Open(Output, new byte[1 << 16]);
			PgpCompressedDataGenerator Comp = null;
			Stream Target = EncOut;
			if (FCompress)
			{
				Comp = new PgpCompressedDataGenerator(FCompressionAlgorithm == 0 ? CompressionAlgorithmTag.Zip : (CompressionAlgorithmTag)FCompressionAlgorithm);
				Target = Comp.Open(EncOut);
			}
			BcpgOutputStream Bcpg = new BcpgOutputStream(Target);
			for (int i = 0; i < Gens.Count; i++)
				Gens[i].GenerateOnePassVersion(i < Gens.Count - 1).Encode(Bcpg);
			PgpLiteralDataGenerator Lit = new PgpLiteralDataGenerator();
			Stream LitOut = Lit.Open(Bcpg, PgpLiteralData.Binary, "", Data.Length, DateTime.UtcNow);
			LitOut.Write(Data, 0, Data.Length);
			Lit.Close();
			for (int i = Gens.Count - 1; i >= 0; i--)
			{
				Gens[i].Update(Data, 0, Data.Length);
				Gens[i].Generate().Encode(Bcpg);
			}
			if (Comp != null)
				Comp.Close();
			EncOut.Dispose();
			if (Output != Dest)
				Output.Dispose();
		}

		public override void Destroy()
		{
			base.Destroy();
		}

		public bool Armor { get { return FArmor; } set { FArmor = value; } }
		public TElStringList ArmorHeaders { get { return FArmorHeaders; } set { FArmorHeaders.Assign(value); } }
		public bool Compress { get { return FCompress; } set { FCompress = value; } }
		public int CompressionAlgorithm { get { return FCompressionAlgorithm; } set { FCompressionAlgorithm = value; } }
		public int HashAlgorithm { get { return FHashAlgorithm; } set { FHashAlgorithm = value; } }
		public int SymmetricKeyAlgorithm { get { return FSymmetricKeyAlgorithm; } set { FSymmetricKeyAlgorithm = value; } }
		public TSBPGPProtectionType Protection { get { return FProtection; } set { FProtection = value; } }
		public TSBPGPEncryptionType EncryptionType { get { return FEncryptionType; } set { FEncryptionType = value; } }
		public TElStringList Passphrases { get { return FPassphrases; } set { FPassphrases.Assign(value); } }
		public TElPGPKeyring EncryptingKeys { get { return FEncryptingKeys; } set { FEncryptingKeys = value; } }
		public TElPGPKeyring SigningKeys { get { return FSigningKeys; } set { FSigningKeys = value; } }
		public TSBPGPKeyPassphraseEvent OnKeyPassphrase { get { return FOnKeyPassphrase; } set { FOnKeyPassphrase = value; } }
	}
}
