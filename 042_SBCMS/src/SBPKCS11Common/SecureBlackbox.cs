using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.ComponentModel;
using SBRDN;
using SBX509;
using SBUtils;
using SBASN1Tree;
using SBPublicKeyCrypto;
using SBMath;
using SBSHA;
using System.Runtime.CompilerServices;

#pragma warning disable 1591
#if KEPT_OUT_REPEAT // packed repeats of 061's CK_MECHANISM, TPKCS11TokenInfo and TPKCS11Version, which are built
namespace SBPKCS11Common
{

/// <summary>
/// Pack = 1 with uint fields fixes this layout for marshalling across the token interface; field
/// order and sizes must stay as they are.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct CK_MECHANISM
{
	public uint mechanism;
	public IntPtr pParameter;
	public uint ulParameterLen;
}

[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct TPKCS11TokenInfo
{
	/// <summary>
	/// The fixed array sizes must match the native structure, or every field after them is
	/// misaligned.
	/// </summary>
	[MarshalAs(UnmanagedType.ByValArray, SizeConst=32)]
	public byte[] _label;
	[MarshalAs(UnmanagedType.ByValArray, SizeConst=32)]
	public byte[] manufacturerID;
	[MarshalAs(UnmanagedType.ByValArray, SizeConst=16)]
	public byte[] model;
	[MarshalAs(UnmanagedType.ByValArray, SizeConst=16)]
	public byte[] serialNumber;
	public uint flags;
	public uint ulMaxSessionCount;
	public uint ulSessionCount;
	public uint ulMaxRwSessionCount;
	public uint ulRwSessionCount;
	public uint ulMaxPinLen;
	public uint ulMinPinLen;
	public uint ulTotalPublicMemory;
	public uint ulFreePublicMemory;
	public uint ulTotalPrivateMemory;
	public uint ulFreePrivateMemory;
	public TPKCS11Version hardwareVersion;
	public TPKCS11Version firmwareVersion;
	[MarshalAs(UnmanagedType.ByValArray, SizeConst=16)]
	public byte[] utcTime;
}

[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct TPKCS11Version
{
	public byte Major;
	public byte Minor;
}

}
#endif

namespace SBOCSPServer
{[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
public sealed class __Global 
{

	public const int osoIncludeVersion = 1;

	private __Global()
	{
	}
#pragma warning restore 1591

	/// <summary>
	/// A constructed element with the given tag holding the encoded parts in order.
	/// </summary>
	internal static byte[] WritePrimitiveSeq(int Tag, byte[][] Parts)
	{
		System.IO.MemoryStream Content = new System.IO.MemoryStream();
		if (Parts != null)
			foreach (byte[] Part in Parts)
				if (Part != null)
					Content.Write(Part, 0, Part.Length);
		return SBASN1.__Global.WritePrimitive(Tag, Content.ToArray());
	}

	internal static byte[] WriteNonce(byte[] value)
	{
		byte[] result;
		// The nonce extension is wrapped twice: an inner SEQUENCE of OID and octet string, then an
		// outer SEQUENCE holding that single extension.
		byte[][] Temp_Arr0 = new byte[1][];
		byte[][] buf = new byte[2][];
		buf[0] = SBASN1.__Global.WriteOID(SBOCSPCommon.__Global.SB_OCSP_OID_NONCE);
		buf[1] = SBASN1.__Global.WriteOctetString(value);
		result = SBASN1.__Global.WriteSequence(buf);
		Temp_Arr0[0] = result;
		result = SBASN1.__Global.WriteSequence(Temp_Arr0);
		return result;
	}

	internal static byte[] WriteName(TElRelativeDistinguishedName n)
	{
		byte[] result = null;
		TElASN1ConstrainedTag tag;
		int i;
		tag = new TElASN1ConstrainedTag();
		try
		{
			n.SaveToTag(tag);
			i = 0;
			// SaveToBuffer is called twice: the first pass with a zero length only measures the
			// encoding into i, the buffer is then sized to i, and the second pass writes into it.
			// Dropping the first pass leaves result unsized.
			tag.SaveToBuffer(ref result, ref i);
			SBUtils.__Global.SetLength(ref result, i);
			tag.SaveToBuffer(ref result, ref i);
			SBUtils.__Global.SetLength(ref result, i);
		}
		finally
		{
			object _object0 = tag;
			SBUtils.__Global.FreeAndNil(ref _object0);
			tag = (TElASN1ConstrainedTag) (_object0);
		}
		return result;
	}

	internal static byte[] WriteResponse(int rs, byte[] b)
	{
		byte[] result;
		byte[][] Header = new byte[2][];
		// Hand-built ENUMERATED of one content byte: tag 0x0a, length 1, value rs. Only the low
		// byte of rs is kept, so rs must lie in 0..255.
		byte[] EncStatus = new byte[3];
		EncStatus[0] = 0x0a;
		EncStatus[1] = 1;
		EncStatus[2] = (byte)rs;
		byte[] tmpBasicRes = null;
		// The responseBytes part, an explicit [0] holding the basic-response OID and its octet
		// string, is added only when b is non-empty. Otherwise the result holds the status alone,
		// as fits an error status.
		if (((b != null) ? b.Length : 0) > 0)
		{
			Header[0] = SBASN1.__Global.WriteOID(SBOCSPCommon.__Global.SB_OCSP_OID_BASIC_RESPONSE);
			Header[1] = SBASN1.__Global.WriteOctetString(b);
			tmpBasicRes = SBASN1.__Global.WriteExplicit(SBASN1.__Global.WriteSequence(Header));
			// Header is emptied and rebuilt, so the status always comes first and the basic
			// response second.
			SBUtils.__Global.SetLength(ref Header, 0);
		}
		SBUtils.__Global.SetLength(ref Header, 1);
		Header[0] = EncStatus;
		if (((b != null) ? b.Length : 0) > 0)
		{
			SBUtils.__Global.SetLength(ref Header, 2);
			Header[1] = tmpBasicRes;
		}
		result = SBASN1.__Global.WriteSequence(Header);
		return result;
	}

	internal static byte[] SHA1Digest(byte[] d)
	{
		byte[] result;
		TMessageDigest160 dig160 = SBSHA.__Global.HashSHA1(d);
		result = SBUtils.__Global.DigestToBinary160(dig160);
		return result;
	}

	internal static byte[] WriteHashAlgorithm(byte[] Hash_Oid, TElPublicKeyMaterial KeyMaterial)
	{
		byte[] result;
		byte[][] Header = new byte[2][];
		Header[0] = SBASN1.__Global.WriteOID(Hash_Oid);
		byte[][] ParamsArr = null;
		// DSA keys carry P, Q and G as algorithm parameters. The RSA branches cast KeyMaterial
		// without a check, so for algorithm ids 11 and 12 it must be a TElRSAKeyMaterial or the
		// cast throws. All other algorithms get an explicit NULL parameter.
		if (KeyMaterial is TElDSAKeyMaterial)
		{
			SBUtils.__Global.SetLength(ref ParamsArr, 3);
			ParamsArr[0] = SBASN1.__Global.WriteInteger(((TElDSAKeyMaterial)(KeyMaterial)).P, (byte)2);
			ParamsArr[1] = SBASN1.__Global.WriteInteger(((TElDSAKeyMaterial)(KeyMaterial)).Q, (byte)2);
			ParamsArr[2] = SBASN1.__Global.WriteInteger(((TElDSAKeyMaterial)(KeyMaterial)).G, (byte)2);
			Header[1] = SBASN1.__Global.WriteSequence(ParamsArr);
		}
		else if (SBConstants.__Global.GetSigAlgorithmByOID(Hash_Oid) == 11)
			Header[1] = ((TElRSAKeyMaterial.MetaClass)(((TElRSAKeyMaterial)(KeyMaterial)).GetMetaClass())).WritePSSParams(((TElRSAKeyMaterial)(KeyMaterial)).HashAlgorithm, ((TElRSAKeyMaterial)(KeyMaterial)).SaltSize, ((TElRSAKeyMaterial)(KeyMaterial)).MGFAlgorithm, ((TElRSAKeyMaterial)(KeyMaterial)).TrailerField);
		else if (SBConstants.__Global.GetSigAlgorithmByOID(Hash_Oid) == 12)
			Header[1] = ((TElRSAKeyMaterial.MetaClass)(((TElRSAKeyMaterial)(KeyMaterial)).GetMetaClass())).WriteOAEPParams(((TElRSAKeyMaterial)(KeyMaterial)).HashAlgorithm, ((TElRSAKeyMaterial)(KeyMaterial)).MGFAlgorithm, ((TElRSAKeyMaterial)(KeyMaterial)).StrLabel);
		else 
			Header[1] = SBASN1.__Global.WriteNULL();
		result = SBASN1.__Global.WriteSequence(Header);
		return result;
	}

	internal static byte[] publicKeyHash(TElX509Certificate cert)
	{
		byte[] result;
		byte[] pkey;
		// The hash covers the public-key blob as returned by the certificate, hashed with SHA-1.
		cert.GetPublicKeyBlob(out pkey);
		result = SHA1Digest(pkey);
		return result;
	}

#pragma warning disable 1591
}
}

namespace SBCMS
{[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
public class TElCMSRevocationRefs : TElCMSProperty
{
	#region Internal methods

	protected internal ArrayList FList;
	
	protected internal override byte[] GetObjectID()
	{
		return SBConstants.__Global.SB_OID_REVOCATION_REFS;
	}

	protected internal override byte[] GetValue()
	{
		byte[] result = null;
		TElASN1ConstrainedTag fTag;
		TElASN1ConstrainedTag ri;
		int cnt;
		int i;
		fTag = new TElASN1ConstrainedTag();
		try
		{
			fTag.TagId = 0x30;
			cnt = this.RefCount - 1;
			i = 0;
			if (i <= cnt)
			{
				cnt++;
				do
				{
					// Each reference is written into its own constructed child field of the outer
					// SEQUENCE, in list order.
					ri = ((TElASN1ConstrainedTag)(fTag.GetField(fTag.AddField(true))));
					this[i].SaveToTag(ri);
					i++;
				}
				while (i != cnt);
			}
			i = 0;
			// Same two-pass save as elsewhere: the first call measures, SetLength sizes the
			// buffer, the second call fills it.
			fTag.SaveToBuffer(ref result, ref i);
			SBUtils.__Global.SetLength(ref result, i);
			fTag.SaveToBuffer(ref result, ref i);
			SBUtils.__Global.SetLength(ref result, i);
		}
		finally
		{
			object _object0 = fTag;
			SBUtils.__Global.FreeAndNil(ref _object0);
			fTag = (TElASN1ConstrainedTag) (_object0);
		}
		return result;
	}

	protected internal override void SetValue(byte[] Value)
	{
		TElASN1ConstrainedTag fTag;
		TElASN1ConstrainedTag rs;
		int i;
		int Index;
		Clear();
		fTag = new TElASN1ConstrainedTag();
		try
		{
			if (!fTag.LoadFromBuffer(Value))
				throw new EElCMSError("Invalid revocation references");
			// The buffer must hold exactly one top-level SEQUENCE; trailing or extra elements are
			// rejected.
			if (fTag.Count != 1 || !fTag.GetField(0).CheckType(0x30, true))
				throw new EElCMSError("Invalid revocation references");
			rs = ((TElASN1ConstrainedTag)(fTag.GetField(0)));
			int tmp0 = rs.Count - 1;
			i = 0;
			if (i <= tmp0)
			{
				tmp0++;
				do
				{
					// Only constructed elements become references; primitive elements in the
					// sequence are skipped without error.
					if (rs.GetField(i).IsConstrained)
					{
						Index = this.Add();
						this[Index].LoadFromTag(((TElASN1ConstrainedTag)(rs.GetField(i))));
					}
					i++;
				}
				while (i != tmp0);
			}
		}
		finally
		{
			object _object1 = fTag;
			SBUtils.__Global.FreeAndNil(ref _object1);
			fTag = (TElASN1ConstrainedTag) (_object1);
		}
	}
	
	// getters and setters

	protected internal int GetRefCount()
	{
		return this.FList.Count;
	}
	#endregion

	protected override void Dispose(bool Disposing)
	{
		try
		{
			// The FList null check lets Dispose run twice, because FreeAndNil leaves FList null
			// after the first call.
			if (Disposing && FList != null)
			{
				Clear();
				object _object0 = FList;
				SBUtils.__Global.FreeAndNil(ref _object0);
				FList = (ArrayList) (_object0);
			}
		}
		finally
		{
			base.Dispose(Disposing);
		}
	}



    [EditorBrowsable(EditorBrowsableState.Never)]
    public TElCMSRevocationRef GetRevocationRef(int Index)
    {
        // Returns null, not an exception, if the stored item is not a TElCMSRevocationRef; an
        // index out of range still throws.
        return FList[Index] as TElCMSRevocationRef;
    }

	#region Public methods

	public TElCMSRevocationRefs() : base()
	{
		FList = new ArrayList();
	}

	public int Add()
	{
		return FList.Add(new TElCMSRevocationRef());
	}

	public void Remove(int Index)
	{
		FList.RemoveAt(Index);
	}

	public void Clear()
	{
		FList.Clear();
	}
	#endregion
	
		#region Properties accessors

	[IndexerName("Refs")]
	public TElCMSRevocationRef this[int Index]
	{
		get
		{
			return this.GetRevocationRef(Index);
		}
	}

	public int RefCount
	{
		get
		{
			return GetRefCount();
		}
	}
	#endregion
}

}

namespace SBCMS
{[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
public class TElCMSSignerLocation : TElCMSProperty
{
	#region Internal methods

	protected internal TElASN1DirectoryString FCountryName;
	
	protected internal TElASN1DirectoryString FLocalityName;
	
	protected internal ArrayList FPostalAddress;
	
	protected internal override byte[] GetObjectID()
	{
		return SBConstants.__Global.SB_OID_SIGNER_LOCATION;
	}

	protected internal override byte[] GetValue()
	{
		byte[] result = null;
		TElASN1ConstrainedTag fTag;
		TElASN1ConstrainedTag pa;
		TElASN1ConstrainedTag pcs;
		TElASN1SimpleTag s;
		TElASN1SimpleTag css;
		int i;
		int j;
		fTag = new TElASN1ConstrainedTag();
		try
		{
			fTag.TagId = 0x30;
			// Empty country or locality strings are omitted rather than encoded as empty fields.
			if (FCountryName.FValue != null && FCountryName.FValue.Length > 0)
			{
				css = ((TElASN1SimpleTag)(fTag.GetField(fTag.AddField(false))));
				css.TagId = 0xA0;
				css.Content = FCountryName.Encode();
			}
			if (FLocalityName.FValue != null && FLocalityName.FValue.Length > 0)
			{
				s = ((TElASN1SimpleTag)(fTag.GetField(fTag.AddField(false))));
				s.TagId = 0xA1;
				s.Content = FLocalityName.Encode();
			}
			if (FPostalAddress.Count > 0)
			{
				pa = ((TElASN1ConstrainedTag)(fTag.GetField(fTag.AddField(true))));
				pa.TagId = 0xA2;
				pcs = ((TElASN1ConstrainedTag)(pa.GetField(pa.AddField(true))));
				pcs.TagId = 0x30;
				// At most six postal lines are written, indices 0..5, because Min caps the last
				// index at 5. With 8 lines stored, lines 6 and 7 are silently dropped.
				int tmp0 = (int)(SBUtils.__Global.Min((long)(this.FPostalAddress.Count) - 1, 5));
				i = 0;
				if (i <= tmp0)
				{
					tmp0++;
					do
					{
						s = ((TElASN1SimpleTag)(pcs.GetField(pcs.AddField(false))));
						// WriteHeader is false because Encode already returns a full tagged
						// string, so the line is copied as is instead of being wrapped again.
						s.WriteHeader = false;
						s.Content = ((TElASN1DirectoryString)(this.FPostalAddress[i])).Encode();
						i++;
					}
					while (i != tmp0);
				}
			}
			j = 0;
			// Two-pass save: the first call returns the needed size in j, the second writes into
			// the buffer sized to it.
			fTag.SaveToBuffer(ref result, ref j);
			SBUtils.__Global.SetLength(ref result, j);
			fTag.SaveToBuffer(ref result, ref j);
			SBUtils.__Global.SetLength(ref result, j);
		}
		finally
		{
			object _object0 = fTag;
			SBUtils.__Global.FreeAndNil(ref _object0);
			fTag = (TElASN1ConstrainedTag) (_object0);
		}
		return result;
	}

	protected internal override void SetValue(byte[] Value)
	{
		TElASN1ConstrainedTag fTag;
		TElASN1ConstrainedTag fieldWrapper;
		TElASN1ConstrainedTag rs;
		byte[] encFieldContent = null;
		Clear();
		fTag = new TElASN1ConstrainedTag();
		try
		{
			if (!fTag.LoadFromBuffer(Value))
				throw new EElCMSError("Invalid signer location");
			if (fTag.Count != 1 || !fTag.GetField(0).CheckType(0x30, true))
				throw new EElCMSError("Invalid signer location");
			rs = ((TElASN1ConstrainedTag)(fTag.GetField(0)));
			// At most three fields are accepted: country [0], locality [1] and postal address [2],
			// in that order. A field out of order is not matched and any later fields are ignored.
			if (rs.Count > 3)
				throw new EElCMSError("Invalid signer location");
			int i = 0;
			int Index;
			// An empty SEQUENCE is valid and leaves all fields cleared by Clear above.
			if (i >= rs.Count)
				return;
			if (rs.GetField(i).CheckType(0xA0, true))
			{
				fieldWrapper = ((TElASN1ConstrainedTag)(rs.GetField(i)));
				// A [0] wrapper with anything but one primitive child is skipped without error,
				// but i still advances past it.
				if (fieldWrapper.Count == 1 && !fieldWrapper.GetField(0).IsConstrained)
				{
					Index = 0;
					// Re-serializes the single inner primitive with its own header so Decode
					// receives a complete encoded string, not just its content bytes.
					fieldWrapper.GetField(0).SaveToBuffer(ref encFieldContent, ref Index);
					SBUtils.__Global.SetLength(ref encFieldContent, Index);
					fieldWrapper.GetField(0).SaveToBuffer(ref encFieldContent, ref Index);
					SBUtils.__Global.SetLength(ref encFieldContent, Index);
					FCountryName.Decode(encFieldContent);
				}
				i++;
			}
			if (i >= rs.Count)
				return;
			if (rs.GetField(i).CheckType(0xA1, true))
			{
				fieldWrapper = ((TElASN1ConstrainedTag)(rs.GetField(i)));
				if (fieldWrapper.Count == 1 && !fieldWrapper.GetField(0).IsConstrained)
				{
					Index = 0;
					fieldWrapper.GetField(0).SaveToBuffer(ref encFieldContent, ref Index);
					SBUtils.__Global.SetLength(ref encFieldContent, Index);
					fieldWrapper.GetField(0).SaveToBuffer(ref encFieldContent, ref Index);
					SBUtils.__Global.SetLength(ref encFieldContent, Index);
					FLocalityName.Decode(encFieldContent);
				}
				i++;
			}
			if (i >= rs.Count)
				return;
			if (rs.GetField(i).CheckType(0xA2, true))
			{
				fieldWrapper = ((TElASN1ConstrainedTag)(rs.GetField(i)));
				if (fieldWrapper.Count == 1 && fieldWrapper.GetField(0).CheckType(0x30, true))
				{
					// rs is reused for the inner address SEQUENCE; this is safe because the outer
					// fields are not read again.
					rs = ((TElASN1ConstrainedTag)(fieldWrapper.GetField(0)));
					int tmp2 = rs.Count - 1;
					int j = 0;
					if (j <= tmp2)
					{
						tmp2++;
						do
						{
							if (!rs.GetField(j).IsConstrained)
							{
								Index = 0;
								// Each primitive postal line is re-serialized with its header
								// before decoding, using the same measure-then-write pattern.
								rs.GetField(j).SaveToBuffer(ref encFieldContent, ref Index);
								SBUtils.__Global.SetLength(ref encFieldContent, Index);
								rs.GetField(j).SaveToBuffer(ref encFieldContent, ref Index);
								SBUtils.__Global.SetLength(ref encFieldContent, Index);
								Index = this.AddPostalAddressLine();
								this[Index].Decode(encFieldContent);
							}
							j++;
						}
						while (j != tmp2);
					}
				}
			}
		}
		finally
		{
			object _object0 = fTag;
			SBUtils.__Global.FreeAndNil(ref _object0);
			fTag = (TElASN1ConstrainedTag) (_object0);
		}
	}
	
	// getters and setters

	protected internal int GetPostalAddressLineCount()
	{
		return this.FPostalAddress.Count;
	}
	#endregion

	protected override void Dispose(bool Disposing)
	{
		try
		{
			// No null check here, unlike the refs classes: a second Dispose(true) would call Clear
			// on freed fields.
			if (Disposing)
			{
				Clear();
				object _object0 = FCountryName;
				SBUtils.__Global.FreeAndNil(ref _object0);
				FCountryName = (TElASN1DirectoryString) (_object0);
				_object0 = FLocalityName;
				SBUtils.__Global.FreeAndNil(ref _object0);
				FLocalityName = (TElASN1DirectoryString) (_object0);
				_object0 = FPostalAddress;
				SBUtils.__Global.FreeAndNil(ref _object0);
				FPostalAddress = (ArrayList) (_object0);
			}
		}
		finally
		{
			base.Dispose(Disposing);
		}
	}



    [EditorBrowsable(EditorBrowsableState.Never)]
    public TElASN1DirectoryString GetPostalAddressLine(int Index)
    {
        return FPostalAddress[Index] as TElASN1DirectoryString;
    }

	#region Public methods

	public TElCMSSignerLocation() : base()
	{
		FCountryName = new TElASN1DirectoryString();
		FLocalityName = new TElASN1DirectoryString();
		FPostalAddress = new ArrayList();
	}

	public void Clear()
	{
		// Resets only the string values; the directory-string objects are kept, since the
		// CountryName and LocalityName getters hand them out.
		FCountryName.FValue = "";
		FLocalityName.FValue = "";
		ClearPostalAddressLines();
	}

	public int AddPostalAddressLine()
	{
		return FPostalAddress.Add(new TElASN1DirectoryString());
	}

	public void RemovePostalAddressLine(int Index)
	{
		FPostalAddress.RemoveAt(Index);
	}

	public void ClearPostalAddressLines()
	{
		FPostalAddress.Clear();
	}
	#endregion
	
		#region Properties accessors

	public TElASN1DirectoryString CountryName
	{
		get
		{
			return this.FCountryName;
		}
	}

	public TElASN1DirectoryString LocalityName
	{
		get
		{
			return this.FLocalityName;
		}
	}

	[IndexerName("PostalAddressLines")]
	public TElASN1DirectoryString this[int Index]
	{
		get
		{
			return this.GetPostalAddressLine(Index);
		}
	}

	public int PostalAddressLineCount
	{
		get
		{
			return GetPostalAddressLineCount();
		}
	}
	#endregion
}

}

namespace SBASN1
{[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
public class EASN1ReadError : Exception
{
	public EASN1ReadError() : base()
	{
	}

	public EASN1ReadError(String message) : base(message)
	{
	}

	public EASN1ReadError(String message, Exception innerException) : base(message, innerException)
	{
	}

	//! Serialization constructor.
	protected EASN1ReadError(SerializationInfo info, StreamingContext context) : base(info, context)
	{
	}
}

}

namespace SBPKCS11Base
{
using SBPKCS11Manager;
[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
public class TElPKCS11CertificateObject : TElPKCS11Object
{
	#region Internal methods

	protected internal byte[] FACAttrTypes;
	
	protected internal byte[] FACIssuer;
	
	protected internal byte[] FACOwner;
	
	protected internal SBPKCS11Base.TElPKCS11CertificateCategory FCategory;
	
	protected internal SBPKCS11Base.TElPKCS11CertificateType FCertificateType;
	
	protected internal byte[] FIssuer;
	
	protected internal byte[] FSerialNumber;
	
	protected internal byte[] FSubject;
	
	protected internal bool FTrusted;
	
	protected internal string FURL;
	
	protected internal DateTime FValidFrom;
	
	protected internal DateTime FValidTo;
	
	protected internal byte[] FValue;
	
	protected internal override void LoadProperties()
	{
		uint b;
		base.LoadProperties();
		// Certificate types not listed leave FCertificateType at its earlier value.
		ReadIntAttribute(SBPKCS11Base.__Global.CKA_CERTIFICATE_TYPE, 0, out b);
		switch (b)
		{
			case SBPKCS11Base.__Global.CKC_X_509:
				this.FCertificateType = SBPKCS11Base.TElPKCS11CertificateType.pctX509;
				break;
			case SBPKCS11Base.__Global.CKC_X_509_ATTR_CERT:
				this.FCertificateType = SBPKCS11Base.TElPKCS11CertificateType.pctAttribute;
				break;
			case SBPKCS11Base.__Global.CKC_WTLS:
				this.FCertificateType = SBPKCS11Base.TElPKCS11CertificateType.pctWTLS;
				break;
			case 0x80000000:
				this.FCertificateType = SBPKCS11Base.TElPKCS11CertificateType.pctVendorDefined;
				break;
		}
		// Category is read from the certificate-category attribute, and its raw value is cast to
		// the enum.
		ReadIntAttribute(0x87, 0, out b);
		this.FCategory = (SBPKCS11Base.TElPKCS11CertificateCategory) (int) (b);
		ReadBoolAttribute(SBPKCS11Base.__Global.CKA_TRUSTED, false, out this.FTrusted);
		ReadDateAttribute(SBPKCS11Base.__Global.CKA_START_DATE, out this.FValidFrom);
		ReadDateAttribute(SBPKCS11Base.__Global.CKA_END_DATE, out this.FValidTo);
		// Every field is reset to empty first, so fields the certificate type does not use never
		// keep values from an earlier load.
		this.FSubject = SBUtils.__Global.EmptyArray();
		this.FIssuer = SBUtils.__Global.EmptyArray();
		this.FSubject = SBUtils.__Global.EmptyArray();
		this.FValue = SBUtils.__Global.EmptyArray();
		this.FSerialNumber = SBUtils.__Global.EmptyArray();
		this.FURL = "";
		if (this.FCertificateType == SBPKCS11Base.TElPKCS11CertificateType.pctX509 || 
			this.FCertificateType == SBPKCS11Base.TElPKCS11CertificateType.pctWTLS)
		{
			ReadBinaryAttribute(SBPKCS11Base.__Global.CKA_SUBJECT, out this.FSubject);
			ReadBinaryAttribute(SBPKCS11Base.__Global.CKA_ISSUER, out this.FIssuer);
			ReadBinaryAttribute(SBPKCS11Base.__Global.CKA_VALUE, out this.FValue);
			// URL is read only for X.509 and WTLS certificates; attribute certificates keep the
			// empty default.
			ReadStringAttribute(136, "", out this.FURL);
		}
		if (this.FCertificateType == SBPKCS11Base.TElPKCS11CertificateType.pctX509 || 
			this.FCertificateType == SBPKCS11Base.TElPKCS11CertificateType.pctAttribute)
			ReadBinaryAttribute(0x82, out this.FSerialNumber);
		if (this.FCertificateType == SBPKCS11Base.TElPKCS11CertificateType.pctAttribute)
		{
			// The attribute-certificate fields are set only for attribute certificates; for other
			// types they keep their previous values, since they are not reset above.
			ReadBinaryAttribute(SBPKCS11Base.__Global.CKA_OWNER, out this.FACOwner);
			ReadBinaryAttribute(0x83, out this.FACIssuer);
			ReadBinaryAttribute(0x85, out this.FACAttrTypes);
		}
	}
#pragma warning restore 1591

	public TElPKCS11CertificateObject(TElPKCS11Manager Owner) : base(Owner)
	{
	}

		public TElPKCS11CertificateObject(TElPKCS11Module Module, TElPKCS11SessionInfo Session, TElPKCS11SlotInfo Slot, uint Handle, bool Compatible, SBCryptoProv.TElCustomCryptoProvider CryptoProvider) : base(Module, Session, Slot, Handle, Compatible, CryptoProvider)
		{
			FObjectType = TSBPKCS11ObjectType.otCertificate;
		}

		public override TElPKCS11Object.MetaClass GetMetaClass() { return MetaClass.Instance; }

		public new class MetaClass : TElPKCS11Object.MetaClass
		{
			static readonly MetaClass FInstance = new MetaClass();
			public static new MetaClass Instance { get { return FInstance; } }
			public override object @new(TElPKCS11Module Module, TElPKCS11SessionInfo Session, TElPKCS11SlotInfo Slot, uint Handle, bool Compatible, SBCryptoProv.TElCustomCryptoProvider CryptoProvider)
			{
				return new TElPKCS11CertificateObject(Module, Session, Slot, Handle, Compatible, CryptoProvider);
			}
		}
#pragma warning disable 1591

	public byte[] ACAttrTypes
	{
		get
		{
			return this.FACAttrTypes;
		}
		set
		{
			this.FACAttrTypes = value;
		}
	}

	public byte[] ACIssuer
	{
		get
		{
			return this.FACIssuer;
		}
		set
		{
			this.FACIssuer = value;
		}
	}

	public byte[] ACOwner
	{
		get
		{
			return this.FACOwner;
		}
		set
		{
			this.FACOwner = value;
		}
	}

	public SBPKCS11Base.TElPKCS11CertificateCategory Category
	{
		get
		{
			return this.FCategory;
		}
		set
		{
			this.FCategory = value;
		}
	}

	public SBPKCS11Base.TElPKCS11CertificateType CertificateType
	{
		get
		{
			return this.FCertificateType;
		}
		set
		{
			this.FCertificateType = value;
		}
	}

	public byte[] Issuer
	{
		get
		{
			return this.FIssuer;
		}
		set
		{
			this.FIssuer = value;
		}
	}

	public byte[] SerialNumber
	{
		get
		{
			return this.FSerialNumber;
		}
		set
		{
			this.FSerialNumber = value;
		}
	}

	public byte[] Subject
	{
		get
		{
			return this.FSubject;
		}
		set
		{
			this.FSubject = value;
		}
	}

	public bool Trusted
	{
		get
		{
			return this.FTrusted;
		}
		set
		{
			this.FTrusted = value;
		}
	}

	public DateTime ValidFrom
	{
		get
		{
			return this.FValidFrom;
		}
		set
		{
			this.FValidFrom = value;
		}
	}

	public DateTime ValidTo
	{
		get
		{
			return this.FValidTo;
		}
		set
		{
			this.FValidTo = value;
		}
	}

	public string URL
	{
		get
		{
			return this.FURL;
		}
		set
		{
			this.FURL = value;
		}
	}

	public byte[] Value
	{
		get
		{
			return this.FValue;
		}
		set
		{
			this.FValue = value;
		}
	}
	#endregion
#pragma warning disable 1591
}
}

namespace SBX509
{
public struct TLongDHParams
{
	public TLInt P;
	public TLInt G;
	public TLInt X;
	public TLInt Ys;
}

}

namespace SBCMS
{[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
public class TElCMSCertificateRefs : TElCMSProperty
{
	#region Internal methods

	protected internal ArrayList FList;
	
	protected internal override byte[] GetObjectID()
	{
		return SBConstants.__Global.SB_OID_CERTIFICATE_REFS;
	}

	protected internal override byte[] GetValue()
	{
		byte[] result = null;
		TElASN1ConstrainedTag fTag;
		TElASN1SimpleTag ri;
		int cnt;
		int i;
		fTag = new TElASN1ConstrainedTag();
		try
		{
			fTag.TagId = 0x30;
			cnt = this.GetCertIDCount() - 1;
			i = 0;
			if (i <= cnt)
			{
				cnt++;
				do
				{
					ri = ((TElASN1SimpleTag)(fTag.GetField(fTag.AddField(false))));
					// Save already returns a complete encoded element, so no extra header is added
					// around it.
					ri.WriteHeader = false;
					// Each entry is forced to the other-cert-ID form before saving, whatever type
					// it was set to, so every element uses the same encoding.
					this.GetCertIDs(i).SignerIdentifierType = TSBCMSSignerIdentifierType.sitOtherCertID;
					ri.Content = this.GetCertIDs(i).Save();
					i++;
				}
				while (i != cnt);
			}
			i = 0;
			// Two-pass save: measure into i, size the buffer, then write.
			fTag.SaveToBuffer(ref result, ref i);
			SBUtils.__Global.SetLength(ref result, i);
			fTag.SaveToBuffer(ref result, ref i);
			SBUtils.__Global.SetLength(ref result, i);
		}
		finally
		{
			object _object0 = fTag;
			SBUtils.__Global.FreeAndNil(ref _object0);
			fTag = (TElASN1ConstrainedTag) (_object0);
		}
		return result;
	}

	protected internal override void SetValue(byte[] Value)
	{
		TElASN1ConstrainedTag tag;
		TElASN1ConstrainedTag rd;
		int i;
		int sz;
		int Index;
		byte[] buf = null;
		Clear();
		tag = new TElASN1ConstrainedTag();
		try
		{
			if (!tag.LoadFromBuffer(Value))
				throw new EElCMSError("Invalid certificate references");
			if (tag.Count != 1 || !tag.GetField(0).CheckType(0x30, true))
				throw new EElCMSError("Invalid certificate references");
			rd = ((TElASN1ConstrainedTag)(tag.GetField(0)));
			int tmp0 = rd.Count - 1;
			i = 0;
			if (i <= tmp0)
			{
				tmp0++;
				do
				{
					sz = 0;
					// Re-encodes each element whole, header included, because Load parses a full
					// encoding.
					rd.GetField(i).SaveToBuffer(ref buf, ref sz);
					SBUtils.__Global.SetLength(ref buf, sz);
					rd.GetField(i).SaveToBuffer(ref buf, ref sz);
					SBUtils.__Global.SetLength(ref buf, sz);
					Index = this.Add();
					try
					{
						// The type is set before Load so the element is parsed as an
						// other-cert-ID.
						this[Index].SignerIdentifierType = TSBCMSSignerIdentifierType.sitOtherCertID;
						this[Index].Load(buf);
					}
					catch
					{
						// An element that fails to load is removed and decoding goes on, so bad
						// references are skipped, not reported. Index is valid here because Add
						// appended it last.
						Remove(Index);
					}
					i++;
				}
				while (i != tmp0);
			}
		}
		finally
		{
			object _object0 = tag;
			SBUtils.__Global.FreeAndNil(ref _object0);
			tag = (TElASN1ConstrainedTag) (_object0);
		}
	}
	
	// getters and setters

	protected internal int GetCertIDCount()
	{
		return this.FList.Count;
	}
	#endregion

	protected override void Dispose(bool Disposing)
	{
		try
		{
			if (Disposing && FList != null)
			{
				Clear();
				object _object0 = FList;
				SBUtils.__Global.FreeAndNil(ref _object0);
				FList = (ArrayList) (_object0);
			}
		}
		finally
		{
			base.Dispose(Disposing);
		}
	}



    [EditorBrowsable(EditorBrowsableState.Never)]
    public TElCMSSignerIdentifier GetCertIDs(int Index)
    {
        return FList[Index] as TElCMSSignerIdentifier;
    }

	#region Public methods

	public TElCMSCertificateRefs() : base()
	{
		FList = new ArrayList();
	}

	public int Add()
	{
		return FList.Add(new TElCMSSignerIdentifier());
	}

	public void Remove(int Index)
	{
		FList.RemoveAt(Index);
	}

	public void Clear()
	{
		FList.Clear();
	}
	#endregion
	
		#region Properties accessors

	[IndexerName("CertIDs")]
	public TElCMSSignerIdentifier this[int Index]
	{
		get
		{
			return this.GetCertIDs(Index);
		}
	}

	public int CertIDCount
	{
		get
		{
			return GetCertIDCount();
		}
	}
	#endregion
}

}

namespace SBCMS
{
    
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    public class Unit : __Global
    {
    }
    
}

namespace SBPKCS11Base
{
using SBPKCS11Manager;
[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
public class TElPKCS11DataObject : TElPKCS11Object
{
	#region Internal methods

	protected internal string FApplication;
	
	protected internal byte[] FOID;
	
	protected internal byte[] FValue;
	
	protected internal override void LoadProperties()
	{
		base.LoadProperties();
		ReadStringAttribute(SBPKCS11Base.__Global.CKA_APPLICATION, "", out this.FApplication);
		ReadBinaryAttribute(SBPKCS11Base.__Global.CKA_OBJECT_ID, out this.FOID);
		ReadBinaryAttribute(SBPKCS11Base.__Global.CKA_VALUE, out this.FValue);
	}
#pragma warning restore 1591

	public TElPKCS11DataObject(TElPKCS11Manager Owner) : base(Owner)
	{
	}

		public TElPKCS11DataObject(TElPKCS11Module Module, TElPKCS11SessionInfo Session, TElPKCS11SlotInfo Slot, uint Handle, bool Compatible, SBCryptoProv.TElCustomCryptoProvider CryptoProvider) : base(Module, Session, Slot, Handle, Compatible, CryptoProvider)
		{
			FObjectType = TSBPKCS11ObjectType.otData;
		}

		public override TElPKCS11Object.MetaClass GetMetaClass() { return MetaClass.Instance; }

		public new class MetaClass : TElPKCS11Object.MetaClass
		{
			static readonly MetaClass FInstance = new MetaClass();
			public static new MetaClass Instance { get { return FInstance; } }
			public override object @new(TElPKCS11Module Module, TElPKCS11SessionInfo Session, TElPKCS11SlotInfo Slot, uint Handle, bool Compatible, SBCryptoProv.TElCustomCryptoProvider CryptoProvider)
			{
				return new TElPKCS11DataObject(Module, Session, Slot, Handle, Compatible, CryptoProvider);
			}
		}
#pragma warning disable 1591

	public string Application
	{
		get
		{
			return this.FApplication;
		}
		set
		{
			this.FApplication = value;
		}
	}

	public byte[] OID
	{
		get
		{
			return this.FOID;
		}
		set
		{
			this.FOID = value;
		}
	}

	public byte[] Value
	{
		get
		{
			return this.FValue;
		}
		set
		{
			this.FValue = value;
		}
	}
	#endregion
#pragma warning disable 1591
}
}
