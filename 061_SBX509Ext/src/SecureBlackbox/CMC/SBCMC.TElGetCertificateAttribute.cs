/*
 * Encodes and decodes a CMC control attribute value that names a certificate by an issuer general
 * name and an integer serial number. SaveToBuffer writes the two as a temporary ASN.1 SEQUENCE,
 * and LoadFromBuffer validates that layout and rebuilds both fields. Unlike the algorithm
 * identifiers of the POP attributes, the issuer name is not freed by Destroy, which only drops the
 * reference. A MetaClass singleton creates instances.
 */
using System;

using SBUtils;
using SBASN1;
using SBASN1Tree;
using SBPKCS10;

namespace SBCMC
{

	/// <summary>
/// SB_CMC_OID_GET_CERT attribute parser
/// </summary>
public class TElGetCertificateAttribute : TElControlAttribute
{
private SBX509Ext.TElGeneralName FIssuerName;
/// <summary>
/// The serial number is kept as a 32-bit int and goes through the int forms of ASN1WriteInteger and
/// ASN1ReadInteger.
/// </summary>
private int FSerialNumber;

protected override byte[]  GetOID()
{
	return SBConstants.__Global.SB_CMC_OID_GET_CERT;
}

private SBX509Ext.TElGeneralName  GetIssuerName()
{
	return FIssuerName;
}

private void  SetIssuerName(SBX509Ext.TElGeneralName  Value)
{
	FIssuerName = Value;
}

private int  GetSerialNumber()
{
	return FSerialNumber;
}

private void  SetSerialNumber(int  Value)
{
	FSerialNumber = Value;
}

public TElGetCertificateAttribute() : base()
{
	FIssuerName = null;
	FSerialNumber = 0;
}

public override void  Destroy()
{
	FIssuerName = null;
	base.Destroy();
}

/// <summary>
/// Writes SEQUENCE { GeneralName, INTEGER SerialNumber }. IssuerName must be assigned first because
/// SaveToTag is called on it, and the name is written into a child added as a simple tag.
/// </summary>
public override bool  SaveToBuffer(ref byte[]  Buffer, int StartIndex, ref int Size)
{
	bool  Result = false;
	SBASN1Tree.TElASN1ConstrainedTag  T = null;
	SBASN1Tree.TElASN1SimpleTag  PrChild = null;
	try {
		T = SBASN1Tree.TElASN1ConstrainedTag.CreateInstance();
		T.TagId = SBASN1Tree.__Global.SB_ASN1_SEQUENCE;
		PrChild = (SBASN1Tree.TElASN1SimpleTag) T.GetField(T.AddField(false));
		FIssuerName.SaveToTag(PrChild);
		PrChild = (SBASN1Tree.TElASN1SimpleTag) T.GetField(T.AddField(false));
		SBASN1Tree.__Global.ASN1WriteInteger(PrChild, FSerialNumber);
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
/// Requires one top-level constrained SEQUENCE with two children, the second an INTEGER. The first
/// child is checked only by TElGeneralName.LoadFromTag, and a false result from it raises the same
/// error. The new name object is assigned before that check, so a rejected name still replaces
/// IssuerName.
/// </summary>
public override void  LoadFromBuffer(byte[]  Buffer, int StartIndex, int Size)
{
	SBASN1Tree.TElASN1ConstrainedTag  T = null;
	SBASN1Tree.TElASN1ConstrainedTag  Child = null;
	SBASN1Tree.TElASN1SimpleTag  PrChild = null;
	try {
		T = SBASN1Tree.TElASN1ConstrainedTag.CreateInstance();
		if (!T.LoadFromBuffer(Buffer, StartIndex, Size))
			throw new EElCertificateRequestError("Control attribute values is corrupted");
		if (T.Count != 1 || !T.GetField(0).IsConstrained)
			throw new EElCertificateRequestError("Control attribute values is corrupted");
		Child = (SBASN1Tree.TElASN1ConstrainedTag) T.GetField(0);
		if (!Child.CheckType(SBASN1Tree.__Global.SB_ASN1_SEQUENCE, true) || Child.Count != 2 || !Child.GetField(1).CheckType(SBASN1Tree.__Global.SB_ASN1_INTEGER, false))
			throw new EElCertificateRequestError("Control attribute values is corrupted");
		FIssuerName = new SBX509Ext.TElGeneralName();
		if (!FIssuerName.LoadFromTag(Child.GetField(0)))
			throw new EElCertificateRequestError("Control attribute values is corrupted");
		// The serial number is read only after the name has loaded successfully.
		FSerialNumber = SBASN1Tree.__Global.ASN1ReadInteger((SBASN1Tree.TElASN1SimpleTag) Child.GetField(1));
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
/// Certificate issuer's name
/// </summary>
public SBX509Ext.TElGeneralName  IssuerName {get {return GetIssuerName();}set {SetIssuerName(value);}}
	/// <summary>
/// Certificate serial number
/// </summary>
public int  SerialNumber {get {return GetSerialNumber();}set {SetSerialNumber(value);}}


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
			return typeof(TElGetCertificateAttribute);
		}
	}

	static MetaClass()
	{
		fInstance = new MetaClass();
	}

	public override global::System.Object @new()
	{
		return new TElGetCertificateAttribute();
	}
}

public override TElControlAttribute.MetaClass GetMetaClass()
{
	return TElGetCertificateAttribute.MetaClass.fInstance;
}
}
}
