/*
 * Wraps an ElGamal key held by a crypto provider. The constructor has FProvider create FKey, and
 * every getter and loader reads or writes its P, G, Y and X through the SB_KEYPROP_ELGAMAL
 * constants. LoadPublic and LoadSecret store the given slices into those properties, Assign
 * replaces FKey with a provider clone of another ElGamal key, and Clone builds a new object on the
 * same provider and then assigns. Validity, size, generation and clearing are delegated to FKey.
 */
namespace SBPublicKeyCrypto {
using SBUtils;
using SBCryptoProv;
using SBCustomCrypto;
using System;

public partial class TElElGamalKeyMaterial : TElPublicKeyMaterial {
    /// <summary>
    /// Puts the store format back to raw; the constructor calls it before the key is created.
    /// </summary>
    protected internal void Reset() {
        FStoreFormat = TSBKeyStoreFormat.ksfRaw;
    }

    protected internal override bool GetValid() {
        return FKey.IsValid;
    }

    protected internal override int GetBits() {
        return FKey.Bits;
    }

    protected internal byte[] GetP() {
        // Every call asks the provider key again; nothing is cached here.
        return FKey.GetKeyProp(SBCryptoProv.Unit.SB_KEYPROP_ELGAMAL_P, null);
    }

    protected internal byte[] GetG() {
        return FKey.GetKeyProp(SBCryptoProv.Unit.SB_KEYPROP_ELGAMAL_G, null);
    }

    protected internal byte[] GetY() {
        return FKey.GetKeyProp(SBCryptoProv.Unit.SB_KEYPROP_ELGAMAL_Y, null);
    }

    protected internal byte[] GetX() {
        return FKey.GetKeyProp(SBCryptoProv.Unit.SB_KEYPROP_ELGAMAL_X, null);
    }

    /// <summary>
    /// The requested size is passed straight to FKey.Generate.
    /// </summary>
    protected internal override void InternalGenerate(int Bits) {
        TSBProgressFunc OnProgress;
        if (FWorkingThread != null)
            OnProgress = ((TElPublicKeyMaterialWorkingThread)FWorkingThread).ProgressHandler;
        else
            OnProgress = null;
        FKey.Generate(Bits, null, null, null);
    }

    protected override void Dispose(bool Disposing) {
        base.Dispose(Disposing);
    }

    /// <summary>
    /// Passes a null provider to the base constructor, which chooses the provider to use.
    /// </summary>
    public TElElGamalKeyMaterial() : this((SBCryptoProv.TElCustomCryptoProvider)null)
    {
    }

    public TElElGamalKeyMaterial(TElCustomCryptoProvider Prov):base(Prov) {
        Reset();
        // Runs after the base constructor, so FProvider is already set from Prov when the key is
        // created.
        FKey = FProvider.CreateKey(29699, 0, null);
    }

    /// <summary>
    /// Synchronously copies a key material from the specified source object.
    /// </summary>
/// <param name="Source">An instance of <see cref="TElKeyMaterial">TElKeyMaterial</see> to copy from.</param>
/// <remarks>This method makes the target instance a clone of the specified source key material.</remarks>
    public override void Assign(TElKeyMaterial Source) {
        // Only another ElGamal key material is accepted; any other type raises
        // EElPublicKeyCryptoError before the current key is released. The copy is made by the
        // source key's own provider, so the new FKey may belong to a different provider than
        // FProvider.
        if (!((object)Source is TElElGamalKeyMaterial))
            throw new EElPublicKeyCryptoError("Invalid key material type");

        FProvider.ReleaseKey(ref FKey);
        FKey = (((TElElGamalKeyMaterial)Source).FKey).CryptoProvider.CloneKey(((TElElGamalKeyMaterial)Source).FKey);
    }

    public override TElKeyMaterial Clone() {
        // Creates the new object on this object's provider and fills it through Assign.
        TElKeyMaterial Result = new TElElGamalKeyMaterial(FProvider);
        Result.Assign(this);
        return Result;
    }

    /// <summary>
    /// Each part is taken as Size bytes starting at Index, for example P[PIndex .. PIndex+PSize-1].
    /// X is set to EmptyBuffer, which replaces any secret loaded before.
    /// </summary>
    public void LoadPublic(byte[] P, int PIndex, int PSize, byte[] G, int GIndex, int GSize, byte[] Y, int YIndex, int YSize) {
        FKey.SetKeyProp(SBCryptoProv.Unit.SB_KEYPROP_ELGAMAL_P, SBUtils.__Global.CloneBuffer(P, PIndex, PSize));
        FKey.SetKeyProp(SBCryptoProv.Unit.SB_KEYPROP_ELGAMAL_G, SBUtils.__Global.CloneBuffer(G, GIndex, GSize));
        FKey.SetKeyProp(SBCryptoProv.Unit.SB_KEYPROP_ELGAMAL_Y, SBUtils.__Global.CloneBuffer(Y, YIndex, YSize));
        FKey.SetKeyProp(SBCryptoProv.Unit.SB_KEYPROP_ELGAMAL_X, SBUtils.__Global.EmptyBuffer);
    }

    /// <summary>
    /// Sets all four parts in the same order as LoadPublic, with X taken from the given slice.
    /// </summary>
    public void LoadSecret(byte[] P, int PIndex, int PSize, byte[] G, int GIndex, int GSize, byte[] Y, int YIndex, int YSize, byte[] X, int XIndex, int XSize) {
        FKey.SetKeyProp(SBCryptoProv.Unit.SB_KEYPROP_ELGAMAL_P, SBUtils.__Global.CloneBuffer(P, PIndex, PSize));
        FKey.SetKeyProp(SBCryptoProv.Unit.SB_KEYPROP_ELGAMAL_G, SBUtils.__Global.CloneBuffer(G, GIndex, GSize));
        FKey.SetKeyProp(SBCryptoProv.Unit.SB_KEYPROP_ELGAMAL_Y, SBUtils.__Global.CloneBuffer(Y, YIndex, YSize));
        FKey.SetKeyProp(SBCryptoProv.Unit.SB_KEYPROP_ELGAMAL_X, SBUtils.__Global.CloneBuffer(X, XIndex, XSize));
    }

    public override void ClearSecret() {
        FKey.ClearSecret();
    }

    public override void ClearPublic() {
        FKey.ClearPublic();
    }

    public override TElPublicKeyMaterial.MetaClass GetMetaClass() {
        return MetaClass.instance;
    }

    /// <summary>
    /// The public P part.
    /// </summary>
    public byte[] P {
        get { return GetP(); }
    }

    /// <summary>
    /// The public G part.
    /// </summary>
    public byte[] G {
        get { return GetG(); }
    }

    /// <summary>
    /// The public Y part.
    /// </summary>
    public byte[] Y {
        get { return GetY(); }
    }

    /// <summary>
    /// The secret X part.
    /// </summary>
    public byte[] X {
        get { return GetX(); }
    }
    public class MetaClass : TElPublicKeyMaterial.MetaClass {
        internal static readonly MetaClass instance = new MetaClass();
        protected internal MetaClass() {
        }
        public new static MetaClass Instance {
            get { return instance ; }
        }
        public override Type ActualType {
            get { return typeof(TElElGamalKeyMaterial) ; }
        }
        public override object @new() {
            return new TElElGamalKeyMaterial() ;
        }
        public override object @new(TElCustomCryptoProvider Prov) {
            return new TElElGamalKeyMaterial(Prov) ;
        }
    }
}
}
