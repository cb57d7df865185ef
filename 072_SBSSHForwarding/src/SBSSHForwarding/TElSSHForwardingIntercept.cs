/*
 * Hooks into forwarded connections so data moving between the SSH channel and the local socket can
 * be inspected or changed. By default, each read handler passes its buffer straight through:
 * channel data goes to the socket buffer, and socket data goes to the channel buffer. The open and
 * close hooks do nothing. Subclasses override the virtual hooks and call WriteToChannel or
 * WriteToSocket to forward, drop or replace data.
 */
using System;
using System.ComponentModel;
using SBUtils;
using SBSocket;

namespace SBSSHForwarding
{
    /// <summary>
    /// Allows user to spy on the data being transferred through forwarding tunnels. 
    /// </summary>
    [ToolboxItem(false)]
    public class TElSSHForwardingIntercept : TSBControlBase
    {
        protected internal virtual void Accept(TElSocket Socket, ref bool Reject)
        {
            // The default accepts the connection, but the listening thread still runs its own
            // handlers and checks after this returns.
            Reject = false;
        }

        protected internal virtual void ChannelOpen(TElSSHForwardedConnection Conn)
        {
        }

        protected internal virtual void ChannelRead(TElSSHForwardedConnection Conn, byte[] Buffer)
        {
            // A null buffer is forwarded as zero bytes instead of being read.
            WriteToSocket(Conn, Buffer, 0, (Buffer == null) ? 0 : Buffer.Length);
        }

        protected internal virtual void ChannelClose(TElSSHForwardedConnection Conn)
        {
        }

        protected internal virtual void SocketRead(TElSSHForwardedConnection Conn, byte[] Buffer)
        {
            WriteToChannel(Conn, Buffer, 0, (Buffer == null) ? 0 : Buffer.Length);
        }

        protected internal virtual void SocketOpen(TElSSHForwardedConnection Conn)
        {
        }

        protected internal virtual void SocketClose(TElSSHForwardedConnection Conn)
        {
        }

        protected internal void WriteToChannel(TElSSHForwardedConnection Conn, byte[] Buffer, int StartIndex, int Size)
        {
            Conn.WriteToChannelBuffer(Buffer, StartIndex, Size);
        }

        protected internal void WriteToSocket(TElSSHForwardedConnection Conn, byte[] Buffer, int StartIndex, int Size)
        {
            Conn.WriteToSocketBuffer(Buffer, StartIndex, Size);
        }

        public TElSSHForwardingIntercept()
        {
        }
    }
}
