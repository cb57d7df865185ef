using System;
using System.Security.Cryptography;
using System.Text;
using SBJSON;
using SBCryptoProv;

namespace SBJWCrypto
{
	/// <summary>
	/// JSON members of JWKs (RFC 7517, 7518), base64url values, and the password-protected JWK
	/// form: a JWE with PBES2 key wrapping and AES-CBC-HMAC content encryption (RFC 7518
	/// sections 4.8 and 5.2, RFC 7517 section 7).
	/// </summary>
	internal static partial class __Global
	{
		internal static readonly string[] SKeyUseValues = { "", "sig", "enc" };
		internal static readonly string[] SKeyTypeValues = { "", "EC", "RSA", "oct" };
		internal static readonly string[] SECCurveValues = { "", "P-256", "P-384", "P-521" };
		internal static readonly int[] ECCurveBits = { 0, 256, 384, 521 };
		internal static readonly string[] SSignAlgorithmValues = { "", "HS256", "HS384", "HS512", "RS256", "ES256", "ES384", "ES512" };
		internal static readonly string[] SKeyAlgorithmValues = { "", "RSA-OAEP", "A128KW", "A192KW", "A256KW", "ECDH-ES+A128KW", "ECDH-ES+A192KW", "ECDH-ES+A256KW" };

		static int Find(string[] Values, string Value)
		{
			for (int i = 1; i < Values.Length; i++)
				if (string.Equals(Values[i], Value, StringComparison.Ordinal))
					return i;
			return 0;
		}

		internal static TSBJWKeyType ParseKeyType(string Value) { return (TSBJWKeyType)Find(SKeyTypeValues, Value); }

		internal static TSBJWKeyAlgorithm ParseKeyAlgorithm(string Value) { return (TSBJWKeyAlgorithm)Find(SKeyAlgorithmValues, Value); }

		internal static TSBJWSignAlgorithm ParseSignAlgorithm(string Value) { return (TSBJWSignAlgorithm)Find(SSignAlgorithmValues, Value); }

		/// <summary>
		/// The entity as a JSON object; anything else is refused (and freed when FreeOnError).
		/// </summary>
		internal static TElJsonObject GetJSONObject(TElJsonEntity Entity, bool FreeOnError)
		{
			TElJsonObject Result = Entity as TElJsonObject;
			if (Result == null)
			{
				if (FreeOnError && (Entity != null))
					Entity.Dispose();
				throw new EElJWCryptoError("Invalid key information");
			}
			return Result;
		}

		internal static string GetJSONValue(TElJsonObject JSON, string Name)
		{
			if (!JSON.ValueExists(Name))
				throw new EElJWCryptoError(String.Format("Value \"{0}\" must not be empty", Name));
			return JSON.GetStringValue(Name);
		}

		internal static string GetJSONValueIfExists(TElJsonObject JSON, string Name, string Default)
		{
			return JSON.ValueExists(Name) ? JSON.GetStringValue(Name) : Default;
		}

		internal static byte[] GetJSONByteArrayUrl(TElJsonObject JSON, string Name, bool Required)
		{
			if (!JSON.ValueExists(Name))
			{
				if (Required)
					throw new EElJWCryptoError(String.Format("Value \"{0}\" must not be empty", Name));
				return new byte[0];
			}
			return Base64UrlDecode(JSON.GetStringValue(Name));
		}

		/// <summary>
		/// A big-endian unsigned integer member (RSA values).
		/// </summary>
		internal static byte[] GetJSONByteArrayUrlInt(TElJsonObject JSON, string Name, bool Required)
		{
			return GetJSONByteArrayUrl(JSON, Name, Required);
		}

		internal static void SaveStringToJSON(TElJsonObject JSON, string Name, string Value)
		{
			if (!string.IsNullOrEmpty(Value))
				JSON.SetStringValue(Name, Value);
		}

