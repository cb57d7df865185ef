/*
 * Routes the smart card provider's hooks to a PIV card. The final symmetric encrypt and decrypt
 * steps run the card's AES or 3DES routines on the caller's buffer. Signing builds the input block
 * and calls PivSign after an optional PIN check. The hash steps, final verification, key or object
 * deletion and random generation throw an unsupported operation error. The factory overrides make
 * the PIV key, container, object and context types that later hooks cast back to. Flags in
 * TElPIVCardCryptoProviderOptions decide what is offered, and a nested MetaClass singleton creates
 * the type and passes it to DoSetAsDefault.
 */
using System;
using System.Security;

using System.Runtime.CompilerServices;

using SBUtils;
using SBCryptoProv;
using SBCryptoProvCard;

namespace SBCryptoProvCardPIV
{
	/// <summary>
	/// Cryptographic provider which uses PIV smart card.
	/// </summary>
	public class TElPIVCardCryptoProvider : TElSmartCardCryptoProvider
	{
		/// <summary>
		/// Error codes carried by the exceptions this provider throws.
		/// </summary>
		private const int SB_ERROR_CP_UNSUPPORTED_OPERATION = 88067;
		private const int SB_ERROR_INVALID_CONTEXT = 88074;
		private const int SB_ERROR_UNRECOGNIZED_PADDING = 88078;

		/// <summary>
		/// Algorithm constants compared against SContext.Algorithm to pick the card's AES key size
		/// or 3DES routine in the final symmetric steps.
		/// </summary>
		private const int SB_ALGORITHM_SYMM_3DES = 28675;
		private const int SB_ALGORITHM_SYMM_AES128 = 28677;
		private const int SB_ALGORITHM_SYMM_AES192 = 28678;
		private const int SB_ALGORITHM_SYMM_AES256 = 28679;

		/// <summary>
		/// Values of FContextType on a TElPIVCardCryptoContext, cast to int before comparing:
		/// symmetric contexts reach the card, and non-symmetric ones are refused in the final
		/// symmetric steps.
		/// </summary>
		private const int CONTEXT_TYPE_SYM = 1;
		private const int CONTEXT_TYPE_NONSYM = 2;

		/// <summary>
		/// Operation codes that IsOperationSupported treats as not needing the private key, so
		/// UseForNonPrivateOperations gates them.
		/// </summary>
		private const int CRYPT_OPERATION_ENCRYPT = 1;
		private const int CRYPT_OPERATION_VERIFY = 5;
		private const int CRYPT_OPERATION_VERIFY_DETACHED = 6;

		public TElPIVCardCryptoProvider()
		{
		}

		public TElPIVCardCryptoProvider(TElCustomCryptoProviderOptions Options) : base(Options)
		{
		}

		/// <summary>
		/// The casts of FOptions to TElPIVCardCryptoProviderOptions in
		/// OptionallyAuthenticateOperation and the Is...Supported methods succeed only when the
		/// options object is of this type, which this override supplies.
		/// </summary>
		protected override TElCustomCryptoProviderOptions CreateOptions()
		{
			return new TElPIVCardCryptoProviderOptions();
		}

		protected internal override TElSmartCardCryptoObject InternalCreateCryptoObject(TElSmartCardCryptoProvider CryptoProvider)
		{
			// Returned objects carry no X.509 certificate object until one is assigned.
			TElSmartCardCryptoObject Result = new TElPIVCardCryptoObject(CryptoProvider);

			((TElPIVCardCryptoObject)Result).FX509CertObj = null;

			return Result;
		}

		protected internal override TElSmartCardCryptoKeyContainer InternalCreateKeyContainer(TElSmartCardCryptoProvider CryptoProvider)
		{
			return new TElPIVCardCryptoKeyContainer(CryptoProvider);
		}

		protected internal override TElSmartCardCryptoKey InternalCreateCryptoKey(TElSmartCardCryptoProvider CryptoProvider)
		{
			TElSmartCardCryptoKey Result = new TElPIVCardCryptoKey(CryptoProvider);

			((TElPIVCardCryptoKey)Result).FX509CertObj = null;

			return Result;
		}

