using System;
using System.Security.Cryptography;
using System.Text;
using Xunit;

namespace Security.Tests.X509
{
	/// The hash units of the built-in provider: known digests, data split across block
	/// boundaries, and a running context copied field by field and continued.
	public class HashUnitTests
	{
		static string Hex(byte[] b) { return BitConverter.ToString(b).Replace("-", "").ToLowerInvariant(); }

		[Fact]
		public void DigestsMatchTheStandardsForEveryLength()
		{
			var rnd = new Random(7);
			foreach (int len in new[] { 0, 55, 56, 64, 111, 112, 129, 1000 })
			{
				var d = new byte[len];
				rnd.NextBytes(d);
				var c = new SBSHA.TSHA1Context();
				SBSHA.__Global.InitializeSHA1(ref c);
				SBSHA.__Global.HashSHA1(ref c, d, 0, (uint)(len / 3));
				SBSHA.__Global.HashSHA1(ref c, d, len / 3, (uint)(len - len / 3));
				Assert.Equal(Hex(SHA1.Create().ComputeHash(d)), Hex(SBUtils.__Global.DigestToBinary160(SBSHA.__Global.FinalizeSHA1(ref c))));
				Assert.Equal(Hex(MD5.Create().ComputeHash(d)), Hex(SBUtils.__Global.DigestToBinary128(SBMD.__Global.HashMD5(d))));
				Assert.Equal(Hex(SHA256.Create().ComputeHash(d)), Hex(SBUtils.__Global.StructureToByteArray(SBSHA2.__Global.HashSHA256(d, 0, (uint)len))));
				Assert.Equal(Hex(SHA512.Create().ComputeHash(d)), Hex(SBUtils.__Global.StructureToByteArray(SBSHA2.__Global.HashSHA512(d, 0, (uint)len))));
				Assert.Equal(Hex(SHA384.Create().ComputeHash(d)), Hex(SBUtils.__Global.StructureToByteArray(SBSHA2.__Global.HashSHA384(d, 0, (uint)len))));
				Assert.Equal(Hex(new RIPEMD160Managed().ComputeHash(d)), Hex(SBUtils.__Global.DigestToBinary160(SBRIPEMD.__Global.HashRMD160(d, (uint)len))));
			}
			var abc = Encoding.ASCII.GetBytes("abc");
			Assert.Equal("23097d223405d8228642a477bda255b32aadbce4bda0b3f7e36c9da7", Hex(SBUtils.__Global.StructureToByteArray(SBSHA2.__Global.HashSHA224(abc, 0, 3))));
			Assert.Equal("da853b0d3f88d99b30283a69e6ded6bb", Hex(SBUtils.__Global.StructureToByteArray(SBMD.__Global.HashMD2(abc, 0, 3))));
		}

		[Fact]
		public void CopiedContextContinuesOnItsOwn()
		{
			var first = Encoding.ASCII.GetBytes(new string('a', 70));
			var c = new SBSHA2.TSHA256Context();
			SBSHA2.__Global.InitializeSHA256(ref c);
			SBSHA2.__Global.HashSHA256(ref c, first, 0, (uint)first.Length);
			var copy = c;
			copy.Buffer = (byte[])c.Buffer.Clone();
			SBSHA2.__Global.HashSHA256(ref c, first, 0, 1);
			var whole = new byte[71];
			Array.Copy(first, whole, 70);
			whole[70] = first[0];
			Assert.Equal(Hex(SHA256.Create().ComputeHash(whole)), Hex(SBUtils.__Global.StructureToByteArray(SBSHA2.__Global.FinalizeSHA256(ref c))));
			Assert.Equal(Hex(SHA256.Create().ComputeHash(first)), Hex(SBUtils.__Global.StructureToByteArray(SBSHA2.__Global.FinalizeSHA256(ref copy))));
		}
	}
}
