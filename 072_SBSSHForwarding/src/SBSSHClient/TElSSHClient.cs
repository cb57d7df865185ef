using System;
using System.Numerics;
using System.Security.Cryptography;
using SBSSHCommon;
using SBSSHKeyStorage;
using SBStringList;

namespace SBSSHClient
{
	public partial class TElSSHClientTunnelConnection : SBSSHCommon.TElSSHTunnelConnection
	{
		protected internal int FRequestsPending;
	}

	public partial class TElSSHClientTunnelList : SBSSHCommon.TElSSHTunnelList
	{
		public TElSSHClientTunnelList() : base() { }
		public TElSSHClientTunnelList(System.ComponentModel.Component AOwner) : base(AOwner) { }
	}

	/// <summary>
	/// The SSH-2 client: after the key exchange it checks the server's host key (OnKeyValidate),
	/// logs in by public key (the keys of KeyStorage), password or keyboard-interactive, in the
	/// order of AuthenticationTypes, and then opens the channels of its tunnels (shell, command,
	/// subsystem, forwarded ports) as they ask.
	/// </summary>
	public partial class TElSSHClient : SBSSHCommon.TElSSHClass
	{
		public const int SSH_AUTH_TYPE_PUBLICKEY = 2, SSH_AUTH_TYPE_PASSWORD = 4, SSH_AUTH_TYPE_KEYBOARD = 16;
		const int SSH_MSG_USERAUTH_REQUEST = 50, SSH_MSG_USERAUTH_FAILURE = 51, SSH_MSG_USERAUTH_SUCCESS = 52,
			SSH_MSG_USERAUTH_BANNER = 53, SSH_MSG_USERAUTH_PK_OK = 60, SSH_MSG_USERAUTH_INFO_RESPONSE = 61;

		protected string FUserName = "", FPassword = "";
		protected int FAuthenticationTypes = SSH_AUTH_TYPE_PUBLICKEY | SSH_AUTH_TYPE_PASSWORD | SSH_AUTH_TYPE_KEYBOARD;
		protected int FAuthTried, FPasswordTried, FKeyboardTried;
		protected int FAuthAttempts = 1;
		protected int FKeyIndex;
		protected bool FAuthenticated;
		protected string FLastAuthMethod = "";
		protected TElSSHKey FServerKey;
		protected TSSHKeyValidateEvent FOnKeyValidate;
		protected TSSHAuthenticationFailedEvent FOnAuthenticationFailed;
		protected TSSHAuthenticationKeyboardEvent FOnAuthenticationKeyboard;
		protected TSSHBannerEvent FOnBanner;
		protected System.EventHandler FOnAuthenticationSuccess;
		protected readonly System.Collections.Generic.Queue<TElRemotePortForwardSSHTunnel> FGlobalRequests = new System.Collections.Generic.Queue<TElRemotePortForwardSSHTunnel>();

		public TElSSHClient() : base()
		{
			FIsServer = false;
		}

		public TElSSHClient(System.ComponentModel.Component AOwner) : this()
		{
		}

		/// <summary>
		/// Starts the connection: sends the identification string and KEXINIT. The host feeds
		/// the server's bytes in with DataAvailable.
		/// </summary>
		public void Open()
		{
			SBUtils.__Global.CheckLicenseKey(3);
			if (!SBUtils.__Global.SwSPackageIncluded(13))
				throw new SBUtils.EElLicenseError("Your SecureBlackbox license key doesn't enable the requested functionality. Please check if you have a license for the components that you are trying to use.");
			InitializeClient();
		}

		internal void InitializeClient()
		{
			FAuthenticated = false;
			FAuthTried = FPasswordTried = FKeyboardTried = 0;
			FKeyIndex = 0;
			lock (FChannels)
				FChannels.Clear();
			InitializeTransport();
		}

		protected override void KexInitReceived()
		{
			GenerateDHKey();
			SendMessage(SSH_MSG_KEXDH_INIT, MPInt(FDHPublic));
		}

		protected override void NewKeysReceived()
		{
			if (!FAuthenticated && FAuthTried == 0)
				SendMessage(SSH_MSG_SERVICE_REQUEST, Str("ssh-userauth"));
		}

