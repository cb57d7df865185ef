/*
 * Talks to a running SSH authentication agent to list its SSH2 keys and to get signatures from
 * them. An abstract base builds the agent requests and parses the replies, and two subclasses
 * carry the bytes. One uses a shared memory mapping plus a WM_COPYDATA message to a window titled
 * Pageant. The other uses a localhost TCP socket whose port and 16-byte handshake secret are read
 * from the file named by SSH_AUTH_SOCK. Both frame every message as a 4-byte big-endian length, a
 * type byte and a payload. The base constructor opens the connection and loads the key list, so
 * Count and the indexer reflect the agent's keys as of construction, and later requests reuse the
 * same channel.
 */
using System;
using System.Globalization;
using System.Security;
using System.Security.Cryptography;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.IO;
using System.Threading;

using SBUtils;
using SBSocket;
using static SBUtils.__Global;
using static SBSSHUtils.__Global;
using static SBStrUtils.__Global;

namespace SBSSHAuthAgent
{
	/// <summary>
	/// One identity reported by the agent. KeyBlob is kept exactly as received and is sent back
	/// unchanged by CalculateSignature.
	/// </summary>
	public struct TElSSHAuthAgentSSH2Key
	{
		/// <summary>
		/// Read from the start of KeyBlob as its first length-prefixed field, not as a separate
		/// field of the reply.
		/// </summary>
		internal byte[] AlgName;
		internal byte[] KeyBlob;
		internal byte[] Comment;
	}

	/// <summary>
	/// Subclasses supply the transport. QueryAgent takes a request type and payload, returns the
	/// reply type byte, and hands back the reply payload without its length prefix and type byte.
	/// </summary>
	public abstract class TElSSHAuthAgent : TSBDisposableBase
	{
		/// <summary>
		/// Stays null until an identities reply is parsed; GetCount treats null as zero keys.
		/// </summary>
		protected TElSSHAuthAgentSSH2Key[] FSSH2Keys;

		protected abstract bool OpenConnection();
		protected abstract byte QueryAgent(byte ARequest, byte[] ARequestData, out byte[] AResponseData);

		/// <summary>
		/// Parses the identities reply: a 4-byte count, then for each key a length-prefixed key
		/// blob and a length-prefixed comment. Any reply type other than the identities answer
		/// leaves FSSH2Keys untouched.
		/// </summary>
		protected void InitSSH2Keys()
		{
			byte[] AResponse;
			int Index;
			int Len;
			int iIdentitiesCount;

			if (QueryAgent(__Global.SSH2_AGENTC_REQUEST_IDENTITIES, EmptyArray(), out AResponse) != __Global.SSH2_AGENT_IDENTITIES_ANSWER)
				return;

			try 
			{
				if (AResponse != null)
					Len = AResponse.Length;
				else
					Len = 0;
				Index = 0;
				iIdentitiesCount = (int)ReadLength(AResponse, Index, Len);
				// Each identity needs at least two 4-byte length prefixes, so the count cannot
				// exceed (Len - 4) / 8. For a 36-byte reply, at most 4 keys are accepted. A
				// rejected count leaves FSSH2Keys as it was.
				if (iIdentitiesCount < 0 || iIdentitiesCount > (Len - 4) / 8)
					return;
				FSSH2Keys = new TElSSHAuthAgentSSH2Key[iIdentitiesCount];
				Index += 4;
				int i, to__1;
				to__1 = ((FSSH2Keys != null ? FSSH2Keys.Length : 0) - 1);
				for (i = 0; i <= to__1; i++)
				{
					FSSH2Keys[i].KeyBlob = ReadBuffer(AResponse, Index, Len);
					FSSH2Keys[i].AlgName = ReadBuffer(FSSH2Keys[i].KeyBlob, 0, (FSSH2Keys[i].KeyBlob != null ? FSSH2Keys[i].KeyBlob.Length : 0));
					// Steps past the 4-byte prefix plus the blob; for example, a 51-byte blob read
					// at Index 4 moves Index to 59, where the comment's prefix starts.
					Index = (int)(Index + ((FSSH2Keys[i].KeyBlob != null ? FSSH2Keys[i].KeyBlob.Length : 0) + 4));
					FSSH2Keys[i].Comment = ReadBuffer(AResponse, Index, Len);
					Index = (int)(Index + ((FSSH2Keys[i].Comment != null ? FSSH2Keys[i].Comment.Length : 0) + 4));
				}
			}
			finally
			{
				// Also runs when the count check returns early, so the raw reply is released on
				// every path.
				ReleaseArray(ref AResponse);
			}
		}

