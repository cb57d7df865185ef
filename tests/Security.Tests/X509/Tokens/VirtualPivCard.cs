using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Numerics;
using System.Security.Cryptography;
using System.Threading;

namespace Security.Tests.X509.Tokens
{
	/// <summary>
	/// A PIV card in a PC/SC reader for the smart-card tests: its own pcscd (Debian pcscd) with the
	/// vpcd virtual reader driver (Debian vsmartcard-vpcd) on a free port, and an in-test card that
	/// connects to that reader and answers the PIV commands (select, GET DATA of the CHUID and of
	/// slot 9A's certificate, VERIFY with PIN 123456, GENERAL AUTHENTICATE with the slot's RSA key),
	/// with command and response chaining.
	/// </summary>
	public sealed class VirtualPivCard : IDisposable
	{
		public const string Pin = "123456";
		public static readonly byte[] Guid = Enumerable.Range(1, 16).Select(i => (byte)i).ToArray();
		public readonly RSAParameters Key;
		public readonly byte[] CertDer;
		readonly string FDir;
		readonly Process FDaemon;
		readonly TcpClient FClient;
		readonly Thread FThread;
		bool FVerified;
		int FTries = 3;
		byte[] FPending = new byte[0];
		MemoryStream FChained = new MemoryStream();

