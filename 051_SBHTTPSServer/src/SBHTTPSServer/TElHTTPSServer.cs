using System;
using System.ComponentModel;
using System.IO;
using System.Text;
using SBUtils;
using SBStringList;
using SBSSLCommon;
using SBSSLServer;
using SBSSLConstants;
using SBX509;
using SBCustomCertStorage;
using SBSessionPool;
using SBHTTPSCommon;
using SBHTTPSConstants;

namespace SBHTTPSServer
{
	/// <summary>The request's body has all come (after the OnData calls with its pieces).</summary>
	public delegate void TSBHTTPRequestBodyReceivedEvent(object Sender, TElHTTPServerRequestParams RequestInfo);

	public static partial class __Global
	{
		/// <summary>The reason phrase of a status code (RFC 7231 6, RFC 4918 11); "" for an unknown one.</summary>
		public static string GetDefaultReasonPhrase(int StatusCode)
		{
			switch (StatusCode)
			{
				case 100: return "Continue";
				case 101: return "Switching Protocols";
				case 200: return "OK";
				case 201: return "Created";
				case 202: return "Accepted";
				case 204: return "No Content";
				case 206: return "Partial Content";
				case 207: return "Multi-Status";
				case 301: return "Moved Permanently";
				case 302: return "Found";
				case 303: return "See Other";
				case 304: return "Not Modified";
				case 307: return "Temporary Redirect";
				case 400: return "Bad Request";
				case 401: return "Unauthorized";
				case 403: return "Forbidden";
				case 404: return "Not Found";
				case 405: return "Method Not Allowed";
				case 409: return "Conflict";
				case 411: return "Length Required";
				case 412: return "Precondition Failed";
				case 413: return "Payload Too Large";
				case 415: return "Unsupported Media Type";
				case 416: return "Range Not Satisfiable";
				case 422: return "Unprocessable Entity";
				case 423: return "Locked";
				case 424: return "Failed Dependency";
				case 500: return "Internal Server Error";
				case 501: return "Not Implemented";
				case 502: return "Bad Gateway";
				case 503: return "Service Unavailable";
				case 507: return "Insufficient Storage";
				default: return "";
			}
		}
	}

	/// <summary>
	/// The HTTP/1.1 server side of one connection over the caller's transport (OnSend,
	/// OnReceive and DataAvailable, like the TLS server it runs over when SSLMode is on): it
	/// reads requests (OnRequestHeadersReceived; authentication by Basic or Digest credentials
	/// checked through OnGetUserPassword when the handler sets RequireAuth;
	/// OnAfterAuthorization; the body through OnData and OnRequestBodyReceived, chunked bodies
	/// decoded) and writes the handler's responses (SendResponseHeaders, SendResponseData,
	/// ResponseComplete). A WebSocket upgrade request over TLS is answered and handed to a
	/// TElWebSocketServer (OnBeforeWebSocketServerUsed, OnWebSocketConnectionEstablished).
	/// </summary>
	public class TElHTTPSServer : TSBControlBase
	{
		protected internal TElSSLServer FSSLServer;
		protected internal bool FSSLMode = true;
		protected internal bool FActive;
		protected internal bool FSendForbiddenAuto = true;
		protected internal string FAuthRealm = "SecureBlackbox";
		protected internal SBSRP.TElSRPCredentialStore FSRPCredentialStore;
		protected internal TSBSendEvent FOnSend;
		protected internal TSBReceiveEvent FOnReceive;
		protected internal TSBDataEvent FOnData;
		protected internal TSBOpenConnectionEvent FOnOpenConnection;
		protected internal TSBCloseConnectionEvent FOnCloseConnection;
		protected internal TSBHTTPAfterAuthorizationEvent FOnRequestHeadersReceived;
		protected internal TSBHTTPAfterAuthorizationEvent FOnAfterAuthorization;
		protected internal TSBHTTPRequestBodyReceivedEvent FOnRequestBodyReceived;
		protected internal TSBOnGetUserPasswordEvent FOnGetUserPassword;
		protected internal TSBHTTPBeforeWebSocketServerUsedEvent FOnBeforeWebSocketServerUsed;
		protected internal TSBHTTPWebSocketConnectionEstablishedEvent FOnWebSocketConnectionEstablished;

