using System;
using System.Collections;
using System.Threading;

namespace SBSSHCommon
{
	/// <summary>
	/// The connection protocol (RFC 4254) shared by the client and the server: the channel
	/// table, the windows and the channel messages.
	/// </summary>
	public abstract partial class TElSSHClass
	{
		public const int SSH_MSG_GLOBAL_REQUEST = 80, SSH_MSG_REQUEST_SUCCESS = 81, SSH_MSG_REQUEST_FAILURE = 82,
			SSH_MSG_CHANNEL_OPEN = 90, SSH_MSG_CHANNEL_OPEN_CONFIRMATION = 91, SSH_MSG_CHANNEL_OPEN_FAILURE = 92,
			SSH_MSG_CHANNEL_WINDOW_ADJUST = 93, SSH_MSG_CHANNEL_DATA = 94, SSH_MSG_CHANNEL_EXTENDED_DATA = 95,
			SSH_MSG_CHANNEL_EOF = 96, SSH_MSG_CHANNEL_CLOSE = 97, SSH_MSG_CHANNEL_REQUEST = 98,
			SSH_MSG_CHANNEL_SUCCESS = 99, SSH_MSG_CHANNEL_FAILURE = 100;

		protected const int SSH_WINDOW_SIZE = 2097152, SSH_MAX_PACKET = 32768;

		protected ArrayList FChannels = new ArrayList();
		protected int FNextChannel;

		protected TElSSHTunnelConnection SSH2GetTunnelConnectionByLocalChannel(int Channel)
		{
			lock (FChannels)
				foreach (TElSSHTunnelConnection C in FChannels)
					if (C.FLocalChannel == Channel)
						return C;
			return null;
		}

		/// <summary>
		/// Enters Conn in the channel table under a new local number.
		/// </summary>
		protected void SSH2CreateChannel(TElSSHTunnelConnection Conn, TElCustomSSHTunnel Tunnel)
		{
			lock (FChannels)
			{
				Conn.FLocalChannel = FNextChannel++;
				Conn.FParent = this;
				Conn.FTunnel = Tunnel;
				Conn.FLocalWindowSize = SSH_WINDOW_SIZE;
				FChannels.Add(Conn);
			}
		}

		/// <summary>
		/// Opens a channel of Tunnel's kind; the descendant knows the kinds it opens.
		/// </summary>
		protected internal abstract void ConnectTunnel(TElCustomSSHTunnel Tunnel, object Data = null, TElCustomSSHTunnelParams Params = null);

		/// <summary>
		/// Ends what opening Tunnel set up beside its channels (a remote port forward's binding).
		/// </summary>
		protected internal virtual void CancelTunnel(TElCustomSSHTunnel Tunnel)
		{
		}

		protected internal void SendChannelData(TElSSHTunnelConnection Conn, byte[] Buffer, int DataType)
		{
			int Pos = 0;
			while (Pos < Buffer.Length)
			{
				int Chunk;
				lock (Conn.FWindowLock)
				{
					while (Conn.FWindowSize <= 0 && FActive && !Conn.FRemoteChannelClosed)
						Monitor.Wait(Conn.FWindowLock, 1000);
					if (!FActive || Conn.FRemoteChannelClosed)
						return;
					Chunk = Math.Min(Math.Min(Buffer.Length - Pos, Conn.FWindowSize), Math.Min(Conn.FMaxPacketSize, SSH_MAX_PACKET));
					Conn.FWindowSize -= Chunk;
				}
				byte[] Part = new byte[Chunk];
				Array.Copy(Buffer, Pos, Part, 0, Chunk);
				if (DataType < 0)
					SendMessage(SSH_MSG_CHANNEL_DATA, U32(Conn.FRemoteChannel), Str(Part));
				else
					SendMessage(SSH_MSG_CHANNEL_EXTENDED_DATA, U32(Conn.FRemoteChannel), U32(DataType), Str(Part));
				Pos += Chunk;
			}
		}

		/// <summary>
		/// EOF and CLOSE of a channel are sent under its lock: a handler's thread and the thread that
		/// answers the peer's CLOSE send one CLOSE between them, and no EOF after it.
		/// </summary>
		protected internal void SendChannelEOF(TElSSHTunnelConnection Conn)
		{
			lock (Conn.FWindowLock)
			{
				if (Conn.FEOFSent || Conn.FLocalChannelClosed)
					return;
				Conn.FEOFSent = true;
				SendMessage(SSH_MSG_CHANNEL_EOF, U32(Conn.FRemoteChannel));
			}
		}

		protected internal void SendChannelExitStatus(TElSSHTunnelConnection Conn, int ExitStatus)
		{
			if (!Conn.FLocalChannelClosed && FActive)
				SendMessage(SSH_MSG_CHANNEL_REQUEST, U32(Conn.FRemoteChannel), Str("exit-status"), Bool(false), U32(ExitStatus));
		}

