/*
 * Handles the server side of SSH2 user authentication and of the channel messages a client sends.
 * Each parser reads one client message from Buffer, starting at offset 1 after the message type
 * byte and bounded by Size. A malformed field leads to DoError and CloseByError. Otherwise the
 * parser consults the application through Do* callbacks and On* events, then answers with
 * SSH2Send* helpers. Authentication state lives in fields shared between calls: FUserName,
 * FSSH2LastUserauthMethod, and FKeyboardRequests, which carries keyboard-interactive prompts from
 * one round to the next. Every successful authentication sends success, then calls
 * DoOpenConnection, then clears FKexInitSent and FAfterSendKexInit.
 */
using System;

using SBUtils;

namespace SBSSHServer
{
	public partial class TElSSHServer : SBSSHCommon.TElSSHClass
	{
		/// <summary>
		/// These bit values are compared with what LookupAuthMethod returns for the requested
		/// method name; each method has its own bit, and zero stands for the "none" method.
		/// </summary>
		private const int AuthMethodNone = 0;
		private const int AuthMethodPublicKey = 2;
		private const int AuthMethodPassword = 4;
		private const int AuthMethodHostbased = 8;
		private const int AuthMethodKeyboard = 16;
		/// <summary>
		/// ErrorInvalidPacket goes to DoError and DisconnectProtocolError to CloseByError.
		/// MsgUserauthInfoRequest is the message type byte of the info request, and
		/// OpenAdministrativelyProhibited is the preset status code for a refused channel open.
		/// </summary>
		private const int ErrorInvalidPacket = 6;
		private const int DisconnectProtocolError = 2;
		private const byte MsgUserauthInfoRequest = 60;
		private const int OpenAdministrativelyProhibited = 1;

