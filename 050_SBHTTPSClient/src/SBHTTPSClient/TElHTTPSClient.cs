using System;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using System.Text;
using SBUtils;
using SBStringList;
using SBSocket;
using SBHTTPSCommon;
using SBHTTPSConstants;

namespace SBHTTPSClient
{
	/// <summary>
	/// Asks whether a redirection to NewURL (which the handler may change) is followed.
	/// </summary>
	public delegate void TSBHTTPRedirectionEvent(object Sender, string OldURL, ref string NewURL, ref bool AllowRedirection);

	/// <summary>
	/// Asks for the next piece of a body sent by length (Put(URL, ContentLength)): up to MaxSize
	/// bytes go into Buffer, Written tells how many; 0 ends the body.
	/// </summary>
	public delegate void TSBHTTPDynamicDataNeededEvent(object Sender, ref byte[] Buffer, int MaxSize, out int Written);

	public enum TSBHTTPKeepAlivePolicy
	{
		kapStandardDefined,
		kapPreferKeepAlive,
		kapStatefulConnection
	}

	/// <summary>
	/// The HTTP/1.1 client: one request at a time over a TElSocket, kept open between requests to
	/// the same host where the keep-alive policy and the server allow; https URLs go through the
	/// TLS client. The response body goes to OutputStream (or is kept for GetProcessedOutput),
	/// its headers to ResponseHeaders; each request method returns the status code.
	/// </summary>
	public partial class TElHTTPSClient : TSBControlBase
	{
		protected internal TElHTTPRequestParams FRequestParameters;
		protected internal TElStringList FResponseHeaders;
		protected internal Stream FOutputStream;
		protected internal MemoryStream FResponseBody;
		protected internal int FServerStatusCode;
		protected internal string FServerReasonPhrase = "";
		protected internal long FContentLength = -1;
		protected internal TSBHTTPVersion FHTTPVersion = TSBHTTPVersion.hvHTTP11;
		protected internal TSBHTTPKeepAlivePolicy FKeepAlivePolicy = TSBHTTPKeepAlivePolicy.kapStandardDefined;
		protected internal int FMaxRedirections = 10;
		protected internal bool FUseCompression = true;
		protected internal bool FUseOAuth2;
		protected internal bool FAllowHashSignInURL;
		protected internal int FSocketTimeout = 60000;
		protected internal string FUserAgent = "SecureBlackbox";
		protected internal volatile bool FCancelRequest;
		protected internal TSBHTTPRedirectionEvent FOnRedirection;
		protected internal TSBHTTPDynamicDataNeededEvent FOnDynamicDataNeeded;
		protected internal SBSSLCommon.TSBDataEvent FOnData;

		protected internal TElSocket FSocket;
		protected internal string FConnHost = "";
		protected internal int FConnPort;
		protected internal bool FConnSecure;
		protected internal bool FSSLEnabled;
		protected internal byte[] FInBuf = new byte[16384];
		protected internal int FInStart, FInEnd;
		protected internal long FDynamicLength = -1;

		public TElHTTPSClient() : base()
		{
			FRequestParameters = new TElHTTPRequestParams();
			FResponseHeaders = new TElStringList();
			FResponseBody = new MemoryStream();
		}

		public TElHTTPSClient(Component AOwner) : this()
		{
		}

		public override void Destroy()
		{
			Close(true);
			FRequestParameters.Dispose();
			base.Destroy();
		}

		#region Requests

		public int Get(string URL) { return Request("GET", URL, null, 0); }

		public int Head(string URL) { return Request("HEAD", URL, null, 0); }

		public int Delete(string URL) { return Request("DELETE", URL, null, 0); }

		public int Options(string URL) { return Request("OPTIONS", URL, null, 0); }

		public int Post(string URL, string Content) { return Post(URL, Encoding.UTF8.GetBytes(Content ?? "")); }

		public int Post(string URL, byte[] Content) { return Request("POST", URL, Content == null ? null : new MemoryStream(Content, false), Content == null ? 0 : Content.Length); }

		public int Post(string URL, Stream Content, bool CloseStream) { return StreamRequest("POST", URL, Content, CloseStream); }

		public int Put(string URL, string Content) { return Put(URL, Encoding.UTF8.GetBytes(Content ?? "")); }

		public int Put(string URL, byte[] Content) { return Request("PUT", URL, Content == null ? null : new MemoryStream(Content, false), Content == null ? 0 : Content.Length); }

		public int Put(string URL, byte[] Content, int StartIndex, int Count) { return Request("PUT", URL, new MemoryStream(Content, StartIndex, Count, false), Count); }

		public int Put(string URL, Stream Content, bool CloseStream) { return StreamRequest("PUT", URL, Content, CloseStream); }

