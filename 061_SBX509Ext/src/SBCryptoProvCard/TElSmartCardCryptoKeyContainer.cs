using System;
using System.IO;
using SBUtils;
using SBConstants;
using SBStringList;
using SBCryptoProv;
using SBSharedResource;

namespace SBCryptoProvCard
{
	/// <summary>
	/// The single unnamed key container of a smart card: keys and objects are listed through the
	/// card class's condition functions and added or generated through its Add/Generate/Create
	/// members.
	/// </summary>
	public abstract class TElSmartCardCryptoKeyContainer : TElCustomCryptoKeyContainer
	{
		protected internal bool FOpened;
		protected internal bool FReadOnly;
		protected internal TElSharedResource FLock;

		protected internal abstract int ConditionallyListObjects(TElStringList HandleList, byte[] ObjectType, string AssociatedWithHandle, int StartIndex, int MaxCount, TSBSmartCardConditionalListFunc ConditionFunc, TElCPParameters Params = null);
		protected internal abstract bool KeyObjectConditionFunc(object Sender, object Obj, byte[] ObjType, object AssociatedWithObj, object Data, TElCPParameters Pars);
		protected internal abstract bool NonKeyObjectConditionFunc(object Sender, object Obj, byte[] ObjType, object AssociatedWithObj, object Data, TElCPParameters Pars);
		protected internal abstract string AddSymmetricKey(TElCustomCryptoKey Key, TElCPParameters Params);
		protected internal abstract void AddPublicKeyPair(TElCustomCryptoKey PubKey, TElCustomCryptoKey PrivKey, ref string PubKeyHandle, ref string PrivKeyHandle, TElCPParameters Params);
		protected internal abstract string AddPublicKey(TElCustomCryptoKey Key, TElCPParameters Params);
		protected internal abstract string GenerateSymmetricKey(int Algorithm, int Bits, TElCPParameters Params);
		protected internal abstract void GeneratePublicKeyPair(int Algorithm, int Bits, ref string PubKeyHandle, ref string PrivKeyHandle, TElCPParameters Params);
		protected internal abstract string CreateCertificateObject(byte[] Data, int StartIndex, int Size, TElCPParameters Params);
		protected internal abstract string CreateDataObject(byte[] Data, int StartIndex, int Size, TElCPParameters Params);

		public TElSmartCardCryptoKeyContainer(TElCustomCryptoProvider CryptoProvider) : base(CryptoProvider)
		{
			FLock = new TElSharedResource();
		}

		public override void Destroy()
		{
			object Tmp = FLock;
			SBUtils.__Global.FreeAndNil(ref Tmp);
			FLock = null;
			base.Destroy();
		}

		protected internal void CheckOpened()
		{
			if (!FOpened)
				throw new EElSmartCardCryptoProviderError(88116, "Container not opened");
		}

		protected internal override bool GetIsPersistent() { return true; }
		protected internal override bool GetIsReadOnly() { return FReadOnly; }
		protected internal override TSBKeyContainerAccessMode GetAccessMode() { return TSBKeyContainerAccessMode.acOpenExisting; }

		protected internal override void CreateNew(bool Persistent, string ID, TSBKeyContainerAccessMode AccessMode, TElCPParameters Params = null)
		{
			throw new EElSmartCardCryptoProviderError(88066, "Feature not available");
		}

		/// <summary>
		/// The card holds one unnamed container: only an empty ID opens it.
		/// </summary>
		protected internal override void Open(string ID, TSBKeyContainerAccessMode AccessMode, bool ReadOnly, TElCPParameters Params = null)
		{
			if (!String.IsNullOrEmpty(ID))
				throw new EElSmartCardCryptoProviderError(88114, "Key container not found");
			if (!SupportsAccessMode(AccessMode))
				throw new EElSmartCardCryptoProviderError(88115, "Unsupported key container access mode");
			FOpened = true;
			FReadOnly = ReadOnly;
		}

