/*
 * Represents a key that lives on a PKCS#11 token, tracked by its object and session handles, with
 * optional in-memory copies of the public and private key blobs. Public values arrive in one of
 * two ways. ImportPublic decodes its blob through RefreshPublicKeyValues. SetKeyProp with a handle
 * makes LoadPublicValues read token attributes; for algorithm 29697 it then re-enters ImportPublic
 * with a raw encoded blob. Both imports end in CreateTokenObjects, which writes token objects only
 * when Params asks for persistence, using the session handle that must already be set. Generate,
 * ChangeAlgorithm, mode, IV and value access and the Prepare methods throw.
 */
namespace SBCryptoProvPKCS11 {
using System;

using SBUtils;
using SBCryptoProv;
using SBRDN;
using static SBUtils.__Global;
using static SBCryptoProv.__Global;
using static SBConstants.__Global;

public class TElPKCS11CryptoKey : TElCustomCryptoKey
{
    /// <summary>
    /// Token object handle of the key; zero means no token object, and GetIsSecret reports exactly
    /// whether it is non-zero.
    /// </summary>
    protected internal uint FHandle;

    /// <summary>
    /// Session used for every attribute read and C_CreateObject call; it comes in through
    /// SetKeyProp and Reset puts it back to zero.
    /// </summary>
    protected internal uint FSessionHandle;

    /// <summary>
    /// The public key object that goes with the private key on the token, if any.
    /// </summary>
    protected internal uint FPubHandle;

    /// <summary>
    /// The key container that handed the key out, if one did.
    /// </summary>
    protected internal TElCustomCryptoKeyContainer FKeyContainer;

    /// <summary>
    /// Private key blob kept in memory; CreateTokenObjects parses it as an RsaPrivateKeyStructure,
    /// and a non-empty blob is what makes the key exportable.
    /// </summary>
    protected internal byte[] FPrivateKeyBlob;

    /// <summary>
    /// Encoded public key; a non-empty blob is required for GetBits to report a size and makes
    /// LoadPublicValues skip the token read.
    /// </summary>
    protected internal byte[] FPublicKeyBlob;

    /// <summary>
    /// Passed to the RSA decoder to choose how FPublicKeyBlob is read; LoadPublicValues sets it to
    /// true because it encodes a raw blob.
    /// </summary>
    protected internal bool FRawPublicKey;

    /// <summary>
    /// Modulus decoded from FPublicKeyBlob by RefreshPublicKeyValues; GetBits derives the key size
    /// from its length.
    /// </summary>
    protected internal byte[] FRSAM;

    protected internal byte[] FRSAE;

    /// <summary>
    /// DSA values are never decoded from a blob; they come from token attributes in
    /// LoadPublicValues or from SetKeyProp.
    /// </summary>
    protected internal byte[] FDSAP;

    protected internal byte[] FDSAQ;

    protected internal byte[] FDSAG;

    protected internal byte[] FDSAY;

    /// <summary>
    /// Compared with 29697 and 29698 to choose a branch throughout; Reset sets 32767, which matches
    /// neither, so such a key reports 0 bits and Equals returns false.
    /// </summary>
    protected internal int FAlgorithm;

    /// <summary>
    /// Runs only for algorithm 29697 with a non-empty blob; otherwise FRSAM and FRSAE keep whatever
    /// they held.
    /// </summary>
    protected internal void RefreshPublicKeyValues()
    {
        byte[] a =  FPublicKeyBlob;
        int b;
        if (a != null) 
            b = a.Length; 
        else 
        {
            b = 0;
        }
        int c;
        int d;
        byte[] e = default; byte[] f = default;
        if (b > 0 && Algorithm == 29697) 
        {
            // Zero sizes with empty buffers make the first decode a size query; the second call
            // below fills buffers allocated to those sizes.
            c = 0;
            d = 0;
            SBRSA.__Global.DecodePublicKey(
                        FPublicKeyBlob, ref f, ref c, ref f, ref d, 
                        ref e, FRawPublicKey);
            // A zero size means the blob yielded no modulus or no exponent; both are emptied so
            // GetBits reports 0.
            if (c <= 0 || d <= 0) 
            {
                SetLength(ref FRSAM, 0);
                SetLength(ref FRSAE, 0);
                return;
            }
            SetLength(ref FRSAM, c);
            SetLength(ref FRSAE, d);
            if (SBRSA.__Global.DecodePublicKey(
                        FPublicKeyBlob, ref FRSAM, 
                        ref c, ref FRSAE, ref d, ref e, 
                        FRawPublicKey)) 
            {
                // Shrinks the buffers to the lengths the decoder reports having written, then
                // trims them.
                SetLength(ref FRSAM, c);
                SetLength(ref FRSAE, d);
                TrimParams();
            }
            else 
            {
                SetLength(ref FRSAM, 0);
                SetLength(ref FRSAE, 0);
            }
        }
    }

