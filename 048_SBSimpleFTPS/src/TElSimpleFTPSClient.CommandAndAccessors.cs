/*
 * Sends FTP commands over the secured control channel, reads and checks their reply codes, and
 * builds the higher-level steps on top of that: feature discovery, transfer mode changes and file
 * uploads. IntSendCmd is the core path: the command is converted to the remote charset, sent with
 * CRLF, and its replies are checked against accepted code lists. In passive mode it can also open
 * the data connection before the final reply is read. GetFeatures fills the FExt*Supported and
 * FModeZSupported flags that SendModeRequest and FinalizeZLib later consult. The remaining
 * accessors mostly forward settings to the TLS client FClient, the control socket FSocket and,
 * when present, the data-side objects.
 */
using System;
using System.IO;
using System.Text;
using SBTypes;

namespace SBSimpleFTPS
{
	public partial class TElSimpleFTPSClient : SBUtils.TSBComponentBase
	{
		/// <summary>
		/// Returns the last reply code read. It throws EElFTPSError when not Active, and
		/// EElFTPSUnacceptedReplyError when a code fails its list. If IntermediateAcceptCodes is
		/// non-empty and does not start with AnyAccCodes[0], two replies are expected: the first
		/// must match the intermediate codes and the second must match AcceptCodes. Otherwise a
		/// single reply is checked against AcceptCodes.
		/// </summary>
		protected internal short IntSendCmd(string Command, short[] AcceptCodes, short[] IntermediateAcceptCodes, bool EstablishDataConnection = false, bool Outbound = false)
		{
			short result;
			byte[] cmd = null;
			byte[] buf;
			bool continuation;
			short code;
			if (!Active)
			{
				throw new EElFTPSError("FTPS Connection not present");
			}
			try
			{
				// DoControlSend receives both the original text and its encoded bytes before CRLF
				// is appended. The concatenation makes a new array, so the old one is released
				// through buf.
				cmd = ConvertToRemoteEncoding(Command);
				DoControlSend(Command, cmd);
				buf = cmd;
				cmd = SBUtils.__Global.SBConcatArrays(cmd, SBConstants.__Global.CRLFByteArray);
				SBUtils.__Global.ReleaseArray(ref buf);
				SendEnc(true, cmd);
				continuation = false;
				code = -1;
				try
				{
					// For a passive transfer the data connection is opened after the command is
					// sent and before its reply is waited for. ConnectDataViaProxy yields either a
					// reply code, which is checked at once, or -1 when no reply was read there.
					if (PassiveMode && EstablishDataConnection)
					{
						code = -1;
						try
						{
							code = (short)(ConnectDataViaProxy(FPasvHost, FPasvPort, AcceptCodes, Outbound));
							if (code != -1)
							{
								if (!CheckReply(code, AcceptCodes))
								{
									throw new EElFTPSUnacceptedReplyError(115713, code, "Unaccepted server reply code %d", code);
								}
							}
							// FAsyncReply is cleared before the secure data setup. Afterwards, a
							// positive value becomes the command's reply code if none was obtained
							// yet.
							FAsyncReply = 0;
							try
							{
								try
								{
									TuneSecureDataIfNeeded(EstablishDataConnection);
								}
								catch (Exception )
								{
									// Marks that the secure data setup failed, so the outer catch
									// can still read one more pending reply before rethrowing.
									continuation = true;
									throw;
								}
							}
							finally
							{
								if ((code == -1) && (FAsyncReply > 0))
								{
									code = (short)FAsyncReply;
								}
							}
						}
						finally
						{
							// Runs on both success and failure of the data-channel setup. If no
							// code was obtained from the proxy connect or from FAsyncReply, the
							// reply is read from the control channel here.
							if (code == -1)
							{
								code = GetReply(true);
							}
							// In this branch the code already held is the intermediate reply. It
							// is checked against the intermediate codes, and the next reply then
							// becomes the final code.
							if (IntermediateAcceptCodes != null && IntermediateAcceptCodes.Length > 0 && !(IntermediateAcceptCodes[0] == __Global.AnyAccCodes[0]))
							{
								if (!CheckReply(code, IntermediateAcceptCodes))
								{
									throw new EElFTPSUnacceptedReplyError(115713, code, "Unaccepted server reply code %d", code);
								}
								code = GetReply(true);
							}
							if (!CheckReply(code, AcceptCodes))
							{
								throw new EElFTPSUnacceptedReplyError(115713, code, "Unaccepted server reply code %d", code);
							}
						}
					}
					else
					{
						if (IntermediateAcceptCodes != null && IntermediateAcceptCodes.Length > 0 && !(IntermediateAcceptCodes[0] == __Global.AnyAccCodes[0]))
						{
							code = GetReply(true);
							if (!CheckReply(code, IntermediateAcceptCodes))
							{
								throw new EElFTPSUnacceptedReplyError(115713, code, "Unaccepted server reply code %d", code);
							}
						}
						code = GetReply(true);
						if (!CheckReply(code, AcceptCodes))
						{
							throw new EElFTPSUnacceptedReplyError(115713, code, "Unaccepted server reply code %d", code);
						}
					}
				}
				catch (Exception e)
				{
					// Reached by any exception, including unaccepted codes. After a failed secure
					// setup, with no intermediate codes and an acceptable code, one more reply is
					// read and discarded. Every path rethrows. The data connection is closed only
					// when DefaultExceptionHandler returns false and a data connection was
					// requested.
					if (continuation && (IntermediateAcceptCodes == null || IntermediateAcceptCodes.Length == 0) && CheckReply(code, AcceptCodes))
					{
						GetReply(true);
					}
					if (SBUtils.__Global.DefaultExceptionHandler(e))
					{
						throw;
					}
					if (EstablishDataConnection)
					{
						CloseDataConnection();
					}
					throw;
				}
			}
			finally
			{
				// The encoded command buffer is released whether the command succeeded or threw.
				SBUtils.__Global.ReleaseArray(ref cmd);
			}
			result = code;
			return result;
		}