		/// <summary>
		/// Reads the user name, service name and method name, then branches on the method.
		/// Depending on the outcome, a branch replies with failure, PkOk, success, a password
		/// change request or an info request.
		/// </summary>
		protected internal void SSH2ParseClientUserauthRequest(byte[] Buffer, int Size)
		{
			string en = null;
			string lg = null;
			byte[] baL = null;
			byte[] baE = null;
			byte[] partialSignature = null;
			byte[] baServiceName = null;
			byte[] bl = null;
			string oldPassword = null;
			int NextPointer;
			bool flag;
			bool changeRequest;
			SBStringList.TElStringList Submethods;
			SBUtils.TElBits Echoes;
			int i;
			byte[] baUserName = null;
			byte[] baClientUserName = null;
			byte[] baClientHostName = null;
			byte[] baP = null;
			byte[] baName = null;
			byte[] baInstruction = null;
			object toFree;

			try
			{
				// Each ReadBuffer reads a 4-byte length prefix followed by that many bytes, so the
				// pointer moves on by 4 plus the length; a user name "bob" moves NextPointer from
				// 1 to 8.
				NextPointer = 1;
				try
				{
					baUserName = SBSSHUtils.__Global.ReadBuffer(Buffer, NextPointer, Size);
					NextPointer += 4 + (baUserName == null ? 0 : baUserName.Length);
					baServiceName = SBSSHUtils.__Global.ReadBuffer(Buffer, NextPointer, Size);
					NextPointer += 4 + (baServiceName == null ? 0 : baServiceName.Length);
					bl = SBSSHUtils.__Global.ReadBuffer(Buffer, NextPointer, Size);
					NextPointer += 4 + (bl == null ? 0 : bl.Length);
				}
				catch (Exception ex)
				{
					// If DefaultExceptionHandler returns true the exception is rethrown; otherwise
					// the packet is reported as invalid, the connection is closed and nothing
					// further is parsed.
					if (SBUtils.__Global.DefaultExceptionHandler(ex))
						throw;

					DoError(ErrorInvalidPacket);
					CloseByError(DisconnectProtocolError, "Invalid packet");
					return;
				}

				//Read the request user name from the user auth request packet
				FUserName = DecodeString(baUserName);
				// The method is kept in a field so the branches below and DoAuthFailed can refer
				// to what the client requested.
				FSSH2LastUserauthMethod = __Global.LookupAuthMethod(bl);

				//Check that the requested service is the "ssh-connection" service. If not, reject the request.
				if (!SBUtils.__Global.CompareContent(baServiceName, SBSSHConstants.__Global.SSH_CONST_BUF_SSH_CONNECTION))
				{
					// Any service other than ssh-connection gets a failure listing the supported
					// methods, with partial success false.
					SSH2SendUserauthFailure(SSH2FormatSupportedAuthTypes(), false);
					return;
				}

				// DoAuthAttempt lets the application refuse the attempt before any credential is
				// examined.
				if (!DoAuthAttempt(FUserName, FSSH2LastUserauthMethod))
				{
					DoAuthFailed(FSSH2LastUserauthMethod);

					// A banner goes out only for a rejected "none" attempt, when the banner stage
					// is set to the first attempt and a banner handler is assigned; it is sent
					// before the failure reply.
					if (FSSH2LastUserauthMethod == AuthMethodNone && FBannerSendStage == TSBSSHBannerSendStage.bssOnFirstAuthAttempt && FOnAuthBanner != null)
						SSH2SendUserauthBanner();

					SSH2SendUserauthFailure(SSH2FormatSupportedAuthTypes(), false);
					return;
				}

				//OK, we have a user name, now for the type of authentication.
				if (FSSH2LastUserauthMethod == AuthMethodPublicKey)
				{
					try
					{
						flag = SBSSHUtils.__Global.ReadBoolean(Buffer, NextPointer, Size);
						// The boolean takes a single byte.
						NextPointer++;
						FSSH2UserauthAlgName = SBSSHUtils.__Global.ReadBuffer(Buffer, NextPointer, Size);
						NextPointer += 4 + (FSSH2UserauthAlgName == null ? 0 : FSSH2UserauthAlgName.Length);
						FSSH2UserauthKeyBlob = SBSSHUtils.__Global.ReadBuffer(Buffer, NextPointer, Size);
						NextPointer += 4 + (FSSH2UserauthKeyBlob == null ? 0 : FSSH2UserauthKeyBlob.Length);
					}
					catch (Exception ex)
					{
						if (SBUtils.__Global.DefaultExceptionHandler(ex))
							throw;

						DoError(ErrorInvalidPacket);
						CloseByError(DisconnectProtocolError, "Invalid packet");
						return;
					}
					if (!DoAuthPublicKey(FUserName, FSSH2UserauthKeyBlob))
					{
						SSH2SendUserauthFailure(SSH2FormatSupportedAuthTypes(), false);
					}
					else if (!flag)
					{
						SSH2SendUserauthPkOk();
					}
					else
					{
						try
						{
							// The signature is the last field, so the pointer is not advanced.
							partialSignature = SBSSHUtils.__Global.ReadBuffer(Buffer, NextPointer, Size);
						}
						catch (Exception ex)
						{
							if (SBUtils.__Global.DefaultExceptionHandler(ex))
								throw;

							DoError(ErrorInvalidPacket);
							CloseByError(DisconnectProtocolError, "Invalid packet");
							return;
						}
						// Public key signatures cover no client user or host, so empty arrays
						// stand in for them. The final argument is true here and false in the
						// hostbased branch.
						if (!SSH2ValidateUserauthSignature(baUserName, baServiceName, FSSH2UserauthAlgName, FSSH2UserauthKeyBlob, partialSignature, SBUtils.__Global.BytesOfString(""), SBUtils.__Global.BytesOfString(""), true))
						{
							SSH2SendUserauthFailure(SSH2FormatSupportedAuthTypes(), false);
						}
						else
						{
							// DoFurtherAuthNeeded lets the application demand another method; in
							// that case the reply is failure with partial success true instead of
							// success.
							if (!DoFurtherAuthNeeded(FUserName))
							{
								// The order is success reply, then DoOpenConnection, then clearing
								// the two key exchange flags; every success path in this class
								// repeats this sequence.
								SSH2SendUserauthSuccess();

								DoOpenConnection();

								FKexInitSent = false;
								FAfterSendKexInit = false;
							}
							else
							{
								SSH2SendUserauthFailure(SSH2FormatSupportedAuthTypes(), true);
							}
						}
					}
				}
				else if (FSSH2LastUserauthMethod == AuthMethodHostbased)
				{
					// The hostbased request carries five fields in order: algorithm, key blob,
					// client host name, client user name and signature.
					try
					{
						FSSH2UserauthAlgName = SBSSHUtils.__Global.ReadBuffer(Buffer, NextPointer, Size);
						NextPointer += 4 + (FSSH2UserauthAlgName == null ? 0 : FSSH2UserauthAlgName.Length);
						FSSH2UserauthKeyBlob = SBSSHUtils.__Global.ReadBuffer(Buffer, NextPointer, Size);
						NextPointer += 4 + (FSSH2UserauthKeyBlob == null ? 0 : FSSH2UserauthKeyBlob.Length);
						baClientHostName = SBSSHUtils.__Global.ReadBuffer(Buffer, NextPointer, Size);
						NextPointer += 4 + (baClientHostName == null ? 0 : baClientHostName.Length);
						baClientUserName = SBSSHUtils.__Global.ReadBuffer(Buffer, NextPointer, Size);
						NextPointer += 4 + (baClientUserName == null ? 0 : baClientUserName.Length);
						partialSignature = SBSSHUtils.__Global.ReadBuffer(Buffer, NextPointer, Size);
					}
					catch (Exception ex)
					{
						if (SBUtils.__Global.DefaultExceptionHandler(ex))
							throw;

						DoError(ErrorInvalidPacket);
						CloseByError(DisconnectProtocolError, "Invalid packet");
						return;
					}

					// The client user name is decoded like the requested user name, while the host
					// name uses the default encoding.
					FClientUserName = DecodeString(baClientUserName);
					FClientHostName = SBStrUtils.__Global.DefEncodingToStr(baClientHostName);

					// The application decides on the key and names first; only then is the
					// signature checked, this time over the client user and host as well.
					if (!DoAuthHostbased(FUserName, FClientUserName, FClientHostName, FSSH2UserauthKeyBlob))
					{
						SSH2SendUserauthFailure(SSH2FormatSupportedAuthTypes(), false);
					}
					else if (!SSH2ValidateUserauthSignature(baUserName, baServiceName, FSSH2UserauthAlgName, FSSH2UserauthKeyBlob, partialSignature, baClientUserName, baClientHostName, false))
					{
						SSH2SendUserauthFailure(SSH2FormatSupportedAuthTypes(), false);
					}
					else
					{
						if (!DoFurtherAuthNeeded(FUserName))
						{
							SSH2SendUserauthSuccess();

							DoOpenConnection();

							FKexInitSent = false;
							FAfterSendKexInit = false;
						}
						else
						{
							SSH2SendUserauthFailure(SSH2FormatSupportedAuthTypes(), true);
						}
					}
				}
				else if (FSSH2LastUserauthMethod == AuthMethodPassword)
				{
					// The boolean marks a password change request; when it is set, the old
					// password is followed by a new one.
					try
					{
						changeRequest = SBSSHUtils.__Global.ReadBoolean(Buffer, NextPointer, Size);
						NextPointer++;
						baP = SBSSHUtils.__Global.ReadBuffer(Buffer, NextPointer, Size);
						NextPointer += 4 + (baP == null ? 0 : baP.Length);
					}
					catch (Exception ex)
					{
						if (SBUtils.__Global.DefaultExceptionHandler(ex))
							throw;

						DoError(ErrorInvalidPacket);
						CloseByError(DisconnectProtocolError, "Invalid packet");
						return;
					}
					FPassword = DecodeString(baP);
					if (!changeRequest)
					{
						// DoAuthPassword may set changeRequest through ref to accept the password
						// but demand a new one, which produces a change request instead of
						// success.
						if (DoAuthPassword(FUserName, FPassword, ref changeRequest))
						{
							if (changeRequest)
							{
								SSH2SendUserauthChangePwdReq();
							}
							else
							{
								if (!DoFurtherAuthNeeded(FUserName))
								{
									SSH2SendUserauthSuccess();

									DoOpenConnection();

									FKexInitSent = false;
									FAfterSendKexInit = false;
								}
								else
								{
									SSH2SendUserauthFailure(SSH2FormatSupportedAuthTypes(), true);
								}
							}
						}
						else
						{
							SSH2SendUserauthFailure(SSH2FormatSupportedAuthTypes(), false);
						}
					}
					else
					{
						// The first string read is the old password and the second is the new one;
						// both are passed to DoAuthPasswordChange.
						oldPassword = FPassword;
						try
						{
							baP = SBSSHUtils.__Global.ReadBuffer(Buffer, NextPointer, Size);
						}
						catch (Exception ex)
						{
							if (SBUtils.__Global.DefaultExceptionHandler(ex))
								throw;

							DoError(ErrorInvalidPacket);
							CloseByError(DisconnectProtocolError, "Invalid packet");
							return;
						}
						FPassword = DecodeString(baP);
						if (DoAuthPasswordChange(FUserName, oldPassword, FPassword))
						{
							if (!DoFurtherAuthNeeded(FUserName))
							{
								SSH2SendUserauthSuccess();

								DoOpenConnection();

								FKexInitSent = false;
								FAfterSendKexInit = false;
							}
							else
							{
								SSH2SendUserauthFailure(SSH2FormatSupportedAuthTypes(), true);
							}
						}
						else
						{
							SSH2SendUserauthFailure(SSH2FormatSupportedAuthTypes(), false);
						}
					}
				}
				else if (FSSH2LastUserauthMethod == AuthMethodKeyboard)
				{
					// Without a keyboard handler the method is refused before the rest of the
					// request is read.
					if (FOnAuthKeyboard == null)
					{
						SSH2SendUserauthFailure(SSH2FormatSupportedAuthTypes(), false);
					}
					else
					{
						try
						{
							// These are the language tag and the comma-separated submethods
							// string.
							baL = SBSSHUtils.__Global.ReadBuffer(Buffer, NextPointer, Size);
							NextPointer += 4 + (baL == null ? 0 : baL.Length);
							baE = SBSSHUtils.__Global.ReadBuffer(Buffer, NextPointer, Size);
						}
						catch (Exception E)
						{
							if (SBUtils.__Global.DefaultExceptionHandler(E))
								throw;

							DoError(ErrorInvalidPacket);
							CloseByError(DisconnectProtocolError, "Invalid packet");
							return;
						}

						// The submethods string is split on commas, with empty tokens dropped and
						// spaces trimmed; "pam, skey,," yields "pam" and "skey".
						SBStringList.TElStringTokenizer tokenizer = new SBStringList.TElStringTokenizer();
						try
						{
							tokenizer.Delimiters = ",";
							tokenizer.ReturnEmptyTokens = false;
							tokenizer.TrimSpaces = true;
							tokenizer.SourceString = SBUtils.__Global.StringOfBytes(baE);
							Submethods = tokenizer.GetAll();
						}
						finally
						{
							toFree = tokenizer;
							SBUtils.__Global.FreeAndNil(ref toFree);
						}

						Echoes = new SBUtils.TElBits();
						FKeyboardRequests.Clear();

						try
						{
							if (FOnAuthKeyboard == null)
							{
								SSH2SendUserauthFailure(SSH2FormatSupportedAuthTypes(), false);
							}
							else
							{
								// The handler fills FKeyboardRequests with prompts and Echoes with
								// echo flags, and returns the name and instruction through ref.
								FOnAuthKeyboard(this, FUserName, Submethods, ref en, ref lg, FKeyboardRequests, Echoes);
								// Echoes is resized to the prompt count, and new entries are set
								// to false. For example, with 3 prompts and 1 bit set by the
								// handler, bits 1 and 2 become false, so those prompts are not
								// echoed.
								i = Echoes.Size;
								Echoes.Size = FKeyboardRequests.Count;

								for (; i < Echoes.Size; i ++)
								{
									Echoes.set_Bits(i, false);
								}

								// A handler that supplies no prompts leads to a failure reply.
								if (FKeyboardRequests.Count == 0)
								{
									SSH2SendUserauthFailure(SSH2FormatSupportedAuthTypes(), false);
								}
								else
								{
									baName = EncodeString(en);
									baInstruction = EncodeString(lg);

									// FKeyboardRequests stays filled after sending so that the
									// info response can be matched against these prompts.
									SSH2SendUserauthInfoRequest(baName, baInstruction, SBUtils.__Global.EmptyArray(), FKeyboardRequests, Echoes);
								}
							}
						}
						finally
						{
							// Submethods and Echoes are freed on every path, including when the
							// handler throws.
							toFree = Submethods;
							SBUtils.__Global.FreeAndNil(ref toFree);
							toFree = Echoes;
							SBUtils.__Global.FreeAndNil(ref toFree);
						}
					}
				}
				else
				{
					SSH2SendUserauthFailure(SSH2FormatSupportedAuthTypes(), false);
				}
			}
			finally
			{
				// All working buffers are released on every exit, including the early returns
				// after invalid packets.
				SBUtils.__Global.ReleaseArray(ref baL);
				SBUtils.__Global.ReleaseArray(ref baE);
				SBUtils.__Global.ReleaseArray(ref partialSignature);
				SBUtils.__Global.ReleaseArray(ref baServiceName);
				SBUtils.__Global.ReleaseArray(ref bl);
				SBUtils.__Global.ReleaseString(ref oldPassword);
				SBUtils.__Global.ReleaseArray(ref baUserName);
				SBUtils.__Global.ReleaseArray(ref baClientUserName);
				SBUtils.__Global.ReleaseArray(ref baClientHostName);
				SBUtils.__Global.ReleaseArray(ref baP);
				SBUtils.__Global.ReleaseArray(ref baName);
				SBUtils.__Global.ReleaseArray(ref baInstruction);
			}
		}


