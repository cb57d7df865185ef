using System;
using System.Collections;
using System.Numerics;
using System.Security.Cryptography;
using SBUtils;
using SBStringList;
using SBSSHKeyStorage;

namespace SBSSHCommon
{
	/// <summary>
	/// The SSH-2 transport that the client and the server share: the identification strings,
	/// the binary packet protocol (RFC 4253: padding, aes-ctr/cbc encryption, HMAC), the key
	/// exchange (diffie-hellman-group14/16/1 over SHA-2 or SHA-1), the keys it derives and zlib
	/// compression (RFC 4253 section 6.2; zlib@openssh.com once the user is logged in). Bytes
	/// go out through OnSend and come in through OnReceive, which DataAvailable calls; the
	/// descendants handle the messages after the key exchange (HandleMessage).
	/// </summary>
	public abstract partial class TElSSHClass : System.ComponentModel.Component, System.IDisposable, IElSSHAuthHandlerContainer
	{
		protected TSSHSendEvent FOnSend;
		protected TSSHReceiveEvent FOnReceive;
		protected TSSHOpenConnectionEvent FOnOpenConnection;
		protected TSSHCloseConnectionEvent FOnCloseConnection;
		protected TSSHErrorEvent FOnError;
		protected TSSHDataEvent FOnDebugData;
		protected TElSSHCustomKeyStorage FKeyStorage;
		protected TElSSHTunnelList FTunnelList;
		protected bool FActive;
		protected string FSoftwareName = "SecureBlackbox";
		protected string FRemoteSoftwareName = "";
		protected string FLocalIdentification = "";
		protected string FRemoteIdentification = "";
		protected bool FIdentificationReceived;
		protected byte[] FInBuffer = new byte[0], FRecvBuffer;
		protected int FInBufferIndex, FInBufferNeeded;
		protected SBSharedResource.TElSharedResource FSharedResource = new SBSharedResource.TElSharedResource();
		protected uint FSendSequence, FRecvSequence;
		protected byte[] FSessionID;
		protected byte[] FLocalKexInit, FRemoteKexInit;
		protected string FKexAlgorithm = "", FServerHostKeyAlgorithm = "";
		protected string FEncAlgorithmCS = "", FEncAlgorithmSC = "", FMacAlgorithmCS = "", FMacAlgorithmSC = "";
		protected BigInteger FDHPrivate, FDHPublic;
		protected byte[] FExchangeHash;
		protected TElSSHCipherState FEncryptor = new TElSSHCipherState(), FDecryptor = new TElSSHCipherState();
		protected TElSSHCipherState FPendingEncryptor, FPendingDecryptor;
		protected bool FIsServer;
		protected readonly object FSendLock = new object();
		protected int FPacketLength = -1;
		protected byte[] FFirstBlock;
		protected TElStringList FKexAlgorithms, FHostKeyAlgorithms, FEncryptionAlgorithms, FMacAlgorithms;
		protected internal TSSH2Params FSSH2Params = new TSSH2Params();
		protected internal ArrayList FAuthHandlers = new ArrayList();
		protected int FCloseReason;
		protected string FCloseDescription = "";
		protected bool FDisposed;
		protected bool[] FCompressionAlgorithms = { true, false, false };
		protected int FCompressionLevel = 9;
		protected bool FForceCompression;
		protected string FCompAlgorithmCS = "none", FCompAlgorithmSC = "none";
		protected ICSharpCode.SharpZipLib.Zip.Compression.Deflater FCompressor;
		protected ICSharpCode.SharpZipLib.Zip.Compression.Inflater FDecompressor;

		public const int SSH_MSG_DISCONNECT = 1, SSH_MSG_IGNORE = 2, SSH_MSG_UNIMPLEMENTED = 3, SSH_MSG_DEBUG = 4,
			SSH_MSG_SERVICE_REQUEST = 5, SSH_MSG_SERVICE_ACCEPT = 6, SSH_MSG_EXT_INFO = 7, SSH_MSG_KEXINIT = 20,
			SSH_MSG_NEWKEYS = 21, SSH_MSG_KEXDH_INIT = 30, SSH_MSG_KEXDH_REPLY = 31;

		public TElSSHClass() : base()
		{
			FKexAlgorithms = Names("diffie-hellman-group14-sha256", "diffie-hellman-group16-sha512", "diffie-hellman-group14-sha1", "diffie-hellman-group1-sha1");
			FHostKeyAlgorithms = Names("rsa-sha2-256", "rsa-sha2-512", "ssh-rsa", "pgp-sign-rsa", "pgp-sign-dss");
			FEncryptionAlgorithms = Names("aes128-ctr", "aes192-ctr", "aes256-ctr", "aes128-cbc", "aes256-cbc");
			FMacAlgorithms = Names("hmac-sha2-256", "hmac-sha2-512", "hmac-sha1");
		}

