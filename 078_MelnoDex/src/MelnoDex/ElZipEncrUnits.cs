/*
 * Implements the old-style zip cipher for writing and reading entries, plus a base for strong
 * encryption. The encrypting unit keys one running context with the password, writes an encrypted
 * 12-byte header that holds check bytes from the CRC, and then encrypts each block with that same
 * context. The decrypting unit collects the first 12 bytes across blocks, tries passwords until
 * the header's check byte matches, and then decrypts the rest. Both old-style units refuse to
 * start under a FIPS-compliant provider manager. The strong-encryption base maps archive algorithm
 * ids to ciphers from its provider manager and builds keyed, one-shot and chained data ciphers.
 */
using System;
using SBZipUtils;
using SBRandom;
using SBUtils;
using SBStrUtils;

namespace MelnoDex
{
    /// <summary>
    /// The header takes bytes of ProcessingEntry.CRC32 as it stands at the first ProcessBlock call,
    /// so that value must be set by then.
    /// </summary>
    public class TElZipOldStyleEncryptingUnit : TElZipProcessingUnit
    {
        protected TSBZIPEncryptionContext FCtx;
        protected System.String FPassword;
        /// <summary>
        /// Reset in InitializeProcessing, so each entry gets exactly one header in front of its
        /// data.
        /// </summary>
        protected System.Boolean FHeaderWritten;
        protected TSBZipPasswordNeededEvent FOnPasswordNeeded;
        public TElZipOldStyleEncryptingUnit() : base()
        {
            FPassword = "";
            FHeaderWritten = false;
        }

        public override void Destroy()
        {
            SBUtils.__Global.ReleaseString(ref FPassword);
            base.Destroy();
        }

        public override void InitializeProcessing()
        {
            base.InitializeProcessing();
            // The FIPS check comes before any keying, so in FIPS mode no context is built and
            // EElZipError is raised.
            if ((FCryptoProviderManager != null) && (FCryptoProviderManager is SBCryptoProvManager.TElFIPSCompliantCryptoProviderManager))
            {
                throw new EElZipError(124956, "Old-style encryption is not available in FIPS mode");
            }


            // The context is reset and then keyed with the password bytes. A null byte array
            // counts as length 0, so the keys are still updated, with no data.
            SBZipUtils.__Global.ZipInitializeEncryption(ref FCtx);
            System.Byte[] PasswordBytes;
            System.Int32 KeyStart;
            PasswordBytes = SBUtils.__Global.BytesOfString(FPassword);
            ref TSBZIPEncryptionContext Ctx = ref FCtx;
            System.Byte[] KeyData = PasswordBytes;
            KeyStart = 0;
            System.Byte[] LengthSource = PasswordBytes;
            System.Int32 KeyLength;
            if (LengthSource != null)
            {
                KeyLength = ((System.Array)LengthSource).Length;
            }
            else
            {
                KeyLength = 0;
            }

            SBZipUtils.__Global.ZipUpdateKeys(ref Ctx, KeyData, KeyStart, KeyLength);
            // After keying, the password bytes are released; from here on only FCtx carries the
            // key state.
            SBUtils.__Global.ReleaseArray(ref PasswordBytes, true);
            FHeaderWritten = false;
        }

        public override void ProcessBlock(System.Byte[] Buffer, System.Int32 Index, ref System.Int32 Size)
        {
            System.Byte[] Header = null;
            System.Byte[] OutputBuffer = null;
            if (!FHeaderWritten)
            {
                SBUtils.__Global.SetLength(ref Header, 12);
                SBUtils.__Global.SetLength(ref OutputBuffer, 12);
                // Twelve random bytes are generated; the last one or two are then overwritten with
                // CRC bytes for the reader to check.
                SBRandom.__Global.SBRndGenerate(Header, 0, 12);
                // Version 20 or higher stores one check byte, older versions store two. For
                // example, CRC32 0x1A2B3C4D gives Header[11]=0x1A, and for older versions also
                // Header[10]=0x2B.
                if (this.ProcessingEntry.VersionToExtract >= 20u)
                {
                    Header[11] = (System.Byte)(this.ProcessingEntry.CRC32 >> 24);
                }
                else
                {
                    Header[10] = (System.Byte)((this.ProcessingEntry.CRC32 >> 16) & 0xFFu);
                    Header[11] = (System.Byte)(this.ProcessingEntry.CRC32 >> 24);
                }

                // The header is encrypted with the same context as the data, so the data continues
                // the cipher state that the header advanced; the header must therefore go out
                // first.
                SBZipUtils.__Global.ZipEncrypt(ref FCtx, Header, 0, 12, ref OutputBuffer, 0);
                DoOutputData(OutputBuffer, 0, 12);
                FHeaderWritten = true;
                SBUtils.__Global.ReleaseArray(ref Header);
                SBUtils.__Global.ReleaseArray(ref OutputBuffer);
            }

            if (Size > 0)
            {
                // OutputBuffer was released after the header, so it is reallocated here to exactly
                // Size bytes.
                SBUtils.__Global.SetLength(ref OutputBuffer, Size);
                SBZipUtils.__Global.ZipEncrypt(ref FCtx, Buffer, Index, Size, ref OutputBuffer, 0);
                DoOutputData(OutputBuffer, 0, Size);
                SBUtils.__Global.ReleaseArray(ref OutputBuffer);
            }

        }

