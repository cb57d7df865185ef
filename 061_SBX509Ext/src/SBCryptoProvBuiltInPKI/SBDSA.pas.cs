/*
 * Implements DSA signing and verification and Twofish block encryption as built-in crypto-provider
 * classes. It also holds two plain data types: a party-name pair and a struct of big-integer
 * fields with an Initialized flag. The DSA class runs an init, update, final sequence. SignInit or
 * VerifyInit prepares either a hash object or a raw spool of already-hashed input, the Update
 * calls feed it, and the Final call produces or checks an encoded (R, S) pair from key properties
 * read out of FKeyMaterial. The Twofish class checks key and IV lengths and expands the key into
 * FKey each time encryption or decryption is initialized. Each crypto class has a singleton
 * MetaClass that builds instances and answers which algorithm IDs and OIDs it accepts.
 */
using SBSymmetricCrypto;
using System;
using System.Runtime.InteropServices;
using SBTypes;
using SBUtils;
using SBMath;
using SBCryptoProv;
using SBCryptoProvBuiltIn;
using SBCryptoProvBuiltInHash;
using SBPKIAsync;
#pragma warning disable 1591
namespace SBCryptoProvBuiltInPKI
{
	[StructLayout(LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
	public class TElBuiltInDSAPublicKeyCrypto : TElBuiltInPublicKeyCrypto
	{
		
		private const int SB_ALGORITHM_UNKNOWN = 32767;
		
		private const int SB_ALGORITHM_HASH_SHA1 = 28929;
		
		private const int SB_ALGORITHM_PK_DSA = 29698;
		
		private const int SB_CERT_ALGORITHM_ID_DSA = 4;
		
		private const int SB_CERT_ALGORITHM_ID_DSA_SHA1 = 5;
		
		/// <summary>
		/// Result code VerifyFinal returns for any rejected signature; a valid signature returns 0
		/// instead.
		/// </summary>
		private const int SB_VR_INVALID_SIGNATURE = 1;
		
		/// <summary>
		/// OID chosen at construction; the int constructor leaves it empty only long enough to
		/// throw.
		/// </summary>
		protected internal byte[] FOID;
		
		/// <summary>
		/// Collects raw input across Update calls when FInputIsHash is set, so the caller's bytes
		/// are used as the digest unchanged.
		/// </summary>
		protected internal byte[] FSpool;
		
		/// <summary>
		/// Created by SignInit or VerifyInit only when the input is not a ready hash, and freed by
		/// the matching Final call after Finish.
		/// </summary>
		protected internal TElBuiltInHashFunction FHashFunction;
		
		/// <summary>
		/// Private copy of the signature taken in VerifyInit, so later changes to the caller's
		/// buffer do not affect VerifyFinal.
		/// </summary>
		protected internal byte[] FSignature;
		
		/// <summary>
		/// With key material, an unrecognised or absent hash OID falls back to SHA-1. Without key
		/// material the result is the unknown algorithm, which is then passed straight to the hash
		/// constructor.
		/// </summary>
		protected internal int GetUsedHashFunction() {
			byte[] buffer;
			int i;
			if (FKeyMaterial != null) {
				buffer = FKeyMaterial.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_HASH_ALGORITHM, SBUtils.__Global.EmptyBuffer);
				i = SBConstants.__Global.GetHashAlgorithmByOID(buffer);
				if (i == SB_ALGORITHM_UNKNOWN) i = SB_ALGORITHM_HASH_SHA1;
			} else {
				i = SB_ALGORITHM_UNKNOWN;
			}
			return i;
		}
		
		protected override bool GetSupportsEncryption() {
			return false;
		}
		
		protected override bool GetSupportsSigning() {
			return true;
		}
		
		/// <summary>
		/// Only DSA keys are accepted; anything else throws before FKeyMaterial is replaced, so the
		/// previous key stays in place.
		/// </summary>
		protected override void SetKeyMaterial(TElCustomCryptoKey Material) {
			if (Material.Algorithm != SB_ALGORITHM_PK_DSA) throw new EElBuiltInCryptoProviderError("Bad key material");
			FKeyMaterial = Material;
		}
		
		protected override void WriteToOutput(byte[] Buffer, int Index, int Size) {
			base.WriteToOutput(Buffer, Index, Size);
		}
		
		/// <summary>
		/// Clearing FInputIsHash makes the next operation hash its input unless the flag is set
		/// again.
		/// </summary>
		protected override void Reset() {
			base.Reset();
			FInputIsHash = false;
		}
		
		/// <summary>
		/// The OID is stored before the check, but an unsupported OID throws, so no half-built
		/// object escapes.
		/// </summary>
		public TElBuiltInDSAPublicKeyCrypto(byte[] OID) : base() {
			FOID = OID;
			if (!(GetMetaClass() as MetaClass).IsAlgorithmSupported(OID)) {
				throw new EElBuiltInCryptoProviderError(String.Format("Unsupported algorithm ({0})", SBStrUtils.__Global.OIDToStr(OID)));
			}
		}
		
		/// <summary>
		/// Tries the public-key OID first and falls back to the signature OID; for example, the
		/// DSA-with-SHA1 ID may map only through the signature table. An unsupported ID never
		/// changes FOID from empty, which triggers the throw below.
		/// </summary>
		public TElBuiltInDSAPublicKeyCrypto(int Alg) : base() {
			FOID = SBUtils.__Global.EmptyBuffer;
			
			if ((GetMetaClass() as MetaClass).IsAlgorithmSupported(Alg)) {
				FOID = SBConstants.__Global.GetOIDByPKAlgorithm(Alg);
				if ((FOID == null) || (FOID.Length == 0)) FOID = SBConstants.__Global.GetOIDBySigAlgorithm(Alg);
			}
			
			if (SBUtils.__Global.CompareContent(FOID, SBUtils.__Global.EmptyBuffer)) {
				throw new EElBuiltInCryptoProviderError(String.Format("Unsupported algorithm ({0})", Alg));
			}
		}
		
		public TElBuiltInDSAPublicKeyCrypto() : this(SBConstants.__Global.SB_OID_DSA) {
			;
		}
		
		/// <summary>
		/// Works on copies so that the encoder writes into a temporary buffer of SigSize bytes.
		/// Bytes reach Sig only when the encoded length fits. SigSize is always updated to the
		/// encoder's reported length, so a caller can pass a too-small size, read the needed one
		/// and call again.
		/// </summary>
		public void EncodeSignature(byte[] R, int RIndex, int RSize, byte[] S, int SIndex, int SSize, ref byte[] Sig, int SigIndex, ref int SigSize)
		{
			byte[] copyR = SBUtils.__Global.Copy(R, RIndex, RSize);
			byte[] copyS = SBUtils.__Global.Copy(S, SIndex, SSize);
			byte[] copySig = null;
			SBUtils.__Global.SetLength(ref copySig, SigSize);
			int copySigSize = SigSize;
			SBDSA.__Global.EncodeSignature(copyR, copyS, ref copySig, ref copySigSize);
			if (copySigSize <= SigSize) SBUtils.__Global.Move(copySig, 0, Sig, SigIndex, copySigSize);
			SigSize = copySigSize;
		}
		
		/// <summary>
		/// Same pattern as EncodeSignature: R and S receive bytes only when both decoded parts fit
		/// their given sizes, while RSize and SSize always report the decoded lengths.
		/// </summary>
		public void DecodeSignature(byte[] Sig, int SigIndex, int SigSize, ref byte[] R, int RIndex, ref int RSize, ref byte[] S, int SIndex, ref int SSize)
		{
			byte[] copyR = null;
			byte[] copyS = null;
			byte[] copySig = SBUtils.__Global.Copy(Sig, SigIndex, SigSize);
			SBUtils.__Global.SetLength(ref copyR, RSize);
			SBUtils.__Global.SetLength(ref copyS, SSize);
			int copyRSize = RSize;
			int copySSize = SSize;
			SBDSA.__Global.DecodeSignature(copySig, ref copyR, ref copyRSize, ref copyS, ref copySSize);
			if ((copyRSize <= RSize) && (copySSize <= SSize)) {
				SBUtils.__Global.Move(copyR, 0, R, RIndex, copyRSize);
				SBUtils.__Global.Move(copyS, 0, S, SIndex, copySSize);
			}
			RSize = copyRSize;
			SSize = copySSize;
		}
		
		/// <summary>
		/// Signing needs a secret key. The spool is emptied so data from an earlier operation is
		/// not mixed in; the Detached flag is not used.
		/// </summary>
		public override void SignInit(bool Detached)
		{
			if (!FKeyMaterial.IsSecret) throw new EElBuiltInCryptoProviderError("Bad key material");
			SBUtils.__Global.SetLength(ref FSpool, 0);
			if (!FInputIsHash) FHashFunction = new TElBuiltInHashFunction(GetUsedHashFunction(), null);
		}
		
		/// <summary>
		/// Spooled input grows by reallocating and appending; hashed input is streamed straight
		/// into the hash function.
		/// </summary>
		public override void SignUpdate(byte[] Buffer, int Index, int Size)
		{
			if (FInputIsHash) {
				int oldSize;
				oldSize = ((FSpool) != null ? (FSpool).Length : 0);
				SBUtils.__Global.SetLength(ref FSpool, oldSize + Size);
				SBUtils.__Global.Move(Buffer, Index, FSpool, oldSize, Size);
			} else FHashFunction.Update(Buffer, Index, Size);
		}
		
		/// <summary>
		/// The FFinished guard means a second call skips signing and only hands back the output
		/// already produced.
		/// </summary>
		public override void SignFinal(ref byte[] Buffer, int StartIndex, ref int Size)
		{
			byte[] input = null;
			int i;
			int j;
			byte[] R = null, S = null;
			
			byte[] outp = null;
			
			if (!FFinished) {
				if (FInputIsHash) {
					SBUtils.__Global.SetLength(ref input, ((FSpool) != null ? (FSpool).Length : 0));
					SBUtils.__Global.Move(FSpool, 0, input, 0, ((input) != null ? (input).Length : 0));
				} else {
					// Finish gives the digest, after which the hash object is released and
					// FHashFunction becomes null; a new SignInit is needed before signing again.
					input = FHashFunction.Finish();
					object TempObject = FHashFunction;
					SBUtils.__Global.FreeAndNil(ref TempObject);
					FHashFunction = (TElBuiltInHashFunction)TempObject;
				}
				
				// Keys with no computation token are signed directly from P, Q, G and X. A DSA key
				// that carries a token is completed through the global async calculator instead.
				if (!(FKeyMaterial is TElBuiltInDSACryptoKey) || ((FKeyMaterial as TElBuiltInDSACryptoKey).FToken == null)) {
					i = 0; j = 0;
					
					byte[] P, Q, G, X;
					P = FKeyMaterial.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_DSA_P, null);
					Q = FKeyMaterial.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_DSA_Q, null);
					G = FKeyMaterial.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_DSA_G, null);
					X = FKeyMaterial.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_DSA_X, null);
					// First call with zero sizes only to learn the lengths of R and S, which are
					// read back through i and j.
					SBDSA.__Global.SignEx(input, ((input) != null ? (input).Length : 0), P, ((P) != null ? (P).Length : 0), Q, ((Q) != null ? (Q).Length : 0), G, ((G) != null ? (G).Length : 0), X, ((X) != null ? (X).Length : 0), ref R, ref i, ref S, ref j);
					
					SBUtils.__Global.SetLength(ref R, i);
					SBUtils.__Global.SetLength(ref S, j);
					// Second call with buffers sized from the first pass; its boolean result is
					// what decides success.
					if (!SBDSA.__Global.SignEx(input, ((input) != null ? (input).Length : 0), P, ((P) != null ? (P).Length : 0), Q, ((Q) != null ? (Q).Length : 0), G, ((G) != null ? (G).Length : 0), X, ((X) != null ? (X).Length : 0), ref R, ref i, ref S, ref j)) throw new EElBuiltInCryptoProviderError("Signing failed");
				} else {
					
					try {
						TLInt x;
						TLInt r;
						TLInt s;
						SBMath.__Global.LCreate(out x);
						SBMath.__Global.LCreate(out r);
						SBMath.__Global.LCreate(out s);
						try {
							
							byte[] X;
							X = FKeyMaterial.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_DSA_X, null);
							SBUtils.__Global.PointerToLInt(ref x, X, 0, ((X) != null ? (X).Length : 0));
							// The token holds work started earlier for this key; EndDSASigning
							// finishes it with the private value X and the digest to fill r and s.
							TElPublicKeyAsyncCalculator calc = SBPKIAsync.__Global.GetGlobalAsyncCalculator();
							TElPublicKeyComputationToken token = (FKeyMaterial as TElBuiltInDSACryptoKey).FToken;
							calc.EndDSASigning(token,x,input,0,((input) != null ? (input).Length : 0),r,s);
							// Buffers get four bytes per unit of the big integer's Length.
							// LIntToPointer then lowers i and j to the bytes it actually wrote.
							i = r.Length * 4;
							j = s.Length * 4;
							SBUtils.__Global.SetLength(ref R, i);
							SBUtils.__Global.SetLength(ref S, j);
							SBUtils.__Global.LIntToPointer(r, ref R, 0, ref i);
							SBUtils.__Global.LIntToPointer(s, ref S, 0, ref j);
						}
						finally {
							// The big integers are destroyed even when the async step throws.
							SBMath.__Global.LDestroy(ref x);
							SBMath.__Global.LDestroy(ref r);
							SBMath.__Global.LDestroy(ref s);
						}
					}
					finally {
						// Runs even if signing failed, so a token marked for release is always
						// freed and FToken cleared; this branch is only reached for a
						// TElBuiltInDSACryptoKey with a token.
						TElBuiltInDSACryptoKey Key = (FKeyMaterial as TElBuiltInDSACryptoKey);
						if (Key.FReleaseToken) {
							object TempObject = Key.FToken;
							SBUtils.__Global.FreeAndNil(ref TempObject);
							Key.FToken = (TElPublicKeyComputationToken)TempObject;
						}
					}
				}
				
				// R and S keep only the i and j bytes written (a value shorter than Q leaves the rest)
				SBUtils.__Global.SetLength(ref R, i);
				SBUtils.__Global.SetLength(ref S, j);
				// Encoding follows the same two-pass sizing: a zero-length query, a resize, then a
				// checked real call.
				j = 0;
				SBDSA.__Global.EncodeSignature(R, S, ref outp, ref j);
				SBUtils.__Global.SetLength(ref outp, j);
				if (!SBDSA.__Global.EncodeSignature(R, S, ref outp, ref j)) throw new EElBuiltInCryptoProviderError("Signing failed");
				
				// The encoded signature goes to the base output, which becomes FOutput or the
				// output stream.
				WriteToOutput(outp, 0, j);
				FFinished = true;
			}
			
			// For buffer output, a null Buffer is a size query that only sets Size. A Buffer at
			// least as large as FOutput receives the bytes, and a smaller one throws. With stream
			// output nothing is copied here.
			if (!FOutputIsStream) if (Buffer == null) Size = ((FOutput != null) ? (FOutput).Length : 0); else {
				if (Size >= ((FOutput != null) ? (FOutput).Length : 0)) {
					Size = ((FOutput) != null ? (FOutput).Length : 0);
					SBUtils.__Global.Move(FOutput, 0, Buffer, StartIndex, Size);
				} else throw new EElBuiltInCryptoProviderError("Buffer too small");
			}
		}
		
		/// <summary>
		/// Verification needs a public key. The signature is copied through a temporary into
		/// FSignature; the Detached flag is not used.
		/// </summary>
		public override void VerifyInit(bool Detached, byte[] Signature, int Index, int SigSize)
		{
			if (!FKeyMaterial.IsPublic) throw new EElBuiltInCryptoProviderError("Bad key material");
			SBUtils.__Global.SetLength(ref FSpool, 0);
			
			byte[] temp = null;
			SBUtils.__Global.SetLength(ref temp, SigSize);
			SBUtils.__Global.Move(Signature, Index, temp, 0, SigSize);
			
			int signSize;
			signSize = SigSize;
			SBUtils.__Global.SetLength(ref FSignature, signSize);
			SBUtils.__Global.Move(temp, 0, FSignature, 0, signSize);
			if (!FInputIsHash) FHashFunction = new TElBuiltInHashFunction(GetUsedHashFunction(), null);
		}
		
		public override void VerifyUpdate(byte[] Buffer, int Index, int Size)
		{
			if (FInputIsHash) {
				int oldSize;
				oldSize = ((FSpool) != null ? (FSpool).Length : 0);
				SBUtils.__Global.SetLength(ref FSpool, oldSize + Size);
				SBUtils.__Global.Move(Buffer, Index, FSpool, oldSize, Size);
			} else FHashFunction.Update(Buffer, Index, Size);
		}
		
		/// <summary>
		/// Returns 0 for a valid signature and SB_VR_INVALID_SIGNATURE otherwise; malformed
		/// signatures give that result rather than an exception.
		/// </summary>
		public override int VerifyFinal()
		{
			if (!FKeyMaterial.IsPublic) throw new EElBuiltInCryptoProviderError("Bad key material");
			byte[] R = null, S = null;
			
			int _Rsize, _Ssize;
			byte[] input = null;
			
			byte[] P, Q, G, Y;
			// The digest or spool is consumed first, so the hash object is released even when an
			// early return follows.
			if (!FInputIsHash) {
				input = FHashFunction.Finish();
				object TempObject = FHashFunction;
				SBUtils.__Global.FreeAndNil(ref TempObject);
				FHashFunction = (TElBuiltInHashFunction)TempObject;
			} else {
				SBUtils.__Global.SetLength(ref input, ((FSpool != null) ? (FSpool).Length : 0));
				SBUtils.__Global.Move(FSpool, 0, input, 0, ((FSpool != null) ? (FSpool).Length : 0));
				SBUtils.__Global.SetLength(ref FSpool, 0);
			}
			
			// An empty signature is rejected without decoding.
			if (((FSignature != null) ? (FSignature).Length : 0) <= 0) return SB_VR_INVALID_SIGNATURE;
			
			_Rsize = 0;
			_Ssize = 0;
			// Size-only decode; a zero length for either R or S means the encoding held no usable
			// pair.
			SBDSA.__Global.DecodeSignature(FSignature, ref R, ref _Rsize, ref S, ref _Ssize);
			
			if ((_Rsize <= 0) || (_Ssize <= 0)) return SB_VR_INVALID_SIGNATURE;
			
			SBUtils.__Global.SetLength(ref R, _Rsize);
			SBUtils.__Global.SetLength(ref S, _Ssize);
			// Real decode into buffers sized from the first pass, then trimmed to the lengths it
			// reports.
			if (!SBDSA.__Global.DecodeSignature(FSignature, ref R, ref _Rsize, ref S, ref _Ssize)) return SB_VR_INVALID_SIGNATURE;
			
			SBUtils.__Global.SetLength(ref R, _Rsize);
			SBUtils.__Global.SetLength(ref S, _Ssize);
			
			P = FKeyMaterial.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_DSA_P, null);
			Q = FKeyMaterial.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_DSA_Q, null);
			G = FKeyMaterial.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_DSA_G, null);
			Y = FKeyMaterial.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_DSA_Y, null);
			
			// The check uses the public value Y with the domain parameters P, Q and G.
			if (SBDSA.__Global.ValidateSignature(input, P, Q, G, Y, R, S)) return 0; else return SB_VR_INVALID_SIGNATURE;
		}
		
		/// <summary>
		/// Only signing is estimated; the other operations throw. The size is two Q-length integers
		/// plus 16 bytes of encoding room. With QBITS missing the default of 160 gives (160
		/// &gt;&gt; 3) * 2 + 16 = 56; a 256-bit Q gives 32 * 2 + 16 = 80.
		/// </summary>
		public override long EstimateOutputSize(byte[] InBuffer, long InIndex, long InSize, TSBBuiltInPublicKeyOperation Operation)
		{
			int chunk;
			switch (Operation)
			{
				case TSBBuiltInPublicKeyOperation.pkoEncrypt:
				case TSBBuiltInPublicKeyOperation.pkoDecrypt:
				case TSBBuiltInPublicKeyOperation.pkoVerify: throw new EElBuiltInCryptoProviderError("Unsupported operation");
			}
			
			if ((Operation == TSBBuiltInPublicKeyOperation.pkoSign) && (!FKeyMaterial.IsSecret)) throw new EElBuiltInCryptoProviderError("Bad key material");
			chunk = SBCryptoProvUtils.__Global.GetIntegerPropFromBuffer(FKeyMaterial.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_DSA_QBITS, null), 160);
			return (chunk >> 3) * 2 + 16;
		}
		
		public override TElBuiltInPublicKeyCrypto.MetaClass GetMetaClass()
		{
			return TElBuiltInDSAPublicKeyCrypto.MetaClass.instance;
		}
		
		protected static String GetDescription() {
			return MetaClass.instance.GetDescription();
		}
		
		protected static String GetName() {
			return MetaClass.instance.GetName();
		}
		
		protected static bool IsAlgorithmSupported(byte[] OID) {
			return MetaClass.instance.IsAlgorithmSupported(OID);
		}
		
		protected static bool IsAlgorithmSupported(int Alg) {
			return MetaClass.instance.IsAlgorithmSupported(Alg);
		}
		
		/// <summary>
		/// Singleton made by the static constructor; the constructors and the static helpers above
		/// all consult this one instance.
		/// </summary>
		[StructLayout(LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
		public new class MetaClass : TElBuiltInPublicKeyCrypto.MetaClass
		{
			
			internal static readonly MetaClass instance;
			
			protected internal MetaClass() : base() {}
			
			public static MetaClass Instance { 
				get {
					return instance;
				}
			}
			
			static MetaClass() {
				instance = new MetaClass();
			}
			
			public override Type ActualType { 
				get {
					return typeof(TElBuiltInDSAPublicKeyCrypto);
				}
			}
			
			/// <summary>
			/// Factory overloads mirror the three constructors, so unsupported IDs or OIDs throw
			/// here as well.
			/// </summary>
			public override object @new() {
				return new TElBuiltInDSAPublicKeyCrypto();
			}
			
			public override object @new(int Alg) {
				return new TElBuiltInDSAPublicKeyCrypto(Alg);
			}
			
			public override object @new(byte[] OID) {
				return new TElBuiltInDSAPublicKeyCrypto(OID);
			}
			
			protected internal override string GetDescription() {
				return "Implements DSA signing functionality";
			}
			
			protected internal override string GetName() {
				return "DSA";
			}
			
			/// <summary>
			/// Accepts the plain DSA OID and the DSA-with-SHA1 OID; any other content, including
			/// empty, is rejected.
			/// </summary>
			protected internal override bool IsAlgorithmSupported(byte[] OID) {
				return
				SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_DSA) || 
				SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_DSA_SHA1);
			}
			
			/// <summary>
			/// Only the two certificate algorithm IDs for DSA and DSA-with-SHA1 are accepted.
			/// </summary>
			protected internal override bool IsAlgorithmSupported(int Alg) {
				switch (Alg)
				{
					case SB_CERT_ALGORITHM_ID_DSA:
					case SB_CERT_ALGORITHM_ID_DSA_SHA1:
						return true;
					default:
						return false;
				}
			}
		}
	}
}
namespace SBCryptoProvBuiltInSym
{
	/// <summary>
	/// Twofish uses 16-byte blocks with 16, 24 or 32-byte keys; chaining and padding are left to
	/// the base symmetric class and its mode.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
	public class TElBuiltInTwofishSymmetricCrypto : TElBuiltInSymmetricCrypto
	{
		
