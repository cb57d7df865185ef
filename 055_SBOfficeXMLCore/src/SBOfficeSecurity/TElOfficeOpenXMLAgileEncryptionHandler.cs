using System;
using System.Collections;
using System.ComponentModel;
using System.IO;
using SBUtils;
using SBOffice;
using SBOfficeCommon;
using SBOfficeXMLCore;
using SBXMLCore;

namespace SBOfficeSecurity
{
	/// <summary>
	/// Agile encryption of Open XML packages (MS-OFFCRYPTO 2.3.4.10-2.3.4.15, EncryptionInfo 4.4):
	/// a random secret key encrypts the package in 4096-byte segments with AES-CBC, the key
	/// encryptors keep that key encrypted for each user, and an HMAC guards the encrypted package.
	/// </summary>
	[ToolboxItem(true)]
	public class TElOfficeOpenXMLAgileEncryptionHandler : TElOfficeOpenXMLCustomEncryptionHandler
	{
		private static readonly byte[] HmacKeyBlockKey = { 0x5F, 0xB2, 0xAD, 0x01, 0x0C, 0xB9, 0xE1, 0xF6 };
		private static readonly byte[] HmacValueBlockKey = { 0xA0, 0x67, 0x7F, 0x02, 0xB2, 0x2C, 0x84, 0x33 };
		private const int SegmentSize = 4096;

		private int FEncryptionAlgorithm;
		private int FHashAlgorithm;
		private byte[] FKeyDataSalt;
		private byte[] FEncryptionKey;
		private byte[] FEncryptedHmacKey;
		private byte[] FEncryptedHmacValue;
		private ArrayList FKeyEncryptors = new ArrayList();

		internal static string HashAlgorithmToString(int Algorithm)
		{
			switch (Algorithm)
			{
				case 28929: return "SHA1";
				case 28932: return "SHA256";
				case 28933: return "SHA384";
				default: return "SHA512";
			}
		}

		internal static int StringToHashAlgorithm(string Name)
		{
			switch (Name)
			{
				case "SHA1": return 28929;
				case "SHA256": return 28932;
				case "SHA384": return 28933;
				case "SHA512": return 28934;
			}
			throw new EElOfficeSecurityError(733448, "Invalid hash algorithm");
		}

		/// <summary>Data cut to Size bytes, or filled up to it with Pad.</summary>
		internal static byte[] FixSize(byte[] Data, int Size, byte Pad)
		{
			byte[] Result = new byte[Size];
			for (int I = 0; I < Size; I++)
				Result[I] = I < Data.Length ? Data[I] : Pad;
			return Result;
		}

		internal byte[] Hash(int Algorithm, params byte[][] Parts)
		{
			SBHashFunction.TElHashFunction H = new SBHashFunction.TElHashFunction(Algorithm, (SBCryptoProv.TElCPParameters)null, FCryptoProviderManager, null);
			try
			{
				foreach (byte[] Part in Parts)
					H.Update(Part, 0, Part.Length);
				return H.Finish();
			}
			finally
			{
				object Obj = H;
				SBUtils.__Global.FreeAndNil(ref Obj);
			}
		}

		/// <summary>AES-CBC under Key (its length picks AES-128/192/256); input is zero-padded to whole blocks.</summary>
		internal byte[] Crypt(bool Encrypt, byte[] Key, byte[] IV, byte[] Data)
		{
			int Alg = Key.Length == 16 ? 28677 : (Key.Length == 24 ? 28678 : 28679);
			SBSymmetricCrypto.TElSymmetricKeyMaterial KeyMaterial = new SBSymmetricCrypto.TElSymmetricKeyMaterial(FCryptoProviderManager, null);
			SBSymmetricCrypto.TElAESSymmetricCrypto Crypto = new SBSymmetricCrypto.TElAESSymmetricCrypto(Alg, SBSymmetricCrypto.TSBSymmetricCryptoMode.cmCBC, FCryptoProviderManager, null);
			try
			{
				KeyMaterial.Key = Key;
				KeyMaterial.IV = FixSize(IV, 16, 0x36);
				Crypto.KeyMaterial = KeyMaterial;
				Crypto.Padding = SBSymmetricCrypto.TSBSymmetricCipherPadding.cpNone;
				byte[] Input = FixSize(Data, (Data.Length + 15) / 16 * 16, 0);
				byte[] Output = new byte[Input.Length];
				int OutLen = Output.Length;
				if (Encrypt)
				{
					Crypto.InitializeEncryption();
					Crypto.EncryptUpdate(Input, 0, Input.Length, ref Output, 0, ref OutLen);
				}
				else
				{
					Crypto.InitializeDecryption();
					Crypto.DecryptUpdate(Input, 0, Input.Length, ref Output, 0, ref OutLen);
				}
				return Output;
			}
			finally
			{
				object Obj = Crypto;
				SBUtils.__Global.FreeAndNil(ref Obj);
				Obj = KeyMaterial;
				SBUtils.__Global.FreeAndNil(ref Obj);
			}
		}