        public override void FinalizeProcessing()
        {
            System.Byte[] Buffer = null;
            // If ProcessBlock never ran, as for an empty entry, a zero-size call still writes the
            // 12-byte header. Even an empty entry therefore produces 12 encrypted bytes.
            if (!FHeaderWritten)
            {
                System.Int32 EmptySize;
                EmptySize = 0;
                SBUtils.__Global.SetLength(ref Buffer, 0);
                ProcessBlock(Buffer, 0, ref EmptySize);
            }

            base.FinalizeProcessing();
        }

        public System.String Password
        {
            get
            {
                return FPassword;
            }
            set
            {
                FPassword = value;
            }
        }

        public TSBZipPasswordNeededEvent OnPasswordNeeded
        {
            get
            {
                return FOnPasswordNeeded;
            }
            set
            {
                FOnPasswordNeeded = value;
            }
        }
    }

    public class TElZipOldStyleDecryptingUnit : TElZipProcessingUnit
    {
        protected TSBZIPEncryptionContext FCtx;
        protected System.String FPassword;
        /// <summary>
        /// Holds the still-encrypted header bytes gathered over one or more ProcessBlock calls
        /// until there are 12.
        /// </summary>
        protected System.Byte[] FHeaderData;
        protected System.Boolean FHeaderRead;
        /// <summary>
        /// When true, the first passphrase tried is accepted without comparing the check byte.
        /// </summary>
        protected System.Boolean FIgnorePasswordCheck;
        protected TSBZipPasswordNeededEvent FOnPasswordNeeded;
        /// <summary>
        /// A non-empty Password wins and sets Cancel, so a wrong one ends the retry loop with an
        /// error. Otherwise the event supplies both values. With no handler, an empty passphrase
        /// and Cancel are returned.
        /// </summary>
        protected void DoPasswordNeeded(System.Object Param, ref System.String Passphrase, ref System.Boolean Cancel)
        {
            if ((FPassword != null ? FPassword.Length : 0) > 0)
            {
                Passphrase = FPassword;
                Cancel = true;
            }
            else if (FOnPasswordNeeded != null)
            {
                FOnPasswordNeeded(this, Param, ref Passphrase, ref Cancel);
            }
            else
            {
                Passphrase = "";
                Cancel = true;
            }
        }

        public TElZipOldStyleDecryptingUnit() : base()
        {
            FIgnorePasswordCheck = false;
            FPassword = "";
            FHeaderRead = false;
            FHeaderData = SBUtils.__Global.EmptyArray();
        }

        public override void Destroy()
        {
            SBUtils.__Global.ReleaseArray(ref FHeaderData);
            SBUtils.__Global.ReleaseString(ref FPassword);
            base.Destroy();
        }

        public override void InitializeProcessing()
        {
            base.InitializeProcessing();
            if ((FCryptoProviderManager != null) && (FCryptoProviderManager is SBCryptoProvManager.TElFIPSCompliantCryptoProviderManager))
            {
                throw new EElZipError(124956, "Old-style encryption is not available in FIPS mode");
            }

            // The buffered header is cleared so each entry starts fresh; FCtx is keyed later, in
            // ProcessBlock, once a passphrase is known.
            SBUtils.__Global.SetLength(ref FHeaderData, 0);
            FHeaderRead = false;
        }