    protected internal void TrimParams()
    {
        // Runs after each successful decode, so the lengths that GetBits and Equals compare are
        // those of TrimParam's output.
        FRSAM = __Global.TrimParam(FRSAM);
        FRSAE = __Global.TrimParam(FRSAE);
    }

    protected override bool GetIsPublic()
    {
        bool result = default;
        result = true;
        return result;
    }

    protected override bool GetIsSecret()
    {
        bool result = default;
        result = FHandle != 0;
        return result;
    }

    /// <summary>
    /// A key held only on the token (FHandle set, no private blob) is secret but not exportable,
    /// which makes ExportSecret return Size 0 and Equals throw.
    /// </summary>
    protected override bool GetIsExportable()
    {
        bool result = default;

        byte[] a =  FPrivateKeyBlob;
        int b;
        if (a != null) 
            b = a.Length; 
        else 
        {
            b = 0;
        }
        if (b > 0) 
        {
            result = true;
        }
        else 
        {
            result = false;
        }
        return result;
    }

    protected override bool GetIsPersistent()
    {
        bool result = default;
        result = true;
        return result;
    }

    protected override bool GetIsValid()
    {
        bool result = default;
        result = true;
        return result;
    }

    /// <summary>
    /// Bits are the byte length of the value times eight, e.g. a 256-byte FRSAM gives 2048. For
    /// 29698 a non-empty public blob is also needed, not only FDSAP.
    /// </summary>
    protected override int GetBits()
    {
        int result = default;
        byte[] a =  FPublicKeyBlob;
        int b;
        if (a != null) 
            b = a.Length; 
        else 
        {
            b = 0;
        }
        if (b > 0) 
        {
            if (FAlgorithm == 29697) 
            {
                byte[] c =  FRSAM;
                int d;
                if (c != null) 
                    d = c.Length; 
                else 
                {
                    d = 0;
                }
                result = (d << 3);
            }
            else if (FAlgorithm == 29698) 
            {
                byte[] e =  FDSAP;
                int f;
                if (e != null) 
                    f = e.Length; 
                else 
                {
                    f = 0;
                }
                result = (f << 3);
            }
            else 
            {
                result = 0;
            }
        }
        else 
        {
            result = 0;
        }
        return result;
    }

    protected override int GetAlgorithm()
    {
        int result = default;
        result = FAlgorithm;
        return result;
    }

    protected override TElCustomCryptoKeyStorage GetKeyStorage()
    {
        // No key storage is attached to this key.
        TElCustomCryptoKeyStorage result = default;
        result = null;
        return result;
    }

    protected override int GetMode()
    {
        throw new EElPKCS11CryptoProviderError("Feature not available");
    }

    protected override void SetMode(int Value)
    {
        throw new EElPKCS11CryptoProviderError("Feature not available");
    }

    protected override byte[] GetIV()
    {
        throw new EElPKCS11CryptoProviderError("Feature not available");
    }

    protected override void SetIV(byte[] Value)
    {
        throw new EElPKCS11CryptoProviderError("Key does not support the property");
    }

    protected override byte[] GetValue()
    {
        throw new EElPKCS11CryptoProviderError("Feature not available");
    }

    protected override void SetValue(byte[] Value)
    {
        throw new EElPKCS11CryptoProviderError("Feature not available");
    }

    protected override void Dispose(bool Disposing)
    {
        // The finally block makes the base class dispose even when Reset throws.
        if (Disposing)
        {
            try 
            {
                Reset();
            }
            finally 
            {
                base.Dispose(Disposing);
            }
        }
    }

    public TElPKCS11CryptoKey(TElCustomCryptoProvider CryptoProvider)
        : base(CryptoProvider)
    {
        // Reset below also clears both handles; it also sets the algorithm to 32767 and empties
        // the blobs.
        FHandle = 0;
        FSessionHandle = 0;
        Reset();
    }

    /// <summary>
    /// Token objects are not destroyed here, only their handles forgotten; FPubHandle and the
    /// decoded RSA and DSA values keep their contents.
    /// </summary>
    public override void Reset()
    {
        FHandle = 0;
        FSessionHandle = 0;
        SetLength(ref FPrivateKeyBlob, 0);
        SetLength(ref FPublicKeyBlob, 0);
        FRawPublicKey = false;
        FAlgorithm = 32767;
    }

