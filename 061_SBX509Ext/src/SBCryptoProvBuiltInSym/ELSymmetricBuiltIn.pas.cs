using SBSymmetricCrypto;
using System;
using System.Runtime.InteropServices;

namespace SBCryptoProvBuiltInSym 
{
/// <summary>
/// Represents a built-in SEED cryptographic service provider.
/// </summary>
[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
public class TElBuiltInSEEDSymmetricCrypto : TElBuiltInSymmetricCrypto
{
	/// <summary>
	/// Sets the key material.
	/// </summary>
	/// <param name="Material">
	/// Key material.
	/// </param>
	protected override void SetKeyMaterial(SBCryptoProv.TElCustomCryptoKey Material)
	{
		byte[] keyValue = Material.Value;
		int keyLength = keyValue != null ? keyValue.Length : 0;
		// A null or empty value gives length 0 and is rejected. The check comes first, so a bad
		// key changes neither FKey nor the base state.
		if (keyLength != 16)
			throw new EElSymmetricCryptoError("Invalid key material");
		SBUtils.__Global.Move(Material.Value, 0, FKey, 0, 16);
		base.SetKeyMaterial(Material);
	}

	/// <summary>
	/// Encrypts a block of data. Do not call this method.
	/// </summary>
	/// <param name="Buffer">
	/// Buffer to be encrypted.
	/// </param>
	/// <param name="Index">
	/// Index to start encryption at.
	/// </param>
	/// <param name="OutBuffer">
	/// Buffer for the encrypted data.
	/// </param>
	/// <param name="OutIndex">
	/// Index to place the encrypted data at.
	/// </param>
	protected override void EncryptBlock(byte[] Buffer, int Index, ref byte[] OutBuffer, int OutIndex)
	{
		// The input goes through fixed 16-byte arrays because SeedCoding takes whole arrays. The
		// caller must supply 16 bytes from Index and room for 16 at OutIndex.
		byte[] inBlock = new byte[16];
		byte[] outBlock = new byte[16];
		SBUtils.__Global.Move(Buffer, Index, inBlock, 0, 16);
		// The last argument selects the direction: 0 here, 1 in DecryptBlock.
		SBSeed.__Global.SeedCoding(inBlock, FKey, ref outBlock, 0);
		SBUtils.__Global.Move(outBlock, 0, OutBuffer, OutIndex, 16);
	}

	/// <summary>
	/// Decrypts a block of data. Do not call this method.
	/// </summary>
	/// <param name="Buffer">
	/// Buffer to be decrypted.
	/// </param>
	/// <param name="Index">
	/// Index to start decryption at.
	/// </param>
	/// <param name="OutBuffer">
	/// Buffer for the decrypted data.
	/// </param>
	/// <param name="OutIndex">
	/// Index to place the decrypted data at.
	/// </param>
	protected override void DecryptBlock(byte[] Buffer, int Index, ref byte[] OutBuffer, int OutIndex)
	{
		byte[] inBlock = new byte[16];
		byte[] outBlock = new byte[16];
		SBUtils.__Global.Move(Buffer, Index, inBlock, 0, 16);
		// Same copy-in/copy-out layout as EncryptBlock, with direction flag 1.
		SBSeed.__Global.SeedCoding(inBlock, FKey, ref outBlock, 1);
		SBUtils.__Global.Move(outBlock, 0, OutBuffer, OutIndex, 16);
	}

	/// <summary>
	/// Always 16 bytes, matching FKeySize, and overwritten by SetKeyMaterial.
	/// </summary>
	protected byte[] FKey = new byte[16];

	/// <summary>
	/// Initializes a new instance of the 
	/// TElBuiltInSEEDSymmetricCrypto class.
	/// </summary>
	/// <param name="AlgID">
	/// Algorithm identifier.
	/// </param>
	public TElBuiltInSEEDSymmetricCrypto(int AlgID, [System.Runtime.InteropServices.DefaultParameterValue(TSBBuiltInSymmetricCryptoMode.cmDefault)] TSBBuiltInSymmetricCryptoMode Mode)
		: base(Mode)
	{
		// Only this one ID is accepted; any other throws. The mode is passed to the base as given.
		if (AlgID == 28704)
		{
			FBlockSize = 16;
			FKeySize = 16;
		}
		else
		{
			throw new EElSymmetricCryptoError(string.Format("Unsupported algorithm ({0})", AlgID));
		}
	}

	/// <summary>
	/// Initializes a new instance of the 
	/// TElBuiltInSEEDSymmetricCrypto class.
	/// </summary>
	/// <param name="AlgOID">
	/// Algorithm identifier.
	/// </param>
	public TElBuiltInSEEDSymmetricCrypto(byte[] AlgOID, [System.Runtime.InteropServices.DefaultParameterValue(TSBBuiltInSymmetricCryptoMode.cmDefault)] TSBBuiltInSymmetricCryptoMode Mode)
		: base(AlgOID, Mode)
	{
		if (SBUtils.__Global.CompareContent(AlgOID, SBConstants.__Global.SB_OID_SEED))
		{
			// Only the default mode or CBC is allowed with the OID form.
			if (!(Mode == TSBBuiltInSymmetricCryptoMode.cmDefault | Mode == TSBBuiltInSymmetricCryptoMode.cmCBC))
				throw new EElSymmetricCryptoError("Invalid cipher mode of operation");
			FOID = AlgOID;
			FBlockSize = 16;
			FKeySize = 16;
		}
		else
		{
			throw new EElSymmetricCryptoError(string.Format("Unsupported algorithm ({0})", SBStrUtils.__Global.OIDToStr(AlgOID)));
		}
	}


	/// <summary>
	/// Initializes a new instance of the 
	/// TElBuiltInSEEDSymmetricCrypto class with the 
	/// default settings.
	/// </summary>
	public TElBuiltInSEEDSymmetricCrypto([System.Runtime.InteropServices.DefaultParameterValue(TSBBuiltInSymmetricCryptoMode.cmDefault)] TSBBuiltInSymmetricCryptoMode Mode)
		: this(28704, Mode)
	{
		// Starts with a fresh zeroed key buffer until SetKeyMaterial fills it.
		FKey = new byte[16];
	}

	/// <summary>
	/// Initializes the object for the encryption of data.
	/// </summary>
	/// <remarks>
	/// Call this method before running 
	/// <B>Encrypt</B> or <B>EncryptBegin</B>/
	/// <B>EncryptUpdate</B>/<B>EncryptFinal</B>.
	/// </remarks>
	public override void InitializeEncryption()
	{
		base.InitializeEncryption();
	}

	/// <summary>
	/// Initializes the object for the decryption of data.
	/// </summary>
	/// <remarks>
	/// Call this method before running 
	/// <B>Decrypt</B> or <B>DecryptBegin</B>/
	/// <B>DecryptUpdate</B>/<B>DecryptFinal</B>.
	/// </remarks>
	public override void InitializeDecryption()
	{
		base.InitializeDecryption();
	}

	/// <summary>
	/// Obtains the metaclass corresponding to the exact class
	/// of an object.
	/// </summary>
	/// <returns>
	/// Metaclass corresponding to the exact class of an object.
	/// </returns>
	public override TElBuiltInSymmetricCrypto.MetaClass GetMetaClass()
	{
		return TElBuiltInSEEDSymmetricCrypto.MetaClass.instance;
	}

	/// <summary>
	/// Gets the default key and block lengths for a given 
	/// algorithm.
	/// </summary>
	/// <param name="OID">
	/// OID of an algorithm to get the default lengths for.
	/// </param>
	/// <param name="KeyLen">
	/// Recommended key length in bytes.
	/// </param>
	/// <param name="BlockLen">
	/// Recommended block length in bytes.
	/// </param>
	protected static void GetDefaultKeyAndBlockLengths(byte[] OID, ref int KeyLen, ref int BlockLen)
	{
		TElBuiltInSEEDSymmetricCrypto.MetaClass.instance.GetDefaultKeyAndBlockLengths(OID, ref KeyLen, ref BlockLen);
	}

	/// <summary>
	/// Gets the default key and block lengths for a given 
	/// algorithm.
	/// </summary>
	/// <param name="AlgID">
	/// Algorithm to get the default lengths for.
	/// </param>
	/// <param name="KeyLen">
	/// Recommended key length in bytes.
	/// </param>
	/// <param name="BlockLen">
	/// Recommended block length in bytes.
	/// </param>
	protected static void GetDefaultKeyAndBlockLengths(int AlgID, ref int KeyLen, ref int BlockLen)
	{
		TElBuiltInSEEDSymmetricCrypto.MetaClass.instance.GetDefaultKeyAndBlockLengths(AlgID, ref KeyLen, ref BlockLen);
	}

	/// <summary>
	/// Checks, if the specified algorithm is supported.
	/// </summary>
	/// <param name="AlgOID">
	/// OID identifying the algorithm.
	/// </param>
	/// <returns>
	/// True if the specified algorithm is supported, and false 
	/// otherwise.
	/// </returns>
	protected static bool IsAlgorithmSupported(byte[] AlgOID)
	{
		return TElBuiltInSEEDSymmetricCrypto.MetaClass.instance.IsAlgorithmSupported(AlgOID);
	}

	/// <summary>
	/// Checks, if the specified algorithm is supported.
	/// </summary>
	/// <param name="AlgID">
	/// Value identifying the algorithm.
	/// </param>
	/// <returns>
	/// True if the specified algorithm is supported, and false 
	/// otherwise.
	/// </returns>
	protected static bool IsAlgorithmSupported(int AlgID)
	{
		return TElBuiltInSEEDSymmetricCrypto.MetaClass.instance.IsAlgorithmSupported(AlgID);
	}

	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
	public new class MetaClass : TElBuiltInSymmetricCrypto.MetaClass
	{
		internal static readonly TElBuiltInSEEDSymmetricCrypto.MetaClass instance;

		protected internal MetaClass()
		{
		}

		public static new TElBuiltInSEEDSymmetricCrypto.MetaClass Instance
		{
			get
			{
				return instance;
			}
		}

		static MetaClass()
		{
			instance = new TElBuiltInSEEDSymmetricCrypto.MetaClass();
		}

		public override System.Type ActualType
		{
			get
			{
				return typeof(TElBuiltInSEEDSymmetricCrypto);
			}
		}

		public override object @new([System.Runtime.InteropServices.DefaultParameterValue(TSBBuiltInSymmetricCryptoMode.cmDefault)] TSBBuiltInSymmetricCryptoMode Mode)
		{
			return new TElBuiltInSEEDSymmetricCrypto(Mode);
		}

		public override object @new(byte[] AlgOID, [System.Runtime.InteropServices.DefaultParameterValue(TSBBuiltInSymmetricCryptoMode.cmDefault)] TSBBuiltInSymmetricCryptoMode Mode)
		{
			return new TElBuiltInSEEDSymmetricCrypto(AlgOID, Mode);
		}

		public override object @new(int AlgID, [System.Runtime.InteropServices.DefaultParameterValue(TSBBuiltInSymmetricCryptoMode.cmDefault)] TSBBuiltInSymmetricCryptoMode Mode)
		{
			return new TElBuiltInSEEDSymmetricCrypto(AlgID, Mode);
		}

		protected internal override void GetDefaultKeyAndBlockLengths(byte[] OID, ref int KeyLen, ref int BlockLen)
		{
			// Returns 16 and 16 whatever OID is passed, supported or not.
			KeyLen = 16;
			BlockLen = 16;
		}

		protected internal override void GetDefaultKeyAndBlockLengths(int AlgID, ref int KeyLen, ref int BlockLen)
		{
			// Same fixed 16-byte lengths for any ID.
			KeyLen = 16;
			BlockLen = 16;
		}

		protected internal override bool IsAlgorithmSupported(byte[] AlgOID)
		{
			return SBUtils.__Global.CompareContent(AlgOID, SBConstants.__Global.SB_OID_SEED);
		}

		protected internal override bool IsAlgorithmSupported(int AlgID)
		{
			// Only the ID used by the default constructor is supported.
			if (AlgID == 28704)
				return true;
			else
				return false;
		}
	}
}
}