		/// <summary>
		/// Builds an info request: name, instruction and language tag strings, the prompt count,
		/// then each prompt followed by its echo boolean. An empty or null prompt list sends
		/// failure instead.
		/// </summary>
		protected internal void SSH2SendUserauthInfoRequest(byte[] Name, byte[] Instruction, byte[] LangTag, SBStringList.TElStringList newrequests, SBUtils.TElBits Echoes)
		{
			byte[] ba1, ba2, ba3, ba4;
			int NextPointer;
			int i;
			byte[][] ba = null;

			if (newrequests == null || newrequests.Count < 1)
			{
				SSH2SendUserauthFailure(SSH2FormatSupportedAuthTypes(), false);
				return;
			}

			// The message type goes in FOutBuffer[5] and the payload from offset 6, so the length
			// given to SSH2SendOnTransportLayer is 1 plus the payload.
			FOutBuffer[5] = MsgUserauthInfoRequest;
			// Four header parts plus one part per prompt; with 2 prompts the prompts land in ba[4]
			// and ba[5].
			SBUtils.__Global.SetLength(ref ba, 4 + newrequests.Count);
			ba[0] = SBSSHUtils.__Global.WriteString(Name, false);
			ba[1] = SBSSHUtils.__Global.WriteString(Instruction, false);
			ba[2] = SBSSHUtils.__Global.WriteString(LangTag, false);
			ba[3] = SBUtils.__Global.GetBytes32((uint)(newrequests.Count));

			// NextPointer serves only as the loop bound here: it becomes Count, and i runs from 0
			// up to Count minus 1.
			NextPointer = newrequests.Count - 1;
			i = 0;
			if (i <= NextPointer)
			{
				NextPointer++;
				do
				{
					ba4 = EncodeString(newrequests.get_Strings(i));
					ba3 = SBSSHUtils.__Global.WriteString(ba4, false);
					ba2 = SBSSHUtils.__Global.WriteBoolean(Echoes.get_Bits(i));
					ba1 = SBUtils.__Global.SBConcatArrays(ba3, ba2);
					SBUtils.__Global.ReleaseArray(ref ba3);
					SBUtils.__Global.ReleaseArray(ref ba2);
					SBUtils.__Global.ReleaseArray(ref ba4);
					ba[4 + i] = ba1;
					i ++;
				}
				while (i != NextPointer);
			}
			ba1 = SBUtils.__Global.SBConcatMultipleArrays(ba);

			// The parts are released once they have been joined into ba1.
			if (ba != null)
				for (i = 0; i < ba.Length; i ++)
				{
					SBUtils.__Global.ReleaseArray(ref ba[i]);
				}

			NextPointer = (ba1 == null ? 0 : ba1.Length);
			SBUtils.__Global.SBMove(ba1, 0, FOutBuffer, 6, NextPointer);
			SSH2SendOnTransportLayer(1 + NextPointer);
		}

