/*
 * Plugs CAST-128 into the built-in symmetric crypto framework with an 8-byte block and a 16-byte
 * key. Construction by numeric ID accepts only 28691, and by OID only the CAST5-CBC OID; either
 * sets the block and key sizes or throws. SetKeyMaterial checks lengths before the base takes the
 * key, each Initialize call expands it into FKey, and the block methods then run the CAST128
 * routines against FKey. A nested MetaClass singleton acts as factory and answers support and
 * default-length queries, which the static helpers forward to.
 */
using SBSymmetricCrypto;
using System;
using SBCryptoProv;

namespace SBCryptoProvBuiltInSym
{
	public class TElBuiltInCAST128SymmetricCrypto : TElBuiltInSymmetricCrypto
	{
		/// <summary>
		/// Expanded key schedule; filled only by InitializeEncryption or InitializeDecryption and
		/// read by EncryptBlock and DecryptBlock.
		/// </summary>
		protected uint[] FKey;

		/// <summary>
		/// Accepts only a 16-byte key with no IV or an 8-byte IV; a 24-byte key or a 16-byte IV
		/// throws before the base sees the material.
		/// </summary>
		protected override void SetKeyMaterial(TElCustomCryptoKey Material)
		{
			int ivLength;
			if (Material.IV != null)
			{
				ivLength = Material.IV.Length;
			}
			else
			{
				ivLength = 0;
			}
			if (ivLength != 0 && ivLength != 8)
			{
				throw new EElSymmetricCryptoError("Invalid key material");
			}
			int keyLength;
			if (Material.Value != null)
			{
				keyLength = Material.Value.Length;
			}
			else
			{
				keyLength = 0;
			}
			if (keyLength != 16)
			{
				throw new EElSymmetricCryptoError("Invalid key material");
			}
			base.SetKeyMaterial(Material);
		}

		protected override void EncryptBlock(byte[] Buffer, int Index, ref byte[] OutBuffer, int OutIndex)
		{
			SBCAST128.__Global.Encrypt16(ref OutBuffer, OutIndex, Buffer, Index, ref this.FKey);
		}

		protected override void DecryptBlock(byte[] Buffer, int Index, ref byte[] OutBuffer, int OutIndex)
		{
			SBCAST128.__Global.Decrypt16(ref OutBuffer, OutIndex, Buffer, Index, ref this.FKey);
		}

		public TElBuiltInCAST128SymmetricCrypto(int AlgID, TSBBuiltInSymmetricCryptoMode Mode = TSBBuiltInSymmetricCryptoMode.cmDefault) : base(Mode)
		{
			if (AlgID == 28691)
			{
				this.FBlockSize = 8;
				this.FKeySize = 16;
				return;
			}
			string message = "Unsupported algorithm ({0})";
			object[] args = new object[1];
			args[0] = AlgID;
			throw new EElSymmetricCryptoError(string.Format(message, args));
		}

		/// <summary>
		/// The base constructor receives the OID before this check; besides cmDefault only cmCBC is
		/// accepted, and any other OID throws with its text from OIDToStr.
		/// </summary>
		public TElBuiltInCAST128SymmetricCrypto(byte[] AlgOID, TSBBuiltInSymmetricCryptoMode Mode = TSBBuiltInSymmetricCryptoMode.cmDefault) : base(AlgOID, Mode)
		{
			if (SBUtils.__Global.CompareContent(AlgOID, SBConstants.__Global.SB_OID_CAST5_CBC))
			{
				if (Mode != TSBBuiltInSymmetricCryptoMode.cmDefault && Mode != TSBBuiltInSymmetricCryptoMode.cmCBC)
				{
					throw new EElSymmetricCryptoError("Invalid cipher mode of operation");
				}
				this.FOID = AlgOID;
				this.FBlockSize = 8;
				this.FKeySize = 16;
				return;
			}
			else
			{
				string message = "Unsupported algorithm ({0})";
				object[] args = new object[1];
				args[0] = SBStrUtils.__Global.OIDToStr(AlgOID);
				throw new EElSymmetricCryptoError(string.Format(message, args));
			}
		}

		/// <summary>
		/// Passes ID 28691, so this constructor never reaches the unsupported-algorithm branch.
		/// </summary>
		public TElBuiltInCAST128SymmetricCrypto(TSBBuiltInSymmetricCryptoMode Mode = TSBBuiltInSymmetricCryptoMode.cmDefault) : this(28691, Mode)
		{
		}

