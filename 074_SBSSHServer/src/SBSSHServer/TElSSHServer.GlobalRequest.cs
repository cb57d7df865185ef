using System;
using SBUtils;

namespace SBSSHServer
{
	public partial class TElSSHServer
	{
		/// <summary>
		///   Parses global messages send from the client.
		/// </summary>
		/// <param name="Buffer"> Packet to parse. </param>
		/// <param name="Size"> Packet size. </param>
		protected internal void SSH2ParseClientGlobalRequest(byte[] Buffer, int Size)
		{
			string requestType = null;
			bool wantReply;
			string address = null;
			int port;
			int boundPort = 0;

			try
			{
				// SSH_MSG_GLOBAL_REQUEST
				// byte             SSH_MSG_GLOBAL_REQUEST
				// string           request name, in US-ASCII only
				// boolean          want reply
				// ....             request-specific data follows
				port = 0;
				// Set before parsing so that a failed read leaves a defined value.
				wantReply = false;
				bool result;
				try
				{
					requestType = SBUtils.__Global.StringOfBytes(SBSSHUtils.__Global.ReadBuffer(Buffer, 1, Size));
					// Offset is 1 + 4 + name length; this relies on the ASCII name having one byte
					// per character.
					wantReply = SBSSHUtils.__Global.ReadBoolean(Buffer, 5 + ((requestType != null)?requestType.Length : 0), Size);
					if ((requestType == "tcpip-forward") || (requestType == "cancel-tcpip-forward"))
					{
						address = SBUtils.__Global.StringOfBytes(SBSSHUtils.__Global.ReadBuffer(Buffer, 6 + ((requestType != null)?requestType.Length : 0), Size));
						// Example: "tcpip-forward" (13 bytes) with address "" puts the port at
						// offset 10 + 13 + 0 = 23.
						port = (int)(SBSSHUtils.__Global.ReadLength(Buffer, 10 + ((requestType != null)?requestType.Length : 0)  + ((address != null)?address.Length : 0), Size));
					}
					else if (requestType == "keep-alive@bitvise.com")
					{
						// The Bitvise keep-alive gets success with an empty payload, and the
						// OpenSSH keepalive gets failure; both replies are sent regardless of want
						// reply.
						SSH2SendRequestSuccess(SBUtils.__Global.EmptyArray());
					} 
					else if (requestType == "keepalive@openssh.com")
					{
						SSH2SendRequestFailure();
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
					return;
				}
			 
				if (requestType == "tcpip-forward")
				{
					result = DoServerForwardingRequest(address, port, ref boundPort);
					// The reply to a request for port 0 carries the port the server chose.
					if (wantReply && !result)
						SSH2SendRequestFailure();
					else if (wantReply)
						SSH2SendRequestSuccess(port == 0 ? SBUtils.__Global.GetBytes32((uint)(boundPort)) : SBUtils.__Global.EmptyArray());
					
				}
				else if (requestType == "cancel-tcpip-forward")
				{
					DoServerForwardingCancel(address, port);
				}
			}
			finally
			{
                SBUtils.__Global.ReleaseString(ref requestType);
                SBUtils.__Global.ReleaseString(ref address);
            }
		}
 	}
}