		/// <summary>
		/// Both overloads build a TElPIVCardCryptoContext, the only context type the final
		/// symmetric steps accept.
		/// </summary>
		protected internal override TElSmartCardCryptoContext InternalCreateCryptoContext(int Algorithm, int Mode, TElCustomCryptoKey Key, TSBSmartCardCryptoContextOperation Operation, TElCustomCryptoProvider Prov, SBRDN.TElRelativeDistinguishedName Params)
		{
			return new TElPIVCardCryptoContext(Algorithm, Mode, Key, Operation, Prov, Params);
		}

		protected internal override TElSmartCardCryptoContext InternalCreateCryptoContext(byte[] AlgOID, byte[] AlgParams, int Mode, TElCustomCryptoKey Key, TSBSmartCardCryptoContextOperation Operation, TElCustomCryptoProvider Prov, SBRDN.TElRelativeDistinguishedName Params)
		{
			return new TElPIVCardCryptoContext(AlgOID, AlgParams, Mode, Key, Operation, Prov, Params);
		}

		/// <summary>
		/// This provider does no hashing: init, update and final all throw the unsupported
		/// operation error.
		/// </summary>
		protected internal override void InternalHashInit(TElSmartCardCryptoContext Context, int Algorithm, TElCustomCryptoKey Key, SBRDN.TElRelativeDistinguishedName Params = null, TSBProgressFunc ProgressFunc = null, object ProgressData = null)
		{
			throw new EElSmartCardCryptoProviderError(SB_ERROR_CP_UNSUPPORTED_OPERATION, "Unsupported operation");
		}

		protected internal override void InternalHashUpdate(TElSmartCardCryptoContext Context, byte[] Buffer, int StartIndex, int Size, SBRDN.TElRelativeDistinguishedName Params = null, TSBProgressFunc ProgressFunc = null, object ProgressData = null)
		{
			throw new EElSmartCardCryptoProviderError(SB_ERROR_CP_UNSUPPORTED_OPERATION, "Unsupported operation");
		}

		protected internal override TElCustomCryptoContext InternalEncryptInit(TElSmartCardCryptoContext Context, int Algorithm, int Mode, TElCustomCryptoKey Key, SBRDN.TElRelativeDistinguishedName Params = null, TSBProgressFunc ProgressFunc = null, object ProgressData = null)
		{
			TElCustomCryptoContext Result = default(TElCustomCryptoContext);

        return Result;
		}

		protected internal override TElCustomCryptoContext InternalDecryptInit(TElSmartCardCryptoContext Context, int Algorithm, int Mode, TElCustomCryptoKey Key, SBRDN.TElRelativeDistinguishedName Params = null, TSBProgressFunc ProgressFunc = null, object ProgressData = null)
		{
			TElCustomCryptoContext Result = default(TElCustomCryptoContext);

        return Result;
		}

		protected internal override TElCustomCryptoContext InternalVerifyInit(TElSmartCardCryptoContext Context, int Algorithm, TElCustomCryptoKey Key, byte[] Buffer, int StartIndex, int Size, SBRDN.TElRelativeDistinguishedName Params = null, TSBProgressFunc ProgressFunc = null, object ProgressData = null)
		{
			TElCustomCryptoContext Result = default(TElCustomCryptoContext);
        return Result;
		}

		protected internal override TElCustomCryptoContext InternalVerifyInit(TElSmartCardCryptoContext Context, byte[] AlgOID, byte[] AlgParams, TElCustomCryptoKey Key, byte[] Buffer, int StartIndex, int Size, SBRDN.TElRelativeDistinguishedName Params = null, TSBProgressFunc ProgressFunc = null, object ProgressData = null)
		{
			TElCustomCryptoContext Result = default(TElCustomCryptoContext);
        return Result;
		}