		/// <summary>
		/// The empty intermediate array fails the Length &gt; 0 test in the full overload, so
		/// exactly one reply is read and checked.
		/// </summary>
		protected internal short IntSendCmd(string Command, short[] AcceptCodes, bool EstablishDataConnection = false, bool Outbound = false)
		{
			short result;
			result = IntSendCmd(Command, AcceptCodes, new short[] { }, EstablishDataConnection, Outbound);
			return result;
		}

		/// <summary>
		/// Sends FEAT and parses the reply into capability flags. An unaccepted reply returns
		/// silently and leaves every flag as it was. Only codes 211 and 221 are parsed. Flags are
		/// only ever set to true here.
		/// </summary>
		protected internal void GetFeatures()
		{
			int code;
			SBStringList.TElStringList features;
			int k;
			string s;
			object obj;
			try
			{
				code = SendCmd("FEAT", __Global.FeatAccCodes);
			}
			catch (EElFTPSUnacceptedReplyError )
			{
				return;
			}
			if ((code == 211) || (code == 221))
			{
				features = new SBStringList.TElStringList();
				try
				{
					features.Text = FLastGotString;
					// Index 1 through Count-2 skips the first and last lines of the multi-line
					// reply. For example, the four lines "211-Features:", " MDTM", " SIZE", "211
					// End" give k = 1..2. After trimming, these set FExtMDTMSupported and
					// FExtSIZESupported.
					for (k = 1; k <= features.Count - 2; k++)
					{
						s = SBStrUtils.__Global.StringTrim(features.get_Strings(k));
						// MLST matches either alone or followed by a space and parameters. XCRC,
						// XMD5, XSHA1 and MODE Z match by prefix. The other names must match the
						// whole trimmed line, ignoring case.
						if (SBStrUtils.__Global.StringEquals(s, "MLST", true) || SBStrUtils.__Global.StringStartsWith(s, "MLST ", true))
						{
							FExtMLSTSupported = true;
						}
						else if (SBStrUtils.__Global.StringEquals(s, "MDTM", true))
						{
							FExtMDTMSupported = true;
						}
						else if (SBStrUtils.__Global.StringEquals(s, "MFMT", true))
						{
							FExtMFMTSupported = true;
						}
						else if (SBStrUtils.__Global.StringStartsWith(s, "XCRC", true))
						{
							FExtXCRCSupported = true;
						}
						else if (SBStrUtils.__Global.StringStartsWith(s, "XMD5", true))
						{
							FExtXMD5Supported = true;
						}
						else if (SBStrUtils.__Global.StringStartsWith(s, "XSHA1", true))
						{
							FExtXSHA1Supported = true;
						}
						else if (SBStrUtils.__Global.StringEquals(s, "SIZE", true))
						{
							FExtSIZESupported = true;
						}
						else if (SBStrUtils.__Global.StringStartsWith(s, "MODE Z", true))
						{
							FModeZSupported = true;
						}
						else if (SBStrUtils.__Global.StringEquals(s, "HOST", true))
						{
							FExtHOSTSupported = true;
						}
						else if (SBStrUtils.__Global.StringEquals(s, "REST", true))
						{
							FExtRESTSupported = true;
						}
						else if (SBStrUtils.__Global.StringEquals(s, "UTF8", true))
						{
							FExtOPTSUTF8Supported = true;
						}
						SBUtils.__Global.ReleaseString(ref s);
					}
				}
				finally
				{
					obj = features;
					SBUtils.__Global.FreeAndNil(ref obj);
					features = (SBStringList.TElStringList)obj;
				}
			}
		}