		protected internal void CloseChannel(TElSSHTunnelConnection Conn)
		{
			lock (Conn.FWindowLock)
			{
				if (Conn.FLocalChannelClosed || !FActive)
					return;
				Conn.FLocalChannelClosed = true;
				SendMessage(SSH_MSG_CHANNEL_CLOSE, U32(Conn.FRemoteChannel));
			}
			if (Conn.FRemoteChannelClosed)
				ChannelClosed(Conn);
		}

		protected void ChannelClosed(TElSSHTunnelConnection Conn)
		{
			lock (FChannels)
				FChannels.Remove(Conn);
			Conn.DoClose(Conn.FCloseType);
			Conn.FTunnel?.DoClose(Conn);
		}

		/// <summary>
		/// Closes every channel left when the connection ends.
		/// </summary>
		protected void CloseAllChannels()
		{
			object[] Conns;
			lock (FChannels)
				Conns = FChannels.ToArray();
			foreach (TElSSHTunnelConnection C in Conns)
			{
				C.FRemoteChannelClosed = true;
				lock (C.FWindowLock)
					Monitor.PulseAll(C.FWindowLock);
				ChannelClosed(C);
			}
		}

		/// <summary>
		/// Handles the messages of an open channel; false for other messages.
		/// </summary>
		protected bool HandleChannelMessage(byte[] Payload)
		{
			int Type = Payload[0];
			if (Type < SSH_MSG_CHANNEL_WINDOW_ADJUST || Type > SSH_MSG_CHANNEL_FAILURE)
				return false;
			var R = new TElSSHMessageReader(Payload, 1);
			TElSSHTunnelConnection Conn = SSH2GetTunnelConnectionByLocalChannel((int)R.UInt32());
			if (Conn == null)
			{
				CloseByError(2, SBSSHCommon.Unit.SDisconnectInvalidChannelID);
				return true;
			}
			switch (Type)
			{
				case SSH_MSG_CHANNEL_WINDOW_ADJUST:
					lock (Conn.FWindowLock)
					{
						Conn.FWindowSize += (int)R.UInt32();
						Monitor.PulseAll(Conn.FWindowLock);
					}
					break;
				case SSH_MSG_CHANNEL_DATA:
				case SSH_MSG_CHANNEL_EXTENDED_DATA:
					{
						bool Extended = Type == SSH_MSG_CHANNEL_EXTENDED_DATA;
						if (Extended)
							R.UInt32();
						byte[] Data = R.Bytes();
						Conn.FLocalWindowSize -= Data.Length;
						if (Conn.FLocalWindowSize < SSH_WINDOW_SIZE / 2)
						{
							SendMessage(SSH_MSG_CHANNEL_WINDOW_ADJUST, U32(Conn.FRemoteChannel), U32(SSH_WINDOW_SIZE - Conn.FLocalWindowSize));
							Conn.FLocalWindowSize = SSH_WINDOW_SIZE;
						}
						if (Extended)
							Conn.DoExtendedData(Data);
						else
							Conn.DoData(Data);
						ChannelDataReceived(Conn, Data, Extended);
					}
					break;
				case SSH_MSG_CHANNEL_EOF:
					if (Conn.DoEOF())
						CloseChannel(Conn);
					break;
				case SSH_MSG_CHANNEL_CLOSE:
					lock (Conn.FWindowLock)
					{
						Conn.FRemoteChannelClosed = true;
						Monitor.PulseAll(Conn.FWindowLock);
						if (!Conn.FLocalChannelClosed)
						{
							Conn.FLocalChannelClosed = true;
							SendMessage(SSH_MSG_CHANNEL_CLOSE, U32(Conn.FRemoteChannel));
						}
					}
					ChannelClosed(Conn);
					break;
				case SSH_MSG_CHANNEL_REQUEST:
					{
						string Request = R.String();
						bool WantReply = R.Boolean();
						bool Ok = ChannelRequestReceived(Conn, Request, R);
						if (WantReply)
							SendMessage(Ok ? SSH_MSG_CHANNEL_SUCCESS : SSH_MSG_CHANNEL_FAILURE, U32(Conn.FRemoteChannel));
					}
					break;
				default:
					ChannelRequestAnswered(Conn, Type == SSH_MSG_CHANNEL_SUCCESS);
					break;
			}
			return true;
		}

		protected virtual void ChannelDataReceived(TElSSHTunnelConnection Conn, byte[] Data, bool Extended)
		{
		}

		/// <summary>
		/// A request of the peer on an open channel (exit-status, exec, pty-req...); true accepts it.
		/// </summary>
		protected virtual bool ChannelRequestReceived(TElSSHTunnelConnection Conn, string Request, TElSSHMessageReader R)
		{
			if (Request == "exit-status")
			{
				Conn.FExitStatus = (int)R.UInt32();
				Conn.FCloseType = TSSHCloseType.ctReturn;
				return true;
			}
			if (Request == "exit-signal")
			{
				Conn.FExitSignal = R.String();
				Conn.FCloseType = TSSHCloseType.ctSignal;
				return true;
			}
			return false;
		}

		protected virtual void ChannelRequestAnswered(TElSSHTunnelConnection Conn, bool Success)
		{
		}
	}
}
