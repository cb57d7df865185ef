using System;
using SBRDN;
using SBUtils;
using SBCryptoProv;

namespace SBPublicKeyCrypto
{
	/// <summary>
	/// ECDSA signing and verification over a crypto provider, with the hash of the signature
	/// algorithm it was made for (SHA-256 by default). Signatures are detached and DER-encoded
	/// (SEQUENCE { r, s }); ECDSA has no encryption.
	/// </summary>
	public class TElECDSAPublicKeyCrypto : TElPublicKeyCrypto
	{
		private const int EcdsaAlgorithm = 29701;

		protected internal byte[] FOID;
		protected internal byte[] FSpool;

		public class MetaClass : TElPublicKeyCrypto.MetaClass
		{
			internal static readonly TElECDSAPublicKeyCrypto.MetaClass instance = new TElECDSAPublicKeyCrypto.MetaClass();

			protected internal MetaClass() { }

			public static TElECDSAPublicKeyCrypto.MetaClass Instance
			{
				get { return instance; }
			}

			public override System.Type ActualType
			{
				get { return typeof(TElECDSAPublicKeyCrypto); }
			}

			public override object @new()
			{
				return new TElECDSAPublicKeyCrypto();
			}

			public override object @new(TElCustomCryptoProvider CryptoProvider)
			{
				return new TElECDSAPublicKeyCrypto(CryptoProvider);
			}

			public override object @new(int Alg, [System.Runtime.InteropServices.OptionalAttribute, System.Runtime.InteropServices.DefaultParameterValue(null)] TElCustomCryptoProvider CryptoProvider)
			{
				return new TElECDSAPublicKeyCrypto(Alg, CryptoProvider);
			}

			public override object @new(byte[] OID, [System.Runtime.InteropServices.OptionalAttribute, System.Runtime.InteropServices.DefaultParameterValue(null)] TElCustomCryptoProvider CryptoProvider)
			{
				return new TElECDSAPublicKeyCrypto(OID, CryptoProvider);
			}

			protected internal override string GetDescription()
			{
				return "Implements ECDSA signing functionality";
			}

			protected internal override string GetName()
			{
				return "ECDSA";
			}

			protected internal override bool IsAlgorithmSupported(byte[] OID)
			{
				return (SBConstants.__Global.GetPKAlgorithmByOID(OID) == 21) || (SBConstants.__Global.GetAlgorithmByOID(OID, true) == EcdsaAlgorithm)
					|| ((SBConstants.__Global.GetSigAlgorithmByOID(OID) >= 15) && (SBConstants.__Global.GetSigAlgorithmByOID(OID) <= 19));
			}

			protected internal override bool IsAlgorithmSupported(int Alg)
			{
				return (Alg == EcdsaAlgorithm) || (Alg == 21) || ((Alg >= 15) && (Alg <= 19));
			}
		}

		public TElECDSAPublicKeyCrypto(byte[] OID, [System.Runtime.InteropServices.OptionalAttribute, System.Runtime.InteropServices.DefaultParameterValue(null)] TElCustomCryptoProvider CryptoProvider)
			: base(CryptoProvider)
		{
			if (!MetaClass.instance.IsAlgorithmSupported(OID))
				throw new EElPublicKeyCryptoError(string.Format("Unsupported algorithm: {0}", SBStrUtils.__Global.OIDToStr(OID)));
			FOID = OID;
			int Sig = SBConstants.__Global.GetSigAlgorithmByOID(OID);
			FHashAlg = ((Sig >= 15) && (Sig <= 19)) ? SBConstants.__Global.GetHashAlgorithmBySigAlgorithm(Sig) : SBConstants.__Global.SB_ALGORITHM_DGST_SHA256;
		}

		public TElECDSAPublicKeyCrypto(int Alg, [System.Runtime.InteropServices.OptionalAttribute, System.Runtime.InteropServices.DefaultParameterValue(null)] TElCustomCryptoProvider CryptoProvider)
			: this(SBConstants.__Global.GetOIDByPKAlgorithm(21), CryptoProvider)
		{
			if (!MetaClass.instance.IsAlgorithmSupported(Alg))
				throw new EElPublicKeyCryptoError(string.Format("Unsupported algorithm: {0}", Alg));
			if ((Alg >= 15) && (Alg <= 19))
				FHashAlg = SBConstants.__Global.GetHashAlgorithmBySigAlgorithm(Alg);
		}

		public TElECDSAPublicKeyCrypto(TElCustomCryptoProvider CryptoProvider) : this(SBConstants.__Global.GetOIDByPKAlgorithm(21), CryptoProvider)
		{
		}