		protected int GetCount() { return (FSSH2Keys != null) ? FSSH2Keys.Length : 0; }
		/// <summary>
		/// No range check: an index outside 0..Count-1, or any index when no keys were loaded,
		/// throws. The struct is returned by value, but the copy shares the key's arrays.
		/// </summary>
		protected TElSSHAuthAgentSSH2Key GetSSH2Key(int AIndex) { return FSSH2Keys[AIndex]; }

		/// <summary>
		/// The abstract OpenConnection is called during base construction, so the subclass override
		/// runs before any subclass constructor body. Keys are requested only if it reports
		/// success.
		/// </summary>
		public TElSSHAuthAgent() : base()
		{
			if (OpenConnection())
				InitSSH2Keys();
		}


		/// <summary>
		/// Releases every key's arrays and empties the list. Subclass Destroy overrides close their
		/// transport first and then call this.
		/// </summary>
		public override void Destroy()
		{
			int i, to__1;
			to__1 = ((FSSH2Keys != null ? FSSH2Keys.Length : 0) - 1);
			for (i = 0; i <= to__1; i++)
			{
				ReleaseArray(ref FSSH2Keys[i].AlgName);
				ReleaseArray(ref FSSH2Keys[i].KeyBlob);
				ReleaseArray(ref FSSH2Keys[i].Comment);
			}
			object __tmp__ = FSSH2Keys;
			SetLength(ref __tmp__, 0);
			FSSH2Keys = (TElSSHAuthAgentSSH2Key[])__tmp__;
			base.Destroy();
		}

		/// <summary>
		/// Asks the agent to sign the session ID followed by the packet, using key AKeyIndex. When
		/// the reply is a sign response, returns its payload as QueryAgent delivered it; otherwise
		/// returns an array cut to zero length. The signature inside the payload is not unpacked
		/// here.
		/// </summary>
		public byte[] CalculateSignature(int AKeyIndex, byte[] ASessionID, byte[] APacket)
		{
			byte[] AResult = default(byte[]);
			byte[] Temp = null;
			byte[] Temp2;
			byte[] Temp3;
			byte[] Temp4;
			byte[] Temp5;
			byte[] ASignResponse;
			try 
			{

				// A null session ID gives a zero-length copy, so the encoded part is still
				// present.
				SetLength(ref Temp, (ASessionID != null) ? ASessionID.Length : 0);
				SBMove(ASessionID, 0, Temp, 0, (Temp != null) ? Temp.Length : 0);
				Temp = WriteString(Temp, false);

				// The data to be signed is the encoded session ID directly followed by the raw
				// packet bytes.
				Temp5 = SBConcatArrays(Temp, APacket);

				Temp2 = WriteString(FSSH2Keys[AKeyIndex].KeyBlob, false);
				Temp3 = WriteString(Temp5, false);
				Temp4 = GetBytes32(0);
				// Request payload: the encoded key blob, then the encoded data to sign, then a
				// 4-byte flags value of zero.
				AResult = SBConcatArrays(Temp2, Temp3, Temp4);
				ReleaseArray(ref Temp);
				ReleaseArray(ref Temp2);
				ReleaseArray(ref Temp3);
				ReleaseArray(ref Temp4);
				ReleaseArray(ref Temp5);
				// Callers must test for an empty result rather than null to detect a refused
				// signature.
				if (QueryAgent(__Global.SSH2_AGENTC_SIGN_REQUEST, AResult, out ASignResponse) != __Global.SSH2_AGENT_SIGN_RESPONSE)
					SetLength(ref ASignResponse, 0);
			}
			finally 
			{
				// Only the request is released here; ASignResponse is returned after the try block
				// and is left intact.
				ReleaseArray(ref AResult);
			}
			return ASignResponse;
		}

		public int Count
		{
			get { return GetCount(); }
		}

		/// <summary>
		/// Gives the indexer the name SSH2Keys for .NET languages that use named indexers.
		/// </summary>
		[System.Runtime.CompilerServices.IndexerName("SSH2Keys")]
		public TElSSHAuthAgentSSH2Key this[int AIndex]
		{
			get { return GetSSH2Key(AIndex); }
		}
	}