        /// <summary>
        /// The first 12 bytes are the encrypted header: once all are in, passwords are tried until
        /// its last byte matches the CRC-32's top byte (the time's high byte for entries with a
        /// data descriptor); the rest is decrypted and passed on.
        /// </summary>
        public override void ProcessBlock(System.Byte[] Buffer, System.Int32 Index, ref System.Int32 Size)
        {
            // Start moves past the bytes taken for the header, so it marks the first data byte in
            // Buffer.
            System.Int32 Start = Index;
            if (!FHeaderRead)
            {
                // Only as many bytes as the header still needs are taken. For example, with 5
                // bytes already buffered and Size 20, Take is 7 and Start becomes Index+7.
                System.Int32 Take = System.Math.Min(12 - FHeaderData.Length, Size);
                FHeaderData = SBUtils.__Global.SBConcatArrays(FHeaderData, SBUtils.__Global.Copy(Buffer, Index, Take));
                Start += Take;
                if (FHeaderData.Length < 12)
                {
                    // Every byte went into the header, so nothing is output yet and Size is left
                    // unchanged.
                    return;
                }

                System.Byte Check = (this.ProcessingEntry.Flags & 8u) != 0 ? (System.Byte)(this.ProcessingEntry.Attributes.RawLastModTime >> 8) : (System.Byte)(this.ProcessingEntry.CRC32 >> 24);
                System.Byte[] Header = new System.Byte[12];
                while (true)
                {
                    System.String Passphrase = "";
                    System.Boolean Cancel = false;
                    DoPasswordNeeded(this.ProcessingEntry, ref Passphrase, ref Cancel);
                    System.Byte[] PasswordBytes = SBUtils.__Global.BytesOfString(Passphrase);
                    // The context is reset on each attempt, so key state from a failed passphrase
                    // does not carry over.
                    SBZipUtils.__Global.ZipInitializeEncryption(ref FCtx);
                    SBZipUtils.__Global.ZipUpdateKeys(ref FCtx, PasswordBytes, 0, PasswordBytes.Length);
                    // The header is decrypted into a separate array, so FHeaderData stays
                    // encrypted for the next try. Decrypting it also advances FCtx to where the
                    // data starts.
                    SBZipUtils.__Global.ZipDecrypt(ref FCtx, FHeaderData, 0, 12, ref Header, 0);
                    System.Byte Stored = Header[11];
                    if (FIgnorePasswordCheck || Stored == Check)
                    {
                        break;
                    }

                    // On a mismatch the loop asks again unless Cancel is set. With Password set or
                    // no handler, Cancel is already true, so the first mismatch throws.
                    if (Cancel)
                    {
                        throw new EElZipError(124937, "Invalid password");
                    }
                }

                FHeaderRead = true;
            }

            // The count of data bytes after the header. For example, with Index 100, Size 20 and
            // Start 107, Count is 13.
            System.Int32 Count = Index + Size - Start;
            if (Count > 0)
            {
                System.Byte[] OutputBuffer = new System.Byte[Count];
                SBZipUtils.__Global.ZipDecrypt(ref FCtx, Buffer, Start, Count, ref OutputBuffer, 0);
                DoOutputData(OutputBuffer, 0, Count);
            }
        }

        public override void FinalizeProcessing()
        {
            base.FinalizeProcessing();
        }

        public System.String Password
        {
            get
            {
                return FPassword;
            }
            set
            {
                FPassword = value;
            }
        }

        /// <summary>
        /// Becomes true once a passphrase has passed the check, or was accepted through
        /// IgnorePasswordCheck.
        /// </summary>
        public System.Boolean HeaderRead
        {
            get
            {
                return FHeaderRead;
            }
        }

        public System.Boolean IgnorePasswordCheck
        {
            get
            {
                return FIgnorePasswordCheck;
            }
            set
            {
                FIgnorePasswordCheck = value;
            }
        }

        public TSBZipPasswordNeededEvent OnPasswordNeeded
        {
            get
            {
                return FOnPasswordNeeded;
            }
            set
            {
                FOnPasswordNeeded = value;
            }
        }
    }

