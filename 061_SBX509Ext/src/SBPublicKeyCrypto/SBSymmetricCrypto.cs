/*
 * Wraps a provider-owned key object (FKey) as public/secret key material, and adds an RC2
 * symmetric cipher class with its metaclass factory. Handle properties read and write FKey key
 * properties, so a key must be set before they are used. Stream loading and saving funnel into
 * virtual buffer methods that throw in this class, so subclasses supply the formats. Background
 * key generation uses a worker thread together with the FBusy and FAsyncOperationFinished flags.
 * The expected sequence is BeginGenerate, then EndGenerate or CancelAsyncOperation, and while
 * FBusy is set the other operations refuse or ignore calls.
 */
using System;
using System.Runtime.InteropServices;
using SBUtils;
using SBCryptoProv;
namespace SBPublicKeyCrypto
{
	/// <summary>
	/// Encapsulates public/private key material.
	/// </summary>
	public partial class TElPublicKeyMaterial : SBCustomCrypto.TElKeyMaterial
	{
		/// <summary>
		/// True from BeginGenerate until EndGenerate or CancelAsyncOperation clears it. While it is
		/// set, Generate and SetOnAsyncOperationFinished do nothing, and the Prepare methods and
		/// BeginGenerate throw.
		/// </summary>
		protected internal bool FBusy;

		/// <summary>
		/// Defaults to DefaultCryptoProvider when none is given; Dispose uses it to release FKey.
		/// </summary>
		protected internal TElCustomCryptoProvider FProvider;

		/// <summary>
		/// May be null. The Is getters check for null, but Algorithm, the handle accessors, the
		/// Prepare methods and the async checks expect it to be set.
		/// </summary>
		protected internal TElCustomCryptoKey FKey;

		/// <summary>The ID a key storage keeps the key under.</summary>
		public byte[] KeyID { get; set; }

		/// <summary>
		/// The algorithm of the key (an SB_ALGORITHM_ value).
		/// </summary>
		public int Algorithm { get { return FKey.Algorithm; } }

		protected internal TSBKeyStoreFormat FStoreFormat;

		/// <summary>
		/// Written by OnThreadTerminate and polled by EndGenerate and CancelAsyncOperation;
		/// BeginGenerate resets it.
		/// </summary>
		protected internal bool FAsyncOperationFinished;

		protected internal bool FAsyncOperationSucceeded;

		protected internal string FAsyncOperationError;

		protected internal TSBAsyncOperationFinishedEvent FOnAsyncOperationFinished;

		protected internal SBThreading.TElThread FWorkingThread;

        /// <summary>
        /// Reads the WIN32_CERTCONTEXT key property, with an empty buffer as the default, and
        /// converts the stored bytes to a pointer.
        /// </summary>
        protected internal IntPtr GetCertHandle()
		{
			return SBCryptoProvUtils.__Global.GetPointerFromBuffer(FKey.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_WIN32_CERTCONTEXT, SBUtils.__Global.EmptyBuffer));
		}

