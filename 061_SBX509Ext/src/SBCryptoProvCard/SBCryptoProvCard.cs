/*
 * Provides abstract bases for smart-card keys and objects that cache key material in byte-array
 * fields. TElSmartCardCryptoKey holds RSA, DSA and EC parameters. It wraps curve OIDs in a DER
 * header, splits the EC public point into X and Y through its domain parameters, rebuilds the RSA
 * public key blob, and compares keys field by field for each algorithm. Subclasses supply
 * DropObject, GetPublic and GetECKeyBits. The constructor creates the EC domain parameters and
 * Destroy frees them, with Reset called in both. TElSmartCardCryptoObject is a smaller base with
 * an ID and handle, and each class exposes a singleton MetaClass for creating instances by type.
 */
using System;
using SBUtils;
using SBCryptoProv;
using SBECCommon;

namespace SBCryptoProvCard
{
	public abstract class TElSmartCardCryptoKey : TElCustomCryptoKey
	{
	    /// <summary>
	    /// Algorithm identifiers compared against Algorithm and FAlgorithm to choose the RSA, DSA
	    /// or EC branch in Equals, Matches and RecalculatePublicKeyBlob.
	    /// </summary>
	    private const int SB_ALGORITHM_CNT_RSA = 29697;
	    private const int SB_ALGORITHM_CNT_DSA = 29698;
	    private const int SB_ALGORITHM_CNT_ECDSA = 29701;
	    private const int SB_ALGORITHM_CNT_ECDH = 29702;
	    /// <summary>
	    /// Error codes passed to the exceptions thrown when the RSA blob encoding fails or a secret
	    /// key cannot be exported for comparison.
	    /// </summary>
	    private const int SB_ERROR_CP_PRIMITIVE_OPERATION_FAILED = 88094;
	    private const int SB_ERROR_CP_FAILED_TO_EXPORT_SECRET_KEY = 88107;
	    /// <summary>
	    /// Leading bytes of an encoded EC point: 2 and 3 mark compressed form and 6 and 7 mark
	    /// hybrid form, while any other value clears both point-format flags in
	    /// UpdateECDomainParameters.
	    /// </summary>
	    private const byte EC_POINT_FORMAT_COMPRESSED_Y0 = 2;
	    private const byte EC_POINT_FORMAT_COMPRESSED_Y1 = 3;
	    private const byte EC_POINT_FORMAT_HYBRID_Y0 = 6;
	    private const byte EC_POINT_FORMAT_HYBRID_Y1 = 7;

	    /// <summary>
	    /// Platform handle to the card object, set to IntPtr.Zero by the constructor.
	    /// </summary>
	    protected internal IntPtr FHandle;
	    protected internal byte[] FValue;
	    protected internal byte[] FPrivateKeyBlob;
	    /// <summary>
	    /// Encoded public key, rebuilt from FRSAM and FRSAE by RecalculatePublicKeyBlob for RSA
	    /// keys.
	    /// </summary>
	    protected internal byte[] FPublicKeyBlob;
	    protected internal bool FRawPublicKey;
	    protected internal byte[] FRSAM;
	    protected internal byte[] FRSAE;
	    protected internal byte[] FDSAP;
	    protected internal byte[] FDSAQ;
	    protected internal byte[] FDSAG;
	    protected internal byte[] FDSAY;
	    protected internal int FAlgorithm;
	    protected internal byte[] FIV;
	    protected internal bool FDisposeTokenObject;
	    protected internal bool FInMemoryPublicKey;
	    protected internal byte[] FKeyID;
	    protected internal byte[] FKeySubject;
	    /// <summary>
	    /// Curve OID copied into FECDomainParameters when non-empty; Equals and Matches compare it
	    /// byte for byte with the other key's curve.
	    /// </summary>
	    protected internal byte[] FCurveOID;
	    /// <summary>
	    /// Encoded EC public point; its first byte selects the compress and hybrid flags, and
	    /// UpdateECDomainParameters splits it into FECQX and FECQY.
	    /// </summary>
	    protected internal byte[] FECQ;
	    protected internal byte[] FECD;
	    /// <summary>
	    /// Created in the constructor and freed in Destroy; UpdateECDomainParameters resets it and
	    /// decodes FECQ against it.
	    /// </summary>
	    protected internal TElECDomainParameters FECDomainParameters;
	    protected internal bool FECCompressPoints;
	    protected internal bool FECHybridPoints;
	    protected internal byte[] FECQX;
	    protected internal byte[] FECQY;

