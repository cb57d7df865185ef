// Stand-in for the transport under the host's RPC client and server (Evritra.Vantage.RpcCommon).
// An endpoint is a named pipe of the same name (on Mono a Unix socket). A call is one connection:
// the client sends its process id and the request, the server answers with the final response.
// Each frame is a 4-byte little-endian length followed by UTF-8 text. The two RPC shapes that
// callers use (stubs/VantageHost/RpcNamespaces and stubs/VantageHost/RpcClasses) sit on this.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Evritra.Vantage.RpcCommon
{
	public enum RpcCallbackResult
	{
		Success,
		Continue,
		REMOTE_RPC_OPERATION_CANCEL
	}

	/// <summary>
	/// Answers one request; false means the request was not handled.
	/// </summary>
	public delegate bool RpcRequestHandler(string request, out string response, uint clientPid);

	public sealed class RpcPipeListener : IDisposable
	{
		private readonly CancellationTokenSource _stop = new CancellationTokenSource();
		private readonly string _endpoint;
		private readonly RpcRequestHandler _handler;
		private NamedPipeServerStream _pending;

		internal RpcPipeListener(string endpoint, RpcRequestHandler handler)
		{
			_endpoint = endpoint;
			_handler = handler;
			// The first instance is made here, so an endpoint in use fails at once.
			_pending = NewInstance();
			Task.Run(AcceptLoop);
		}

		private NamedPipeServerStream NewInstance()
		{
			return new NamedPipeServerStream(_endpoint, PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances,
				PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
		}

		private async Task AcceptLoop()
		{
			while (!_stop.IsCancellationRequested)
			{
				var pipe = _pending;
				try
				{
					await pipe.WaitForConnectionAsync(_stop.Token).ConfigureAwait(false);
					_pending = NewInstance();
				}
				catch (Exception)
				{
					pipe.Dispose();
					return;
				}
				var _ = Task.Run(() => Serve(pipe));
			}
		}

		private void Serve(NamedPipeServerStream pipe)
		{
			using (pipe)
			{
				try
				{
					var pid = (uint)RpcPipe.ReadInt(pipe);
					var request = RpcPipe.ReadFrame(pipe);
					string response;
					if (!_handler(request, out response, pid))
					{
						response = response ?? string.Empty;
					}
					RpcPipe.WriteFrame(pipe, response ?? string.Empty);
				}
				catch (Exception e)
				{
					Evritra.VantageService.Utilities.LogUtil.Logger.Warn("RPC request on " + _endpoint + " failed: " + e.Message);
				}
			}
		}

		public void Dispose()
		{
			_stop.Cancel();
			_pending?.Dispose();
			RpcPipe.Release(_endpoint);
		}
	}

	public static class RpcPipe
	{
		/// <summary>
		/// Starts serving the endpoint; null when the endpoint is already served.
		/// </summary>
		public static RpcPipeListener Listen(string endpoint, RpcRequestHandler handler)
		{
			// Within one process the pipe layer lets a name be served twice, so it is checked here.
			lock (Served)
			{
				if (!Served.Add(endpoint))
				{
					return null;
				}
			}
			try
			{
				return new RpcPipeListener(endpoint, handler);
			}
			catch (IOException)
			{
				Release(endpoint);
				return null;
			}
		}

		private static readonly HashSet<string> Served = new HashSet<string>();

		internal static void Release(string endpoint)
		{
			lock (Served)
			{
				Served.Remove(endpoint);
			}
		}

		/// <summary>
		/// Sends one request and waits for its response; throws when the endpoint can't be
		/// reached within the timeout.
		/// </summary>
		public static string Call(string endpoint, string request, int timeoutMs = 5000)
		{
			using (var pipe = new NamedPipeClientStream(".", endpoint, PipeDirection.InOut))
			{
				pipe.Connect(timeoutMs);
				WriteInt(pipe, Process.GetCurrentProcess().Id);
				WriteFrame(pipe, request ?? string.Empty);
				return ReadFrame(pipe);
			}
		}

		internal static void WriteFrame(Stream stream, string text)
		{
			var bytes = Encoding.UTF8.GetBytes(text);
			WriteInt(stream, bytes.Length);
			stream.Write(bytes, 0, bytes.Length);
			stream.Flush();
		}

		internal static string ReadFrame(Stream stream)
		{
			var length = ReadInt(stream);
			return Encoding.UTF8.GetString(ReadExactly(stream, length));
		}

		internal static void WriteInt(Stream stream, int value)
		{
			stream.Write(BitConverter.GetBytes(value), 0, 4);
		}

		internal static int ReadInt(Stream stream)
		{
			return BitConverter.ToInt32(ReadExactly(stream, 4), 0);
		}

		private static byte[] ReadExactly(Stream stream, int count)
		{
			var buffer = new byte[count];
			var read = 0;
			while (read < count)
			{
				var n = stream.Read(buffer, read, count - read);
				if (n <= 0)
				{
					throw new EndOfStreamException();
				}
				read += n;
			}
			return buffer;
		}
	}
}