		protected internal override void InternalEncryptUpdate(TElSmartCardCryptoContext Context, byte[] InBuffer, int InStartIndex, int InSize, ref byte[] OutBuffer, int OutStartIndex, ref int OutSize, SBRDN.TElRelativeDistinguishedName Params = null, TSBProgressFunc ProgressFunc = null, object ProgressData = null)
		{

		}

		protected internal override void InternalDecryptUpdate(TElSmartCardCryptoContext Context, byte[] InBuffer, int InStartIndex, int InSize, ref byte[] OutBuffer, int OutStartIndex, ref int OutSize, SBRDN.TElRelativeDistinguishedName Params = null, TSBProgressFunc ProgressFunc = null, object ProgressData = null)
		{
		}

		protected internal override void InternalSignUpdate(TElSmartCardCryptoContext Context, byte[] InBuffer, int InStartIndex, int InSize, ref byte[] OutBuffer, int OutStartIndex, ref int OutSize, SBRDN.TElRelativeDistinguishedName Params = null, TSBProgressFunc ProgressFunc = null, object ProgressData = null)
		{
		}

        protected internal override void InternalEncryptFinalSym(TElSmartCardCryptoContext Context, ref byte[] Buffer, int StartIndex, ref int Size, SBRDN.TElRelativeDistinguishedName Params = null, TSBProgressFunc ProgressFunc = null, object ProgressData = null)
		{
			// Only contexts built by InternalCreateCryptoContext pass this test; anything else
			// falls through to the invalid context error at the end.
			if (Context is TElPIVCardCryptoContext) {
				TElPIVCardCryptoContext SContext = (TElPIVCardCryptoContext) Context;
				// A context that is neither symmetric nor non-symmetric returns without touching
				// the buffer or Size.
				if ((int)SContext.FContextType == CONTEXT_TYPE_SYM) {
					// The card handle comes from the provider stored in the context, not from this
					// instance.
					long CardHandle = (long)((TElSmartCardCryptoProvider) SContext.CryptoProvider).CardHandle;
					// Starts at 0xFFFFFFFF so that an algorithm matching none of the four branches
					// still reaches the SCSuccess check with that value instead of zero.
					uint ErrorCode = 0xFFFFFFFF;
					if (SContext.Algorithm == SB_ALGORITHM_SYMM_AES128) {
						// Size is passed by value to the card routine and is not changed in this
						// method, so the output length reported to the caller equals the input
						// length.
						ErrorCode = SBPIVKey.__Global.PivEncryptAES128((IntPtr)CardHandle, Buffer, StartIndex, Size);
                    } else if (SContext.Algorithm == SB_ALGORITHM_SYMM_AES192) {
						ErrorCode = SBPIVKey.__Global.PivEncryptAES192((IntPtr)CardHandle, Buffer, StartIndex, Size);
                    } else if (SContext.Algorithm == SB_ALGORITHM_SYMM_AES256) {
						ErrorCode = SBPIVKey.__Global.PivEncryptAES256((IntPtr)CardHandle, Buffer, StartIndex, Size);
                    } else if (SContext.Algorithm == SB_ALGORITHM_SYMM_3DES) {
						ErrorCode = SBPIVKey.__Global.PivEncrypt3DES((IntPtr)CardHandle, Buffer, StartIndex, Size);
                    }

                    // A card failure is reported with the unsupported operation code, not the
                    // card's own error code.
                    if ((!SBSCWin.__Global.SCSuccess(ErrorCode))) {
						throw new EElSmartCardCryptoProviderError(SB_ERROR_CP_UNSUPPORTED_OPERATION, "Unsupported operation");
                    }
                } else if ((int)SContext.FContextType == CONTEXT_TYPE_NONSYM) {
					throw new EElSmartCardCryptoProviderError(SB_ERROR_CP_UNSUPPORTED_OPERATION, "Unsupported operation");
                }

				return;
			}

			throw new EElSmartCardCryptoProviderError(SB_ERROR_INVALID_CONTEXT, "Invalid context");
		}

