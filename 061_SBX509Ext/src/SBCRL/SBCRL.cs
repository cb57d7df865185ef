/*
 * Keeps the extension block of a CRL: four known extension kinds each get a typed field, and every
 * other extension goes into an ordered list. LoadFromTag walks a parsed [0]-wrapped sequence and
 * passes each OID, critical flag and value to AddExtension. AddExtension picks the typed field or
 * a new list entry and records the kind in the FIncluded bit mask. SaveToTag writes only the kinds
 * whose bits are set, then the list, so the mask and the fields must agree before saving.
 */
using System;
using System.Collections;
using SBASN1Tree;
using SBUtils;
using SBPKCS7Utils;
using SBPKCS7;
using SBStrUtils;
using SBX509Ext;
using SBCRLStorage;


namespace SBCRL
{
	/// <summary>
	/// Bit flags ORed into FIncluded; for example aki plus cn gives 5, meaning the authority key
	/// identifier and the CRL number are present.
	/// </summary>
	[Flags]
	public enum TSBCRLExtensionMask
	{
		aki = 1,
		ian = 2,
		cn = 4,
		dci = 8
	}

	/* 
	 *      *  CRL extensions. 
	 *           */
	public class TElCRLExtensions
	{
		internal TElAuthorityKeyIdentifierCRLExtension FAuthorityKeyIdentifier;
		internal SBX509Ext.TElAlternativeNameExtension FIssuerAlternativeName;
		internal TElCRLNumberCRLExtension FCRLNumber;
		internal TElDeltaCRLIndicatorCRLExtension FDeltaCRLIndicator;
		internal ArrayList FOtherExtensions;
		/// <summary>
		/// Bit mask of TSBCRLExtensionMask values; a set bit makes SaveToTag write the matching
		/// typed field, whether or not that field was ever loaded.
		/// </summary>
		internal int FIncluded;
		internal SBX509Ext.TElCustomExtension GetOther(int Index)
		{
			return FOtherExtensions[Index] as SBX509Ext.TElCustomExtension;
		}

		
		internal int GetOtherCount()
		{
			return FOtherExtensions.Count;
		}


		/// <summary>
		/// Grows the list with new empty extensions or trims it from the end; for example, a count
		/// of 5 set to 3 drops entries 3 and 4, and a count of 5 set to 7 appends two blank ones.
		/// </summary>
		internal void SetOtherCount(int Value)
		{
			while (FOtherExtensions.Count < Value)
			{
				FOtherExtensions.Add(new SBX509Ext.TElCustomExtension());
			}
			if (FOtherExtensions.Count > Value)
				FOtherExtensions.RemoveRange(Value, FOtherExtensions.Count - Value);
		}

		
		internal void ClearList()
		{
			FOtherExtensions.Clear();
		}


