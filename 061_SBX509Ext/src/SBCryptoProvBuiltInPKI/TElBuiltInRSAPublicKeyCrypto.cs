using System;
using System.Runtime.InteropServices;
using SBUtils;
using SBCryptoProv;
using SBCryptoProvBuiltIn;
using SBCryptoProvBuiltInHash;
#pragma warning disable 1591
namespace SBCryptoProvBuiltInPKI
{
	/// <summary>
	/// Built-in RSA: PKCS#1 v1.5 and OAEP encryption, PKCS#1 v1.5 (with or without the DigestInfo
	/// prefix), SSL3 and PSS signatures, over the key's M, E and D and the SBRSA unit. Input is
	/// spooled (or hashed, for signatures over data) and handled in the Final call.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
	public class TElBuiltInRSAPublicKeyCrypto : TElBuiltInPublicKeyCrypto
	{
		private const int SB_ALGORITHM_UNKNOWN = 32767;
		private const int SB_ALGORITHM_HASH_SHA1 = 28929;
		private const int SB_ALGORITHM_HASH_MD5 = 28930;
		private const int SB_ALGORITHM_PK_RSA = 29697;
		private const int SB_ALGORITHM_MGF1 = 29953;
		private const int SB_VR_INVALID_SIGNATURE = 1;

		protected internal byte[] FOID;
		protected internal byte[] FSpool;
		protected internal byte[] FSignature;
		protected internal bool FDetached;
		protected internal TElBuiltInHashFunction FHashFunction;
		protected internal TElBuiltInHashFunction FHashFunction2;
		protected internal TSBBuiltInRSAPublicKeyCryptoType FCryptoType;
		protected internal bool FUseAlgorithmPrefix;
		protected internal int FHashAlgorithm;
		protected internal byte[] FHashFuncOID;
		protected internal int FSaltSize;
		protected internal int FTrailerField;
		protected internal int FMGFAlgorithm;

