using System;
using System.IO;
using System.Runtime.InteropServices;
using SBUtils;

namespace SBCryptoProv
{
	/// <summary>
	/// A non-key object kept by a crypto provider or in a key container (a certificate, a data
	/// object).
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public abstract partial class TElCustomCryptoObject : TSBDisposableBase
	{
		protected TElCustomCryptoProvider FCryptoProvider;
		protected internal TElCustomCryptoKeyContainer FKeyContainer;

		protected internal abstract bool GetIsExportable();
		protected internal abstract bool GetIsPersistent();
		protected internal abstract string GetObjectHandle();
		protected internal abstract long GetSize();

		public TElCustomCryptoObject(TElCustomCryptoProvider CryptoProvider) : base()
		{
			FCryptoProvider = CryptoProvider;
		}

		public abstract TElCustomCryptoObject Clone(TElCPParameters Params = null);
		public abstract void Reset();
		public abstract void Clear();
		public abstract void Persistentiate(TElCPParameters Params = null);
		public abstract void Update(TElCPParameters Params = null);
		public abstract void Commit(TElCPParameters Params = null);
		public abstract byte[] GetObjectProp(byte[] PropID, byte[] Default = null);
		public abstract void SetObjectProp(byte[] PropID, byte[] Value);
		public abstract byte[] GetObjectAttribute(byte[] AttrID, ref bool Protected, byte[] Default = null);
		public abstract void SetObjectAttribute(byte[] AttrID, byte[] AttrValue, bool Protected);
		public abstract byte[] GetData();
		public abstract void GetData(Stream Stream);
		public abstract void PutData(Stream Data);
		public abstract void PutData(byte[] Data, int StartIndex, int Count);

		public virtual TElCustomCryptoObject.MetaClass GetMetaClass()
		{
			return TElCustomCryptoObject.MetaClass.instance;
		}

		public bool IsExportable { get { return GetIsExportable(); } }
		public bool IsPersistent { get { return GetIsPersistent(); } }
		public string ObjectHandle { get { return GetObjectHandle(); } }
		public long Size { get { return GetSize(); } }
		public TElCustomCryptoProvider CryptoProvider { get { return FCryptoProvider; } }
		public TElCustomCryptoKeyContainer KeyContainer { get { return FKeyContainer; } }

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

			public virtual Type ActualType { get { return typeof(TElCustomCryptoObject); } }

			public virtual object @new(TElCustomCryptoProvider CryptoProvider)
			{
				throw new Exception("Abstract Class");
			}
		}
	}
}
