using System;
using SBUtils;

namespace SBSSHServer
{
	public partial class TElSSHServer
	{
		/// <summary>
		///   Parses channel close request.
		/// </summary>
		/// <param name="Buffer"> Packet to parse. </param>
		/// <param name="Size"> Packet size. </param>
		protected internal void SSH2ParseClientChannelClose(byte[] Buffer, int Size)
		{
			uint channel;
			TElSSHServerTunnelConnection tunnelConnection;
			try
			{
				// SSH_MSG_CHANNEL_CLOSE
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

			// The remote side is marked closed first; then our close is sent only if it has not
			// been sent yet (under the channel's lock, which a handler's close takes too), so each
			// side sends exactly one close.
			lock (tunnelConnection.FWindowLock)
			{
				tunnelConnection.RemoteChannelClosed = true;
				if (!tunnelConnection.LocalChannelClosed)
				{
					SSH2SendChannelClose(tunnelConnection.RemoteChannel);
					tunnelConnection.LocalChannelClosed = true;
				}
			}

			// The channel is destroyed only after both sides are marked closed.
			SSH2DestroyChannel(tunnelConnection);
		}
	}
}
