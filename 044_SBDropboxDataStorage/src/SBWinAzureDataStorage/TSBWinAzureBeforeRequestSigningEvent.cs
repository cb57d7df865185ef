using SBHTTPSClient;

namespace SBWinAzureDataStorage
{
	/// <summary>
	/// Raised before a request is signed, so that headers can still be added to the client.
	/// </summary>
	public delegate void TSBWinAzureBeforeRequestSigningEvent(object Sender, TElHTTPSClient HTTPClient);
}
