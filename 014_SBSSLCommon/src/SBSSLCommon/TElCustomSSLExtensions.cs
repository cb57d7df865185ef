using System;
using SBUtils;

namespace SBSSLCommon
{
	/// <summary>
	/// The hello extensions one side sends or has received: renegotiation_info, supported_groups,
	/// ec_point_formats, client_certificate_url and session tickets (StatelessTLS, RFC 5077);
	/// the client and server sets add their certificate-type extensions.
	/// </summary>
	public class TElCustomSSLExtensions : TSBDisposableBase
	{
		protected internal TElRenegotiationInfoSSLExtension FRenegotiationInfo;
		protected internal TElECCurvesSSLExtension FECCurves;
		protected internal TElECPointsSSLExtension FECPoints;
		protected internal TElClientCertURLsSSLExtension FClientCertURLs;
		protected internal bool FStatelessTLS;
		protected internal byte[] FSessionTicket = SBUtils.__Global.EmptyArray();

		public TElCustomSSLExtensions() : base()
		{
			FRenegotiationInfo = new TElRenegotiationInfoSSLExtension();
			FECCurves = new TElECCurvesSSLExtension();
			FECPoints = new TElECPointsSSLExtension();
			FClientCertURLs = new TElClientCertURLsSSLExtension();
		}

		public override void Destroy()
		{
			FRenegotiationInfo.Free();
			FECCurves.Free();
			FECPoints.Free();
			FClientCertURLs.Free();
			base.Destroy();
		}

		public virtual void Assign(TElCustomSSLExtensions Source)
		{
			FRenegotiationInfo.Assign(Source.FRenegotiationInfo);
			FECCurves.Assign(Source.FECCurves);
			FECPoints.Assign(Source.FECPoints);
			FClientCertURLs.Assign(Source.FClientCertURLs);
			FStatelessTLS = Source.FStatelessTLS;
		}

		public virtual void Clear()
		{
			FRenegotiationInfo.Clear();
			FECCurves.Clear();
			FECPoints.Clear();
			FClientCertURLs.Clear();
			FStatelessTLS = false;
			FSessionTicket = SBUtils.__Global.EmptyArray();
		}

		public virtual void DisableAll()
		{
			FRenegotiationInfo.Enabled = false;
			FECCurves.Enabled = false;
			FECPoints.Enabled = false;
			FClientCertURLs.Enabled = false;
			FStatelessTLS = false;
		}

		public TElRenegotiationInfoSSLExtension RenegotiationInfo { get { return FRenegotiationInfo; } }
		public TElECCurvesSSLExtension ECCurves { get { return FECCurves; } }
		public TElECPointsSSLExtension ECPoints { get { return FECPoints; } }
		public TElClientCertURLsSSLExtension ClientCertURLs { get { return FClientCertURLs; } }
		/// <summary>Session tickets (RFC 5077) in use.</summary>
		public bool StatelessTLS { get { return FStatelessTLS; } set { FStatelessTLS = value; } }
		public byte[] SessionTicket { get { return SBUtils.__Global.CloneArray(FSessionTicket); } set { FSessionTicket = SBUtils.__Global.CloneArray(value); } }
	}
}