		internal int LoadFromTag(SBASN1Tree.TElASN1ConstrainedTag Tag)
		{
			int result;
			int i;
			int sq;
			byte[] OID;
			bool Critical;
			SBASN1Tree.TElASN1ConstrainedTag tag1;
			// Error code returned for any structural mismatch; extensions accepted before the bad
			// element stay added, since nothing is rolled back.
			result = 0x2201;
			if (Tag.TagId != ((byte)0xA0))
				return result;
			if (Tag.Count != 1)
				return result;
			// The single child of the [0] wrapper holds the list of extension sequences.
			Tag = (SBASN1Tree.TElASN1ConstrainedTag)(Tag.GetField(0) as SBASN1Tree.TElASN1ConstrainedTag);
			{
				int stop1 = Tag.Count - 1;
				i = 0;
				if (i <= stop1)
					do
					{
						if ((Tag.GetField(i).IsConstrained == false) || (Tag.GetField(i).TagId != ((byte)(SBASN1.__Global.SB_ASN1_SEQUENCE))))
							return result;
						tag1 = (SBASN1Tree.TElASN1ConstrainedTag)(Tag.GetField(i) as SBASN1Tree.TElASN1ConstrainedTag);
						if (tag1.Count < 2)
							return result;
						if ((tag1.GetField(0).IsConstrained == true) || (tag1.GetField(0).TagId != ((byte)(SBASN1.__Global.SB_ASN1_OBJECT))))
							return result;
						OID = (byte[])(((SBASN1Tree.TElASN1SimpleTag)(tag1.GetField(0) as SBASN1Tree.TElASN1SimpleTag)).Content);
						// Three fields mean an explicit BOOLEAN critical flag sits between the OID
						// and the value; otherwise the value follows the OID directly and critical
						// defaults to false, and an element with four or more fields also takes
						// that two-field path.
						if (tag1.Count == 3)
						{
							if ((tag1.GetField(1).IsConstrained == true) || (tag1.GetField(1).TagId != ((byte)(SBASN1.__Global.SB_ASN1_BOOLEAN))))
								return result;
							// Critical is true only when the BOOLEAN content is non-empty and its
							// first byte is non-zero, so content {0xFF} gives true and empty
							// content gives false.
							Critical = ((((((byte[])((((SBASN1Tree.TElASN1SimpleTag)(tag1.GetField(1) as SBASN1Tree.TElASN1SimpleTag)).Content)) == (null)) ? 0 : ((byte[])((((SBASN1Tree.TElASN1SimpleTag)(tag1.GetField(1) as SBASN1Tree.TElASN1SimpleTag)).Content))).Length)) != 0) && (((SBASN1Tree.TElASN1SimpleTag)(tag1.GetField(1) as SBASN1Tree.TElASN1SimpleTag)).Content[0] != 0));
							sq = 2;
						}
						else
						{
							Critical = false;
							sq = 1;
						}
						if ((tag1.GetField(sq).IsConstrained == true) || (tag1.GetField(sq).TagId != ((byte)(SBASN1.__Global.SB_ASN1_OCTETSTRING))))
							return result;
						AddExtension(OID, Critical, ((SBASN1Tree.TElASN1SimpleTag)(tag1.GetField(sq) as SBASN1Tree.TElASN1SimpleTag)).Content);
						i++;
					}
					while (i <= stop1);
			}
			// An empty extension list never enters the loop and still returns success.
			return 0;
		}


		internal void SaveToTag(SBASN1Tree.TElASN1ConstrainedTag Tag)
		{
			SBASN1Tree.TElASN1ConstrainedTag t;
			// Each written extension becomes one constrained child of this SEQUENCE, in a fixed
			// order: authority key identifier, issuer alternative name, CRL number, delta CRL
			// indicator, then the other extensions in list order.
			Tag.TagId = (byte)(SBASN1.__Global.SB_ASN1_SEQUENCE);
			if ((FIncluded & ((int)(TSBCRLExtensionMask.aki))) == ((int)(TSBCRLExtensionMask.aki)))
			{
				t = (SBASN1Tree.TElASN1ConstrainedTag)(Tag.GetField(Tag.AddField(true)) as SBASN1Tree.TElASN1ConstrainedTag);
				FAuthorityKeyIdentifier.SaveToTag(t);
			}
			if ((FIncluded & ((int)(TSBCRLExtensionMask.ian))) == ((int)(TSBCRLExtensionMask.ian)))
			{
				t = (SBASN1Tree.TElASN1ConstrainedTag)(Tag.GetField(Tag.AddField(true)) as SBASN1Tree.TElASN1ConstrainedTag);
				// The OID is forced before saving so the field carries it even when it is the
				// constructor's instance rather than one filled in by AddExtension.
				FIssuerAlternativeName.OID = (byte[])(SBConstants.__Global.SB_OID_EXT_ISSUERALTERNATIVENAME);
				FIssuerAlternativeName.SaveToTag(t);
			}
			if ((FIncluded & ((int)(TSBCRLExtensionMask.cn))) == ((int)(TSBCRLExtensionMask.cn)))
			{
				t = (SBASN1Tree.TElASN1ConstrainedTag)(Tag.GetField(Tag.AddField(true)) as SBASN1Tree.TElASN1ConstrainedTag);
				FCRLNumber.SaveToTag(t);
			}
			if ((FIncluded & ((int)(TSBCRLExtensionMask.dci))) == ((int)(TSBCRLExtensionMask.dci)))
			{
				t = (SBASN1Tree.TElASN1ConstrainedTag)(Tag.GetField(Tag.AddField(true)) as SBASN1Tree.TElASN1ConstrainedTag);
				FDeltaCRLIndicator.SaveToTag(t);
			}
			{
				int stop2 = OtherCount - 1;
				int i = 0;
				if (i <= stop2)
					do
					{
						t = (SBASN1Tree.TElASN1ConstrainedTag)(Tag.GetField(Tag.AddField(true)) as SBASN1Tree.TElASN1ConstrainedTag);
						this[i].SaveToTag(t);
						i++;
					}
					while (i <= stop2);
			}
		}

