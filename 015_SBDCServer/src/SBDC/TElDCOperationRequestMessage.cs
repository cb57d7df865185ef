using System;
using SBUtils;
using SBRDN;
using SBStringList;
using SBDCEnc;

namespace SBDC
{
	/// <summary>
	/// Asks the server for an operation (signing Source, a hash made with HashAlgorithm, an OID) with the certificates and parameters the signer should use.
	/// </summary>
	public class TElDCOperationRequestMessage : TElDCBaseMessage
	{
		protected TSBDCOperation FOperation;
		protected string FOperationID;
		protected byte[] FSource;
		protected byte[] FHashAlgorithm;
		protected TSBDCRequestedCertificatesOption FRequestedCertificates;
		protected TElRelativeDistinguishedName FSigningCertInfo;
		protected TElRelativeDistinguishedName FPars;

		public TElDCOperationRequestMessage() : base()
		{
			FOperationID = "";
			FSigningCertInfo = new TElRelativeDistinguishedName();
			FPars = new TElRelativeDistinguishedName();
		}

		public override void Destroy()
		{
			FSigningCertInfo.Dispose();
			FPars.Dispose();
			base.Destroy();
		}

		public override string GetTypeName()
		{
			return "operationrequest";
		}

		public override TElDCBaseMessage.MetaClass GetMetaClass()
		{
			return TElDCOperationRequestMessage.MetaClass.Instance;
		}

		protected internal override void SaveContents(TElDCNode Node)
		{
			Node.WriteInteger("Operation", (int)FOperation);
			Node.WriteString("OperationID", FOperationID);
			Node.WriteBuffer("Source", FSource);
			Node.WriteBuffer("HashAlgorithm", FHashAlgorithm);
			Node.WriteInteger("RequestedCertificates", (int)FRequestedCertificates);
			SBDC.__Global.SaveRDN(Node, "SigningCertInfo", FSigningCertInfo);
			SBDC.__Global.SaveRDN(Node, "Pars", FPars);
		}

		protected internal override void LoadContents(TElDCNode Node)
		{
			FOperation = (TSBDCOperation)Node.ReadInteger("Operation", 0);
			FOperationID = Node.ReadString("OperationID", "", false);
			FSource = Node.ReadBuffer("Source");
			FHashAlgorithm = Node.ReadBuffer("HashAlgorithm");
			FRequestedCertificates = (TSBDCRequestedCertificatesOption)Node.ReadInteger("RequestedCertificates", 0);
			SBDC.__Global.LoadRDN(Node, "SigningCertInfo", FSigningCertInfo);
			SBDC.__Global.LoadRDN(Node, "Pars", FPars);
		}

		public TSBDCOperation Operation
		{
			get { return FOperation; }
			set { FOperation = value; }
		}

		public string OperationID
		{
			get { return FOperationID; }
			set { FOperationID = value; }
		}

		public byte[] Source
		{
			get { return FSource; }
			set { FSource = value; }
		}

		public byte[] HashAlgorithm
		{
			get { return FHashAlgorithm; }
			set { FHashAlgorithm = value; }
		}

		public TSBDCRequestedCertificatesOption RequestedCertificates
		{
			get { return FRequestedCertificates; }
			set { FRequestedCertificates = value; }
		}

		public TElRelativeDistinguishedName SigningCertInfo
		{
			get { return FSigningCertInfo; }
		}

		public TElRelativeDistinguishedName Pars
		{
			get { return FPars; }
		}

		public new class MetaClass : TElDCBaseMessage.MetaClass
		{
			internal static readonly TElDCOperationRequestMessage.MetaClass fInstance = new TElDCOperationRequestMessage.MetaClass();

			public static new TElDCOperationRequestMessage.MetaClass Instance
			{
				get { return fInstance; }
			}

			public override Type ActualType
			{
				get { return typeof(TElDCOperationRequestMessage); }
			}

			public override object @new()
			{
				return new TElDCOperationRequestMessage();
			}
		}
	}
}
