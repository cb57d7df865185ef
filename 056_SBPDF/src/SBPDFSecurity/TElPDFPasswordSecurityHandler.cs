using System;
using System.Security.Cryptography;
using System.Text;

using SBUtils;
using SBPDF;
using SBPDFCore;
using SBPDFUtils;

namespace SBPDFSecurity
{
	/// <summary>
	/// The standard (password) security handler, ISO 32000 7.6.4: revisions 2 to 4 (RC4 or AES-128
	/// keys made with MD5) and 6 (AES-256 keys made with SHA-2). The owner password opens the
	/// document with every right, the user password with the rights in Permissions.
	/// </summary>
	public class TElPDFPasswordSecurityHandler : TElPDFSecurityHandler
	{
		static readonly byte[] Pad = {
			0x28, 0xBF, 0x4E, 0x5E, 0x4E, 0x75, 0x8A, 0x41, 0x64, 0x00, 0x4E, 0x56, 0xFF, 0xFA, 0x01, 0x08,
			0x2E, 0x2E, 0x00, 0xB6, 0xD0, 0x68, 0x3E, 0x80, 0x2F, 0x0C, 0xA9, 0xFE, 0x64, 0x53, 0x69, 0x7A };

		protected internal string FOwnerPassword = "";
		protected internal string FUserPassword = "";
		protected internal TElPDFPermissions FPermissions = new TElPDFPermissions();
		protected internal int FRevision;
		protected internal int FP;
		protected internal byte[] FO, FU, FOE, FUE, FPerms;
		protected internal byte[] FKey;

		static TElPDFPasswordSecurityHandler()
		{
			SBPDF.__Global.RegisterSecurityHandler(TElPDFPasswordSecurityHandler.MetaClass.Instance);
		}

		public override string GetName()
		{
			return "Standard";
		}

		public override string GetDescription()
		{
			return "Password-based security handler";
		}

		protected internal override bool IsEncryptionHandler()
		{
			return true;
		}

		protected internal override bool IsEncryptionFormatSupported(string Format)
		{
			return Format == "Standard";
		}

		protected internal override byte[] GenerateEncryptionKey()
		{
			return SBUtils.__Global.CloneArray(FKey);
		}

		byte[] FirstID()
		{
			TElPDFArray ID = FDocument.GetDocumentID();
			return ID != null && ID.Count > 0 && ID[0] is TElPDFString ? SBUtils.__Global.BytesOfString((ID[0] as TElPDFString).Str) : SBUtils.__Global.EmptyArray();
		}

		static byte[] Padded(string Password)
		{
			byte[] p = Encoding.GetEncoding(28591).GetBytes(Password ?? "");
			byte[] Result = new byte[32];
			int n = Math.Min(p.Length, 32);
			Array.Copy(p, Result, n);
			Array.Copy(Pad, 0, Result, n, 32 - n);
			return Result;
		}

		static byte[] RC4(byte[] Key, byte[] Data)
		{
			byte[] S = new byte[256];
			for (int i = 0; i < 256; i++)
				S[i] = (byte)i;
			for (int i = 0, j = 0; i < 256; i++)
			{
				j = (j + S[i] + Key[i % Key.Length]) & 255;
				byte t = S[i]; S[i] = S[j]; S[j] = t;
			}
			byte[] Result = new byte[Data.Length];
			for (int k = 0, i = 0, j = 0; k < Data.Length; k++)
			{
				i = (i + 1) & 255;
				j = (j + S[i]) & 255;
				byte t = S[i]; S[i] = S[j]; S[j] = t;
				Result[k] = (byte)(Data[k] ^ S[(S[i] + S[j]) & 255]);
			}
			return Result;
		}

		static byte[] Cat(params byte[][] Parts)
		{
			return SBUtils.__Global.SBConcatMultipleArrays(Parts);
		}

		static byte[] Sub(byte[] A, int Start, int Count)
		{
			return SBUtils.__Global.CloneArray(A, Start, Count);
		}

		int KeyLength
		{
			get { return FRevision == 2 ? 5 : Math.Max(FFilterLength, 40) / 8; }
		}

