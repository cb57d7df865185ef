using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace Security.Tests.Storage
{
	/// <summary>
	/// A stand-in of stubs/ started with python3 on 127.0.0.1 for the tests of one store. Where its
	/// arguments name {port}, it listens on a free port picked here; otherwise it prints the port it
	/// took. Disposing ends it.
	/// </summary>
	sealed class StandIn : IDisposable
	{
		readonly Process Server;
		public readonly int Port;
		public string URL => "http://127.0.0.1:" + Port;

		public StandIn(string Script, string Args)
		{
			string Stub = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../stubs/" + Script));
			bool Given = Args.Contains("{port}");
			if (Given)
				Args = Args.Replace("{port}", (Port = Http.Loopback.FreePort()).ToString());
			Server = Process.Start(new ProcessStartInfo("python3", "\"" + Stub + "\" " + Args) { UseShellExecute = false, RedirectStandardOutput = !Given, RedirectStandardError = Given });
			if (!Given)
			{
				Task<string> Line = Server.StandardOutput.ReadLineAsync();
				if (Line.Wait(10000) && Line.Result != null)
				{
					Port = int.Parse(Line.Result.Trim());
					return;
				}
			}
			else
				for (int i = 0; i < 100; i++)
				{
					try { using (new TcpClient("127.0.0.1", Port)) return; }
					catch (SocketException) { Thread.Sleep(50); }
				}
			Dispose();
			throw new Exception("the stand-in " + Script + " did not start");
		}

		public void Dispose()
		{
			try { Server.Kill(); } catch (InvalidOperationException) { }
			Server.WaitForExit(5000);
		}
	}
}