    public override void Generate(int Bits, TElRelativeDistinguishedName Params = null, TSBProgressFunc ProgressFunc = null, object ProgressData = null)
    {
        throw new EElPKCS11CryptoProviderError("Feature not available");
    }

    public override void ChangeAlgorithm(int Algorithm)
    {
        throw new EElPKCS11CryptoProviderError("Feature not available");
    }

    public override void ImportPublic(byte[] Buffer, int StartIndex, int Size, TElRelativeDistinguishedName Params = null)
    {
        // Size bytes are taken from Buffer starting at StartIndex.
        SetLength(ref FPublicKeyBlob, Size);

        Move(
            Buffer, StartIndex, FPublicKeyBlob, 0, 
            ((FPublicKeyBlob != null) ? FPublicKeyBlob.Length : 0)	);

        // Decoding must come before CreateTokenObjects, because a public-only import writes FRSAM
        // and FRSAE to the token as modulus and exponent.
        RefreshPublicKeyValues();
        CreateTokenObjects(Params, false);
    }

    public override void ImportSecret(byte[] Buffer, int StartIndex, int Size, TElRelativeDistinguishedName Params = null)
    {
        // The public values are not refreshed here; CreateTokenObjects takes modulus and exponent
        // from the parsed private structure itself.
        SetLength(ref FPrivateKeyBlob, Size);
        Move(
            Buffer, StartIndex, FPrivateKeyBlob, 0, 
            ((FPrivateKeyBlob != null) ? FPrivateKeyBlob.Length : 0)	);
        CreateTokenObjects(Params, true);
    }

