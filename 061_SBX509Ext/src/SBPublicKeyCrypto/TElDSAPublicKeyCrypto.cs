using System;
using SBRDN;
using SBUtils;
using SBCryptoProv;

namespace SBPublicKeyCrypto
{
	/// <summary>
	/// DSA (FIPS 186) signing and verification over a crypto provider. Signatures are detached
	/// and DER-encoded (SEQUENCE { r, s }); DSA has no encryption.
	/// </summary>
	public partial class TElDSAPublicKeyCrypto : TElPublicKeyCrypto
	{
		private const int DsaAlgorithm = 29698;

		protected internal byte[] FOID;
		protected internal byte[] FSpool;

		public class MetaClass : TElPublicKeyCrypto.MetaClass
		{
			internal static readonly TElDSAPublicKeyCrypto.MetaClass instance = new TElDSAPublicKeyCrypto.MetaClass();

			protected internal MetaClass() { }

			public static TElDSAPublicKeyCrypto.MetaClass Instance
			{
				get { return instance; }
			}

			public override System.Type ActualType
			{
				get { return typeof(TElDSAPublicKeyCrypto); }
			}

			public override object @new()
			{
				return new TElDSAPublicKeyCrypto();
			}

			public override object @new(TElCustomCryptoProvider CryptoProvider)
			{
				return new TElDSAPublicKeyCrypto(CryptoProvider);
			}

			public override object @new(int Alg, [System.Runtime.InteropServices.OptionalAttribute, System.Runtime.InteropServices.DefaultParameterValue(null)] TElCustomCryptoProvider CryptoProvider)
			{
				return new TElDSAPublicKeyCrypto(Alg, CryptoProvider);
			}

			public override object @new(byte[] OID, [System.Runtime.InteropServices.OptionalAttribute, System.Runtime.InteropServices.DefaultParameterValue(null)] TElCustomCryptoProvider CryptoProvider)
			{
				return new TElDSAPublicKeyCrypto(OID, CryptoProvider);
			}

			protected internal override string GetDescription()
			{
				return "Implements base DSA signing functionality";
			}

			protected internal override string GetName()
			{
				return "DSA";
			}

			protected internal override bool IsAlgorithmSupported(byte[] OID)
			{
				return SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_DSA)
					|| SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_DSA_SHA1);
			}