	/// <summary>
	/// Layout of the block passed by pointer with WM_COPYDATA: an id value, a byte count and a
	/// pointer to the data.
	/// </summary>
	internal struct COPYDATASTRUCT
	{
		internal IntPtr dwData;
		internal Int32 cbData;
		internal IntPtr lpData;
	}

	/// <summary>
	/// Reaches the agent through a named shared memory view. Each request is written there, the
	/// mapping's name is sent to the agent window, and the reply is read back from the same view.
	/// </summary>
	public class TElPageantAuthAgent : TElSSHAuthAgent
	{
		/// <summary>
		/// Size of the mapping. It caps the request at payload plus 5 header bytes and the reply at
		/// body plus 4 length bytes.
		/// </summary>
		private const int AgentMappingSize = 8192;

		private IntPtr FPageantWnd;
		private IntPtr FBuffer;
		private IntPtr FMapping;
		/// <summary>
		/// Created once here from the current thread id; every QueryAgent call sends this same name
		/// to the agent.
		/// </summary>
		private string FMappingName;

		[System.Security.SecuritySafeCritical]
		protected override bool OpenConnection()
		{
			return InternalOpenConnection();
		}

		[System.Security.SecurityCritical]
		protected bool InternalOpenConnection()
		{
			bool Result = false;

			// Returns false, with nothing allocated, when no window with class and title Pageant
			// exists.
			FPageantWnd = __Global.FindWindow( "Pageant", "Pageant" );

			if (FPageantWnd == IntPtr.Zero)
				return Result;

			// {0:X8} writes the thread id as eight uppercase hex digits; thread 4660 gives
			// PageantRequest00001234.
			FMappingName = string.Format( "PageantRequest{0:X8}", __Global.GetCurrentThreadId() );
			
			// A file handle of -1 asks Windows for a mapping backed by the paging file rather than
			// a disk file; the name lets another process open the same memory.
			FMapping = __Global.CreateFileMapping(unchecked((IntPtr)(-1)), IntPtr.Zero, 4, 0, AgentMappingSize,
				FMappingName);

			if (FMapping == IntPtr.Zero)
				return Result;
			
			// A length of zero maps the whole mapping object.
			FBuffer = __Global.MapViewOfFile(FMapping, 2, 0, 0, 0);

			return FBuffer != IntPtr.Zero;
		}

		[System.Security.SecuritySafeCritical]
		protected override byte QueryAgent(byte ARequest, byte[] ARequestData, out byte[] AResponseData)
		{
			return InternalQueryAgent(ARequest, ARequestData, out AResponseData);
		}

		[System.Security.SecurityCritical]
		protected byte InternalQueryAgent(byte ARequest, byte[] ARequestData, out byte[] AResponseData)
		{
			COPYDATASTRUCT CopyData;
			byte[] RequestBuffer = null;
			AResponseData = null;

			byte Result = __Global.SSH_AGENT_FAILURE;
			uint BufSize;
			uint ResponseSize;
			IntPtr pMappingName;
			IntPtr pCopyData;

			BufSize = unchecked((uint)((ARequestData != null) ? ARequestData.Length : 0));

			// Payloads larger than 8187 bytes are refused with a failure code before anything is
			// written.
			if (BufSize > AgentMappingSize - 5)
				return Result;

			SetLength(ref RequestBuffer, (int)(BufSize + 5));

			// The length prefix also counts the type byte: a 10-byte payload gives prefix 11 and a
			// 15-byte frame.
			__Global.UIntToByteArray(BufSize + 1, ref RequestBuffer, 0);
			RequestBuffer[4] = ARequest;
			if (BufSize > 0)
				SBMove(ARequestData, 0, RequestBuffer, 5, (int)BufSize);

			Marshal.Copy(RequestBuffer, 0, FBuffer, (int)BufSize + 5);

			CopyData.dwData = new IntPtr(0x804E50BA);
			// Counts the mapping name's characters plus one for the terminating zero that
			// StringToHGlobalAnsi appends; the name is plain ASCII, so characters equal bytes.
			CopyData.cbData = (FMappingName != null ? FMappingName.Length : 0) + 1;
			pMappingName = Marshal.StringToHGlobalAnsi(FMappingName);
			CopyData.lpData = pMappingName;

			pCopyData = Marshal.AllocHGlobal(Marshal.SizeOf(CopyData));

			Marshal.StructureToPtr(CopyData, pCopyData, false);

			// SendMessage blocks until the window has handled the message. Only a return value of
			// 1 is taken as a reply having been written.
			ResponseSize = unchecked((uint)__Global.SendMessage(FPageantWnd, __Global.WM_COPYDATA, IntPtr.Zero, pCopyData));

			// Freed before the result is checked, so neither block leaks on the failure returns
			// below.
			Marshal.FreeHGlobal(pCopyData);
			Marshal.FreeHGlobal(pMappingName);

			if (ResponseSize != 1)
			{
				return Result;
			}

			// RequestBuffer always holds at least 5 bytes here, enough for the 4-byte reply
			// length.
			Marshal.Copy(FBuffer, RequestBuffer, 0, 4);

			ResponseSize = ReadLength(RequestBuffer, 0, 4);

			// ResponseSize is unsigned, so the first test only rejects zero. The upper bound keeps
			// 4 + ResponseSize within the 8192-byte view.
			if (ResponseSize <= 0 || ResponseSize > AgentMappingSize - 4)
			{
				return Result;
			}

			SetLength(ref RequestBuffer, unchecked((int)(4 + ResponseSize)));

			Marshal.Copy(FBuffer, RequestBuffer, 0, unchecked((int)(4 + ResponseSize)));

			// The first body byte is the reply type. The remaining ResponseSize - 1 bytes become
			// AResponseData, which is empty for a reply that carries only a type.
			Result = RequestBuffer[4];

			ResponseSize = ResponseSize - 1;
			SetLength(ref AResponseData, unchecked((int)(ResponseSize)));
			if (ResponseSize > 0)
				SBMove(RequestBuffer, 5, AResponseData, 0, unchecked((int)(ResponseSize)));
			return Result;
		}