	    protected internal TElSmartCardCryptoKeyContainer FKeyContainer;

	    protected internal abstract int GetECKeyBits();
	    [System.Security.SecuritySafeCritical]
	    protected internal abstract void DropObject();
	    [System.Security.SecuritySafeCritical]
	    protected internal abstract TElCustomCryptoKey GetPublic();

	    /// <summary>
	    /// Treats null as length 0, so every length comparison in this class holds for unset fields
	    /// without a null check.
	    /// </summary>
	    private static int ArrayLength(byte[] Arr)
	    {
	        return (Arr != null) ? Arr.Length : 0;
	    }

	    /// <summary>
	    /// Returns the OID with a DER tag 6 and one-byte length header. An 8-byte bare OID becomes
	    /// 10 bytes {6, 8, ...}. A 10-byte array that already starts {6, 8} is cloned unchanged. A
	    /// null input gives {6, 0}.
	    /// </summary>
	    protected internal byte[] NormalizeCurveOID(byte[] OID)
	    {
	        byte[] Result;
            // The header is recognised only when the second byte equals the remaining length
            // exactly, so a bare OID that happens to start with 6 is still wrapped.
            if ((ArrayLength(OID) >= 2) && (OID[0] == 6) && (OID[1] == (ArrayLength(OID) - 2)))
            {
                // Cloned so the caller's array and the result never share storage.
                Result = (byte[]) OID.Clone();
            }
            else
            {
                Result = new byte[ArrayLength(OID) + 2];
                Result[0] = 6;
                Result[1] = (byte) ArrayLength(OID);
                SBUtils.__Global.SBMove(OID, 0, Result, 2, ArrayLength(OID));
            }
            return Result;
	    }

	    [System.Security.SecuritySafeCritical]
	    protected internal void UpdateECDomainParameters()
	    {
	        // Clears the previous curve before the new OID and point are applied, so values from
	        // an earlier key do not carry over.
	        FECDomainParameters.Reset();
	        if (ArrayLength(FCurveOID) > 0)
	            FECDomainParameters.CurveOID = FCurveOID;

	        if (ArrayLength(FECQ) > 0)
	        {
                int dummy1 = 0, dummy2 = 0;
                byte type = FECQ[0];
                // The first decode only obtains the X and Y lengths in dummy1 and dummy2; if
                // either is zero the point cannot be split and the method returns, leaving the
                // point-format flags unchanged.
                SBECCommon.__Global.BufferToPoint(FECQ, FECDomainParameters, ref FECQX, ref dummy1, ref FECQY, ref dummy2);
                if ((dummy1 == 0) || (dummy2 == 0))
                    return;
                // The coordinate buffers are sized to the reported lengths before the second
                // decode writes into them.
                SBUtils.__Global.SetLength(ref FECQX, dummy1);
                SBUtils.__Global.SetLength(ref FECQY, dummy2);

                SBECCommon.__Global.BufferToPoint(FECQ, FECDomainParameters, ref FECQX, ref dummy1, ref FECQY, ref dummy2);
                // Trims the buffers again to the lengths the second decode actually reported.
                SBUtils.__Global.SetLength(ref FECQX, dummy1);
                SBUtils.__Global.SetLength(ref FECQY, dummy2);

                // For example, FECQ[0] == 3 sets compression, FECQ[0] == 7 sets both compression
                // and hybrid, and FECQ[0] == 4 clears both.
                if (type == EC_POINT_FORMAT_COMPRESSED_Y0 || type == EC_POINT_FORMAT_COMPRESSED_Y1)
                    FECCompressPoints = true;
                else if (type == EC_POINT_FORMAT_HYBRID_Y0 || type == EC_POINT_FORMAT_HYBRID_Y1)
                {
                    FECCompressPoints = true;
                    FECHybridPoints = true;
                }
                else
                {
                    FECCompressPoints = false;
                    FECHybridPoints = false;
                }
	        }

	    }