		/// <summary>
		/// Reads the answers to the last info request and passes them, together with the prompts
		/// that were sent, to DoAuthKeyboardResponse. That callback may pass, fail, or supply
		/// another round of prompts.
		/// </summary>
		protected internal void SSH2ParseClientUserauthInfoResponse(byte[] Buffer, int Size)
		{
			string name = null;
			string instruction = null;
			SBStringList.TElStringList newResponse = new SBStringList.TElStringList();
			SBStringList.TElStringList requests;
			SBUtils.TElBits Echoes;
			int NextPointer, I, count;
			string response;
			object toFree;

			try
			{
				// The answer count is read at offset 1, so the answers start at offset 5.
				count = (int)SBSSHUtils.__Global.ReadLength(Buffer, 1, Size);
				NextPointer = 1 + 4;
				try
				{
					for (I = 1; I <= count; I++)
					{
						newResponse.Add(SBSSHUtils.__Global.ReadString(Buffer, NextPointer, Size));
						response = newResponse.get_Strings(newResponse.Count - 1);
						NextPointer += 4 + (response == null ? 0 : response.Length);
					}
				}
				catch (Exception ex)
				{
					if (SBUtils.__Global.DefaultExceptionHandler(ex))
						throw;

					DoError(ErrorInvalidPacket);
					CloseByError(DisconnectProtocolError, "Invalid packet");
					return;
				}
				requests = new SBStringList.TElStringList();
				try
				{
					// The sent prompts are copied before FKeyboardRequests is cleared, because the
					// callback receives both the old prompts and the same list to fill with new
					// ones.
					requests.Assign(FKeyboardRequests);
					Echoes = new SBUtils.TElBits();
					try
					{
						FKeyboardRequests.Clear();
						// True means success or partial success. False with new prompts starts
						// another info request round. False with no prompts means failure.
						if (DoAuthKeyboardResponse(requests, newResponse, ref name, ref instruction, FKeyboardRequests, Echoes))
						{
							if (!DoFurtherAuthNeeded(FUserName))
							{
								SSH2SendUserauthSuccess();

								DoOpenConnection();

								FKexInitSent = false;
								FAfterSendKexInit = false;
							}
							else
							{
								SSH2SendUserauthFailure(SSH2FormatSupportedAuthTypes(), true);
							}
						}
						else if (FKeyboardRequests.Count > 0)
						{
							// As in the first round, echo flags are padded with false up to the
							// number of new prompts.
							NextPointer = Echoes.Size;
							Echoes.Size = FKeyboardRequests.Count;

							for (; NextPointer < Echoes.Size; NextPointer ++)
							{
								Echoes.set_Bits(NextPointer, false);
							}

							// Name and instruction for later rounds are converted with StrToUTF8,
							// whereas the first round uses EncodeString.
							SSH2SendUserauthInfoRequest(SBStrUtils.__Global.StrToUTF8(name), SBStrUtils.__Global.StrToUTF8(instruction), SBUtils.__Global.EmptyArray(), FKeyboardRequests, Echoes);
						}
						else
						{
							SSH2SendUserauthFailure(SSH2FormatSupportedAuthTypes(), false);
						}
					}
					finally
					{
						toFree = Echoes;
						SBUtils.__Global.FreeAndNil(ref toFree);
					}
				}
				finally
				{
					toFree = requests;
					SBUtils.__Global.FreeAndNil(ref toFree);
				}
			}
			finally
			{
				toFree = newResponse;
				SBUtils.__Global.FreeAndNil(ref toFree);
				SBUtils.__Global.ReleaseString(ref name);
				SBUtils.__Global.ReleaseString(ref instruction);
			}
		}

