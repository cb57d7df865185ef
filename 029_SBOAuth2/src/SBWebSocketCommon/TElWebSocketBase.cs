using System;
using System.Collections;
using System.IO;
using SBUtils;

namespace SBWebSocketCommon
{
	/// <summary>
	/// One end of a WebSocket connection (RFC 6455) over an SSL/TLS connection object (Control):
	/// the frames received through DataReceived become messages (ProcessMsg: control frames are
	/// answered, data frames reported and reassembled), SendText/SendBinary/SendPing/Close write
	/// frames (masked when Mode is 0, the client; Mode 1 is the server). The side's class sends
	/// through its control (IntDoSend) and closes it (IntCloseControl).
	/// </summary>
	public class TElWebSocketBase : TSBDisposableBase
	{
		public class MetaClass
		{
			internal static readonly MetaClass fInstance = new MetaClass();
			public static MetaClass Instance { get { return fInstance; } }
			public virtual Type ActualType { get { return typeof(TElWebSocketBase); } }
			public virtual object @new() { return new TElWebSocketBase(); }
			public virtual object @new(SBSSLCommon.TElSSLClass Control) { return new TElWebSocketBase(Control); }
		}

		public virtual MetaClass GetMetaClass() { return MetaClass.fInstance; }

		protected internal SBSSLCommon.TElSSLClass FControl;
		protected internal int FMode;
		protected internal byte[] FInput = new byte[0];
		protected internal MemoryStream FFragments = new MemoryStream();
		protected internal int FFragmentOpCode = -1;
		protected internal bool FClosed;
		protected internal ArrayList FSubProtocols = new ArrayList();
		protected internal TElWebSocketSubProtocol FSubProtocol;
		protected internal long FMaxMessageSize = 16 * 1024 * 1024;
		protected internal TSBWSMsgReceivedEvent FOnMessageReceived;
		protected internal TSBWSTextDataEvent FOnTextData;
		protected internal TSBWSBinaryDataEvent FOnBinaryData;
		protected internal TSBWSPongEvent FOnPong;
		protected internal TSBWSCloseConnectionEvent FOnCloseConnection;
		protected internal TSBWSBeforeMsgSendEvent FOnBeforeMsgSend;

		public TElWebSocketBase() : base()
		{
		}

		public TElWebSocketBase(SBSSLCommon.TElSSLClass Control) : this()
		{
			FControl = Control;
		}

		/// <summary>Bytes received from the peer: every whole frame in them is processed.</summary>
		public void DataReceived(byte[] Buffer)
		{
			FInput = SBUtils.__Global.SBConcatArrays(FInput, Buffer ?? new byte[0]);
			while (!FClosed)
			{
				int n = FInput.Length;
				if (n < 2)
					return;
				int Pos = 2;
				long Len = FInput[1] & 0x7F;
				if (Len == 126)
				{
					if (n < 4) return;
					Len = (FInput[2] << 8) | FInput[3];
					Pos = 4;
				}
				else if (Len == 127)
				{
					if (n < 10) return;
					Len = 0;
					for (int i = 2; i < 10; i++)
						Len = (Len << 8) | FInput[i];
					Pos = 10;
				}
				bool Masked = (FInput[1] & 0x80) != 0;
				if (Len > FMaxMessageSize || Len < 0)
				{
					DoCloseConnection(false, 1009);
					return;
				}
				if (n < Pos + (Masked ? 4 : 0) + Len)
					return;
				TElWebSocketMessage Msg = new TElWebSocketMessage();
				Msg.Final = (FInput[0] & 0x80) != 0;
				Msg.OpCode = FInput[0] & 0x0F;
				Msg.Mask = Masked;
				byte[] Data = SBUtils.__Global.CloneArray(FInput, Pos + (Masked ? 4 : 0), (int)Len);
				if (Masked)
					for (int i = 0; i < Data.Length; i++)
						Data[i] ^= FInput[Pos + (i & 3)];
				Msg.Data = Data;
				FInput = SBUtils.__Global.CloneArray(FInput, Pos + (Masked ? 4 : 0) + (int)Len, n - Pos - (Masked ? 4 : 0) - (int)Len);
				ProcessMsg(Msg);
			}
		}

