/*
 * Provides ElGamal signing, verification, encryption and decryption through a crypto provider, an
 * S/MIME verifier that checks a signed message's digest attribute against a freshly computed hash,
 * a certificate exception type and a CRL revocation entry. Each ElGamal operation runs as Init,
 * then any number of Updates, then Final. Init checks the key and opens a provider context in
 * FContext. Each Update appends the provider's output to the shared FSpool buffer. Final writes
 * the whole spool to the output and releases the context. The verifier calls the base message
 * verifier twice, first to learn the size and then for real, before unwrapping the content and
 * comparing digests.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using SBASN1Tree;
using SBHashFunction;
using SBRDN;
using SBUtils;
using SBCryptoProv;
using SBStrUtils;
using SBPublicKeyCrypto;
using SBElgamal;
using SBMessages;

namespace SBPublicKeyCrypto {
[StructLayout(LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
public partial class TElElGamalPublicKeyCrypto : TElPublicKeyCrypto {
	/// <summary>
	/// Output collected from the provider across one operation; every Init method empties it, and
	/// the Update and Final methods append to it until Final hands it to WriteToOutput.
	/// </summary>
	protected internal byte[] FSpool;
	
	/// <summary>
	/// Adds the OID of FHashAlg as the hash algorithm property, so FHashAlg must already hold its
	/// value before any Init method builds its context properties.
	/// </summary>
	protected internal override void AdjustContextProps(TElRelativeDistinguishedName Params) {
		base.AdjustContextProps(Params);
		Params.Add(SBCryptoProv.__Global.SB_CTXPROP_HASH_ALGORITHM, SBConstants.__Global.GetOIDByHashAlgorithm(FHashAlg), (byte)0);
	}
	
	protected internal override bool GetSupportsEncryption() {
		return true;
	}
	
	protected internal override bool GetSupportsSigning() {
		return true;
	}
	
	/// <summary>
	/// Material given while FBusy is set is dropped without an error; otherwise anything that is
	/// not ElGamal key material is rejected before it reaches FKeyMaterial.
	/// </summary>
	protected internal override void SetKeyMaterial(TElPublicKeyMaterial Material) {
		if (FBusy) return;
		
		if (!(Material is TElElGamalKeyMaterial)) throw new EElPublicKeyCryptoError("Invalid key material type");
		
		FKeyMaterial = Material;
	}
	
	/// <summary>
	/// Validates the key, resets the spool and opens a signing context with CALG_ELGAMAL_SIGN; the
	/// temporary property set is freed in the finally block even when the provider throws.
	/// </summary>
	protected internal override void SignInit(bool Detached) {
		if (FKeyMaterial == null) throw new EElPublicKeyCryptoError("Bad key material");
		if (!FKeyMaterial.PublicKey) throw new EElPublicKeyCryptoError("Bad key material");
		SBUtils.__Global.SetLength(ref FSpool, 0);
		TElRelativeDistinguishedName ContextProps = new TElRelativeDistinguishedName();
		try {
			AdjustContextProps(ContextProps);
			FContext = GetSuitableCryptoProvider().SignInit((int)29699/*CALG_ELGAMAL_SIGN*/, FKeyMaterial.FKey, Detached, ContextProps, null, null);
		} finally {
			Object _ = ContextProps; SBUtils.__Global.FreeAndNil(ref _); ContextProps = _ as TElRelativeDistinguishedName;
		}
	}
	
	/// <summary>
	/// Uses a two-pass call: the first call, with no buffer, only supplies a length in OutLen, and
	/// the spool is grown by that much. Example: a 40-byte spool and a reported 16 give 56 bytes,
	/// the second call writes at offset 40, and the spool is then cut to 40 plus the length
	/// actually written.
	/// </summary>
	protected internal override void SignUpdate(byte[] Buffer, int Index, int Size) {
		int InPos = 0;
		byte[] rslt = null;
		
		TElCustomCryptoProvider Provider = GetSuitableCryptoProvider();
		int OutLen = 0;
		Provider.SignUpdate(FContext, Buffer, Index, Size, ref rslt, 0, ref OutLen, null, null, null);
		InPos = (FSpool == null) ? 0 : FSpool.Length;
		SBUtils.__Global.SetLength(ref FSpool, InPos + OutLen);
		Provider.SignUpdate(FContext, Buffer, Index, Size, ref FSpool, InPos, ref OutLen, null, null, null);
		// Trims the spool to what the second call reports, since it may write less than the first
		// call announced.
		SBUtils.__Global.SetLength(ref FSpool, InPos + OutLen);
	}
	
	/// <summary>
	/// Flushes the last provider output into the spool using the same two-pass pattern, emits the
	/// whole spool at once and releases the context, so a new SignInit is needed before the next
	/// signature.
	/// </summary>
	protected internal override void SignFinal() {
		int InPos = 0;
		byte[] rslt = null;
		
		TElCustomCryptoProvider Provider = GetSuitableCryptoProvider();
		int OutLen = 0;
		Provider.SignFinal(FContext, ref rslt, 0, ref OutLen, null, null, null);
		InPos = (FSpool == null) ? 0 : FSpool.Length;
		SBUtils.__Global.SetLength(ref FSpool, InPos + OutLen);
		Provider.SignFinal(FContext, ref FSpool, InPos, ref OutLen, null, null, null);
		SBUtils.__Global.SetLength(ref FSpool, InPos + OutLen);
		WriteToOutput(FSpool, 0, (FSpool == null) ? 0 : FSpool.Length);
		FContext.CryptoProvider.ReleaseCryptoContext(ref FContext);
	}
	
	/// <summary>
	/// Same steps as SignInit, but opens an encryption context with provider id 0; the key must
	/// report PublicKey.
	/// </summary>
	protected internal override void EncryptInit() {
		if (FKeyMaterial == null) throw new EElPublicKeyCryptoError("Bad key material");
		if (!FKeyMaterial.PublicKey) throw new EElPublicKeyCryptoError("Bad key material");
		SBUtils.__Global.SetLength(ref FSpool, 0);
		TElRelativeDistinguishedName ContextProps = new TElRelativeDistinguishedName();
		try {
			AdjustContextProps(ContextProps);
			FContext = GetSuitableCryptoProvider().EncryptInit((int)29699/*CALG_ELGAMAL_SIGN*/, (int)0/*DEFAULT_PROVIDER*/, 
				FKeyMaterial.FKey, ContextProps, null, null);
		} finally {
			Object _ = ContextProps; SBUtils.__Global.FreeAndNil(ref _); ContextProps = _ as TElRelativeDistinguishedName;
		}
	}
	
	/// <summary>
	/// Appends this chunk's ciphertext to the spool using the size-query-then-write pattern
	/// described for SignUpdate.
	/// </summary>
	protected internal override void EncryptUpdate(byte[] Buffer, int Index, int Size) {
		int InPos = 0;
		byte[] rslt = null;
		
		TElCustomCryptoProvider Provider = GetSuitableCryptoProvider();
		int OutLen = 0;
		Provider.EncryptUpdate(FContext, Buffer, Index, Size, ref rslt, 0, ref OutLen, null, null, null);
		InPos = (FSpool == null) ? 0 : FSpool.Length;
		SBUtils.__Global.SetLength(ref FSpool, InPos + OutLen);
		Provider.EncryptUpdate(FContext, Buffer, Index, Size, ref FSpool, InPos, ref OutLen, null, null, null);
		SBUtils.__Global.SetLength(ref FSpool, InPos + OutLen);
	}
	
	/// <summary>
	/// Emits all ciphertext collected since EncryptInit in one WriteToOutput call, then releases
	/// the context.
	/// </summary>
	protected internal override void EncryptFinal() {
		int OutLen = 0;
		byte[] rslt = null;
		
		TElCustomCryptoProvider Provider = GetSuitableCryptoProvider();
		OutLen = 0;
		Provider.EncryptFinal(FContext, ref rslt, 0, ref OutLen, null, null, null);
		int InPos = (FSpool == null) ? 0 : FSpool.Length;
		SBUtils.__Global.SetLength(ref FSpool, InPos + OutLen);
		Provider.EncryptFinal(FContext, ref FSpool, InPos, ref OutLen, null, null, null);
		SBUtils.__Global.SetLength(ref FSpool, InPos + OutLen);
		WriteToOutput(FSpool, 0, (FSpool == null) ? 0 : FSpool.Length);
		FContext.CryptoProvider.ReleaseCryptoContext(ref FContext);
	}
	
	/// <summary>
	/// Decryption needs key material that reports SecretKey; otherwise it fails before any context
	/// is opened.
	/// </summary>
	protected internal override void DecryptInit() {
		if (FKeyMaterial == null) throw new EElPublicKeyCryptoError("Bad key material");
		if (!FKeyMaterial.SecretKey) throw new EElPublicKeyCryptoError("Bad key material");
		SBUtils.__Global.SetLength(ref FSpool, 0);
		TElRelativeDistinguishedName ContextProps = new TElRelativeDistinguishedName();
		try {
			AdjustContextProps(ContextProps);
			FContext = GetSuitableCryptoProvider().DecryptInit((int)29699/*CALG_ELGAMAL_SIGN*/, (int)0/*DEFAULT_PROVIDER*/, 
				FKeyMaterial.FKey, ContextProps, null, null);
		} finally {
			Object _ = ContextProps; SBUtils.__Global.FreeAndNil(ref _); ContextProps = _ as TElRelativeDistinguishedName;
		}
	}
	
	/// <summary>
	/// Appends this chunk's plaintext to the spool with the same two provider calls.
	/// </summary>
	protected internal override void DecryptUpdate(byte[] Buffer, int Index, int Size) {
		int InPos = 0;
		byte[] rslt = null;
		
		TElCustomCryptoProvider Provider = GetSuitableCryptoProvider();
		int OutLen = 0;
		Provider.DecryptUpdate(FContext, Buffer, Index, Size, ref rslt, 0, ref OutLen, null, null, null);
		InPos = (FSpool == null) ? 0 : FSpool.Length;
		SBUtils.__Global.SetLength(ref FSpool, InPos + OutLen);
		Provider.DecryptUpdate(FContext, Buffer, Index, Size, ref FSpool, InPos, ref OutLen, null, null, null);
		SBUtils.__Global.SetLength(ref FSpool, InPos + OutLen);
	}
	
	/// <summary>
	/// Writes the collected plaintext and releases the context, ending the decryption.
	/// </summary>
	protected internal override void DecryptFinal() {
		int InPos = 0;
		byte[] rslt = null;
		
		TElCustomCryptoProvider Provider = GetSuitableCryptoProvider();
		int OutLen = 0;
		Provider.DecryptFinal(FContext, ref rslt, 0, ref OutLen, null, null, null);
		InPos = (FSpool == null) ? 0 : FSpool.Length;
		SBUtils.__Global.SetLength(ref FSpool, InPos + OutLen);
		Provider.DecryptFinal(FContext, ref FSpool, InPos, ref OutLen, null, null, null);
		SBUtils.__Global.SetLength(ref FSpool, InPos + OutLen);
		WriteToOutput(FSpool, 0, (FSpool == null) ? 0 : FSpool.Length);
		FContext.CryptoProvider.ReleaseCryptoContext(ref FContext);
	}
	
	/// <summary>
	/// The signature slice given by Index and SigSize goes to the provider when the context is
	/// opened, so the Update calls supply only the signed data.
	/// </summary>
	protected internal override void VerifyInit(bool Detached, byte[] Signature, int Index, int SigSize) {
		if (FKeyMaterial == null) throw new EElPublicKeyCryptoError("Bad key material");
		if (!FKeyMaterial.PublicKey) throw new EElPublicKeyCryptoError("Bad key material");
		SBUtils.__Global.SetLength(ref FSpool, 0);
		TElRelativeDistinguishedName ContextProps = new TElRelativeDistinguishedName();
		try {
			AdjustContextProps(ContextProps);
			FContext = GetSuitableCryptoProvider().VerifyInit((int)29699/*CALG_ELGAMAL_SIGN*/, 
				FKeyMaterial.FKey, Signature, Index, SigSize, ContextProps, null, null);
		} finally {
			Object _ = ContextProps; SBUtils.__Global.FreeAndNil(ref _); ContextProps = _ as TElRelativeDistinguishedName;
		}
	}
	
	/// <summary>
	/// Any bytes the provider returns while verifying are kept in the spool, though VerifyFinal
	/// writes none of them out.
	/// </summary>
	protected internal override void VerifyUpdate(byte[] Buffer, int Index, int Size) {
		int InPos = 0;
		byte[] rslt = null;
		
		TElCustomCryptoProvider Provider = GetSuitableCryptoProvider();
		int OutLen = 0;
		Provider.VerifyUpdate(FContext, Buffer, Index, Size, ref rslt, 0, ref OutLen, null, null, null);
		InPos = (FSpool == null) ? 0 : FSpool.Length;
		SBUtils.__Global.SetLength(ref FSpool, InPos + OutLen);
		Provider.VerifyUpdate(FContext, Buffer, Index, Size, ref FSpool, InPos, ref OutLen, null, null, null);
		SBUtils.__Global.SetLength(ref FSpool, InPos + OutLen);
	}
	
	/// <summary>
	/// Maps the provider's status from the second VerifyFinal call to a result: 0 means success, 1
	/// an invalid signature, 2 a missing key, and any other value a general failure.
	/// </summary>
	protected internal override TSBPublicKeyVerificationResult VerifyFinal() {
		int stage = 0;
		byte[] rslt = null;
		
		TElCustomCryptoProvider provider = GetSuitableCryptoProvider();
		int OutLen = 0;
		provider.VerifyFinal(FContext, ref rslt, 0, ref OutLen, null, null, null);
		int InPos = (FSpool == null) ? 0 : FSpool.Length;
		SBUtils.__Global.SetLength(ref FSpool, InPos + OutLen);
		stage = provider.VerifyFinal(FContext, ref FSpool, InPos, ref OutLen, null, null, null);
		SBUtils.__Global.SetLength(ref FSpool, InPos + OutLen);
		TSBPublicKeyVerificationResult result = default(TSBPublicKeyVerificationResult);
		switch (stage) {
			case 0: result = TSBPublicKeyVerificationResult.pkvrSuccess; break;
			case 1: result = TSBPublicKeyVerificationResult.pkvrInvalidSignature; break;
			case 2: result = TSBPublicKeyVerificationResult.pkvrKeyNotFound; break;
			default: result = TSBPublicKeyVerificationResult.pkvrFailure; break;
		}
		// The context is released only after the status has been mapped, so a new VerifyInit is
		// needed for the next check.
		FContext.CryptoProvider.ReleaseCryptoContext(ref FContext);
		return result;
	}
	
	/// <summary>
	/// Bases every size on the byte length of the modulus P, taken as 0 when P is null; any
	/// operation not listed in the switch returns 0.
	/// </summary>
	protected internal override int EstimateOutputSize(byte[] InBuffer, int InIndex, int InSize, TSBPublicKeyOperation Operation) {
		int Result = 0;
		if (!(KeyMaterial is TElElGamalKeyMaterial)) throw new EElPublicKeyCryptoError("Bad key material");
		// Encryption input longer than P is rejected here instead of in the provider. Example:
		// with a 128-byte P, a 129-byte input throws.
		if (Operation == TSBPublicKeyOperation.pkoEncrypt && (InSize > ((KeyMaterial as TElElGamalKeyMaterial).P == null ? 0 : (KeyMaterial as TElElGamalKeyMaterial).P.Length)))
			throw new EElPublicKeyCryptoError("Input is too long");
		switch (Operation) {
			case TSBPublicKeyOperation.pkoEncrypt:
			case TSBPublicKeyOperation.pkoSignDetached:
				// Allows room for two values the size of P plus 16 bytes. Example: a 128-byte P
				// gives 128 * 2 + 16 = 272.
				Result = (((KeyMaterial as TElElGamalKeyMaterial).P == null ? 0 : (KeyMaterial as TElElGamalKeyMaterial).P.Length) * 2 + 16);
				break;
			case TSBPublicKeyOperation.pkoDecrypt:
				Result = (KeyMaterial as TElElGamalKeyMaterial).P == null ? 0 : (KeyMaterial as TElElGamalKeyMaterial).P.Length;
				break;
			case TSBPublicKeyOperation.pkoVerify:
				Result = 0;
				break;
		}
		return Result;
	}
	
	/// <summary>
	/// Restores the defaults: hashed binary input, binary output and SHA-1 as the hash.
	/// </summary>
	protected internal void Reset() {
		FInputIsHash = true;
		FInputEncoding = TSBPublicKeyCryptoEncoding.pkeBinary;
		FOutputEncoding = TSBPublicKeyCryptoEncoding.pkeBinary;
		FHashAlg = (int)28929/*CALG_SHA1*/;
	}
	
	protected override void Dispose(bool Disposing) {
		base.Dispose(Disposing);
	}
	
	/// <summary>
	/// The OID must be accepted by the MetaClass or construction throws; SHA-1 becomes the hash
	/// algorithm.
	/// </summary>
	public TElElGamalPublicKeyCrypto(byte[] OID, [DefaultParameterValue(null)] TElCustomCryptoProvider CryptoProvider) : base(CryptoProvider) {
		if (!(GetMetaClass() as TElElGamalPublicKeyCrypto.MetaClass).IsAlgorithmSupported(OID)) throw new EElPublicKeyCryptoError("Unsupported algorithm: {0}");
		FHashAlg = (int)28929/*CALG_SHA1*/;
	}
	
	/// <summary>
	/// Accepts only the two algorithm ids that MetaClass.IsAlgorithmSupported(int) lists, and sets
	/// SHA-1 as the hash.
	/// </summary>
	public TElElGamalPublicKeyCrypto(int Alg, [DefaultParameterValue(null)] TElCustomCryptoProvider CryptoProvider) : base(CryptoProvider) {
		if (!(GetMetaClass() as TElElGamalPublicKeyCrypto.MetaClass).IsAlgorithmSupported(Alg)) throw new EElPublicKeyCryptoError("Unsupported algorithm: {0}");
		FHashAlg = (int)28929/*CALG_SHA1*/;
	}
	
	/// <summary>
	/// Chains through the provider-only constructor, so a parameterless instance uses
	/// PKC_TYPE_ELGAMAL and a null provider.
	/// </summary>
	public TElElGamalPublicKeyCrypto() : this((SBCryptoProv.TElCustomCryptoProvider)null)
	{
	}

	public TElElGamalPublicKeyCrypto(TElCustomCryptoProvider CryptoProvider) : this((int)14/*PKC_TYPE_ELGAMAL*/, CryptoProvider) {}
	
	/// <summary>
	/// Copies the A and B slices and lets SBElgamal encode them into a scratch buffer of BlobSize
	/// bytes. BlobSize always comes back as the encoded length, so a call with too small a size
	/// writes nothing and still reports the size it needs.
	/// </summary>
	public void EncodeResult(byte[] A, int AIndex, int ASize, byte[] B, int BIndex, int BSize, ref byte[] Blob, int BlobIndex, ref int BlobSize) {
		byte[] tmp1 = SBUtils.__Global.Copy(A, AIndex, ASize);
		byte[] tmp2 = SBUtils.__Global.Copy(B, BIndex, BSize);
		byte[] blob = null;
		SBUtils.__Global.SetLength(ref blob, BlobSize);
		int size = BlobSize;
		SBElgamal.__Global.EncodeResult(tmp1, tmp2, ref blob, ref size);
		// Copies into the caller's blob only when the encoding fits in the space the caller
		// offered.
		if (size <= BlobSize)
			SBUtils.__Global.Move(blob, 0, Blob, BlobIndex, size);
		BlobSize = size;
	}
	
	/// <summary>
	/// Splits a blob into its two values through SBElgamal, using scratch buffers of the sizes the
	/// caller offered; ASize and BSize come back as the decoded lengths either way.
	/// </summary>
	public void DecodeResult(byte[] Blob, int BlobIndex, int BlobSize, ref byte[] A, int AIndex, ref int ASize, ref byte[] B, int BIndex, ref int BSize) {
		int tmpASize, tmpBSize;
		byte[] tmpBlob = null, tmpA = null, tmpB = null;
		tmpBlob = SBUtils.__Global.Copy(Blob, BlobIndex, BlobSize);
		SBUtils.__Global.SetLength(ref tmpA, ASize);
		SBUtils.__Global.SetLength(ref tmpB, BSize);
		
		tmpASize = ASize;
		tmpBSize = BSize;
		
		SBElgamal.__Global.DecodeResult(tmpBlob, ref tmpA, ref tmpASize, ref tmpB, ref tmpBSize);
		// Both parts are copied only when each one fits; if either is too large, neither is
		// written, so the caller can retry with the returned sizes.
		if (tmpASize <= ASize && tmpBSize <= BSize) {
			SBUtils.__Global.Move(tmpA, 0, A, AIndex, tmpASize);
			SBUtils.__Global.Move(tmpB, 0, B, BIndex, tmpBSize);
		}
		ASize = tmpASize;
		BSize = tmpBSize;
	}
	
	/// <summary>
	/// Returns the shared MetaClass singleton, which the constructors use to check algorithm
	/// support.
	/// </summary>
	public override TElPublicKeyCrypto.MetaClass GetMetaClass() {
		return MetaClass.Instance;
	}
	
	protected internal static String GetDescription() {
		return MetaClass.Instance.GetDescription();
	}
	
	protected internal static String GetName() {
		return MetaClass.Instance.GetName();
	}
	
	/// <summary>
	/// Static helpers forward to the singleton so support can be queried without an instance.
	/// </summary>
	protected internal static bool IsAlgorithmSupported(byte[] OID) {
		return MetaClass.Instance.IsAlgorithmSupported(OID);
	}
	
	protected internal static bool IsAlgorithmSupported(int Alg) {
		return MetaClass.Instance.IsAlgorithmSupported(Alg);
	}
	
	
	[StructLayout(LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
	public new class MetaClass : TElPublicKeyCrypto.MetaClass {
		
		protected internal MetaClass() {
		}
		
		internal static readonly MetaClass instance;
		
		/// <summary>
		/// The single instance is built in the static constructor, so Instance is set before any
		/// caller can read it.
		/// </summary>
		static MetaClass() {
			instance = new MetaClass();
		}
		
		public new static MetaClass Instance {
			get {
				return instance;
			}
		}
		
		public override Type ActualType {
			get {
				return typeof (TElElGamalPublicKeyCrypto);
			}
		}
		
		public override Object @new() {
			return new TElElGamalPublicKeyCrypto();
		}
		
		public override Object @new(TElCustomCryptoProvider CryptoProvider) {
			return new TElElGamalPublicKeyCrypto(CryptoProvider);
		}
		
		public override Object @new(int Alg, [DefaultParameterValue(null)] TElCustomCryptoProvider CryptoProvider) {
			return new TElElGamalPublicKeyCrypto(Alg, CryptoProvider);
		}
		
		public override Object @new(byte[] OID, [DefaultParameterValue(null)] TElCustomCryptoProvider CryptoProvider) {
			return new TElElGamalPublicKeyCrypto(OID, CryptoProvider);
		}
		
		protected internal override String GetDescription() {
			return "Implements Elgamal signing and encryption operations.";
		}
		
		protected internal override String GetName() {
			return "Elgamal";
		}
		
		protected internal override bool IsAlgorithmSupported(byte[] OID) {
			return false;
		}
		
		/// <summary>
		/// PKC_TYPE_ELGAMAL and CALG_ELGAMAL_SIGN are accepted; every other id is rejected.
		/// </summary>
		protected internal override bool IsAlgorithmSupported(int Alg) {
			switch (Alg) {
				case (int)14 /*PKC_TYPE_ELGAMAL*/: 
				case (int)29699/*CALG_ELGAMAL_SIGN*/: 
					return true;
			}
			return false;
		}
	}
}



} // namespace SBPublicKeyCrypto

