using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Security.Tests.X509.Messages
{
	/// <summary>
	/// The HTTP transport of the tree's OCSP responder and time-stamping authority in the tests: an
	/// HttpListener on 127.0.0.1 and a free port that hands each POST body to the server's own
	/// processing and returns what it answers.
	/// </summary>
	sealed class LoopbackHttp : IDisposable
	{
		readonly HttpListener Listener = new HttpListener();
		readonly Thread Worker;

		public readonly string Url;

		public LoopbackHttp(Func<byte[], byte[]> Process, string ContentType)
		{
			TcpListener Probe = new TcpListener(IPAddress.Loopback, 0);
			Probe.Start();
			int Port = ((IPEndPoint)Probe.LocalEndpoint).Port;
			Probe.Stop();
			Url = "http://127.0.0.1:" + Port + "/";
			Listener.Prefixes.Add(Url);
			Listener.Start();
			Worker = new Thread(() =>
			{
				while (Listener.IsListening)
				{
					HttpListenerContext Context;
					try { Context = Listener.GetContext(); }
					catch (Exception) { return; }
					MemoryStream Body = new MemoryStream();
					Context.Request.InputStream.CopyTo(Body);
					byte[] Answer = Process(Body.ToArray());
					Context.Response.ContentType = ContentType;
					Context.Response.ContentLength64 = Answer.Length;
					Context.Response.OutputStream.Write(Answer, 0, Answer.Length);
					Context.Response.Close();
				}
			}) { IsBackground = true };
			Worker.Start();
		}

		public byte[] Post(byte[] Data, string ContentType)
		{
			using (WebClient Client = new WebClient())
			{
				Client.Headers[HttpRequestHeader.ContentType] = ContentType;
				return Client.UploadData(Url, Data);
			}
		}

		public void Dispose()
		{
			Listener.Stop();
			Listener.Close();
		}
	}
}
