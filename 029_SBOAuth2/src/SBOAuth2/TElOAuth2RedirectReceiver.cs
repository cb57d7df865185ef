/*
 * Waits on a local listening socket for the browser redirect that ends an OAuth2 authorization. It
 * reads the HTTP request header line by line, answers with the ResponsePage text, and then
 * extracts the authorization code from the request line. Callers use Activate to bind and listen,
 * poll Receive until it returns true, and then read AuthorizationCode. Receive, SendResponse and
 * Deactivate share the socket and the byte buffer with its head and tail offsets, while Reset
 * clears the stored header, the code and the Done flag.
 */
using System;
using System.ComponentModel;
using SBUtils;
using SBConstants;
using SBSocket;
using SBStringList;
using static SBUtils.__Global;
using static SBStrUtils.__Global;
using static SBEncoding.__Global;
using static SBOAuth2.__Global;

namespace SBOAuth2
{
	[ToolboxItem(true)]
	public class TElOAuth2RedirectReceiver : TSBComponentBase
	{
		protected internal string FAuthorizationCode;
		/// <summary>
		/// FBuffer holds received bytes. FBufferHead marks the start of the first unread line and
		/// FBufferTail the end of received data, with head &lt;= tail &lt;= buffer length.
		/// </summary>
		protected internal byte[] FBuffer;
		protected internal int FBufferHead;
		protected internal int FBufferSize;
		protected internal int FBufferTail;
		protected internal bool FDone;
		protected internal TElStringList FHeader;
		protected internal TElStringList FResponsePage;
		protected internal TElSocket FSocket;
		protected internal int FSocketTimeout;
		protected internal bool FUseIPv6;
		protected internal TNotifyEvent FOnComplete;
		protected internal virtual void DoComplete()
		{
			if (FOnComplete != null)
				FOnComplete(this);
		}

		protected internal bool GetActive()
		{
			return FSocket != null && (FSocket.State == TSBSocketState.ssConnected || FSocket.State == TSBSocketState.ssListening);
		}

		/// <summary>
		/// Returns an empty string until Done. It parses the first header line once and caches the
		/// code. Example: "GET /cb?code=abc HTTP/1.1" is cut to "/cb?code=abc", given a loopback
		/// host so GetQueryFromURL can parse it, and yields "abc".
		/// </summary>
		protected internal string GetAuthorizationCode()
		{
			string q;
			if (!FDone)
				return string.Empty;

			if (SBStrUtils.__Global.StringIsEmpty(FAuthorizationCode) && FHeader != null)
			{
				if (FHeader.Count == 0)
					throw new EElOAuth2RedirectReceiverError("Incomplete HTTP header received");

				string q2 = (string)FHeader[0];
				if (StringStartsWith(q2, "GET ", true))
					q2 = StringTrim(StringSubstring(q2, 4, StringLastIndexOf(q2, ' ') - 4));

				if (StringStartsWith(q2, "/"))
					q2 = "http://127.0.0.1" + q2;

				q2 = GetQueryFromURL(q2);
				if (SBStrUtils.__Global.StringIsEmpty(q2))
					throw new EElOAuth2Error(174082, "Invalid OAuth response format: %s", "No authorization result data");

				if (StringStartsWith(q2, "?"))
					q2 = StringRemove(q2, 0, 1);
				// An error parameter from the server is raised as an exception that carries its
				// description, URI and state.
				if (!SBStrUtils.__Global.StringIsEmpty(GetQueryParam(q2, "error")))
					throw new EElOAuth2ServerError
					(
						URLDecode(GetQueryParam(q2, "error"), false), 
						URLDecode(GetQueryParam(q2, "error_description"), true), 
						URLDecode(GetQueryParam(q2, "error_uri"), false), 
						URLDecode(GetQueryParam(q2, "state"), false)
					);

				FAuthorizationCode = URLDecode(GetQueryParam(q2, "code"), false);
			}

			q = FAuthorizationCode;
			return q;
		}

		protected internal void SendResponse()
		{
			string q = FResponsePage.Text;
			// Content-Length is taken from the character count of the page text.
			byte[] q3 = BytesOfString(string.Format("HTTP/1.1 200 OK\r\nConnection: close\r\nContent-Length: {0}\r\n\r\n{1}", q != null ? q.Length : 0, q));
			ReleaseString(ref q);

			int q5, q6;
			int q2 = (q3 != null) ? q3.Length : 0;
			// Send may take fewer bytes than offered. q5 receives the count sent and the offset is
			// the total minus what is left, so the loop resumes where it stopped.
			while (q2 != 0)
			{
				q5 = 0;
				q6 = FSocket.Send(q3, ((q3 != null) ? q3.Length : 0) - q2, q2, ref q5);
				if (q6 != 0)
					throw new EElOAuth2RedirectReceiverError(174088, q6, "Redirect receiver cannot sent the response page. Error: %d", q6);

				q2 -= q5;
			}

			// The connection is closed after one response, in line with the Connection: close
			// header.
			FSocket.Close(false);
			ReleaseArray(ref q3);
		}