		/// <summary>
		/// Flushes the compressor only when MODE Z is both requested and supported.
		/// FinalizeCompressionEx gets a 1024-byte buffer and returns the real output length in
		/// compressedLength. The buffer is trimmed to that length and sent as binary data.
		/// FModeZFinalize is true only for the duration of that send, and the send context is then
		/// marked uninitialized.
		/// </summary>
		protected internal void FinalizeZLib()
		{
			byte[] buffer = null;
			uint compressedLength;

			if (FModeZ && FModeZSupported)
			{
				compressedLength = 1024;
				SBUtils.__Global.SetLength(ref buffer, (int)compressedLength);
				SBZlib.__Global.FinalizeCompressionEx(ref FZSendContext, ref buffer, ref compressedLength);
				SBUtils.__Global.SetLength(ref buffer, (int)compressedLength);
				FModeZFinalize = true;
				SendDataBinary(buffer);
				SBUtils.__Global.ReleaseArray(ref buffer);
				FModeZFinalize = false;
				FZSendContextInitialized = false;
			}
		}

		/// <summary>
		/// With a converter set by SetRemoteCharset, the bytes are converted to the "unicode"
		/// charset and decoded as UTF-16 via Encoding.Unicode. Without one, the bytes map straight
		/// to a string through StringOfBytes.
		/// </summary>
		protected internal string ConvertFromRemoteEncoding(byte[] Value)
		{
			string result;
			byte[] s, buf = null;
			if (FRemoteEncodingToLocal != null)
			{
				s = SBUtils.__Global.AnsiStringOfBytes(Value);
				SBUtils.__Global.SetLength(ref buf, 0);
				FRemoteEncodingToLocal.Convert(s, ref buf, 0);
				result = Encoding.Unicode.GetString(buf, 0, buf != null ? buf.Length : 0);
				SBUtils.__Global.ReleaseString(ref s);
				SBUtils.__Global.ReleaseString(ref buf);
			}
			else
			{
				result = SBUtils.__Global.StringOfBytes(Value);
			}
			return result;
		}

		/// <summary>
		/// Mirrors ConvertFromRemoteEncoding. The string is encoded as UTF-16, then converted to
		/// the remote charset. Without a converter, BytesOfString is used.
		/// </summary>
		protected internal byte[] ConvertToRemoteEncoding(string Value)
		{
			byte[] result;
			byte[] s, buf = null;
			if (FRemoteEncodingFromLocal != null)
			{
				s = Encoding.Unicode.GetBytes(Value);
				FRemoteEncodingFromLocal.Convert(s, ref buf, 0);
				result = SBUtils.__Global.BytesOfAnsiString(buf);
				SBUtils.__Global.ReleaseString(ref s);
				SBUtils.__Global.ReleaseString(ref buf);
			}
			else
			{
				result = SBUtils.__Global.BytesOfString(Value);
			}
			return result;
		}

		/// <summary>
		/// Copies every SOCKS and web-tunnel setting held by this client onto the given socket,
		/// including the tunnel request headers via Assign.
		/// </summary>
		protected internal void CopyProxySettings(SBSocket.TElSocket Socket)
		{
			Socket.SocksAuthentication = FSocksAuthentication;
			Socket.SocksPassword = FSocksPassword;
			Socket.SocksPort = FSocksPort;
			Socket.SocksResolveAddress = FSocksResolveAddress;
			Socket.SocksServer = FSocksServer;
			Socket.SocksUserCode = FSocksUserCode;
			Socket.SocksVersion = FSocksVersion;
			Socket.SocksUseIPv6 = FSocksUseIPv6;
			Socket.UseSocks = FUseSocks;
			Socket.UseWebTunneling = FUseWebTunneling;
			Socket.WebTunnelAddress = FWebTunnelAddress;
			Socket.WebTunnelAuthentication = FWebTunnelAuthentication;
			Socket.WebTunnelPassword = FWebTunnelPassword;
			Socket.WebTunnelPort = FWebTunnelPort;
			Socket.WebTunnelUserId = FWebTunnelUserId;
			Socket.WebTunnelRequestHeaders.Assign(FWebTunnelRequestHeaders);
		}

		/// <summary>
		/// With pqmOnSpace, quoting happens only when Value contains a space or tab. For example,
		/// "my file.txt" becomes "\"my file.txt\"" when FParamQuoteChar is a double quote, while
		/// "file.txt" is unchanged. pqmAlways always wraps the value, and any other mode returns it
		/// as is. The value itself is never altered.
		/// </summary>
		protected internal string QuoteParams(string Value)
		{
			string result;
			if (FParamQuoteMode == SBTypes.TSBParamQuoteMode.pqmOnSpace)
			{
				if (SBStrUtils.__Global.StringIndexOf(Value, ' ') >= 0 || SBStrUtils.__Global.StringIndexOf(Value, '\t') >= 0)
				{
					result = FParamQuoteChar + Value + FParamQuoteChar;
				}
				else
				{
					result = Value;
				}
			}
			else if (FParamQuoteMode == SBTypes.TSBParamQuoteMode.pqmAlways)
			{
				result = FParamQuoteChar + Value + FParamQuoteChar;
			}
			else
			{
				result = Value;
			}
			return result;
		}