    /// <summary>
    /// With SB_KEYPROP_PKCS11_PERSISTENT in Params, writes the imported RSA key to the token in
    /// the provider's session: the private key object (and, with SB_KEYPROP_PKCS11_CREATE_PUBLIC,
    /// its public key object) from a secret import, the public key object from a public one.
    /// CKA_ID, CKA_LABEL, CKA_SUBJECT, CKA_PRIVATE and CKA_SENSITIVE come from Params. The new
    /// handles become the key's (KEY_HANDLE, PUBKEY_HANDLE) and the session lists the objects.
    /// </summary>
    protected internal void CreateTokenObjects(TElRelativeDistinguishedName Params, bool Secret)
    {
        // The persistence flag defaults to false, so a missing Params or a missing flag returns
        // silently without touching the token.
        if (Params == null || !SBCryptoProvUtils.__Global.GetBoolFromBuffer(Params.GetFirstValueByOID(SB_KEYPROP_PKCS11_PERSISTENT), false))
            return;
        if (FAlgorithm != 29697)
            throw new EElPKCS11CryptoProviderError("Unsupported algorithm");
        SBPKCS11Base.TElPKCS11Module Module = (CryptoProvider as TElPKCS11CryptoProvider).FModule;
        byte[] M = FRSAM, E = FRSAE;
        Org.BouncyCastle.Asn1.Pkcs.RsaPrivateKeyStructure K = null;
        // For a secret import, modulus and exponent come from the private structure rather than
        // FRSAM and FRSAE; ToByteArrayUnsigned gives big-endian bytes without a sign byte.
        if (Secret)
        {
            K = Org.BouncyCastle.Asn1.Pkcs.RsaPrivateKeyStructure.GetInstance(FPrivateKeyBlob);
            M = K.Modulus.ToByteArrayUnsigned();
            E = K.PublicExponent.ToByteArrayUnsigned();
        }
        Func<byte[], byte[]> Opt = ID => Params.GetFirstValueByOID(ID);
        byte[] KeyID = Opt(SB_KEYPROP_PKCS11_ID);
        // The PKCS#11-specific property wins; the generic one is used only when the specific one
        // is absent or empty. Label and subject follow the same rule.
        if (KeyID == null || KeyID.Length == 0)
            KeyID = Opt(SB_KEYPROP_ID);
        byte[] Label = Opt(SB_KEYPROP_PKCS11_LABEL);
        if (Label == null || Label.Length == 0)
            Label = Opt(SB_KEYPROP_LABEL);
        byte[] Subject = Opt(SB_KEYPROP_PKCS11_SUBJECT);
        if (Subject == null || Subject.Length == 0)
            Subject = Opt(SB_KEYPROP_SUBJECT);
        var Common = new System.Collections.Generic.List<Tuple<uint, byte[]>>();
        // Add drops null or empty values, so an absent ID, label or subject leaves that attribute
        // out of the template instead of sending a zero-length value.
        Action<uint, byte[]> Add = (Type, Value) => { if (Value != null && Value.Length > 0) Common.Add(Tuple.Create(Type, Value)); };
        Add(0x100, ULong(Module, 0)); // CKA_KEY_TYPE: CKK_RSA
        Add(0x1, new byte[] { 1 }); // CKA_TOKEN
        Add(0x102, KeyID);
        Add(0x3, Label);
        Add(0x101, Subject);
        Add(0x120, M); // CKA_MODULUS
        Add(0x122, E); // CKA_PUBLIC_EXPONENT
        // Pub copies Common's entries now, because Priv below is the same list as Common and gets
        // the private attributes appended; building Pub later would let it carry them.
        var Pub = new System.Collections.Generic.List<Tuple<uint, byte[]>>(Common);
        Pub.Add(Tuple.Create(0x0u, ULong(Module, 2))); // CKA_CLASS: CKO_PUBLIC_KEY
        Pub.Add(Tuple.Create(0x10Au, new byte[] { 1 })); // CKA_VERIFY
        if (Secret)
        {
            var Priv = Common;
            Priv.Add(Tuple.Create(0x0u, ULong(Module, 3))); // CKA_CLASS: CKO_PRIVATE_KEY
            // The two flags read here default to true when the property is missing.
            Priv.Add(Tuple.Create(0x2u, new byte[] { (byte)(SBCryptoProvUtils.__Global.GetBoolFromBuffer(Opt(SB_KEYPROP_PKCS11_PRIVATE), true) ? 1 : 0) }));
            Priv.Add(Tuple.Create(0x103u, new byte[] { (byte)(SBCryptoProvUtils.__Global.GetBoolFromBuffer(Opt(SB_KEYPROP_PKCS11_SENSITIVE), true) ? 1 : 0) }));
            Priv.Add(Tuple.Create(0x108u, new byte[] { 1 })); // CKA_SIGN
            Priv.Add(Tuple.Create(0x105u, new byte[] { 1 })); // CKA_DECRYPT
            // K is set here because Secret is true; the remaining private components all come from
            // the parsed structure.
            Priv.Add(Tuple.Create(0x123u, K.PrivateExponent.ToByteArrayUnsigned()));
            Priv.Add(Tuple.Create(0x124u, K.Prime1.ToByteArrayUnsigned()));
            Priv.Add(Tuple.Create(0x125u, K.Prime2.ToByteArrayUnsigned()));
            Priv.Add(Tuple.Create(0x126u, K.Exponent1.ToByteArrayUnsigned()));
            Priv.Add(Tuple.Create(0x127u, K.Exponent2.ToByteArrayUnsigned()));
            Priv.Add(Tuple.Create(0x128u, K.Coefficient.ToByteArrayUnsigned()));
            // The private object is created first and becomes FHandle. A public object is added
            // only on request; a public-only import changes FPubHandle but leaves FHandle alone.
            FHandle = CreateObject(Module, Priv);
            if (SBCryptoProvUtils.__Global.GetBoolFromBuffer(Opt(SB_KEYPROP_PKCS11_CREATE_PUBLIC), false))
                FPubHandle = CreateObject(Module, Pub);
        }
        else
            FPubHandle = CreateObject(Module, Pub);
    }

    /// <summary>
    /// A CK_ULONG attribute value at the module's width.
    /// </summary>
    static byte[] ULong(SBPKCS11Base.TElPKCS11Module Module, uint Value)
    {
        // Takes the first PlatformLongIntSize bytes of the 8-byte value; e.g. size 4 and value 3
        // give 03 00 00 00 on a little-endian machine.
        byte[] Result = new byte[Module.PlatformLongIntSize];
        Array.Copy(BitConverter.GetBytes((ulong)Value), Result, Result.Length);
        return Result;
    }

