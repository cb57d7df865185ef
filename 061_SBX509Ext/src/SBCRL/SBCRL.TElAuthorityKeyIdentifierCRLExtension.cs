/*
 * Reads and writes the Authority Key Identifier extension of a CRL as DER. SetValue walks an outer
 * SEQUENCE and picks up an optional key identifier, issuer names and serial, in that fixed order
 * and each under its own context tag. GetValue rebuilds the same SEQUENCE from the fields. Clear
 * and the constructor reset the shared state, and IssuerSet decides whether the issuer names are
 * written back.
 */
using SBUtils;
using SBConstants;
using SBASN1Tree;
using SBMath;
using SBHashFunction;
using SBRandom;
using SBX509;
using SBX509Ext;

namespace SBCRL
{
	/// <summary>
	/// Common class for Authority Key Identifier CRL extension
	/// </summary>
	public class TElAuthorityKeyIdentifierCRLExtension : TElCustomExtension
	{
		
		private byte[] FKeyIdentifier;

		private TElGeneralNames FAuthorityCertIssuer;

		private byte[] FAuthorityCertSerial;
		
		/// <summary>
		/// When true, GetValue writes the issuer names as element [1] even if the name list is
		/// empty; it is exposed as IssuerSet.
		/// </summary>
		private bool FSaveIssuer;
		
		protected internal override void Clear()
		{
			SBUtils.__Global.SetLength(ref FKeyIdentifier, 0);
			SBUtils.__Global.SetLength(ref FAuthorityCertSerial, 0);
			// A fresh names object replaces the old one, so a reference taken earlier from
			// AuthorityCertIssuer no longer belongs to this extension.
			FAuthorityCertIssuer = new TElGeneralNames();
			IssuerSet = false;
		}

		
		protected internal override byte[] GetOID()
		{
			return __Global.SB_OID_EXT_AUTHORITYKEYIDENTIFIER;
		}
		
		/// <summary>
		/// Left empty because GetOID always returns the fixed Authority Key Identifier OID.
		/// </summary>
		protected internal override void SetOID(byte[] Value)
		{
		}
		
		protected internal override void SetValue(byte[] Value)
		{
			TElASN1ConstrainedTag Seq;
			TElASN1ConstrainedTag tag;
			int i;
			
			base.SetValue(Value);
			
			Seq = new TElASN1ConstrainedTag();
			try
			{
				if (Seq.LoadFromBuffer(Value))
				{
					// Only a single top-level element that is a constructed SEQUENCE is accepted;
					// anything else raises the invalid-extension error.
					if ((Seq.Count == 1) && Seq.GetField(0).CheckType((byte)48, true))
					{
						tag = Seq.GetField(0) as TElASN1ConstrainedTag;
						// i advances only when an optional element matches, so the fields must
						// appear in the order [0], [1], [2]. For example, a SEQUENCE holding [0]
						// and [2] reads the key at i=0, fails the [1] test at i=1, then reads the
						// serial at i=1.
						i = 0;
						if (i < tag.Count && tag.GetField(i).CheckType((byte)128, false))
						{
							FKeyIdentifier = (tag.GetField(i) as TElASN1SimpleTag).Content;
							i++;
						}
						if (i < tag.Count && tag.GetField(i).CheckType((byte)161, true))
						{
							FAuthorityCertIssuer.LoadFromTag(tag.GetField(i) as TElASN1ConstrainedTag, true);
							i++;
						}
						if (i < tag.Count && tag.GetField(i).CheckType((byte)130, false))
							FAuthorityCertSerial = (tag.GetField(i) as TElASN1SimpleTag).Content;
						
					}
					else
						RaiseInvalidExtensionError();
				}
				else
				{
					RaiseInvalidExtensionError();
				} 
				
			} /* Try */
			finally
			{
				// Seq is released on both the success path and the error path.
				object tempObject = Seq;
				SBUtils.__Global.FreeAndNil(ref tempObject);
				Seq = tempObject as TElASN1ConstrainedTag;
			} /* Finally */
		}

		protected internal override byte[] GetValue()
		{
			TElASN1ConstrainedTag Seq;
			TElASN1SimpleTag stag;
			TElASN1ConstrainedTag tag;

			Seq = new TElASN1ConstrainedTag();
			Seq.TagId = (byte)48;
			
			// A null or empty key identifier is left out rather than written as an empty element;
			// the serial below follows the same rule.
			if ((FKeyIdentifier != null ? FKeyIdentifier.Length : 0) > 0)
			{
				stag = (Seq.GetField(Seq.AddField(false)) as TElASN1SimpleTag);
				stag.TagId = (byte)128;
				stag.Content = SBUtils.__Global.CloneBuffer(FKeyIdentifier);
			}
			
			if (FSaveIssuer)
			{
				tag = (Seq.GetField(Seq.AddField(true)) as TElASN1ConstrainedTag);
				FAuthorityCertIssuer.SaveToTag(tag);
				// Set after SaveToTag so that the [1] context tag is what remains on the element.
				tag.TagId = (byte)161;
			}
			
			if ((FAuthorityCertSerial != null ? FAuthorityCertSerial.Length : 0) > 0)
			{
				stag = (Seq.GetField(Seq.AddField(false)) as TElASN1SimpleTag);
				stag.TagId = (byte)130;
				stag.Content = SBUtils.__Global.CloneBuffer(FAuthorityCertSerial);
			}
			byte[] ValueTempArray2 = default(byte[]);
			int LenTempRef2 = 0;
			SBUtils.__Global.SetLength(ref ValueTempArray2, 0);
			// The first pass with an empty buffer only yields the encoded length in LenTempRef2.
			// The buffer is then sized to it, and the second SaveToBuffer fills it.
			Seq.SaveToBuffer(ref ValueTempArray2, ref LenTempRef2);
			SBUtils.__Global.SetLength(ref ValueTempArray2, LenTempRef2);
			byte[] ValueTempArray = ValueTempArray2;
			int LenTempRef = LenTempRef2;
			Seq.SaveToBuffer(ref ValueTempArray, ref LenTempRef);
			SBUtils.__Global.SetLength(ref ValueTempArray, LenTempRef);
			byte[] Result = ValueTempArray;
			object tempObject = Seq;
			SBUtils.__Global.FreeAndNil(ref tempObject);
			Seq = tempObject as TElASN1ConstrainedTag;
			return Result;
		}
		public TElAuthorityKeyIdentifierCRLExtension() : base()
		{
			FAuthorityCertIssuer = new TElGeneralNames();
			IssuerSet = false;
		}
	
		public byte[] KeyIdentifier { get { return FKeyIdentifier; } set { FKeyIdentifier = value; } }

		public TElGeneralNames AuthorityCertIssuer { get { return FAuthorityCertIssuer; } }

		public byte[] AuthorityCertSerial { get { return FAuthorityCertSerial; } set { FAuthorityCertSerial = value; } }

		/// <summary>
		/// Callers can set this to force or suppress writing the issuer names in GetValue.
		/// </summary>
		public bool IssuerSet { get { return FSaveIssuer; } set { FSaveIssuer = value; } }

	}
}