		[System.Security.SecurityCritical]
		protected void InternalDestroy()
		{
			if (FBuffer != IntPtr.Zero)
				__Global.UnmapViewOfFile(FBuffer);
			if (FMapping != IntPtr.Zero)
				__Global.CloseHandle(FMapping);
		}

		[System.Security.SecuritySafeCritical]
		public override void Destroy()
		{
			InternalDestroy();
			base.Destroy();
		}
	}

	internal class TElOpenSSHAuthAgent : TElSSHAuthAgent
	{
		private const int SocketStateConnected = 4;
		private const int ReceiveChunkSize = 8192;

		protected TElSocket FSocket;


		/// <summary>
		/// Reads up to Size bytes in pieces of at most 8192. It stops when Size is reached, when
		/// the socket leaves the state checked against, or when more than 1000 ms have passed since
		/// the call began. It returns whatever arrived, so every caller compares the length with
		/// what it asked for.
		/// </summary>
		protected byte[] ReceiveFromSocket(int Size)
		{
			byte[] TempBuffer = null;
			int RecvdBytes = 0;
			int RecvdTotalBytes;
			int ChunkSize;
			uint TimeStamp;
			RecvdTotalBytes = 0;
			byte[] tempResult = default(byte[]);
			ChunkSize = Math.Min(Size, ReceiveChunkSize);
			TimeStamp = GetTickCount();
			SetLength(ref TempBuffer, ChunkSize);
			try 
			{
				while ((RecvdTotalBytes < Size) && ((int)FSocket.State == SocketStateConnected))
				{
					FSocket.Receive(
						ref TempBuffer,
						Math.Min(Size - RecvdTotalBytes, ChunkSize), 
						ref RecvdBytes);
					if (RecvdBytes > 0)
					{
						// The result grows by each piece received. A zero-byte read adds nothing
						// but still counts against the time limit.
						SetLength(ref tempResult, RecvdTotalBytes + RecvdBytes);
						SBMove(TempBuffer, 0, tempResult, RecvdTotalBytes, RecvdBytes);
					}
					RecvdTotalBytes = RecvdTotalBytes + RecvdBytes;
					// Yields the thread between reads instead of spinning.
					Thread.Sleep(0);
					if (TickDiff(TimeStamp, GetTickCount()) > 1000)
						break;
				}

			}
			finally 
			{
				ReleaseArray(ref TempBuffer);
			}
			SetLength(ref tempResult, RecvdTotalBytes);
			return tempResult;
		}
		
		/// <summary>
		/// Returns the byte count the socket reports as sent; callers treat any count short of Size
		/// as a failure.
		/// </summary>
		protected int SendToSocket(byte[] Buffer, int Index, int Size)
		{
			int SentBytes = default(int);
			FSocket.Send(Buffer, Index, Size, ref SentBytes);
			return SentBytes;
		}