		/// <summary>
		/// Handles the confirmation of a channel the server opened. The recipient channel, sender
		/// channel, window and packet size are read at offsets 1, 5, 9 and 13.
		/// </summary>
		protected internal void SSH2ParseClientChannelOpenConfirmation(byte[] Buffer, int Size)
		{
			uint channel, confChannel, windowSize, packetSize;
			TElSSHServerTunnelConnection connection;

			try
			{
				channel = SBSSHUtils.__Global.ReadLength(Buffer, 1, Size);
				confChannel = SBSSHUtils.__Global.ReadLength(Buffer, 5, Size);
				windowSize = SBSSHUtils.__Global.ReadLength(Buffer, 9, Size);
				packetSize = SBSSHUtils.__Global.ReadLength(Buffer, 13, Size);
			}
			catch (Exception ex)
			{
				if (SBUtils.__Global.DefaultExceptionHandler(ex))
					throw;

				DoError(ErrorInvalidPacket);
				CloseByError(DisconnectProtocolError, "Invalid packet");
				return;
			}

			connection = SSH2GetTunnelConnectionByLocalChannel(channel);

			// A RemoteChannel still at uint.MaxValue marks a channel awaiting confirmation. An
			// unknown channel, or one already confirmed, is treated as a protocol error.
			if (connection == null || connection.RemoteChannel != uint.MaxValue)
			{
				DoError(ErrorInvalidPacket);
				CloseByError(DisconnectProtocolError, "Invalid packet");
				return;
			}


			connection.RemoteChannel = confChannel;
			connection.WindowSize = windowSize;
			connection.MaxPacketSize = (int)packetSize;

			// After the remote parameters are stored, the event matching the channel kind fires:
			// server port forwarding or X11 forwarding.
			if (connection.FServerPF)
			{
				if (FOnOpenServerForwarding != null)
					FOnOpenServerForwarding(this, connection);
			}
			else if (connection.FX11F)
			{
				if (FOnOpenX11Forwarding != null)
					FOnOpenX11Forwarding(this, connection, connection.FX11Host, connection.FX11Port);
			}
		}