		protected override void HandleMessage(byte[] Payload)
		{
			var R = new TElSSHMessageReader(Payload, 1);
			switch (Payload[0])
			{
				case SSH_MSG_KEXDH_REPLY:
					ParseKexDHReply(R);
					break;
				case SSH_MSG_EXT_INFO:
				case SSH_MSG_GLOBAL_REQUEST:
					if (Payload[0] == SSH_MSG_GLOBAL_REQUEST) { R.String(); if (R.Boolean()) SendMessage(SSH_MSG_REQUEST_FAILURE); }
					break;
				case SSH_MSG_SERVICE_ACCEPT:
					TryNextAuthentication("");
					break;
				case SSH_MSG_USERAUTH_BANNER:
					FOnBanner?.Invoke(this, SBStrUtils.__Global.StrToUTF8(R.String()), SBUtils.__Global.EmptyArray());
					break;
				case SSH_MSG_USERAUTH_FAILURE:
					if (FLastAuthMethod != "" && FLastAuthMethod != "none")
						FOnAuthenticationFailed?.Invoke(this, AuthTypeOf(FLastAuthMethod));
					TryNextAuthentication(R.String());
					break;
				case SSH_MSG_USERAUTH_SUCCESS:
					FAuthenticated = true;
					StartCompression("zlib@openssh.com", true);
					StartCompression("zlib@openssh.com", false);
					FOnAuthenticationSuccess?.Invoke(this, EventArgs.Empty);
					DoOpenConnection();
					OpenAutoTunnels();
					break;
				case SSH_MSG_USERAUTH_PK_OK:
					if (FLastAuthMethod == "keyboard-interactive")
						AnswerKeyboard(R);
					break;
				case SSH_MSG_CHANNEL_OPEN_CONFIRMATION:
				case SSH_MSG_CHANNEL_OPEN_FAILURE:
					ChannelOpenAnswered(Payload[0] == SSH_MSG_CHANNEL_OPEN_CONFIRMATION, R);
					break;
				case SSH_MSG_CHANNEL_OPEN:
					RemoteChannelOpen(R);
					break;
				case SSH_MSG_REQUEST_SUCCESS:
				case SSH_MSG_REQUEST_FAILURE:
					{
						TElRemotePortForwardSSHTunnel RT;
						lock (FGlobalRequests)
							RT = FGlobalRequests.Count > 0 ? FGlobalRequests.Dequeue() : null;
						if (RT == null)
							break;
						if (Payload[0] == SSH_MSG_REQUEST_FAILURE)
						{
							RT.DoSetupFailed();
							break;
						}
						RT.BoundPort = RT.Port == 0 && !R.EOF ? (int)R.UInt32() : RT.Port;
						RT.DoSetupSucceeded();
					}
					break;
				default:
					if (!HandleChannelMessage(Payload))
						SendMessage(SSH_MSG_UNIMPLEMENTED, U32(FRecvSequence - 1));
					break;
			}
		}

		#region Key exchange

		protected virtual void ParseKexDHReply(TElSSHMessageReader R)
		{
			byte[] HostKey = R.Bytes();
			BigInteger F = R.MPInt();
			byte[] Signature = R.Bytes();
			BigInteger P = DHPrime();
			if (F <= 1 || F >= P - 1)
			{
				CloseByError(3, SBSSHCommon.Unit.SDisconnectKeyExchangeFailed);
				return;
			}
			BigInteger K = BigInteger.ModPow(F, FDHPrivate, P);
			FExchangeHash = ComputeExchangeHash(HostKey, FDHPublic, F, K);
			// a host key of an auth handler's algorithm (an OpenPGP key) is checked by that
			// handler, which hands it to OnKeyValidate; its signature is over SHA-1 of H
			TElSSHAuthHandler Handler = null;
			int Alg = -1, Err = 0;
			string Msg = "";
			byte[] HostAlg = new TElSSHMessageReader(HostKey, 0).Bytes();
			for (int i = 0; Alg < 0 && (Handler = GetAuthHandler(i)) != null; i++)
				Alg = Handler.GetAlgorithmFromClientKexDHReply(HostAlg);
			if (Handler != null)
				Handler.ValidateServerSignature(Alg, HostKey, Signature, FExchangeHash, SBConstants.__Global.SB_ALGORITHM_DGST_SHA1, ref Err, ref Msg);
			else if (!VerifyHostSignature(HostKey, Signature, FExchangeHash))
			{
				CloseByError(3, SBSSHCommon.Unit.SDisconnectKeyExchangeFailed);
				return;
			}
			bool Validate = Handler != null && Err == 0;
			if (Handler == null)
			{
				FServerKey = new TElSSHKey();
				FServerKey.LoadPublicKeyFromBlob("", HostKey, 0, HostKey.Length);
				FOnKeyValidate?.Invoke(this, FServerKey, ref Validate);
			}
			if (!Validate)
			{
				CloseByError(9, SBSSHCommon.Unit.SDisconnectHostKeyNotVerifiable);
				return;
			}
			DeriveKeys(K);
			SendNewKeys();
		}