		protected internal void SetSocketTimeout(int Value)
		{
			// Negative values are ignored.
			if (FSocketTimeout != Value && Value >= 0)
				FSocketTimeout = Value;
		}

		protected internal void SetResponsePage(TElStringList Value)
		{
			FResponsePage.Assign(Value);
		}

		public TElOAuth2RedirectReceiver()
		{
			FAuthorizationCode = string.Empty;
			// The buffer stays empty until Activate sizes it from FBufferSize, so a BufferSize
			// change takes effect on the next activation.
			SetLength(ref FBuffer, 0);
			FBufferHead = 0;
			FBufferSize = 10240;
			FBufferTail = 0;
			FDone = false;
			FHeader = null;
			FResponsePage = new TElStringList();
			FSocket = null;
			FSocketTimeout = 60000;
			FUseIPv6 = false;
		}

		public override void Destroy()
		{
			Deactivate();
			Reset();
			object q = FResponsePage;
			FreeAndNil(ref q);
			FResponsePage = (TElStringList)q;
			base.Destroy();
		}

		public void Activate(string URL)
		{
			string q = string.Empty, q2 = string.Empty, q3 = string.Empty, q4 = string.Empty, q5 = string.Empty, q6 = string.Empty, q7 = string.Empty;
			ushort q8 = 0;

			// Only the parsed address and port are used, and a URL without a port listens on 80.
			ParseURL(URL, false, ref q, ref q2, ref q3, ref q4, ref q8, ref q5, ref q7, ref q6);
			if (q8 == 0)
				q8 = 80;

			Activate(q4, q8);
			ReleaseString(ref q);
			ReleaseString(ref q2);
			ReleaseString(ref q3);
			ReleaseString(ref q4);
			ReleaseString(ref q5);
			ReleaseString(ref q7);
			ReleaseString(ref q6);
		}

		public void Activate(string LocalAddress, ushort LocalPort)
		{
			if (Active)
				Deactivate();

			// Drops any header and code left from an earlier run.
			Reset();
			FSocket = new TElSocket();
			try
			{
				FSocket.ListenBinding.LocalIntfAddress = LocalAddress;
				FSocket.ListenBinding.Port = LocalPort;
				FSocket.UseIPv6 = FUseIPv6;
				int q = FSocket.Bind();
				if (q != 0)
					throw new EElOAuth2RedirectReceiverError(174088, "Redirect receiver cannot bind to %s:%d. Error: %d", FSocket.ListenBinding.LocalIntfAddress, FSocket.ListenBinding.Port, q);

				q = FSocket.Listen();
				if (q != 0)
					throw new EElOAuth2RedirectReceiverError(174088, "Redirect receiver cannot listen on %s:%d. Error: %d", FSocket.ListenBinding.LocalIntfAddress, FSocket.ListenBinding.Port, q);
			}
			catch (Exception)
			{
				// On a failed bind or listen the socket is closed and freed before rethrowing, so
				// Active reads false.
				FSocket.Close(true);
				object q2 = FSocket;
				FreeAndNil(ref q2);
				FSocket = (TElSocket)q2;
				throw;
			}

			FHeader = new TElStringList();
			SetLength(ref FBuffer, FBufferSize);
		}

		public void Deactivate()
		{
			if (FSocket != null)
			{
				FSocket.Close(true);
				object q = FSocket;
				FreeAndNil(ref q);
				FSocket = (TElSocket)q;
			}

			// Header lines and the code survive deactivation; only Reset clears them.
			ReleaseArray(ref FBuffer);
			FBufferHead = 0;
			FBufferTail = 0;
		}