		[System.Security.SecuritySafeCritical]
		protected override bool OpenConnection()
		{
			return InternalOpenConnection();
		}

		[System.Security.SecurityCritical]
		protected bool InternalOpenConnection()
		{
			byte[] tmpRsp = default(byte[]);
			byte[] buf = null;
			byte[] AuthorizationBlob = null;
			byte[] AccessInfoHash = null;
			byte[] Request = null;
			string AuthSock;
			int Port = 0;
			int i;
			FileStream fs;
			bool Result = false;
			AuthSock = Environment.GetEnvironmentVariable("SSH_AUTH_SOCK");
			// cygpath -w turns the path into a Windows path. Its output, minus one trailing
			// newline, replaces AuthSock, and an empty result ends the attempt.
			if (AuthSock != null ? AuthSock.Length > 0 : false)
				AuthSock = __Global.RunConsoleApp("cygpath", "-w \"" + AuthSock + "\"");
			
			if (AuthSock != null ? AuthSock.Length == 0 : true)
				return Result;

			try 
			{
				// A missing or unreadable file returns false unless DefaultExceptionHandler asks
				// for the exception to be rethrown.
				fs  = new FileStream(AuthSock, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
				
			} 
			catch (Exception E)  
			{
				if (DefaultExceptionHandler(E))
					throw;
				return Result;
			}
			try 
			{
				// The whole file is read in one Read call; its text is the access line parsed
				// below.
				SetLength(ref buf, (int)fs.Length);
				fs.Read(buf, 0, (buf != null) ? buf.Length : 0);
			} 
			finally 
			{
				fs.Close();
				{
					object __temp__;
					__temp__ = fs;
					FreeAndNil(ref __temp__);
					fs = (FileStream)__temp__;
				}
			}

			// Sized to 16 so ParseAccessInfo can write the four 4-byte parts of the secret.
			SetLength(ref AccessInfoHash, 16);
			if (!__Global.ParseAccessInfo(StringOfBytes(buf), ref Port, ref AccessInfoHash))
				return Result;

			FSocket = new TElSocket();
			try 
			{
				FSocket.Address = "127.0.0.1";
				FSocket.Port = Port;
				if (FSocket.Connect(0) != 0)
					return Result;

				i = SendToSocket(AccessInfoHash, 0, 16);
				
				if (i != 16)
					return Result;
				
				tmpRsp = ReceiveFromSocket(16);
				if ((tmpRsp != null ? tmpRsp.Length : 0) != 16 || !CompareMem(AccessInfoHash, tmpRsp))
					return Result;
				
				// The second block is the process id, little-endian, in bytes 0-3, followed by
				// eight zero bytes. Only the length of the 12-byte reply is checked, not its
				// content.
				SetLength(ref AuthorizationBlob, 12);
				SetLength(ref Request, 12);
				__Global.UIntToByteArrayLE(unchecked((uint)__Global.GetCurrentProcessId()), ref AuthorizationBlob, 0);
				__Global.UIntToByteArrayLE(0, ref AuthorizationBlob, 4);
				__Global.UIntToByteArrayLE(0, ref AuthorizationBlob, 8);

				i = SendToSocket(AuthorizationBlob, 0, 12);

				if (i != 12)
					return Result;

				Request = ReceiveFromSocket(12);
				if ((Request != null ? Request.Length : 0) != 12)
					return Result;				
				Result = true;
			} 
			finally 
			{
				// Result becomes true only after the last check, so every early return inside the
				// try frees the socket here.
				if (!Result)
				{
					object __tmp__ = FSocket;
					FreeAndNil(ref __tmp__);
					FSocket = (TElSocket)__tmp__;
				}
				ReleaseArray(ref buf);
				ReleaseArray(ref AccessInfoHash);
				ReleaseArray(ref tmpRsp);
				ReleaseArray(ref AuthorizationBlob);
				ReleaseArray(ref Request);
			}

			return Result;
		}
		/// <summary>
		/// Sends one framed request and reads the reply in three steps: the 4-byte big-endian
		/// length, the type byte, then the remaining length - 1 bytes. Any short read yields the
		/// failure type. AResponseData starts empty and stays empty for a reply that carries only a
		/// type.
		/// </summary>
		protected override byte QueryAgent(byte ARequest, byte[] ARequestData, out byte[] AResponseData)
		{
			byte[] tmpRsp = default(byte[]);
			int ResponseLen;
			byte[] Request = null;
			int i;
			byte Result = __Global.SSH_AGENT_FAILURE;
			AResponseData = EmptyArray();
			try 
			{
				SetLength(ref Request, 5 + ((ARequestData != null) ? ARequestData.Length : 0));
				// As in the Pageant framing, the prefix counts the type byte plus the payload.
				__Global.UIntToByteArray((uint)(((ARequestData != null) ? ARequestData.Length : 0) + 1), ref Request, 0);
				Request[4] = ARequest;
				SBMove(ARequestData, 0, Request, 5, (ARequestData != null) ? ARequestData.Length : 0);

				i = SendToSocket(Request, 0, (Request != null) ? Request.Length : 0);

				if (i != (Request != null ? Request.Length : 0))
					return Result;

				tmpRsp = ReceiveFromSocket(4);
				if ((tmpRsp != null ? tmpRsp.Length : 0) != 4)
					return Result;

				ResponseLen = (int)ReadLength(tmpRsp, 0, 4);
				// Rejects a zero length, and also a length above int.MaxValue, which turns
				// negative after the cast.
				if (ResponseLen <= 0)
					return Result;
				tmpRsp = ReceiveFromSocket(1);
				if ((tmpRsp != null ? tmpRsp.Length : 0) != 1)
					return Result;

				Result = tmpRsp[0];
				ResponseLen--;
				if (ResponseLen > 0) 
				{
					tmpRsp = ReceiveFromSocket(ResponseLen);
					// A short body makes the whole reply a failure even if the type byte was a
					// success code.
					if ((tmpRsp != null ? tmpRsp.Length : 0) != ResponseLen) 
					{
						Result = __Global.SSH_AGENT_FAILURE;
						SetLength(ref AResponseData, 0);
					}
					else 
					{
						SetLength(ref AResponseData, ResponseLen);
						SBMove(tmpRsp, 0, AResponseData, 0, ResponseLen);
					}
				}
			}
			finally 
			{
				ReleaseArray(ref Request);
				ReleaseArray(ref tmpRsp);
			}
			return Result;
		}

		/// <summary>
		/// Frees the socket before the base cleanup releases the key arrays.
		/// </summary>
		public override void Destroy()
		{
			if (FSocket != null)
			{
				object __tmp__ = FSocket;
				FreeAndNil(ref __tmp__);
				FSocket = (TElSocket)__tmp__;
			}
			base.Destroy();
		}
	}

