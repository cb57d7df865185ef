/*
 * Diffie-Hellman operations plugged into the built-in public-key framework, which allows
 * encryption but refuses signing. Both directions follow the same order of calls: Init checks the
 * key material and empties FSpool, each Update appends bytes to FSpool, and Final performs one
 * LMModPower call and passes the result to WriteToOutput. Encryption takes DH_G as the base, while
 * decryption takes DH_PEER_Y. Both use DH_P as the modulus, and the exponent is FSpool when it is
 * non-empty and DH_X otherwise. The nested MetaClass is a singleton that creates instances and
 * answers name, description and support queries for algorithm 29703.
 */
using SBCryptoProv;
using SBCryptoProvBuiltIn;
using SBMath;
using SBUtils;
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
namespace SBCryptoProvBuiltInPKI
{
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElBuiltInDHPublicKeyCrypto : TElBuiltInPublicKeyCrypto
	{
		/// <summary>
		/// Accumulates the bytes passed to EncryptUpdate or DecryptUpdate. It is emptied by both
		/// Init methods and by Reset, and if it is non-empty at Final it replaces DH_X as the
		/// exponent.
		/// </summary>
		private byte[] FSpool;

		protected override bool GetSupportsEncryption()
		{
			return true;
		}

		protected override bool GetSupportsSigning()
		{
			return false;
		}

		protected override void SetKeyMaterial(TElCustomCryptoKey Material)
		{
			// Only key material whose Algorithm is 29703 is accepted, which is the same value
			// IsAlgorithmSupported(int) recognises.
			if (Material.Algorithm != 29703)
			{
				throw new EElBuiltInCryptoProviderError("Bad key material");
			}
			FKeyMaterial = Material;
		}

		protected override void WriteToOutput(byte[] Buffer, int Index, int Size)
		{
			base.WriteToOutput(Buffer, Index, Size);
		}

		protected override void Reset()
		{
			base.Reset();
			SBUtils.__Global.SetLength(ref FSpool, 0);
		}

		/// <summary>
		/// None of the constructors store their argument, so an instance made from an OID, an
		/// algorithm number or nothing at all behaves the same.
		/// </summary>
		public TElBuiltInDHPublicKeyCrypto(byte[] OID)
		{
		}

		public TElBuiltInDHPublicKeyCrypto(int Alg)
		{
		}

		public TElBuiltInDHPublicKeyCrypto()
		{
		}

		public override void EncryptInit()
		{
			if (FKeyMaterial == null)
			{
				throw new EElBuiltInCryptoProviderError("Bad key material");
			}
			// Encryption requires public key material; DecryptInit requires secret material
			// instead.
			if (!FKeyMaterial.IsPublic)
			{
				throw new EElBuiltInCryptoProviderError("Bad key material");
			}
			SBUtils.__Global.SetLength(ref FSpool, 0);
		}

		public override void EncryptUpdate(byte[] Buffer, int Index, int Size)
		{
			// Treats a null spool as empty and appends to its end. For example, a 4-byte spool
			// updated with Size 3 grows to 7 bytes, and the new bytes land at positions 4 to 6.
			int num = ((FSpool == null) ? 0 : FSpool.Length);
			SBUtils.__Global.SetLength(ref FSpool, num + Size);
			SBUtils.__Global.Move(Buffer, Index, FSpool, num, Size);
		}

		public override void EncryptFinal()
		{
			TLInt b = default(TLInt);
			TLInt d = default(TLInt);
			TLInt n = default(TLInt);
			TLInt r = default(TLInt);
			byte[] output = null;
			SBMath.__Global.LCreate(out b);
			SBMath.__Global.LCreate(out d);
			SBMath.__Global.LCreate(out n);
			SBMath.__Global.LCreate(out r);
			try
			{
				// A missing property falls back to EmptyBuffer, which is converted with length 0.
				byte[] keyProp = KeyMaterial.GetKeyProp((byte[])SBCryptoProv.__Global.SB_KEYPROP_DH_G, SBUtils.__Global.EmptyBuffer);
				byte[] keyProp2 = KeyMaterial.GetKeyProp((byte[])SBCryptoProv.__Global.SB_KEYPROP_DH_X, SBUtils.__Global.EmptyBuffer);
				byte[] keyProp3 = KeyMaterial.GetKeyProp((byte[])SBCryptoProv.__Global.SB_KEYPROP_DH_P, SBUtils.__Global.EmptyBuffer);
				SBUtils.__Global.PointerToLInt(ref b, keyProp, (keyProp != null) ? keyProp.Length : 0);
				// Bytes spooled through EncryptUpdate take priority over the stored DH_X as the
				// exponent.
				if (((FSpool == null) ? 0 : FSpool.Length) != 0)
				{
					SBUtils.__Global.PointerToLInt(ref d, FSpool, (FSpool != null) ? FSpool.Length : 0);
				}
				else
				{
					SBUtils.__Global.PointerToLInt(ref d, keyProp2, (keyProp2 != null) ? keyProp2.Length : 0);
				}
				SBUtils.__Global.PointerToLInt(ref n, keyProp3, (keyProp3 != null) ? keyProp3.Length : 0);
				// DH_G is passed as b, the chosen exponent as d and DH_P as n. The result comes
				// back in r.
				SBMath.__Global.LMModPower(b, d, n, ref r, null, null, false);
				// The buffer is sized at four bytes per unit of r.Length, so 32 units give 128
				// bytes. LIntToPointer receives num by ref, and the value it leaves there is the
				// count passed to WriteToOutput.
				int num = r.Length * 4;
				SBUtils.__Global.SetLength(ref output, num);
				SBUtils.__Global.LIntToPointer(r, ref output, ref num);
				WriteToOutput(output, 0, num);
			}
			finally
			{
				SBMath.__Global.LDestroy(ref b);
				SBMath.__Global.LDestroy(ref d);
				SBMath.__Global.LDestroy(ref n);
				SBMath.__Global.LDestroy(ref r);
			}
		}

		public override void DecryptInit()
		{
			if (FKeyMaterial == null)
			{
				throw new EElBuiltInCryptoProviderError("Bad key material");
			}
			if (!FKeyMaterial.IsSecret)
			{
				throw new EElBuiltInCryptoProviderError("Bad key material");
			}
			SBUtils.__Global.SetLength(ref FSpool, 0);
		}

		public override void DecryptUpdate(byte[] Buffer, int Index, int Size)
		{
			int num = ((FSpool == null) ? 0 : FSpool.Length);
			SBUtils.__Global.SetLength(ref FSpool, num + Size);
			SBUtils.__Global.Move(Buffer, Index, FSpool, num, Size);
		}

		public override void DecryptFinal()
		{
			TLInt b = default(TLInt);
			TLInt d = default(TLInt);
			TLInt n = default(TLInt);
			TLInt r = default(TLInt);
			byte[] output = null;
			SBMath.__Global.LCreate(out b);
			SBMath.__Global.LCreate(out d);
			SBMath.__Global.LCreate(out n);
			SBMath.__Global.LCreate(out r);
			try
			{
				byte[] keyProp = KeyMaterial.GetKeyProp((byte[])SBCryptoProv.__Global.SB_KEYPROP_DH_P, SBUtils.__Global.EmptyBuffer);
				// For decryption the base is the peer's DH_PEER_Y and the modulus is DH_P. DH_X is
				// fetched only when nothing was spooled.
				byte[] keyProp2 = KeyMaterial.GetKeyProp((byte[])SBCryptoProv.__Global.SB_KEYPROP_DH_PEER_Y, SBUtils.__Global.EmptyBuffer);
				SBUtils.__Global.PointerToLInt(ref b, keyProp2, (keyProp2 != null) ? keyProp2.Length : 0);
				if (((FSpool == null) ? 0 : FSpool.Length) != 0)
				{
					SBUtils.__Global.PointerToLInt(ref d, FSpool, (FSpool != null) ? FSpool.Length : 0);
				}
				else
				{
					byte[] keyProp3 = KeyMaterial.GetKeyProp((byte[])SBCryptoProv.__Global.SB_KEYPROP_DH_X, SBUtils.__Global.EmptyBuffer);
					SBUtils.__Global.PointerToLInt(ref d, keyProp3, (keyProp3 != null) ? keyProp3.Length : 0);
				}
				SBUtils.__Global.PointerToLInt(ref n, keyProp, (keyProp != null) ? keyProp.Length : 0);
				SBMath.__Global.LMModPower(b, d, n, ref r, null, null, false);
				int num = r.Length * 4;
				SBUtils.__Global.SetLength(ref output, num);
				SBUtils.__Global.LIntToPointer(r, ref output, ref num);
				WriteToOutput(output, 0, num);
			}
			finally
			{
				SBMath.__Global.LDestroy(ref b);
				SBMath.__Global.LDestroy(ref d);
				SBMath.__Global.LDestroy(ref n);
				SBMath.__Global.LDestroy(ref r);
			}
		}

		public override long EstimateOutputSize(byte[] InBuffer, long InIndex, long InSize, TSBBuiltInPublicKeyOperation Operation)
		{
			// The output size is the key's bit length divided by 8, so 2048 bits give 256 bytes.
			// Sign and verify fail before the algorithm check. For encrypt and decrypt, any InSize
			// over that size is rejected, and every other accepted operation returns the same
			// size.
			int num = KeyMaterial.Bits >> 3;
			switch (Operation)
			{
			case TSBBuiltInPublicKeyOperation.pkoVerify:
			case TSBBuiltInPublicKeyOperation.pkoSign:
				throw new EElBuiltInCryptoProviderError("Not a signing algorithm");
			}
			if (KeyMaterial.Algorithm != 29703)
			{
				throw new EElBuiltInCryptoProviderError("Bad key material");
			}
			switch (Operation)
			{
			case TSBBuiltInPublicKeyOperation.pkoEncrypt:
			case TSBBuiltInPublicKeyOperation.pkoDecrypt:
				if (InSize > num)
				{
					throw new EElBuiltInCryptoProviderError("Input too long");
				}
				break;
			}
			return num;
		}

		public override TElBuiltInPublicKeyCrypto.MetaClass GetMetaClass()
		{
			// Every instance returns the one shared MetaClass, so all class-level queries go
			// through it.
			return MetaClass.instance;
		}

		/// <summary>
		/// These static helpers simply delegate to the MetaClass singleton.
		/// </summary>
		new protected static string GetDescription()
		{
			return MetaClass.instance.GetDescription();
		}

		protected static string GetName()
		{
			return MetaClass.instance.GetName();
		}

		protected static bool IsAlgorithmSupported(byte[] OID)
		{
			return MetaClass.instance.IsAlgorithmSupported(OID);
		}

		protected static bool IsAlgorithmSupported(int Alg)
		{
			return MetaClass.instance.IsAlgorithmSupported(Alg);
		}

		[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
		public new class MetaClass : TElBuiltInPublicKeyCrypto.MetaClass
		{
			internal static readonly MetaClass instance;

			protected internal MetaClass()
			{
			}

			public static MetaClass Instance => instance;

			public override Type ActualType => typeof(TElBuiltInDHPublicKeyCrypto);

			static MetaClass()
			{
				// The singleton is created once, when the nested class is first used.
				instance = new MetaClass();
			}

			/// <summary>
			/// Factory overloads that mirror the three constructors, none of which keep their
			/// argument.
			/// </summary>
			public override object @new()
			{
				return new TElBuiltInDHPublicKeyCrypto();
			}

			public override object @new(int Alg)
			{
				return new TElBuiltInDHPublicKeyCrypto(Alg);
			}

			public override object @new(byte[] OID)
			{
				return new TElBuiltInDHPublicKeyCrypto(OID);
			}

			protected internal override string GetDescription()
			{
				return "Implements Diffie-Hellman key exchange algorithm";
			}

			protected internal override string GetName()
			{
				return "DH";
			}

			/// <summary>
			/// Lookup by OID never matches, so this algorithm can only be selected by its integer
			/// identifier 29703.
			/// </summary>
			protected internal override bool IsAlgorithmSupported(byte[] OID)
			{
				return false;
			}

			protected internal override bool IsAlgorithmSupported(int Alg)
			{
				return Alg == 29703;
			}
		}
	}
}
