using System;
using System.Collections.Generic;
using System.IO;

using SBPGPExceptions;
using Org.BouncyCastle.Bcpg.OpenPgp;

namespace SBPGPKeys
{
	/// <summary>
	/// A transferable public key (RFC 4880, 11.1): the primary key, its user IDs and its subkeys.
	/// </summary>
	public class TElPGPPublicKey : TElPGPCustomPublicKey
	{
		protected internal PgpPublicKeyRing FRing;
		protected internal List<TElPGPPublicSubkey> FSubkeys = new List<TElPGPPublicSubkey>();
		protected internal List<TElPGPUserID> FUserIDs = new List<TElPGPUserID>();
		protected internal TElPGPSecretKey FSecretKey;

		internal void SetRing(PgpPublicKeyRing Ring)
		{
			FRing = Ring;
			FSubkeys.Clear();
			FUserIDs.Clear();
			SetKey(Ring == null ? null : Ring.GetPublicKey());
			if (Ring == null)
				return;
			foreach (string ID in Ring.GetPublicKey().GetUserIds())
				FUserIDs.Add(new TElPGPUserID(ID));
			foreach (PgpPublicKey K in Ring.GetPublicKeys())
				if (!K.IsMasterKey)
				{
					TElPGPPublicSubkey Sub = new TElPGPPublicSubkey();
					Sub.SetKey(K);
					Sub.FOwner = this;
					FSubkeys.Add(Sub);
				}
		}

		/// <summary>
		/// Reads the first public key (binary or armoured) from the stream.
		/// </summary>
		public void LoadFromStream(Stream Stream)
		{
			foreach (object O in TElPGPKeyring.ReadObjects(Stream))
				if (O is PgpPublicKeyRing)
				{
					SetRing((PgpPublicKeyRing)O);
					return;
				}
			throw new EElPGPError("No public key found");
		}

		public override void SaveToStream(Stream Stream, bool Armor)
		{
			if (FRing == null)
				throw new EElPGPError("No key loaded");
			TElPGPKeyring.WritePackets(Stream, Armor, FRing.GetEncoded());
		}

		public override void AssignTo(TElPGPCustomPublicKey Dest)
		{
			if (Dest is TElPGPPublicKey)
			{
				(Dest as TElPGPPublicKey).SetRing(FRing);
				(Dest as TElPGPPublicKey).FSecretKey = FSecretKey;
			}
			else
				base.AssignTo(Dest);
		}

		/// <summary>
		/// The key (primary or subkey) that messages to this key are encrypted for: the first usable
		/// one that is not revoked, or null.
		/// </summary>
		internal PgpPublicKey EncryptionKey
		{
			get
			{
				foreach (PgpPublicKey K in FRing.GetPublicKeys())
					if (K.IsEncryptionKey && !K.IsRevoked())
						return K;
				return null;
			}
		}

		public int SubkeyCount
		{
			get { return FSubkeys.Count; }
		}

		public TElPGPPublicSubkey get_Subkeys(int Index)
		{
			return FSubkeys[Index];
		}

		public int UserIDCount
		{
			get { return FUserIDs.Count; }
		}

		public TElPGPUserID get_UserIDs(int Index)
		{
			return FUserIDs[Index];
		}

		/// <summary>
		/// The matching secret key when the keyring holding this key has one, else null.
		/// </summary>
		public TElPGPSecretKey SecretKey
		{
			get { return FSecretKey; }
		}
	}
}
