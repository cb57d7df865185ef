using System;
using SBUtils;

namespace SBWebSocketCommon
{
	/// <summary>
	/// One WebSocket frame (RFC 6455): its opcode, FIN and mask bits, and its (unmasked) payload.
	/// </summary>
	public class TElWebSocketMessage : TSBDisposableBase
	{
		public const int opContinuation = 0;
		public const int opText = 1;
		public const int opBinary = 2;
		public const int opClose = 8;
		public const int opPing = 9;
		public const int opPong = 10;

		protected internal int FOpCode;
		protected internal bool FFinal = true;
		protected internal bool FMask;
		protected internal byte[] FData = new byte[0];

		public int OpCode { get { return FOpCode; } set { FOpCode = value; } }
		public bool Final { get { return FFinal; } set { FFinal = value; } }
		public bool Mask { get { return FMask; } set { FMask = value; } }
		public byte[] Data { get { return FData; } set { FData = value ?? new byte[0]; } }

		public TSBMsgType MsgType
		{
			get { return FOpCode == opText ? TSBMsgType.wmtText : FOpCode == opBinary ? TSBMsgType.wmtBinary : TSBMsgType.wmtNone; }
		}

		public string Text
		{
			get { return System.Text.Encoding.UTF8.GetString(FData); }
			set { FData = System.Text.Encoding.UTF8.GetBytes(value ?? ""); }
		}
	}
}