		/// <summary>
		/// Checks the server's signature of H with the host key it sent (RSA, SHA-1 or SHA-2).
		/// </summary>
		protected bool VerifyHostSignature(byte[] HostKey, byte[] Signature, byte[] H)
		{
			var K = new TElSSHMessageReader(HostKey, 0);
			var S = new TElSSHMessageReader(Signature, 0);
			string KeyType = K.String(), SigType = S.String();
			byte[] Sig = S.Bytes();
			if (KeyType != "ssh-rsa")
				return false;
			byte[] E = TrimZero(K.Bytes()), N = TrimZero(K.Bytes());
			using (var Rsa = new RSACryptoServiceProvider())
			{
				Rsa.ImportParameters(new RSAParameters { Exponent = E, Modulus = N });
				string Hash = SigType == "rsa-sha2-512" ? "SHA512" : SigType == "rsa-sha2-256" ? "SHA256" : "SHA1";
				return Rsa.VerifyData(H, Hash, Sig);
			}
		}

		static byte[] TrimZero(byte[] B)
		{
			int i = 0;
			while (i < B.Length - 1 && B[i] == 0)
				i++;
			byte[] R = new byte[B.Length - i];
			Array.Copy(B, i, R, 0, R.Length);
			return R;
		}

		#endregion

		#region Authentication

		protected static int AuthTypeOf(string Method) => Method == "publickey" ? SSH_AUTH_TYPE_PUBLICKEY : Method == "password" ? SSH_AUTH_TYPE_PASSWORD : SSH_AUTH_TYPE_KEYBOARD;

		/// <summary>
		/// Tries the next method that both sides allow: each key of KeyStorage, then the
		/// password, then keyboard-interactive, each of these two up to AuthAttempts times;
		/// closes the connection when none is left.
		/// </summary>
		protected virtual void TryNextAuthentication(string Allowed)
		{
			string[] Methods = Allowed == "" ? null : Allowed.Split(',');
			Func<string, bool> May = M => Methods == null || Array.IndexOf(Methods, M) >= 0;
			FAuthTried++;
			if ((FAuthenticationTypes & SSH_AUTH_TYPE_PUBLICKEY) != 0 && May("publickey") && FKeyStorage != null)
				while (FKeyIndex < FKeyStorage.Count)
				{
					TElSSHKey Key = FKeyStorage.get_Keys(FKeyIndex++);
					if (Key.IsPrivate && Key.Algorithm >= 0 && Key.Algorithm <= 2)
					{
						SendPublicKeyRequest(Key);
						return;
					}
				}
			if ((FAuthenticationTypes & SSH_AUTH_TYPE_PASSWORD) != 0 && May("password") && FLastAuthMethod != "password" && FPasswordTried < FAuthAttempts && !string.IsNullOrEmpty(FPassword))
			{
				FPasswordTried++;
				FLastAuthMethod = "password";
				SendMessage(SSH_MSG_USERAUTH_REQUEST, Str(FUserName), Str("ssh-connection"), Str("password"), Bool(false), Str(FPassword));
				return;
			}
			if ((FAuthenticationTypes & SSH_AUTH_TYPE_KEYBOARD) != 0 && May("keyboard-interactive") && FLastAuthMethod != "keyboard-interactive" && FKeyboardTried < FAuthAttempts && FOnAuthenticationKeyboard != null)
			{
				FKeyboardTried++;
				FLastAuthMethod = "keyboard-interactive";
				SendMessage(SSH_MSG_USERAUTH_REQUEST, Str(FUserName), Str("ssh-connection"), Str("keyboard-interactive"), Str(""), Str(""));
				return;
			}
			CloseByError(14, SBSSHCommon.Unit.SDisconnectNoMoreAuthMethodsAvailable);
		}

