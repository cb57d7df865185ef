/*
 * Binds the Camellia algorithm ID to the shared TElSymmetricCrypto implementation, which holds all
 * the cipher logic. The constructors either fix the ID themselves or forward the caller's ID or
 * OID, mode and provider to the base class unchanged. No extra validation happens here. The nested
 * MetaClass singleton stands in for the type and creates instances through @new overloads that
 * match each constructor.
 */
using System;
using System.Runtime.InteropServices;
using SBSymmetricCrypto;

namespace SBSymmetricCrypto
{
/* TElCamelliaSymmetricCrypto */
[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
public class TElCamelliaSymmetricCrypto : TElSymmetricCrypto
{
/// <summary>
/// Uses the fixed Camellia ID with the default mode and a null provider, leaving provider selection
/// to the base class.
/// </summary>
public TElCamelliaSymmetricCrypto() : base(28690, TSBSymmetricCryptoMode.cmDefault, null)
{
}

/// <summary>
/// These overloads forward the given ID or OID as is, so a caller can pass a value that is not
/// Camellia.
/// </summary>
public TElCamelliaSymmetricCrypto(int AlgID, [System.Runtime.InteropServices.DefaultParameterValue(TSBSymmetricCryptoMode.cmDefault)] TSBSymmetricCryptoMode Mode, [System.Runtime.InteropServices.DefaultParameterValue(null)] SBCryptoProv.TElCustomCryptoProvider CryptoProvider) : base(AlgID, Mode, CryptoProvider)
{
}

public TElCamelliaSymmetricCrypto(byte[] AlgOID, [System.Runtime.InteropServices.DefaultParameterValue(TSBSymmetricCryptoMode.cmDefault)] TSBSymmetricCryptoMode Mode, [System.Runtime.InteropServices.DefaultParameterValue(null)] SBCryptoProv.TElCustomCryptoProvider CryptoProvider) : base(AlgOID, Mode, CryptoProvider)
{
}

public TElCamelliaSymmetricCrypto([System.Runtime.InteropServices.DefaultParameterValue(TSBSymmetricCryptoMode.cmDefault)] TSBSymmetricCryptoMode Mode, [System.Runtime.InteropServices.DefaultParameterValue(null)] SBCryptoProv.TElCustomCryptoProvider CryptoProvider) : base(Mode, CryptoProvider)
{
	// Set only after base(Mode, CryptoProvider) has finished, so the base constructor never sees
	// this ID.
	FAlgID = 28690;
}

public override TElSymmetricCrypto.MetaClass GetMetaClass()
{ 
	return MetaClass.instance;
}

[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
public new class MetaClass : TElSymmetricCrypto.MetaClass
{
    internal static readonly MetaClass instance;
    protected internal MetaClass()
    {
    }
    public new static MetaClass Instance
    {
        get { return instance; }
    }
    
    /// <summary>
    /// Creates the single MetaClass instance during type initialization; the new Instance property
    /// returns it as this subclass type.
    /// </summary>
    static MetaClass()
    {
        instance = new MetaClass();
    }
    
public override Type ActualType
{
    get { return typeof(TElCamelliaSymmetricCrypto); }
}

public override Object @new([System.Runtime.InteropServices.DefaultParameterValue(TSBSymmetricCryptoMode.cmDefault)] TSBSymmetricCryptoMode Mode, [System.Runtime.InteropServices.DefaultParameterValue(null)] SBCryptoProv.TElCustomCryptoProvider CryptoProvider)
{ 
    return new TElCamelliaSymmetricCrypto(Mode, CryptoProvider);
}

public override Object @new(byte[] AlgOID, [System.Runtime.InteropServices.DefaultParameterValue(TSBSymmetricCryptoMode.cmDefault)] TSBSymmetricCryptoMode Mode, [System.Runtime.InteropServices.DefaultParameterValue(null)] SBCryptoProv.TElCustomCryptoProvider CryptoProvider)
{ 
    return new TElCamelliaSymmetricCrypto(AlgOID, Mode, CryptoProvider);
}

public override Object @new(int AlgID, [System.Runtime.InteropServices.DefaultParameterValue(TSBSymmetricCryptoMode.cmDefault)] TSBSymmetricCryptoMode Mode, [System.Runtime.InteropServices.DefaultParameterValue(null)] SBCryptoProv.TElCustomCryptoProvider CryptoProvider)
{
    return new TElCamelliaSymmetricCrypto(AlgID, Mode, CryptoProvider);
}

/// <summary>
/// The parameterless factory relies on the constructor that hard-codes the algorithm ID.
/// </summary>
public override Object @new()
{
    return new TElCamelliaSymmetricCrypto();
}
} /* MetaClass */


} /* TElCamelliaSymmetricCrypto */

} /* namespace SBSymmetricCrypto */
