/*
 * Implements AES over 16-byte blocks for the built-in symmetric crypto framework. A constructor
 * fixes FKeySize at 16, 24 or 32 from an algorithm ID or OID. SetKeyMaterial checks the key and IV
 * lengths before handing them to the base. InitializeEncryption or InitializeDecryption then
 * expands FKeyMaterial.Value into the round-key array that matches FKeySize, and EncryptBlock and
 * DecryptBlock later read that same array. FKeySize is the only selector in every step, so the
 * schedule that is built and the one that is used correspond.
 */
using System;
using System.Runtime.InteropServices;
using SBSymmetricCrypto;
using SBAES;
using SBCryptoProv;
using SBConstants;
using SBUtils;
using System.Runtime.CompilerServices;
#pragma warning disable 1634, 1691
namespace SBCryptoProvBuiltInSym
{
	using System;
	using System.Runtime.InteropServices;

	using SBCryptoProv;
	using SBUtils;
	using SBSymmetricCrypto;
	using SBSerpent;
	using SBAES;
	using SBConstants;

    /// <include file='SBBuiltInAES.xml' path='KeywordsDoc/Class[@name="TElBuiltInAESSymmetricCrypto"]/*'/>
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    public partial class TElBuiltInAESSymmetricCrypto : TElBuiltInSymmetricCrypto
    {
        /// <summary>
        /// Integer algorithm IDs accepted by the AlgID constructor and by the metaclass queries;
        /// each selects one key size of 16, 24 or 32 bytes.
        /// </summary>
        private const int SB_ALGORITHM_CNT_AES128 = 28677;
        private const int SB_ALGORITHM_CNT_AES192 = 28678;
        private const int SB_ALGORITHM_CNT_AES256 = 28679;

        // AES round keys for different key sizes.
        protected uint[] FKey128, FKey192, FKey256;

        /// <summary>
		/// Sets the key material to be used for symmetric operations.
        /// </summary>
		protected override void SetKeyMaterial(TElCustomCryptoKey Material)
		{
			// A null IV counts as length 0, which is allowed; a present IV must be exactly one
			// 16-byte block, so a 12-byte IV throws.
			int Len;

			// check IV and key lengths
			if (Material.IV == null)
				Len = 0;
			else
				Len = Material.IV.Length;

			if ((Len != 0) && (Len != 16))
				throw new EElSymmetricCryptoError(SBSymmetricCrypto.__Global.SInvalidKeyFormat);

			if (Material.Value == null)
				Len = 0;
			else
				Len = Material.Value.Length;

			// A null key counts as length 0 and is rejected; only 16, 24 or 32 bytes pass, so a
			// 20-byte key throws SInvalidKeyFormat.
			if ((Len != 16) && (Len != 24) && (Len != 32))
				throw new EElSymmetricCryptoError(SBSymmetricCrypto.__Global.SInvalidKeyFormat);

			// Reached only after both checks pass, so the base never receives material of an
			// invalid length.
			base.SetKeyMaterial(Material);
		}

        protected override void EncryptBlock(byte[] Buffer, int Index, ref byte[] OutBuffer, int OutIndex)
        {
            // Dispatches on FKeySize as set by the constructor, not on the stored key's length;
            // the round-key array read here is the one the Initialize methods filled for that
            // size.
            if (FKeySize == 16)
            	SBAES.__Global.Encrypt128(Buffer, Index, FKey128, ref OutBuffer, OutIndex);
			else if (FKeySize == 24)
				SBAES.__Global.Encrypt192(Buffer, Index, FKey192, ref OutBuffer, OutIndex);
			else if (FKeySize == 32)
				SBAES.__Global.Encrypt256(Buffer, Index, FKey256, ref OutBuffer, OutIndex);
        }

        protected override void DecryptBlock(byte[] Buffer, int Index, ref byte[] OutBuffer, int OutIndex)
        {
            // The Decrypt routines take whole arrays with no offsets, so the block is copied out
            // at Index into temp, decrypted into temp2, and then copied back at OutIndex.
            byte[] temp = new byte[16];
            byte[] temp2 = new byte[16];

			SBUtils.__Global.Move(Buffer, Index, temp, 0, 16);

			// Both constructors throw unless FKeySize becomes 16, 24 or 32, so one of these
			// branches is expected to run.
			if (FKeySize == 16)
				SBAES.__Global.Decrypt128(temp, FKey128, ref temp2);
			else if (FKeySize == 24)
				SBAES.__Global.Decrypt192(temp, FKey192, ref temp2);
			else if (FKeySize == 32)
				SBAES.__Global.Decrypt256(temp, FKey256, ref temp2);

			SBUtils.__Global.Move(temp2, 0, OutBuffer, OutIndex, 16);
		}

		/// <summary>
		/// Mode is passed to the base without a check here; the ID only fixes the key size, and an
		/// unknown ID throws with the number in the message.
		/// </summary>
		public TElBuiltInAESSymmetricCrypto(int AlgID, [DefaultParameterValue(TSBBuiltInSymmetricCryptoMode.cmDefault)] TSBBuiltInSymmetricCryptoMode Mode): base(Mode)
        {
            if (AlgID == SB_ALGORITHM_CNT_AES128)
                FKeySize = 16;
            else if (AlgID == SB_ALGORITHM_CNT_AES192)
                FKeySize = 24;
            else if (AlgID == SB_ALGORITHM_CNT_AES256)
                FKeySize = 32;
            else
                throw new EElSymmetricCryptoError(String.Format("Unsupported algorithm ({0})", new object[] { AlgID }));

            // AES uses a 16-byte block for every key size, so the block size is set once after the
            // key-size branch.
            FBlockSize = 16;
        }

        /// <summary>
        /// Only the three OID constants named ..._CBC are accepted, and each allows only cmDefault
        /// or cmCBC. Any other mode throws before FOID or FKeySize is set, and an unknown OID
        /// throws with its OIDToStr text.
        /// </summary>
        public TElBuiltInAESSymmetricCrypto(byte[] AlgOID, [DefaultParameterValue(TSBBuiltInSymmetricCryptoMode.cmDefault)] TSBBuiltInSymmetricCryptoMode Mode): base(Mode)
        {
            if (SBUtils.__Global.CompareContent(AlgOID, SBConstants.__Global.SB_OID_AES128_CBC))
            {
                if (!((Mode == TSBBuiltInSymmetricCryptoMode.cmDefault) || (Mode == TSBBuiltInSymmetricCryptoMode.cmCBC)))
                    throw new EElSymmetricCryptoError("Invalid cipher mode of operation");
                // Unlike the AlgID path, this path records the OID in FOID.
                FOID = AlgOID;
                FKeySize = 16;
            }
            else if (SBUtils.__Global.CompareContent(AlgOID, SBConstants.__Global.SB_OID_AES192_CBC))
            {
                if (!((Mode == TSBBuiltInSymmetricCryptoMode.cmDefault) || (Mode == TSBBuiltInSymmetricCryptoMode.cmCBC)))
                    throw new EElSymmetricCryptoError("Invalid cipher mode of operation");
                FOID = AlgOID;
                FKeySize = 24;
            }
            else if (SBUtils.__Global.CompareContent(AlgOID, SBConstants.__Global.SB_OID_AES256_CBC))
            {
                if (!((Mode == TSBBuiltInSymmetricCryptoMode.cmDefault) || (Mode == TSBBuiltInSymmetricCryptoMode.cmCBC)))
                    throw new EElSymmetricCryptoError("Invalid cipher mode of operation");
                FOID = AlgOID;
                FKeySize = 32;
            }
            else
                throw new EElSymmetricCryptoError(String.Format("Unsupported algorithm ({0})", new object[] { SBStrUtils.__Global.OIDToStr(AlgOID) }));

            FBlockSize = 16;
        }

        /// <summary>
        /// Chains to the AES-128 ID, so the key size defaults to 16 bytes.
        /// </summary>
        public TElBuiltInAESSymmetricCrypto([DefaultParameterValue(TSBBuiltInSymmetricCryptoMode.cmDefault)] TSBBuiltInSymmetricCryptoMode Mode)
            : this(SB_ALGORITHM_CNT_AES128, Mode)
        {
		}

        public override void InitializeEncryption()
        {
            // Base setup runs first; then the encryption schedule for the current key is expanded
            // into FKey128, FKey192 or FKey256, chosen by FKeySize.
            base.InitializeEncryption();

			if (FKeySize == 16)
				SBAES.__Global.ExpandKeyForEncryption128(FKeyMaterial.Value, ref FKey128);
			else if (FKeySize == 24)
				SBAES.__Global.ExpandKeyForEncryption192(FKeyMaterial.Value, ref FKey192);
			else if (FKeySize == 32)
				SBAES.__Global.ExpandKeyForEncryption256(FKeyMaterial.Value, ref FKey256);
        }

        public override void InitializeDecryption()
        {
            base.InitializeDecryption();

			if (FKeySize == 16)
			{
				// The decryption schedule is derived from the encryption schedule passed by ref,
				// so the encryption expansion has to run first even when decrypting.
				SBAES.__Global.ExpandKeyForEncryption128(FKeyMaterial.Value, ref FKey128);

				// the decryption key schedule is only needed in CBC and ECB modes
				if ((FMode == TSBBuiltInSymmetricCryptoMode.cmCBC) || (FMode == TSBBuiltInSymmetricCryptoMode.cmECB))
					SBAES.__Global.ExpandKeyForDecryption128(ref FKey128);
			}
			else if (FKeySize == 24)
			{
				SBAES.__Global.ExpandKeyForEncryption192(FKeyMaterial.Value, ref FKey192);

				if ((FMode == TSBBuiltInSymmetricCryptoMode.cmCBC) || (FMode == TSBBuiltInSymmetricCryptoMode.cmECB))
					SBAES.__Global.ExpandKeyForDecryption192(ref FKey192);
			}
			else if (FKeySize == 32)
			{
				SBAES.__Global.ExpandKeyForEncryption256(FKeyMaterial.Value, ref FKey256);

				if ((FMode == TSBBuiltInSymmetricCryptoMode.cmCBC) || (FMode == TSBBuiltInSymmetricCryptoMode.cmECB))
					SBAES.__Global.ExpandKeyForDecryption256(ref FKey256);
			}
        }

        /// <summary>
        /// Returns the metaclass for the object. Can be overriden in descendants.
        /// </summary>
        public override TElBuiltInSymmetricCrypto.MetaClass GetMetaClass()
        {
            // Returns the shared singleton, so virtual construction through GetMetaClass produces
            // TElBuiltInAESSymmetricCrypto again.
            return TElBuiltInAESSymmetricCrypto.MetaClass.Instance;
        }

        /// <summary>
        /// Static access to the metaclass queries: each of these four helpers delegates to the
        /// singleton, so the static and instance paths give identical results.
        /// </summary>
        protected static void GetDefaultKeyAndBlockLengths(byte[] OID, ref int KeyLen, ref int BlockLen)
        {
            TElBuiltInAESSymmetricCrypto.MetaClass.Instance.GetDefaultKeyAndBlockLengths(OID, ref KeyLen, ref BlockLen);
        }

        protected static void GetDefaultKeyAndBlockLengths(int AlgID, ref int KeyLen, ref int BlockLen)
        {
            TElBuiltInAESSymmetricCrypto.MetaClass.Instance.GetDefaultKeyAndBlockLengths(AlgID, ref KeyLen, ref BlockLen);
        }

        protected static bool IsAlgorithmSupported(byte[] AlgOID)
        {
            return TElBuiltInAESSymmetricCrypto.MetaClass.Instance.IsAlgorithmSupported(AlgOID);
        }

        protected static bool IsAlgorithmSupported(int AlgID)
        {
            return TElBuiltInAESSymmetricCrypto.MetaClass.Instance.IsAlgorithmSupported(AlgID);
        }

    }
}