		public TElSSHClass(System.ComponentModel.Component AOwner) : this()
		{
		}

		static string Join(TElStringList L)
		{
			string[] A = new string[L.Count];
			for (int i = 0; i < A.Length; i++)
				A[i] = (string)L[i];
			return string.Join(",", A);
		}

		static TElStringList Names(params string[] Items)
		{
			TElStringList L = new TElStringList();
			foreach (string S in Items)
				L.Add(S);
			return L;
		}

		public new virtual void Dispose()
		{
			FDisposed = true;
			base.Dispose();
		}

		public virtual void Destroy() => Dispose();

		public void AddAuthHandler(TElSSHAuthHandler Handler)
		{
			if (!FAuthHandlers.Contains(Handler))
				FAuthHandlers.Add(Handler);
			Handler.FOwner = this;
		}

		public void RemoveAuthHandler(TElSSHAuthHandler Handler)
		{
			FAuthHandlers.Remove(Handler);
			if (Handler.FOwner == this)
				Handler.FOwner = null;
		}

		/// <summary>
		/// The Index-th auth handler, or null past the last one.
		/// </summary>
		protected internal TElSSHAuthHandler GetAuthHandler(int Index) => Index >= 0 && Index < FAuthHandlers.Count ? (TElSSHAuthHandler)FAuthHandlers[Index] : null;

		#region Bytes in and out

		protected virtual void DoSend(byte[] Buffer)
		{
			if (FOnSend != null)
				FOnSend(this, Buffer);
		}

		protected virtual void DoReceive(ref byte[] Buffer, int MaxSize, ref int Written)
		{
			Written = 0;
			if (FOnReceive != null)
				FOnReceive(this, ref Buffer, MaxSize, out Written);
		}

		protected virtual void DoError(int ErrorCode)
		{
			if (FOnError != null)
				FOnError(this, ErrorCode);
		}

		protected SBSharedResource.TElSharedResource GetSharedResource() => FSharedResource;

		/// <summary>
		/// Asks OnReceive for the bytes the transport still wants (FInBufferNeeded), adds them to
		/// FInBuffer and handles what is complete.
		/// </summary>
		public virtual void DataAvailable()
		{
			int Received = 0;
			FSharedResource.WaitToWrite();
			try
			{
				if (FInBufferNeeded <= 0)
					return;
				if (FInBuffer.Length < FInBufferIndex + FInBufferNeeded)
					Array.Resize(ref FInBuffer, FInBufferIndex + FInBufferNeeded);
				if (FRecvBuffer == null || FRecvBuffer.Length < FInBufferNeeded)
					FRecvBuffer = new byte[FInBufferNeeded];
				DoReceive(ref FRecvBuffer, FInBufferNeeded, ref Received);
				Received = Math.Min(Received, FInBufferNeeded);
				if (Received <= 0)
					return;
				Array.Copy(FRecvBuffer, 0, FInBuffer, FInBufferIndex, Received);
				FInBufferIndex += Received;
				FInBufferNeeded -= Received;
				if (FInBufferNeeded <= 0)
					AnalyseBuffer();
			}
			finally
			{
				FSharedResource.Done();
			}
		}

		/// <summary>
		/// Handles the peer's identification line, then every whole packet among the FInBufferIndex
		/// bytes of FInBuffer; keeps the rest and sets FInBufferNeeded to what the next unit lacks.
		/// </summary>
		protected virtual void AnalyseBuffer()
		{
			int Pos = 0, Need = 1;
			while (FActive)
			{
				if (!FIdentificationReceived)
				{
					int Eol = Array.IndexOf(FInBuffer, (byte)10, Pos, FInBufferIndex - Pos);
					if (Eol < 0)
					{
						Need = 1;
						break;
					}
					string Line = SBUtils.__Global.StringOfBytes(FInBuffer, Pos, Eol - Pos).TrimEnd('\r');
					Pos = Eol + 1;
					if (!Line.StartsWith("SSH-"))
						continue;
					if (!Line.StartsWith("SSH-2.0-") && !Line.StartsWith("SSH-1.99-"))
					{
						CloseByError(8, "Unsupported protocol version");
						return;
					}
					FRemoteIdentification = Line;
					FRemoteSoftwareName = Line.Substring(Line.IndexOf('-', 4) + 1);
					FIdentificationReceived = true;
					continue;
				}
				byte[] Payload = ReadPacket(ref Pos, out Need);
				if (Payload == null)
					break;
				DispatchPacket(Payload);
			}
			if (Pos > 0 && FInBufferIndex > Pos)
				Array.Copy(FInBuffer, Pos, FInBuffer, 0, FInBufferIndex - Pos);
			FInBufferIndex = Math.Max(0, FInBufferIndex - Pos);
			FInBufferNeeded = Math.Max(1, Need);
		}

