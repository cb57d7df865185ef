using System;
using Xunit;
using SBCMS;
using SBPublicKeyCrypto;
namespace Security.Tests.X509.Messages
{
	public class DebugTmp
	{
		[Fact]
		public void Dbg()
		{
			var M = CmsTests.NewMessage(System.Text.Encoding.ASCII.GetBytes("abc"));
			var S = M[M.AddSignature()];
			S.SigningOptions = 1 | 2 | 4 | 32;
			S.DigestAlgorithm = SBConstants.__Global.SB_ALGORITHM_DGST_SHA256;
			var Cert = Pki.Cert("signer");
			S.Sign(Cert, null);
			byte[] B = CmsTests.Save(M);
			var S2 = CmsTests.Open(B)[0];
			Console.WriteLine("alg " + SBStrUtils.__Global.OIDToStr(S2.FPKCS7Signer.DigestEncryptionAlgorithm) + " dig " + SBStrUtils.__Global.OIDToStr(S2.FPKCS7Signer.DigestAlgorithm));
			byte[] Plain = S2.FPKCS7Signer.AuthenticatedAttributesPlain;
			byte[] H = System.Security.Cryptography.SHA256.Create().ComputeHash(Plain);
			byte[] Sig = S2.FPKCS7Signer.EncryptedDigest;
			var F = new TElPublicKeyCryptoFactory(null);
			foreach (var C in new TElPublicKeyCrypto[] { F.CreateInstance(S2.FPKCS7Signer.DigestEncryptionAlgorithm), F.CreateInstance(0) })
			{
				Console.WriteLine("crypto " + (C == null ? "null" : C.GetType().Name));
				if (C == null) continue;
				C.KeyMaterial = Pki.Cert("signer", true).KeyMaterial;
				C.InputIsHash = true;
				C.HashAlgorithm = SBConstants.__Global.SB_ALGORITHM_DGST_SHA256;
				Console.WriteLine("verify " + C.VerifyDetached(H, 0, H.Length, Sig, 0, Sig.Length));
			}
			var KM = (TElRSAKeyMaterial)Pki.Cert("signer", false).KeyMaterial;
			byte[] M2 = KM.PublicModulus, E2 = KM.PublicExponent;
			Console.WriteLine("M " + M2.Length + " " + M2[0] + " E " + BitConverter.ToString(E2));
			byte[] D = SBRSA.__Global.ExtractSignedData(M2, E2, Sig);
			Console.WriteLine("data " + (D == null ? "null" : BitConverter.ToString(D)));
			Console.WriteLine("hash " + BitConverter.ToString(H));
			var x = new System.Security.Cryptography.X509Certificates.X509Certificate2(Pki.Bytes("signer.der"));
			Console.WriteLine(".net " + ((System.Security.Cryptography.RSACryptoServiceProvider)x.PublicKey.Key).VerifyHash(H, "2.16.840.1.101.3.4.2.1", Sig));
		}
	}
}
