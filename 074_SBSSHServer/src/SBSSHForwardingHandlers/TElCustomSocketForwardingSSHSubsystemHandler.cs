using System;
using SBSSHCommon;
using SBSSHHandlers;

namespace SBSSHForwardingHandlers
{
	/// <summary>
	/// A subsystem handler that joins its channel to a network connection: it connects (or takes
	/// a connected socket), then carries what the channel brings to the socket and what the socket
	/// brings to the channel; after one side's end (EOF) the other direction goes on until it ends
	/// too. The descendants say how the socket is had.
	/// </summary>
	public class TElCustomSocketForwardingSSHSubsystemHandler : TElCustomSSHSubsystemHandler
	{
		protected int FTimeout = 60000;
		/// <summary>The peer has sent EOF: the channel stays open for what the socket still brings.</summary>
		protected volatile bool FEOFReceived;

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

		/// <summary>Ends the socket's sending half; reading goes on.</summary>
		protected virtual void SocketShutdown()
		{
		}

		protected override void Initialize()
		{
			base.Initialize();
			OnEOF += (object Sender, ref bool CloseChannel) => { CloseChannel = false; FEOFReceived = true; };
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
			bool SocketEnded = false, Shut = false;
			try
			{
				SocketConnect();
				while (!Terminated() && SocketConnected())
				{
					bool EOF = FEOFReceived;
					int Pending = ReceiveLength();
					if (Pending > 0)
					{
						byte[] Data = new byte[Pending];
						Pending = ReceiveData(ref Data, 0, Pending);
						SocketWrite(Data, 0, Pending);
						continue;
					}
					if (!Connected || EOF && SocketEnded)
						break;
					// the peer's data before its EOF is all written: the socket's sending half ends
					if (EOF && !Shut)
					{
						SocketShutdown();
						Shut = true;
					}
					if (!SocketEnded && SocketReadable(50))
					{
						int Read = SocketRead(ref Buffer, Buffer.Length);
						// the socket's end goes to the peer as EOF; the peer's data still goes to the socket
						if (SocketEnded = Read <= 0)
							Connection?.SendEOF();
						else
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