		protected internal MemoryStream FInput = new MemoryStream();
		protected internal TElHTTPServerRequestParams FRequest;
		protected internal bool FInBody;
		protected internal bool FSkipBody;
		protected internal long FBodyLeft;
		protected internal int FChunkState;
		protected internal bool FChunkedResponse;
		protected internal bool FKeepAlive;
		protected internal bool FResponseHeadersSent;
		protected internal bool FHeadRequest;
		protected internal string FDigestNonce = "";
		protected internal SBWebSocketServer.TElWebSocketServer FWebSocket;

		public TElHTTPSServer() : base()
		{
			FSSLServer = new TElSSLServer();
			FSSLServer.OnSend += delegate(object Sender, byte[] Buffer) { DoSend(Buffer); };
			FSSLServer.OnReceive += delegate(object Sender, ref byte[] Buffer, int MaxSize, out int Written)
			{
				Written = 0;
				if (FOnReceive != null)
					FOnReceive(this, ref Buffer, MaxSize, out Written);
			};
			FSSLServer.OnData += delegate(object Sender, byte[] Buffer)
			{
				if (FWebSocket != null)
					FWebSocket.DataReceived(Buffer);
				else
					ProcessInput(Buffer);
			};
			FSSLServer.OnOpenConnection += delegate(object Sender) { DoOpenConnection(); };
			FSSLServer.OnCloseConnection += delegate(object Sender, TSBCloseReason Reason) { DoCloseConnection(Reason); };
		}

		public TElHTTPSServer(Component AOwner) : this()
		{
		}

		#region Connection

		/// <summary>Starts the connection (with SSLMode the TLS handshake waits for the client).</summary>
		public void Open()
		{
			FInput.SetLength(0);
			FInBody = false;
			FRequest = null;
			FWebSocket = null;
			FActive = true;
			if (FSSLMode)
				FSSLServer.Open();
			else
				DoOpenConnection();
		}

		/// <summary>Takes what the transport has received (one OnReceive call).</summary>
		public void DataAvailable()
		{
			if (FSSLMode)
			{
				FSSLServer.DataAvailable();
				return;
			}
			if (FOnReceive == null)
				return;
			byte[] Buf = new byte[16384];
			int Written;
			FOnReceive(this, ref Buf, Buf.Length, out Written);
			if (Written > 0)
				ProcessInput(SBUtils.__Global.CloneArray(Buf, 0, Written));
		}

		public void Close(bool Silent)
		{
			if (!FActive)
				return;
			if (FSSLMode)
				FSSLServer.Close(Silent);
			else
				DoCloseConnection(TSBCloseReason.crClose);
		}

		protected internal void DoSend(byte[] Buffer)
		{
			if (FOnSend != null)
				FOnSend(this, Buffer);
		}

		protected internal void DoOpenConnection()
		{
			if (FOnOpenConnection != null)
				FOnOpenConnection(this);
		}

		protected internal void DoCloseConnection(TSBCloseReason Reason)
		{
			if (!FActive)
				return;
			FActive = false;
			if (FOnCloseConnection != null)
				FOnCloseConnection(this, Reason);
		}

		/// <summary>Sends bytes of the response, through TLS with SSLMode.</summary>
		protected internal void SendRaw(byte[] Data)
		{
			if (Data == null || Data.Length == 0 || !FActive)
				return;
			if (FSSLMode)
				FSSLServer.SendData(Data);
			else
				DoSend(Data);
		}

		#endregion

		#region Requests