		protected internal override void InternalEncryptFinalPKI(TElSmartCardCryptoContext Context, ref byte[] Buffer, int StartIndex, ref int Size, SBRDN.TElRelativeDistinguishedName Params = null, TSBProgressFunc ProgressFunc = null, object ProgressData = null)
		{
        }

        protected internal override void InternalDecryptFinalSym(TElSmartCardCryptoContext Context, ref byte[] Buffer, int StartIndex, ref int Size, SBRDN.TElRelativeDistinguishedName Params = null, TSBProgressFunc ProgressFunc = null, object ProgressData = null)
		{
			if (Context is TElPIVCardCryptoContext) {
				TElPIVCardCryptoContext SContext = (TElPIVCardCryptoContext) Context;

				// Non-symmetric contexts are refused before any card access, as on the encrypt
				// path.
				if ((int)SContext.FContextType == CONTEXT_TYPE_NONSYM) 
					throw new EElSmartCardCryptoProviderError(SB_ERROR_CP_UNSUPPORTED_OPERATION, "Unsupported operation");

				if ((int)SContext.FContextType == CONTEXT_TYPE_SYM) {
					long CardHandle = (long)((TElSmartCardCryptoProvider) SContext.CryptoProvider).CardHandle;
					uint ErrorCode = 0xFFFFFFFF;
					if (SContext.Algorithm == SB_ALGORITHM_SYMM_AES128) {
						ErrorCode = SBPIVKey.__Global.PivDecryptAES128((IntPtr)CardHandle, Buffer, StartIndex, Size);
                    } else if (SContext.Algorithm == SB_ALGORITHM_SYMM_AES192) {
						ErrorCode = SBPIVKey.__Global.PivDecryptAES192((IntPtr)CardHandle, Buffer, StartIndex, Size);
                    } else if (SContext.Algorithm == SB_ALGORITHM_SYMM_AES256) {
						ErrorCode = SBPIVKey.__Global.PivDecryptAES256((IntPtr)CardHandle, Buffer, StartIndex, Size);
                    } else if (SContext.Algorithm == SB_ALGORITHM_SYMM_3DES) {
						ErrorCode = SBPIVKey.__Global.PivDecrypt3DES((IntPtr)CardHandle, Buffer, StartIndex, Size);
                    }

                    if (!SBSCWin.__Global.SCSuccess(ErrorCode)) {
						throw new EElSmartCardCryptoProviderError(SB_ERROR_CP_UNSUPPORTED_OPERATION, "Unsupported operation");
                    }
					}
                else {
					// A context of any other type reports no output by zeroing Size, while the
					// encrypt path leaves Size as it was.
					Size = 0;
                }

                return;
			}

			throw new EElSmartCardCryptoProviderError(SB_ERROR_INVALID_CONTEXT, "Invalid context");
		}

		protected internal override byte[] InternalHashFinal(TElSmartCardCryptoContext Context, SBRDN.TElRelativeDistinguishedName Params = null, TSBProgressFunc ProgressFunc = null, object ProgressData = null)
		{
			throw new EElSmartCardCryptoProviderError(SB_ERROR_CP_UNSUPPORTED_OPERATION, "Unsupported operation");
		}

		[SecurityCritical]
		protected internal override bool InternalDecryptPKI(TElSmartCardCryptoContext Context, byte[] Buffer, int StartIndex, int Size, ref byte[] OutBuffer, int OutStartIndex, ref int OutSize)
		{
			bool Result = false;

            return Result;
		}


