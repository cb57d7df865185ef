/*
 * Screens inbound datagrams before any DTLS server exists for a client. A cookie is an HMAC over
 * client ID, random and session ID, keyed by a 64-byte salt that ProcessRequest replaces every
 * five minutes, with the salt it replaces kept in FPrevSalt. SendVerificationRequest builds a
 * HelloVerifyRequest record and passes it out through OnSend. CreateServerInstance builds a
 * server, parks the ClientHello bytes in FClientHelloList and points the server's receive handler
 * at OnServerReceive, so that the server's first read pulls those bytes. FLock guards the list
 * across these calls.
 */
using System;
using System.Collections;
using SBUtils;
using SBHashFunction;
using SBRandom;
using SBCustomCertStorage;
using SBSharedResource;
using SBSSLServer;

namespace SBDTLSServer
{
	[System.ComponentModel.ToolboxItem(true)]
		public partial class TElDTLSServerFactory : TSBComponentBase
	{
		
		/// <summary>
		/// Holds the salt that was in force before the last rotation; it is an empty clone after
		/// construction, because FSalt is still empty at the first call to GenerateNewSalt.
		/// </summary>
		internal byte[] FPrevSalt;
		
		internal byte[] FSalt;
		
		internal uint FSaltGenerationTime;
		
		internal TSBDTLSSendEvent FOnSend;
		
		internal TSBDTLSServerCreatedEvent FOnServerCreated;
		
		/// <summary>
		/// Holds pending TElDTLSServerObjBufferPair entries, each owning a copy of one ClientHello.
		/// An entry lives from CreateServerInstance until its server reads it or the list is
		/// cleared.
		/// </summary>
		internal ArrayList FClientHelloList;
		
		internal TElSharedResource FLock;

		/// <summary>
		/// Stamps the time, then moves the current salt into FPrevSalt before installing the new
		/// one. The temporary buffer is released in finally even if a copy throws.
		/// </summary>
		internal void GenerateNewSalt()
		{
			byte[] tmp = null;
			try
			{
				SBUtils.__Global.SetLength(ref tmp, 64);
				SBRandom.__Global.SBRndGenerate(tmp, 0, tmp != null ? tmp.Length : 0);
				FSaltGenerationTime = SBUtils.__Global.GetTickCount();
				FPrevSalt = SBUtils.__Global.CloneArray(FSalt);
				FSalt = SBUtils.__Global.CloneArray(tmp);
			}
			finally {
				SBUtils.__Global.ReleaseArray(ref tmp); 
			}
		}
		
		internal void ClearClientHelloList()
		{
			FLock.WaitToWrite();
			try
			{
				for (int i = 0; i <= FClientHelloList.Count - 1; i++)
					(FClientHelloList[i] as TElDTLSServerObjBufferPair).Free();
				FClientHelloList.Clear();
			}
			finally {
				FLock.Done(); 
			}
		}
		
