/*
 * Parses the signed timestamp token a TSP client receives. ParseCMS can first verify the CMS
 * wrapper through the message verifier. It then walks the signed content as ASN.1 and fills the
 * inherited timestamp fields, plus the message imprint, response nonce and accuracy. The verifier
 * is created once in the constructor and also backs the Certificates property, while FOwner
 * supplies the IncludeCertificates setting that decides whether one verification result is
 * tolerated. HashedData and HashAlgorithm reparse the saved imprint on every read, so they only
 * give results after ParseCMS has stored an imprint.
 */
using System;

using SBUtils;
using SBConstants;
using SBStrUtils;
using SBRDN;
using SBASN1;
using SBASN1Tree;
using SBX509;
using SBX509Ext;
using SBTSPCommon;
using SBMessages;
using SBRandom;
using SBCustomCertStorage;

namespace SBTSPClient {
	/* TElClientTSPInfo */
	[System.ComponentModel.ToolboxItem(false)]
	public partial class TElClientTSPInfo : TElTSPInfo
	{
		/// <summary>
		/// Expected to be the TElCustomTSPClient that owns this info, because ParseCMS casts it to
		/// read IncludeCertificates.
		/// </summary>
		protected internal object FOwner;
		protected internal object FVerifier;
		/// <summary>
		/// Holds the DER encoding of the whole message imprint SEQUENCE, not just the digest.
		/// </summary>
		protected internal byte[] FMessageImprint;
		protected internal byte[] FResponseNonce;
		protected internal byte[] FCMS;
		protected internal TElCustomCertStorage GetCertificates()
		{
			return (FVerifier as TElMessageVerifier).Certificates;
		}
		
		/// <summary>
		/// Frees the TSA name only on explicit disposal, and the finally block still disposes the
		/// base class if freeing it throws.
		/// </summary>
		protected override void Dispose(bool Disposing)
		{
			if (!FDisposed)
			{
				try
				{
					if (Disposing)
					{
						object tmpobj = FTSAName;
						SBUtils.__Global.FreeAndNil(ref tmpobj);
						FTSAName = tmpobj as TElGeneralName;
					}
				}
				finally
				{
					base.Dispose(Disposing);
				}
			}
		}

		public TElClientTSPInfo()
		 : base()
		{
			FVerifier = new TElMessageVerifier(null);
		}
		
		public int ParseCMS(byte[] CMSData)
		{
			int result = ParseCMS(CMSData, false);
			return result;
		}
		