		public VirtualPivCard()
		{
			using (var rsa = new RSACryptoServiceProvider(2048))
				Key = rsa.ExportParameters(true);
			FDir = Path.Combine(Path.GetTempPath(), "piv-" + System.Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(Path.Combine(FDir, "conf"));
			// The slot's certificate carries the card's key (PKCS#1 RSAPrivateKey for openssl).
			Func<byte[], byte[]> Int = v => Tlv(0x02, (v[0] >= 0x80) ? new byte[] { 0 }.Concat(v).ToArray() : v);
			File.WriteAllBytes(Path.Combine(FDir, "key.der"), Tlv(0x30, new[] { new byte[] { 0 }, Key.Modulus, Key.Exponent, Key.D, Key.P, Key.Q, Key.DP, Key.DQ, Key.InverseQ }.SelectMany(Int).ToArray()));
			Run("openssl", "req -x509 -new -key key.der -keyform DER -outform DER -out cert.der -subj /CN=PIV -days 30");
			CertDer = File.ReadAllBytes(Path.Combine(FDir, "cert.der"));
			int port = FreePort();
			File.WriteAllText(Path.Combine(FDir, "conf", "vpcd"), string.Format(
				"FRIENDLYNAME \"Virtual PCD\"\nDEVICENAME /dev/null:0x{0:X}\nLIBPATH /usr/lib/pcsc/drivers/serial/libifdvpcd.so\nCHANNELID 0x{0:X}\n", port));
			FDaemon = Process.Start(new ProcessStartInfo("/usr/sbin/pcscd", "-f -c " + Path.Combine(FDir, "conf"))
				{ UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
			FDaemon.OutputDataReceived += (s, e) => { };
			FDaemon.ErrorDataReceived += (s, e) => { };
			FDaemon.BeginOutputReadLine();
			FDaemon.BeginErrorReadLine();
			for (int i = 0; (FClient == null) && (i < 100); i++)
			{
				try { FClient = new TcpClient("127.0.0.1", port); }
				catch (SocketException) { Thread.Sleep(50); }
			}
			if (FClient == null)
			{
				Dispose();
				throw new InvalidOperationException("the vpcd reader of pcscd did not start");
			}
			FClient.ReceiveTimeout = 20000;
			FThread = new Thread(Serve) { IsBackground = true };
			FThread.Start();
		}

		void Serve()
		{
			try
			{
				NetworkStream s = FClient.GetStream();
				while (true)
				{
					byte[] len = ReadFull(s, 2);
					if (len == null)
						return;
					byte[] msg = ReadFull(s, (len[0] << 8) | len[1]);
					if (msg == null)
						return;
					byte[] reply;
					if (msg.Length == 1)
						reply = (msg[0] == 4) ? new byte[] { 0x3B, 0x80, 0x80, 0x01, 0x01 } : null; // ATR: T=1
					else
						reply = Answer(msg);
					if (reply != null)
					{
						s.Write(new[] { (byte)(reply.Length >> 8), (byte)reply.Length }, 0, 2);
						s.Write(reply, 0, reply.Length);
					}
				}
			}
			catch (Exception)
			{
			}
		}

		static byte[] ReadFull(Stream s, int n)
		{
			byte[] b = new byte[n];
			for (int got = 0; got < n; )
			{
				int r = s.Read(b, got, n - got);
				if (r <= 0)
					return null;
				got += r;
			}
			return b;
		}

		byte[] Answer(byte[] apdu)
		{
			byte ins = apdu[1];
			byte[] data = (apdu.Length > 5) ? apdu.Skip(5).Take(apdu[4]).ToArray() : new byte[0];
			if ((apdu[0] & 0x10) != 0)
			{
				FChained.Write(data, 0, data.Length);
				return Sw(0x9000);
			}
			if (FChained.Length > 0)
			{
				FChained.Write(data, 0, data.Length);
				data = FChained.ToArray();
				FChained = new MemoryStream();
			}
			switch (ins)
			{
				case 0xA4:
					return Sw(0x9000);
				case 0xC0:
					return Chunk(FPending);
				case 0xCB:
					byte[] tag = Value(data, 0x5C);
					if (tag.SequenceEqual(new byte[] { 0x5F, 0xC1, 0x02 }))
						return Chunk(Tlv(0x53, Tlv(0x34, Guid)));
					if (tag.SequenceEqual(new byte[] { 0x5F, 0xC1, 0x05 }))
						return Chunk(Tlv(0x53, Tlv(0x70, CertDer).Concat(Tlv(0x71, new byte[] { 0 })).ToArray()));
					return Sw(0x6A82);
				case 0x20:
					if (data.Length == 0)
						return Sw(FVerified ? 0x9000 : 0x63C0 | FTries);
					FVerified = data.SequenceEqual(System.Text.Encoding.ASCII.GetBytes(Pin).Concat(new byte[] { 0xFF, 0xFF }));
					FTries = FVerified ? 3 : FTries - 1;
					return Sw(FVerified ? 0x9000 : 0x63C0 | FTries);
				case 0x87:
					if (!FVerified)
						return Sw(0x6982);
					if ((apdu[2] != 0x07) || (apdu[3] != 0x9A))
						return Sw(0x6A86);
					byte[] block = Value(Value(data, 0x7C), 0x81);
					BigInteger m = Big(block), n = Big(Key.Modulus), d = Big(Key.D);
					byte[] sig = Enumerable.Reverse(BigInteger.ModPow(m, d, n).ToByteArray()).SkipWhile(b => b == 0).ToArray();
					sig = new byte[Key.Modulus.Length - sig.Length].Concat(sig).ToArray();
					return Chunk(Tlv(0x7C, Tlv(0x82, sig)));
			}
			return Sw(0x6D00);
		}

		/// The next part of a response of up to 256 bytes, with 61xx while more remains.
		byte[] Chunk(byte[] all)
		{
			int n = Math.Min(256, all.Length);
			FPending = all.Skip(n).ToArray();
			int sw = (FPending.Length == 0) ? 0x9000 : 0x6100 | (Math.Min(256, FPending.Length) & 0xFF);
			return all.Take(n).Concat(Sw(sw)).ToArray();
		}

		static byte[] Sw(int sw) { return new[] { (byte)(sw >> 8), (byte)sw }; }

		public static BigInteger Big(byte[] be) { return new BigInteger(Enumerable.Reverse(be).Concat(new byte[] { 0 }).ToArray()); }

		static byte[] Tlv(int tag, byte[] v)
		{
			var t = new List<byte>();
			if (tag > 0xFF) t.Add((byte)(tag >> 8));
			t.Add((byte)tag);
			if (v.Length < 0x80) t.Add((byte)v.Length);
			else if (v.Length < 0x100) { t.Add(0x81); t.Add((byte)v.Length); }
			else { t.Add(0x82); t.Add((byte)(v.Length >> 8)); t.Add((byte)v.Length); }
			return t.Concat(v).ToArray();
		}

		/// The value of the one-byte-tag TLV with Tag in Data (one level).
		static byte[] Value(byte[] data, int tag)
		{
			for (int i = 0; i + 1 < data.Length; )
			{
				int t = data[i++], l = data[i++];
				if (l == 0x81) l = data[i++];
				else if (l == 0x82) { l = (data[i] << 8) | data[i + 1]; i += 2; }
				if (t == tag) return data.Skip(i).Take(l).ToArray();
				i += l;
			}
			return new byte[0];
		}

		static int FreePort()
		{
			// The vpcd driver opens the channel's port and the next one (two slots).
			for (int i = 0; i < 50; i++)
			{
				var a = new TcpListener(IPAddress.Loopback, 0);
				a.Start();
				int p = ((IPEndPoint)a.LocalEndpoint).Port;
				a.Stop();
				try
				{
					var b = new TcpListener(IPAddress.Any, p + 1);
					b.Start();
					b.Stop();
					return p;
				}
				catch (SocketException) { }
			}
			throw new InvalidOperationException("no free port pair");
		}

		void Run(string file, string args)
		{
			var psi = new ProcessStartInfo(file, args) { WorkingDirectory = FDir, UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
			using (var p = Process.Start(psi))
			{
				p.StandardOutput.ReadToEndAsync();
				string err = p.StandardError.ReadToEnd();
				if (!p.WaitForExit(30000))
					p.Kill();
				if (p.ExitCode != 0)
					throw new InvalidOperationException(file + " " + args + ": " + err);
			}
		}

		public void Dispose()
		{
			if (FClient != null)
				FClient.Close();
			if ((FDaemon != null) && !FDaemon.HasExited)
			{
				// SIGTERM, so that pcscd removes its socket and pid file.
				using (var k = Process.Start(new ProcessStartInfo("kill", "-TERM " + FDaemon.Id) { UseShellExecute = false }))
					k.WaitForExit(5000);
				if (!FDaemon.WaitForExit(5000))
					FDaemon.Kill();
			}
			if (FThread != null)
				FThread.Join(2000);
			try { Directory.Delete(FDir, true); } catch (Exception) { }
		}
	}
}