		protected internal short GetCipherSuite()
		{
			return FClient.CipherSuite;
		}

		protected internal short GetVersion()
		{
			return FClient.CurrentVersion;
		}

		protected internal SBCustomCertStorage.TElCustomCertStorage GetCertStorage()
		{
			return FClient.CertStorage;
		}

		protected internal void SetCertStorage(SBCustomCertStorage.TElCustomCertStorage Value)
		{
			FClient.CertStorage = Value;
		}

		protected internal SBCustomCertStorage.TElCustomCertStorage GetClientCertStorage()
		{
			return FClient.ClientCertStorage;
		}

		protected internal void SetClientCertStorage(SBCustomCertStorage.TElCustomCertStorage Value)
		{
			FClient.ClientCertStorage = Value;
		}

		protected internal SBSSLCommon.TSBRenegotiationAttackPreventionMode GetRenegotiationAttackPreventionMode()
		{
			return FClient.RenegotiationAttackPreventionMode;
		}

		/// <summary>
		/// Also applies the mode to FDataClient when one exists, so both channels share the
		/// setting.
		/// </summary>
		protected internal void SetRenegotiationAttackPreventionMode(SBSSLCommon.TSBRenegotiationAttackPreventionMode Value)
		{
			FClient.RenegotiationAttackPreventionMode = Value;
			if (FDataClient != null)
			{
				FDataClient.RenegotiationAttackPreventionMode = Value;
			}
		}

		protected internal void SetCmdSocketBinding(SBSocket.TElClientSocketBinding Value)
		{
			FCmdSocketBinding.Assign(Value);
		}

		protected internal void SetDataSocketBinding(SBSocket.TElClientSocketBinding Value)
		{
			FDataSocketBinding.Assign(Value);
		}

		/// <summary>
		/// Turning SOCKS on clears web tunneling through its property. Turning it off leaves web
		/// tunneling unchanged.
		/// </summary>
		protected internal void SetUseSocks(bool Value)
		{
			FUseSocks = Value;
			if (Value)
			{
				UseWebTunneling = false;
			}
		}

		/// <summary>
		/// The counterpart of SetUseSocks: enabling web tunneling clears UseSocks. The two are
		/// never both switched on through these setters.
		/// </summary>
		protected internal void SetUseWebTunneling(bool Value)
		{
			FUseWebTunneling = Value;
			if (Value)
			{
				UseSocks = false;
			}
		}

		/// <summary>
		/// Returns -1 when there is no control socket.
		/// </summary>
		protected internal int GetWebTunnelResult()
		{
			int result;
			if (FSocket != null)
			{
				result = FSocket.ProxyResult;
			}
			else
			{
				result = -1;
			}
			return result;
		}

		protected internal bool GetUsingIPv6()
		{
			return FSocket != null && FSocket.UsingIPv6;
		}

		protected internal string GetRemoteHost()
		{
			string s;
			string result;
			if (FSocket.State == SBSocket.TSBSocketState.ssConnected)
			{
				s = FSocket.IPFromHost(FSocket.Address, UseIPv6);
				if (s == FSocket.Address)
				{
					result = SBStrUtils.__Global.EmptyString;
				}
				else
				{
					result = Convert.ToString(FSocket.Address);
				}
				SBUtils.__Global.ReleaseString(ref s);
			}
			else
			{
				result = SBStrUtils.__Global.EmptyString;
			}
			return result;
		}

		/// <summary>
		/// Returns the resolved IP of the control socket address, or an empty string when not
		/// connected.
		/// </summary>
		protected internal string GetRemoteIP()
		{
			string s;
			string result;
			if (FSocket.State == SBSocket.TSBSocketState.ssConnected)
			{
				s = FSocket.IPFromHost(FSocket.Address, UseIPv6);
				result = s;
				SBUtils.__Global.ReleaseString(ref s);
			}
			else
			{
				result = SBStrUtils.__Global.EmptyString;
			}
			return result;
		}

		protected internal SBStringList.TElStringList GetWebTunnelResponseHeaders()
		{
			SBStringList.TElStringList result;
			if (FSocket != null)
			{
				result = FSocket.WebTunnelResponseHeaders;
			}
			else
			{
				result = null;
			}
			return result;
		}

		protected internal string GetWebTunnelResponseBody()
		{
			string result;
			if (FSocket != null)
			{
				result = FSocket.WebTunnelResponseBody;
			}
			else
			{
				result = "";
			}
			return result;
		}

		protected internal SBSocket.TElDNSSettings GetDNS()
		{
			return FSocket.DNS;
		}

		protected internal void SetDNS(SBSocket.TElDNSSettings Settings)
		{
			FSocket.DNS.Assign(Settings);
		}

