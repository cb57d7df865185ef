using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using SBCustomCertStorage;
using SBSSLCommon;
using SBX509;
using Security.Tests.X509;

namespace Security.Tests.Tls
{
	/// <summary>
	/// Peers for the TLS tests: two engine objects joined in memory, an engine object on a
	/// loopback socket, Debian's openssl s_client/s_server, and server certificates made by
	/// openssl and loaded as the certificate unit does after its licence check.
	/// </summary>
	static class TlsPeers
	{
		public const short ADH_AES128_SHA = 18, AECDH_AES128_SHA = 44, ADH_AES128_GCM = 61, ADH_AES128_SHA256 = 53;

		/// <summary>Only the given suite enabled.</summary>
		public static void Only(TElSSLClass E, params short[] Suites)
		{
			for (short i = 0; i < E.CipherSuites.Length; i++)
				E.CipherSuites[i] = Array.IndexOf(Suites, i) >= 0;
		}

		/// <summary>The client's and server's OnSend feed each other's OnReceive.</summary>
		public static void Join(TElSSLClass A, TElSSLClass B, Queue<byte> AtoB, Queue<byte> BtoA)
		{
			A.OnSend += (o, b) => { foreach (var x in b) AtoB.Enqueue(x); };
			B.OnSend += (o, b) => { foreach (var x in b) BtoA.Enqueue(x); };
			A.OnReceive += (object o, ref byte[] b, int m, out int w) => { w = 0; while (BtoA.Count > 0 && w < m) b[w++] = BtoA.Dequeue(); };
			B.OnReceive += (object o, ref byte[] b, int m, out int w) => { w = 0; while (AtoB.Count > 0 && w < m) b[w++] = AtoB.Dequeue(); };
		}

		/// <summary>Lets both sides read until neither has anything left.</summary>
		public static void Pump(TElSSLClass A, TElSSLClass B, Queue<byte> AtoB, Queue<byte> BtoA)
		{
			for (int i = 0; i < 50 && (AtoB.Count > 0 || BtoA.Count > 0); i++)
			{
				if (AtoB.Count > 0) B.DataAvailable();
				if (BtoA.Count > 0) A.DataAvailable();
			}
		}

		/// <summary>The engine object on a socket: sends and receives through it.</summary>
		public static void Attach(TElSSLClass E, Socket S)
		{
			E.OnSend += (o, b) => { try { S.Send(b); } catch (SocketException) { } };
			E.OnReceive += (object o, ref byte[] b, int m, out int w) => { w = S.Receive(b, 0, m, SocketFlags.None); };
		}

		/// <summary>Reads from the socket until Done or the peer stops sending.</summary>
		public static void Run(TElSSLClass E, Socket S, Func<bool> Done, int Seconds = 20)
		{
			var Until = DateTime.Now.AddSeconds(Seconds);
			while (!Done() && DateTime.Now < Until)
			{
				if (!S.Poll(200000, SelectMode.SelectRead))
					continue;
				if (S.Available == 0)
					break;
				E.DataAvailable();
			}
		}

		public static Process Start(string Args, string Dir)
		{
			var p = Process.Start(new ProcessStartInfo("openssl", Args) { WorkingDirectory = Dir, UseShellExecute = false,
				RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true });
			return p;
		}

		public static string Finish(Process P)
		{
			if (!P.WaitForExit(15000))
				P.Kill();
			return P.StandardOutput.ReadToEnd() + P.StandardError.ReadToEnd();
		}

		/// <summary>Connects, retrying while the peer is not listening yet.</summary>
		public static Socket Connect(int Port)
		{
			for (int i = 0; ; i++)
			{
				var S = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
				try
				{
					S.Connect(IPAddress.Loopback, Port);
					return S;
				}
				catch (SocketException)
				{
					S.Close();
					if (i > 50)
						throw;
					Thread.Sleep(100);
				}
			}
		}

		/// <summary>
		/// A certificate storage with a certificate and its key made by openssl (Kind "rsa" or
		/// "ec"), loaded and stored as TElX509Certificate.LoadFromBuffer, LoadKeyFromBuffer and
		/// TElMemoryCertStorage.Add do after their licence checks.
		/// </summary>
		public static TElMemoryCertStorage ServerCertificate(string Dir, string Kind)
		{
			string k = Kind == "rsa" ? "rsa:2048" : "ec -pkeyopt ec_paramgen_curve:P-256";
			Behind.OpenSsl(Dir, "req -x509 -newkey " + k + " -nodes -keyout k.pem -out c.pem -days 30 -subj /CN=localhost");
			Behind.OpenSsl(Dir, "x509 -in c.pem -outform DER -out c.der");
			Behind.OpenSsl(Dir, (Kind == "rsa" ? "rsa -traditional" : "ec") + " -in k.pem -outform DER -out k.der");
			var Cert = Behind.LoadCert(File.ReadAllBytes(Path.Combine(Dir, "c.der")));
			Behind.ImportKey(Cert, File.ReadAllBytes(Path.Combine(Dir, "k.der")));
			var St = new TElMemoryCertStorage();
			((ArrayList)typeof(TElMemoryCertStorage).GetField("FCertificateList", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(St)).Add(Cert);
			return St;
		}
	}
}