	    [System.Security.SecuritySafeCritical]
	    protected internal void TrimRSAParams()
	    {
	        // Each field is reassigned because TrimParam returns its result rather than altering
	        // the array in place.
	        FRSAM = __Global.TrimParam(FRSAM);
	        FRSAE = __Global.TrimParam(FRSAE);
	    }

	    [System.Security.SecuritySafeCritical]
	    protected internal void TrimDSAParams()
	    {
	        FDSAP = __Global.TrimParam(FDSAP);
	        FDSAQ = __Global.TrimParam(FDSAQ);
	        FDSAG = __Global.TrimParam(FDSAG);
	        FDSAY = __Global.TrimParam(FDSAY);
	    }

	    [System.Security.SecuritySafeCritical]
	    protected internal void RecalculatePublicKeyBlob(bool RawPublicKey)
	    {
	        // SrcIdx carries the encoded length out of EncodePublicKey and is then used to size
	        // the blob.
	        int SrcIdx = 0;
	        if (FAlgorithm == SB_ALGORITHM_CNT_RSA)
	        {
	            // First pass sizes the blob: its return value is ignored, and SrcIdx gives the
	            // length FPublicKeyBlob is set to before the real encode.
	            SBRSA.__Global.EncodePublicKey(FRSAM, FRSAE, SBConstants.__Global.SB_OID_RSAENCRYPTION, ref FPublicKeyBlob, ref SrcIdx, false);
	            SBUtils.__Global.SetLength(ref FPublicKeyBlob, SrcIdx);

	            // Second pass writes the blob in raw or wrapped form as requested; a false return
	            // throws instead of leaving a partial blob.
	            if (!SBRSA.__Global.EncodePublicKey(FRSAM, FRSAE, SBConstants.__Global.SB_OID_RSAENCRYPTION, ref FPublicKeyBlob, ref SrcIdx, RawPublicKey))
	                throw new EElCryptoKeyError(SB_ERROR_CP_PRIMITIVE_OPERATION_FAILED, "Primitive operation failed");
	            SBUtils.__Global.SetLength(ref FPublicKeyBlob, SrcIdx);
	        }
	    }

	    /// <summary>
	    /// FHandle starts as IntPtr.Zero, and the domain parameters object is created here so
	    /// Destroy always has one to free.
	    /// </summary>
	    public TElSmartCardCryptoKey(TElCustomCryptoProvider CryptoProvider) : base(CryptoProvider)
	    {
	        FHandle = IntPtr.Zero;
	        FECDomainParameters = new TElECDomainParameters();
	        Reset();
	    }

	    public override void Destroy()
	    {
	        Reset();
	        // FreeAndNil takes its argument by ref as object, and C# requires an exact type match
	        // for ref, so the field passes through an object local and is written back as null.
	        object temp = FECDomainParameters;
	        SBUtils.__Global.FreeAndNil(ref temp);
	        FECDomainParameters = (TElECDomainParameters)temp;
	        // Releases every cached key array after Reset; base.Destroy runs last, once this
	        // class's state is gone.
	        SBUtils.__Global.ReleaseArrays(ref FPrivateKeyBlob, ref FPublicKeyBlob, ref FRSAM, ref FRSAE, ref FDSAP, ref FDSAQ, ref FDSAG, ref FDSAY);
	        SBUtils.__Global.ReleaseArrays(ref FIV, ref FKeyID, ref FKeySubject, ref FCurveOID, ref FECQ, ref FECD, ref FValue);
	        base.Destroy();
	    }