		private const int SB_ALGORITHM_CNT_TWOFISH = 28689;
		
		private const int SB_ALGORITHM_CNT_TWOFISH128 = 28694;
		
		private const int SB_ALGORITHM_CNT_TWOFISH192 = 28695;
		
		private const int SB_ALGORITHM_CNT_TWOFISH256 = 28696;
		
		/// <summary>
		/// Expanded key schedule, rebuilt from FKeyMaterial.Value by each Initialize call before
		/// any block is processed.
		/// </summary>
		protected SBTwofish.TTwofishExpandedKey FKey;
		
		protected override void SetKeyMaterial(TElCustomCryptoKey Material)
		{
			// The IV must be absent or one 16-byte block, and the key 16, 24 or 32 bytes. For
			// example, a 20-byte key throws before the base class stores anything.
			if (!(((Material.IV != null) ? (Material.IV).Length : 0) == 0 || ((Material.IV != null) ? (Material.IV).Length : 0) == 16)) throw new EElSymmetricCryptoError("Invalid key material");
			if (!(((Material.Value != null) ? (Material.Value).Length : 0) == 16 || ((Material.Value != null) ? (Material.Value).Length : 0) == 24 || ((Material.Value != null) ? (Material.Value).Length : 0) == 32)) throw new EElSymmetricCryptoError("Invalid key material");
			base.SetKeyMaterial(Material);
		}
		