		/// <summary>
		/// Signs the prepared sign source with the private key in the key's slot (after the PIN
		/// when one is set): RSA gets the PKCS#1 type 1 block around it, ECDSA the hash cut to
		/// the curve size. With no room in OutBuffer, OutSize receives the largest signature size.
		/// </summary>
		[SecurityCritical]
		protected internal override bool InternalSignPKI(TElSmartCardCryptoContext Context, byte[] Buffer, int StartIndex, int Size, ref byte[] OutBuffer, int OutStartIndex, ref int OutSize)
		{
			// The key must be a PIV key, because its Bits and FHandle set the block size and the
			// card slot; other key types count as an invalid context.
			TElPIVCardCryptoKey Key = Context.FKey as TElPIVCardCryptoKey;
			if (Key == null)
				throw new EElSmartCardCryptoProviderError(SB_ERROR_INVALID_CONTEXT, "Invalid context");
			// Key length in bytes, rounded up: 2048 bits gives 256 and 521 bits gives 66.
			int Bytes = (Key.Bits + 7) / 8;
			// Only this algorithm value takes the RSA path; every other algorithm goes through the
			// non-RSA branch below.
			bool RSA = Context.Algorithm == 29697;
			// Largest possible output: the key length for RSA, otherwise 2*(Bytes+3)+3. For
			// example, Bytes 32 gives 73 and Bytes 66 gives 141.
			int MaxSize = RSA ? Bytes : 2 * (Bytes + 3) + 3;
			// Size query: a null OutBuffer or a short OutSize returns false with OutSize set to
			// MaxSize, so the caller can allocate and call again; nothing reaches the card.
			if ((OutBuffer == null) || (OutSize < MaxSize))
			{
				OutSize = MaxSize;
				return false;
			}
			byte[] Data;
			byte Alg;
			if (RSA)
			{
				// At least 11 bytes must remain for the 00 01 prefix, the separator and at least
				// eight 0xFF bytes. With Bytes 256 the input may be up to 245 bytes; larger input
				// returns false with OutSize untouched.
				if (Size > Bytes - 11)
					return false;
				// A new array is zero-filled, which supplies the leading 00 byte and the 00
				// separator just before the data without writing them.
				Data = new byte[Bytes];
				Data[1] = 1;
				// Padding runs from index 2 up to Bytes-Size-2. For example, Bytes 256 and Size 51
				// fill indices 2..203 with 0xFF, leave index 204 as the separator and copy the
				// data into 205..255.
				for (int i = 2; i < Bytes - Size - 1; i++)
					Data[i] = 0xFF;
				Array.Copy(Buffer, StartIndex, Data, Bytes - Size, Size);
				// The card algorithm byte is chosen from the key length: 128, 256 and 384 bytes
				// each have their own value, and any other length gets the last one.
				Alg = (byte)((Bytes == 128) ? 0x06 : (Bytes == 256) ? 0x07 : (Bytes == 384) ? 0x05 : 0x16);
			}
			else
			{
				// Input longer than the key length is cut to its first Bytes bytes; shorter input
				// is sent as it is.
				Data = SBUtils.__Global.CloneArray(Buffer, StartIndex, Math.Min(Size, Bytes));
				// A 32-byte key gets one algorithm byte and every other length gets the other.
				Alg = (byte)((Bytes == 32) ? 0x11 : 0x14);
			}
			// The PIN check, when needed, comes after the block is built and just before the card
			// is asked to sign.
			OptionallyAuthenticateOperation();
			byte[] Signature = null;
			// Uses this provider's FCardHandle and the key's FHandle as the slot. A failed card
			// call, or a signature longer than OutSize, returns false and leaves OutSize
			// unchanged.
			if (!SBSCWin.__Global.SCSuccess(SBPIVKey.__Global.PivSign(FCardHandle, Alg, (uint)(long)Key.FHandle, Data, ref Signature)) || (Signature.Length > OutSize))
				return false;
			Array.Copy(Signature, 0, OutBuffer, OutStartIndex, Signature.Length);
			OutSize = Signature.Length;
			return true;
		}

		/// <summary>
		/// Verification is a public key operation that the card does not do.
		/// </summary>
		protected internal override int InternalVerifyFinal(TElSmartCardCryptoContext Context, ref byte[] Buffer, int StartIndex, ref int Size, SBRDN.TElRelativeDistinguishedName Params = null, TSBProgressFunc ProgressFunc = null, object ProgressData = null)
		{
			throw new EElSmartCardCryptoProviderError(SB_ERROR_CP_UNSUPPORTED_OPERATION, "Unsupported operation");
		}
		