		/// <summary>
		/// Non-blocking poll: every wait uses a zero timeout. It returns false while no connection
		/// or data is waiting, and true once the blank line ending the header has been read.
		/// </summary>
		public bool Receive()
		{
			int q, q2, q3;
			byte[] q4 = null;
			bool q7 = FDone;
			if (q7)
				return q7;

			if (!Active)
				throw new EElOAuth2RedirectReceiverError("Redirect receiver is not active; call an Activate() method first");

			if (FSocket.State == TSBSocketState.ssListening)
			{
				if (!FSocket.CanAccept(0))
					return q7;

				q = FSocket.Accept(0);
				if (q != 0)
					throw new EElOAuth2RedirectReceiverError(174088, q, "Redirect receiver cannot accept incoming connection. Error: %d", q);
			}
			else if (FSocket.State != TSBSocketState.ssConnected)
				return q7;

			while (FSocket.CanReceive(0))
			{
				q2 = 0;
				// Reads only into the free space between the tail and the end of the buffer.
				SetLength(ref q4, ((FBuffer != null) ? FBuffer.Length : 0) - FBufferTail);
				q = FSocket.Receive(ref q4, (q4 != null) ? q4.Length : 0, ref q2);
				if (q == 0 && q2 != 0)
					SBMove(q4, 0, FBuffer, FBufferTail, q2);

				ReleaseArray(ref q4);
				if (q != 0)
					throw new EElOAuth2RedirectReceiverError(174088, q, "Redirect receiver cannot receive data. Error: %d", q);

				// Zero bytes while the socket reports readable data means the peer closed before
				// the header ended.
				if (q2 == 0)
					throw new EElOAuth2RedirectReceiverError(174087, "Incomplete HTTP header received");

				FBufferTail += q2;
				q2 = (FBuffer != null) ? FBuffer.Length : 0;
				while (true)
				{
					q3 = SBPos("\r\n", FBuffer, FBufferHead);
					if (q3 < 0)
					{
						if (FBufferHead == 0 && FBufferTail >= ((FBuffer != null) ? FBuffer.Length : 0))
							throw new EElOAuth2RedirectReceiverError(174087, "Too long HTTP header line received. Maximum allowed length is %d bytes", (FBuffer != null) ? FBuffer.Length : 0);

						// Without a complete line, unread bytes are moved to the front once head
						// has passed three quarters of the buffer or tail has reached its end.
						// Example: with 10240 bytes the threshold is (10240 >> 2) * 3 = 7680.
						if (FBufferHead > (q2 >> 2) * 3 || FBufferTail >= q2)
						{
							SBMove(FBuffer, FBufferHead, FBuffer, 0, FBufferTail - FBufferHead);
							FBufferTail -= FBufferHead;
							FBufferHead = 0;
							// Clears the bytes after the moved data so leftovers from before the
							// move are not read again.
							ZeroMemory(FBuffer, FBufferTail, q2 - FBufferTail);
						}

						break;
					}
					else
					{
						// A line break right at head is the blank line that ends the header. Done
						// is set before OnComplete fires, so a handler can already read
						// AuthorizationCode; the response is sent and the socket closed
						// afterwards.
						if (q3 == FBufferHead)
						{
							FDone = true;
							DoComplete();
							SendResponse();
							Deactivate();
							q7 = true;
							return q7;
						}

						// Lines are stored without their CRLF, and head moves past the two break
						// bytes.
						FHeader.Add(StringOfBytes(SBCopy(FBuffer, FBufferHead, q3 - FBufferHead)));

						FBufferHead += q3 - FBufferHead + 2;
					}
				}
			}

			return q7;
		}

		/// <summary>
		/// Leaves the socket and buffer untouched.
		/// </summary>
		public void Reset()
		{
			ReleaseString(ref FAuthorizationCode);
			object q = FHeader;
			FreeAndNil(ref q);
			FHeader = (TElStringList)q;
			FDone = false;
		}

		[Browsable(false)]
		public bool Active { get { return GetActive(); } }

		[Browsable(false)]
		public string AuthorizationCode { get { return GetAuthorizationCode(); } }

		[Browsable(false)]
		public bool Done { get { return FDone; } }

		/// <summary>
		/// Null before the first Activate and after Reset.
		/// </summary>
		[Browsable(false)]
		public TElStringList ReceivedHeaders { get { return FHeader; } }

		[DefaultValue(10240)]
		public int BufferSize
		{
			get
			{
				return FBufferSize;
			}

			set
			{
				FBufferSize = value;
			}
		}

		public TElStringList ResponsePage 
        { 
            get 
            { 
                return FResponsePage; 
            } 
            set 
            { 
                SetResponsePage(value); 
            } 
        }

		[DefaultValue(false)]
		public bool UseIPv6
		{
			get
			{
				return FUseIPv6;
			}

			set
			{
				FUseIPv6 = value;
			}
		}

		public int SocketTimeout 
        { 
            get 
            { 
                return FSocketTimeout; 
            } 
            set 
            { 
                SetSocketTimeout(value); 
            } 
        }

		public event TNotifyEvent OnComplete
		{
			add { FOnComplete = (TNotifyEvent) Delegate.Combine(FOnComplete, value); }
			remove { FOnComplete = (TNotifyEvent) Delegate.Remove(FOnComplete, value); }
		}
	}
}
