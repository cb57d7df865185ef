/*
 * Encodes and decodes a CMC control attribute value made of a tagged request, a CMS content info,
 * two algorithm identifiers and a witness byte string. SaveToBuffer puts these five parts, in that
 * order, into a temporary ASN.1 SEQUENCE and serializes it. LoadFromBuffer checks the element
 * count and some element types, then rebuilds each part from its position. The setters store the
 * four object fields by reference and Destroy frees them, so the attribute owns whatever is
 * assigned; only the witness bytes are copied. MetaClass exposes a singleton factory for this
 * type.
 */
using System;

using SBUtils;
using SBASN1;
using SBASN1Tree;
using SBPKCS10;

namespace SBCMC
{

	/// <summary>
/// SB_CMC_OID_ENCRYPTED_POP attribute parser
/// </summary>
public class TElEncryptedPopAttribute : TElControlAttribute
{
private TElTaggedRequest FRequest;
private TElContentInfo FCMS;
private SBAlgorithmIdentifier.TElAlgorithmIdentifier FPOPAlgID;
private SBAlgorithmIdentifier.TElAlgorithmIdentifier FWitnessAlgID;
private byte[]  FWitness;

protected override byte[]  GetOID()
{
	return SBConstants.__Global.SB_CMC_OID_ENCRYPTED_POP;
}

private TElTaggedRequest  GetRequest()
{
	return FRequest;
}

private void  SetRequest(TElTaggedRequest  Value)
{
	FRequest = Value;
}

private TElContentInfo  GetCMS()
{
	return FCMS;
}

private void  SetCMS(TElContentInfo  Value)
{
	FCMS = Value;
}

private SBAlgorithmIdentifier.TElAlgorithmIdentifier  GetPOPAlgID()
{
	return FPOPAlgID;
}

private void  SetPOPAlgID(SBAlgorithmIdentifier.TElAlgorithmIdentifier  Value)
{
	FPOPAlgID = Value;
}

private SBAlgorithmIdentifier.TElAlgorithmIdentifier  GetWitnessAlgID()
{
	return FWitnessAlgID;
}

private void  SetWitnessAlgID(SBAlgorithmIdentifier.TElAlgorithmIdentifier  Value)
{
	FWitnessAlgID = Value;
}

private byte[]  GetWitness()
{
	return FWitness;
}

private void  SetWitness(byte[]  Value)
{
	FWitness = SBUtils.__Global.CloneArray(Value);
}

public TElEncryptedPopAttribute() : base()
{
	FRequest = null;
	FCMS = null;
	FPOPAlgID = null;
	FWitnessAlgID = null;
	FWitness = SBUtils.__Global.EmptyArray();
}

/// <summary>
/// Each owned object is released only when present, and FreeAndNil leaves every field null
/// afterwards.
/// </summary>
public override void  Destroy()
{
	if (FRequest != null)
	{
		Object tempObject;
		tempObject = FRequest;
		SBUtils.__Global.FreeAndNil(ref tempObject);
		FRequest = (TElTaggedRequest) tempObject;
	}
	if (FCMS != null)
	{
		Object tempObject2;
		tempObject2 = FCMS;
		SBUtils.__Global.FreeAndNil(ref tempObject2);
		FCMS = (TElContentInfo) tempObject2;
	}
	if (FPOPAlgID != null)
	{
		Object tempObject3;
		tempObject3 = FPOPAlgID;
		SBUtils.__Global.FreeAndNil(ref tempObject3);
		FPOPAlgID = (SBAlgorithmIdentifier.TElAlgorithmIdentifier) tempObject3;
	}
	if (FWitnessAlgID != null)
	{
		Object tempObject4;
		tempObject4 = FWitnessAlgID;
		SBUtils.__Global.FreeAndNil(ref tempObject4);
		FWitnessAlgID = (SBAlgorithmIdentifier.TElAlgorithmIdentifier) tempObject4;
	}
	base.Destroy();
}

/// <summary>
/// Produces SEQUENCE { TaggedRequest, ContentInfo, AlgorithmIdentifier, AlgorithmIdentifier, OCTET
/// STRING }. Request, CMS, POPAlgID and WitnessAlgID must all be assigned, since SaveToTag is
/// called on each; Size and the result come from the tree's SaveToBuffer.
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
		// Each AddField(true) appends a constrained child that the next SaveToTag fills. The order
		// of these pairs fixes the positions that LoadFromBuffer reads back by index.
		Child = (SBASN1Tree.TElASN1ConstrainedTag) T.GetField(T.AddField(true));
		FRequest.SaveToTag(Child);
		Child = (SBASN1Tree.TElASN1ConstrainedTag) T.GetField(T.AddField(true));
		FCMS.SaveToTag(Child);
		Child = (SBASN1Tree.TElASN1ConstrainedTag) T.GetField(T.AddField(true));
		FPOPAlgID.SaveToTag(Child);
		Child = (SBASN1Tree.TElASN1ConstrainedTag) T.GetField(T.AddField(true));
		FWitnessAlgID.SaveToTag(Child);
		PrChild = (SBASN1Tree.TElASN1SimpleTag) T.GetField(T.AddField(false));
		// The WriteOctetString bytes become the raw content with the header turned off, so they
		// are emitted as they are.
		PrChild.WriteHeader = false;
		PrChild.Content = SBASN1.__Global.WriteOctetString(FWitness);
		Result = T.SaveToBuffer(ref Buffer, StartIndex, ref Size);
	}
	finally {
		Object tempObject;
		tempObject = T;
		SBUtils.__Global.FreeAndNil(ref tempObject);
		T = (SBASN1Tree.TElASN1ConstrainedTag) tempObject;
	}
	return Result;
}

