// Stand-in for the device service's cloud (remote config, component packages, cert-hash list):
// an HTTP server on 127.0.0.1 that serves the files of one folder by path. Each answer carries
// an ETag (the content's SHA-256); a request whose If-None-Match names the current ETag gets 304.
// Every request is counted per path and status, so a caller can see what was fetched.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Threading;

namespace VantageCloud
{
	public class CloudServer : IDisposable
	{
		private readonly string _root;
		private readonly HttpListener _listener = new HttpListener();
		private Thread _thread;

		public CloudServer(string root, int port = 0)
		{
			_root = Path.GetFullPath(root);
			Port = port == 0 ? FreePort() : port;
			Url = $"http://127.0.0.1:{Port}/";
			_listener.Prefixes.Add(Url);
		}

		public int Port { get; }
		public string Url { get; }

		/// <summary>
		/// Requests seen, keyed "status path", e.g. "200 /config/Default.xml".
		/// </summary>
		public ConcurrentDictionary<string, int> Hits { get; } = new ConcurrentDictionary<string, int>();

		public int Count(int status, string path) => Hits.TryGetValue(status + " " + path, out var n) ? n : 0;

		public void Start()
		{
			_listener.Start();
			_thread = new Thread(Serve) { IsBackground = true, Name = "VantageCloud" };
			_thread.Start();
		}

		private void Serve()
		{
			while (_listener.IsListening)
			{
				HttpListenerContext context;
				try
				{
					context = _listener.GetContext();
				}
				catch (Exception)
				{
					return;
				}
				try
				{
					Answer(context);
				}
				catch (Exception)
				{
				}
				finally
				{
					context.Response.Close();
				}
			}
		}

		private void Answer(HttpListenerContext context)
		{
			var path = Uri.UnescapeDataString(context.Request.Url.AbsolutePath);
			var file = Path.GetFullPath(Path.Combine(_root, path.TrimStart('/')));
			var status = 404;
			byte[] content = null;
			if (file.StartsWith(_root, StringComparison.Ordinal) && File.Exists(file))
			{
				content = File.ReadAllBytes(file);
				string etag;
				using (var sha = SHA256.Create())
				{
					etag = "\"" + BitConverter.ToString(sha.ComputeHash(content)).Replace("-", "") + "\"";
				}
				context.Response.Headers[HttpResponseHeader.ETag] = etag;
				status = context.Request.Headers["If-None-Match"] == etag ? 304 : 200;
			}
			// The status goes first: writing the body sends the headers.
			context.Response.StatusCode = status;
			Hits.AddOrUpdate(status + " " + path, 1, (k, n) => n + 1);
			if (status == 200)
			{
				context.Response.ContentLength64 = content.Length;
				context.Response.OutputStream.Write(content, 0, content.Length);
			}
		}

		private static int FreePort()
		{
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			var port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			return port;
		}

		public void Dispose()
		{
			_listener.Close();
		}
	}

	public static class Program
	{
		/// <summary>
		/// VantageCloud ROOT [PORT]: serves ROOT until its process is ended; it reads no input, so it
		/// runs alike from a terminal, in the background and from a script.
		/// </summary>
		public static int Main(string[] args)
		{
			if (args.Length < 1)
			{
				Console.Error.WriteLine("usage: VantageCloud.exe ROOT [PORT]");
				return 2;
			}
			using (var server = new CloudServer(args[0], args.Length > 1 ? int.Parse(args[1]) : 0))
			{
				server.Start();
				Console.WriteLine(server.Url);
				Thread.Sleep(Timeout.Infinite);
			}
			return 0;
		}
	}
}