		/// <summary>
		/// One whole packet at Pos (decrypted and checked), or null with Need set to the bytes
		/// it still lacks.
		/// </summary>
		protected byte[] ReadPacket(ref int Pos, out int Need)
		{
			int Block = FDecryptor.BlockSize;
			int Avail = FInBufferIndex - Pos;
			Need = 0;
			if (FPacketLength < 0)
			{
				if (Avail < Block)
				{
					Need = Block - Avail;
					return null;
				}
				FFirstBlock = FDecryptor.Transform(FInBuffer, Pos, Block);
				FPacketLength = (int)SBSSHUtils.__Global.ReadLength(FFirstBlock, 0, 4);
				if (FPacketLength < 5 || FPacketLength > 262144 || (FPacketLength + 4) % Block != 0)
				{
					CloseByError(2, SBSSHCommon.Unit.SDisconnectInvalidPacketSize);
					return null;
				}
			}
			int Total = FPacketLength + 4;
			if (Avail < Total + FDecryptor.MacSize)
			{
				Need = Total + FDecryptor.MacSize - Avail;
				return null;
			}
			byte[] Plain = new byte[Total];
			Array.Copy(FFirstBlock, Plain, Block);
			if (Total > Block)
			{
				byte[] Rest = FDecryptor.Transform(FInBuffer, Pos + Block, Total - Block);
				Array.Copy(Rest, 0, Plain, Block, Rest.Length);
			}
			if (FDecryptor.MacSize > 0)
			{
				byte[] Mac = FDecryptor.ComputeMac(FRecvSequence, Plain);
				for (int i = 0; i < Mac.Length; i++)
					if (Mac[i] != FInBuffer[Pos + Total + i])
					{
						CloseByError(5, SBSSHCommon.Unit.SDisconnectInvalidMAC);
						return null;
					}
			}
			Pos += Total + FDecryptor.MacSize;
			FPacketLength = -1;
			FRecvSequence++;
			int Padding = Plain[4];
			byte[] Payload = new byte[FPacketLength2(Total, Padding)];
			Array.Copy(Plain, 5, Payload, 0, Payload.Length);
			if (FDecompressor == null)
				return Payload;
			FDecompressor.SetInput(Payload);
			return Drain(B => FDecompressor.Inflate(B));
		}

		/// <summary>
		/// What Step puts out, called until it gives nothing more.
		/// </summary>
		static byte[] Drain(Func<byte[], int> Step)
		{
			var Res = new System.IO.MemoryStream();
			byte[] Buffer = new byte[65536];
			for (int N; (N = Step(Buffer)) > 0; )
				Res.Write(Buffer, 0, N);
			return Res.ToArray();
		}

		static int FPacketLength2(int Total, int Padding) => Math.Max(0, Total - 5 - Padding);

		/// <summary>
		/// Wraps Payload into a packet, encrypts it with the current keys and sends it.
		/// </summary>
		protected virtual void SendPacket(byte[] Payload)
		{
			lock (FSendLock)
			{
				if (FCompressor != null)
				{
					FCompressor.SetInput(Payload);
					FCompressor.Flush();
					Payload = Drain(B => FCompressor.Deflate(B));
				}
				int Block = Math.Max(8, FEncryptor.BlockSize);
				int Padding = Block - ((Payload.Length + 5) % Block);
				if (Padding < 4)
					Padding += Block;
				byte[] Plain = new byte[Payload.Length + 5 + Padding];
				byte[] Len = SBUtils.__Global.GetBytes32((uint)(Plain.Length - 4));
				Array.Copy(Len, Plain, 4);
				Plain[4] = (byte)Padding;
				Array.Copy(Payload, 0, Plain, 5, Payload.Length);
				SBRandom.__Global.SBRndGenerate(Plain, 5 + Payload.Length, Padding);
				byte[] Mac = FEncryptor.MacSize > 0 ? FEncryptor.ComputeMac(FSendSequence, Plain) : new byte[0];
				byte[] Cipher = FEncryptor.Transform(Plain, 0, Plain.Length);
				FSendSequence++;
				DoSend(SBUtils.__Global.SBConcatArrays(Cipher, Mac));
			}
		}

