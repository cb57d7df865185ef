/*
 * Applies a client's window-adjust message by reading the channel number at offset 1 and the added
 * byte count at offset 5. A window-adjust for an unknown channel is ignored without error. A short
 * packet, unless DefaultExceptionHandler asks for a rethrow, ends in a protocol-error disconnect.
 */
using System;
using SBUtils;

namespace SBSSHServer
{
	public partial class TElSSHServer
	{
		/// <summary>
		///   Parses the Client Channel Window Adjust messages.
		/// </summary>
		/// <param name="Buffer"> The packet body to parse. </param>
		/// <param name="Size"> Packet body size. </param>
		protected internal void SSH2ParseClientChannelWindowAdjust(byte[] Buffer, int Size)
		{
			uint channel;
			uint addSpace;
			TElSSHServerTunnelConnection tunnelConnection;

			try
			{
				// SSH_MSG_CHANNEL_WINDOW_ADJUST
				channel = SBSSHUtils.__Global.ReadLength(Buffer, 1, Size);
				addSpace = SBSSHUtils.__Global.ReadLength(Buffer, 5, Size);
				 
				tunnelConnection = SSH2GetTunnelConnectionByLocalChannel(channel);
				if (tunnelConnection != null)
				{
					// The window grows by the client's amount, e.g. 0 plus 32768 gives 32768. The
					// two empty sends then run both send paths with no new data.
					tunnelConnection.WindowSize = tunnelConnection.WindowSize + addSpace;
					tunnelConnection.SendExtendedData(SBUtils.__Global.EmptyArray());
					tunnelConnection.SendData(SBUtils.__Global.EmptyArray());
				}
			}
			catch (Exception ex)
			{
                if (SBUtils.__Global.DefaultExceptionHandler(ex))
                {
                    throw;
                }

                DoError((int)(Errors.SSH_INVALID_PACKET));
                CloseByError((int)(TIdSSHDisconnectReasons.SSH_DISCONNECT_PROTOCOL_ERROR), "Invalid packet");
            }
		}
	}
}
