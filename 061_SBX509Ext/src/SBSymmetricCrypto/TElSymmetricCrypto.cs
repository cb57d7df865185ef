/*
 * Runs symmetric encryption and decryption by handing each step to a crypto provider: the one
 * passed in, else the key material's, else the library default. A cipher is named either by a
 * numeric ID or by an OID, and a non-empty FAlgOID takes precedence in every lookup. Callers set
 * KeyMaterial, then either use the one-shot Encrypt or Decrypt overloads for buffers or streams,
 * or call Initialize, Update any number of times, then Finalize. The context created by the
 * Initialize step holds mode, padding, block size and key size; once it exists, the property
 * getters read from it. A MetaClass singleton acts as a factory for instances and answers
 * algorithm queries.
 */
using System;
using System.Runtime.InteropServices;
using System.IO;

using SBConstants;
using SBStrUtils;
using SBUtils;
using SBCryptoProv;
using SBCryptoProvDefault;
using SBX509;
using SBASN1;
using SBASN1Tree;
using SBCustomCrypto;
using SBSymmetricCrypto;
using SBWinCrypt;
using SBRDN;

namespace SBSymmetricCrypto
{
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public partial class TElSymmetricCrypto : TElCustomCrypto
	{
		/// <summary>
		/// Supplies FKey to the provider's init calls and, as a fallback, its own provider. It must
		/// be set before either Initialize method runs, because FKeyMaterial.FKey is dereferenced
		/// directly there.
		/// </summary>
		internal TElSymmetricKeyMaterial FKeyMaterial;
		internal TSBProgressEvent FOnProgress;
		internal TElCustomCryptoProvider FCryptoProvider;
		internal int FAlgID;
		/// <summary>
		/// When empty, lookups go by FAlgID; when non-empty, the OID is used instead in every
		/// provider query and init call.
		/// </summary>
		internal Byte[] FAlgOID;
		internal TSBSymmetricCryptoMode FMode;
		/// <summary>
		/// Null until InitializeEncryption or InitializeDecryption runs; each of those replaces it
		/// with a new provider context, and Dispose releases it.
		/// </summary>
		internal TElCustomCryptoContext FContext;
		internal TSBSymmetricCipherPadding FPadding;
		
		/// <summary>
		/// Before a context exists the stored mode is reported; afterwards the context's own mode,
		/// converted back to the public enum, is reported.
		/// </summary>
		internal TSBSymmetricCryptoMode GetMode()
		{
			return FContext == null ? FMode : __Global.ConvertSymmetricCryptoMode(FContext.Mode);
		}

		/// <summary>
		/// Without a context, the block size is requested from the provider as an algorithm
		/// property for the stored mode and decoded from the returned property buffer.
		/// </summary>
		internal int GetBlockSize()
		{
			if (FContext != null)
				return FContext.BlockSize;
			else
			{
				if (FAlgOID != null && FAlgOID.Length > 0)
					return SBCryptoProvUtils.__Global.GetIntegerPropFromBuffer(GetSuitableCryptoProvider().GetAlgorithmProperty(FAlgOID, SBUtils.__Global.EmptyBuffer, __Global.ConvertSymmetricCryptoMode(FMode), SBCryptoProv.__Global.SB_ALGPROP_BLOCK_SIZE), 0);
				else
					return SBCryptoProvUtils.__Global.GetIntegerPropFromBuffer(GetSuitableCryptoProvider().GetAlgorithmProperty(FAlgID, __Global.ConvertSymmetricCryptoMode(FMode), SBCryptoProv.__Global.SB_ALGPROP_BLOCK_SIZE), 0);
			}
		}

		internal int GetKeySize()
		{
			if (FContext != null)
				return FContext.KeySize;
			else
			{
				if (FAlgOID != null && FAlgOID.Length > 0)
					return SBCryptoProvUtils.__Global.GetIntegerPropFromBuffer(GetSuitableCryptoProvider().GetAlgorithmProperty(FAlgOID, SBUtils.__Global.EmptyBuffer, __Global.ConvertSymmetricCryptoMode(FMode), SBCryptoProv.__Global.SB_ALGPROP_DEFAULT_KEY_SIZE), 0);
				else
					return SBCryptoProvUtils.__Global.GetIntegerPropFromBuffer(GetSuitableCryptoProvider().GetAlgorithmProperty(FAlgID, __Global.ConvertSymmetricCryptoMode(FMode), SBCryptoProv.__Global.SB_ALGPROP_DEFAULT_KEY_SIZE), 0);
			}
		}

		internal TSBSymmetricCipherPadding GetPadding()
		{
			if (FContext != null)
				return __Global.ConvertSymmetricCipherPadding(FContext.Padding);
			else
				return FPadding;
		}

		/// <summary>
		/// Once a context exists, the setting goes to the context as well as to FPadding, which
		/// the next context starts from.
		/// </summary>
		internal void SetPadding(TSBSymmetricCipherPadding Value)
		{
			FPadding = Value;
			if (FContext != null)
				FContext.Padding = __Global.ConvertSymmetricCipherPadding(Value);
		}


		/// <summary>
		/// The handler receives Total and Current and sets its ref flag to true to cancel. In that
		/// case this returns false, and every caller here then throws "Interrupted by user". With
		/// no handler it returns true.
		/// </summary>
		protected bool DoProgress(long Total, long Current)
		{
			bool result = false;
			if (FOnProgress != null)
				FOnProgress(this, Total, Current, ref result);
			return !result;
		}


		protected virtual void SetKeyMaterial(TElSymmetricKeyMaterial Material)
		{
			FKeyMaterial = Material;
		}
		
		/// <summary>
		/// Compares the algorithm class reported by the context, or otherwise by the provider for
		/// the OID or ID, with 2.
		/// </summary>
		protected virtual bool GetNetIsStreamCipher()
		{
			if (FContext != null)
				return FContext.AlgorithmClass == 2;
			else
			{
				if (FAlgOID != null && FAlgOID.Length > 0)
					return GetSuitableCryptoProvider().GetAlgorithmClass(FAlgOID, SBUtils.__Global.EmptyBuffer) == 2;
				else
					return GetSuitableCryptoProvider().GetAlgorithmClass(FAlgID) == 2;
			}
		}

		/// <summary>
		/// Gives the output size that buffer Encrypt and Decrypt require. Stream ciphers, CFB8 and
		/// CTR keep the input length. Otherwise PKCS5 encryption rounds up to the next whole block
		/// and always adds at least one byte: with a 16-byte block, 20 bytes give 20 + 16 - 4 = 32,
		/// and 32 bytes give 32 + 16 - 0 = 48. Decryption reports the input size for both paddings,
		/// and any other padding throws.
		/// </summary>
		protected int EstimatedOutputSize(int InputSize, bool Encrypt)
		{
			if (IsStreamCipher)
				return (int)InputSize;
			if (FMode == SBSymmetricCrypto.TSBSymmetricCryptoMode.cmCFB8 || FMode == SBSymmetricCrypto.TSBSymmetricCryptoMode.cmCTR)
				return (int)InputSize;
			int BlockSize;
			if (FContext != null)
				BlockSize = FContext.BlockSize;
			else
			{
				if (FAlgOID != null && FAlgOID.Length > 0)
					BlockSize = SBCryptoProvUtils.__Global.GetIntegerPropFromBuffer(GetSuitableCryptoProvider().GetAlgorithmProperty(FAlgOID, SBUtils.__Global.EmptyBuffer, 0, SBCryptoProv.__Global.SB_ALGPROP_BLOCK_SIZE), 0);
				else
					BlockSize = SBCryptoProvUtils.__Global.GetIntegerPropFromBuffer(GetSuitableCryptoProvider().GetAlgorithmProperty(FAlgID, 0, SBCryptoProv.__Global.SB_ALGPROP_BLOCK_SIZE), 0);
			}
			if (Encrypt)
				if (Padding == SBSymmetricCrypto.TSBSymmetricCipherPadding.cpPKCS5)
					return (int)(InputSize + BlockSize - InputSize % BlockSize);
				else if (Padding == SBSymmetricCrypto.TSBSymmetricCipherPadding.cpNone)
					return (int)InputSize;
				else
					throw new EElSymmetricCryptoError("Internal exception");
			else
				if (Padding == SBSymmetricCrypto.TSBSymmetricCipherPadding.cpPKCS5)
					return (int)InputSize;
				else if (Padding == SBSymmetricCrypto.TSBSymmetricCipherPadding.cpNone)
					return (int)InputSize;
				else
					throw new EElSymmetricCryptoError("Internal exception");
		}

		/// <summary>
		/// Called last by each working constructor, so every instance starts with PKCS5 padding
		/// unless a subclass override sets something else.
		/// </summary>
		protected virtual void Init()
		{
			FPadding = TSBSymmetricCipherPadding.cpPKCS5;
		}


		/// <summary>
		/// The context is handed back to its provider only on an explicit Dispose. base.Dispose
		/// runs in finally, so it happens even if the release throws, and the FDisposed check makes
		/// a repeated call do nothing here.
		/// </summary>
		protected override void Dispose(bool Disposing)
		{
			if (!FDisposed)
			{
				try
				{
					if (Disposing)
					{
						if (FContext != null && FContext.CryptoProvider != null)
							FContext.CryptoProvider.ReleaseCryptoContext(ref FContext);
					}
				}
			
				finally
				{
					base.Dispose(Disposing);
				}
			} 
		}


		/// <summary>
		/// Order of choice: the provider given to the constructor or set through CryptoProvider,
		/// then the key material's provider, then the default. Every operation re-evaluates this,
		/// so Update and Final use whatever it returns at the moment they are called.
		/// </summary>
		protected virtual TElCustomCryptoProvider GetSuitableCryptoProvider()
		{
			if (FCryptoProvider != null)
				return FCryptoProvider;
			else if (FKeyMaterial != null && FKeyMaterial.FProvider != null)
				return FKeyMaterial.FProvider;
			else
				return SBCryptoProvDefault.__Global.DefaultCryptoProvider();
		}
		
		/// <summary>
		/// The provider support check runs before any field except FCryptoProvider is set, so an
		/// unsupported ID or mode throws from the constructor. The empty FAlgOID then routes later
		/// calls by ID.
		/// </summary>
		public TElSymmetricCrypto(int AlgID, [DefaultParameterValue(TSBSymmetricCryptoMode.cmDefault)] TSBSymmetricCryptoMode Mode, [DefaultParameterValue(null)] TElCustomCryptoProvider CryptoProvider)
		{
			FCryptoProvider = CryptoProvider;			
			if (!GetSuitableCryptoProvider().IsAlgorithmSupported(AlgID, __Global.ConvertSymmetricCryptoMode(Mode)))
				throw new EElSymmetricCryptoError(String.Format("Unsupported algorithm {0}", AlgID));

			FAlgID = AlgID;
			FMode = Mode;
			FAlgOID = SBUtils.__Global.EmptyBuffer;

			Init();
		}

		/// <summary>
		/// Validates the OID against the chosen provider and stores it. Because FAlgOID is then
		/// non-empty, all later lookups and init calls use it and ignore FAlgID.
		/// </summary>
		public TElSymmetricCrypto(byte[] AlgOID, [DefaultParameterValue(TSBSymmetricCryptoMode.cmDefault)] TSBSymmetricCryptoMode Mode, [DefaultParameterValue(null)] TElCustomCryptoProvider CryptoProvider)
		{
			FCryptoProvider = CryptoProvider;
			if (!GetSuitableCryptoProvider().IsAlgorithmSupported(AlgOID, SBUtils.__Global.EmptyBuffer, __Global.ConvertSymmetricCryptoMode(Mode)))
				throw new EElSymmetricCryptoError(String.Format("Unsupported algorithm ({0})", SBStrUtils.__Global.OIDToStr(AlgOID)));

			FAlgID = 32767;
			FMode = Mode;
			FAlgOID = AlgOID;

			Init();
		}

		/// <summary>
		/// Stream ciphers get cmDefault whatever mode is requested, while block ciphers turn
		/// cmDefault into CBC. No provider support check is made in this constructor.
		/// </summary>
		public TElSymmetricCrypto([DefaultParameterValue(TSBSymmetricCryptoMode.cmDefault)] TSBSymmetricCryptoMode Mode, [DefaultParameterValue(null)] TElCustomCryptoProvider CryptoProvider)
		{
			FCryptoProvider = CryptoProvider;
			if (IsStreamCipher)
				FMode = TSBSymmetricCryptoMode.cmDefault;
			else
			{
				if (Mode == TSBSymmetricCryptoMode.cmDefault)
					Mode = TSBSymmetricCryptoMode.cmCBC;
				FMode = Mode;
			}

			FKeyMaterial = null;
			FAlgOID = SBUtils.__Global.EmptyBuffer;
			FAlgID = 32767;

			Init();
		}

		/// <summary>
		/// Any path that creates this class without arguments, including MetaClass.@new(), ends in
		/// this exception.
		/// </summary>
		public TElSymmetricCrypto()
		{
			throw new EElSymmetricCryptoError("This constructor is pure virtual, please use another one");
		}

		public virtual void InitializeEncryption()
		{
			if (FAlgOID == null || FAlgOID.Length == 0)
				FContext = GetSuitableCryptoProvider().EncryptInit(FAlgID, __Global.ConvertSymmetricCryptoMode(FMode), FKeyMaterial.FKey, null, null, null);
			else
				FContext = GetSuitableCryptoProvider().EncryptInit(FAlgOID, SBUtils.__Global.EmptyBuffer, __Global.ConvertSymmetricCryptoMode(FMode), FKeyMaterial.FKey, null, null, null);
			// The padding last set is copied into the new context.
			FContext.Padding = __Global.ConvertSymmetricCipherPadding(FPadding);
		}

		public virtual void InitializeDecryption()
		{
			if (FAlgOID == null || FAlgOID.Length == 0)
				FContext = GetSuitableCryptoProvider().DecryptInit(FAlgID, __Global.ConvertSymmetricCryptoMode(FMode), FKeyMaterial.FKey, null, null, null);
			else
				FContext = GetSuitableCryptoProvider().DecryptInit(FAlgOID, SBUtils.__Global.EmptyBuffer, __Global.ConvertSymmetricCryptoMode(FMode), FKeyMaterial.FKey, null, null, null);
			FContext.Padding = __Global.ConvertSymmetricCipherPadding(FPadding);
		}


		/// <summary>
		/// Calling with OutSize 0 only returns the required size in OutSize and encrypts nothing; a
		/// nonzero OutSize below that estimate throws. Input is fed in chunks of at most 65536
		/// bytes, each given all remaining output capacity, with progress after each chunk. For
		/// example, 150000 bytes go as 65536, 65536 and 18928.
		/// </summary>
		public void Encrypt(byte[] InBuffer, int InIndex, int InSize, ref byte[] OutBuffer, int OutIndex, ref int OutSize)
		{
			int EstimatedSize = EstimatedOutputSize(InSize, true);

			if (OutSize == 0)
			{
				OutSize = EstimatedSize;
				return;
			}

			if (OutSize < EstimatedSize)
				throw new EElSymmetricCryptoError("Output buffer too small");

			InitializeEncryption();
			
			int BlockSize;
			// Keeps the starting offset so the total length can be computed after the final block
			// is appended.
			int BytesWritten = OutIndex;
			int ToProcess = (int)InSize;
			while (InSize > 0)
			{
				BlockSize = (int)(SBUtils.__Global.Min(65536L, InSize));

				int ThisTime = OutSize;
				EncryptUpdate(InBuffer, InIndex, BlockSize, ref OutBuffer, OutIndex, ref ThisTime);

				InIndex += BlockSize;
				OutIndex += ThisTime;

				InSize -= BlockSize;

				// Remaining capacity shrinks by what this chunk produced, so the final call gets
				// only the room that is left.
				OutSize = OutSize - ThisTime;

				if (!DoProgress(ToProcess, ToProcess - InSize))
					throw new EElSymmetricCryptoError("Interrupted by user");
			}
			FinalizeEncryption(ref OutBuffer, OutIndex, ref OutSize);
			
			// FinalizeEncryption reports in OutSize what it wrote; adding that gives the end
			// offset, and subtracting the start gives the total written.
			OutIndex += OutSize;

			OutSize = OutIndex - BytesWritten;
		}

		/// <summary>
		/// Encrypts from the current position to the end of InStream through 16384-byte buffers.
		/// Progress is reported once before reading, after each chunk, and once at the end. Total
		/// stays at the original remaining length, because inputSize shrinks exactly as inSizeTotal
		/// grows.
		/// </summary>
		public void Encrypt(System.IO.Stream InStream, System.IO.Stream OutStream)
		{
			int inSize;
			int outSize;
			long inSizeTotal; 

			long inputSize = InStream.Length - InStream.Position;
			inSizeTotal = 0;

			byte[] InBuffer = null;
			
			SBUtils.__Global.SetLength(ref InBuffer, 16384);
			byte[] OutBuffer = null;
			SBUtils.__Global.SetLength(ref OutBuffer, 16384);

			InitializeEncryption();

			if (!DoProgress(inputSize + inSizeTotal, inSizeTotal))
				throw new EElSymmetricCryptoError("Interrupted by user");

			while (inputSize > 0)
			{
				// Read may return fewer bytes than requested, so inputSize drops by the count
				// actually read.
				inSize = InStream.Read(InBuffer, 0, (int)(SBUtils.__Global.Min(16384L, inputSize)));
				inputSize -= inSize;
				
				// outSize is in/out: it carries the capacity in and the bytes produced out, so it
				// is reset before every update and before the final call.
				outSize = 16384;

				EncryptUpdate(InBuffer, 0, inSize, ref OutBuffer, 0, ref outSize);
				
				OutStream.Write(OutBuffer, 0, outSize);

				inSizeTotal += inSize;
				if (!DoProgress(inputSize + inSizeTotal, inSizeTotal))
					throw new EElSymmetricCryptoError("Interrupted by user");
			}

			outSize = 16384;
			FinalizeEncryption(ref OutBuffer, 0, ref outSize);
			
			if (outSize > 0)
				OutStream.Write(OutBuffer, 0, outSize);

			if (!DoProgress(inSizeTotal, inSizeTotal))
				throw new EElSymmetricCryptoError("Interrupted by user");
		}

		public void EncryptUpdate(byte[] InBuffer, int InIndex, int InSize, ref byte[] OutBuffer, int OutIndex, ref int OutSize)
		{
			GetSuitableCryptoProvider().EncryptUpdate(FContext, InBuffer, InIndex, InSize, ref OutBuffer, OutIndex, ref OutSize, null, null, null);
		}

		public virtual void FinalizeEncryption(ref byte[] OutBuffer, int OutIndex, ref int OutSize)
		{
			GetSuitableCryptoProvider().EncryptFinal(FContext, ref OutBuffer, OutIndex, ref OutSize, null, null, null);
		}

		/// <summary>
		/// Uses the same size query and check as Encrypt, but the whole input goes to one
		/// DecryptUpdate with no chunking and no progress events. Example: with OutSize 48 and an
		/// update that writes 32 bytes, the final step gets 16 bytes of room at OutIndex + 32; if
		/// it writes 15, OutSize returns as 47.
		/// </summary>
		public void Decrypt(byte[] InBuffer, int InIndex, int InSize, ref byte[] OutBuffer, int OutIndex, ref int OutSize)
		{
			int EstimatedSize = EstimatedOutputSize(InSize, false);

			if (OutSize == 0)
			{
				OutSize = EstimatedSize;
				return;
			}

			if (OutSize < EstimatedSize)
				throw new EElSymmetricCryptoError("Output buffer too small");

			InitializeDecryption();

			int ThisTime = OutSize;
			DecryptUpdate(InBuffer, InIndex, InSize, ref OutBuffer, OutIndex, ref ThisTime);

			OutSize = OutSize - ThisTime;

			FinalizeDecryption(ref OutBuffer, OutIndex + ThisTime, ref OutSize);
			OutSize = OutSize + ThisTime;
		}

		/// <summary>
		/// InCount 0 means decrypt to the end of the stream; otherwise at most InCount bytes,
		/// capped at what remains, so InCount 100 with 60 bytes left reads 60. The loop, buffers
		/// and progress reporting match the stream Encrypt.
		/// </summary>
		public void Decrypt(System.IO.Stream InStream, System.IO.Stream OutStream, [DefaultParameterValue(0)] int InCount)
		{
			int inSize;
			int outSize;
			long inSizeTotal;

			long inputSize;
			if (InCount == 0)
				inputSize = InStream.Length - InStream.Position;
			else
				inputSize = SBUtils.__Global.Min(InCount, InStream.Length - InStream.Position);

			byte[] InBuffer = null;
			
			SBUtils.__Global.SetLength(ref InBuffer, 16384);
			byte[] OutBuffer = null;
			SBUtils.__Global.SetLength(ref OutBuffer, 16384);
			inSizeTotal = 0;

			InitializeDecryption();

			if (!DoProgress(inputSize + inSizeTotal, inSizeTotal))
				throw new EElSymmetricCryptoError("Interrupted by user");

			while (inputSize > 0)
			{
				inSize = InStream.Read(InBuffer, 0, (int)(SBUtils.__Global.Min(16384L, inputSize)));
				inputSize -= inSize;
				
				outSize = 16384;

				DecryptUpdate(InBuffer, 0, inSize, ref OutBuffer, 0, ref outSize);
				
				OutStream.Write(OutBuffer, 0, outSize);
				
				inSizeTotal += inSize;

				if (!DoProgress(inputSize + inSizeTotal, inSizeTotal))
					throw new EElSymmetricCryptoError("Interrupted by user");
			}

			outSize = 16384;
			FinalizeDecryption(ref OutBuffer, 0, ref outSize);

			if (outSize > 0)
				OutStream.Write(OutBuffer, 0, outSize);

			if (!DoProgress(inSizeTotal, inSizeTotal))
				throw new EElSymmetricCryptoError("Interrupted by user");
		}

		public void DecryptUpdate(byte[] InBuffer, int InIndex, int InSize, ref byte[] OutBuffer, int OutIndex, ref int OutSize)
		{
			GetSuitableCryptoProvider().DecryptUpdate(FContext, InBuffer, InIndex, InSize, ref OutBuffer, OutIndex, ref OutSize, null, null, null);
		}

  		/// <summary>
  		/// Calls the Windows CryptDecrypt API with the key material's native handle instead of the
  		/// provider context, passing no hash, a non-final block and no flags. CryptDecrypt works in
  		/// place, so the pinned input is overwritten with plaintext and then copied to OutBuffer.
  		/// OutWriteSize starts as the input length and comes back as the plaintext length. A zero
  		/// result throws with the last Win32 error code.
  		/// </summary>
  		public void DecryptUpdateWin32(byte[] InBuffer, int InIndex, int InSize, ref byte[] OutBuffer, int OutIndex, ref int OutSize)
		{
			uint OutWriteSize = (uint)InSize;
			GCHandle dataHandle = GCHandle.Alloc(InBuffer, GCHandleType.Pinned);
			uint res;
			try
			{
				res = SBWinCrypt.__Global.CryptDecrypt(FKeyMaterial.FWin32Handle, 0, 0, 
					0,
					Marshal.UnsafeAddrOfPinnedArrayElement(InBuffer, InIndex), ref OutWriteSize);
			}
			finally
			{
				dataHandle.Free();
			}
			if (res != 0)
			{
				SBUtils.__Global.Move(InBuffer, InIndex, OutBuffer, OutIndex, (int)OutWriteSize);
				OutSize = (int)OutWriteSize;
			}
			else
				throw new EElSymmetricCryptoError(String.Format("Crypto provider error {0}", Marshal.GetLastWin32Error()));
		}

		public virtual void FinalizeDecryption(ref byte[] OutBuffer, int OutIndex, ref int OutSize)
		{
			GetSuitableCryptoProvider().DecryptFinal(FContext, ref OutBuffer, OutIndex, ref OutSize, null, null, null);
		}
		#region SBSymmetricCrypto.TElSymmetricCrypto.MetaClass
		[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
		public class MetaClass
		{
		
			internal static readonly MetaClass instance;

			
			protected internal MetaClass() {}
			
			public static MetaClass Instance
			{
				get
				{
					return instance;
				}
				
			}


			
			static MetaClass()
			{
				instance = new MetaClass();
			}

			public virtual object @new()
			{
				return new TElSymmetricCrypto();
			}
			
			public virtual object @new(
				[DefaultParameterValue(TSBSymmetricCryptoMode.cmDefault)] TSBSymmetricCryptoMode Mode, 
				[DefaultParameterValue(null)] TElCustomCryptoProvider CryptoProvider)
			{
				return new TElSymmetricCrypto(Mode, CryptoProvider);
			}

			public virtual object @new(byte[] AlgOID, 
				[DefaultParameterValue(TSBSymmetricCryptoMode.cmDefault)] TSBSymmetricCryptoMode Mode, 
				[DefaultParameterValue(null)] TElCustomCryptoProvider CryptoProvider)
			{
				return new TElSymmetricCrypto(AlgOID, Mode, CryptoProvider);
			}

	
			public virtual object @new(int AlgID,
				[DefaultParameterValue(TSBSymmetricCryptoMode.cmDefault)] TSBSymmetricCryptoMode Mode,
				[DefaultParameterValue(null)] TElCustomCryptoProvider CryptoProvider)
			{
				return new TElSymmetricCrypto(AlgID, Mode, CryptoProvider);
			}

			/// <summary>
			/// A null provider means the library default. Key length and block length come from two
			/// separate property queries, both made with mode 0.
			/// </summary>
			protected internal virtual void GetDefaultKeyAndBlockLengths(byte[] OID, ref int KeyLen, ref int BlockLen, 
				[DefaultParameterValue(null)] TElCustomCryptoProvider CryptoProvider)
			{
				if (CryptoProvider == null)
            		CryptoProvider = SBCryptoProvDefault.__Global.DefaultCryptoProvider();
				KeyLen = SBCryptoProvUtils.__Global.GetIntegerPropFromBuffer(CryptoProvider.GetAlgorithmProperty(OID, SBUtils.__Global.EmptyBuffer, 0, 
					SBCryptoProv.__Global.SB_ALGPROP_DEFAULT_KEY_SIZE), 0);
				BlockLen = SBCryptoProvUtils.__Global.GetIntegerPropFromBuffer(CryptoProvider.GetAlgorithmProperty(OID, SBUtils.__Global.EmptyBuffer, 0, 
					SBCryptoProv.__Global.SB_ALGPROP_BLOCK_SIZE), 0);
			}

			protected internal virtual void GetDefaultKeyAndBlockLengths(int AlgID, ref int KeyLen, ref int BlockLen, 
				[DefaultParameterValue(null)] TElCustomCryptoProvider CryptoProvider)
			{
				if (CryptoProvider == null)
            		CryptoProvider = SBCryptoProvDefault.__Global.DefaultCryptoProvider();
				KeyLen = SBCryptoProvUtils.__Global.GetIntegerPropFromBuffer(CryptoProvider.GetAlgorithmProperty(AlgID, 0, 
					SBCryptoProv.__Global.SB_ALGPROP_DEFAULT_KEY_SIZE), 0);
				BlockLen = SBCryptoProvUtils.__Global.GetIntegerPropFromBuffer(CryptoProvider.GetAlgorithmProperty(AlgID, 0, 
					SBCryptoProv.__Global.SB_ALGPROP_BLOCK_SIZE), 0);
			}

			/// <summary>
			/// Asks the provider with mode 0, unlike the constructors, which check the requested
			/// mode.
			/// </summary>
			protected internal virtual bool IsAlgorithmSupported(byte[] AlgOID,
				[DefaultParameterValue(null)] TElCustomCryptoProvider CryptoProvider)
			{
				if (CryptoProvider == null)
            		CryptoProvider = SBCryptoProvDefault.__Global.DefaultCryptoProvider();
				return CryptoProvider.IsAlgorithmSupported(AlgOID, SBUtils.__Global.EmptyBuffer, 0);
			}

			protected internal virtual bool IsAlgorithmSupported(int AlgID,
				[DefaultParameterValue(null)] TElCustomCryptoProvider CryptoProvider)
			{
				if (CryptoProvider == null)
            		CryptoProvider = SBCryptoProvDefault.__Global.DefaultCryptoProvider();
				return CryptoProvider.IsAlgorithmSupported(AlgID, 0);
			}
			public virtual System.Type ActualType
			{
				get
				{
					return typeof(TElSymmetricCrypto);
				}
			}
		
		}
		#endregion
		
		public virtual MetaClass GetMetaClass()
		{
			return MetaClass.instance;
		}

		public int AlgID
		{
			get { return FAlgID; }
		}
		
		public TElSymmetricKeyMaterial KeyMaterial
		{
			get { return FKeyMaterial; }
			set { SetKeyMaterial(value); }
		}
		
		public TSBSymmetricCryptoMode Mode
		{
			get { return GetMode(); }
		}
		
		public int BlockSize
		{
			get { return GetBlockSize(); }
		}
		
		public int KeySize
		{
			get { return GetKeySize(); }
		}
		
		public TSBSymmetricCipherPadding Padding
		{
			get { return GetPadding(); }
			set { SetPadding(value); }
		}
		
		public bool IsStreamCipher
		{
			get { return GetNetIsStreamCipher(); }
		}

		/// <summary>
		/// These static helpers always go through the base metaclass singleton, not a subclass's,
		/// so overrides in a subclass metaclass are not reached from here.
		/// </summary>
		protected static void GetDefaultKeyAndBlockLengths(byte[] OID, ref int KeyLen, ref int BlockLen,
			[DefaultParameterValue(null)] TElCustomCryptoProvider CryptoProvider)
		{
			TElSymmetricCrypto.MetaClass.instance.GetDefaultKeyAndBlockLengths(OID, ref KeyLen, ref BlockLen, CryptoProvider);
		}
		
		protected static void GetDefaultKeyAndBlockLengths(int AlgID, ref int KeyLen, ref int BlockLen,
			[DefaultParameterValue(null)] TElCustomCryptoProvider CryptoProvider)
		{
			TElSymmetricCrypto.MetaClass.instance.GetDefaultKeyAndBlockLengths(AlgID, ref KeyLen, ref BlockLen, CryptoProvider);
		}

		protected static bool IsAlgorithmSupported(byte[] AlgOID,
			[DefaultParameterValue(null)] TElCustomCryptoProvider CryptoProvider)
		{
			return TElSymmetricCrypto.MetaClass.instance.IsAlgorithmSupported(AlgOID, CryptoProvider);
		}

		protected static bool IsAlgorithmSupported(int AlgID,
			[DefaultParameterValue(null)] TElCustomCryptoProvider CryptoProvider)
		{
			return TElSymmetricCrypto.MetaClass.instance.IsAlgorithmSupported(AlgID, CryptoProvider);
		}

		/// <summary>
		/// A provider set here takes precedence over the key material's provider in
		/// GetSuitableCryptoProvider from the next call on.
		/// </summary>
		public TElCustomCryptoProvider CryptoProvider
		{
			get { return FCryptoProvider; }
			set { FCryptoProvider = value; }
		}
		
		/// <summary>
		/// Handlers are combined into one multicast delegate. The cancel flag is passed by
		/// reference to each of them in turn, so any one handler can stop the operation.
		/// </summary>
		public event TSBProgressEvent OnProgress
		{
			add
			{
				FOnProgress = System.Delegate.Combine(FOnProgress, value) as TSBProgressEvent;
			}
			remove
			{
				FOnProgress = System.Delegate.Remove(FOnProgress, value) as TSBProgressEvent;
			}
		}
	}
}
