/*
 * Provides the base for public-key encrypt, decrypt, sign and verify operations, with the actual
 * cryptography left to the Init/Update/Final overrides and EstimateOutputSize. Every public entry
 * point checks the busy flag, capability and key presence, then feeds input through DecodeInput
 * into FInputSpool, or reads it from a stream, and runs the matching Internal method, whose output
 * lands in FOutput or FOutputStream, optionally Base64-encoded. Buffer calls use a size-query
 * convention: OutSize 0 returns the needed size, and a smaller non-zero size throws. The Begin/End
 * pairs run the same work on a TElPublicKeyCryptoWorkingThread: Begin sets FBusy and the async
 * flags, and End polls FAsyncOperationFinished, then reports failure or copies the result.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

namespace SBPublicKeyCrypto {
	[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
	public partial class TElPublicKeyCrypto : SBCustomCrypto.TElCustomCrypto {
		[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
		public class MetaClass {
			/// <summary>
			/// Single shared descriptor; the static constructor fills it once, and both Instance
			/// and GetMetaClass return this same object.
			/// </summary>
			internal readonly static MetaClass instance;
			protected internal MetaClass() {}
			public static MetaClass Instance { get { return instance; } }
			static MetaClass() { instance = new MetaClass(); }
			public virtual Type ActualType { get { return typeof(TElPublicKeyCrypto); } }
			#region Constructors wrappers
			public virtual Object @new() {
				return new TElPublicKeyCrypto();
			}
			public virtual Object @new(SBCryptoProv.TElCustomCryptoProvider CryptoProvider) {
				return new TElPublicKeyCrypto(CryptoProvider);
			}
			public virtual Object @new(int Alg, [Optional][DefaultParameterValue(null)] SBCryptoProv.TElCustomCryptoProvider CryptoProvider) {
				return new TElPublicKeyCrypto(Alg, CryptoProvider);
			}
			public virtual Object @new(byte[] OID, [Optional][DefaultParameterValue(null)] SBCryptoProv.TElCustomCryptoProvider CryptoProvider) {
				return new TElPublicKeyCrypto(OID, CryptoProvider);
			}
			#endregion
			#region SupportedXXX methods definitions
			/// <summary>
			/// This base descriptor reports a placeholder description and the name "Empty"; the
			/// static GetDescription and GetName further down return exactly these strings for this
			/// class.
			/// </summary>
			protected internal virtual String GetDescription() {
				return "Base class for public key encryption. Do not instantiate.";
			}
			protected internal virtual String GetName() {
				return "Empty";
			}
			/// <summary>
			/// Both IsAlgorithmSupported overloads answer false for every OID and every algorithm
			/// number at this level.
			/// </summary>
			protected internal virtual bool IsAlgorithmSupported(byte[] OID) {
				return false;
			}
			protected internal virtual bool IsAlgorithmSupported(int Alg) {
				return false;
			}
			#endregion
		}
		/// <summary>
		/// Instance-level access to the shared descriptor. It returns MetaClass.instance, the same
		/// object that MetaClass.Instance returns.
		/// </summary>
		public virtual MetaClass GetMetaClass() {
			return MetaClass.instance;
		}

		/// <summary>
		/// Key used by every operation. Public-key checks guard encrypt and verify, secret-key
		/// checks guard decrypt and sign. Changes are ignored while an async operation is pending.
		/// </summary>
		protected internal TElPublicKeyMaterial FKeyMaterial;
		/// <summary>
		/// Collects the result of buffer-mode operations. The Internal methods truncate it to zero
		/// first, and the End and buffer entry points copy it to the caller. In stream mode it only
		/// holds the Base64 tail before that tail is written out.
		/// </summary>
		protected internal byte[] FOutput;
		protected internal Stream FOutputStream;
		/// <summary>
		/// When true, WriteToOutput and the Base64 tails go to FOutputStream instead of
		/// accumulating in FOutput.
		/// </summary>
		protected internal bool FOutputIsStream;
		/// <summary>
		/// When true, SignDetached and VerifyDetached copy the data bytes raw rather than passing
		/// them through DecodeInput, so Base64 input encoding is not applied to them. The value is
		/// also pushed to the crypto context.
		/// </summary>
		protected internal bool FInputIsHash;
		protected internal TSBPublicKeyCryptoEncoding FInputEncoding;
		protected internal TSBPublicKeyCryptoEncoding FOutputEncoding;
		/// <summary>
		/// Base64 decoder state for input and encoder state for output. Each operation
		/// reinitializes the one it uses before feeding data.
		/// </summary>
		protected internal SBPEM.TSBBase64Context FInB64Ctx;
		protected internal SBPEM.TSBBase64Context FOutB64Ctx;
		/// <summary>
		/// Holds decoded input ready for the Update calls. It is reused between steps, so a later
		/// DecodeInput replaces whatever the previous step put there.
		/// </summary>
		protected internal byte[] FInputSpool;
		/// <summary>
		/// True from a Begin call until the matching End call, or until CancelAsyncOperation. While
		/// set, the setters silently ignore changes and every synchronous and Begin call throws.
		/// </summary>
		protected internal bool FBusy;
		/// <summary>
		/// The End methods and CancelAsyncOperation poll this flag. It is set in
		/// OnThreadTerminate after the results are copied, before the finished event fires.
		/// </summary>
		protected internal bool FAsyncOperationFinished;
		/// <summary>
		/// Callback fired by OnThreadTerminate with the success flag. The property setter ignores
		/// it while busy, but the event accessors at the end of the class combine delegates without
		/// that check.
		/// </summary>
		protected internal TSBAsyncOperationFinishedEvent FOnAsyncOperationFinished;
		protected internal SBCryptoProv.TElCustomCryptoProvider FCryptoProvider;
		/// <summary>
		/// Provider context. When present, the hash-algorithm and input-is-hash settings are
		/// written into it immediately, and Reset and Dispose release it through its own provider.
		/// </summary>
		protected internal SBCryptoProv.TElCustomCryptoContext FContext;
		/// <summary>
		/// Copied from the worker in OnThreadTerminate. The End methods throw FAsyncOperationError
		/// when it is false, or a generic message if that string is empty.
		/// </summary>
		protected internal bool FAsyncOperationSucceeded;
		protected internal String FAsyncOperationError;
		/// <summary>
		/// Operation started by the last Begin call. Each End method compares it with its own
		/// operation and throws "Incorrect function call" on a mismatch.
		/// </summary>
		protected internal TSBPublicKeyOperation FAsyncOperation;
		protected internal TSBPublicKeyVerificationResult FVerificationResult;
		/// <summary>
		/// Worker for the current async operation. It is created with FreeOnTerminate set, and
		/// OnThreadTerminate clears it after reading the worker's results.
		/// </summary>
		protected internal SBThreading.TElThread FWorkingThread;
		/// <summary>
		/// Hash algorithm number kept locally. It is only returned by GetHashAlgorithm when no
		/// context exists.
		/// </summary>
		protected internal int FHashAlg;
		/// <summary>
		/// Adds the input-is-hash flag to a parameter list, encoded as a buffer from the bool, so a
		/// context built from these parameters starts with the current setting.
		/// </summary>
		protected internal virtual void AdjustContextProps(SBRDN.TElRelativeDistinguishedName Params) {
			Params.Add(SBCryptoProv.__Global.SB_CTXPROP_INPUT_IS_HASH, SBCryptoProvUtils.__Global.GetBufferFromBool(FInputIsHash), (byte)(0));
		}
		
		/// <summary>
		/// Replaces FInputSpool with the decoded form of InData[InIndex..InIndex+InSize). Binary
		/// input is copied as is, and Base64 input is decoded in one self-contained pass that
		/// throws on malformed data.
		/// </summary>
		protected internal void DecodeInput(byte[] InData, int InIndex, int InSize) {
			if (FInputEncoding == TSBPublicKeyCryptoEncoding.pkeBinary) {
				// Binary: the spool is resized to exactly InSize and filled by a straight copy, so
				// an InSize of 0 leaves an empty spool.
				SBUtils.__Global.SetLength(ref FInputSpool, InSize);
				SBUtils.__Global.Move(InData, InIndex, FInputSpool, 0, InSize);
			}
			else {
				// The decoder is reset on every call, so state left over from an earlier operation
				// cannot leak into this input.
				SBPEM.__Global.B64InitializeDecoding(ref FInB64Ctx);
				int i= 0;
				// The first decode call only reports the needed length in i. The spool is then
				// sized to it and the second call does the real decode, returning false on bad
				// characters.
				SBPEM.__Global.B64Decode(ref FInB64Ctx, InData, InIndex, InSize, ref FInputSpool, 0, ref i);
				SBUtils.__Global.SetLength(ref FInputSpool, i);
				if (!SBPEM.__Global.B64Decode(ref FInB64Ctx, InData, InIndex, InSize, ref FInputSpool, 0, ref i)) throw new EElPublicKeyCryptoError("Invalid Base64 encoding");
				int j= 0;
				// Finalizing may produce trailing bytes. The first call reports their count in j
				// after the i bytes already decoded, and a second call writes them once the spool
				// has grown to i + j.
				bool FResult= SBPEM.__Global.B64FinalizeDecoding(ref FInB64Ctx, ref FInputSpool, i, ref j);
				if (j > 0) {
					SBUtils.__Global.SetLength(ref FInputSpool, i + j);
					FResult = SBPEM.__Global.B64FinalizeDecoding(ref FInB64Ctx, ref FInputSpool, i, ref j);
				}
				// Also throws when finalization alone rejects the input, for example on an
				// incomplete final group.
				if (!FResult) throw new EElPublicKeyCryptoError("Invalid Base64 encoding");
			}
		}
		
		/// <summary>
		/// Completion step for async work: it copies Success, ErrorMessage and VerificationResult
		/// off the worker into this object's fields, then marks the operation finished and raises
		/// the event.
		/// </summary>
		protected internal void OnThreadTerminate(Object Sender) {
			FAsyncOperationSucceeded = ((TElPublicKeyCryptoWorkingThread)(FWorkingThread)).Success;
			FAsyncOperationError = ((TElPublicKeyCryptoWorkingThread)(FWorkingThread)).ErrorMessage;
			FVerificationResult = ((TElPublicKeyCryptoWorkingThread)(FWorkingThread)).VerificationResult;
			// The worker is dropped before the flag is set, so CancelAsyncOperation's
			// FWorkingThread check sees no worker afterwards.
			FWorkingThread= null;
			// The finished flag is set before the event fires, so a handler may call an End
			// method on this thread to collect the result.
			FAsyncOperationFinished = true;
			if (FOnAsyncOperationFinished != null) FOnAsyncOperationFinished(this, FAsyncOperationSucceeded);
		}
		
		/// <summary>
		/// Capability queries behind SupportsEncryption and SupportsSigning. At this level they
		/// throw, so every public operation on a plain instance fails at its capability check.
		/// </summary>
		protected internal virtual bool GetSupportsEncryption() {
			throw new EElPublicKeyCryptoError("Unsupported operation");
		}
		
		protected internal virtual bool GetSupportsSigning() {
			throw new EElPublicKeyCryptoError("Unsupported operation");
		}
		
		/// <summary>
		/// Key changes are dropped silently while busy, so the running worker keeps the key it
		/// started with.
		/// </summary>
		protected internal virtual void SetKeyMaterial(TElPublicKeyMaterial Material) {
			if (FBusy) return;
			FKeyMaterial= Material;
		}
		
		/// <summary>
		/// Besides storing the flag, this updates a live context at once; without a context, the
		/// flag reaches new contexts through AdjustContextProps.
		/// </summary>
		protected internal void SetInputIsHash(bool Value) {
			if (FBusy) return;
			FInputIsHash= Value;
			if (FContext != null) FContext.SetContextProp(SBCryptoProv.__Global.SB_CTXPROP_INPUT_IS_HASH, SBCryptoProvUtils.__Global.GetBufferFromBool(Value));
		}
		
		protected internal void SetInputEncoding(TSBPublicKeyCryptoEncoding Value) {
			if (FBusy) return;
			FInputEncoding= Value;
		}
		
		protected internal void SetOutputEncoding(TSBPublicKeyCryptoEncoding Value) {
			if (FBusy) return;
			FOutputEncoding= Value;
		}
		
		/// <summary>
		/// Property-setter path for the completion callback. Like the other setters, it is a no-op
		/// while an operation is pending.
		/// </summary>
		protected internal void SetOnAsyncOperationFinished(TSBAsyncOperationFinishedEvent Value) {
			if (FBusy) return;
			FOnAsyncOperationFinished= Value;
		}
		
		/// <summary>
		/// Encrypts FInputSpool in one Init/Update/Final pass. FOutput starts empty, and if output
		/// is Base64 the encoder's tail is appended after the final step, or flushed to the stream
		/// in stream mode.
		/// </summary>
		protected internal void InternalEncrypt() {
			SBUtils.__Global.SetLength(ref FOutput, 0);
			// Output encoder is reset before EncryptInit, so anything the Update and Final steps
			// emit is encoded from a clean state.
			if (FOutputEncoding == TSBPublicKeyCryptoEncoding.pkeBase64) SBPEM.__Global.B64InitializeEncoding(ref FOutB64Ctx, 0, SBUtils.TSBEOLMarker.emNone);
			EncryptInit();
			try {
				// A null spool is passed as length 0, so empty input still runs Init and Final.
				EncryptUpdate(FInputSpool, 0, (FInputSpool == null) ? (0) : FInputSpool.Length);
			}
			finally {
				// Final runs even when Update throws, so the operation is always closed before the
				// exception propagates.
				EncryptFinal();
			}
			if (FOutputEncoding == TSBPublicKeyCryptoEncoding.pkeBase64) {
				int i= 0;
				// j is the byte count already in FOutput, so the Base64 tail is written starting
				// at that offset.
				int j= (FOutput == null) ? (0) : FOutput.Length;
				// Size query: i receives how many tail characters the encoder still holds, FOutput
				// grows by that amount, and the second call writes them at offset j.
				SBPEM.__Global.B64FinalizeEncoding(ref FOutB64Ctx, ref FOutput, j, ref i);
				SBUtils.__Global.SetLength(ref FOutput, j + i);
				SBPEM.__Global.B64FinalizeEncoding(ref FOutB64Ctx, ref FOutput, j, ref i);
				// In stream mode the whole FOutput, which here is just the encoded tail, is
				// written out and cleared, so nothing stays buffered for the next call.
				if (FOutputIsStream) {
					FOutputStream.Write(FOutput, 0, (FOutput == null) ? (0) : (FOutput.Length));
					SBUtils.__Global.SetLength(ref FOutput, 0);
				}
			}
		}
		
		/// <summary>
		/// Same flow as InternalEncrypt, with the decrypt steps: empty FOutput, reset the encoder,
		/// Init/Update/Final with Final in a finally, then the Base64 tail.
		/// </summary>
		protected internal void InternalDecrypt() {
			SBUtils.__Global.SetLength(ref FOutput, 0);
			if (FOutputEncoding == TSBPublicKeyCryptoEncoding.pkeBase64) SBPEM.__Global.B64InitializeEncoding(ref FOutB64Ctx, 0, SBUtils.TSBEOLMarker.emNone);
			DecryptInit();
			try {
				DecryptUpdate(FInputSpool, 0, (FInputSpool == null) ? (0) : FInputSpool.Length);
			}
			finally {
				DecryptFinal();
			}
			if (FOutputEncoding == TSBPublicKeyCryptoEncoding.pkeBase64) {
				int i= 0;
				int j= (FOutput == null) ? (0) : FOutput.Length;
				SBPEM.__Global.B64FinalizeEncoding(ref FOutB64Ctx, ref FOutput, j, ref i);
				SBUtils.__Global.SetLength(ref FOutput, j + i);
				SBPEM.__Global.B64FinalizeEncoding(ref FOutB64Ctx, ref FOutput, j, ref i);
				if (FOutputIsStream) {
					FOutputStream.Write(FOutput, 0, (FOutput == null) ? (0) : (FOutput.Length));
					SBUtils.__Global.SetLength(ref FOutput, 0);
				}
			}
		}
		
		/// <summary>
		/// Attached signing of FInputSpool. SignInit(false) selects the non-detached form, and the
		/// output and Base64 handling match InternalEncrypt.
		/// </summary>
		protected internal void InternalSign() {
			SBUtils.__Global.SetLength(ref FOutput, 0);
			if (FOutputEncoding == TSBPublicKeyCryptoEncoding.pkeBase64) SBPEM.__Global.B64InitializeEncoding(ref FOutB64Ctx, 0, SBUtils.TSBEOLMarker.emNone);
			SignInit(false);
			try {
				SignUpdate(FInputSpool, 0, (FInputSpool == null) ? (0) : FInputSpool.Length);
			}
			finally {
				SignFinal();
			}
			if (FOutputEncoding == TSBPublicKeyCryptoEncoding.pkeBase64) {
				int i= 0;
				int j= (FOutput == null) ? (0) : FOutput.Length;
				SBPEM.__Global.B64FinalizeEncoding(ref FOutB64Ctx, ref FOutput, j, ref i);
				SBUtils.__Global.SetLength(ref FOutput, j + i);
				SBPEM.__Global.B64FinalizeEncoding(ref FOutB64Ctx, ref FOutput, j, ref i);
				if (FOutputIsStream) {
					FOutputStream.Write(FOutput, 0, (FOutput == null) ? (0) : (FOutput.Length));
					SBUtils.__Global.SetLength(ref FOutput, 0);
				}
			}
		}
		
		/// <summary>
		/// Detached signing over FInputSpool. It differs from InternalSign only in passing true to
		/// SignInit.
		/// </summary>
		protected internal void InternalSignDetached() {
			SBUtils.__Global.SetLength(ref FOutput, 0);
			if (FOutputEncoding == TSBPublicKeyCryptoEncoding.pkeBase64) SBPEM.__Global.B64InitializeEncoding(ref FOutB64Ctx, 0, SBUtils.TSBEOLMarker.emNone);
			SignInit(true);
			try {
				SignUpdate(FInputSpool, 0, (FInputSpool == null) ? (0) : FInputSpool.Length);
			}
			finally {
				SignFinal();
			}
			if (FOutputEncoding == TSBPublicKeyCryptoEncoding.pkeBase64) {
				int i= 0;
				int j= (FOutput == null) ? (0) : FOutput.Length;
				SBPEM.__Global.B64FinalizeEncoding(ref FOutB64Ctx, ref FOutput, j, ref i);
				SBUtils.__Global.SetLength(ref FOutput, j + i);
				SBPEM.__Global.B64FinalizeEncoding(ref FOutB64Ctx, ref FOutput, j, ref i);
				if (FOutputIsStream) {
					FOutputStream.Write(FOutput, 0, (FOutput == null) ? (0) : (FOutput.Length));
					SBUtils.__Global.SetLength(ref FOutput, 0);
				}
			}
		}
		
		/// <summary>
		/// Runs a non-detached verification, which can produce output as well as a result.
		/// VerifyInit gets no separate signature, and the result of VerifyFinal is returned after
		/// the Base64 tail is flushed.
		/// </summary>
		protected internal TSBPublicKeyVerificationResult InternalVerify() {
			SBUtils.__Global.SetLength(ref FOutput, 0);
			if (FOutputEncoding == TSBPublicKeyCryptoEncoding.pkeBase64) SBPEM.__Global.B64InitializeEncoding(ref FOutB64Ctx, 0, SBUtils.TSBEOLMarker.emNone);
			VerifyInit(false, null, 0, 0);
			int i, j;
			TSBPublicKeyVerificationResult FResult;
			try {
				VerifyUpdate(FInputSpool, 0, (FInputSpool == null) ? (0) : FInputSpool.Length);
			}
			finally {
				// The result is taken in the finally block, so VerifyFinal always runs. If Update
				// threw, that exception still propagates and this value is discarded.
				FResult = VerifyFinal();
			}
			if (FOutputEncoding == TSBPublicKeyCryptoEncoding.pkeBase64) {
				i= 0;
				j= (FOutput == null) ? (0) : FOutput.Length;
				SBPEM.__Global.B64FinalizeEncoding(ref FOutB64Ctx, ref FOutput, j, ref i);
				SBUtils.__Global.SetLength(ref FOutput, j + i);
				SBPEM.__Global.B64FinalizeEncoding(ref FOutB64Ctx, ref FOutput, j, ref i);
				if (FOutputIsStream) {
					FOutputStream.Write(FOutput, 0, (FOutput == null) ? (0) : (FOutput.Length));
					SBUtils.__Global.SetLength(ref FOutput, 0);
				}
			}
			return FResult;
		}
		
		/// <summary>
		/// Feeds the data in FInputSpool to a verification already started with the signature;
		/// VerifyDetached and BeginVerifyDetached call VerifyInit before this. It produces no
		/// output, only the VerifyFinal result.
		/// </summary>
		protected internal TSBPublicKeyVerificationResult InternalVerifyDetached() {
			TSBPublicKeyVerificationResult FResult;
			try {
				VerifyUpdate(FInputSpool, 0, (FInputSpool == null) ? (0) : FInputSpool.Length);
			}
			finally {
				FResult = VerifyFinal();
			}
			return FResult;
		}
		
		/// <summary>
		/// Stream encrypt: reads the input in one go, decodes it into the spool, then runs the
		/// buffer routine with output directed at OutStream.
		/// </summary>
		protected internal void InternalEncrypt(Stream InStream, Stream OutStream, [Optional][DefaultParameterValue(0)] int Count) {
			FOutputStream= OutStream;
			FOutputIsStream = true;
			// Count 0 means the rest of the stream: for example, Length 1000 at Position 200 gives
			// 800. The difference is cast to int.
			if (Count == 0) Count = (int)(InStream.Length - InStream.Position);
			byte[] FBuffer= null;
			SBUtils.__Global.SetLength(ref FBuffer, Count);
			int i;
			// A single Read with no loop. If the stream returns fewer than Count bytes, only the i
			// bytes actually read are decoded.
			i = InStream.Read(FBuffer, 0, Count);
			DecodeInput(FBuffer, 0, (int)(i));
			InternalEncrypt();
		}
		
		/// <summary>
		/// Stream decrypt, mirroring the stream encrypt: one read, DecodeInput, then
		/// InternalDecrypt writing to OutStream.
		/// </summary>
		protected internal void InternalDecrypt(Stream InStream, Stream OutStream, [Optional][DefaultParameterValue(0)] int Count) {
			FOutputStream= OutStream;
			FOutputIsStream = true;
			if (Count == 0) Count = (int)(InStream.Length - InStream.Position);
			byte[] FBuffer= null;
			SBUtils.__Global.SetLength(ref FBuffer, Count);
			int i;
			i = InStream.Read(FBuffer, 0, Count);
			DecodeInput(FBuffer, 0, (int)(i));
			InternalDecrypt();
		}
		
		/// <summary>
		/// Stream attached signing that processes the input in 4 KB chunks, decoding Base64
		/// incrementally across chunks instead of loading the whole input.
		/// </summary>
		protected internal void InternalSign(Stream InStream, Stream OutStream, [Optional][DefaultParameterValue(0)] int Count) {
			if (Count == 0) Count = (int)(InStream.Length - InStream.Position);
			// The size estimate runs before any state changes, so a subclass that rejects the size
			// throws before the streams are attached.
			EstimateOutputSize(null, 0, Count, TSBPublicKeyOperation.pkoSign);
			FOutputStream= OutStream;
			FOutputIsStream = true;
			// Input decoder is initialized once here and carried across chunks, so Base64 groups
			// split between two reads still decode correctly.
			if (FInputEncoding == TSBPublicKeyCryptoEncoding.pkeBase64) SBPEM.__Global.B64InitializeDecoding(ref FInB64Ctx);
			if (FOutputEncoding == TSBPublicKeyCryptoEncoding.pkeBase64) SBPEM.__Global.B64InitializeEncoding(ref FOutB64Ctx, 0, SBUtils.TSBEOLMarker.emNone);
			SignInit(false);
			int i;
			byte[] FBuffer= null;
			// The chunk buffer is 4096 bytes. Each read asks for min(4096, Count): Count 10000
			// reads 4096, 4096, then 1808.
			SBUtils.__Global.SetLength(ref FBuffer, 4 * 1024);
			try {
				while (Count > 0) {
					int i1 = InStream.Read(FBuffer, 0, (int)(SBUtils.__Global.Min((long)((FBuffer == null) ? (0) : FBuffer.Length), (long)Count)));
					if (i1 <= 0) break;
					if (FInputEncoding == TSBPublicKeyCryptoEncoding.pkeBase64) {
						i = 0;
						// Per chunk, the same two-call pattern applies: query the decoded length,
						// size the spool, decode, and sign only the i decoded bytes.
						SBPEM.__Global.B64Decode(ref FInB64Ctx, FBuffer, 0, (int)(i1), ref FInputSpool, 0, ref i);
						SBUtils.__Global.SetLength(ref FInputSpool, i);
						if (!SBPEM.__Global.B64Decode(ref FInB64Ctx, FBuffer, 0, (int)(i1), ref FInputSpool, 0, ref i)) throw new EElPublicKeyCryptoError("Invalid Base64 encoding");
						SignUpdate(FInputSpool, 0, (int)(i));
					}
					else SignUpdate(FBuffer, 0, (int)(i1));
					// Count is reduced by the bytes actually read. A Read that returns 0 before
					// Count reaches 0 ends the loop early.
					Count-= i1;
				}
				// After the last chunk, the decoder is finalized to release any bytes it still
				// holds, and they are signed if there are any.
				if (FInputEncoding == TSBPublicKeyCryptoEncoding.pkeBase64) {
					i = 0;
					SBPEM.__Global.B64FinalizeDecoding(ref FInB64Ctx, ref FInputSpool, 0, ref i);
					SBUtils.__Global.SetLength(ref FInputSpool, i);
					if (!SBPEM.__Global.B64FinalizeDecoding(ref FInB64Ctx, ref FInputSpool, 0, ref i)) throw new EElPublicKeyCryptoError("Invalid Base64 encoding");
					if (i > 0) SignUpdate(FInputSpool, 0, (int)(i));
				}
			}
			finally {
				// SignFinal and the Base64 tail flush run even if reading or decoding threw, so
				// the signer is always closed.
				SignFinal();
				if (FOutputEncoding == TSBPublicKeyCryptoEncoding.pkeBase64) {
					i = 0;
					// The tail is sized with a query at offset 0, then written directly to
					// OutStream. FOutput serves only as scratch space here.
					SBPEM.__Global.B64FinalizeEncoding(ref FOutB64Ctx, ref FOutput, 0, ref i);
					SBUtils.__Global.SetLength(ref FOutput, i);
					if (i > 0) {
						SBUtils.__Global.SetLength(ref FOutput, i);
						SBPEM.__Global.B64FinalizeEncoding(ref FOutB64Ctx, ref FOutput, 0, ref i);
						FOutputStream.Write(FOutput, 0, (int)(i));
					}
				}
			}
		}
		
		/// <summary>
		/// Stream detached signing. It uses the same chunked loop as InternalSign, but when
		/// InputIsHash is set the bytes are signed raw, with no Base64 decoding.
		/// </summary>
		protected internal void InternalSignDetached(Stream InStream, Stream OutStream, [Optional][DefaultParameterValue(0)] int Count) {
			if (Count == 0) Count = (int)(InStream.Length - InStream.Position);
			EstimateOutputSize(null, 0, Count, TSBPublicKeyOperation.pkoSignDetached);
			FOutputStream= OutStream;
			FOutputIsStream = true;
			// Decoding applies only when the input is not a hash and is Base64; a hash is always
			// taken as raw bytes.
			if ((!FInputIsHash)&&(FInputEncoding == TSBPublicKeyCryptoEncoding.pkeBase64)) SBPEM.__Global.B64InitializeDecoding(ref FInB64Ctx);
			// FOutput is cleared because its storage is reused below as scratch for the Base64
			// tail.
			SBUtils.__Global.SetLength(ref FOutput, 0);
			if (FOutputEncoding == TSBPublicKeyCryptoEncoding.pkeBase64) SBPEM.__Global.B64InitializeEncoding(ref FOutB64Ctx, 0, SBUtils.TSBEOLMarker.emNone);
			SignInit(true);
			int i;
			byte[] FBuffer= null;
			SBUtils.__Global.SetLength(ref FBuffer, 4 * 1024);
			try {
				while (Count > 0) {
					int i1 = InStream.Read(FBuffer, 0, (int)(SBUtils.__Global.Min((long)((FBuffer == null) ? (0) : FBuffer.Length), (long)Count)));
					if (i1 <= 0) break;
					if ((!FInputIsHash)&&(FInputEncoding == TSBPublicKeyCryptoEncoding.pkeBase64)) {
						i = 0;
						SBPEM.__Global.B64Decode(ref FInB64Ctx, FBuffer, 0, (int)(i1), ref FInputSpool, 0, ref i);
						SBUtils.__Global.SetLength(ref FInputSpool, i);
						if (!SBPEM.__Global.B64Decode(ref FInB64Ctx, FBuffer, 0, (int)(i1), ref FInputSpool, 0, ref i)) throw new EElPublicKeyCryptoError("Invalid Base64 encoding");
						SignUpdate(FInputSpool, 0, (int)(i));
					}
					else SignUpdate(FBuffer, 0, (int)(i1));
					Count-= i1;
				}
				if ((!FInputIsHash)&&(FInputEncoding == TSBPublicKeyCryptoEncoding.pkeBase64)) {
					i = 0;
					SBPEM.__Global.B64FinalizeDecoding(ref FInB64Ctx, ref FInputSpool, 0, ref i);
					SBUtils.__Global.SetLength(ref FInputSpool, i);
					if (!SBPEM.__Global.B64FinalizeDecoding(ref FInB64Ctx, ref FInputSpool, 0, ref i)) throw new EElPublicKeyCryptoError("Invalid Base64 encoding");
					if (i > 0) SignUpdate(FInputSpool, 0, (int)(i));
				}
			}
			finally {
				SignFinal();
				if (FOutputEncoding == TSBPublicKeyCryptoEncoding.pkeBase64) {
					i = 0;
					SBPEM.__Global.B64FinalizeEncoding(ref FOutB64Ctx, ref FOutput, 0, ref i);
					if (i > 0) {
						SBUtils.__Global.SetLength(ref FOutput, i);
						SBPEM.__Global.B64FinalizeEncoding(ref FOutB64Ctx, ref FOutput, 0, ref i);
						FOutputStream.Write(FOutput, 0, (int)(i));
					}
				}
			}
		}
		
		/// <summary>
		/// Stream non-detached verification, using the chunked decode and VerifyUpdate loop. The
		/// VerifyFinal result is returned after the output tail is flushed.
		/// </summary>
		protected internal TSBPublicKeyVerificationResult InternalVerify(Stream InStream, Stream OutStream, [Optional][DefaultParameterValue(0)] int Count) {
			if (Count == 0) Count = (int)(InStream.Length - InStream.Position);
			FOutputStream= OutStream;
			FOutputIsStream = true;
			if (FInputEncoding == TSBPublicKeyCryptoEncoding.pkeBase64) SBPEM.__Global.B64InitializeDecoding(ref FInB64Ctx);
			if (FOutputEncoding == TSBPublicKeyCryptoEncoding.pkeBase64) SBPEM.__Global.B64InitializeEncoding(ref FOutB64Ctx, 0, SBUtils.TSBEOLMarker.emNone);
			VerifyInit(false, null, 0, 0);
			int i;
			byte[] FBuffer= null;
			SBUtils.__Global.SetLength(ref FBuffer, 4 * 1024);
			TSBPublicKeyVerificationResult FResult;
			try {
				while (Count > 0) {
					int i1 = InStream.Read(FBuffer, 0, (int)(SBUtils.__Global.Min((long)((FBuffer == null) ? (0) : FBuffer.Length), (long)Count)));
					if (i1 <= 0) break;
					if (FInputEncoding == TSBPublicKeyCryptoEncoding.pkeBase64) {
						i = 0;
						SBPEM.__Global.B64Decode(ref FInB64Ctx, FBuffer, 0, (int)(i1), ref FInputSpool, 0, ref i);
						SBUtils.__Global.SetLength(ref FInputSpool, i);
						if (!SBPEM.__Global.B64Decode(ref FInB64Ctx, FBuffer, 0, (int)(i1), ref FInputSpool, 0, ref i)) throw new EElPublicKeyCryptoError("Invalid Base64 encoding");
						VerifyUpdate(FInputSpool, 0, (int)(i));
					}
					else VerifyUpdate(FBuffer, 0, (int)(i1));
					Count-= i1;
				}
				if (FInputEncoding == TSBPublicKeyCryptoEncoding.pkeBase64) {
					i = 0;
					SBPEM.__Global.B64FinalizeDecoding(ref FInB64Ctx, ref FInputSpool, 0, ref i);
					SBUtils.__Global.SetLength(ref FInputSpool, i);
					if (!SBPEM.__Global.B64FinalizeDecoding(ref FInB64Ctx, ref FInputSpool, 0, ref i)) throw new EElPublicKeyCryptoError("Invalid Base64 encoding");
					if (i > 0) VerifyUpdate(FInputSpool, 0, (int)(i));
				}
			}
			finally {
				// Captured in the finally block so verification is always finalized. If an
				// exception occurred, it propagates and this value is not returned.
				FResult = VerifyFinal();
				if (FOutputEncoding == TSBPublicKeyCryptoEncoding.pkeBase64) {
					i = 0;
					SBPEM.__Global.B64FinalizeEncoding(ref FOutB64Ctx, ref FOutput, 0, ref i);
					if (i > 0) {
						SBUtils.__Global.SetLength(ref FOutput, i);
						SBPEM.__Global.B64FinalizeEncoding(ref FOutB64Ctx, ref FOutput, 0, ref i);
						FOutputStream.Write(FOutput, 0, (int)(i));
					}
				}
			}
			return FResult;
		}
		
		/// <summary>
		/// Stream detached verification. The whole signature is read first, VerifyInit is started
		/// with it, then the data is streamed through VerifyUpdate in 4 KB chunks.
		/// </summary>
		protected internal TSBPublicKeyVerificationResult InternalVerifyDetached(Stream InStream, Stream SigStream, [Optional][DefaultParameterValue(0)] int InCount, [Optional][DefaultParameterValue(0)] int SigCount) {
			if (InCount == 0) InCount = (int)(InStream.Length - InStream.Position);
			// Each count defaults separately: a zero count means everything from that stream's
			// current position to its end.
			if (SigCount == 0) SigCount = (int)(SigStream.Length - SigStream.Position);
			int i;
			byte[] FBuffer= null;
			SBUtils.__Global.SetLength(ref FBuffer, SigCount);
			// Reads up to SigCount signature bytes; i, the number actually read, bounds what
			// DecodeInput sees.
			i = SBStreams.__Global.StreamRead(SigStream, ref FBuffer, 0, SigCount);
			// The signature goes through DecodeInput, so it is Base64-decoded whenever
			// InputEncoding is Base64, even when InputIsHash is set.
			DecodeInput(FBuffer, 0, (int)(i));
			// DecodeInput left the input decoder finalized on the signature, so it is
			// reinitialized before the data chunks are decoded.
			if ((!FInputIsHash)&&(FInputEncoding == TSBPublicKeyCryptoEncoding.pkeBase64)) SBPEM.__Global.B64InitializeDecoding(ref FInB64Ctx);
			// VerifyInit gets the decoded signature now, because the loop below overwrites
			// FInputSpool with data chunks.
			VerifyInit(true, FInputSpool, 0, (FInputSpool == null) ? (0) : FInputSpool.Length);
			// The signature-sized buffer is resized to 4096 and reused for the data chunks.
			SBUtils.__Global.SetLength(ref FBuffer, 4 * 1024);
			TSBPublicKeyVerificationResult FResult;
			try {
				while (InCount > 0) {
					int i1 = (int)(InStream.Read(FBuffer, 0, (int)(SBUtils.__Global.Min((long)((FBuffer == null) ? (0) : FBuffer.Length), (long)InCount))));
					if (i1 <= 0) break;
					if ((!FInputIsHash)&&(FInputEncoding == TSBPublicKeyCryptoEncoding.pkeBase64)) {
						i = 0;
						SBPEM.__Global.B64Decode(ref FInB64Ctx, FBuffer, 0, (int)(i1), ref FInputSpool, 0, ref i);
						SBUtils.__Global.SetLength(ref FInputSpool, i);
						if (!SBPEM.__Global.B64Decode(ref FInB64Ctx, FBuffer, 0, (int)(i1), ref FInputSpool, 0, ref i)) throw new EElPublicKeyCryptoError("Invalid Base64 encoding");
						VerifyUpdate(FInputSpool, 0, (int)(i));
					}
					else VerifyUpdate(FBuffer, 0, (int)(i1));
					InCount-= i1;
				}
				if ((!FInputIsHash)&&(FInputEncoding == TSBPublicKeyCryptoEncoding.pkeBase64)) {
					i = 0;
					SBPEM.__Global.B64FinalizeDecoding(ref FInB64Ctx, ref FInputSpool, 0, ref i);
					SBUtils.__Global.SetLength(ref FInputSpool, i);
					if (!SBPEM.__Global.B64FinalizeDecoding(ref FInB64Ctx, ref FInputSpool, 0, ref i)) throw new EElPublicKeyCryptoError("Invalid Base64 encoding");
					if (i > 0) VerifyUpdate(FInputSpool, 0, (int)(i));
				}
			}
			finally {
				FResult = VerifyFinal();
			}
			return FResult;
		}
		
		/// <summary>
		/// The Init/Update/Final hooks and EstimateOutputSize all throw at this level. A usable
		/// class must override the ones for the operations it supports.
		/// </summary>
		protected internal virtual void SignInit(bool Detached) {
			throw new EElPublicKeyCryptoError("Unsupported operation");
		}
		
		protected internal virtual void SignUpdate(byte[] Buffer, int Index, int Size) {
			throw new EElPublicKeyCryptoError("Unsupported operation");
		}
		
		protected internal virtual void SignFinal() {
			throw new EElPublicKeyCryptoError("Unsupported operation");
		}
		
		protected internal virtual void EncryptInit() {
			throw new EElPublicKeyCryptoError("Unsupported operation");
		}
		
		protected internal virtual void EncryptUpdate(byte[] Buffer, int Index, int Size) {
			throw new EElPublicKeyCryptoError("Unsupported operation");
		}
		
		protected internal virtual void EncryptFinal() {
			throw new EElPublicKeyCryptoError("Unsupported operation");
		}
		
		protected internal virtual void DecryptInit() {
			throw new EElPublicKeyCryptoError("Unsupported operation");
		}
		
		protected internal virtual void DecryptUpdate(byte[] Buffer, int Index, int Size) {
			throw new EElPublicKeyCryptoError("Unsupported operation");
		}
		
		protected internal virtual void DecryptFinal() {
			throw new EElPublicKeyCryptoError("Unsupported operation");
		}
		
		/// <summary>
		/// Detached and non-detached verification both start here. Signature, Index and SigSize
		/// carry the signature only in the detached case; the other callers pass null and zeros.
		/// </summary>
		protected internal virtual void VerifyInit(bool Detached, byte[] Signature, int Index, int SigSize) {
			throw new EElPublicKeyCryptoError("Unsupported operation");
		}
		
		protected internal virtual void VerifyUpdate(byte[] Buffer, int Index, int Size) {
			throw new EElPublicKeyCryptoError("Unsupported operation");
		}
		
		protected internal virtual TSBPublicKeyVerificationResult VerifyFinal() {
			throw new EElPublicKeyCryptoError("Unsupported operation");
		}
		
		/// <summary>
		/// Upper bound on output size for the given input and operation. Buffer entry points
		/// compare it with OutSize, and Begin and stream calls invoke it before starting without
		/// keeping the value.
		/// </summary>
		protected internal virtual int EstimateOutputSize(byte[] InBuffer, int InIndex, int InSize, TSBPublicKeyOperation Operation) {
			throw new EElPublicKeyCryptoError("Unsupported operation");
		}
		
		/// <summary>
		/// Output sink: appends Buffer[Index..Index+Size) to FOutput or writes it to FOutputStream,
		/// Base64-encoding it through the shared output encoder first when OutputEncoding is
		/// Base64.
		/// </summary>
		protected internal virtual void WriteToOutput(byte[] Buffer, int Index, int Size) {
			int i;
			byte[] FBuffer= null;
			if (FOutputEncoding == TSBPublicKeyCryptoEncoding.pkeBase64) {
				int i1= 0;
				// Same query-then-fill pattern: the first call reports the encoded length in i1,
				// FBuffer is sized, and the second call encodes. Bytes the encoder holds back stay
				// in its context until the final flush.
				SBPEM.__Global.B64Encode(ref FOutB64Ctx, Buffer, Index, Size, ref FBuffer, 0, ref i1);
				SBUtils.__Global.SetLength(ref FBuffer, i1);
				SBPEM.__Global.B64Encode(ref FOutB64Ctx, Buffer, Index, Size, ref FBuffer, 0, ref i1);
				if (FOutputIsStream) FOutputStream.Write(FBuffer, 0, (int)(i1));
				else {
					// In buffer mode FOutput grows by exactly the new bytes, for example 10
					// existing plus 8 encoded gives 18, and the new data is copied in at offset
					// 10.
					i = (FOutput == null) ? (0) : FOutput.Length;
					SBUtils.__Global.SetLength(ref FOutput, i + i1);
					SBUtils.__Global.Move(FBuffer, 0, FOutput, i, (int)(i1));
				}
			}
			else if (FOutputIsStream) FOutputStream.Write(Buffer, Index, Size);
			else {
				i = (FOutput == null) ? (0) : FOutput.Length;
				SBUtils.__Global.SetLength(ref FOutput, i + Size);
				SBUtils.__Global.Move(Buffer, Index, FOutput, i, Size);
			}
		}
		
		/// <summary>
		/// Returns output state to buffer mode with an empty FOutput and releases any context. The
		/// release goes through the context's own provider, which also receives the field by
		/// reference.
		/// </summary>
		protected internal void Reset() {
			SBUtils.__Global.SetLength(ref FOutput, 0);
			FOutputStream= null;
			FOutputIsStream= false;
			if ((FContext != null)&&(FContext.CryptoProvider != null)) FContext.CryptoProvider.ReleaseCryptoContext(ref FContext);
		}
		
		/// <summary>
		/// Releases the context only on explicit disposal and only if this object is not already
		/// disposed. base.Dispose runs in a finally block, so it runs even if the release throws.
		/// </summary>
		protected override void Dispose(bool Disposing) {
			if (Disposing) {
				try {
					if (!FDisposed) if ((FContext != null)&&(FContext.CryptoProvider != null)) FContext.CryptoProvider.ReleaseCryptoContext(ref FContext);
				}
				finally {
					base.Dispose(Disposing);
				}
			}
		}
		
		/// <summary>
		/// Provider choice in priority order: the one passed to the constructor, then the key
		/// material's provider, then the library default.
		/// </summary>
		protected internal virtual SBCryptoProv.TElCustomCryptoProvider GetSuitableCryptoProvider() {
			if (FCryptoProvider != null) return FCryptoProvider;
			else if ((FKeyMaterial != null)&&(FKeyMaterial.FProvider != null)) return FKeyMaterial.FProvider;
			else return SBCryptoProvDefault.__Global.DefaultCryptoProvider();
		}
		
		/// <summary>
		/// While busy this returns the fixed value 32767 without touching the context. Otherwise a
		/// context's hash OID takes precedence over FHashAlg.
		/// </summary>
		protected internal int GetHashAlgorithm() {
			int FResult;
			if (FBusy) {
				FResult = 32767;
				return FResult;
			}
			// The context stores the hash as an OID, so it is mapped back to an algorithm number
			// here.
			if (FContext != null) FResult = SBConstants.__Global.GetAlgorithmByOID(FContext.GetContextProp(SBCryptoProv.__Global.SB_CTXPROP_HASH_ALGORITHM, null), false);
			else FResult= FHashAlg;
			return FResult;
		}
		
		/// <summary>
		/// Stores the algorithm locally and, if a context exists, writes its OID into it. Both are
		/// skipped while busy.
		/// </summary>
		protected internal void SetHashAlgorithm(int Value) {
			if (FBusy) return;
			FHashAlg= Value;
			if (FContext != null) FContext.SetContextProp(SBCryptoProv.__Global.SB_CTXPROP_HASH_ALGORITHM, SBConstants.__Global.GetOIDByHashAlgorithm(Value));
		}
		
		/// <summary>
		/// The OID and algorithm overloads pass only the provider on to the main constructor.
		/// </summary>
		public TElPublicKeyCrypto(byte[] OID, [Optional][DefaultParameterValue(null)] SBCryptoProv.TElCustomCryptoProvider CryptoProvider) : this(CryptoProvider) {}
		
		public TElPublicKeyCrypto(int Alg, [Optional][DefaultParameterValue(null)] SBCryptoProv.TElCustomCryptoProvider CryptoProvider) : this(CryptoProvider) {}
		
		public TElPublicKeyCrypto() : this((SBCryptoProv.TElCustomCryptoProvider)null)
		{
		}

		/// <summary>
		/// Sets up an idle, binary-in/binary-out instance with no key. The provider may be null, in
		/// which case GetSuitableCryptoProvider falls back further.
		/// </summary>
		public TElPublicKeyCrypto(SBCryptoProv.TElCustomCryptoProvider CryptoProvider) {
			FKeyMaterial= null;
			FInputEncoding= TSBPublicKeyCryptoEncoding.pkeBinary;
			FOutputEncoding= TSBPublicKeyCryptoEncoding.pkeBinary;
			FBusy= false;
			FAsyncOperationFinished= false;
			FAsyncOperationSucceeded= false;
			FOnAsyncOperationFinished= null;
			FWorkingThread= null;
			FAsyncOperationError= "";
			FCryptoProvider= CryptoProvider;
		}
		
		/// <summary>
		/// Buffer encryption. Input is decoded into the spool, the estimate decides whether
		/// OutBuffer is large enough, and the encrypted bytes are copied to OutBuffer at OutIndex,
		/// with OutSize set to the actual length.
		/// </summary>
		public void Encrypt(byte[] InBuffer, int InIndex, int InSize, ref byte[] OutBuffer, int OutIndex, ref int OutSize) {
			if (FBusy) throw new EElPublicKeyCryptoError("Async operation pending");
			if (!SupportsEncryption) throw new EElPublicKeyCryptoError("Unsupported operation");
			// Encryption requires the public part of the key; decryption and signing below require
			// the secret part.
			if ((FKeyMaterial == null)||(!FKeyMaterial.PublicKey)) throw new EElPublicKeyCryptoError("Public key not found");
			DecodeInput(InBuffer, InIndex, InSize);
			// The estimate is computed on the decoded input, since the Base64 input has already
			// been turned into raw bytes.
			int i= EstimateOutputSize(FInputSpool, 0, (FInputSpool == null) ? (0) : FInputSpool.Length, TSBPublicKeyOperation.pkoEncrypt);
			SBUtils.__Global.SetLength(ref FOutput, 0);
			// Base64 output is sized as 4 characters per started 3-byte group: an estimate of 256
			// gives (258 / 3) * 4 = 86 * 4 = 344.
			if (FOutputEncoding == TSBPublicKeyCryptoEncoding.pkeBase64) i= (int)((2 + i) / 3 * 4);
			// Size query: with OutSize 0 only the needed size is returned and nothing is
			// encrypted. A non-zero OutSize below the estimate throws.
			if (i > OutSize) {
				if (OutSize == 0) {
					OutSize = i;
				}
				else throw new EElPublicKeyCryptoError("Output buffer is too small");
				return;
			}
			FOutputIsStream= false;
			InternalEncrypt();
			// The estimate is treated as an upper bound. Real output that exceeds it throws rather
			// than overrunning OutBuffer.
			if (((FOutput == null) ? (0) : FOutput.Length) > OutSize) throw new EElPublicKeyCryptoError("Internal error");
			OutSize = (FOutput == null) ? (0) : FOutput.Length;
			SBUtils.__Global.Move(FOutput, 0, OutBuffer, OutIndex, OutSize);
		}
		
		/// <summary>
		/// Buffer decryption, following the same decode, estimate, size-query and copy steps as
		/// Encrypt but requiring the secret key.
		/// </summary>
		public void Decrypt(byte[] InBuffer, int InIndex, int InSize, ref byte[] OutBuffer, int OutIndex, ref int OutSize) {
			if (FBusy) throw new EElPublicKeyCryptoError("Async operation pending");
			if (!SupportsEncryption) throw new EElPublicKeyCryptoError("Unsupported operation");
			if ((FKeyMaterial == null)||(!FKeyMaterial.SecretKey)) throw new EElPublicKeyCryptoError("Secret key not found");
			DecodeInput(InBuffer, InIndex, InSize);
			int i= EstimateOutputSize(FInputSpool, 0, (FInputSpool == null) ? (0) : FInputSpool.Length, TSBPublicKeyOperation.pkoDecrypt);
			if (FOutputEncoding == TSBPublicKeyCryptoEncoding.pkeBase64) i= (int)((2 + i) / 3 * 4);
			if (i > OutSize) {
				if (OutSize == 0) {
					OutSize = i;
				}
				else throw new EElPublicKeyCryptoError("Output buffer is too small");
				return;
			}
			FOutputIsStream= false;
			InternalDecrypt();
			if (((FOutput == null) ? (0) : FOutput.Length) > OutSize) throw new EElPublicKeyCryptoError("Internal error");
			OutSize = (FOutput == null) ? (0) : FOutput.Length;
			SBUtils.__Global.Move(FOutput, 0, OutBuffer, OutIndex, OutSize);
		}
		
		/// <summary>
		/// Buffer attached signing, with the same steps as Encrypt. It requires the secret key and
		/// sizes output with the sign estimate.
		/// </summary>
		public void Sign(byte[] InBuffer, int InIndex, int InSize, ref byte[] OutBuffer, int OutIndex, ref int OutSize) {
			if (FBusy) throw new EElPublicKeyCryptoError("Async operation pending");
			if (!SupportsSigning) throw new EElPublicKeyCryptoError("Unsupported operation");
			if ((FKeyMaterial == null)||(!FKeyMaterial.SecretKey)) throw new EElPublicKeyCryptoError("Secret key not found");
			DecodeInput(InBuffer, InIndex, InSize);
			int i= EstimateOutputSize(FInputSpool, 0, (FInputSpool == null) ? (0) : FInputSpool.Length, TSBPublicKeyOperation.pkoSign);
			if (FOutputEncoding == TSBPublicKeyCryptoEncoding.pkeBase64) i= (int)((2 + i) / 3 * 4);
			if (i > OutSize) {
				if (OutSize == 0) {
					OutSize = i;
				}
				else throw new EElPublicKeyCryptoError("Output buffer is too small");
				return;
			}
			FOutputIsStream= false;
			InternalSign();
			if (((FOutput == null) ? (0) : FOutput.Length) > OutSize) throw new EElPublicKeyCryptoError("Internal error");
			OutSize = (FOutput == null) ? (0) : FOutput.Length;
			SBUtils.__Global.Move(FOutput, 0, OutBuffer, OutIndex, OutSize);
		}
		
		/// <summary>
		/// Buffer detached signing. Only the signature is written to OutBuffer, and the input is
		/// decoded unless InputIsHash is set.
		/// </summary>
		public void SignDetached(byte[] InBuffer, int InIndex, int InSize, ref byte[] OutBuffer, int OutIndex, ref int OutSize) {
			if (FBusy) throw new EElPublicKeyCryptoError("Async operation pending");
			if (!SupportsSigning) throw new EElPublicKeyCryptoError("Unsupported operation");
			if ((FKeyMaterial == null)||(!FKeyMaterial.SecretKey)) throw new EElPublicKeyCryptoError("Secret key not found");
			// A hash input is copied byte for byte into the spool, so Base64 input encoding never
			// applies to it.
			if (!FInputIsHash) DecodeInput(InBuffer, InIndex, InSize);
			else {
				SBUtils.__Global.SetLength(ref FInputSpool, InSize);
				SBUtils.__Global.Move(InBuffer, InIndex, FInputSpool, 0, InSize);
			}
			int i= EstimateOutputSize(FInputSpool, 0, (FInputSpool == null) ? (0) : FInputSpool.Length, TSBPublicKeyOperation.pkoSignDetached);
			if (FOutputEncoding == TSBPublicKeyCryptoEncoding.pkeBase64) i= (int)((2 + i) / 3 * 4);
			if (i > OutSize) {
				if (OutSize == 0) {
					OutSize = i;
				}
				else throw new EElPublicKeyCryptoError("Output buffer is too small");
				return;
			}
			FOutputIsStream= false;
			InternalSignDetached();
			if (((FOutput == null) ? (0) : FOutput.Length) > OutSize) throw new EElPublicKeyCryptoError("Internal error");
			OutSize = (FOutput == null) ? (0) : FOutput.Length;
			SBUtils.__Global.Move(FOutput, 0, OutBuffer, OutIndex, OutSize);
		}
		
		/// <summary>
		/// Sizes output with the verify estimate, as BeginVerify does.
		/// </summary>
		public TSBPublicKeyVerificationResult Verify(byte[] InBuffer, int InIndex, int InSize, ref byte[] OutBuffer, int OutIndex, ref int OutSize) {
			// Non-detached verification can yield output as well as a result. Output sizing and
			// copying follow Encrypt, with the public key required.
			if (FBusy) throw new EElPublicKeyCryptoError("Async operation pending");
			if (!SupportsSigning) throw new EElPublicKeyCryptoError("Unsupported operation");
			if ((FKeyMaterial == null)||(!FKeyMaterial.PublicKey)) throw new EElPublicKeyCryptoError("Public key not found");
			DecodeInput(InBuffer, InIndex, InSize);
			int i= EstimateOutputSize(FInputSpool, 0, (FInputSpool == null) ? (0) : FInputSpool.Length, TSBPublicKeyOperation.pkoVerify);
			if (FOutputEncoding == TSBPublicKeyCryptoEncoding.pkeBase64) i= (int)((2 + i) / 3 * 4);
			TSBPublicKeyVerificationResult FResult;
			if (i > OutSize) {
				if (OutSize == 0) {
					OutSize = i;
					// During a size query the result reported is pkvrFailure, since nothing was
					// verified; the caller must call again with a buffer.
					FResult = TSBPublicKeyVerificationResult.pkvrFailure;
					return FResult;
				}
				else throw new EElPublicKeyCryptoError("Output buffer is too small");
			}
			FOutputIsStream= false;
			FResult = InternalVerify();
			if (((FOutput == null) ? (0) : FOutput.Length) > OutSize) throw new EElPublicKeyCryptoError("Internal error");
			OutSize = (FOutput == null) ? (0) : FOutput.Length;
			SBUtils.__Global.Move(FOutput, 0, OutBuffer, OutIndex, OutSize);
			return FResult;
		}
		
		/// <summary>
		/// Detached verification with both parts in memory. It needs no output buffer and skips
		/// EstimateOutputSize.
		/// </summary>
		public TSBPublicKeyVerificationResult VerifyDetached(byte[] InBuffer, int InIndex, int InSize, byte[] SigBuffer, int SigIndex, int SigSize) {
			if (FBusy) throw new EElPublicKeyCryptoError("Async operation pending");
			if (!SupportsSigning) throw new EElPublicKeyCryptoError("Unsupported operation");
			if ((FKeyMaterial == null)||(!FKeyMaterial.PublicKey)) throw new EElPublicKeyCryptoError("Public key not found");
			// The signature is decoded into the spool and handed to VerifyInit first; the data
			// decode then reuses the spool.
			DecodeInput(SigBuffer, SigIndex, SigSize);
			VerifyInit(true, FInputSpool, 0, (FInputSpool == null) ? (0) : FInputSpool.Length);
			if (!FInputIsHash) DecodeInput(InBuffer, InIndex, InSize);
			else {
				SBUtils.__Global.SetLength(ref FInputSpool, InSize);
				SBUtils.__Global.Move(InBuffer, InIndex, FInputSpool, 0, InSize);
			}
			return InternalVerifyDetached();
		}
		
		/// <summary>
		/// Stream encryption entry point. After the checks and the estimate, the work runs in
		/// InternalEncrypt with output written to OutStream.
		/// </summary>
		public void Encrypt(Stream InStream, Stream OutStream, [Optional][DefaultParameterValue(0)] int Count) {
			if (FBusy) throw new EElPublicKeyCryptoError("Async operation pending");
			if (!SupportsEncryption) throw new EElPublicKeyCryptoError("Unsupported operation");
			if ((FKeyMaterial == null)||(!FKeyMaterial.PublicKey)) throw new EElPublicKeyCryptoError("Public key not found");
			// Count is passed to the estimate as given, before InternalEncrypt turns 0 into the
			// stream's remaining length.
			EstimateOutputSize(null, 0, Count, TSBPublicKeyOperation.pkoEncrypt);
			InternalEncrypt(InStream, OutStream, Count);
		}
		
		public void Decrypt(Stream InStream, Stream OutStream, [Optional][DefaultParameterValue(0)] int Count) {
			if (FBusy) throw new EElPublicKeyCryptoError("Async operation pending");
			if (!SupportsEncryption) throw new EElPublicKeyCryptoError("Unsupported operation");
			if ((FKeyMaterial == null)||(!FKeyMaterial.SecretKey)) throw new EElPublicKeyCryptoError("Secret key not found");
			EstimateOutputSize(null, 0, Count, TSBPublicKeyOperation.pkoDecrypt);
			InternalDecrypt(InStream, OutStream, Count);
		}
		
		/// <summary>
		/// Stream signing entry point. Unlike Encrypt, it leaves the estimate to InternalSign,
		/// which calls it after resolving Count.
		/// </summary>
		public void Sign(Stream InStream, Stream OutStream, [Optional][DefaultParameterValue(0)] int Count) {
			if (FBusy) throw new EElPublicKeyCryptoError("Async operation pending");
			if (!SupportsSigning) throw new EElPublicKeyCryptoError("Unsupported operation");
			if ((FKeyMaterial == null)||(!FKeyMaterial.SecretKey)) throw new EElPublicKeyCryptoError("Secret key not found");
			InternalSign(InStream, OutStream, Count);
		}
		
		public void SignDetached(Stream InStream, Stream OutStream, [Optional][DefaultParameterValue(0)] int Count) {
			if (FBusy) throw new EElPublicKeyCryptoError("Async operation pending");
			if (!SupportsSigning) throw new EElPublicKeyCryptoError("Unsupported operation");
			if ((FKeyMaterial == null)||(!FKeyMaterial.SecretKey)) throw new EElPublicKeyCryptoError("Secret key not found");
			InternalSignDetached(InStream, OutStream, Count);
		}
		
		/// <summary>
		/// Stream verification entry point; the result comes from InternalVerify's VerifyFinal.
		/// </summary>
		public TSBPublicKeyVerificationResult Verify(Stream InStream, Stream OutStream, [Optional][DefaultParameterValue(0)] int Count) {
			if (FBusy) throw new EElPublicKeyCryptoError("Async operation pending");
			if (!SupportsSigning) throw new EElPublicKeyCryptoError("Unsupported operation");
			if ((FKeyMaterial == null)||(!FKeyMaterial.PublicKey)) throw new EElPublicKeyCryptoError("Public key not found");
			return InternalVerify(InStream, OutStream, Count);
		}
		
		/// <summary>
		/// Stream detached verification entry point. Each of InCount and SigCount defaults to the
		/// rest of its stream.
		/// </summary>
		public TSBPublicKeyVerificationResult VerifyDetached(Stream InStream, Stream SigStream, [Optional][DefaultParameterValue(0)] int InCount, [Optional][DefaultParameterValue(0)] int SigCount) {
			if (FBusy) throw new EElPublicKeyCryptoError("Async operation pending");
			if (!SupportsSigning) throw new EElPublicKeyCryptoError("Unsupported operation");
			if ((FKeyMaterial == null)||(!FKeyMaterial.PublicKey)) throw new EElPublicKeyCryptoError("Public key not found");
			return InternalVerifyDetached(InStream, SigStream, InCount, SigCount);
		}
		
		/// <summary>
		/// Key unwrapping hook. At this level it always throws.
		/// </summary>
		public virtual SBCustomCrypto.TElKeyMaterial DecryptKey(byte[] EncKey, int EncKeyStartIndex, int EncKeySize, byte[] EncKeyAlgOID, byte[] EncKeyAlgParams) {
			throw new EElPublicKeyCryptoError("Unsupported operation");
		}
		
		/// <summary>
		/// Starts buffer encryption on the worker. Input is decoded and checked against the
		/// estimate here on the calling thread, so decode and size errors throw from Begin rather
		/// than surfacing in End.
		/// </summary>
		public void BeginEncrypt(byte[] InBuffer, int InIndex, int InSize) {
			if (FBusy) throw new EElPublicKeyCryptoError("Async operation pending");
			if (!SupportsEncryption) throw new EElPublicKeyCryptoError("Unsupported operation");
			if ((FKeyMaterial == null)||(!FKeyMaterial.PublicKey)) throw new EElPublicKeyCryptoError("Public key not found");
			DecodeInput(InBuffer, InIndex, InSize);
			EstimateOutputSize(FInputSpool, 0, (FInputSpool == null) ? (0) : FInputSpool.Length, TSBPublicKeyOperation.pkoEncrypt);
			// From here until End, the setters are frozen and further calls throw. The flags are
			// reset so End waits for this run, not a previous one.
			FBusy= true;
			FOutputIsStream= false;
			FAsyncOperationFinished= false;
			FAsyncOperationSucceeded= false;
			FAsyncOperationError= "";
			FAsyncOperation= TSBPublicKeyOperation.pkoEncrypt;
			// The worker is given this object and the operation. StreamInput false marks the data
			// as already in FInputSpool.
			FWorkingThread = new TElPublicKeyCryptoWorkingThread(this);
			((TElPublicKeyCryptoWorkingThread)(FWorkingThread)).StreamInput= false;
			((TElPublicKeyCryptoWorkingThread)(FWorkingThread)).Operation = TSBPublicKeyOperation.pkoEncrypt;
			// Resume starts the worker only after all its fields are set.
			FWorkingThread.FreeOnTerminate= true;
			((TElPublicKeyCryptoWorkingThread)(FWorkingThread)).Resume();
		}
		
		/// <summary>
		/// Waits for the buffer encryption started by BeginEncrypt, then uses the same size-query
		/// convention as Encrypt: it returns true once the output is copied, and false with OutSize
		/// set when OutSize was 0.
		/// </summary>
		public bool EndEncrypt(ref byte[] OutBuffer, int OutIndex, ref int OutSize) {
			bool FResult;
			if (!FBusy) throw new EElPublicKeyCryptoError("No async operation pending");
			// A buffer End cannot collect a stream Begin, or a different operation; both cases
			// throw and leave FBusy unchanged.
			if (FOutputIsStream||(FAsyncOperation != TSBPublicKeyOperation.pkoEncrypt)) throw new EElPublicKeyCryptoError("Incorrect function call");
			// Polls every 50 ms with no timeout until OnThreadTerminate marks the operation
			// finished.
			while (true) {
				if (FAsyncOperationFinished) break;
				Thread.Sleep(50);
			}
			FResult= false;
			// On failure FBusy is cleared before throwing, so the object is usable again and the
			// result is discarded.
			if (!FAsyncOperationSucceeded) {
				FBusy = false;
				if ((FAsyncOperationError != null)&&(FAsyncOperationError.Length > 0)) throw new EElPublicKeyCryptoAsyncError(FAsyncOperationError);
				else throw new EElPublicKeyCryptoAsyncError("Async operation failed");
			}
			// Sized against the real output length, not the estimate.
			if (OutSize < ((FOutput == null) ? (0) : FOutput.Length)) {
				if (OutSize == 0) {
					OutSize = (FOutput == null) ? (0) : FOutput.Length;
					// Size-query return: FBusy stays true and the finished flag stays set, so a
					// second EndEncrypt with a buffer returns at once and copies the same FOutput.
					return FResult;
				}
				else throw new EElPublicKeyCryptoError("Output buffer is too small");
			}
			SBUtils.__Global.Move(FOutput, 0, OutBuffer, OutIndex, (FOutput == null) ? (0) : FOutput.Length);
			OutSize = (FOutput == null) ? (0) : FOutput.Length;
			// FBusy is released only after a successful copy.
			FBusy= false;
			FResult= true;
			return FResult;
		}
		
		/// <summary>
		/// Async buffer decryption. It follows BeginEncrypt but requires the secret key and records
		/// pkoDecrypt for EndDecrypt to check.
		/// </summary>
		public void BeginDecrypt(byte[] InBuffer, int InIndex, int InSize) {
			if (FBusy) throw new EElPublicKeyCryptoError("Async operation pending");
			if (!SupportsEncryption) throw new EElPublicKeyCryptoError("Unsupported operation");
			if ((FKeyMaterial == null)||(!FKeyMaterial.SecretKey)) throw new EElPublicKeyCryptoError("Secret key not found");
			DecodeInput(InBuffer, InIndex, InSize);
			EstimateOutputSize(FInputSpool, 0, (FInputSpool == null) ? (0) : FInputSpool.Length, TSBPublicKeyOperation.pkoDecrypt);
			FBusy= true;
			FOutputIsStream= false;
			FAsyncOperationFinished= false;
			FAsyncOperationSucceeded= false;
			FAsyncOperationError= "";
			FAsyncOperation= TSBPublicKeyOperation.pkoDecrypt;
			FWorkingThread = new TElPublicKeyCryptoWorkingThread(this);
			((TElPublicKeyCryptoWorkingThread)(FWorkingThread)).StreamInput= false;
			((TElPublicKeyCryptoWorkingThread)(FWorkingThread)).Operation = TSBPublicKeyOperation.pkoDecrypt;
			FWorkingThread.FreeOnTerminate= true;
			((TElPublicKeyCryptoWorkingThread)(FWorkingThread)).Resume();
		}
		
		/// <summary>
		/// Collects the result of BeginDecrypt, with the same polling, failure, size-query and copy
		/// rules as EndEncrypt.
		/// </summary>
		public bool EndDecrypt(ref byte[] OutBuffer, int OutIndex, ref int OutSize) {
			bool FResult;
			if (!FBusy) throw new EElPublicKeyCryptoError("No async operation pending");
			if (FOutputIsStream||(FAsyncOperation != TSBPublicKeyOperation.pkoDecrypt)) throw new EElPublicKeyCryptoError("Incorrect function call");
			while (true) {
				if (FAsyncOperationFinished) break;
				Thread.Sleep(50);
			}
			FResult= false;
			if (!FAsyncOperationSucceeded) {
				FBusy = false;
				if ((FAsyncOperationError != null)&&(FAsyncOperationError.Length > 0)) throw new EElPublicKeyCryptoAsyncError(FAsyncOperationError);
				else throw new EElPublicKeyCryptoAsyncError("Async operation failed");
			}
			if (OutSize < ((FOutput == null) ? (0) : FOutput.Length)) {
				if (OutSize == 0) {
					OutSize = (FOutput == null) ? (0) : FOutput.Length;
					return FResult;
				}
				else throw new EElPublicKeyCryptoError("Output buffer is too small");
			}
			SBUtils.__Global.Move(FOutput, 0, OutBuffer, OutIndex, (FOutput == null) ? (0) : FOutput.Length);
			OutSize = (FOutput == null) ? (0) : FOutput.Length;
			FBusy= false;
			FResult= true;
			return FResult;
		}
		
		/// <summary>
		/// Async buffer attached signing, started like BeginEncrypt, with the secret key required
		/// and the sign estimate applied.
		/// </summary>
		public void BeginSign(byte[] InBuffer, int InIndex, int InSize) {
			if (FBusy) throw new EElPublicKeyCryptoError("Async operation pending");
			if (!SupportsSigning) throw new EElPublicKeyCryptoError("Unsupported operation");
			if ((FKeyMaterial == null)||(!FKeyMaterial.SecretKey)) throw new EElPublicKeyCryptoError("Secret key not found");
			DecodeInput(InBuffer, InIndex, InSize);
			EstimateOutputSize(FInputSpool, 0, (FInputSpool == null) ? (0) : FInputSpool.Length, TSBPublicKeyOperation.pkoSign);
			FBusy= true;
			FOutputIsStream= false;
			FAsyncOperationFinished= false;
			FAsyncOperationSucceeded= false;
			FAsyncOperationError= "";
			FAsyncOperation= TSBPublicKeyOperation.pkoSign;
			FWorkingThread = new TElPublicKeyCryptoWorkingThread(this);
			((TElPublicKeyCryptoWorkingThread)(FWorkingThread)).StreamInput= false;
			((TElPublicKeyCryptoWorkingThread)(FWorkingThread)).Operation = TSBPublicKeyOperation.pkoSign;
			FWorkingThread.FreeOnTerminate= true;
			((TElPublicKeyCryptoWorkingThread)(FWorkingThread)).Resume();
		}
		
		/// <summary>
		/// Collects the BeginSign signature with the same rules as EndEncrypt; a size query leaves
		/// the operation pending for another call.
		/// </summary>
		public bool EndSign(ref byte[] OutBuffer, int OutIndex, ref int OutSize) {
			bool FResult;
			if (!FBusy) throw new EElPublicKeyCryptoError("No async operation pending");
			if (FOutputIsStream||(FAsyncOperation != TSBPublicKeyOperation.pkoSign)) throw new EElPublicKeyCryptoError("Incorrect function call");
			while (true) {
				if (FAsyncOperationFinished) break;
				Thread.Sleep(50);
			}
			FResult= false;
			if (!FAsyncOperationSucceeded) {
				FBusy = false;
				if ((FAsyncOperationError != null)&&(FAsyncOperationError.Length > 0)) throw new EElPublicKeyCryptoAsyncError(FAsyncOperationError);
				else throw new EElPublicKeyCryptoAsyncError("Async operation failed");
			}
			if (OutSize < ((FOutput == null) ? (0) : FOutput.Length)) {
				if (OutSize == 0) {
					OutSize = (FOutput == null) ? (0) : FOutput.Length;
					return FResult;
				}
				else throw new EElPublicKeyCryptoError("Output buffer is too small");
			}
			SBUtils.__Global.Move(FOutput, 0, OutBuffer, OutIndex, (FOutput == null) ? (0) : FOutput.Length);
			OutSize = (FOutput == null) ? (0) : FOutput.Length;
			FBusy= false;
			FResult= true;
			return FResult;
		}
		
		/// <summary>
		/// Async buffer detached signing. The input always goes through DecodeInput here, without
		/// the InputIsHash branch of the synchronous SignDetached.
		/// </summary>
		public void BeginSignDetached(byte[] InBuffer, int InIndex, int InSize) {
			if (FBusy) throw new EElPublicKeyCryptoError("Async operation pending");
			if (!SupportsSigning) throw new EElPublicKeyCryptoError("Unsupported operation");
			if ((FKeyMaterial == null)||(!FKeyMaterial.SecretKey)) throw new EElPublicKeyCryptoError("Secret key not found");
			DecodeInput(InBuffer, InIndex, InSize);
			EstimateOutputSize(FInputSpool, 0, (FInputSpool == null) ? (0) : FInputSpool.Length, TSBPublicKeyOperation.pkoSignDetached);
			FBusy= true;
			FOutputIsStream= false;
			FAsyncOperationFinished= false;
			FAsyncOperationSucceeded= false;
			FAsyncOperationError= "";
			FAsyncOperation= TSBPublicKeyOperation.pkoSignDetached;
			FWorkingThread = new TElPublicKeyCryptoWorkingThread(this);
			((TElPublicKeyCryptoWorkingThread)(FWorkingThread)).StreamInput= false;
			((TElPublicKeyCryptoWorkingThread)(FWorkingThread)).Operation = TSBPublicKeyOperation.pkoSignDetached;
			FWorkingThread.FreeOnTerminate= true;
			((TElPublicKeyCryptoWorkingThread)(FWorkingThread)).Resume();
		}
		
		/// <summary>
		/// Collects the BeginSignDetached output under the same rules as EndEncrypt.
		/// </summary>
		public bool EndSignDetached(ref byte[] OutBuffer, int OutIndex, ref int OutSize) {
			bool FResult;
			if (!FBusy) throw new EElPublicKeyCryptoError("No async operation pending");
			if (FOutputIsStream||(FAsyncOperation != TSBPublicKeyOperation.pkoSignDetached)) throw new EElPublicKeyCryptoError("Incorrect function call");
			while (true) {
				if (FAsyncOperationFinished) break;
				Thread.Sleep(50);
			}
			FResult= false;
			if (!FAsyncOperationSucceeded) {
				FBusy = false;
				if ((FAsyncOperationError != null)&&(FAsyncOperationError.Length > 0)) throw new EElPublicKeyCryptoAsyncError(FAsyncOperationError);
				else throw new EElPublicKeyCryptoAsyncError("Async operation failed");
			}
			if (OutSize < ((FOutput == null) ? (0) : FOutput.Length)) {
				if (OutSize == 0) {
					OutSize = (FOutput == null) ? (0) : FOutput.Length;
					return FResult;
				}
				else throw new EElPublicKeyCryptoError("Output buffer is too small");
			}
			SBUtils.__Global.Move(FOutput, 0, OutBuffer, OutIndex, (FOutput == null) ? (0) : FOutput.Length);
			OutSize = (FOutput == null) ? (0) : FOutput.Length;
			FBusy= false;
			FResult= true;
			return FResult;
		}
		
		/// <summary>
		/// Output is sized as a verify here, as in the synchronous Verify.
		/// </summary>
		public void BeginVerify(byte[] InBuffer, int InIndex, int InSize) {
			// Async buffer verification. It checks the public key and records pkoVerify so that
			// only the buffer EndVerify will accept it.
			if (FBusy) throw new EElPublicKeyCryptoError("Async operation pending");
			if (!SupportsSigning) throw new EElPublicKeyCryptoError("Unsupported operation");
			if ((FKeyMaterial == null)||(!FKeyMaterial.PublicKey)) throw new EElPublicKeyCryptoError("Public key not found");
			DecodeInput(InBuffer, InIndex, InSize);
			EstimateOutputSize(FInputSpool, 0, (FInputSpool == null) ? (0) : FInputSpool.Length, TSBPublicKeyOperation.pkoVerify);
			FBusy= true;
			FOutputIsStream= false;
			FAsyncOperationFinished= false;
			FAsyncOperationSucceeded= false;
			FAsyncOperationError= "";
			FAsyncOperation= TSBPublicKeyOperation.pkoVerify;
			FWorkingThread = new TElPublicKeyCryptoWorkingThread(this);
			((TElPublicKeyCryptoWorkingThread)(FWorkingThread)).StreamInput= false;
			((TElPublicKeyCryptoWorkingThread)(FWorkingThread)).Operation = TSBPublicKeyOperation.pkoVerify;
			FWorkingThread.FreeOnTerminate= true;
			((TElPublicKeyCryptoWorkingThread)(FWorkingThread)).Resume();
		}
		
		/// <summary>
		/// Collects verify output and result. VerificationResult is only written on the copy path,
		/// so a size query or a failure leaves the caller's value unchanged.
		/// </summary>
		public bool EndVerify(ref byte[] OutBuffer, int OutIndex, ref int OutSize, ref TSBPublicKeyVerificationResult VerificationResult) {
			bool FResult;
			if (!FBusy) throw new EElPublicKeyCryptoError("No async operation pending");
			if (FOutputIsStream||(FAsyncOperation != TSBPublicKeyOperation.pkoVerify)) throw new EElPublicKeyCryptoError("Incorrect function call");
			while (true) {
				if (FAsyncOperationFinished) break;
				Thread.Sleep(50);
			}
			FResult= false;
			if (!FAsyncOperationSucceeded) {
				FBusy = false;
				if ((FAsyncOperationError != null)&&(FAsyncOperationError.Length > 0)) throw new EElPublicKeyCryptoAsyncError(FAsyncOperationError);
				else throw new EElPublicKeyCryptoAsyncError("Async operation failed");
			}
			if (OutSize < ((FOutput == null) ? (0) : FOutput.Length)) {
				if (OutSize == 0) {
					OutSize = (FOutput == null) ? (0) : FOutput.Length;
					return FResult;
				}
				else throw new EElPublicKeyCryptoError("Output buffer is too small");
			}
			SBUtils.__Global.Move(FOutput, 0, OutBuffer, OutIndex, (FOutput == null) ? (0) : FOutput.Length);
			OutSize = (FOutput == null) ? (0) : FOutput.Length;
			// The result comes from FVerificationResult, which OnThreadTerminate copied from the
			// worker.
			VerificationResult = FVerificationResult;
			FBusy= false;
			FResult= true;
			return FResult;
		}
		
		/// <summary>
		/// Async buffer detached verification. The signature is decoded and given to VerifyInit on
		/// the calling thread, and the data is left in the spool for the worker.
		/// </summary>
		public void BeginVerifyDetached(byte[] InBuffer, int InIndex, int InSize, byte[] SigBuffer, int SigIndex, int SigSize) {
			if (FBusy) throw new EElPublicKeyCryptoError("Async operation pending");
			if (!SupportsSigning) throw new EElPublicKeyCryptoError("Unsupported operation");
			if ((FKeyMaterial == null)||(!FKeyMaterial.PublicKey)) throw new EElPublicKeyCryptoError("Public key not found");
			DecodeInput(SigBuffer, SigIndex, SigSize);
			// As in VerifyDetached, the spool is overwritten with the data after VerifyInit has
			// received the signature.
			VerifyInit(true, FInputSpool, 0, (FInputSpool == null) ? (0) : FInputSpool.Length);
			if (!FInputIsHash) DecodeInput(InBuffer, InIndex, InSize);
			else {
				SBUtils.__Global.SetLength(ref FInputSpool, InSize);
				SBUtils.__Global.Move(InBuffer, InIndex, FInputSpool, 0, InSize);
			}
			FBusy= true;
			FOutputIsStream= false;
			FAsyncOperationFinished= false;
			FAsyncOperationSucceeded= false;
			FAsyncOperationError= "";
			FAsyncOperation= TSBPublicKeyOperation.pkoVerifyDetached;
			FWorkingThread = new TElPublicKeyCryptoWorkingThread(this);
			((TElPublicKeyCryptoWorkingThread)(FWorkingThread)).StreamInput= false;
			((TElPublicKeyCryptoWorkingThread)(FWorkingThread)).Operation = TSBPublicKeyOperation.pkoVerifyDetached;
			FWorkingThread.FreeOnTerminate= true;
			((TElPublicKeyCryptoWorkingThread)(FWorkingThread)).Resume();
		}
		
		/// <summary>
		/// Async stream encryption. The worker receives the streams and Count and does the reading
		/// itself, so nothing is read before Begin returns.
		/// </summary>
		public void BeginEncrypt(Stream InStream, Stream OutStream, [Optional][DefaultParameterValue(0)] int Count) {
			if (FBusy) throw new EElPublicKeyCryptoError("Async operation pending");
			if (!SupportsEncryption) throw new EElPublicKeyCryptoError("Unsupported operation");
			if ((FKeyMaterial == null)||(!FKeyMaterial.PublicKey)) throw new EElPublicKeyCryptoError("Public key not found");
			EstimateOutputSize(null, 0, Count, TSBPublicKeyOperation.pkoEncrypt);
			FBusy= true;
			// Stream mode is recorded here so that only the parameterless EndEncrypt can collect
			// this operation.
			FOutputIsStream= true;
			FAsyncOperationFinished= false;
			FAsyncOperationSucceeded= false;
			FAsyncOperationError= "";
			FAsyncOperation= TSBPublicKeyOperation.pkoEncrypt;
			FWorkingThread = new TElPublicKeyCryptoWorkingThread(this);
			((TElPublicKeyCryptoWorkingThread)(FWorkingThread)).StreamInput= true;
			((TElPublicKeyCryptoWorkingThread)(FWorkingThread)).InStream= InStream;
			((TElPublicKeyCryptoWorkingThread)(FWorkingThread)).OutStream= OutStream;
			((TElPublicKeyCryptoWorkingThread)(FWorkingThread)).Count= Count;
			((TElPublicKeyCryptoWorkingThread)(FWorkingThread)).Operation = TSBPublicKeyOperation.pkoEncrypt;
			FWorkingThread.FreeOnTerminate= true;
			((TElPublicKeyCryptoWorkingThread)(FWorkingThread)).Resume();
		}
		
		/// <summary>
		/// Waits for an async stream encryption. The output has already been written to OutStream,
		/// so there is nothing to copy; on failure it throws with FBusy already cleared.
		/// </summary>
		public void EndEncrypt() {
			if (!FBusy) throw new EElPublicKeyCryptoError("No async operation pending");
			// Rejects buffer-mode operations and mismatched operations before waiting.
			if (!FOutputIsStream||(FAsyncOperation != TSBPublicKeyOperation.pkoEncrypt)) throw new EElPublicKeyCryptoError("Incorrect function call");
			while (true) {
				if (FAsyncOperationFinished) break;
				Thread.Sleep(50);
			}
			if (!FAsyncOperationSucceeded) {
				FBusy = false;
				if ((FAsyncOperationError != null)&&(FAsyncOperationError.Length > 0)) throw new EElPublicKeyCryptoAsyncError(FAsyncOperationError);
				else throw new EElPublicKeyCryptoAsyncError("Async operation failed");
			}
			FBusy= false;
		}
		
		/// <summary>
		/// Async stream decryption, with the secret key required; the rest matches the stream
		/// BeginEncrypt.
		/// </summary>
		public void BeginDecrypt(Stream InStream, Stream OutStream, [Optional][DefaultParameterValue(0)] int Count) {
			if (FBusy) throw new EElPublicKeyCryptoError("Async operation pending");
			if (!SupportsEncryption) throw new EElPublicKeyCryptoError("Unsupported operation");
			if ((FKeyMaterial == null)||(!FKeyMaterial.SecretKey)) throw new EElPublicKeyCryptoError("Secret key not found");
			EstimateOutputSize(null, 0, Count, TSBPublicKeyOperation.pkoDecrypt);
			FBusy= true;
			FOutputIsStream= true;
			FAsyncOperationFinished= false;
			FAsyncOperationSucceeded= false;
			FAsyncOperationError= "";
			FAsyncOperation= TSBPublicKeyOperation.pkoDecrypt;
			FWorkingThread = new TElPublicKeyCryptoWorkingThread(this);
			((TElPublicKeyCryptoWorkingThread)(FWorkingThread)).StreamInput= true;
			((TElPublicKeyCryptoWorkingThread)(FWorkingThread)).InStream= InStream;
			((TElPublicKeyCryptoWorkingThread)(FWorkingThread)).OutStream= OutStream;
			((TElPublicKeyCryptoWorkingThread)(FWorkingThread)).Count= Count;
			((TElPublicKeyCryptoWorkingThread)(FWorkingThread)).Operation = TSBPublicKeyOperation.pkoDecrypt;
			FWorkingThread.FreeOnTerminate= true;
			((TElPublicKeyCryptoWorkingThread)(FWorkingThread)).Resume();
		}
		
		/// <summary>
		/// Waits for BeginDecrypt's stream operation and reports failure, as in EndEncrypt.
		/// </summary>
		public void EndDecrypt() {
			if (!FBusy) throw new EElPublicKeyCryptoError("No async operation pending");
			if (!FOutputIsStream||(FAsyncOperation != TSBPublicKeyOperation.pkoDecrypt)) throw new EElPublicKeyCryptoError("Incorrect function call");
			while (true) {
				if (FAsyncOperationFinished) break;
				Thread.Sleep(50);
			}
			if (!FAsyncOperationSucceeded) {
				FBusy = false;
				if ((FAsyncOperationError != null)&&(FAsyncOperationError.Length > 0)) throw new EElPublicKeyCryptoAsyncError(FAsyncOperationError);
				else throw new EElPublicKeyCryptoAsyncError("Async operation failed");
			}
			FBusy= false;
		}
		
		/// <summary>
		/// Async stream attached signing. The estimate runs on the caller's Count, which may still
		/// be 0.
		/// </summary>
		public void BeginSign(Stream InStream, Stream OutStream, [Optional][DefaultParameterValue(0)] int Count) {
			if (FBusy) throw new EElPublicKeyCryptoError("Async operation pending");
			if (!SupportsSigning) throw new EElPublicKeyCryptoError("Unsupported operation");
			if ((FKeyMaterial == null)||(!FKeyMaterial.SecretKey)) throw new EElPublicKeyCryptoError("Secret key not found");
			EstimateOutputSize(null, 0, Count, TSBPublicKeyOperation.pkoSign);
			FBusy= true;
			FOutputIsStream= true;
			FAsyncOperationFinished= false;
			FAsyncOperationSucceeded= false;
			FAsyncOperationError= "";
			FAsyncOperation= TSBPublicKeyOperation.pkoSign;
			FWorkingThread = new TElPublicKeyCryptoWorkingThread(this);
			((TElPublicKeyCryptoWorkingThread)(FWorkingThread)).StreamInput= true;
			((TElPublicKeyCryptoWorkingThread)(FWorkingThread)).InStream= InStream;
			((TElPublicKeyCryptoWorkingThread)(FWorkingThread)).OutStream= OutStream;
			((TElPublicKeyCryptoWorkingThread)(FWorkingThread)).Count= Count;
			((TElPublicKeyCryptoWorkingThread)(FWorkingThread)).Operation = TSBPublicKeyOperation.pkoSign;
			FWorkingThread.FreeOnTerminate= true;
			((TElPublicKeyCryptoWorkingThread)(FWorkingThread)).Resume();
		}
		
		/// <summary>
		/// Waits for the stream signature to be written, then releases FBusy or throws the worker's
		/// error.
		/// </summary>
		public void EndSign() {
			if (!FBusy) throw new EElPublicKeyCryptoError("No async operation pending");
			if (!FOutputIsStream||(FAsyncOperation != TSBPublicKeyOperation.pkoSign)) throw new EElPublicKeyCryptoError("Incorrect function call");
			while (true) {
				if (FAsyncOperationFinished) break;
				Thread.Sleep(50);
			}
			if (!FAsyncOperationSucceeded) {
				FBusy = false;
				if ((FAsyncOperationError != null)&&(FAsyncOperationError.Length > 0)) throw new EElPublicKeyCryptoAsyncError(FAsyncOperationError);
				else throw new EElPublicKeyCryptoAsyncError("Async operation failed");
			}
			FBusy= false;
		}
		
		/// <summary>
		/// Async stream detached signing, set up like BeginSign with the detached operation
		/// recorded.
		/// </summary>
		public void BeginSignDetached(Stream InStream, Stream OutStream, [Optional][DefaultParameterValue(0)] int Count) {
			if (FBusy) throw new EElPublicKeyCryptoError("Async operation pending");
			if (!SupportsSigning) throw new EElPublicKeyCryptoError("Unsupported operation");
			if ((FKeyMaterial == null)||(!FKeyMaterial.SecretKey)) throw new EElPublicKeyCryptoError("Secret key not found");
			EstimateOutputSize(null, 0, Count, TSBPublicKeyOperation.pkoSignDetached);
			FBusy= true;
			FOutputIsStream= true;
			FAsyncOperationFinished= false;
			FAsyncOperationSucceeded= false;
			FAsyncOperationError= "";
			FAsyncOperation= TSBPublicKeyOperation.pkoSignDetached;
			FWorkingThread = new TElPublicKeyCryptoWorkingThread(this);
			((TElPublicKeyCryptoWorkingThread)(FWorkingThread)).StreamInput= true;
			((TElPublicKeyCryptoWorkingThread)(FWorkingThread)).InStream= InStream;
			((TElPublicKeyCryptoWorkingThread)(FWorkingThread)).OutStream= OutStream;
			((TElPublicKeyCryptoWorkingThread)(FWorkingThread)).Count= Count;
			((TElPublicKeyCryptoWorkingThread)(FWorkingThread)).Operation = TSBPublicKeyOperation.pkoSignDetached;
			FWorkingThread.FreeOnTerminate= true;
			((TElPublicKeyCryptoWorkingThread)(FWorkingThread)).Resume();
		}
		
		/// <summary>
		/// Waits for BeginSignDetached's stream and releases the object, or throws the worker's
		/// error.
		/// </summary>
		public void EndSignDetached() {
			if (!FBusy) throw new EElPublicKeyCryptoError("No async operation pending");
			if (!FOutputIsStream||(FAsyncOperation != TSBPublicKeyOperation.pkoSignDetached)) throw new EElPublicKeyCryptoError("Incorrect function call");
			while (true) {
				if (FAsyncOperationFinished) break;
				Thread.Sleep(50);
			}
			if (!FAsyncOperationSucceeded) {
				FBusy = false;
				if ((FAsyncOperationError != null)&&(FAsyncOperationError.Length > 0)) throw new EElPublicKeyCryptoAsyncError(FAsyncOperationError);
				else throw new EElPublicKeyCryptoAsyncError("Async operation failed");
			}
			FBusy= false;
		}
		
		/// <summary>
		/// Async stream verification; any output goes to OutStream and the result is collected by
		/// EndVerify.
		/// </summary>
		public void BeginVerify(Stream InStream, Stream OutStream, [Optional][DefaultParameterValue(0)] int Count) {
			if (FBusy) throw new EElPublicKeyCryptoError("Async operation pending");
			if (!SupportsSigning) throw new EElPublicKeyCryptoError("Unsupported operation");
			if ((FKeyMaterial == null)||(!FKeyMaterial.PublicKey)) throw new EElPublicKeyCryptoError("Public key not found");
			EstimateOutputSize(null, 0, Count, TSBPublicKeyOperation.pkoVerify);
			FBusy= true;
			FOutputIsStream= true;
			FAsyncOperationFinished= false;
			FAsyncOperationSucceeded= false;
			FAsyncOperationError= "";
			FAsyncOperation= TSBPublicKeyOperation.pkoVerify;
			FWorkingThread = new TElPublicKeyCryptoWorkingThread(this);
			((TElPublicKeyCryptoWorkingThread)(FWorkingThread)).StreamInput= true;
			((TElPublicKeyCryptoWorkingThread)(FWorkingThread)).InStream= InStream;
			((TElPublicKeyCryptoWorkingThread)(FWorkingThread)).OutStream= OutStream;
			((TElPublicKeyCryptoWorkingThread)(FWorkingThread)).Count= Count;
			((TElPublicKeyCryptoWorkingThread)(FWorkingThread)).Operation = TSBPublicKeyOperation.pkoVerify;
			FWorkingThread.FreeOnTerminate= true;
			((TElPublicKeyCryptoWorkingThread)(FWorkingThread)).Resume();
		}
		
		/// <summary>
		/// Waits for stream verification and returns the copied result. No result is returned on
		/// failure, because the error is thrown instead.
		/// </summary>
		public TSBPublicKeyVerificationResult EndVerify() {
			if (!FBusy) throw new EElPublicKeyCryptoError("No async operation pending");
			if (!FOutputIsStream||(FAsyncOperation != TSBPublicKeyOperation.pkoVerify)) throw new EElPublicKeyCryptoError("Incorrect function call");
			while (true) {
				if (FAsyncOperationFinished) break;
				Thread.Sleep(50);
			}
			if (!FAsyncOperationSucceeded) {
				FBusy = false;
				if ((FAsyncOperationError != null)&&(FAsyncOperationError.Length > 0)) throw new EElPublicKeyCryptoAsyncError(FAsyncOperationError);
				else throw new EElPublicKeyCryptoAsyncError("Async operation failed");
			}
			FBusy= false;
			return FVerificationResult;
		}
		
		/// <summary>
		/// Async stream detached verification. No estimate or signature read happens here; both
		/// streams and counts go to the worker.
		/// </summary>
		public void BeginVerifyDetached(Stream InStream, Stream SigStream, [Optional][DefaultParameterValue(0)] int InCount, [Optional][DefaultParameterValue(0)] int SigCount) {
			if (FBusy) throw new EElPublicKeyCryptoError("Async operation pending");
			if (!SupportsSigning) throw new EElPublicKeyCryptoError("Unsupported operation");
			if ((FKeyMaterial == null)||(!FKeyMaterial.PublicKey)) throw new EElPublicKeyCryptoError("Public key not found");
			// Output is marked as stream even though a detached verify writes no output.
			// EndVerifyDetached ignores this flag.
			FBusy= true;
			FOutputIsStream= true;
			FAsyncOperationFinished= false;
			FAsyncOperationSucceeded= false;
			FAsyncOperationError= "";
			FAsyncOperation= TSBPublicKeyOperation.pkoVerifyDetached;
			FWorkingThread = new TElPublicKeyCryptoWorkingThread(this);
			((TElPublicKeyCryptoWorkingThread)(FWorkingThread)).StreamInput= true;
			((TElPublicKeyCryptoWorkingThread)(FWorkingThread)).InStream= InStream;
			((TElPublicKeyCryptoWorkingThread)(FWorkingThread)).SigStream= SigStream;
			((TElPublicKeyCryptoWorkingThread)(FWorkingThread)).Count= InCount;
			((TElPublicKeyCryptoWorkingThread)(FWorkingThread)).SigCount= SigCount;
			((TElPublicKeyCryptoWorkingThread)(FWorkingThread)).Operation = TSBPublicKeyOperation.pkoVerifyDetached;
			FWorkingThread.FreeOnTerminate= true;
			((TElPublicKeyCryptoWorkingThread)(FWorkingThread)).Resume();
		}
		
		/// <summary>
		/// Shared End for both BeginVerifyDetached overloads. It checks only the operation, not the
		/// output mode.
		/// </summary>
		public TSBPublicKeyVerificationResult EndVerifyDetached() {
			if (!FBusy) throw new EElPublicKeyCryptoError("No async operation pending");
			if (FAsyncOperation != TSBPublicKeyOperation.pkoVerifyDetached) throw new EElPublicKeyCryptoError("Incorrect function call");
			while (true) {
				if (FAsyncOperationFinished) break;
				Thread.Sleep(50);
			}
			if (!FAsyncOperationSucceeded) {
				FBusy = false;
				if ((FAsyncOperationError != null)&&(FAsyncOperationError.Length > 0)) throw new EElPublicKeyCryptoAsyncError(FAsyncOperationError);
				else throw new EElPublicKeyCryptoAsyncError("Async operation failed");
			}
			// The result is captured before FBusy is released.
			TSBPublicKeyVerificationResult FResult= FVerificationResult;
			FBusy= false;
			return FResult;
		}
		
		/// <summary>
		/// Asks the worker to stop and blocks until the finished flag is set, then clears FBusy.
		/// Without a pending operation or worker it only clears FBusy.
		/// </summary>
		public void CancelAsyncOperation() {
			if (FBusy&&(FWorkingThread != null)) {
				// Terminate only requests the stop, so the loop below is what waits for the worker
				// to reach OnThreadTerminate.
				FWorkingThread.Terminate();
				while (true) {
					if (FAsyncOperationFinished) break;
					Thread.Sleep(50);
				}
			}
			// Cleared in every case, so this also releases an object that a size-query End call
			// left busy.
			FBusy= false;
		}
		/// <summary>
		/// The setter goes through SetKeyMaterial, so an assignment made while busy is dropped
		/// without an error.
		/// </summary>
		public TElPublicKeyMaterial KeyMaterial { get { return FKeyMaterial; } set { SetKeyMaterial(value); } }
		/// <summary>
		/// These call the capability queries on every read; at this level each read throws.
		/// </summary>
		public bool SupportsEncryption { get { return GetSupportsEncryption(); } }
		public bool SupportsSigning { get { return GetSupportsSigning(); } }
		public bool InputIsHash { get { return FInputIsHash; } set { SetInputIsHash(value); } }
		public TSBPublicKeyCryptoEncoding InputEncoding { get { return FInputEncoding; } set { SetInputEncoding(value); } }
		public TSBPublicKeyCryptoEncoding OutputEncoding { get { return FOutputEncoding; } set { SetOutputEncoding(value); } }
		/// <summary>
		/// Read-only view of FBusy for polling callers; only Begin sets it, and End, Cancel or a
		/// failure clear it.
		/// </summary>
		public bool Busy { get { return FBusy; } }
		/// <summary>
		/// Reads while busy return 32767 without touching the context, and writes while busy are
		/// ignored.
		/// </summary>
		public int HashAlgorithm { get { return GetHashAlgorithm(); } set { SetHashAlgorithm(value); } }
		/// <summary>
		/// Becomes true when OnThreadTerminate has copied the worker's results; the Begin methods
		/// reset it to false.
		/// </summary>
		public bool AsyncOperationFinished { get { return FAsyncOperationFinished; } }

		#region Protected methods
		/// <summary>
		/// Static query helpers that forward to the shared descriptor, so they report the values of
		/// TElPublicKeyCrypto.MetaClass.
		/// </summary>
		protected internal static String GetDescription() {
			return TElPublicKeyCrypto.MetaClass.instance.GetDescription();
		}
		protected internal static String GetName() {
			return TElPublicKeyCrypto.MetaClass.instance.GetName();
		}
		protected internal static bool IsAlgorithmSupported(byte[] OID) {
			return TElPublicKeyCrypto.MetaClass.instance.IsAlgorithmSupported(OID);
		}
		protected internal static bool IsAlgorithmSupported(int Alg) {
			return TElPublicKeyCrypto.MetaClass.instance.IsAlgorithmSupported(Alg);
		}
		#endregion
		/// <summary>
		/// Event accessors that combine and remove handlers on FOnAsyncOperationFinished directly.
		/// Unlike SetOnAsyncOperationFinished, they are not blocked while an operation is pending.
		/// </summary>
		public event TSBAsyncOperationFinishedEvent OnAsyncOperationFinished { add { FOnAsyncOperationFinished = (TSBAsyncOperationFinishedEvent)(Delegate.Combine(FOnAsyncOperationFinished, value)); } remove { FOnAsyncOperationFinished = (TSBAsyncOperationFinishedEvent)(Delegate.Remove(FOnAsyncOperationFinished, value)); } }
	}
}
