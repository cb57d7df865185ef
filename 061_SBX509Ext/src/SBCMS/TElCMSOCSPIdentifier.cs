/*
 * Holds an OCSP responder identifier and a time, and converts them to and from an ASN.1 SEQUENCE
 * of two fields. The first field is a context-specific [1] wrapping a name or a [2] wrapping a
 * key-hash octet string, and the second is a GeneralizedTime. LoadFromTag clears the current
 * values before parsing, SaveToTag appends both fields to the given tag, and Assign copies another
 * instance's values.
 */
using System;
using SBUtils;

#pragma warning disable 1591

namespace SBCMS
{
	public class TElCMSOCSPIdentifier : TSBDisposableBase
	{

	protected internal SBOCSPClient.TElOCSPResponderID FResponderID;
	protected internal DateTime FTime;

	protected internal void LoadFromTag(SBASN1Tree.TElASN1ConstrainedTag Tag)
	{
		Clear();
		// Only the outer shape is checked here, and a mismatch throws error 9221; the inner
		// responder field is checked separately below.
		if ((Tag.TagId != (byte)0x30 /* SEQUENCE */) 
			|| (Tag.Count != 2) || (!Tag.GetField(0).IsConstrained) || (!Tag.GetField(1).CheckType((byte)24 /* GeneralizedTime */, false)))
			throw new EElCMSError(9221, "Invalid OCSP Identifier");

		SBASN1Tree.TElASN1ConstrainedTag TmpTag = Tag.GetField(0) as SBASN1Tree.TElASN1ConstrainedTag;
		// A [1] or [2] wrapper whose content does not match, or any other tag, is skipped without
		// error, so the responder ID keeps the values set by Clear.
		if (TmpTag.CheckType((byte)(0xa0 /* context specific, constructed */ | 1), true))
		{
			if (TmpTag.Count == 1 && TmpTag.GetField(0).CheckType((byte)0x30 /* SEQUENCE */, true))
				FResponderID.Name.LoadFromTag(TmpTag.GetField(0) as SBASN1Tree.TElASN1ConstrainedTag, false);
		}
		else if (TmpTag.CheckType((byte)(0xa0 /* context specific, constructed */ | 2), true))
			if (TmpTag.Count == 1 && TmpTag.GetField(0).CheckType((byte)4 /* OctetString */, false))
				FResponderID.SHA1KeyHash = ((SBASN1Tree.TElASN1SimpleTag)TmpTag.GetField(0)).Content;
		
		SBASN1Tree.TElASN1SimpleTag SimpleTag = Tag.GetField(1) as SBASN1Tree.TElASN1SimpleTag;
		FTime = SBUtils.__Global.GeneralizedTimeToDateTime(SBUtils.__Global.StringOfBytes(SimpleTag.Content));
	}

	protected internal void SaveToTag(SBASN1Tree.TElASN1ConstrainedTag Tag)
	{
		Tag.TagId = (byte)0x30 /* SEQUENCE */;
		SBASN1Tree.TElASN1SimpleTag SimpleTag;
		SBASN1Tree.TElASN1ConstrainedTag ConstrTag = Tag.GetField(Tag.AddField(true)) as SBASN1Tree.TElASN1ConstrainedTag;
		// A non-empty key hash takes precedence and is written as [2]; otherwise the name is
		// written as [1], even if it holds no values.
		if (FResponderID.SHA1KeyHash != null && FResponderID.SHA1KeyHash.Length > 0)
		{
		    ConstrTag.TagId = (byte)(0xa0 /* context specific, constructed */ | 2);
			SimpleTag = ConstrTag.GetField(ConstrTag.AddField(false)) as SBASN1Tree.TElASN1SimpleTag;
			SimpleTag.TagId = (byte)4 /* OctetString */;
			SimpleTag.Content = SBUtils.__Global.CloneArray(FResponderID.SHA1KeyHash);
		}
		else
		{
		    ConstrTag.TagId = (byte)(0xa0 /* context specific, constructed */ | 1);
			SBASN1Tree.TElASN1ConstrainedTag t = (SBASN1Tree.TElASN1ConstrainedTag)ConstrTag.GetField(ConstrTag.AddField(true));
			FResponderID.Name.SaveToTag(t);
		}

		SimpleTag = Tag.GetField(Tag.AddField(false)) as SBASN1Tree.TElASN1SimpleTag;
		SimpleTag.TagId = (byte)24 /* GeneralizedTime */;
		SimpleTag.Content = SBUtils.__Global.BytesOfString(SBUtils.__Global.DateTimeToGeneralizedTime(FTime));
	}

	public TElCMSOCSPIdentifier() : base()
	{
		FResponderID = new SBOCSPClient.TElOCSPResponderID();
		// OLE date 0 is 30 December 1899, which serves as the unset time; Clear resets to the same
		// value.
		FTime = DateTime.FromOADate(0);
	}

	public override void Destroy()
	{
		object tmp = FResponderID;
		// FreeAndNil takes an object reference, so a temporary is passed and the result is cast
		// back into the field.
		SBUtils.__Global.FreeAndNil(ref tmp);
		FResponderID = (SBOCSPClient.TElOCSPResponderID) tmp;
		base.Destroy();
	}

	public void Assign(TElCMSOCSPIdentifier Source)
	{
		// The name is assigned into this instance's existing object rather than being replaced by
		// the source's object.
		FResponderID.Name.Assign(Source.ResponderID.Name);
		FResponderID.SHA1KeyHash = SBUtils.__Global.CloneArray(Source.ResponderID.SHA1KeyHash);
		FTime = Source.FTime;
	}

	public void Clear()
	{
		FResponderID.Clear();
		FTime = DateTime.FromOADate(0);
	}

	public SBOCSPClient.TElOCSPResponderID ResponderID { get { return FResponderID; } }
	public DateTime Time { get { return FTime; } set { FTime = value; } }

	} // TElCMSOCSPIdentifier class

} // namespace
