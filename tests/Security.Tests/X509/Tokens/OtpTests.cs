using System;
using System.Text;
using SBOTPCommon;
using Xunit;

namespace Security.Tests.X509.Tokens
{
	/// <summary>
	/// HOTP and TOTP passwords against the test vectors of RFC 4226 (appendix D) and RFC 6238
	/// (appendix B).
	/// </summary>
	public class OtpTests
	{
		static readonly byte[] Seed20 = Encoding.ASCII.GetBytes("12345678901234567890");

		[Fact]
		public void HotpGivesTheRfc4226Passwords()
		{
			var gen = new TElHOTPPasswordGenerator(Seed20, 6);
			string[] expected = { "755224", "287082", "359152", "969429", "338314", "254676", "287922", "162583", "399871", "520489" };
			for (int i = 0; i < expected.Length; i++)
				Assert.Equal(expected[i], gen.GeneratePassword(i));
		}

		[Theory]
		[InlineData(0x7301, "12345678901234567890", 59L, "94287082")]
		[InlineData(0x7301, "12345678901234567890", 1111111109L, "07081804")]
		[InlineData(0x7303, "12345678901234567890123456789012", 1111111111L, "67062674")]
		[InlineData(0x7303, "12345678901234567890123456789012", 1234567890L, "91819424")]
		[InlineData(0x7305, "1234567890123456789012345678901234567890123456789012345678901234", 59L, "90693936")]
		[InlineData(0x7305, "1234567890123456789012345678901234567890123456789012345678901234", 2000000000L, "38618901")]
		[InlineData(0x7303, "12345678901234567890123456789012", 20000000000L, "77737706")]
		public void TotpGivesTheRfc6238Passwords(int Algorithm, string Seed, long UnixTime, string Expected)
		{
			var gen = new TElTOTPPasswordGenerator(Encoding.ASCII.GetBytes(Seed), 8);
			gen.HashAlgorithm = Algorithm;
			Assert.Equal(Expected, gen.GeneratePassword(new DateTime(1970, 1, 1).AddSeconds(UnixTime)));
		}

		[Fact]
		public void GeneratorsRefuseBadInput()
		{
			Assert.Equal("Counter value is incorrect", Assert.Throws<EElOTPError>(() => new TElHOTPPasswordGenerator(Seed20, 6).GeneratePassword(-1)).Message);
			Assert.Equal("Key secret is not set", Assert.Throws<EElOTPError>(() => new TElHOTPPasswordGenerator(new byte[0], 6).GeneratePassword(1)).Message);
			Assert.Equal("Hashed data is too long", Assert.Throws<EElOTPError>(() => new TElHOTPPasswordGenerator(Seed20, 6).GeneratePassword(new byte[9])).Message);
			var totp = new TElTOTPPasswordGenerator(Seed20, 6);
			totp.HashAlgorithm = 0x7302; // HMAC-SHA224: not a TOTP algorithm
			Assert.Equal("Algorithm is not supported", Assert.Throws<EElOTPError>(() => totp.GeneratePassword(DateTime.Now)).Message);
		}
	}
}
