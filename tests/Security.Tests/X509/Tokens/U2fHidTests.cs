using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Org.BouncyCastle.Asn1.Sec;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using SBHID;
using SBPublicKeyCrypto;
using SBU2FClient;
using SBU2FCommon;
using SBU2FServer;
using SBUtils;
using Xunit;

namespace Security.Tests.X509.Tokens
{
	/// <summary>
	/// The U2F client's USB HID side against a simulated security key: U2FHID framing (INIT, MSG
	/// over several frames), registration and authentication APDUs, then the server checks them.
	/// </summary>
	public class U2fHidTests
	{
		/// A FIDO U2F key behind HID reports: 65-byte reports (report id 0) written and read.
		class SimulatedKey : TElHIDDevice
		{
			public SimulatedKey()
			{
				FInfo = new TElHIDDeviceInfo { InputReportByteLength = 65, OutputReportByteLength = 65, UsagePage = 0xF1D0, Usage = 1 };
				FStream = new KeyStream();
			}
		}

		class KeyStream : Stream
		{
			readonly Queue<byte[]> Out = new Queue<byte[]>();
			readonly Dictionary<string, AsymmetricCipherKeyPair> Keys = new Dictionary<string, AsymmetricCipherKeyPair>();
			readonly AsymmetricCipherKeyPair Attestation = NewKey();
			byte[] Message;
			int Received, Seq;
			uint Cid;
			byte Cmd;
			uint Counter;

			public override int Read(byte[] buffer, int offset, int count)
			{
				byte[] r = Out.Dequeue();
				Array.Copy(r, 0, buffer, offset, r.Length);
				return r.Length;
			}

			public override void Write(byte[] b, int offset, int count)
			{
				uint cid = (uint)((b[1] << 24) | (b[2] << 16) | (b[3] << 8) | b[4]);
				int n;
				if ((b[5] & 0x80) != 0)
				{
					Cid = cid;
					Cmd = b[5];
					Message = new byte[(b[6] << 8) | b[7]];
					n = Math.Min(57, Message.Length);
					Array.Copy(b, 8, Message, 0, n);
				}
				else
				{
					n = Math.Min(59, Message.Length - Received);
					Array.Copy(b, 6, Message, Received, n);
				}
				Received = ((b[5] & 0x80) != 0) ? n : Received + n;
				if (Received == Message.Length)
					Reply(Cmd == 0x86 ? Init(Message) : Apdu(Message));
			}

			byte[] Init(byte[] nonce)
			{
				return SBUtils.__Global.SBConcatArrays(nonce, new byte[] { 0, 0, 0, 7, 2, 1, 0, 0, 0 }); // CID 7, version 2, 1.0.0, no caps
			}

			static byte[] Sw(byte[] data, int sw) { return SBUtils.__Global.SBConcatArrays(data ?? new byte[0], new byte[] { (byte)(sw >> 8), (byte)sw }); }