		private System.Security.Cryptography.HMAC CreateHMAC(byte[] Key)
		{
			switch (FHashAlgorithm)
			{
				case 28929: return new System.Security.Cryptography.HMACSHA1(Key);
				case 28932: return new System.Security.Cryptography.HMACSHA256(Key);
				case 28933: return new System.Security.Cryptography.HMACSHA384(Key);
				default: return new System.Security.Cryptography.HMACSHA512(Key);
			}
		}

		private byte[] SegmentIV(uint Index)
		{
			byte[] B = new byte[4];
			SBOfficeBinaryCore.__Global.UInt32ToBuffer(ref B, 0, Index);
			return Hash(FHashAlgorithm, FKeyDataSalt, B);
		}

		/// <summary>A new secret key and key-data salt, unless the document already has them.</summary>
		private void GenerateEncryptionKey()
		{
			if (FEncryptionKey.Length > 0)
				return;
			FEncryptionKey = new byte[KeyBits / 8];
			FKeyDataSalt = new byte[16];
			SBRandom.__Global.SBRndGenerate(ref FEncryptionKey, FEncryptionKey.Length);
			SBRandom.__Global.SBRndGenerate(ref FKeyDataSalt, 16);
		}

		/// <summary>The secret key from the first key encryptor that accepts its user's credentials.</summary>
		private byte[] GetEncryptionKey()
		{
			if (FEncryptionKey.Length > 0)
				return FEncryptionKey;
			foreach (TElOfficeOpenXMLKeyEncryptor KeyEncryptor in FKeyEncryptors)
			{
				byte[] Key = KeyEncryptor.DecryptEncryptionKey();
				if (Key != null)
					return FEncryptionKey = Key;
			}
			return null;
		}

		protected internal override bool IsEncryptionVersionSupported(TSBOfficeVersion Version, TSBOfficeDocumentFormat DocumentFormat)
		{
			return DocumentFormat == TSBOfficeDocumentFormat.OpenXML && Version.Major == 4 && Version.Minor == 4;
		}

		protected internal override TElOfficeCustomSecurityHandler NewInstance()
		{
			return new TElOfficeOpenXMLAgileEncryptionHandler();
		}

		protected internal override TSBOfficeVersion GetEncryptionVersionInfo()
		{
			TSBOfficeVersion Version = new TSBOfficeVersion();
			Version.Major = 4;
			Version.Minor = 4;
			return Version;
		}

		protected internal override void WriteEncryptionTransformInfo(Stream Stream)
		{
			SBOfficeBinaryCore.TElOfficeEncryptionTransformInfo TransformInfo = new SBOfficeBinaryCore.TElOfficeEncryptionTransformInfo();
			try
			{
				TransformInfo.EncryptionName = "AES-" + KeyBits;
				TransformInfo.EncryptionBlockSize = 16;
				TransformInfo.CipherMode = 1;
				TransformInfo.SaveToStream(Stream);
			}
			finally
			{
				TransformInfo.Free();
			}
		}

		/// <summary>The EncryptionInfo body after its version: the reserved 0x40 and the XML descriptor.</summary>
		protected internal override void LoadFromStream(Stream Stream)
		{
			Reset();
			byte[] Reserved = new byte[4];
			if (__Global.ReadFull(Stream, Reserved, 4) != 4 || Reserved[0] != 0x40)
				throw new EElOfficeSecurityError(733446, "Invalid EncryptionHeader flags");
			TElXMLDOMDocument Doc = new TElXMLDOMDocument();
			TElOfficeXMLEncryption Info = new TElOfficeXMLEncryption();
			try
			{
				Doc.LoadFromStream(Stream);
				Info.LoadFromXML(Doc.DocumentElement);
				if (Info.KeyData.CipherAlgorithm != "AES" || Info.KeyData.CipherChaining != "ChainingModeCBC")
					throw new EElOfficeSecurityError(733447, "Invalid encryption algorithm");
				if (Info.KeyData.KeyBits != 128 && Info.KeyData.KeyBits != 192 && Info.KeyData.KeyBits != 256)
					throw new EElOfficeSecurityError(733449, "Invalid encryption algorithm key size");
				FEncryptionAlgorithm = 28677 + (Info.KeyData.KeyBits - 128) / 64;
				FHashAlgorithm = StringToHashAlgorithm(Info.KeyData.HashAlgorithm);
				FKeyDataSalt = Info.KeyData.SaltValue;
				FEncryptedHmacKey = Info.DataIntegrity.EncryptedHmacKey;
				FEncryptedHmacValue = Info.DataIntegrity.EncryptedHmacValue;
				for (int I = 0; I < Info.KeyEncryptors.Count; I++)
					if (Info.KeyEncryptors[I] is TElOfficeXMLPasswordKeyEncryptor)
					{
						TElOfficeOpenXMLPasswordKeyEncryptor KeyEncryptor = new TElOfficeOpenXMLPasswordKeyEncryptor(this);
						KeyEncryptor.LoadFromXMLKeyEncryptor(Info.KeyEncryptors[I]);
						FKeyEncryptors.Add(KeyEncryptor);
					}
			}
			finally
			{
				Info.Free();
				Doc.Free();
			}
		}

