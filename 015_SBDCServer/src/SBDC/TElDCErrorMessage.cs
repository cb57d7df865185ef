using System;
using SBUtils;
using SBRDN;
using SBStringList;
using SBDCEnc;

namespace SBDC
{
	/// <summary>
	/// Tells that the message it answers failed, with a code and a text.
	/// </summary>
	public class TElDCErrorMessage : TElDCBaseMessage
	{
		protected int FCode;
		protected string FErrorMessage;

		public TElDCErrorMessage() : base()
		{
			FErrorMessage = "";
		}

		/// <summary>
		/// The reply to Original.
		/// </summary>
		public TElDCErrorMessage(TElDCBaseMessage Original) : base(Original)
		{
			FErrorMessage = "";
		}

		public override void Destroy()
		{
			base.Destroy();
		}

		public override string GetTypeName()
		{
			return "error";
		}

		public override TElDCBaseMessage.MetaClass GetMetaClass()
		{
			return TElDCErrorMessage.MetaClass.Instance;
		}

		protected internal override void SaveContents(TElDCNode Node)
		{
			Node.WriteInteger("Code", FCode);
			Node.WriteString("ErrorMessage", FErrorMessage);
		}

		protected internal override void LoadContents(TElDCNode Node)
		{
			FCode = Node.ReadInteger("Code", 0);
			FErrorMessage = Node.ReadString("ErrorMessage", "", false);
		}

		public int Code
		{
			get { return FCode; }
			set { FCode = value; }
		}

		public string ErrorMessage
		{
			get { return FErrorMessage; }
			set { FErrorMessage = value; }
		}

		public new class MetaClass : TElDCBaseMessage.MetaClass
		{
			internal static readonly TElDCErrorMessage.MetaClass fInstance = new TElDCErrorMessage.MetaClass();

			public static new TElDCErrorMessage.MetaClass Instance
			{
				get { return fInstance; }
			}

			public override Type ActualType
			{
				get { return typeof(TElDCErrorMessage); }
			}

			public override object @new()
			{
				return new TElDCErrorMessage();
			}
		}
	}
}
