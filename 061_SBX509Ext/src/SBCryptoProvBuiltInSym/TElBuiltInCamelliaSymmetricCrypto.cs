/*
 * Provides Camellia block encryption on top of TElBuiltInSymmetricCrypto, with each constructor
 * fixing a 16-byte block size and a 16-, 24- or 32-byte key size from a numeric ID or an OID.
 * SetKeyMaterial checks the key and IV lengths before passing them to the base.
 * InitializeEncryption or InitializeDecryption expands FKeyMaterial.Value into FKey, and
 * EncryptBlock and DecryptBlock then work on one block at the given offsets using that schedule. A
 * single shared MetaClass instance creates objects and answers support and default-length queries
 * without needing an instance, and the protected static helpers forward to it.
 */
using SBSymmetricCrypto;
namespace SBCryptoProvBuiltInSym
{
	using SBConstants;
	using SBCryptoProv;
	using SBCamellia;
	using SBUtils;

	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
	public class TElBuiltInCamelliaSymmetricCrypto : TElBuiltInSymmetricCrypto
	{
		/// <summary>
		/// Expanded key schedule, filled only by InitializeEncryption or InitializeDecryption, so
		/// the block methods depend on one of them having run first.
		/// </summary>
		protected TSBCamelliaExpandedKey FKey;
		
		protected override void SetKeyMaterial(TElCustomCryptoKey Material)
		{
			// input can be either of 0 or 16 length
			if (!((Material.IV == null ? 0 : (Material.IV).Length) == 0 | (Material.IV == null ? 0 : (Material.IV).Length) == 16))
				throw new EElSymmetricCryptoError("Invalid key material");
			
			// The key must be 16, 24 or 32 bytes, and a null Value counts as length 0 and is
			// rejected.
			if (!((Material.Value == null ? 0 : (Material.Value).Length) == 16 | (Material.Value == null ? 0 : (Material.Value).Length) == 24 | (Material.Value == null ? 0 : (Material.Value).Length) == 32))
				throw new EElSymmetricCryptoError("Invalid key material");
			
			// The base receives the material only after both the IV and key length checks pass.
			base.SetKeyMaterial(Material);
		}
		
		protected override void EncryptBlock(byte[] Buffer,  int Index,  ref byte[] OutBuffer,  int OutIndex)
		{
			// The last argument selects the key-length variant: FKeySize 16 passes false, and any
			// other value, 24 and 32 included, passes true.
			if (FKeySize == 16)
				SBCamellia.__Global.EncryptBlock(Buffer, Index, ref OutBuffer, OutIndex, ref FKey, false);
			else
				// 192,256
				SBCamellia.__Global.EncryptBlock(Buffer, Index, ref OutBuffer, OutIndex, ref FKey, true);
		}
		
		protected override void DecryptBlock(byte[] Buffer,  int Index,  ref byte[] OutBuffer,  int OutIndex)
		{
			// Calls the same block routine as EncryptBlock, so the direction comes from FKey,
			// which InitializeDecryption fills with the decryption schedule in CBC and ECB modes.
			if (FKeySize == 16)
				SBCamellia.__Global.EncryptBlock(Buffer, Index, ref OutBuffer, OutIndex, ref FKey, false);
			else
				// 192,256
				SBCamellia.__Global.EncryptBlock(Buffer, Index, ref OutBuffer, OutIndex, ref FKey, true);
		}
		
		public TElBuiltInCamelliaSymmetricCrypto(int AlgID, [System.Runtime.InteropServices.Optional, System.Runtime.InteropServices.DefaultParameterValue(TSBBuiltInSymmetricCryptoMode.cmDefault)] TSBBuiltInSymmetricCryptoMode Mode)
			: base(Mode)
		{
			// ID 28690 sets FKeySize to 0 and leaves FBlockSize as the base set it, while the next
			// three IDs give a 16-byte block with keys of 16, 24 or 32 bytes. Any other ID throws.
			if (AlgID == 28690)
				FKeySize = 0;
			else if (AlgID == 28697)
			{
				FBlockSize = 16;
				FKeySize = 16;
			}
			else if (AlgID == 28698)
			{
				FBlockSize = 16;
				FKeySize = 24;
			}
			else if (AlgID == 28699)
			{
				FBlockSize = 16;
				FKeySize = 32;
			}
			else
				throw new EElSymmetricCryptoError(string.Format("Unsupported algorithm ({0})", AlgID));
		}
		