		internal int AddExtension(byte[] OID, bool Critical, byte[] Value)
		{
			SBX509Ext.TElCustomExtension Ext;
			// A known OID replaces its typed field with a new object and sets its mask bit, so a
			// repeated known OID keeps only the last one; unknown OIDs are appended, so repeats of
			// those are all kept.
			if (SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_EXT_AUTHORITYKEYIDENTIFIER))
			{
				FAuthorityKeyIdentifier = new TElAuthorityKeyIdentifierCRLExtension();
				FIncluded |= ((int)(TSBCRLExtensionMask.aki));
				Ext = FAuthorityKeyIdentifier;
			}
			else
				if (SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_EXT_ISSUERALTERNATIVENAME))
				{
					FIssuerAlternativeName = new SBX509Ext.TElAlternativeNameExtension(true);
					FIncluded |= ((int)(TSBCRLExtensionMask.ian));
					Ext = FIssuerAlternativeName;
				}
				else
					if (SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_EXT_CRLNUMBER))
					{
						FCRLNumber = new TElCRLNumberCRLExtension();
						FIncluded |= ((int)(TSBCRLExtensionMask.cn));
						Ext = FCRLNumber;
					}
					else
						if (SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_EXT_DELTACRLINDICATOR))
						{
							FDeltaCRLIndicator = new TElDeltaCRLIndicatorCRLExtension();
							FIncluded |= ((int)(TSBCRLExtensionMask.dci));
							Ext = FDeltaCRLIndicator;
						}
						else
						{
							Ext = new SBX509Ext.TElCustomExtension();
							FOtherExtensions.Add((SBX509Ext.TElCustomExtension)Ext);
						}
			Ext.OID = SBUtils.__Global.CloneBuffer(OID);
			Ext.Critical = Critical;
			Ext.Value = SBUtils.__Global.CloneBuffer(Value);
			// Always reports success; an unrecognised OID is not an error.
			return 0;
		}

		/// <summary>
		/// All four typed fields exist from the start, so a bit set through Included before any
		/// load still gives SaveToTag an object to write.
		/// </summary>
		public TElCRLExtensions()
		{
			FOtherExtensions = new ArrayList();
			FIssuerAlternativeName = new SBX509Ext.TElAlternativeNameExtension(true);
			FAuthorityKeyIdentifier = new TElAuthorityKeyIdentifierCRLExtension();
			FCRLNumber = new TElCRLNumberCRLExtension();
			FDeltaCRLIndicator = new TElDeltaCRLIndicatorCRLExtension();
		}


		public TElAuthorityKeyIdentifierCRLExtension AuthorityKeyIdentifier
		{
			get { return FAuthorityKeyIdentifier; }
		}


		public SBX509Ext.TElAlternativeNameExtension IssuerAlternativeName
		{
			get { return FIssuerAlternativeName; }
		}


		public TElCRLNumberCRLExtension CRLNumber
		{
			get { return FCRLNumber; }
		}


		public TElDeltaCRLIndicatorCRLExtension DeltaCRLIndicator
		{
			get { return FDeltaCRLIndicator; }
		}


		/// <summary>
		/// Indexed access to the unrecognised extensions in the order they were added; an
		/// out-of-range index throws from the ArrayList.
		/// </summary>
		[System.Runtime.CompilerServices.IndexerName("OtherExtensions")]
		public SBX509Ext.TElCustomExtension this[int Index]
		{
			get { return GetOther(Index); }
		}

		public int OtherCount
		{
			get { return GetOtherCount(); }
			set { SetOtherCount(value); }
		}


		public int Included
		{
			get { return FIncluded; }
			set { FIncluded = value; }
		}
	}
}