        [SecurityCritical]
        protected internal bool SignPKIPSS(TElSmartCardCryptoContext Context, byte[] Buffer, int StartIndex, int Size, ref byte[] OutBuffer, int OutStartIndex, ref int OutSize)
		{
			throw new EElSmartCardCryptoProviderError(SB_ERROR_UNRECOGNIZED_PADDING, "Unrecognized padding mode");
		}

		/// <summary>
		/// Keys and objects on the card cannot be removed through this provider.
		/// </summary>
		protected internal override void InternalDeleteKey(TElCustomCryptoKey Key)
		{
			throw new EElSmartCardCryptoProviderError(SB_ERROR_CP_UNSUPPORTED_OPERATION, "Unsupported operation");
		}

		protected internal override void InternalDeleteObject(TElCustomCryptoObject Obj)
		{
			throw new EElSmartCardCryptoProviderError(SB_ERROR_CP_UNSUPPORTED_OPERATION, "Unsupported operation");
		}

        /// <summary>
        /// Sends the operation PIN to the card only when an OperationPIN is configured and the card
        /// reports that verification is needed; otherwise it does nothing. A rejected PIN throws
        /// with the card's error name as the message.
        /// </summary>
        [SecurityCritical]
		protected internal void OptionallyAuthenticateOperation()
		{
			byte Tries = 0;

			// The test reads OperationPIN through the base options type, while the PIN sent below
			// comes from the PIV options field FOperationPIN.
			if (!String.IsNullOrEmpty(((TElSmartCardCryptoProviderOptions) FOptions).OperationPIN)) 
            {
    			// The card's answer decides whether any PIN is sent at all.
    			bool NeedAuth = SBPIVKey.__Global.PivIsVerifyNeeded(FCardHandle, ref Tries);
				if (NeedAuth) 
                {
					string PIN = (((TElPIVCardCryptoProviderOptions) FOptions).FOperationPIN);
					uint ErrorCode = (!(String.IsNullOrEmpty(PIN))) ? SBPIVKey.__Global.PivVerifyCardApp(FCardHandle, PIN) : SBPIVKey.__Global.PivVerifyCardApp(FCardHandle, "");
					if (!SBSCWin.__Global.SCSuccess(ErrorCode)) {
						throw new EElSmartCardCryptoProviderError(SBSCWin.__Global.SCGetErrorNameByCode(ErrorCode));
                    }
             
				}
			}
		}

		/// <summary>
		/// Static shortcut that forwards to the singleton MetaClass instance.
		/// </summary>
		public static void SetAsDefault()
		{
			MetaClass.fInstance.SetAsDefault();
		}
		
		[SecuritySafeCritical]
		public override TElCustomCryptoProvider Clone()
		{
			// The copy starts with fresh options and then takes this provider's settings through
			// Assign; nothing beyond the options is copied.
			TElCustomCryptoProvider Result = new TElPIVCardCryptoProvider();

			Result.Options.Assign(Options);

			return Result;
		}

		[SecuritySafeCritical]
		public override bool IsAlgorithmSupported(int Algorithm, int Mode)
		{
			TElPIVCardCryptoProviderOptions Opts;

            bool Result = true;
			// The algorithm is normalized first, so the category tests see the normalized
			// constant.
			Algorithm = SBConstants.__Global.NormalizeAlgorithmConstant(Algorithm);
			Opts = ((TElPIVCardCryptoProviderOptions) FOptions);

			// && binds tighter than ||, so this reads as three separate checks: a symmetric
			// algorithm with symmetric use off, a hash or MAC algorithm with hashing off, or a
			// public key algorithm with public key use off. Any one of them makes the result
			// false. With the default options, hash algorithms are refused and the other two
			// categories are allowed.
			if ((SBConstants.__Global.IsSymmetricKeyAlgorithm(Algorithm) && !Opts.FUseForSymmetricKeyOperations) || (SBConstants.__Global.IsHashAlgorithm(Algorithm) || SBConstants.__Global.IsMACAlgorithm(Algorithm)) && !Opts.FUseForHashingOperations || SBConstants.__Global.IsPublicKeyAlgorithm(Algorithm) && !Opts.FUseForPublicKeyOperations) 
				Result = false;

			return Result;
		}