		/// <summary>
		/// A signed publickey request (RFC 4252 section 7): an RSA key signs with SHA-256
		/// (rsa-sha2-256), an ECDSA key with its curve's hash (RFC 5656), a DSA key with SHA-1.
		/// A key that an auth handler gives a blob for (an OpenPGP key) goes by the blob's
		/// algorithm name, and the handler signs the SHA-1 hash of the data.
		/// </summary>
		protected void SendPublicKeyRequest(TElSSHKey Key)
		{
			FLastAuthMethod = "publickey";
			string KeyAlg = "";
			int Size = 0;
			TElSSHAuthHandler Handler = null;
			byte[] Blob = SBUtils.__Global.EmptyArray();
			for (int i = 0; Blob.Length == 0 && (Handler = GetAuthHandler(i)) != null; i++)
				Blob = Handler.GetKeyBlob(Key) ?? SBUtils.__Global.EmptyArray();
			if (Handler != null)
				KeyAlg = new TElSSHMessageReader(Blob, 0).String();
			else
			{
				Key.SavePublicKeyToBlob(ref KeyAlg, null, 0, ref Size);
				Blob = new byte[Size];
				Key.SavePublicKeyToBlob(ref KeyAlg, Blob, 0, ref Size);
			}
			string SigAlg = Key.Algorithm == 0 && Handler == null ? "rsa-sha2-256" : KeyAlg;
			byte[][] Fields = { Str(FUserName), Str("ssh-connection"), Str("publickey"), Bool(true), Str(SigAlg), Str(Blob) };
			byte[] Signed = SBUtils.__Global.SBConcatArrays(Str(FSessionID), SBUtils.__Global.SBConcatArrays(new byte[] { SSH_MSG_USERAUTH_REQUEST }, SBUtils.__Global.SBConcatMultipleArrays(Fields)));
			byte[][] All = new byte[Fields.Length + 1][];
			Array.Copy(Fields, All, Fields.Length);
			All[Fields.Length] = Str(Handler != null ? Handler.CalculateServerSignature(Key, SHA1.Create().ComputeHash(Signed))
				: SBUtils.__Global.SBConcatArrays(Str(SigAlg), Str(SignWithKey(Key, Signed))));
			SendMessage(SSH_MSG_USERAUTH_REQUEST, All);
		}

		/// <summary>
		/// The signature blob of Data: RSA PKCS #1 over SHA-256, ECDSA as mpint r and s, DSA as
		/// r and s of 20 bytes each. A key whose numbers stay in its device (not extractable)
		/// signs through its key material.
		/// </summary>
		protected static byte[] SignWithKey(TElSSHKey Key, byte[] Data)
		{
			if (Key.Algorithm == 0 && !Key.IsExtractable)
			{
				byte[] Hash;
				using (SHA256 H = SHA256.Create())
					Hash = H.ComputeHash(Data);
				var Crypto = new SBPublicKeyCrypto.TElRSAPublicKeyCrypto();
				Crypto.KeyMaterial = Key.KeyMaterial;
				Crypto.InputIsHash = true;
				Crypto.HashAlgorithm = SBConstants.__Global.SB_ALGORITHM_DGST_SHA256;
				byte[] Sig = null;
				int Len = 0;
				Crypto.SignDetached(Hash, 0, Hash.Length, ref Sig, 0, ref Len);
				Sig = new byte[Len];
				Crypto.SignDetached(Hash, 0, Hash.Length, ref Sig, 0, ref Len);
				Array.Resize(ref Sig, Len);
				return Sig;
			}
			if (Key.Algorithm == 0)
				using (var Rsa = new RSACryptoServiceProvider())
				{
					Rsa.ImportParameters(RSAParametersOf(Key));
					return Rsa.SignData(Data, "SHA256");
				}
			Org.BouncyCastle.Crypto.IDsa Signer;
			Org.BouncyCastle.Crypto.IDigest Digest;
			if (Key.Algorithm == 2)
			{
				int Bits = Key.Bits;
				Digest = Bits > 384 ? (Org.BouncyCastle.Crypto.IDigest)new Org.BouncyCastle.Crypto.Digests.Sha512Digest() : Bits > 256 ? new Org.BouncyCastle.Crypto.Digests.Sha384Digest() : (Org.BouncyCastle.Crypto.IDigest)new Org.BouncyCastle.Crypto.Digests.Sha256Digest();
				var Curve = Org.BouncyCastle.Asn1.X9.ECNamedCurveTable.GetByName(Bits > 384 ? "P-521" : Bits > 256 ? "P-384" : "P-256");
				Signer = new Org.BouncyCastle.Crypto.Signers.ECDsaSigner();
				Signer.Init(true, new Org.BouncyCastle.Crypto.Parameters.ECPrivateKeyParameters(new Org.BouncyCastle.Math.BigInteger(1, Key.ECCD),
					new Org.BouncyCastle.Crypto.Parameters.ECDomainParameters(Curve.Curve, Curve.G, Curve.N, Curve.H)));
			}
			else
			{
				Digest = new Org.BouncyCastle.Crypto.Digests.Sha1Digest();
				Signer = new Org.BouncyCastle.Crypto.Signers.DsaSigner();
				Signer.Init(true, new Org.BouncyCastle.Crypto.Parameters.DsaPrivateKeyParameters(new Org.BouncyCastle.Math.BigInteger(1, Key.DSSX),
					new Org.BouncyCastle.Crypto.Parameters.DsaParameters(new Org.BouncyCastle.Math.BigInteger(1, Key.DSSP), new Org.BouncyCastle.Math.BigInteger(1, Key.DSSQ), new Org.BouncyCastle.Math.BigInteger(1, Key.DSSG))));
			}
			byte[] Digested = new byte[Digest.GetDigestSize()];
			Digest.BlockUpdate(Data, 0, Data.Length);
			Digest.DoFinal(Digested, 0);
			var RS = Signer.GenerateSignature(Digested);
			if (Key.Algorithm == 2)
				return SBUtils.__Global.SBConcatArrays(Str(RS[0].ToByteArray()), Str(RS[1].ToByteArray()));
			return SBUtils.__Global.SBConcatArrays(Org.BouncyCastle.Utilities.BigIntegers.AsUnsignedByteArray(20, RS[0]), Org.BouncyCastle.Utilities.BigIntegers.AsUnsignedByteArray(20, RS[1]));
		}

