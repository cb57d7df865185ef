using System.IO;
using SBHTTPSClient;
using SBTSPClient;

namespace SBHTTPTSPClient
{
	/// <summary>
	/// RFC 3161 over HTTP (section 3.4): the request is POSTed to URL as
	/// application/timestamp-query through HTTPClient and the reply read back.
	/// </summary>
	public class TElHTTPTSPClient : TElCustomTSPClient
	{
		public TElHTTPSClient HTTPClient { get; set; }
		public string URL { get; set; }

		/// <summary>The hash the caller wants the authority to sign with; an RFC 3161 request has no field for it, the authority picks.</summary>
		public int CMSSignHashAlgorithm { get; set; }

		public override int Timestamp(byte[] HashedData, out int ServerResult, out int FailureInfo, out byte[] ReplyCMS)
		{
			ServerResult = 0;
			FailureInfo = 0;
			ReplyCMS = null;
			if (HTTPClient == null || FHashAlgorithm == 0)
				return 83971;
			byte[] Request = null;
			CreateRequest(HashedData, ref Request);
			string OldType = HTTPClient.FRequestParameters.ContentType;
			Stream OldOutput = HTTPClient.OutputStream;
			MemoryStream Reply = new MemoryStream();
			try
			{
				HTTPClient.FRequestParameters.ContentType = "application/timestamp-query";
				HTTPClient.OutputStream = Reply;
				int Status = HTTPClient.Post(URL, Request);
				if (Status != 200)
					return 83970;
			}
			finally
			{
				HTTPClient.FRequestParameters.ContentType = OldType;
				HTTPClient.OutputStream = OldOutput;
			}
			if (Reply.Length == 0)
				return 83973;
			int Result = ProcessReply(Reply.ToArray(), out ServerResult, out FailureInfo, out ReplyCMS);
			if (Result == 0)
				Result = FTSPInfo.ParseCMS(ReplyCMS);
			if (Result == 0)
				Result = MatchTSPRequirements(HashedData);
			return Result;
		}
	}
}