		public TElBuiltInRSAPublicKeyCrypto(byte[] OID) : base()
		{
			FOID = OID;
			FCryptoType = TSBBuiltInRSAPublicKeyCryptoType.rsapktPKCS1;
			FUseAlgorithmPrefix = true;
			FHashAlgorithm = SB_ALGORITHM_HASH_SHA1;
			FHashFuncOID = SBUtils.__Global.EmptyBuffer;
			FTrailerField = 1;
			FMGFAlgorithm = SB_ALGORITHM_MGF1;
			if (!(GetMetaClass() as MetaClass).IsAlgorithmSupported(OID))
				throw new EElBuiltInCryptoProviderError(String.Format("Unsupported algorithm ({0})", SBStrUtils.__Global.OIDToStr(OID)));
			if (SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_RSAOAEP))
				FCryptoType = TSBBuiltInRSAPublicKeyCryptoType.rsapktOAEP;
			else if (SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_RSAPSS))
				FCryptoType = TSBBuiltInRSAPublicKeyCryptoType.rsapktPSS;
		}

		public TElBuiltInRSAPublicKeyCrypto() : this(SBConstants.__Global.SB_OID_RSAENCRYPTION)
		{
		}

		protected override bool GetSupportsEncryption()
		{
			return true;
		}

		protected override bool GetSupportsSigning()
		{
			return true;
		}

		protected override void SetKeyMaterial(TElCustomCryptoKey Material)
		{
			if ((Material != null) && (Material.Algorithm != SB_ALGORITHM_PK_RSA)) throw new EElBuiltInCryptoProviderError("Bad key material");
			FKeyMaterial = Material;
		}

		protected override void Reset()
		{
			base.Reset();
			FSpool = null;
			FSignature = null;
		}

		byte[] KeyProp(byte[] ID)
		{
			return FKeyMaterial.GetKeyProp(ID, SBUtils.__Global.EmptyBuffer);
		}

		/// <summary>
		/// Length of the modulus in bytes, leading zero bytes left out.
		/// </summary>
		int ModulusSize()
		{
			byte[] M = KeyProp(SBCryptoProv.__Global.SB_KEYPROP_RSA_M);
			int i = 0;
			while ((i < M.Length) && (M[i] == 0)) i++;
			return M.Length - i;
		}

		/// <summary>
		/// Left-pads (or strips leading zeros from) a result so that it is exactly K bytes long.
		/// </summary>
		static byte[] FitTo(byte[] Buf, int Size, int K)
		{
			byte[] Result = new byte[K];
			int Skip = 0;
			while ((Size - Skip > K) && (Buf[Skip] == 0)) Skip++;
			Array.Copy(Buf, Skip, Result, K - (Size - Skip), Size - Skip);
			return Result;
		}

		void Spool(byte[] Buffer, int Index, int Size)
		{
			int OldSize = FSpool != null ? FSpool.Length : 0;
			SBUtils.__Global.SetLength(ref FSpool, OldSize + Size);
			SBUtils.__Global.Move(Buffer, Index, FSpool, OldSize, Size);
		}

		int UsedHashAlgorithm()
		{
			return FHashAlgorithm == SB_ALGORITHM_UNKNOWN ? SB_ALGORITHM_HASH_SHA1 : FHashAlgorithm;
		}

		void StartHash()
		{
			FSpool = SBUtils.__Global.EmptyBuffer;
			FHashFunction = null;
			FHashFunction2 = null;
			if (FInputIsHash) return;
			if (FCryptoType == TSBBuiltInRSAPublicKeyCryptoType.rsapktSSL3)
			{
				FHashFunction = new TElBuiltInHashFunction(SB_ALGORITHM_HASH_MD5, null);
				FHashFunction2 = new TElBuiltInHashFunction(SB_ALGORITHM_HASH_SHA1, null);
			}
			else
				FHashFunction = new TElBuiltInHashFunction(UsedHashAlgorithm(), null);
		}

		void UpdateHash(byte[] Buffer, int Index, int Size)
		{
			if (FHashFunction == null)
				Spool(Buffer, Index, Size);
			else
			{
				FHashFunction.Update(Buffer, Index, Size);
				if (FHashFunction2 != null) FHashFunction2.Update(Buffer, Index, Size);
			}
		}

		/// <summary>
		/// The hash that is signed: the spooled input when it is a hash already, else the digest
		/// (MD5 followed by SHA-1 in SSL3 mode).
		/// </summary>
		byte[] FinishHash()
		{
			byte[] Result;
			if (FHashFunction == null)
				Result = FSpool != null ? FSpool : SBUtils.__Global.EmptyBuffer;
			else
			{
				Result = FHashFunction.Finish();
				if (FHashFunction2 != null) Result = SBUtils.__Global.SBConcatArrays(Result, FHashFunction2.Finish());
			}
			FHashFunction = null;
			FHashFunction2 = null;
			FSpool = null;
			return Result;
		}

		/// <summary>
		/// DER DigestInfo: SEQUENCE { SEQUENCE { OID, NULL }, OCTET STRING Hash }.
		/// </summary>
		byte[] DigestInfo(byte[] Hash, bool WithNull)
		{
			byte[] OID = ((FHashFuncOID != null) && (FHashFuncOID.Length > 0)) ? FHashFuncOID : SBConstants.__Global.GetOIDByHashAlgorithm(UsedHashAlgorithm());
			byte[] AlgId = SBUtils.__Global.SBConcatArrays(new byte[] { 6, (byte)OID.Length }, OID);
			if (WithNull) AlgId = SBUtils.__Global.SBConcatArrays(AlgId, new byte[] { 5, 0 });
			AlgId = SBUtils.__Global.SBConcatArrays(new byte[] { 0x30, (byte)AlgId.Length }, AlgId);
			byte[] Body = SBUtils.__Global.SBConcatArrays(AlgId, SBUtils.__Global.SBConcatArrays(new byte[] { 4, (byte)Hash.Length }, Hash));
			return SBUtils.__Global.SBConcatArrays(new byte[] { 0x30, (byte)Body.Length }, Body);
		}

		bool UsesPrefix()
		{
			return FUseAlgorithmPrefix && (FCryptoType != TSBBuiltInRSAPublicKeyCryptoType.rsapktSSL3);
		}

		int UsedSaltSize()
		{
			return FSaltSize > 0 ? FSaltSize : SBConstants.__Global.GetDigestSizeBits(UsedHashAlgorithm()) >> 3;
		}

		public override void EncryptInit()
		{
			FSpool = SBUtils.__Global.EmptyBuffer;
		}

		public override void EncryptUpdate(byte[] Buffer, int Index, int Size)
		{
			Spool(Buffer, Index, Size);
		}

		public override void EncryptFinal()
		{
			byte[] M = KeyProp(SBCryptoProv.__Global.SB_KEYPROP_RSA_M);
			byte[] E = KeyProp(SBCryptoProv.__Global.SB_KEYPROP_RSA_E);
			byte[] Input = FSpool != null ? FSpool : SBUtils.__Global.EmptyBuffer;
			int K = ModulusSize();
			int Size = M.Length + 8;
			byte[] Output = new byte[Size];
			bool Ok;
			if (FCryptoType == TSBBuiltInRSAPublicKeyCryptoType.rsapktOAEP)
			{
				byte[] Lbl = KeyProp(SBCryptoProv.__Global.SB_KEYPROP_STRLABEL) ?? SBUtils.__Global.EmptyBuffer;
				Ok = SBRSA.__Global.EncryptOAEP(Input, 0, Input.Length, M, 0, M.Length, E, 0, E.Length, Lbl, 0, Lbl.Length, UsedHashAlgorithm(), Output, 0, ref Size);
			}
			else
				Ok = SBRSA.__Global.Encrypt(Input, M, E, ref Output, ref Size);
			FSpool = null;
			if (!Ok) throw new EElBuiltInCryptoProviderError("Encryption failed");
			Output = FitTo(Output, Size, K);
			WriteToOutput(Output, 0, Output.Length);
		}

		public override void DecryptInit()
		{
			if (!FKeyMaterial.IsSecret) throw new EElBuiltInCryptoProviderError("Bad key material");
			FSpool = SBUtils.__Global.EmptyBuffer;
		}

		public override void DecryptUpdate(byte[] Buffer, int Index, int Size)
		{
			Spool(Buffer, Index, Size);
		}

		public override void DecryptFinal()
		{
			byte[] M = KeyProp(SBCryptoProv.__Global.SB_KEYPROP_RSA_M);
			byte[] D = KeyProp(SBCryptoProv.__Global.SB_KEYPROP_RSA_D);
			byte[] Input = FSpool != null ? FSpool : SBUtils.__Global.EmptyBuffer;
			int Size = M.Length + 8;
			byte[] Output = new byte[Size];
			bool Ok;
			if (FCryptoType == TSBBuiltInRSAPublicKeyCryptoType.rsapktOAEP)
			{
				byte[] Lbl = KeyProp(SBCryptoProv.__Global.SB_KEYPROP_STRLABEL) ?? SBUtils.__Global.EmptyBuffer;
				Ok = SBRSA.__Global.DecryptOAEP(Input, 0, Input.Length, M, 0, M.Length, D, 0, D.Length, Lbl, 0, Lbl.Length, UsedHashAlgorithm(), Output, 0, ref Size);
			}
			else
				Ok = SBRSA.__Global.Decrypt(Input, M, D, ref Output, ref Size);
			FSpool = null;
			if (!Ok) throw new EElBuiltInCryptoProviderError("Decryption failed");
			WriteToOutput(Output, 0, Size);
		}

		public override void SignInit(bool Detached)
		{
			if (!FKeyMaterial.IsSecret) throw new EElBuiltInCryptoProviderError("Bad key material");
			FDetached = Detached;
			StartHash();
		}

		public override void SignUpdate(byte[] Buffer, int Index, int Size)
		{
			UpdateHash(Buffer, Index, Size);
		}

		public override void SignFinal(ref byte[] Buffer, int StartIndex, ref int Size)
		{
			if (!FFinished)
			{
				byte[] Hash = FinishHash();
				byte[] M = KeyProp(SBCryptoProv.__Global.SB_KEYPROP_RSA_M);
				byte[] E = KeyProp(SBCryptoProv.__Global.SB_KEYPROP_RSA_E);
				byte[] D = KeyProp(SBCryptoProv.__Global.SB_KEYPROP_RSA_D);
				int K = ModulusSize();
				int SigSize = M.Length + 8;
				byte[] Sig = new byte[SigSize];
				bool Ok;
				if (FCryptoType == TSBBuiltInRSAPublicKeyCryptoType.rsapktPSS)
					Ok = SBRSA.__Global.SignPSS(Hash, 0, Hash.Length, UsedHashAlgorithm(), UsedSaltSize(), M, 0, M.Length, E, 0, E.Length, D, 0, D.Length, ref Sig, 0, ref SigSize);
				else
					Ok = SBRSA.__Global.Sign(UsesPrefix() ? DigestInfo(Hash, true) : Hash, M, D, ref Sig, ref SigSize);
				if (!Ok) throw new EElBuiltInCryptoProviderError("Signing failed");
				Sig = FitTo(Sig, SigSize, K);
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

		/// <summary>
		/// For a detached check the signature comes here and the data through VerifyUpdate; else
		/// VerifyUpdate takes the signature and VerifyFinal writes out the data it carries.
		/// </summary>
		public override void VerifyInit(bool Detached, byte[] Signature, int Index, int SigSize)
		{
			if (!FKeyMaterial.IsPublic) throw new EElBuiltInCryptoProviderError("Bad key material");
			FDetached = Detached;
			FSignature = SBUtils.__Global.Copy(Signature, Index, SigSize);
			// A PKCS#1 signature over data names its hash in the DigestInfo it carries, so the data
			// is kept and hashed once the signature is opened.
			if (Detached && (FInputIsHash || !UsesPrefix() || (FCryptoType == TSBBuiltInRSAPublicKeyCryptoType.rsapktPSS)))
				StartHash();
			else
			{
				FSpool = SBUtils.__Global.EmptyBuffer;
				FHashFunction = null;
				FHashFunction2 = null;
			}
			FDataSpooled = Detached && (FSpool != null) && !FInputIsHash;
		}

		protected internal bool FDataSpooled;

		/// <summary>
		/// The hash algorithm that a DigestInfo names; SB_ALGORITHM_UNKNOWN when it can't be read.
		/// </summary>
		static int DigestInfoAlgorithm(byte[] Data)
		{
			if ((Data.Length < 6) || (Data[0] != 0x30) || (Data[2] != 0x30) || (Data[4] != 6) || (5 + Data[5] > Data.Length))
				return SB_ALGORITHM_UNKNOWN;
			return SBConstants.__Global.GetHashAlgorithmByOID(SBUtils.__Global.CloneBuffer(Data, 6, Data[5]));
		}

		public override void VerifyUpdate(byte[] Buffer, int Index, int Size)
		{
			if (FDetached)
				UpdateHash(Buffer, Index, Size);
			else
				Spool(Buffer, Index, Size);
		}

		public override int VerifyFinal()
		{
			if (!FKeyMaterial.IsPublic) throw new EElBuiltInCryptoProviderError("Bad key material");
			byte[] M = KeyProp(SBCryptoProv.__Global.SB_KEYPROP_RSA_M);
			byte[] E = KeyProp(SBCryptoProv.__Global.SB_KEYPROP_RSA_E);
			byte[] Hash = null;
			byte[] Sig;
			byte[] Spooled = null;
			if (FDataSpooled)
			{
				Spooled = FSpool ?? SBUtils.__Global.EmptyBuffer;
				FSpool = null;
				Sig = FSignature;
			}
			else if (FDetached)
			{
				Hash = FinishHash();
				Sig = FSignature;
			}
			else
			{
				Sig = FSpool;
				FSpool = null;
			}
			if ((Sig == null) || (Sig.Length == 0) || (Sig.Length > M.Length + 1)) return SB_VR_INVALID_SIGNATURE;
			if (FCryptoType == TSBBuiltInRSAPublicKeyCryptoType.rsapktPSS)
			{
				if (!FDetached) return SB_VR_INVALID_SIGNATURE;
				return SBRSA.__Global.VerifyPSS(Hash, 0, Hash.Length, UsedHashAlgorithm(), UsedSaltSize(), M, 0, M.Length, E, 0, E.Length, Sig, 0, Sig.Length) ? 0 : SB_VR_INVALID_SIGNATURE;
			}
			byte[] Data = SBRSA.__Global.ExtractSignedData(M, E, Sig);
			if ((Data == null) || (Data.Length == 0)) return SB_VR_INVALID_SIGNATURE;
			if (FDataSpooled)
			{
				int Alg = DigestInfoAlgorithm(Data);
				if (Alg == SB_ALGORITHM_UNKNOWN) return SB_VR_INVALID_SIGNATURE;
				TElBuiltInHashFunction H = new TElBuiltInHashFunction(Alg, null);
				H.Update(Spooled, 0, Spooled.Length);
				int Saved = FHashAlgorithm;
				FHashAlgorithm = Alg;
				Hash = H.Finish();
				bool Same = SBUtils.__Global.CompareContent(Data, DigestInfo(Hash, true)) || SBUtils.__Global.CompareContent(Data, DigestInfo(Hash, false));
				FHashAlgorithm = Saved;
				return Same ? 0 : SB_VR_INVALID_SIGNATURE;
			}
			if (FDetached)
			{
				if (!UsesPrefix()) return SBUtils.__Global.CompareContent(Data, Hash) ? 0 : SB_VR_INVALID_SIGNATURE;
				return (SBUtils.__Global.CompareContent(Data, DigestInfo(Hash, true)) || SBUtils.__Global.CompareContent(Data, DigestInfo(Hash, false))) ? 0 : SB_VR_INVALID_SIGNATURE;
			}
			if (UsesPrefix())
			{
				// DigestInfo: SEQUENCE { AlgorithmIdentifier (a short SEQUENCE), OCTET STRING }
				int i = (Data.Length > 4) && (Data[0] == 0x30) && (Data[2] == 0x30) ? 4 + Data[3] : Data.Length;
				if ((i + 2 > Data.Length) || (Data[i] != 4) || (Data[i + 1] != Data.Length - i - 2)) return SB_VR_INVALID_SIGNATURE;
				Data = SBUtils.__Global.CloneBuffer(Data, i + 2, Data.Length - i - 2);
			}
			WriteToOutput(Data, 0, Data.Length);
			return 0;
		}

		/// <summary>
		/// The modulus size for encryption, decryption and signing; the signature size (which
		/// bounds the data it carries) for verification.
		/// </summary>
		public override long EstimateOutputSize(byte[] InBuffer, long InIndex, long InSize, TSBBuiltInPublicKeyOperation Operation)
		{
			if ((FKeyMaterial == null) || !FKeyMaterial.IsPublic) throw new EElBuiltInCryptoProviderError("Bad key material");
			if (Operation == TSBBuiltInPublicKeyOperation.pkoVerify) return InSize;
			return ModulusSize();
		}

		public bool UseAlgorithmPrefix { get { return FUseAlgorithmPrefix; } set { FUseAlgorithmPrefix = value; } }
		public TSBBuiltInRSAPublicKeyCryptoType CryptoType { get { return FCryptoType; } set { FCryptoType = value; } }
		public int HashAlgorithm { get { return FHashAlgorithm; } set { FHashAlgorithm = value; } }
		public byte[] HashFuncOID { get { return FHashFuncOID; } set { FHashFuncOID = SBUtils.__Global.CloneBuffer(value); } }
		public int SaltSize { get { return FSaltSize; } set { FSaltSize = value; } }
		public int TrailerField { get { return FTrailerField; } set { FTrailerField = value; } }
		public int MGFAlgorithm { get { return FMGFAlgorithm; } set { FMGFAlgorithm = value; } }

		public override TElBuiltInPublicKeyCrypto.MetaClass GetMetaClass()
		{
			return TElBuiltInRSAPublicKeyCrypto.MetaClass.instance;
		}

		[StructLayout(LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
		public new class MetaClass : TElBuiltInPublicKeyCrypto.MetaClass
		{
			internal static readonly MetaClass instance = new MetaClass();

			protected internal MetaClass() : base() {}

			public static new MetaClass Instance { get { return instance; } }

			public override Type ActualType { get { return typeof(TElBuiltInRSAPublicKeyCrypto); } }

			public override object @new() {
				return new TElBuiltInRSAPublicKeyCrypto();
			}

			public override object @new(byte[] OID) {
				return new TElBuiltInRSAPublicKeyCrypto(OID);
			}

			protected internal override string GetDescription() {
				return "Implements RSA encryption and signing functionality";
			}

			protected internal override string GetName() {
				return "RSA";
			}

			/// <summary>
			/// The RSA key OID, OAEP and PSS.
			/// </summary>
			protected internal override bool IsAlgorithmSupported(byte[] OID) {
				return SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_RSAENCRYPTION) ||
					SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_RSAOAEP) ||
					SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_RSAPSS);
			}

			protected internal override bool IsAlgorithmSupported(int Alg) {
				return Alg == SB_ALGORITHM_PK_RSA;
			}
		}
	}
}