		/// <summary>
		/// The .NET form of an RSA private key; the CRT exponents are computed from D, P and Q.
		/// </summary>
		static RSAParameters RSAParametersOf(TElSSHKey Key)
		{
			byte[] N = TrimZero(Key.RSAPublicModulus);
			int Size = N.Length, Half = (Size + 1) / 2;
			BigInteger D = FromBigEndian(Key.RSAPrivateExponent), P = FromBigEndian(Key.RSAP), Q = FromBigEndian(Key.RSAQ);
			Func<BigInteger, int, byte[]> Fixed = (V, L) =>
			{
				byte[] B = TrimZero(BigEndian(V));
				byte[] R = new byte[L];
				Array.Copy(B, 0, R, L - B.Length, B.Length);
				return R;
			};
			return new RSAParameters
			{
				Modulus = N, Exponent = TrimZero(Key.RSAPublicExponent), D = Fixed(D, Size), P = Fixed(P, Half), Q = Fixed(Q, Half),
				DP = Fixed(D % (P - 1), Half), DQ = Fixed(D % (Q - 1), Half), InverseQ = Fixed(BigInteger.ModPow(Q, P - 2, P), Half)
			};
		}

		/// <summary>
		/// Answers an INFO_REQUEST of keyboard-interactive with the handler's responses.
		/// </summary>
		protected void AnswerKeyboard(TElSSHMessageReader R)
		{
			R.String(); R.String(); R.String();
			int Count = (int)R.UInt32();
			var Prompts = new TElStringList();
			bool[] Echo = new bool[Count];
			for (int i = 0; i < Count; i++)
			{
				Prompts.Add(R.String());
				Echo[i] = R.Boolean();
			}
			var Responses = new TElStringList();
			FOnAuthenticationKeyboard?.Invoke(this, Prompts, Echo, Responses);
			byte[][] Fields = new byte[Count + 1][];
			Fields[0] = U32(Count);
			for (int i = 0; i < Count; i++)
				Fields[i + 1] = Str(i < Responses.Count ? (string)Responses[i] : "");
			SendMessage(SSH_MSG_USERAUTH_INFO_RESPONSE, Fields);
		}

		#endregion

		#region Channels

		protected void OpenAutoTunnels()
		{
			if (FTunnelList == null)
				return;
			FTunnelList.SSHClass = this;
			for (int i = 0; i < FTunnelList.Count; i++)
			{
				TElCustomSSHTunnel T = FTunnelList.get_Tunnels(i);
				if (T.AutoOpen)
					ConnectTunnel(T);
			}
		}

