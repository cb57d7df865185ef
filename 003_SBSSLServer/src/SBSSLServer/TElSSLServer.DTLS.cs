using System;
using SBUtils;
using SBSSLCommon;

namespace SBSSLServer
{
	/// <summary>
	/// The server's part of the DTLS layer: its records of a flight, its transcript of them,
	/// and the fragments it receives.
	/// </summary>
	public partial class TElSSLServer
	{
		protected internal override int DTLSWriteEpoch()
		{
			return FTLS1ServerEpoch;
		}

		protected internal override void DTLSSendRecord(int ContentType, byte[] Data, int Epoch)
		{
			if (Epoch == 0)
				TLS1SendOnRecordLayer(ContentType, Data, Epoch);
			else
				TLS1SendEncrypted((byte)ContentType, Data, Epoch);
		}

		/// <summary>
		/// Outgoing messages join the transcript as TLS1SendOnHandshakeLayer adds them (but the
		/// HelloVerifyRequest, RFC 6347 4.2.1).
		/// </summary>
		protected internal override void DTLSAddToHandshakeHash(int HandshakeType, byte[] Message)
		{
			if (HandshakeType == 0 || HandshakeType == 3 || HandshakeType == 20 && !FRenegotiating && !FStatelessRenegotiating)
				return;
			int From = (Options & 2) == 2 ? 12 : 0;
			FHandshakeMD5.Update(Message, From, Message.Length - From);
			FHandshakeSHA1.Update(Message, From, Message.Length - From);
			AddToHandshakeBuffer(Message, From, Message.Length - From);
		}

		/// <summary>The handshake fragments of a DTLS record; a complete flight is then processed.</summary>
		protected internal void DTLSParseOnHandshakeLayer(byte[] Buffer, int StartIndex, int Size)
		{
			if (!DTLSAddIncomingFragments(Buffer, StartIndex, Size))
				return;
			DTLSAttemptProcessFlight();
		}
	}
}
