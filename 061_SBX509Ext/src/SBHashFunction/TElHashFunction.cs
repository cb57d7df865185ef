namespace SBHashFunction {
using SBUtils;
using SBRDN;
using SBCryptoProv;
using System;
using System.IO;

/// <summary>
/// Hash or HMAC over a crypto provider. With a key, each context is built as an HMAC from
/// FKey.FKey; without one, a plain hash is used.
/// </summary>
public partial class TElHashFunction : TSBDisposableBase {
    private TElCustomCryptoProvider FCryptoProvider;
    private TElCustomCryptoContext FContext;
    private TElHMACKeyMaterial FKey;
    /// <summary>
    /// This hides the base field, so this class tracks its own disposal state separately.
    /// </summary>
    private new bool FDisposed = false;

    private int GetAlgorithm() {
        return FContext.Algorithm;
    }

    private void UpdateDigest(byte[] Buffer, int StartIndex, int Count) {
        FCryptoProvider.HashUpdate(FContext, Buffer, StartIndex, Count, null, null, null);
    }

    /// <summary>
    /// A new key resets the context so the next digest uses it. A parameterless instance with no
    /// context stays without one.
    /// </summary>
    private void SetKey(TElHMACKeyMaterial Value) {
        FKey = Value;
        Reset();
    }

    protected override void Dispose(bool Disposing) {
        if (!FDisposed) {
            try {
                if (Disposing) {
                    if (FContext != null && FContext.CryptoProvider != null)
                        FContext.CryptoProvider.ReleaseCryptoContext(ref FContext);
                    GC.SuppressFinalize(this);
                }
                FDisposed = true;
            }
            finally {
                base.Dispose(Disposing);
            }
        }
    }

    public TElHashFunction(int Algorithm, TElCustomCryptoProvider CryptoProvider = null) {
        if (CryptoProvider == null)
            FCryptoProvider = SBCryptoProvDefault.__Global.DefaultCryptoProvider();
        else
            FCryptoProvider = CryptoProvider;
        FKey = null;
        FContext = FCryptoProvider.HashInit(Algorithm, 
            (TElCustomCryptoKey)null, null, null, null);
        FDisposed = false;
    }

    public TElHashFunction(byte[] OID, TElCustomCryptoProvider CryptoProvider = null) {
        if (CryptoProvider == null)
            FCryptoProvider = SBCryptoProvDefault.__Global.DefaultCryptoProvider();
        else
            FCryptoProvider = CryptoProvider;
        FKey = null;
        FContext = FCryptoProvider.HashInit(OID, SBUtils.__Global.EmptyBuffer, 
            (TElCustomCryptoKey)null, null, null, null);
        FDisposed = false;
    }

    /// <summary>
    /// This leaves FContext null, and Update or Finish need a context set first, as Clone does.
    /// </summary>
    public TElHashFunction(TElCustomCryptoProvider CryptoProvider = null) {
        if (CryptoProvider == null)
            FCryptoProvider = SBCryptoProvDefault.__Global.DefaultCryptoProvider();
        else
            FCryptoProvider = CryptoProvider;
        FContext = null;
        FDisposed = false;
    }

    public TElHashFunction(int Algorithm, TElHMACKeyMaterial Key) {
        FCryptoProvider = Key.CryptoProvider;
        FKey = Key;
        FContext = FCryptoProvider.HashInit(Algorithm, FKey.FKey, 
            null, null, null);
        FDisposed = false;
    }

    public TElHashFunction(byte[] OID, TElHMACKeyMaterial Key) {
        FCryptoProvider = Key.CryptoProvider;
        FKey = Key;
        FContext = FCryptoProvider.HashInit(OID, SBUtils.__Global.EmptyBuffer, 
            FKey.FKey, null, null, null);
        FDisposed = false;
    }

    /// <summary>
    /// The context is rebuilt by algorithm ID only, so any state the OID constructor added beyond
    /// the ID is not carried over.
    /// </summary>
    public void Reset() {
        if (FContext != null) {
            int tempAlgID = FContext.Algorithm;
            FContext.CryptoProvider.ReleaseCryptoContext(ref FContext);
            if (FKey != null)
                FContext = FCryptoProvider.HashInit(tempAlgID, FKey.FKey, 
                    null, null, null);
            else
                FContext = FCryptoProvider.HashInit(tempAlgID, 
                    (TElCustomCryptoKey)null, null, null, null);
        }
    }

    public void Update(byte[] Buffer, int StartIndex, int Count) {
        UpdateDigest(Buffer, StartIndex, Count);
    }

    /// <summary>
    /// Count 0 means the rest of the stream. Otherwise Count is limited to what remains. Reading
    /// uses 32 KB chunks, e.g. 70000 bytes take 32768 + 32768 + 4464.
    /// </summary>
    public void Update(Stream Stream, long Count = 0) {
        byte[] Buffer = new byte[32768];
        if (Count == 0)
            Count = Stream.Length - Stream.Position;
        else
            Count = SBUtils.__Global.Min(Count, Stream.Length - Stream.Position);

        while (Count > 0) {

            // A read of 0 bytes before Count reaches zero would repeat this loop forever, and a
            // non-seekable stream cannot report Length.
            int BytesRead = Stream.Read(Buffer, 0, (int)SBUtils.__Global.Min(Count, (Buffer != null)?((System.Array)Buffer).Length:0));
            UpdateDigest(Buffer, 0, BytesRead);
            Count -= BytesRead;
        }
    }

    public byte[] Finish() {
        return FCryptoProvider.HashFinal(FContext, null, null, null);
    }

    /// <summary>
    /// The clone shares the key object but gets its own context, so the two digests go on
    /// independently.
    /// </summary>
    public TElHashFunction Clone() {
        TElHashFunction Result = new TElHashFunction(FCryptoProvider);
        Result.FKey = FKey;
        Result.FContext = FContext.Clone(null);
        return Result;
    }

    public static bool IsAlgorithmSupported(int Algorithm, TElCustomCryptoProvider CryptoProvider = null) {
        if (CryptoProvider == null)
            CryptoProvider = SBCryptoProvDefault.__Global.DefaultCryptoProvider();
        return CryptoProvider.IsAlgorithmSupported(Algorithm, 0);
    }

    public static bool IsAlgorithmSupported(byte[] OID, TElCustomCryptoProvider CryptoProvider = null) {
        if (CryptoProvider == null)
            CryptoProvider = SBCryptoProvDefault.__Global.DefaultCryptoProvider();
        return CryptoProvider.IsAlgorithmSupported(OID, SBUtils.__Global.EmptyBuffer, 0);
    }

    /// <summary>
    /// This returns the digest size in bits as reported by the provider property.
    /// </summary>
    public static int GetDigestSizeBits(int Algorithm, TElCustomCryptoProvider CryptoProvider = null) {
        if (CryptoProvider == null)
            CryptoProvider = SBCryptoProvDefault.__Global.DefaultCryptoProvider();
        return SBCryptoProvUtils.__Global.GetIntegerPropFromBuffer(CryptoProvider.GetAlgorithmProperty(
            Algorithm, 0, SBCryptoProv.__Global.SB_ALGPROP_DIGEST_SIZE), 0);
    }

    public static int GetDigestSizeBits(byte[] OID, TElCustomCryptoProvider CryptoProvider = null) {
        if (CryptoProvider == null)
            CryptoProvider = SBCryptoProvDefault.__Global.DefaultCryptoProvider();
        return SBCryptoProvUtils.__Global.GetIntegerPropFromBuffer(CryptoProvider.GetAlgorithmProperty(
            OID, SBUtils.__Global.EmptyBuffer, 0, SBCryptoProv.__Global.SB_ALGPROP_DIGEST_SIZE), 0);
    }

    public int Algorithm {
        get { return GetAlgorithm() ; }
    }

    public TElCustomCryptoProvider CryptoProvider {
        get { return FCryptoProvider ; }
        // Setting the provider does not rebuild the current context, which stays with the provider
        // that created it.
        set { FCryptoProvider = value; }
    }

    public TElHMACKeyMaterial Key {
        get { return FKey ; }
        set { SetKey(value); }
    }
}
}