		public TElBuiltInCamelliaSymmetricCrypto(byte[] AlgOID, [System.Runtime.InteropServices.Optional, System.Runtime.InteropServices.DefaultParameterValue(TSBBuiltInSymmetricCryptoMode.cmDefault)] TSBBuiltInSymmetricCryptoMode Mode)
			: base(AlgOID, Mode)
		{
			// Only the three Camellia CBC OIDs are accepted, and each allows only cmDefault or
			// cmCBC. The base constructor has already received AlgOID before these checks run.
			if (SBUtils.__Global.CompareContent(AlgOID, SBConstants.__Global.SB_OID_CAMELLIA128_CBC))
			{
				if (!(Mode == TSBBuiltInSymmetricCryptoMode.cmDefault | Mode == TSBBuiltInSymmetricCryptoMode.cmCBC))
					throw new EElSymmetricCryptoError("Invalid cipher mode of operation");

				FOID = AlgOID;
				FBlockSize = 16;
				FKeySize = 16;
			}
			else if (SBUtils.__Global.CompareContent(AlgOID, SBConstants.__Global.SB_OID_CAMELLIA192_CBC))
			{
				if (!(Mode == TSBBuiltInSymmetricCryptoMode.cmDefault | Mode == TSBBuiltInSymmetricCryptoMode.cmCBC))
					throw new EElSymmetricCryptoError("Invalid cipher mode of operation");
				
				FOID = AlgOID;
				FBlockSize = 16;
				FKeySize = 24;
			}
			else if (SBUtils.__Global.CompareContent(AlgOID, SBConstants.__Global.SB_OID_CAMELLIA256_CBC))
			{
				if (!(Mode == TSBBuiltInSymmetricCryptoMode.cmDefault | Mode == TSBBuiltInSymmetricCryptoMode.cmCBC))
					throw new EElSymmetricCryptoError("Invalid cipher mode of operation");

				FOID = AlgOID;
				FBlockSize = 16;
				FKeySize = 32;
			}
			else
				throw new EElSymmetricCryptoError(string.Format("Unsupported algorithm ({0})", SBStrUtils.__Global.OIDToStr(AlgOID)));
		}
		
		/// <summary>
		/// Delegates to ID 28690, so FKeySize starts at 0.
		/// </summary>
		public TElBuiltInCamelliaSymmetricCrypto([System.Runtime.InteropServices.Optional, System.Runtime.InteropServices.DefaultParameterValue(TSBBuiltInSymmetricCryptoMode.cmDefault)] TSBBuiltInSymmetricCryptoMode Mode)
			: this(28690, Mode)
		{
		}
		
		public override void InitializeEncryption()
		{
			base.InitializeEncryption();
			// FKeyMaterial.Value comes from SetKeyMaterial, so key material must be set before
			// initialization.
			SBCamellia.__Global.ExpandKeyForEncryption(FKeyMaterial.Value, ref FKey);
		}

		public override void InitializeDecryption()
		{
			base.InitializeDecryption();
			// CBC and ECB get the decryption schedule, while every other mode, cmDefault included,
			// gets the encryption schedule, which DecryptBlock then applies as is.
			if (FMode == TSBBuiltInSymmetricCryptoMode.cmCBC | FMode == TSBBuiltInSymmetricCryptoMode.cmECB)
				SBCamellia.__Global.ExpandKeyForDecryption(FKeyMaterial.Value, ref FKey);
			else
				SBCamellia.__Global.ExpandKeyForEncryption(FKeyMaterial.Value, ref FKey);
		}
		
		public override TElBuiltInSymmetricCrypto.MetaClass GetMetaClass()
		{
			return TElBuiltInCamelliaSymmetricCrypto.MetaClass.instance;
		}
		
		/// <summary>
		/// These static helpers hold no logic and forward to the shared MetaClass instance.
		/// </summary>
		protected static void GetDefaultKeyAndBlockLengths(byte[] OID,  ref int KeyLen,  ref int BlockLen)
		{
			TElBuiltInCamelliaSymmetricCrypto.MetaClass.instance.GetDefaultKeyAndBlockLengths(OID, ref KeyLen, ref BlockLen);
		}
		
		protected static void GetDefaultKeyAndBlockLengths(int AlgID,  ref int KeyLen,  ref int BlockLen)
		{
			TElBuiltInCamelliaSymmetricCrypto.MetaClass.instance.GetDefaultKeyAndBlockLengths(AlgID, ref KeyLen, ref BlockLen);
		}
		
