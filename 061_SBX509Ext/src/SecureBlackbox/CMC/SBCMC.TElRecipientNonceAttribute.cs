/*
 * Encodes and decodes a CMC control attribute value that is a single OCTET STRING of nonce bytes,
 * without building an ASN.1 tree. SaveToBuffer uses a size-probe protocol, and LoadFromBuffer
 * accepts only a non-empty OCTET STRING.
 */
using System;

using SBUtils;
using SBASN1;
using SBPKCS10;

namespace SBCMC
{
	/// <summary>
/// SB_CMC_OID_RECIPIENT_NONCE attribute parser
/// </summary>
public class TElRecipientNonceAttribute : TElControlAttribute
{
private byte[] FNonce;

protected override byte[]  GetOID()
{
	return SBConstants.__Global.SB_CMC_OID_RECIPIENT_NONCE;
}

private byte[]  GetNonce()
{
	return FNonce;
}

private void  SetNonce(byte[]  Value)
{
	FNonce = SBUtils.__Global.CloneArray(Value);
}

public TElRecipientNonceAttribute() : base()
{
	FNonce = SBUtils.__Global.EmptyArray();
}

public override void  Destroy()
{
	SBUtils.__Global.ReleaseArray(ref FNonce);
	base.Destroy();
}

/// <summary>
/// If Size is smaller than the encoding, Size is set to the needed length and false is returned
/// without writing. Example: a 20-byte encoding with Size 8 returns false and sets Size to 20, and
/// a retry with Size 20 writes the bytes and returns true.
/// </summary>
public override bool  SaveToBuffer(ref byte[]  Buffer, int StartIndex, ref int Size)
{
	bool  Result = false;
	byte[]  B = null;
	try {
		B = SBASN1.__Global.WriteOctetString(FNonce);
		if (Size < (B == null ? 0 : B.Length))
		{
			Size = (B == null ? 0 : B.Length);
			Result = false;
		}
		else
		{
			Size = (B == null ? 0 : B.Length);
			Result = true;
			SBUtils.__Global.SBMove(B, 0, Buffer, StartIndex, Size);
		}
	}
	finally {
		SBUtils.__Global.ReleaseArray(ref B);
	}
	return Result;
}

public override void  LoadFromBuffer(byte[]  Buffer, int StartIndex, int Size)
{
	int LTag = 0;
	// Copies Size bytes from StartIndex, then reads one primitive value and its tag number.
	byte[]  LBuf = SBASN1Tree.__Global.ASN1ReadSimpleValue(SBUtils.__Global.CloneBuffer(Buffer, StartIndex, Size), ref LTag);
	// Tag 4 is the ASN.1 universal OCTET STRING tag, and empty contents are rejected as well.
	if ((LBuf == null ? 0 : LBuf.Length) == 0 || LTag != 4)
		throw new EElCertificateRequestError("Control attribute values is corrupted");
	FNonce = LBuf;
}

	public byte[] OID {get {return GetOID();}}
	/// <summary>
/// Random nonce
/// </summary>
public byte[]  Nonce {get {return GetNonce();}set {SetNonce(value);}}


/// <summary>
/// Class definition.
/// </summary>
public class MetaClass : TElControlAttribute.MetaClass
{
	public MetaClass() : base() {}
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
			return typeof(TElRecipientNonceAttribute);
		}
	}

	static MetaClass()
	{
		fInstance = new MetaClass();
	}

	public override global::System.Object @new()
	{
		return new TElRecipientNonceAttribute();
	}
}

public override TElControlAttribute.MetaClass GetMetaClass()
{
	return TElRecipientNonceAttribute.MetaClass.fInstance;
}
}
}
