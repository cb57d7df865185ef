/*
 * Handles a client's channel EOF message by reading the recipient channel number at offset 1,
 * after the message-type byte. A short packet or an unknown channel ends the connection with a
 * protocol error. Otherwise the tunnel's EOF handler decides whether the server closes its own
 * side.
 */
using System;
using SBUtils;

namespace SBSSHServer
{
	public partial class TElSSHServer
	{
		/// <summary>
		///   Parses channel EOF request.
		/// </summary>
		/// <param name="Buffer"> Packet to parse. </param>
		/// <param name="Size"> Packet size. </param>
		protected internal void SSH2ParseClientChannelEOF(byte[] Buffer, int Size)
		{
			uint channel;
			TElSSHServerTunnelConnection tunnelConnection;
			bool needSendEOF = false;

			//  byte            SSH_MSG_CHANNEL_EOF
            //  uint32          recipient channel
            try
            {
                // SSH_MSG_CHANNEL_EOF
                channel = SBSSHUtils.__Global.ReadLength(Buffer, 1, Size);
            }
            catch (Exception ex)
            {
                if (SBUtils.__Global.DefaultExceptionHandler(ex))
                {
                    throw;
                }

                DoError((int)(Errors.SSH_INVALID_PACKET));
                CloseByError((int)(TIdSSHDisconnectReasons.SSH_DISCONNECT_PROTOCOL_ERROR), "Invalid packet");
                return;
            }

            tunnelConnection = SSH2GetTunnelConnectionByLocalChannel(channel);
            if (tunnelConnection == null)
            {
                DoError((int)(Errors.SSH_INVALID_PACKET));
                CloseByError((int)(TIdSSHDisconnectReasons.SSH_DISCONNECT_PROTOCOL_ERROR), "Invalid packet");
                return;
            }

			// After our close has gone out nothing more is sent, and setting LocalChannelClosed
			// after the send keeps this path from sending a second close.
			if (!tunnelConnection.LocalChannelClosed)
			{
				// DoEOF reports through needSendEOF whether a close should follow; when it leaves
				// the flag false, the channel stays open.
				tunnelConnection.DoEOF(ref needSendEOF);
				if (needSendEOF)
				{
					SSH2SendChannelClose(tunnelConnection.RemoteChannel);
					tunnelConnection.LocalChannelClosed = true;
				}
			}
		}
	}
}