		/// <summary>
		/// The salt is the HMAC key, and the hash covers ClientID, Random and SessionID in that
		/// order, so the same inputs and salt always give the same cookie. A null input adds zero
		/// bytes. The digest is cut to its first 32 bytes.
		/// </summary>
		internal byte[] GenerateCookie(byte[] ClientID, byte[] Random, byte[] SessionID, byte[] Salt)
		{
			byte[] result = null;
			TElHMACKeyMaterial mat = null;
			TElHashFunction hash = null;
			byte[] ret = null;
			byte[] tmp = null;

			try
			{
				mat = new TElHMACKeyMaterial((SBCryptoProv.TElCustomCryptoProvider) null);
				mat.Key = Salt;
				hash = new TElHashFunction(29445, mat);
				hash.Update(ClientID, 0, ClientID != null ? ClientID.Length : 0);
				hash.Update(Random, 0, Random != null ? Random.Length : 0);
				hash.Update(SessionID, 0, SessionID != null ? SessionID.Length : 0);

                ret = hash.Finish();
                SBUtils.__Global.SetLength(ref tmp, 32);
                SBUtils.__Global.SBMove(ret, 0, tmp, 0, tmp != null ? tmp.Length : 0);

				
				result = tmp;
			}
			finally
			{
				object _obj = hash;
				SBUtils.__Global.FreeAndNil(ref _obj);
				hash = (TElHashFunction) _obj;
				_obj = mat;
				SBUtils.__Global.FreeAndNil(ref _obj);
				mat = (TElHMACKeyMaterial) _obj;
				SBUtils.__Global.ReleaseArray(ref ret);
			}
			return result;
		}

		
		// ClientHello was successfully decoded and verified as containing a cookie ->
		// 	creating a new server instance and passing the ClientHello to it
		internal void CreateServerInstance(byte[] Buffer, int StartIndex, int Size, byte[] ClientID, byte[] Cookie, bool OpenSSLClient)
		{
			// The factory has already done the cookie exchange, so the new server must not start
			// another one.
			TElDTLSServer server = new TElDTLSServer((System.ComponentModel.Component) null);
			server.UseClientVerification = false;
			if (OpenSSLClient)
				server.Options = (short)(server.Options | 2);
			else
				server.Options = (short)(server.Options & ~2);

			if (FOnServerCreated != null)
				FOnServerCreated(this, server, ClientID);

			server.Open();

			// ! don't forget sequence number of the ClientHello handshake messsage -- it is 0 for the
            // 		first one in a brand NEW connection
			server.FServerSeqNum = server.FServerSeqNum + 1;
			server.DTLSIncHandshakeMessageSeq();
			server.FDTLSCookie = SBUtils.__Global.CloneArray(Cookie);
			// The user's receive handler is saved, and OnServerReceive is installed only around
			// DataAvailable, so the server's read of the ClientHello is answered from
			// FClientHelloList. The finally block restores the saved handler even if processing
			// throws.
			SBSSLCommon.TSBReceiveEvent evt = server.GetOnReceive();
			try {
			server.SetOnReceive(null);
			server.OnReceive += new SBSSLCommon.TSBReceiveEvent(OnServerReceive);
			FLock.WaitToWrite();
			try
			{
				// The pair must be in the list before DataAvailable runs, because OnServerReceive
				// finds it by the sending server.
				FClientHelloList.Add(new TElDTLSServerObjBufferPair(server, Buffer, StartIndex, Size));
			}
			finally
			{
				FLock.Done();
			}
			server.DataAvailable();
			}
			finally 
			{
				server.SetOnReceive(null); 
				server.OnReceive += evt;
			}
		}
		
		internal void SendVerificationRequest(byte[] ClientID, byte[] Cookie, bool OpenSSLClient)
		{
			byte[] buf = null;
			try
			{
				int length;
				byte msgv1;
				byte msgv0;
				// formatting a HelloVerify request
				msgv1 = (byte)(OpenSSLClient ? 0x01 : 0xfe);
				msgv0 = (byte)(OpenSSLClient ? 0x00 : 0xff);
				// The handshake body is version (2 bytes) plus cookie length (1 byte) plus the
				// cookie; a 32-byte cookie gives 35.
				length = 3 + (Cookie != null ? Cookie.Length : 0);
				// The 13-byte record header, the 12-byte handshake header and the 3 fixed body
				// bytes make 28. The epoch, record sequence, message sequence and fragment offset
				// are left at zero.
				SBUtils.__Global.SetLength(ref buf, 28 + (Cookie != null ? Cookie.Length : 0));
				buf[0] = 22;
				buf[1] = msgv1;
				buf[2] = msgv0; // version 1.0 or DTLS 1.0/1.2
				buf[3] = 0;
				buf[4] = 0;
				buf[5] = 0;
				buf[6] = 0;
				buf[7] = 0;
				buf[8] = 0;
				buf[9] = 0;
				buf[10] = 0;
				buf[11] = 0;
				// The record length is written as the constant 47, which equals 12 + 35 for a
				// 32-byte cookie.
				buf[12] = 47;
				buf[13] = 0x3;
				buf[14] = (byte)((length >> 16) & 0xff);
				buf[15] = (byte)((length >> 8) & 0xff);
				buf[16] = (byte)(length & 0xff);
				buf[17] = 0;
				buf[18] = 0;
				buf[19] = 0;
				buf[20] = 0;
				buf[21] = 0;
				buf[22] = (byte)((length >> 16) & 0xff);
				buf[23] = (byte)((length >> 8) & 0xff);
				buf[24] = (byte)(length & 0xff);
				buf[25] = msgv1;
				buf[26] = msgv0;
				buf[27] = (byte)(Cookie != null ? Cookie.Length : 0);
				SBUtils.__Global.SBMove(Cookie, 0, buf, 28, (Cookie != null ? Cookie.Length : 0));
				if (FOnSend != null)
					FOnSend(this, buf, ClientID);
			}
			finally
			{
				SBUtils.__Global.ReleaseArray(ref buf);
			}
		}
		