		/// <summary>
		/// One frame: ping is answered with pong, pong reported, close answered and reported;
		/// text and binary data (with its continuation frames) reported piece by piece and, when
		/// whole, as a message.
		/// </summary>
		protected virtual void ProcessMsg(TElWebSocketMessage Msg)
		{
			switch (Msg.OpCode)
			{
				case TElWebSocketMessage.opPing:
					SendFrame(TElWebSocketMessage.opPong, Msg.Data, true);
					return;
				case TElWebSocketMessage.opPong:
					if (FOnPong != null)
						FOnPong(this);
					return;
				case TElWebSocketMessage.opClose:
					int Code = Msg.Data.Length >= 2 ? (Msg.Data[0] << 8) | Msg.Data[1] : 1005;
					if (!FClosed)
						SendFrame(TElWebSocketMessage.opClose, SBUtils.__Global.CloneArray(Msg.Data, 0, Math.Min(2, Msg.Data.Length)), true);
					DoCloseConnection(true, Code);
					return;
				case TElWebSocketMessage.opText:
				case TElWebSocketMessage.opBinary:
				case TElWebSocketMessage.opContinuation:
					break;
				default:
					DoCloseConnection(false, 1002);
					return;
			}
			int Op = Msg.OpCode == TElWebSocketMessage.opContinuation ? FFragmentOpCode : Msg.OpCode;
			if (Op < 0 || Msg.OpCode != TElWebSocketMessage.opContinuation && FFragmentOpCode >= 0)
			{
				DoCloseConnection(false, 1002);
				return;
			}
			if (Op == TElWebSocketMessage.opText && FOnTextData != null)
				FOnTextData(this, System.Text.Encoding.UTF8.GetString(Msg.Data), Msg.Final);
			else if (Op == TElWebSocketMessage.opBinary && FOnBinaryData != null)
				FOnBinaryData(this, Msg.Data, Msg.Final);
			FFragments.Write(Msg.Data, 0, Msg.Data.Length);
			FFragmentOpCode = Msg.Final ? -1 : Op;
			if (!Msg.Final)
				return;
			TElWebSocketMessage Whole = new TElWebSocketMessage();
			Whole.OpCode = Op;
			Whole.Data = FFragments.ToArray();
			FFragments.SetLength(0);
			if (FSubProtocol != null)
				FSubProtocol.DoMsgReceived(Whole);
			if (FOnMessageReceived != null)
				FOnMessageReceived(this, Whole);
		}

		/// <summary>Writes one frame (masked by the client, RFC 6455 5.3).</summary>
		protected internal void SendFrame(int OpCode, byte[] Data, bool Final)
		{
			if (FClosed)
				return;
			TElWebSocketMessage Msg = new TElWebSocketMessage();
			Msg.OpCode = OpCode;
			Msg.Final = Final;
			Msg.Mask = FMode == 0;
			Msg.Data = Data;
			if (FOnBeforeMsgSend != null)
				FOnBeforeMsgSend(this, Msg);
			byte[] D = Msg.Data;
			MemoryStream S = new MemoryStream();
			S.WriteByte((byte)((Msg.Final ? 0x80 : 0) | (Msg.OpCode & 0x0F)));
			byte M = (byte)(Msg.Mask ? 0x80 : 0);
			if (D.Length < 126)
				S.WriteByte((byte)(M | D.Length));
			else if (D.Length < 65536)
				S.Write(new byte[] { (byte)(M | 126), (byte)(D.Length >> 8), (byte)D.Length }, 0, 3);
			else
			{
				S.WriteByte((byte)(M | 127));
				for (int i = 7; i >= 0; i--)
					S.WriteByte((byte)((long)D.Length >> (8 * i)));
			}
			if (Msg.Mask)
			{
				byte[] Key = new byte[4];
				SBRandom.__Global.SBRndGenerate(Key, 0, 4);
				S.Write(Key, 0, 4);
				D = SBUtils.__Global.CloneArray(D);
				for (int i = 0; i < D.Length; i++)
					D[i] ^= Key[i & 3];
			}
			S.Write(D, 0, D.Length);
			IntDoSend(S.ToArray());
		}