		protected internal override void SaveToStream(Stream Stream)
		{
			GenerateEncryptionKey();
			TElXMLDOMDocument Doc = new TElXMLDOMDocument();
			TElOfficeXMLEncryption Info = new TElOfficeXMLEncryption();
			try
			{
				Info.KeyData.SaltSize = FKeyDataSalt.Length;
				Info.KeyData.BlockSize = 16;
				Info.KeyData.KeyBits = KeyBits;
				Info.KeyData.HashSize = Hash(FHashAlgorithm).Length;
				Info.KeyData.CipherAlgorithm = "AES";
				Info.KeyData.CipherChaining = "ChainingModeCBC";
				Info.KeyData.HashAlgorithm = HashAlgorithmToString(FHashAlgorithm);
				Info.KeyData.SaltValue = FKeyDataSalt;
				Info.DataIntegrity.EncryptedHmacKey = FEncryptedHmacKey;
				Info.DataIntegrity.EncryptedHmacValue = FEncryptedHmacValue;
				foreach (TElOfficeOpenXMLKeyEncryptor KeyEncryptor in FKeyEncryptors)
				{
					KeyEncryptor.EncryptEncryptionKey(FEncryptionKey);
					Info.KeyEncryptors.Add(KeyEncryptor.CreateXMLKeyEncryptor());
				}
				Doc.AppendChild(Info.SaveToXML(Doc));
				Stream.Write(new byte[] { 0x40, 0, 0, 0 }, 0, 4);
				Doc.SaveToStream(Stream);
			}
			finally
			{
				Info.Free();
				Doc.Free();
			}
		}

		/// <summary>EncryptedPackage: the plain size, then each 4096-byte segment under its own IV; the HMAC covers all of it.</summary>
		protected internal override void EncryptStream(Stream Source, Stream Dest)
		{
			GenerateEncryptionKey();
			byte[] HmacKey = new byte[Hash(FHashAlgorithm).Length];
			SBRandom.__Global.SBRndGenerate(ref HmacKey, HmacKey.Length);
			using (System.Security.Cryptography.HMAC Mac = CreateHMAC(HmacKey))
			{
				byte[] Size = new byte[8];
				SBOfficeBinaryCore.__Global.Int64ToBuffer(ref Size, 0, Source.Length - Source.Position);
				Dest.Write(Size, 0, 8);
				Mac.TransformBlock(Size, 0, 8, null, 0);
				byte[] Buffer = new byte[SegmentSize];
				int Got;
				for (uint I = 0; (Got = __Global.ReadFull(Source, Buffer, SegmentSize)) > 0; I++)
				{
					byte[] Plain = Got == SegmentSize ? Buffer : FixSize(Buffer, Got, 0);
					byte[] Cipher = Crypt(true, FEncryptionKey, SegmentIV(I), Plain);
					Dest.Write(Cipher, 0, Cipher.Length);
					Mac.TransformBlock(Cipher, 0, Cipher.Length, null, 0);
				}
				Mac.TransformFinalBlock(new byte[0], 0, 0);
				FEncryptedHmacKey = Crypt(true, FEncryptionKey, Hash(FHashAlgorithm, FKeyDataSalt, HmacKeyBlockKey), HmacKey);
				FEncryptedHmacValue = Crypt(true, FEncryptionKey, Hash(FHashAlgorithm, FKeyDataSalt, HmacValueBlockKey), Mac.Hash);
			}
		}