		/// <summary>
		/// Sends a body that OnDynamicDataNeeded supplies piece by piece: ContentLength bytes, or
		/// chunked until the handler gives no more when ContentLength is -1.
		/// </summary>
		public int Put(string URL, long ContentLength)
		{
			FDynamicLength = ContentLength;
			try
			{
				return Request("PUT", URL, null, ContentLength < 0 ? -1 : ContentLength);
			}
			finally
			{
				FDynamicLength = -1;
			}
		}

		public int CustomRequest(string URL, string Method, Stream Content, bool CloseStream) { return StreamRequest(Method, URL, Content, CloseStream); }

		/// <summary>
		/// Posts a multipart/form-data form: the Fields lines ("name=value") and, when FileData is
		/// set, one file part named FileField with FileName and ContentType.
		/// </summary>
		public int PostWebForm(string URL, TElStringList Fields, string FileField, string FileName, Stream FileData, string ContentType, bool CloseStream)
		{
			string Boundary = "----SBBoundary" + Guid.NewGuid().ToString("N");
			MemoryStream Body = new MemoryStream();
			try
			{
				for (int i = 0; Fields != null && i < Fields.Count; i++)
				{
					string Name = Fields.get_Names(i), Value = Fields.ValueFromIndex(i);
					WriteAscii(Body, "--" + Boundary + "\r\nContent-Disposition: form-data; name=\"" + Name + "\"\r\n\r\n");
					byte[] V = Encoding.UTF8.GetBytes(Value);
					Body.Write(V, 0, V.Length);
					WriteAscii(Body, "\r\n");
				}
				if (FileData != null)
				{
					WriteAscii(Body, "--" + Boundary + "\r\nContent-Disposition: form-data; name=\"" + FileField + "\"; filename=\"" + FileName + "\"\r\nContent-Type: " +
						(string.IsNullOrEmpty(ContentType) ? "application/octet-stream" : ContentType) + "\r\n\r\n");
					FileData.CopyTo(Body);
					WriteAscii(Body, "\r\n");
				}
				WriteAscii(Body, "--" + Boundary + "--\r\n");
				string OldType = FRequestParameters.ContentType;
				FRequestParameters.ContentType = "multipart/form-data; boundary=" + Boundary;
				try
				{
					Body.Position = 0;
					return Request("POST", URL, Body, Body.Length);
				}
				finally
				{
					FRequestParameters.ContentType = OldType;
				}
			}
			finally
			{
				if (CloseStream && FileData != null)
					FileData.Dispose();
			}
		}

		int StreamRequest(string Method, string URL, Stream Content, bool CloseStream)
		{
			try
			{
				return Request(Method, URL, Content, Content == null ? 0 : Content.Length - Content.Position);
			}
			finally
			{
				if (CloseStream && Content != null)
					Content.Dispose();
			}
		}

		static void WriteAscii(Stream S, string Text)
		{
			byte[] B = Encoding.UTF8.GetBytes(Text);
			S.Write(B, 0, B.Length);
		}

		/// <summary>
		/// Breaks off the request under way (from another thread or an event handler).
		/// </summary>
		public void CancelRequest()
		{
			FCancelRequest = true;
		}

		/// <summary>
		/// Sends one request and reads its response, following redirections up to MaxRedirections.
		/// Size is the body's length, -1 for a chunked body.
		/// </summary>
		protected internal int Request(string Method, string URL, Stream Body, long Size)
		{
			FCancelRequest = false;
			if (FSAMLAdapter != null)
				return AdapterRequest(Method, URL, Body, Size);
			long BodyStart = Body != null && Body.CanSeek ? Body.Position : 0;
			string CurrentURL = URL;
			string CurrentMethod = Method;
			for (int Redirections = 0; ; Redirections++)
			{
				int Code = DoRequest(CurrentMethod, CurrentURL, Body, Size);
				string Location = GetHeaderByName(FResponseHeaders, "Location");
				if (!(Code == 301 || Code == 302 || Code == 303 || Code == 307 || Code == 308) || Location.Length == 0 || Redirections >= FMaxRedirections)
					return Code;
				string NewURL = new Uri(new Uri(CurrentURL), Location).AbsoluteUri;
				bool Allow = true;
				if (FOnRedirection != null)
					FOnRedirection(this, CurrentURL, ref NewURL, ref Allow);
				if (!Allow)
					return Code;
				if (Code == 303 || ((Code == 301 || Code == 302) && CurrentMethod == "POST"))
				{
					CurrentMethod = "GET";
					Body = null;
					Size = 0;
				}
				else if (Body != null)
				{
					if (!Body.CanSeek)
						return Code;
					Body.Position = BodyStart;
				}
				CurrentURL = NewURL;
			}
		}