		protected internal override void Close(TElCPParameters Params = null)
		{
			CheckOpened();
			FOpened = false;
		}

		protected internal override void Delete(TElCPParameters Params = null)
		{
			throw new EElSmartCardCryptoProviderError(88066, "Feature not available");
		}

		public override bool SupportsAccessMode(TSBKeyContainerAccessMode Mode)
		{
			return (Mode == TSBKeyContainerAccessMode.acCreateNew) || (Mode == TSBKeyContainerAccessMode.acOpenExisting);
		}

		public override void ReleaseKey(ref TElCustomCryptoKey Key)
		{
			CheckOpened();
			if (Key is TElSmartCardCryptoKey)
				(Key as TElSmartCardCryptoKey).FKeyContainer = null;
			FCryptoProvider.ReleaseKey(ref Key);
		}

		public override void ReleaseObject(ref TElCustomCryptoObject Obj)
		{
			CheckOpened();
			if (Obj is TElSmartCardCryptoObject)
				(Obj as TElSmartCardCryptoObject).SetKeyContainer(null);
			FCryptoProvider.ReleaseObject(ref Obj);
		}

		public override string AddKey(TElCustomCryptoKey Key, TElCPParameters Params = null)
		{
			CheckOpened();
			if (SBConstants.__Global.IsSymmetricKeyAlgorithm(Key.Algorithm))
				return AddSymmetricKey(Key, Params);
			if (SBConstants.__Global.IsPublicKeyAlgorithm(Key.Algorithm))
				return AddPublicKey(Key, Params);
			throw new EElSmartCardCryptoProviderError(88103, "Wrong key type");
		}

		public override void AddKeyPair(TElCustomCryptoKey PubKey, TElCustomCryptoKey PrivKey, ref string PubKeyHandle, ref string PrivKeyHandle, TElCPParameters Params = null)
		{
			CheckOpened();
			AddPublicKeyPair(PubKey, PrivKey, ref PubKeyHandle, ref PrivKeyHandle, Params);
		}

		public override string GenerateKey(int Algorithm, int Bits, TElCPParameters Params = null)
		{
			CheckOpened();
			if (!SBConstants.__Global.IsSymmetricKeyAlgorithm(Algorithm))
				throw new EElSmartCardCryptoProviderError(88103, "Wrong key type");
			return GenerateSymmetricKey(Algorithm, Bits, Params);
		}

		public override void GenerateKeyPair(int Algorithm, int Bits, ref string PubKeyHandle, ref string PrivKeyHandle, TElCPParameters Params = null)
		{
			CheckOpened();
			if (!SBConstants.__Global.IsPublicKeyAlgorithm(Algorithm))
				throw new EElSmartCardCryptoProviderError(88103, "Wrong key type");
			GeneratePublicKeyPair(Algorithm, Bits, ref PubKeyHandle, ref PrivKeyHandle, Params);
		}

		public override void RemoveKey(TElCustomCryptoKey Key, TElCPParameters Params = null)
		{
			CheckOpened();
			FCryptoProvider.DeleteKey(ref Key);
		}

		public override void RemoveKey(string Handle, TElCPParameters Params = null)
		{
			TElCustomCryptoKey Key = AcquireKey(Handle, Params);
			RemoveKey(Key, Params);
		}

		public override int ListKeys(TElStringList HandleList, string AssociatedWithHandle, TElCPParameters Params = null)
		{
			return ListKeys(HandleList, AssociatedWithHandle, 0, -1, Params);
		}

		public override int ListKeys(TElStringList HandleList, string AssociatedWithHandle, int StartIndex, int MaxCount, TElCPParameters Params = null)
		{
			return ConditionallyListObjects(HandleList, SBUtils.__Global.EmptyArray(), AssociatedWithHandle, StartIndex, MaxCount, KeyObjectConditionFunc, Params);
		}

		public override void ClearKeys()
		{
			throw new EElSmartCardCryptoProviderError(88067, "Unsupported operation");
		}