		protected internal void SetPortKnock(SBPortKnock.TElPortKnock Value)
		{
			FPortKnock = Value;
		}

		protected internal short GetVersions()
		{
			return FClient.Versions;
		}

		protected internal void SetVersions(short Value)
		{
			FClient.Versions = Value;
		}

		protected internal SBPublicKeyCrypto.TElRemoteSigningParams GetRemoteSigningParams()
		{
			return FClient.RemoteSigningParams;
		}

		/// <summary>
		/// Negative values are ignored, so the timeout never goes below zero. Zero is accepted.
		/// </summary>
		protected internal void SetSocketTimeout(int Value)
		{
			if (FSocketTimeout != Value && Value >= 0)
			{
				FSocketTimeout = Value;
			}
		}

		protected internal void SetFileSystemAdapter(SBCustomFSAdapter.TElCustomFileSystemAdapter Value)
		{
			FFileSystemAdapter = Value;
		}

		protected internal short GetCompressionAlgorithm()
		{
			return (short)FClient.CompressionAlgorithm;
		}

		protected internal SBSSLCommon.TElClientSSLExtensions GetExtensions()
		{
			return FClient.Extensions;
		}

		protected internal SBSSLCommon.TElCustomSSLExtensions GetPeerExtensions()
		{
			return FClient.PeerExtensions;
		}

		/// <summary>
		/// Zero and negative sizes are ignored, and the same rule holds for the text and write
		/// buffer sizes below.
		/// </summary>
		protected internal void SetFTPBufferSize(int Value)
		{
			if (FFTPBufferSize != Value && Value > 0)
			{
				FFTPBufferSize = Value;
			}
		}

		protected internal void SetFTPTextBufferSize(int Value)
		{
			if (FFTPTextBufferSize != Value && Value > 0)
			{
				FFTPTextBufferSize = Value;
			}
		}

		protected internal void SetFTPWriteBufferSize(int Value)
		{
			if (FFTPWriteBufferSize != Value && Value > 0)
			{
				FFTPWriteBufferSize = Value;
			}
		}

		protected internal void SetProxySettings(TElFTPProxySettings v)
		{
			FProxySettings.Assign(v);
		}

		/// <summary>
		/// The limit is stored and applied to the control socket at once. It is applied to the data
		/// socket only if one currently exists; the same holds for the outgoing limit below.
		/// </summary>
		protected internal void SetIncomingSpeedLimit(int Value)
		{
			FIncomingSpeedLimit = Value;
			FSocket.IncomingSpeedLimit = Value;
			if (FDataSocket != null)
			{
				FDataSocket.IncomingSpeedLimit = Value;
			}
		}

		protected internal void SetOutgoingSpeedLimit(int Value)
		{
			FOutgoingSpeedLimit = Value;
			FSocket.OutgoingSpeedLimit = Value;
			if (FDataSocket != null)
			{
				FDataSocket.OutgoingSpeedLimit = Value;
			}
		}

		protected internal void SetAddress(string Value)
		{
			// Leading and trailing whitespace is removed before the address is stored.
			FAddress = SBStrUtils.__Global.StringTrim(Value);
		}

		/// <summary>
		/// When MODE Z is wanted and the server advertised it, "MODE Z LEVEL n" is tried first. The
		/// digit is built as character 48 + FZCompressionLevel, so level 6 gives "MODE Z LEVEL 6".
		/// If that reply is not 200, plain "MODE Z" is tried. If that is not 200 either,
		/// EElFTPSUnacceptedReplyError is thrown. In every other case, stream mode is requested
		/// with "MODE S".
		/// </summary>
		protected internal void SendModeRequest(bool ModeZ)
		{
			int code;
			bool modeZSuccessful;
			if (ModeZ && FModeZSupported)
			{
				modeZSuccessful = false;
				code = SendCmd("MODE Z LEVEL " + new string((char)(48 + FZCompressionLevel), 1), __Global.ModeZAccCodes);
				if (code == 200)
				{
					modeZSuccessful = true;
				}
				else
				{
					code = SendCmd("MODE Z", __Global.OKAccCodes);
					if (code == 200)
					{
						modeZSuccessful = true;
					}
				}
				if (!modeZSuccessful)
				{
					throw new EElFTPSUnacceptedReplyError(code, "Unsupported MODE Z parameter");
				}
			}
			else
			{
				SendCmd("MODE S", __Global.OKAccCodes);
			}
		}

		/// <summary>
		/// Acts only on a real change. The MODE command goes out immediately only while FFTPState
		/// is 2; otherwise only the field changes.
		/// </summary>
		protected internal void SetModeZ(bool Value)
		{
			if (Value != FModeZ)
			{
				FModeZ = Value;
				if (FFTPState == 2)
				{
					SendModeRequest(FModeZ);
				}
			}
		}

