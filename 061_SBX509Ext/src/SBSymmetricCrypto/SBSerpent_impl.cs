/*
 * Attaches the Serpent algorithm ID to the general TElSymmetricCrypto class, which performs all
 * encryption and decryption. The constructors either hard-code the ID or hand the caller's ID or
 * OID, mode and provider directly to the base class without checks. The nested MetaClass singleton
 * identifies the concrete type and offers @new factory overloads, each mapped to the matching
 * constructor, so instances can be created without naming the class.
 */
using System;
using System.Runtime.InteropServices;
using SBSymmetricCrypto;

namespace SBSymmetricCrypto
{
/* TElSerpentSymmetricCrypto */
[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
public class TElSerpentSymmetricCrypto : TElSymmetricCrypto
{
/// <summary>
/// Pins the Serpent ID with the default mode and a null provider, so the base class decides which
/// provider to use.
/// </summary>
public TElSerpentSymmetricCrypto() : base(28693, TSBSymmetricCryptoMode.cmDefault, null)
{
}

/// <summary>
/// The caller's ID or OID reaches the base class unfiltered; this class does not confirm that it
/// identifies Serpent.
/// </summary>
public TElSerpentSymmetricCrypto(int AlgID, [System.Runtime.InteropServices.DefaultParameterValue(TSBSymmetricCryptoMode.cmDefault)] TSBSymmetricCryptoMode Mode, [System.Runtime.InteropServices.DefaultParameterValue(null)] SBCryptoProv.TElCustomCryptoProvider CryptoProvider) : base(AlgID, Mode, CryptoProvider)
{
}

public TElSerpentSymmetricCrypto(byte[] AlgOID, [System.Runtime.InteropServices.DefaultParameterValue(TSBSymmetricCryptoMode.cmDefault)] TSBSymmetricCryptoMode Mode, [System.Runtime.InteropServices.DefaultParameterValue(null)] SBCryptoProv.TElCustomCryptoProvider CryptoProvider) : base(AlgOID, Mode, CryptoProvider)
{
}

public TElSerpentSymmetricCrypto([System.Runtime.InteropServices.DefaultParameterValue(TSBSymmetricCryptoMode.cmDefault)] TSBSymmetricCryptoMode Mode, [System.Runtime.InteropServices.DefaultParameterValue(null)] SBCryptoProv.TElCustomCryptoProvider CryptoProvider) : base(Mode, CryptoProvider)
{
	// This assignment runs after the base constructor, so base-class setup happens before FAlgID
	// carries this ID.
	FAlgID = 28693;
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
    /// The type initializer creates the singleton exactly once; the hiding Instance property
    /// exposes it typed as this MetaClass.
    /// </summary>
    static MetaClass()
    {
        instance = new MetaClass();
    }
    
    public override Type ActualType
    {
        get { return typeof(TElSerpentSymmetricCrypto); }
    }

    public override Object @new([System.Runtime.InteropServices.DefaultParameterValue(TSBSymmetricCryptoMode.cmDefault)] TSBSymmetricCryptoMode Mode, [System.Runtime.InteropServices.DefaultParameterValue(null)] SBCryptoProv.TElCustomCryptoProvider CryptoProvider)
    { 
        return new TElSerpentSymmetricCrypto(Mode, CryptoProvider);
    }

    public override Object @new(byte[] AlgOID, [System.Runtime.InteropServices.DefaultParameterValue(TSBSymmetricCryptoMode.cmDefault)] TSBSymmetricCryptoMode Mode, [System.Runtime.InteropServices.DefaultParameterValue(null)] SBCryptoProv.TElCustomCryptoProvider CryptoProvider)
    { 
        return new TElSerpentSymmetricCrypto(AlgOID, Mode, CryptoProvider);
    }

    public override Object @new(int AlgID, [System.Runtime.InteropServices.DefaultParameterValue(TSBSymmetricCryptoMode.cmDefault)] TSBSymmetricCryptoMode Mode, [System.Runtime.InteropServices.DefaultParameterValue(null)] SBCryptoProv.TElCustomCryptoProvider CryptoProvider)
    {
        return new TElSerpentSymmetricCrypto(AlgID, Mode, CryptoProvider);
    }

    /// <summary>
    /// The parameterless factory uses the constructor that fixes the algorithm ID.
    /// </summary>
    public override Object @new()
    {
        return new TElSerpentSymmetricCrypto();
    }
} /* MetaClass */
} /* TElSerpentSymmetricCrypto */

} /* namespace SBSymmetricCrypto */
