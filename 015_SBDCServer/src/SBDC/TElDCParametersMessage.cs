using System;
using SBUtils;
using SBRDN;
using SBStringList;
using SBDCEnc;

namespace SBDC
{
	/// <summary>
	/// Parameters the client hands to the server.
	/// </summary>
	public class TElDCParametersMessage : TElDCBaseMessage
	{
		protected TElRelativeDistinguishedName FPars;

		public TElDCParametersMessage() : base()
		{
			FPars = new TElRelativeDistinguishedName();
		}

		public override void Destroy()
		{
			FPars.Dispose();
			base.Destroy();
		}

		public override string GetTypeName()
		{
			return "parameters";
		}

		public override TElDCBaseMessage.MetaClass GetMetaClass()
		{
			return TElDCParametersMessage.MetaClass.Instance;
		}

		protected internal override void SaveContents(TElDCNode Node)
		{
			SBDC.__Global.SaveRDN(Node, "Pars", FPars);
		}

		protected internal override void LoadContents(TElDCNode Node)
		{
			SBDC.__Global.LoadRDN(Node, "Pars", FPars);
		}

		public TElRelativeDistinguishedName Pars
		{
			get { return FPars; }
		}

		public new class MetaClass : TElDCBaseMessage.MetaClass
		{
			internal static readonly TElDCParametersMessage.MetaClass fInstance = new TElDCParametersMessage.MetaClass();

			public static new TElDCParametersMessage.MetaClass Instance
			{
				get { return fInstance; }
			}

			public override Type ActualType
			{
				get { return typeof(TElDCParametersMessage); }
			}

			public override object @new()
			{
				return new TElDCParametersMessage();
			}
		}
	}
}
