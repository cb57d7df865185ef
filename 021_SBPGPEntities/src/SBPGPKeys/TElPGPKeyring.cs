using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;

using SBUtils;
using SBPGPExceptions;
using Org.BouncyCastle.Bcpg;
using Org.BouncyCastle.Bcpg.OpenPgp;

namespace SBPGPKeys
{
	/// <summary>
	/// A set of public and secret keys, read from and written to key files (binary or armoured).
	/// A public key whose secret key is also held is linked to it (TElPGPPublicKey.SecretKey).
	/// </summary>
	public class TElPGPKeyring : TSBComponentBase
	{
		protected internal List<TElPGPPublicKey> FPublicKeys = new List<TElPGPPublicKey>();
		protected internal List<TElPGPSecretKey> FSecretKeys = new List<TElPGPSecretKey>();

		public TElPGPKeyring() : base()
		{
		}

		public TElPGPKeyring(Component AOwner) : base(AOwner)
		{
		}

		#region Packet input and output

		internal static byte[] KeyIDToBytes(long KeyID)
		{
			byte[] Result = new byte[8];
			for (int i = 7; i >= 0; i--)
			{
				Result[i] = (byte)KeyID;
				KeyID >>= 8;
			}
			return Result;
		}

		internal static long BytesToKeyID(byte[] KeyID)
		{
			long Result = 0;
			for (int i = 0; i < 8 && KeyID != null && i < KeyID.Length; i++)
				Result = (Result << 8) | KeyID[i];
			return Result;
		}

		/// <summary>
		/// All OpenPGP objects of the stream from its position on; armoured input may hold several
		/// armoured blocks one after another.
		/// </summary>
		internal static List<object> ReadObjects(Stream Stream)
		{
			List<object> Result = new List<object>();
			MemoryStream Data = new MemoryStream();
			Stream.CopyTo(Data);
			byte[] Bytes = Data.ToArray();
			string Text = SBUtils.__Global.StringOfBytes(Bytes);
			int Start = Text.IndexOf("-----BEGIN PGP ", StringComparison.Ordinal);
			try
			{
				if (Start < 0)
					ReadObjects(new MemoryStream(Bytes), Result);
				while (Start >= 0)
				{
					int Next = Text.IndexOf("-----BEGIN PGP ", Start + 1, StringComparison.Ordinal);
					int End = Next < 0 ? Bytes.Length : Next;
					ReadObjects(new ArmoredInputStream(new MemoryStream(Bytes, Start, End - Start)), Result);
					Start = Next;
				}
			}
			catch (IOException E)
			{
				throw new EElPGPError("Invalid OpenPGP data", E);
			}
			catch (PgpException E)
			{
				throw new EElPGPError("Invalid OpenPGP data", E);
			}
			return Result;
		}

		static void ReadObjects(Stream Stream, List<object> Result)
		{
			PgpObjectFactory Factory = new PgpObjectFactory(Stream);
			object O;
			while ((O = Factory.NextPgpObject()) != null)
				Result.Add(O);
		}

		/// <summary>
		/// Writes encoded packets, when Armor is set in an armoured block named after the first packet.
		/// </summary>
		internal static void WritePackets(Stream Stream, bool Armor, byte[] Packets)
		{
			if (!Armor)
			{
				Stream.Write(Packets, 0, Packets.Length);
				return;
			}
			MemoryStream Buf = new MemoryStream();
			using (ArmoredOutputStream Arm = new ArmoredOutputStream(Buf))
			{
				Arm.Write(Packets, 0, Packets.Length);
			}
			byte[] Text = Buf.ToArray();
			Stream.Write(Text, 0, Text.Length);
		}

		#endregion

		/// <summary>
		/// Reads keys from PublicStream and SecretStream (either may be null, and either may hold keys
		/// of both kinds). Clear empties the keyring first.
		/// </summary>
		public void Load(Stream PublicStream, Stream SecretStream, bool Clear)
		{
			if (Clear)
				this.Clear();
			foreach (Stream S in new Stream[] { PublicStream, SecretStream })
				if (S != null)
					foreach (object O in ReadObjects(S))
					{
						if (O is PgpPublicKeyRing)
						{
							TElPGPPublicKey K = new TElPGPPublicKey();
							K.SetRing((PgpPublicKeyRing)O);
							AddPublicKey(K);
						}
						else if (O is PgpSecretKeyRing)
						{
							TElPGPSecretKey K = new TElPGPSecretKey();
							K.SetRing((PgpSecretKeyRing)O);
							AddSecretKey(K);
						}
					}
		}