		/// <summary>Request bytes: headers, then the body, request after request.</summary>
		protected internal void ProcessInput(byte[] Buffer)
		{
			FInput.Seek(0, SeekOrigin.End);
			FInput.Write(Buffer, 0, Buffer.Length);
			while (FActive && FWebSocket == null)
			{
				byte[] Data = FInput.ToArray();
				int Used;
				if (!FInBody)
				{
					int End = IndexOf(Data, 0, new byte[] { 13, 10, 13, 10 });
					if (End < 0)
					{
						if (Data.Length > 65536)
							SendError(400);
						return;
					}
					FInput.SetLength(0);
					FInput.Write(Data, End + 4, Data.Length - End - 4);
					ParseHeaders(Encoding.UTF8.GetString(Data, 0, End));
					Data = FInput.ToArray();
					Used = 0;
				}
				else
				{
					Used = ProcessBody(Data);
					if (Used == 0 && FInBody)
						return;
				}
				byte[] Rest = SBUtils.__Global.CloneArray(Data, Used, Data.Length - Used);
				FInput.SetLength(0);
				FInput.Write(Rest, 0, Rest.Length);
				if (Rest.Length == 0 && FInBody && FBodyLeft != 0)
					return;
				if (Rest.Length == 0 && !FInBody)
					return;
			}
		}

		static int IndexOf(byte[] Data, int Start, byte[] What)
		{
			for (int i = Start; i + What.Length <= Data.Length; i++)
			{
				int j = 0;
				while (j < What.Length && Data[i + j] == What[j])
					j++;
				if (j == What.Length)
					return i;
			}
			return -1;
		}

		static TSBHTTPMethod MethodByName(string M)
		{
			switch (M)
			{
				case "GET": return TSBHTTPMethod.hmGet;
				case "POST": return TSBHTTPMethod.hmPost;
				case "HEAD": return TSBHTTPMethod.hmHead;
				case "OPTIONS": return TSBHTTPMethod.hmOptions;
				case "DELETE": return TSBHTTPMethod.hmDelete;
				case "TRACE": return TSBHTTPMethod.hmTrace;
				case "PUT": return TSBHTTPMethod.hmPut;
				case "CONNECT": return TSBHTTPMethod.hmConnect;
				default: return TSBHTTPMethod.hmCustom;
			}
		}