		/// <summary>
		/// Only checks that the channel exists; a known channel needs no further action.
		/// </summary>
		protected internal void SSH2ParseClientChannelSuccess(byte[] Buffer, int Size)
		{
			uint channel;
			TElSSHServerTunnelConnection connection;

			try
			{
				channel = SBSSHUtils.__Global.ReadLength(Buffer, 1, Size);
			}
			catch (Exception ex)
			{
				if (SBUtils.__Global.DefaultExceptionHandler(ex))
					throw;

				DoError(ErrorInvalidPacket);
				CloseByError(DisconnectProtocolError, "Invalid packet");
				return;
			}

			connection = SSH2GetTunnelConnectionByLocalChannel(channel);

			if (connection == null)
			{
				DoError(ErrorInvalidPacket);
				CloseByError(DisconnectProtocolError, "Invalid packet");
				return;
			}
		}

		/// <summary>
		/// The channel number is read only to check the packet is long enough; no channel lookup
		/// follows.
		/// </summary>
		protected internal void SSH2ParseClientChannelFailure(byte[] Buffer, int Size)
		{
			try
			{
				SBSSHUtils.__Global.ReadLength(Buffer, 1, Size);
			}
			catch (Exception ex)
			{
				if (SBUtils.__Global.DefaultExceptionHandler(ex))
					throw;

				DoError(ErrorInvalidPacket);
				CloseByError(DisconnectProtocolError, "Invalid packet");
			}
		}

		/// <summary>
		/// Channel data carries the channel at offset 1, the length at 5 and the payload from 9.
		/// </summary>
		protected internal void SSH2ParseClientChannelData(byte[] Buffer, int Size)
		{
			uint channel, count;
			TElSSHServerTunnelConnection connection;
			byte[] ba = null;
			try
			{
				channel = SBSSHUtils.__Global.ReadLength(Buffer, 1, Size);
			}
			catch (Exception ex)
			{
				if (SBUtils.__Global.DefaultExceptionHandler(ex))
					throw;

				DoError(ErrorInvalidPacket);
				CloseByError(DisconnectProtocolError, "Invalid packet");
				return;
			}

			// For an unknown channel the packet is still checked, but the data is discarded.
			connection = SSH2GetTunnelConnectionByLocalChannel(channel);

			try
			{
				count = SBSSHUtils.__Global.ReadLength(Buffer, 5, Size);
			}
			catch (Exception ex)
			{
				if (SBUtils.__Global.DefaultExceptionHandler(ex))
					throw;

				DoError(ErrorInvalidPacket);
				CloseByError(DisconnectProtocolError, "Invalid packet");
				return;
			}

			// The comparison is done in long so that a huge count cannot overflow; with Size 20,
			// at most 11 payload bytes are allowed.
			if ((long)count > (long)Size - 9)
			{
				DoError(ErrorInvalidPacket);
				CloseByError(DisconnectProtocolError, "Invalid packet");
				return;
			}

			if (connection != null)
			{
				// The local window shrinks by each payload. For example, 5000 minus 2000 gives
				// 3000; if FMinWindowSize is 4096, FDefaultWindowSize is added back and a window
				// adjust is sent to the peer's channel.
				connection.LocalWindowSize = connection.LocalWindowSize - ((int)count);
				if (connection.LocalWindowSize < FMinWindowSize)
				{
					connection.LocalWindowSize = connection.LocalWindowSize + FDefaultWindowSize;
					SSH2SendChannelWindowAdjust(connection.RemoteChannel, (uint)FDefaultWindowSize);
				}

				SBUtils.__Global.SetLength(ref ba, (int)count);
				SBUtils.__Global.SBMove(Buffer, 9, ba, 0, (int)count);
				connection.DoData(ba);

				SBUtils.__Global.ReleaseArray(ref ba);
			}
		}

