/*
 * Connects the inherited time-stamp request and reply logic to streams. LoadRequestFromStream
 * reads the rest of a stream into a buffer and passes it to ProcessRequest, returning its code.
 * SaveReplyToStream writes out whatever CreateReply builds.
 */
using System;



using SBUtils;
using SBConstants;
using SBTSPCommon;
using SBX509;
using SBCustomCertStorage;
using System.IO;

namespace SBTSPServer
{    
    [System.ComponentModel.ToolboxItem(true)]
    public partial class TElFileTSPServer : TElCustomTSPServer
    {
        public Boolean SaveReplyToStream(int ServerResult, int FailureInfo, Stream Stream)
        {
            Byte[] Reply = null;

            // CreateReply fills Reply through the ref parameter, and the reply is written only
            // when it reports success.
            Boolean Result = CreateReply(ServerResult, FailureInfo, ref Reply);
            if (Result)
                Stream.Write(Reply, 0, (Reply != null) ? Reply.Length : 0);

            // The buffer is released whether or not anything was written.
            SBUtils.__Global.ReleaseArray(ref Reply);

            return Result;
        }

        public int LoadRequestFromStream(Stream Stream)
        {
            Byte[] Data = null;
            // The buffer is sized from the current position to the end, so the stream must report
            // Length and Position.
            SBUtils.__Global.SetLength(ref Data, (int)(Stream.Length - Stream.Position));
            Stream.Read(Data, 0, (Data != null) ? Data.Length : 0);

            Int32 Result = ProcessRequest(Data);

            SBUtils.__Global.ReleaseArray(ref Data);

            return Result;
        }

        public TElFileTSPServer(TSBComponentBase Owner)
            : base(Owner)
        {
        }

        public TElFileTSPServer(): base()
        {

        }
    }
}