		/// <summary>
		/// A remote port forward asks the server to listen (tcpip-forward; the answer comes in
		/// order with other global requests); the other tunnels open a channel.
		/// </summary>
		protected internal override void ConnectTunnel(TElCustomSSHTunnel Tunnel, object Data = null, TElCustomSSHTunnelParams Params = null)
		{
			if (Tunnel is TElRemotePortForwardSSHTunnel RT)
			{
				lock (FGlobalRequests)
				{
					FGlobalRequests.Enqueue(RT);
					SendMessage(SSH_MSG_GLOBAL_REQUEST, Str("tcpip-forward"), Bool(true), Str(RT.UseDefaultBindAddress ? "" : RT.Host), U32(RT.Port));
				}
				return;
			}
			Params = Params ?? new TElCustomSSHTunnelParams();
			var Conn = new TElSSHClientTunnelConnection();
			Conn.Data = Data;
			SSH2CreateChannel(Conn, Tunnel);
			if (Tunnel is TElLocalPortForwardSSHTunnel LT)
				SendMessage(SSH_MSG_CHANNEL_OPEN, Str("direct-tcpip"), U32(Conn.FLocalChannel), U32(SSH_WINDOW_SIZE), U32(SSH_MAX_PACKET),
					Str(LT.ToHost), U32(LT.ToPort), Str(Params.OriginatorAddress ?? "127.0.0.1"), U32(Params.OriginatorPort));
			else
				SendMessage(SSH_MSG_CHANNEL_OPEN, Str("session"), U32(Conn.FLocalChannel), U32(SSH_WINDOW_SIZE), U32(SSH_MAX_PACKET));
		}

		protected void ChannelOpenAnswered(bool Confirmed, TElSSHMessageReader R)
		{
			var Conn = (TElSSHClientTunnelConnection)SSH2GetTunnelConnectionByLocalChannel((int)R.UInt32());
			if (Conn == null)
				return;
			if (!Confirmed)
			{
				lock (FChannels)
					FChannels.Remove(Conn);
				R.UInt32();
				Conn.FTunnel?.DoError((int)SBSSHConstants.Unit.ERROR_SSH_SERVICE_NOT_AVAILABLE, Conn.Data);
				return;
			}
			Conn.FRemoteChannel = (int)R.UInt32();
			Conn.FWindowSize = (int)R.UInt32();
			Conn.FMaxPacketSize = (int)Math.Min(R.UInt32(), SSH_MAX_PACKET);
			TElCustomSSHTunnel T = Conn.FTunnel;
			Func<string, byte[][], bool> Request = (Name, Fields) =>
			{
				byte[][] All = new byte[Fields.Length + 3][];
				All[0] = U32(Conn.FRemoteChannel); All[1] = Str(Name); All[2] = Bool(true);
				Array.Copy(Fields, 0, All, 3, Fields.Length);
				Conn.FRequestsPending++;
				SendMessage(SSH_MSG_CHANNEL_REQUEST, All);
				return true;
			};
			if (T is TElCommandSSHTunnel CT)
				Request("exec", new[] { Str(CT.Command) });
			else if (T is TElSubsystemSSHTunnel ST)
				Request("subsystem", new[] { Str(ST.Subsystem) });
			else if (T is TElShellSSHTunnel)
			{
				Request("pty-req", new[] { Str("vt100"), U32(80), U32(24), U32(0), U32(0), Str("") });
				Request("shell", new byte[0][]);
			}
			if (Conn.FRequestsPending == 0)
				OpenConfirmed(Conn);
		}

		void OpenConfirmed(TElSSHTunnelConnection Conn)
		{
			Conn.FTunnel?.AddConnection(Conn);
			Conn.FTunnel?.DoOpen(Conn);
		}

		protected override void ChannelRequestAnswered(TElSSHTunnelConnection Conn, bool Success)
		{
			var C = (TElSSHClientTunnelConnection)Conn;
			if (C.FRequestsPending <= 0)
				return;
			if (!Success)
			{
				C.FRequestsPending = 0;
				Conn.FTunnel?.DoError((int)SBSSHConstants.Unit.ERROR_SSH_INVALID_PACKET, Conn.Data);
				CloseChannel(Conn);
				return;
			}
			if (--C.FRequestsPending == 0)
				OpenConfirmed(Conn);
		}

