namespace SBHTTPSClient
{
	public partial class TElHTTPSClient
	{
		/// <summary>A request with another method and no body (MKCOL, DELETE, COPY, MOVE, UNLOCK).</summary>
		public int CustomRequest(string URL, string Method) { return CustomRequest(URL, Method, null, false); }
	}
}
