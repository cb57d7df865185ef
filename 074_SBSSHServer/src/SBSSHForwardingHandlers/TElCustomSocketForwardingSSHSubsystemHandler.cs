using System;
using SBSSHCommon;
using SBSSHHandlers;

namespace SBSSHForwardingHandlers
{
	/// <summary>
	/// A subsystem handler that joins its channel to a network connection: it connects (or takes
	/// a connected socket), then carries what the channel brings to the socket and what the socket
	/// brings to the channel until either side closes. The descendants say how the socket is had.
	/// </summary>
	public class TElCustomSocketForwardingSSHSubsystemHandler : TElCustomSSHSubsystemHandler
	{
		protected int FTimeout = 60000;

		public TElCustomSocketForwardingSSHSubsystemHandler(TElSSHTunnelConnection Connection, bool Delayed) : base(Connection, Delayed)
		{
		}

		public TElCustomSocketForwardingSSHSubsystemHandler()
		{
		}

		protected virtual void SocketConnect()
		{
		}

		protected virtual void SocketDisconnect()
		{
		}

		protected virtual bool SocketReadable(int Timeout) => false;

		protected virtual bool SocketConnected() => false;

		protected virtual void SocketWrite(byte[] Buffer, int Offset, int Size)
		{
		}

		protected virtual int SocketRead(ref byte[] Buffer, int Size) => 0;

		public override TSBSSHSubsystemHandlerType HandlerType() => TSBSSHSubsystemHandlerType.shtSynchronous;

		protected override void Execute()
		{
			byte[] Buffer = new byte[32768];
			try
			{
				SocketConnect();
				while (!Terminated() && SocketConnected())
				{
					int Pending = ReceiveLength();
					if (Pending > 0)
					{
						byte[] Data = new byte[Pending];
						Pending = ReceiveData(ref Data, 0, Pending);
						SocketWrite(Data, 0, Pending);
						continue;
					}
					if (!Connected)
						break;
					if (SocketReadable(50))
					{
						int Read = SocketRead(ref Buffer, Buffer.Length);
						if (Read <= 0)
							break;
						SendData(Buffer, 0, Read);
					}
					else
						WaitForInputData(50);
				}
			}
			catch (Exception E)
			{
				if (SBUtils.__Global.DefaultExceptionHandler(E))
					throw;
			}
			finally
			{
				SocketDisconnect();
				Disconnect();
			}
		}

		/// <summary>Where the handler connects to.</summary>
		public string Host { get; set; } = "";
		public int Port { get; set; }
		public int Timeout { get => FTimeout; set => FTimeout = value; }
	}
}
