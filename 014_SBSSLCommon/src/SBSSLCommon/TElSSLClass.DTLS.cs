using System;
using System.Collections;
using SBUtils;

namespace SBSSLCommon
{
	/// <summary>
	/// The DTLS handshake layer (RFC 6347 4.2): outgoing flights (handshake messages with
	/// 12-byte headers, fragmented to the datagram size, retransmitted on the timer until the
	/// peer's next flight), incoming fragments gathered by message, and the replay window of the
	/// records of the current and the previous epoch.
	/// </summary>
	public partial class TElSSLClass
	{
		protected internal ArrayList FDTLSFlight = new ArrayList();
		protected internal ArrayList FDTLSIncomingFlight = new ArrayList();
		protected internal int FDTLSNextReceiveSeq;
		protected internal long FDTLSWindowTop = -1;
		protected internal ulong FDTLSWindow;
		protected internal long FDTLSSavedWindowTop = -1;
		protected internal ulong FDTLSSavedWindow;

		protected internal void DTLSOpen()
		{
			FDTLSFlight.Clear();
			FDTLSIncomingFlight.Clear();
			FDTLSHandshakeMessageSeq = 0;
			FDTLSNextReceiveSeq = 0;
			DTLSResetPacketWindow();
			DTLSSavePacketWindow();
			if (FDTLSRetransmissionTimer == null && FUseRetransmissionTimer && RetransmissionTimerNeeded())
			{
				FDTLSRetransmissionTimer = new TElSSLRetransmissionTimer();
				FDTLSRetransmissionTimer.OnTimer += DTLSHandleTimer;
			}
			if (FDTLSRetransmissionTimer != null)
				FDTLSRetransmissionTimer.Interval = FTimerValue;
		}

		/// <summary>The epoch the side writes in now.</summary>
		protected internal virtual int DTLSWriteEpoch()
		{
			return 0;
		}

		/// <summary>Sends one record of a flight (the side knows its keys and sequence numbers).</summary>
		protected internal virtual void DTLSSendRecord(int ContentType, byte[] Data, int Epoch)
		{
			throw new ESecureBlackboxError(ERROR_SSL_INTERNAL, "DTLS records are not written by this side");
		}

		/// <summary>Adds an outgoing handshake message (canonical form) to the transcript as the side keeps it.</summary>
		protected internal virtual void DTLSAddToHandshakeHash(int HandshakeType, byte[] Message)
		{
		}

		/// <summary>Starts a new outgoing flight (the previous one is acknowledged).</summary>
		protected internal void DTLSInitFlight()
		{
			FDTLSFlight.Clear();
		}

		/// <summary>A handshake message for the current flight, with the next message_seq.</summary>
		protected internal void DTLSScheduleHandshakeMessage(int HandshakeType, byte[] Buffer, int StartIndex, int Size)
		{
			byte[] Hdr = new byte[12];
			Hdr[0] = (byte)HandshakeType;
			__Global.TLS1PutInt(Hdr, 1, Size, 3);
			__Global.TLS1PutInt(Hdr, 4, FDTLSHandshakeMessageSeq, 2);
			__Global.TLS1PutInt(Hdr, 9, Size, 3);
			TElDTLSFlightItem Item = new TElDTLSFlightItem(TSSL3ContentType.ctHandshake, Hdr, 0, 12, Buffer, StartIndex, Size, DTLSWriteEpoch());
			DTLSAddToHandshakeHash(HandshakeType, Item.Data);
			FDTLSFlight.Add(Item);
			DTLSIncHandshakeMessageSeq();
		}

		/// <summary>Sends the flight: each message in fragments that fit DatagramSize; starts the timer.</summary>
		protected internal void DTLSFlushFlight()
		{
			DTLSSendFlight();
			if (FDTLSRetransmissionTimer != null && FDTLSFlight.Count > 0)
			{
				FDTLSRetransmissionTimer.Stop();
				FDTLSRetransmissionTimer.Start();
			}
		}