		protected internal int DoRequest(string Method, string URL, Stream Body, long Size)
		{
			string Protocol = "", User = "", Pass = "", Host = "", Path = "", Anchor = "", Params = "";
			ushort Port = 0;
			string ParsedURL = FAllowHashSignInURL ? URL.Replace("#", "%23") : URL;
			SBStrUtils.__Global.ParseURL(ParsedURL, false, ref Protocol, ref User, ref Pass, ref Host, ref Port, ref Path, ref Anchor, ref Params, "http");
			Protocol = Protocol.ToLowerInvariant();
			if (Protocol != "http" && Protocol != "https")
				throw new EElHTTPSClientError(SBHTTPSCommon.__Global.SB_HTTP_ERROR_INVALID_PROTOCOL_IN_URI, "Invalid protocol in URI: %s", Protocol);
			if (Host.Length == 0)
				throw new EElHTTPSClientError(SBHTTPSCommon.__Global.SB_HTTP_ERROR_INVALID_PROTOCOL_IN_URI, "No host in URI: %s", URL);
			if (Params.Length > 0)
				Path += "?" + Params;
			bool Secure = Protocol == "https";

			FResponseHeaders.Clear();
			FResponseBody.SetLength(0);
			FServerStatusCode = 0;
			FServerReasonPhrase = "";
			FContentLength = -1;

			bool Fresh = EnsureConnected(Host, Port, Secure);
			byte[] Head = Encoding.UTF8.GetBytes(BuildRequestHeader(Method, Host, Port, Secure, Path, Size, User, Pass));
			try
			{
				IntSend(Head, 0, Head.Length);
				if (Size != 0)
					SendBody(Body, Size);
				ReadResponse(Method);
			}
			catch (EElHTTPSConnectionShutdownError)
			{
				// A kept connection that the server had closed meanwhile: the request is tried once
				// more on a new one.
				if (Fresh || FServerStatusCode != 0 || (Body != null && !Body.CanSeek))
					throw;
				Close(true);
				return DoRequest(Method, URL, Body, Size);
			}
			if (!KeepConnection())
				Close(false);
			return FServerStatusCode;
		}

		protected internal string BuildRequestHeader(string Method, string Host, int Port, bool Secure, string Path, long Size, string User, string Pass)
		{
			StringBuilder H = new StringBuilder();
			TElHTTPRequestParams P = FRequestParameters;
			H.Append(Method).Append(' ').Append(Path).Append(FHTTPVersion == TSBHTTPVersion.hvHTTP10 ? " HTTP/1.0\r\n" : " HTTP/1.1\r\n");
			H.Append("Host: ").Append(Host);
			if (Port != (Secure ? 443 : 80))
				H.Append(':').Append(Port);
			H.Append("\r\n");
			if (!HasCustomHeader("User-Agent") && FUserAgent.Length > 0)
				H.Append("User-Agent: ").Append(FUserAgent).Append("\r\n");
			if (FUseCompression && !HasCustomHeader("Accept-Encoding"))
				H.Append("Accept-Encoding: gzip, deflate\r\n");
			if (FKeepAlivePolicy != TSBHTTPKeepAlivePolicy.kapStandardDefined)
				H.Append("Connection: Keep-Alive\r\n");
			else if (FHTTPVersion == TSBHTTPVersion.hvHTTP10)
				H.Append("Connection: close\r\n");
			if (P.Date != DateTime.MinValue)
				H.Append("Date: ").Append(TElHTTPUtils.DateTimeToHTTPTime(P.Date)).Append("\r\n");
			if (P.Authorization.Length > 0)
				H.Append("Authorization: ").Append(P.Authorization).Append("\r\n");
			else if (FUseOAuth2 && P.Password.Length > 0)
				H.Append("Authorization: Bearer ").Append(P.Password).Append("\r\n");
			else if (P.Username.Length > 0 || User.Length > 0)
			{
				string Credentials = P.Username.Length > 0 ? P.Username + ":" + P.Password : SBEncoding.__Global.URLDecode(User) + ":" + SBEncoding.__Global.URLDecode(Pass);
				H.Append("Authorization: Basic ").Append(Convert.ToBase64String(Encoding.UTF8.GetBytes(Credentials))).Append("\r\n");
			}
			string Cookie = P.GetCookie();
			if (Cookie.Length > 0)
				H.Append("Cookie: ").Append(Cookie).Append("\r\n");
			if (P.IfMatch.Length > 0)
				H.Append("If-Match: ").Append(P.IfMatch).Append("\r\n");
			if (P.IfNoneMatch.Length > 0)
				H.Append("If-None-Match: ").Append(P.IfNoneMatch).Append("\r\n");
			if (P.ContentRangeStart >= 0)
				H.Append("Content-Range: bytes ").Append(P.ContentRangeStart).Append('-').Append(P.ContentRangeEnd >= 0 ? P.ContentRangeEnd : P.ContentRangeStart + Math.Max(Size, 1) - 1)
					.Append('/').Append(P.ContentRangeFullSize >= 0 ? P.ContentRangeFullSize.ToString() : "*").Append("\r\n");
			if (Size != 0 || Method == "POST" || Method == "PUT")
			{
				if (P.ContentType.Length > 0)
					H.Append("Content-Type: ").Append(P.ContentType).Append("\r\n");
				if (Size < 0)
					H.Append("Transfer-Encoding: chunked\r\n");
				else
					H.Append("Content-Length: ").Append(Size).Append("\r\n");
			}
			for (int i = 0; i < P.CustomHeaders.Count; i++)
				H.Append(P.CustomHeaders.get_Strings(i)).Append("\r\n");
			H.Append("\r\n");
			return H.ToString();
		}