		/// <summary>
		/// A message of type MsgType followed by the given fields.
		/// </summary>
		protected void SendMessage(int MsgType, params byte[][] Fields)
		{
			byte[][] All = new byte[Fields.Length + 1][];
			All[0] = new byte[] { (byte)MsgType };
			Array.Copy(Fields, 0, All, 1, Fields.Length);
			SendPacket(SBUtils.__Global.SBConcatMultipleArrays(All));
		}

		protected static byte[] Str(string S) => SBSSHUtils.__Global.WriteString(SBStrUtils.__Global.StrToUTF8(S), false);
		protected static byte[] Str(byte[] S) => SBSSHUtils.__Global.WriteString(S, false);
		protected static byte[] U32(long V) => SBUtils.__Global.GetBytes32((uint)V);
		protected static byte[] Bool(bool V) => new byte[] { (byte)(V ? 1 : 0) };
		protected static byte[] MPInt(BigInteger V) => Str(BigEndian(V));

		protected static byte[] BigEndian(BigInteger V)
		{
			byte[] L = V.ToByteArray();
			Array.Reverse(L);
			return L;
		}

		protected static BigInteger FromBigEndian(byte[] B)
		{
			byte[] L = new byte[B.Length + 1];
			for (int i = 0; i < B.Length; i++)
				L[i] = B[B.Length - 1 - i];
			return new BigInteger(L);
		}

		/// <summary>
		/// A reader over a message's fields, in order.
		/// </summary>
		protected class TElSSHMessageReader
		{
			readonly byte[] FData;
			int FPos;
			public TElSSHMessageReader(byte[] Data, int Start) { FData = Data; FPos = Start; }
			public byte Byte() => FData[FPos++];
			public bool Boolean() => FData[FPos++] != 0;
			public uint UInt32() { uint V = SBSSHUtils.__Global.ReadLength(FData, FPos, FData.Length - FPos); FPos += 4; return V; }
			public byte[] Bytes()
			{
				int L = (int)UInt32();
				if (L < 0 || FPos + L > FData.Length)
					throw new EElSSHException(SBSSHCommon.Unit.SInvalidSize);
				byte[] R = new byte[L];
				Array.Copy(FData, FPos, R, 0, L);
				FPos += L;
				return R;
			}
			public string String() => SBStrUtils.__Global.UTF8ToStr(Bytes());
			public BigInteger MPInt() => FromBigEndian(Bytes());
			public bool EOF => FPos >= FData.Length;
		}

		#endregion

		#region Connection, key exchange

		protected virtual void SendIdentificationString()
		{
			FLocalIdentification = "SSH-2.0-" + FSoftwareName.Replace(' ', '_');
			DoSend(SBUtils.__Global.BytesOfString(FLocalIdentification + "\r\n"));
		}

		protected void InitializeTransport()
		{
			ResetTransport();
			SendIdentificationString();
			SSH2SendKexInit();
		}

		/// <summary>
		/// A new connection's transport state: no keys, no identification from the peer yet.
		/// </summary>
		protected void ResetTransport()
		{
			FActive = true;
			FIdentificationReceived = false;
			FInBuffer = new byte[0];
			FInBufferIndex = 0;
			FInBufferNeeded = 1;
			FPacketLength = -1;
			FSendSequence = FRecvSequence = 0;
			FSessionID = null;
			FEncryptor = new TElSSHCipherState();
			FDecryptor = new TElSSHCipherState();
			FExchangeHash = null;
			FLocalKexInit = null;
			FPendingEncryptor = FPendingDecryptor = null;
			FSSH2Params = new TSSH2Params();
			FCompressor = null;
			FDecompressor = null;
		}

		protected void SSH2SendKexInit()
		{
			byte[] Cookie = new byte[16];
			SBRandom.__Global.SBRndGenerate(Cookie, 0, 16);
			string Enc = Join(FEncryptionAlgorithms), Mac = Join(FMacAlgorithms), Comp = CompressionNames();
			FLocalKexInit = SBUtils.__Global.SBConcatMultipleArrays(new byte[][] { new byte[] { SSH_MSG_KEXINIT }, Cookie,
				Str(Join(FKexAlgorithms) + (FIsServer ? "" : ",ext-info-c")), Str(Join(FHostKeyAlgorithms)), Str(Enc), Str(Enc), Str(Mac), Str(Mac),
				Str(Comp), Str(Comp), Str(""), Str(""), Bool(false), U32(0) });
			SendPacket(FLocalKexInit);
		}

