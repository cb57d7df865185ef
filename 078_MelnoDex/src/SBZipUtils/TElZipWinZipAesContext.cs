using System;
using System.Security.Cryptography;
using SBUtils;

namespace SBZipUtils
{
	/// <summary>
	/// The AES encryption of WinZip (AE-1, AE-2): keys from PBKDF2-HMAC-SHA1 (1000 rounds) over
	/// the password and a salt, AES in CTR mode with a little-endian counter from 1, and a 10-byte
	/// HMAC-SHA1 of the encrypted data after it.
	/// </summary>
	public class TElZipWinZipAesContext : TSBDisposableBase
	{
		public const int AuthCodeSize = 10;
		protected ICryptoTransform FAes;
		protected HMACSHA1 FHmac;
		protected byte[] FCounter = new byte[16];
		protected byte[] FKeyStream = new byte[16];
		protected int FKeyStreamPos = 16;

		/// <summary>Salt bytes for a key of KeyBits: 8, 12 or 16.</summary>
		public static int SaltSize(uint KeyBits)
		{
			return (int)KeyBits / 16;
		}

		/// <summary>Derives the keys; returns the 2-byte password verifier.</summary>
		public byte[] Initialize(string Password, byte[] Salt, uint KeyBits)
		{
			int KeySize = (int)KeyBits / 8;
			byte[] Derived;
			using (Rfc2898DeriveBytes Kdf = new Rfc2898DeriveBytes(SBUtils.__Global.BytesOfString(Password), Salt, 1000))
				Derived = Kdf.GetBytes(2 * KeySize + 2);
			Aes A = Aes.Create();
			A.Mode = CipherMode.ECB;
			A.Padding = PaddingMode.None;
			FAes = A.CreateEncryptor(SBUtils.__Global.Copy(Derived, 0, KeySize), null);
			FHmac = new HMACSHA1(SBUtils.__Global.Copy(Derived, KeySize, KeySize));
			Array.Clear(FCounter, 0, 16);
			FKeyStreamPos = 16;
			return SBUtils.__Global.Copy(Derived, 2 * KeySize, 2);
		}

		/// <summary>En- or decrypts Size bytes in place; the HMAC always covers the encrypted form.</summary>
		public void Transform(byte[] Buffer, int Index, int Size, bool Encrypt)
		{
			if (!Encrypt)
				FHmac.TransformBlock(Buffer, Index, Size, null, 0);
			for (int i = Index; i < Index + Size; i++)
			{
				if (FKeyStreamPos == 16)
				{
					for (int k = 0; k < 16 && ++FCounter[k] == 0; k++)
					{
					}
					FAes.TransformBlock(FCounter, 0, 16, FKeyStream, 0);
					FKeyStreamPos = 0;
				}
				Buffer[i] ^= FKeyStream[FKeyStreamPos++];
			}
			if (Encrypt)
				FHmac.TransformBlock(Buffer, Index, Size, null, 0);
		}

		/// <summary>The authentication code of all the data transformed.</summary>
		public byte[] AuthCode()
		{
			FHmac.TransformFinalBlock(new byte[0], 0, 0);
			return SBUtils.__Global.Copy(FHmac.Hash, 0, AuthCodeSize);
		}
	}
}
