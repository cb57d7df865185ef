using System;
using System.Net.Http;
using SBCRL;
using SBCRLStorage;
using SBX509;
using SBX509Ext;

namespace SBHTTPCRL
{
	/// <summary>Downloads the CRL at an http(s) distribution point (DER, or PEM).</summary>
	public class TElHTTPCRLRetriever : TElCustomCRLRetriever
	{
		static readonly HttpClient FClient = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

		public override bool Supports(TSBGeneralName NameType, string Location)
		{
			return NameType == TSBGeneralName.gnUniformResourceIdentifier && Location != null
				&& (Location.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || Location.StartsWith("https://", StringComparison.OrdinalIgnoreCase));
		}

		public override TElAbstractCRL GetCRL(TElX509Certificate ACertificate, TElX509Certificate CACertificate, TSBGeneralName NameType, string Location)
		{
			if (!Supports(NameType, Location))
				return null;
			byte[] Data = FClient.GetByteArrayAsync(Location).GetAwaiter().GetResult();
			TElCertificateRevocationList Result = new TElCertificateRevocationList();
			Result.LoadFromBuffer(Data);
			return Result;
		}
	}
}