		protected internal void SetCertHandle(IntPtr Value)
		{
			FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_WIN32_CERTCONTEXT, SBCryptoProvUtils.__Global.GetBufferFromPointer(Value));
		}

		/// <summary>
		/// The handle is stored as an int; SetKeyHandle casts the uint to int, so 0xFFFFFFFF is
		/// stored as -1 and read back as 0xFFFFFFFF. A missing property yields the default 0.
		/// </summary>
		protected internal uint GetKeyHandle()
		{
			return (uint)SBCryptoProvUtils.__Global.GetIntegerPropFromBuffer(FKey.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_PKCS11_KEY_HANDLE, SBUtils.__Global.EmptyBuffer), 0);
		}

		protected internal void SetKeyHandle(uint Value)
		{
			FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_PKCS11_KEY_HANDLE, SBCryptoProvUtils.__Global.GetBufferFromInteger((int)Value));
		}

		/// <summary>
		/// Same int round trip as the key handle, under the PKCS11_SESSION_HANDLE property.
		/// </summary>
		protected internal uint GetSessionHandle()
		{
			return (uint)SBCryptoProvUtils.__Global.GetIntegerPropFromBuffer(FKey.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_PKCS11_SESSION_HANDLE, SBUtils.__Global.EmptyBuffer), 0);
		}

		protected internal void SetSessionHandle(uint Value)
		{
			FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_PKCS11_SESSION_HANDLE, SBCryptoProvUtils.__Global.GetBufferFromInteger((int)Value));
		}

		protected internal override bool GetValid()
		{
			bool result;
			result = false;
			return result;
		}

		/// <summary>
		/// Returns false when no key is set, rather than throwing.
		/// </summary>
		protected internal bool GetIsPublicKey()
		{
			bool result;
			if (FKey != null)
			{
				result = FKey.IsPublic;
			}
			else
			{
				result = false;
			}
			return result;
		}

		protected internal bool GetIsSecretKey()
		{
			bool result;
			if (FKey != null)
			{
				result = FKey.IsSecret;
			}
			else
			{
				result = false;
			}
			return result;
		}

		protected internal override TElCustomCryptoKey GetCryptoKey()
		{
			return FKey;
		}

		protected internal override bool GetExportable()
		{
			bool result;
			if (FKey != null)
			{
				result = FKey.IsExportable;
			}
			else
			{
				result = false;
			}
			return result;
		}

		/// <summary>
		/// Skips leading tab, LF, CR and space bytes inside [Start, Start+Size), then compares the
		/// next bytes with the marker "----BEGIN" (9 bytes). For "  ----BEGIN X" with Start 0 and
		/// Size 13, i = 2 and 2+9 &lt; 13, so the bytes are compared and the result is true. The
		/// strict less-than means at least one byte must follow the marker.
		/// </summary>
		protected internal bool IsPEM(byte[] Buffer, int Start, int Size)
		{
			bool result;
			var i = Start;
			while ((i < Start+Size) && ((Buffer[i] == (byte)(Convert.ToChar("\t"))) || (Buffer[i] == (byte)(Convert.ToChar("\x0A"))) || (Buffer[i] == (byte)(Convert.ToChar("\x0D"))) || (Buffer[i] == (byte)(Convert.ToChar(" ")))))
			    i++;
			int _ss1 = i;
			string _s2 = ("" + "-" + "-" + "-" + "-" + "B" + "E" + "G" + "I" + "N");
			if (_s2 == null) 
              _s2 = "";
            else
			  _s2 = _s2.Trim();
			if (((_ss1 + _s2.Length) < Start+Size) && SBUtils.__Global.CompareMem(SBUtils.__Global.BytesOfString(("" + "-" + "-" + "-" + "-" + "B" + "E" + "G" + "I" + "N")), 0, Buffer, i, ("" + "-" + "-" + "-" + "-" + "B" + "E" + "G" + "I" + "N").Length))
			{
				result = true;
			}
			else
			{
				result = false;
			}
			return result;
		}

		/// <summary>
		/// The key is released only on explicit disposal and only once. Base disposal sits in
		/// finally, so it runs even if ReleaseKey throws.
		/// </summary>
		protected override void Dispose(bool Disposing)
		{
			if (Disposing)
			{
				try
				{
					if ((!FDisposed) && (FKey != null))
					{
						FProvider.ReleaseKey(ref FKey);
					}
				}
				finally
				{
					base.Dispose(Disposing);
				}
			}
		}

		/// <summary>
		/// While an async operation is running, the new handler is silently ignored.
		/// </summary>
		protected internal void SetOnAsyncOperationFinished(TSBAsyncOperationFinishedEvent Value)
		{
			if (FBusy)
			{
				return;
			}
			FOnAsyncOperationFinished = Value;
		}

        /// <summary>
        /// The base class throws; Generate reaches this only when no async operation is pending.
        /// </summary>
        protected internal virtual void InternalGenerate(int Bits)
        {
			throw new EElPublicKeyCryptoError("Unsupported operation");
        }

		/// <summary>
		/// Copies the worker's result and error before dropping the thread reference.
		/// </summary>
		protected internal void OnThreadTerminate(object Sender)
		{
			FAsyncOperationSucceeded = (FWorkingThread as TElPublicKeyMaterialWorkingThread).Success;
			FAsyncOperationError = (FWorkingThread as TElPublicKeyMaterialWorkingThread).ErrorMessage;
			FWorkingThread = null;
			// Set before the handler fires, so a handler may call EndGenerate on this thread.
			FAsyncOperationFinished = true;
			if (FOnAsyncOperationFinished != null)
			{
				FOnAsyncOperationFinished(this, FAsyncOperationSucceeded);
			}
		}

		/// <summary>
		/// The local flag covers background generation; otherwise the key is asked, e.g. about a
		/// pending preparation.
		/// </summary>
		protected internal virtual bool GetAsyncOperationFinished()
		{
			bool result;
			result = FAsyncOperationFinished;
			if ((!result))
			{
				result = FKey.AsyncOperationFinished();
			}
			return result;
		}

		public TElPublicKeyMaterial() : this((SBCryptoProv.TElCustomCryptoProvider)null)
		{
		}

		public TElPublicKeyMaterial(TElCustomCryptoProvider Prov)
		{
			if (Prov==null)
				Prov = SBCryptoProvDefault.__Global.DefaultCryptoProvider();
			FProvider = Prov;
			FKey = null;
			FBusy = false;
			FAsyncOperationFinished = false;
			FAsyncOperationSucceeded = false;
			FOnAsyncOperationFinished = null;
			FAsyncOperationError = "";
			FWorkingThread = null;
		}

		/// <summary>
		/// Unlike the Prepare methods, this returns silently instead of throwing when busy.
		/// </summary>
		public override void Generate(int Bits)
		{
			if (FBusy)
			{
				return;
			}
			InternalGenerate(Bits);
		}

		/// <summary>
		/// The buffer-based load and save methods all throw here; the stream overloads and Load and
		/// Save depend on subclasses overriding them.
		/// </summary>
		public virtual void LoadPublic(byte[] Buffer, int Index, int Size)
		{
			throw new EElPublicKeyCryptoError("Unsupported operation");
		}

		public virtual void LoadSecret(byte[] Buffer, int Index, int Size)
		{
			throw new EElPublicKeyCryptoError("Unsupported operation");
		}

		public virtual void SavePublic(ref byte[] Buffer, int Index, ref int Size)
		{
            throw new EElPublicKeyCryptoError("Unsupported operation");
        }

		public virtual void SaveSecret(ref byte[] Buffer, int Index, ref int Size)
		{
            throw new EElPublicKeyCryptoError("Unsupported operation");
        }

		/// <summary>
		/// Loads public key from stream.
		/// </summary>
		public void LoadPublic(System.IO.Stream Stream, [DefaultParameterValue(0)] int Count)
		{
			// A Count of 0 means the rest of the stream, e.g. Length 100 and Position 40 give 60.
			// Read may return fewer bytes, so only the count actually read is passed on.
			if (Count == 0)
				Count = (int)(Stream.Length- Stream.Position);
			byte[] buf = null;
			SBUtils.__Global.SetLength(ref buf, Count);
			Count = Stream.Read(buf, 0, Count);
			LoadPublic(buf, 0, Count);
		}

		public void LoadSecret(System.IO.Stream Stream, [DefaultParameterValue(0)] int Count)
		{
			if (Count == 0)
				Count = (int)(Stream.Length- Stream.Position);
			byte[] buf = null;
			SBUtils.__Global.SetLength(ref buf, Count);
			Count = Stream.Read(buf, 0, Count);
			LoadSecret(buf, 0, Count);
		}

		/// <summary>
		/// Two passes: the first call, with a null buffer and Size 0, is expected to report the
		/// required size, the buffer is resized, then the second call fills it.
		/// </summary>
		public virtual void SavePublic(System.IO.Stream Stream)
		{
			byte[] buf = null;
			int Size = 0;
			SavePublic(ref buf, 0, ref Size);
			SBUtils.__Global.SetLength(ref buf, Size);
			SavePublic(ref buf, 0, ref Size);
			Stream.Write(buf, 0, Size);
		}

		public virtual void SaveSecret(System.IO.Stream Stream)
		{
			byte[] buf = null;
			int Size = 0;
			SaveSecret(ref buf, 0, ref Size);
            SBUtils.__Global.SetLength(ref buf, Size);
			SaveSecret(ref buf, 0, ref Size);
			Stream.Write(buf, 0, Size);
		}

		/// <summary>
		/// Writes the secret form whenever the key is secret, and the public form otherwise,
		/// including when there is no key.
		/// </summary>
		public override void Save(System.IO.Stream Stream)
		{
			if (SecretKey)
				SaveSecret(Stream);
			else
				SavePublic(Stream);
		}

		/// <summary>
		/// Tries the secret format first; any exception is swallowed, the stream is rewound to the
		/// saved position, and the public format is tried. Errors from LoadPublic propagate.
		/// </summary>
		public override void Load(System.IO.Stream Stream, [DefaultParameterValue(0)] int Count)
		{
			int Pos = (int)Stream.Position;
			bool success = true;
			try 
			{
				LoadSecret(Stream, Count);
			}
			catch
			{
				success = false;
			}
			if (!success)
			{
				Stream.Position = Pos;
				LoadPublic(Stream, Count);
			}
		}

		public override SBCustomCrypto.TElKeyMaterial Clone()
		{
			throw new EElPublicKeyCryptoError("Unsupported operation");
		}

		public virtual void ClearSecret()
		{
		}

		public virtual void ClearPublic()
		{
		}

		/// <summary>
		/// Clears public first, then secret; both are empty hooks in this class.
		/// </summary>
		public void Clear()
		{
			ClearPublic();
			ClearSecret();
		}

		/// <summary>Generates a key in the background.</summary>
		/// <remarks>
		/// Call <see cref="EndGenerate">EndGenerate()</see> method after yielding
		/// control to check if key generation has finished.
		/// </remarks>
		/// <param name="Bits">Key length.</param>
		public void BeginGenerate(int Bits)
		{
			// Flags are reset before the thread is resumed, so an earlier finished result cannot
			// be mistaken for this run. The thread frees itself on termination.
			if (FBusy)
				throw new EElPublicKeyCryptoError("Async operation pending");
			FAsyncOperationFinished = false;
			FAsyncOperationSucceeded = false;
			FBusy = true;
			FWorkingThread = new TElPublicKeyMaterialWorkingThread(this);
			(FWorkingThread as TElPublicKeyMaterialWorkingThread).Bits = Bits;
			FWorkingThread.FreeOnTerminate = true;
			FWorkingThread.Resume();
		}
		/// <summary>Finalizes key generation.</summary>
		/// <remarks>Call this method after <see cref="BeginGenerate">BeginGenerate()</see>
		/// to check for completion and finalize the generation.</remarks>
		public void EndGenerate()
		{
			// Blocks the caller, polling every 50 ms. FBusy is cleared before a failure is
			// reported, so a failed run can be followed by a new BeginGenerate.
			if (!FBusy)
				throw new EElPublicKeyCryptoError("No async operation pending");
			while( !FAsyncOperationFinished ) 
			{
				System.Threading.Thread.Sleep(50);
			}
			FBusy = false;
			if (!FAsyncOperationSucceeded)
				throw new EElPublicKeyCryptoError("Async operation failed");
		}
		/// <summary>
		/// Cancels an asynchronous key generation or encryption/signing context preparation.
		/// </summary>
		public void CancelAsyncOperation()
		{
			// With a worker thread, it requests termination and waits for the finish flag;
			// otherwise it asks the key to cancel a pending preparation. FBusy is cleared in both
			// cases.
			if (FBusy && (FWorkingThread != null))
			{
				FWorkingThread.Terminate();
				while( !FAsyncOperationFinished )
					System.Threading.Thread.Sleep(50);
			}
			else
				FKey.CancelPreparation();
			FBusy = false;
		}

		public virtual void PrepareForEncryption([DefaultParameterValue(false)] bool MultiUse)
		{
			// Refused while generation runs, because FKey is being produced by the worker.
			if (FBusy)
				throw new EElPublicKeyCryptoError("Async operation pending");
			FKey.PrepareForEncryption(MultiUse);
		}

		public virtual void PrepareForSigning([DefaultParameterValue(false)] bool MultiUse)
		{
			if (FBusy)
				throw new EElPublicKeyCryptoError("Async operation pending");
			FKey.PrepareForSigning(MultiUse);
		}

		public virtual TElPublicKeyMaterial.MetaClass GetMetaClass()
		{
			return MetaClass.instance;
		}

		public bool PublicKey
		{
			get
			{
				return GetIsPublicKey();
			}
		}

		public bool SecretKey
		{
			get
			{
				return GetIsSecretKey();
			}
		}

		public IntPtr CertHandle
		{
			get
			{
				return GetCertHandle();
			}

			set
			{
				SetCertHandle(value);
			}
		}

		public uint KeyHandle
		{
			get
			{
				return GetKeyHandle();
			}

			set
			{
				SetKeyHandle(value);
			}
		}

		public uint SessionHandle
		{
			get
			{
				return GetSessionHandle();
			}

			set
			{
				SetSessionHandle(value);
			}
		}

		public bool Busy
		{
			get
			{
				return FBusy;
			}
		}

		public TSBKeyStoreFormat StoreFormat
		{
			get
			{
				return FStoreFormat;
			}
			
			set
			{
				FStoreFormat = value;
			}
		}

		public bool AsyncOperationFinished
		{
			get
			{
				return GetAsyncOperationFinished();
			}
		}

		/// <summary>
		/// Add and remove act on the same field as SetOnAsyncOperationFinished, but they are not
		/// gated by FBusy.
		/// </summary>
		public event TSBAsyncOperationFinishedEvent OnAsyncOperationFinished
		{
			add
			{
				FOnAsyncOperationFinished = (TSBAsyncOperationFinishedEvent)Delegate.Combine(FOnAsyncOperationFinished, value);
			}
			
			remove
			{
				FOnAsyncOperationFinished = (TSBAsyncOperationFinishedEvent)Delegate.Remove(FOnAsyncOperationFinished, value);
			}
		}

		/// <summary>
		/// Metaclass
		/// </summary>
		public class MetaClass
        {
			/// <summary>
			/// Single shared instance returned by Instance and GetMetaClass.
			/// </summary>
			internal static readonly MetaClass instance = new MetaClass();
			protected internal MetaClass()
			{
			}
			public static MetaClass Instance
			{
				get { return instance; }
			}

			public virtual System.Type ActualType 
			{
				get { return typeof (TElPublicKeyMaterial); }
			}

			/// <summary>
			/// Factory used through the metaclass; the parameterless form passes a null provider,
			/// so the default provider is chosen.
			/// </summary>
			public virtual object @new()
            {
                return new TElPublicKeyMaterial();
            }

            public virtual object @new(TElCustomCryptoProvider Prov)
            {
                return new TElPublicKeyMaterial(Prov);
            }
        }		
	}


}
namespace SBSymmetricCrypto
{
	/// <summary>
	/// RC2 crypto
	/// </summary>
	public class TElRC2SymmetricCrypto : TElSymmetricCrypto
	{
		/// <summary>
		/// Uses algorithm ID 28676 with the default mode and a null provider, and passes them on to
		/// the base class.
		/// </summary>
		public TElRC2SymmetricCrypto()
			: base(28676, TSBSymmetricCryptoMode.cmDefault, (TElCustomCryptoProvider)null)
		{
		}