		/// <summary>
		/// The compression offered: zlib@openssh.com and zlib as CompressionAlgorithms 2 and 1
		/// allow, after "none", which ForceCompression leaves out.
		/// </summary>
		protected string CompressionNames()
		{
			string Zlib = (FCompressionAlgorithms[2] ? ",zlib@openssh.com" : "") + (FCompressionAlgorithms[1] ? ",zlib" : "");
			return Zlib == "" ? "none" : FForceCompression ? Zlib.Substring(1) : "none" + Zlib;
		}

		/// <summary>
		/// Compresses what goes out (Out) or decompresses what comes in from now on when that
		/// direction negotiated Name; a started direction stays so through later key exchanges.
		/// </summary>
		protected void StartCompression(string Name, bool Out)
		{
			if ((Out ^ FIsServer ? FCompAlgorithmCS : FCompAlgorithmSC) != Name)
				return;
			if (Out && FCompressor == null)
				FCompressor = new ICSharpCode.SharpZipLib.Zip.Compression.Deflater(FCompressionLevel);
			else if (!Out && FDecompressor == null)
				FDecompressor = new ICSharpCode.SharpZipLib.Zip.Compression.Inflater();
		}

		/// <summary>
		/// The first of the client's names that the server also has.
		/// </summary>
		protected string Negotiate(string Client, string Server, string What)
		{
			string[] S = Server.Split(',');
			foreach (string C in Client.Split(','))
				if (Array.IndexOf(S, C) >= 0)
					return C;
			throw new EElSSHException("No matching " + What + " algorithm: " + Client + " / " + Server);
		}

		protected virtual void ParseKexInit(byte[] Payload)
		{
			FRemoteKexInit = Payload;
			var R = new TElSSHMessageReader(Payload, 17);
			string Kex = R.String(), HostKey = R.String(), EncCS = R.String(), EncSC = R.String(), MacCS = R.String(), MacSC = R.String(), CompCS = R.String(), CompSC = R.String();
			var LR = new TElSSHMessageReader(FLocalKexInit, 17);
			string LKex = LR.String(), LHostKey = LR.String(), LEncCS = LR.String(), LEncSC = LR.String(), LMacCS = LR.String(), LMacSC = LR.String(), LCompCS = LR.String(), LCompSC = LR.String();
			if (FIsServer)
			{
				FKexAlgorithm = Negotiate(Kex, LKex, "key exchange");
				FServerHostKeyAlgorithm = Negotiate(HostKey, LHostKey, "host key");
				FEncAlgorithmCS = Negotiate(EncCS, LEncCS, "cipher"); FEncAlgorithmSC = Negotiate(EncSC, LEncSC, "cipher");
				FMacAlgorithmCS = Negotiate(MacCS, LMacCS, "MAC"); FMacAlgorithmSC = Negotiate(MacSC, LMacSC, "MAC");
				FCompAlgorithmCS = Negotiate(CompCS, LCompCS, "compression"); FCompAlgorithmSC = Negotiate(CompSC, LCompSC, "compression");
			}
			else
			{
				FKexAlgorithm = Negotiate(LKex, Kex, "key exchange");
				FServerHostKeyAlgorithm = Negotiate(LHostKey, HostKey, "host key");
				FEncAlgorithmCS = Negotiate(LEncCS, EncCS, "cipher"); FEncAlgorithmSC = Negotiate(LEncSC, EncSC, "cipher");
				FMacAlgorithmCS = Negotiate(LMacCS, MacCS, "MAC"); FMacAlgorithmSC = Negotiate(LMacSC, MacSC, "MAC");
				FCompAlgorithmCS = Negotiate(LCompCS, CompCS, "compression"); FCompAlgorithmSC = Negotiate(LCompSC, CompSC, "compression");
			}
			FSSH2Params.ServerHostKeyAlgorithm = HostKeyAlgorithmId(FServerHostKeyAlgorithm);
			FSSH2Params.HashAlgorithm = FKexAlgorithm.EndsWith("sha512") ? SBConstants.__Global.SB_ALGORITHM_DGST_SHA512 :
				FKexAlgorithm.EndsWith("sha256") ? SBConstants.__Global.SB_ALGORITHM_DGST_SHA256 : SBConstants.__Global.SB_ALGORITHM_DGST_SHA1;
			FSSH2Params.EncryptionAlgorithmCS = Array.IndexOf(SBSSHConstants.__Global.SSH2CipherStrings, FEncAlgorithmCS.Replace("-ctr", "-cbc"));
			FSSH2Params.EncryptionAlgorithmSC = Array.IndexOf(SBSSHConstants.__Global.SSH2CipherStrings, FEncAlgorithmSC.Replace("-ctr", "-cbc"));
			FSSH2Params.EncCSBlockSize = FSSH2Params.EncSCBlockSize = 16;
		}

