using System;
using SBUtils;
using SBRDN;
using SBStringList;
using SBDCEnc;

namespace SBDC
{
	/// <summary>
	/// Data the client passes through the server and gets back unchanged.
	/// </summary>
	public class TElDCDataMessage : TElDCBaseMessage
	{
		protected byte[] FData;

		public TElDCDataMessage() : base()
		{
		}

		public override void Destroy()
		{
			base.Destroy();
		}

		public override string GetTypeName()
		{
			return "data";
		}

		public override TElDCBaseMessage.MetaClass GetMetaClass()
		{
			return TElDCDataMessage.MetaClass.Instance;
		}

		protected internal override void SaveContents(TElDCNode Node)
		{
			Node.WriteBuffer("Data", FData);
		}

		protected internal override void LoadContents(TElDCNode Node)
		{
			FData = Node.ReadBuffer("Data");
		}

		public byte[] Data
		{
			get { return FData; }
			set { FData = value; }
		}

		public new class MetaClass : TElDCBaseMessage.MetaClass
		{
			internal static readonly TElDCDataMessage.MetaClass fInstance = new TElDCDataMessage.MetaClass();

			public static new TElDCDataMessage.MetaClass Instance
			{
				get { return fInstance; }
			}

			public override Type ActualType
			{
				get { return typeof(TElDCDataMessage); }
			}

			public override object @new()
			{
				return new TElDCDataMessage();
			}
		}
	}
}