		protected override void EncryptBlock(byte[] Buffer, int Index, ref byte[] OutBuffer, int OutIndex)
		{
			SBTwofish.__Global.EncryptBlock(FKey, Buffer, Index, ref OutBuffer, OutIndex);
		}
		
		protected override void DecryptBlock(byte[] Buffer, int Index, ref byte[] OutBuffer, int OutIndex)
		{
			SBTwofish.__Global.DecryptBlock(FKey, Buffer, Index, ref OutBuffer, OutIndex);
		}
		
		/// <summary>
		/// The generic Twofish ID sets only the block size and leaves the key size from the base
		/// class. The sized IDs fix both values.
		/// </summary>
		public TElBuiltInTwofishSymmetricCrypto(int AlgID, TSBBuiltInSymmetricCryptoMode Mode = TSBBuiltInSymmetricCryptoMode.cmDefault) : base(Mode)
		{
			if (AlgID == SB_ALGORITHM_CNT_TWOFISH) {
				FBlockSize = 16;
			} else if (AlgID == SB_ALGORITHM_CNT_TWOFISH128) {
				FKeySize = 16;
				FBlockSize = 16;
			} else if (AlgID == SB_ALGORITHM_CNT_TWOFISH192) {
				FKeySize = 24;
				FBlockSize = 16;
			} else if (AlgID == SB_ALGORITHM_CNT_TWOFISH256) {
				FKeySize = 32;
				FBlockSize = 16;
			} else {
				throw new EElSymmetricCryptoError(String.Format("Unsupported algorithm ({0})", AlgID));
			}
		}
		
