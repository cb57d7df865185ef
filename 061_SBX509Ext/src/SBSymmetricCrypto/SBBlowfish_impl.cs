/*
 * Ties the Blowfish algorithm ID to the generic TElSymmetricCrypto engine, which does all the
 * cipher work. The constructors either fix that ID or pass the caller's ID or OID, mode and
 * provider straight to the base class. This class does no checking of its own. The nested
 * MetaClass singleton reports this type and builds instances through @new overloads that match the
 * constructors one to one.
 */
using System;
using System.Runtime.InteropServices;
using SBSymmetricCrypto;

namespace SBSymmetricCrypto
{
/* TElBlowfishSymmetricCrypto */
[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
public class TElBlowfishSymmetricCrypto : TElSymmetricCrypto
{
/// <summary>
/// Fixed Blowfish ID, default mode, and a null provider, which leaves provider choice to the base
/// class.
/// </summary>
public TElBlowfishSymmetricCrypto() : base(28688, TSBSymmetricCryptoMode.cmDefault, null)
{
}

/// <summary>
/// The ID and the OID overloads pass through unchanged, so nothing here confirms that they name
/// Blowfish.
/// </summary>
public TElBlowfishSymmetricCrypto(int AlgID, [System.Runtime.InteropServices.DefaultParameterValue(TSBSymmetricCryptoMode.cmDefault)] TSBSymmetricCryptoMode Mode, [System.Runtime.InteropServices.DefaultParameterValue(null)] SBCryptoProv.TElCustomCryptoProvider CryptoProvider) : base(AlgID, Mode, CryptoProvider)
{
}

public TElBlowfishSymmetricCrypto(byte[] AlgOID, [System.Runtime.InteropServices.DefaultParameterValue(TSBSymmetricCryptoMode.cmDefault)] TSBSymmetricCryptoMode Mode, [System.Runtime.InteropServices.DefaultParameterValue(null)] SBCryptoProv.TElCustomCryptoProvider CryptoProvider) : base(AlgOID, Mode, CryptoProvider)
{
}

public TElBlowfishSymmetricCrypto([System.Runtime.InteropServices.DefaultParameterValue(TSBSymmetricCryptoMode.cmDefault)] TSBSymmetricCryptoMode Mode, [System.Runtime.InteropServices.DefaultParameterValue(null)] SBCryptoProv.TElCustomCryptoProvider CryptoProvider) : base(Mode, CryptoProvider)
{
	// Assigned after the base constructor returns, so any work the base constructor does runs
	// before FAlgID holds this value.
	FAlgID = 28688;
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
    /// Builds the singleton once, when the type is initialized; Instance hides the base property so
    /// callers get this subclass.
    /// </summary>
    static MetaClass()
    {
        instance = new MetaClass();
    }
    
public override Type ActualType
{
    get { return typeof(TElBlowfishSymmetricCrypto); }
}

public override Object @new([System.Runtime.InteropServices.DefaultParameterValue(TSBSymmetricCryptoMode.cmDefault)] TSBSymmetricCryptoMode Mode, [System.Runtime.InteropServices.DefaultParameterValue(null)] SBCryptoProv.TElCustomCryptoProvider CryptoProvider)
{ 
    return new TElBlowfishSymmetricCrypto(Mode, CryptoProvider);
}

public override Object @new(byte[] AlgOID, [System.Runtime.InteropServices.DefaultParameterValue(TSBSymmetricCryptoMode.cmDefault)] TSBSymmetricCryptoMode Mode, [System.Runtime.InteropServices.DefaultParameterValue(null)] SBCryptoProv.TElCustomCryptoProvider CryptoProvider)
{ 
    return new TElBlowfishSymmetricCrypto(AlgOID, Mode, CryptoProvider);
}

public override Object @new(int AlgID, [System.Runtime.InteropServices.DefaultParameterValue(TSBSymmetricCryptoMode.cmDefault)] TSBSymmetricCryptoMode Mode, [System.Runtime.InteropServices.DefaultParameterValue(null)] SBCryptoProv.TElCustomCryptoProvider CryptoProvider)
{
    return new TElBlowfishSymmetricCrypto(AlgID, Mode, CryptoProvider);
}

/// <summary>
/// The parameterless overload goes through the constructor that pins the algorithm ID.
/// </summary>
public override Object @new()
{
    return new TElBlowfishSymmetricCrypto();
}
} /* MetaClass */


} /* TElBlowfishSymmetricCrypto */

} /* namespace SBSymmetricCrypto */
