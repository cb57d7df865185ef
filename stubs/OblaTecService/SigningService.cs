// Stand-in for the OblaTec signing service that part 040's SignerBase calls: an HTTP server on
// 127.0.0.1 holding signers' certificates and RSA keys (by partition and label) and signature
// appearances. It answers GET certificates/{id}, certificates?customerCode=, appearances/{id}
// (JSON), partitions/{p}/certificates/{label} (DER) and POST .../sign (a DigestInfo in, its raw
// RSA PKCS#1 v1.5 signature out, made with the key).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Web.Script.Serialization;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Encodings;
using Org.BouncyCastle.Crypto.Engines;

namespace OblaTecService
{
	public class SigningService : IDisposable
	{
		readonly HttpListener FListener = new HttpListener();
		readonly Thread FThread;
		readonly JavaScriptSerializer FJson = new JavaScriptSerializer();
		public readonly string BaseURL;
		/// <summary>"{partition}/{label}" to the certificate's DER and its private key.</summary>
		public readonly Dictionary<string, Tuple<byte[], AsymmetricKeyParameter>> Keys = new Dictionary<string, Tuple<byte[], AsymmetricKeyParameter>>();
		/// <summary>Certificate records by id and by customer code, appearances by id (serialized as JSON).</summary>
		public readonly Dictionary<string, object> Certificates = new Dictionary<string, object>(), Appearances = new Dictionary<string, object>();

		public SigningService()
		{
			var Probe = new TcpListener(IPAddress.Loopback, 0);
			Probe.Start();
			int Port = ((IPEndPoint)Probe.LocalEndpoint).Port;
			Probe.Stop();
			BaseURL = "http://127.0.0.1:" + Port + "/";
			FListener.Prefixes.Add(BaseURL);
			FListener.Start();
			FThread = new Thread(Serve) { IsBackground = true };
			FThread.Start();
		}

		void Serve()
		{
			while (FListener.IsListening)
			{
				HttpListenerContext C;
				try { C = FListener.GetContext(); }
				catch (Exception) { return; }
				try { Handle(C); }
				catch (Exception) { C.Response.StatusCode = 500; }
				finally { C.Response.Close(); }
			}
		}

		void Answer(HttpListenerContext C, byte[] Body, string Type)
		{
			C.Response.ContentType = Type;
			C.Response.ContentLength64 = Body.Length;
			C.Response.OutputStream.Write(Body, 0, Body.Length);
		}

		void Handle(HttpListenerContext C)
		{
			string[] Path = C.Request.Url.AbsolutePath.Trim('/').Split('/');
			object Record;
			if (Path[0] == "certificates" && Path.Length == 1 && Certificates.TryGetValue(C.Request.QueryString["customerCode"] ?? "", out Record)
				|| Path[0] == "certificates" && Path.Length == 2 && Certificates.TryGetValue(Path[1], out Record)
				|| Path[0] == "appearances" && Path.Length == 2 && Appearances.TryGetValue(Path[1], out Record))
			{
				Answer(C, Encoding.UTF8.GetBytes(FJson.Serialize(Record)), "application/json");
				return;
			}
			Tuple<byte[], AsymmetricKeyParameter> Key;
			if (Path[0] != "partitions" || Path.Length < 4 || !Keys.TryGetValue(Path[1] + "/" + Uri.UnescapeDataString(Path[3]), out Key))
			{
				C.Response.StatusCode = 404;
				return;
			}
			if (Path.Length == 4 && C.Request.HttpMethod == "GET")
			{
				Answer(C, Key.Item1, "application/pkix-cert");
				return;
			}
			if (Path.Length == 5 && Path[4] == "sign" && C.Request.HttpMethod == "POST")
			{
				var Input = new MemoryStream();
				C.Request.InputStream.CopyTo(Input);
				var Rsa = new Pkcs1Encoding(new RsaBlindedEngine());
				Rsa.Init(true, Key.Item2);
				byte[] DigestInfo = Input.ToArray();
				Answer(C, Rsa.ProcessBlock(DigestInfo, 0, DigestInfo.Length), "application/octet-stream");
				return;
			}
			C.Response.StatusCode = 405;
		}

		public void Dispose()
		{
			FListener.Close();
			FThread.Join(5000);
		}
	}
}
