using System;
using System.Security.Cryptography;
using System.Text;
using SBHashFunction;
using SBSymmetricCrypto;
using Xunit;

namespace Security.Tests.X509
{
	/// Hashes, HMAC and symmetric ciphers through the crypto API and the
	/// built-in provider, and the provider registry.
	public class CryptoApiTests
	{
		static string Hex(byte[] b) { return BitConverter.ToString(b).Replace("-", "").ToLowerInvariant(); }

		[Fact]
		public void HashAndHmacMatchTheStandardVectors()
		{
			var h = new TElHashFunction(SBConstants.__Global.SB_ALGORITHM_DGST_SHA256, (SBCryptoProv.TElCustomCryptoProvider)null);
			h.Update(Encoding.ASCII.GetBytes("abc"), 0, 3);
			Assert.Equal("ba7816bf8f01cfea414140de5dae2223b00361a396177a9cb410ff61f20015ad", Hex(h.Finish()));
			// RFC 4231, test case 1
			var key = new TElHMACKeyMaterial(null);
			key.Key = new byte[20];
			for (int i = 0; i < 20; i++) key.Key[i] = 0x0b;
			var mac = new TElHashFunction(0x7303, key);
			byte[] msg = Encoding.ASCII.GetBytes("Hi There");
			mac.Update(msg, 0, msg.Length);
			Assert.Equal("b0344c61d8db38535ca8afceaf0bf12b881dc200c9833da726e9376c2e32cff7", Hex(mac.Finish()));
		}

		[Fact]
		public void HmacKeyLongerThanABlockServesTwoAlgorithms()
		{
			// RFC 4231, test case 6: the 131-byte key is hashed first, by each algorithm's own hash
			byte[] raw = new byte[131];
			for (int i = 0; i < raw.Length; i++) raw[i] = 0xaa;
			var key = new TElHMACKeyMaterial(null);
			key.Key = (byte[])raw.Clone();
			byte[] msg = Encoding.ASCII.GetBytes("Test Using Larger Than Block-Size Key - Hash Key First");
			var sha256 = new TElHashFunction(0x7303, key);
			sha256.Update(msg, 0, msg.Length);
			Assert.Equal(Hex(new HMACSHA256(raw).ComputeHash(msg)), Hex(sha256.Finish()));
			var sha512 = new TElHashFunction(0x7305, key);
			sha512.Update(msg, 0, msg.Length);
			Assert.Equal(Hex(new HMACSHA512(raw).ComputeHash(msg)), Hex(sha512.Finish()));
		}

		static byte[] Run(TElSymmetricCrypto c, bool encrypt, byte[] input)
		{
			return Behind.Sized((buf, size) =>
			{
				if (encrypt) c.Encrypt(input, 0, input.Length, ref buf, 0, ref size);
				else c.Decrypt(input, 0, input.Length, ref buf, 0, ref size);
				return size;
			});
		}

		[Fact]
		public void AesCbcAgreesWithDotNetAndRoundTrips()
		{
			var rnd = new Random(3);
			byte[] key = new byte[32], iv = new byte[16], plain = new byte[45];
			rnd.NextBytes(key); rnd.NextBytes(iv); rnd.NextBytes(plain);
			var km = new TElSymmetricKeyMaterial(null) { Key = key, IV = iv };
			var c = new TElSymmetricCrypto(SBConstants.__Global.SB_ALGORITHM_CNT_AES256, TSBSymmetricCryptoMode.cmCBC, null) { KeyMaterial = km };
			byte[] enc = Run(c, true, plain);
			var aes = Aes.Create();
			aes.Key = key; aes.IV = iv; aes.Mode = CipherMode.CBC; aes.Padding = PaddingMode.PKCS7;
			Assert.Equal(Hex(aes.CreateEncryptor().TransformFinalBlock(plain, 0, plain.Length)), Hex(enc));
			Assert.Equal(Hex(plain), Hex(Run(c, false, enc)));
		}

		[Fact]
		public void CbcDecryptsInPlace()
		{
			var rnd = new Random(5);
			byte[] key = new byte[16], iv = new byte[16], plain = new byte[48];
			rnd.NextBytes(key); rnd.NextBytes(iv); rnd.NextBytes(plain);
			var aes = Aes.Create();
			aes.Key = key; aes.IV = iv; aes.Mode = CipherMode.CBC; aes.Padding = PaddingMode.None;
			byte[] data = aes.CreateEncryptor().TransformFinalBlock(plain, 0, plain.Length);
			var km = new TElSymmetricKeyMaterial(null) { Key = key, IV = iv };
			var c = new TElSymmetricCrypto(SBConstants.__Global.SB_ALGORITHM_CNT_AES128, TSBSymmetricCryptoMode.cmCBC, null) { KeyMaterial = km, Padding = TSBSymmetricCipherPadding.cpNone };
			int size = data.Length;
			c.Decrypt(data, 0, data.Length, ref data, 0, ref size);
			Assert.Equal(Hex(plain), Hex(SBUtils.__Global.CloneBuffer(data, 0, size)));
		}