		/// <summary>
		/// Algorithm 2: the file key of revisions 2 to 4 from the (padded) user password.
		/// </summary>
		byte[] ComputeKey(byte[] PaddedUser)
		{
			byte[] P = BitConverter.GetBytes(FP);
			byte[] Meta = FRevision >= 4 && !FEncryptMetadata ? new byte[] { 255, 255, 255, 255 } : SBUtils.__Global.EmptyArray();
			using (MD5 md5 = MD5.Create())
			{
				byte[] h = md5.ComputeHash(Cat(PaddedUser, FO, P, FirstID(), Meta));
				int n = KeyLength;
				if (FRevision >= 3)
					for (int i = 0; i < 50; i++)
						h = md5.ComputeHash(h, 0, n);
				return Sub(h, 0, n);
			}
		}

		/// <summary>
		/// Algorithm 3: the O entry from the owner password (the user password when it is empty).
		/// </summary>
		byte[] ComputeO(string Owner, string User)
		{
			byte[] Key = OwnerKey(string.IsNullOrEmpty(Owner) ? User : Owner);
			byte[] Result = RC4(Key, Padded(User));
			if (FRevision >= 3)
				for (int i = 1; i <= 19; i++)
					Result = RC4(XorKey(Key, i), Result);
			return Result;
		}

		byte[] OwnerKey(string Owner)
		{
			using (MD5 md5 = MD5.Create())
			{
				byte[] h = md5.ComputeHash(Padded(Owner));
				if (FRevision >= 3)
					for (int i = 0; i < 50; i++)
						h = md5.ComputeHash(h);
				return Sub(h, 0, KeyLength);
			}
		}

		static byte[] XorKey(byte[] Key, int V)
		{
			byte[] k = new byte[Key.Length];
			for (int j = 0; j < k.Length; j++)
				k[j] = (byte)(Key[j] ^ V);
			return k;
		}

		/// <summary>
		/// Algorithms 4 and 5: the U entry from the file key.
		/// </summary>
		byte[] ComputeU(byte[] Key)
		{
			if (FRevision == 2)
				return RC4(Key, Pad);
			byte[] h;
			using (MD5 md5 = MD5.Create())
				h = md5.ComputeHash(Cat(Pad, FirstID()));
			for (int i = 0; i <= 19; i++)
				h = RC4(XorKey(Key, i), h);
			return Cat(h, new byte[16]);
		}

		bool CheckUser(string User)
		{
			byte[] Key = ComputeKey(Padded(User));
			byte[] U = ComputeU(Key);
			int n = FRevision == 2 ? 32 : 16;
			if (FU == null || FU.Length < n || !SBUtils.__Global.CompareMem(U, 0, FU, 0, n))
				return false;
			FKey = Key;
			return true;
		}

		bool CheckOwner(string Owner)
		{
			byte[] Key = OwnerKey(Owner);
			byte[] User = FO;
			if (FRevision == 2)
				User = RC4(Key, User);
			else
				for (int i = 19; i >= 0; i--)
					User = RC4(XorKey(Key, i), User);
			// the padded user password is used as it is
			byte[] K = ComputeKey(User);
			byte[] U = ComputeU(K);
			int n = FRevision == 2 ? 32 : 16;
			if (FU == null || FU.Length < n || !SBUtils.__Global.CompareMem(U, 0, FU, 0, n))
				return false;
			FKey = K;
			return true;
		}

		/// <summary>
		/// Algorithm 2.B: the revision 6 hash of a password with a salt (and the U entry for the
		/// owner).
		/// </summary>
		static byte[] Hash6(byte[] Password, byte[] Salt, byte[] UData)
		{
			byte[] K;
			using (SHA256 sha = SHA256.Create())
				K = sha.ComputeHash(Cat(Password, Salt, UData));
			for (int Round = 0; ; Round++)
			{
				byte[] K1 = Cat(Password, K, UData);
				byte[] Block = new byte[K1.Length * 64];
				for (int i = 0; i < 64; i++)
					Array.Copy(K1, 0, Block, i * K1.Length, K1.Length);
				byte[] E;
				using (Aes aes = Aes.Create())
				{
					aes.Mode = CipherMode.CBC;
					aes.Padding = PaddingMode.None;
					aes.Key = Sub(K, 0, 16);
					aes.IV = Sub(K, 16, 16);
					using (ICryptoTransform t = aes.CreateEncryptor())
						E = t.TransformFinalBlock(Block, 0, Block.Length);
				}
				int Sum = 0;
				for (int i = 0; i < 16; i++)
					Sum += E[i];
				HashAlgorithm h = (Sum % 3) == 0 ? (HashAlgorithm)SHA256.Create() : (Sum % 3) == 1 ? (HashAlgorithm)SHA384.Create() : SHA512.Create();
				using (h)
					K = h.ComputeHash(E);
				if (Round >= 63 && E[E.Length - 1] <= Round - 31)
					break;
			}
			return Sub(K, 0, 32);
		}

