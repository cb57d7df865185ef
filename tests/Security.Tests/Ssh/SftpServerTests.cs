using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using SBSftpCommon;
using SBSftpServer;
using Xunit;

namespace Security.Tests.Ssh
{
	/// <summary>
	/// The SFTP protocol engine over a byte pipe, with OpenSSH's sftp as the client (-D runs a
	/// command as the server; the command here joins sftp's stdio to a loopback socket).
	/// </summary>
	public class SftpServerTests
	{
		/// <summary>
		/// Opened the way Open opens it, past its licence check (there is no licence key).
		/// </summary>
		class OpenServer : TElSFTPServer
		{
			public OpenServer() { FActive = true; }
		}

		/// <summary>
		/// The host's part: the server's file events served from one folder.
		/// </summary>
		static OpenServer Serve(string Root, Stream Pipe)
		{
			string Local(string P) => Path.Combine(Root, P.TrimStart('/', '.'));
			var S = new OpenServer();
			S.OnReceive += (object Sender, ref byte[] Buffer, int MaxSize, ref int Written) =>
			{
				Written = 0;
				int N;
				while (Written < MaxSize)
				{
					if ((N = Pipe.Read(Buffer, Written, MaxSize - Written)) == 0)
						throw new EndOfStreamException();
					Written += N;
				}
			};
			S.OnSend += (Sender, Buffer, Offset, Size) => Pipe.Write(Buffer, Offset, Size);
			S.OnRequestAbsolutePath += (object Sender, string P, ref string Abs, TSBSftpRealpathControl C, SBStringList.TElStringList L, ref int E, ref string Cm) =>
				(E, Abs) = (0, P == "." || P == "" ? "/" : "/" + P.TrimStart('/', '.'));
			S.OnRequestAttributes += (object Sender, string P, bool F, TElSftpFileAttributes A, ref int E, ref string Cm) =>
			{
				E = 0;
				string L = Local(P);
				if (Directory.Exists(L)) { A.FileType = TSBSftpFileType.ftDirectory; A.Permissions = 0x41ED; }
				else if (File.Exists(L)) { A.Permissions = 0x81A4; A.Size = new FileInfo(L).Length; }
				else E = 2;
			};
			S.OnOpenFile += (object Sender, string P, int Modes, int Access, uint D, TElSftpFileAttributes A, ref object Data, ref int E, ref string Cm) =>
				(E, Data) = (0, new FileStream(Local(P), (Modes & 8) != 0 ? FileMode.Create : FileMode.Open, (Modes & 2) != 0 ? FileAccess.ReadWrite : FileAccess.Read));
			S.OnReadFile += (object Sender, object Data, long Off, ref byte[] Buf, int BufOff, int Count, ref int Read, ref int E, ref string Cm) =>
			{
				E = 0;
				var F = (FileStream)Data;
				F.Position = Off;
				Read = F.Read(Buf, BufOff, Count);
				if (Read == 0) E = 1;
			};
			S.OnWriteFile += (object Sender, object Data, long Off, byte[] Buf, int BufOff, int Count, ref int E, ref string Cm) =>
			{
				E = 0;
				var F = (FileStream)Data;
				F.Position = Off;
				F.Write(Buf, BufOff, Count);
			};
			S.OnCloseHandle += (object Sender, object Data, ref int E, ref string Cm) => { E = 0; ((FileStream)Data).Dispose(); };
			S.OnFindFirst += (object Sender, string P, ref object Data, TElSftpFileInfo Info, ref int E, ref string Cm) =>
			{
				E = 0;
				var Names = new System.Collections.Generic.Queue<string>(Directory.GetFileSystemEntries(Local(P)));
				Data = Names;
				if (Names.Count == 0) { E = 1; return; }
				string N = Names.Dequeue();
				Info.Name = Info.LongName = Path.GetFileName(N);
			};
			S.OnFindNext += (object Sender, object Data, TElSftpFileInfo Info, ref int E, ref string Cm) =>
			{
				E = 0;
				var Names = (System.Collections.Generic.Queue<string>)Data;
				if (Names.Count == 0) { E = 1; return; }
				Info.Name = Info.LongName = Path.GetFileName(Names.Dequeue());
			};
			S.OnCreateDirectory += (object Sender, string P, TElSftpFileAttributes A, ref int E, ref string Cm) => { E = 0; Directory.CreateDirectory(Local(P)); };
			S.OnRenameFile += (object Sender, string O, string N, int Fl, ref int E, ref string Cm) => { E = 0; File.Move(Local(O), Local(N)); };
			S.OnRemove += (object Sender, string P, ref int E, ref string Cm) => { E = 0; File.Delete(Local(P)); };
			return S;
		}

		/// <summary>
		/// Runs sftp's batch against the engine and returns sftp's exit code and output.
		/// </summary>
		static (int, string) RunSftp(string Root, string Batch, string WorkDir)
		{
			var Listener = new TcpListener(IPAddress.Loopback, 0);
			Listener.Start();
			int Port = ((IPEndPoint)Listener.LocalEndpoint).Port;
			string BatchFile = Path.Combine(WorkDir, "batch");
			File.WriteAllText(BatchFile, Batch);
			var Psi = new ProcessStartInfo("sftp", $"-b {BatchFile} -D \"bash -c 'exec 3<>/dev/tcp/127.0.0.1/{Port}; cat <&3 & cat >&3; kill $!'\"")
			{ UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true, WorkingDirectory = WorkDir };
			using (var P = Process.Start(Psi))
			{
				var Accept = Listener.AcceptTcpClientAsync();
				Assert.True(Accept.Wait(20000), "sftp did not connect");
				using (var Client = Accept.Result)
				{
					var Pipe = Client.GetStream();
					var Server = Serve(Root, Pipe);
					var Loop = new Thread(() => { try { while (Server.Active) Server.DataAvailable(); } catch (Exception) { } });
					Loop.Start();
					var Out = P.StandardOutput.ReadToEndAsync();
					var Err = P.StandardError.ReadToEndAsync();
					if (!P.WaitForExit(20000))
						P.Kill();
					Task.WaitAll(new Task[] { Out, Err }, 5000);
					Client.Close();
					Loop.Join(5000);
					Listener.Stop();
					return (P.HasExited ? P.ExitCode : -1, Out.Result + Err.Result);
				}
			}
		}

		[Fact]
		public void SftpClientGetsListsPutsAndRenamesThroughTheEngine()
		{
			string Root = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "sftpsrv-" + Guid.NewGuid())).FullName;
			string Work = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "sftpcli-" + Guid.NewGuid())).FullName;
			try
			{
				File.WriteAllText(Path.Combine(Root, "hello.txt"), "hello over sftp");
				File.WriteAllText(Path.Combine(Work, "up.txt"), new string('x', 100000));
				var (Code, Out) = RunSftp(Root, "get hello.txt got.txt\nput up.txt up.txt\nmkdir sub\nrename up.txt sub/moved.txt\nls\n", Work);
				Assert.True(Code == 0, Out);
				Assert.Equal("hello over sftp", File.ReadAllText(Path.Combine(Work, "got.txt")));
				Assert.Equal(100000, new FileInfo(Path.Combine(Root, "sub", "moved.txt")).Length);
				Assert.Contains("hello.txt", Out);
			}
			finally
			{
				Directory.Delete(Root, true);
				Directory.Delete(Work, true);
			}
		}

		[Fact]
		public void OpenIsRefusedWithoutLicenceKey()
		{
			Assert.Throws<SBUtils.EElLicenseError>(() => new TElSFTPServer().Open());
		}
	}
}
