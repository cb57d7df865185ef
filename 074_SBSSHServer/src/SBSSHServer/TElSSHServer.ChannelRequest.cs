/*
 * Handles a client's channel request by reading the channel number, request type and want-reply
 * flag, then branching on the type to read its payload and ask a handler or the tunnel whether to
 * accept. Each branch only sets result, plus needCompleteSession for shell, exec and subsystem.
 * The shared tail sends success or failure when a reply was asked for, and only then fires the
 * matching open event and marks the session completed. A malformed field ends in a protocol-error
 * disconnect, and the finally block releases every buffer and string.
 */
using System;
using SBUtils;
using SBStringList;
using SBSSHTerm;

namespace SBSSHServer
{
	public partial class TElSSHServer
	{
		/// <summary>
		/// Offsets follow from byte 0 being the message type: the channel is at 1, the request-type
		/// length at 5 and its text at 9. Want-reply is at 9 plus that length and the payload at 10
		/// plus it. For "exec" (4 bytes), want-reply is at 13 and the command string at 14.
		/// </summary>
		protected internal void SSH2ParseClientChannelRequest(byte[] Buffer, int Size)
		{
			// byte          SSH_MSG_CHANNEL_REQUEST
			// uint32        recipient channel
			// string        request type
			uint channel;
			bool wantReply;
			byte[] requestType = null;
			byte[] val = null;
			int offset;
			bool reopenIfNeeded;
			string name = null;
			string val2 = null;
			string command = null;
			uint timeout;
			int cCol, rRow, wPixels, hPixels;
			TElSSHServerTunnelConnection tunnelConnection;
			// The channel type stays ctNone except for shell, exec and subsystem, so the
			// open-event dispatch at the end does nothing for other requests.
			TChannelType channelType = TChannelType.ctNone;
			byte[] termModes = null;

			try
			{
				try
				{
					channel = SBSSHUtils.__Global.ReadLength(Buffer, 1, Size);
					requestType = SBSSHUtils.__Global.ReadBuffer(Buffer, 5, Size);
					// A null request type counts as length 0, which puts the flag at offset 9.
					wantReply = SBSSHUtils.__Global.ReadBoolean(Buffer, 9 + ((requestType != null)?requestType.Length : 0), Size);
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

				// needCompleteSession becomes true only when a shell, exec or subsystem request
				// reaches its Before handler. It gates the open event and FSessionCompleted at the
				// end.
				bool needCompleteSession = false;
                bool result = false;
				tunnelConnection = null;
				if (SBUtils.__Global.CompareContent(requestType, SBSSHConstants.__Global.SSH_CONST_BUF_ENV))
				{
					offset = 10 + ((requestType != null)?requestType.Length : 0);
					try
					{
						val = SBSSHUtils.__Global.ReadBuffer(Buffer, offset, Size);
						name = DecodeString(val);
						// Name and value are consecutive SSH strings, so the value starts 4 bytes
						// (its length prefix) plus the name's length further on.
						offset += 4 + ((val != null)?val.Length : 0);
						val = SBSSHUtils.__Global.ReadBuffer(Buffer, offset, Size);
						val2 = DecodeString(val);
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
					if (tunnelConnection != null)
					{
						DoEnvironmentVariableReceived(tunnelConnection, name, val2);
					}
					
					// An env request counts as accepted even on an unknown channel; in that case
					// the reply step below disconnects instead of replying.
					result = true;
				}
				else if (SBUtils.__Global.CompareContent(requestType, SBSSHConstants.__Global.SSH_CONST_BUF_SHELL))
				{
					tunnelConnection = SSH2GetTunnelConnectionByLocalChannel(channel);
					result = false;
					channelType = TChannelType.ctShell;
					// A shell is allowed only on a channel whose session was requested and not yet
					// completed, and the Before handler's answer becomes the reply.
					if ((tunnelConnection != null) && (!tunnelConnection.FSessionCompleted) && (tunnelConnection.FSessionRequested))
					{
						needCompleteSession = true;
						result = DoBeforeOpenShell(tunnelConnection);
					}
					else if ((tunnelConnection != null) && tunnelConnection.FSessionCompleted)
					{
						// A second shell on a completed session is refused with a failure reply
						// rather than a disconnect.
						result = false;
					}
					else
					{
						// An unknown channel, or one without a requested session, disconnects
						// here, yet execution still reaches the shared reply step with result
						// false.
						CloseByError((int)(TIdSSHDisconnectReasons.SSH_DISCONNECT_PROTOCOL_ERROR),"Invalid channel ID");
					}
				}
				else if (SBUtils.__Global.CompareContent(requestType, SBSSHConstants.__Global.SSH_CONST_BUF_EXEC))
				{
					// byte           SSH_MSG_CHANNEL_REQUEST
					// uint32         recipient channel
					// string         "exec"
					// boolean        want reply
					// string         command
					offset = 10 + ((requestType != null)?requestType.Length : 0);
					try
					{
						val = SBSSHUtils.__Global.ReadBuffer(Buffer, offset, Size);
						command = DecodeString(val);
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
					channelType = TChannelType.ctCommand;
					// This uses the same gate as shell, but an unknown or unrequested channel only
					// yields failure, with no disconnect in this branch.
					if ((tunnelConnection != null) && (!tunnelConnection.FSessionCompleted) && (tunnelConnection.FSessionRequested))
					{
						needCompleteSession = true;
						result = DoBeforeOpenCommand(tunnelConnection, command);
					}
					else
					{
						result = false;
					}
				}
				else if (SBUtils.__Global.CompareContent(requestType, SBSSHConstants.__Global.SSH_CONST_BUF_SUBSYSTEM))
				{
					// byte           SSH_MSG_CHANNEL_REQUEST
					// uint32         recipient channel
					// string         "subsystem"
					// boolean        want reply
					// string         subsystem name
					try
					{
						val = SBSSHUtils.__Global.ReadBuffer(Buffer, 10+((requestType != null)?requestType.Length : 0), Size);
						command = DecodeString(val);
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
                    result = false;
                    if ((tunnelConnection != null) && (!tunnelConnection.FSessionCompleted) && (tunnelConnection.FSessionRequested))
					{
						channelType = TChannelType.ctSubsystem;
						// The subsystem name must appear in FAllowedSubsystems before the handler
						// is asked; an unlisted name is refused without calling it.
						if (FAllowedSubsystems.IndexOf(command) >= 0)
						{
                            needCompleteSession = true;
                            result = DoBeforeOpenSubsystem(tunnelConnection, command);
                        }
						else
						{
							result = false;
						}
					}
				}
				else if (SBUtils.__Global.CompareContent(requestType, SBSSHConstants.__Global.SSH_CONST_BUF_WINDOW_CHANGE))
				{
					offset = 10 + ((requestType != null)?requestType.Length : 0);
					try
					{
						// Four uint32 fields follow at 4-byte steps: columns, rows, pixel width
						// and pixel height, each cast to int.
						cCol = (int)(SBSSHUtils.__Global.ReadLength(Buffer, offset, Size));
						rRow = (int)(SBSSHUtils.__Global.ReadLength(Buffer, offset + 4, Size));
						wPixels = (int)(SBSSHUtils.__Global.ReadLength(Buffer, offset + 8, Size));
						hPixels = (int)(SBSSHUtils.__Global.ReadLength(Buffer, offset + 12, Size));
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
                    if (tunnelConnection != null)
                    {
                        tunnelConnection.DoWindowChanged(cCol, rRow, wPixels, hPixels);
                    }
                    // A window-change never gets a reply, whatever the client set, and counts as
                    // accepted.
                    wantReply = false;
                    result = true;
                }
                else if (SBUtils.__Global.CompareContent(requestType, SBSSHConstants.__Global.SSH_CONST_BUF_SIGNAL))
				{
					offset = 10 + ((requestType != null)?requestType.Length : 0);
                    try
                    {
                        // A signal that asks for a reply triggers a disconnect, but the signal
                        // name is still read and the rest of the method still runs.
                        if (wantReply)
                        {
                            CloseByError((int)(TIdSSHDisconnectReasons.SSH_DISCONNECT_PROTOCOL_ERROR), "Received SIGNAL Buggy Server Signal message (possibly from SSH Secure Shell for Windows)");
                        }
						val = SBSSHUtils.__Global.ReadBuffer(Buffer, offset, Size);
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
				 
					// The result depends only on whether the channel exists.
					tunnelConnection = SSH2GetTunnelConnectionByLocalChannel(channel);
					if (tunnelConnection != null)
					{
						result = true;
					}
					else
					{
						result = false;
					}
				}
				else if (SBUtils.__Global.CompareContent(requestType, SBSSHConstants.__Global.SSH_CONST_BUF_X11_REQ))
				{
					offset = 10 + ((requestType != null)?requestType.Length : 0);
					try
					{
						// After the leading boolean come two SSH strings and a uint32; the offset
						// advances by 4 plus each string's length.
						reopenIfNeeded = SBSSHUtils.__Global.ReadBoolean(Buffer, offset, Size);
						offset++;
						
						name = SBSSHUtils.__Global.ReadString(Buffer, offset, Size);
						offset += 4 + ((name != null)?name.Length : 0);
						val2 = SBSSHUtils.__Global.ReadString(Buffer, offset, Size);
						offset += 4 + ((val2 != null)?val2.Length : 0);
						timeout = SBSSHUtils.__Global.ReadLength(Buffer, offset, Size);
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
                    // X11 requests skip the channel lookup and the session checks, so the handler
                    // alone decides the reply.
                    result = DoX11ForwardingRequest(reopenIfNeeded, name, val2, (int)(timeout));
				}
				else if (SBUtils.__Global.CompareContent(requestType, SBSSHConstants.__Global.SSH_CONST_BUF_KEEPALIVE))
				{
					// Keepalive requests are always refused, which sends a failure reply when one
					// is wanted.
					result = false;
				}
				else if (SBUtils.__Global.CompareContent(requestType, SBSSHConstants.__Global.SSH_CONST_BUF_PTY_REQ))
				{
					// byte           SSH_MSG_CHANNEL_REQUEST
					// uint32         recipient channel
					// string         "pty-req"
					// boolean        want_reply
					// string         TERM environment variable value (e.g., vt100)
					// uint32         terminal width, characters (e.g., 80)
					// uint32         terminal height, rows (e.g., 24)
					// uint32         terminal width, pixels (e.g., 640)
					// uint32         terminal height, pixels (e.g., 480)
					// string         encoded terminal modes
					offset = 10 + ((requestType != null)?requestType.Length : 0);
					try
					{
						val = SBSSHUtils.__Global.ReadBuffer(Buffer, offset, Size);
						offset += 4 + ((val != null)?val.Length : 0);
						
						cCol = (int)(SBSSHUtils.__Global.ReadLength(Buffer, offset, Size));
						rRow = (int)(SBSSHUtils.__Global.ReadLength(Buffer, offset + 4, Size));
						wPixels = (int)(SBSSHUtils.__Global.ReadLength(Buffer, offset + 8, Size));
						hPixels = (int)(SBSSHUtils.__Global.ReadLength(Buffer, offset + 12, Size));
						// The TERM string is followed by 16 bytes of dimensions and then the modes
						// string. For example, "vt100" at offset o puts the dimensions at o+9 and
						// the modes at o+25.
						offset += 16;
						termModes = SBSSHUtils.__Global.ReadBuffer(Buffer, offset, Size);

						// Modes and sizes are written into the server-wide FTermInfo before the
						// channel is checked, so this happens even when the request is later
						// refused.
						SSH2DecodePtyModes(termModes, FTermInfo);
						FTermInfo.Cols = cCol;
						FTermInfo.Rows = rRow;
						FTermInfo.Width = wPixels;
						FTermInfo.Height = hPixels;
						FTermInfo.TerminalType = SBUtils.__Global.StringOfBytes(val);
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
					// A pty is granted only on a channel whose session was requested; unlike
					// shell, completion of the session is not checked.
					if ((tunnelConnection != null) && (tunnelConnection.FSessionRequested))
					{
						result = DoTerminalRequest(tunnelConnection, FTermInfo);
					}
					else
					{
						result = false;
					}
				}
				else
				{
					result = false;
				}

				if (wantReply)
				{
					// The channel is looked up again because the X11, keepalive and unknown-type
					// branches never set tunnelConnection.
					tunnelConnection = SSH2GetTunnelConnectionByLocalChannel(channel);
					if (tunnelConnection != null)
					{
						if (result)
						{
							SSH2SendChannelSuccess(tunnelConnection.RemoteChannel);
						}
						else
						{
							SSH2SendChannelFailure(tunnelConnection.RemoteChannel);
						}
					}
					else
					{
						// A reply for an unknown channel has nowhere to go, so the connection is
						// closed instead.
						DoError((int)(Errors.SSH_INVALID_CHANNEL_ID));
						CloseByError((int)(TIdSSHDisconnectReasons.SSH_DISCONNECT_PROTOCOL_ERROR), "Invalid packet");
					}
				}

				// Open events fire only after the success reply has been sent. FSessionCompleted
				// is set even with no handler attached, so each channel starts at most one shell,
				// exec or subsystem.
				if (needCompleteSession && (tunnelConnection != null) && result)
				{
					if (channelType == TChannelType.ctShell && FOnOpenShell != null)
					{
						FOnOpenShell(this, tunnelConnection);
					}
					else if (channelType == TChannelType.ctCommand && FOnOpenCommand != null)
					{
						FOnOpenCommand(this, tunnelConnection, command);
					}
					else if (channelType == TChannelType.ctSubsystem && FOnOpenSubsystem != null)
					{
						FOnOpenSubsystem(this, tunnelConnection, command);
					}

					tunnelConnection.FSessionCompleted = true;
				}
			}
			finally
			{
                // This runs on every exit, including the early returns after a malformed field.
                SBUtils.__Global.ReleaseArray(ref requestType);
                SBUtils.__Global.ReleaseArray(ref val);
                SBUtils.__Global.ReleaseString(ref name);
                SBUtils.__Global.ReleaseString(ref val2);
                SBUtils.__Global.ReleaseString(ref command);
                SBUtils.__Global.ReleaseArray(ref termModes);
            }
		}
	}
}