		static byte[] Utf8Password(string Password)
		{
			byte[] p = Encoding.UTF8.GetBytes(Password ?? "");
			return p.Length > 127 ? Sub(p, 0, 127) : p;
		}

		static byte[] AES256(byte[] Key, byte[] Data, bool EncryptData, CipherMode Mode)
		{
			using (Aes aes = Aes.Create())
			{
				aes.Mode = Mode;
				aes.Padding = PaddingMode.None;
				aes.Key = Key;
				aes.IV = new byte[16];
				using (ICryptoTransform t = EncryptData ? aes.CreateEncryptor() : aes.CreateDecryptor())
					return t.TransformFinalBlock(Data, 0, Data.Length);
			}
		}

		bool Check6(string Password, bool Owner)
		{
			byte[] pw = Utf8Password(Password);
			byte[] Entry = Owner ? FO : FU;
			if (Entry == null || Entry.Length < 48 || (Owner ? FOE : FUE) == null)
				return false;
			byte[] UData = Owner ? Sub(FU, 0, 48) : SBUtils.__Global.EmptyArray();
			if (!SBUtils.__Global.CompareMem(Hash6(pw, Sub(Entry, 32, 8), UData), 0, Entry, 0, 32))
				return false;
			FKey = AES256(Hash6(pw, Sub(Entry, 40, 8), UData), Owner ? FOE : FUE, false, CipherMode.CBC);
			return true;
		}

		void Create6()
		{
			byte[] Salts = new byte[32];
			using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
			{
				FKey = new byte[32];
				rng.GetBytes(FKey);
				rng.GetBytes(Salts);
			}
			byte[] pu = Utf8Password(FUserPassword);
			FU = Cat(Hash6(pu, Sub(Salts, 0, 8), SBUtils.__Global.EmptyArray()), Sub(Salts, 0, 16));
			FUE = AES256(Hash6(pu, Sub(Salts, 8, 8), SBUtils.__Global.EmptyArray()), FKey, true, CipherMode.CBC);
			byte[] po = Utf8Password(string.IsNullOrEmpty(FOwnerPassword) ? FUserPassword : FOwnerPassword);
			FO = Cat(Hash6(po, Sub(Salts, 16, 8), FU), Sub(Salts, 16, 16));
			FOE = AES256(Hash6(po, Sub(Salts, 24, 8), FU), FKey, true, CipherMode.CBC);
			byte[] Perms = Cat(BitConverter.GetBytes(FP), new byte[] { 255, 255, 255, 255, (byte)(FEncryptMetadata ? 'T' : 'F'), (byte)'a', (byte)'d', (byte)'b', 0, 0, 0, 0 });
			FPerms = AES256(FKey, Perms, true, CipherMode.ECB);
		}

		/// <summary>
		/// The encryption entries are made from the passwords once the base has chosen V and the
		/// key length.
		/// </summary>
		protected internal override void InitializeEncryption(TElPDFFile F)
		{
			base.InitializeEncryption(F);
			FRevision = FFilterV == 5 ? 6 : FFilterV == 4 ? 4 : FFilterV == 2 ? 3 : 2;
			FP = unchecked((int)(FPermissions.Save(FRevision, false) | 0xFFFFF0C0u));
			if (FRevision == 6)
				Create6();
			else
			{
				FO = ComputeO(FOwnerPassword, FUserPassword);
				FKey = ComputeKey(Padded(FUserPassword));
				FU = ComputeU(FKey);
			}
		}

