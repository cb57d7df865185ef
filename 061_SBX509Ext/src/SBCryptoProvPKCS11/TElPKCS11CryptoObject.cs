using System;
using System.IO;
using SBCryptoProv;

namespace SBCryptoProvPKCS11
{
	/// <summary>
	/// A certificate or data object that a PKCS#11 key container handed out: its type, its
	/// handle on the token and a copy of its value.
	/// </summary>
	public class TElPKCS11CryptoObject : TElCustomCryptoObject
	{
		protected internal uint FHandle;
		protected internal byte[] FData = new byte[0];

		public TElPKCS11CryptoObject(TElCustomCryptoProvider CryptoProvider) : base(CryptoProvider)
		{
		}

		protected internal void SetKeyContainer(TElCustomCryptoKeyContainer Value) { FKeyContainer = Value; }

		protected internal override bool GetIsExportable() { return true; }
		protected internal override bool GetIsPersistent() { return true; }
		protected internal override string GetObjectHandle() { return SBCryptoProvUtils.__Global.GetStringFromInt64(FHandle); }
		protected internal override long GetSize() { return FData.Length; }

		public override TElCustomCryptoObject Clone(TElCPParameters Params = null)
		{
			TElPKCS11CryptoObject Result = new TElPKCS11CryptoObject(FCryptoProvider);
			Result.FHandle = FHandle;
			Result.FObjectType = FObjectType;
			Result.FData = SBUtils.__Global.CloneArray(FData);
			return Result;
		}

		public override void Reset() { FData = new byte[0]; }
		public override void Clear() { Reset(); }
		public override void Persistentiate(TElCPParameters Params = null) { }
		public override void Update(TElCPParameters Params = null) { }
		public override void Commit(TElCPParameters Params = null) { }
		public override byte[] GetObjectProp(byte[] PropID, byte[] Default = null) { return Default; }
		public override void SetObjectProp(byte[] PropID, byte[] Value) { throw new EElPKCS11CryptoProviderError(88066, "Feature not available"); }
		public override byte[] GetObjectAttribute(byte[] AttrID, ref bool Protected, byte[] Default = null) { return Default; }
		public override void SetObjectAttribute(byte[] AttrID, byte[] AttrValue, bool Protected) { throw new EElPKCS11CryptoProviderError(88066, "Feature not available"); }
		public override byte[] GetData() { return SBUtils.__Global.CloneArray(FData); }
		public override void GetData(Stream Stream) { Stream.Write(FData, 0, FData.Length); }
		public override void PutData(Stream Data) { throw new EElPKCS11CryptoProviderError(88066, "Feature not available"); }
		public override void PutData(byte[] Data, int StartIndex, int Count) { throw new EElPKCS11CryptoProviderError(88066, "Feature not available"); }
	}
}