		bool HasCustomHeader(string Name)
		{
			return TElHTTPUtils.GetHeaderByName(FRequestParameters.CustomHeaders, Name).Length > 0;
		}

		void SendBody(Stream Body, long Size)
		{
			byte[] Buf = new byte[16384];
			long Left = Size;
			while (Size < 0 || Left > 0)
			{
				CheckCancel();
				int N;
				if (Body != null)
					N = Body.Read(Buf, 0, (int)(Size < 0 ? Buf.Length : Math.Min(Buf.Length, Left)));
				else if (FOnDynamicDataNeeded != null)
					FOnDynamicDataNeeded(this, ref Buf, (int)(Size < 0 ? Buf.Length : Math.Min(Buf.Length, Left)), out N);
				else
					N = 0;
				if (N <= 0)
					break;
				if (Size < 0)
				{
					byte[] Len = Encoding.ASCII.GetBytes(N.ToString("x") + "\r\n");
					IntSend(Len, 0, Len.Length);
					IntSend(Buf, 0, N);
					IntSend(SBConstants.__Global.CRLFByteArray, 0, 2);
				}
				else
				{
					IntSend(Buf, 0, N);
					Left -= N;
				}
			}
			if (Size < 0)
			{
				byte[] End = Encoding.ASCII.GetBytes("0\r\n\r\n");
				IntSend(End, 0, End.Length);
			}
			else if (Left > 0)
				throw new EElHTTPSClientError(SBHTTPSCommon.__Global.SB_HTTP_ERROR_REQUEST_NOT_COMPLETED, "The request body ended %d bytes short", (int)Left);
		}

		#endregion

		#region Response

		protected internal void ReadResponse(string Method)
		{
			string Status;
			do
			{
				Status = ReadLine();
				FResponseHeaders.Clear();
				if (!Status.StartsWith("HTTP/", StringComparison.Ordinal))
					throw new EElHTTPSClientError(SBHTTPSCommon.__Global.SB_HTTP_ERROR_CANT_PARSE_RESPONSE, "Invalid HTTP status line: %s", Status);
				string[] Parts = Status.Split(new char[] { ' ' }, 3);
				int Code;
				if (Parts.Length < 2 || !int.TryParse(Parts[1], out Code))
					throw new EElHTTPSClientError(SBHTTPSCommon.__Global.SB_HTTP_ERROR_CANT_PARSE_RESPONSE, "Invalid HTTP status line: %s", Status);
				FServerStatusCode = Code;
				FServerHTTP10 = Parts[0] == "HTTP/1.0";
				FServerReasonPhrase = Parts.Length > 2 ? Parts[2] : "";
				for (string Line = ReadLine(); Line.Length > 0; Line = ReadLine())
				{
					if ((Line[0] == ' ' || Line[0] == '\t') && FResponseHeaders.Count > 0)
						FResponseHeaders.set_Strings(FResponseHeaders.Count - 1, FResponseHeaders.get_Strings(FResponseHeaders.Count - 1) + " " + Line.Trim());
					else
						FResponseHeaders.Add(Line);
				}
			}
			while (FServerStatusCode >= 100 && FServerStatusCode < 200);

			string CL = GetHeaderByName(FResponseHeaders, "Content-Length");
			long Length;
			FContentLength = CL.Length > 0 && long.TryParse(CL, out Length) ? Length : -1;
			bool NoBody = Method == "HEAD" || FServerStatusCode == 204 || FServerStatusCode == 304;
			if (NoBody)
				return;
			string Encoding_ = GetHeaderByName(FResponseHeaders, "Content-Encoding").ToLowerInvariant();
			Stream Target = FOutputStream ?? FResponseBody;
			Stream Sink = new TElHTTPBodySink(this, Target);
			Stream Decoder = null;
			if (Encoding_ == "gzip" || Encoding_ == "x-gzip")
				Decoder = new GZipStream(new TElHTTPBodyReader(this), CompressionMode.Decompress);
			else if (Encoding_ == "deflate")
				Decoder = new DeflateStream(new TElHTTPBodyReader(this), CompressionMode.Decompress);
			if (GetHeaderByName(FResponseHeaders, "Transfer-Encoding").ToLowerInvariant().Contains("chunked"))
				FBodyLeft = -2;
			else
				FBodyLeft = FContentLength;
			if (Decoder != null)
			{
				using (Decoder)
					Decoder.CopyTo(Sink);
			}
			else
			{
				byte[] Buf = new byte[16384];
				int N;
				while ((N = ReadBody(Buf, 0, Buf.Length)) > 0)
					Sink.Write(Buf, 0, N);
			}
			if (FBodyLeft == -1)
				FBodyClosed = true;
		}