		/// <summary>
		/// A channel the server opens: forwarded-tcpip for a remote port forward; others are refused.
		/// </summary>
		protected void RemoteChannelOpen(TElSSHMessageReader R)
		{
			string Type = R.String();
			int Remote = (int)R.UInt32(), Window = (int)R.UInt32(), MaxPacket = (int)R.UInt32();
			TElCustomSSHTunnel Target = null;
			if (Type == "forwarded-tcpip" && FTunnelList != null)
			{
				string Address = R.String();
				int Port = (int)R.UInt32();
				for (int i = 0; i < FTunnelList.Count; i++)
					if (FTunnelList.get_Tunnels(i) is TElRemotePortForwardSSHTunnel RT && (RT.Port == Port || RT.BoundPort == Port))
						Target = RT;
			}
			if (Target == null)
			{
				SendMessage(SSH_MSG_CHANNEL_OPEN_FAILURE, U32(Remote), U32(1), Str("Administratively prohibited"), Str(""));
				return;
			}
			var Conn = new TElSSHClientTunnelConnection();
			SSH2CreateChannel(Conn, Target);
			Conn.FRemoteChannel = Remote;
			Conn.FWindowSize = Window;
			Conn.FMaxPacketSize = Math.Min(MaxPacket, SSH_MAX_PACKET);
			SendMessage(SSH_MSG_CHANNEL_OPEN_CONFIRMATION, U32(Remote), U32(Conn.FLocalChannel), U32(SSH_WINDOW_SIZE), U32(SSH_MAX_PACKET));
			OpenConfirmed(Conn);
		}

		/// <summary>
		/// Asks the server to stop listening for a remote port forward.
		/// </summary>
		protected internal override void CancelTunnel(TElCustomSSHTunnel Tunnel)
		{
			if (Tunnel is TElRemotePortForwardSSHTunnel RT && RT.BoundPort != 0)
				SendMessage(SSH_MSG_GLOBAL_REQUEST, Str("cancel-tcpip-forward"), Bool(false), Str(RT.UseDefaultBindAddress ? "" : RT.Host), U32(RT.BoundPort));
		}

		protected override void DoCloseConnection()
		{
			if (!FActive)
				return;
			CloseAllChannels();
			base.DoCloseConnection();
		}

		#endregion

		public string UserName { get => FUserName; set => FUserName = value; }
		public string Password { get => FPassword; set => FPassword = value; }
		public int AuthenticationTypes { get => FAuthenticationTypes; set => FAuthenticationTypes = value; }
		public int AuthAttempts { get => FAuthAttempts; set => FAuthAttempts = value; }
		public int CompressionLevel { get => FCompressionLevel; set => FCompressionLevel = value; }
		public bool ForceCompression { get => FForceCompression; set => FForceCompression = value; }

		/// <summary>Index 1 zlib, 2 zlib@openssh.com; "none" is offered unless ForceCompression.</summary>
		[System.Runtime.CompilerServices.SpecialName]
		public bool get_CompressionAlgorithms(int Index) => FCompressionAlgorithms[Index];

		[System.Runtime.CompilerServices.SpecialName]
		public void set_CompressionAlgorithms(int Index, bool Value) => FCompressionAlgorithms[Index] = Value;
		public bool Authenticated => FAuthenticated;
		public TElSSHKey ServerKey => FServerKey;

		protected internal void DoKeyValidate(TElSSHKey Key, ref bool Validate)
		{
			FServerKey = Key;
			FOnKeyValidate?.Invoke(this, Key, ref Validate);
		}

		public event TSSHKeyValidateEvent OnKeyValidate { add => FOnKeyValidate += value; remove => FOnKeyValidate -= value; }
		public event TSSHAuthenticationFailedEvent OnAuthenticationFailed { add => FOnAuthenticationFailed += value; remove => FOnAuthenticationFailed -= value; }
		public event TSSHAuthenticationKeyboardEvent OnAuthenticationKeyboard { add => FOnAuthenticationKeyboard += value; remove => FOnAuthenticationKeyboard -= value; }
		public event TSSHBannerEvent OnBanner { add => FOnBanner += value; remove => FOnBanner -= value; }
		public event System.EventHandler OnAuthenticationSuccess { add => FOnAuthenticationSuccess += value; remove => FOnAuthenticationSuccess -= value; }
	}
}