    uint CreateObject(SBPKCS11Base.TElPKCS11Module Module, System.Collections.Generic.List<Tuple<uint, byte[]>> Attrs)
    {
        SBPKCS11Common.TPKCS11Attribute[] Template = null;
        // Each attribute value is placed in unmanaged memory that the template points to, so the
        // memory must outlive the C_CreateObject call.
        var Values = new IntPtr[Attrs.Count];
        uint Handle = 0;
        try
        {
            for (int i = 0; i < Attrs.Count; i++)
            {
                Values[i] = System.Runtime.InteropServices.Marshal.AllocHGlobal(Attrs[i].Item2.Length);
                System.Runtime.InteropServices.Marshal.Copy(Attrs[i].Item2, 0, Values[i], Attrs[i].Item2.Length);
                SBPKCS11Base.__Global.PKCS11AddAttribute(ref Template, Attrs[i].Item1, Values[i], (uint)Attrs[i].Item2.Length);
            }
            // The return code goes through PKCS11CheckError before Handle is used. Attrs is never
            // empty in this class, so Template is non-null here.
            SBPKCS11Base.__Global.PKCS11CheckError(Module.HLib, 20, SBPKCS11Base.__Global.C_CreateObject(Module.HLib, FSessionHandle, Template, (uint)Template.Length, ref Handle));
        }
        finally
        {
            // Slots not reached when a failure stops the loop early are still IntPtr.Zero and are
            // skipped; all allocated values are freed whether creation succeeded or not.
            foreach (IntPtr p in Values)
                if (p != IntPtr.Zero)
                    System.Runtime.InteropServices.Marshal.FreeHGlobal(p);
        }
        // If the session is not found, the object is not registered with it, but the handle is
        // still returned.
        SBPKCS11Base.TElPKCS11SessionInfo Session = Module.GetSessionByHandle(FSessionHandle);
        if (Session != null)
            Session.AddGeneratedObject(Handle);
        return Handle;
    }

    /// <summary>
    /// Reads the public values of the token key with this handle (RSA modulus and exponent; DSA
    /// domain parameters, and the public value of a public key object) unless the key has them.
    /// </summary>
    protected internal void LoadPublicValues(uint Handle)
    {
        byte[] a = FPublicKeyBlob;
        // Skips a zero handle and a key that already has a public blob or DSA P, so each key reads
        // the token at most once.
        if (Handle == 0 || (a != null && a.Length > 0) || (FDSAP != null && FDSAP.Length > 0))
            return;
        SBPKCS11Base.TElPKCS11Module Module = (CryptoProvider as TElPKCS11CryptoProvider).FModule;
        Func<uint, byte[]> Attr = Type => SBPKCS11Base.__Global.GetAttributeValue(Module.HLib, FSessionHandle, Handle, Type);
        if (FAlgorithm == 29697)
        {
            byte[] Blob = null;
            int Size = 0;
            // Two-pass encode: the first call with a null blob reports the needed Size, and the
            // second fills the buffer allocated to it.
            SBRSA.__Global.EncodePublicKey(Attr(0x120), Attr(0x122), null, ref Blob, ref Size, true);
            SetLength(ref Blob, Size);
            SBRSA.__Global.EncodePublicKey(Attr(0x120), Attr(0x122), null, ref Blob, ref Size, true);
            FRawPublicKey = true;
            // ImportPublic decodes the blob into FRSAM and FRSAE; its null Params makes
            // CreateTokenObjects return at once, so nothing is written back to the token.
            ImportPublic(Blob, 0, Size, null);
        }
        else if (FAlgorithm == 29698)
        {
            FDSAP = Attr(0x130);
            FDSAQ = Attr(0x131);
            FDSAG = Attr(0x132);
            // The guard above returns once FDSAP is filled. FDSAY is therefore read only when the
            // public key handle is the first handle set on a DSA key.
            if (Handle == FPubHandle)
                FDSAY = Attr(0x11); // CKA_VALUE
        }
    }

    public override void ExportPublic(ref byte[] Buffer, int StartIndex, ref int Size, TElRelativeDistinguishedName Params = null)
    {
        // Size-query protocol: a zero Size or null Buffer returns the needed length; otherwise a
        // large enough Size is lowered to the copied length, e.g. 300 becomes 270 for a 270-byte
        // blob.
        if (Size == 0 || Buffer == null) 
        {
            Size = ((FPublicKeyBlob != null) ? FPublicKeyBlob.Length : 0);
        }
        else 
        {
            if (Size >= ((FPublicKeyBlob != null) ? FPublicKeyBlob.Length : 0)) 
            {
                Size = ((FPublicKeyBlob != null) ? FPublicKeyBlob.Length : 0);
                Move(FPublicKeyBlob, 0, Buffer, StartIndex, Size);
            }
            else 
                throw new EElPKCS11CryptoProviderError("Buffer too small");
        }
    }