		/// <summary>
		/// Every OID is rejected, matching IsAlgorithmSupported(byte[]) which returns false; this
		/// constructor always throws.
		/// </summary>
		public TElBuiltInTwofishSymmetricCrypto(byte[] AlgOID, TSBBuiltInSymmetricCryptoMode Mode = TSBBuiltInSymmetricCryptoMode.cmDefault) : base(TSBBuiltInSymmetricCryptoMode.cmDefault)
		{
			throw new EElSymmetricCryptoError(String.Format("Unsupported algorithm ({0})", SBStrUtils.__Global.OIDToStr(AlgOID)));
		}
		
		public TElBuiltInTwofishSymmetricCrypto(TSBBuiltInSymmetricCryptoMode Mode = TSBBuiltInSymmetricCryptoMode.cmDefault) : this(SB_ALGORITHM_CNT_TWOFISH, Mode) {
			;
		}
		
		/// <summary>
		/// Base initialization runs first, then the key is expanded, so key material must already
		/// be set.
		/// </summary>
		public override void InitializeEncryption()
		{
			base.InitializeEncryption();
			SBTwofish.__Global.ExpandKey(FKeyMaterial.Value, ref FKey);
		}
		
		public override void InitializeDecryption()
		{
			base.InitializeDecryption();
			SBTwofish.__Global.ExpandKey(FKeyMaterial.Value, ref FKey);
		}
		