		protected internal void SetSRPUsername(string Username)
		{
			FClient.SRPUserName = Username;
		}

		protected internal void SetSRPPassword(string Password)
		{
			FClient.SRPPassword = Password;
		}

		protected internal string GetSRPUsername()
		{
			return FClient.SRPUserName;
		}

		protected internal string GetSRPPassword()
		{
			return FClient.SRPPassword;
		}

		protected internal void SetSSLOptions(short Value)
		{
			FClient.Options = Value;
		}

		protected internal short GetSSLOptions()
		{
			return (short)FClient.Options;
		}

		/// <summary>
		/// A non-empty name creates the two converters once, with "unicode" on the local side, and
		/// points their remote side at Value. A null or empty name frees and nulls both converters,
		/// so the conversion methods fall back to plain byte mapping. FRemoteCharset is stored in
		/// either case.
		/// </summary>
		protected internal void SetRemoteCharset(string Value)
		{
			object obj;
			if ((Value != null) && (Value.Length > 0))
			{
				if (FRemoteEncodingToLocal == null)
				{
					FRemoteEncodingToLocal = new SBChSConv.TPlConverter();
					FRemoteEncodingFromLocal = new SBChSConv.TPlConverter();
					FRemoteEncodingToLocal.DstCharsetName = "unicode";
					FRemoteEncodingFromLocal.SrcCharsetName = "unicode";
				}
				FRemoteEncodingToLocal.SrcCharsetName = Value;
				FRemoteEncodingFromLocal.DstCharsetName = Value;
			}
			else
			{
				if (FRemoteEncodingToLocal != null)
				{
					obj = FRemoteEncodingToLocal;
					SBUtils.__Global.FreeAndNil(ref obj);
					FRemoteEncodingToLocal = (SBChSConv.TPlConverter)obj;
				}
				if (FRemoteEncodingFromLocal != null)
				{
					obj = FRemoteEncodingFromLocal;
					SBUtils.__Global.FreeAndNil(ref obj);
					FRemoteEncodingFromLocal = (SBChSConv.TPlConverter)obj;
				}
			}
			FRemoteCharset = Value;
		}

		/// <summary>
		/// Uploads a stream to RemoteFileName, first applying the skip, append and resume rules,
		/// then creating a missing remote directory. Nothing is sent when ready ends up false or a
		/// directory step is skipped or cancelled.
		/// </summary>
		protected internal void InternalUploadStream(System.IO.Stream LocalStream, string RemoteFileName, TSBFileTransferMode Mode, long RestartFrom, bool CalledWithinMultiFileOperation)
		{
			long remoteFileSize;

			bool ready;
			long startFrom;
			bool skip, cancel;
			string remotepath;

			Exception exc;

			startFrom = 0;
			ready = true;
			/* Perform preliminary checks on file mode resuming.*/
			if (!((Mode != TSBFileTransferMode.ftmSkip) && (Mode != TSBFileTransferMode.ftmAppendToEnd) && (Mode != TSBFileTransferMode.ftmResume)))
			{
				try
				{
					remoteFileSize = GetFileSize(RemoteFileName);
				}
				catch (Exception e)
				{
					exc = e;
					if (SBUtils.__Global.DefaultExceptionHandler(exc))
					{
						throw;
					}
					remoteFileSize = -1;
				}
				if (remoteFileSize != -1)
				{
					if (Mode == TSBFileTransferMode.ftmSkip)
					{
						ready = false;
					}
					else if (Mode == TSBFileTransferMode.ftmAppendToEnd)
					{
						if (RestartFrom != -1)
						{
							startFrom = RestartFrom;
						}
						ready = true;
					}
					else if (Mode == TSBFileTransferMode.ftmResume)
					{
						// Resume uploads only when the local stream is longer than the remote
						// file. For example, with a remote size of 1000, a local length of 2500
						// and RestartFrom of -1, startFrom becomes 1000. An explicit RestartFrom
						// above the remote size throws, even when ready is false.
						ready = LocalStream.Length > remoteFileSize;
						if (RestartFrom == -1)
						{
							startFrom = remoteFileSize;
						}
						else
						{
							startFrom = RestartFrom;
						}
						if (startFrom > remoteFileSize)
						{
							throw new EElFTPSError(116739, "Resume offset (%d) is too large", (int)startFrom);
						}
					}
				}
			}

			if (ready)
			{
				try
				{
					// If the parent directory is missing, a trailing "/" is added and creation
					// goes through ConditionallyCreateRemoteDirectory. Skip ends this upload
					// quietly. Cancel ends it too, but inside a multi-file operation it throws the
					// internal cancellation exception to stop the whole batch.
					remotepath = SBStrUtils.__Global.SBExtractFilePath(RemoteFileName);
					if (!DirectoryExists(remotepath))
					{
						skip = false;
						cancel = false;
						if ((remotepath != null) && (remotepath.Length > 0) && !remotepath.EndsWith("/"))
						{
							remotepath += "/";
						}
						ConditionallyCreateRemoteDirectory(remotepath, ref skip, ref cancel);
						if (skip)
						{
							return;
						}
						if (cancel)
						{
							if (CalledWithinMultiFileOperation)
							{
								throw new EElFTPInternalMultipleFileOperationCancellationException("Multi-element operation cancelled (internal)");
							}
							return;
						}
					}
				}
				catch (EElFTPInternalMultipleFileOperationCancellationException )
				{
					throw;
				}
				catch (Exception e)
				{
					exc = e;
					if (SBUtils.__Global.DefaultExceptionHandler(exc))
					{
						throw;
					}
				}

				// startFrom is passed twice, and the append flag is set only for ftmAppendToEnd.
				Send(LocalStream, RemoteFileName, startFrom, -1, (Mode == TSBFileTransferMode.ftmAppendToEnd), startFrom);
			}
		}