		/// <summary>
		/// The number of a host-key algorithm: 0-7 as SSH2PublicStrings, 8 + i for ECDSA on curve i,
		/// 21-23 for the RFC 6187 RSA/DSA names, 24 + i for X.509 ECDSA on curve i; rsa-sha2-*
		/// counts as ssh-rsa.
		/// </summary>
		public static int HostKeyAlgorithmId(string Name)
		{
			int i = Array.IndexOf(SBSSHConstants.__Global.SSH2PublicStrings, Name);
			if (i >= 0)
				return i;
			if (Name.StartsWith("rsa-sha2-"))
				return 1;
			if (Name.StartsWith("ecdsa-sha2-") && (i = Array.IndexOf(SBSSHConstants.__Global.SSH2CurveIdentifierStrings, Name.Substring(11))) >= 0)
				return 8 + i;
			if (Name.StartsWith("x509v3-ecdsa-sha2-") && (i = Array.IndexOf(SBSSHConstants.__Global.SSH2CurveIdentifierStrings, Name.Substring(18))) >= 0)
				return 24 + i;
			return Name == "x509v3-ssh-rsa" ? 21 : Name == "x509v3-ssh-dss" ? 22 : Name == "x509v3-rsa2048-sha256" ? 23 : -1;
		}

		/// <summary>
		/// The group of the negotiated key exchange (RFC 3526 / RFC 2409 primes; generator 2).
		/// </summary>
		protected BigInteger DHPrime()
		{
			return FKexAlgorithm.StartsWith("diffie-hellman-group16") ? FromHex(__Global.SSH_DH_GROUP16_PRIME)
				: FKexAlgorithm.StartsWith("diffie-hellman-group1-") ? FromHex(__Global.SSH_DH_GROUP1_PRIME) : FromHex(__Global.SSH_DH_GROUP14_PRIME);
		}

		static BigInteger FromHex(string Hex) => BigInteger.Parse("0" + Hex, System.Globalization.NumberStyles.HexNumber);

		protected void GenerateDHKey()
		{
			BigInteger P = DHPrime();
			byte[] X = new byte[64];
			SBRandom.__Global.SBRndGenerate(X, 0, X.Length);
			FDHPrivate = FromBigEndian(X) + 2;
			FDHPublic = BigInteger.ModPow(2, FDHPrivate, P);
		}

		protected HashAlgorithm KexHash()
		{
			if (FKexAlgorithm.EndsWith("sha512")) return SHA512.Create();
			if (FKexAlgorithm.EndsWith("sha256")) return SHA256.Create();
			return SHA1.Create();
		}

		/// <summary>
		/// H of RFC 4253 section 8 for the client's e, the server's f and the shared K.
		/// </summary>
		protected byte[] ComputeExchangeHash(byte[] HostKeyBlob, BigInteger E, BigInteger F, BigInteger K)
		{
			string VC = FIsServer ? FRemoteIdentification : FLocalIdentification;
			string VS = FIsServer ? FLocalIdentification : FRemoteIdentification;
			byte[] IC = FIsServer ? FRemoteKexInit : FLocalKexInit, IS = FIsServer ? FLocalKexInit : FRemoteKexInit;
			byte[] Data = SBUtils.__Global.SBConcatMultipleArrays(new byte[][] { Str(VC), Str(VS), Str(IC), Str(IS), Str(HostKeyBlob), MPInt(E), MPInt(F), MPInt(K) });
			using (HashAlgorithm H = KexHash())
				return H.ComputeHash(Data);
		}

		/// <summary>
		/// Derives the keys of both directions from K and H (RFC 4253 section 7.2); they take
		/// effect when NEWKEYS is sent or received.
		/// </summary>
		protected void DeriveKeys(BigInteger K)
		{
			if (FSessionID == null)
				FSessionID = FExchangeHash;
			FSSH2Params.SessionID = FSessionID;
			byte[] KB = MPInt(K);
			Func<char, int, byte[]> Key = (Letter, Size) =>
			{
				byte[] Res;
				using (HashAlgorithm H = KexHash())
					Res = H.ComputeHash(SBUtils.__Global.SBConcatMultipleArrays(new byte[][] { KB, FExchangeHash, new byte[] { (byte)Letter }, FSessionID }));
				while (Res.Length < Size)
					using (HashAlgorithm H = KexHash())
						Res = SBUtils.__Global.SBConcatArrays(Res, H.ComputeHash(SBUtils.__Global.SBConcatMultipleArrays(new byte[][] { KB, FExchangeHash, Res })));
				Array.Resize(ref Res, Size);
				return Res;
			};
			var CS = new TElSSHCipherState(FEncAlgorithmCS, FMacAlgorithmCS);
			var SC = new TElSSHCipherState(FEncAlgorithmSC, FMacAlgorithmSC);
			CS.Init(Key('A', CS.BlockSize), Key('C', CS.KeySize), Key('E', CS.MacKeySize), true);
			SC.Init(Key('B', SC.BlockSize), Key('D', SC.KeySize), Key('F', SC.MacKeySize), true);
			var CSd = new TElSSHCipherState(FEncAlgorithmCS, FMacAlgorithmCS);
			var SCd = new TElSSHCipherState(FEncAlgorithmSC, FMacAlgorithmSC);
			CSd.Init(Key('A', CS.BlockSize), Key('C', CS.KeySize), Key('E', CS.MacKeySize), false);
			SCd.Init(Key('B', SC.BlockSize), Key('D', SC.KeySize), Key('F', SC.MacKeySize), false);
			FPendingEncryptor = FIsServer ? SC : CS;
			FPendingDecryptor = FIsServer ? CSd : SCd;
		}

