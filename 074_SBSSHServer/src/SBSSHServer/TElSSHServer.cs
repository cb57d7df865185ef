/*
 * Handles a client's refusal of a channel the server tried to open. It reads the channel number
 * and skips the reason code, then passes a non-empty description to DoDataDebug. It tells
 * OnServerForwardingFailed about the tunnel's Data and removes the tunnel from FChannels. An
 * unknown channel or a malformed packet ends in a protocol-error disconnect.
 */
using System;
using SBUtils;

namespace SBSSHServer
{
	public partial class TElSSHServer
	{
		/// <summary>
		///   Parses channel open failure request.
		/// </summary>
		/// <param name="Buffer"> Packet to parse. </param>
		/// <param name="Size"> Packet size. </param>
		protected internal void SSH2ParseClientChannelOpenFailure(byte[] Buffer, int Size)
		{
			uint channel;
			byte[] description = null;
			try
			{
				// SSH_MSG_CHANNEL_OPEN_FAILURE
				// byte            SSH_MSG_CHANNEL_OPEN_FAILURE
				// uint32          recipient channel
				// uint32          reason code
				// string          description, ISO-10646 UTF-8 [RFC2279]
				// string          language tag [RFC3066]
				channel = SBSSHUtils.__Global.ReadLength(Buffer, 1, Size);
				// The reason code is read but its value is not kept.
				SBSSHUtils.__Global.ReadLength(Buffer, 5, Size); // reasonCode
				// The description string starts at offset 9, after the type byte and two uint32
				// fields.
				description = SBSSHUtils.__Global.ReadBuffer(Buffer, 9, Size);
				if (((description != null)?description.Length : 0) > 0)
				{
					DoDataDebug(description);
				}

				TElSSHServerTunnelConnection tunnelConnection = SSH2GetTunnelConnectionByLocalChannel(channel);
				if (tunnelConnection != null)
				{
					if (FOnServerForwardingFailed != null)
					{
						FOnServerForwardingFailed(this, tunnelConnection.Data);
					}
					
					FChannels.Remove(tunnelConnection);
					// A locked connection is only marked dirty here instead of being freed; an
					// unlocked one is freed at once.
					if (tunnelConnection.FLockFlag)
					{
						tunnelConnection.FDirtyFlag = true;
					}
					else
					{
                        object tempObject0 = tunnelConnection;
                        SBUtils.__Global.FreeAndNil(ref tempObject0);
                        tunnelConnection = (TElSSHServerTunnelConnection)(tempObject0);
					}
				}
				else
				{
					DoError((int)(Errors.SSH_INVALID_PACKET));
					CloseByError((int)(TIdSSHDisconnectReasons.SSH_DISCONNECT_PROTOCOL_ERROR), "Invalid packet");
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
            finally
            {
                SBUtils.__Global.ReleaseArray(ref  description);
            }
		}
	}
}
