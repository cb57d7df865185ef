using System;
using System.IO;
using System.Runtime.InteropServices;
using SBUtils;
using SBStringList;

namespace SBCryptoProv
{
	/// <summary>
	/// A named store of keys and objects inside a crypto provider (a token, a card, a key set).
	/// Keys and objects are addressed by string handles.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public abstract class TElCustomCryptoKeyContainer : TSBDisposableBase
	{
		protected TElCustomCryptoProvider FCryptoProvider;

		protected internal abstract bool GetIsPersistent();
		protected internal abstract bool GetIsReadOnly();
		protected internal abstract TSBKeyContainerAccessMode GetAccessMode();
		protected internal abstract string GetID();
		protected internal abstract void CreateNew(bool Persistent, string ID, TSBKeyContainerAccessMode AccessMode, TElCPParameters Params = null);
		protected internal abstract void Open(string ID, TSBKeyContainerAccessMode AccessMode, bool ReadOnly, TElCPParameters Params = null);
		protected internal abstract void Close(TElCPParameters Params = null);
		protected internal abstract void Delete(TElCPParameters Params = null);

		public TElCustomCryptoKeyContainer(TElCustomCryptoProvider CryptoProvider) : base()
		{
			FCryptoProvider = CryptoProvider;
		}

		public abstract bool SupportsAccessMode(TSBKeyContainerAccessMode Mode);

		// Keys
		public abstract TElCustomCryptoKey AcquireKey(string Handle, TElCPParameters Params = null);
		public abstract void ReleaseKey(ref TElCustomCryptoKey Key);
		public abstract string AddKey(TElCustomCryptoKey Key, TElCPParameters Params = null);
		public abstract void AddKeyPair(TElCustomCryptoKey PubKey, TElCustomCryptoKey PrivKey, ref string PubKeyHandle, ref string PrivKeyHandle, TElCPParameters Params = null);
		public abstract string GenerateKey(int Algorithm, int Bits, TElCPParameters Params = null);
		public abstract void GenerateKeyPair(int Algorithm, int Bits, ref string PubKeyHandle, ref string PrivKeyHandle, TElCPParameters Params = null);
		public abstract void RemoveKey(TElCustomCryptoKey Key, TElCPParameters Params = null);
		public abstract void RemoveKey(string Handle, TElCPParameters Params = null);
		public abstract int ListKeys(TElStringList HandleList, string AssociatedWithHandle, TElCPParameters Params = null);
		public abstract int ListKeys(TElStringList HandleList, string AssociatedWithHandle, int StartIndex, int MaxCount, TElCPParameters Params = null);
		public abstract void ClearKeys();

		// Objects
		public abstract TElCustomCryptoObject AcquireObject(string Handle, TElCPParameters Params = null);
		public abstract void ReleaseObject(ref TElCustomCryptoObject Obj);
		public abstract string AddObject(TElCustomCryptoObject Obj, TElCPParameters Params = null);
		public abstract string AddObject(byte[] ObjectType, TElCPParameters Params = null);
		public abstract string AddObject(byte[] ObjectType, byte[] Data, int StartIndex, int Size, TElCPParameters Params = null);
		public abstract string AddObject(byte[] ObjectType, Stream Stream, long Count, TElCPParameters Params = null);
		public abstract void RemoveObject(string Handle, TElCPParameters Params = null);
		public abstract void RemoveObject(TElCustomCryptoObject Obj, TElCPParameters Params = null);
		public abstract int ListObjects(TElStringList HandleList, byte[] ObjectType, string AssociatedWithHandle, TElCPParameters Params = null);
		public abstract int ListObjects(TElStringList HandleList, byte[] ObjectType, string AssociatedWithHandle, int StartIndex, int MaxCount, TElCPParameters Params = null);
		public abstract void ClearObjects();

		// The container itself
		public abstract TElCustomCryptoKeyContainer Clone(TElCPParameters Params = null);
		public abstract void Lock();
		public abstract void Unlock();
		public abstract void Update(TElCPParameters Params = null);
		public abstract void Commit(TElCPParameters Params = null);
		public abstract void Persistentiate(TElCPParameters Params = null);
		public abstract byte[] GetContainerProp(byte[] PropID, byte[] Default = null);
		public abstract void SetContainerProp(byte[] PropID, byte[] Value);
		public abstract byte[] GetContainerAttribute(byte[] AttrID, ref bool Protected, byte[] Default = null);
		public abstract void SetContainerAttribute(byte[] AttrID, byte[] AttrValue, bool Protected);

		public virtual TElCustomCryptoKeyContainer.MetaClass GetMetaClass()
		{
			return TElCustomCryptoKeyContainer.MetaClass.instance;
		}

		public bool IsPersistent { get { return GetIsPersistent(); } }
		public bool IsReadOnly { get { return GetIsReadOnly(); } }
		public TSBKeyContainerAccessMode AccessMode { get { return GetAccessMode(); } }
		public string ID { get { return GetID(); } }
		public TElCustomCryptoProvider CryptoProvider { get { return FCryptoProvider; } }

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

			public virtual Type ActualType { get { return typeof(TElCustomCryptoKeyContainer); } }

			public virtual object @new(TElCustomCryptoProvider CryptoProvider)
			{
				throw new Exception("Abstract Class");
			}
		}
	}
}
