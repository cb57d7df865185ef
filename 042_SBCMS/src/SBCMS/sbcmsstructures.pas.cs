/*
 * Carries a content-reference property made of a content-type OID, a content identifier and the
 * originator's signature value, packed as an ASN.1 SEQUENCE of an OBJECT IDENTIFIER and two OCTET
 * STRINGs. GetObjectID supplies the OID the property is filed under. GetValue encodes the three
 * fields in that order, and SetValue parses them back and rejects any other shape.
 */
namespace SBCMS {
	using System.Runtime.InteropServices;
	using SBPKCS7;
	using SBASN1Tree;
	using SBConstants;
	using SBUtils;
	using SBASN1;
	
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElCMSContentReference : TElCMSProperty
	{
		protected internal byte[] FContentType;
		protected internal byte[] FContentIdentifier;
		protected internal byte[] FOriginatorSignatureValue;

		protected internal override byte[] GetObjectID()
		{
			return SBConstants.__Global.SB_OID_CONTENT_REFERENCE;
		}

		protected internal override byte[] GetValue()
		{
			TElASN1ConstrainedTag seq = new TElASN1ConstrainedTag();
			byte [] result = null;
			try
			{
				seq.TagId = (int)SBASN1.__Global.SB_ASN1_SEQUENCE;
				TElASN1SimpleTag aux = seq.GetField(seq.AddField(false)) as TElASN1SimpleTag;
				aux.TagId = (int)SBASN1.__Global.SB_ASN1_OBJECT;
				aux.Content = FContentType;
				aux = seq.GetField(seq.AddField(false)) as TElASN1SimpleTag;
				aux.TagId = (int)SBASN1.__Global.SB_ASN1_OCTETSTRING;
				aux.Content = FContentIdentifier;
				aux = seq.GetField(seq.AddField(false)) as TElASN1SimpleTag;
				aux.TagId = (int)SBASN1.__Global.SB_ASN1_OCTETSTRING;
				aux.Content = FOriginatorSignatureValue;
				
				// SaveToBuffer is called twice. The first call runs with a null buffer and a
				// length of 0, and the len it reports sizes the buffer for the second call, which
				// writes the bytes. The final SetLength trims the buffer to the length actually
				// written.
				int len = 0;
				seq.SaveToBuffer(ref result, ref len);
				SBUtils.__Global.SetLength(ref result, len);
				seq.SaveToBuffer(ref result, ref len);
				SBUtils.__Global.SetLength(ref result, len);
			}
			finally
			{
				// FreeAndNil takes an object by reference, so the tag passes through a temporary.
				// The finally block frees it even when encoding throws.
				object temp1 = seq;
				SBUtils.__Global.FreeAndNil(ref temp1);
				seq = temp1 as TElASN1ConstrainedTag;
			}
			return result;
		}

		protected internal override void SetValue(byte[] Value)
		{
			TElASN1ConstrainedTag res = new TElASN1ConstrainedTag();
			try
			{
				// A buffer that LoadFromBuffer cannot parse raises the same error as a buffer with
				// the wrong shape.
				if (!res.LoadFromBuffer(Value))
					throw new EElCMSError("Invalid content reference");
				
				// The buffer must hold exactly one top-level constructed SEQUENCE.
				if (res.Count != 1 || !res.GetField(0).CheckType((int)SBASN1.__Global.SB_ASN1_SEQUENCE, true))
					throw new EElCMSError("Invalid content reference");
				
				TElASN1ConstrainedTag seq = res.GetField(0) as TElASN1ConstrainedTag;
				// The SEQUENCE must hold exactly three primitives in the order OID, OCTET STRING,
				// OCTET STRING.
				if (seq.Count != 3 || !seq.GetField(0).CheckType((int)SBASN1.__Global.SB_ASN1_OBJECT, false) || !seq.GetField(1).CheckType((int)SBASN1.__Global.SB_ASN1_OCTETSTRING, false) || !seq.GetField(2).CheckType((int)SBASN1.__Global.SB_ASN1_OCTETSTRING, false))
					throw new EElCMSError("Invalid content reference");

				// Fields are assigned only after every check passes, and each is cloned, so
				// freeing the parsed tree in finally leaves the stored values intact.
				byte[] buf1 = (seq.GetField(0) as TElASN1SimpleTag).Content;
				FContentType = (byte[])buf1.Clone();

				byte[] buf2 = (seq.GetField(1) as TElASN1SimpleTag).Content;
				FContentIdentifier = (byte[])buf2.Clone();

				byte[] buf3 = (seq.GetField(2) as TElASN1SimpleTag).Content;
				FOriginatorSignatureValue = (byte[])buf3.Clone();
			}
			finally
			{
				object temp2 = res;
				SBUtils.__Global.FreeAndNil(ref temp2);
				res = temp2 as TElASN1ConstrainedTag;
			}
		}

		public TElCMSContentReference() : base()
		{
		}

		public byte[] ContentType
		{
			get
			{
				return FContentType;
			}
			set
			{
				FContentType = value;
			}
		}

		public byte[] ContentIdentifier
		{
			get
			{
				return FContentIdentifier;
			}
			set
			{
				FContentIdentifier = value;
			}
		}

		public byte[] OriginatorSignatureValue
		{
			get
			{
				return FOriginatorSignatureValue;
			}
			set
			{
				FOriginatorSignatureValue = value;
			}
		}
    }
}
