using System.IO;

namespace SBArcGZip
{
	public delegate void TSBGZipProgressEvent(object Sender, ulong Processed, ulong Total, ref bool Cancel);
	public delegate void TSBGZipExtractionStreamNeededEvent(object Sender, ref Stream Stream);
	public delegate void TSBGZipCompressionStreamNeededEvent(object Sender, ref Stream Stream);
	/// <summary>ForEvent is a GZIP_EVENT_* code; the handler sets UserAction to a GZIP_ACTION_* code.</summary>
	public delegate void TSBGZipUserActionNeededEvent(object Sender, int ForEvent, string Description, ref int UserAction);
	public delegate void TSBGZipArchiveErrorEvent(object Sender, int ErrorCode, string ErrorMessage, ref bool TryContinue);
}