		/// <summary>
		/// Returns 0 on success and -1 when the content lacks the expected shape or parsing throws.
		/// Otherwise it returns the verifier's own code. With NoOuterInfo true, CMSData is taken as
		/// the signed content itself and nothing is verified.
		/// </summary>
		public int ParseCMS(byte[] CMSData, bool NoOuterInfo)
		{
			byte[] Content = null;
			// A copy of the raw input is kept in CMS even when parsing later fails.
			FCMS = SBUtils.__Global.CloneBuffer(CMSData);
			if (!NoOuterInfo)
			{
				int ToBeSignedDataStart = 0;
				SBUtils.__Global.SetLength(ref Content, 0);
				int ret = (FChecked ? (FVerifier as TElMessageVerifier).VerifyChecked(CMSData, ref Content, ref ToBeSignedDataStart) : (FVerifier as TElMessageVerifier).Verify(CMSData, ref Content, ref ToBeSignedDataStart));
				// Only result 8196 leads on: the verifier is called again with Content sized to
				// ToBeSignedDataStart from the first call. Any other first result is returned
				// unchanged.
				if (ret == 8196)
				{
					SBUtils.__Global.SetLength(ref Content, ToBeSignedDataStart);
					ret = (FChecked ? (FVerifier as TElMessageVerifier).VerifyChecked(CMSData, ref Content, ref ToBeSignedDataStart) : (FVerifier as TElMessageVerifier).Verify(CMSData, ref Content, ref ToBeSignedDataStart));
					// A nonzero second result is returned, except 8194 while the owner's
					// IncludeCertificates is off, which is accepted so parsing continues.
					if (ret != 0 && 
						!(!(FOwner as TElCustomTSPClient).IncludeCertificates && ret == 8194))
						return ret;
					SBUtils.__Global.SetLength(ref Content, ToBeSignedDataStart);
				}
				else
					return ret;
			}
			else
				Content = CMSData;
			int result_ = -1;
			try
			{
				TElASN1ConstrainedTag ASN1 = new TElASN1ConstrainedTag();
				bool Loaded;
				try
				{
					Loaded = ASN1.LoadFromBuffer(Content);
				}
				catch
				{
					Loaded = false;
				}
				if (!Loaded)
					return result_;
				if (ASN1.Count == 0)
					return result_;
				// The content must start with a SEQUENCE (tag 48) of at least five fields: an
				// INTEGER version equal to 1, an OBJECT IDENTIFIER (tag 6), the imprint SEQUENCE,
				// an INTEGER serial number and a GeneralizedTime (tag 24).
				if (!ASN1.GetField(0).CheckType(48, true))
					return result_;
				TElASN1ConstrainedTag TSPInfo = (ASN1.GetField(0) as TElASN1ConstrainedTag);
				if (TSPInfo.Count < 5)
					return result_;
				if (!TSPInfo.GetField(0).CheckType(2, false))
					return result_;
				TElASN1SimpleTag Tag = (TSPInfo.GetField(0) as TElASN1SimpleTag);
				if (SBASN1Tree.__Global.ASN1ReadInteger(Tag) != 1)
					return result_;
				if (!TSPInfo.GetField(1).CheckType(6, false))
					return result_;
				if (!TSPInfo.GetField(2).CheckType(48, true))
					return result_;
				TElASN1ConstrainedTag imprint = (TSPInfo.GetField(2) as TElASN1ConstrainedTag);
				// The first save into an empty buffer with j at 0 leaves the needed size in j. The
				// buffer is then resized to j and the imprint written again.
				int j = 0;
				SBUtils.__Global.SetLength(ref FMessageImprint, j);
				imprint.SaveToBuffer(ref FMessageImprint, ref j);
				SBUtils.__Global.SetLength(ref FMessageImprint, j);
				imprint.SaveToBuffer(ref FMessageImprint, ref j);
				if (!TSPInfo.GetField(3).CheckType(2, false))
					return result_;
				Tag = (TSPInfo.GetField(3) as TElASN1SimpleTag);
				// The serial number is kept as raw INTEGER content bytes, not converted to a
				// number.
				FSerialNumber = Tag.Content;
				if (!TSPInfo.GetField(4).CheckType(24, false))
					return result_;
				Tag = (TSPInfo.GetField(4) as TElASN1SimpleTag);
				FTime = SBUtils.__Global.GeneralizedTimeToDateTime(SBUtils.__Global.StringOfBytes(Tag.Content));
				// Fields from index 5 on are optional and are checked in this order. A field with
				// any other tag leaves i in place, so nothing after it is read, and the result is
				// still 0.
				int i = 5;
				// Optional results are reset first, so values from an earlier parse do not survive
				// when these fields are absent.
				FResponseNonce = SBUtils.__Global.EmptyBuffer;
				FAccuracySet = false;
				FAccuracySec = 0;
				FAccuracyMilli = 0;
				FAccuracyMicro = 0;
				// The accuracy sequence holds an optional INTEGER of seconds, then optional [0]
				// (128) milliseconds and [1] (129) microseconds, read only in that order. For
				// example, a sequence holding just [0] 5 gives sec 0, milli 5, micro 0, and
				// AccuracySet becomes true even for an empty sequence.
				if ((i < TSPInfo.Count) && TSPInfo.GetField(i).CheckType(48, true))
				{
					imprint = (TSPInfo.GetField(i) as TElASN1ConstrainedTag);
					FAccuracySet = true;
					int j2 = 0;
					if ((j2 < imprint.Count) && imprint.GetField(j2).CheckType(2, false))
					{
						Tag = (imprint.GetField(j2) as TElASN1SimpleTag);
						FAccuracySec = SBASN1Tree.__Global.ASN1ReadInteger(Tag);
						j2++;
					}
					if ((j2 < imprint.Count) && imprint.GetField(j2).CheckType(128, false))
					{
						Tag = (imprint.GetField(j2) as TElASN1SimpleTag);
						FAccuracyMilli = SBASN1Tree.__Global.ASN1ReadInteger(Tag);
						j2++;
					}
					if ((j2 < imprint.Count) && imprint.GetField(j2).CheckType(129, false))
					{
						Tag = (imprint.GetField(j2) as TElASN1SimpleTag);
						FAccuracyMicro = SBASN1Tree.__Global.ASN1ReadInteger(Tag);
					}
					i++;
				}
				// A BOOLEAN at this position is skipped without storing its value.
				if ((i < TSPInfo.Count) && TSPInfo.GetField(i).CheckType(1, false))
					i++;
				if ((i < TSPInfo.Count) && TSPInfo.GetField(i).CheckType(2, false))
				{
					Tag = (TSPInfo.GetField(i) as TElASN1SimpleTag);
					FResponseNonce = Tag.Content;
					i++;
				}
				// A constructed context [0] field (160) holds the TSA name. Any earlier name is
				// freed and replaced with one loaded from the first element inside it.
				if ((i < TSPInfo.Count) && TSPInfo.GetField(i).CheckType(160, true))
				{
					imprint = (TSPInfo.GetField(i) as TElASN1ConstrainedTag);
					if (FTSAName != null)
					{
						object tmpobj = FTSAName;
						SBUtils.__Global.FreeAndNil(ref tmpobj);
						FTSAName = tmpobj as TElGeneralName;
					}
					FTSAName = new TElGeneralName();
					FTSAName.LoadFromTag(imprint.GetField(0));
					FTSANameSet = true;
				}
				return 0;
			}
			catch
			{
				return result_;
			}
		}
		