		/// <summary>The request line and headers into a new TElHTTPServerRequestParams, then the handlers.</summary>
		protected internal void ParseHeaders(string Text)
		{
			string[] Lines = Text.Split(new string[] { "\r\n" }, StringSplitOptions.None);
			string[] First = Lines[0].Split(' ');
			TElHTTPServerRequestParams R = new TElHTTPServerRequestParams();
			FRequest = R;
			FResponseHeadersSent = false;
			FChunkedResponse = false;
			if (First.Length != 3 || !First[2].StartsWith("HTTP/1."))
			{
				SendError(400);
				Close(false);
				return;
			}
			R.FMethodStr = First[0];
			R.Method = MethodByName(First[0]);
			if (R.Method == TSBHTTPMethod.hmCustom)
				R.CustomMethod = First[0];
			R.URL = First[1];
			R.HTTPVersion = First[2] == "HTTP/1.0" ? TSBHTTPVersion.hvHTTP10 : TSBHTTPVersion.hvHTTP11;
			R.KeepAlive = R.HTTPVersion == TSBHTTPVersion.hvHTTP11;
			FHeadRequest = R.Method == TSBHTTPMethod.hmHead;
			string Upgrade = "", WSKey = "";
			for (int i = 1; i < Lines.Length; i++)
			{
				int c = Lines[i].IndexOf(':');
				if (c <= 0)
					continue;
				string Name = Lines[i].Substring(0, c).Trim(), Value = Lines[i].Substring(c + 1).Trim();
				switch (Name.ToLowerInvariant())
				{
					case "content-type": R.ContentType = Value; break;
					case "content-length":
						long L;
						if (!long.TryParse(Value, out L) || L < 0) { SendError(400); Close(false); return; }
						R.ContentLength = L;
						break;
					case "cookie":
						foreach (string ck in Value.Split(';'))
							if (ck.Trim().Length > 0)
								R.Cookies.Add(ck.Trim());
						break;
					case "authorization": R.Authorization = Value; break;
					case "if-match": R.IfMatch = Value; break;
					case "if-none-match": R.IfNoneMatch = Value; break;
					case "transfer-encoding":
						R.FTransferEncSet = true;
						R.FChunked = Value.ToLowerInvariant().Contains("chunked");
						R.FInvalidTransferEnc = !R.FChunked;
						break;
					case "accept-encoding":
						string AE = Value.ToLowerInvariant();
						R.FAcceptGZip = AE.Contains("gzip");
						R.FAcceptDeflate = AE.Contains("deflate");
						R.FAcceptIdentity = true;
						R.FAcceptCompression = R.FAcceptGZip || R.FAcceptDeflate;
						R.FPreferGzip = R.FAcceptGZip;
						break;
					case "te": R.FAcceptChunked = Value.ToLowerInvariant().Contains("chunked"); break;
					case "connection":
						string CV = Value.ToLowerInvariant();
						if (CV.Contains("close")) R.KeepAlive = false;
						else if (CV.Contains("keep-alive")) R.KeepAlive = true;
						break;
					case "expect": R.Expects100Continue = Value.ToLowerInvariant() == "100-continue"; break;
					case "upgrade": Upgrade = Value; break;
					case "sec-websocket-key": WSKey = Value; break;
					default: R.CustomHeaders.Add(Name + ": " + Value); break;
				}
			}
			if (R.HTTPVersion == TSBHTTPVersion.hvHTTP11)
				R.FAcceptChunked = true;
			R.FWebSocketRequest = Upgrade.ToLowerInvariant() == "websocket" && WSKey.Length > 0;
			R.FContentReceived = 0;
			FKeepAlive = R.KeepAlive;

			bool Accepted = true;
			if (FOnRequestHeadersReceived != null)
				FOnRequestHeadersReceived(this, R, ref Accepted);
			if (!FActive)
				return;
			if (Accepted && R.RequireAuth && !R.SkipAuth)
				Accepted = CheckCredentials(R);
			else if (!Accepted && FSendForbiddenAuto && !FResponseHeadersSent)
				SendError(403);
			if (Accepted && FOnAfterAuthorization != null)
				FOnAfterAuthorization(this, R, ref Accepted);
			if (!FActive)
				return;
			if (Accepted && R.FWebSocketRequest && FSSLMode)
			{
				StartWebSocket(WSKey);
				return;
			}
			FSkipBody = !Accepted;
			if (Accepted && R.Expects100Continue && !FResponseHeadersSent)
				SendRaw(Encoding.ASCII.GetBytes("HTTP/1.1 100 Continue\r\n\r\n"));
			FBodyLeft = R.Chunked ? -1 : Math.Max(R.ContentLength, 0);
			FChunkState = 0;
			FInBody = R.Chunked || FBodyLeft > 0;
			if (!FInBody)
				BodyDone();
		}

