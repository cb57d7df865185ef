using System;
using SBUtils;
using SBRDN;
using SBStringList;
using SBDCEnc;

namespace SBDC
{
	/// <summary>
	/// A message detection code the server passes back unchanged.
	/// </summary>
	public class TElDCMessageMDCMessage : TElDCBaseMessage
	{
		protected byte[] FData;

		public TElDCMessageMDCMessage() : base()
		{
		}

		public override void Destroy()
		{
			base.Destroy();
		}

		public override string GetTypeName()
		{
			return "mdc";
		}

		public override TElDCBaseMessage.MetaClass GetMetaClass()
		{
			return TElDCMessageMDCMessage.MetaClass.Instance;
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
			internal static readonly TElDCMessageMDCMessage.MetaClass fInstance = new TElDCMessageMDCMessage.MetaClass();

			public static new TElDCMessageMDCMessage.MetaClass Instance
			{
				get { return fInstance; }
			}

			public override Type ActualType
			{
				get { return typeof(TElDCMessageMDCMessage); }
			}

			public override object @new()
			{
				return new TElDCMessageMDCMessage();
			}
		}
	}
}