		internal static void SaveByteArrayUrlToJSON(TElJsonObject JSON, string Name, byte[] Value)
		{
			if ((Value != null) && (Value.Length > 0))
				JSON.SetStringValue(Name, Base64UrlEncode(Value));
		}

		/// <summary>
		/// Writes an unsigned integer in its fewest octets (RFC 7518 section 6.3).
		/// </summary>
		internal static void SaveByteArrayUrlIntToJSON(TElJsonObject JSON, string Name, byte[] Value)
		{
			int i = 0;
			while ((Value != null) && (i < Value.Length - 1) && (Value[i] == 0))
				i++;
			SaveByteArrayUrlToJSON(JSON, Name, (Value == null) ? null : SBUtils.__Global.CloneArray(Value, i, Value.Length - i));
		}

		internal static string Base64UrlEncode(byte[] Value)
		{
			return Convert.ToBase64String(Value).TrimEnd('=').Replace('+', '-').Replace('/', '_');
		}

		internal static byte[] Base64UrlDecode(string Value)
		{
			string s = Value.Replace('-', '+').Replace('_', '/');
			try
			{
				return Convert.FromBase64String(s + new string('=', (4 - s.Length % 4) % 4));
			}
			catch (FormatException)
			{
				throw new EElJWCryptoError("Invalid key information");
			}
		}

		/// <summary>
		/// Whether Value is a JOSE compact serialization: base64url parts joined by dots, three
		/// for a JWS and five for a JWE.
		/// </summary>
		internal static TJWCompactSerialization IsCompactSerialized(string Value)
		{
			string[] parts = (Value ?? "").Trim().Split('.');
			if ((parts.Length != 3) && (parts.Length != 5))
				return TJWCompactSerialization.cstNone;
			foreach (string p in parts)
				foreach (char c in p)
					if (!(char.IsLetterOrDigit(c) && (c < 128)) && (c != '-') && (c != '_'))
						return TJWCompactSerialization.cstNone;
			return (TJWCompactSerialization)parts.Length;
		}

		const int PBES2Iterations = 4096;

		/// <summary>
		/// Encrypts Text (a JWK) under Password: PBES2-HS256+A128KW, A128CBC-HS256.
		/// </summary>
		internal static string JWEncrypt(string Text, string Password, TElCustomCryptoProviderManager CPM)
		{
			byte[] salt = new byte[16], cek = new byte[32], iv = new byte[16];
			SBRandom.__Global.SBRndGenerate(ref salt, salt.Length);
			SBRandom.__Global.SBRndGenerate(ref cek, cek.Length);
			SBRandom.__Global.SBRndGenerate(ref iv, iv.Length);
			string header = "{\"alg\":\"PBES2-HS256+A128KW\",\"p2s\":\"" + Base64UrlEncode(salt) + "\",\"p2c\":" + PBES2Iterations +
				",\"enc\":\"A128CBC-HS256\",\"cty\":\"jwk+json\"}";
			string aad = Base64UrlEncode(Encoding.UTF8.GetBytes(header));
			byte[] kek = PBES2Key("PBES2-HS256+A128KW", Password, salt, PBES2Iterations);
			byte[] cipher, tag;
			CbcHmacEncrypt(cek, iv, Encoding.UTF8.GetBytes(Text), Encoding.ASCII.GetBytes(aad), out cipher, out tag);
			return aad + "." + Base64UrlEncode(AesKeyWrap(kek, cek)) + "." + Base64UrlEncode(iv) + "." + Base64UrlEncode(cipher) + "." + Base64UrlEncode(tag);
		}