		/// <summary>
		/// The DoFileOperation handler can veto the directory creation through Skip or Cancel
		/// before anything happens. A failure is rethrown under oehStopOnFailure or when
		/// DefaultExceptionHandler says so. Otherwise it is reported through DoFileOperationResult
		/// with the exception message and its ErrorCode, or -1 for errors of other types. Success
		/// reports 0. The result handler may still set Cancel.
		/// </summary>
		protected internal void ConditionallyCreateRemoteDirectory(string RemotePath, ref bool Skip, ref bool Cancel)
		{
			int dfResultcode;
			string dfResultstring;
			/* Reset potentially set flags.*/
			Skip = false;
			Cancel = false;
			bool operationSuccess;
			dfResultcode = -1;
			DoFileOperation(TSBFtpFileOperation.ffoMakeDir, RemotePath, "", ref Skip, ref Cancel);
			if (Cancel || Skip)
			{
				return;
			}
			dfResultstring = null;
			operationSuccess = false;
			try
			{
				CreateCompletePath(RemotePath);
				operationSuccess = true;
			}
			catch (Exception e)
			{
				if ((OperationErrorHandling == SBTypes.TSBOperationErrorHandling.oehStopOnFailure) || SBUtils.__Global.DefaultExceptionHandler(e))
				{
					throw;
				}
				dfResultstring = e.Message;
				if (e is SBUtils.ESecureBlackboxError)
				{
					dfResultcode = (e as SBUtils.ESecureBlackboxError).ErrorCode;
				}
			}
			if (operationSuccess == false)
			{
				DoFileOperationResult(TSBFtpFileOperation.ffoMakeDir, RemotePath, "", dfResultcode, dfResultstring, ref Cancel);
			}
			else
			{
				DoFileOperationResult(TSBFtpFileOperation.ffoMakeDir, RemotePath, "", 0, "", ref Cancel);
			}
		}

		/// <summary>
		/// Same flow as ConditionallyCreateRemoteDirectory, but the directory is made through the
		/// given file system adapter and the path goes in the local-path argument.
		/// </summary>
		protected internal void ConditionallyCreateLocalDirectory(string LocalPath, SBCustomFSAdapter.TElCustomFileSystemAdapter FSAdapter, ref bool Skip, ref bool Cancel)
		{
			int dfResultcode;
			string dfResultstring;
			/* Reset potentially set flags.*/
			Skip = false;
			Cancel = false;
			bool operationSuccess;
			dfResultcode = -1;
			DoFileOperation(TSBFtpFileOperation.ffoMakeDir, "", LocalPath, ref Skip, ref Cancel);
			if (Cancel || Skip)
			{
				return;
			}
			dfResultstring = null;
			operationSuccess = false;
			try
			{
				FSAdapter.DirectoryMake(LocalPath);
				operationSuccess = true;
			}
			catch (Exception e)
			{
				if ((OperationErrorHandling == SBTypes.TSBOperationErrorHandling.oehStopOnFailure) || SBUtils.__Global.DefaultExceptionHandler(e))
				{
					throw;
				}
				dfResultstring = e.Message;
				if (e is SBUtils.ESecureBlackboxError)
				{
					dfResultcode = (e as SBUtils.ESecureBlackboxError).ErrorCode;
				}
			}
			if (operationSuccess == false)
			{
				DoFileOperationResult(TSBFtpFileOperation.ffoMakeDir, "", LocalPath, dfResultcode, dfResultstring, ref Cancel);
			}
			else
			{
				DoFileOperationResult(TSBFtpFileOperation.ffoMakeDir, "", LocalPath, 0, "", ref Cancel);
			}
		}

