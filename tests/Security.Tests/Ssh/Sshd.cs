using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using SBSSHClient;
using SBSSHCommon;
using SBSSHKeyStorage;

namespace Security.Tests.Ssh
{
	/// <summary>
	/// A test-owned OpenSSH server on 127.0.0.1 and a free port: an RSA host key and the user's
	/// key (ssh-keygen makes both, in a temporary folder), public-key login only unless Options
	/// (sshd_config lines, which win over the defaults) say otherwise, sftp inside.
	/// </summary>
	public sealed class Sshd : IDisposable
	{
		public readonly string Dir = Temp("sshd");
		public readonly int Port = FreePort();
		public readonly string User = Environment.UserName;
		Process FProcess;

		public Sshd(string UserKeyType = "rsa", string Options = "")
		{
			Run("ssh-keygen", "-q -t rsa -b 2048 -N \"\" -f " + Dir + "/host_rsa");
			Run("ssh-keygen", "-q -t " + UserKeyType + " -N \"\" -C user -f " + Dir + "/user");
			File.Copy(Dir + "/user.pub", Dir + "/authorized_keys");
			File.WriteAllText(Dir + "/sshd_config", Options + "Port " + Port + "\nListenAddress 127.0.0.1\nHostKey " + Dir + "/host_rsa\nAuthorizedKeysFile " + Dir +
				"/authorized_keys\nStrictModes no\nPasswordAuthentication no\nKbdInteractiveAuthentication no\nUsePAM no\nPermitRootLogin yes\nAllowTcpForwarding yes\nPidFile " +
				Dir + "/sshd.pid\nSubsystem sftp internal-sftp\n");
			FProcess = Process.Start(new ProcessStartInfo("/usr/sbin/sshd", "-D -e -f " + Dir + "/sshd_config") { UseShellExecute = false, RedirectStandardError = true });
			FProcess.ErrorDataReceived += (o, e) => { };
			FProcess.BeginErrorReadLine();
			WaitForPort(Port);
		}

		public void Dispose()
		{
			try { FProcess.Kill(); FProcess.WaitForExit(5000); } catch (InvalidOperationException) { }
			try { Directory.Delete(Dir, true); } catch (IOException) { }
		}

		/// <summary>The user's private key, loaded the way LoadPrivateKey loads a file.</summary>
		public TElSSHKey UserKey()
		{
			var K = new TElSSHKey();
			if (K.LoadPrivateKey(Dir + "/user", "") != 0)
				throw new InvalidOperationException("user key");
			return K;
		}

		public static string Temp(string Name)
		{
			string D = Path.Combine(Path.GetTempPath(), "ssh-tests-" + Name + "-" + Guid.NewGuid().ToString("N").Substring(0, 8));
			Directory.CreateDirectory(D);
			return D;
		}

		public static int FreePort()
		{
			var L = new TcpListener(IPAddress.Loopback, 0);
			L.Start();
			int P = ((IPEndPoint)L.LocalEndpoint).Port;
			L.Stop();
			return P;
		}

		public static void WaitForPort(int Port)
		{
			for (int i = 0; i < 100; i++)
				try { new TcpClient("127.0.0.1", Port).Close(); return; }
				catch (SocketException) { Thread.Sleep(100); }
			throw new TimeoutException("port " + Port);
		}

		public static string Run(string File, string Args)
		{
			var P = Process.Start(new ProcessStartInfo(File, Args) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
			var Out = P.StandardOutput.ReadToEndAsync();
			var Err = P.StandardError.ReadToEndAsync();
			if (!P.WaitForExit(30000) || !Out.Wait(5000) || !Err.Wait(5000))
			{
				try { P.Kill(); } catch (InvalidOperationException) { }
				throw new TimeoutException(File + " " + Args);
			}
			string Output = Out.Result + Err.Result;
			if (P.ExitCode != 0)
				throw new InvalidOperationException(File + " " + Args + ": " + Output);
			return Output.Trim();
		}
	}

	/// <summary>
	/// Key storages filled the way Add fills them, past its licence check.
	/// </summary>
	static class Keys
	{
		public static TElSSHMemoryKeyStorage Of(params TElSSHKey[] List)
		{
			var S = new TElSSHMemoryKeyStorage();
			foreach (var K in List)
				S.FList.Add(K);
			return S;
		}
	}

	/// <summary>
	/// TElSSHClient over a loopback socket, started the way Open starts it past its licence
	/// check; a thread reads what the server sends (the host's DataAvailable loop).
	/// </summary>
	class SshConnection : TElSSHClient
	{
		public readonly TcpClient Socket;
		public readonly TElSSHClientTunnelList Tunnels = new TElSSHClientTunnelList();
		public readonly ManualResetEvent Closed = new ManualResetEvent(false);
		public string HostKeyFingerprint;
		public bool AcceptHostKey = true;
		public Exception Failure;

		public SshConnection(int Port, string User, TElSSHCustomKeyStorage Keys)
		{
			Socket = new TcpClient("127.0.0.1", Port);
			var S = Socket.GetStream();
			UserName = User;
			KeyStorage = Keys;
			TunnelList = Tunnels;
			OnSend += (o, b) => { try { S.Write(b, 0, b.Length); } catch (IOException) { } };
			OnReceive += (object o, ref byte[] b, int max, out int w) => { try { w = S.Read(b, 0, max); } catch (IOException) { w = 0; } if (w == 0) Close(true); };
			OnKeyValidate += (object o, TElSSHKey k, ref bool v) => { HostKeyFingerprint = k.FingerprintSHA256String; v = AcceptHostKey; };
			OnCloseConnection += o => Closed.Set();
		}

		public void Start()
		{
			InitializeClient();
			// An error the client throws ends the connection (and the test that waits on it), not the runner.
			new Thread(() => { try { while (Active) DataAvailable(); } catch (Exception E) { Failure = E; Closed.Set(); } }) { IsBackground = true }.Start();
		}
	}
}