		public TElECDSAPublicKeyCrypto() : this((TElCustomCryptoProvider)null)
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
			if (!(Material is TElECKeyMaterial))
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
			if (!(FKeyMaterial is TElECKeyMaterial) || !FKeyMaterial.SecretKey)
				throw new EElPublicKeyCryptoError("Bad key material");
			if (!Detached)
				throw new EElPublicKeyCryptoError("Only detached signatures are supported");
			SBUtils.__Global.SetLength(ref FSpool, 0);
			((TElECKeyMaterial)FKeyMaterial).HashAlgorithm = FHashAlg;
			TElRelativeDistinguishedName Params = new TElRelativeDistinguishedName();
			try
			{
				AdjustContextProps(Params);
				FContext = GetSuitableCryptoProvider().SignInit(EcdsaAlgorithm, FKeyMaterial.FKey, Detached, Params, null, null);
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
			if (!(FKeyMaterial is TElECKeyMaterial) || !FKeyMaterial.PublicKey)
				throw new EElPublicKeyCryptoError("Bad key material");
			SBUtils.__Global.SetLength(ref FSpool, 0);
			((TElECKeyMaterial)FKeyMaterial).HashAlgorithm = FHashAlg;
			TElRelativeDistinguishedName Params = new TElRelativeDistinguishedName();
			try
			{
				AdjustContextProps(Params);
				FContext = GetSuitableCryptoProvider().VerifyInit(EcdsaAlgorithm, FKeyMaterial.FKey, Signature, Index, SigSize, Params, null, null);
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
		/// A DER signature holds two integers no longer than the group order, each with a tag, a
		/// length and possibly a leading zero byte.
		/// </summary>
		protected internal override int EstimateOutputSize(byte[] InBuffer, int InIndex, int InSize, TSBPublicKeyOperation Operation)
		{
			if (!(KeyMaterial is TElECKeyMaterial))
				throw new EElPublicKeyCryptoError("Bad key material");
			if ((Operation == TSBPublicKeyOperation.pkoEncrypt) || (Operation == TSBPublicKeyOperation.pkoDecrypt) || (Operation == TSBPublicKeyOperation.pkoSign) || (Operation == TSBPublicKeyOperation.pkoVerify))
				throw new EElPublicKeyCryptoError("Unsupported operation");
			int QBytes = (KeyMaterial.Bits + 7) >> 3;
			if (QBytes == 0)
				QBytes = 66;
			return 2 * (QBytes + 3) + 4;
		}

		/// <summary>
		/// The DER SEQUENCE { r, s } of R and S (big-endian); with too small a SigSize, only the
		/// size needed comes back.
		/// </summary>
		public void EncodeSignature(byte[] R, int RIndex, int RSize, byte[] S, int SIndex, int SSize, ref byte[] Sig, int SigIndex, ref int SigSize)
		{
			byte[] Der = SBASN1.__Global.WriteSequence(new byte[][] {
				SBASN1.__Global.WriteInteger(SBUtils.__Global.CloneBuffer(R, RIndex, RSize), 2),
				SBASN1.__Global.WriteInteger(SBUtils.__Global.CloneBuffer(S, SIndex, SSize), 2) });
			if ((Sig == null) || (SigSize < Der.Length))
			{
				SigSize = Der.Length;
				return;
			}
			SBUtils.__Global.Move(Der, 0, Sig, SigIndex, Der.Length);
			SigSize = Der.Length;
		}

		/// <summary>
		/// R and S of a DER signature, without sign bytes; with too small a buffer, only the sizes
		/// needed come back.
		/// </summary>
		public void DecodeSignature(byte[] Sig, int SigIndex, int SigSize, ref byte[] R, int RIndex, ref int RSize, ref byte[] S, int SIndex, ref int SSize)
		{
			SBASN1Tree.TElASN1ConstrainedTag Tag = new SBASN1Tree.TElASN1ConstrainedTag();
			try
			{
				if (!Tag.LoadFromBuffer(SBUtils.__Global.CloneBuffer(Sig, SigIndex, SigSize)) || (Tag.Count != 1) || !Tag.GetField(0).CheckType(0x30, true))
					throw new EElPublicKeyCryptoError("Invalid signature");
				SBASN1Tree.TElASN1ConstrainedTag Seq = (SBASN1Tree.TElASN1ConstrainedTag)Tag.GetField(0);
				if ((Seq.Count != 2) || !Seq.GetField(0).CheckType(2, false) || !Seq.GetField(1).CheckType(2, false))
					throw new EElPublicKeyCryptoError("Invalid signature");
				byte[] RV = SBUtils.__Global.TrimParam(((SBASN1Tree.TElASN1SimpleTag)Seq.GetField(0)).Content);
				byte[] SV = SBUtils.__Global.TrimParam(((SBASN1Tree.TElASN1SimpleTag)Seq.GetField(1)).Content);
				if ((R == null) || (S == null) || (RSize < RV.Length) || (SSize < SV.Length))
				{
					RSize = RV.Length;
					SSize = SV.Length;
					return;
				}
				SBUtils.__Global.Move(RV, 0, R, RIndex, RV.Length);
				SBUtils.__Global.Move(SV, 0, S, SIndex, SV.Length);
				RSize = RV.Length;
				SSize = SV.Length;
			}
			finally
			{
				Tag.Dispose();
			}
		}

		public override TElPublicKeyCrypto.MetaClass GetMetaClass()
		{
			return TElECDSAPublicKeyCrypto.MetaClass.instance;
		}
	}
}
