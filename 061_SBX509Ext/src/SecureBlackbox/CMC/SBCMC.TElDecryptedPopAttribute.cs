/*
 * Encodes and decodes one CMC control attribute value that holds a body part identifier, an
 * algorithm identifier and a byte string. SaveToBuffer builds a temporary ASN.1 SEQUENCE of
 * INTEGER, algorithm identifier and OCTET STRING and serializes it. LoadFromBuffer parses the same
 * three-element layout back into the fields, raising EElCertificateRequestError when the shape
 * differs. The attribute owns its algorithm identifier object and frees it in Destroy. A nested
 * MetaClass singleton lets code holding only the base metaclass create instances of this class.
 */
using System;

using SBUtils;
using SBASN1;
using SBASN1Tree;
using SBPKCS10;

namespace SBCMC
{

	/// <summary>
/// SB_CMC_OID_DECRYPTED_POP attribute parser
/// </summary>
public class TElDecryptedPopAttribute : TElControlAttribute
{
private int FBodyPartId;
private SBAlgorithmIdentifier.TElAlgorithmIdentifier FPOPAlgID;
private byte[]  FPOP;

protected override byte[]  GetOID()
{
	return SBConstants.__Global.SB_CMC_OID_DECRYPTED_POP;
}

private int  GetBodyPartId()
{
	return FBodyPartId;
}

private void  SetBodyPartId(int  Value)
{
	FBodyPartId = Value;
}

private SBAlgorithmIdentifier.TElAlgorithmIdentifier  GetPOPAlgID()
{
	return FPOPAlgID;
}

private void  SetPOPAlgID(SBAlgorithmIdentifier.TElAlgorithmIdentifier  Value)
{
	FPOPAlgID = Value;
}

private byte[]  GetPOP()
{
	return FPOP;
}

private void  SetPOP(byte[]  Value)
{
	// The array is cloned, so later edits to the caller's array do not change the value that gets
	// encoded.
	FPOP = SBUtils.__Global.CloneArray(Value);
}

public TElDecryptedPopAttribute() : base()
{
	FBodyPartId = 0;
	FPOPAlgID = null;
	FPOP = SBUtils.__Global.EmptyArray();
}

public override void  Destroy()
{
	// FreeAndNil releases the algorithm identifier and leaves the field null, so any object
	// assigned through POPAlgID is released here.
	if (FPOPAlgID != null)
	{
		Object tempObject;
		tempObject = FPOPAlgID;
		SBUtils.__Global.FreeAndNil(ref tempObject);
		FPOPAlgID = (SBAlgorithmIdentifier.TElAlgorithmIdentifier) tempObject;
	}
	base.Destroy();
}

/// <summary>
/// Writes SEQUENCE { INTEGER BodyPartId, AlgorithmIdentifier, OCTET STRING POP } at StartIndex, and
/// both Size and the result come from the tree's SaveToBuffer. POPAlgID must be assigned first,
/// because SaveToTag is called on it directly.
/// </summary>
public override bool  SaveToBuffer(ref byte[]  Buffer, int StartIndex, ref int Size)
{
	bool  Result = false;
	SBASN1Tree.TElASN1ConstrainedTag  T = null;
	SBASN1Tree.TElASN1ConstrainedTag  Child = null;
	SBASN1Tree.TElASN1SimpleTag  PrChild = null;
	try {
		T = SBASN1Tree.TElASN1ConstrainedTag.CreateInstance();
		T.TagId = SBASN1Tree.__Global.SB_ASN1_SEQUENCE;
		PrChild = (SBASN1Tree.TElASN1SimpleTag) T.GetField(T.AddField(false));
		SBASN1Tree.__Global.ASN1WriteInteger(PrChild, FBodyPartId);
		Child = (SBASN1Tree.TElASN1ConstrainedTag) T.GetField(T.AddField(true));
		FPOPAlgID.SaveToTag(Child);
		PrChild = (SBASN1Tree.TElASN1SimpleTag) T.GetField(T.AddField(false));
		// The WriteOctetString output becomes the raw content, and the tag's own header is turned
		// off, so exactly those bytes are emitted.
		PrChild.WriteHeader = false;
		PrChild.Content = SBASN1.__Global.WriteOctetString(FPOP);
		Result = T.SaveToBuffer(ref Buffer, StartIndex, ref Size);
	}
	finally {
		// The tree is freed on every path, including after an exception.
		Object tempObject;
		tempObject = T;
		SBUtils.__Global.FreeAndNil(ref tempObject);
		T = (SBASN1Tree.TElASN1ConstrainedTag) tempObject;
	}
	return Result;
}

/// <summary>
/// Requires exactly one top-level constrained element with three children; only the first (INTEGER)
/// and third (OCTET STRING) are type-checked. Any mismatch in these checks throws before any field
/// changes, but a failure while reading the algorithm identifier can leave BodyPartId already
/// updated.
/// </summary>
public override void  LoadFromBuffer(byte[]  Buffer, int StartIndex, int Size)
{
	SBASN1Tree.TElASN1ConstrainedTag  T = null;
	SBASN1Tree.TElASN1ConstrainedTag  Child = null;
	SBASN1Tree.TElASN1ConstrainedTag  Child1 = null;
	SBASN1Tree.TElASN1SimpleTag  PrChild = null;
	try {
		T = SBASN1Tree.TElASN1ConstrainedTag.CreateInstance();
		if (!T.LoadFromBuffer(Buffer, StartIndex, Size))
			throw new EElCertificateRequestError("Control attribute values is corrupted");
		if (T.Count != 1 || !T.GetField(0).IsConstrained)
			throw new EElCertificateRequestError("Control attribute values is corrupted");
		Child = (SBASN1Tree.TElASN1ConstrainedTag) T.GetField(0);
		if (Child.Count != 3 || !Child.GetField(0).CheckType(SBASN1Tree.__Global.SB_ASN1_INTEGER, false) || !Child.GetField(2).CheckType(SBASN1Tree.__Global.SB_ASN1_OCTETSTRING, false))
			throw new EElCertificateRequestError("Control attribute values is corrupted");
		PrChild = (SBASN1Tree.TElASN1SimpleTag) Child.GetField(0);
		FBodyPartId = SBASN1Tree.__Global.ASN1ReadInteger(PrChild);
		Child1 = (SBASN1Tree.TElASN1ConstrainedTag) Child.GetField(1);
		FPOPAlgID = SBAlgorithmIdentifier.TElAlgorithmIdentifier.CreateFromTag(Child1);
		PrChild = (SBASN1Tree.TElASN1SimpleTag) Child.GetField(2);
		FPOP = PrChild.Content;
	}
	finally {
		Object tempObject;
		tempObject = T;
		SBUtils.__Global.FreeAndNil(ref tempObject);
		T = (SBASN1Tree.TElASN1ConstrainedTag) tempObject;
	}
}