		/// <summary>
		/// What of the body is still to come: a count, -1 for "until the server closes", -2 for
		/// "at a chunk header", 0 for "done".
		/// </summary>
		protected internal long FBodyLeft;
		protected internal long FChunkLeft;
		protected internal bool FBodyClosed;
		protected internal bool FServerHTTP10;

		/// <summary>
		/// Reads the next piece of the (still encoded) body; 0 at its end.
		/// </summary>
		protected internal int ReadBody(byte[] Buf, int Off, int Count)
		{
			CheckCancel();
			if (FBodyLeft == 0)
				return 0;
			if (FBodyLeft == -2)
			{
				if (FChunkLeft == 0)
				{
					string Line = ReadLine();
					int Semi = Line.IndexOf(';');
					if (Semi >= 0)
						Line = Line.Substring(0, Semi);
					if (!long.TryParse(Line.Trim(), System.Globalization.NumberStyles.HexNumber, null, out FChunkLeft))
						throw new EElHTTPSClientError(SBHTTPSCommon.__Global.SB_HTTP_ERROR_TRANSFER_DECODING, "Invalid chunk size: %s", Line);
					if (FChunkLeft == 0)
					{
						while (ReadLine().Length > 0)
						{
						}
						FBodyLeft = 0;
						return 0;
					}
				}
				int N = Fill(Buf, Off, (int)Math.Min(Count, FChunkLeft), true);
				FChunkLeft -= N;
				if (FChunkLeft == 0)
					ReadLine();
				return N;
			}
			if (FBodyLeft == -1)
				return Fill(Buf, Off, Count, false);
			int Got = Fill(Buf, Off, (int)Math.Min(Count, FBodyLeft), true);
			FBodyLeft -= Got;
			return Got;
		}

		/// <summary>
		/// Takes up to Count bytes from the buffer, reading from the connection when it is empty.
		/// With Required, a connection closed before any byte is an error.
		/// </summary>
		int Fill(byte[] Buf, int Off, int Count, bool Required)
		{
			if (Count <= 0)
				return 0;
			if (FInStart == FInEnd && !ReadMore())
			{
				if (Required)
					throw new EElHTTPSClientError(SBHTTPSCommon.__Global.SB_HTTP_ERROR_CONNECT_LOST_UNEXPECTEDLY, "Connection lost unexpectedly");
				return 0;
			}
			int N = Math.Min(Count, FInEnd - FInStart);
			Buffer.BlockCopy(FInBuf, FInStart, Buf, Off, N);
			FInStart += N;
			return N;
		}

		bool ReadMore()
		{
			if (FInStart == FInEnd)
				FInStart = FInEnd = 0;
			if (FInEnd == FInBuf.Length)
			{
				if (FInStart > 0)
				{
					Buffer.BlockCopy(FInBuf, FInStart, FInBuf, 0, FInEnd - FInStart);
					FInEnd -= FInStart;
					FInStart = 0;
				}
				else
					Array.Resize(ref FInBuf, FInBuf.Length * 2);
			}
			int N = IntReceive(FInBuf, FInEnd, FInBuf.Length - FInEnd);
			FInEnd += N;
			return N > 0;
		}

