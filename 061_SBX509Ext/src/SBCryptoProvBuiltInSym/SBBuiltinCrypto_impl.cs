/*
 * Wraps single DES as a block cipher for the built-in provider. Each constructor accepts only one
 * integer algorithm ID or the DES-CBC OID, and sets 8-byte block and key sizes. SetKeyMaterial
 * checks key and IV lengths before passing the material to the base class. InitializeEncryption or
 * InitializeDecryption must run before any block call, because they expand the stored key into the
 * FKey schedule that EncryptBlock and DecryptBlock pass to SBDES. The nested MetaClass singleton
 * creates instances and answers static questions about supported algorithms and default lengths.
 */
using System;
using System.Runtime.InteropServices;
using SBSymmetricCrypto;
using SBConstants;
using SBHMAC;

namespace SBCryptoProvBuiltInSym
{
/* TElBuiltInDESSymmetricCrypto */
[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
public class TElBuiltInDESSymmetricCrypto : TElBuiltInSymmetricCrypto
{
	/// <summary>
	/// Key schedule filled by SBDES during InitializeEncryption or InitializeDecryption; it holds
	/// nothing usable until one of them has run.
	/// </summary>
	protected byte[,] FKey;
        /// <summary>
        /// The IV may be empty or exactly 8 bytes, and the key value must be exactly 8 bytes. For
        /// example, a 16-byte key or a 4-byte IV is rejected before the base class stores anything.
        /// </summary>
        protected override void SetKeyMaterial(SBCryptoProv.TElCustomCryptoKey Material)
        {
		if ((Material != null && SBUtils.__Global.Length(Material.IV) != 0) && SBUtils.__Global.Length(Material.IV) != 8)
			throw new EElSymmetricCryptoError("Invalid key material");
		if (SBUtils.__Global.Length(Material.Value) != 8)
			throw new EElSymmetricCryptoError("Invalid key material");
		base.SetKeyMaterial(Material);
    }

        protected override void EncryptBlock(byte[] Buffer, int Index, ref byte[] OutBuffer, int OutIndex)
        {
		// The input block is copied out whole before any output is written, so Buffer and
		// OutBuffer may be the same array at the same offset.
		byte[] InBuf = new byte[8];
		byte[] OutBuf = new byte[8];
		SBUtils.__Global.Move(Buffer, Index, InBuf, 0, 8);
		SBDES.__Global.Encrypt(InBuf, FKey, ref OutBuf);
		SBUtils.__Global.Move(OutBuf, 0, OutBuffer, OutIndex, 8);
    }

        /// <summary>
        /// Works the same way as EncryptBlock, with the temporary copies, but calls SBDES.Decrypt
        /// on the schedule built by InitializeDecryption.
        /// </summary>
        protected override void DecryptBlock(byte[] Buffer, int Index, ref byte[] OutBuffer, int OutIndex)
        {
		byte[] InBuf = new byte[8];
		byte[] OutBuf = new byte[8];
		SBUtils.__Global.Move(Buffer, Index, InBuf, 0, 8);
		SBDES.__Global.Decrypt(InBuf, FKey, ref OutBuf);
		SBUtils.__Global.Move(OutBuf, 0, OutBuffer, OutIndex, 8);
    }

public TElBuiltInDESSymmetricCrypto(int AlgID, [System.Runtime.InteropServices.DefaultParameterValue(TSBBuiltInSymmetricCryptoMode.cmDefault)] TSBBuiltInSymmetricCryptoMode Mode) : base(Mode)
{
	// This is the only integer ID accepted; any other value throws after the base constructor has
	// already run.
	if (AlgID == 28674)
    {
    	FBlockSize = 8;
    	FKeySize = 8;
    }
    else
    {
    	throw new EElSymmetricCryptoError(String.Format("Unsupported algorithm ({0})", AlgID));
    }
}

public TElBuiltInDESSymmetricCrypto(byte[] AlgOID, [System.Runtime.InteropServices.DefaultParameterValue(TSBBuiltInSymmetricCryptoMode.cmDefault)] TSBBuiltInSymmetricCryptoMode Mode) : base(AlgOID, Mode)
{
	if (SBUtils.__Global.CompareContent(AlgOID, SBConstants.__Global.SB_OID_DES_CBC))
    {
    	// With the DES-CBC OID only the default mode or CBC is allowed; FOID is stored only after
    	// that check passes.
    	if (!(Mode == TSBBuiltInSymmetricCryptoMode.cmDefault || Mode == TSBBuiltInSymmetricCryptoMode.cmCBC))
    		throw new EElSymmetricCryptoError("Invalid cipher mode of operation");
		FOID = AlgOID;
   		FBlockSize = 8;
   		FKeySize = 8;
    }
    else
    {
    	throw new EElSymmetricCryptoError(String.Format("Unsupported algorithm ({0})", SBStrUtils.__Global.OIDToStr(AlgOID)));
    }
}

/// <summary>
/// Delegates to the integer-ID constructor with the one ID it accepts.
/// </summary>
public TElBuiltInDESSymmetricCrypto([System.Runtime.InteropServices.DefaultParameterValue(TSBBuiltInSymmetricCryptoMode.cmDefault)] TSBBuiltInSymmetricCryptoMode Mode) : this(28674, Mode)
{
}

public override void InitializeEncryption()
{
	base.InitializeEncryption();
	// The base initialization runs first, and the key is then expanded from FKeyMaterial.Value, so
	// key material must already be set.
	SBDES.__Global.ExpandKeyForEncryption(FKeyMaterial.Value, ref FKey);
}

public override void InitializeDecryption()
{
	base.InitializeDecryption();
	// CTR and CFB8 decrypt by running the cipher forward over a counter or the previous
	// ciphertext, so they need the encryption schedule and not the decryption one.
	if (FMode == TSBBuiltInSymmetricCryptoMode.cmCTR || FMode == TSBBuiltInSymmetricCryptoMode.cmCFB8)
		SBDES.__Global.ExpandKeyForEncryption(FKeyMaterial.Value, ref FKey);
	else
		SBDES.__Global.ExpandKeyForDecryption(FKeyMaterial.Value, ref FKey);
}

public override TElBuiltInSymmetricCrypto.MetaClass GetMetaClass()
{
   return MetaClass.instance;
}


/// <summary>
/// These static helpers only forward to the MetaClass singleton, so overriding the MetaClass
/// methods changes their results.
/// </summary>
protected static void GetDefaultKeyAndBlockLengths(byte[] OID, ref int KeyLen, ref int BlockLen)
{
	MetaClass.instance.GetDefaultKeyAndBlockLengths(OID, ref KeyLen, ref BlockLen);
}

protected static void GetDefaultKeyAndBlockLengths(int AlgID, ref int KeyLen, ref int BlockLen)
{
	MetaClass.instance.GetDefaultKeyAndBlockLengths(AlgID, ref KeyLen, ref BlockLen);
}

protected static bool IsAlgorithmSupported(byte[] AlgOID)
{
	return MetaClass.instance.IsAlgorithmSupported(AlgOID);
}

protected static bool IsAlgorithmSupported(int AlgID)
{
	return MetaClass.instance.IsAlgorithmSupported(AlgID);
}


[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
public class MetaClass : TElBuiltInSymmetricCrypto.MetaClass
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
    /// The static constructor creates the singleton before Instance, GetMetaClass or the static
    /// helpers can read it.
    /// </summary>
    static MetaClass()
    {
        instance = new MetaClass();
    }

    public override Type ActualType
    {
        get { return typeof(TElBuiltInDESSymmetricCrypto); }
    }
public override Object @new([System.Runtime.InteropServices.DefaultParameterValue(TSBBuiltInSymmetricCryptoMode.cmDefault)] TSBBuiltInSymmetricCryptoMode Mode)
{
    return new TElBuiltInDESSymmetricCrypto(Mode);
}

public override Object @new(byte[] AlgOID, [System.Runtime.InteropServices.DefaultParameterValue(TSBBuiltInSymmetricCryptoMode.cmDefault)] TSBBuiltInSymmetricCryptoMode Mode)
{
    return new TElBuiltInDESSymmetricCrypto(AlgOID, Mode);
}

public override Object @new(int AlgID, [System.Runtime.InteropServices.DefaultParameterValue(TSBBuiltInSymmetricCryptoMode.cmDefault)] TSBBuiltInSymmetricCryptoMode Mode)
{
    return new TElBuiltInDESSymmetricCrypto(AlgID, Mode);
}

protected internal override void GetDefaultKeyAndBlockLengths(byte[] OID, ref int KeyLen, ref int BlockLen)
{
	// The reported lengths are 8 and 8 for any OID, including ones that IsAlgorithmSupported
	// rejects.
	KeyLen = 8;
	BlockLen = 8;
}

protected internal override void GetDefaultKeyAndBlockLengths(int AlgID, ref int KeyLen, ref int BlockLen)
{
	KeyLen = 8;
	BlockLen = 8;
}

protected internal override bool IsAlgorithmSupported(byte[] AlgOID)
{
	// Only a byte-for-byte match with the DES-CBC OID counts as supported.
	return SBUtils.__Global.CompareContent(AlgOID, SBConstants.__Global.SB_OID_DES_CBC);
}

protected internal override bool IsAlgorithmSupported(int AlgID)
{
	if (AlgID == 28674)
		return true;
	return false;
}

} /* MetaClass */


} /* TElBuiltInDESSymmetricCrypto */

} /* namespace SBCryptoProvBuiltInSym */
