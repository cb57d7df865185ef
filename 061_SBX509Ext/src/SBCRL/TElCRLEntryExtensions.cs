/*
 * Holds the extensions of a single CRL entry: four known extension objects plus a list of
 * unrecognised ones, with the bit mask FIncluded recording which known ones are present.
 * LoadFromTag walks an ASN.1 SEQUENCE of extension SEQUENCEs and hands each OID, critical flag and
 * value to AddExtension. AddExtension routes by OID either to the matching known slot, setting its
 * bit, or to a new generic extension appended to the list. SaveToTag writes the known extensions
 * whose bits are set and then every listed extension, so FIncluded is what decides which known
 * slots are encoded.
 */
using System;
using System.Runtime.InteropServices;

using SBUtils;
using SBConstants;

using SBX509Ext;
using SBASN1Tree;
using SBASN1;
using SBAlgorithmIdentifier;
using SBPublicKeyCrypto;
using SBRSA;
using SBDSA;
using SBX509;

namespace SBCRL
{
	/// <summary>
	/// Represents a collection of CRL Entry extensions.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElCRLEntryExtensions
	{
		internal TElReasonCodeCRLExtension FReasonCode;
		internal TElHoldInstructionCodeCRLExtension FHoldInstructionCode;
		internal TElInvalidityDateCRLExtension FInvalidityDate;
		internal TElCertificateIssuerCRLExtension FCertificateIssuer;
		internal System.Collections.ArrayList FOtherExtensions = new System.Collections.ArrayList();
		/// <summary>
		/// Bit mask of known extensions present: 1 reason code, 2 hold instruction code, 4
		/// invalidity date, 8 certificate issuer; e.g. 5 means reason code and invalidity date.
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
		/// Grows by appending new empty extensions and shrinks by dropping from the end; e.g. five
		/// entries set to 2 removes indices 2 to 4, and set to 7 appends two.
		/// </summary>
		internal void SetOtherCount(int Value)
		{
			while (FOtherExtensions.Count < Value)
				FOtherExtensions.Add(new SBX509Ext.TElCustomExtension());
			if (FOtherExtensions.Count > Value)
				FOtherExtensions.RemoveRange(Value, FOtherExtensions.Count - Value);
		}

		internal void ClearList()
		{
			FOtherExtensions.Clear();
		}

		/// <summary>
		/// All four known slots are filled here, so the property getters return objects even when
		/// the matching FIncluded bit is clear.
		/// </summary>
		public TElCRLEntryExtensions()
		{
			FReasonCode = new TElReasonCodeCRLExtension();
			FHoldInstructionCode = new TElHoldInstructionCodeCRLExtension();
			FInvalidityDate = new TElInvalidityDateCRLExtension();
			FCertificateIssuer = new TElCertificateIssuerCRLExtension();
		}

		/// <summary>
		/// Returns 0 on success or 8705 at the first malformed element; the list is not cleared
		/// first, and extensions before the bad element have already been added through
		/// AddExtension.
		/// </summary>
		internal int LoadFromTag(SBASN1Tree.TElASN1ConstrainedTag Tag)
		{
			int i, fieldIdx;
			SBASN1Tree.TElASN1ConstrainedTag vTag;
			byte[] vOIDBuffer;
			bool vCritical;
			int result = 8705;
			if (Tag.TagId != SBASN1.__Global.SB_ASN1_SEQUENCE)
				return result;
			for (i = 0; i < Tag.Count; i++)
			{
				if (!Tag.GetField(i).IsConstrained || (Tag.GetField(i).TagId != SBASN1.__Global.SB_ASN1_SEQUENCE))
					return result;
				vTag = (SBASN1Tree.TElASN1ConstrainedTag) Tag.GetField(i);
				// Each extension needs at least an OID and a value, so fewer than two children is
				// rejected.
				if (vTag.Count < 2) return result;
				if (vTag.GetField(0).IsConstrained || (vTag.GetField(0).TagId != SBASN1.__Global.SB_ASN1_OBJECT))
					return result;
				vOIDBuffer = ((SBASN1Tree.TElASN1SimpleTag) vTag.GetField(0)).Content;
				// Only exactly three children are read as OID, BOOLEAN, OCTET STRING; any other
				// count of two or more is read as OID then OCTET STRING at index 1, and further
				// children are not looked at.
				if (vTag.Count == 3)
				{
					if (vTag.GetField(1).IsConstrained || (vTag.GetField(1).TagId != SBASN1.__Global.SB_ASN1_BOOLEAN))
						return result;
					// Critical is true only when the BOOLEAN content is non-empty and its first
					// byte is nonzero; null or empty content counts as false.
					vCritical = ((vTag.GetField(1) as SBASN1Tree.TElASN1SimpleTag).Content != null) && ((vTag.GetField(1) as SBASN1Tree.TElASN1SimpleTag).Content.Length != 0) && (((SBASN1Tree.TElASN1SimpleTag) vTag.GetField(1)).Content[0] != 0);
					fieldIdx = 2;
				}
				else
				{
					vCritical = false;
					fieldIdx = 1;
				}
				if (vTag.GetField(fieldIdx).IsConstrained || (vTag.GetField(fieldIdx).TagId != SBASN1.__Global.SB_ASN1_OCTETSTRING))
					return result;
				AddExtension(vOIDBuffer, vCritical, (vTag.GetField(fieldIdx) as SBASN1Tree.TElASN1SimpleTag).Content);
			}
			return 0;
		}

		/// <summary>
		/// Appends to whatever fields Tag already has, in the fixed order reason code, hold
		/// instruction, invalidity date, certificate issuer, then the other extensions by index.
		/// </summary>
		internal void SaveToTag(SBASN1Tree.TElASN1ConstrainedTag Tag)
		{
			int i;
			SBASN1Tree.TElASN1ConstrainedTag vTag;

			Tag.TagId = SBASN1.__Global.SB_ASN1_SEQUENCE;
			if ((1 & FIncluded) == 1)
			{
				vTag = (SBASN1Tree.TElASN1ConstrainedTag) Tag.GetField(Tag.AddField(true));
				FReasonCode.SaveToTag(vTag);
			}
			if ((2 & FIncluded) == 2)
			{
				vTag = (SBASN1Tree.TElASN1ConstrainedTag) Tag.GetField(Tag.AddField(true));
				FHoldInstructionCode.SaveToTag(vTag);
			}
			if ((4 & FIncluded) == 4)
			{
				vTag = (SBASN1Tree.TElASN1ConstrainedTag) Tag.GetField(Tag.AddField(true));
				FInvalidityDate.SaveToTag(vTag);
			}
			if ((8 & FIncluded) == 8)
			{
				vTag = (SBASN1Tree.TElASN1ConstrainedTag) Tag.GetField(Tag.AddField(true));
				FCertificateIssuer.SaveToTag(vTag);
			}
			for (i = 0; i < OtherCount; i++)
			{
				vTag = (SBASN1Tree.TElASN1ConstrainedTag) Tag.GetField(Tag.AddField(true));
				this[i].SaveToTag(vTag);
			}
		}

		/// <summary>
		/// A repeated known OID overwrites its slot, while a repeated unknown OID is appended
		/// again; reason code, hold instruction and certificate issuer get a new object each time,
		/// but the invalidity date keeps its existing object. Always returns 0.
		/// </summary>
		internal int AddExtension(byte[] OID, bool Critical, byte[] Value)
		{
			SBX509Ext.TElCustomExtension vExt;
			if (SBUtils.__Global.CompareContent(OID, __Global.SB_OID_EXT_REASONCODE))
			{
				FReasonCode = new TElReasonCodeCRLExtension();
				FIncluded |= 1;
				vExt = FReasonCode;
			}
			else if (SBUtils.__Global.CompareContent(OID, __Global.SB_OID_EXT_HOLDINSTRUCTIONCODE))
			{
				FHoldInstructionCode = new TElHoldInstructionCodeCRLExtension();
				FIncluded |= 2;
				vExt = FHoldInstructionCode;
			}
			else if (SBUtils.__Global.CompareContent(OID, __Global.SB_OID_EXT_INVALIDITYDATE))
			{
				FIncluded |= 4;
				vExt = FInvalidityDate;
			}
			else if (SBUtils.__Global.CompareContent(OID, __Global.SB_OID_EXT_CERTIFICATEISSUER))
			{
				FCertificateIssuer = new TElCertificateIssuerCRLExtension();
				FIncluded |= 8;
				vExt = FCertificateIssuer;
			}
			else
			{
				vExt = new SBX509Ext.TElCustomExtension();
				FOtherExtensions.Add(vExt);
			}
			// The stored OID and Value are the results of CloneBuffer on the inputs, not the input
			// arrays themselves.
			vExt.OID = SBUtils.__Global.CloneBuffer(OID);
			vExt.Critical = Critical;
			vExt.Value = SBUtils.__Global.CloneBuffer(Value);
			return 0;
		}

		public TElReasonCodeCRLExtension ReasonCode
		{
			get
			{
				return FReasonCode;
			}
		}
		
		public TElHoldInstructionCodeCRLExtension HoldInstructionCode
		{
			get
			{
				return FHoldInstructionCode;
			}
		}
		
		public TElInvalidityDateCRLExtension InvalidityDate
		{
			get
			{
				return FInvalidityDate;
			}
		}
		
		public TElCertificateIssuerCRLExtension CertificateIssuer
		{
			get
			{
				return FCertificateIssuer;
			}
		}
		
		/// <summary>
		/// Read-only access into the unrecognised-extension list; an index outside 0 to OtherCount
		/// - 1 makes the ArrayList throw ArgumentOutOfRangeException.
		/// </summary>
		[System.Runtime.CompilerServices.IndexerName("OtherExtensions")]
		public SBX509Ext.TElCustomExtension this[int Index]
		{
			get
			{
				return GetOther(Index);
			}
		}
		
		public int OtherCount
		{
			get
			{
				return GetOtherCount();
			}
			set
			{
				SetOtherCount(value);
			}
		}
		
		/// <summary>
		/// The setter writes the mask directly, so setting a bit without loading data makes
		/// SaveToTag encode that slot's current object.
		/// </summary>
		public int Included
		{
			get
			{
				return FIncluded;
			}
			set
			{
				FIncluded = value;
			}
		}
		
	}
	
}