		/// <summary>
		/// Writes the public keys to PublicStream and the secret keys to SecretStream; a null stream
		/// is skipped.
		/// </summary>
		public void Save(Stream PublicStream, Stream SecretStream, bool Armor)
		{
			if (PublicStream != null && FPublicKeys.Count > 0)
			{
				MemoryStream Buf = new MemoryStream();
				foreach (TElPGPPublicKey K in FPublicKeys)
					K.SaveToStream(Buf, false);
				WritePackets(PublicStream, Armor, Buf.ToArray());
			}
			if (SecretStream != null && FSecretKeys.Count > 0)
			{
				MemoryStream Buf = new MemoryStream();
				foreach (TElPGPSecretKey K in FSecretKeys)
					K.SaveToStream(Buf, false);
				WritePackets(SecretStream, Armor, Buf.ToArray());
			}
		}

		/// <summary>
		/// Adds the key, or replaces the one with the same key ID; the key is linked to a secret key
		/// with its ID.
		/// </summary>
		public int AddPublicKey(TElPGPPublicKey Key)
		{
			int Index = FPublicKeys.FindIndex(K => K.FKey.KeyId == Key.FKey.KeyId);
			if (Index >= 0)
				FPublicKeys[Index] = Key;
			else
			{
				FPublicKeys.Add(Key);
				Index = FPublicKeys.Count - 1;
			}
			foreach (TElPGPSecretKey S in FSecretKeys)
				if (S.FKey.KeyId == Key.FKey.KeyId)
					Key.FSecretKey = S;
			return Index;
		}

		/// <summary>
		/// Adds the secret key and, unless already held, its public key.
		/// </summary>
		public int AddSecretKey(TElPGPSecretKey Key)
		{
			int Index = FSecretKeys.FindIndex(K => K.FKey.KeyId == Key.FKey.KeyId);
			if (Index >= 0)
				FSecretKeys[Index] = Key;
			else
			{
				FSecretKeys.Add(Key);
				Index = FSecretKeys.Count - 1;
			}
			int PubIndex = FPublicKeys.FindIndex(K => K.FKey.KeyId == Key.FKey.KeyId);
			if (PubIndex < 0)
				FPublicKeys.Add(Key.PublicKey);
			else
				FPublicKeys[PubIndex].FSecretKey = Key;
			return Index;
		}

		public void Clear()
		{
			FPublicKeys.Clear();
			FSecretKeys.Clear();
		}

		/// <summary>
		/// Adds every key of this keyring to Keyring.
		/// </summary>
		public void ExportTo(TElPGPKeyring Keyring)
		{
			foreach (TElPGPSecretKey K in FSecretKeys)
				Keyring.AddSecretKey(K);
			foreach (TElPGPPublicKey K in FPublicKeys)
				Keyring.AddPublicKey(K);
		}

		/// <summary>
		/// The public key or subkey with the given fingerprint, or null.
		/// </summary>
		public TElPGPCustomPublicKey FindPublicKeyByFP(byte[] FP)
		{
			foreach (TElPGPPublicKey K in FPublicKeys)
			{
				if (SBUtils.__Global.CompareContent(K.KeyFP(), FP))
					return K;
				foreach (TElPGPPublicSubkey Sub in K.FSubkeys)
					if (SBUtils.__Global.CompareContent(Sub.KeyFP(), FP))
						return Sub;
			}
			return null;
		}

		/// <summary>
		/// The public key holding a key or subkey with the given eight-byte ID, or null.
		/// </summary>
		public TElPGPPublicKey FindPublicKeyByID(byte[] KeyID)
		{
			long ID = BytesToKeyID(KeyID);
			foreach (TElPGPPublicKey K in FPublicKeys)
				if (K.FRing.GetPublicKey(ID) != null)
					return K;
			return null;
		}

		/// <summary>
		/// The secret key or subkey with the given eight-byte ID, or null.
		/// </summary>
		public TElPGPCustomSecretKey FindSecretKeyByID(byte[] KeyID)
		{
			long ID = BytesToKeyID(KeyID);
			foreach (TElPGPSecretKey K in FSecretKeys)
			{
				TElPGPCustomSecretKey Found = K.FindByKeyID(ID);
				if (Found != null)
					return Found;
			}
			return null;
		}

		public int PublicCount
		{
			get { return FPublicKeys.Count; }
		}

		public int SecretCount
		{
			get { return FSecretKeys.Count; }
		}

		public TElPGPPublicKey[] PublicKeys
		{
			get { return FPublicKeys.ToArray(); }
		}

		public TElPGPSecretKey[] SecretKeys
		{
			get { return FSecretKeys.ToArray(); }
		}

		public TElPGPPublicKey get_PublicKeys(int Index)
		{
			return FPublicKeys[Index];
		}

		public TElPGPSecretKey get_SecretKeys(int Index)
		{
			return FSecretKeys[Index];
		}
	}
}