		/// <summary>
		/// Answers the server's read by matching Sender against the list. The stored ClientHello is
		/// copied out only when it fits in MaxSize; otherwise Written is 0. In both cases the entry
		/// is removed and freed, so a ClientHello is delivered at most once.
		/// </summary>
		internal void OnServerReceive(object Sender, ref byte[] Buffer, int MaxSize, out int Written)
		{
			int i;
			byte[] ms = null;
			TElDTLSServerObjBufferPair pair;
			SBUtils.__Global.SetLength(ref ms, 0);
			FLock.WaitToWrite();
			try
			{
				for (i = 0; i < FClientHelloList.Count; i++)
				{
					if ( ((FClientHelloList[i] as TElDTLSServerObjBufferPair).Obj) == Sender)
						break;
				}
				if (i < FClientHelloList.Count)
				{
					pair = (FClientHelloList[i] as TElDTLSServerObjBufferPair);
					ms = pair.Buffer;
					if ((ms != null ? ms.Length : 0) <= MaxSize)
					{
						Written = (ms != null ? ms.Length : 0);
						SBUtils.__Global.SBMove(ms, 0, Buffer, 0, Written);
					}
					else
						Written = 0;
					FClientHelloList.RemoveAt(i);
					object _obj = pair;
					SBUtils.__Global.FreeAndNil(ref _obj);
					pair = (TElDTLSServerObjBufferPair)_obj;
				}
				else
					Written = 0;
			}
			finally {
				FLock.Done(); 
				ms = null;
			}
		}
		
		public TElDTLSServerFactory() : base()
		{
			SBUtils.__Global.SetLength(ref FPrevSalt, 0);
			SBUtils.__Global.SetLength(ref FSalt, 0);
			GenerateNewSalt();
			FLock = new TElSharedResource();
			FClientHelloList = new ArrayList();
		}
		
		/// <summary>
		/// Clears the list first because that step needs FLock, and only then frees the list and
		/// the lock.
		/// </summary>
		public override void  Destroy()
		{
			ClearClientHelloList();
			object _obj = FClientHelloList;
			SBUtils.__Global.FreeAndNil(ref _obj);
			FClientHelloList = (ArrayList) _obj;
			_obj = FLock;
			SBUtils.__Global.FreeAndNil(ref _obj);
			FLock = (TElSharedResource) _obj;
			SBUtils.__Global.ReleaseArray(ref FPrevSalt);
			SBUtils.__Global.ReleaseArray(ref FSalt);
			base.Destroy();
		}
		
		// processes an inbound datagram; user MUST provide ALL datagrams to the factory, because
		// it must have an opportunity to process any datagram that can potentially hold a ClientHello.
		public void ProcessRequest(byte[] Buffer, int StartIndex, int Size, byte[] ClientID)
		{
			// A salt older than 300000 ms (five minutes) is replaced before the datagram is
			// examined, so new cookies come from the fresh key.
			if (SBUtils.__Global.TickDiff(FSaltGenerationTime, SBUtils.__Global.GetTickCount()) > 300000)
				GenerateNewSalt();
			ProcessClientHello(Buffer, StartIndex, Size, ClientID);
		}
		
		public event TSBDTLSSendEvent OnSend
		{
			add {	FOnSend = Delegate.Combine(FOnSend, value) as TSBDTLSSendEvent;	}
			remove {	FOnSend = Delegate.Remove(FOnSend, value) as TSBDTLSSendEvent;	}
		}

		public event TSBDTLSServerCreatedEvent OnServerCreated
		{
			add {	FOnServerCreated = Delegate.Combine(FOnServerCreated, value) as TSBDTLSServerCreatedEvent;	}
			remove {	FOnServerCreated = Delegate.Remove(FOnServerCreated, value) as TSBDTLSServerCreatedEvent;	}
		}
	}
}