		protected internal override void DecryptStream(Stream Source, Stream Dest)
		{
			if (!IsPasswordValid())
				throw new EElOfficeSecurityError(733444, "Invalid password");
			byte[] Size = new byte[8];
			if (__Global.ReadFull(Source, Size, 8) != 8)
				throw new EElOfficeSecurityError(733461, "Failed to read data size from EncryptedPackage");
			long Left = SBOfficeBinaryCore.__Global.BufferToInt64(Size, 0);
			if (Source.Length - Source.Position < Left)
				throw new EElOfficeSecurityError(733445, "Invalid EncryptedPackage stream size value");
			byte[] Buffer = new byte[SegmentSize];
			for (uint I = 0; Left > 0; I++)
			{
				int Got = __Global.ReadFull(Source, Buffer, SegmentSize);
				byte[] Plain = Crypt(false, FEncryptionKey, SegmentIV(I), FixSize(Buffer, Got, 0));
				int N = (int)Math.Min(Left, Plain.Length);
				Dest.Write(Plain, 0, N);
				Left -= N;
			}
		}

		public TElOfficeOpenXMLAgileEncryptionHandler(TSBComponentBase Owner) : base(Owner)
		{
			Reset();
		}

		public TElOfficeOpenXMLAgileEncryptionHandler() : this((TSBComponentBase)null)
		{
		}

		public override string GetName()
		{
			return "Open XML Agile Encryption";
		}

		public override void Reset()
		{
			FEncryptionAlgorithm = 28679;
			FHashAlgorithm = 28934;
			FKeyDataSalt = SBUtils.__Global.EmptyArray();
			FEncryptionKey = SBUtils.__Global.EmptyArray();
			FEncryptedHmacKey = SBUtils.__Global.EmptyArray();
			FEncryptedHmacValue = SBUtils.__Global.EmptyArray();
			FKeyEncryptors.Clear();
		}

		/// <summary>True when a key encryptor accepts its password and yields the secret key.</summary>
		public bool IsPasswordValid()
		{
			if (FKeyDataSalt.Length == 0)
				throw new EElOfficeSecurityError(733196, "Document is not encrypted");
			return GetEncryptionKey() != null;
		}

		/// <summary>The password of the document's password key encryptor (one is added if there is none).</summary>
		public string Password
		{
			get
			{
				foreach (object KeyEncryptor in FKeyEncryptors)
					if (KeyEncryptor is TElOfficeOpenXMLPasswordKeyEncryptor)
						return (KeyEncryptor as TElOfficeOpenXMLPasswordKeyEncryptor).Password;
				return "";
			}
			set
			{
				if ((value == null ? 0 : value.Length) <= 0)
					throw new EElOfficeSecurityError(733466, "Password is too short");
				if (value.Length > 255)
					throw new EElOfficeSecurityError(733467, "Password is too long");
				foreach (object KeyEncryptor in FKeyEncryptors)
					if (KeyEncryptor is TElOfficeOpenXMLPasswordKeyEncryptor)
					{
						(KeyEncryptor as TElOfficeOpenXMLPasswordKeyEncryptor).Password = value;
						return;
					}
				TElOfficeOpenXMLPasswordKeyEncryptor Added = new TElOfficeOpenXMLPasswordKeyEncryptor(this);
				Added.Password = value;
				FKeyEncryptors.Add(Added);
			}
		}

		/// <summary>AES-128 (28677), AES-192 (28678) or AES-256 (28679).</summary>
		public int EncryptionAlgorithm
		{
			get { return FEncryptionAlgorithm; }
			set
			{
				if (FEncryptionKey.Length > 0)
					throw new EElOfficeSecurityError(733463, "Cannot modify encryption handler properties (document already encrypted)");
				if (value != 28677 && value != 28678 && value != 28679)
					throw new EElOfficeSecurityError(733441, "Unsupported algorithm ({0})", value);
				FEncryptionAlgorithm = value;
			}
		}

		/// <summary>SHA-512 (28934) when encrypting; a loaded document's own otherwise.</summary>
		public int HashAlgorithm
		{
			get { return FHashAlgorithm; }
		}

		internal int KeyBits
		{
			get { return 128 + (FEncryptionAlgorithm - 28677) * 64; }
		}

		public new class MetaClass : TElOfficeOpenXMLCustomEncryptionHandler.MetaClass
		{
			internal static new readonly MetaClass fInstance = new MetaClass();

			public static new MetaClass Instance { get { return fInstance; } }

			public override Type ActualType { get { return typeof(TElOfficeOpenXMLAgileEncryptionHandler); } }

			public override object @new(TSBComponentBase Owner)
			{
				return new TElOfficeOpenXMLAgileEncryptionHandler(Owner);
			}

			public override object @new()
			{
				return new TElOfficeOpenXMLAgileEncryptionHandler();
			}
		}

		public override TElOfficeCustomSecurityHandler.MetaClass GetMetaClass()
		{
			return MetaClass.fInstance;
		}
	}
}