    public class TElZipStrongEncryptionBaseUnit : TElZipProcessingUnit
    {
        protected System.String FPassword;
        protected TSBZipPasswordNeededEvent FOnPasswordNeeded;
        /// <summary>
        /// Maps an archive algorithm id to a factory algorithm and mode. Unknown ids yield null,
        /// which ZipCipher turns into an error. The factory is freed in finally, even if
        /// CreateInstance throws.
        /// </summary>
        protected SBSymmetricCrypto.TElSymmetricCrypto ZipCipherInstance(System.UInt32 Algorithm)
        {
            SBSymmetricCrypto.TElSymmetricCrypto Result;
            SBSymmetricCrypto.TElSymmetricCryptoFactory Fac;
            Fac = new SBSymmetricCrypto.TElSymmetricCryptoFactory();
            try
            {
                // Ciphers are created through the unit's own provider manager.
                Fac.CryptoProviderManager = FCryptoProviderManager;
                switch (Algorithm)
                {
                    case 26113:
                        Result = Fac.CreateInstance(28674, SBSymmetricCrypto.TSBSymmetricCryptoMode.cmCBC);
                        break;
                    case 26114:
                        Result = Fac.CreateInstance(28676, SBSymmetricCrypto.TSBSymmetricCryptoMode.cmDefault);
                        break;
                    case 26115:
                        Result = Fac.CreateInstance(28675, SBSymmetricCrypto.TSBSymmetricCryptoMode.cmCBC);
                        break;
                    case 26126:
                        Result = Fac.CreateInstance(28677, SBSymmetricCrypto.TSBSymmetricCryptoMode.cmCBC);
                        break;
                    case 26127:
                        Result = Fac.CreateInstance(28678, SBSymmetricCrypto.TSBSymmetricCryptoMode.cmCBC);
                        break;
                    case 26128:
                        Result = Fac.CreateInstance(28679, SBSymmetricCrypto.TSBSymmetricCryptoMode.cmCBC);
                        break;
                    case 26370:
                        Result = Fac.CreateInstance(28676, SBSymmetricCrypto.TSBSymmetricCryptoMode.cmDefault);
                        break;
                    case 26400:
                        Result = Fac.CreateInstance(28688, SBSymmetricCrypto.TSBSymmetricCryptoMode.cmCBC);
                        break;
                    case 26401:
                        Result = Fac.CreateInstance(28689, SBSymmetricCrypto.TSBSymmetricCryptoMode.cmCBC);
                        break;
                    case 26625:
                        Result = Fac.CreateInstance(28673, SBSymmetricCrypto.TSBSymmetricCryptoMode.cmDefault);
                        break;
                    default:
                        Result = null;
                        break;
                }
            }
            finally
            {
                object FacObject = (object)(Fac);
                SBUtils.__Global.FreeAndNil(ref FacObject);
                Fac = (SBSymmetricCrypto.TElSymmetricCryptoFactory)(FacObject);
            }

            return Result;
        }

        /// <summary>
        /// A cipher of the archive algorithm id keyed with Key and the block-sized start of IV,
        /// with PKCS#5 padding when Pad is set (stream ciphers take none).
        /// </summary>
        protected SBSymmetricCrypto.TElSymmetricCrypto ZipCipher(System.UInt32 Algorithm, System.Byte[] Key, System.Byte[] IV, System.Boolean Pad)
        {
            SBSymmetricCrypto.TElSymmetricCrypto Result = ZipCipherInstance(Algorithm);
            if (Result == null)
            {
                throw new EElZipError(124933, "Encryption algorithm is not supported");
            }

            SBSymmetricCrypto.TElSymmetricKeyMaterial KeyMaterial = new SBSymmetricCrypto.TElSymmetricKeyMaterial((SBCryptoProv.TElCustomCryptoProvider)null);
            KeyMaterial.Key = Key;
            if (!Result.IsStreamCipher)
            {
                // Block ciphers take only the first BlockSize bytes of IV: a 16-byte IV with an
                // 8-byte block uses bytes 0..7, and a shorter IV is used whole. Stream ciphers get
                // no IV.
                KeyMaterial.IV = SBUtils.__Global.Copy(IV, 0, System.Math.Min(Result.BlockSize, IV.Length));
            }

            Result.KeyMaterial = KeyMaterial;
            Result.Padding = Pad && !Result.IsStreamCipher ? SBSymmetricCrypto.TSBSymmetricCipherPadding.cpPKCS5 : SBSymmetricCrypto.TSBSymmetricCipherPadding.cpNone;
            return Result;
        }