		/// <summary>
		/// The JWK in a JWE made with a PBES2 password (HS256+A128KW, HS384+A192KW or
		/// HS512+A256KW) and A128CBC-HS256, A192CBC-HS384 or A256CBC-HS512; a wrong password or a
		/// changed JWE is refused.
		/// </summary>
		internal static TElJsonObject JWDecrypt(string Value, string Password, TElCustomCryptoProviderManager CPM)
		{
			string[] parts = Value.Trim().Split('.');
			TElJsonObject header = GetJSONObject(TElJsonEntity.Read(Encoding.UTF8.GetString(Base64UrlDecode(parts[0]))), true);
			try
			{
				string alg = GetJSONValue(header, "alg");
				string enc = GetJSONValue(header, "enc");
				if (!alg.StartsWith("PBES2-HS") || !enc.Contains("CBC-HS"))
					throw new EElJWCryptoError("Unsupported key format");
				byte[] salt = GetJSONByteArrayUrl(header, "p2s", true);
				int count = (int)header.GetIntegerValue("p2c", 0);
				if (count <= 0)
					throw new EElJWCryptoError("Invalid key information");
				byte[] cek = AesKeyUnwrap(PBES2Key(alg, Password, salt, count), Base64UrlDecode(parts[1]));
				if ((cek == null) || (cek.Length != int.Parse(enc.Substring(1, 3)) / 4))
					throw new EElJWCryptoError("Invalid password or key information");
				byte[] text = CbcHmacDecrypt(cek, Base64UrlDecode(parts[2]), Base64UrlDecode(parts[3]), Encoding.ASCII.GetBytes(parts[0]), Base64UrlDecode(parts[4]));
				return GetJSONObject(TElJsonEntity.Read(Encoding.UTF8.GetString(text)), true);
			}
			finally
			{
				header.Dispose();
			}
		}

		static HMAC NewHmac(int Bits, byte[] Key)
		{
			if (Bits == 512) return new HMACSHA512(Key);
			if (Bits == 384) return new HMACSHA384(Key);
			return new HMACSHA256(Key);
		}

		/// PBKDF2 over HMAC-SHA-2 with the salt input alg || 0 || p2s (RFC 7518 section 4.8.1.1).
		static byte[] PBES2Key(string Alg, string Password, byte[] Salt, int Count)
		{
			int bits = int.Parse(Alg.Substring(8, 3));
			int keyLen = bits / 16;
			byte[] algBytes = Encoding.UTF8.GetBytes(Alg);
			byte[] s = new byte[algBytes.Length + 1 + Salt.Length + 4];
			Array.Copy(algBytes, s, algBytes.Length);
			Array.Copy(Salt, 0, s, algBytes.Length + 1, Salt.Length);
			s[s.Length - 1] = 1; // block 1: one block is enough for up to 256-bit keys
			using (HMAC h = NewHmac(bits, Encoding.UTF8.GetBytes(Password ?? "")))
			{
				byte[] u = h.ComputeHash(s), t = (byte[])u.Clone();
				for (int i = 1; i < Count; i++)
				{
					u = h.ComputeHash(u);
					for (int j = 0; j < t.Length; j++)
						t[j] ^= u[j];
				}
				return SBUtils.__Global.CloneArray(t, 0, keyLen);
			}
		}

		static ICryptoTransform Aes(byte[] Key, byte[] IV, CipherMode Mode, PaddingMode Padding, bool Encrypt)
		{
			Aes a = System.Security.Cryptography.Aes.Create();
			a.Key = Key;
			a.Mode = Mode;
			a.Padding = Padding;
			if (IV != null)
				a.IV = IV;
			return Encrypt ? a.CreateEncryptor() : a.CreateDecryptor();
		}

		static readonly byte[] KeyWrapIV = { 0xA6, 0xA6, 0xA6, 0xA6, 0xA6, 0xA6, 0xA6, 0xA6 };