		/// <summary>
		/// The credentials of Authorization, Basic or Digest (RFC 7617, RFC 7616), against the
		/// password OnGetUserPassword gives for the user; a missing or wrong one gets 401 with
		/// a challenge of both kinds.
		/// </summary>
		protected internal bool CheckCredentials(TElHTTPServerRequestParams R)
		{
			string A = R.Authorization ?? "";
			bool Ok = false;
			if (A.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
			{
				string UP;
				try
				{
					UP = Encoding.UTF8.GetString(Convert.FromBase64String(A.Substring(6).Trim()));
				}
				catch (FormatException)
				{
					UP = "";
				}
				int c = UP.IndexOf(':');
				if (c >= 0)
				{
					R.Username = UP.Substring(0, c);
					string Given = UP.Substring(c + 1);
					string Password = "";
					bool Accept = false;
					if (FOnGetUserPassword != null)
						FOnGetUserPassword(this, R, ref Password, ref Accept);
					Ok = Accept && Password == Given;
					if (Ok)
						R.FAuthMethod = "Basic";
				}
			}
			else if (A.StartsWith("Digest ", StringComparison.OrdinalIgnoreCase))
			{
				TElDigestAuth D = new TElDigestAuth();
				D.Init(A.Substring(7));
				D.RequestMethod = R.FMethodStr;
				if (D.Nonce == FDigestNonce && FDigestNonce.Length > 0 && (D.RequestURI ?? "") == R.URL)
				{
					R.Username = D.UserName;
					string Password = "";
					bool Accept = false;
					if (FOnGetUserPassword != null)
						FOnGetUserPassword(this, R, ref Password, ref Accept);
					D.Password = Password;
					Ok = Accept && D.CalcHash(TElDigestAuth.CalcHA1(D.UserName, FAuthRealm, Password)) == (D.Response ?? "").ToLowerInvariant();
					if (Ok)
						R.FAuthMethod = "Digest";
				}
			}
			if (!Ok)
			{
				byte[] N = new byte[16];
				SBRandom.__Global.SBRndGenerate(N, 0, 16);
				FDigestNonce = BitConverter.ToString(N).Replace("-", "").ToLowerInvariant();
				TElHTTPServerResponseParams Resp = new TElHTTPServerResponseParams();
				Resp.StatusCode = 401;
				Resp.ContentLength = 0;
				Resp.CustomHeaders.Add("WWW-Authenticate: Basic realm=\"" + FAuthRealm + "\"");
				Resp.CustomHeaders.Add("WWW-Authenticate: Digest realm=\"" + FAuthRealm + "\", qop=\"auth\", nonce=\"" + FDigestNonce + "\"");
				SendResponseHeaders(R, Resp);
				ResponseComplete();
			}
			return Ok;
		}

		/// <summary>
		/// Body bytes (a Content-Length body or chunked, RFC 7230 4.1) to OnData; returns how
		/// many were taken.
		/// </summary>
		protected internal int ProcessBody(byte[] Data)
		{
			int Pos = 0;
			while (Pos < Data.Length && FInBody)
			{
				if (FBodyLeft > 0)
				{
					int n = (int)Math.Min(FBodyLeft, Data.Length - Pos);
					byte[] Part = SBUtils.__Global.CloneArray(Data, Pos, n);
					Pos += n;
					FBodyLeft -= n;
					FRequest.FContentReceived += n;
					if (!FSkipBody && FOnData != null)
						FOnData(this, Part);
					if (FBodyLeft == 0 && FRequest.Chunked)
						FChunkState = 2;
					else if (FBodyLeft == 0)
						BodyDone();
					continue;
				}
				int Eol = IndexOf(Data, Pos, new byte[] { 13, 10 });
				if (Eol < 0)
					return Pos;
				string Line = Encoding.ASCII.GetString(Data, Pos, Eol - Pos);
				Pos = Eol + 2;
				if (FChunkState == 2)
				{
					FChunkState = 0;
					continue;
				}
				if (FChunkState == 3)
				{
					if (Line.Length == 0)
						BodyDone();
					continue;
				}
				int Semi = Line.IndexOf(';');
				long Size;
				if (!long.TryParse(Semi >= 0 ? Line.Substring(0, Semi) : Line, System.Globalization.NumberStyles.HexNumber, null, out Size) || Size < 0)
				{
					SendError(400);
					Close(false);
					return Data.Length;
				}
				if (Size == 0)
					FChunkState = 3;
				else
					FBodyLeft = Size;
			}
			return Pos;
		}

		protected internal void BodyDone()
		{
			FInBody = false;
			if (!FSkipBody && FOnRequestBodyReceived != null)
				FOnRequestBodyReceived(this, FRequest);
		}

		/// <summary>The WebSocket opening handshake (RFC 6455 4.2.2) and the hand-over to a TElWebSocketServer.</summary>
		protected internal void StartWebSocket(string Key)
		{
			string Accept;
			using (var sha = System.Security.Cryptography.SHA1.Create())
				Accept = Convert.ToBase64String(sha.ComputeHash(Encoding.ASCII.GetBytes(Key.Trim() + "258EAFA5-E914-47DA-95CA-C5AB0DC85B11")));
			SBWebSocketServer.TElWebSocketServer WS = new SBWebSocketServer.TElWebSocketServer(FSSLServer);
			if (FOnBeforeWebSocketServerUsed != null)
				FOnBeforeWebSocketServerUsed(this, WS);
			TElHTTPServerResponseParams Resp = new TElHTTPServerResponseParams();
			Resp.StatusCode = 101;
			Resp.UseKeepAlive = true;
			Resp.CustomHeaders.Add("Upgrade: websocket");
			Resp.CustomHeaders.Add("Connection: Upgrade");
			Resp.CustomHeaders.Add("Sec-WebSocket-Accept: " + Accept);
			foreach (string h in FRequest.CustomHeaders)
				if (h.StartsWith("Sec-WebSocket-Protocol:", StringComparison.OrdinalIgnoreCase))
					foreach (string p in h.Substring(23).Split(','))
						if (WS.SubProtocol == null && WS.FindSubProtocol(p.Trim()) != null)
						{
							WS.SubProtocol = WS.FindSubProtocol(p.Trim());
							Resp.CustomHeaders.Add("Sec-WebSocket-Protocol: " + WS.SubProtocol.Name);
						}
			SendResponseHeaders(FRequest, Resp);
			FWebSocket = WS;
			if (FOnWebSocketConnectionEstablished != null)
				FOnWebSocketConnectionEstablished(this, WS);
			byte[] Rest = FInput.ToArray();
			FInput.SetLength(0);
			if (Rest.Length > 0)
				WS.DataReceived(Rest);
		}

		#endregion

		#region Responses

		protected internal void SendError(int Code)
		{
			TElHTTPServerResponseParams Resp = new TElHTTPServerResponseParams();
			Resp.StatusCode = Code;
			Resp.ContentLength = 0;
			SendResponseHeaders(FRequest ?? new TElHTTPServerRequestParams(), Resp);
			ResponseComplete();
		}

		/// <summary>
		/// The status line and headers of a response: Date, Server, Content-Type,
		/// Content-Length or chunked transfer, Location, Set-Cookie, Content-Range, Connection
		/// and the custom headers.
		/// </summary>
		public void SendResponseHeaders(TElHTTPServerRequestParams RequestParameters, TElHTTPServerResponseParams ResponseParameters)
		{
			TElHTTPServerResponseParams P = ResponseParameters;
			StringBuilder S = new StringBuilder();
			string Reason = P.ReasonPhrase.Length > 0 ? P.ReasonPhrase : __Global.GetDefaultReasonPhrase(P.StatusCode);
			bool Http10 = RequestParameters != null && RequestParameters.HTTPVersion == TSBHTTPVersion.hvHTTP10;
			S.Append(Http10 ? "HTTP/1.0 " : "HTTP/1.1 ").Append(P.StatusCode).Append(' ').Append(Reason).Append("\r\n");
			S.Append("Date: ").Append(TElHTTPUtils.DateTimeToHTTPTime(DateTime.UtcNow)).Append("\r\n");
			if (P.Server.Length > 0)
				S.Append("Server: ").Append(P.Server).Append("\r\n");
			if (P.ContentType.Length > 0)
				S.Append("Content-Type: ").Append(P.ContentType).Append("\r\n");
			FChunkedResponse = P.UseChunkedTransfer && !Http10 && P.StatusCode >= 200 && P.StatusCode != 204 && P.StatusCode != 304;
			if (FChunkedResponse)
				S.Append("Transfer-Encoding: chunked\r\n");
			else if (P.StatusCode >= 200 && P.StatusCode != 204 && P.StatusCode != 304)
				S.Append("Content-Length: ").Append(Math.Max(P.ContentLength, 0)).Append("\r\n");
			if (P.Location.Length > 0)
				S.Append("Location: ").Append(P.Location).Append("\r\n");
			foreach (string c in P.Cookies)
				S.Append("Set-Cookie: ").Append(c).Append("\r\n");
			if (P.ContentRangeStart >= 0 && P.ContentRangeEnd >= 0)
				S.Append("Content-Range: bytes ").Append(P.ContentRangeStart).Append('-').Append(P.ContentRangeEnd).Append('/')
					.Append(P.ContentRangeFullSize >= 0 ? P.ContentRangeFullSize.ToString() : "*").Append("\r\n");
			if (P.StatusCode != 101)
			{
				FKeepAlive = FKeepAlive && P.UseKeepAlive;
				S.Append("Connection: ").Append(FKeepAlive ? "keep-alive" : "close").Append("\r\n");
			}
			foreach (string h in P.CustomHeaders)
				S.Append(h).Append("\r\n");
			S.Append("\r\n");
			FResponseHeadersSent = true;
			SendRaw(Encoding.UTF8.GetBytes(S.ToString()));
		}

		public void SendResponseData(byte[] Buffer, int Index, int Count)
		{
			if (FHeadRequest || Count <= 0)
				return;
			if (FChunkedResponse)
				SendRaw(SBUtils.__Global.SBConcatArrays(Encoding.ASCII.GetBytes(Count.ToString("x") + "\r\n"),
					SBUtils.__Global.CloneArray(Buffer, Index, Count), new byte[] { 13, 10 }));
			else
				SendRaw(SBUtils.__Global.CloneArray(Buffer, Index, Count));
		}

		/// <summary>The stream's content from its position on.</summary>
		public void SendResponseData(Stream Data)
		{
			byte[] Buf = new byte[65536];
			int n;
			while ((n = Data.Read(Buf, 0, Buf.Length)) > 0)
				SendResponseData(Buf, 0, n);
		}

		/// <summary>Ends the response (the last chunk); without keep-alive the connection is closed.</summary>
		public void ResponseComplete()
		{
			if (FChunkedResponse)
				SendRaw(Encoding.ASCII.GetBytes("0\r\n\r\n"));
			FChunkedResponse = false;
			if (!FKeepAlive && FActive)
				Close(false);
		}

		#endregion

		#region Properties and events

		public bool Active { get { return FActive; } }
		/// <summary>HTTP over TLS (the default) or plain HTTP.</summary>
		public bool SSLMode { get { return FSSLMode; } set { FSSLMode = value; } }
		/// <summary>Send 403 when OnRequestHeadersReceived refuses a request.</summary>
		public bool SendForbiddenAuto { get { return FSendForbiddenAuto; } set { FSendForbiddenAuto = value; } }
		public string AuthRealm { get { return FAuthRealm; } set { FAuthRealm = value ?? ""; } }
		public TElSSLServer SSLServer { get { return FSSLServer; } }
		public short SSLVersions { get { return FSSLServer.Versions; } set { FSSLServer.Versions = value; } }
		public bool SSLClientAuthentication { get { return FSSLServer.ClientAuthentication; } set { FSSLServer.ClientAuthentication = value; } }
		public TSBAuthenticationLevel SSLAuthenticationLevel { get { return FSSLServer.AuthenticationLevel; } set { FSSLServer.AuthenticationLevel = value; } }
		public TElSessionPool SSLSessionPool { get { return FSSLServer.SessionPool; } set { FSSLServer.SessionPool = value; } }
		public bool SSLForceCertificateChain { get { return FSSLServer.ForceCertificateChain; } set { FSSLServer.ForceCertificateChain = value; } }
		public TElCustomCertStorage CertStorage { get { return FSSLServer.CertStorage; } set { FSSLServer.CertStorage = value; } }
		public TElCustomCertStorage ClientCertStorage { get { return FSSLServer.ClientCertStorage; } set { FSSLServer.ClientCertStorage = value; } }
		public SBSRP.TElSRPCredentialStore SRPCredentialStore { get { return FSRPCredentialStore; } set { FSRPCredentialStore = value; } }
		public TElServerSSLExtensions SSLExtensions { get { return FSSLServer.Extensions; } }
		public TElClientSSLExtensions SSLPeerExtensions { get { return FSSLServer.PeerExtensions; } }
		public SBWebSocketServer.TElWebSocketServer WebSocketServer { get { return FWebSocket; } }

		public void AddCertTypeHandler(TElSSLCertificateTypeHandler Handler) { FSSLServer.AddCertTypeHandler(Handler); }
		public void RemoveCertTypeHandler(TElSSLCertificateTypeHandler Handler) { FSSLServer.RemoveCertTypeHandler(Handler); }
		public TElSSLCertificateTypeHandler GetCertTypeHandler(TElSSLCertificateType CertType) { return FSSLServer.GetCertTypeHandler(CertType); }

		public event TSBSendEvent OnSend { add { FOnSend += value; } remove { FOnSend -= value; } }
		public event TSBReceiveEvent OnReceive { add { FOnReceive += value; } remove { FOnReceive -= value; } }
		/// <summary>A piece of the request body.</summary>
		public event TSBDataEvent OnData { add { FOnData += value; } remove { FOnData -= value; } }
		public event TSBOpenConnectionEvent OnOpenConnection { add { FOnOpenConnection += value; } remove { FOnOpenConnection -= value; } }
		public event TSBCloseConnectionEvent OnCloseConnection { add { FOnCloseConnection += value; } remove { FOnCloseConnection -= value; } }
		public event TSBHTTPAfterAuthorizationEvent OnRequestHeadersReceived { add { FOnRequestHeadersReceived += value; } remove { FOnRequestHeadersReceived -= value; } }
		public event TSBHTTPAfterAuthorizationEvent OnAfterAuthorization { add { FOnAfterAuthorization += value; } remove { FOnAfterAuthorization -= value; } }
		public event TSBHTTPRequestBodyReceivedEvent OnRequestBodyReceived { add { FOnRequestBodyReceived += value; } remove { FOnRequestBodyReceived -= value; } }
		public event TSBOnGetUserPasswordEvent OnGetUserPassword { add { FOnGetUserPassword += value; } remove { FOnGetUserPassword -= value; } }
		public event TSBHTTPBeforeWebSocketServerUsedEvent OnBeforeWebSocketServerUsed { add { FOnBeforeWebSocketServerUsed += value; } remove { FOnBeforeWebSocketServerUsed -= value; } }
		public event TSBHTTPWebSocketConnectionEstablishedEvent OnWebSocketConnectionEstablished { add { FOnWebSocketConnectionEstablished += value; } remove { FOnWebSocketConnectionEstablished -= value; } }
		public event TSBErrorEvent OnSSLError { add { FSSLServer.OnError += value; } remove { FSSLServer.OnError -= value; } }
		public event TSBCertificateValidateEvent OnCertificateValidate { add { FSSLServer.OnCertificateValidate += value; } remove { FSSLServer.OnCertificateValidate -= value; } }
		public event TNotifyEvent OnCiphersNegotiated { add { FSSLServer.OnCiphersNegotiated += value; } remove { FSSLServer.OnCiphersNegotiated -= value; } }
		public event TSBExtensionsReceivedEvent OnExtensionsReceived { add { FSSLServer.OnExtensionsReceived += value; } remove { FSSLServer.OnExtensionsReceived -= value; } }
		public event TSBExtensionsPreparedEvent OnExtensionsPrepared { add { FSSLServer.OnExtensionsPrepared += value; } remove { FSSLServer.OnExtensionsPrepared -= value; } }
		public event TSBServerKeyNeededEvent OnKeyNeeded { add { FSSLServer.OnKeyNeeded += value; } remove { FSSLServer.OnKeyNeeded -= value; } }
		public event TSBRenegotiationStartEvent OnRenegotiationStart { add { FSSLServer.OnRenegotiationStart += value; } remove { FSSLServer.OnRenegotiationStart -= value; } }
		public event TSBCertificateURLsEvent OnCertificateURLs { add { FSSLServer.OnCertificateURLs += value; } remove { FSSLServer.OnCertificateURLs -= value; } }
		public event TSBServerSrpDbNeededEvent OnGetSrpDb { add { FSSLServer.OnSrpDbNeeded += value; } remove { FSSLServer.OnSrpDbNeeded -= value; } }

		#endregion
	}
}