		public TElRC2SymmetricCrypto(int AlgID, [DefaultParameterValue(TSBSymmetricCryptoMode.cmDefault)] TSBSymmetricCryptoMode Mode, [DefaultParameterValue(null)] TElCustomCryptoProvider CryptoProvider)
			: base(AlgID, Mode, CryptoProvider)
		{
		}

		public TElRC2SymmetricCrypto(byte[] AlgOID, [DefaultParameterValue(TSBSymmetricCryptoMode.cmDefault)] TSBSymmetricCryptoMode Mode, [DefaultParameterValue(null)] TElCustomCryptoProvider CryptoProvider)
			: base(AlgOID, Mode, CryptoProvider)
		{
		}

		/// <summary>
		/// FAlgID is set after the base constructor has run, so the base sees only the mode and
		/// provider.
		/// </summary>
		public TElRC2SymmetricCrypto([DefaultParameterValue(TSBSymmetricCryptoMode.cmDefault)] TSBSymmetricCryptoMode Mode, [DefaultParameterValue(null)] TElCustomCryptoProvider CryptoProvider)
			: base(Mode, CryptoProvider)
		{
			FAlgID = 28676;
		}

		public override TElSymmetricCrypto.MetaClass GetMetaClass()
		{
			return MetaClass.instance;
		}

