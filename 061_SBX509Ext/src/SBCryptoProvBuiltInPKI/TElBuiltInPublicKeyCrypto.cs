/*
 * Implements the shared driver for public key encrypt, decrypt, sign and verify operations, both
 * on byte arrays and on streams. Each public wrapper checks capability and key kind, clears output
 * state, asks EstimateOutputSize for a size, then runs an Init, Update, Final sequence of virtual
 * hooks. Every hook, capability getter and EstimateOutputSize in this class throws "Unsupported
 * operation", so the operations only work in a type that overrides them. Hooks emit bytes through
 * WriteToOutput, which appends to the FOutput array or writes straight to FOutputStream when a
 * stream overload has set it. A nested MetaClass singleton supplies factory methods and fixed
 * descriptive answers.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using SBCryptoProv;
using SBCryptoProvBuiltIn;
using SBUtils;

namespace SBCryptoProvBuiltInPKI
{
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElBuiltInPublicKeyCrypto
	{
		[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
		public class MetaClass
		{
			/// <summary>
			/// Assigned once by the static constructor and returned by Instance and GetMetaClass.
			/// </summary>
			internal static readonly MetaClass instance;

			public static MetaClass Instance
			{ get
				{
					return instance;
				}
			}

			static MetaClass()
			{
				instance = new MetaClass();
			}

			protected internal MetaClass()
			{
			}

			public virtual Type ActualType
			{
				get { return typeof(TElBuiltInPublicKeyCrypto); }
			}

			public virtual object @new()
			{
				return new TElBuiltInPublicKeyCrypto();
			}

			/// <summary>
			/// The Alg and OID constructors ignore their argument, so all three factory overloads
			/// produce equivalent objects here.
			/// </summary>
			public virtual object @new(int Alg)
			{
				return new TElBuiltInPublicKeyCrypto(Alg);
			}

			public virtual object @new(byte[] OID)
			{
				return new TElBuiltInPublicKeyCrypto(OID);
			}

			protected internal virtual string GetDescription()
			{
				return "Base class for public key encryption. Do not instantiate.";
			}

			protected internal virtual string GetName()
			{
				return "Empty";
			}

			/// <summary>
			/// Returns false for any OID, and the int overload below returns false for any Alg.
			/// </summary>
			protected internal virtual bool IsAlgorithmSupported(byte[] OID)
			{
				return false;
			}

			protected internal virtual bool IsAlgorithmSupported(int Alg)
			{
				return false;
			}
		}

		/// <summary>
		/// Checked with IsPublic for Encrypt and Verify and with IsSecret for Decrypt and Sign
		/// before any work starts.
		/// </summary>
		protected internal TElCustomCryptoKey FKeyMaterial;
		/// <summary>
		/// Accumulates hook output for the byte-array wrappers, which copy it to the caller after
		/// the Final hook.
		/// </summary>
		protected internal byte[] FOutput;
		protected internal Stream FOutputStream;
		/// <summary>
		/// Selects the destination used by WriteToOutput; only the stream overloads set it to true.
		/// </summary>
		protected internal bool FOutputIsStream;
		/// <summary>
		/// Only cleared in this class, by Reset and PrepareForOperation.
		/// </summary>
		protected internal bool FFinished;
		protected internal bool FInputIsHash;
		protected internal TElCustomCryptoProvider FCryptoProvider;
		/// <summary>
		/// Throws rather than returning false, so reading SupportsEncryption in this class raises
		/// an error instead of reporting no support.
		/// </summary>
		protected virtual bool GetSupportsEncryption()
		{
			throw new EElBuiltInCryptoProviderError("Unsupported operation");
		}

		protected virtual bool GetSupportsSigning()
		{
			throw new EElBuiltInCryptoProviderError("Unsupported operation");
		}

		protected virtual void SetKeyMaterial(TElCustomCryptoKey Material)
		{
			FKeyMaterial = Material;
		}

		/// <summary>
		/// Appends rather than overwrites: with FOutput at 10 bytes and Size 5, FOutput grows to 15
		/// and bytes Index..Index+4 land at positions 10..14; in stream mode FOutput is untouched.
		/// </summary>
		protected virtual void WriteToOutput(byte[] Buffer, int Index, int Size)
		{
			int B;
			if (FOutputIsStream)
			{
				FOutputStream.Write(Buffer, Index, Size);
			}
			else
			{
				// A null FOutput counts as length zero, so the first write allocates the array.
				B = FOutput != null ? FOutput.Length : 0;
				SBUtils.__Global.SetLength(ref FOutput, B + Size);
				SBUtils.__Global.Move(Buffer, Index, FOutput, B, Size);
			}
		}

		protected virtual void Reset()
		{
			SBUtils.__Global.SetLength(ref FOutput, 0);
			FOutputStream = null;
			FOutputIsStream = false;
			FFinished = false;
		}

		/// <summary>
		/// Same body as Reset here; every wrapper except the byte-array VerifyDetached calls it
		/// before its hooks so output from a previous run is discarded and stream mode is switched
		/// off.
		/// </summary>
		protected virtual void PrepareForOperation()
		{
			SBUtils.__Global.SetLength(ref FOutput, 0);
			FOutputStream = null;
			FOutputIsStream = false;
			FFinished = false;
		}

		/// <summary>
		/// The OID and Alg arguments are not stored.
		/// </summary>
		public TElBuiltInPublicKeyCrypto(byte[] OID) : this()
		{
		}

		public TElBuiltInPublicKeyCrypto(int Alg) : this()
		{
		}

		public TElBuiltInPublicKeyCrypto()
		{
		}

		public virtual void SignInit(bool Detached)
		{
			throw new EElBuiltInCryptoProviderError("Unsupported operation");
		}

		public virtual void SignUpdate(byte[] Buffer, int Index, int Size)
		{
			throw new EElBuiltInCryptoProviderError("Unsupported operation");
		}

		/// <summary>
		/// Unlike EncryptFinal, this hook receives the caller's buffer, start index and size
		/// directly, so the signature can be written there instead of into FOutput.
		/// </summary>
		public virtual void SignFinal(ref byte[] Buffer, int StartIndex, ref int Size)
		{
			throw new EElBuiltInCryptoProviderError("Unsupported operation");
		}

		public virtual void EncryptInit()
		{
			throw new EElBuiltInCryptoProviderError("Unsupported operation");
		}

		public virtual void EncryptUpdate(byte[] Buffer, int Index, int Size)
		{
			throw new EElBuiltInCryptoProviderError("Unsupported operation");
		}

		public virtual void EncryptFinal()
		{
			throw new EElBuiltInCryptoProviderError("Unsupported operation");
		}

		public virtual void DecryptInit()
		{
			throw new EElBuiltInCryptoProviderError("Unsupported operation");
		}

		public virtual void DecryptUpdate(byte[] Buffer, int Index, int Size)
		{
			throw new EElBuiltInCryptoProviderError("Unsupported operation");
		}

		public virtual void DecryptFinal()
		{
			throw new EElBuiltInCryptoProviderError("Unsupported operation");
		}

		public virtual void VerifyInit(bool Detached, byte[] Signature, int Index, int SigSize)
		{
			throw new EElBuiltInCryptoProviderError("Unsupported operation");
		}

		public virtual void VerifyUpdate(byte[] Buffer, int Index, int Size)
		{
			throw new EElBuiltInCryptoProviderError("Unsupported operation");
		}

		public virtual int VerifyFinal()
		{
			throw new EElBuiltInCryptoProviderError("Unsupported operation");
		}

		/// <summary>
		/// Size protocol: with an estimate of 256, OutSize 0 sets OutSize to 256 and returns
		/// without encrypting, OutSize 100 throws "Buffer too small", and OutSize 300 runs the
		/// operation and then sets OutSize to the real output length.
		/// </summary>
		public void Encrypt(byte[] InBuffer, int InIndex, int InSize, ref byte[] OutBuffer, int OutIndex, ref int OutSize)
		{
			int B;
			if (!SupportsEncryption)
				throw new EElBuiltInCryptoProviderError("Unsupported operation");
			if (FKeyMaterial == null || !FKeyMaterial.IsPublic)
				throw new EElBuiltInCryptoProviderError("Public key not found");
			PrepareForOperation();
			B = (int)EstimateOutputSize(InBuffer, InIndex, InSize, TSBBuiltInPublicKeyOperation.pkoEncrypt);
			if (B > OutSize)
				if (OutSize == 0)
				{
					OutSize = B;
					return;
				}
				else
					throw new EElBuiltInCryptoProviderError("Buffer too small");
			EncryptInit();
			// EncryptFinal sits in finally so it runs even when EncryptUpdate throws; an exception
			// from EncryptFinal then replaces the one from EncryptUpdate.
			try
			{
				EncryptUpdate(InBuffer, InIndex, InSize);
			}
			finally
			{
				EncryptFinal();
			}

			// The real output may differ from the estimate; if it exceeds the caller's capacity
			// this throws before copying, leaving OutBuffer unchanged.
			B = FOutput != null ? FOutput.Length : 0;
			if (B > OutSize)
				throw new EElBuiltInCryptoProviderError("Internal error");
			OutSize = FOutput != null ? FOutput.Length : 0;
			// OutBuffer must have room for OutIndex + OutSize bytes.
			SBUtils.__Global.Move(FOutput, 0, OutBuffer, OutIndex, OutSize);
		}

		/// <summary>
		/// Mirrors the buffer Encrypt, but requires a secret key and uses the decrypt hooks and
		/// estimate.
		/// </summary>
		public void Decrypt(byte[] InBuffer, int InIndex, int InSize, ref byte[] OutBuffer, int OutIndex, ref int OutSize)
		{
			int B;
			if (!SupportsEncryption)
				throw new EElBuiltInCryptoProviderError("Unsupported operation");
			if (FKeyMaterial == null || !FKeyMaterial.IsSecret)
				throw new EElBuiltInCryptoProviderError("Secret key not found");
			PrepareForOperation();
			B = (int)EstimateOutputSize(InBuffer, InIndex, InSize, TSBBuiltInPublicKeyOperation.pkoDecrypt);
			if (B > OutSize)
				if (OutSize == 0)
				{
					OutSize = B;
					return;
				}
				else
					throw new EElBuiltInCryptoProviderError("Buffer too small");
			DecryptInit();
			try
			{
				DecryptUpdate(InBuffer, InIndex, InSize);
			}
			finally
			{
				DecryptFinal();
			}

			B = FOutput != null ? FOutput.Length : 0;
			if (B > OutSize)
				throw new EElBuiltInCryptoProviderError("Internal error");
			OutSize = FOutput != null ? FOutput.Length : 0;
			SBUtils.__Global.Move(FOutput, 0, OutBuffer, OutIndex, OutSize);
		}

		/// <summary>
		/// Unlike Encrypt, the result is not copied from FOutput; SignFinal fills OutBuffer and
		/// updates OutSize itself, and the closing check compares FOutput's length with that
		/// updated OutSize.
		/// </summary>
		public void Sign(byte[] InBuffer, int InIndex, int InSize, ref byte[] OutBuffer, int OutIndex, ref int OutSize)
		{
			int B;
			if (!SupportsSigning)
				throw new EElBuiltInCryptoProviderError("Unsupported operation");
			if (FKeyMaterial == null || !FKeyMaterial.IsSecret)
				throw new EElBuiltInCryptoProviderError("Secret key not found");
			PrepareForOperation();
			B = (int)EstimateOutputSize(InBuffer, InIndex, InSize, TSBBuiltInPublicKeyOperation.pkoSign);
			if (B > OutSize)
				if (OutSize == 0)
				{
					OutSize = B;
					return;
				}
				else
					throw new EElBuiltInCryptoProviderError("Buffer too small");
			// false requests a signature that is not detached; SignDetached passes true.
			SignInit(false);
			try
			{
				SignUpdate(InBuffer, InIndex, InSize);
			}
			finally
			{
				SignFinal(ref OutBuffer, OutIndex, ref OutSize);
			}

			B = FOutput != null ? FOutput.Length : 0;
			if (B > OutSize)
				throw new EElBuiltInCryptoProviderError("Internal error");
		}

		/// <summary>
		/// Same flow as Sign, but with the detached estimate and SignInit(true).
		/// </summary>
		public void SignDetached(byte[] InBuffer, int InIndex, int InSize, ref byte[] OutBuffer, int OutIndex, ref int OutSize)
		{
			int B;
			if (!SupportsSigning)
				throw new EElBuiltInCryptoProviderError("Unsupported operation");
			if (FKeyMaterial == null || !FKeyMaterial.IsSecret)
				throw new EElBuiltInCryptoProviderError("Secret key not found");
			PrepareForOperation();
			B = (int)EstimateOutputSize(InBuffer, InIndex, InSize, TSBBuiltInPublicKeyOperation.pkoSignDetached);
			if (B > OutSize)
				if (OutSize == 0)
				{
					OutSize = B;
					return;
				}
				else
					throw new EElBuiltInCryptoProviderError("Buffer too small");
			SignInit(true);
			try
			{
				SignUpdate(InBuffer, InIndex, InSize);
			}
			finally
			{
				SignFinal(ref OutBuffer, OutIndex, ref OutSize);
			}

			B = FOutput != null ? FOutput.Length : 0;
			if (B > OutSize)
				throw new EElBuiltInCryptoProviderError("Internal error");
		}

		/// <summary>
		/// Returns 3 when OutSize 0 was only a size query; otherwise it returns whatever
		/// VerifyFinal reports and copies FOutput to OutBuffer as Encrypt does.
		/// </summary>
		public int Verify(byte[] InBuffer, int InIndex, int InSize, ref byte[] OutBuffer, int OutIndex, ref int OutSize)
		{
			int B, Result;
			if (!SupportsSigning)
				throw new EElBuiltInCryptoProviderError("Unsupported operation");
			if (FKeyMaterial == null || !FKeyMaterial.IsPublic)
				throw new EElBuiltInCryptoProviderError("Public key not found");
			PrepareForOperation();
			B = (int)EstimateOutputSize(InBuffer, InIndex, InSize, TSBBuiltInPublicKeyOperation.pkoVerify);
			if (B > OutSize)
				if (OutSize == 0)
				{
					OutSize = B;
					return 3;
				}
				else
					throw new EElBuiltInCryptoProviderError("Buffer too small");
			// No separate signature is given here, so the signature is taken to be part of the
			// input.
			VerifyInit(false, null, 0, 0);
			try
			{
				VerifyUpdate(InBuffer, InIndex, InSize);
			}
			finally
			{
				Result = VerifyFinal();
			}

			B = FOutput != null ? FOutput.Length : 0;
			if (B > OutSize)
				throw new EElBuiltInCryptoProviderError("Internal error");
			OutSize = FOutput != null ? FOutput.Length : 0;
			SBUtils.__Global.Move(FOutput, 0, OutBuffer, OutIndex, OutSize);
			return Result;
		}

		/// <summary>
		/// Skips PrepareForOperation and EstimateOutputSize, so FOutput and stream state from an
		/// earlier call stay in place and no size check occurs.
		/// </summary>
		public int VerifyDetached(byte[] InBuffer, int InIndex, int InSize, byte[] SigBuffer, int SigIndex, int SigSize)
		{
			int Result;
			if (!SupportsSigning)
				throw new EElBuiltInCryptoProviderError("Unsupported operation");
			if (FKeyMaterial == null || !FKeyMaterial.IsPublic)
				throw new EElBuiltInCryptoProviderError("Public key not found");
			VerifyInit(true, SigBuffer, SigIndex, SigSize);
			try
			{
				VerifyUpdate(InBuffer, InIndex, InSize);
			}
			finally
			{
				Result = VerifyFinal();
			}

			return Result;
		}

		/// <summary>
		/// Count 0 means everything from the current position to the end, which needs a stream that
		/// supports Length and Position; the cast to int truncates remaining lengths above
		/// int.MaxValue.
		/// </summary>
		public void Encrypt(Stream InStream, Stream OutStream, int Count = 0)
		{
			int B;
			byte[] Buf = new byte[4096];
			if (!SupportsEncryption)
				throw new EElBuiltInCryptoProviderError("Unsupported operation");
			if (FKeyMaterial == null || !FKeyMaterial.IsPublic)
				throw new EElBuiltInCryptoProviderError("Public key not found");
			PrepareForOperation();
			if (Count == 0)
				Count = (int)(InStream.Length - InStream.Position);
			// The returned size is discarded; only the call itself is made.
			EstimateOutputSize(null, 0, Count, TSBBuiltInPublicKeyOperation.pkoEncrypt);
			// Set after PrepareForOperation because that call clears FOutputStream and stream
			// mode.
			FOutputStream = OutStream;
			FOutputIsStream = true;
			EncryptInit();
			try
			{
				// Reads in chunks of at most 4096 bytes: for Count 10000 the reads are 4096, 4096
				// and 1808; a read returning 0 ends the loop early without error.
				while (true)
				{
					if (Count <= 0)
						break;
					B = InStream.Read(Buf, 0, (int)Math.Min((Buf != null ? Buf.Length : 0), Count));
					if (B <= 0)
						break;
					EncryptUpdate(Buf, 0, B);
					Count -= B;
				}
			}
			finally
			{
				// Runs even when reading or EncryptUpdate throws, so the hook can finish with the
				// data already passed to it.
				EncryptFinal();
			}
		}

		/// <summary>
		/// Mirrors the stream Encrypt with a secret-key check and the decrypt hooks.
		/// </summary>
		public void Decrypt(Stream InStream, Stream OutStream, int Count = 0)
		{
			int B;
			byte[] Buf = new byte[4096];
			if (!SupportsEncryption)
				throw new EElBuiltInCryptoProviderError("Unsupported operation");
			if (FKeyMaterial == null || !FKeyMaterial.IsSecret)
				throw new EElBuiltInCryptoProviderError("Secret key not found");
			PrepareForOperation();
			if (Count == 0)
				Count = (int)(InStream.Length - InStream.Position);
			EstimateOutputSize(null, 0, Count, TSBBuiltInPublicKeyOperation.pkoDecrypt);
			FOutputStream = OutStream;
			FOutputIsStream = true;
			DecryptInit();
			try
			{
				while (true)
				{
					if (Count <= 0)
						break;
					B = InStream.Read(Buf, 0, (int)Math.Min((Buf != null ? Buf.Length : 0), Count));
					if (B <= 0)
						break;
					DecryptUpdate(Buf, 0, B);
					Count -= B;
				}
			}
			finally
			{
				DecryptFinal();
			}
		}

		/// <summary>
		/// Same chunked loop as the stream Encrypt; FOutputStream is the only destination given to
		/// the hooks.
		/// </summary>
		public void Sign(Stream InStream, Stream OutStream, int Count = 0)
		{
			int B;
			byte[] Buf = new byte[4096];
			if (!SupportsSigning)
				throw new EElBuiltInCryptoProviderError("Unsupported operation");
			if (FKeyMaterial == null || !FKeyMaterial.IsSecret)
				throw new EElBuiltInCryptoProviderError("Secret key not found");
			PrepareForOperation();
			if (Count == 0)
				Count = (int)(InStream.Length - InStream.Position);
			EstimateOutputSize(null, 0, Count, TSBBuiltInPublicKeyOperation.pkoSign);
			FOutputStream = OutStream;
			FOutputIsStream = true;
			SignInit(false);
			try
			{
				while (true)
				{
					if (Count <= 0)
						break;
					B = InStream.Read(Buf, 0, (int)Math.Min((Buf != null ? Buf.Length : 0), Count));
					if (B <= 0)
						break;
					SignUpdate(Buf, 0, B);
					Count -= B;
				}
			}
			finally
			{
				// SignFinal gets an empty buffer and size 0, so no signature bytes are returned
				// through the buffer arguments.
				B = 0;
				byte[] _ref = SBUtils.__Global.EmptyBuffer;
				SignFinal(ref _ref, 0, ref B);
			}
		}

		public void SignDetached(Stream InStream, Stream OutStream, int Count = 0)
		{
			int B;
			byte[] Buf = new byte[4096];
			if (!SupportsSigning)
				throw new EElBuiltInCryptoProviderError("Unsupported operation");
			if (FKeyMaterial == null || !FKeyMaterial.IsSecret)
				throw new EElBuiltInCryptoProviderError("Secret key not found");
			PrepareForOperation();
			if (Count == 0)
				Count = (int)(InStream.Length - InStream.Position);
			EstimateOutputSize(null, 0, Count, TSBBuiltInPublicKeyOperation.pkoSignDetached);
			FOutputStream = OutStream;
			FOutputIsStream = true;
			SignInit(true);
			try
			{
				while (true)
				{
					if (Count <= 0)
						break;
					B = InStream.Read(Buf, 0, (int)Math.Min((Buf != null ? Buf.Length : 0), Count));
					if (B <= 0)
						break;
					SignUpdate(Buf, 0, B);
					Count -= B;
				}
			}
			finally
			{
				B = 0;
				byte[] _ref = SBUtils.__Global.EmptyBuffer;
				SignFinal(ref _ref, 0, ref B);
			}
		}

		/// <summary>
		/// Output produced by the hooks during verification goes to OutStream, and the result code
		/// comes from VerifyFinal.
		/// </summary>
		public int Verify(Stream InStream, Stream OutStream, int Count = 0)
		{
			int B;
			byte[] Buf = new byte[4096];
			int Result;
			if (!SupportsSigning)
				throw new EElBuiltInCryptoProviderError("Unsupported operation");
			if (FKeyMaterial == null || !FKeyMaterial.IsPublic)
				throw new EElBuiltInCryptoProviderError("Public key not found");
			PrepareForOperation();
			if (Count == 0)
				Count = (int)(InStream.Length - InStream.Position);
			EstimateOutputSize(null, 0, Count, TSBBuiltInPublicKeyOperation.pkoVerify);
			FOutputStream = OutStream;
			FOutputIsStream = true;
			VerifyInit(false, null, 0, 0);
			try
			{
				while (true)
				{
					if (Count <= 0)
						break;
					B = InStream.Read(Buf, 0, (int)Math.Min((Buf != null ? Buf.Length : 0), Count));
					if (B <= 0)
						break;
					VerifyUpdate(Buf, 0, B);
					Count -= B;
				}
			}
			finally
			{
				Result = VerifyFinal();
			}

			return Result;
		}

		/// <summary>
		/// InCount and SigCount follow the same rule as Count: 0 means the rest of that stream.
		/// </summary>
		public int VerifyDetached(Stream InStream, Stream SigStream, int InCount = 0, int SigCount = 0)
		{
			int B;
			byte[] Buf = new byte[4096];
			int Result;
			if (!SupportsSigning)
				throw new EElBuiltInCryptoProviderError("Unsupported operation");
			if (FKeyMaterial == null || !FKeyMaterial.IsPublic)
				throw new EElBuiltInCryptoProviderError("Public key not found");
			PrepareForOperation();
			if (InCount == 0)
				InCount = (int)(InStream.Length - InStream.Position);
			if (SigCount == 0)
				SigCount = (int)(SigStream.Length - SigStream.Position);
			byte[] Sig = default(byte[]);
			// The whole signature is read into memory with a single Read call before VerifyInit,
			// because VerifyInit takes the signature as an array.
			SBUtils.__Global.SetLength(ref Sig, SigCount);
			SigStream.Read(Sig, 0, SigCount);
			VerifyInit(true, Sig, 0, SigCount);
			try
			{
				while (true)
				{
					if (InCount <= 0)
						break;
					B = InStream.Read(Buf, 0, (int)Math.Min((Buf != null ? Buf.Length : 0), InCount));
					if (B <= 0)
						break;
					VerifyUpdate(Buf, 0, B);
					InCount -= B;
				}
			}
			finally
			{
				// The value from VerifyFinal is returned unchanged to the caller.
				Result = VerifyFinal();
			}

			return Result;
		}

		/// <summary>
		/// Every wrapper except the byte-array VerifyDetached calls this before the Init hook; here
		/// it throws.
		/// </summary>
		public virtual long EstimateOutputSize(byte[] InBuffer, long InIndex, long InSize, TSBBuiltInPublicKeyOperation Operation)
		{
			throw new EElBuiltInCryptoProviderError("Unsupported operation");
		}

		/// <summary>
		/// Convenience overload that passes an empty array, so an override must not rely on input
		/// bytes when using this path.
		/// </summary>
		public virtual long EstimateOutputSize(long InSize, TSBBuiltInPublicKeyOperation Operation)
		{
			byte[] B = default(byte[]);
			SBUtils.__Global.SetLength(ref B, 0);
			return EstimateOutputSize(B, 0, InSize, Operation);
		}

		/// <summary>
		/// Returns the shared singleton, not a per-instance object.
		/// </summary>
		public virtual MetaClass GetMetaClass()
		{
			return TElBuiltInPublicKeyCrypto.MetaClass.instance;
		}

		/// <summary>
		/// These static helpers delegate to the singleton, so they report the values of this
		/// class's MetaClass.
		/// </summary>
		protected static string GetDescription()
		{
			return TElBuiltInPublicKeyCrypto.MetaClass.instance.GetDescription();
		}

		protected static string GetName()
		{
			return TElBuiltInPublicKeyCrypto.MetaClass.instance.GetName();
		}

		protected static bool IsAlgorithmSupported(byte[] OID)
		{
			return TElBuiltInPublicKeyCrypto.MetaClass.instance.IsAlgorithmSupported(OID);
		}

		protected static bool IsAlgorithmSupported(int Alg)
		{
			return TElBuiltInPublicKeyCrypto.MetaClass.instance.IsAlgorithmSupported(Alg);
		}

		//-------------------------------------------------------------------------------------------
		//                   TElBuiltInPublicKeyCrypto  INTERFACE
		//-------------------------------------------------------------------------------------------
		public TElCustomCryptoKey KeyMaterial
		{ 
			get
			{
				return FKeyMaterial;
			}
			
			// Routed through SetKeyMaterial so an override can act when the key changes.
			set
			{
				SetKeyMaterial(value);
			}
		}

		public bool SupportsEncryption
		{ 
			// Throws in this class because GetSupportsEncryption throws; SupportsSigning behaves
			// the same way.
			get
			{
				return GetSupportsEncryption();
			}
			
			
		}

		public bool SupportsSigning
		{ 
			get
			{
				return GetSupportsSigning();
			}
			
			
		}

		/// <summary>
		/// Only stored here; no wrapper in this class reads it, so its effect depends on the hooks
		/// that consult FInputIsHash.
		/// </summary>
		public bool InputIsHash
		{ 
			get
			{
				return FInputIsHash;
			}
			
			set
			{
				FInputIsHash = value;
			}
		}
	}
}
