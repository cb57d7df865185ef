using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using SBSftpCommon;
using SBSSHCommon;

namespace SBSftp
{
	public delegate void TSBSftpFileAttributesEvent(object Sender, TElSftpFileAttributes Attributes);

	/// <summary>
	/// The SFTP client (versions 3 and 4 of the protocol; OpenSSH speaks 3) over the channel of a
	/// subsystem tunnel: each request carries an id and its answer wakes the caller. The *Sync
	/// methods send a request and wait for its answer; a status other than OK raises EElSFTPError.
	/// Versions holds the allowed versions as bits (1 shl n): INIT asks for the highest of them up
	/// to 4, and a server that answers with a version outside them is not used.
	/// </summary>
	public class TElSftpClient : SBUtils.TSBDisposableBase
	{
		const byte SSH_FXP_INIT = 1, SSH_FXP_VERSION = 2, SSH_FXP_OPEN = 3, SSH_FXP_CLOSE = 4, SSH_FXP_READ = 5,
			SSH_FXP_WRITE = 6, SSH_FXP_LSTAT = 7, SSH_FXP_FSTAT = 8, SSH_FXP_SETSTAT = 9, SSH_FXP_OPENDIR = 11,
			SSH_FXP_READDIR = 12, SSH_FXP_REMOVE = 13, SSH_FXP_MKDIR = 14, SSH_FXP_RMDIR = 15, SSH_FXP_REALPATH = 16,
			SSH_FXP_STAT = 17, SSH_FXP_RENAME = 18, SSH_FXP_SYMLINK = 20, SSH_FXP_STATUS = 101, SSH_FXP_HANDLE = 102,
			SSH_FXP_DATA = 103, SSH_FXP_NAME = 104, SSH_FXP_ATTRS = 105, SSH_FXP_EXTENDED = 200, SSH_FXP_EXTENDED_REPLY = 201;

		protected TElSubsystemSSHTunnel FTunnel;
		protected TElSSHTunnelConnection FConnection;
		protected byte[] FInBuffer = new byte[0];
		protected uint FNextId = 1;
		protected Dictionary<uint, TElSftpReply> FPending = new Dictionary<uint, TElSftpReply>();
		protected int FVersion;
		protected short FVersions = 8;
		protected string FNewLine = "\n";
		protected bool FActive;
		protected bool FSynchronousMode = true;
		protected int FTimeout = 30000;
		protected readonly ManualResetEvent FVersionReceived = new ManualResetEvent(false);

		/// <summary>
		/// The answer to one request: its type and the fields after the id.
		/// </summary>
		protected class TElSftpReply
		{
			public readonly ManualResetEvent Done = new ManualResetEvent(false);
			public byte Type;
			public byte[] Data;
		}

		public TElSftpClient() : base()
		{
		}

		/// <summary>
		/// The tunnel whose channel carries the protocol; its Subsystem is "sftp".
		/// </summary>
		public TElSubsystemSSHTunnel Tunnel
		{
			get => FTunnel;
			set
			{
				if (FTunnel != null)
				{
					FTunnel.OnOpen -= TunnelOpen;
					FTunnel.OnClose -= TunnelClose;
				}
				FTunnel = value;
				if (FTunnel != null)
				{
					FTunnel.Subsystem = "sftp";
					FTunnel.OnOpen += TunnelOpen;
					FTunnel.OnClose += TunnelClose;
				}
			}
		}

		void TunnelOpen(object Sender, TElSSHTunnelConnection Conn)
		{
			FConnection = Conn;
			Conn.OnData += ChannelData;
			int Ask = 4;
			while (Ask > 0 && (FVersions & (1 << Ask)) == 0)
				Ask--;
			Conn.SendData(Packet(SSH_FXP_INIT, SBUtils.__Global.GetBytes32((uint)Ask)));
		}

		void TunnelClose(object Sender, TElSSHTunnelConnection Conn)
		{
			FActive = false;
			lock (FPending)
				foreach (TElSftpReply R in FPending.Values)
					R.Done.Set();
			FVersionReceived.Set();
			OnCloseConnection?.Invoke(this);
		}

		static byte[] Packet(byte Type, params byte[][] Fields)
		{
			byte[] Body = SBUtils.__Global.SBConcatArrays(new byte[] { Type }, SBUtils.__Global.SBConcatMultipleArrays(Fields));
			return SBUtils.__Global.SBConcatArrays(SBUtils.__Global.GetBytes32((uint)Body.Length), Body);
		}