		public new class MetaClass : TElSymmetricCrypto.MetaClass
		{
			internal static readonly MetaClass instance;

			static MetaClass()
			{
				instance = new MetaClass();
			}

			protected internal MetaClass()
			{
			}

			public new static MetaClass Instance
			{
				get { return instance; }
			}

			public override System.Type ActualType
			{
				get { return typeof (TElRC2SymmetricCrypto); }
			}

			public override object @new([DefaultParameterValue(TSBSymmetricCryptoMode.cmDefault)] TSBSymmetricCryptoMode Mode, [DefaultParameterValue(null)] TElCustomCryptoProvider CryptoProvider)
			{
				return new TElRC2SymmetricCrypto(Mode, CryptoProvider);
			}

			public override object @new(byte[] AlgOID, [DefaultParameterValue(TSBSymmetricCryptoMode.cmDefault)] TSBSymmetricCryptoMode Mode, [DefaultParameterValue(null)] TElCustomCryptoProvider CryptoProvider)
			{
				return new TElRC2SymmetricCrypto(AlgOID, Mode, CryptoProvider);
			}

			public override object @new(int AlgID, [DefaultParameterValue(TSBSymmetricCryptoMode.cmDefault)] TSBSymmetricCryptoMode Mode, [DefaultParameterValue(null)] TElCustomCryptoProvider CryptoProvider)
			{
				return new TElRC2SymmetricCrypto(AlgID, Mode, CryptoProvider);
			}

			public override object @new()
			{
				return new TElRC2SymmetricCrypto();
			}
		}
	}
}