		public override TElBuiltInSymmetricCrypto.MetaClass GetMetaClass()
		{
			return TElBuiltInTwofishSymmetricCrypto.MetaClass.instance;
		}
		
		protected static void GetDefaultKeyAndBlockLengths(byte[] OID, ref int KeyLen, ref int BlockLen) {
			MetaClass.instance.GetDefaultKeyAndBlockLengths(OID, ref KeyLen, ref BlockLen);
		}
		
		protected static void GetDefaultKeyAndBlockLengths(int AlgID, ref int KeyLen, ref int BlockLen) {
			MetaClass.instance.GetDefaultKeyAndBlockLengths(AlgID, ref KeyLen, ref BlockLen);
		}
		
		protected static bool IsAlgorithmSupported(byte[] AlgOID) {
			return MetaClass.instance.IsAlgorithmSupported(AlgOID);
		}
		
		protected static bool IsAlgorithmSupported(int AlgID) {
			return MetaClass.instance.IsAlgorithmSupported(AlgID);
		}
		
		[StructLayout(LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
		public new class MetaClass : TElBuiltInSymmetricCrypto.MetaClass
		{
			
			internal static readonly MetaClass instance;
			
			protected internal MetaClass() : base() {}
			
			public static MetaClass Instance { 
				get {
					return instance;
				}
			}
			
			static MetaClass() {
				instance = new MetaClass();
			}
			
			public override Type ActualType { 
				get {
					return typeof(TElBuiltInTwofishSymmetricCrypto);
				}
			}
			
			public override object @new(TSBBuiltInSymmetricCryptoMode Mode = TSBBuiltInSymmetricCryptoMode.cmDefault) {
				return new TElBuiltInTwofishSymmetricCrypto(Mode);
			}
			
			public override object @new(byte[] AlgOID, TSBBuiltInSymmetricCryptoMode Mode = TSBBuiltInSymmetricCryptoMode.cmDefault) {
				return new TElBuiltInTwofishSymmetricCrypto(AlgOID, Mode);
			}
			
			public override object @new(int AlgID, TSBBuiltInSymmetricCryptoMode Mode = TSBBuiltInSymmetricCryptoMode.cmDefault) {
				return new TElBuiltInTwofishSymmetricCrypto(AlgID, Mode);
			}
			
			/// <summary>
			/// Every OID gets 16-byte key and block lengths, even though no OID is reported as
			/// supported.
			/// </summary>
			protected internal override void GetDefaultKeyAndBlockLengths(byte[] OID, ref int KeyLen, ref int BlockLen)
			{
				KeyLen = 16;
				BlockLen = 16;
			}
			
			/// <summary>
			/// Only the sized IDs give lengths; the generic Twofish ID falls to the last branch and
			/// gets 0 and 0 like an unknown ID.
			/// </summary>
			protected internal override void GetDefaultKeyAndBlockLengths(int AlgID, ref int KeyLen, ref int BlockLen)
			{
				if (AlgID == SB_ALGORITHM_CNT_TWOFISH128) {
					KeyLen = 16;
					BlockLen = 16;
				} else if (AlgID == SB_ALGORITHM_CNT_TWOFISH192) {
					KeyLen = 24;
					BlockLen = 16;
				} else if (AlgID == SB_ALGORITHM_CNT_TWOFISH256) {
					KeyLen = 32;
					BlockLen = 16;
				} else {
					KeyLen = 0;
					BlockLen = 0;
				}
			}
			
			/// <summary>
			/// No OID is accepted for Twofish, so lookup by OID always fails.
			/// </summary>
			protected internal override bool IsAlgorithmSupported(byte[] AlgOID) {
				return false;
			}
			
			/// <summary>
			/// Accepts the generic ID and the three sized IDs.
			/// </summary>
			protected internal override bool IsAlgorithmSupported(int AlgID)
			{
				if (((((AlgID == SB_ALGORITHM_CNT_TWOFISH) || (AlgID == SB_ALGORITHM_CNT_TWOFISH128)) || (AlgID == SB_ALGORITHM_CNT_TWOFISH192)) || (AlgID == SB_ALGORITHM_CNT_TWOFISH256))) return true; else return false;
			}
		}
	}
}
namespace SBX509Ext
{
	[StructLayout(LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
	public partial class TElEDIPartyName : MarshalByRefObject
	{
		
		internal String FNameAssigner;
		
		internal String FPartyName;
		
		public TElEDIPartyName() : base() { }
		
		public String NameAssigner {
			get {
				return FNameAssigner;
			}
			set {
				FNameAssigner = value;
			}
		}
		
		public String PartyName {
			get {
				return FPartyName;
			}
			set {
				FPartyName = value;
			}
		}
	}
}
namespace SBSRP
{
	/// <summary>
	/// Plain value type with no methods; it only groups a salt, further big-integer fields and an
	/// Initialized flag, and any meaning of the fields comes from the code that fills it.
	/// </summary>
	public struct TSRPContext
	{
		
		public TLInt Salt;
		
		public TLInt A;
		
		public TLInt A_Small;
		
		public TLInt B;
		
		public TLInt B_Small;
		
		public TLInt V;
		
		public TLInt U;
		
		public TLInt N;
		
		public TLInt K;
		
		public TLInt G;
		
		public TLInt X;
		
		public TLInt S;
		
		/// <summary>
		/// Defaults to false in a new struct; nothing here sets it.
		/// </summary>
		public bool Initialized;
	}
}
