using System;
using System.Runtime.InteropServices;
using SBCryptoProv;

namespace SBCryptoProvBuiltInHash
{
	/// <summary>
	/// The secret of an HMAC in the built-in provider: only Value, which the hash function pads
	/// or hashes to its block size.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElBuiltInMACKey : SBCryptoProvBuiltIn.TElBuiltInCryptoKey
	{
		public TElBuiltInMACKey(TElCustomCryptoProvider CryptoProvider) : base(CryptoProvider)
		{
			FValue = SBUtils.__Global.EmptyBuffer;
		}

		protected override bool GetIsPublic() { return false; }
		protected override bool GetIsSecret() { return true; }
		protected override bool GetIsExportable() { return true; }
		protected override bool GetIsPersistent() { return false; }
		protected override bool GetIsValid() { return true; }
		protected override int GetBits() { return (FValue != null ? FValue.Length : 0) << 3; }
		protected override int GetAlgorithm() { return 29448; }
		protected override TElCustomCryptoKeyStorage GetKeyStorage() { return null; }

		public override void Reset()
		{
			FValue = SBUtils.__Global.EmptyBuffer;
		}

		/// <summary>
		/// A random key of Bits bits.
		/// </summary>
		public override void Generate(int Bits, SBRDN.TElRelativeDistinguishedName Params = null, SBUtils.TSBProgressFunc ProgressFunc = null, object ProgressData = null)
		{
			FValue = new byte[Bits >> 3];
			SBRandom.__Global.SBRndGenerate(FValue, 0, FValue.Length);
		}

		public override void ImportPublic(byte[] Buffer, int StartIndex, int Size, SBRDN.TElRelativeDistinguishedName Params = null)
		{
			throw new EElCryptoKeyError("Unsupported operation");
		}

		public override void ImportSecret(byte[] Buffer, int StartIndex, int Size, SBRDN.TElRelativeDistinguishedName Params = null)
		{
			FValue = SBUtils.__Global.CloneBuffer(Buffer, StartIndex, Size);
		}

		public override void ExportPublic(ref byte[] Buffer, int StartIndex, ref int Size, SBRDN.TElRelativeDistinguishedName Params = null)
		{
			throw new EElCryptoKeyError("Unsupported operation");
		}

		/// <summary>
		/// Size 0 asks for the length; otherwise Size must hold the key and gets its length.
		/// </summary>
		public override void ExportSecret(ref byte[] Buffer, int StartIndex, ref int Size, SBRDN.TElRelativeDistinguishedName Params = null)
		{
			int L = FValue != null ? FValue.Length : 0;
			if (Size == 0) { Size = L; return; }
			if (Size < L) throw new EElCryptoKeyError("Buffer too small");
			Size = L;
			SBUtils.__Global.Move(FValue, 0, Buffer, StartIndex, L);
		}

		public override TElCustomCryptoKey Clone(SBRDN.TElRelativeDistinguishedName Params = null)
		{
			TElBuiltInMACKey Result = new TElBuiltInMACKey(FCryptoProvider);
			Result.FValue = SBUtils.__Global.CloneArray(FValue);
			return Result;
		}

		public override TElCustomCryptoKey ClonePublic(SBRDN.TElRelativeDistinguishedName Params = null)
		{
			throw new EElCryptoKeyError("Unsupported operation");
		}

		public override void ClearPublic() { }

		public override void ClearSecret()
		{
			FValue = SBUtils.__Global.EmptyBuffer;
		}

		public override byte[] GetKeyProp(byte[] PropID, byte[] Default = null)
		{
			return Default;
		}

		public override void SetKeyProp(byte[] PropID, byte[] Value)
		{
		}
	}
}
