/*
 * Supplies parts of a crypto provider layer: a shared built-in provider with integer conversions
 * for cipher modes and padding, an OCSP client that passes its request to an event handler, a
 * factory that picks public-key classes and parses key buffers, an abstract key storage base, and
 * getters that pick a provider from a manager. In the OCSP client, data moves from CreateRequest
 * into an input stream, through the handler into an output stream, and then into ProcessReply. In
 * the factory, registration order decides which class wins when more than one supports an
 * algorithm. Each manager getter falls back to the default provider.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace SBCryptoProvBuiltIn
{
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public sealed class __Global
	{
		/// <summary>
		/// Cached provider, filled on the first call to BuiltInCryptoProvider and reused
		/// afterwards; it is null until then.
		/// </summary>
		static SBCryptoProv.TElCustomCryptoProvider G_BuiltInCryptoProvider;

		/// <summary>
		/// The shared built-in provider: the default provider when that is the built-in one, so
		/// keys made through either work with both.
		/// </summary>
		public static SBCryptoProv.TElCustomCryptoProvider BuiltInCryptoProvider()
		{
			// Only the first call consults the default provider, so a later change to the default
			// does not change the value returned here.
			if (G_BuiltInCryptoProvider == null)
			{
				SBCryptoProv.TElCustomCryptoProvider Def = SBCryptoProvDefault.__Global.DefaultCryptoProvider();
				G_BuiltInCryptoProvider = Def is TElBuiltInCryptoProvider ? Def : new TElBuiltInCryptoProvider();
			}
			return G_BuiltInCryptoProvider;
		}

		/// <summary>
		/// Maps a built-in mode to its integer code: ECB 1, CBC 2, CFB8 3, CTR 4. Any other mode,
		/// cmDefault included, gives 0.
		/// </summary>
		internal static int ConvertSymmetricCipherMode(SBCryptoProvBuiltInSym.TSBBuiltInSymmetricCryptoMode Mode)
		{
			switch ((int)(Mode))
			{
				case (int)(SBCryptoProvBuiltInSym.TSBBuiltInSymmetricCryptoMode.cmECB):
					return 1;
				case (int)(SBCryptoProvBuiltInSym.TSBBuiltInSymmetricCryptoMode.cmCBC):
					return 2;
				case (int)(SBCryptoProvBuiltInSym.TSBBuiltInSymmetricCryptoMode.cmCFB8):
					return 3;
				case (int)(SBCryptoProvBuiltInSym.TSBBuiltInSymmetricCryptoMode.cmCTR):
					return 4;
				default:
					return 0;
			}
		}

		/// <summary>
		/// Inverse of the mapping above. Codes outside 1 to 4, such as 0, give cmDefault, so any
		/// unmapped mode comes back from a round trip as cmDefault. The cases are listed in a
		/// different order, but the pairs match.
		/// </summary>
		internal static SBCryptoProvBuiltInSym.TSBBuiltInSymmetricCryptoMode ConvertSymmetricCipherMode(int Mode)
		{
			switch (Mode)
			{
				case 1:
					return SBCryptoProvBuiltInSym.TSBBuiltInSymmetricCryptoMode.cmECB;
				case 2:
					return SBCryptoProvBuiltInSym.TSBBuiltInSymmetricCryptoMode.cmCBC;
				case 4:
					return SBCryptoProvBuiltInSym.TSBBuiltInSymmetricCryptoMode.cmCTR;
				case 3:
					return SBCryptoProvBuiltInSym.TSBBuiltInSymmetricCryptoMode.cmCFB8;
				default:
					return SBCryptoProvBuiltInSym.TSBBuiltInSymmetricCryptoMode.cmDefault;
			}
		}

		/// <summary>
		/// Only PKCS5 padding has a code (1); every other padding value becomes 0.
		/// </summary>
		internal static int ConvertSymmetricCipherPadding(SBCryptoProvBuiltInSym.TSBBuiltInSymmetricCipherPadding Padding)
		{
			if (Padding == SBCryptoProvBuiltInSym.TSBBuiltInSymmetricCipherPadding.cpPKCS5)
				return 1;

			return 0;
		}

		/// <summary>
		/// 1 gives PKCS5 and any other integer gives cpNone, so a padding that is neither PKCS5 nor
		/// none does not survive a round trip.
		/// </summary>
		internal static SBCryptoProvBuiltInSym.TSBBuiltInSymmetricCipherPadding ConvertSymmetricCipherPadding(int Padding)
		{
			if (Padding == 1)
				return SBCryptoProvBuiltInSym.TSBBuiltInSymmetricCipherPadding.cpPKCS5;

			return SBCryptoProvBuiltInSym.TSBBuiltInSymmetricCipherPadding.cpNone;
		}

		/// <summary>
		/// Private constructor keeps this static holder from being instantiated.
		/// </summary>
		private __Global()
		{
		}

		internal static readonly SBUtils.TBufferTypeConst SB_ALGSCHEME_PKCS1 = (SBUtils.TBufferTypeConst)("pkcs#1");
		internal static readonly SBUtils.TBufferTypeConst SB_ALGSCHEME_OAEP = (SBUtils.TBufferTypeConst)("oaep");
		internal static readonly SBUtils.TBufferTypeConst SB_ALGSCHEME_PSS = (SBUtils.TBufferTypeConst)("pss");
	}
}

namespace SBX509
{
	/// <summary>
	/// Holds a private exponent, a public key value and a modulus together as large integers.
	/// </summary>
	public struct TLongRSAParams
	{
		public SBMath.TLInt PrivateExponent;
		public SBMath.TLInt PublicKey;
		public SBMath.TLInt Modulus;
	}
}

namespace SBOCSPClient
{
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	[ToolboxItem(true)]
	public partial class TElFileOCSPClient : TElOCSPClient
	{
		/// <summary>
		/// Backing delegate for OnOCSPValidationNeeded; PerformRequest cannot go on while it is
		/// null.
		/// </summary>
		private TSBOCSPValidationNeededEvent FOnOCSPValidationNeeded;

		/// <summary>
		/// Builds the OCSP request and hands it to the event handler as a stream. Whatever the
		/// handler writes back goes to ProcessReply, and its result becomes the return value.
		/// </summary>
		protected override int  PerformRequest(ref short ServerResult, ref byte[] Reply)
		{
			int Result = 0;
			
			byte[] FRequestBuf = null;
			System.IO.MemoryStream FInMem = null;
			System.IO.MemoryStream FOutMem = null;
			
			bool FContinue = false;
			
			// Checked before any stream is created, so this early return leaves nothing to
			// release.
			if (FOnOCSPValidationNeeded == null)
				return 79877;
			FInMem = new System.IO.MemoryStream();
			FOutMem = new System.IO.MemoryStream();
			try
			{
				CreateRequest(ref FRequestBuf);
				FInMem.Write(FRequestBuf, 0, (FRequestBuf != null) ? ((int)(FRequestBuf.Length)) : ((int)(0)));
				// Rewound after writing so the handler reads the request from its first byte.
				FInMem.Position = 0;

				// The handler receives true and may set it to false to stop. With several handlers
				// attached, each one sees the value the previous one left.
				FContinue = true;

				FOnOCSPValidationNeeded(this, FInMem, FOutMem, ref FContinue);

				if (!FContinue)
					return 79878;

				// Reply is sized to exactly what the handler wrote; for example, 512 bytes written
				// gives a 512-byte Reply.
				SBUtils.__Global.SetLength(ref Reply, (int)(FOutMem.Length));

				// A handler that wrote nothing leaves Reply empty, and the method returns 79875
				// without calling ProcessReply.
				if (((Reply != null) ? ((int)(Reply.Length)) : ((int)(0))) == 0)
					return 79875;

				// The output stream sits at its end after the handler writes, so without this
				// rewind Read would return no bytes.
				FOutMem.Position = 0;
				FOutMem.Read(Reply, 0, (Reply != null) ? ((int)(Reply.Length)) : ((int)(0)));

				Result = ProcessReply(Reply, ref ServerResult);
			}
			finally
			{
				// Runs on every exit from the try, including the early returns, so both streams
				// are released however the method leaves.
				object __TempObj0 = FInMem;
				SBUtils.__Global.FreeAndNil(ref __TempObj0);
				FInMem = __TempObj0 as System.IO.MemoryStream;
				__TempObj0 = FOutMem;
				SBUtils.__Global.FreeAndNil(ref __TempObj0);
				FOutMem = __TempObj0 as System.IO.MemoryStream;
			}
			
			return Result;
		}
		public event TSBOCSPValidationNeededEvent OnOCSPValidationNeeded
		{
			add
			{
				// Combine builds a multicast delegate, so adding the same handler twice makes it
				// run twice per request.
				FOnOCSPValidationNeeded = System.Delegate.Combine(FOnOCSPValidationNeeded, value) as TSBOCSPValidationNeededEvent;
			}
			remove
			{
				FOnOCSPValidationNeeded = System.Delegate.Remove(FOnOCSPValidationNeeded, value) as TSBOCSPValidationNeededEvent;
			}
		}	

		public TElFileOCSPClient(System.ComponentModel.Component Owner) : base(Owner)
		{
		}

		public TElFileOCSPClient() : base()
		{
		}
	}
}

namespace SBPublicKeyCrypto
{
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public partial class TElPublicKeyCryptoFactory
	{
		/// <summary>
		/// Meta-classes in registration order; every lookup scans from index 0 and stops at the
		/// first match.
		/// </summary>
		private System.Collections.ArrayList FRegisteredClasses = null;
		
		/// <summary>
		/// Provider passed to each instance and key material the factory creates; it may be null.
		/// </summary>
		private SBCryptoProv.TElCustomCryptoProvider FCryptoProvider = null; 
		
		/// <summary>
		/// Sets the default order RSA, DSA, DH, ElGamal; classes added later through RegisterClass
		/// go after these.
		/// </summary>
		private void RegisterDefaultClasses()
		{
			RegisterClass(TElRSAPublicKeyCrypto.MetaClass.Instance);
			RegisterClass(TElDSAPublicKeyCrypto.MetaClass.Instance);
			RegisterClass(TElDHPublicKeyCrypto.MetaClass.Instance);
			RegisterClass(TElElGamalPublicKeyCrypto.MetaClass.Instance);
		}
		
		// Properties
		private SBPublicKeyCrypto.TElPublicKeyCrypto.MetaClass GetRegisteredClass(int Index)
		{
			// An out-of-range index throws from ArrayList, and an entry that is not a meta-class
			// comes back as null.
			return FRegisteredClasses[Index] as SBPublicKeyCrypto.TElPublicKeyCrypto.MetaClass;
		}
		
		private int  GetRegisteredClassCount()
		{
			return FRegisteredClasses.Count;
		}
		
		// Constructors
		/// <summary>
		/// Forgets the registered classes.
		/// </summary>
		public void Dispose()
		{
			FRegisteredClasses.Clear();
		}

		/// <summary>
		/// Defaults are registered before the provider is stored; the provider argument is
		/// optional.
		/// </summary>
		public TElPublicKeyCryptoFactory([Optional, DefaultParameterValue(null)] SBCryptoProv.TElCustomCryptoProvider CryptoProvider)
		{
			FRegisteredClasses = new System.Collections.ArrayList();
			RegisterDefaultClasses();
			
			FCryptoProvider = CryptoProvider;
		}
		
		// Methods
		public TElPublicKeyMaterial CreateKeyInstance(byte[] Buffer, int Index, int Size, [DefaultParameterValue("")] string Password)
		{
			// Tries RSA first, then DSA. For each algorithm it attempts a secret load and falls
			// back to a public load. The passphrase is set before loading so that an encrypted
			// secret key can be read.
			TElPublicKeyMaterial Key = new TElRSAKeyMaterial();
			try
			{
				(Key as TElRSAKeyMaterial).Passphrase = Password;
				try
				{
					Key.LoadSecret(Buffer, Index, Size);
				}
				catch (Exception E0)
				{
					// Reached only when LoadSecret throws. If LoadPublic also throws, the
					// exception passes to the outer catch, which frees this object so the next
					// algorithm can be tried.
					Key.LoadPublic(Buffer, Index, Size);
				}
				return Key;
			}
			catch (Exception E1)
			{
				object __TempObj0 = Key;
				SBUtils.__Global.FreeAndNil(ref __TempObj0);
				Key = __TempObj0 as SBPublicKeyCrypto.TElPublicKeyMaterial;
			}
			// A buffer that both algorithms would accept is always returned as RSA, because RSA is
			// attempted first.
			Key = new TElDSAKeyMaterial();
			try
			{
				(Key as TElDSAKeyMaterial).Passphrase = Password;
				try
				{
					Key.LoadSecret(Buffer, Index, Size);
				}
				catch (Exception E1)
				{
					Key.LoadPublic(Buffer, Index, Size);
				}
				return Key;
			}
			catch (Exception E1)
			{
				object __TempObj1 = Key;
				SBUtils.__Global.FreeAndNil(ref __TempObj1);
				Key = __TempObj1 as SBPublicKeyCrypto.TElPublicKeyMaterial;
			}
			// Neither algorithm could load the buffer.
			return null;
		}
		
		public TElPublicKeyMaterial CreateKeyInstance(System.IO.Stream Stream, [DefaultParameterValue("")] string Password, [DefaultParameterValue(0)] int Count)
		{
			// A Count of 0 means read to the end: a stream of length 100 at position 40 gives 60.
			if (Count == 0)
				Count = (int)(Stream.Length - Stream.Position);
			byte[] BA = null;
			SBUtils.__Global.SetLength(ref BA, Count);
			// Read may return fewer bytes than requested. Count is replaced with the actual number
			// so that only the bytes read are parsed, though BA keeps its requested length.
			Count = Stream.Read(BA, 0, Count);
			return CreateKeyInstance(BA, 0, Count, Password);
		}
		
		/// <summary>
		/// An empty key material of the algorithm (SB_ALGORITHM_PK_RSA or _DSA) over the
		/// factory's crypto provider.
		/// </summary>
		public TElPublicKeyMaterial CreateKeyInstance(int Alg)
		{
			if (Alg == 29697)
				return new TElRSAKeyMaterial(FCryptoProvider);
			if (Alg == 29698)
				return new TElDSAKeyMaterial(FCryptoProvider);
			// Any other code throws rather than returning null, unlike CreateInstance.
			throw new EElPublicKeyCryptoError("Unsupported algorithm");
		}

		/// <summary>
		/// Appends with no duplicate check. An appended class never wins over an earlier one that
		/// supports the same algorithm.
		/// </summary>
		public void RegisterClass(TElPublicKeyCrypto.MetaClass Cls)
		{
			FRegisteredClasses.Add(Cls);
		}
		
		/// <summary>
		/// Returns a new instance from the first registered class that supports the OID, built with
		/// the factory's provider. Returns null when no class does, which includes any call after
		/// Dispose.
		/// </summary>
		public TElPublicKeyCrypto CreateInstance(byte[] OID)
		{
			TElPublicKeyCrypto Result = null;

			SBPublicKeyCrypto.TElPublicKeyCrypto.MetaClass Cls = null;
			int I = 0;

			for (I = 0; I <= FRegisteredClasses.Count - 1; I++)
			{
				Cls = FRegisteredClasses[I] as SBPublicKeyCrypto.TElPublicKeyCrypto.MetaClass;
				if (Cls.IsAlgorithmSupported(OID))
				{
					Result = (SBPublicKeyCrypto.TElPublicKeyCrypto)(Cls.@new(OID, FCryptoProvider));
					break;
				}
			}
			
			return Result;
		}
		
		/// <summary>
		/// The same first-match search, keyed by an integer algorithm code.
		/// </summary>
		public TElPublicKeyCrypto CreateInstance(int Alg)
		{
			TElPublicKeyCrypto Result = null;

			SBPublicKeyCrypto.TElPublicKeyCrypto.MetaClass Cls = null;
			int I = 0;
			for (I = 0; I <= FRegisteredClasses.Count - 1; I++)
			{
				Cls = FRegisteredClasses[I] as SBPublicKeyCrypto.TElPublicKeyCrypto.MetaClass;
				if (Cls.IsAlgorithmSupported(Alg))
				{
					Result = (SBPublicKeyCrypto.TElPublicKeyCrypto)(Cls.@new(Alg, FCryptoProvider));
					break;
				}
			}
			
			return Result;
		}
		
		/// <summary>
		/// True if any registered class supports the OID; false for an empty list.
		/// </summary>
		public bool  IsAlgorithmSupported(byte[] OID)
		{
			bool Result = false;

			int I = 0;
			for (I = 0; I <= FRegisteredClasses.Count - 1; I++)
			{
				if ((FRegisteredClasses[I] as SBPublicKeyCrypto.TElPublicKeyCrypto.MetaClass).IsAlgorithmSupported(OID))
				{
					Result = true;
					break;
				}
			}
			return Result;
		}
		
		public bool  IsAlgorithmSupported(int Alg)
		{
			bool Result = false;

			int I = 0;
			for (I = 0; I <= FRegisteredClasses.Count - 1; I++)
			{
				if ((FRegisteredClasses[I] as SBPublicKeyCrypto.TElPublicKeyCrypto.MetaClass).IsAlgorithmSupported(Alg))
				{
					Result = true;
					break;
				}
			}
			return Result;
		}
		
		// Indexed Properties
		[System.Runtime.CompilerServices.IndexerName("RegisteredClasses")]
		public SBPublicKeyCrypto.TElPublicKeyCrypto.MetaClass this[int Index]
		{
			get
			{
				return GetRegisteredClass(Index);
			}
		}
		
		// Properties
		public int RegisteredClassCount
		{
			get
			{
				return GetRegisteredClassCount();
			}
		}
	}
}

namespace SBCryptoProv
{
	/// <summary>
	/// Base for key storages. The indexer and the Count and IsPersistent properties forward to
	/// abstract getters that each subclass supplies.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public abstract class TElCustomCryptoKeyStorage : SBUtils.TSBDisposableBase
	{
		// Fields
		protected SBCryptoProv.TElCustomCryptoProvider FCryptoProvider = null;
		
		// Abstract protected property methods
		protected abstract bool  GetIsPersistent();
		
		// Abstract protected indexed property methods
		protected abstract SBCryptoProv.TElCustomCryptoKey GetKey(int Index);
		
		// Abstract protected property methods
		protected abstract int GetCount();
		
		// Abstract public methods
		public abstract int AddKey(SBCryptoProv.TElCustomCryptoKey Key, [DefaultParameterValue(null)] SBRDN.TElRelativeDistinguishedName Params);
		
		/// <summary>
		/// Two RemoveKey overloads: one removes by position, the other by key object.
		/// </summary>
		public abstract void RemoveKey(int Index, [DefaultParameterValue(null)] SBRDN.TElRelativeDistinguishedName Params);
		
		public abstract void RemoveKey(SBCryptoProv.TElCustomCryptoKey Key, [DefaultParameterValue(null)] SBRDN.TElRelativeDistinguishedName Params);
		
		public abstract void Clear();
		
		public abstract SBCryptoProv.TElCustomCryptoKeyStorage Clone([DefaultParameterValue(null)] SBRDN.TElRelativeDistinguishedName Params);
		
		public abstract void Lock();
		
		public abstract void Unlock();
		
		public abstract byte[] GetStorageProp(byte[] PropID, [DefaultParameterValue(null)] byte[] Default);
		
		public abstract void SetStorageProp(byte[] PropID, byte[] Value);
		
		// Constructors
		public TElCustomCryptoKeyStorage() : base()
		{
		}
		
		// Indexed Properties
		[System.Runtime.CompilerServices.IndexerName("Keys")]
		public SBCryptoProv.TElCustomCryptoKey this[int Index]
		{
			get
			{
				return GetKey(Index);
			}
		}
		
		// Properties
		public int Count
		{
			get
			{
				return GetCount();
			}
		}
		
		public bool IsPersistent
		{
			get
			{
				return GetIsPersistent();
			}
		}
		
		/// <summary>
		/// Returns the protected field, which stays null unless a subclass assigns it.
		/// </summary>
		public SBCryptoProv.TElCustomCryptoProvider CryptoProvider
		{
			get
			{
				return FCryptoProvider;
			}
		}
	}
}

namespace SBCryptoProvManager
{
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public sealed partial class __Global
	{
		private __Global()
		{
		}

		// Public methods
		public static SBCryptoProv.TElCustomCryptoProvider GetPublicKeyCryptoProvider(TElCryptoProviderManager Manager)
		{
			SBCryptoProv.TElCustomCryptoProvider Result = null;

			// A null Manager or an unset public key provider both fall back to the default
			// provider, as the other getters do.
			if (Manager != null)
				Result = Manager.PublicKeyCryptoProvider;

			if (Result == null)
				Result = SBCryptoProvDefault.__Global.DefaultCryptoProvider();

			return Result;
		}
		
		/// <summary>
		/// Same fallback as the public key getter, applied to the symmetric provider.
		/// </summary>
		public static SBCryptoProv.TElCustomCryptoProvider GetSymmetricKeyCryptoProvider(TElCryptoProviderManager Manager)
		{
			SBCryptoProv.TElCustomCryptoProvider Result = null;

			if (Manager != null)
				Result = Manager.SymmetricKeyCryptoProvider;

			if (Result == null)
				Result = SBCryptoProvDefault.__Global.DefaultCryptoProvider();

			return Result;
		}

		/// <summary>
		/// Same fallback, applied to the hash function provider.
		/// </summary>
		public static SBCryptoProv.TElCustomCryptoProvider GetHashFunctionCryptoProvider(TElCryptoProviderManager Manager)
		{
			SBCryptoProv.TElCustomCryptoProvider Result = null;

			if (Manager != null)
				Result = Manager.HashFunctionCryptoProvider;

			if (Result == null)
				Result = SBCryptoProvDefault.__Global.DefaultCryptoProvider();

			return Result;
		}

		/// <summary>
		/// Same fallback, applied to the randomizer provider.
		/// </summary>
		public static SBCryptoProv.TElCustomCryptoProvider GetRandomizerCryptoProvider(TElCryptoProviderManager Manager)
		{
			SBCryptoProv.TElCustomCryptoProvider Result = null;

			if (Manager != null)
				Result = Manager.RandomizerCryptoProvider;

			if (Result == null)
				Result = SBCryptoProvDefault.__Global.DefaultCryptoProvider();
			
			return Result;
		}
	}
}