		/// <summary>
		/// Uploads a local file through the current file system adapter. Depending on Mode, it may
		/// skip the upload, pick a new remote name or rename the existing remote file first. It can
		/// also restore an earlier remote timestamp afterwards. FOpCriteriaNotMet is reset at the
		/// start and is set only by the equal-size skip.
		/// </summary>
		protected internal void InternalUploadFile(string LocalFileName, string RemoteFileName, TSBFileTransferMode Mode, long RestartFrom, bool CalledWithinMultiFileOperation)
		{
			Stream localstream = null;
			int errorcode;
			SBCustomFSAdapter.TElCustomFileSystemAdapter fsadapter;
			SBCustomFSAdapter.TElVFSEntryInformation localstat;
			long remotesize, localsize;
			DateTime remoteTime = default(DateTime), currentTime;
			bool updatetimeafterupload;
			string curr;
			bool retry;
			bool dontcare = false;
			object obj;
			fsadapter = CurrentFSAdapter();
			FOpCriteriaNotMet = false;
			updatetimeafterupload = false;
			// check destination file size and skip the transfer if it's the same
			if ((Mode == TSBFileTransferMode.ftmOverwriteIfDiffSize) && FileExists(RemoteFileName) && fsadapter.FileExists(LocalFileName))
			{
				localstat = new SBCustomFSAdapter.TElVFSEntryInformation();
				try
				{
					// getting local file stat.
					fsadapter.GetEntryInformation(LocalFileName, localstat);
					// if it is really a file
					if (localstat.FileType == SBCustomFSAdapter.TSBFileType.ftFile)
					{
						localsize = localstat.Size;
						// getting the size of remote file.
						remotesize = GetFileSize(RemoteFileName);
						// if sizes are the same
						if (localsize == remotesize)
						{
							// assuming that they ARE the same, though it could be wrong...
							FOpCriteriaNotMet = true;
							return;
						}
					}
					else
					{
						throw new EElFTPSError(116737, "Source entry exists and is not a file - can not read", LocalFileName);
					}
				}
				finally
				{
					obj = localstat;
					SBUtils.__Global.FreeAndNil(ref obj);
					localstat = (SBCustomFSAdapter.TElVFSEntryInformation)obj;
				}
			}
			// The upload target starts as RemoteFileName and may be replaced by a name from
			// FOnFileNameChangeNeeded.
			curr = RemoteFileName;
			// in case we need to rename the file, check first if needed
			if ((Mode == TSBFileTransferMode.ftmSaveWithNewName) && FileExists(curr))
			{
				retry = false;
				if (FOnFileNameChangeNeeded != null)
				{
					do
					{
						FOnFileNameChangeNeeded(this, ref curr, ref dontcare);
						if (curr == "")
						{
							break;
						}
						if (!FileExists(curr) || dontcare)
						{
							retry = true;
						}
					} while (retry != true);
				}
				if (!retry)
				{
					return;
				}
			}
			else if ((Mode == TSBFileTransferMode.ftmRenameAndOverwrite) && FileExists(curr))
			{
				retry = false;
				if (FOnFileNameChangeNeeded != null)
				{
					do
					{
						FOnFileNameChangeNeeded(this, ref curr, ref dontcare);
						if (curr == "")
						{
							break;
						}
						if (!FileExists(curr) || dontcare)
						{
							retry = true;
						}
					} while (retry != true);
					if (curr != "")
					{
						// ok, we are ready to go
						if (RemoteFileName != curr)
						{ // rename the existing file to this one
							if (dontcare && FileExists(curr))
								// if we have to delete the file to rename the existing one - do it!
								Delete(curr);
							Rename(RemoteFileName, curr);
						}
						// and become friendly enough to handle this one as an ordinary overwrite
						curr = RemoteFileName;
					}
				}
				if (!retry)
				{
					return;
				}
			}
			// preserve the file date/time if requested
			if (FPreserveExistingFileTimes && FileExists(curr))
			{
				currentTime = SBUtils.__Global.DateTimeNow();
				remoteTime = GetFileTime(curr);
				if (SBUtils.__Global.DateTimeBefore(remoteTime, currentTime))
				{
					updatetimeafterupload = true;
				}
			}
			// open a local stream for the specified file.
			errorcode = fsadapter.GetFileStream(LocalFileName, 1u, SBCustomFSAdapter.TSBFileShareMode.fsmWrite, ref localstream);
			if (errorcode != 0)
			{
				SBCustomFSAdapter.__Global.RaiseVFSAdapterErrorEx(fsadapter, errorcode, LocalFileName);
			}
			try
			{
				// upload file to remote host.
				InternalUploadStream(localstream, curr, Mode, RestartFrom, CalledWithinMultiFileOperation);
			}
			finally
			{
				// The local stream is closed and freed even when the upload throws.
				localstream.Close();
				obj = localstream;
				SBUtils.__Global.FreeAndNil(ref obj);
				localstream = (Stream)obj;
			}
			// Reached only after a successful upload, so a failed transfer never restores the old
			// remote time.
			if (updatetimeafterupload)
			{
				SetFileTime(curr, remoteTime);
			}
		}
	}
}
