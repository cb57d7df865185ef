using System;
using System.IO;
using System.Text;
using SBPGPEntities;
using SBPGPExceptions;
using SBPGPKeys;
using Xunit;

namespace Security.Tests.Pgp
{
	public class PGPKeysTests
	{
		[Fact]
		public void PolicyURLSubpacketIsSizedSavedLoadedAndAssigned()
		{
			TElPGPPolicyURLSignatureSubpacket P = new TElPGPPolicyURLSignatureSubpacket();
			P.URL = "https://example.org/pölicy";
			P.IsCritical = true;
			byte[] Buf = null;
			int Size = 0;
			P.SaveToBuffer(ref Buf, ref Size); // the first call only tells the size
			Assert.Null(Buf);
			Assert.Equal(Encoding.UTF8.GetByteCount(P.URL), Size);
			Buf = new byte[Size];
			P.SaveToBuffer(ref Buf, ref Size);
			TElPGPPolicyURLSignatureSubpacket Q = (TElPGPPolicyURLSignatureSubpacket)TElPGPSignatureSubpacket.CreateByType(26);
			Q.LoadFromBuffer(Buf, Size);
			Assert.Equal(P.URL, Q.URL);
			Assert.Equal(26, Q.PacketType);
			TElPGPPolicyURLSignatureSubpacket R = new TElPGPPolicyURLSignatureSubpacket();
			P.AssignTo(R);
			Assert.Equal(P.URL, R.URL);
			Assert.True(R.IsCritical);
			Assert.Throws<EElPGPInvalidTypeCastException>(() => R.Assign(new TElPGPSignatureSubpacket()));
			Assert.Throws<EElPGPInvalidTypeCastException>(() => P.AssignTo(new TElPGPSignatureSubpacket()));
		}

		[Fact]
		public void DigestHelpersHashTheFirstBytesWithThePGPAlgorithm()
		{
			byte[] Data = Encoding.ASCII.GetBytes("abcdef");
			Assert.Equal(32, SBPGPMD.__Global.MDGetDigestSize(8)); // PGP 8 = SHA-256
			Assert.Equal(20, SBPGPMD.__Global.MDGetDigestSize(2));
			byte[] Expected = System.Security.Cryptography.SHA256.Create().ComputeHash(Data, 0, 3);
			Assert.Equal(Expected, SBPGPMD.__Global.MDHash(8, Data, 3));
			SBHashFunction.TElHashFunction H = null;
			SBPGPMD.__Global.MDInitialize(ref H, 8);
			H.Update(Data, 0, 3);
			Assert.Equal(Expected, SBPGPMD.__Global.MDFinalize(ref H));
			Assert.Null(H);
		}

		[Fact]
		public void GpgKeysAreReadLinkedAndWrittenBackForGpg()
		{
			TElPGPKeyring Ring = new TElPGPKeyring();
			Ring.Load(GpgKeys.Stream(GpgKeys.RsaPublic + GpgKeys.DsaPublic), GpgKeys.Stream(GpgKeys.RsaSecret), true);
			Assert.Equal(2, Ring.PublicCount);
			Assert.Equal(1, Ring.SecretCount);
			TElPGPPublicKey Alice = Ring.get_PublicKeys(0);
			Assert.Equal(GpgKeys.RsaUser, Alice.get_UserIDs(0).Name);
			Assert.Equal("alice@example.org", Alice.get_UserIDs(0).EmailAddress);
			Assert.Equal(1, Alice.PublicKeyAlgorithm);
			Assert.Equal(2048, Alice.BitsInKey);
			Assert.Equal(1, Alice.SubkeyCount);
			Assert.True(Alice.get_Subkeys(0).IsEncryptionKey);
			Assert.Same(Ring.get_SecretKeys(0), Alice.SecretKey);
			Assert.Equal(17, Ring.get_PublicKeys(1).PublicKeyAlgorithm);
			// the self-signature names its signer: the key itself
			Assert.Equal(Alice.KeyID(), Alice.get_Signatures(0).SignerKeyID());
			Assert.Same(Alice.get_Subkeys(0), Ring.FindPublicKeyByFP(Alice.get_Subkeys(0).KeyFP()));
			Assert.Same(Alice, Ring.FindPublicKeyByID(Alice.get_Subkeys(0).KeyID()));

			TElPGPSecretKey Secret = Ring.get_SecretKeys(0);
			Assert.False(Secret.PassphraseValid());
			Secret.Passphrase = GpgKeys.Passphrase;
			Assert.True(Secret.PassphraseValid());

			MemoryStream Pub = new MemoryStream();
			Ring.Save(Pub, null, true);
			string Listed = GpgKeys.Gpg(GpgKeys.Home, Encoding.ASCII.GetString(Pub.ToArray()), "--with-colons", "--import-options", "show-only", "--import");
			Assert.Contains(SBPGPUtils.__Global.KeyID2Str(Alice.KeyID(), false), Listed);
			Assert.Contains("bob@example.org", Listed);
		}