		/// AES key wrap (RFC 3394).
		static byte[] AesKeyWrap(byte[] Kek, byte[] Key)
		{
			int n = Key.Length / 8;
			byte[] a = (byte[])KeyWrapIV.Clone(), r = (byte[])Key.Clone(), b = new byte[16];
			using (ICryptoTransform t = Aes(Kek, null, CipherMode.ECB, PaddingMode.None, true))
				for (int j = 0; j < 6; j++)
					for (int i = 0; i < n; i++)
					{
						Array.Copy(a, b, 8);
						Array.Copy(r, i * 8, b, 8, 8);
						b = t.TransformFinalBlock(b, 0, 16);
						Array.Copy(b, a, 8);
						long step = n * j + i + 1;
						for (int k = 0; k < 8; k++)
							a[7 - k] ^= (byte)(step >> (8 * k));
						Array.Copy(b, 8, r, i * 8, 8);
					}
			return SBUtils.__Global.SBConcatArrays(a, r);
		}

		/// AES key unwrap (RFC 3394); null when the integrity check fails.
		static byte[] AesKeyUnwrap(byte[] Kek, byte[] Wrapped)
		{
			int n = Wrapped.Length / 8 - 1;
			if ((n < 1) || (Wrapped.Length % 8 != 0))
				return null;
			byte[] a = SBUtils.__Global.CloneArray(Wrapped, 0, 8), r = SBUtils.__Global.CloneArray(Wrapped, 8, n * 8), b = new byte[16];
			using (ICryptoTransform t = Aes(Kek, null, CipherMode.ECB, PaddingMode.None, false))
				for (int j = 5; j >= 0; j--)
					for (int i = n - 1; i >= 0; i--)
					{
						long step = n * j + i + 1;
						for (int k = 0; k < 8; k++)
							a[7 - k] ^= (byte)(step >> (8 * k));
						Array.Copy(a, b, 8);
						Array.Copy(r, i * 8, b, 8, 8);
						b = t.TransformFinalBlock(b, 0, 16);
						Array.Copy(b, a, 8);
						Array.Copy(b, 8, r, i * 8, 8);
					}
			return SBUtils.__Global.CompareContent(a, KeyWrapIV) ? r : null;
		}

		/// The AES-CBC-HMAC tag: HMAC of AAD || IV || ciphertext || AL, its first half.
		static byte[] CbcHmacTag(byte[] MacKey, byte[] IV, byte[] Cipher, byte[] Aad)
		{
			byte[] al = new byte[8];
			long bits = (long)Aad.Length * 8;
			for (int k = 0; k < 8; k++)
				al[7 - k] = (byte)(bits >> (8 * k));
			using (HMAC h = NewHmac(MacKey.Length * 16, MacKey))
				return SBUtils.__Global.CloneArray(h.ComputeHash(SBUtils.__Global.SBConcatArrays(SBUtils.__Global.SBConcatArrays(Aad, IV), SBUtils.__Global.SBConcatArrays(Cipher, al))), 0, MacKey.Length);
		}

		static void CbcHmacEncrypt(byte[] Cek, byte[] IV, byte[] Text, byte[] Aad, out byte[] Cipher, out byte[] Tag)
		{
			int half = Cek.Length / 2;
			using (ICryptoTransform t = Aes(SBUtils.__Global.CloneArray(Cek, half, half), IV, CipherMode.CBC, PaddingMode.PKCS7, true))
				Cipher = t.TransformFinalBlock(Text, 0, Text.Length);
			Tag = CbcHmacTag(SBUtils.__Global.CloneArray(Cek, 0, half), IV, Cipher, Aad);
		}

		static byte[] CbcHmacDecrypt(byte[] Cek, byte[] IV, byte[] Cipher, byte[] Aad, byte[] Tag)
		{
			int half = Cek.Length / 2;
			if (!SBUtils.__Global.CompareContent(CbcHmacTag(SBUtils.__Global.CloneArray(Cek, 0, half), IV, Cipher, Aad), Tag))
				throw new EElJWCryptoError("Invalid password or key information");
			using (ICryptoTransform t = Aes(SBUtils.__Global.CloneArray(Cek, half, half), IV, CipherMode.CBC, PaddingMode.PKCS7, false))
				return t.TransformFinalBlock(Cipher, 0, Cipher.Length);
		}
	}
}