		[SecuritySafeCritical]
		public override bool IsOperationSupported(int Operation, int Algorithm, int Mode, TElCustomCryptoKey Key, SBRDN.TElRelativeDistinguishedName Params)
		{
			TElPIVCardCryptoProviderOptions Opts;

            bool Result = true;
			Opts = ((TElPIVCardCryptoProviderOptions) FOptions);

			// Same three checks as IsAlgorithmSupported, but on the Algorithm as passed, with no
			// normalizing step.
			if ((SBConstants.__Global.IsSymmetricKeyAlgorithm(Algorithm) && !Opts.FUseForSymmetricKeyOperations) || (SBConstants.__Global.IsHashAlgorithm(Algorithm) || SBConstants.__Global.IsMACAlgorithm(Algorithm)) && !Opts.FUseForHashingOperations || SBConstants.__Global.IsPublicKeyAlgorithm(Algorithm) && !Opts.FUseForPublicKeyOperations) 
				Result = false;
			else if (SBConstants.__Global.IsPublicKeyAlgorithm(Algorithm) && (Operation == CRYPT_OPERATION_ENCRYPT || Operation == CRYPT_OPERATION_VERIFY || Operation == CRYPT_OPERATION_VERIFY_DETACHED) && !Opts.FUseForNonPrivateOperations) 
				Result = false;

			return Result;
		}

		/// <summary>
		/// This provider offers no random generation: all four random methods throw.
		/// </summary>
		[SecuritySafeCritical]
		public override void RandomInit(byte[] BaseData, int BaseStartIndex, int BaseDataSize, SBRDN.TElRelativeDistinguishedName Params = null)
		{
			throw new EElSmartCardCryptoProviderError(SB_ERROR_CP_UNSUPPORTED_OPERATION, "Unsupported operation");
		}

		[SecuritySafeCritical]
		public override void RandomSeed(byte[] Data, int DataStartIndex, int DataSize)
		{
			throw new EElSmartCardCryptoProviderError(SB_ERROR_CP_UNSUPPORTED_OPERATION, "Unsupported operation");
		}

		[SecuritySafeCritical]
		public override void RandomGenerate(ref byte[] Buffer, int StartIndex, int Size)
		{
			throw new EElSmartCardCryptoProviderError(SB_ERROR_CP_UNSUPPORTED_OPERATION, "Unsupported operation");
		}

		[SecuritySafeCritical]
		public override int RandomGenerate(int MaxValue)
		{
			throw new EElSmartCardCryptoProviderError(SB_ERROR_CP_UNSUPPORTED_OPERATION, "Unsupported operation");
		}

        public override TElCustomCryptoProvider.MetaClass GetMetaClass()
        {
            return MetaClass.Instance;
        }

        /// <summary>
        /// Factory and type descriptor for this provider, held as a single static instance.
        /// </summary>
        public new class MetaClass : TElSmartCardCryptoProvider.MetaClass
        {
            /// <summary>
            /// Created once when the class is initialized; Instance and the static SetAsDefault
            /// both use it.
            /// </summary>
            internal static readonly MetaClass fInstance = new MetaClass();

            public MetaClass()
                : base()
            {
            }

            public static MetaClass Instance {
                get { return fInstance; }
            }

            public override Type ActualType {
                get { return typeof(TElPIVCardCryptoProvider);  }
            }

            public override void SetAsDefault()
            {
                DoSetAsDefault(Instance);
            }

            /// <summary>
            /// Both overloads build a new provider; the one with Options hands them to the base
            /// constructor.
            /// </summary>
            public override object @new()
            {
                return new TElPIVCardCryptoProvider();
            }

            public override object @new(TElCustomCryptoProviderOptions Options)
            {
                return new TElPIVCardCryptoProvider(Options);
            }
        }
    }
}