		static SBHashFunction.TElHashFunction Hashed(int PGPHash, byte[] Data)
		{
			SBHashFunction.TElHashFunction H = new SBHashFunction.TElHashFunction(SBPGPUtils.__Global.TranslateMDAlgorithmFromPGP(PGPHash), (SBCryptoProv.TElCustomCryptoProvider)null);
			H.Update(Data, 0, Data.Length);
			return H;
		}

		/// <summary>
		/// 059's signatures over a hash the caller fed (SSH's exchange hash): made by the RSA and
		/// the DSA key, checked by gpg; gpg's own signature checked by the public key.
		/// </summary>
		[Fact]
		public void SignaturesOverAFedHashAreMadeForGpgAndGpgsAreVerified()
		{
			TElPGPKeyring Ring = new TElPGPKeyring();
			Ring.Load(GpgKeys.Stream(GpgKeys.RsaPublic + GpgKeys.DsaPublic), GpgKeys.Stream(GpgKeys.RsaSecret + GpgKeys.DsaSecret), true);
			Ring.SecretKeys[0].Passphrase = GpgKeys.Passphrase;
			byte[] Data = Encoding.ASCII.GetBytes("exchange hash stand-in");
			File.WriteAllBytes(Path.Combine(GpgKeys.Home, "data.bin"), Data);
			for (int i = 0; i < 2; i++)
			{
				TElPGPSignature Sig = new TElPGPSignature();
				Ring.SecretKeys[i].Sign(Hashed(8, Data), Sig, 0);
				Assert.True(Ring.PublicKeys[i].Verify(Hashed(8, Data), Sig));
				Assert.False(Ring.PublicKeys[i].Verify(Hashed(8, new byte[] { 1 }), Sig));
				Assert.False(Ring.PublicKeys[1 - i].Verify(Hashed(8, Data), Sig));
				using (FileStream F = File.Create(Path.Combine(GpgKeys.Home, "data.sig")))
					Sig.SaveToStream(F);
				GpgKeys.Gpg(GpgKeys.Home, null, "--verify", Path.Combine(GpgKeys.Home, "data.sig"), Path.Combine(GpgKeys.Home, "data.bin"));
			}
			TElPGPSignature Gpgs = new TElPGPSignature();
			Gpgs.LoadFromStream(GpgKeys.Stream(GpgKeys.Gpg(GpgKeys.Home, null, "--passphrase", GpgKeys.Passphrase, "--armor", "--local-user", "alice@example.org", "--detach-sign", "--output", "-", Path.Combine(GpgKeys.Home, "data.bin"))));
			Assert.True(Ring.PublicKeys[0].Verify(Hashed(Gpgs.HashAlgorithm, Data), Gpgs));
			Assert.False(Ring.PublicKeys[0].Verify(Hashed(Gpgs.HashAlgorithm, new byte[] { 1 }), Gpgs));
		}

		[Fact]
		public void KeyIDsPrintInFullOrShort()
		{
			byte[] ID = { 0x01, 0x23, 0x45, 0x67, 0x89, 0xAB, 0xCD, 0xEF };
			Assert.Equal("0123456789ABCDEF", SBPGPUtils.__Global.KeyID2Str(ID, false));
			Assert.Equal("89ABCDEF", SBPGPUtils.__Global.KeyID2Str(ID, true));
		}

		[Fact]
		public void DataThatIsNoKeyIsRefused()
		{
			Assert.Throws<EElPGPError>(() => new TElPGPPublicKey().LoadFromStream(GpgKeys.Stream("-----BEGIN PGP PUBLIC KEY BLOCK-----\n\nnot a key\n-----END PGP PUBLIC KEY BLOCK-----\n")));
			Assert.Throws<EElPGPError>(() => new TElPGPSignature().LoadFromStream(GpgKeys.Stream(GpgKeys.DsaPublic)));
			TElPGPKeyring Ring = new TElPGPKeyring();
			Ring.Load(GpgKeys.Stream(GpgKeys.DsaPublic), null, true);
			Assert.Null(Ring.FindPublicKeyByFP(new byte[20]));
		}
	}
}