			byte[] Apdu(byte[] a)
			{
				byte ins = a[1], p1 = a[2];
				byte[] data = SBUtils.__Global.CloneArray(a, 7, (a[5] << 8) | a[6]);
				if (ins == 3)
					return Sw(Encoding.ASCII.GetBytes("U2F_V2"), 0x9000);
				byte[] chal = SBUtils.__Global.CloneArray(data, 0, 32), app = SBUtils.__Global.CloneArray(data, 32, 32);
				if (ins == 1)
				{
					AsymmetricCipherKeyPair key = NewKey();
					byte[] kh = SBUtils.__Global.SBConcatArrays(app, new byte[] { (byte)Keys.Count });
					Keys[Convert.ToBase64String(kh)] = key;
					byte[] pub = ((ECPublicKeyParameters)key.Public).Q.GetEncoded(false);
					var gen = new X509V3CertificateGenerator();
					gen.SetSerialNumber(Org.BouncyCastle.Math.BigInteger.One);
					gen.SetIssuerDN(new Org.BouncyCastle.Asn1.X509.X509Name("CN=Simulated U2F"));
					gen.SetSubjectDN(new Org.BouncyCastle.Asn1.X509.X509Name("CN=Simulated U2F"));
					gen.SetNotBefore(DateTime.UtcNow.AddDays(-1));
					gen.SetNotAfter(DateTime.UtcNow.AddDays(1));
					gen.SetPublicKey(Attestation.Public);
					byte[] cert = gen.Generate(new Asn1SignatureFactory("SHA256WITHECDSA", Attestation.Private)).GetEncoded();
					byte[] sig = Sign(Attestation, new byte[] { 0 }, app, chal, kh, pub);
					return Sw(SBUtils.__Global.SBConcatArrays(SBUtils.__Global.SBConcatArrays(new byte[] { 5 }, pub, new byte[] { (byte)kh.Length }), SBUtils.__Global.SBConcatArrays(kh, cert, sig)), 0x9000);
				}
				AsymmetricCipherKeyPair k;
				byte[] handle = SBUtils.__Global.CloneArray(data, 65, data[64]);
				if (!Keys.TryGetValue(Convert.ToBase64String(handle), out k) || !SBUtils.__Global.CompareContent(SBUtils.__Global.CloneArray(handle, 0, 32), app))
					return Sw(null, 0x6A80);
				if (p1 == 7)
					return Sw(null, 0x6985); // check only: the key is ours
				Counter++;
				byte[] ctr = { (byte)(Counter >> 24), (byte)(Counter >> 16), (byte)(Counter >> 8), (byte)Counter };
				return Sw(SBUtils.__Global.SBConcatArrays(new byte[] { 1 }, ctr, Sign(k, app, new byte[] { 1 }, ctr, chal)), 0x9000);
			}

			void Reply(byte[] data)
			{
				for (int sent = 0, seq = -1; (sent < data.Length) || (seq < 0); seq++)
				{
					byte[] r = new byte[65];
					r[1] = (byte)(Cid >> 24); r[2] = (byte)(Cid >> 16); r[3] = (byte)(Cid >> 8); r[4] = (byte)Cid;
					int n;
					if (seq < 0)
					{
						r[5] = Cmd; r[6] = (byte)(data.Length >> 8); r[7] = (byte)data.Length;
						n = Math.Min(57, data.Length);
						Array.Copy(data, 0, r, 8, n);
					}
					else
					{
						r[5] = (byte)seq;
						n = Math.Min(59, data.Length - sent);
						Array.Copy(data, sent, r, 6, n);
					}
					sent += n;
					Out.Enqueue(r);
				}
			}

			public override bool CanRead { get { return true; } }
			public override bool CanSeek { get { return false; } }
			public override bool CanWrite { get { return true; } }
			public override long Length { get { throw new NotSupportedException(); } }
			public override long Position { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
			public override void Flush() { }
			public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException(); }
			public override void SetLength(long value) { throw new NotSupportedException(); }
		}

		static AsymmetricCipherKeyPair NewKey()
		{
			var gen = new ECKeyPairGenerator();
			gen.Init(new ECKeyGenerationParameters(new ECNamedDomainParameters(SecObjectIdentifiers.SecP256r1, SecNamedCurves.GetByName("secp256r1")), new SecureRandom()));
			return gen.GenerateKeyPair();
		}

		static byte[] Sign(AsymmetricCipherKeyPair Key, params byte[][] Parts)
		{
			ISigner s = SignerUtilities.GetSigner("SHA256withECDSA");
			s.Init(true, Key.Private);
			foreach (byte[] p in Parts)
				s.BlockUpdate(p, 0, p.Length);
			return s.GenerateSignature();
		}

		static byte[] Message(TElHIDDevice Device, uint Cid, byte Ins, byte P1, byte[] Data)
		{
			byte[] apdu = SBU2FCommon.__Global.U2FFormatRequestMessageFrame(Ins, P1, 0, Data, 0, Data.Length);
			return SBU2FHID.__Global.U2FHIDMessage(Device, Cid, apdu, 0, apdu.Length);
		}

