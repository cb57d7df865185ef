using System;
using System.Collections.Generic;
using System.IO;

using SBUtils;
using SBPGPEntities;
using SBPGPExceptions;
using Org.BouncyCastle.Bcpg;
using Org.BouncyCastle.Bcpg.OpenPgp;

namespace SBPGPKeys
{
	/// <summary>
	/// An OpenPGP signature packet (RFC 4880, 5.2) and its hashed subpackets.
	/// </summary>
	public class TElPGPSignature : TSBDisposableBase
	{
		protected internal PgpSignature FSignature;
		protected internal List<TElPGPSignatureSubpacket> FSubpackets = new List<TElPGPSignatureSubpacket>();

		public TElPGPSignature()
		{
		}

		internal TElPGPSignature(PgpSignature Signature)
		{
			SetSignature(Signature);
		}

		internal void SetSignature(PgpSignature Signature)
		{
			FSignature = Signature;
			FSubpackets.Clear();
			PgpSignatureSubpacketVector Hashed = Signature.GetHashedSubPackets();
			if (Hashed == null)
				return;
			foreach (SignatureSubpacket S in Hashed.ToArray())
			{
				TElPGPSignatureSubpacket Sub = TElPGPSignatureSubpacket.CreateByType((int)S.SubpacketType);
				byte[] Data = S.GetData();
				Sub.FIsCritical = S.IsCritical();
				Sub.LoadFromBuffer(Data, Data.Length);
				FSubpackets.Add(Sub);
			}
		}

		internal PgpSignature Signature
		{
			get
			{
				if (FSignature == null)
					throw new EElPGPError("No signature loaded");
				return FSignature;
			}
		}

		/// <summary>
		/// Reads the first signature packet (binary or armoured) from the stream.
		/// </summary>
		public void LoadFromStream(Stream Stream)
		{
			foreach (object O in TElPGPKeyring.ReadObjects(Stream))
				if (O is PgpSignatureList && ((PgpSignatureList)O).Count > 0)
				{
					SetSignature(((PgpSignatureList)O)[0]);
					return;
				}
			throw new EElPGPError("No signature found");
		}

		public void SaveToStream(Stream Stream)
		{
			Signature.Encode(Stream);
		}

		public byte[] SignerKeyID()
		{
			return TElPGPKeyring.KeyIDToBytes(Signature.KeyId);
		}

		public int SignatureClass
		{
			get { return Signature.SignatureType; }
		}

		public int HashAlgorithm
		{
			get { return (int)Signature.HashAlgorithm; }
		}

		public DateTime CreationTime
		{
			get { return Signature.CreationTime; }
		}

		public int SubpacketCount
		{
			get { return FSubpackets.Count; }
		}

		public TElPGPSignatureSubpacket get_Subpackets(int Index)
		{
			return FSubpackets[Index];
		}
	

		/// <summary>
		/// The digest a v4 signature signs: Hash (fed with the signed data) continued with the
		/// signature's trailer (RFC 4880, 5.2.4) and finished.
		/// </summary>
		internal static byte[] Digest(SBHashFunction.TElHashFunction Hash, byte[] Trailer)
		{
			Hash.Update(Trailer, 0, Trailer.Length);
			return Hash.Finish();
		}

		/// <summary>The OpenPGP number of an SB digest algorithm, or -1.</summary>
		internal static int PGPHashAlgorithm(int Algorithm)
		{
			for (int i = 1; i <= 11; i++)
				if (SBPGPUtils.__Global.TranslateMDAlgorithmFromPGP(i) == Algorithm)
					return i;
			return -1;
		}

		/// <summary>The DER DigestInfo of Digest under the OpenPGP hash algorithm (PKCS #1 v1.5 signatures).</summary>
		internal static byte[] DigestInfo(int PGPHash, byte[] Digest)
		{
			string Oid = Org.BouncyCastle.Security.DigestUtilities.GetObjectIdentifier(PgpUtilities.GetDigestName((HashAlgorithmTag)PGPHash)).Id;
			return new Org.BouncyCastle.Asn1.X509.DigestInfo(new Org.BouncyCastle.Asn1.X509.AlgorithmIdentifier(new Org.BouncyCastle.Asn1.DerObjectIdentifier(Oid), Org.BouncyCastle.Asn1.DerNull.Instance), Digest).GetDerEncoded();
		}
	}
}