	/// <summary>
	/// Holds the agent message codes, Win32 imports, the access-line parser and byte-order helpers
	/// shared by both transports.
	/// </summary>
	public static class __Global
	{

		/// <summary>
		/// Message types, sent as the byte that follows the 4-byte length in every frame.
		/// </summary>
		internal const int SSH_AGENTC_REQUEST_RSA_IDENTITIES = 1;
		internal const int SSH_AGENTC_RSA_CHALLENGE = 3;
        internal const int SSH_AGENTC_ADD_RSA_IDENTITY = 7;
        internal const int SSH_AGENTC_REMOVE_RSA_IDENTITY = 8;
        internal const int SSH_AGENTC_REMOVE_ALL_RSA_IDENTITIES = 9;
        internal const int SSH_AGENTC_ADD_RSA_ID_CONSTRAINED = 24;
        internal const int SSH_AGENT_RSA_IDENTITIES_ANSWER = 2;
        internal const int SSH_AGENT_RSA_RESPONSE = 4;
		internal const int SSH2_AGENTC_REQUEST_IDENTITIES = 11;
		internal const int SSH2_AGENTC_SIGN_REQUEST = 13;
		internal const int SSH2_AGENTC_ADD_IDENTITY = 17;
		internal const int SSH2_AGENTC_REMOVE_IDENTITY = 18;
		internal const int SSH2_AGENTC_REMOVE_ALL_IDENTITIES = 19;
		internal const int SSH2_AGENTC_ADD_ID_CONSTRAINED = 25;
		internal const int SSH2_AGENT_IDENTITIES_ANSWER = 12;
		internal const int SSH2_AGENT_SIGN_RESPONSE = 14;
		internal const int SSH_AGENTC_ADD_SMARTCARD_KEY = 20;
		internal const int SSH_AGENTC_REMOVE_SMARTCARD_KEY = 21;
		internal const int SSH_AGENTC_LOCK = 22;
		internal const int SSH_AGENTC_UNLOCK = 23;
		internal const int SSH_AGENTC_ADD_SMARTCARD_KEY_CONSTRAINED = 26;
		internal const int SSH_AGENT_FAILURE = 5;
		internal const int SSH_AGENT_SUCCESS = 6;
        internal const int SSH_AGENT_CONSTRAIN_LIFETIME = 1;
        internal const int SSH_AGENT_CONSTRAIN_CONFIRM = 2;

