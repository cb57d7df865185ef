/*
 * Encodes and decodes a CMC control attribute value that holds one body part identifier and a list
 * of further body part identifiers. SaveToBuffer writes a temporary ASN.1 SEQUENCE of an INTEGER
 * and a nested SEQUENCE of INTEGERs. LoadFromBuffer validates that outer shape and reads the list
 * back position by position. The list is copied when assigned and released in Destroy, and a
 * MetaClass singleton creates instances.
 */
using System;

using SBUtils;
using SBASN1;
using SBASN1Tree;
using SBPKCS10;

namespace SBCMC
{
	/// <summary>
/// SB_CMC_OID_LRA_POP_WITNESS attribute parser
/// </summary>
public class TElLraPopWitnessAttribute : TElControlAttribute
{
private int FBodyPartId;
private int[] FBodyIds;

protected override byte[]  GetOID()
{
	return SBConstants.__Global.SB_CMC_OID_LRA_POP_WITNESS;
}

private int  GetBodyPartId()
{
	return FBodyPartId;
}

private void  SetBodyPartId(int  Value)
{
	FBodyPartId = Value;
}

private int[]  GetBodyIds()
{
	return FBodyIds;
}

private void  SetBodyIds(int[]  Value)
{
	FBodyIds = SBUtils.__Global.CloneArray(Value);
}

public TElLraPopWitnessAttribute() : base()
{
	FBodyPartId = 0;
	SBUtils.__Global.SetLength(ref FBodyIds, 0);
}

public override void  Destroy()
{
	SBUtils.__Global.ReleaseArray(ref FBodyIds);
	base.Destroy();
}

/// <summary>
/// Example: BodyPartId 7 with BodyIds {2, 5} is written as SEQUENCE { INTEGER 7, SEQUENCE { INTEGER
/// 2, INTEGER 5 } }. Size and the result come from the tree's SaveToBuffer.
/// </summary>
public override bool  SaveToBuffer(ref byte[]  Buffer, int StartIndex, ref int Size)
{
	bool  Result = false;
	SBASN1Tree.TElASN1ConstrainedTag  T = null;
	SBASN1Tree.TElASN1ConstrainedTag  PrChild = null;
	SBASN1Tree.TElASN1SimpleTag  PrPrChild = null;
	int i = 0;
	int Count = 0;
	try {
		T = SBASN1Tree.TElASN1ConstrainedTag.CreateInstance();
		T.TagId = SBASN1Tree.__Global.SB_ASN1_SEQUENCE;
		PrPrChild = (SBASN1Tree.TElASN1SimpleTag) T.GetField(T.AddField(false));
		SBASN1Tree.__Global.ASN1WriteInteger(PrPrChild, FBodyPartId);
		PrChild = (SBASN1Tree.TElASN1ConstrainedTag) T.GetField(T.AddField(true));
		PrChild.TagId = SBASN1Tree.__Global.SB_ASN1_SEQUENCE;
		// A null list counts as zero entries, which gives an empty inner SEQUENCE.
		Count = (FBodyIds == null ? 0 : FBodyIds.Length);
		
		for (i = 0;
			i <= Count - 1; i++)
		{
			PrPrChild = (SBASN1Tree.TElASN1SimpleTag) PrChild.GetField(PrChild.AddField(false));
			SBASN1Tree.__Global.ASN1WriteInteger(PrPrChild, FBodyIds[i]);
		}
		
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
/// Requires one top-level constrained SEQUENCE whose two children are an INTEGER and a constrained
/// SEQUENCE, and throws EElCertificateRequestError otherwise. The entries of the inner sequence are
/// not type-checked before the loop.
/// </summary>
public override void  LoadFromBuffer(byte[]  Buffer, int StartIndex, int Size)
{
	SBASN1Tree.TElASN1ConstrainedTag  T = null;
	SBASN1Tree.TElASN1ConstrainedTag  Child = null;
	SBASN1Tree.TElASN1ConstrainedTag  PrChild = null;
	SBASN1Tree.TElASN1SimpleTag  PrPrChild = null;
	int I = 0;
	int J = 0;
	try {
		T = SBASN1Tree.TElASN1ConstrainedTag.CreateInstance();
		if (!T.LoadFromBuffer(Buffer, StartIndex, Size))
			throw new EElCertificateRequestError("Control attribute values is corrupted");
		if (T.Count != 1 || !T.GetField(0).IsConstrained)
			throw new EElCertificateRequestError("Control attribute values is corrupted");
		Child = (SBASN1Tree.TElASN1ConstrainedTag) T.GetField(0);
		if (!Child.CheckType(SBASN1Tree.__Global.SB_ASN1_SEQUENCE, true) || Child.Count != 2 || !Child.GetField(0).CheckType(SBASN1Tree.__Global.SB_ASN1_INTEGER, false) || !Child.GetField(1).CheckType(SBASN1Tree.__Global.SB_ASN1_SEQUENCE, true))
			throw new EElCertificateRequestError("Control attribute values is corrupted");
		FBodyPartId = SBASN1Tree.__Global.ASN1ReadInteger((SBASN1Tree.TElASN1SimpleTag) Child.GetField(0));
		PrChild = (SBASN1Tree.TElASN1ConstrainedTag) Child.GetField(1);
		// The array is sized to the inner element count first, so each entry's index matches its
		// position in the sequence.
		SBUtils.__Global.SetLength(ref FBodyIds, PrChild.Count);
		
		for (I = 0; I <= (PrChild.Count - 1); I++)
		{
			// Constrained entries are skipped and their slots are not written, yet the array
			// length still equals the element count. Example: { INTEGER 4, SEQUENCE {}, INTEGER 9
			// } gives three slots, with 4 at index 0 and 9 at index 2.
			if (PrChild.GetField(I).IsConstrained)
				continue;
			PrPrChild = (SBASN1Tree.TElASN1SimpleTag) PrChild.GetField(I);
			FBodyIds[I] = SBASN1Tree.__Global.ASN1ReadInteger(PrPrChild);
		}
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
/// Array of body part identifiers
/// </summary>
public int[]  BodyIds {get {return GetBodyIds();}set {SetBodyIds(value);}}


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
			return typeof(TElLraPopWitnessAttribute);
		}
	}

	static MetaClass()
	{
		fInstance = new MetaClass();
	}

	public override global::System.Object @new()
	{
		return new TElLraPopWitnessAttribute();
	}
}

public override TElControlAttribute.MetaClass GetMetaClass()
{
	return TElLraPopWitnessAttribute.MetaClass.fInstance;
}
}
}
