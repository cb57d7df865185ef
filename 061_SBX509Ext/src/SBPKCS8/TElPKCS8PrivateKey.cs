/*
 * Reads and writes a PKCS#8 private key, either plain or protected by a password, as PEM text or
 * raw DER. Loading first removes an optional PEM envelope. It then tries to parse the bytes as a
 * plain key info and, if that fails, as an encrypted key info, whose payload is decrypted with the
 * passphrase and parsed into the same plain key info. Saving follows the reverse path: the plain
 * key info is serialized, optionally encrypted into the encrypted key info, and optionally wrapped
 * in PEM. The two info objects, FAlgorithm and FUseNewFeatures are shared state: a load sets the
 * last two, and a later save uses them to choose the cipher.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;


namespace SBPKCS8{
[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
public class TElPKCS8PrivateKey {

    /// <summary>
    /// Integer result codes returned by the load and save methods, where zero means success, plus
    /// the algorithm codes kept in FAlgorithm. PemErrorNoHeader is the PEM decoder result for input
    /// that has no PEM header.
    /// </summary>
    private const int ErrorInvalidKeyData = 8961;
    private const int ErrorInvalidAlgorithm = 8963;
    private const int ErrorInvalidPassword = 8964;
    private const int ErrorInvalidParameters = 8966;
    private const int ErrorDecryptFailed = 8967;
    private const int ErrorInsufficientBuffer = 8968;
    private const int PemErrorNoHeader = 7425;
    private const int AlgorithmUnknown = 65535;
    private const int AlgorithmRC4 = 28673;
    private const int AlgorithmDefault = 28682;

    /// <summary>
    /// FKeyInfo holds the decoded key and is the source for every save. FEncryptedKeyInfo is only
    /// an intermediate step for encrypted input and output.
    /// </summary>
    private TElPKCS8PrivateKeyInfo FKeyInfo;
    private TElPKCS8EncryptedPrivateKeyInfo FEncryptedKeyInfo;
    /// <summary>
    /// AlgorithmUnknown until a load succeeds, AlgorithmDefault after unencrypted input, and
    /// AlgorithmRC4 or the PBE's algorithm after encrypted input. On save it selects RC4 or a PBE
    /// scheme.
    /// </summary>
    private int FAlgorithm;
    private bool FUseNewFeatures;

    /// <summary>
    /// The getters return the array held by FKeyInfo itself, so changes a caller makes to it reach
    /// the stored key. The setters store the result of CloneBuffer instead.
    /// </summary>
    private byte[] GetKeyMaterial() {
        return FKeyInfo.FPrivateKey;
    }

    private void SetKeyMaterial(byte[] Value) {
        FKeyInfo.FPrivateKey = SBUtils.__Global.CloneBuffer(Value);
    }

    private byte[] GetKeyAlgorithm() {
        return FKeyInfo.FPrivateKeyAlgorithm;
    }

    private void SetKeyAlgorithm(byte[] Value) {
        FKeyInfo.FPrivateKeyAlgorithm = SBUtils.__Global.CloneBuffer(Value);
    }

    private byte[] GetKeyAlgorithmParams() {
        return FKeyInfo.FPrivateKeyAlgorithmParams;
    }

    private void SetKeyAlgorithmParams(byte[] Value) {
        FKeyInfo.FPrivateKeyAlgorithmParams = SBUtils.__Global.CloneBuffer(Value);
    }

    /// <summary>
    /// Decrypts FEncryptedKeyInfo with Password and parses the plaintext into FKeyInfo. Schemes
    /// that TElPKCS5PBE reports as supported go through it, and its exception types become error
    /// codes. Otherwise only the RC4 OID is accepted, and its key is the 16-byte MD5 digest of the
    /// password bytes.
    /// </summary>
    private int ProcessEncryptedInfo(string Password) {
        int Result = 0;
        byte[] res = null;
        SBPKCS5.TElPKCS5PBE enc = null;
        int len = 0;
        byte[] key = null;

        if (SBPKCS5.TElPKCS5PBE.IsAlgorithmSupported(FEncryptedKeyInfo.FEncryptionAlgorithm)) {
            try {
                enc = new SBPKCS5.TElPKCS5PBE(FEncryptedKeyInfo.FEncryptionAlgorithm, FEncryptedKeyInfo.FEncryptionAlgorithmParams);
                try {
                    len = 0;
                    // This is a two-pass call. The first call, with an empty output buffer, only
                    // fills len with the size needed. res is then sized and decrypted into, and
                    // trimmed to the final len.
                    enc.DecryptChecked(FEncryptedKeyInfo.FEncryptedData, 0, (FEncryptedKeyInfo.FEncryptedData == null) ? 0 : FEncryptedKeyInfo.FEncryptedData.Length, res, 0, ref len, Password);
                    SBUtils.__Global.SetLength(ref res, len);
                    enc.DecryptChecked(FEncryptedKeyInfo.FEncryptedData, 0, (FEncryptedKeyInfo.FEncryptedData == null) ? 0 : FEncryptedKeyInfo.FEncryptedData.Length, res, 0, ref len, Password);
                    SBUtils.__Global.SetLength(ref res, len);
                    // Records the cipher and whether PKCS#5 version 2 was used, so that a later
                    // save encrypts the same way.
                    FAlgorithm = enc.Algorithm;
                    FUseNewFeatures = enc.Version == SBPKCS5.TSBPKCS5Version.sbP5v2;
                }
                finally {
                    object tempObj = enc;
                    SBUtils.__Global.FreeAndNil(ref tempObj);
                    enc = tempObj as SBPKCS5.TElPKCS5PBE;
                }
            }
            catch (SBPKCS5.EElPKCS5UnsupportedError) {
                Result = ErrorInvalidAlgorithm;
            }
            catch (SBPKCS5.EElPKCS5InvalidParameterError) {
                Result = ErrorInvalidParameters;
            }
            catch (SBPKCS5.EElPKCS5InvalidPasswordError) {
                Result = ErrorInvalidPassword;
            }
            catch (Exception) {
                Result = ErrorDecryptFailed;
            }
        }
        else {
            // Any OID that is neither a supported PBE scheme nor RC4 returns ErrorInvalidAlgorithm
            // here, before FKeyInfo is touched.
            int alg = SBConstants.__Global.GetAlgorithmByOID(FEncryptedKeyInfo.FEncryptionAlgorithm, false);
            if (alg == AlgorithmRC4) {
                byte[] digest = SBUtils.__Global.DigestToBinary128(SBMD.__Global.HashMD5(SBUtils.__Global.BytesOfString(Password)));
                SBUtils.__Global.SetLength(ref key, 16);
                SBUtils.__Global.Move(digest, 0, key, 0, 16);
                SBRC4.TRC4Context ctx = default(SBRC4.TRC4Context);
                SBRC4.__Global.Initialize(ref ctx, key);
                SBUtils.__Global.SetLength(ref res, (FEncryptedKeyInfo.FEncryptedData == null) ? 0 : FEncryptedKeyInfo.FEncryptedData.Length);
                SBRC4.__Global.Decrypt(ref ctx, FEncryptedKeyInfo.FEncryptedData, ref res, (uint)((FEncryptedKeyInfo.FEncryptedData == null) ? 0 : FEncryptedKeyInfo.FEncryptedData.Length));
                FAlgorithm = AlgorithmRC4;
            }
            else {
                Result = ErrorInvalidAlgorithm;
                return Result;
            }
        }
        // A wrong password need not make decryption fail, especially with RC4. It yields bytes
        // that do not parse, so the parser's ErrorInvalidKeyData is reported as
        // ErrorInvalidPassword.
        if (Result == 0) {
            Result = FKeyInfo.LoadFromBufferChecked(res, 0, (res == null) ? 0 : res.Length);
            if (Result == ErrorInvalidKeyData) {
                Result = ErrorInvalidPassword;
            }
        }
        return Result;
    }

    public TElPKCS8PrivateKey() : base() {
        FKeyInfo = new TElPKCS8PrivateKeyInfo();
        FEncryptedKeyInfo = new TElPKCS8EncryptedPrivateKeyInfo();
        FUseNewFeatures = false;
    }

    /// <summary>
    /// Runs the license check and delegates. The empty default passphrase suits unencrypted input.
    /// </summary>
    public int LoadFromBuffer(byte[] Buffer, int StartIndex, int Count, string Passphrase = "") {
        SBUtils.__Global.CheckLicenseKey();
        return LoadFromBufferChecked(Buffer, StartIndex, Count, Passphrase);
    }

    internal int LoadFromBufferChecked(byte[] Buffer, int StartIndex, int Count, string Passphrase) {
        int Result = 0;
        byte[] bufDecoded = null;
        byte[] pemDecoded = null;
        string hdr = null;

        // Reset so that a failed load reports AlgorithmUnknown rather than the value left by an
        // earlier load.
        FAlgorithm = AlgorithmUnknown;

        int initBufLen = Count;
        SBUtils.__Global.SetLength(ref bufDecoded, Count);
        byte[] buf = SBUtils.__Global.CloneBuffer(Buffer, StartIndex, Count);

        initBufLen = 0;
        // Two-pass sizing: the first Decode fills initBufLen with the size needed, and the second
        // decodes into the resized pemDecoded. Its result decides how the input is treated below.
        SBPEM.__Global.Decode(buf, ref pemDecoded, Passphrase, ref initBufLen, ref hdr);
        SBUtils.__Global.SetLength(ref pemDecoded, initBufLen);
        int PEMResult = SBPEM.__Global.Decode(buf, ref pemDecoded, Passphrase, ref initBufLen, ref hdr);
        SBUtils.__Global.Move(pemDecoded, 0, bufDecoded, 0, initBufLen);

        switch (PEMResult) {
            case 0: //No error
                break;
            case PemErrorNoHeader: //The data can be still in binary DER encoding
                // Example: for 1218 bytes of DER input, Decode returns PemErrorNoHeader, so
                // initBufLen becomes 1218 and the original bytes from StartIndex are parsed as
                // they are. Any other PEM error is returned unchanged.
                initBufLen = Count;
                SBUtils.__Global.SetLength(ref bufDecoded, initBufLen);
                SBUtils.__Global.Move(Buffer, StartIndex, bufDecoded, 0, bufDecoded == null ? 0 : bufDecoded.Length);
                break;
            default:
                return PEMResult;
        }

        // Now we should try to load either encrypted or not info.  
        Result = FKeyInfo.LoadFromBufferChecked(bufDecoded, 0, initBufLen);
        // A failed plain parse is not final. The bytes are tried again as an encrypted key info,
        // and only if that also fails is its code returned. Decryption and password errors come
        // from ProcessEncryptedInfo.
        if (Result != 0) {
            Result = FEncryptedKeyInfo.LoadFromBufferChecked(bufDecoded, 0, initBufLen);
            if (Result != 0) {
                return Result;
            }
            Result = ProcessEncryptedInfo(Passphrase);
            if (Result != 0) {
                return Result;
            }
        }
        else {
            FAlgorithm = AlgorithmDefault;
        }
        return Result;
    }

    /// <summary>
    /// Runs the license check and delegates. Count is in and out: it is the room in Buffer from
    /// StartIndex on entry, and the length required on return.
    /// </summary>
    public int SaveToBuffer(byte[] Buffer, int StartIndex, ref int Count, string Passphrase = "", bool UsePEMEnvelope = true) {
        SBUtils.__Global.CheckLicenseKey();
        return SaveToBufferChecked(Buffer, StartIndex, ref Count, Passphrase, UsePEMEnvelope);
    }

    internal int SaveToBufferChecked(byte[] Buffer, int StartIndex, ref int Count, string Passphrase, bool UsePEMEnvelope) {
        int Result = 0;
        byte[] buf = null;
        byte[] CurBuf = null;
        byte[] key = null;
        SBRC4.TRC4Context ctx = default(SBRC4.TRC4Context);
        string PEMHeader = null;
        int privKeyLen = 0;

        // A key with no algorithm identifier cannot be saved.
        if (((FKeyInfo.FPrivateKeyAlgorithm == null) ? 0 : FKeyInfo.FPrivateKeyAlgorithm.Length) == 0) {
            Result = ErrorInvalidAlgorithm;
            return Result;
        }

        // A null or empty passphrase produces an unencrypted "PRIVATE KEY". Any other passphrase
        // produces an encrypted one.
        if (((Passphrase == null) ? 0 : Passphrase.Length) > 0) {
            // RC4 is used only when SymmetricAlgorithm equals AlgorithmRC4, for example after
            // loading RC4-encrypted input. The key is derived the same way as in
            // ProcessEncryptedInfo, so the output loads again with the same passphrase.
            if (FAlgorithm == AlgorithmRC4) {
                int len = 0;
                FKeyInfo.SaveToBufferChecked(buf, 0, ref len);
                SBUtils.__Global.SetLength(ref buf, len);
                FKeyInfo.SaveToBufferChecked(buf, 0, ref len);
                SBUtils.__Global.SetLength(ref buf, len);
                key = SBUtils.__Global.DigestToBinary128(SBMD.__Global.HashMD5(SBUtils.__Global.BytesOfString(Passphrase)));
                SBRC4.__Global.Initialize(ref ctx, key);
                SBUtils.__Global.SetLength(ref FEncryptedKeyInfo.FEncryptedData, len);
                SBUtils.__Global.SetLength(ref CurBuf, len);
                SBRC4.__Global.Encrypt(ref ctx, buf, ref CurBuf, (uint)len);
                SBUtils.__Global.Move(CurBuf, 0, FEncryptedKeyInfo.FEncryptedData, 0, len);
                FEncryptedKeyInfo.FEncryptionAlgorithmParams = SBUtils.__Global.EmptyBuffer;
                FEncryptedKeyInfo.FEncryptionAlgorithm = (byte[])SBConstants.__Global.SB_OID_RC4;
            }
            else {
                int len = 0;
                FKeyInfo.SaveToBufferChecked(buf, 0, ref len);
                SBUtils.__Global.SetLength(ref buf, len);
                FKeyInfo.SaveToBufferChecked(buf, 0, ref len);
                SBUtils.__Global.SetLength(ref buf, len);
                // Every other FAlgorithm value, including AlgorithmDefault after an unencrypted
                // load, goes to a PBE from CreatePBE. A null PBE, or any exception during
                // encryption, is reported as ErrorInvalidAlgorithm.
                SBPKCS5.TElPKCS5PBE pbe = CreatePBE();
                if (pbe == null) {
                    Result = ErrorInvalidAlgorithm;
                    return Result;
                }
                try {
                    try {
                        int outLen = 0;
                        pbe.EncryptChecked(buf, 0, len, CurBuf, 0, ref outLen, Passphrase);
                        SBUtils.__Global.SetLength(ref CurBuf, outLen);
                        pbe.EncryptChecked(buf, 0, len, CurBuf, 0, ref outLen, Passphrase);
                        SBUtils.__Global.SetLength(ref CurBuf, outLen);
                        // The PBE's OID and parameters are stored next to the ciphertext, so that
                        // ProcessEncryptedInfo can rebuild the same PBE on load.
                        FEncryptedKeyInfo.FEncryptionAlgorithm = pbe.EncryptionAlgorithmOID;
                        FEncryptedKeyInfo.FEncryptionAlgorithmParams = pbe.EncryptionAlgorithmParams;
                        FEncryptedKeyInfo.FEncryptedData = CurBuf;
                    }
                    finally {
                        object tempObj = pbe;
                        SBUtils.__Global.FreeAndNil(ref tempObj);
                        pbe = tempObj as SBPKCS5.TElPKCS5PBE;
                    }
                }
                catch {
                    Result = ErrorInvalidAlgorithm;
                    return Result;
                }
            }
            // CurBuf is reused here. It now receives the DER of the whole encrypted key info,
            // sized by the same two-pass call.
            privKeyLen = 0;
            FEncryptedKeyInfo.SaveToBufferChecked(CurBuf, 0, ref privKeyLen);
            SBUtils.__Global.SetLength(ref CurBuf, privKeyLen);
            FEncryptedKeyInfo.SaveToBufferChecked(CurBuf, 0, ref privKeyLen);
            PEMHeader = "ENCRYPTED PRIVATE KEY";
        }
        else {
            privKeyLen = 0;
            FKeyInfo.SaveToBufferChecked(CurBuf, 0, ref privKeyLen);
            SBUtils.__Global.SetLength(ref CurBuf, privKeyLen);
            FKeyInfo.SaveToBufferChecked(CurBuf, 0, ref privKeyLen);
            PEMHeader = "PRIVATE KEY";
        }
        // Count is set to the needed length whether or not it fit, so a caller can enlarge the
        // buffer and retry. For example, Count 0 with a 1700-byte PEM result returns
        // ErrorInsufficientBuffer with Count 1700, and Buffer is left untouched.
        if (UsePEMEnvelope) {
            int len = 0;
            SBPEM.__Global.Encode(CurBuf, ref buf, ref len, PEMHeader, false, "");
            SBUtils.__Global.SetLength(ref buf, len);
            SBPEM.__Global.Encode(CurBuf, ref buf, ref len, PEMHeader, false, "");
            if (len > Count) {
                Result = ErrorInsufficientBuffer;
            }
            else {
                SBUtils.__Global.Move(buf, 0, Buffer, StartIndex, len);
                Result = 0;
            }
            Count = len;
        }
        else {
            // Without the envelope the DER bytes are copied directly, under the same capacity rule
            // and Count update.
            if (privKeyLen > Count) {
                Result = ErrorInsufficientBuffer;
            }
            else {
                SBUtils.__Global.Move(CurBuf, 0, Buffer, StartIndex, privKeyLen);
                Result = 0;
            }
            Count = privKeyLen;
        }
        return Result;
    }

    /// <summary>
    /// A Count of 0 means everything from the current position to the end of the stream. The bytes
    /// read into buf are passed to LoadFromBuffer.
    /// </summary>
    public int LoadFromStream(Stream Stream, string Passphrase = "", int Count = 0) {
        if (Count == 0) {
            Count = (int)(Stream.Length - Stream.Position);
        }
        byte[] buf = null;
        SBUtils.__Global.SetLength(ref buf, Count);
        Stream.Read(buf, 0, (buf == null) ? 0 : buf.Length);
        return LoadFromBuffer(buf, 0, (buf == null) ? 0 : buf.Length, Passphrase);
    }

    /// <summary>
    /// Relies on SaveToBuffer reporting the needed length. The first call, with a null buffer and
    /// zero count, only sets retlen. The second call fills a buffer of that size, and retlen bytes
    /// are written whatever the second call returns.
    /// </summary>
    public int SaveToStream(Stream Stream, string Passphrase = "", bool UsePEMEnvelope = true) {
        byte[] buf = null;
        int retlen = 0;
        SaveToBuffer(buf, 0, ref retlen, Passphrase, UsePEMEnvelope);
        SBUtils.__Global.SetLength(ref buf, retlen);
        int result = SaveToBuffer(buf, 0, ref retlen, Passphrase, UsePEMEnvelope);
        Stream.Write(buf, 0, retlen);
        return result;
    }

    /// <summary>
    /// Returns the cipher found by the last load. Setting it before saving chooses RC4
    /// (AlgorithmRC4) or a PBE scheme with that algorithm.
    /// </summary>
    public int SymmetricAlgorithm {
        get {
            return FAlgorithm;
        }
        set {
            FAlgorithm = value;
        }
    }

    /// <summary>
    /// Set by a load when the PBE reported PKCS#5 version 2. It is passed to CreatePBE when saving.
    /// </summary>
    public bool UseNewFeatures {
        get {
            return FUseNewFeatures;
        }
        set {
            FUseNewFeatures = value;
        }
    }

    public byte[] KeyMaterial {
        get {
            return GetKeyMaterial();
        }
        set {
            SetKeyMaterial(value);
        }
    }

    public byte[] KeyAlgorithm {
        get {
            return GetKeyAlgorithm();
        }
        set {
            SetKeyAlgorithm(value);
        }
    }

    public byte[] KeyAlgorithmParams {
        get {
            return GetKeyAlgorithmParams();
        }
        set {
            SetKeyAlgorithmParams(value);
        }
    }

    /// <summary>
    /// Builds the PBE used for saving from FAlgorithm and FUseNewFeatures, with a fixed second
    /// argument. If the constructor throws, null is returned and the caller reports
    /// ErrorInvalidAlgorithm.
    /// </summary>
    private SBPKCS5.TElPKCS5PBE CreatePBE() {
        try {
            return new SBPKCS5.TElPKCS5PBE(FAlgorithm, 28929, FUseNewFeatures);
        }
        catch {
            return null;
        }
    }

}
}
