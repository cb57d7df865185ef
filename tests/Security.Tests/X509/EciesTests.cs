using System;
using System.Text;
using SBECIESCrypto;
using SBPublicKeyCrypto;
using SBUtils;
using Xunit;

namespace Security.Tests.X509
{
	/// <summary>ECIES (SBECIESCrypto): encryption to an EC public key, decryption with its secret.</summary>
	public class EciesTests
	{
		static readonly byte[] Secret = Encoding.ASCII.GetBytes("sealed with ECIES for one EC key");

		static byte[] Run(TElECIESCrypto Crypto, bool Encrypt, byte[] Data)
		{
			byte[] Out = null;
			int Size = 0;
			if (Encrypt) Crypto.Encrypt(Data, 0, Data.Length, ref Out, 0, ref Size); else Crypto.Decrypt(Data, 0, Data.Length, ref Out, 0, ref Size);
			Out = new byte[Size];
			if (Encrypt) Crypto.Encrypt(Data, 0, Data.Length, ref Out, 0, ref Size); else Crypto.Decrypt(Data, 0, Data.Length, ref Out, 0, ref Size);
			Array.Resize(ref Out, Size);
			return Out;
		}

		static TElECKeyMaterial Key(int Curve)
		{
			TElECKeyMaterial K = new TElECKeyMaterial { Curve = Curve };
			K.Generate();
			return K;
		}

		[Fact]
		public void Message_for_a_public_key_opens_with_its_secret_only_and_unchanged()
		{
			foreach (int[] Algs in new[] { new[] { 25101, 28677, 28929, 29441 }, new[] { 25102, 28675, 28932, 29443 }, new[] { 25103, 28679, 28934, 29445 } })
			{
				TElECKeyMaterial Recipient = Key(Algs[0]);
				TElECKeyMaterial Public = new TElECKeyMaterial { Curve = Algs[0] };
				Public.Q = Recipient.Q;
				TElECIESCrypto Enc = new TElECIESCrypto { KeyMaterial = Public, EncryptionAlgorithm = Algs[1], HashAlgorithm = Algs[2], MACAlgorithm = Algs[3] };
				byte[] Sealed = Run(Enc, true, Secret);
				Assert.NotEqual(Sealed, Run(Enc, true, Secret));
				TElECIESCrypto Dec = new TElECIESCrypto { KeyMaterial = Recipient, EncryptionAlgorithm = Algs[1], HashAlgorithm = Algs[2], MACAlgorithm = Algs[3] };
				Assert.Equal(Secret, Run(Dec, false, Sealed));
				// a changed byte of the ciphertext, or another key, fails the MAC
				Sealed[Sealed.Length - 40] ^= 1;
				Assert.Equal("Wrong MAC value", Assert.Throws<ESecureBlackboxError>(() => Run(Dec, false, Sealed)).Message);
				Sealed[Sealed.Length - 40] ^= 1;
				Dec.KeyMaterial = Key(Algs[0]);
				Assert.Throws<ESecureBlackboxError>(() => Run(Dec, false, Sealed));
			}
			Assert.Equal("Unsupported encryption algorithm 28676", Assert.Throws<ESecureBlackboxError>(() => Run(new TElECIESCrypto { KeyMaterial = Key(25101), EncryptionAlgorithm = 28676 }, true, Secret)).Message);
			Assert.Equal("Key material is not set", Assert.Throws<ESecureBlackboxError>(() => Run(new TElECIESCrypto(), true, Secret)).Message);
		}
	}
}