		protected static bool IsAlgorithmSupported(byte[] AlgOID)
		{
			return TElBuiltInCamelliaSymmetricCrypto.MetaClass.instance.IsAlgorithmSupported(AlgOID);
		}
		
		protected static bool IsAlgorithmSupported(int AlgID)
		{
			return TElBuiltInCamelliaSymmetricCrypto.MetaClass.instance.IsAlgorithmSupported(AlgID);
		}

		[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
		public class MetaClass : TElBuiltInSymmetricCrypto.MetaClass
		{
			
			/// <summary>
			/// The one shared MetaClass, created in the static constructor and returned by Instance
			/// and GetMetaClass.
			/// </summary>
			internal static readonly TElBuiltInCamelliaSymmetricCrypto.MetaClass instance;
			
			protected internal MetaClass() : base()
			{
			}
			
			public static TElBuiltInCamelliaSymmetricCrypto.MetaClass Instance
			{
				get
				{
					return instance;
				}
			}
			static MetaClass()
			{
                instance = new TElBuiltInCamelliaSymmetricCrypto.MetaClass();
			}

			public override System.Type ActualType
			{
				get
				{
					return typeof(TElBuiltInCamelliaSymmetricCrypto);
				}
			}
			
			public override object @new([System.Runtime.InteropServices.Optional, System.Runtime.InteropServices.DefaultParameterValue(TSBBuiltInSymmetricCryptoMode.cmDefault)] TSBBuiltInSymmetricCryptoMode Mode)
			{
				// Each factory overload matches one constructor, so an unsupported ID, OID or mode
				// throws here just as it would with direct construction.
				return new TElBuiltInCamelliaSymmetricCrypto(Mode);
			}
			
			public override object @new(byte[] AlgOID, [System.Runtime.InteropServices.Optional, System.Runtime.InteropServices.DefaultParameterValue(TSBBuiltInSymmetricCryptoMode.cmDefault)] TSBBuiltInSymmetricCryptoMode Mode)
			{
				return new TElBuiltInCamelliaSymmetricCrypto(AlgOID, Mode);
			}
			
			public override object @new(int AlgID, [System.Runtime.InteropServices.Optional, System.Runtime.InteropServices.DefaultParameterValue(TSBBuiltInSymmetricCryptoMode.cmDefault)] TSBBuiltInSymmetricCryptoMode Mode)
			{
				return new TElBuiltInCamelliaSymmetricCrypto(AlgID, Mode);
			}
			
			/// <summary>
			/// Unknown OIDs give KeyLen 0, and BlockLen is set to 16 in every case, unknown OIDs
			/// included.
			/// </summary>
			protected internal override void GetDefaultKeyAndBlockLengths(byte[] OID,  ref int KeyLen,  ref int BlockLen)
			{
				if (SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_CAMELLIA128_CBC))
					KeyLen = 16;
				else if (SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_CAMELLIA192_CBC))
					KeyLen = 24;
				else if (SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_CAMELLIA256_CBC))
					KeyLen = 32;
				else
					KeyLen = 0;
				BlockLen = 16;
			}
			
			/// <summary>
			/// ID 28690 gives KeyLen 0 even though IsAlgorithmSupported accepts it, and BlockLen is
			/// 16 for every ID.
			/// </summary>
			protected internal override void GetDefaultKeyAndBlockLengths(int AlgID,  ref int KeyLen,  ref int BlockLen)
			{
				if (AlgID == 28697)
					KeyLen = 16;
				else if (AlgID == 28698)
					KeyLen = 24;
				else if (AlgID == 28699)
					KeyLen = 32;
				else
					KeyLen = 0;
				BlockLen = 16;
			}
			
			protected internal override bool IsAlgorithmSupported(byte[] AlgOID)
			{
				// True only for the three CBC OIDs that the OID constructor accepts.
				return SBUtils.__Global.CompareContent(AlgOID, SBConstants.__Global.SB_OID_CAMELLIA128_CBC) | SBUtils.__Global.CompareContent(AlgOID, SBConstants.__Global.SB_OID_CAMELLIA192_CBC) | SBUtils.__Global.CompareContent(AlgOID, SBConstants.__Global.SB_OID_CAMELLIA256_CBC);
			}
			
			protected internal override bool IsAlgorithmSupported(int AlgID)
			{
				// Accepts exactly the four IDs that the int constructor handles without throwing.
				return (AlgID == 28690 | AlgID == 28697 | AlgID == 28698 | AlgID == 28699);
			}
		}
	}
}
