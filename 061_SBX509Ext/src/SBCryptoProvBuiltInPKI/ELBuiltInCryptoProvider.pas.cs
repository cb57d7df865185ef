/*
 * Holds an RSA key in memory for the built-in provider. The key is kept as separate number arrays,
 * an encoded private key blob and an encoded public key blob. Generate, ImportPublic and
 * ImportSecret each start from Reset. They call an SBRSA routine twice: the first call learns the
 * output sizes, and the second fills buffers of those sizes. The public blob is rebuilt from FM
 * and FE after generation, secret import, cloning, every public export, and changes to FM or FE.
 * Padding settings are stored here and read or written by property ID through GetKeyProp and
 * SetKeyProp.
 */
using System;
using System.Runtime.InteropServices;

namespace SBCryptoProvBuiltInPKI 
{
[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
internal class TElBuiltInRSACryptoKey : SBCryptoProvBuiltIn.TElBuiltInCryptoKey
{
	/// <summary>
	/// Encoded private key. ImportSecret copies it byte for byte from the input and Generate
	/// produces it; ExportSecret copies it out. Reset and ClearSecret empty it.
	/// </summary>
	private byte[] FKeyBlob;
	/// <summary>
	/// Encoded public key. ImportPublic keeps the input bytes exactly as given, while every other
	/// path re-encodes it from FM and FE through RecalculatePublicKeyBlob.
	/// </summary>
	private byte[] FPublicKeyBlob;
	/// <summary>
	/// FM, FE and FD are filled in the slots that Generate sizes as modulusSize, publicExponentSize
	/// and privateExponentSize. GetBits derives the key length from FM.
	/// </summary>
	private byte[] FM;
	private byte[] FE;
	private byte[] FD;
	private string FPassphrase;
	private bool FPEMEncode;
	/// <summary>
	/// Label, salt size, hash, MGF and trailer settings are only stored and reported through the
	/// key property IDs. Reset restores their defaults.
	/// </summary>
	private byte[] FStrLabel;
	private int FSaltSize;
	private int FHashAlgorithm;
	private int FMGFAlgorithm;
	private int FTrailerField;
	/// <summary>
	/// Set by Generate, ImportSecret and SetKeyProp(RSA_D); cleared by Reset and ClearSecret.
	/// GetIsSecret and GetIsValid read it.
	/// </summary>
	private bool FSecretKey;
	private bool FPublicKey;
	private TSBBuiltInRSACryptoKeyFormat FKeyFormat;

	/// <summary>
	/// Selects the raw public key encoding for decoding in ImportPublic and for encoding in
	/// ExportPublic and in SetKeyProp of M or E. Reset does not touch it.
	/// </summary>
	private bool FRawPublicKey;

	/// <summary>
	/// Encodes FM and FE under the RSA encryption OID into FPublicKeyBlob and trims the array to
	/// the encoded length. Only a failure of the second encoding call throws.
	/// </summary>
	private void RecalculatePublicKeyBlob(bool RawPublicKey)
	{
		int blobSize = 0;
		// Size query: with blobSize 0, the call reports the needed length in blobSize and its
		// result is ignored.
		SBRSA.__Global.EncodePublicKey(FM, FE, (byte[])SBConstants.__Global.SB_OID_RSAENCRYPTION, ref FPublicKeyBlob, ref blobSize, false);
		SBUtils.__Global.SetLength(ref FPublicKeyBlob, blobSize);
		if (!SBRSA.__Global.EncodePublicKey(FM, FE, (byte[])SBConstants.__Global.SB_OID_RSAENCRYPTION, ref FPublicKeyBlob, ref blobSize, RawPublicKey))
			throw new SBCryptoProv.EElCryptoKeyError("Internal error");
		SBUtils.__Global.SetLength(ref FPublicKeyBlob, blobSize);
	}

	/// <summary>
	/// Applies TrimParam to FM and FE, and to FD only when FD is non-empty, so a public-only key
	/// leaves FD untouched.
	/// </summary>
	private void TrimParams()
	{
		FM = __Global.TrimParam(FM);
		FE = __Global.TrimParam(FE);
		if (FD != null && FD.Length > 0)
			FD = __Global.TrimParam(FD);
	}

	protected override bool GetIsPublic()
	{
		return FPublicKey;
	}

	protected override bool GetIsSecret()
	{
		return FSecretKey;
	}

	protected override bool GetIsExportable()
	{
		return true;
	}

	protected override bool GetIsPersistent()
	{
		return false;
	}

	/// <summary>
	/// Only a key holding a secret part is checked, by validating FKeyBlob. A public-only key
	/// always reports valid.
	/// </summary>
	protected override bool GetIsValid()
	{
		if (FSecretKey)
			return SBRSA.__Global.IsValidKey(FKeyBlob);
		else
			return true;
	}

	protected override int GetBits()
	{
		int modulusLength = FM != null ? FM.Length : 0;
		// Bytes to bits: a 256-byte FM gives 256 << 3 = 2048. The count depends on TrimParams
		// having run.
		return modulusLength << 3;
	}

	protected override int GetAlgorithm()
	{
		return 29697;
	}

	protected override SBCryptoProv.TElCustomCryptoKeyStorage GetKeyStorage()
	{
		return null;
	}

	protected override void Dispose(bool Disposing)
	{
		if (!FDisposed)
		{
			try
			{
			}
			finally
			{
				base.Dispose(Disposing);
			}
		}
	}

	public TElBuiltInRSACryptoKey(SBCryptoProv.TElCustomCryptoProvider CryptoProvider)
		: base(CryptoProvider)
	{
		Reset();
		// Set after Reset because Reset does not reset this flag.
		FRawPublicKey = false;
	}

	/// <summary>
	/// Clears both presence flags, empties all key buffers and restores the default padding
	/// settings and PKCS#1 format. FRawPublicKey is kept.
	/// </summary>
	public override void Reset()
	{
		base.Reset();

		FPublicKey = false;
		FSecretKey = false;
		SBUtils.__Global.SetLength(ref FKeyBlob, 0);
		SBUtils.__Global.SetLength(ref FPublicKeyBlob, 0);
		SBUtils.__Global.SetLength(ref FM, 0);
		SBUtils.__Global.SetLength(ref FE, 0);
		SBUtils.__Global.SetLength(ref FD, 0);
		FPEMEncode = false;
		FHashAlgorithm = 28929;
		FStrLabel = SBUtils.__Global.EmptyArray();
		FSaltSize = 20;
		FMGFAlgorithm = 513;
		FTrailerField = 1;
		FKeyFormat = TSBBuiltInRSACryptoKeyFormat.rsaPKCS1;
	}

	public override void Generate(int Bits, [System.Runtime.InteropServices.DefaultParameterValue(null)] SBRDN.TElRelativeDistinguishedName Params,
		[System.Runtime.InteropServices.DefaultParameterValue(null)] SBUtils.TSBProgressFunc ProgressFunc,
		[System.Runtime.InteropServices.DefaultParameterValue(null)] object ProgressData)
	{
		// Discards any previous key so that no old buffers or flags survive a generation.
		Reset();
		int modulusSize = 0;
		int publicExponentSize = 0;
		int privateExponentSize = 0;
		int keyBlobSize = 0;
		// First pass: the arrays are passed only so the call can report the four sizes.
		SBRSA.__Global.Generate(Bits, ref FM, ref modulusSize, ref FE, ref publicExponentSize, ref FD, ref privateExponentSize, ref FKeyBlob, ref keyBlobSize, (SBMath.TSBMathProgressFunc)null, (object)null);
		SBUtils.__Global.SetLength(ref FM, modulusSize);
		SBUtils.__Global.SetLength(ref FE, publicExponentSize);
		SBUtils.__Global.SetLength(ref FD, privateExponentSize);
		SBUtils.__Global.SetLength(ref FKeyBlob, keyBlobSize);
		// Second pass with the arrays sized from the first pass. A false result throws a provider
		// error.
		if (!SBRSA.__Global.Generate(Bits, ref FM, ref modulusSize, ref FE, ref publicExponentSize, ref FD, ref privateExponentSize, ref FKeyBlob, ref keyBlobSize, (SBMath.TSBMathProgressFunc)null, (object)null))
			throw new SBCryptoProv.EElCryptoProviderError("Internal error");
		// Shrinks each array to the length reported by the second pass.
		SBUtils.__Global.SetLength(ref FM, modulusSize);
		SBUtils.__Global.SetLength(ref FE, publicExponentSize);
		SBUtils.__Global.SetLength(ref FD, privateExponentSize);
		SBUtils.__Global.SetLength(ref FKeyBlob, keyBlobSize);
		// Trimming runs before the public blob is built, so the blob encodes the trimmed values.
		TrimParams();
		FSecretKey = true;
		FPublicKey = true;
		RecalculatePublicKeyBlob(false);
	}

	public override void ImportPublic(byte[] Buffer, int StartIndex, int Size, [System.Runtime.InteropServices.DefaultParameterValue(null)] SBRDN.TElRelativeDistinguishedName Params)
	{
		Reset();
		int modulusSize = 0;
		int exponentSize = 0;
		byte[] keyAlgorithm = null;
		// Works on a copy of the Size bytes starting at StartIndex, so the caller's buffer is
		// never modified.
		byte[] keyData = SBUtils.__Global.CloneBuffer(Buffer, StartIndex, Size);
		// Size query. A result with a zero modulus or exponent length means the input did not
		// decode, and the next check rejects it.
		SBRSA.__Global.DecodePublicKey(keyData, ref FM, ref modulusSize, ref FE, ref exponentSize, ref keyAlgorithm, FRawPublicKey);
		if (modulusSize <= 0 || exponentSize <= 0)
			throw new SBCryptoProv.EElCryptoKeyError("Invalid public key");
		SBUtils.__Global.SetLength(ref FM, modulusSize);
		SBUtils.__Global.SetLength(ref FE, exponentSize);
		if (SBRSA.__Global.DecodePublicKey(keyData, ref FM, ref modulusSize, ref FE, ref exponentSize, ref keyAlgorithm, FRawPublicKey))
		{
			FPublicKey = true;
			// The blob is the original input copy, not a re-encoding, so it keeps whatever raw or
			// wrapped form the input had.
			SBUtils.__Global.SetLength(ref FPublicKeyBlob, Size);
			int blobLength = FPublicKeyBlob != null ? FPublicKeyBlob.Length : 0;
			SBUtils.__Global.Move(keyData as System.Array, 0, FPublicKeyBlob as System.Array, 0, blobLength);
			// Trimming happens after the blob copy, so FM and FE may be shorter than the values
			// inside the stored blob.
			TrimParams();
		}
		else
			throw new SBCryptoProv.EElCryptoKeyError("Invalid public key");
	}

	public override void ImportSecret(byte[] Buffer, int StartIndex, int Size, [System.Runtime.InteropServices.DefaultParameterValue(null)] SBRDN.TElRelativeDistinguishedName Params)
	{
		Reset();
		int modulusSize = 0;
		int publicExponentSize = 0;
		int privateExponentSize = 0;
		byte[] keyData = SBUtils.__Global.CloneBuffer(Buffer, StartIndex, Size);
		SBRSA.__Global.DecodePrivateKey(keyData, ref FM, ref modulusSize, ref FE, ref publicExponentSize, ref FD, ref privateExponentSize);
		// A missing modulus, public exponent or private exponent makes the input an invalid secret
		// key.
		if (modulusSize <= 0 || publicExponentSize <= 0 || privateExponentSize <= 0)
			throw new SBCryptoProv.EElCryptoKeyError("Invalid secret key");
		SBUtils.__Global.SetLength(ref FM, modulusSize);
		SBUtils.__Global.SetLength(ref FE, publicExponentSize);
		SBUtils.__Global.SetLength(ref FD, privateExponentSize);
		if (SBRSA.__Global.DecodePrivateKey(keyData, ref FM, ref modulusSize, ref FE, ref publicExponentSize, ref FD, ref privateExponentSize))
		{
			FPublicKey = true;
			FSecretKey = true;
			// Stores the caller's encoded private key unchanged as FKeyBlob, then builds a fresh
			// non-raw public blob from the decoded numbers.
			SBUtils.__Global.SetLength(ref FKeyBlob, Size);
			int blobLength = FKeyBlob != null ? FKeyBlob.Length : 0;
			SBUtils.__Global.Move(keyData as System.Array, 0, FKeyBlob as System.Array, 0, blobLength);
			TrimParams();
			RecalculatePublicKeyBlob(false);
		}
		else
			throw new SBCryptoProv.EElCryptoKeyError("Invalid secret key");
	}

	/// <summary>
	/// Size 0 is a length query: Size receives the blob length and nothing is copied. Otherwise,
	/// with Size 300 and a 270-byte blob, 270 bytes go to Buffer at StartIndex and Size becomes
	/// 270. A Size smaller than the blob throws.
	/// </summary>
	public override void ExportPublic(ref byte[] Buffer, int StartIndex, ref int Size, [System.Runtime.InteropServices.DefaultParameterValue(null)] SBRDN.TElRelativeDistinguishedName Params)
	{
		// Re-encodes on every export, so the output follows the current FRawPublicKey setting even
		// after ImportPublic.
		RecalculatePublicKeyBlob(FRawPublicKey);
		int blobLength = FPublicKeyBlob != null ? FPublicKeyBlob.Length : 0;
		if (Size == 0)
		{
			Size = blobLength;
		}
		else
		{
			if (Size < blobLength)
				throw new SBCryptoProv.EElCryptoKeyError("Buffer too small");
			Size = blobLength;
			SBUtils.__Global.Move(FPublicKeyBlob as System.Array, 0, Buffer as System.Array, StartIndex, Size);
		}
	}

	/// <summary>
	/// Same length-query and copy pattern as ExportPublic, applied to FKeyBlob. A key without a
	/// secret part reports length 0.
	/// </summary>
	public override void ExportSecret(ref byte[] Buffer, int StartIndex, ref int Size, [System.Runtime.InteropServices.DefaultParameterValue(null)] SBRDN.TElRelativeDistinguishedName Params)
	{
		int blobLength = FKeyBlob != null ? FKeyBlob.Length : 0;
		if (Size == 0)
		{
			Size = blobLength;
		}
		else
		{
			if (Size < blobLength)
				throw new SBCryptoProv.EElCryptoKeyError("Buffer too small");
			Size = blobLength;
			SBUtils.__Global.Move(FKeyBlob as System.Array, 0, Buffer as System.Array, StartIndex, Size);
		}
	}

	public override SBCryptoProv.TElCustomCryptoKey Clone([System.Runtime.InteropServices.DefaultParameterValue(null)] SBRDN.TElRelativeDistinguishedName Params)
	{
		// The clone shares the same array instances as this key, because only the references are
		// assigned.
		TElBuiltInRSACryptoKey clone = new TElBuiltInRSACryptoKey(FCryptoProvider);
		clone.FKeyBlob = FKeyBlob;
		clone.FPublicKeyBlob = FPublicKeyBlob;
		clone.FM = FM;
		clone.FE = FE;
		clone.FD = FD;
		clone.FPassphrase = FPassphrase;
		clone.FPEMEncode = FPEMEncode;
		clone.FStrLabel = FStrLabel;
		clone.FSaltSize = FSaltSize;
		clone.FHashAlgorithm = FHashAlgorithm;
		clone.FMGFAlgorithm = FMGFAlgorithm;
		clone.FTrailerField = FTrailerField;
		clone.FPublicKey = FPublicKey;
		clone.FSecretKey = FSecretKey;
		clone.FKeyFormat = FKeyFormat;
		// Gives the clone a non-raw public blob built from the shared FM and FE.
		clone.RecalculatePublicKeyBlob(false);
		return clone;
	}

	public override SBCryptoProv.TElCustomCryptoKey ClonePublic([System.Runtime.InteropServices.DefaultParameterValue(null)] SBRDN.TElRelativeDistinguishedName Params)
	{
		// FKeyBlob and FD stay empty from the constructor's Reset, and FSecretKey is forced false,
		// so the clone holds only the public part.
		TElBuiltInRSACryptoKey clone = new TElBuiltInRSACryptoKey(FCryptoProvider);
		clone.FPublicKeyBlob = FPublicKeyBlob;
		clone.FM = FM;
		clone.FE = FE;
		clone.FPassphrase = FPassphrase;
		clone.FPEMEncode = FPEMEncode;
		clone.FStrLabel = FStrLabel;
		clone.FSaltSize = FSaltSize;
		clone.FHashAlgorithm = FHashAlgorithm;
		clone.FMGFAlgorithm = FMGFAlgorithm;
		clone.FTrailerField = FTrailerField;
		clone.FPublicKey = FPublicKey;
		clone.FSecretKey = false;
		clone.FKeyFormat = FKeyFormat;
		clone.RecalculatePublicKeyBlob(false);
		return clone;
	}

	public override void ClearPublic()
	{
		// A full Reset, so the secret part and the padding settings are cleared as well.
		Reset();
	}

	public override void ClearSecret()
	{
		// Removes only the private blob and FD. FM, FE, the public blob and FPublicKey are kept.
		SBUtils.__Global.SetLength(ref FKeyBlob, 0);
		FD = SBUtils.__Global.EmptyArray();
		FSecretKey = false;
	}

	public override byte[] GetKeyProp(byte[] PropID, [System.Runtime.InteropServices.DefaultParameterValue(null)] byte[] Default)
	{
		byte[] result;
		// PropID is matched by content. An unrecognised ID returns Default, and an unknown format
		// value returns an empty buffer.
		if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_KEYFORMAT))
		{
			switch (FKeyFormat)
			{
				case TSBBuiltInRSACryptoKeyFormat.rsaPKCS1:
					result = (byte[])__Global.SB_KEYPROP_RSA_KEYFORMAT_PKCS1;
					break;

				case TSBBuiltInRSACryptoKeyFormat.rsaOAEP:
					result = (byte[])__Global.SB_KEYPROP_RSA_KEYFORMAT_OAEP;
					break;

				case TSBBuiltInRSACryptoKeyFormat.rsaPSS:
					result = (byte[])__Global.SB_KEYPROP_RSA_KEYFORMAT_PSS;
					break;

				default:
					result = SBUtils.__Global.EmptyBuffer;
					break;
			}
		}
		else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_HASH_ALGORITHM))
			result = SBConstants.__Global.GetOIDByHashAlgorithm(FHashAlgorithm);
		else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_MGF_ALGORITHM))
			result = SBConstants.__Global.GetOIDByAlgorithm(FMGFAlgorithm);
		else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_TRAILER_FIELD))
			result = SBCryptoProvUtils.__Global.GetBufferFromInteger(FTrailerField);
		else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_SALT_SIZE))
			result = SBCryptoProvUtils.__Global.GetBufferFromInteger(FSaltSize);
		else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_STRLABEL))
			result = FStrLabel;
		else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_RSA_RAWKEY))
			result = SBCryptoProvUtils.__Global.GetBufferFromBool(FRawPublicKey);
		else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_RSA_M))
			result = FM;
		else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_RSA_E))
			result = FE;
		else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_RSA_D))
			result = FD;
		else
			result = Default;
		return result;
	}

	public override void SetKeyProp(byte[] PropID, byte[] Value)
	{
		if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_KEYFORMAT))
		{
			// Any value other than the OAEP or PSS identifiers selects PKCS#1. An unrecognised
			// PropID is ignored altogether.
			if (SBUtils.__Global.CompareContent(Value, __Global.SB_KEYPROP_RSA_KEYFORMAT_PKCS1))
				FKeyFormat = TSBBuiltInRSACryptoKeyFormat.rsaPKCS1;
			else if (SBUtils.__Global.CompareContent(Value, __Global.SB_KEYPROP_RSA_KEYFORMAT_OAEP))
				FKeyFormat = TSBBuiltInRSACryptoKeyFormat.rsaOAEP;
			else if (SBUtils.__Global.CompareContent(Value, __Global.SB_KEYPROP_RSA_KEYFORMAT_PSS))
				FKeyFormat = TSBBuiltInRSACryptoKeyFormat.rsaPSS;
			else
				FKeyFormat = TSBBuiltInRSACryptoKeyFormat.rsaPKCS1;
		}
		else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_HASH_ALGORITHM))
			FHashAlgorithm = SBConstants.__Global.GetHashAlgorithmByOID(Value);
		else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_MGF_ALGORITHM))
			FMGFAlgorithm = SBConstants.__Global.GetAlgorithmByOID(Value, false);
		else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_TRAILER_FIELD))
			FTrailerField = SBCryptoProvUtils.__Global.GetIntegerPropFromBuffer(Value, 0);
		else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_SALT_SIZE))
			FSaltSize = SBCryptoProvUtils.__Global.GetIntegerPropFromBuffer(Value, 0);
		else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_STRLABEL))
			FStrLabel = Value;
		else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_RSA_RAWKEY))
			FRawPublicKey = SBCryptoProvUtils.__Global.GetBoolFromBuffer(Value, false);
		else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_RSA_M))
		{
			FM = Value;
			// The public flag needs both FM and FE non-empty, and the blob is re-encoded straight
			// away with the current raw setting.
			FPublicKey = (FM != null && FM.Length > 0) && (FE != null && FE.Length > 0);
			RecalculatePublicKeyBlob(FRawPublicKey);
		}
		else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_RSA_E))
		{
			FE = Value;
			FPublicKey = (FM != null && FM.Length > 0) && (FE != null && FE.Length > 0);
			RecalculatePublicKeyBlob(FRawPublicKey);
		}
		else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_RSA_D))
		{
			FD = Value;
			// The secret flag needs FM, FE and FD all non-empty. FKeyBlob is not rebuilt here, so
			// ExportSecret still returns the previous blob.
			FSecretKey = (FM != null && FM.Length > 0) && (FE != null && FE.Length > 0) && (FD != null && FD.Length > 0);
		}
	}

	public override SBCryptoProv.TElCustomCryptoKey.MetaClass GetMetaClass()
	{
		return TElBuiltInRSACryptoKey.MetaClass.instance;
	}

	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
	public new class MetaClass : SBCryptoProvBuiltIn.TElBuiltInCryptoKey.MetaClass
	{
		internal static readonly TElBuiltInRSACryptoKey.MetaClass instance;

		protected internal MetaClass()
		{
		}

		public static new TElBuiltInRSACryptoKey.MetaClass Instance
		{
			get
			{
				return instance;
			}
		}

		static MetaClass()
		{
			instance = new TElBuiltInRSACryptoKey.MetaClass();
		}

		public override System.Type ActualType
		{
			get
			{
				return typeof(TElBuiltInRSACryptoKey);
			}
		}

		public override object @new(SBCryptoProv.TElCustomCryptoProvider CryptoProvider)
		{
			return new TElBuiltInRSACryptoKey(CryptoProvider);
		}
	}
}
}