		protected internal override void SaveCustomEncryptionProps(TElPDFDictionary Dict)
		{
			SBPDFCore.__Global.AddIntObjectToDictionary(Dict, "V", FFilterV);
			if (FFilterV == 2 || FFilterV == 4 || FFilterV == 5)
				SBPDFCore.__Global.AddIntObjectToDictionary(Dict, "Length", FFilterLength);
			SBPDFCore.__Global.AddIntObjectToDictionary(Dict, "R", FRevision);
			SBPDFCore.__Global.AddIntObjectToDictionary(Dict, "P", FP);
			SBPDFCore.__Global.AddStringObjectToDictionary(Dict, "O", FO, TPDFStringEncoding.seHex);
			SBPDFCore.__Global.AddStringObjectToDictionary(Dict, "U", FU, TPDFStringEncoding.seHex);
			if (FRevision == 6)
			{
				SBPDFCore.__Global.AddStringObjectToDictionary(Dict, "OE", FOE, TPDFStringEncoding.seHex);
				SBPDFCore.__Global.AddStringObjectToDictionary(Dict, "UE", FUE, TPDFStringEncoding.seHex);
				SBPDFCore.__Global.AddStringObjectToDictionary(Dict, "Perms", FPerms, TPDFStringEncoding.seHex);
			}
			if (FRevision >= 4 && !FEncryptMetadata)
				SBPDFCore.__Global.AddBooleanObjectToDictionary(Dict, "EncryptMetadata", false);
		}

		protected internal override void LoadCustomEncryptionProps(TElPDFDictionary Dict)
		{
			FRevision = SBPDFCore.__Global.GetIntObjectFromDictionary(Dict, "R", 0, true);
			FP = SBPDFCore.__Global.GetIntObjectFromDictionary(Dict, "P", 0, true);
			FO = SBPDFCore.__Global.GetStringObjectFromDictionary(Dict, "O", true);
			FU = SBPDFCore.__Global.GetStringObjectFromDictionary(Dict, "U", true);
			FOE = SBPDFCore.__Global.GetStringObjectFromDictionary(Dict, "OE", false);
			FUE = SBPDFCore.__Global.GetStringObjectFromDictionary(Dict, "UE", false);
			FEncryptMetadata = SBPDFCore.__Global.GetBooleanObjectFromDictionary(Dict, "EncryptMetadata", true, false);
			if (FRevision < 2 || FRevision > 6 || FRevision == 5)
				throw new EElPDFSecurityHandlerError(721190, "Unsupported revision: {0}", FRevision);
			FPermissions.Load(unchecked((uint)FP), FRevision);
		}

		/// <summary>
		/// Opens the document with OwnerPassword, else with UserPassword; a wrong password raises.
		/// Opened with the owner password, every permission is granted.
		/// </summary>
		protected internal override void InitializeDecryption(TElPDFFile F)
		{
			bool Owner = FRevision == 6 ? Check6(FOwnerPassword, true) : CheckOwner(FOwnerPassword);
			if (!Owner && !(FRevision == 6 ? Check6(FUserPassword, false) : CheckUser(FUserPassword)))
				throw new EElPDFSecurityHandlerError(721189, "Invalid password");
			if (Owner)
				FPermissions.EnableAll();
		}

		public string OwnerPassword { get { return FOwnerPassword; } set { FOwnerPassword = value ?? ""; } }
		public string UserPassword { get { return FUserPassword; } set { FUserPassword = value ?? ""; } }
		public TElPDFPermissions Permissions { get { return FPermissions; } }

		public override TElPDFSecurityHandler.MetaClass GetMetaClass()
		{
			return TElPDFPasswordSecurityHandler.MetaClass.fInstance;
		}

		public new class MetaClass : TElPDFSecurityHandler.MetaClass
		{
			internal static new readonly TElPDFPasswordSecurityHandler.MetaClass fInstance = new TElPDFPasswordSecurityHandler.MetaClass();

			public static new TElPDFPasswordSecurityHandler.MetaClass Instance
			{
				get { return fInstance; }
			}

			public override Type ActualType
			{
				get { return typeof(TElPDFPasswordSecurityHandler); }
			}

			public override object @new()
			{
				return new TElPDFPasswordSecurityHandler();
			}
		}
	}
}
