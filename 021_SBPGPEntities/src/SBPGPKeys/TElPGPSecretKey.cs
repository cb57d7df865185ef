using System;
using System.Collections.Generic;
using System.IO;

using SBPGPExceptions;
using Org.BouncyCastle.Bcpg.OpenPgp;

namespace SBPGPKeys
{
	/// <summary>
	/// A transferable secret key (RFC 4880, 11.2): the primary secret key, its subkeys and the public
	/// key they belong to.
	/// </summary>
	public class TElPGPSecretKey : TElPGPCustomSecretKey
	{
		protected internal PgpSecretKeyRing FRing;
		protected internal TElPGPPublicKey FPublicKey;
		protected internal List<TElPGPSecretSubkey> FSubkeys = new List<TElPGPSecretSubkey>();

		internal void SetRing(PgpSecretKeyRing Ring)
		{
			FRing = Ring;
			FKey = Ring == null ? null : Ring.GetSecretKey();
			FSubkeys.Clear();
			FPublicKey = null;
			if (Ring == null)
				return;
			MemoryStream Pub = new MemoryStream();
			foreach (PgpPublicKey K in Ring.GetPublicKeys())
				K.Encode(Pub);
			FPublicKey = new TElPGPPublicKey();
			FPublicKey.SetRing(new PgpPublicKeyRing(Pub.ToArray()));
			FPublicKey.FSecretKey = this;
			foreach (PgpSecretKey K in Ring.GetSecretKeys())
				if (!K.IsMasterKey)
				{
					TElPGPSecretSubkey Sub = new TElPGPSecretSubkey();
					Sub.FKey = K;
					foreach (TElPGPPublicSubkey P in FPublicKey.FSubkeys)
						if (P.FKey.KeyId == K.KeyId)
							Sub.FPublicKey = P;
					FSubkeys.Add(Sub);
				}
		}

		/// <summary>
		/// The secret key or subkey with the given key ID, or null.
		/// </summary>
		internal TElPGPCustomSecretKey FindByKeyID(long KeyID)
		{
			if (FKey != null && FKey.KeyId == KeyID)
				return this;
			foreach (TElPGPSecretSubkey Sub in FSubkeys)
				if (Sub.FKey.KeyId == KeyID)
					return Sub;
			return null;
		}

		public void LoadFromStream(Stream Stream)
		{
			foreach (object O in TElPGPKeyring.ReadObjects(Stream))
				if (O is PgpSecretKeyRing)
				{
					SetRing((PgpSecretKeyRing)O);
					return;
				}
			throw new EElPGPError("No secret key found");
		}

		public override void SaveToStream(Stream Stream, bool Armor)
		{
			if (FRing == null)
				throw new EElPGPError("No key loaded");
			TElPGPKeyring.WritePackets(Stream, Armor, FRing.GetEncoded());
		}

		public override void AssignTo(TElPGPCustomSecretKey Dest)
		{
			if (Dest is TElPGPSecretKey)
			{
				(Dest as TElPGPSecretKey).SetRing(FRing);
				Dest.FPassphrase = FPassphrase;
			}
			else
				base.AssignTo(Dest);
		}

		public TElPGPPublicKey PublicKey
		{
			get { return FPublicKey; }
		}

		public int SubkeyCount
		{
			get { return FSubkeys.Count; }
		}

		public TElPGPSecretSubkey get_Subkeys(int Index)
		{
			return FSubkeys[Index];
		}
	}
}
