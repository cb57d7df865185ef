using System;
using SBUtils;
using SBHTTPSCommon;

namespace SBHTTPSServer
{
	/// <summary>
	/// The response a server handler sends (SendResponseHeaders): status, reason phrase,
	/// Location and Server, the content headers and cookies of the base (Cookies become
	/// Set-Cookie lines), chunked transfer and keep-alive.
	/// </summary>
	public class TElHTTPServerResponseParams : TElHTTPCustomRequestParams
	{
		protected internal int FStatusCode = 200;
		protected internal string FReasonPhrase = "";
		protected internal string FLocation = "";
		protected internal string FServer = "";
		protected internal bool FUseChunkedTransfer;
		protected internal bool FUseKeepAlive = true;

		public override void Assign(object Source)
		{
			base.Assign(Source);
			TElHTTPServerResponseParams S = Source as TElHTTPServerResponseParams;
			if (S == null)
				return;
			FStatusCode = S.FStatusCode;
			FReasonPhrase = S.FReasonPhrase;
			FLocation = S.FLocation;
			FServer = S.FServer;
			FUseChunkedTransfer = S.FUseChunkedTransfer;
			FUseKeepAlive = S.FUseKeepAlive;
		}

		public int StatusCode { get { return FStatusCode; } set { FStatusCode = value; } }
		/// <summary>Empty: the default phrase of the status code.</summary>
		public string ReasonPhrase { get { return FReasonPhrase; } set { FReasonPhrase = value ?? ""; } }
		public string Location { get { return FLocation; } set { FLocation = value ?? ""; } }
		public string Server { get { return FServer; } set { FServer = value ?? ""; } }
		public bool UseChunkedTransfer { get { return FUseChunkedTransfer; } set { FUseChunkedTransfer = value; } }
		public bool UseKeepAlive { get { return FUseKeepAlive; } set { FUseKeepAlive = value; } }
	}
}