		internal const string USER32 = "user32.dll";
		internal const string KERNEL32 = "kernel32.dll";

		[DllImport(USER32, CharSet=CharSet.Unicode, EntryPoint="FindWindow", SetLastError=true)]
		internal static extern IntPtr FindWindow(string lpClassName, string lpWindowName);
		[DllImport(USER32, CharSet=CharSet.Unicode, EntryPoint="SendMessage", SetLastError=true)]
		internal static extern IntPtr SendMessage(IntPtr hWnd, UInt32 Msg, IntPtr wParam, IntPtr lParam);
		internal const Int32 WM_COPYDATA = 74;

		[DllImport(KERNEL32, EntryPoint="UnmapViewOfFile", SetLastError=true)]
		internal static extern bool UnmapViewOfFile(IntPtr lpBaseAddress);
		[DllImport(KERNEL32, EntryPoint="CloseHandle", SetLastError=true)]
		internal static extern bool CloseHandle(IntPtr hObject);
		[DllImport(KERNEL32, EntryPoint="GetCurrentThreadId", SetLastError=true)]
		internal static extern UInt32 GetCurrentThreadId();
		[DllImport(KERNEL32, CharSet=CharSet.Unicode, EntryPoint="CreateFileMapping", SetLastError=true)]
		internal static extern IntPtr CreateFileMapping(
			IntPtr hFile,
			IntPtr lpFileMappingAttributes, 
			UInt32 flProtect, 
			UInt32 dwMaximumsSizeHigh, 
			UInt32 dwMaximumSizeLow, 
			[MarshalAs(UnmanagedType.LPTStr)] string lpName);
		
		[DllImport(KERNEL32, EntryPoint="MapViewOfFile", SetLastError=true)]
		internal static extern IntPtr MapViewOfFile(
			IntPtr hFileMappingObject,
			UInt32 dwDesireAccess,	
			UInt32 dwFileOffsetHigh,
			UInt32 dwFileOffsetLow,
			UInt32 dwNumberOfBytesToMap
			);
		[DllImport(KERNEL32, EntryPoint="GetCurrentProcessId", SetLastError=true)]
		internal static extern UInt32 GetCurrentProcessId();

		[System.Security.SecurityCritical]
		public static bool PageantAvailable()
		{
			return FindWindow( "Pageant", "Pageant" ) != IntPtr.Zero ;
		}