namespace SBSMIMESignatures {
using SBX509;
using SBConstants;
using SBRSA;
using SBDSA;
using SBPKCS8;
using SBPKCS12;
using SBASN1;
using SBSymmetricCrypto;

[StructLayout(LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
public  partial class TElSMIMEMessageVerifier : SBMessages.TElMessageVerifier {
	/// <summary>
	/// Set only while scanning attributes in Verify or VerifyDetached; it is not cleared first, so
	/// a message with no signing-time attribute leaves the previous value in place.
	/// </summary>
	private DateTime FSigningTime;
	
	/// <summary>
	/// Reads a DER time value: the first byte is the tag, and the text starts after the tag and a
	/// one-byte length. Example: a 15-byte UTCTime gives tag 23, skips the length byte and parses
	/// 13 characters; an empty input or any other tag yields the zero DateTime.
	/// </summary>
	private DateTime ProcessTime(byte[] Time) {
		byte Tag = 0;
		byte[] Val = null;
		DateTime Result;
		
		if ((Time == null ? 0 : Time.Length) == 0) {
			Result = new DateTime(0L);
			return Result;
		}
		
		Tag = Time[0];
		SBUtils.__Global.SetLength(ref Val, (Time == null ? 0 : Time.Length) - 2);
		SBUtils.__Global.Move(Time, 2, Val, 0, (Val == null ? 0 : Val.Length));
		switch (Tag) {
			case 23/*SB_ASN1_UTCTIME*/: Result = SBUtils.__Global.UTCTimeToDateTime(SBUtils.__Global.StringOfBytes(Val)); break;
			case 24/*SB_ASN1_GENERALIZEDTIME*/: Result = SBUtils.__Global.GeneralizedTimeToDateTime(SBUtils.__Global.StringOfBytes(Val)); break;
			default: Result = new DateTime(0L); break;
		}
		return Result;
	}
	
	/// <summary>
	/// Returns the base result code on failure. On success the unwrapped content goes to OutBuffer
	/// and the message-digest attribute is checked against a hash of that content computed with
	/// HashAlgorithm.
	/// </summary>
	public override int Verify(byte[] InBuffer, ref byte[] OutBuffer, ref int OutSize) {
		byte[] OS = null;
		int OSS = 0, I = 0, Pos = 0;
		int Result = 0;
		byte[] MsgDigest = null, Tmp = null, encRes = null;
		
		TElASN1ConstrainedTag Signed = null;
		TElHashFunction HashFunc = null;
		OSS = 0;
		OS = null;
		// First base call, with no output buffer, only measures the content size into OSS.
		base.Verify(InBuffer, ref OS, ref OSS);
		// If the caller's buffer is smaller than the content, the needed size goes back in OutSize
		// together with code 8196, and nothing is written.
		if (OSS > OutSize) {
			OutSize = OSS;
			Result = 8196;
			return Result;
		}
		SBUtils.__Global.SetLength(ref OS, OSS);
		
		// Second base call fills the buffer, now sized exactly to the content.
		Result = base.Verify(InBuffer, ref OS, ref OSS);
		if (Result != 0) return Result;
		
		Signed = new TElASN1ConstrainedTag();
		// If the content parses as ASN.1 and its first field is constructed, each child is saved
		// without its header and the pieces are joined. Otherwise the raw content is copied
		// unchanged.
		if (Signed.LoadFromBuffer(OS)) {
			if (Signed.GetField(0).IsConstrained) {
				int OP = 0;
				SBUtils.__Global.SetLength(ref Tmp, OSS);
				Pos = 0;
				OSS = OutSize;
				OP = 0;
				int stop5 = (Signed.GetField(0) as TElASN1ConstrainedTag).Count - 1;
				for (I = 0; I <= stop5; I++) {
					// Offers SaveToBuffer only the space the caller still has left, given the
					// bytes already written at offset OP.
					OSS = OutSize - OP;
					(Signed.GetField(0) as TElASN1ConstrainedTag).GetField(I).WriteHeader = false;
					(Signed.GetField(0) as TElASN1ConstrainedTag).GetField(I).SaveToBuffer(ref Tmp, ref OSS);
					OP += OSS;
					// Pos and OP grow in step, so each child's bytes land right after the previous
					// one.
					Array.Copy(Tmp, 0, OutBuffer, Pos, OSS);
					Pos += OSS;
				}
				OutSize = OP;
			} else {
				Array.Copy(OS, 0, OutBuffer, 0, OSS);
				OutSize = OSS;
			}
		} else {
			Array.Copy(OS, 0, OutBuffer, 0, OSS);
			OutSize = OSS;
		}

		// Finds the message-digest and signing-time attributes by OID; if either appears more than
		// once, the last one wins.
		if (Attributes.Count > 0) {
			int stop6 = Attributes.Count - 1;
			for (I = 0; I <= stop6; I++) {
				if (SBUtils.__Global.CompareContent(Attributes[I], __Global.OID_MESSAGE_DIGEST))
					MsgDigest = Attributes.get_Values(I)[0] as byte[];
				else if (SBUtils.__Global.CompareContent(Attributes[I], __Global.OID_SIGNING_TIME))
					if (Attributes.get_Values(I).Count > 0) FSigningTime = ProcessTime(Attributes.get_Values(I)[0] as byte[]);
					else FSigningTime = new DateTime(0L);
			}
		}
		
		// A message with no attributes, or with an empty digest value, ends with 8273 before any
		// hash is computed.
		if (Attributes.Count == 0 || (MsgDigest == null ? 0 : MsgDigest.Length) == 0) {
			Result = 8273;
		} else {
			HashFunc = new TElHashFunction(HashAlgorithm, (SBCryptoProv.TElCustomCryptoProvider)null);
			HashFunc.Update(OutBuffer, 0, OutSize);
			encRes = HashFunc.Finish();
			if ((encRes == null ? 0 : encRes.Length) > 0) {
				Result = 8272;
				// The stored digest must be a DER octet string wrapping exactly the computed hash.
				// Example: SHA-1 gives 20 bytes, so the attribute must be 22 bytes long, begin
				// with 0x04 and 0x14, and its last 20 bytes must match; otherwise 8272 remains.
				if (((MsgDigest == null ? 0 : MsgDigest.Length) == (encRes == null ? 0 : encRes.Length) + 2) && (MsgDigest[0] == 0x04/* asn.1.OCTSTR */) && (MsgDigest[1] == (encRes == null ? 0 : encRes.Length))) {
					if (SBUtils.__Global.CompareMem(MsgDigest, 2, encRes, 0, (encRes == null ? 0 : encRes.Length))) Result = 0;
				}
			} else Result = 8200;
		}
		return Result;
	}
	
	/// <summary>
	/// Checks detached content: the signature goes through the base verifier, and the
	/// message-digest attribute is compared with a hash of Buffer, the content supplied by the
	/// caller.
	/// </summary>
	public override int VerifyDetached(byte[] Buffer, byte[] Signature) {
		byte[] Buf = null;
		int BufSize = (Signature == null ? 0 : Signature.Length);
		int I = 0, Result = 0;
		
		byte[] MsgDigest = null, encRes = null;
		TElHashFunction HashFunc = null;
		
		// The output buffer is sized to the signature length and filled by a single base call,
		// with no separate size query.
		SBUtils.__Global.SetLength(ref Buf, BufSize);
		
		Result = base.Verify(Signature, ref Buf, ref BufSize);
		if (Result != 0) return Result;
		
		int stop7 = Attributes.Count - 1;
		for (I = 0; I <= stop7; I++) {
			if (SBUtils.__Global.CompareContent(Attributes[I], __Global.OID_MESSAGE_DIGEST))
				MsgDigest = Attributes.get_Values(I)[0] as byte[];
			else if (SBUtils.__Global.CompareContent(Attributes[I], __Global.OID_SIGNING_TIME))
				if (Attributes.get_Values(I).Count > 0) FSigningTime = ProcessTime(Attributes.get_Values(I)[0] as byte[]);
				else FSigningTime = new DateTime(0L);
		}

		// The content is hashed in full with HashAlgorithm; if the hash comes back empty the
		// result is 8200, otherwise the same octet-string check as in Verify decides between 8272
		// and 0.
		HashFunc = new TElHashFunction(HashAlgorithm, (SBCryptoProv.TElCustomCryptoProvider)null);
		HashFunc.Update(Buffer, 0, (Buffer == null ? 0 : Buffer.Length));
		encRes = HashFunc.Finish();
		if ((encRes == null ? 0 : encRes.Length) > 0) {
			Result = 8272;
			if (((MsgDigest == null ? 0 : MsgDigest.Length) == (encRes == null ? 0 : encRes.Length) + 2) && (MsgDigest[0] == 0x04/* asn.1.OCTSTR */) && (MsgDigest[1] == (encRes == null ? 0 : encRes.Length))) {
				if (SBUtils.__Global.CompareMem(MsgDigest, 2, encRes, 0, (encRes == null ? 0 : encRes.Length))) Result = 0;
			}
		} else Result = 8200;
		
		return Result;
	}
	
	public TElSMIMEMessageVerifier(System.ComponentModel.Component AOwner) : base(AOwner) {}
	
	public TElSMIMEMessageVerifier() {}
	
	/// <summary>
	/// Reflects the last parsed signing-time attribute and reads as the zero DateTime when none was
	/// decodable.
	/// </summary>
	public DateTime SigningTime {
		get {
			return FSigningTime;
		}
   	}
}



} // namespace SBSMIMESignatures

namespace SBX509Ext {
using SBStrUtils;
using SBUtils;
using SBX509;
using SBASN1Tree;
using System.Security;
using System.Runtime.Serialization;

[StructLayout(LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
public  partial class EElCertificateException : System.Exception {
	public EElCertificateException() {
	}
	
	public EElCertificateException(String message) : 
			base(message) {
	}
	
	public EElCertificateException(String message, Exception innerException) : 
			base(message, innerException) {
	}
	
	/// <summary>
	/// Serialization constructor, so the exception can be rebuilt by formatter-based serialization.
	/// </summary>
	protected EElCertificateException(SerializationInfo info, StreamingContext context) : 
			base(info, context) {
	}
}



} // namespace SBX509Ext

namespace SBCRL {
using SBUtils;
using SBX509;
using SBASN1Tree;

/// <summary>
/// Holds one CRL entry: the serial number of a revoked certificate, its revocation date and its
/// entry extensions.
/// </summary>
[StructLayout(LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
public  class TElRevocationItem {
	internal byte[] FSerialNumber;
	internal DateTime FRevocationDate;
	internal TElCRLEntryExtensions FExtensions;

	public TElRevocationItem() {
		// The extensions collection is created here and has no setter, so it stays the same object
		// for the item's whole life.
		FExtensions = new TElCRLEntryExtensions();
	}

	public byte[] SerialNumber {
		get {
			return FSerialNumber;
		}
		// Stores the array reference as given, so later changes the caller makes to that array
		// show through this property.
		set {
			FSerialNumber = value;
		}
	}

	public DateTime RevocationDate {
		get {
			return FRevocationDate;
		}
		set {
			FRevocationDate = value;
		}
	}

	public TElCRLEntryExtensions Extensions {
		get {
			return FExtensions;
		}
	}
}



} // namespace SBCRL