		protected internal string ReadLine()
		{
			while (true)
			{
				for (int i = FInStart; i < FInEnd; i++)
					if (FInBuf[i] == 10)
					{
						int End = i > FInStart && FInBuf[i - 1] == 13 ? i - 1 : i;
						string Line = Encoding.UTF8.GetString(FInBuf, FInStart, End - FInStart);
						FInStart = i + 1;
						return Line;
					}
				if (FInEnd - FInStart > 65536)
					throw new EElHTTPSClientError(SBHTTPSCommon.__Global.SB_HTTP_ERROR_CANT_PARSE_RESPONSE, "Too long HTTP header line received");
				CheckCancel();
				if (!ReadMore())
				{
					if (FServerStatusCode == 0 && FInStart == FInEnd)
						throw new EElHTTPSConnectionShutdownError(SBHTTPSCommon.__Global.SB_HTTP_ERROR_CONNECT_LOST_UNEXPECTEDLY, "Connection closed by the server");
					throw new EElHTTPSClientError(SBHTTPSCommon.__Global.SB_HTTP_ERROR_CONNECT_LOST_UNEXPECTEDLY, "Connection lost unexpectedly");
				}
			}
		}

		void CheckCancel()
		{
			if (FCancelRequest)
			{
				Close(true);
				throw new EElHTTPSClientError(SBHTTPSCommon.__Global.SB_HTTP_ERROR_REQUEST_NOT_COMPLETED, "The request was cancelled");
			}
		}

		bool KeepConnection()
		{
			if (FBodyClosed || FSocket == null)
				return false;
			string Conn = GetHeaderByName(FResponseHeaders, "Connection").ToLowerInvariant();
			if (Conn.Contains("close"))
				return false;
			if (FKeepAlivePolicy != TSBHTTPKeepAlivePolicy.kapStandardDefined)
				return true;
			return FHTTPVersion == TSBHTTPVersion.hvHTTP11 && !FServerHTTP10 || Conn.Contains("keep-alive");
		}

		/// <summary>
		/// The body as it arrives: counted, handed to OnData and written to the target.
		/// </summary>
		class TElHTTPBodySink : Stream
		{
			readonly TElHTTPSClient FOwner;
			readonly Stream FTarget;
			public TElHTTPBodySink(TElHTTPSClient Owner, Stream Target) { FOwner = Owner; FTarget = Target; }
			public override void Write(byte[] Buffer, int Offset, int Count)
			{
				if (Count <= 0)
					return;
				FTarget.Write(Buffer, Offset, Count);
				if (FOwner.FSAMLAdapter != null)
					FOwner.FSAMLAdapter.HandleReadyData(SBUtils.__Global.CloneArray(Buffer, Offset, Count));
				if (FOwner.FOnData != null)
				{
					byte[] Piece = new byte[Count];
					System.Buffer.BlockCopy(Buffer, Offset, Piece, 0, Count);
					FOwner.FOnData(FOwner, Piece);
				}
			}
			public override bool CanRead { get { return false; } }
			public override bool CanSeek { get { return false; } }
			public override bool CanWrite { get { return true; } }
			public override long Length { get { throw new NotSupportedException(); } }
			public override long Position { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
			public override void Flush() { }
			public override int Read(byte[] Buffer, int Offset, int Count) { throw new NotSupportedException(); }
			public override long Seek(long Offset, SeekOrigin Origin) { throw new NotSupportedException(); }
			public override void SetLength(long Value) { throw new NotSupportedException(); }
		}

		/// <summary>
		/// The encoded body as a stream, for the decompressors.
		/// </summary>
		class TElHTTPBodyReader : Stream
		{
			readonly TElHTTPSClient FOwner;
			public TElHTTPBodyReader(TElHTTPSClient Owner) { FOwner = Owner; }
			public override int Read(byte[] Buffer, int Offset, int Count) { return FOwner.ReadBody(Buffer, Offset, Count); }
			public override bool CanRead { get { return true; } }
			public override bool CanSeek { get { return false; } }
			public override bool CanWrite { get { return false; } }
			public override long Length { get { throw new NotSupportedException(); } }
			public override long Position { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
			public override void Flush() { }
			public override long Seek(long Offset, SeekOrigin Origin) { throw new NotSupportedException(); }
			public override void SetLength(long Value) { throw new NotSupportedException(); }
			public override void Write(byte[] Buffer, int Offset, int Count) { throw new NotSupportedException(); }
		}

		#endregion

		#region Connection

		/// <summary>
		/// Opens a connection to Host:Port unless the kept one leads there; true when it is new.
		/// </summary>
		protected internal bool EnsureConnected(string Host, int Port, bool Secure)
		{
			if (FSocket != null && FConnHost == Host && FConnPort == Port && FConnSecure == Secure)
				return false;
			Close(true);
			TElSocket S = new TElSocket();
			S.Address = Host;
			S.Port = Port;
			int Res = S.Connect(FSocketTimeout);
			if (Res != 0)
				throw new EElHTTPSClientError(SBHTTPSCommon.__Global.SB_HTTP_ERROR_CONNECT_FAILED, "Cannot connect to %s:%d. Error: %d", Host, Port, Res);
			FSocket = S;
			FConnHost = Host;
			FConnPort = Port;
			FConnSecure = Secure;
			FSSLEnabled = Secure;
			FInStart = FInEnd = 0;
			FBodyClosed = false;
			if (Secure)
			{
				try
				{
					IntOpenSecure(Host);
				}
				catch
				{
					Close(true);
					throw;
				}
			}
			return true;
		}