		/// <summary>
		/// Parses the socket file text: the prefix !&lt;socket &gt;, a port number, the separator '
		/// s ', and four 8-digit hex numbers joined by '-', optionally followed by a zero
		/// character. Each hex number is stored little-endian into Magic at offsets 0, 4, 8 and 12,
		/// so Magic must hold 16 bytes. Port is set as soon as it parses, even if a later check
		/// fails.
		/// </summary>
		public static bool ParseAccessInfo(string AInfo, ref int Port, ref byte[] Magic)
		{
			string TempStr;
			int IntRes;
			int HexValue;
			bool Result = false;

			if ((AInfo != null ? AInfo.Length : 0) < 53 || (AInfo != null ? AInfo.Length : 0) > 54)
				return Result;

			TempStr = StringSubstring(AInfo, 0, 10);
			if (!StringStartsWith(AInfo, "!<socket >", true))
				return Result;

			// The five characters after the 10-character prefix hold the port; with a 5-digit
			// port, the separator starts at index 15.
			TempStr = StringSubstring(AInfo, 10, 5);
			IntRes = 15;

			// A space in the fifth place means a 4-digit port: the space is cut off and the
			// separator is expected one character earlier.
			if (TempStr[4] == ' ')
			{
				SetLength(ref TempStr, 4);
				IntRes--;
			}

			if (!int.TryParse(TempStr, out Port))
				return Result;

			if (AInfo[IntRes] != ' ' || AInfo[IntRes + 1] != 's' || AInfo[IntRes + 2] != ' ')
				return Result;

			IntRes += 3;
			// 35 is four 8-digit groups plus three dashes. With a 5-digit port, IntRes is 18 here,
			// so the text must be exactly 53 characters long.
			if ((AInfo != null ? AInfo.Length : 0) != IntRes + 0 + 35)
				return Result;
			
			TempStr = StringSubstring(AInfo, IntRes, 8);
			if (!int.TryParse(TempStr, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out HexValue))
				return Result;
			if (AInfo[IntRes + 8] != '-' )
				return Result;
			
			UIntToByteArrayLE((uint)HexValue, ref Magic, 0);

			IntRes += 9;
			TempStr = StringSubstring(AInfo, IntRes, 8);
			if (!int.TryParse(TempStr, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out HexValue))
				return Result;
			if (AInfo[IntRes + 8] != '-' )
				return Result;
			UIntToByteArrayLE((uint)HexValue, ref Magic, 4);

			IntRes += 9;
			TempStr = StringSubstring(AInfo, IntRes, 8);
			if (!int.TryParse(TempStr, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out HexValue))
				return Result;
			if (AInfo[IntRes + 8] != '-' )
				return Result;
			UIntToByteArrayLE((uint)HexValue, ref Magic, 8);

			IntRes += 9;
			TempStr = StringSubstring(AInfo, IntRes, 8);
			if (!int.TryParse(TempStr, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out HexValue))
				return Result;
			// The last group may be followed only by a zero character; when the group ends the
			// string, nothing more is checked.
			if (IntRes + 8 < AInfo.Length && AInfo[IntRes + 8] != '\0' )
				return Result;
			UIntToByteArrayLE((uint)HexValue, ref Magic, 12);

			return true;
		}

		/// <summary>
		/// Big-endian write: 0x01020304 becomes the bytes 01 02 03 04. It is used for frame length
		/// prefixes.
		/// </summary>
		internal static void UIntToByteArray(UInt32 A, ref byte[] Arr, int Index) 
		{
			Arr[Index] = (byte)(A >> 24);
			Arr[Index + 1] = (byte)((A >> 16) & 0xFF);
			Arr[Index + 2] = (byte)((A >> 8) & 0xFF);
			Arr[Index + 3] = (byte)(A & 0xFF);
        }
		/// <summary>
		/// Little-endian write: 0x01020304 becomes the bytes 04 03 02 01. It is used for the secret
		/// and the handshake block.
		/// </summary>
		internal static void UIntToByteArrayLE(UInt32 A, ref byte[] Arr, int Index) 
		{
			Arr[Index] = (byte)(A & 0xFF);
			Arr[Index + 1] = (byte)((A >> 8) & 0xFF);
			Arr[Index + 2] = (byte)((A >> 16) & 0xFF);
			Arr[Index + 3] = (byte)(A >> 24);
        }

		/// <summary>
		/// Runs a program with no window and returns its standard output minus one trailing
		/// newline. If the program cannot run, the result is an empty string unless
		/// DefaultExceptionHandler rethrows.
		/// </summary>
		internal static string RunConsoleApp(string ACommand, string AParameters) 
		{
			Process proc;
			string tmpStr = "";
		
			proc = new Process();

			proc.StartInfo.FileName = ACommand;
			proc.StartInfo.Arguments = AParameters;
			proc.StartInfo.RedirectStandardInput = true;
			proc.StartInfo.RedirectStandardOutput = true;
			proc.StartInfo.RedirectStandardError = true;
			proc.StartInfo.UseShellExecute = false;
			proc.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
			proc.StartInfo.CreateNoWindow = true;
			try 
			{
				proc.Start();
				// Output is read to the end before waiting, so a full output pipe cannot stall the
				// child while this thread waits for it to exit.
				tmpStr = proc.StandardOutput.ReadToEnd();
				proc.WaitForExit();
			}
			catch (Exception E)  
			{
				if (DefaultExceptionHandler(E))
					throw;
			}
			finally 
			{
				{
					object __tmp__ = proc;
					FreeAndNil(ref __tmp__);
					proc = (Process)__tmp__;
				}
			}
			if ((tmpStr != null ? tmpStr.Length : 0) > 0 && tmpStr[tmpStr.Length - 1] == '\n')
			{
				tmpStr = tmpStr.Substring(0, tmpStr.Length - 1);
			}
			return tmpStr;
		}
	}

}
