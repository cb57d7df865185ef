using System;
using System.Security.Cryptography;
using SBJWCrypto;
using SBPublicKeyCrypto;
using SBUtils;
using Xunit;

namespace Security.Tests.X509.Tokens
{
	/// <summary>
	/// JSON Web Keys and key sets (RFC 7517): loading, key materials, and keys kept under a
	/// password as a PBES2 JWE (RFC 7518).
	/// </summary>
	public class JwkTests
	{
		static string B64U(byte[] b) { return Convert.ToBase64String(b).TrimEnd('=').Replace('+', '-').Replace('/', '_'); }

		const string HmacKey = "AyM1SysPpbyDfgZld3umj1qzKObwVMkoqQ-EstJQLr_T-1qS0gZH75aKtMN3Yj0iPS4hcgUuTwjAzZr1Z9CAow";

		[Fact]
		public void KeySetLoadsKeysAndHandsThemToKeyMaterials()
		{
			using (RSA rsa = new RSACryptoServiceProvider(2048))
			{
				RSAParameters p = rsa.ExportParameters(false);
				string json = "{\"keys\":[{\"kty\":\"oct\",\"kid\":\"hmac\",\"use\":\"sig\",\"alg\":\"HS256\",\"k\":\"" + HmacKey + "\"}," +
					"{\"kty\":\"RSA\",\"kid\":\"2011-04-29\",\"use\":\"sig\",\"alg\":\"RS256\",\"n\":\"" + B64U(p.Modulus) + "\",\"e\":\"" + B64U(p.Exponent) + "\"}]}";
				var set = new TElJWKeySet(null);
				set.LoadFromString(json, "", TSBJWKeyUse.jwuseUnknown);
				Assert.Equal(2, set.Count);

				TElJWKey key = set.GetBetterKey("", TSBJWKeyUse.jwuseSignature, TSBJWKeyType.jwkRSA, 0, 0);
				Assert.Equal("2011-04-29", key.KeyID);
				Assert.Equal(2048, key.Bits);
				Assert.Equal(TSBJWSignAlgorithm.jwsalRS256, key.GetSignAlgorithm());
				var km = new TElRSAKeyMaterial();
				key.SaveToKeyMaterial(km, true);
				Assert.Equal(p.Modulus, km.PublicModulus);
				Assert.False(km.SecretKey);

				TElJWKey hmac = set.GetBetterKey("hmac", TSBJWKeyUse.jwuseUnknown, TSBJWKeyType.jwkUnknown, 0, 0);
				Assert.Equal(TSBJWKeyType.jwkOctetSequence, hmac.KeyType);
				Assert.Contains("\"k\":\"" + HmacKey + "\"", set.SaveToJSON(false, false).GetText());
			}
		}

		[Fact]
		public void GeneratedP521KeySignsWithES512()
		{
			var key = new TElJWKey(null);
			key.Generate(TSBJWKeyType.jwkEllipticCurve, 521);
			Assert.Equal(TSBJWSignAlgorithm.jwsalES512, key.GetSignAlgorithm());
		}

		// Made with another JOSE implementation: an octet key under "Thus from my lips, by yours,
		// my sin is purged." with PBES2-HS512+A256KW and A256CBC-HS512.
		const string ForeignJwe = "eyJhbGciOiJQQkVTMi1IUzUxMitBMjU2S1ciLCJlbmMiOiJBMjU2Q0JDLUhTNTEyIiwicDJjIjoyMDQ4LCJjdHkiOiJqd2sranNvbiIsInAycyI6IjJvZ0FWZWc4OUNuQnJ6UFBLRllDS1EifQ." +
			"7QhGwW_u1IgzQ014bOPVWUrxxWCqXgb1ig_zvkDmtg2VO3h1PoHz_COlg85gd-v6lqo0lOGEmn4lDHXq7bAv3_57jX27NuFL.pfVxynZOP4WomcWY18leEg." +
			"lcdWbfNqV5BVYPecTro1SCdhP4Erko82b4wNsRkBVpGTPs6GYRY_8CiM4urU0eFsyfbMscLLL5mhiLaYX5mxIJ5NAsOf14g59ACnB7gSYNELF6q6jKDVFzCSX_FMKcw4." +
			"ztaZT1CZFKlfyy-koncavTXGebc2IZvyJEBTPJjaMpI";