    public override void ExportSecret(ref byte[] Buffer, int StartIndex, ref int Size, TElRelativeDistinguishedName Params = null)
    {
        // A non-exportable key reports Size 0 instead of throwing.
        if (IsExportable) 
        {
            if (Size == 0 || Buffer == null) 
            {
                Size = ((FPrivateKeyBlob != null) ? FPrivateKeyBlob.Length : 0);
            }
            else 
            {
                if (Size >= ((FPrivateKeyBlob != null) ? FPrivateKeyBlob.Length : 0)) 
                {
                    Size = ((FPrivateKeyBlob != null) ? FPrivateKeyBlob.Length : 0);
                    Move(FPrivateKeyBlob, 0, Buffer, StartIndex, Size);
                }
                else 
                    throw new EElPKCS11CryptoProviderError("Buffer too small");
            }
        }
        else 
            Size = 0;
    }

    public override TElCustomCryptoKey Clone(TElRelativeDistinguishedName Params = null)
    {
        TElCustomCryptoKey result = default;
        TElPKCS11CryptoKey theClone;

        // The provider builds a fresh key of the same algorithm; the arrays below are shared by
        // reference with this key.
        result = CryptoProvider.CreateKey(FAlgorithm, 0, Params);
        theClone = result as TElPKCS11CryptoKey;
        theClone.FPrivateKeyBlob = FPrivateKeyBlob;
        theClone.FPublicKeyBlob = FPublicKeyBlob;
        theClone.FRawPublicKey = FRawPublicKey;
        theClone.FRSAM = FRSAM;
        theClone.FRSAE = FRSAE;
        theClone.FDSAP = FDSAP;
        theClone.FDSAQ = FDSAQ;
        theClone.FDSAG = FDSAG;
        theClone.FDSAY = FDSAY;
        // The session handle is set before the key handle, since setting the key handle triggers
        // LoadPublicValues, which reads in that session (and skips the read when the public blob
        // is already present). FPubHandle is not carried over.
        theClone.SetKeyProp(SB_KEYPROP_PKCS11_SESSION_HANDLE, 
            SBCryptoProvUtils.__Global.GetBufferFromInteger((int) FSessionHandle));
        theClone.SetKeyProp(
            SB_KEYPROP_PKCS11_KEY_HANDLE, 
            SBCryptoProvUtils.__Global.GetBufferFromInteger((int) FHandle));
        return result;
    }

    public override TElCustomCryptoKey ClonePublic(TElRelativeDistinguishedName Params = null)
    {
        TElCustomCryptoKey result = default;
        // The clone carries the private blob as well.
        result = Clone(Params);
        return result;
    }

    public override void ClearPublic()
    {
        // Reset clears everything, including the private blob and the handles, not only the public
        // part.
        Reset();
    }

    public override void ClearSecret()
    {
        // The token handle stays, so the key remains secret but is no longer exportable.
        SetLength(ref FPrivateKeyBlob, 0);
    }

    /// <summary>
    /// Array properties return the key's own arrays, not copies; any unrecognised ID returns
    /// Default.
    /// </summary>
    public override byte[] GetKeyProp(byte[] PropID, byte[] Default = null)
    {
        byte[] result = default;

        byte[] Prop = new byte[] {(byte)'p', (byte)'k', (byte)'c', (byte)'s', (byte)'#', (byte)'1'};

        if (CompareContent(PropID, SB_KEYPROP_PKCS11_KEY_HANDLE)) 
        {
            result = SBCryptoProvUtils.__Global.GetBufferFromInteger((int) FHandle);
        }
        else if (CompareContent(PropID, SB_KEYPROP_PKCS11_SESSION_HANDLE)) 
        {
            result = SBCryptoProvUtils.__Global.GetBufferFromInteger((int) FSessionHandle);
        }
        else if (CompareContent(PropID, SB_KEYPROP_PKCS11_PUBKEY_HANDLE)) 
        {
            result = SBCryptoProvUtils.__Global.GetBufferFromInteger((int) FPubHandle);
        }
        else if (CompareContent(PropID, SB_KEYPROP_KEYFORMAT)) 
        {
            result = Prop;
        }
        else if (CompareContent(PropID, SB_KEYPROP_RSA_RAWKEY)) 
        {
            result = SBCryptoProvUtils.__Global.GetBufferFromBool(FRawPublicKey);
        }
        else if (CompareContent(PropID, SB_KEYPROP_RSA_M)) 
        {
            result = FRSAM;
        }
        else if (CompareContent(PropID, SB_KEYPROP_RSA_E)) 
        {
            result = FRSAE;
        }
        else if (CompareContent(PropID, SB_KEYPROP_DSA_P)) 
        {
            result = FDSAP;
        }
        else if (CompareContent(PropID, SB_KEYPROP_DSA_Q)) 
        {
            result = FDSAQ;
        }
        else if (CompareContent(PropID, SB_KEYPROP_DSA_G)) 
        {
            result = FDSAG;
        }
        else if (CompareContent(PropID, SB_KEYPROP_DSA_Y)) 
        {
            result = FDSAY;
        }
        else if (CompareContent(PropID, SB_KEYPROP_DSA_QBITS)) 
        {
            byte[] a =  FDSAQ;
            int b;
            if (a != null) 
                b = a.Length; 
            else 
            {
                b = 0;
            }
            // The Q length in bits, e.g. a 20-byte FDSAQ gives 160.
            result = SBCryptoProvUtils.__Global.GetBufferFromInteger(b << 3);
        }
        else if (CompareContent(PropID, SB_KEYPROP_HASH_ALGORITHM)) 
        {
            result = SB_OID_SHA1;
        }
        else 
        {
            result = Default;
        }
        return result;
    }