		public void SendText(string Text)
		{
			SendFrame(TElWebSocketMessage.opText, System.Text.Encoding.UTF8.GetBytes(Text ?? ""), true);
		}

		public void SendBinary(byte[] Data)
		{
			SendFrame(TElWebSocketMessage.opBinary, Data ?? new byte[0], true);
		}

		public void SendPing(byte[] Data)
		{
			SendFrame(TElWebSocketMessage.opPing, Data ?? new byte[0], true);
		}

		/// <summary>Sends a close frame with Code (1000: normal) and closes.</summary>
		public void Close(int Code)
		{
			SendFrame(TElWebSocketMessage.opClose, new byte[] { (byte)(Code >> 8), (byte)Code }, true);
			DoCloseConnection(false, Code);
		}

		protected internal void DoCloseConnection(bool Remote, int Code)
		{
			if (FClosed)
				return;
			if (!Remote && Code != 1000)
				SendFrame(TElWebSocketMessage.opClose, new byte[] { (byte)(Code >> 8), (byte)Code }, true);
			FClosed = true;
			if (FOnCloseConnection != null)
				FOnCloseConnection(this, Remote, Code);
			IntCloseControl(false);
		}

		protected virtual void IntDoSend(byte[] Buffer)
		{
			throw new EElWebSocketException("No connection to send through");
		}

		protected virtual void IntCloseControl(bool Silent)
		{
		}

		/// <summary>The sub-protocol offered or accepted that has the name (null: none).</summary>
		public TElWebSocketSubProtocol FindSubProtocol(string Name)
		{
			foreach (TElWebSocketSubProtocol p in FSubProtocols)
				if (string.Equals(p.Name, Name, StringComparison.OrdinalIgnoreCase))
					return p;
			return null;
		}

		public void AddSubProtocol(TElWebSocketSubProtocol SubProtocol)
		{
			SubProtocol.FOwner = this;
			FSubProtocols.Add(SubProtocol);
		}

		public int Mode { get { return FMode; } set { FMode = value; } }
		public SBSSLCommon.TElSSLClass Control { get { return FControl; } set { FControl = value; } }
		public bool Closed { get { return FClosed; } }
		/// <summary>The sub-protocol agreed in the opening handshake (null: none).</summary>
		public TElWebSocketSubProtocol SubProtocol { get { return FSubProtocol; } set { FSubProtocol = value; } }
		public int SubProtocolCount { get { return FSubProtocols.Count; } }
		public TElWebSocketSubProtocol get_SubProtocols(int Index) { return (TElWebSocketSubProtocol)FSubProtocols[Index]; }
		public long MaxMessageSize { get { return FMaxMessageSize; } set { FMaxMessageSize = value; } }

		public event TSBWSMsgReceivedEvent OnMessageReceived { add { FOnMessageReceived += value; } remove { FOnMessageReceived -= value; } }
		public event TSBWSTextDataEvent OnTextData { add { FOnTextData += value; } remove { FOnTextData -= value; } }
		public event TSBWSBinaryDataEvent OnBinaryData { add { FOnBinaryData += value; } remove { FOnBinaryData -= value; } }
		public event TSBWSPongEvent OnPong { add { FOnPong += value; } remove { FOnPong -= value; } }
		public event TSBWSCloseConnectionEvent OnCloseConnection { add { FOnCloseConnection += value; } remove { FOnCloseConnection -= value; } }
		public event TSBWSBeforeMsgSendEvent OnBeforeMsgSend { add { FOnBeforeMsgSend += value; } remove { FOnBeforeMsgSend -= value; } }
	}
}
