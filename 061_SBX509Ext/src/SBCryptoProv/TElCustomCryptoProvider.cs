using System;
using System.Runtime.InteropServices;
using SBUtils;
using SBRDN;
using SBStringList;

namespace SBCryptoProv
{
	/// <summary>
	/// The base class of cryptographic providers: keys, contexts, hashing, signing, key storages,
	/// key containers and randomness. Descendants override the operations they implement.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public abstract partial class TElCustomCryptoProvider : TSBDisposableBase
	{
		protected internal TElCustomCryptoProviderOptions FOptions;
		protected internal bool FEnabled;

		/// <summary>
		/// Creates the options object of the provider; descendants return their own options class.
		/// </summary>
		protected virtual TElCustomCryptoProviderOptions CreateOptions()
		{
			return new TElCustomCryptoProviderOptions();
		}

		/// <summary>
		/// Hooks called when the provider creates or destroys a key, context or object; the base
		/// provider keeps no record of them.
		/// </summary>
		protected internal virtual void DoCreateObject(object Obj)
		{
		}

		protected internal virtual void DoDestroyObject(object Obj)
		{
		}

		/// <summary>
		/// Makes the provider class described by Value the default one.
		/// </summary>
		protected static void DoSetAsDefault(TElCustomCryptoProvider.MetaClass Value)
		{
			SBCryptoProvDefault.__Global.SetDefaultCryptoProviderType(Value);
		}

		public TElCustomCryptoProvider() : base()
		{
			FEnabled = true;
			FOptions = CreateOptions();
			Init();
		}

		public TElCustomCryptoProvider(TElCustomCryptoProviderOptions Options) : base()
		{
			FEnabled = true;
			FOptions = CreateOptions();
			if (Options != null)
				FOptions.Assign(Options);
			Init();
		}

		public override void Destroy()
		{
			Deinit();
			base.Destroy();
		}

		public abstract void Init();
		public abstract void Deinit();

		public virtual TElCustomCryptoProvider.MetaClass GetMetaClass()
		{
			return TElCustomCryptoProvider.MetaClass.instance;
		}

		/// <summary>
		/// Returns the provider instance shared by the library; by default, the provider itself.
		/// </summary>
		public virtual TElCustomCryptoProvider GetDefaultInstance()
		{
			return this;
		}

		// Capabilities

		public abstract bool IsAlgorithmSupported(int Algorithm, int Mode);
		public abstract bool IsAlgorithmSupported(byte[] AlgOID, byte[] AlgParams, int Mode);

		/// <summary>
		/// By default every operation is supported for the algorithms the provider supports.
		/// </summary>
		public virtual bool IsOperationSupported(int Operation, int Algorithm, int Mode, TElCustomCryptoKey Key, TElRelativeDistinguishedName Params)
		{
			return IsAlgorithmSupported(Algorithm, Mode);
		}

		public virtual bool IsOperationSupported(int Operation, byte[] AlgOID, byte[] AlgParams, int Mode, TElCustomCryptoKey Key, TElRelativeDistinguishedName Params)
		{
			return IsAlgorithmSupported(AlgOID, AlgParams, Mode);
		}

		public abstract byte[] GetAlgorithmProperty(int Algorithm, int Mode, byte[] PropID);
		public abstract byte[] GetAlgorithmProperty(byte[] AlgOID, byte[] AlgParams, int Mode, byte[] PropID);
		public abstract int GetAlgorithmClass(int Algorithm);
		public abstract int GetAlgorithmClass(byte[] AlgOID, byte[] AlgParams);

		/// <summary>
		/// Provider properties; the base provider knows none, so the default is returned.
		/// </summary>
		public virtual byte[] GetProviderProp(byte[] PropID, byte[] Default = null)
		{
			return Default;
		}

		public virtual void SetProviderProp(byte[] PropID, byte[] Value)
		{
			throw new EElCryptoProviderError("Unsupported property", __Global.ERROR_CP_FEATURE_NOT_SUPPORTED, 0);
		}

		// Keys

		public abstract TElCustomCryptoKey CreateKey(int Algorithm, int Mode, TElRelativeDistinguishedName Params = null);
		public abstract TElCustomCryptoKey CreateKey(byte[] AlgOID, byte[] AlgParams, TElRelativeDistinguishedName Params = null);
		public abstract TElCustomCryptoKey CloneKey(TElCustomCryptoKey Key);
		public abstract void ReleaseKey(ref TElCustomCryptoKey Key);
		public abstract void DeleteKey(ref TElCustomCryptoKey Key);
		public abstract TElCustomCryptoKey DecryptKey(byte[] EncKey, int EncKeyStartIndex, int EncKeySize, byte[] EncKeyAlgOID, byte[] EncKeyAlgParams, TElCustomCryptoKey Key, byte[] KeyAlgOID, byte[] KeyAlgParams, TElRelativeDistinguishedName Params = null, TSBProgressFunc ProgressFunc = null, object ProgressData = null);

		// Objects: providers without object support refuse them

		public virtual TElCustomCryptoObject CreateObject(TElRelativeDistinguishedName Params = null)
		{
			throw new EElCryptoProviderError("Unsupported operation", __Global.ERROR_CP_FEATURE_NOT_SUPPORTED, 0);
		}

		public virtual TElCustomCryptoObject CloneObject(TElCustomCryptoObject Obj)
		{
			throw new EElCryptoProviderError("Unsupported operation", __Global.ERROR_CP_FEATURE_NOT_SUPPORTED, 0);
		}

		public virtual void ReleaseObject(ref TElCustomCryptoObject Obj)
		{
			object Tmp = Obj;
			SBUtils.__Global.FreeAndNil(ref Tmp);
			Obj = (TElCustomCryptoObject)Tmp;
		}

		public virtual void DeleteObject(ref TElCustomCryptoObject Obj)
		{
			ReleaseObject(ref Obj);
		}

		// Encryption, signing and hashing

		public abstract TElCustomCryptoContext EncryptInit(int Algorithm, int Mode, TElCustomCryptoKey Key, TElRelativeDistinguishedName Params = null, TSBProgressFunc ProgressFunc = null, object ProgressData = null);
		public abstract TElCustomCryptoContext EncryptInit(byte[] AlgOID, byte[] AlgParams, int Mode, TElCustomCryptoKey Key, TElRelativeDistinguishedName Params = null, TSBProgressFunc ProgressFunc = null, object ProgressData = null);
		public abstract TElCustomCryptoContext DecryptInit(int Algorithm, int Mode, TElCustomCryptoKey Key, TElRelativeDistinguishedName Params = null, TSBProgressFunc ProgressFunc = null, object ProgressData = null);
		public abstract TElCustomCryptoContext DecryptInit(byte[] AlgOID, byte[] AlgParams, int Mode, TElCustomCryptoKey Key, TElRelativeDistinguishedName Params = null, TSBProgressFunc ProgressFunc = null, object ProgressData = null);
		public abstract TElCustomCryptoContext SignInit(int Algorithm, TElCustomCryptoKey Key, bool Detached, TElRelativeDistinguishedName Params = null, TSBProgressFunc ProgressFunc = null, object ProgressData = null);
		public abstract TElCustomCryptoContext SignInit(byte[] AlgOID, byte[] AlgParams, TElCustomCryptoKey Key, bool Detached, TElRelativeDistinguishedName Params = null, TSBProgressFunc ProgressFunc = null, object ProgressData = null);
		public abstract TElCustomCryptoContext VerifyInit(int Algorithm, TElCustomCryptoKey Key, byte[] SigBuffer, int SigStartIndex, int SigSize, TElRelativeDistinguishedName Params = null, TSBProgressFunc ProgressFunc = null, object ProgressData = null);
		public abstract TElCustomCryptoContext VerifyInit(byte[] AlgOID, byte[] AlgParams, TElCustomCryptoKey Key, byte[] SigBuffer, int SigStartIndex, int SigSize, TElRelativeDistinguishedName Params = null, TSBProgressFunc ProgressFunc = null, object ProgressData = null);
		public abstract void EncryptUpdate(TElCustomCryptoContext Context, byte[] InBuffer, int InStartIndex, int InSize, ref byte[] OutBuffer, int OutStartIndex, ref int OutSize, TElRelativeDistinguishedName Params = null, TSBProgressFunc ProgressFunc = null, object ProgressData = null);
		public abstract void DecryptUpdate(TElCustomCryptoContext Context, byte[] InBuffer, int InStartIndex, int InSize, ref byte[] OutBuffer, int OutStartIndex, ref int OutSize, TElRelativeDistinguishedName Params = null, TSBProgressFunc ProgressFunc = null, object ProgressData = null);
		public abstract void SignUpdate(TElCustomCryptoContext Context, byte[] InBuffer, int InStartIndex, int InSize, ref byte[] OutBuffer, int OutStartIndex, ref int OutSize, TElRelativeDistinguishedName Params = null, TSBProgressFunc ProgressFunc = null, object ProgressData = null);
		public abstract void VerifyUpdate(TElCustomCryptoContext Context, byte[] InBuffer, int InStartIndex, int InSize, ref byte[] OutBuffer, int OutStartIndex, ref int OutSize, TElRelativeDistinguishedName Params = null, TSBProgressFunc ProgressFunc = null, object ProgressData = null);
		public abstract void EncryptFinal(TElCustomCryptoContext Context, ref byte[] Buffer, int StartIndex, ref int Size, TElRelativeDistinguishedName Params = null, TSBProgressFunc ProgressFunc = null, object ProgressData = null);
		public abstract void DecryptFinal(TElCustomCryptoContext Context, ref byte[] Buffer, int StartIndex, ref int Size, TElRelativeDistinguishedName Params = null, TSBProgressFunc ProgressFunc = null, object ProgressData = null);
		public abstract void SignFinal(TElCustomCryptoContext Context, ref byte[] Buffer, int StartIndex, ref int Size, TElRelativeDistinguishedName Params = null, TSBProgressFunc ProgressFunc = null, object ProgressData = null);
		public abstract int VerifyFinal(TElCustomCryptoContext Context, ref byte[] Buffer, int StartIndex, ref int Size, TElRelativeDistinguishedName Params = null, TSBProgressFunc ProgressFunc = null, object ProgressData = null);
		public abstract TElCustomCryptoContext HashInit(int Algorithm, TElCustomCryptoKey Key, TElRelativeDistinguishedName Params = null, TSBProgressFunc ProgressFunc = null, object ProgressData = null);
		public abstract TElCustomCryptoContext HashInit(byte[] AlgOID, byte[] AlgParams, TElCustomCryptoKey Key, TElRelativeDistinguishedName Params = null, TSBProgressFunc ProgressFunc = null, object ProgressData = null);
		public abstract void HashUpdate(TElCustomCryptoContext Context, byte[] Buffer, int StartIndex, int Size, TElRelativeDistinguishedName Params = null, TSBProgressFunc ProgressFunc = null, object ProgressData = null);
		public abstract byte[] HashFinal(TElCustomCryptoContext Context, TElRelativeDistinguishedName Params = null, TSBProgressFunc ProgressFunc = null, object ProgressData = null);
		public abstract void ReleaseCryptoContext(ref TElCustomCryptoContext Context);

		/// <summary>
		/// One-shot decryption through DecryptInit, Update and Final. When OutBuffer is null or
		/// OutSize too small, OutSize receives the length needed and nothing is written.
		/// </summary>
		public virtual void Decrypt(byte[] AlgOID, byte[] AlgParams, int Mode, TElCustomCryptoKey Key, byte[] InBuffer, int InStartIndex, int InSize, ref byte[] OutBuffer, int OutStartIndex, ref int OutSize, TElRelativeDistinguishedName Params = null, TSBProgressFunc ProgressFunc = null, object ProgressData = null)
		{
			TElCustomCryptoContext Ctx = DecryptInit(AlgOID, AlgParams, Mode, Key, Params, ProgressFunc, ProgressData);
			try
			{
				byte[] Upd = null, Fin = null;
				int UpdSize = 0, FinSize = 0;
				DecryptUpdate(Ctx, InBuffer, InStartIndex, InSize, ref Upd, 0, ref UpdSize, Params, ProgressFunc, ProgressData);
				Upd = new byte[UpdSize];
				DecryptUpdate(Ctx, InBuffer, InStartIndex, InSize, ref Upd, 0, ref UpdSize, Params, ProgressFunc, ProgressData);
				DecryptFinal(Ctx, ref Fin, 0, ref FinSize, Params, ProgressFunc, ProgressData);
				Fin = new byte[FinSize];
				DecryptFinal(Ctx, ref Fin, 0, ref FinSize, Params, ProgressFunc, ProgressData);
				if ((OutBuffer == null) || (OutSize < UpdSize + FinSize))
				{
					OutSize = UpdSize + FinSize;
					return;
				}
				SBUtils.__Global.Move(Upd, 0, OutBuffer, OutStartIndex, UpdSize);
				SBUtils.__Global.Move(Fin, 0, OutBuffer, OutStartIndex + UpdSize, FinSize);
				OutSize = UpdSize + FinSize;
			}
			finally
			{
				ReleaseCryptoContext(ref Ctx);
			}
		}

		// Key storages and key containers

		public virtual TElCustomCryptoKeyStorage CreateKeyStorage(bool Persistent, TElRelativeDistinguishedName Params = null)
		{
			return null;
		}

		public virtual void ReleaseKeyStorage(ref TElCustomCryptoKeyStorage KeyStorage)
		{
		}

		public virtual void DeleteKeyStorage(ref TElCustomCryptoKeyStorage KeyStorage)
		{
		}

		public virtual TElCustomCryptoKeyContainer CreateKeyContainer(bool Persistent, string ID, TSBKeyContainerAccessMode AccessMode, TElRelativeDistinguishedName Params = null)
		{
			throw new EElCryptoProviderError("Key containers are not supported", __Global.ERROR_CP_FEATURE_NOT_SUPPORTED, 0);
		}

		public virtual TElCustomCryptoKeyContainer OpenKeyContainer(string ID, TSBKeyContainerAccessMode AccessMode, bool ReadOnly, TElRelativeDistinguishedName Params = null)
		{
			throw new EElCryptoProviderError("Key containers are not supported", __Global.ERROR_CP_FEATURE_NOT_SUPPORTED, 0);
		}

		public virtual void ReleaseKeyContainer(ref TElCustomCryptoKeyContainer KeyContainer)
		{
			object Tmp = KeyContainer;
			SBUtils.__Global.FreeAndNil(ref Tmp);
			KeyContainer = (TElCustomCryptoKeyContainer)Tmp;
		}

		public virtual void DeleteKeyContainer(ref TElCustomCryptoKeyContainer KeyContainer)
		{
			throw new EElCryptoProviderError("Key containers are not supported", __Global.ERROR_CP_FEATURE_NOT_SUPPORTED, 0);
		}

		public virtual int ListKeyContainers(TElStringList IDList, TElRelativeDistinguishedName Params = null)
		{
			return ListKeyContainers(IDList, 0, 0, Params);
		}

		/// <summary>
		/// Lists the IDs of the provider's key containers; the base provider has none.
		/// </summary>
		public virtual int ListKeyContainers(TElStringList IDList, int StartIndex, int MaxCount, TElRelativeDistinguishedName Params = null)
		{
			return 0;
		}

		// Random numbers

		public abstract void RandomInit(byte[] BaseData, int BaseStartIndex, int BaseDataSize, TElRelativeDistinguishedName Params = null);
		public abstract void RandomSeed(byte[] Data, int DataStartIndex, int DataSize);
		public abstract void RandomGenerate(ref byte[] Buffer, int StartIndex, int Size);
		public abstract int RandomGenerate(int MaxValue);

		public TElCustomCryptoProviderOptions Options
		{
			get { return FOptions; }
		}

		public bool Enabled
		{
			get { return FEnabled; }
			set { FEnabled = value; }
		}

		[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
		public class MetaClass
		{
			internal static readonly MetaClass instance;

			protected internal MetaClass()
			{
			}

			public static MetaClass Instance { get { return instance; } }

			static MetaClass()
			{
				instance = new MetaClass();
			}

			public virtual Type ActualType { get { return typeof(TElCustomCryptoProvider); } }

			public virtual void SetAsDefault()
			{
				DoSetAsDefault(this);
			}

			public virtual object @new()
			{
				throw new Exception("Abstract Class");
			}

			/// <summary>
			/// Creates a provider and copies the given options into it.
			/// </summary>
			public virtual object @new(TElCustomCryptoProviderOptions Options)
			{
				TElCustomCryptoProvider Result = (TElCustomCryptoProvider)@new();
				if (Options != null)
					Result.FOptions.Assign(Options);
				return Result;
			}
		}
	}
}
