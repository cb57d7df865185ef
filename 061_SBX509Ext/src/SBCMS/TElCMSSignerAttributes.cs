/*
 * Holds a CMS signer-attributes property and converts it to and from its DER value, in one of two
 * layouts chosen by Version. GetValue builds an ASN.1 tree from the claimed attributes, the
 * certified-attribute bytes and the signed assertions, then caches the encoding in FValue.
 * SetValue parses such an encoding back into those same fields. Version must be set before
 * SetValue is called, because the parser reads FVersion to pick the layout; Clear leaves the
 * version as it is.
 */
using System;

using SBASN1;
using SBASN1Tree;
using SBPKCS7Utils;
using SBUtils;
using SBConstants;
using static SBASN1.__Global;
using static SBConstants.__Global;
using static SBPKCS7Utils.__Global;
using static SBUtils.__Global;

namespace SBCMS
{
public class TElCMSSignerAttributes : TElCMSProperty
{
protected internal TSBCMSSignerAttributesVersion FVersion;
protected internal byte[] FCertifiedAttributesBinary;
protected internal TElPKCS7Attributes FClaimedAttributes;
protected internal TElPKCS7Attributes FSignedAssertions;
protected internal byte[] FAttributeCertificateType;

/// <summary>
/// The version picks the object identifier, so an encoding must be read with the same Version it
/// was written with.
/// </summary>
protected internal override byte[] GetObjectID()
{
	if (FVersion == TSBCMSSignerAttributesVersion.saVersion2)
		return (byte[])(SB_OID_SIGNER_ATTRIBUTESV2);
	else
		return (byte[])(SB_OID_SIGNER_ATTRIBUTES);
}

/// <summary>
/// Rebuilds the encoding only while FRecalculateValue is set, then caches it in FValue; otherwise
/// it returns a copy of the cached bytes. Version 2 writes each optional element only when it has
/// content, in the order [0] claimed, [1] certified, [2] assertions. Version 1 writes exactly one
/// element: [1] when certified bytes exist, else [0].
/// </summary>
protected internal override byte[] GetValue()
{
	byte[] Result = null;
	if (FRecalculateValue)
	{
		TElASN1ConstrainedTag Attrs = TElASN1ConstrainedTag.CreateInstance();
		try
		{
			Attrs.TagId = (byte)(SB_ASN1_SEQUENCE);
			if (FVersion == TSBCMSSignerAttributesVersion.saVersion2)
			{
				if (FClaimedAttributes.Count > 0)
				{
					TElASN1ConstrainedTag CtrTag = (TElASN1ConstrainedTag)(Attrs.GetField(Attrs.AddField(true)));
					// 128|32|n is a context-specific constructed tag [n], so here 0xA0 is [0], and
					// 0xA1 below is [1].
					CtrTag.TagId = (byte)(128 /* context specific */ | 32 /* constrained */ | 0);
					TElASN1ConstrainedTag CATag = (TElASN1ConstrainedTag)(CtrTag.GetField(CtrTag.AddField(true)));
					SaveAttributes(CATag, FClaimedAttributes, (byte)(SB_ASN1_SEQUENCE));
				}

				if ((FCertifiedAttributesBinary != null ? FCertifiedAttributesBinary.Length : 0) > 0)
				{
					TElASN1ConstrainedTag CtrTag = (TElASN1ConstrainedTag)(Attrs.GetField(Attrs.AddField(true)));
					CtrTag.TagId = (byte)(128 /* context specific */ | 32 /* constrained */ | 1);
					TElASN1ConstrainedTag CATag = (TElASN1ConstrainedTag)(CtrTag.GetField(CtrTag.AddField(true)));
					CATag.TagId = (byte)(SB_ASN1_SEQUENCE);
					// With no certificate type, the raw bytes go straight into [0]; with a type,
					// they become [1] { SEQUENCE { OID type, bytes } }.
					if ((FAttributeCertificateType != null ? FAttributeCertificateType.Length : 0) == 0)
					{
						TElASN1SimpleTag Cert = (TElASN1SimpleTag)(CATag.GetField(CATag.AddField(false)));
						Cert.TagId = (byte)(128 /* context specific */ | 32 /* constrained */ | 0);
						Cert.Content = FCertifiedAttributesBinary;
					}
					else
					{
						TElASN1ConstrainedTag DataTag = (TElASN1ConstrainedTag)(CATag.GetField(CATag.AddField(true)));
						DataTag.TagId = (byte)(128 /* context specific */ | 32 /* constrained */ | 1);
						TElASN1ConstrainedTag AttrCertTag = (TElASN1ConstrainedTag)(DataTag.GetField(DataTag.AddField(true)));
						AttrCertTag.TagId = (byte)(SB_ASN1_SEQUENCE);
						TElASN1SimpleTag AttrCertTypeTag = (TElASN1SimpleTag)(AttrCertTag.GetField(AttrCertTag.AddField(false)));
						AttrCertTypeTag.TagId = (byte)(SB_ASN1_OBJECT);
						AttrCertTypeTag.Content = FAttributeCertificateType;
						TElASN1SimpleTag CertTag = (TElASN1SimpleTag)(AttrCertTag.GetField(AttrCertTag.AddField(false)));
						// The bytes already carry their own tag and length, so they are emitted as
						// they are, without a header.
						CertTag.WriteHeader = false;
						CertTag.Content = FCertifiedAttributesBinary;
					}
				}

				if (FSignedAssertions.Count > 0)
				{
					TElASN1ConstrainedTag CtrTag = (TElASN1ConstrainedTag)(Attrs.GetField(Attrs.AddField(true)));
					CtrTag.TagId = (byte)(128 /* context specific */ | 32 /* constrained */ | 2);
					TElASN1ConstrainedTag CATag = (TElASN1ConstrainedTag)(CtrTag.GetField(CtrTag.AddField(true)));
					SaveAttributes(CATag, FSignedAssertions, (byte)(SB_ASN1_SEQUENCE));
				}
			}
			else
			{
				if ((FCertifiedAttributesBinary != null ? FCertifiedAttributesBinary.Length : 0) > 0)
				{
					// Version 1 puts the certified bytes as the content of a [1] tag; when they
					// exist, claimed attributes are never written.
					TElASN1SimpleTag CertTag = (TElASN1SimpleTag)(Attrs.GetField(Attrs.AddField(false)));
					CertTag.TagId = (byte)(128 /* context specific */ | 32 /* constrained */ | 1);
					CertTag.Content = FCertifiedAttributesBinary;
				}
				else
				{
					// The [0] element is written even when the claimed list is empty, so a version
					// 1 value always has one element.
					TElASN1ConstrainedTag CtrTag = (TElASN1ConstrainedTag)(Attrs.GetField(Attrs.AddField(true)));
					CtrTag.TagId = (byte)(128 /* context specific */ | 32 /* constrained */ | 0);
					TElASN1ConstrainedTag CATag = (TElASN1ConstrainedTag)(CtrTag.GetField(CtrTag.AddField(true)));
					SaveAttributes(CATag, FClaimedAttributes, (byte)(SB_ASN1_SEQUENCE));
				}
			}

			int Index = 0;
			// SaveToBuffer runs twice: after the first pass, Index gives the length the buffer is
			// set to, and the second pass fills that buffer. The same pattern is used in SetValue.
			Attrs.SaveToBuffer(ref Result, ref Index);
			SetLength(ref Result, Index);
			Attrs.SaveToBuffer(ref Result, ref Index);
			SetLength(ref Result, Index);
		}
		finally
		{
			object AttrsObj = Attrs;
			FreeAndNil(ref AttrsObj);
			Attrs = (TElASN1ConstrainedTag)AttrsObj;
		}
		// The cache holds its own copy, so callers cannot change it through the returned array.
		FValue = CloneArray(Result);
	}
	else
		Result = CloneArray(FValue);

	return Result;
}

/// <summary>
/// Clears all fields, stores the raw value through the base class, then parses it using the current
/// FVersion. Any structure error raises EElCMSError 9240. On success, FRecalculateValue is cleared,
/// so GetValue returns these bytes until something sets the flag again.
/// </summary>
protected internal override void SetValue(byte[] Value)
{
	Clear();
	base.SetValue(Value);
	TElASN1ConstrainedTag Obj = TElASN1ConstrainedTag.CreateInstance();
	try
	{
		TElASN1ConstrainedTag SAttrs;
		if (!Obj.LoadFromBuffer(Value))
			throw new EElCMSError(9240, "Invalid signer attributes");

		// The buffer must hold exactly one top-level SEQUENCE.
		if (Obj.Count != 1 || !(Obj.GetField(0).CheckType((byte)(SB_ASN1_SEQUENCE), true)))
			throw new EElCMSError(9240, "Invalid signer attributes");

		SAttrs = (TElASN1ConstrainedTag)(Obj.GetField(0));
		if (FVersion == TSBCMSSignerAttributesVersion.saVersion2)
		{
			int TagIndex = 0;
			// Optional elements are matched strictly in the order [0], [1], [2], and TagIndex
			// moves past each one that matches. An element that is out of order, or any extra
			// trailing element, is ignored rather than rejected.
			if (TagIndex < SAttrs.Count && SAttrs.GetField(TagIndex).CheckType((byte)(128 /* context specific */ | 32 /* constrained */ | 0), true))
			{ 
				/* claimedAttributes */
				if (((TElASN1ConstrainedTag)(SAttrs.GetField(TagIndex))).Count == 1 && ((TElASN1ConstrainedTag)(SAttrs.GetField(TagIndex))).GetField(0).CheckType((byte)(SB_ASN1_SEQUENCE), true))
				{
					TElASN1ConstrainedTag CA = (TElASN1ConstrainedTag)(((TElASN1ConstrainedTag)(SAttrs.GetField(TagIndex))).GetField(0));
					// ProcessAttributes signals failure with a non-zero result.
					if (ProcessAttributes(CA, FClaimedAttributes) != 0)
						throw new EElCMSError(9240, "Invalid signer attributes");
				}

				TagIndex++;
			}

			if (TagIndex < SAttrs.Count && SAttrs.GetField(TagIndex).CheckType((byte)(128 /* context specific */ | 32 /* constrained */ | 1), true))
			{
				/* certifiedAttributes */
				if (((TElASN1ConstrainedTag)(SAttrs.GetField(TagIndex))).Count == 1 && ((TElASN1ConstrainedTag)(SAttrs.GetField(TagIndex))).GetField(0).CheckType((byte)(SB_ASN1_SEQUENCE), true))
				{ 
					/* Attr. Certificate data */
					TElASN1ConstrainedTag CA = (TElASN1ConstrainedTag)(((TElASN1ConstrainedTag)(SAttrs.GetField(TagIndex))).GetField(0));
					// The [0] choice keeps the first child of [0], including its own header, as
					// the certified bytes, which matches how GetValue writes them back.
					if (CA.Count > 0 && CA.GetField(0).CheckType((byte)(128 /* context specific */ | 32 /* constrained */ | 0), true) && ((TElASN1ConstrainedTag)(CA.GetField(0))).Count > 0)
					{ 
						/* certificate */
						TElASN1CustomTag AttrCertTag = ((TElASN1ConstrainedTag)(CA.GetField(0))).GetField(0);
						int Size = 0;
						AttrCertTag.SaveToBuffer(ref FCertifiedAttributesBinary, ref Size);
						SetLength(ref FCertifiedAttributesBinary, Size);
						AttrCertTag.SaveToBuffer(ref FCertifiedAttributesBinary, ref Size);
						SetLength(ref FCertifiedAttributesBinary, Size);
					}
					else if (CA.Count > 0 && CA.GetField(0).CheckType((byte)(128 /* context specific */ | 32 /* constrained */ | 1), true) && ((TElASN1ConstrainedTag)(CA.GetField(0))).Count > 0 && ((TElASN1ConstrainedTag)(CA.GetField(0))).GetField(0).CheckType((byte)(SB_ASN1_SEQUENCE), true))
					{ 
						/* attrCert */
						TElASN1ConstrainedTag AttrCertTag = (TElASN1ConstrainedTag)(((TElASN1ConstrainedTag)(CA.GetField(0))).GetField(0));
						// In the [1] choice, the OID becomes the certificate type, and the
						// optional second element is kept whole as the certified bytes.
						if (AttrCertTag.Count > 0 && AttrCertTag.GetField(0).CheckType((byte)(SB_ASN1_OBJECT), false))
						{
							FAttributeCertificateType = CloneArray(((TElASN1SimpleTag)(AttrCertTag.GetField(0))).Content);
							if (AttrCertTag.Count > 1)
							{
								int Size = 0;
								AttrCertTag.GetField(1).SaveToBuffer(ref FCertifiedAttributesBinary, ref Size);
								SetLength(ref FCertifiedAttributesBinary, Size);
								AttrCertTag.GetField(1).SaveToBuffer(ref FCertifiedAttributesBinary, ref Size);
								SetLength(ref FCertifiedAttributesBinary, Size);
							}
						}
					}
				}

				TagIndex++;
			}

			if (TagIndex < SAttrs.Count && SAttrs.GetField(TagIndex).CheckType((byte)(128 /* context specific */ | 32 /* constrained */ | 2), true))
			{
				/* signedAssertions  */
				if (((TElASN1ConstrainedTag)(SAttrs.GetField(TagIndex))).Count == 1 && ((TElASN1ConstrainedTag)(SAttrs.GetField(TagIndex))).GetField(0).CheckType((byte)(SB_ASN1_SEQUENCE), true))
				{ 
					TElASN1ConstrainedTag CA = (TElASN1ConstrainedTag)(((TElASN1ConstrainedTag)(SAttrs.GetField(TagIndex))).GetField(0));
					if (ProcessAttributes(CA, FSignedAssertions) != 0)
						throw new EElCMSError(9240, "Invalid signer attributes");
				}
			}
		}
		else
		{
			// Version 1 requires exactly one element, either [0] or [1]; anything else raises
			// error 9240.
			if (SAttrs.Count != 1)
				throw new EElCMSError(9240, "Invalid signer attributes");

			if (SAttrs.GetField(0).CheckType((byte)(128 /* context specific */ | 32 /* constrained */ | 0), true) &&
				((TElASN1ConstrainedTag)(SAttrs.GetField(0))).Count == 1 && ((TElASN1ConstrainedTag)(SAttrs.GetField(0))).GetField(0).CheckType((byte)(SB_ASN1_SEQUENCE), true))
			{
				TElASN1ConstrainedTag CA = (TElASN1ConstrainedTag)(((TElASN1ConstrainedTag)(SAttrs.GetField(0))).GetField(0));
				if (ProcessAttributes(CA, FClaimedAttributes) != 0)
					throw new EElCMSError(9240, "Invalid signer attributes");
			}
			else if (SAttrs.GetField(0).CheckType((byte)(128 /* context specific */ | 32 /* constrained */ | 1), true) &&
				((TElASN1ConstrainedTag)(SAttrs.GetField(0))).Count == 1)
			{ 
				// TagIndex is reused here as the size and offset counter for the two-pass save,
				// not as an element index.
				int TagIndex = 0;
				((TElASN1ConstrainedTag)(SAttrs.GetField(0))).GetField(0).SaveToBuffer(ref FCertifiedAttributesBinary, ref TagIndex);
				SetLength(ref FCertifiedAttributesBinary, TagIndex);
				((TElASN1ConstrainedTag)(SAttrs.GetField(0))).GetField(0).SaveToBuffer(ref FCertifiedAttributesBinary, ref TagIndex);
				SetLength(ref FCertifiedAttributesBinary, TagIndex);
			}
			else
				throw new EElCMSError(9240, "Invalid signer attributes");
		}
	}
	finally
	{
		object ObjRef = Obj;
		FreeAndNil(ref ObjRef);
		Obj = (TElASN1ConstrainedTag)ObjRef;
	}
	FRecalculateValue = false;
}

/// <summary>
/// Stores a private copy, so later changes to the caller's array do not affect this object.
/// </summary>
protected internal void SetCertifiedAttributesBinary(byte[] V)
{
	FCertifiedAttributesBinary = CloneArray(V);
}

/// <summary>
/// Starts as version 1 with empty lists and an empty certificate type, so GetValue would write a
/// single empty [0] element.
/// </summary>
public TElCMSSignerAttributes()
{
	FClaimedAttributes = new TElPKCS7Attributes();
	FSignedAssertions = new TElPKCS7Attributes();

	FVersion = TSBCMSSignerAttributesVersion.saVersion1;
	FAttributeCertificateType = EmptyArray();
}

/// <summary>
/// Frees both attribute lists and releases the certified bytes before the base class cleanup.
/// </summary>
public override void Destroy()
{
	object Attrs = FClaimedAttributes;
	FreeAndNil(ref Attrs);
	FClaimedAttributes = (TElPKCS7Attributes)Attrs;
	Attrs = FSignedAssertions;
	FreeAndNil(ref Attrs);
	FSignedAssertions = (TElPKCS7Attributes)Attrs;

	ReleaseArray(ref FCertifiedAttributesBinary);
	base.Destroy();
}

/// <summary>
/// Empties the lists by setting Count to 0, keeping the same list objects, so references already
/// returned by ClaimedAttributes and SignedAssertions stay valid.
/// </summary>
public void Clear()
{
	FCertifiedAttributesBinary = EmptyArray();
	FClaimedAttributes.Count = 0;
	FSignedAssertions.Count = 0;
	FAttributeCertificateType = EmptyArray();
}

/// <summary>
/// Returns the live list; adding to it changes what GetValue writes on its next rebuild.
/// </summary>
public TElPKCS7Attributes ClaimedAttributes
{
	get
	{
		return FClaimedAttributes;
	}

}

public byte[] CertifiedAttributesBinary
{
	get
	{
		return FCertifiedAttributesBinary;
	}
	set
	{
		SetCertifiedAttributesBinary(value);
	}

}

public TElPKCS7Attributes SignedAssertions
{
	get
	{
		return FSignedAssertions;
	}

}

public TSBCMSSignerAttributesVersion Version
{
	get
	{
		return FVersion;
	}
	set
	{
		FVersion = value;
	}
}

/// <summary>
/// The getter returns the stored array itself, and the setter stores the given array directly. A
/// non-empty value makes version 2 wrap the certified bytes in the [1] form with this OID.
/// </summary>
public byte[] AttributeCertificateType
{
	get
	{
		return FAttributeCertificateType;
	}
	set
	{
		FAttributeCertificateType = value;
	}
}
}
}