		/// <summary>
		/// Runs the base setup first, then rebuilds FKey from the current key material, so a key
		/// set after the last Initialize call is not used until the next one.
		/// </summary>
		public override void InitializeEncryption()
		{
			base.InitializeEncryption();
			SBCAST128.__Global.ExpandKey(this.FKeyMaterial.Value, ref this.FKey);
		}

		public override void InitializeDecryption()
		{
			base.InitializeDecryption();
			SBCAST128.__Global.ExpandKey(this.FKeyMaterial.Value, ref this.FKey);
		}

		
		public override TElBuiltInSymmetricCrypto.MetaClass GetMetaClass()
		{
			return TElBuiltInCAST128SymmetricCrypto.MetaClass.instance;
		}		
		
		/// <summary>
		/// These forward to the MetaClass singleton, which ignores its arguments and always answers
		/// 16 and 8 for the default lengths.
		/// </summary>
		protected static void GetDefaultKeyAndBlockLengths(byte[] OID, ref int KeyLen, ref int BlockLen)
		{
			TElBuiltInCAST128SymmetricCrypto.MetaClass.instance.GetDefaultKeyAndBlockLengths(OID, ref KeyLen, ref BlockLen);
		}

		protected static void GetDefaultKeyAndBlockLengths(int AlgID, ref int KeyLen, ref int BlockLen)
		{
			TElBuiltInCAST128SymmetricCrypto.MetaClass.instance.GetDefaultKeyAndBlockLengths(AlgID, ref KeyLen, ref BlockLen);
		}

		protected static bool IsAlgorithmSupported(byte[] AlgOID)
		{
			return TElBuiltInCAST128SymmetricCrypto.MetaClass.instance.IsAlgorithmSupported(AlgOID);
		}

		protected static bool IsAlgorithmSupported(int AlgID)
		{
			return TElBuiltInCAST128SymmetricCrypto.MetaClass.instance.IsAlgorithmSupported(AlgID);
		}
		
		public class MetaClass: TElBuiltInSymmetricCrypto.MetaClass
		{
			internal static readonly TElBuiltInCAST128SymmetricCrypto.MetaClass instance;
			
			protected internal MetaClass()
			{
			}
			
			public static TElBuiltInCAST128SymmetricCrypto.MetaClass Instance
			{
				get
				{
					return instance;
				}
			}
			
			static MetaClass()
			{
				instance = new TElBuiltInCAST128SymmetricCrypto.MetaClass();
			}
				
		    
			public override Type ActualType
			{
				get
				{
					return typeof(TElBuiltInCAST128SymmetricCrypto);
				}
			}

			
			public override object @new(TSBBuiltInSymmetricCryptoMode Mode = TSBBuiltInSymmetricCryptoMode.cmDefault)
			{
				return new TElBuiltInCAST128SymmetricCrypto(Mode);
			}

			public override object @new(byte[] AlgOID, TSBBuiltInSymmetricCryptoMode Mode = TSBBuiltInSymmetricCryptoMode.cmDefault)
			{
				return new TElBuiltInCAST128SymmetricCrypto(AlgOID, Mode);
			}

			public override object @new(int AlgID, TSBBuiltInSymmetricCryptoMode Mode = TSBBuiltInSymmetricCryptoMode.cmDefault)
			{
				return new TElBuiltInCAST128SymmetricCrypto(AlgID, Mode);
			}

			
			protected internal override void GetDefaultKeyAndBlockLengths(byte[] OID, ref int KeyLen, ref int BlockLen)
			{
				KeyLen = 16;
				BlockLen = 8;
			}
			
			protected internal override void GetDefaultKeyAndBlockLengths(int AlgID, ref int KeyLen, ref int BlockLen)
			{
				KeyLen = 16;
				BlockLen = 8;
			}
			
			/// <summary>
			/// Checks the OID only, without the mode check the OID constructor applies.
			/// </summary>
			protected internal override bool IsAlgorithmSupported(byte[] AlgOID)
			{
				return SBUtils.__Global.CompareContent(AlgOID, SBConstants.__Global.SB_OID_CAST5_CBC);
			}

			protected internal override bool IsAlgorithmSupported(int AlgID)
			{
				if (AlgID != 28691)
				{
					return false;
				}
				return true;
			}
			
		}
	}
}