		protected void SendNewKeys()
		{
			SendMessage(SSH_MSG_NEWKEYS);
			FEncryptor = FPendingEncryptor;
			StartCompression("zlib", true);
		}

		/// <summary>
		/// Handles the transport's own messages and hands the rest to HandleMessage.
		/// </summary>
		protected virtual void DispatchPacket(byte[] Payload)
		{
			if (Payload.Length == 0)
				return;
			switch (Payload[0])
			{
				case SSH_MSG_IGNORE:
				case SSH_MSG_DEBUG:
				case SSH_MSG_UNIMPLEMENTED:
					return;
				case SSH_MSG_DISCONNECT:
					{
						var R = new TElSSHMessageReader(Payload, 1);
						FCloseReason = (int)R.UInt32();
						FCloseDescription = R.String();
						DoCloseConnection();
						return;
					}
				case SSH_MSG_KEXINIT:
					if (FLocalKexInit == null || FExchangeHash != null && FPendingEncryptor == null)
						SSH2SendKexInit();
					ParseKexInit(Payload);
					KexInitReceived();
					return;
				case SSH_MSG_NEWKEYS:
					FDecryptor = FPendingDecryptor;
					FPendingDecryptor = null;
					StartCompression("zlib", false);
					NewKeysReceived();
					return;
			}
			HandleMessage(Payload);
		}

		/// <summary>
		/// Starts the side's part of the key exchange once both KEXINITs are known.
		/// </summary>
		protected abstract void KexInitReceived();

		protected abstract void NewKeysReceived();

		protected abstract void HandleMessage(byte[] Payload);

		protected void SendDisconnect(int Reason, string Description)
		{
			try
			{
				SendMessage(SSH_MSG_DISCONNECT, U32(Reason), Str(Description), Str(""));
			}
			catch (Exception E) when (!SBUtils.__Global.DefaultExceptionHandler(E))
			{
			}
		}

		/// <summary>
		/// Tells the peer why, raises OnError and closes the connection.
		/// </summary>
		protected virtual void CloseByError(int ErrorCode, string Description)
		{
			if (!FActive)
				return;
			SendDisconnect(ErrorCode, Description);
			FCloseReason = ErrorCode;
			DoError(ErrorCode);
			DoCloseConnection();
		}

		/// <summary>
		/// Ends the connection: closes the channels and, unless Forced, says goodbye to the peer.
		/// </summary>
		public virtual void Close(bool Forced)
		{
			if (!FActive)
				return;
			if (!Forced)
				SendDisconnect(11, "Closed by user");
			CloseAllChannels();
			DoCloseConnection();
		}

		/// <summary>
		/// Starts a new key exchange on the open connection.
		/// </summary>
		public virtual void RenegotiateCiphers()
		{
			FSharedResource.WaitToWrite();
			try
			{
				SSH2SendKexInit();
			}
			finally
			{
				FSharedResource.Done();
			}
		}

		protected virtual void DoCloseConnection()
		{
			if (!FActive)
				return;
			FActive = false;
			if (FOnCloseConnection != null)
				FOnCloseConnection(this);
		}

		protected virtual void DoOpenConnection()
		{
			if (FOnOpenConnection != null)
				FOnOpenConnection(this);
		}

		#endregion