		protected internal void DTLSSendFlight()
		{
			int Max = Math.Max(FDatagramSize - 13 - 64 - 12, 64);
			foreach (TElDTLSFlightItem Item in FDTLSFlight.ToArray())
			{
				if (Item.ContentType == TSSL3ContentType.ctChangeCipherSpec)
				{
					DTLSSendRecord(20, Item.Data, Item.Epoch);
					continue;
				}
				byte[] M = Item.Data;
				int Len = M.Length - 12;
				for (int Ofs = 0; Ofs < Len || Ofs == 0; Ofs += Max)
				{
					int n = Math.Min(Max, Len - Ofs);
					byte[] F = new byte[12 + n];
					Array.Copy(M, 0, F, 0, 6);
					__Global.TLS1PutInt(F, 6, Ofs, 3);
					__Global.TLS1PutInt(F, 9, n, 3);
					Array.Copy(M, 12 + Ofs, F, 12, n);
					DTLSSendRecord(22, F, Item.Epoch);
					if (Len == 0)
						break;
				}
			}
		}

		void DTLSHandleTimer(object Sender)
		{
			lock (this)
			{
				if (FClosing || FActive && !FUseDTLS)
					return;
				if (FAutoAdjustTimerValue && FDTLSRetransmissionTimer.Interval < 60000)
					FDTLSRetransmissionTimer.Interval *= 2;
				DTLSSendFlight();
				FDTLSRetransmissionTimer.Stop();
				FDTLSRetransmissionTimer.Start();
			}
		}

		protected internal void DTLSStopRetransmissionTimer()
		{
			if (FDTLSRetransmissionTimer != null)
				FDTLSRetransmissionTimer.Stop();
		}

		/// <summary>The peer's flight has been processed: its messages are done with.</summary>
		protected internal void DTLSCompleteFlight()
		{
			foreach (TElDTLSFlightItem Item in FDTLSIncomingFlight)
				if (Item.ContentType == TSSL3ContentType.ctHandshake && Item.MessageSeq >= FDTLSNextReceiveSeq)
					FDTLSNextReceiveSeq = Item.MessageSeq + 1;
			FDTLSIncomingFlight.Clear();
		}

		/// <summary>
		/// The handshake fragments of a record into the incoming flight; a message the peer sends
		/// again from an earlier flight means it lacks ours, which is sent again. False when the
		/// record is malformed.
		/// </summary>
		protected internal bool DTLSAddIncomingFragments(byte[] Buffer, int StartIndex, int Size)
		{
			int Pos = StartIndex, End = StartIndex + Size;
			bool Old = false;
			while (Pos + 12 <= End)
			{
				int Type = Buffer[Pos];
				int Len = (Buffer[Pos + 1] << 16) | (Buffer[Pos + 2] << 8) | Buffer[Pos + 3];
				int Seq = (Buffer[Pos + 4] << 8) | Buffer[Pos + 5];
				int Ofs = (Buffer[Pos + 6] << 16) | (Buffer[Pos + 7] << 8) | Buffer[Pos + 8];
				int FLen = (Buffer[Pos + 9] << 16) | (Buffer[Pos + 10] << 8) | Buffer[Pos + 11];
				if (Pos + 12 + FLen > End || Ofs + FLen > Len)
					return false;
				if (Seq < FDTLSNextReceiveSeq)
					Old = true;
				else
				{
					bool Dup = false;
					foreach (TElDTLSFlightItem I in FDTLSIncomingFlight)
						if (I.ContentType == TSSL3ContentType.ctHandshake && I.MessageSeq == Seq && I.FragmentOffset == Ofs && I.FragmentLength == FLen)
							Dup = true;
					if (!Dup)
						FDTLSIncomingFlight.Add(new TElDTLSFlightItem(Type, Len, Seq, Ofs, FLen, Buffer, Pos + 12));
				}
				Pos += 12 + FLen;
			}
			if (Old && FDTLSFlight.Count > 0)
				DTLSSendFlight();
			return true;
		}

		ArrayList DTLSFragments(int HandshakeType)
		{
			ArrayList L = new ArrayList();
			foreach (TElDTLSFlightItem I in FDTLSIncomingFlight)
				if (I.ContentType == TSSL3ContentType.ctHandshake && I.HandshakeType == HandshakeType)
					L.Add(I);
			L.Sort(new TFlightItemFragmentOffsetSortFunc());
			return L;
		}

		protected internal bool DTLSHandshakePacketPresent(int HandshakeType)
		{
			return DTLSFragments(HandshakeType).Count > 0;
		}

