using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Security.Tests.Http
{
	/// <summary>
	/// Free loopback ports and small HttpListener peers for the HTTP tests.
	/// </summary>
	static class Loopback
	{
		public static int FreePort()
		{
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			return port;
		}

		/// <summary>
		/// Serves each request with Handler on a thread until the listener is closed.
		/// </summary>
		public static HttpListener Serve(int Port, Action<HttpListenerContext> Handler)
		{
			var listener = new HttpListener();
			listener.Prefixes.Add("http://127.0.0.1:" + Port + "/");
			listener.Start();
			new Thread(() =>
			{
				while (listener.IsListening)
				{
					HttpListenerContext ctx;
					try { ctx = listener.GetContext(); } catch (Exception) { return; }
					try { Handler(ctx); } catch (Exception) { ctx.Response.Abort(); }
				}
			}) { IsBackground = true }.Start();
			return listener;
		}
	}
}
