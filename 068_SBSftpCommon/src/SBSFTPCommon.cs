/*
 * Declares the handler signatures for SFTP events; the ref parameters let a handler pass a value
 * back to whoever raises the event.
 */
using System;

namespace SBSftpCommon
{
    public delegate void TSBSftpTransferCompletedEvent(object Sender, int Count);
    public delegate void TSBSftpVersionSelectEvent(object Sender, short Versions, ref short Version);
    /// <summary>
    /// Id is passed by ref, so a value the handler assigns is visible to the raiser.
    /// </summary>
    public delegate void TSBSftpWriteRequestEvent(object Sender, byte[] Handle, byte[] Buffer, int StartIndex, long Offset, int Size, ref uint Id, bool Last);
    public delegate void TSBSftpTunnelOpenFailedEvent(object Sender, SBSSHCommon.TElCustomSSHTunnel Tunnel, ref bool AbortConnection);
}