	    [System.Security.SecuritySafeCritical]
	    public override bool Equals(TElCustomCryptoKey Source, bool PublicOnly, SBRDN.TElRelativeDistinguishedName Params = null)
	    {
	        byte[] Value = SBUtils.__Global.EmptyArray();
            byte[] Value2 = SBUtils.__Global.EmptyArray();

            bool Result = false;
            if (Algorithm != Source.Algorithm)
                return Result;
            Result = true;
            if ((Source.IsSecret && !Source.IsExportable) || (IsSecret && !IsExportable))
                throw new EElSmartCardCryptoProviderError(SB_ERROR_CP_FAILED_TO_EXPORT_SECRET_KEY, "Failed to export secret key");
            if (Algorithm == SB_ALGORITHM_CNT_RSA)
            {
                // check parameters
                Result = Result && SBUtils.__Global.CompareContent(GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_MGF_ALGORITHM, null), Source.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_MGF_ALGORITHM, null))
                    && SBUtils.__Global.CompareContent(GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_KEYFORMAT, null), Source.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_KEYFORMAT, null));

                // check modulus
                Value = Source.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_RSA_M, null);
                // Each check begins with Result, so once any field differs the later checks keep
                // Result false.
                if (Result && (ArrayLength(Value) == ArrayLength(FRSAM)) && SBUtils.__Global.CompareMem(FRSAM, 0, Value, 0, ArrayLength(FRSAM)))
                    Result = true;
                else
                    Result = false;

                // check exponent
                Value = Source.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_RSA_E, null);
                if (Result && (ArrayLength(Value) == ArrayLength(FRSAE)) && SBUtils.__Global.CompareMem(FRSAE, 0, Value, 0, ArrayLength(FRSAE)))
                    Result = true;
                else
                    Result = false;

                // compare private contents
                Value = Source.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_RSA_D, null);
                // The private exponent of this key is read through GetKeyProp instead of a cached
                // field, and both sides' values go through the same length-then-memory comparison.
                Value2 = GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_RSA_D, null);
                if (Result && (ArrayLength(Value) == ArrayLength(Value2)) && SBUtils.__Global.CompareMem(Value2, 0, Value, 0, ArrayLength(Value2)))
                    Result = true;
                else
                    Result = false;
            }
            else if (Algorithm == SB_ALGORITHM_CNT_DSA)
            {
                // check p
                Value = Source.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_DSA_P, null);
                if (Result && (ArrayLength(Value) == ArrayLength(FDSAP)) && SBUtils.__Global.CompareMem(FDSAP, 0, Value, 0, ArrayLength(FDSAP)))
                    Result = true;
                else
                    Result = false;

                // check q
                Value = Source.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_DSA_Q, null);
                if (Result && (ArrayLength(Value) == ArrayLength(FDSAQ)) && SBUtils.__Global.CompareMem(FDSAQ, 0, Value, 0, ArrayLength(FDSAQ)))
                    Result = true;
                else
                    Result = false;

                // check g
                Value = Source.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_DSA_G, null);
                if (Result && (ArrayLength(Value) == ArrayLength(FDSAG)) && SBUtils.__Global.CompareMem(FDSAG, 0, Value, 0, ArrayLength(FDSAG)))
                    Result = true;
                else
                    Result = false;

                // check x
                Value = Source.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_DSA_X, null);
                Value2 = GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_DSA_X, null);
                if (Result && (ArrayLength(Value) == ArrayLength(Value2)) && SBUtils.__Global.CompareMem(Value2, 0, Value, 0, ArrayLength(Value2)))
                    Result = true;
                else
                    Result = false;

                // check y
                Value = Source.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_DSA_Y, null);
                if (Result && (ArrayLength(Value) == ArrayLength(FDSAY)) && SBUtils.__Global.CompareMem(FDSAY, 0, Value, 0, ArrayLength(FDSAY)))
                    Result = true;
                else
                    Result = false;

            }
            else if ((FAlgorithm == SB_ALGORITHM_CNT_ECDSA) || (FAlgorithm == SB_ALGORITHM_CNT_ECDH))
            {
                Value = Source.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_EC_CURVE, null);
                // Replaces Result outright; it was still true from the algorithm check, so this is
                // the first EC comparison.
                Result = SBUtils.__Global.CompareContent(FCurveOID, Value);
                if (Result)
                {
                    Value = Source.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_EC_Q, null);
                    // The public point is compared only when both keys have one; if either is
                    // empty, a matching curve alone gives true.
                    if ((ArrayLength(Value) > 0) && (ArrayLength(FECQ) > 0))
                        Result = SBUtils.__Global.CompareContent(Value, FECQ);
                }
            }
            else
            {
                Result = false;
            }
            return Result;
	    }

	    /// <summary>
	    /// Like Equals but public-only: for RSA it checks MGF algorithm, key format, modulus and
	    /// exponent, for DSA it checks p, q, g and y, and for EC it checks curve and point. No
	    /// exportability check is made here.
	    /// </summary>
	    public override bool Matches(TElCustomCryptoKey Source, SBRDN.TElRelativeDistinguishedName Params = null)
	    {
	        byte[] Value;
	        bool Result = false;
	        Value = SBUtils.__Global.EmptyArray();
	        if (Algorithm != Source.Algorithm)
	            return Result;
	        Result = true;
	        if (Algorithm == SB_ALGORITHM_CNT_RSA)
	        {
	            // check parameters
	            Result = Result && SBUtils.__Global.CompareContent(GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_MGF_ALGORITHM, null), Source.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_MGF_ALGORITHM, null))
	                && SBUtils.__Global.CompareContent(GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_KEYFORMAT, null), Source.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_KEYFORMAT, null));

	            // check modulus
	            Value = Source.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_RSA_M, null);
	            // A length mismatch or null value on either side makes Result false without
	            // calling CompareMem.
	            if (Result && (ArrayLength(Value) == ArrayLength(FRSAM)) && SBUtils.__Global.CompareMem(FRSAM, 0, Value, 0, ArrayLength(FRSAM)))
	                Result = true;
	            else
	                Result = false;

	            // check exponent
	            Value = Source.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_RSA_E, null);
	            if (Result && (ArrayLength(Value) == ArrayLength(FRSAE)) && SBUtils.__Global.CompareMem(FRSAE, 0, Value, 0, ArrayLength(FRSAE)))
	                Result = true;
	            else
	                Result = false;

	        }
	        else if (Algorithm == SB_ALGORITHM_CNT_DSA)
	        {
	            // check p
	            Value = Source.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_DSA_P, null);
	            if (Result && (ArrayLength(Value) == ArrayLength(FDSAP)) && SBUtils.__Global.CompareMem(FDSAP, 0, Value, 0, ArrayLength(FDSAP)))
	                Result = true;
	            else
	                Result = false;

	            // check q
	            Value = Source.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_DSA_Q, null);
	            if (Result && (ArrayLength(Value) == ArrayLength(FDSAQ)) && SBUtils.__Global.CompareMem(FDSAQ, 0, Value, 0, ArrayLength(FDSAQ)))
	                Result = true;
	            else
	                Result = false;

	            // check g
	            Value = Source.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_DSA_G, null);
	            if (Result && (ArrayLength(Value) == ArrayLength(FDSAG)) && SBUtils.__Global.CompareMem(FDSAG, 0, Value, 0, ArrayLength(FDSAG)))
	                Result = true;
	            else
	                Result = false;

	            // check y
	            Value = Source.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_DSA_Y, null);
	            if (Result && (ArrayLength(Value) == ArrayLength(FDSAY)) && SBUtils.__Global.CompareMem(FDSAY, 0, Value, 0, ArrayLength(FDSAY)))
	                Result = true;
	            else
	                Result = false;

	        }
	        else if ((FAlgorithm == SB_ALGORITHM_CNT_ECDSA) || (FAlgorithm == SB_ALGORITHM_CNT_ECDH))
	        {
	            Value = Source.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_EC_CURVE, null);
	            Result = SBUtils.__Global.CompareContent(FCurveOID, Value);
	            if (Result)
	            {
	                Value = Source.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_EC_Q, null);
	                // As in Equals, an empty point on either side leaves the curve comparison as
	                // the result.
	                if ((ArrayLength(Value) > 0) && (ArrayLength(FECQ) > 0))
	                    Result = SBUtils.__Global.CompareContent(Value, FECQ);
	            }
	        }
	        else
	        {
	            Result = false;
	        }
	        return Result;
	    }

	    public override TElCustomCryptoKey.MetaClass GetMetaClass()
	    {
	    	return TElSmartCardCryptoKey.MetaClass.fInstance;
	    }

	    public class MetaClass : TElCustomCryptoKey.MetaClass
	    {
	    	/// <summary>
	    	/// Singleton built once by the static constructor and returned by GetMetaClass and
	    	/// Instance.
	    	/// </summary>
	    	internal static readonly TElSmartCardCryptoKey.MetaClass fInstance;

	    	static MetaClass()
	    	{
	    		fInstance = new TElSmartCardCryptoKey.MetaClass();
	    	}

	    	public MetaClass()
	    	{
	    	}

	    	public static TElSmartCardCryptoKey.MetaClass Instance { get { return fInstance; } }

	    	public override Type ActualType { get { return typeof(TElSmartCardCryptoKey); } }

	    	public override object @new(TElCustomCryptoProvider CryptoProvider)
	    	{
	    		// Creates an instance by runtime type, passing the provider as the only
	    		// constructor argument.
	    		return Activator.CreateInstance(typeof(TElSmartCardCryptoKey), CryptoProvider);
	    	}
	    }
	}

	public abstract class TElSmartCardCryptoObject : TElCustomCryptoObject
	{
		/// <summary>
		/// Identifier of the card object; FHandle next to it is the platform handle.
		/// </summary>
		protected internal byte[] FKeyID;
        protected internal IntPtr FHandle; //platform-specific

        [System.Security.SecuritySafeCritical]
        protected internal abstract void DropObject();

        /// <summary>
        /// Assigns the inherited FKeyContainer field, tying this object to a container supplied by
        /// the caller.
        /// </summary>
        protected internal void SetKeyContainer(TElCustomCryptoKeyContainer Container)
        {
            FKeyContainer = Container;
        }

        public TElSmartCardCryptoObject(TElCustomCryptoProvider CryptoProvider) : base(CryptoProvider)
        {
            Reset();
        }

        /// <summary>
        /// Clearing the object just runs Reset, the same step the constructor ends with.
        /// </summary>
        public override void Clear()
        {
            Reset();
        }

        public override TElCustomCryptoObject.MetaClass GetMetaClass()
        {
            return TElSmartCardCryptoObject.MetaClass.fInstance;
        }

	    public class MetaClass : TElCustomCryptoObject.MetaClass
	    {
	    	/// <summary>
	    	/// Singleton created once in the static constructor and shared by every GetMetaClass
	    	/// call.
	    	/// </summary>
	    	internal static readonly TElSmartCardCryptoObject.MetaClass fInstance;

	    	static MetaClass()
	    	{
	    		fInstance = new TElSmartCardCryptoObject.MetaClass();
	    	}

	    	public MetaClass()
	    	{
	    	}

	    	public static TElSmartCardCryptoObject.MetaClass Instance { get { return fInstance; } }

	    	public override Type ActualType { get { return typeof(TElSmartCardCryptoObject); } }

	    	public override object @new(TElCustomCryptoProvider CryptoProvider)
	    	{
	    		// Builds an instance by type through Activator, passing CryptoProvider to the
	    		// constructor.
	    		return Activator.CreateInstance(typeof(TElSmartCardCryptoObject), CryptoProvider);
	    	}
	    }
	}
}
