using System;
using SBUtils;

namespace SBSSLCommon
{
	/// <summary>
	/// One TLS hello extension: its type and payload (the extension_data of RFC 5246 7.4.1.4);
	/// only enabled extensions are sent.
	/// </summary>
	public class TElCustomSSLExtension : TSBDisposableBase
	{
		protected internal bool FEnabled;
		protected internal int FExtensionType;
		protected internal byte[] FExtensionData;

		protected virtual void SetExtensionType(int Value)
		{
			FExtensionType = Value;
		}

		protected virtual int GetExtensionType()
		{
			return FExtensionType;
		}

		protected virtual void SetExtensionData(byte[] Value)
		{
			FExtensionData = SBUtils.__Global.CloneArray(Value);
		}

		protected virtual byte[] GetExtensionData()
		{
			return SBUtils.__Global.CloneArray(FExtensionData);
		}

		public TElCustomSSLExtension() : base()
		{
			FExtensionData = SBUtils.__Global.EmptyArray();
		}

		public virtual void Assign(TElCustomSSLExtension Source)
		{
			FEnabled = Source.FEnabled;
			SetExtensionType(Source.GetExtensionType());
			SetExtensionData(Source.GetExtensionData());
		}

		public virtual void Clear()
		{
			FEnabled = false;
			FExtensionData = SBUtils.__Global.EmptyArray();
		}

		public bool Enabled
		{
			get { return FEnabled; }
			set { FEnabled = value; }
		}

		public int ExtensionType
		{
			get { return GetExtensionType(); }
			set { SetExtensionType(value); }
		}

		public byte[] ExtensionData
		{
			get { return GetExtensionData(); }
			set { SetExtensionData(value); }
		}
	}
}
