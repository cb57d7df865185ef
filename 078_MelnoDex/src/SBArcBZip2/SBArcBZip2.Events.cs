using System.IO;

namespace SBArcBZip2
{
	public delegate void TSBBzip2ProgressEvent(object Sender, ulong Processed, ulong Total, ref bool Cancel);
	public delegate void TSBBZip2CompressionStreamNeededEvent(object Sender, ref Stream Stream);
	public delegate void TSBBzip2UserActionNeededEvent(object Sender, int ForEvent, string Description, ref int UserAction);
	public delegate void TSBBZip2ArchiveErrorEvent(object Sender, int ErrorCode, string ErrorMessage, ref bool TryContinue);
}