    public override void SetKeyProp(byte[] PropID, byte[] Value)
    {
        // Any ID not listed below is ignored without error. RSA modulus and exponent cannot be set
        // here; they come only from a public blob.
        if (CompareContent(PropID, SB_KEYPROP_PKCS11_KEY_HANDLE)) 
        {
            unchecked {
                // Wraps the signed number back to uint without an overflow check, which undoes the
                // cast made in Clone and GetKeyProp; a handle may come in four or eight bytes.
                FHandle = (uint) SBCryptoProvUtils.__Global.GetInt64PropFromBuffer(Value, 0);
            }
            // FSessionHandle must already be set, because LoadPublicValues reads attributes in
            // that session.
            LoadPublicValues(FHandle);
        }
        else if (CompareContent(PropID, SB_KEYPROP_PKCS11_PUBKEY_HANDLE)) 
        {
            FPubHandle = (uint) SBCryptoProvUtils.__Global.GetInt64PropFromBuffer(Value, 0);
            LoadPublicValues(FPubHandle);
        }
        else if (CompareContent(PropID, SB_KEYPROP_PKCS11_SESSION_HANDLE)) 
        {
            unchecked {
                FSessionHandle = (uint) SBCryptoProvUtils.__Global.GetInt64PropFromBuffer(Value, 0);
            }
        }
        else if (CompareContent(PropID, SB_KEYPROP_RSA_RAWKEY)) 
        {
            FRawPublicKey = SBCryptoProvUtils.__Global.GetBoolFromBuffer(Value, false);
        }
        else if (CompareContent(PropID, SB_KEYPROP_DSA_P)) 
        {
            FDSAP = Value;
        }
        else if (CompareContent(PropID, SB_KEYPROP_DSA_Q)) 
        {
            FDSAQ = Value;
        }
        else if (CompareContent(PropID, SB_KEYPROP_DSA_G)) 
        {
            FDSAG = Value;
        }
        else if (CompareContent(PropID, SB_KEYPROP_DSA_Y)) 
        {
            FDSAY = Value;
        }
    }

    public override void PrepareForEncryption(bool MultiUse = false)
    {
        throw new EElPKCS11CryptoProviderError("Unsupported feature");
    }

    public override void PrepareForSigning(bool MultiUse = false)
    {
        throw new EElPKCS11CryptoProviderError("Unsupported feature");
    }

    /// <summary>
    /// No preparation is kept, so there is nothing to cancel.
    /// </summary>
    public override void CancelPreparation()
    {
    }

    public override bool AsyncOperationFinished()
    {
        bool result = default;
        // No asynchronous operation runs on this key, so this always reports false.
        result = false;
        return result;
    }

    private static bool SameBuffer(byte[] First, byte[] Second)
    {
        int firstLen = (First != null) ? First.Length : 0;
        int secondLen = (Second != null) ? Second.Length : 0;
        // Null and empty buffers count as equal; lengths are checked before CompareMem, so it
        // never reads past the shorter buffer.
        return firstLen == secondLen && (firstLen == 0 || CompareMem(First, 0, Second, 0, firstLen));
    }