		/// <summary>
		/// Extended data carries the channel at 1, a type code at 5 that is read but not used, the
		/// length at 9 and the payload from 13. No window accounting is done here.
		/// </summary>
		protected internal void SSH2ParseClientChannelExtendedData(byte[] Buffer, int Size)
		{
			uint channel, count;
			TElSSHServerTunnelConnection connection;
			byte[] ba = null;

			try
			{
				channel = SBSSHUtils.__Global.ReadLength(Buffer, 1, Size);
			}
			catch (Exception ex)
			{
				if (SBUtils.__Global.DefaultExceptionHandler(ex))
					throw;

				DoError(ErrorInvalidPacket);
				CloseByError(DisconnectProtocolError, "Invalid packet");
				return;
			}

			connection = SSH2GetTunnelConnectionByLocalChannel(channel);

			try
			{
				SBSSHUtils.__Global.ReadLength(Buffer, 5, Size);
				count = SBSSHUtils.__Global.ReadLength(Buffer, 9, Size);
			}
			catch (Exception ex)
			{
				if (SBUtils.__Global.DefaultExceptionHandler(ex))
					throw;

				DoError(ErrorInvalidPacket);
				CloseByError(DisconnectProtocolError, "Invalid packet");
				return;
			}

			if ((long)count > (long)Size - 13)
			{
				DoError(ErrorInvalidPacket);
				CloseByError(DisconnectProtocolError, "Invalid packet");
				return;
			}

			if (connection != null)
			{
				SBUtils.__Global.SetLength(ref ba, (int)count);
				SBUtils.__Global.SBMove(Buffer, 13, ba, 0, (int)count);

				connection.DoExtendedData(ba);

				SBUtils.__Global.ReleaseArray(ref ba);
			}
		}