			protected internal override bool IsAlgorithmSupported(int Alg)
			{
				return SBConstants.__Global.NormalizeAlgorithmConstant(Alg) == DsaAlgorithm;
			}
		}

		public TElDSAPublicKeyCrypto(byte[] OID, [System.Runtime.InteropServices.OptionalAttribute, System.Runtime.InteropServices.DefaultParameterValue(null)] TElCustomCryptoProvider CryptoProvider)
			: base(CryptoProvider)
		{
			if (!MetaClass.instance.IsAlgorithmSupported(OID))
				throw new EElPublicKeyCryptoError(string.Format("Unsupported algorithm: {0}", SBStrUtils.__Global.OIDToStr(OID)));
			FOID = OID;
			FHashAlg = SBConstants.__Global.SB_ALGORITHM_DGST_SHA1;
		}

		public TElDSAPublicKeyCrypto(int Alg, [System.Runtime.InteropServices.OptionalAttribute, System.Runtime.InteropServices.DefaultParameterValue(null)] TElCustomCryptoProvider CryptoProvider)
			: this((byte[])SBConstants.__Global.SB_OID_DSA, CryptoProvider)
		{
			if (!MetaClass.instance.IsAlgorithmSupported(Alg))
				throw new EElPublicKeyCryptoError(string.Format("Unsupported algorithm: {0}", Alg));
		}

		public TElDSAPublicKeyCrypto(TElCustomCryptoProvider CryptoProvider) : this((byte[])SBConstants.__Global.SB_OID_DSA, CryptoProvider)
		{
		}

		public TElDSAPublicKeyCrypto() : this((TElCustomCryptoProvider)null)
		{
		}

		protected internal override bool GetSupportsEncryption()
		{
			return false;
		}

		protected internal override bool GetSupportsSigning()
		{
			return true;
		}

		protected internal override void SetKeyMaterial(TElPublicKeyMaterial Material)
		{
			if (FBusy)
				return;
			if (!(Material is TElDSAKeyMaterial))
				throw new EElPublicKeyCryptoError("Bad key material");
			FKeyMaterial = Material;
		}

		protected internal override void AdjustContextProps(TElRelativeDistinguishedName Params)
		{
			base.AdjustContextProps(Params);
			Params.Add(SBCryptoProv.__Global.SB_CTXPROP_HASH_ALGORITHM, SBConstants.__Global.GetOIDByHashAlgorithm(FHashAlg));
		}

		protected internal override void SignInit(bool Detached)
		{
			if (!(FKeyMaterial is TElDSAKeyMaterial) || !FKeyMaterial.SecretKey)
				throw new EElPublicKeyCryptoError("Bad key material");
			if (!Detached)
				throw new EElPublicKeyCryptoError("Only detached signatures are supported");
			SBUtils.__Global.SetLength(ref FSpool, 0);
			TElRelativeDistinguishedName Params = new TElRelativeDistinguishedName();
			try
			{
				AdjustContextProps(Params);
				FContext = GetSuitableCryptoProvider().SignInit(DsaAlgorithm, FKeyMaterial.FKey, Detached, Params, null, null);
			}
			finally
			{
				Params.Dispose();
			}
		}

		/// <summary>
		/// Runs one provider step twice: first for the size, then into the spool.
		/// </summary>
		private void Spool(bool Final, bool Verify, byte[] Buffer, int Index, int Size)
		{
			TElCustomCryptoProvider Provider = GetSuitableCryptoProvider();
			byte[] Tmp = null;
			int TmpLen = 0;
			int OutLen = (FSpool != null) ? FSpool.Length : 0;
			if (Final)
				Provider.SignFinal(FContext, ref Tmp, 0, ref TmpLen, null, null, null);
			else if (Verify)
				Provider.VerifyUpdate(FContext, Buffer, Index, Size, ref Tmp, 0, ref TmpLen, null, null, null);
			else
				Provider.SignUpdate(FContext, Buffer, Index, Size, ref Tmp, 0, ref TmpLen, null, null, null);
			SBUtils.__Global.SetLength(ref FSpool, OutLen + TmpLen);
			if (Final)
				Provider.SignFinal(FContext, ref FSpool, OutLen, ref TmpLen, null, null, null);
			else if (Verify)
				Provider.VerifyUpdate(FContext, Buffer, Index, Size, ref FSpool, OutLen, ref TmpLen, null, null, null);
			else
				Provider.SignUpdate(FContext, Buffer, Index, Size, ref FSpool, OutLen, ref TmpLen, null, null, null);
			SBUtils.__Global.SetLength(ref FSpool, OutLen + TmpLen);
		}

		protected internal override void SignUpdate(byte[] Buffer, int Index, int Size)
		{
			Spool(false, false, Buffer, Index, Size);
		}

		protected internal override void SignFinal()
		{
			Spool(true, false, null, 0, 0);
			WriteToOutput(FSpool, 0, (FSpool != null) ? FSpool.Length : 0);
			FContext.CryptoProvider.ReleaseCryptoContext(ref FContext);
		}

		protected internal override void VerifyInit(bool Detached, byte[] Signature, int Index, int SigSize)
		{
			if (!(FKeyMaterial is TElDSAKeyMaterial) || !FKeyMaterial.PublicKey)
				throw new EElPublicKeyCryptoError("Bad key material");
			SBUtils.__Global.SetLength(ref FSpool, 0);
			TElRelativeDistinguishedName Params = new TElRelativeDistinguishedName();
			try
			{
				AdjustContextProps(Params);
				FContext = GetSuitableCryptoProvider().VerifyInit(DsaAlgorithm, FKeyMaterial.FKey, Signature, Index, SigSize, Params, null, null);
			}
			finally
			{
				Params.Dispose();
			}
		}

		protected internal override void VerifyUpdate(byte[] Buffer, int Index, int Size)
		{
			Spool(false, true, Buffer, Index, Size);
		}

		protected internal override TSBPublicKeyVerificationResult VerifyFinal()
		{
			TElCustomCryptoProvider Provider = GetSuitableCryptoProvider();
			byte[] Tmp = null;
			int TmpLen = 0;
			TSBPublicKeyVerificationResult Result;
			// The first call only sizes the output; the second one verifies.
			Provider.VerifyFinal(FContext, ref Tmp, 0, ref TmpLen, null, null, null);
			Tmp = new byte[System.Math.Max(TmpLen, 1)];
			switch (Provider.VerifyFinal(FContext, ref Tmp, 0, ref TmpLen, null, null, null))
			{
				case 0: Result = TSBPublicKeyVerificationResult.pkvrSuccess; break;
				case 1: Result = TSBPublicKeyVerificationResult.pkvrInvalidSignature; break;
				case 2: Result = TSBPublicKeyVerificationResult.pkvrKeyNotFound; break;
				default: Result = TSBPublicKeyVerificationResult.pkvrFailure; break;
			}
			FContext.CryptoProvider.ReleaseCryptoContext(ref FContext);
			return Result;
		}

		/// <summary>
		/// A DER signature holds two integers no longer than the group order Q, each with a tag, a
		/// length and possibly a leading zero byte.
		/// </summary>
		protected internal override int EstimateOutputSize(byte[] InBuffer, int InIndex, int InSize, TSBPublicKeyOperation Operation)
		{
			if (!(KeyMaterial is TElDSAKeyMaterial))
				throw new EElPublicKeyCryptoError("Bad key material");
			if ((Operation == TSBPublicKeyOperation.pkoEncrypt) || (Operation == TSBPublicKeyOperation.pkoDecrypt) || (Operation == TSBPublicKeyOperation.pkoSign) || (Operation == TSBPublicKeyOperation.pkoVerify))
				throw new EElPublicKeyCryptoError("Unsupported operation");
			int QBytes = ((TElDSAKeyMaterial)KeyMaterial).QBits >> 3;
			if (QBytes == 0)
				QBytes = 32;
			return 2 * (QBytes + 3) + 4;
		}

		public override TElPublicKeyCrypto.MetaClass GetMetaClass()
		{
			return TElDSAPublicKeyCrypto.MetaClass.instance;
		}
	
		/// <summary>
		/// R and S of a DER signature; they are written only when both fit, and RSize and SSize
		/// always come back as the lengths.
		/// </summary>
		public void DecodeSignature(byte[] Sig, int SigIndex, int SigSize, ref byte[] R, int RIndex, ref int RSize, ref byte[] S, int SIndex, ref int SSize)
		{
			byte[] RV = new byte[SigSize], SV = new byte[SigSize];
			int RL = SigSize, SL = SigSize;
			if (!SBDSA.__Global.DecodeSignature(SBUtils.__Global.CloneBuffer(Sig, SigIndex, SigSize), ref RV, ref RL, ref SV, ref SL))
				throw new EElPublicKeyCryptoError("Invalid signature");
			if ((R != null) && (S != null) && (RL <= RSize) && (SL <= SSize))
			{
				SBUtils.__Global.Move(RV, 0, R, RIndex, RL);
				SBUtils.__Global.Move(SV, 0, S, SIndex, SL);
			}
			RSize = RL;
			SSize = SL;
		}
	}
}
