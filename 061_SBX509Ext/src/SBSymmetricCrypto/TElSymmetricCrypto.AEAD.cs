using System;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Modes;
using Org.BouncyCastle.Crypto.Parameters;

namespace SBSymmetricCrypto
{
	public partial class TElSymmetricCrypto
	{
		protected internal byte[] FNonce = SBUtils.__Global.EmptyArray();
		protected internal int FTagSize = 16;

		/// <summary>
		/// The AEAD cipher of cmGCM (AES, Camellia) and cmChaCha20Poly1305 objects, keyed from
		/// KeyMaterial and Nonce (GCM over the BouncyCastle engines).
		/// </summary>
		protected virtual IAeadCipher CreateAEADCipher(bool Encrypt, byte[] AAD, int AADIndex, int AADSize)
		{
			IAeadCipher c;
			if (FMode == TSBSymmetricCryptoMode.cmChaCha20Poly1305)
				c = new ChaCha20Poly1305();
			else if (FAlgID == 0x7019 || FAlgID == 0x701A || FAlgID == 0x701B)
				c = new GcmBlockCipher(new CamelliaEngine());
			else if (FAlgID == SBConstants.__Global.SB_ALGORITHM_CNT_AES128 || FAlgID == SBConstants.__Global.SB_ALGORITHM_CNT_AES192 || FAlgID == SBConstants.__Global.SB_ALGORITHM_CNT_AES256)
				c = new GcmBlockCipher(new AesEngine());
			else
				throw new EElSymmetricCryptoError(String.Format("No AEAD mode for algorithm {0}", FAlgID));
			c.Init(Encrypt, new AeadParameters(new KeyParameter(FKeyMaterial.Key), FTagSize * 8, FNonce, SBUtils.__Global.CloneArray(AAD, AADIndex, AADSize)));
			return c;
		}

		/// <summary>
		/// Encrypts InBuffer and appends the tag (TagSize bytes), authenticating AAD as well.
		/// With OutSize too small for the result, only OutSize is set to the size needed.
		/// </summary>
		public void EncryptAEAD(byte[] AAD, int AADIndex, int AADSize, byte[] InBuffer, int InIndex, int InSize, ref byte[] OutBuffer, int OutIndex, ref int OutSize)
		{
			if (OutSize < InSize + FTagSize || OutBuffer == null || OutBuffer.Length < OutIndex + InSize + FTagSize)
			{
				OutSize = InSize + FTagSize;
				return;
			}
			IAeadCipher c = CreateAEADCipher(true, AAD, AADIndex, AADSize);
			int n = c.ProcessBytes(InBuffer, InIndex, InSize, OutBuffer, OutIndex);
			OutSize = n + c.DoFinal(OutBuffer, OutIndex + n);
		}

		/// <summary>
		/// Decrypts InBuffer (ciphertext and its tag) and checks the tag over it and AAD; a wrong
		/// tag gives OutSize -1. With OutSize too small, only OutSize is set to the size needed.
		/// </summary>
		public void DecryptAEAD(byte[] AAD, int AADIndex, int AADSize, byte[] InBuffer, int InIndex, int InSize, ref byte[] OutBuffer, int OutIndex, ref int OutSize)
		{
			int Needed = Math.Max(InSize - FTagSize, 0);
			if (OutSize < Needed || OutBuffer == null || OutBuffer.Length < OutIndex + Needed || InSize < FTagSize)
			{
				OutSize = InSize < FTagSize ? -1 : Needed;
				return;
			}
			IAeadCipher c = CreateAEADCipher(false, AAD, AADIndex, AADSize);
			byte[] Tmp = new byte[c.GetOutputSize(InSize)];
			try
			{
				int n = c.ProcessBytes(InBuffer, InIndex, InSize, Tmp, 0);
				n += c.DoFinal(Tmp, n);
				SBUtils.__Global.SBMove(Tmp, 0, OutBuffer, OutIndex, n);
				OutSize = n;
			}
			catch (InvalidCipherTextException)
			{
				OutSize = -1;
			}
		}

		public byte[] Nonce
		{
			get { return SBUtils.__Global.CloneArray(FNonce); }
			set { FNonce = SBUtils.__Global.CloneArray(value); }
		}

		/// <summary>The size of the AEAD tag in bytes (16).</summary>
		public int TagSize
		{
			get { return FTagSize; }
			set { FTagSize = value; }
		}
	}
}
