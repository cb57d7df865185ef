/*
 * Implements Serpent over 16-byte blocks. The constructors fix FKeySize from an ID or OID, and
 * SetKeyMaterial checks the IV and key lengths. InitializeEncryption and InitializeDecryption both
 * build the one round-key table FKey from the key bytes. EncryptBlock and DecryptBlock pass that
 * same table to the SBSerpent routines, which take the buffer offsets directly, so no temporary
 * buffers or separate decryption schedule are used.
 */
using System;
using System.Runtime.InteropServices;
using SBSerpent;
using SBSymmetricCrypto;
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

    /// <include file='SBBuiltInSerpent.xml' path='KeywordsDoc/Class[@name="TElBuiltInSerpentSymmetricCrypto"]/*'/>
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    public partial class TElBuiltInSerpentSymmetricCrypto : TElBuiltInSymmetricCrypto
    {
        /// <summary>
        /// Integer IDs: the generic one leaves FKeySize at 0, and the other three fix the key size
        /// at 16, 24 or 32 bytes.
        /// </summary>
        private const int SB_ALGORITHM_CNT_SERPENT = 28693;
        private const int SB_ALGORITHM_CNT_SERPENT128 = 28700;
        private const int SB_ALGORITHM_CNT_SERPENT192 = 28701;
        private const int SB_ALGORITHM_CNT_SERPENT256 = 28702;

        // Serpent round keys
        protected uint[,] FKey;

        /// <summary>
		/// Sets the key material to be used for symmetric operations.
        /// </summary>
		protected override void SetKeyMaterial(TElCustomCryptoKey Material)
		{
			// A null IV counts as length 0 and passes; otherwise it must be 16 bytes. A null key
			// counts as 0 and fails, so only 16-, 24- or 32-byte keys reach the base.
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

			if ((Len != 16) && (Len != 24) && (Len != 32))
				throw new EElSymmetricCryptoError(SBSymmetricCrypto.__Global.SInvalidKeyFormat);

			base.SetKeyMaterial(Material);
		}


        protected override void EncryptBlock(byte[] Buffer, int Index, ref byte[] OutBuffer, int OutIndex)
        {
            // The offsets go straight to the SBSerpent routine together with FKey; the same table
            // serves whichever key size was loaded.
            SBSerpent.__Global.EncryptBlock(Buffer, Index, ref OutBuffer, OutIndex, FKey);
        }

        protected override void DecryptBlock(byte[] Buffer, int Index, ref byte[] OutBuffer, int OutIndex)
        {
            SBSerpent.__Global.DecryptBlock(Buffer, Index, ref OutBuffer, OutIndex, FKey);
        }

		/// <summary>
		/// Like AES, this constructor sets FBlockSize to 16.
		/// </summary>
		public TElBuiltInSerpentSymmetricCrypto(int AlgID, [DefaultParameterValue(TSBBuiltInSymmetricCryptoMode.cmDefault)] TSBBuiltInSymmetricCryptoMode Mode)
			: base(Mode)
        {
            // The block size is set before the ID checks. The generic ID leaves FKeySize at 0, so
            // nothing here pins the key length.
            FBlockSize = 16;
            if (AlgID == SB_ALGORITHM_CNT_SERPENT)
                FKeySize = 0;
            else if (AlgID == SB_ALGORITHM_CNT_SERPENT128)
                FKeySize = 16;
            else if (AlgID == SB_ALGORITHM_CNT_SERPENT192)
                FKeySize = 24;
            else if (AlgID == SB_ALGORITHM_CNT_SERPENT256)
                FKeySize = 32;
            else
                throw new EElSymmetricCryptoError(String.Format("Unsupported algorithm ({0})", new object[] { AlgID }));
        }

		/// <summary>
		/// AlgOID goes to the base constructor together with Mode. Each accepted OID then allows
		/// only cmDefault or cmCBC, and an unknown OID throws with its OIDToStr text.
		/// </summary>
		public TElBuiltInSerpentSymmetricCrypto(byte[] AlgOID, [DefaultParameterValue(TSBBuiltInSymmetricCryptoMode.cmDefault)] TSBBuiltInSymmetricCryptoMode Mode)
			: base(AlgOID, Mode)
		{
            if (SBUtils.__Global.CompareContent(AlgOID, SBConstants.__Global.SB_OID_SERPENT128_CBC))
            {
                if (!((Mode == TSBBuiltInSymmetricCryptoMode.cmDefault) || (Mode == TSBBuiltInSymmetricCryptoMode.cmCBC)))
                    throw new EElSymmetricCryptoError("Invalid cipher mode of operation");
                FKeySize = 16;
                FBlockSize = 16;
            }
            else if (SBUtils.__Global.CompareContent(AlgOID, SBConstants.__Global.SB_OID_SERPENT192_CBC))
            {
                if (!((Mode == TSBBuiltInSymmetricCryptoMode.cmDefault) || (Mode == TSBBuiltInSymmetricCryptoMode.cmCBC)))
                    throw new EElSymmetricCryptoError("Invalid cipher mode of operation");
                FKeySize = 24;
                FBlockSize = 16;
            }
            else if (SBUtils.__Global.CompareContent(AlgOID, SBConstants.__Global.SB_OID_SERPENT256_CBC))
            {
                if (!((Mode == TSBBuiltInSymmetricCryptoMode.cmDefault) || (Mode == TSBBuiltInSymmetricCryptoMode.cmCBC)))
                    throw new EElSymmetricCryptoError("Invalid cipher mode of operation");
                FKeySize = 32;
                FBlockSize = 16;
            }
            else
                throw new EElSymmetricCryptoError(String.Format("Unsupported algorithm ({0})", new object[] { SBStrUtils.__Global.OIDToStr(AlgOID) }));
        }

        /// <summary>
        /// Chains to the SERPENT128 ID, so the key size defaults to 16 bytes.
        /// </summary>
        public TElBuiltInSerpentSymmetricCrypto([DefaultParameterValue(TSBBuiltInSymmetricCryptoMode.cmDefault)] TSBBuiltInSymmetricCryptoMode Mode)
            : this(SB_ALGORITHM_CNT_SERPENT128, Mode)
        {
		}

        public override void InitializeEncryption()
        {
            base.InitializeEncryption();

            // ExpandKey receives only the key bytes, not FKeySize, so the schedule follows the
            // length of FKeyMaterial.Value.
            SBSerpent.__Global.ExpandKey(FKeyMaterial.Value, ref FKey);
        }

        public override void InitializeDecryption()
        {
            base.InitializeDecryption();

            // Same expansion as for encryption, because DecryptBlock works from the same FKey
            // table.
            SBSerpent.__Global.ExpandKey(FKeyMaterial.Value, ref FKey);
        }

        /// <summary>
        /// Returns the metaclass for the object. Can be overriden in descendants.
        /// </summary>
        public override TElBuiltInSymmetricCrypto.MetaClass GetMetaClass()
        {
            // Returning the singleton lets virtual construction through the metaclass recreate
            // this class.
            return TElBuiltInSerpentSymmetricCrypto.MetaClass.Instance;
        }

        /// <summary>
        /// These four static helpers forward to the singleton's queries.
        /// </summary>
        protected static void GetDefaultKeyAndBlockLengths(byte[] OID, ref int KeyLen, ref int BlockLen)
        {
            TElBuiltInSerpentSymmetricCrypto.MetaClass.Instance.GetDefaultKeyAndBlockLengths(OID, ref KeyLen, ref BlockLen);
        }

        protected static void GetDefaultKeyAndBlockLengths(int AlgID, ref int KeyLen, ref int BlockLen)
        {
            TElBuiltInSerpentSymmetricCrypto.MetaClass.Instance.GetDefaultKeyAndBlockLengths(AlgID, ref KeyLen, ref BlockLen);
        }

        protected static bool IsAlgorithmSupported(byte[] AlgOID)
        {
            return TElBuiltInSerpentSymmetricCrypto.MetaClass.Instance.IsAlgorithmSupported(AlgOID);
        }

        protected static bool IsAlgorithmSupported(int AlgID)
        {
            return TElBuiltInSerpentSymmetricCrypto.MetaClass.Instance.IsAlgorithmSupported(AlgID);
        }

    }
}
