/*
 * Abstract base for a crypto provider's key store: subclasses supply key lookup, count,
 * persistence, adding, removing, cloning, locking and byte-array properties. The public Keys
 * indexer, Count and IsPersistent each call their protected abstract getter on every read, so they
 * reflect the subclass's current state without caching.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using SBUtils;

namespace SBCryptoProv
{
	/// <summary>
	/// TElCustomCryptoKeyStorage is a base class that represents a cryptographic keys storage used by crypto provider.
	/// </summary>

	[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
	public abstract class TElCustomCryptoKeyStorage : TSBDisposableBase
	{
		/// <summary>
		/// CryptoProvider returns this field unchanged; nothing in this class assigns it, so a
		/// subclass must set it or the property stays null.
		/// </summary>
		protected TElCustomCryptoProvider FCryptoProvider;

		protected abstract bool GetIsPersistent();

		protected abstract TElCustomCryptoKey GetKey(int Index);

		protected abstract int GetCount();

		public abstract int AddKey(TElCustomCryptoKey Key, TElCPParameters Params = null);

		public abstract void RemoveKey(int Index, TElCPParameters Params = null);

		public abstract void RemoveKey(TElCustomCryptoKey Key, TElCPParameters Params = null);

		public abstract void Clear();

		public abstract TElCustomCryptoKeyStorage Clone(TElCPParameters Params = null);

		public abstract void Lock();

		public abstract void Unlock();

		public abstract byte[] GetStorageProp(byte[] PropID, byte[] Default = null);

		public abstract void SetStorageProp(byte[] PropID, byte[] Value);

		/// <summary>
		/// Bounds checking is left to the subclass's GetKey; this indexer adds none.
		/// </summary>
		[IndexerName("Keys")]
		public TElCustomCryptoKey this[int Index] { get { TElCustomCryptoKey ret = GetKey(Index); return (ret); } }

		public int Count { get { int ret = GetCount(); return (ret); } }

		public bool IsPersistent { get { bool ret = GetIsPersistent(); return (ret); } }
		
		public TElCustomCryptoProvider CryptoProvider { get { return FCryptoProvider; } }
	}

}