		public bool Active => FActive;
		public string SoftwareName { get => FSoftwareName; set => FSoftwareName = value; }
		public string ServerSoftwareName => FRemoteSoftwareName;
		public int ServerCloseReason => FCloseReason;
		/// <summary>The text of the server's DISCONNECT message.</summary>
		public string ServerCloseDescription => FCloseDescription;
		public TElSSHCustomKeyStorage KeyStorage { get => FKeyStorage; set => FKeyStorage = value; }
		public TElSSHTunnelList TunnelList { get => FTunnelList; set { FTunnelList = value; if (value != null) value.SSHClass = this; } }
		public string KexAlgorithm => FKexAlgorithm;
		public string EncryptionAlgorithmClientToServer => FEncAlgorithmCS;
		public string EncryptionAlgorithmServerToClient => FEncAlgorithmSC;
		public string MacAlgorithmClientToServer => FMacAlgorithmCS;
		public TElStringList KexAlgorithms => FKexAlgorithms;
		public TElStringList EncryptionAlgorithms => FEncryptionAlgorithms;
		public TElStringList MacAlgorithms => FMacAlgorithms;
		public TElStringList HostKeyAlgorithms => FHostKeyAlgorithms;

		public event TSSHSendEvent OnSend { add => FOnSend += value; remove => FOnSend -= value; }
		public event TSSHReceiveEvent OnReceive { add => FOnReceive += value; remove => FOnReceive -= value; }
		public event TSSHOpenConnectionEvent OnOpenConnection { add => FOnOpenConnection += value; remove => FOnOpenConnection -= value; }
		public event TSSHCloseConnectionEvent OnCloseConnection { add => FOnCloseConnection += value; remove => FOnCloseConnection -= value; }
		public event TSSHErrorEvent OnError { add => FOnError += value; remove => FOnError -= value; }
	}

	/// <summary>
	/// The cipher and MAC of one direction; none until the first key exchange ends.
	/// </summary>
	public class TElSSHCipherState
	{
		readonly string FCipher = "none", FMac = "none";
		ICryptoTransform FEcb;
		byte[] FCounter, FIV;
		HMAC FHmac;
		bool FEncrypt;

		public TElSSHCipherState() { }

		public TElSSHCipherState(string Cipher, string Mac) { FCipher = Cipher; FMac = Mac; }

		public int BlockSize => FCipher == "none" ? 8 : 16;
		public int KeySize => FCipher.StartsWith("aes256") ? 32 : FCipher.StartsWith("aes192") ? 24 : 16;
		public int MacKeySize => FMac == "hmac-sha2-512" ? 64 : FMac == "hmac-sha2-256" ? 32 : 20;
		public int MacSize => FHmac == null ? 0 : FHmac.HashSize / 8;

		public void Init(byte[] IV, byte[] Key, byte[] MacKey, bool Encrypt)
		{
			FEncrypt = Encrypt;
			Aes A = Aes.Create();
			A.Mode = CipherMode.ECB;
			A.Padding = PaddingMode.None;
			A.Key = Key;
			bool Ctr = FCipher.EndsWith("-ctr");
			FEcb = Ctr || Encrypt ? A.CreateEncryptor() : A.CreateDecryptor();
			if (Ctr) FCounter = IV; else FIV = IV;
			FHmac = FMac == "hmac-sha2-512" ? new HMACSHA512(MacKey) : FMac == "hmac-sha2-256" ? (HMAC)new HMACSHA256(MacKey) : new HMACSHA1(MacKey);
		}

		public byte[] Transform(byte[] Data, int Offset, int Count)
		{
			byte[] Res = new byte[Count];
			if (FEcb == null)
			{
				Array.Copy(Data, Offset, Res, 0, Count);
				return Res;
			}
			byte[] Block = new byte[16], Out = new byte[16];
			for (int i = 0; i < Count; i += 16)
			{
				if (FCounter != null)
				{
					FEcb.TransformBlock(FCounter, 0, 16, Out, 0);
					for (int j = 0; j < 16; j++)
						Res[i + j] = (byte)(Data[Offset + i + j] ^ Out[j]);
					for (int j = 15; j >= 0 && ++FCounter[j] == 0; j--) { }
				}
				else if (FEncrypt)
				{
					for (int j = 0; j < 16; j++)
						Block[j] = (byte)(Data[Offset + i + j] ^ FIV[j]);
					FEcb.TransformBlock(Block, 0, 16, Res, i);
					Array.Copy(Res, i, FIV, 0, 16);
				}
				else
				{
					FEcb.TransformBlock(Data, Offset + i, 16, Out, 0);
					for (int j = 0; j < 16; j++)
						Res[i + j] = (byte)(Out[j] ^ FIV[j]);
					Array.Copy(Data, Offset + i, FIV, 0, 16);
				}
			}
			return Res;
		}

		public byte[] ComputeMac(uint Sequence, byte[] Plain) => FHmac.ComputeHash(SBUtils.__Global.SBConcatArrays(SBUtils.__Global.GetBytes32(Sequence), Plain));
	}
}