		[Fact]
		public void PasswordProtectedKeysRoundTripAndReadForeignOnes()
		{
			var key = new TElJWKey(null);
			key.LoadFromString("{\"kty\":\"oct\",\"kid\":\"mine\",\"k\":\"" + HmacKey + "\"}", "", TSBJWKeyUse.jwuseUnknown, TSBJWKeyType.jwkUnknown);
			string jwe = key.SaveToString("s3cret", false, false);
			Assert.Equal(5, jwe.Split('.').Length);
			var back = new TElJWKey(null);
			back.LoadFromString(jwe, "s3cret", TSBJWKeyUse.jwuseUnknown, TSBJWKeyType.jwkUnknown);
			Assert.Equal("mine", back.KeyID);
			Assert.Equal(key.SaveToString("", false, true), back.SaveToString("", false, true));

			Assert.Throws<EElJWCryptoError>(() => new TElJWKey(null).LoadFromString(jwe, "other", TSBJWKeyUse.jwuseUnknown, TSBJWKeyType.jwkUnknown));
			string[] parts = jwe.Split('.');
			parts[3] = (parts[3][0] == 'A' ? "B" : "A") + parts[3].Substring(1);
			Assert.Throws<EElJWCryptoError>(() => new TElJWKey(null).LoadFromString(string.Join(".", parts), "s3cret", TSBJWKeyUse.jwuseUnknown, TSBJWKeyType.jwkUnknown));

			var foreign = new TElJWKey(null);
			foreign.LoadFromString(ForeignJwe, "Thus from my lips, by yours, my sin is purged.", TSBJWKeyUse.jwuseUnknown, TSBJWKeyType.jwkUnknown);
			Assert.Equal("pw-test", foreign.KeyID);
			Assert.Equal(TSBJWKeyAlgorithm.jwkalA128KW, foreign.GetKeyAlgorithm());
			Assert.Contains("\"k\":\"GawgguFyGrWKav7AX4VKUg\"", foreign.SaveToString("", false, true));
		}

		[Fact]
		public void UnsupportedOrIncompleteKeysAreRefusedAndPrivateKeysStayBehindTheLicenceCheck()
		{
			Assert.Throws<EElJWCryptoError>(() => new TElJWKey(null).LoadFromString("{\"kty\":\"RSA\",\"e\":\"AQAB\"}", "", TSBJWKeyUse.jwuseUnknown, TSBJWKeyType.jwkUnknown));
			Assert.Throws<EElJWCryptoError>(() => new TElJWKey(null).LoadFromString("{\"kty\":\"RSA\",\"n\":\"AQAB\",\"e\":\"AQAB\",\"oth\":[]}", "", TSBJWKeyUse.jwuseUnknown, TSBJWKeyType.jwkUnknown));
			using (RSA rsa = RSA.Create())
			{
				RSAParameters p = rsa.ExportParameters(true);
				var key = new TElJWKey(null);
				key.LoadFromString("{\"kty\":\"RSA\",\"n\":\"" + B64U(p.Modulus) + "\",\"e\":\"" + B64U(p.Exponent) + "\",\"d\":\"" + B64U(p.D) + "\",\"p\":\"" + B64U(p.P) +
					"\",\"q\":\"" + B64U(p.Q) + "\",\"dp\":\"" + B64U(p.DP) + "\",\"dq\":\"" + B64U(p.DQ) + "\",\"qi\":\"" + B64U(p.InverseQ) + "\"}", "", TSBJWKeyUse.jwuseUnknown, TSBJWKeyType.jwkRSA);
				Assert.Throws<EElLicenseError>(() => key.SaveToKeyMaterial(new TElRSAKeyMaterial(), false));
			}
		}
	}
}