		public override string AddObject(TElCustomCryptoObject Obj, TElCPParameters Params = null)
		{
			MemoryStream S = new MemoryStream();
			Obj.GetData(S);
			S.Position = 0;
			return AddObject(Obj.ObjectType, S, S.Length, Params);
		}

		public override string AddObject(byte[] ObjectType, TElCPParameters Params = null)
		{
			return AddObject(ObjectType, SBUtils.__Global.EmptyArray(), 0, 0, Params);
		}

		public override string AddObject(byte[] ObjectType, byte[] Data, int StartIndex, int Size, TElCPParameters Params = null)
		{
			CheckOpened();
			if (SBUtils.__Global.CompareContent(ObjectType, SBCryptoProv.__Global.SB_OBJTYPE_X509CERTIFICATE))
				return CreateCertificateObject(Data, StartIndex, Size, Params);
			if (SBUtils.__Global.CompareContent(ObjectType, SBCryptoProv.__Global.SB_OBJTYPE_DATA))
				return CreateDataObject(Data, StartIndex, Size, Params);
			throw new EElSmartCardCryptoProviderError(88123, "Unsupported object type");
		}

		public override string AddObject(byte[] ObjectType, Stream Stream, long Count, TElCPParameters Params = null)
		{
			Count = (Count < 0) ? Stream.Length - Stream.Position : Math.Min(Stream.Length - Stream.Position, Count);
			byte[] Data = new byte[Count];
			Stream.Read(Data, 0, Data.Length);
			return AddObject(ObjectType, Data, 0, Data.Length, Params);
		}

		public override void RemoveObject(string Handle, TElCPParameters Params = null)
		{
			TElCustomCryptoObject Obj = AcquireObject(Handle, Params);
			RemoveObject(Obj, Params);
		}

		public override void RemoveObject(TElCustomCryptoObject Obj, TElCPParameters Params = null)
		{
			CheckOpened();
			FCryptoProvider.DeleteObject(ref Obj);
		}

		public override int ListObjects(TElStringList HandleList, byte[] ObjectType, string AssociatedWithHandle, TElCPParameters Params = null)
		{
			return ListObjects(HandleList, ObjectType, AssociatedWithHandle, 0, -1, Params);
		}

		public override int ListObjects(TElStringList HandleList, byte[] ObjectType, string AssociatedWithHandle, int StartIndex, int MaxCount, TElCPParameters Params = null)
		{
			return ConditionallyListObjects(HandleList, ObjectType, AssociatedWithHandle, StartIndex, MaxCount, NonKeyObjectConditionFunc, Params);
		}

		public override void ClearObjects()
		{
			throw new EElSmartCardCryptoProviderError(88067, "Unsupported operation");
		}

		public override TElCustomCryptoKeyContainer Clone(TElCPParameters Params = null)
		{
			throw new EElSmartCardCryptoProviderError(88122, "Cannot clone this container");
		}

		public override void Lock()
		{
			CheckOpened();
			FLock.WaitToWrite();
		}

		public override void Unlock()
		{
			CheckOpened();
			FLock.Done();
		}

		/// The card keeps every change at once, so there is nothing to reload or write back.
		public override void Update(TElCPParameters Params = null) { }
		public override void Commit(TElCPParameters Params = null) { }
		public override void Persistentiate(TElCPParameters Params = null) { }

		/// The container keeps no properties or attributes of its own.
		public override byte[] GetContainerProp(byte[] PropID, byte[] Default = null) { return Default; }
		public override void SetContainerProp(byte[] PropID, byte[] Value) { }
		public override byte[] GetContainerAttribute(byte[] AttrID, ref bool Protected, byte[] Default = null) { Protected = false; return Default; }
		public override void SetContainerAttribute(byte[] AttrID, byte[] AttrValue, bool Protected) { }

		public new class MetaClass : TElCustomCryptoKeyContainer.MetaClass
		{
			public override Type ActualType { get { return typeof(TElSmartCardCryptoKeyContainer); } }
		}
	}
}