		/// <summary>Whether the fragments of the message cover all of it.</summary>
		protected internal bool DTLSHandshakePacketCompleted(int HandshakeType)
		{
			ArrayList L = DTLSFragments(HandshakeType);
			if (L.Count == 0)
				return false;
			int Covered = 0;
			foreach (TElDTLSFlightItem I in L)
			{
				if (I.FragmentOffset > Covered)
					return false;
				Covered = Math.Max(Covered, I.FragmentOffset + I.FragmentLength);
			}
			return Covered >= ((TElDTLSFlightItem)L[0]).Length;
		}

		protected internal int DTLSGetHandshakePacketSeq(int HandshakeType)
		{
			ArrayList L = DTLSFragments(HandshakeType);
			return L.Count > 0 ? ((TElDTLSFlightItem)L[0]).MessageSeq : -1;
		}

		/// <summary>The handshake type of the message with message_seq Seq (-1: none).</summary>
		protected internal int DTLSGetHandshakePacketBySeq(int Seq)
		{
			foreach (TElDTLSFlightItem I in FDTLSIncomingFlight)
				if (I.ContentType == TSSL3ContentType.ctHandshake && I.MessageSeq == Seq)
					return I.HandshakeType;
			return -1;
		}

		/// <summary>
		/// Whether the messages with message_seq First..Last are all complete and, when CCSNeeded,
		/// the peer's ChangeCipherSpec has come too.
		/// </summary>
		protected internal bool DTLSHandshakePacketRangeCompleted(int First, int Last, bool CCSNeeded)
		{
			for (int s = First; s <= Last; s++)
			{
				int T = DTLSGetHandshakePacketBySeq(s);
				if (T < 0 || !DTLSHandshakePacketCompleted(T))
					return false;
			}
			if (CCSNeeded)
				foreach (TElDTLSFlightItem I in FDTLSIncomingFlight)
					if (I.ContentType == TSSL3ContentType.ctChangeCipherSpec)
						return true;
			return !CCSNeeded;
		}

		/// <summary>A whole message of the incoming flight with its header as one unfragmented message.</summary>
		protected internal byte[] DTLSAssembleCanonicalPacket(int HandshakeType)
		{
			ArrayList L = DTLSFragments(HandshakeType);
			TElDTLSFlightItem F = (TElDTLSFlightItem)L[0];
			byte[] R = new byte[12 + F.Length];
			R[0] = (byte)HandshakeType;
			__Global.TLS1PutInt(R, 1, F.Length, 3);
			__Global.TLS1PutInt(R, 4, F.MessageSeq, 2);
			__Global.TLS1PutInt(R, 9, F.Length, 3);
			foreach (TElDTLSFlightItem I in L)
				Array.Copy(I.Data, 0, R, 12 + I.FragmentOffset, I.FragmentLength);
			return R;
		}

		/// <summary>Whether a record of the epoch with this sequence number was seen (RFC 6347 4.1.2.6).</summary>
		protected internal bool DTLSIsReplayed(long SeqNum, bool PrevEpoch)
		{
			long Top = PrevEpoch ? FDTLSSavedWindowTop : FDTLSWindowTop;
			ulong W = PrevEpoch ? FDTLSSavedWindow : FDTLSWindow;
			if (SeqNum > Top)
				return false;
			long Back = Top - SeqNum;
			return Back >= 64 || (W & (1UL << (int)Back)) != 0;
		}

		protected internal void DTLSUpdatePacketWindow(long SeqNum, bool PrevEpoch)
		{
			long Top = PrevEpoch ? FDTLSSavedWindowTop : FDTLSWindowTop;
			ulong W = PrevEpoch ? FDTLSSavedWindow : FDTLSWindow;
			if (SeqNum > Top)
			{
				long Shift = SeqNum - Top;
				W = Shift >= 64 ? 0 : W << (int)Shift;
				Top = SeqNum;
			}
			long Back = Top - SeqNum;
			if (Back < 64)
				W |= 1UL << (int)Back;
			if (PrevEpoch)
			{
				FDTLSSavedWindowTop = Top;
				FDTLSSavedWindow = W;
			}
			else
			{
				FDTLSWindowTop = Top;
				FDTLSWindow = W;
			}
		}

		protected internal void DTLSSavePacketWindow()
		{
			FDTLSSavedWindowTop = FDTLSWindowTop;
			FDTLSSavedWindow = FDTLSWindow;
		}

		protected internal void DTLSResetPacketWindow()
		{
			FDTLSWindowTop = -1;
			FDTLSWindow = 0;
		}
	}
}
