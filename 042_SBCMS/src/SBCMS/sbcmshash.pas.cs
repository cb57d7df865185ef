/*
 * Holds a hash algorithm, its parameters and a hash value, and maps them to and from an ASN.1
 * SEQUENCE of an AlgorithmIdentifier followed by an OCTET STRING. LoadFromTag checks the shape
 * before reading anything. Clear resets the algorithm to 32767 and empties both buffers.
 */
namespace SBCMS {
	using System.Runtime.InteropServices;
	using SBPKCS7;
	using SBUtils;
	using SBASN1Tree;
	
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElCMSHash : TSBDisposableBase
	{
		protected internal int FHashAlgorithm;
		protected internal byte[] FHashAlgorithmParams;
		protected internal byte[] FHashValue;
		
		/// <summary>
		/// Rewrites Tag in place as a SEQUENCE. The algorithm is written as the OID that
		/// GetOIDByAlgorithm returns for FHashAlgorithm, followed by the hash bytes.
		/// </summary>
		protected internal void SaveToTag(TElASN1ConstrainedTag Tag)
		{
			Tag.TagId = (int)SBASN1.__Global.SB_ASN1_SEQUENCE;
			TElASN1ConstrainedTag aux = Tag.GetField(Tag.AddField(true)) as TElASN1ConstrainedTag;
			SBPKCS7.__Global.SaveAlgorithmIdentifier(aux, SBConstants.__Global.GetOIDByAlgorithm(FHashAlgorithm), FHashAlgorithmParams, 0);
			TElASN1SimpleTag aux1 = Tag.GetField(Tag.AddField(false)) as TElASN1SimpleTag;
			aux1.TagId = (int)SBASN1.__Global.SB_ASN1_OCTETSTRING;
			aux1.Content = FHashValue;
		}
		
		protected internal void LoadFromTag(TElASN1ConstrainedTag Tag)
		{
			// Requires exactly two fields, a constructed SEQUENCE and then a primitive OCTET
			// STRING. Any other shape raises EElCMSError before any field of this object changes.
			if (Tag.TagId != (int)SBASN1.__Global.SB_ASN1_SEQUENCE || Tag.Count != 2 || !Tag.GetField(0).CheckType((int)SBASN1.__Global.SB_ASN1_SEQUENCE, true) || !Tag.GetField(1).CheckType((int)SBASN1.__Global.SB_ASN1_OCTETSTRING, false))
				throw new EElCMSError("Invalid other hash");
			
			TElASN1ConstrainedTag algorithmTag = Tag.GetField(0) as TElASN1ConstrainedTag;
			TElASN1SimpleTag hashTag = Tag.GetField(1) as TElASN1SimpleTag;
			byte[] oid = null;
			SBPKCS7.__Global.ProcessAlgorithmIdentifier(algorithmTag, ref oid, ref FHashAlgorithmParams, false);
			// Whatever GetAlgorithmByOID returns for the OID is stored, with no further check
			// here.
			FHashAlgorithm = SBConstants.__Global.GetAlgorithmByOID(oid, false);
			// The hash is cloned so this object does not share the tag's buffer.
			FHashValue = (byte[])(hashTag.Content).Clone();
		}

		public TElCMSHash() : base()
		{
		}

		public void Clear()
		{
			// Only Clear sets these values. The constructor leaves both buffers null and the
			// algorithm 0.
			FHashAlgorithm = 32767;
			FHashAlgorithmParams = SBUtils.__Global.EmptyBuffer;
			FHashValue = SBUtils.__Global.EmptyBuffer;
		}

		public int HashAlgorithm
		{
			get
			{
				return FHashAlgorithm;
			}
			set
			{
				FHashAlgorithm = value;
			}
		}

		public byte[] HashAlgorithmParams
		{
			get
			{
				return FHashAlgorithmParams;
			}
			set
			{
				FHashAlgorithmParams = value;
			}
		}

		public byte[] HashValue
		{
			get
			{
				return FHashValue;
			}
			set
			{
				FHashValue = value;
			}
		}
	}
}
