/*
 * Converts two parts of CMS signature attributes to and from ASN.1 trees: references to the CRLs
 * and OCSP responses used in revocation checks, and signature policy qualifiers. In each class,
 * LoadFromTag reads the layout that SaveToTag writes, so an object that has been loaded saves back
 * in the same shape. Child items are kept in ArrayLists. A CRL or OCSP entry is first added, then
 * filled in place through its accessor, and removed again if loading it throws. Values of an
 * open-ended kind are kept as complete DER elements and written back with header writing turned
 * off.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using SBConstants;
using SBUtils;
using SBTypes;
using SBBlowfish;
using SBRandom;
using SBX509;
using SBASN1Tree;
using SBCRL;
using SBOCSPClient;
using SBOCSPCommon;
using SBPublicKeyCrypto;
using SBRSA;
using SBDSA;
using SBCustomCertStorage;

namespace SBCMS {
	/// <summary>
	/// Revocation references: a list of CRL IDs, a list of OCSP response IDs, and one optional
	/// reference of another kind, stored as its OID and its raw encoding.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
	public class TElCMSRevocationRef : TSBDisposableBase 
	{
		private const byte SB_ASN1_OBJECT = 6;
		private const byte SB_ASN1_SEQUENCE = 48;
		/// <summary>
		/// Tags of the three optional fields, which are read and written in this order.
		/// </summary>
		private const byte SB_XTAG_PRIM_SEQ_CRLIDS = 160;
		private const byte SB_XTAG_PRIM_SEQ_OCSPIDS = 161;
		private const byte SB_XTAG_PRIM_SEQ_OTHERREV = 162;
		private const int SB_CERT_OCSP_ISSUER_BY_KEY_IDENTIFIER = 28929;

		protected internal byte[] FOtherRevType;
		/// <summary>
		/// Holds the complete encoding of the other-kind value, tag and length included, as copied
		/// out by LoadFromTag. SaveToTag writes it back unchanged.
		/// </summary>
		protected internal byte[] FOtherRevRefs;
		protected internal ArrayList FCRLIDs;
		protected internal ArrayList FOCSPIDs;
		protected internal int GetCRLIDCount() 
		{
			return FCRLIDs.Count;
		}
		/* TElCMSRevocationRef.GetCRLIDCount */
		protected internal int GetOCSPIDCount() 
		{
			return FOCSPIDs.Count;
		}
		/* TElCMSRevocationRef.GetOCSPIDCount */
		protected internal void LoadFromTag(TElASN1ConstrainedTag Tag) 
		{
			// Throws only when the tag is not a SEQUENCE or has more than three fields. A field
			// with the wrong shape is skipped without error. New entries are appended to the
			// current lists, which are not cleared first.
			TElASN1ConstrainedTag SubTag = null;
			int I = 0;
			int J = 0;
			int L = 0;
			if (Tag.TagId != SB_ASN1_SEQUENCE || Tag.Count > 3)
				throw new EElCMSError("Invalid revocation references");

			I = 0;
			if (I >= Tag.Count) return;
			if (Tag.GetField(I).CheckType(SB_XTAG_PRIM_SEQ_CRLIDS, true)) 
			{
				SubTag =
					Tag.GetField(I) as TElASN1ConstrainedTag;
				// The CRL list sits two SEQUENCE levels below the tagged field, and each level
				// must have exactly one child. SaveToTag builds the same nesting.
				if ((SubTag.Count == 1 && SubTag.GetField(0).CheckType(
					SB_ASN1_SEQUENCE, true))) 
				{
					SubTag = SubTag.GetField(0) as TElASN1ConstrainedTag;
					if ((SubTag.Count == 1 && SubTag.GetField(0).CheckType(
						SB_ASN1_SEQUENCE, true))) 
					{
						SubTag = SubTag.GetField(0) as TElASN1ConstrainedTag;
						for (J = 0; J <= SubTag.Count - 1; J++) 
						{
							if (SubTag.GetField(J).CheckType(SB_ASN1_SEQUENCE, true)) 
							{
								// The new entry must exist before the indexer can load it. If
								// loading throws, only that entry is removed and the loop goes on
								// with the rest.
								L = AddCRLID();
								try {
									this[L].LoadFromTag(
										SubTag.GetField(J) as TElASN1ConstrainedTag);
								}
								catch 
								{
									RemoveCRLID(L);
								}
							}
						}
					}
				}
				I++;
			}

			if (I >= Tag.Count) return;
			if (Tag.GetField(I).CheckType(SB_XTAG_PRIM_SEQ_OCSPIDS, true)) 
			{
				SubTag =
					Tag.GetField(I) as TElASN1ConstrainedTag;
				if ((SubTag.Count == 1 && SubTag.GetField(0).CheckType(
					SB_ASN1_SEQUENCE, true))) 
				{
					SubTag = SubTag.GetField(0) as TElASN1ConstrainedTag;
					if ((SubTag.Count == 1 && SubTag.GetField(0).CheckType(
						SB_ASN1_SEQUENCE, true))) 
					{
						SubTag = SubTag.GetField(0) as TElASN1ConstrainedTag;
						for (J = 0; J <= SubTag.Count - 1; J++) 
						{
							if (SubTag.GetField(J).CheckType(SB_ASN1_SEQUENCE, true)) 
							{
								L = AddOCSPID();
								try 
								{
									get_OCSPIDs(L).LoadFromTag(
										SubTag.GetField(J) as TElASN1ConstrainedTag);
								}
								catch 
								{
									RemoveOCSPID(L);
								}
							}
						}
					}
				}
				I++;
			}
			if (I >= Tag.Count) return;
			// If this last field does not match, parsing simply ends, and nothing from it is kept.
			if (Tag.GetField(I).CheckType(SB_XTAG_PRIM_SEQ_OTHERREV, true)) 
			{
				SubTag =
					Tag.GetField(I) as TElASN1ConstrainedTag;
				if ((SubTag.Count == 1 && SubTag.GetField(0).CheckType(
					SB_ASN1_SEQUENCE, true))) 
				{
					SubTag = SubTag.GetField(0) as TElASN1ConstrainedTag;
					// The OID and the value must be the only two children. Any other shape leaves
					// both other-kind fields as they were.
					if (SubTag.Count == 2 && SubTag.GetField(0).CheckType(
						SB_ASN1_OBJECT, false)) 
					{
						FOtherRevType = (SubTag.GetField(0) as TElASN1SimpleTag).Content;
						L = 0;
						// The first call, with L at 0, only reports the size. The buffer is then
						// resized, and the second call fills it with the value's full encoding.
						SubTag.GetField(1).SaveToBuffer(ref FOtherRevRefs, ref L);
						SBUtils.__Global.SetLength(ref FOtherRevRefs, L);
						SubTag.GetField(1).SaveToBuffer(ref FOtherRevRefs, ref L);
						SBUtils.__Global.SetLength(ref FOtherRevRefs, L);
					}
				}
			}
		}
		/* TElCMSRevocationRef.LoadFromTag */
		protected internal void SaveToTag(TElASN1ConstrainedTag Tag) 
		{
			// Fields are written in the order LoadFromTag reads them, and each empty one is left
			// out. An object with no entries and no other type saves as an empty SEQUENCE.
			TElASN1ConstrainedTag SubTag = null;
			TElASN1ConstrainedTag SubTag2 = null;
			TElASN1ConstrainedTag SubTag3 = null;
			TElASN1SimpleTag STag = null;
			int I = 0;

			Tag.TagId = SB_ASN1_SEQUENCE;

			if (CRLIDCount > 0) 
			{
				// The tagged field wraps two SEQUENCE levels, and each ID is saved as one element
				// of the inner level.
				SubTag = Tag.GetField(Tag.AddField(true)) as TElASN1ConstrainedTag;
				SubTag.TagId = SB_XTAG_PRIM_SEQ_CRLIDS;
				SubTag2 = SubTag.GetField(SubTag.AddField(true)) as TElASN1ConstrainedTag;
				SubTag2.TagId = SB_ASN1_SEQUENCE;
				SubTag2 = SubTag2.GetField(SubTag2.AddField(true)) as TElASN1ConstrainedTag;
				SubTag2.TagId = SB_ASN1_SEQUENCE;
				for (I = 0; I <= CRLIDCount - 1; I++) 
				{
					SubTag3 = SubTag2.GetField(SubTag2.AddField(true)) as TElASN1ConstrainedTag;
					this[I].SaveToTag(SubTag3);
				}
			}

			if (OCSPIDCount > 0) 
			{
				SubTag = Tag.GetField(Tag.AddField(true)) as TElASN1ConstrainedTag;
				SubTag.TagId = SB_XTAG_PRIM_SEQ_OCSPIDS;
				SubTag2 = SubTag.GetField(SubTag.AddField(true)) as TElASN1ConstrainedTag;
				SubTag2.TagId = SB_ASN1_SEQUENCE;
				SubTag2 = SubTag2.GetField(SubTag2.AddField(true)) as TElASN1ConstrainedTag;
				SubTag2.TagId = SB_ASN1_SEQUENCE;
				for (I = 0; I <= OCSPIDCount - 1; I++) 
				{
					SubTag3 = SubTag2.GetField(SubTag2.AddField(true)) as TElASN1ConstrainedTag;
					get_OCSPIDs(I).SaveToTag(SubTag3);
				}
			}
			// The other-kind reference is written only when its type OID is non-empty. A null OID
			// counts as empty.
			if ((FOtherRevType != null ? FOtherRevType.Length : 0) > 0) 
			{
				SubTag = Tag.GetField(Tag.AddField(true)) as TElASN1ConstrainedTag;
				SubTag.TagId = SB_XTAG_PRIM_SEQ_OTHERREV;
				SubTag2 = SubTag.GetField(SubTag.AddField(true)) as TElASN1ConstrainedTag;
				SubTag2.TagId = SB_ASN1_SEQUENCE;
				STag = SubTag2.GetField(SubTag2.AddField(false)) as TElASN1SimpleTag;
				STag.TagId = SB_ASN1_OBJECT;
				STag.Content = FOtherRevType;
				STag = SubTag2.GetField(SubTag2.AddField(false)) as TElASN1SimpleTag;
				// Header writing is off because FOtherRevRefs already holds a whole encoded
				// element with its own tag and length.
				STag.WriteHeader = false;
				STag.Content = FOtherRevRefs;
			}
		}
		/* TElCMSRevocationRef.SaveToTag */
		protected override void Dispose(bool Disposing) 
		{
			// The body runs once per object. The base dispose sits in finally, so it still runs if
			// freeing a list throws.
			object tmp_1;
			if (!FDisposed)
			{
				try 
				{
					if (Disposing) 
					{
						ClearOCSPIDs();
						ClearCRLIDs();
						tmp_1 = FOCSPIDs;
						SBUtils.__Global.FreeAndNil(ref tmp_1);
						FOCSPIDs = tmp_1 as ArrayList;
						tmp_1 = FCRLIDs;
						SBUtils.__Global.FreeAndNil(ref tmp_1);
						FCRLIDs = tmp_1 as ArrayList;
					}
				}
				finally 
				{
					base.Dispose(Disposing);
				}
			}
		}
		[EditorBrowsable(EditorBrowsableState.Never)]
		public TElCMSCRLValidatedID GetCRLID(int Index) 
		{
			return FCRLIDs[Index] as TElCMSCRLValidatedID;
		}
		/* TElCMSRevocationRef.GetCRLID */
		[EditorBrowsable(EditorBrowsableState.Never)]
		public TElCMSOCSPResponsesID GetOCSPID(int Index) 
		{
			return FOCSPIDs[Index] as TElCMSOCSPResponsesID;
		}
		/* TElCMSRevocationRef.GetOCSPID */
		public TElCMSRevocationRef() : base() 
		{
			FOCSPIDs = new ArrayList();
			FCRLIDs = new ArrayList();
		}
		/* Constructor TElCMSRevocationRef.Create */
		public int AddCRLID() 
		{
			return FCRLIDs.Add(new TElCMSCRLValidatedID());
		}
		/* TElCMSRevocationRef.AddCRLID */
		public int AddOCSPID() 
		{
			return FOCSPIDs.Add(new TElCMSOCSPResponsesID());
		}
		/* TElCMSRevocationRef.AddOCSPID */
		public void RemoveCRLID(int Index) 
		{
			FCRLIDs.RemoveAt(Index);
		}
		/* TElCMSRevocationRef.RemoveCRLID */
		public void RemoveOCSPID(int Index) 
		{
			FOCSPIDs.RemoveAt(Index);
		}
		/* TElCMSRevocationRef.RemoveOCSPID */
		public void ClearCRLIDs() 
		{
			FCRLIDs.Clear();
		}
		/* TElCMSRevocationRef.ClearCRLIDs */
		public void ClearOCSPIDs() 
		{
			FOCSPIDs.Clear();
		}
		/* TElCMSRevocationRef.ClearOCSPIDs */
		public void Import(ArrayList CRLList, ArrayList OCSPList) 
		{
			// Appends one CRL ID per CRL and one OCSP ID per response to the current lists. Each
			// entry fills itself through its own Import, given the fixed option above.
			TElCertificateRevocationList CRL;
			TElOCSPResponse Response;
			int I = 0;
			int J = 0;
			for (I = 0; I <= CRLList.Count - 1; I++) 
			{
				CRL = CRLList[I] as TElCertificateRevocationList;
				J = AddCRLID();
				this[J].Import(CRL, SB_CERT_OCSP_ISSUER_BY_KEY_IDENTIFIER);
			}
			for (I = 0; I <= OCSPList.Count - 1; I++) 
			{
				Response = OCSPList[I] as TElOCSPResponse;
				J = AddOCSPID();
				get_OCSPIDs(J).Import(Response, SB_CERT_OCSP_ISSUER_BY_KEY_IDENTIFIER);
			}
		}
		/// <summary>
		/// The default indexer reaches only CRL IDs. OCSP IDs are read through get_OCSPIDs.
		/// </summary>
		[IndexerName("CRLIDs")]
		public TElCMSCRLValidatedID this[int Index] {
			get { return GetCRLID(Index); }
		}
		[SpecialName]
		public TElCMSOCSPResponsesID get_OCSPIDs(int Index) {
			return GetOCSPID(Index);
		}
		public int CRLIDCount {
			get { return GetCRLIDCount(); }
		}
		public int OCSPIDCount {
			get { return GetOCSPIDCount(); }
		}
		public byte[] OtherRevType {
			get { return FOtherRevType; }
			set { FOtherRevType = value; }
		}
		public byte[] OtherRevRefs {
			get { return FOtherRevRefs; }
			set { FOtherRevRefs = value; }
		}
	} /* TElCMSRevocationRef */
	/// <summary>
	/// One policy qualifier, chosen by FQualifierType: a URI, a user notice, or custom data kept as
	/// a raw encoded element.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
	public class TElCMSSigPolicyQualifier : TSBDisposableBase 
	{
		private const byte SB_ASN1_INTEGER = 2;
		private const byte SB_ASN1_OBJECT = 6;
		private const byte SB_ASN1_UTF8STRING = 12;
		private const byte SB_ASN1_IA5STRING = 22;
		private const byte SB_ASN1_DISPLAYSTRING = 26;
		private const byte SB_ASN1_SEQUENCE = 48;

		/// <summary>
		/// Holds the OID as it was read. When saving, only the custom case writes this OID; URI and
		/// user notice write their fixed OIDs.
		/// </summary>
		protected internal byte[] FID;
		protected internal TSBSigPolicyQualifierType FQualifierType;
		protected internal string FURI;
		protected internal string FExplicitText;
		protected internal string FOrganization;
		protected internal ArrayList FNoticeNumbers;
		protected internal byte[] FCustomData;
		/// <summary>
		/// When saving, picks the UTF8String tag over the other string tag for both the
		/// organization and the explicit text. LoadFromTag sets it from the tags it reads.
		/// </summary>
		protected internal bool FUseUTF8;
		protected internal int GetNoticeNumberCount() 
		{
			return FNoticeNumbers.Count;
		}
		/* TElCMSSigPolicyQualifier.GetNoticeNumberCount */
		protected internal void SaveToTag(TElASN1ConstrainedTag Tag) 
		{
			// Writes SEQUENCE { OID, value }, where the OID and the form of the value depend on
			// FQualifierType.
			TElASN1ConstrainedTag SubTag = null;
			TElASN1ConstrainedTag NoticeTag = null;
			TElASN1SimpleTag STag = null;
			int I = 0;
			byte[] ABuf = null;
			Tag.TagId = SB_ASN1_SEQUENCE;
			STag = Tag.GetField(Tag.AddField(false)) as TElASN1SimpleTag;
			STag.TagId = SB_ASN1_OBJECT;
			switch (FQualifierType) 
			{
				case TSBSigPolicyQualifierType.spqtURI:
					STag.Content = __Global.SB_OID_SPQ_URI;
					STag = Tag.GetField(Tag.AddField(false)) as TElASN1SimpleTag;
					STag.TagId = SB_ASN1_IA5STRING;
					STag.Content = SBUtils.__Global.BytesOfString(FURI);
					break;
				case TSBSigPolicyQualifierType.spqtUserNotice:
					STag.Content = __Global.SB_OID_SPQ_UNOTICE;
					SubTag = Tag.GetField(Tag.AddField(true)) 
						as TElASN1ConstrainedTag;
					SubTag.TagId = SB_ASN1_SEQUENCE;
					NoticeTag = SubTag;
					// The notice reference is written when either of its parts is present. It
					// holds the organization string, then a SEQUENCE of INTEGER notice numbers. An
					// organization with no numbers still gets an empty numbers SEQUENCE.
					if ((FOrganization != null ? FOrganization.Length : 0) > 0
						|| NoticeNumberCount > 0) 
					{
						SubTag = SubTag.GetField(SubTag.AddField(true)) as 
							TElASN1ConstrainedTag;
						SubTag.TagId = SB_ASN1_SEQUENCE;
						STag = SubTag.GetField(SubTag.AddField(false)) as 
							TElASN1SimpleTag;
						if (FUseUTF8) 
						{
							STag.TagId = SB_ASN1_UTF8STRING;
							ABuf = SBStrUtils.__Global.StrToUTF8(FOrganization);
						} 
						else 
						{
							STag.TagId = SB_ASN1_DISPLAYSTRING;
							ABuf = SBUtils.__Global.BytesOfString(FOrganization);
						}
						STag.Content = ABuf;
						SubTag = SubTag.GetField(SubTag.AddField(true)) as 
							TElASN1ConstrainedTag;
						SubTag.TagId = SB_ASN1_SEQUENCE;
						for (I = 0; I <= NoticeNumberCount - 1; I++) 
						{
							STag = SubTag.GetField(SubTag.AddField(false)) as 
								TElASN1SimpleTag;
							STag.TagId = SB_ASN1_INTEGER;
							SBASN1Tree.__Global.ASN1WriteInteger(STag, this[I]);
						}
					}
					// Explicit text is added to the outer notice SEQUENCE after the reference, and
					// is left out when it is empty.
					if ((FExplicitText != null ? FExplicitText.Length : 0) > 0) 
					{
						STag = NoticeTag.GetField(NoticeTag.AddField(false)) 
							as TElASN1SimpleTag;
						if (FUseUTF8) 
						{
							STag.TagId = SB_ASN1_UTF8STRING;
							ABuf = SBStrUtils.__Global.StrToUTF8(FExplicitText);
						} 
						else 
						{
							STag.TagId = SB_ASN1_DISPLAYSTRING;
							ABuf = SBUtils.__Global.BytesOfString(FExplicitText);
						}
						STag.Content = ABuf;
					}
					break;
				case TSBSigPolicyQualifierType.spqtCustom:
					// Custom data goes out without a header because LoadFromTag stores the value's
					// complete encoding.
					STag.Content = FID;
					STag = Tag.GetField(Tag.AddField(false)) as TElASN1SimpleTag;
					STag.WriteHeader = false;
					STag.Content = FCustomData;
					break;
			}
		}
		/* TElCMSSigPolicyQualifier.SaveToTag */
		protected internal void LoadFromTag(TElASN1ConstrainedTag Tag) 
		{
			// Clears the object first, then requires a SEQUENCE of exactly two fields that starts
			// with an OID. A URI OID or a user-notice OID selects that kind; any other OID makes
			// the qualifier custom.
			TElASN1ConstrainedTag SubTag = null;
			TElASN1ConstrainedTag SubTag1 = null;
			int I = 0;
			int J = 0;

			Clear();
			if (!(Tag.TagId == SB_ASN1_SEQUENCE && Tag.Count == 2 && 
				Tag.GetField(0).CheckType(SB_ASN1_OBJECT, false)))
				throw new EElCMSError("Invalid policy qualifier");

			FID = (Tag.GetField(0) as TElASN1SimpleTag).Content;
			if (SBUtils.__Global.CompareContent(FID, 
				__Global.SB_OID_SPQ_URI)) 
			{
				if (!Tag.GetField(1).CheckType(SB_ASN1_IA5STRING, false))
					throw new EElCMSError("Invalid policy qualifier");
				FURI = SBUtils.__Global.StringOfBytes((Tag.GetField(1) as TElASN1SimpleTag).Content);
				FQualifierType = TSBSigPolicyQualifierType.spqtURI;
			} 
			else 
			{
				if (SBUtils.__Global.CompareContent(FID, 
					__Global.SB_OID_SPQ_UNOTICE)) 
				{
					if (!Tag.GetField(1).CheckType(SB_ASN1_SEQUENCE, true))
						throw new EElCMSError("Invalid policy qualifier");
					SubTag = Tag.GetField(1) as TElASN1ConstrainedTag;
					I = 0;
					if (I < SubTag.Count && SubTag.GetField(
						I).IsConstrained) 
					{
						if (!SubTag.GetField(I).CheckType(
							SB_ASN1_SEQUENCE, true))
							throw new EElCMSError("Invalid policy qualifier");
						SubTag1 = SubTag.GetField(I) as TElASN1ConstrainedTag;
						if (SubTag1.Count != 2 || SubTag1.GetField(
							0).IsConstrained || !SubTag1.GetField(1).
							CheckType(SB_ASN1_SEQUENCE, true))
							throw new EElCMSError("Invalid policy qualifier");
						// Any string tag other than UTF8String is read through StringOfBytes.
						if (SubTag1.GetField(0).TagId == SB_ASN1_UTF8STRING)
							FUseUTF8 = true;
						else
							FUseUTF8 = false;
						if (FUseUTF8)
							FOrganization = SBStrUtils.__Global.UTF8ToStr((SubTag1.GetField(0) as 
								TElASN1SimpleTag).Content);
						else
							FOrganization = SBUtils.__Global.StringOfBytes((SubTag1.GetField(0) 
								as TElASN1SimpleTag).Content);
						SubTag1 = SubTag1.GetField(1) as TElASN1ConstrainedTag;
						for (J = 0; J <= SubTag1.Count - 1; J++) 
						{
							// Notice numbers that are not INTEGERs are skipped.
							if (SubTag1.GetField(J).CheckType(SB_ASN1_INTEGER, false))
							{
								int tmp_1;
								tmp_1 = AddNoticeNumber();
								this[tmp_1] =
									SBASN1Tree.__Global.ASN1ReadInteger(SubTag1.GetField(J) as TElASN1SimpleTag);
							}
						}
						I++;
					}
					if (I < SubTag.Count && !SubTag.GetField(
						I).IsConstrained) 
					{
						// When both strings are present, this replaces the flag set from the
						// organization. The tag of the explicit text then decides how both strings
						// are saved later.
						if (SubTag.GetField(I).TagId == SB_ASN1_UTF8STRING)
							FUseUTF8 = true;
						else
							FUseUTF8 = false;
						if (FUseUTF8)
							FExplicitText = SBStrUtils.__Global.UTF8ToStr((SubTag.GetField(I) as 
								TElASN1SimpleTag).Content);
						else
							FExplicitText = SBUtils.__Global.StringOfBytes((SubTag.GetField(I) as 
								TElASN1SimpleTag).Content);
					}
					FQualifierType = TSBSigPolicyQualifierType.spqtUserNotice;
				} 
				else 
				{
					Tag.GetField(1).SaveToBuffer(ref FCustomData, ref I);
					SBUtils.__Global.SetLength(ref FCustomData, I);
					Tag.GetField(1).SaveToBuffer(ref FCustomData, ref I);
					SBUtils.__Global.SetLength(ref FCustomData, I);
					FQualifierType = TSBSigPolicyQualifierType.spqtCustom;
				}
			}
		}
		/* TElCMSSigPolicyQualifier.LoadFromTag */
		protected override void Dispose(bool Disposing) 
		{
			object tmp_1;
			if (!FDisposed)
			{
				try 
				{
					if (Disposing) 
					{
						tmp_1 = FNoticeNumbers;
						SBUtils.__Global.FreeAndNil(ref tmp_1);
						FNoticeNumbers = tmp_1 as ArrayList;
					}
				}
				finally 
				{
					base.Dispose(Disposing);
				}
			}
		}
		[EditorBrowsable(EditorBrowsableState.Never)]
		public int GetNoticeNumber(int Index) 
		{
			// The unboxing cast needs an int in the slot. A slot made by AddNoticeNumber holds
			// null until a value is set through the indexer.
			return (int)FNoticeNumbers[Index];
		}
		/* TElCMSSigPolicyQualifier.GetNoticeNumber */
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void SetNoticeNumber(int Index, int Value) 
		{
			FNoticeNumbers[Index] = Value;
		}
		/* TElCMSSigPolicyQualifier.SetNoticeNumber */
		public TElCMSSigPolicyQualifier() : base() 
		{
			// A new qualifier starts as custom, the same state that Clear restores.
			FQualifierType = TSBSigPolicyQualifierType.spqtCustom;
			FNoticeNumbers = new ArrayList();
			FUseUTF8 = false;
		}
		/* Constructor TElCMSSigPolicyQualifier.Create */
		public void Clear() 
		{
			// Resets every field, so a following LoadFromTag keeps no values from before.
			ClearNoticeNumbers();
			FID = SBUtils.__Global.EmptyBuffer;
			FQualifierType = TSBSigPolicyQualifierType.spqtCustom;
			FURI = "";
			FExplicitText = "";
			FOrganization = "";
			FCustomData = SBUtils.__Global.EmptyBuffer;
			FUseUTF8 = false;
		}
		/* TElCMSSigPolicyQualifier.Clear */
		public int AddNoticeNumber() 
		{
			// Returns the index of the new slot. The slot holds null until a value is assigned
			// through the indexer.
			return FNoticeNumbers.Add(null);
		}
		/* TElCMSSigPolicyQualifier.AddNoticeNumber */
		public void RemoveNoticeNumber(int Index) 
		{
			FNoticeNumbers.RemoveAt(Index);
		}
		/* TElCMSSigPolicyQualifier.RemoveNoticeNumber */
		public void ClearNoticeNumbers() 
		{
			FNoticeNumbers.Clear();
		}
		/* TElCMSSigPolicyQualifier.ClearNoticeNumbers */
		public byte[] ID {
			get { return FID; }
			set { FID = value; }
		}
		public TSBSigPolicyQualifierType QualifierType {
			get { return FQualifierType; }
			set { FQualifierType = value; }
		}
		public string URI {
			get { return FURI; }
			set { FURI = value; }
		}
		public string ExplicitText {
			get { return FExplicitText; }
			set { FExplicitText = value; }
		}
		public string Organization {
			get { return FOrganization; }
			set { FOrganization = value; }
		}
		public byte[] CustomData {
			get { return FCustomData; }
			set { FCustomData = value; }
		}
		[IndexerName("NoticeNumbers")]
		public int this[int Index] {
			get { return GetNoticeNumber(Index); }
			set { SetNoticeNumber(Index, value); }
		}
		public int NoticeNumberCount {
			get { return GetNoticeNumberCount(); }
		}
		public bool UseUTF8 {
			get { return FUseUTF8; }
			set { FUseUTF8 = value; }
		}
	}  /* TElCMSSigPolicyQualifier */
} //namespace