		/// <summary>
		/// Reads the channel type, the sender's channel, initial window and maximum packet size,
		/// then handles "session", "direct-tcpip" and "x11". Any other type gets no reply from this
		/// method.
		/// </summary>
		protected internal void SSH2ParseClientChannelOpen(byte[] Buffer, int Size)
		{
			string type = null;
			string serverHost = null;
			string originatorName = null;

			try
			{
				uint remoteChannel, remoteWindowSize;
				int pointer;
				int serverPort, originatorPort;
				uint remotePacketSize;
				TElSSHServerTunnelConnection connection;

				try
				{
					type = SBUtils.__Global.StringOfBytes(SBSSHUtils.__Global.ReadBuffer(Buffer, 1, Size));
					// The type string has a 4-byte prefix, so the sender channel sits at 5 plus
					// the type length and the window at 9 plus it.
					remoteChannel = SBSSHUtils.__Global.ReadLength(Buffer, 5 + (type == null ? 0 : type.Length), Size);
					pointer = 9 + (type == null ? 0 : type.Length);
					remoteWindowSize = SBSSHUtils.__Global.ReadLength(Buffer, pointer, Size);
					pointer = pointer + 4;
					remotePacketSize = SBSSHUtils.__Global.ReadLength(Buffer, pointer, Size);
					pointer = pointer + 4;
				}
				catch (Exception ex)
				{
					if (SBUtils.__Global.DefaultExceptionHandler(ex))
						throw;

					DoError(ErrorInvalidPacket);
					CloseByError(DisconnectProtocolError, "Invalid packet");
					return;
				}

				if (SBUtils.__Global.CompareStr(type, "session") == 0)
				{
					// The status code and text are preset before the callback, which may change
					// them; the failure reply sends whatever they hold afterwards.
					FAdditionalSettings.FOperationStatusCode = OpenAdministrativelyProhibited;
					FAdditionalSettings.FOperationStatusString = "Forbidden";

					if (DoBeforeOpenSession())
					{
						connection = null;
						// SSH2CreateChannel supplies the connection and its local channel; the
						// peer's channel, window and packet size from the request are then stored
						// on it.
						SSH2CreateChannel(null, ref connection);

						connection.RemoteChannel = remoteChannel;
						connection.WindowSize = remoteWindowSize;
						connection.MaxPacketSize = (int)remotePacketSize;

						// Marks the channel as a session channel.
						connection.FSessionRequested = true;

						// The confirmation is sent before FOnOpenSession fires, so the handler
						// sees an already-open channel.
						SSH2SendChannelOpenConfirmation(connection.RemoteChannel, connection.LocalChannel, (int)connection.WindowSize, connection.MaxPacketSize);

						if (FOnOpenSession != null)
							FOnOpenSession(this, connection);
					}
					else
					{
						SSH2SendChannelOpenFailure(remoteChannel, FAdditionalSettings.FOperationStatusCode, SBStrUtils.__Global.StrToUTF8(FAdditionalSettings.FOperationStatusString), SBUtils.__Global.EmptyArray());
					}

					return;
				}

				// A direct-tcpip request adds the target host and port and the originator address
				// and port, each string with a 4-byte length prefix.
				if (SBUtils.__Global.CompareStr(type, "direct-tcpip") == 0)
				{
					// The client asks for a connection to the given host and port to be forwarded.

					try
					{
						serverHost = SBSSHUtils.__Global.ReadString(Buffer, pointer, Size);
						pointer += 4 + (serverHost == null ? 0 : serverHost.Length);
						serverPort = (int)SBSSHUtils.__Global.ReadLength(Buffer, pointer, Size);
						pointer = pointer + 4;

						originatorName = SBSSHUtils.__Global.ReadString(Buffer, pointer, Size);
						pointer += 4 + (originatorName == null ? 0 : originatorName.Length);
						originatorPort = (int)SBSSHUtils.__Global.ReadLength(Buffer, pointer, Size);
					}
					catch (Exception ex)
					{
						if (SBUtils.__Global.DefaultExceptionHandler(ex))
							throw;

						DoError(ErrorInvalidPacket);
						CloseByError(DisconnectProtocolError, "Invalid packet");
						return;
					}

					// The same refusal preset as for sessions, here applied before
					// DoBeforeOpenClientForwarding.
					FAdditionalSettings.FOperationStatusCode = OpenAdministrativelyProhibited;
					FAdditionalSettings.FOperationStatusString = "Forbidden";

					if (DoBeforeOpenClientForwarding(serverHost, serverPort, originatorName, originatorPort))
					{
						connection = null;
						SSH2CreateChannel(null, ref connection);

						connection.RemoteChannel = remoteChannel;
						connection.WindowSize = remoteWindowSize;
						connection.MaxPacketSize = (int)remotePacketSize;

						SSH2SendChannelOpenConfirmation(connection.RemoteChannel, connection.LocalChannel, (int)connection.WindowSize, connection.MaxPacketSize);

						if (FOnOpenClientForwarding != null)
							FOnOpenClientForwarding(this, connection, serverHost, serverPort, originatorName, originatorPort);
					}
					else
					{
						SSH2SendChannelOpenFailure(remoteChannel, FAdditionalSettings.FOperationStatusCode, SBStrUtils.__Global.StrToUTF8(FAdditionalSettings.FOperationStatusString), SBUtils.__Global.EmptyArray());
					}
				}
				else if (SBUtils.__Global.CompareStr(type, "x11") == 0)
				{
					try
					{
						originatorName = SBSSHUtils.__Global.ReadString(Buffer, pointer, Size);
						pointer += 4 + (originatorName == null ? 0 : originatorName.Length);
						originatorPort = (int)SBSSHUtils.__Global.ReadLength(Buffer, pointer, Size);

					}
					catch (Exception ex)
					{
						if (SBUtils.__Global.DefaultExceptionHandler(ex))
							throw;

						DoError(ErrorInvalidPacket);
						CloseByError(DisconnectProtocolError, "Invalid packet");
						return;
					}

					FAdditionalSettings.FOperationStatusCode = OpenAdministrativelyProhibited;
					FAdditionalSettings.FOperationStatusString = "Forbidden";

					if (DoBeforeOpenX11Forwarding(originatorName, originatorPort))
					{
						connection = null;
						SSH2CreateChannel(null, ref connection);

						connection.RemoteChannel = remoteChannel;
						connection.WindowSize = remoteWindowSize;
						connection.MaxPacketSize = (int)remotePacketSize;

						SSH2SendChannelOpenConfirmation(connection.RemoteChannel, connection.LocalChannel, (int)connection.WindowSize, connection.MaxPacketSize);

						if (FOnOpenX11Forwarding != null)
							FOnOpenX11Forwarding(this, connection, originatorName, originatorPort);
					}
					else
					{
						SSH2SendChannelOpenFailure(remoteChannel, FAdditionalSettings.FOperationStatusCode, SBStrUtils.__Global.StrToUTF8(FAdditionalSettings.FOperationStatusString), SBUtils.__Global.EmptyArray());
					}
				}
			}
			finally
			{
				// The strings read from the packet are released on every exit path.
				SBUtils.__Global.ReleaseString(ref type);
				SBUtils.__Global.ReleaseString(ref serverHost);
				SBUtils.__Global.ReleaseString(ref originatorName);
			}
		}
	}
}
