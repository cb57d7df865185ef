using System;
using System.Runtime.InteropServices;
namespace SBCryptoProv
{
	/// <summary>
	/// Represents a cryptographic key in some storage.
	/// </summary>
	[StructLayoutAttribute(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public abstract partial class TElCustomCryptoKey : SBUtils.TSBDisposableBase
	{
		/// <summary>
		/// Set once in the constructor; the key has no way to change its provider afterwards.
		/// </summary>
		protected TElCustomCryptoProvider FCryptoProvider;
		/// <summary>
		/// The abstract getters and setters back the public properties below, so each storage
		/// defines what they mean.
		/// </summary>
		protected abstract bool GetIsPublic();
		protected abstract bool GetIsSecret();
		protected abstract bool GetIsExportable();
		protected abstract bool GetIsPersistent();
		protected abstract bool GetIsValid();
		protected abstract int GetBits();
		protected abstract int GetAlgorithm();
		protected virtual TElCustomCryptoKeyStorage GetKeyStorage() { return null; }
		protected abstract int GetMode();
		protected abstract void SetMode(int Value);
		protected abstract byte[] GetIV();
		protected abstract void SetIV(byte[] Value);
		protected abstract byte[] GetValue();
		protected abstract void SetValue(byte[] Value);
		/// <summary>
		/// Resets the key.
		/// </summary>
		public abstract void Reset();
		/// <summary>
		/// Generates a new key.
		/// </summary>
		public abstract void Generate(int Bits, 
			SBRDN.TElRelativeDistinguishedName Params = null, 
			SBUtils.TSBProgressFunc ProgressFunc = null, object ProgressData = null);
		/// <summary>
		/// Imports a public key.
		/// </summary>
		public abstract void ImportPublic(byte[] Buffer, int StartIndex, int Size, 
			SBRDN.TElRelativeDistinguishedName Params = null);
		/// <summary>
		/// Imports a secret (and, possibly, public) key.
		/// </summary>
		public abstract void ImportSecret(byte[] Buffer, int StartIndex, int Size, 
			SBRDN.TElRelativeDistinguishedName Params = null);
		/// <summary>
		/// Exports a public key.
		/// </summary>
		public abstract void ExportPublic(ref byte[] Buffer, int StartIndex, ref int Size, 
			SBRDN.TElRelativeDistinguishedName Params = null);
		/// <summary>
		/// Exports a secret (and, possibly, public) key.
		/// </summary>
		public abstract void ExportSecret(ref byte[] Buffer, int StartIndex, ref int Size, 
			SBRDN.TElRelativeDistinguishedName Params = null);
		/// <summary>
		/// Creates a clone of the key.
		/// </summary>
		public abstract TElCustomCryptoKey Clone(SBRDN.TElRelativeDistinguishedName Params = null);
		/// <summary>
		/// Creates a clone of the public portion of the key.
		/// </summary>
		public abstract TElCustomCryptoKey ClonePublic(SBRDN.TElRelativeDistinguishedName Params = null);
		/// <summary>
		/// Clears the public key data.
		/// </summary>
		public abstract void ClearPublic();
		/// <summary>
		/// Clears the secret key data.
		/// </summary>
		public abstract void ClearSecret();
		/// <summary>
		/// Gets a key property.
		/// </summary>
		public abstract byte[] GetKeyProp(byte[] PropID, byte[] Default = null);
		/// <summary>
		/// Sets a key property.
		/// </summary>
		public abstract void SetKeyProp(byte[] PropID, byte[] Value);
		/// <summary>
		/// Changes the key's algorithm.
		/// </summary>
		public abstract void ChangeAlgorithm(int Algorithm);
		/// <summary>
		/// Prepares the key for encryption or decryption.
		/// </summary>
		public abstract void PrepareForEncryption(bool MultiUse = false);
		/// <summary>
		/// Prepares the key for signing or verification.
		/// </summary>
		public abstract void PrepareForSigning(bool MultiUse = false);
		/// <summary>
		/// Cancels the key preparation.
		/// </summary>
		public abstract void CancelPreparation();
		/// <summary>
		/// Derived keys report whether a pending asynchronous operation is done; the built-in keys
		/// always answer false.
		/// </summary>
		public abstract bool AsyncOperationFinished();
		/// <summary>
		/// Basic constructor for the class
		/// </summary>
		public TElCustomCryptoKey(TElCustomCryptoProvider CryptoProvider) 
		{ FCryptoProvider = CryptoProvider; }
		/// <summary>
		/// Returns a metaclass.
		/// </summary>
		public virtual MetaClass GetMetaClass() { return MetaClass.instance; }
		/// <summary>
		/// Indicates whether the key is public.
		/// </summary>
		public bool IsPublic { get { return GetIsPublic(); } }
		/// <summary>
		/// Indicates whether the key is secret.
		/// </summary>
		public bool IsSecret { get { return GetIsSecret(); } }
		/// <summary>
		/// Indicates whether the key is exportable (may be exported by its value, as an array of bytes).
		/// </summary>
		public bool IsExportable { get { return GetIsExportable(); } }
		/// <summary>
		/// Indicates whether the key is persistent (kept in the storage across multiple logon/logoff events).
		/// </summary>
		public bool IsPersistent { get { return GetIsPersistent(); } }
		/// <summary>
		/// Indicates whether the key is valid.
		/// </summary>
		public bool IsValid { get { return GetIsValid(); } }
		/// <summary>
		/// Represents the key size, in bits.
		/// </summary>
		public int Bits { get { return GetBits(); } }
		/// <summary>
		/// Represents the key algorithm.
		/// </summary>
		public int Algorithm { get { return GetAlgorithm(); } }
		/// <summary>
		/// Provides access to the key value, as an array of bytes.
		/// </summary>
		public byte[] Value { get { return GetValue(); } set { SetValue(value); } }
		/// <summary>
		/// Provides access to the key's initialization vector.
		/// </summary>
		public byte[] IV { get { return GetIV(); } set { SetIV(value); } }
		/// <summary>
		/// Provides access to the cipher mode.
		/// </summary>
		public int Mode { get { return GetMode(); } set { SetMode(value); } }
		/// <summary>
		/// Provides access to the crypto provider.
		/// </summary>
		public TElCustomCryptoProvider CryptoProvider { get { return FCryptoProvider; } }
		/// <summary>
		/// Provides access to the key's storage.
		/// </summary>
		public TElCustomCryptoKeyStorage KeyStorage { get { return GetKeyStorage(); } }
		[StructLayoutAttribute(LayoutKind.Auto, CharSet = CharSet.Auto)]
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
			public virtual Type ActualType { get { return typeof(TElCustomCryptoKey); } }
			public virtual object 
				@new(TElCustomCryptoProvider CryptoProvider) 
			{ 
				// This base class is abstract, so creation through its metaclass always throws.
				throw new Exception("Abstract Class"); 
			}
		}
	}
}