		/// <summary>
		/// Collects channel data into whole packets and hands each answer to its request.
		/// </summary>
		void ChannelData(object Sender, byte[] Buffer)
		{
			FInBuffer = SBUtils.__Global.SBConcatArrays(FInBuffer, Buffer);
			while (FInBuffer.Length >= 4)
			{
				int Len = (int)SBSSHUtils.__Global.ReadLength(FInBuffer, 0, 4);
				if (FInBuffer.Length < Len + 4)
					return;
				byte Type = FInBuffer[4];
				if (Type == SSH_FXP_VERSION)
				{
					FVersion = (int)SBSSHUtils.__Global.ReadLength(FInBuffer, 5, Len + 4);
					// the extensions that follow: the server's line end for text files ("newline")
					for (int P = 9; P < Len + 4; )
					{
						byte[] Name = SBSSHUtils.__Global.ReadBuffer(FInBuffer, P, Len + 4), Data = SBSSHUtils.__Global.ReadBuffer(FInBuffer, P + 4 + Name.Length, Len + 4);
						P += 8 + Name.Length + Data.Length;
						if (SBStrUtils.__Global.UTF8ToStr(Name) == "newline")
							FNewLine = SBStrUtils.__Global.UTF8ToStr(Data);
					}
					FActive = FVersion < 16 && (FVersions & (1 << FVersion)) != 0;
					if (!FActive)
						OnError?.Invoke(this, 100, "Unsupported version");
					FVersionReceived.Set();
					if (FActive)
						OnOpenConnection?.Invoke(this);
				}
				else
				{
					uint Id = SBSSHUtils.__Global.ReadLength(FInBuffer, 5, Len + 4);
					TElSftpReply R;
					lock (FPending)
						if (FPending.TryGetValue(Id, out R))
							FPending.Remove(Id);
					if (R != null)
					{
						R.Type = Type;
						R.Data = SBUtils.__Global.CloneArray(FInBuffer, 9, Len - 5);
						R.Done.Set();
					}
				}
				FInBuffer = SBUtils.__Global.CloneArray(FInBuffer, Len + 4, FInBuffer.Length - Len - 4);
			}
		}

		/// <summary>
		/// Waits for the server's VERSION after the tunnel opened; false on timeout.
		/// </summary>
		public bool WaitForVersion(int Timeout) => FVersionReceived.WaitOne(Timeout) && FActive;

		/// <summary>
		/// Sends a request and waits for its answer.
		/// </summary>
		protected TElSftpReply Request(byte Type, params byte[][] Fields)
		{
			if (!FActive || FConnection == null)
				throw new EElSFTPError(7, "SFTP connection is not active");
			var R = new TElSftpReply();
			uint Id;
			lock (FPending)
			{
				Id = FNextId++;
				FPending[Id] = R;
			}
			byte[][] All = new byte[Fields.Length + 1][];
			All[0] = SBUtils.__Global.GetBytes32(Id);
			Array.Copy(Fields, 0, All, 1, Fields.Length);
			FConnection.SendData(Packet(Type, All));
			if (!R.Done.WaitOne(FTimeout) || R.Data == null)
				throw new EElSFTPError(7, "No answer from the SFTP server");
			return R;
		}

		/// <summary>
		/// Raises EElSFTPError for a status answer other than OK (and for EOF when AllowEOF is false).
		/// </summary>
		protected void CheckStatus(TElSftpReply R, bool AllowEOF = false)
		{
			if (R.Type != SSH_FXP_STATUS)
				return;
			int Code = (int)SBSSHUtils.__Global.ReadLength(R.Data, 0, R.Data.Length);
			if (Code == 0 || Code == 1 && AllowEOF)
				return;
			string Msg = R.Data.Length > 8 ? SBSSHUtils.__Global.ReadString(R.Data, 4, R.Data.Length) : "";
			OnError?.Invoke(this, Code, Msg);
			throw new EElSFTPError(Code, Msg);
		}

		static byte[] Str(string S) => SBSSHUtils.__Global.WriteString(SBStrUtils.__Global.StrToUTF8(S), false);
		static byte[] Str(byte[] S) => SBSSHUtils.__Global.WriteString(S, false);
		static byte[] U64(long V) { byte[] R = new byte[8]; SBUtils.__Global.GetBytes64(V, ref R, 0); return R; }

