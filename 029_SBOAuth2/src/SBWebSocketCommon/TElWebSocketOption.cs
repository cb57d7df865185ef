using System;
using SBUtils;

namespace SBWebSocketCommon
{
	/// <summary>
	/// Something the two ends of a WebSocket agree on in the opening handshake (a sub-protocol
	/// of Sec-WebSocket-Protocol): its name and the priority it has among the offered ones
	/// (highest first).
	/// </summary>
	public class TElWebSocketOption : TSBDisposableBase
	{
		protected internal string FName = "";
		protected internal int FPriority;

		public TElWebSocketOption() : base() { }

		public TElWebSocketOption(int APriority) : base()
		{
			FPriority = APriority;
		}

		public virtual void Assign(TElWebSocketOption Source)
		{
			FName = Source.FName;
			FPriority = Source.FPriority;
		}

		public string Name { get { return FName; } set { FName = value ?? ""; } }
		public int Priority { get { return FPriority; } set { FPriority = value; } }
	}
}
