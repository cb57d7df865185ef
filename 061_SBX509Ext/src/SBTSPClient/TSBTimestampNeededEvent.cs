using System.IO;

namespace SBTSPClient
{
	/// <summary>
	/// Asked by TElFileTSPClient for a reply: the handler passes RequestStream (a DER time-stamp
	/// request) to a time-stamping authority, writes the authority's reply to ReplyStream and
	/// sets Success.
	/// </summary>
	public delegate void TSBTimestampNeededEvent(object Sender, MemoryStream RequestStream, MemoryStream ReplyStream, ref bool Success);
}