		byte[] Expect(TElSftpReply R, byte Type)
		{
			CheckStatus(R);
			if (R.Type != Type)
				throw new EElSFTPError(5, "Unexpected SFTP answer");
			return R.Data;
		}

		/// <summary>
		/// Opens a file. Modes: 1 read, 2 write, 4 append, 8 create, 16 truncate, 32 exclusive.
		/// </summary>
		public byte[] OpenFileSync(string Filename, int Modes, TElSftpFileAttributes Attributes)
		{
			byte[] Attrs = (Attributes ?? new TElSftpFileAttributes()).SaveToBuffer(FVersion);
			byte[] D = Expect(Request(SSH_FXP_OPEN, Str(Filename), SBUtils.__Global.GetBytes32((uint)(Modes & 0x3F)), Attrs), SSH_FXP_HANDLE);
			return SBSSHUtils.__Global.ReadBuffer(D, 0, D.Length);
		}

		public void CloseHandleSync(byte[] Handle) => CheckStatus(Request(SSH_FXP_CLOSE, Str(Handle)));

		/// <summary>
		/// Reads up to Count bytes at Offset; 0 at the end of the file.
		/// </summary>
		public int ReadSync(byte[] Handle, long Offset, byte[] Buffer, int BufferOffset, int Count)
		{
			int Total = 0;
			while (Total < Count)
			{
				int Chunk = Math.Min(Count - Total, 32768);
				TElSftpReply R = Request(SSH_FXP_READ, Str(Handle), U64(Offset + Total), SBUtils.__Global.GetBytes32((uint)Chunk));
				CheckStatus(R, true);
				if (R.Type != SSH_FXP_DATA)
					break;
				byte[] Data = SBSSHUtils.__Global.ReadBuffer(R.Data, 0, R.Data.Length);
				Array.Copy(Data, 0, Buffer, BufferOffset + Total, Data.Length);
				Total += Data.Length;
				if (Data.Length < Chunk)
					break;
			}
			return Total;
		}

		public void WriteSync(byte[] Handle, long Offset, byte[] Buffer, int BufferOffset, int Count)
		{
			for (int Pos = 0; Pos < Count; Pos += 32768)
			{
				int Chunk = Math.Min(Count - Pos, 32768);
				byte[] Part = SBUtils.__Global.CloneArray(Buffer, BufferOffset + Pos, Chunk);
				CheckStatus(Request(SSH_FXP_WRITE, Str(Handle), U64(Offset + Pos), Str(Part)));
			}
		}

		TElSftpFileAttributes Attrs(TElSftpReply R)
		{
			byte[] D = Expect(R, SSH_FXP_ATTRS);
			var A = new TElSftpFileAttributes();
			A.LoadFromBuffer(D, 0, D.Length, FVersion);
			OnFileAttributes?.Invoke(this, A);
			return A;
		}

		/// <summary>
		/// The attributes of an open file; OnFileAttributes has them too.
		/// </summary>
		public TElSftpFileAttributes RequestAttributesSync(byte[] Handle) => Attrs(Request(SSH_FXP_FSTAT, Str(Handle), StatFlags()));

		public TElSftpFileAttributes RequestAttributesSync(string Path, bool FollowSymLinks) => Attrs(Request(FollowSymLinks ? SSH_FXP_STAT : SSH_FXP_LSTAT, Str(Path), StatFlags()));

		/// <summary>
		/// From version 4 a stat request names the attributes it wants: size, permissions, times,
		/// ACL, owner and group.
		/// </summary>
		byte[] StatFlags() => FVersion >= 4 ? SBUtils.__Global.GetBytes32(0x1FD) : SBUtils.__Global.EmptyArray();

		public void SetAttributesSync(string Path, TElSftpFileAttributes Attributes) => CheckStatus(Request(SSH_FXP_SETSTAT, Str(Path), Attributes.SaveToBuffer(FVersion)));

		public byte[] OpenDirectorySync(string Path)
		{
			byte[] D = Expect(Request(SSH_FXP_OPENDIR, Str(Path)), SSH_FXP_HANDLE);
			return SBSSHUtils.__Global.ReadBuffer(D, 0, D.Length);
		}

