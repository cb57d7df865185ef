/*
 * Blowfish block encryption and decryption on 8-byte blocks, plugged into the built-in symmetric
 * crypto framework. A constructor checks the requested algorithm, by integer ID or by OID, and
 * sets the block size. SetKeyMaterial checks the key and IV lengths. InitializeEncryption or
 * InitializeDecryption builds the key schedule in FContext from the stored key. EncryptBlock and
 * DecryptBlock then use that schedule for each block, so one of the initializers must run before
 * any block is processed. The nested MetaClass singleton creates instances and reports the
 * supported algorithm and the default 16-byte key and 8-byte block lengths.
 */
using SBSymmetricCrypto;
using System;
using System.Runtime.InteropServices;
using SBUtils;
using SBCryptoProv;
using SBConstants;
using SBBlowfish;
namespace SBCryptoProvBuiltInSym
{
	/// <summary>
	/// Blowfish crypto
	/// </summary>
	public class TElBuiltInBlowfishSymmetricCrypto : TElBuiltInSymmetricCrypto
	{
		/// <summary>
		/// Key schedule built by SBBlowfish Initialize; both initializers overwrite it, and both
		/// block methods pass it by ref.
		/// </summary>
		protected TSBBlowfishContext FContext;

        /// <summary>
        /// Accepts an IV of 0 or 8 bytes, with null counting as 0, and a key of 4 to 56 bytes
        /// inclusive; for example a 16-byte key passes, while 3 or 57 bytes throw before the base
        /// class stores the material.
        /// </summary>
        protected override void SetKeyMaterial(TElCustomCryptoKey Material)
        {
            int _ss1 = Material.IV != null ? Material.IV.Length : 0;
            bool _sc1 = _ss1==0 || _ss1==8;
            if (!_sc1)
                throw new EElSymmetricCryptoError("Invalid key material");
            int _ss2 = Material.Value != null ? Material.Value.Length : 0;
            bool _sc2 = _ss2 < 4 || _ss2 > 56;
            if (_sc2)
                throw new EElSymmetricCryptoError("Invalid key material");
            base.SetKeyMaterial(Material);
        }

        protected override void EncryptBlock(byte[] Buffer, int Index, ref byte[] OutBuffer, int OutIndex)
        {
            uint L, R;

            // Packs bytes big-endian into two 32-bit halves, e.g. bytes 01 02 03 04 give L =
            // 0x01020304. A top byte of 0x80 or more makes the int shift negative, but the cast to
            // uint keeps the same bits.
            L = (uint)(((Buffer[0 + Index] << 24) | (Buffer[1 + Index] << 16) | (Buffer[2 + Index] << 8) | Buffer[3 + Index]));
            R = (uint)(((Buffer[4 + Index] << 24) | (Buffer[5 + Index] << 16) | (Buffer[6 + Index] << 8) | Buffer[7 + Index]));

            SBBlowfish.__Global.EncryptBlock(ref FContext, ref L, ref R);

            // Unpacks the halves back in the same big-endian order, so OutBuffer may be the same
            // array as Buffer.
            OutBuffer[0 + OutIndex] = ((byte)(L >> 24));
            OutBuffer[1 + OutIndex] = ((byte)((L >> 16) & 0xff));
            OutBuffer[2 + OutIndex] = ((byte)((L >> 8) & 0xff));
            OutBuffer[3 + OutIndex] = ((byte)((L) & 0xff));

            OutBuffer[4 + OutIndex] = ((byte)(R >> 24));
            OutBuffer[5 + OutIndex] = ((byte)((R >> 16) & 0xff));
            OutBuffer[6 + OutIndex] = ((byte)((R >> 8) & 0xff));
            OutBuffer[7 + OutIndex] = ((byte)((R) & 0xff));
        }

