using SBUtils;
#pragma warning disable 1591
namespace SBHTTPSCommon
{
	/// <summary>
	/// What the HTTP client (SBHTTPSClient.TElHTTPSClient.SAMLAdapter) hands each exchange to:
	/// Reset before a document is read, HandleReadyData with each piece of its body,
	/// HandleRedirection on a redirect, HandleDocumentEnd once it is read (the adapter may queue a
	/// new request there), and HandlePerformExchange before a queued request is sent.
	/// </summary>
	public abstract class TElCustomSAMLAdapter : TSBDisposableBase
	{
		public virtual void HandleDocumentEnd(TElHTTPSClientParams Param) { }

		public virtual void HandlePerformExchange(TElHTTPSClientParams Param) { }

		public virtual void HandleRedirection(TElHTTPSClientParams Param) { }

		public virtual void HandleReadyData(byte[] Buf) { }

		public virtual void Reset() { }
	}
}
