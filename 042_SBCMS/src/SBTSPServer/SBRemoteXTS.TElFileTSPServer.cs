/*
 * Adds stream input and output to the time-stamp server. LoadRequestFromStream reads from the
 * stream's current position to its end and hands the bytes to ProcessRequest, returning its 0 or
 * -1. SaveReplyToStream writes the reply from CreateReply only when that returns true.
 */
using System;
using System.IO;
using System.ComponentModel;

using SBUtils;

namespace SBTSPServer
{
	[ToolboxItem(true)]
    public class TElFileTSPServer : TElCustomTSPServer
    {
		public Boolean SaveReplyToStream(Int32 ServerResult, Int32 FailureInfo, Stream Stream)
		{
			Byte[] reply = null;
			Boolean result = CreateReply(ServerResult, FailureInfo, ref reply);
			if (result)
				Stream.Write(reply, 0, (reply != null) ? reply.Length : 0);

			return result;
		}

		public Int32 LoadRequestFromStream(Stream Stream)
		{
			Byte[] request = null;

			SBUtils.__Global.SetLength(ref request, (Int32)(Stream.Length - Stream.Position));
			Stream.Read(request, 0, (request != null) ? request.Length : 0);

			return ProcessRequest(request);
		}

		public TElFileTSPServer(TSBComponentBase Owner) : base(Owner)
		{
		}

		public TElFileTSPServer() : base()
		{
		}
    }
}
