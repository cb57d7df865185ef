using System;
using System.Net.Sockets;

namespace SBPortKnock
{
	/// <summary>
	/// Port knocking: before a connection opens (or after it closes), touches a sequence of TCP
	/// ports on the server so that its firewall opens (or closes) the service port.
	/// </summary>
	public class TElPortKnock
	{
		public int[] OpenSequence = new int[0];
		public int[] CloseSequence = new int[0];
		/// <summary>Milliseconds given to each knock.</summary>
		public int Timeout = 500;

		public void Knock(string Address, bool Open)
		{
			foreach (int Port in Open ? OpenSequence : CloseSequence)
				using (TcpClient Client = new TcpClient())
				{
					try { Client.ConnectAsync(Address, Port).Wait(Timeout); }
					catch (AggregateException) { }
				}
		}
	}
}