		/// <summary>
		/// Sends over the connection (through TLS on an https connection).
		/// </summary>
		protected internal void IntSend(byte[] Buf, int Off, int Len)
		{
			if (FConnSecure)
			{
				IntSendSecure(Buf, Off, Len);
				return;
			}
			SocketSend(Buf, Off, Len);
		}

		protected internal void SocketSend(byte[] Buf, int Off, int Len)
		{
			while (Len > 0)
			{
				int Written = 0;
				int Res = FSocket.Send(Buf, Off, Len, ref Written);
				if (Res != 0)
					throw new EElHTTPSConnectionShutdownError(SBHTTPSCommon.__Global.SB_HTTP_ERROR_CONNECT_LOST_UNEXPECTEDLY, "Socket error %d while sending", Res);
				Off += Written;
				Len -= Written;
			}
		}

		/// <summary>
		/// Receives into Buf; 0 when the connection has ended.
		/// </summary>
		protected internal int IntReceive(byte[] Buf, int Off, int Len)
		{
			if (FSocket == null)
				return 0;
			if (FConnSecure)
				return IntReceiveSecure(Buf, Off, Len);
			return SocketReceive(Buf, Off, Len);
		}

		protected internal int SocketReceive(byte[] Buf, int Off, int Len)
		{
			DateTime Deadline = DateTime.UtcNow.AddMilliseconds(FSocketTimeout);
			while (!FSocket.CanReceive(100))
			{
				CheckCancel();
				if (FSocketTimeout > 0 && DateTime.UtcNow > Deadline)
					throw new EElHTTPSClientError(SBHTTPSCommon.__Global.SB_HTTP_ERROR_REQUEST_NOT_COMPLETED, "Timeout while waiting for the server");
			}
			byte[] Tmp = new byte[Len];
			int Received = 0;
			int Res = FSocket.Receive(ref Tmp, Len, ref Received);
			if (Res != 0)
				return 0;
			Buffer.BlockCopy(Tmp, 0, Buf, Off, Received);
			return Received;
		}

		/// <summary>
		/// Closes the connection (a kept one too); Silent closes without the TLS close alert.
		/// </summary>
		public void Close(bool Silent)
		{
			if (FSocket == null)
				return;
			if (FConnSecure && !Silent)
			{
				try
				{
					IntCloseSecure();
				}
				catch (Exception)
				{
				}
			}
			FSocket.Close(Silent);
			FSocket = null;
			FConnHost = "";
			FConnSecure = false;
		}

		#endregion

		#region Headers and output

		public string GetHeaderByName(TElStringList Headers, string Name)
		{
			return TElHTTPUtils.GetHeaderByName(Headers, Name);
		}

		public void GetHeadersByName(TElStringList Headers, string Name, TElStringList Res)
		{
			TElHTTPUtils.GetHeadersByName(Headers, Name, Res);
		}

		/// <summary>
		/// True when the last response is multipart (multipart/related or multipart/mixed).
		/// </summary>
		public bool IsResponseMultipart
		{
			get { return GetHeaderByName(FResponseHeaders, "Content-Type").StartsWith("multipart/", StringComparison.OrdinalIgnoreCase); }
		}

		/// <summary>
		/// Writes the last response's content to Stream: for a multipart response the first (root)
		/// part's body, else the whole body. Reads the body back from OutputStream when it went there.
		/// </summary>
		public void GetProcessedOutput(Stream Stream)
		{
			Stream Source = FOutputStream ?? FResponseBody;
			byte[] Data;
			if (Source.CanSeek)
			{
				long Pos = Source.Position;
				Source.Position = 0;
				MemoryStream M = new MemoryStream();
				Source.CopyTo(M);
				Source.Position = Pos;
				Data = M.ToArray();
			}
			else
				Data = FResponseBody.ToArray();
			string Boundary = IsResponseMultipart ? TElHTTPUtils.GetHeaderByName(FResponseHeaders, "Content-Type") : "";
			int B = Boundary.IndexOf("boundary=", StringComparison.OrdinalIgnoreCase);
			if (B < 0)
			{
				Stream.Write(Data, 0, Data.Length);
				return;
			}
			Boundary = Boundary.Substring(B + 9).Split(';')[0].Trim().Trim('"');
			byte[] Delim = Encoding.ASCII.GetBytes("--" + Boundary);
			int Start = IndexOf(Data, Delim, 0);
			if (Start < 0)
				throw new EElHTTPSClientError(SBHTTPSCommon.__Global.SB_HTTP_ERROR_CANT_PARSE_RESPONSE, SBHTTPSCommon.__Global.SInvalidMultipartFormContent);
			int HeadEnd = IndexOf(Data, SBConstants.__Global.CRLFCRLFByteArray, Start);
			int End = HeadEnd < 0 ? -1 : IndexOf(Data, Encoding.ASCII.GetBytes("\r\n--" + Boundary), HeadEnd);
			if (End < 0)
				throw new EElHTTPSClientError(SBHTTPSCommon.__Global.SB_HTTP_ERROR_CANT_PARSE_RESPONSE, SBHTTPSCommon.__Global.SInvalidMultipartFormContent);
			Stream.Write(Data, HeadEnd + 4, End - HeadEnd - 4);
		}