        /// <summary>En- or decrypts a whole buffer in one go.</summary>
        protected System.Byte[] ZipCrypt(System.UInt32 Algorithm, System.Byte[] Key, System.Byte[] IV, System.Boolean Pad, System.Byte[] Data, System.Boolean Encrypt)
        {
            SBSymmetricCrypto.TElSymmetricCrypto Cipher = ZipCipher(Algorithm, Key, IV, Pad);
            // The output buffer is 64 bytes longer than the input to leave room for padding
            // growth. Size goes in as the capacity and comes back as the byte count written.
            System.Byte[] Result = new System.Byte[Data.Length + 64];
            System.Int32 Size = Result.Length;
            if (Encrypt)
            {
                Cipher.Encrypt(Data, 0, Data.Length, ref Result, 0, ref Size);
            }
            else
            {
                Cipher.Decrypt(Data, 0, Data.Length, ref Result, 0, ref Size);
            }

            // without padding the output is as long as the input
            return SBUtils.__Global.Copy(Result, 0, Pad ? Size : Data.Length);
        }

        /// <summary>
        /// The data cipher of strong encryption: it goes on from the validation data under the same
        /// key, as one CBC chain (a block cipher starts from the validation data's last block, a
        /// stream cipher runs past it), with PKCS#5 padding at the end.
        /// </summary>
        protected SBSymmetricCrypto.TElSymmetricCrypto ZipDataCipher(System.UInt32 Algorithm, System.Byte[] Key, System.Byte[] IV, System.Byte[] Validation, System.Boolean Encrypt)
        {
            // The first cipher shows whether this is a stream cipher and what the block size is. A
            // block cipher is then rebuilt with the last block of Validation as its IV; for
            // example, a 16-byte block and 48-byte Validation use bytes 32..47.
            SBSymmetricCrypto.TElSymmetricCrypto Result = ZipCipher(Algorithm, Key, IV, true);
            if (!Result.IsStreamCipher)
            {
                Result = ZipCipher(Algorithm, Key, SBUtils.__Global.Copy(Validation, Validation.Length - Result.BlockSize, Result.BlockSize), true);
            }

            // Skipped is scratch space; whatever is written to it is discarded.
            System.Byte[] Skipped = new System.Byte[Validation.Length + 64];
            System.Int32 Size = Skipped.Length;
            if (Encrypt)
            {
                // The returned cipher is already initialized for one direction.
                Result.InitializeEncryption();
                if (Result.IsStreamCipher)
                {
                    // For encryption, zeros of the validation's length are pushed through, and for
                    // decryption the validation itself. Either way, the keystream advances by
                    // Validation.Length bytes before the data.
                    Result.EncryptUpdate(new System.Byte[Validation.Length], 0, Validation.Length, ref Skipped, 0, ref Size);
                }
            }
            else
            {
                Result.InitializeDecryption();
                if (Result.IsStreamCipher)
                {
                    Result.DecryptUpdate(Validation, 0, Validation.Length, ref Skipped, 0, ref Size);
                }
            }

            return Result;
        }

        /// <summary>
        /// Same precedence as in the old-style decryptor: Password first, then the event, otherwise
        /// an empty passphrase with Cancel set.
        /// </summary>
        protected void DoPasswordNeeded(System.Object Param, ref System.String Passphrase, ref System.Boolean Cancel)
        {
            if ((FPassword != null ? FPassword.Length : 0) > 0)
            {
                Passphrase = FPassword;
                Cancel = true;
            }
            else if (FOnPasswordNeeded != null)
            {
                FOnPasswordNeeded(this, Param, ref Passphrase, ref Cancel);
            }
            else
            {
                Passphrase = "";
                Cancel = true;
            }
        }

        public override void Destroy()
        {
            SBUtils.__Global.ReleaseString(ref FPassword);
            base.Destroy();
        }

        public System.String Password
        {
            get
            {
                return FPassword;
            }
            set
            {
                FPassword = value;
            }
        }

        public TSBZipPasswordNeededEvent OnPasswordNeeded
        {
            get
            {
                return FOnPasswordNeeded;
            }
            set
            {
                FOnPasswordNeeded = value;
            }
        }

        public TElZipStrongEncryptionBaseUnit() : base()
        {
        }
    }
}