		public override TElTSPInfo.MetaClass GetMetaClass()
		{
			return MetaClass.Instance;
		}

		/// <summary>
		/// Exposes the inherited nonce unchanged; the nonce parsed from the token is in
		/// ResponseNonce.
		/// </summary>
		public override byte[] Nonce 
		{
			get
			{
				return FNonce;
			}
			set
			{
				FNonce = value;
			}
		}
		
		public TElCustomCertStorage Certificates { get { return GetCertificates(); } }
		
		public byte[] MessageImprint { get { return FMessageImprint; } }

		/// <summary>The digest the timestamp covers, from the message imprint.</summary>
		public byte[] HashedData { get { byte[] AlgOID, Hash; ReadMessageImprint(out AlgOID, out Hash); return Hash; } }

		/// <summary>The algorithm of that digest (SB_ALGORITHM_DGST_*).</summary>
		public int HashAlgorithm { get { byte[] AlgOID, Hash; ReadMessageImprint(out AlgOID, out Hash); return SBConstants.__Global.GetHashAlgorithmByOID(AlgOID); } }

		/// <summary>MessageImprint ::= SEQUENCE { hashAlgorithm AlgorithmIdentifier, hashedMessage OCTET STRING }.</summary>
		protected void ReadMessageImprint(out byte[] AlgOID, out byte[] Hash)
		{
			// Both outputs start empty, so any shape mismatch returns empty arrays instead of
			// throwing.
			AlgOID = SBUtils.__Global.EmptyArray();
			Hash = SBUtils.__Global.EmptyArray();
			SBASN1Tree.TElASN1ConstrainedTag Tag = new SBASN1Tree.TElASN1ConstrainedTag();
			try
			{
				if ((FMessageImprint == null) || !Tag.LoadFromBuffer(FMessageImprint, 0, FMessageImprint.Length) || (Tag.Count != 1) || !Tag.GetField(0).CheckType(SBASN1.__Global.SB_ASN1_SEQUENCE, true))
					return;
				SBASN1Tree.TElASN1ConstrainedTag Seq = (SBASN1Tree.TElASN1ConstrainedTag)Tag.GetField(0);
				// The imprint must have exactly two fields. An algorithm sequence without a
				// leading OID still yields the hash, with an empty OID.
				if ((Seq.Count != 2) || !Seq.GetField(0).CheckType(SBASN1.__Global.SB_ASN1_SEQUENCE, true) || !Seq.GetField(1).CheckType(SBASN1.__Global.SB_ASN1_OCTETSTRING, false))
					return;
				SBASN1Tree.TElASN1ConstrainedTag Alg = (SBASN1Tree.TElASN1ConstrainedTag)Seq.GetField(0);
				if ((Alg.Count > 0) && Alg.GetField(0).CheckType(SBASN1.__Global.SB_ASN1_OBJECT, false))
					AlgOID = ((SBASN1Tree.TElASN1SimpleTag)Alg.GetField(0)).Content;
				Hash = ((SBASN1Tree.TElASN1SimpleTag)Seq.GetField(1)).Content;
			}
			finally
			{
				// The temporary tree is freed on every path, including the early returns.
				Tag.Free();
			}
		}
		
		public byte[] ResponseNonce { get { return FResponseNonce; } }
		
		public byte[] CMS { get { return FCMS; } }
		public new class MetaClass : TElTSPInfo.MetaClass
		{
			protected internal MetaClass() : base()
			{
				;
			}
			
			static MetaClass()
			{
				instance = new MetaClass();
			}
			internal static readonly MetaClass instance;
			
			public static MetaClass Instance
			{
				get
				{
					return instance;
				}
			}
			
			public override Type ActualType
			{
				get
				{
					return typeof(TElClientTSPInfo);
				}
			}

			public override object @new()
			{
				return new TElClientTSPInfo();
			}
		}
	}
}