        protected override void DecryptBlock(byte[] Buffer, int Index, ref byte[] OutBuffer, int OutIndex)
        {
            uint L, R;

            // Same packing as in EncryptBlock; only the SBBlowfish call differs.
            L = (uint)(((Buffer[0 + Index] << 24) | (Buffer[1 + Index] << 16) | (Buffer[2 + Index] << 8) | Buffer[3 + Index]));
            R = (uint)(((Buffer[4 + Index] << 24) | (Buffer[5 + Index] << 16) | (Buffer[6 + Index] << 8) | Buffer[7 + Index]));

            SBBlowfish.__Global.DecryptBlock(ref FContext, ref L, ref R);

            OutBuffer[0 + OutIndex] = ((byte)(L >> 24));
            OutBuffer[1 + OutIndex] = ((byte)((L >> 16) & 0xff));
            OutBuffer[2 + OutIndex] = ((byte)((L >> 8) & 0xff));
            OutBuffer[3 + OutIndex] = ((byte)((L) & 0xff));

            OutBuffer[4 + OutIndex] = ((byte)(R >> 24));
            OutBuffer[5 + OutIndex] = ((byte)((R >> 16) & 0xff));
            OutBuffer[6 + OutIndex] = ((byte)((R >> 8) & 0xff));
            OutBuffer[7 + OutIndex] = ((byte)((R) & 0xff));
        }

		public TElBuiltInBlowfishSymmetricCrypto(int AlgID, [DefaultParameterValueAttribute(TSBBuiltInSymmetricCryptoMode.cmDefault)] TSBBuiltInSymmetricCryptoMode Mode)
			: base(Mode)
		{
			// Only ID 28688 is accepted, and only FBlockSize is set here; FKeySize is left to the
			// base class.
			if (AlgID == 28688)
			{
                FBlockSize = 8;
			}
			else
			{
				string _s1 = "Unsupported algorithm ({0})";
				object[] _va1 = new object[1] {(object)AlgID};
				// A boxed int is never an array, so the message is always formatted with the ID.
				if (Array.FindIndex(_va1, delegate(object o) {return o is System.Array;}) == -1)
				_s1 = string.Format(_s1, _va1);
				throw new EElSymmetricCryptoError(_s1);
			}
		}

		/// <summary>
		/// The base constructor runs with the OID before this check, so an unsupported OID throws
		/// only after base construction.
		/// </summary>
		public TElBuiltInBlowfishSymmetricCrypto(byte[] AlgOID, [DefaultParameterValueAttribute(TSBBuiltInSymmetricCryptoMode.cmDefault)] TSBBuiltInSymmetricCryptoMode Mode)
			: base(AlgOID, Mode)
		{
			if (SBUtils.__Global.CompareContent(AlgOID, SBConstants.__Global.SB_OID_BLOWFISH_CBC))
			{
				// Only CBC, or the default mode, is allowed with this OID; any other mode throws
				// before FOID and the sizes are set.
				switch (Mode)
				{
					case TSBBuiltInSymmetricCryptoMode.cmDefault:
					case TSBBuiltInSymmetricCryptoMode.cmCBC:
					{
						break;
					}
					default:
					{
						throw new EElSymmetricCryptoError("Invalid cipher mode of operation");
					}
				}
				FOID = AlgOID;
                FBlockSize = 8;
                FKeySize = 16;
			}
			else
			{
				string _s1 = "Unsupported algorithm ({0})";
				object[] _va1 = new object[1] {(object)SBStrUtils.__Global.OIDToStr(AlgOID)};
				if (Array.FindIndex(_va1, delegate(object o) {return o is System.Array;}) == -1)
				_s1 = string.Format(_s1, _va1);
				throw new EElSymmetricCryptoError(_s1);
			}
		}

		/// <summary>
		/// Delegates to the integer-ID constructor with 28688, so the default instance always
		/// passes its check.
		/// </summary>
		public TElBuiltInBlowfishSymmetricCrypto([DefaultParameterValueAttribute(TSBBuiltInSymmetricCryptoMode.cmDefault)] TSBBuiltInSymmetricCryptoMode Mode)
			: this(28688, Mode)
		{
		}

        /// <summary>
        /// The base step runs first, then the key schedule is rebuilt from FKeyMaterial.Value,
        /// which SetKeyMaterial has already range-checked.
        /// </summary>
        public override void InitializeEncryption()
        {
            base.InitializeEncryption();
            SBBlowfish.__Global.Initialize(ref FContext, FKeyMaterial.Value);
        }