/// <summary>
/// Accepts only one top-level constrained element with exactly five children, where children 2 and
/// 3 must be constrained SEQUENCEs and child 4 must be an OCTET STRING; these checks throw
/// EElCertificateRequestError before any field changes. Children 0 and 1 are not type-checked here
/// and are passed as constrained tags to the request and content-info loaders.
/// </summary>
public override void  LoadFromBuffer(byte[]  Buffer, int StartIndex, int Size)
{
	SBASN1Tree.TElASN1ConstrainedTag  T = null;
	SBASN1Tree.TElASN1ConstrainedTag  Child1 = null;
	SBASN1Tree.TElASN1ConstrainedTag  Child = null;
	SBASN1Tree.TElASN1SimpleTag  PrChild = null;
	try {
		T = SBASN1Tree.TElASN1ConstrainedTag.CreateInstance();
		if (!T.LoadFromBuffer(Buffer, StartIndex, Size))
			throw new EElCertificateRequestError("Control attribute values is corrupted");
		if (T.Count != 1 || !T.GetField(0).IsConstrained)
			throw new EElCertificateRequestError("Control attribute values is corrupted");
		Child = (SBASN1Tree.TElASN1ConstrainedTag) T.GetField(0);
		if (Child.Count != 5 || !Child.GetField(2).CheckType(SBASN1Tree.__Global.SB_ASN1_SEQUENCE, true) || !Child.GetField(3).CheckType(SBASN1Tree.__Global.SB_ASN1_SEQUENCE, true) || !Child.GetField(4).CheckType(SBASN1Tree.__Global.SB_ASN1_OCTETSTRING, false))
			throw new EElCertificateRequestError("Control attribute values is corrupted");
		Child1 = (SBASN1Tree.TElASN1ConstrainedTag) Child.GetField(0);
		// A fresh request and content info are created on every load and filled from positions 0
		// and 1.
		FRequest = new TElTaggedRequest();
		FRequest.LoadFromTag(Child1);
		Child1 = (SBASN1Tree.TElASN1ConstrainedTag) Child.GetField(1);
		FCMS = new TElContentInfo();
		FCMS.LoadFromTag(Child1);
		Child1 = (SBASN1Tree.TElASN1ConstrainedTag) Child.GetField(2);
		FPOPAlgID = SBAlgorithmIdentifier.TElAlgorithmIdentifier.CreateFromTag(Child1);
		Child1 = (SBASN1Tree.TElASN1ConstrainedTag) Child.GetField(3);
		FWitnessAlgID = SBAlgorithmIdentifier.TElAlgorithmIdentifier.CreateFromTag(Child1);
		PrChild = (SBASN1Tree.TElASN1SimpleTag) Child.GetField(4);
		FWitness = PrChild.Content;
	}
	finally {
		// T is freed whether parsing succeeds or throws.
		Object tempObject;
		tempObject = T;
		SBUtils.__Global.FreeAndNil(ref tempObject);
		T = (SBASN1Tree.TElASN1ConstrainedTag) tempObject;
	}
}

	public byte[] OID {get {return GetOID();}}
	/// <summary>
/// The tagged request
/// </summary>
public TElTaggedRequest  Request {get {return GetRequest();}set {SetRequest(value);}}
	/// <summary>
/// The CMS message with the encrypted witness
/// </summary>
public TElContentInfo  CMS {get {return GetCMS();}set {SetCMS(value);}}
	/// <summary>
/// The algorithm ID for the POP
/// </summary>
public SBAlgorithmIdentifier.TElAlgorithmIdentifier  POPAlgID {get {return GetPOPAlgID();}set {SetPOPAlgID(value);}}
	/// <summary>
/// The algorithm ID for the witness
/// </summary>
public SBAlgorithmIdentifier.TElAlgorithmIdentifier  WitnessAlgID {get {return GetWitnessAlgID();}set {SetWitnessAlgID(value);}}
	/// <summary>
/// The witness value
/// </summary>
public byte[]  Witness {get {return GetWitness();}set {SetWitness(value);}}


/// <summary>
/// Class definition.
/// </summary>
public class MetaClass : TElControlAttribute.MetaClass
{
	public MetaClass() : base() {}
	/// <summary>
	/// A single shared instance, created by the static constructor.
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
			return typeof(TElEncryptedPopAttribute);
		}
	}

	static MetaClass()
	{
		fInstance = new MetaClass();
	}

	/// <summary>
	/// Creates a new attribute with all object fields null and an empty witness.
	/// </summary>
	public override global::System.Object @new()
	{
		return new TElEncryptedPopAttribute();
	}
}

public override TElControlAttribute.MetaClass GetMetaClass()
{
	return TElEncryptedPopAttribute.MetaClass.fInstance;
}
}
}