		[Fact]
		public void PaddingSetAfterAnEncryptionHoldsForTheNext()
		{
			var rnd = new Random(7);
			byte[] key = new byte[16], iv = new byte[16], plain = new byte[32];
			rnd.NextBytes(key); rnd.NextBytes(iv); rnd.NextBytes(plain);
			var c = new TElSymmetricCrypto(SBConstants.__Global.SB_ALGORITHM_CNT_AES128, TSBSymmetricCryptoMode.cmCBC, null) { KeyMaterial = new TElSymmetricKeyMaterial(null) { Key = key, IV = iv } };
			Assert.Equal(48, Run(c, true, plain).Length);
			c.Padding = TSBSymmetricCipherPadding.cpNone;
			var aes = Aes.Create();
			aes.Key = key; aes.IV = iv; aes.Mode = CipherMode.CBC; aes.Padding = PaddingMode.None;
			Assert.Equal(Hex(aes.CreateEncryptor().TransformFinalBlock(plain, 0, plain.Length)), Hex(Run(c, true, plain)));
		}

		[Fact]
		public void AttachedVerifyIsSizedAsAVerify()
		{
			// RSA PKCS#1 signs detached only: an attached Verify is refused as BeginVerify refuses it
			var km = new SBPublicKeyCrypto.TElRSAKeyMaterial();
			km.Generate(512);
			var rsa = new SBPublicKeyCrypto.TElRSAPublicKeyCrypto { KeyMaterial = km };
			byte[] data = new byte[20], sig = null;
			int size = 0;
			Assert.Throws<SBPublicKeyCrypto.EElPublicKeyCryptoError>(() => rsa.Verify(data, 0, data.Length, ref sig, 0, ref size));
		}

		[Fact]
		public void RabbitProducesTheReferenceKeystream()
		{
			// eSTREAM reference output for the all-zero key and no IV
			var km = new TElSymmetricKeyMaterial(null) { Key = new byte[16] };
			var c = new TElRabbitSymmetricCrypto { KeyMaterial = km };
			Assert.Equal("02f74a1c26456bf5ecd6a536f05457b1a78ac689476c697b390c9cc515d8e888", Hex(Run(c, true, new byte[32])));
		}

		[Fact]
		public void SrpClientAndServerAgreeOnTheSecret()
		{
			// RFC 5054's 1024-bit group, generator 2
			byte[] n = SBUtils.__Global.StringToBinary("EEAF0AB9ADB38DD69C33F80AFA8FC5E86072618775FF3C0B9EA2314C9C256576D674DF7496EA81D3383B4813D692C6E0E0D5D8E250B98BE48E495C1D6089DAD15DC7D7B46154D6B6CE8EF4AD69B15D4982559B297BCF1885C529F566660E57EC68EDBC3C05726CC02FD4CBF4976EAA9AFD5138FE8376435B9FC61D2FC0EB06E3");
			byte[] salt = SBUtils.__Global.StringToBinary("BEB25379D1A8581EB5A727673A2441EE");
			var client = new SBPublicKeyCrypto.TElSRPKeyMaterial();
			var server = new SBPublicKeyCrypto.TElSRPKeyMaterial();
			SBSRP.__Global.SrpInitContext(ref client.FSRPContext);
			SBSRP.__Global.LInitBytes(client.FSRPContext.N, n);
			SBSRP.__Global.LInitBytes(client.FSRPContext.G, new byte[] { 2 });
			SBSRP.__Global.LInitBytes(client.FSRPContext.Salt, salt);
			SBSRP.__Global.SrpGetA("alice", "password123", ref client.FSRPContext);
			// the verifier the server keeps: g^x mod N
			Func<byte[], System.Numerics.BigInteger> big = b => { var r = new byte[b.Length + 1]; for (int i = 0; i < b.Length; i++) r[i] = b[b.Length - 1 - i]; return new System.Numerics.BigInteger(r); };
			byte[] v = System.Numerics.BigInteger.ModPow(2, big(client.X), big(n)).ToByteArray();
			Array.Reverse(v);
			server.LoadPublic(n, new byte[] { 2 }, salt, v);
			SBSRP.__Global.LInitBytes(server.FSRPContext.A, client.A);
			SBSRP.__Global.SrpGetServerKey(ref server.FSRPContext);
			SBSRP.__Global.LInitBytes(client.FSRPContext.B, server.B);
			SBSRP.__Global.SrpGetClientKey(ref client.FSRPContext);
			Assert.Equal(Hex(server.S), Hex(client.S));
			SBSRP.__Global.LInitBytes(server.FSRPContext.A, new byte[] { 0 });
			Assert.ThrowsAny<Exception>(() => SBSRP.__Global.SrpGetServerKey(ref server.FSRPContext));
		}

		[Fact]
		public void BuiltInRandomFillsTheRangeAskedForAndKeepsUnderItsBound()
		{
			var p = SBCryptoProvBuiltIn.__Global.BuiltInCryptoProvider();
			byte[] buf = { 9, 9, 9, 9, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0 };
			p.RandomGenerate(ref buf, 4, 16);
			Assert.Equal(20, buf.Length);
			Assert.Equal("09090909", Hex(buf).Substring(0, 8));
			Assert.NotEqual(new string('0', 32), Hex(buf).Substring(8));
			for (int i = 0; i < 64; i++)
				Assert.InRange(p.RandomGenerate(7), 0, 6);
		}

		[Fact]
		public void TheProviderRegistryHoldsTheBuiltInProviderAsDefault()
		{
			var m = new SBCryptoProvManager.TElCryptoProviderManager();
			var builtIn = SBCryptoProvBuiltIn.__Global.BuiltInCryptoProvider();
			Assert.Same(builtIn, m.DefaultCryptoProvider);
			Assert.Throws<SBCryptoProvManager.EElCryptoProviderManagerError>(() => m.UnregisterCryptoProvider(builtIn));
			Assert.Same(builtIn, m.GetSuitableProvider(SBConstants.__Global.SB_ALGORITHM_DGST_SHA256, 0));
		}
	}
}