        /// <summary>
        /// Blowfish uses the same key schedule in both directions, so decryption calls the same
        /// Initialize as encryption.
        /// </summary>
        public override void InitializeDecryption()
        {
            base.InitializeDecryption();
 
            SBBlowfish.__Global.Initialize(ref FContext, FKeyMaterial.Value);
        }

		public override TElBuiltInSymmetricCrypto.MetaClass GetMetaClass()
        {
            return MetaClass.instance;
        }

		/// <summary>
		/// Static helpers forward to the singleton MetaClass, so the class-level and metaclass
		/// answers always agree.
		/// </summary>
		protected static void GetDefaultKeyAndBlockLengths(byte[] OID, ref int KeyLen, ref int BlockLen)
		{
			MetaClass.instance.GetDefaultKeyAndBlockLengths(OID, ref KeyLen, ref BlockLen);
		}

		protected static void GetDefaultKeyAndBlockLengths(int AlgID, ref int KeyLen, ref int BlockLen)
		{
			MetaClass.instance.GetDefaultKeyAndBlockLengths(AlgID, ref KeyLen, ref BlockLen);
		}

		protected static bool IsAlgorithmSupported(byte[] AlgOID)
        {
			return MetaClass.instance.IsAlgorithmSupported(AlgOID);
        }

		protected static bool IsAlgorithmSupported(int AlgID)
        {
			return MetaClass.instance.IsAlgorithmSupported(AlgID);
        }

		public new class MetaClass : TElBuiltInSymmetricCrypto.MetaClass
        {
			/// <summary>
			/// Created once in the static constructor and returned by Instance and by GetMetaClass.
			/// </summary>
			internal static readonly MetaClass instance;

            static MetaClass()
            {
                instance = new MetaClass() ; 
            }
 
			protected internal MetaClass()
			{
			}
			public new static MetaClass Instance
			{
				get { return instance; }
			}

            public override System.Type ActualType 
			{
				get { return typeof (TElBuiltInBlowfishSymmetricCrypto); }
            }

            public override object @new([DefaultParameterValueAttribute(TSBBuiltInSymmetricCryptoMode.cmDefault)] TSBBuiltInSymmetricCryptoMode Mode)
			{
				return new TElBuiltInBlowfishSymmetricCrypto(Mode);
			}

			public override object @new(byte[] AlgOID, [DefaultParameterValueAttribute(TSBBuiltInSymmetricCryptoMode.cmDefault)] TSBBuiltInSymmetricCryptoMode Mode)
			{
				return new TElBuiltInBlowfishSymmetricCrypto(AlgOID, Mode);
			}

			public override object @new(int AlgID, [DefaultParameterValueAttribute(TSBBuiltInSymmetricCryptoMode.cmDefault)] TSBBuiltInSymmetricCryptoMode Mode)
			{
				return new TElBuiltInBlowfishSymmetricCrypto(AlgID, Mode);
			}

			/// <summary>
			/// Returns 16 and 8 whatever OID is passed, including unsupported ones.
			/// </summary>
			protected internal override void GetDefaultKeyAndBlockLengths(byte[] OID, ref int KeyLen, ref int BlockLen)
			{
				KeyLen = 16;
				BlockLen = 8;
			}

			/// <summary>
			/// Ignores AlgID, matching the OID overload.
			/// </summary>
			protected internal override void GetDefaultKeyAndBlockLengths(int AlgID, ref int KeyLen, ref int BlockLen)
			{
				KeyLen = 16;
				BlockLen = 8;
			}

			/// <summary>
			/// Mirrors the OID constructor's check; this check does not look at the mode.
			/// </summary>
			protected internal override bool IsAlgorithmSupported(byte[] AlgOID)
			{
				return SBUtils.__Global.CompareContent(AlgOID, SBConstants.__Global.SB_OID_BLOWFISH_CBC);
			}

			/// <summary>
			/// Mirrors the integer constructor: true only for 28688.
			/// </summary>
			protected internal override bool IsAlgorithmSupported(int AlgID)
			{
				if (AlgID == 28688)
				{
					return true;
				}
				else
				{
					return false;
				}
			}
		}
	}


}
