using System;
using SBUtils;
using SBRDN;
using SBStringList;
using SBDCEnc;

namespace SBDC
{
	/// <summary>
	/// The result of an operation: OperationResult (the signature) with the certificates in KeysRDN and output parameters in Pars.
	/// </summary>
	public class TElDCOperationResponseMessage : TElDCBaseMessage
	{
		protected TSBDCOperation FOperation;
		protected byte[] FOperationResult;
		protected TElRelativeDistinguishedName FKeysRDN;
		protected TElRelativeDistinguishedName FPars;

		public TElDCOperationResponseMessage() : base()
		{
			FKeysRDN = new TElRelativeDistinguishedName();
			FPars = new TElRelativeDistinguishedName();
		}

		/// <summary>
		/// The reply to Original.
		/// </summary>
		public TElDCOperationResponseMessage(TElDCBaseMessage Original) : base(Original)
		{
			FKeysRDN = new TElRelativeDistinguishedName();
			FPars = new TElRelativeDistinguishedName();
		}

		public override void Destroy()
		{
			FKeysRDN.Dispose();
			FPars.Dispose();
			base.Destroy();
		}

		public override string GetTypeName()
		{
			return "operationresponse";
		}

		public override TElDCBaseMessage.MetaClass GetMetaClass()
		{
			return TElDCOperationResponseMessage.MetaClass.Instance;
		}

		protected internal override void SaveContents(TElDCNode Node)
		{
			Node.WriteInteger("Operation", (int)FOperation);
			Node.WriteBuffer("OperationResult", FOperationResult);
			SBDC.__Global.SaveRDN(Node, "KeysRDN", FKeysRDN);
			SBDC.__Global.SaveRDN(Node, "Pars", FPars);
		}

		protected internal override void LoadContents(TElDCNode Node)
		{
			FOperation = (TSBDCOperation)Node.ReadInteger("Operation", 0);
			FOperationResult = Node.ReadBuffer("OperationResult");
			SBDC.__Global.LoadRDN(Node, "KeysRDN", FKeysRDN);
			SBDC.__Global.LoadRDN(Node, "Pars", FPars);
		}

		public TSBDCOperation Operation
		{
			get { return FOperation; }
			set { FOperation = value; }
		}

		public byte[] OperationResult
		{
			get { return FOperationResult; }
			set { FOperationResult = value; }
		}

		public TElRelativeDistinguishedName KeysRDN
		{
			get { return FKeysRDN; }
		}

		public TElRelativeDistinguishedName Pars
		{
			get { return FPars; }
		}

		public new class MetaClass : TElDCBaseMessage.MetaClass
		{
			internal static readonly TElDCOperationResponseMessage.MetaClass fInstance = new TElDCOperationResponseMessage.MetaClass();

			public static new TElDCOperationResponseMessage.MetaClass Instance
			{
				get { return fInstance; }
			}

			public override Type ActualType
			{
				get { return typeof(TElDCOperationResponseMessage); }
			}

			public override object @new()
			{
				return new TElDCOperationResponseMessage();
			}
		}
	}
}