    public override bool Equals(TElCustomCryptoKey Source, bool PublicOnly, TElRelativeDistinguishedName Params = null)
    {
        bool result = default; byte[] itms1 = default; byte[] itms2 = default;
        result = false;
        // A different algorithm gives false before any check that could throw.
        if (Algorithm != Source.Algorithm) 
            return result;
        result = true;
        // Either key being secret but not exportable throws rather than returning false.
        if ((Source.IsSecret && !Source.IsExportable) || IsSecret && !IsExportable) 
            throw new EElPKCS11CryptoProviderError("Failed to export secret key");
        if (Algorithm == 29697) 
        {
            result = 
                (result && 
                SameBuffer(GetKeyProp(SB_KEYPROP_MGF_ALGORITHM, null), Source.GetKeyProp(SB_KEYPROP_MGF_ALGORITHM, null))) &&
                SameBuffer(GetKeyProp(SB_KEYPROP_KEYFORMAT, null), Source.GetKeyProp(SB_KEYPROP_KEYFORMAT, null));
            itms1 = Source.GetKeyProp(SB_KEYPROP_RSA_M, null);
            // The length check runs first, so the CompareMem over FRSAM's length never reads past
            // itms1.
            result = result && (((itms1 != null) ? itms1.Length : 0) == ((FRSAM != null) ? FRSAM.Length : 0));
            result = 
                result && 
                CompareMem(
                    FRSAM, 0, itms1, 0, ((FRSAM != null) ? FRSAM.Length : 0));
            itms1 = Source.GetKeyProp(SB_KEYPROP_RSA_E, null);
            result = result && (((itms1 != null) ? itms1.Length : 0) == ((FRSAE != null) ? FRSAE.Length : 0));
            result = 
                result && 
                CompareMem(
                    FRSAE, 0, itms1, 0, ((FRSAE != null) ? FRSAE.Length : 0));
            itms1 = Source.GetKeyProp(SB_KEYPROP_RSA_D, null);
            // This key's GetKeyProp returns Default (null) for the private exponent, so this part
            // matches only when Source also reports none.
            itms2 = GetKeyProp(SB_KEYPROP_RSA_D, null);
            result = result && (((itms1 != null) ? itms1.Length : 0) == ((itms2 != null) ? itms2.Length : 0));
            result = 
                result && 
                CompareMem(
                    itms2, 0, itms1, 0, ((itms2 != null) ? itms2.Length : 0));
        }
        else if (Algorithm == 29698) 
        {
            itms1 = Source.GetKeyProp(SB_KEYPROP_DSA_P, null);
            result = result && (((itms1 != null) ? itms1.Length : 0) == ((FDSAP != null) ? FDSAP.Length : 0));
            result = 
                result && 
                CompareMem(
                    FDSAP, 0, itms1, 0, ((FDSAP != null) ? FDSAP.Length : 0));
            itms1 = Source.GetKeyProp(SB_KEYPROP_DSA_Q, null);
            result = result && (((itms1 != null) ? itms1.Length : 0) == ((FDSAQ != null) ? FDSAQ.Length : 0));
            result = 
                result && 
                CompareMem(
                    FDSAQ, 0, itms1, 0, ((FDSAQ != null) ? FDSAQ.Length : 0));
            itms1 = Source.GetKeyProp(SB_KEYPROP_DSA_G, null);
            result = result && (((itms1 != null) ? itms1.Length : 0) == ((FDSAG != null) ? FDSAG.Length : 0));
            result = 
                result && 
                CompareMem(
                    FDSAG, 0, itms1, 0, ((FDSAG != null) ? FDSAG.Length : 0));
            itms1 = Source.GetKeyProp(SB_KEYPROP_DSA_X, null);
            // As with the private exponent, this key has no private value, so Source must report
            // none for the keys to match.
            itms2 = GetKeyProp(SB_KEYPROP_DSA_X, null);
            result = result && (((itms1 != null) ? itms1.Length : 0) == ((itms2 != null) ? itms2.Length : 0));
            result = 
                result && 
                CompareMem(
                    itms2, 0, itms1, 0, ((itms2 != null) ? itms2.Length : 0));
            itms1 = Source.GetKeyProp(SB_KEYPROP_DSA_Y, null);
            result = result && (((itms1 != null) ? itms1.Length : 0) == ((FDSAY != null) ? FDSAY.Length : 0));
            result = 
                result && 
                CompareMem(
                    FDSAY, 0, itms1, 0, ((FDSAY != null) ? FDSAY.Length : 0));
        }
        else 
            result = false;

        return result;
    }

    // TClass
    public override TElCustomCryptoKey.MetaClass GetMetaClass()
    {
        return MetaClass.instance;
    }

    public class MetaClass : TElCustomCryptoKey.MetaClass
    {
        protected internal MetaClass() : base() { }


        internal static readonly MetaClass instance;
        public static MetaClass Instance { get { return instance; } }
        static MetaClass()
        {
            instance = new MetaClass();
        }
        public override Type ActualType
        {
            get 
            {
                return typeof(TElPKCS11CryptoKey);
            }
        }
        public override object @new(TElCustomCryptoProvider CryptoProvider)
        {
            return new TElPKCS11CryptoKey(CryptoProvider);
        }
    }
}
}
