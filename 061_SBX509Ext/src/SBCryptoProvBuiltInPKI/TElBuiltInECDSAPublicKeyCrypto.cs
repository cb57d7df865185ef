using System;
using System.Runtime.InteropServices;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Signers;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;
using SBCryptoProv;
using SBCryptoProvBuiltIn;
using SBCryptoProvBuiltInHash;

namespace SBCryptoProvBuiltInPKI
{
	/// <summary>
	/// Built-in ECDSA over a TElBuiltInECCryptoKey: the input (or its hash, with the key's hash
	/// algorithm, SHA-256 by default) is signed into the DER SEQUENCE { r, s }.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
	public class TElBuiltInECDSAPublicKeyCrypto : TElBuiltInPublicKeyCrypto
	{
		private const int SB_ALGORITHM_UNKNOWN = 32767;
		private const int SB_ALGORITHM_HASH_SHA256 = 28932;
		private const int SB_ALGORITHM_PK_ECDSA = 29701;
		private const int SB_VR_INVALID_SIGNATURE = 1;

		protected internal byte[] FSpool;
		protected internal byte[] FSignature;
		protected internal TElBuiltInHashFunction FHashFunction;

		public TElBuiltInECDSAPublicKeyCrypto() : base()
		{
		}

		protected internal int GetUsedHashFunction()
		{
			int i = SBConstants.__Global.GetHashAlgorithmByOID(FKeyMaterial.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_HASH_ALGORITHM, SBUtils.__Global.EmptyBuffer));
			return i == SB_ALGORITHM_UNKNOWN ? SB_ALGORITHM_HASH_SHA256 : i;
		}

		protected override bool GetSupportsEncryption()
		{
			return false;
		}

		protected override bool GetSupportsSigning()
		{
			return true;
		}

		protected override void SetKeyMaterial(TElCustomCryptoKey Material)
		{
			if (!(Material is TElBuiltInECCryptoKey))
				throw new EElBuiltInCryptoProviderError("Bad key material");
			FKeyMaterial = Material;
		}

		void Start()
		{
			FSpool = SBUtils.__Global.EmptyBuffer;
			FHashFunction = FInputIsHash ? null : new TElBuiltInHashFunction(GetUsedHashFunction(), null);
		}

		void Feed(byte[] Buffer, int Index, int Size)
		{
			if (FHashFunction != null)
				FHashFunction.Update(Buffer, Index, Size);
			else
				FSpool = SBUtils.__Global.SBConcatArrays(FSpool, SBUtils.__Global.CloneBuffer(Buffer, Index, Size));
		}

		byte[] Digest()
		{
			byte[] Result = FHashFunction != null ? FHashFunction.Finish() : FSpool;
			FHashFunction = null;
			FSpool = null;
			return Result ?? SBUtils.__Global.EmptyBuffer;
		}

		public override void SignInit(bool Detached)
		{
			if (!FKeyMaterial.IsSecret)
				throw new EElBuiltInCryptoProviderError("Bad key material");
			Start();
		}

		public override void SignUpdate(byte[] Buffer, int Index, int Size)
		{
			Feed(Buffer, Index, Size);
		}

		public override void SignFinal(ref byte[] Buffer, int StartIndex, ref int Size)
		{
			if (!FFinished)
			{
				ECDsaSigner Signer = new ECDsaSigner();
				Signer.Init(true, new ParametersWithRandom(((TElBuiltInECCryptoKey)FKeyMaterial).PrivateParameters(), new SecureRandom()));
				BigInteger[] RS = Signer.GenerateSignature(Digest());
				byte[] Sig = new Org.BouncyCastle.Asn1.DerSequence(new Org.BouncyCastle.Asn1.DerInteger(RS[0]), new Org.BouncyCastle.Asn1.DerInteger(RS[1])).GetDerEncoded();
				WriteToOutput(Sig, 0, Sig.Length);
				FFinished = true;
			}
			if (!FOutputIsStream) if (Buffer == null) Size = ((FOutput != null) ? (FOutput).Length : 0); else {
				if (Size >= ((FOutput != null) ? (FOutput).Length : 0)) {
					Size = ((FOutput) != null ? (FOutput).Length : 0);
					SBUtils.__Global.Move(FOutput, 0, Buffer, StartIndex, Size);
				} else throw new EElBuiltInCryptoProviderError("Buffer too small");
			}
		}

		public override void VerifyInit(bool Detached, byte[] Signature, int Index, int SigSize)
		{
			if (!FKeyMaterial.IsPublic)
				throw new EElBuiltInCryptoProviderError("Bad key material");
			FSignature = SBUtils.__Global.CloneBuffer(Signature, Index, SigSize);
			Start();
		}

		public override void VerifyUpdate(byte[] Buffer, int Index, int Size)
		{
			Feed(Buffer, Index, Size);
		}

		/// <summary>
		/// 0 for a good signature, SB_VR_INVALID_SIGNATURE for a bad or unreadable one.
		/// </summary>
		public override int VerifyFinal()
		{
			if (!FKeyMaterial.IsPublic)
				throw new EElBuiltInCryptoProviderError("Bad key material");
			byte[] Hash = Digest();
			try
			{
				Org.BouncyCastle.Asn1.Asn1Sequence Seq = Org.BouncyCastle.Asn1.Asn1Sequence.GetInstance(Org.BouncyCastle.Asn1.Asn1Object.FromByteArray(FSignature));
				if (Seq.Count != 2)
					return SB_VR_INVALID_SIGNATURE;
				ECDsaSigner Signer = new ECDsaSigner();
				Signer.Init(false, ((TElBuiltInECCryptoKey)FKeyMaterial).PublicParameters());
				return Signer.VerifySignature(Hash, Org.BouncyCastle.Asn1.DerInteger.GetInstance(Seq[0]).Value, Org.BouncyCastle.Asn1.DerInteger.GetInstance(Seq[1]).Value) ? 0 : SB_VR_INVALID_SIGNATURE;
			}
			catch (Exception)
			{
				return SB_VR_INVALID_SIGNATURE;
			}
		}

		/// <summary>
		/// A DER pair of integers no longer than the group order, with their tags, lengths and
		/// sign bytes.
		/// </summary>
		public override long EstimateOutputSize(byte[] InBuffer, long InIndex, long InSize, TSBBuiltInPublicKeyOperation Operation)
		{
			if ((Operation != TSBBuiltInPublicKeyOperation.pkoSign) && (Operation != TSBBuiltInPublicKeyOperation.pkoSignDetached))
				throw new EElBuiltInCryptoProviderError("Unsupported operation");
			return 2 * (((FKeyMaterial.Bits + 7) >> 3) + 3) + 4;
		}
	}
}
