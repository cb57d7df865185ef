using System;
using System.Runtime.InteropServices;
using SBCryptoProv;
using SBPKIAsync;

namespace SBCryptoProvBuiltInPKI
{
	/// <summary>
	/// A DSA key of the built-in provider: domain parameters P, Q, G, public Y and, for a
	/// secret key, X. The secret blob is the classic SEQUENCE { 0, P, Q, G, Y, X }; the public
	/// export is Y as an INTEGER. FToken carries a signing started through the async calculator.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElBuiltInDSACryptoKey : SBCryptoProvBuiltIn.TElBuiltInCryptoKey
	{
		internal byte[] FP;
		internal byte[] FQ;
		internal byte[] FG;
		internal byte[] FY;
		internal byte[] FX;
		internal bool FStrictValidation;
		internal byte[] FHashAlgorithm;
		internal TElPublicKeyComputationToken FToken;
		internal bool FReleaseToken;

		public TElBuiltInDSACryptoKey(TElCustomCryptoProvider CryptoProvider) : base(CryptoProvider)
		{
			Reset();
		}

		static int Len(byte[] A)
		{
			return A != null ? A.Length : 0;
		}

		protected override bool GetIsPublic()
		{
			return (Len(FP) > 0) && (Len(FQ) > 0) && (Len(FG) > 0) && (Len(FY) > 0);
		}

		protected override bool GetIsSecret()
		{
			return Len(FX) > 0;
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
		/// A key is valid when it has its parameters and, for a secret key, Y = G^X mod P.
		/// </summary>
		protected override bool GetIsValid()
		{
			if (!GetIsPublic()) return false;
			if (!GetIsSecret()) return true;
			System.Numerics.BigInteger P = Big(FP);
			return System.Numerics.BigInteger.ModPow(Big(FG), Big(FX), P) == Big(FY);
		}

		static System.Numerics.BigInteger Big(byte[] A)
		{
			byte[] R = new byte[Len(A) + 1];
			for (int i = 0; i < Len(A); i++) R[i] = A[A.Length - 1 - i];
			return new System.Numerics.BigInteger(R);
		}

		protected override int GetBits()
		{
			return SBUtils.__Global.TrimParam(FP).Length << 3;
		}

		protected override int GetAlgorithm()
		{
			return 29698;
		}

		protected override TElCustomCryptoKeyStorage GetKeyStorage()
		{
			return null;
		}

		public override void Reset()
		{
			FP = SBUtils.__Global.EmptyBuffer;
			FQ = SBUtils.__Global.EmptyBuffer;
			FG = SBUtils.__Global.EmptyBuffer;
			FY = SBUtils.__Global.EmptyBuffer;
			FX = SBUtils.__Global.EmptyBuffer;
			FHashAlgorithm = SBUtils.__Global.EmptyBuffer;
		}

		/// <summary>
		/// Bits is the size of P; the size of Q comes from SB_KEYPROP_DSA_QBITS in Params (0: 160
		/// bits up to a 1024-bit P, 256 above).
		/// </summary>
		public override void Generate(int Bits, SBRDN.TElRelativeDistinguishedName Params = null, SBUtils.TSBProgressFunc ProgressFunc = null, object ProgressData = null)
		{
			int QBits = 0;
			if (Params != null)
			{
				int Idx = Params.IndexOf(SBCryptoProv.__Global.SB_KEYPROP_DSA_QBITS);
				if (Idx >= 0) QBits = SBCryptoProvUtils.__Global.GetIntegerPropFromBuffer(Params.get_Values(Idx), 0);
			}
			if (QBits == 0) QBits = Bits <= 1024 ? 160 : 256;
			int PSize = 0, QSize = 0, GSize = 0, YSize = 0, XSize = 0;
			byte[] P = null, Q = null, G = null, Y = null, X = null;
			SBDSA.__Global.GenerateEx(Bits, QBits, ref P, ref PSize, ref Q, ref QSize, ref G, ref GSize, ref Y, ref YSize, ref X, ref XSize);
			P = new byte[PSize]; Q = new byte[QSize]; G = new byte[GSize]; Y = new byte[YSize]; X = new byte[XSize];
			if (!SBDSA.__Global.GenerateEx(Bits, QBits, ref P, ref PSize, ref Q, ref QSize, ref G, ref GSize, ref Y, ref YSize, ref X, ref XSize))
				throw new EElCryptoKeyError("Key generation failed");
			FP = SBUtils.__Global.TrimParam(SBUtils.__Global.CloneBuffer(P, 0, PSize));
			FQ = SBUtils.__Global.TrimParam(SBUtils.__Global.CloneBuffer(Q, 0, QSize));
			FG = SBUtils.__Global.TrimParam(SBUtils.__Global.CloneBuffer(G, 0, GSize));
			FY = SBUtils.__Global.TrimParam(SBUtils.__Global.CloneBuffer(Y, 0, YSize));
			FX = SBUtils.__Global.TrimParam(SBUtils.__Global.CloneBuffer(X, 0, XSize));
		}

		/// <summary>
		/// Takes Y, as a DER INTEGER or as its bare bytes; the domain parameters are set through
		/// SetKeyProp.
		/// </summary>
		public override void ImportPublic(byte[] Buffer, int StartIndex, int Size, SBRDN.TElRelativeDistinguishedName Params = null)
		{
			byte[] Data = SBUtils.__Global.CloneBuffer(Buffer, StartIndex, Size);
			if ((Size > 2) && (Data[0] == 2) && (Data[1] == Size - 2))
				Data = SBUtils.__Global.CloneBuffer(Data, 2, Size - 2);
			if (Data.Length == 0) throw new EElCryptoKeyError("Invalid public key");
			FY = SBUtils.__Global.TrimParam(Data);
			FX = SBUtils.__Global.EmptyBuffer;
		}

		public override void ImportSecret(byte[] Buffer, int StartIndex, int Size, SBRDN.TElRelativeDistinguishedName Params = null)
		{
			byte[] Data = SBUtils.__Global.CloneBuffer(Buffer, StartIndex, Size);
			byte[] P = new byte[Size], Q = new byte[Size], G = new byte[Size], Y = new byte[Size], X = new byte[Size];
			int PSize = Size, QSize = Size, GSize = Size, YSize = Size, XSize = Size;
			if (!SBDSA.__Global.DecodePrivateKey(Data, P, ref PSize, ref Q, ref QSize, ref G, ref GSize, ref Y, ref YSize, ref X, ref XSize) || (PSize <= 0) || (XSize <= 0))
				throw new EElCryptoKeyError("Invalid secret key");
			FP = SBUtils.__Global.TrimParam(SBUtils.__Global.CloneBuffer(P, 0, PSize));
			FQ = SBUtils.__Global.TrimParam(SBUtils.__Global.CloneBuffer(Q, 0, QSize));
			FG = SBUtils.__Global.TrimParam(SBUtils.__Global.CloneBuffer(G, 0, GSize));
			FY = SBUtils.__Global.TrimParam(SBUtils.__Global.CloneBuffer(Y, 0, YSize));
			FX = SBUtils.__Global.TrimParam(SBUtils.__Global.CloneBuffer(X, 0, XSize));
		}

		/// <summary>
		/// Size 0 asks for the length; otherwise Size must hold the blob and gets its length.
		/// </summary>
		static void Put(byte[] Blob, ref byte[] Buffer, int StartIndex, ref int Size)
		{
			if (Size == 0)
			{
				Size = Blob.Length;
				return;
			}
			if (Size < Blob.Length) throw new EElCryptoKeyError("Buffer too small");
			Size = Blob.Length;
			SBUtils.__Global.Move(Blob, 0, Buffer, StartIndex, Size);
		}

		public override void ExportPublic(ref byte[] Buffer, int StartIndex, ref int Size, SBRDN.TElRelativeDistinguishedName Params = null)
		{
			Put(SBASN1.__Global.WriteInteger(FY, 2), ref Buffer, StartIndex, ref Size);
		}

		public override void ExportSecret(ref byte[] Buffer, int StartIndex, ref int Size, SBRDN.TElRelativeDistinguishedName Params = null)
		{
			if (!GetIsSecret()) throw new EElCryptoKeyError("No secret key");
			byte[] Blob = null;
			int BlobSize = 0;
			SBDSA.__Global.EncodePrivateKey(FP, FQ, FG, FY, FX, ref Blob, ref BlobSize);
			Blob = new byte[BlobSize];
			if (!SBDSA.__Global.EncodePrivateKey(FP, FQ, FG, FY, FX, ref Blob, ref BlobSize))
				throw new EElCryptoKeyError("Invalid secret key");
			Put(SBUtils.__Global.CloneBuffer(Blob, 0, BlobSize), ref Buffer, StartIndex, ref Size);
		}

		public override TElCustomCryptoKey Clone(SBRDN.TElRelativeDistinguishedName Params = null)
		{
			TElBuiltInDSACryptoKey Result = (TElBuiltInDSACryptoKey)ClonePublic(Params);
			Result.FX = FX;
			return Result;
		}

		public override TElCustomCryptoKey ClonePublic(SBRDN.TElRelativeDistinguishedName Params = null)
		{
			TElBuiltInDSACryptoKey Result = new TElBuiltInDSACryptoKey(FCryptoProvider);
			Result.FP = FP;
			Result.FQ = FQ;
			Result.FG = FG;
			Result.FY = FY;
			Result.FStrictValidation = FStrictValidation;
			Result.FHashAlgorithm = FHashAlgorithm;
			return Result;
		}

		public override void ClearPublic()
		{
			Reset();
		}

		public override void ClearSecret()
		{
			FX = SBUtils.__Global.EmptyBuffer;
		}

		public override byte[] GetKeyProp(byte[] PropID, byte[] Default = null)
		{
			if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_DSA_P)) return FP;
			if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_DSA_Q)) return FQ;
			if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_DSA_G)) return FG;
			if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_DSA_Y)) return FY;
			if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_DSA_X)) return FX;
			if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_DSA_QBITS))
				return SBCryptoProvUtils.__Global.GetBufferFromInteger(SBUtils.__Global.TrimParam(FQ).Length << 3);
			if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_DSA_STRICT_VALIDATION))
				return SBCryptoProvUtils.__Global.GetBufferFromBool(FStrictValidation);
			if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_HASH_ALGORITHM) && (Len(FHashAlgorithm) > 0))
				return FHashAlgorithm;
			return Default;
		}

		public override void SetKeyProp(byte[] PropID, byte[] Value)
		{
			byte[] V = SBUtils.__Global.TrimParam(SBUtils.__Global.CloneArray(Value));
			if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_DSA_P)) FP = V;
			else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_DSA_Q)) FQ = V;
			else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_DSA_G)) FG = V;
			else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_DSA_Y)) FY = V;
			else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_DSA_X)) FX = V;
			else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_DSA_STRICT_VALIDATION))
				FStrictValidation = SBCryptoProvUtils.__Global.GetBoolFromBuffer(Value, false);
			else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_HASH_ALGORITHM))
				FHashAlgorithm = SBUtils.__Global.CloneArray(Value);
		}
	}
}