		static int IndexOf(byte[] Data, byte[] What, int From)
		{
			for (int i = From; i <= Data.Length - What.Length; i++)
			{
				int j = 0;
				while (j < What.Length && Data[i + j] == What[j])
					j++;
				if (j == What.Length)
					return i;
			}
			return -1;
		}

		#endregion

		#region Properties

		public TElHTTPRequestParams RequestParameters { get { return FRequestParameters; } }
		/// <summary>
		/// The headers that go with every request ("Name: value" lines): RequestParameters.CustomHeaders.
		/// </summary>
		public TElStringList RequestHeaders { get { return FRequestParameters.CustomHeaders; } }
		public TElStringList ResponseHeaders { get { return FResponseHeaders; } }
		public Stream OutputStream { get { return FOutputStream; } set { FOutputStream = value; } }
		public int ServerStatusCode { get { return FServerStatusCode; } }
		public string ServerReasonPhrase { get { return FServerReasonPhrase; } }
		/// <summary>
		/// The Content-Length of the last response, -1 when it had none.
		/// </summary>
		public long ContentLength { get { return FContentLength; } }
		public TSBHTTPVersion HTTPVersion { get { return FHTTPVersion; } set { FHTTPVersion = value; } }
		public TSBHTTPKeepAlivePolicy KeepAlivePolicy { get { return FKeepAlivePolicy; } set { FKeepAlivePolicy = value; } }
		public int MaxRedirections { get { return FMaxRedirections; } set { FMaxRedirections = value; } }
		public bool UseCompression { get { return FUseCompression; } set { FUseCompression = value; } }
		/// <summary>
		/// Sends RequestParameters.Password as an OAuth2 bearer token.
		/// </summary>
		public bool UseOAuth2 { get { return FUseOAuth2; } set { FUseOAuth2 = value; } }
		/// <summary>
		/// Keeps '#' in a URL as part of its path instead of starting the fragment.
		/// </summary>
		public bool AllowHashSignInURL { get { return FAllowHashSignInURL; } set { FAllowHashSignInURL = value; } }
		/// <summary>
		/// True while the connection is over TLS.
		/// </summary>
		public bool SSLEnabled { get { return FSSLEnabled; } }
		/// <summary>
		/// Milliseconds to wait for a connection or for data; 0 waits without limit.
		/// </summary>
		public int SocketTimeout { get { return FSocketTimeout; } set { FSocketTimeout = value; } }
		public string UserAgent { get { return FUserAgent; } set { FUserAgent = value; } }

		public event TSBHTTPRedirectionEvent OnRedirection
		{
			add { FOnRedirection = (TSBHTTPRedirectionEvent)Delegate.Combine(FOnRedirection, value); }
			remove { FOnRedirection = (TSBHTTPRedirectionEvent)Delegate.Remove(FOnRedirection, value); }
		}

		public event TSBHTTPDynamicDataNeededEvent OnDynamicDataNeeded
		{
			add { FOnDynamicDataNeeded = (TSBHTTPDynamicDataNeededEvent)Delegate.Combine(FOnDynamicDataNeeded, value); }
			remove { FOnDynamicDataNeeded = (TSBHTTPDynamicDataNeededEvent)Delegate.Remove(FOnDynamicDataNeeded, value); }
		}

		/// <summary>
		/// Each piece of the response body as it arrives (decoded).
		/// </summary>
		public event SBSSLCommon.TSBDataEvent OnData
		{
			add { FOnData = (SBSSLCommon.TSBDataEvent)Delegate.Combine(FOnData, value); }
			remove { FOnData = (SBSSLCommon.TSBDataEvent)Delegate.Remove(FOnData, value); }
		}

		#endregion
	}
}
