using System;
using SBUtils;
using SBRDN;
using SBStringList;
using SBDCEnc;

namespace SBDC
{
	/// <summary>
	/// A signature over the messages listed in Targets (by ID), of type SignatureType with its parameters in SignatureParams ("name=value" lines).
	/// </summary>
	public class TElDCSignatureMessage : TElDCBaseMessage
	{
		protected string FSignatureType;
		protected TElStringList FSignatureParams;
		protected TElStringList FTargets;
		protected byte[] FSignature;

		public TElDCSignatureMessage() : base()
		{
			FSignatureType = "";
			FSignatureParams = new TElStringList();
			FTargets = new TElStringList();
		}

		public override void Destroy()
		{
			base.Destroy();
		}

		public override string GetTypeName()
		{
			return "signature";
		}

		public override TElDCBaseMessage.MetaClass GetMetaClass()
		{
			return TElDCSignatureMessage.MetaClass.Instance;
		}

		protected internal override void SaveContents(TElDCNode Node)
		{
			Node.WriteString("SignatureType", FSignatureType);
			SBDC.__Global.SaveList(Node, "SignatureParams", FSignatureParams);
			SBDC.__Global.SaveList(Node, "Targets", FTargets);
			Node.WriteBuffer("Signature", FSignature);
		}

		protected internal override void LoadContents(TElDCNode Node)
		{
			FSignatureType = Node.ReadString("SignatureType", "", false);
			SBDC.__Global.LoadList(Node, "SignatureParams", FSignatureParams);
			SBDC.__Global.LoadList(Node, "Targets", FTargets);
			FSignature = Node.ReadBuffer("Signature");
		}

		public string SignatureType
		{
			get { return FSignatureType; }
			set { FSignatureType = value; }
		}

		public TElStringList SignatureParams
		{
			get { return FSignatureParams; }
		}

		public TElStringList Targets
		{
			get { return FTargets; }
		}

		public byte[] Signature
		{
			get { return FSignature; }
			set { FSignature = value; }
		}

		public new class MetaClass : TElDCBaseMessage.MetaClass
		{
			internal static readonly TElDCSignatureMessage.MetaClass fInstance = new TElDCSignatureMessage.MetaClass();

			public static new TElDCSignatureMessage.MetaClass Instance
			{
				get { return fInstance; }
			}

			public override Type ActualType
			{
				get { return typeof(TElDCSignatureMessage); }
			}

			public override object @new()
			{
				return new TElDCSignatureMessage();
			}
		}
	}
}