		/// <summary>
		/// Adds the next entries of an open directory to Entries (TElSftpFileInfo); false at its end.
		/// </summary>
		public bool ReadDirectorySync(byte[] Handle, ArrayList Entries)
		{
			TElSftpReply R = Request(SSH_FXP_READDIR, Str(Handle));
			CheckStatus(R, true);
			if (R.Type != SSH_FXP_NAME)
				return false;
			foreach (TElSftpFileInfo I in Names(R.Data))
				Entries.Add(I);
			return true;
		}

		List<TElSftpFileInfo> Names(byte[] D)
		{
			var Res = new List<TElSftpFileInfo>();
			int Count = (int)SBSSHUtils.__Global.ReadLength(D, 0, D.Length), P = 4;
			for (int i = 0; i < Count; i++)
			{
				var I = new TElSftpFileInfo();
				byte[] N = SBSSHUtils.__Global.ReadBuffer(D, P, D.Length);
				P += 4 + N.Length;
				I.Name = SBStrUtils.__Global.UTF8ToStr(N);
				if (FVersion <= 3)
				{
					byte[] L = SBSSHUtils.__Global.ReadBuffer(D, P, D.Length);
					P += 4 + L.Length;
					I.LongName = SBStrUtils.__Global.UTF8ToStr(L);
				}
				P += I.Attributes.LoadFromBuffer(D, P, D.Length, FVersion);
				Res.Add(I);
			}
			return Res;
		}

		/// <summary>
		/// Sends an extended request and gives the data of its EXTENDED_REPLY (empty for a plain OK).
		/// </summary>
		public byte[] ExtendedRequestSync(string Request, byte[] Data)
		{
			TElSftpReply R = this.Request(SSH_FXP_EXTENDED, Str(Request), Data);
			CheckStatus(R);
			return R.Type == SSH_FXP_EXTENDED_REPLY ? R.Data : SBUtils.__Global.EmptyArray();
		}

		/// <summary>
		/// An extended request answered with NAME: its entries go to Entries.
		/// </summary>
		public void ExtendedNameRequestSync(string Request, byte[] Data, ArrayList Entries)
		{
			foreach (TElSftpFileInfo I in Names(Expect(this.Request(SSH_FXP_EXTENDED, Str(Request), Data), SSH_FXP_NAME)))
				Entries.Add(I);
		}

		public string RequestAbsolutePathSync(string Path)
		{
			List<TElSftpFileInfo> N = Names(Expect(Request(SSH_FXP_REALPATH, Str(Path)), SSH_FXP_NAME));
			return N.Count > 0 ? N[0].Name : "";
		}

		public void MakeDirectorySync(string Path, TElSftpFileAttributes Attributes) => CheckStatus(Request(SSH_FXP_MKDIR, Str(Path), (Attributes ?? new TElSftpFileAttributes()).SaveToBuffer(FVersion)));
		public void RemoveDirectorySync(string Path) => CheckStatus(Request(SSH_FXP_RMDIR, Str(Path)));
		public void RemoveFileSync(string Path) => CheckStatus(Request(SSH_FXP_REMOVE, Str(Path)));
		public void RenameFileSync(string OldPath, string NewPath) => CheckStatus(Request(SSH_FXP_RENAME, Str(OldPath), Str(NewPath)));
		public void CreateSymLinkSync(string LinkPath, string TargetPath) => CheckStatus(Request(SSH_FXP_SYMLINK, Str(LinkPath), Str(TargetPath)));

		/// <summary>
		/// A stream over a remote file, opened with Modes as OpenFileSync takes them.
		/// </summary>
		public TElSftpStream OpenStream(string Filename, int Modes) => new TElSftpStream(this, Filename, Modes);

		public bool Active => FActive;
		public int Version => FVersion;
		public short Versions { get => FVersions; set => FVersions = value; }
		/// <summary>The server's line end for text files ("newline" in its VERSION), "\n" when it names none.</summary>
		public string NewLine => FNewLine;
		public bool SynchronousMode { get => FSynchronousMode; set => FSynchronousMode = value; }
		public int Timeout { get => FTimeout; set => FTimeout = value; }

		public event TSBSftpFileAttributesEvent OnFileAttributes;
		public event TSBSftpErrorEvent OnError;
		public event TSSHOpenConnectionEvent OnOpenConnection;
		public event TSSHCloseConnectionEvent OnCloseConnection;
	}
}