		const string App = "https://example.org";

		[Fact]
		public void HidKeyRegistersAndAuthenticatesForTheServer()
		{
			var key = new SimulatedKey();
			byte vi = 0, major = 0, minor = 0, build = 0, caps = 0;
			uint cid = SBU2FHID.__Global.U2FHIDInit(key, ref vi, ref major, ref minor, ref build, ref caps);
			Assert.Equal(7u, cid);
			Assert.Equal(2, vi);
			Assert.Equal("U2F_V2\u0090\u0000", Encoding.GetEncoding(28591).GetString(Message(key, cid, 3, 0, new byte[0])));

			var server = new TElU2FServer { ApplicationID = App };
			var user = new TElU2FUser("carol");
			server.GenerateRegisterRequest(user);
			string cd = "{\"typ\":\"navigator.id.finishEnrollment\",\"challenge\":\"" + user.Challenge + "\",\"origin\":\"" + App + "\"}";
			byte[] reg = Message(key, cid, 1, 0, SBU2FCommon.__Global.U2FFormatRegistrationRequestMessage(Encoding.UTF8.GetBytes(cd), Encoding.UTF8.GetBytes(App)));
			Assert.Equal(0x9000, SBU2FCommon.__Global.U2FGetStatusCodeFromResponseMessageFrame(reg, 0, reg.Length));
			reg = SBUtils.__Global.CloneArray(reg, 0, reg.Length - 2);
			byte[] pub = null, handle = null, cert = null, sig = null;
			SBU2FCommon.__Global.U2FParseRegistrationResponseMessage(reg, reg.Length, ref pub, ref handle, ref cert, ref sig);
			Assert.Equal(TSBPublicKeyVerificationResult.pkvrSuccess, SBU2FCommon.__Global.U2FVerifyRegistrationSignature(Encoding.UTF8.GetBytes(cd), Encoding.UTF8.GetBytes(App), handle, pub, sig, Behind.LoadCert(cert)));
			TElU2FUserKey uk = user.Keys.Add();
			uk.KeyHandle = handle;
			uk.PublicKey = pub;

			byte[] known = SBU2FCommon.__Global.U2FFormatAuthRequestMessage(new byte[0], Encoding.UTF8.GetBytes(App), handle);
			byte[] check = Message(key, cid, 2, 7, known);
			Assert.Equal(0x6985, SBU2FCommon.__Global.U2FGetStatusCodeFromResponseMessageFrame(check, 0, check.Length));

			server.GenerateAuthChallenge(user);
			string acd = "{\"typ\":\"navigator.id.getAssertion\",\"challenge\":\"" + user.Challenge + "\",\"origin\":\"" + App + "\"}";
			byte[] auth = Message(key, cid, 2, 3, SBU2FCommon.__Global.U2FFormatAuthRequestMessage(Encoding.UTF8.GetBytes(acd), Encoding.UTF8.GetBytes(App), handle));
			Assert.Equal(0x9000, SBU2FCommon.__Global.U2FGetStatusCodeFromResponseMessageFrame(auth, 0, auth.Length));
			Assert.Equal(0, server.VerifyAuthResponse(user, acd, SBUtils.__Global.CloneArray(auth, 0, auth.Length - 2), handle));
			Assert.Equal(1u, uk.Counter);
		}

		[Fact]
		public void ClientCommandsStayBehindTheLicenceCheckAndWindowsHid()
		{
			var device = new TElU2FHIDDevice();
			device.FHIDDevice = new SimulatedKey();
			Assert.Throws<EElLicenseError>(() => device.RegisterUser("{}", App, 0, 0));
			// Devices are found through the Windows HID class driver, which this system lacks.
			var e = Assert.Throws<ESecureBlackboxError>(() => new TElU2FClient().EnumerateDevices());
			Assert.Equal(SBHID.__Global.SB_HID_ERROR_HID_LIBRARY_LOAD_FAILED, e.ErrorCode);
		}
	}
}
