/*
 * Holds a raw symmetric key (Value) and its IV for the built-in provider, created from random
 * bytes, from an algorithm OID plus parameters, or from a self-checking byte blob. ExportPublic
 * and ImportPublic share one layout: a 2-byte big-endian algorithm code, a 2-byte key length, the
 * key, a 2-byte IV length, the IV, then a SHA-256 digest of everything before it. A blob written
 * by one can therefore be read back by the other. The secret import and export simply call the
 * public ones, so both use that same format. The nested MetaClass singleton supplies factory
 * methods that build these keys.
 */
using System;
using System.Runtime;
using System.Runtime.InteropServices;
using SBSymmetricCrypto;
using SBCryptoProv;
using SBConstants;
using SBUtils;
using SBSHA2;
using SBHashFunction;
using SBCryptoProvBuiltIn;
namespace SBCryptoProvBuiltInSym
{
[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
public class TElBuiltInSymmetricCryptoKey : TElBuiltInCryptoKey {
	/// <summary>
	/// Algorithm code reported by GetAlgorithm and written as the first two export bytes; set from
	/// an OID, from an imported blob or by ChangeAlgorithm, and left at 0 by the provider-only
	/// constructor.
	/// </summary>
	internal int FAlgorithm;
	
	protected override int GetBits() {
		// Key size is the byte length of Value times eight, so a 24-byte key reports 192 and a
		// missing key reports 0.
		return (Value == null ? 0 : Value.Length) << 3;
	}
	
	protected override int GetAlgorithm() {
		return FAlgorithm;
	}
	
	protected override bool GetIsPublic() {
		return true;
	}
	
	protected override bool GetIsSecret() {
		return true;
	}
	
	protected override bool GetIsExportable() {
		return true;
	}
	
	protected override bool GetIsPersistent() {
		return false;
	}
	
	protected override bool GetIsValid() {
		return true;
	}
	
	protected override TElCustomCryptoKeyStorage GetKeyStorage() {
		return null;
	}
	
	public TElBuiltInSymmetricCryptoKey(SBCryptoProv.TElCustomCryptoProvider CryptoProvider) : base(CryptoProvider) {
		FAlgorithm = 0;
	}
	
	public TElBuiltInSymmetricCryptoKey(SBCryptoProv.TElCustomCryptoProvider CryptoProvider, byte[] AlgOID, byte[] AlgParams) : base(CryptoProvider) {
		// The algorithm comes from the OID, and the IV is replaced only when
		// ExtractSymmetricCipherParams succeeds; otherwise the inherited IV stays as it is.
		FAlgorithm = SBConstants.__Global.GetAlgorithmByOID(AlgOID, false);
		int Mode = 0;
		byte[] IV = {};
		if (SBCryptoProvUtils.__Global.ExtractSymmetricCipherParams(AlgOID, AlgParams, ref Mode, ref IV)) this.IV = IV;
	}
	
	public override void Generate(int Bits, [DefaultParameterValue(null)] SBRDN.TElRelativeDistinguishedName Params, [DefaultParameterValue(null)] SBUtils.TSBProgressFunc ProgressFunc, [DefaultParameterValue(null)] object ProgressData) {
		// Only whole bytes can be produced, so Bits must be a multiple of 8; for Bits = 128 the
		// key gets 16 random bytes. Params and the progress arguments are not used.
		if (Bits % 8 != 0) {
			throw new EElSymmetricCryptoError("Invalid input block size");
		}
		byte[] FValue = null;
		SBUtils.__Global.SetLength(ref FValue, (int)Bits >> 3);
		SBRandom.__Global.SBRndGenerate(FValue, 0, Bits >> 3);
		Value = FValue;
	}
	
	public virtual void GenerateIV(int Bits) {
		// Same rule as Generate, but the random bytes go to IV instead of Value, so key and IV of
		// different lengths take two separate calls.
		if (Bits % 8 != 0) {
			throw new EElSymmetricCryptoError("Invalid input block size");
		}
		byte[] FValue = null;
		SBUtils.__Global.SetLength(ref FValue, (int)Bits >> 3);
		SBRandom.__Global.SBRndGenerate(FValue, 0, Bits >> 3);
		IV = FValue;
	}
	
	public override void ImportPublic(byte[] Buffer, int StartIndex, int Size, [DefaultParameterValue(null)] SBRDN.TElRelativeDistinguishedName Params) {
		byte[] FIV1 = {};
		byte[] FValue1 = {};
		byte[] Hash = {};
		// 38 bytes is the smallest possible blob: algorithm code, key length and IV length at 2
		// bytes each, plus the 32-byte SHA-256 digest, with an empty key and IV.
		if (Size < 38) {
			throw new EElSymmetricCryptoError("Invalid key material");
		}
		int c = ((Buffer[StartIndex+0] << 8) + Buffer[StartIndex+1]);
		int blockSize = ((Buffer[StartIndex+2] << 8) + Buffer[StartIndex+3]);
		// The key length is known before the IV length, so the buffer must first cover the key
		// plus the fixed 38 bytes before the IV length field can be read.
		if (Size < 38 + blockSize) {
			throw new EElSymmetricCryptoError("Invalid key material");
		}
		int MinKeySize = 1;
		int MaxKeySize = 56;
		int FIVSize = 0;
		// Each known algorithm code fixes the allowed key length range and the only non-empty IV
		// length; an unknown code keeps the defaults of 1 to 56 key bytes and no IV.
		switch (c)
		{
			case 0x7001: 
				MinKeySize = 1;
				MaxKeySize = 32;
				FIVSize = 0;
				break;
			case 0x7003: 
				MinKeySize = 24;
				MaxKeySize = 24;
				FIVSize = 8;
				break;
			case 0x7002: 
				MinKeySize = 8;
				MaxKeySize = 8;
				FIVSize = 8;
				break;
			case 0x7004: 
				MinKeySize = 1;
				MaxKeySize = 16;
				FIVSize = 8;
				break;
			case 0x7005: 
				MinKeySize = 16;
				MaxKeySize = 16;
				FIVSize = 16;
				break;
			case 0x7006: 
				MinKeySize = 24;
				MaxKeySize = 24;
				FIVSize = 16;
				break;
			case 0x7007: 
				MinKeySize = 32;
				MaxKeySize = 32;
				FIVSize = 16;
				break;
			case 0x7010: 
				MinKeySize = 4;
				MaxKeySize = 56;
				FIVSize = 8;
				break;
			case 0x7011: 
				MinKeySize = 16;
				MaxKeySize = 32;
				FIVSize = 16;
				break;
			case 0x7012: 
				MinKeySize = 16;
				MaxKeySize = 32;
				FIVSize = 16;
				break;
			case 0x7013: 
				MinKeySize = 16;
				MaxKeySize = 16;
				FIVSize = 8;
				break;
			case 0x7014: 
				MinKeySize = 16;
				MaxKeySize = 16;
				FIVSize = 8;
				break;
			case 0x7015: 
				MinKeySize = 16;
				MaxKeySize = 32;
				FIVSize = 16;
				break;
		}
		if ((blockSize < MinKeySize) || (blockSize > MaxKeySize)) throw new EElSymmetricCryptoError("Invalid key material");
		int ivLen = ((Buffer[StartIndex+4 + blockSize] << 8) + Buffer[StartIndex+5 + blockSize]);
		// The IV length must be 0 or exactly the algorithm's IV size, and the buffer must hold the
		// whole blob; a 16-byte key with a 16-byte IV needs a Size of at least 38 + 16 + 16 = 70.
		if ((ivLen != FIVSize && ivLen != 0) || Size < 38 + blockSize + ivLen) throw new EElSymmetricCryptoError("Invalid key material");
		SBUtils.__Global.SetLength(ref Hash, 32);
		SBUtils.__Global.Move(Buffer, StartIndex + 6 + blockSize + ivLen, Hash, 0, 32);
		// The digest covers every byte before it (6 + key + IV bytes); in the 70-byte example it
		// is computed over bytes 0 to 37 and compared with bytes 38 to 69.
		byte[] calcHash = SBUtils.__Global.StructureToByteArray(SBSHA2.__Global.HashSHA256(Buffer, StartIndex , (uint)(6 + blockSize + ivLen))  );
		if (!SBUtils.__Global.CompareMem(Hash, 0, calcHash, 0, 32)) throw new EElSymmetricCryptoError("Invalid key material");
		// State changes only after every check has passed, so a rejected blob leaves the
		// algorithm, key and IV untouched.
		FAlgorithm = c;
		SBUtils.__Global.SetLength(ref FValue1, blockSize);
		SBUtils.__Global.SetLength(ref FIV1, ivLen);
		SBUtils.__Global.Move(Buffer, StartIndex + 4, FValue1, 0, blockSize);
		SBUtils.__Global.Move(Buffer, StartIndex + 6 + blockSize, FIV1, 0, ivLen);
		Value = FValue1;
		IV = FIV1;
	}
	
	public override void ImportSecret(byte[] Buffer, int StartIndex, int Size, [DefaultParameterValue(null)] SBRDN.TElRelativeDistinguishedName Params) {
		// Secret and public imports read the same format.
		ImportPublic(Buffer, StartIndex, Size, Params);
	}
	
	public override void ExportPublic(ref byte[] Buffer, int StartIndex, ref int Size, [DefaultParameterValue(null)] SBRDN.TElRelativeDistinguishedName Params) {
		// Passing Size = 0 asks for the needed length: it is returned in Size and nothing is
		// written. Any other Size that is too small throws.
		if (Size < 38 + (Value == null ? 0 : Value.Length) + (IV == null ? 0 : IV.Length)) {
			if (Size == 0) {
				Size = 38 + (Value == null ? 0 : Value.Length) + (IV == null ? 0 : IV.Length);
				return;
			} else throw new EElSymmetricCryptoError("Buffer too small");
		}
		// On success Size becomes the number of bytes written, which is exactly the length
		// ImportPublic expects.
		Size = 38 + (Value == null ? 0 : Value.Length) + (IV == null ? 0 : IV.Length);
		int vl = (Value == null ? 0 : Value.Length);
		int fvl = (IV == null ? 0 : IV.Length);
		Buffer[StartIndex+0] = (byte)((FAlgorithm >> 8) & 0xFF);
		Buffer[StartIndex+1] = (byte)(FAlgorithm & 0xFF);
		Buffer[StartIndex+2] = (byte)((vl >> 8) & 0xFF);
		Buffer[StartIndex+3] = (byte)(vl & 0xFF);
		SBUtils.__Global.Move(Value, 0, Buffer, StartIndex + 4, vl);
		Buffer[StartIndex+4 + vl] = (byte)((fvl >> 8) & 0xFF);
		Buffer[StartIndex+5 + vl] = (byte)(fvl & 0xFF);
		SBUtils.__Global.Move(FIV, 0, Buffer, StartIndex + 6 + vl, fvl);
		// The digest is taken over every byte except the 32 reserved for it and placed right after
		// the IV, matching the check in ImportPublic.
		byte[] calcHash = SBUtils.__Global.StructureToByteArray(SBSHA2.__Global.HashSHA256(Buffer, StartIndex , (uint)(Size - 32))  );
		SBUtils.__Global.Move(calcHash, 0, Buffer, StartIndex + 6 + vl + fvl, 32);
	}
	
	public override void ExportSecret(ref byte[] Buffer, int StartIndex, ref int Size, [DefaultParameterValue(null)] SBRDN.TElRelativeDistinguishedName Params) {
		// Produces the same format as ExportPublic.
		ExportPublic(ref Buffer, StartIndex, ref Size, Params);
	}
	
	public override void ChangeAlgorithm(int Algorithm) {
		// Only the reported algorithm code changes; the key and IV bytes stay as they are.
		FAlgorithm = Algorithm;
	}
	
	public override void Reset() {
		// Clears the mode, IV and key, but FAlgorithm is kept.
		FMode = 0;
		SBUtils.__Global.SetLength(ref FIV , 0);
		SBUtils.__Global.SetLength(ref FValue , 0);
	}
	
	public override SBCryptoProv.TElCustomCryptoKey Clone([DefaultParameterValue(null)] SBRDN.TElRelativeDistinguishedName Params) {
		// The clone copies mode, IV, value and FAlgorithm.
		if (!(FCryptoProvider is TElBuiltInCryptoProvider)) throw new EElBuiltInCryptoProviderError("Unsupported crypto provider");
		// The provider-only constructor leaves FAlgorithm at 0, so the algorithm code has to be
		// set explicitly after construction.
		SBCryptoProv.TElCustomCryptoKey result = new TElBuiltInSymmetricCryptoKey(FCryptoProvider);
		(result as TElBuiltInSymmetricCryptoKey).Mode = FMode;
		(result as TElBuiltInSymmetricCryptoKey).IV = FIV;
		(result as TElBuiltInSymmetricCryptoKey).Value = FValue;
		(result as TElBuiltInSymmetricCryptoKey).FAlgorithm = FAlgorithm;
		return result;
	}
	
	public override SBCryptoProv.TElCustomCryptoKey ClonePublic([DefaultParameterValue(null)] SBRDN.TElRelativeDistinguishedName Params) {
		// Returns a full clone including the key bytes, since this key has no separate public
		// part.
		return Clone(Params);
	}
	
	public override void ClearPublic() {
		
	}
	
	public override void ClearSecret() {
		
	}
	
	public override byte[] GetKeyProp(byte[] PropID, [DefaultParameterValue(null)] byte[] Default) {
		return new byte[0];
	}
	
	public override void SetKeyProp(byte[] PropID, byte[] Value) {
		
	}
	
	public override SBCryptoProv.TElCustomCryptoKey.MetaClass GetMetaClass() {
		return MetaClass.Instance;
	}
	
	[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
	public new class MetaClass : SBCryptoProvBuiltIn.TElBuiltInCryptoKey.MetaClass {
		/// <summary>
		/// A single shared instance, created once by the static constructor and returned by
		/// Instance.
		/// </summary>
		internal static readonly TElBuiltInSymmetricCryptoKey.MetaClass instance;
		
		protected internal MetaClass() : base() {
		}
		
		public static TElBuiltInSymmetricCryptoKey.MetaClass Instance { get {
			return instance;
		}}
		
		static MetaClass() {
			instance = new TElBuiltInSymmetricCryptoKey.MetaClass();
		}
		
		public override Type ActualType { get {
			return typeof(TElBuiltInSymmetricCryptoKey);
		}}
		
		/// <summary>
		/// Factory overload that resolves the algorithm and IV from an OID and its parameters, like
		/// the matching constructor.
		/// </summary>
		public object @new(SBCryptoProv.TElCustomCryptoProvider CryptoProvider, byte[] AlgOID, byte[] AlgParams) {
			return new TElBuiltInSymmetricCryptoKey(CryptoProvider,AlgOID,AlgParams);
		}
		
		public override object @new(SBCryptoProv.TElCustomCryptoProvider CryptoProvider) {
			return new TElBuiltInSymmetricCryptoKey(CryptoProvider);
		}
	}
}
}
