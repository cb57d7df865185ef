using System.Collections;
using SBUtils;
#pragma warning disable 1591
namespace SBHTTPSCommon
{
	/// <summary>
	/// One exchange of the HTTP client as a SAML adapter sees it: the URL asked and the status
	/// answered, the redirection under way, and the request the adapter queues in reply
	/// (DoReconnect: RequestMethod 2 is a POST of the data streams' bytes to RelocationURL).
	/// </summary>
	public class TElHTTPSClientParams : TSBDisposableBase
	{
		protected internal string FURL = "";
		protected internal string FNewURL = "";
		protected internal string FRelocationURL = "";
		protected internal string FContentType = "";
		protected internal int FServerStatusCode;
		protected internal int FRequestMethod;
		protected internal long FContentLength = -1;
		protected internal bool FDoReconnect;
		protected internal bool FIntoDataRedirection;
		protected internal bool FAllowRedirection;
		protected internal ArrayList FDataStreams = new ArrayList();
		protected internal ArrayList FSentStreams = new ArrayList();

		public string URL { get { return FURL; } set { FURL = value; } }
		public string NewURL { get { return FNewURL; } set { FNewURL = value; } }
		public string RelocationURL { get { return FRelocationURL; } set { FRelocationURL = value; } }
		public string ContentType { get { return FContentType; } set { FContentType = value; } }
		public int ServerStatusCode { get { return FServerStatusCode; } set { FServerStatusCode = value; } }
		public int RequestMethod { get { return FRequestMethod; } set { FRequestMethod = value; } }
		public long ContentLength { get { return FContentLength; } set { FContentLength = value; } }
		public bool DoReconnect { get { return FDoReconnect; } set { FDoReconnect = value; } }
		public bool IntoDataRedirection { get { return FIntoDataRedirection; } set { FIntoDataRedirection = value; } }
		public bool AllowRedirection { get { return FAllowRedirection; } set { FAllowRedirection = value; } }
		/// <summary>The body of the queued request, as SBStreams.TElDataStream items in order.</summary>
		public ArrayList DataStreams { get { return FDataStreams; } }
		public ArrayList SentStreams { get { return FSentStreams; } }
	}
}