	public byte[] OID {get {return GetOID();}}
	/// <summary>
/// Body part identifier
/// </summary>
public int  BodyPartId {get {return GetBodyPartId();}set {SetBodyPartId(value);}}
	/// <summary>
/// The algorithm ID for the POP
/// </summary>
public SBAlgorithmIdentifier.TElAlgorithmIdentifier  POPAlgID {get {return GetPOPAlgID();}set {SetPOPAlgID(value);}}
	/// <summary>
/// The decrypted POP
/// </summary>
public byte[]  POP {get {return GetPOP();}set {SetPOP(value);}}


/// <summary>
/// Class definition.
/// </summary>
public class MetaClass : TElControlAttribute.MetaClass
{
	public MetaClass() : base() {}
	/// <summary>
	/// A single shared instance, created once by the static constructor and returned by both
	/// Instance and GetMetaClass.
	/// </summary>
	internal static readonly MetaClass fInstance;
	public static MetaClass Instance
	{
		get
		{
			return fInstance;
		}
	}
	public override global::System.Type  ActualType
	{
		get
		{
			return typeof(TElDecryptedPopAttribute);
		}
	}

	static MetaClass()
	{
		fInstance = new MetaClass();
	}

	/// <summary>
	/// A factory used through the metaclass to produce a fresh attribute with default field values.
	/// </summary>
	public override global::System.Object @new()
	{
		return new TElDecryptedPopAttribute();
	}
}

public override TElControlAttribute.MetaClass GetMetaClass()
{
	return TElDecryptedPopAttribute.MetaClass.fInstance;
}
}
}
