/*
 * Encrypts data into PKCS#7 messages, either enveloped for every certificate in a storage or
 * encrypted under a caller-supplied symmetric key, from byte buffers or from streams. Each public
 * Encrypt first runs the license check, then builds a message. It sizes or selects the algorithm,
 * fixes the key and IV lengths, fills them with random bytes and writes the algorithm parameters.
 * It then encrypts the content in one shot, or wraps it in a chunked encrypting stream, and saves
 * the message. FAlgorithm and FBitsInKey are shared state that CalculateEstimatedSize and
 * AdjustKeyAndIVLengths rewrite, so the order of those calls decides the key sizes used. Failures
 * come back as integer error codes, with 0 meaning success.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;
using SBMessages;
using SBX509;
using SBCustomCertStorage;
using SBPublicKeyCrypto;
using SBSymmetricCrypto;
using SBCryptoProv;
using SBRandom;
using SBUtils;

namespace SBMessages
{
	using SBPKCS7;
	using static SBConstants.__Global;
	using static SBUtils.__Global;

	/// <summary>
	/// Holds the recipient storage, the chosen content algorithm and the key size, plus a random
	/// generator seeded at construction, so one instance can encrypt many messages with a fresh
	/// content key each time.
	/// </summary>
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
	public class TElMessageEncryptor : TElMessageProcessor
    {
		/// <summary>
		/// Algorithm identifiers compared against FAlgorithm to pick the mode, key sizing and
		/// parameter encoding.
		/// </summary>
		private const int SB_ALGORITHM_CNT_RC4 = 28673;
		private const int SB_ALGORITHM_CNT_3DES = 28675;
		private const int SB_ALGORITHM_CNT_RC2 = 28676;

		/// <summary>
		/// Error codes returned by the Encrypt overloads; the buffer overflow code also comes with
		/// the required size written back to OutSize when the size check fails.
		/// </summary>
		private const int SB_ERROR_OUTPUT_BUFFER_OVERFLOW = 8196;
		private const int SB_ERROR_MSG_INVALID_CERTIFICATE = 8199;
		private const int SB_ERROR_MSG_INVALID_ALGORITHM = 8200;
		private const int SB_ERROR_MSG_CANNOT_ENCRYPT = 8201;
		private const int SB_ERROR_WRONG_KEY = 8202;
		private const int SB_ERROR_MSG_CANNOT_SAVE = 8213;

		/// <summary>
		/// Recipients for the enveloped paths; a null or empty storage makes those paths return
		/// SB_ERROR_MSG_INVALID_CERTIFICATE.
		/// </summary>
		private TElCustomCertStorage FCertStorage;
		/// <summary>
		/// Content cipher; CalculateEstimatedSize can overwrite it on the enveloped paths.
		/// </summary>
		private int FAlgorithm;
		/// <summary>
		/// Requested key size in bits, read and normalised by AdjustKeyAndIVLengths only for RC2
		/// and RC4; 0 there means 128.
		/// </summary>
		private int FBitsInKey;
		/// <summary>
		/// Source of every content key and IV, seeded once in the constructor and freed in Dispose.
		/// </summary>
		private TElRandom FRandom;
		private bool FUseUndefSize;
		private bool FUseImplicitContentEncoding;
		private short FEncryptionOptions;

		protected void SetCertStorage(TElCustomCertStorage Value)
        {
            FCertStorage = Value;
        }

		/// <summary>
		/// Fills both buffers with random bytes at their current lengths, so AdjustKeyAndIVLengths
		/// must size them first; a null buffer is treated as length 0.
		/// </summary>
		protected void GenerateContentKey(ref byte[] KeyBuffer, ref byte[] IVBuffer)
        {
            FRandom.Generate(ref KeyBuffer, (System.Array)KeyBuffer == null ? 0 : ((System.Array)KeyBuffer).Length);
            FRandom.Generate(ref IVBuffer, (System.Array)IVBuffer == null ? 0 : ((System.Array)IVBuffer).Length);
        }

		/// <summary>
		/// Encrypts InBuffer in one call with the current algorithm, PKCS5 padding and the given
		/// key and IV. On entry OutSize is the room in OutBuffer, and on success it holds the bytes
		/// written. It returns false when the factory yields no cipher or when anything throws, so
		/// callers only see success or failure.
		/// </summary>
		protected bool EncryptContent(byte[] InBuffer, ref byte[] OutBuffer, ref int OutSize, byte[] Key, byte[] IV)
        {
            bool result;
            TElSymmetricCryptoFactory Factory;
            TElSymmetricCrypto Encryption;
            TElSymmetricKeyMaterial Material;

            result = true;

            try
            {
                Factory = new TElSymmetricCryptoFactory();
                try
                {
                    // RC4 is a stream cipher and gets the default mode; every other algorithm runs
                    // in CBC, which is why the callers size the output with room for padding.
                    Encryption = Factory.CreateInstance(FAlgorithm, (FAlgorithm != SB_ALGORITHM_CNT_RC4) ? TSBSymmetricCryptoMode.cmCBC : TSBSymmetricCryptoMode.cmDefault);
                }
                finally
                {
                    // The factory is only needed to create the cipher, so it is freed at once,
                    // even if creation throws.
                    object tempObject = Factory; FreeAndNil(ref tempObject); Factory = tempObject as TElSymmetricCryptoFactory;
                }
                if ((object)Encryption != null)
                {
                    try
                    {
                        Material = new TElSymmetricKeyMaterial((TElCustomCryptoProvider)null);
                        try
                        {
                            Material.Key = Key;
                            Material.IV = IV;
                            Encryption.KeyMaterial = Material;
                            Encryption.Padding = TSBSymmetricCipherPadding.cpPKCS5;

                            // Cipher progress is routed to HandleProgress so long encryptions
                            // report through this component.
                            Encryption.OnProgress += HandleProgress;
                            Encryption.Encrypt(InBuffer, 0, (System.Array)InBuffer == null ? 0 : ((System.Array)InBuffer).Length, ref OutBuffer, 0, ref OutSize);
                        }
                        finally
                        {
                            object tempObject1 = Material; FreeAndNil(ref tempObject1); Material = tempObject1 as TElSymmetricKeyMaterial;
                        }
                    }
                    finally
                    {
                        object tempObject2 = Encryption; FreeAndNil(ref tempObject2); Encryption = tempObject2 as TElSymmetricCrypto;
                    }
                }
                else
                    result = false;
            }
            catch
            {
                result = false;
            }
            return result;
        }

		/// <summary>
		/// Builds the RC2 parameter bytes from the key length in bytes and the IV. For a 4-byte key
		/// it emits only a fixed two-byte prefix followed by the IV. Otherwise it starts with a
		/// three-byte prefix and one byte taken from RC2KeyLength2Identifiers at the key length in
		/// bits. It then appends the same two-byte prefix and the IV, and finally puts a leading
		/// '0' and a one-byte total length before everything.
		/// </summary>
		protected internal static byte[] FillRC2Params(int KeyLen, byte[] IV)
        {
            byte[] result;

            if (KeyLen == 4)
            {
                result = (byte[])((TBufferTypeConst)"\x04\x08" + IV);
            }
            else
            {
                // KeyLen << 3 turns the byte length into bits, e.g. a 16-byte key looks up entry
                // 128.
                result = (byte[])(TBufferTypeConst)("\x02\x02\x00" + new System.String((char)SBMessages.__Global.RC2KeyLength2Identifiers[KeyLen << 3], 1));
                result = (byte[])(result + (TBufferTypeConst)"\x04\x08" + IV);
                // The length is stored as a single byte, e.g. 3 + 2 + 8 = 13 bytes of body for an
                // 8-byte IV gives a 15-byte result.
                result = (byte[])((TBufferTypeConst)'0' + (char)((int)((System.Array)result == null ? 0 : ((System.Array)result).Length)) + result);
            }
            return result;
        }

		/// <summary>
		/// Always returns the 3DES identifier and sets Bits to 192, whatever Algs holds.
		/// </summary>
		protected int ChooseEncryptionAlgorithm(TSBLongwordPair[][] Algs, ref int Bits)
        {
            int result;
            result = SB_ALGORITHM_CNT_3DES;
            Bits = 192;
            return result;
        }

		/// <summary>
		/// Frees the random generator only on an explicit dispose; the FDisposed guard makes
		/// repeated calls no-ops, and the base class is always disposed even if freeing throws.
		/// </summary>
		protected override void Dispose(bool Disposing)
        {
            if (!FDisposed)
            {
                try
                {
                    if (Disposing)
                    {
                        {
                            object tempObject = FRandom; FreeAndNil(ref tempObject); FRandom = tempObject as TElRandom;
                        }
                    }
                    FDisposed = true;
                }
                finally
                {
                    base.Dispose(Disposing);
                }
            }
        }

		/// <summary>
		/// Sets the lengths of Key and IV for FAlgorithm and returns false if the algorithm is
		/// unknown to the factory. RC2 and RC4 derive the key length from FBitsInKey and store the
		/// normalised value back into the field. Other algorithms take the factory's default key
		/// and block lengths.
		/// </summary>
		protected bool AdjustKeyAndIVLengths(ref byte[] Key, ref byte[] IV)
        {
            bool result;
            TElSymmetricCryptoFactory Factory;
            int KeyLength = default, IVLength = default;

            if (FAlgorithm == SB_ALGORITHM_CNT_RC2)
            {
                // Normalising order: above 255 becomes 240, 0 becomes 128, then round down to a
                // multiple of 8. For example 300 gives 240 bits (30 bytes), and 100 gives 96 bits
                // (12 bytes).
                if (FBitsInKey > 255)
                    FBitsInKey = 240;

                if (FBitsInKey == 0)
                    FBitsInKey = 128;

                if (FBitsInKey % 8 != 0)
                    FBitsInKey = (FBitsInKey / 8) * 8;

				SetLength(ref Key, (int)(FBitsInKey >> 3));
                // RC2 always uses an 8-byte IV, matching the fixed IV encoding in FillRC2Params.
                SetLength(ref IV, 8);

                result = true;
            } 
			else if (FAlgorithm == SB_ALGORITHM_CNT_RC4)
            {
                if (FBitsInKey > 255)
                    FBitsInKey = 240;

                if (FBitsInKey == 0)
                    FBitsInKey = 128;

                if (FBitsInKey % 8 != 0)
                    FBitsInKey = (FBitsInKey / 8) * 8;

				SetLength(ref Key, FBitsInKey >> 3);
                // RC4 takes no IV, so the IV is empty and the output buffers get no padding room.
                SetLength(ref IV, 0);

                result = true;
            }
            else
            {
                Factory = new TElSymmetricCryptoFactory();
                try
                {
                    result = Factory.GetDefaultKeyAndBlockLengths(FAlgorithm, ref KeyLength, ref IVLength);
                }
                finally
                {
                    object tempObject = Factory; FreeAndNil(ref tempObject); Factory = tempObject as TElSymmetricCryptoFactory;
                }
                if (result)
                {
                    SetLength(ref Key, KeyLength);
                    SetLength(ref IV, IVLength);
                }
            }
            return result;
        }

		/// <summary>
		/// Returns an upper estimate of the output size for the enveloped buffer path and, as a
		/// side effect, may reset the algorithm. Per certificate it adds the TempVersion value from
		/// GetRSAParams. It then adds issuer OID, value and serial number lengths for each issuer
		/// RDN entry, plus 20 bytes per entry. InSize and 512 bytes of slack come last.
		/// </summary>
		protected int CalculateEstimatedSize(int InSize)
        {
            int result;
            int I = 0, J, Bits = default;
            TSBLongwordPair[][] Algs = new TSBLongwordPair[0][];
            int TempAlg = default, TempVersion = default, Y = default;
            byte[] TempOID = null, TempValue = null;

            result = 0;

            for (I = 0; I <= FCertStorage.Count - 1; I++)
            {
                TempVersion = 0;
                Y = 0;

                SetLength(ref TempOID, 0);
                SetLength(ref TempValue, 0);

                // TempOID, TempValue and the counters are reset each pass so one certificate's
                // values never carry into the next.
                FCertStorage[I].GetRSAParams(ref TempOID, ref TempVersion, ref TempValue, ref Y);
                result = result + TempVersion;

                for (J = 0; J <= FCertStorage[I].IssuerRDN.Count - 1; J++)
                {
                    // The serial number length is added once per RDN entry, not once per
                    // certificate. For example, two entries with a 3-byte OID, a 10-byte value and
                    // a 16-byte serial add 2 * 29 + 2 * 20 = 98.
                    result = result + ((System.Array)FCertStorage[I].IssuerRDN.get_OIDs(J) == null ? 0 : ((System.Array)FCertStorage[I].IssuerRDN.get_OIDs(J)).Length) + ((System.Array)FCertStorage[I].IssuerRDN.get_Values(J) == null ? 0 : ((System.Array)FCertStorage[I].IssuerRDN.get_Values(J)).Length) + ((System.Array)FCertStorage[I].SerialNumber == null ? 0 : ((System.Array)FCertStorage[I].SerialNumber).Length);
                }

                result = result + FCertStorage[I].IssuerRDN.Count * 20;
            }

            // Unless bit 0 of EncryptionOptions is set, the chosen algorithm replaces whatever
            // Algorithm and BitsInKey held, so that bit is needed to keep a caller's choice.
            if ((1 & EncryptionOptions) == 0)
            {
                TempAlg = ChooseEncryptionAlgorithm(Algs, ref Bits);

                FBitsInKey = Bits;
                FAlgorithm = TempAlg;
            }

            // For example, a 1000-byte input with 98 bytes of certificate data and TempVersion v
            // gives 1610 + v.
            result = result + InSize;

            result = result + 512;

            return result;
        }

		/// <summary>
		/// Stores the content encryption parameters on the enveloped data. RC2 uses FillRC2Params
		/// and RC4 a fixed two-byte value. Any other cipher gets a one-byte prefix, a one-byte IV
		/// length, then the IV; an 8-byte IV yields 10 bytes.
		/// </summary>
		protected void SetupAlgorithmParams(TElPKCS7EnvelopedData EnvData, byte[] Key, byte[] IV)
        {
            if (FAlgorithm == SB_ALGORITHM_CNT_RC2)
                EnvData.EncryptedContent.ContentEncryptionAlgorithmParams = FillRC2Params((System.Array)Key == null ? 0 : ((System.Array)Key).Length, IV);
			else
				if (FAlgorithm == SB_ALGORITHM_CNT_RC4)
                EnvData.EncryptedContent.ContentEncryptionAlgorithmParams = new byte[]{0x05, 0};
            else
                EnvData.EncryptedContent.ContentEncryptionAlgorithmParams = (byte[])((TBufferTypeConst)'\x04' + (char)((int)((System.Array)IV == null ? 0 : ((System.Array)IV).Length)) + IV);
        }

		/// <summary>
		/// Wraps Source in a chunked stream that encrypts as it is read; SourceCount is narrowed to
		/// Int32, and progress is forwarded through OnEncStreamProgress.
		/// </summary>
		protected System.IO.Stream CreateEncryptingStream(System.IO.Stream Source, long SourceCount, byte[] Key, byte[] IV)
        {
            System.IO.Stream result;
            result = new TElChunkedEncryptingStream(Source, FAlgorithm, Key, IV, (Int32)SourceCount);
            (result as TElChunkedEncryptingStream).OnProgress += OnEncStreamProgress;
            return result;
        }

		/// <summary>
		/// Cancel is cleared before forwarding, so with no handler attached the stream is never
		/// cancelled.
		/// </summary>
		protected void OnEncStreamProgress(object Sender, Int64 Total, Int64 Current, ref bool Cancel)
        {
            Cancel = false;
            if ((object)FOnProgress != null)
                FOnProgress(this, Total, Current, ref Cancel);
        }

		/// <summary>
		/// Seeds the generator with 12 bytes: 4 bytes of the tick count, then the 8 bytes of the
		/// current time as an OLE date. Defaults are 3DES, indefinite-length encoding, no OAEP and
		/// explicit content encoding, with FBitsInKey left at 0.
		/// </summary>
		public TElMessageEncryptor(System.ComponentModel.Component AOwner) 
        {
            byte[] Temp = null;
            SetLength(ref Temp, 12);
            Move(System.BitConverter.GetBytes((uint)System.Environment.TickCount), 0, Temp, 0, 4);
            Move(System.BitConverter.GetBytes(System.DateTime.Now.ToOADate()), 0, Temp, 4, 8);
            FRandom = new TElRandom();
            FRandom.Randomize(Temp);

			FAlgorithm = SB_ALGORITHM_CNT_3DES;
			FUseUndefSize = true;
			FUseOAEP = false;
			FUseImplicitContentEncoding = false;

			FDisposed = false;
			FErrorInfo = "";
        }

		public TElMessageEncryptor() : 
			this(null)
        {
        }

		/// <summary>
		/// Envelops InBuffer for all certificates in CertStorage. It throws if the license lacks
		/// PKI coverage, and otherwise returns the code from EncryptBuffer.
		/// </summary>
		public int Encrypt(byte[] InBuffer, ref byte[] OutBuffer, ref int OutSize)
        {
            CheckLicenseKey();
            if (!TSBLicenseTypes.op_In(TSBLicenseType.ltPKI, GetLicense()))
                throw new ESecureBlackboxError("SecureBlackbox license doesn't cover the requested functionality.");

            // When the version or user checks differ, a notice is shown and the call blocks for
            // 1.5 seconds before encrypting.
            if ((GetVersion() != 0 || GetUserName() != GetCompanyName()))
            {
                ShowNagScreen();
                System.Threading.Thread.Sleep(1500);
            }

            return EncryptBuffer(InBuffer, ref OutBuffer, ref OutSize);
        }

		/// <summary>
		/// Encrypt's work after its licence check.
		/// </summary>
		internal int EncryptBuffer(byte[] InBuffer, ref byte[] OutBuffer, ref int OutSize)
        {
            int result;
            TElPKCS7Message Message;
            TElPKCS7EnvelopedData EnvData;
            TElPKCS7Recipient Recipient;
            byte[] Key = null;
            byte[] IV = null;
            byte[] Data = null;
            int Size = 0, I, Index, LocalSize;

            // Clears the error text so it only reflects this call.
            FErrorInfo = "";

            if (((FCertStorage != null) == false || FCertStorage.Count <= 0))
            {
                result = SB_ERROR_MSG_INVALID_CERTIFICATE;
                return result;
            }

            try
            {
                // Runs before the key sizing because it may switch FAlgorithm and FBitsInKey; any
                // exception, e.g. from reading a certificate, becomes SB_ERROR_MSG_CANNOT_ENCRYPT
                // with OutSize set to 0.
                Size = CalculateEstimatedSize((int)((System.Array)InBuffer == null ? 0 : ((System.Array)InBuffer).Length));
            }
            catch
            {
                OutSize = 0;
                result = SB_ERROR_MSG_CANNOT_ENCRYPT;
                return result;
            }

            // The check is against the estimate, not the real size, so a caller must offer at
            // least the estimate even when the final message is smaller; the estimate is written
            // back so the caller can retry.
            if (Size > OutSize)
            {
                OutSize = Size;
                result = SB_ERROR_OUTPUT_BUFFER_OVERFLOW;
                return result;
            }

            Message = new TElPKCS7Message();
            Message.UseUndefSize = FUseUndefSize;
            Message.ContentType = TSBPKCS7ContentType.ctEnvelopedData;

            EnvData = Message.EnvelopedData;
            EnvData.Version = 0;

            if (AdjustKeyAndIVLengths(ref Key, ref IV) == false)
            {
                result = SB_ERROR_MSG_INVALID_ALGORITHM;
                {
                    object tempObject = Message; FreeAndNil(ref tempObject); Message = tempObject as TElPKCS7Message;
                }
                return result;
            }

            // Key and IV now have the lengths set by AdjustKeyAndIVLengths and get fresh random
            // contents for this message only.
            GenerateContentKey(ref Key, ref IV);

            for (I = 0; I <= FCertStorage.Count - 1; I++)
            {
                Index = EnvData.AddRecipient();
                Recipient = EnvData[Index];

                // A certificate that FillRecipient cannot use is dropped rather than failing the
                // whole message.
                if (FillRecipient(Recipient, FCertStorage[I], Key) == false)
                    EnvData.RemoveRecipient(Index);
            }

            // Only when no certificate could be used at all does the call fail, after freeing the
            // message.
            if (EnvData.RecipientCount == 0)
            {
                {
                    object tempObject1 = Message; FreeAndNil(ref tempObject1); Message = tempObject1 as TElPKCS7Message;
                }
                result = SB_ERROR_MSG_INVALID_CERTIFICATE;
                return result;
            }

            EnvData.ContentEncryptionAlgorithm = FAlgorithm;
            EnvData.EncryptedContent.ContentType = (byte[])SB_OID_PKCS7_DATA;
            EnvData.EncryptedContent.ContentEncryptionAlgorithm = GetOIDByAlgorithm(FAlgorithm);
            EnvData.EncryptedContent.UseImplicitContentEncoding = UseImplicitContentEncoding;

            SetupAlgorithmParams(EnvData, Key, IV);

            // Room for the ciphertext is the input plus two IV lengths, enough for one block of
            // PKCS5 padding. For example, 100 bytes with an 8-byte IV allocate 116, and 3DES then
            // writes 104.
            LocalSize = (int)(((System.Array)InBuffer == null ? 0 : ((System.Array)InBuffer).Length) + 2 * ((System.Array)IV == null ? 0 : ((System.Array)IV).Length));
			SetLength(ref Data, LocalSize);

            if (EncryptContent(InBuffer, ref Data, ref LocalSize, Key, IV) == false)
            {
                {
                    object tempObject2 = Message; FreeAndNil(ref tempObject2); Message = tempObject2 as TElPKCS7Message;
                }
                result = SB_ERROR_MSG_CANNOT_ENCRYPT;
                return result;
            }

            // Trims the buffer to the bytes the cipher actually wrote.
            SetLength(ref Data, LocalSize);

            EnvData.EncryptedContent.EncryptedContent = Data;

            result = 0;
            // The message is freed on both outcomes; a failed save is reported as an output
            // overflow.
            if (((Message.SaveToBuffer(ref OutBuffer, ref OutSize)) == false))
                result = SB_ERROR_OUTPUT_BUFFER_OVERFLOW;
            {
                object tempObject3 = Message; FreeAndNil(ref tempObject3); Message = tempObject3 as TElPKCS7Message;
            }

            return result;
        }

		/// <summary>
		/// Builds an encrypted-data message under the caller's Key, with no recipients. It skips
		/// CalculateEstimatedSize, so Algorithm and BitsInKey are used as set. Key must have
		/// exactly the key length AdjustKeyAndIVLengths gives for that algorithm, otherwise
		/// SB_ERROR_WRONG_KEY is returned.
		/// </summary>
		public int Encrypt(byte[] InBuffer, ref byte[] OutBuffer, ref int OutSize, byte[] Key)
        {
            int result;
            TElPKCS7Message Message;
            TElPKCS7EncryptedData EncryptedData;
            byte[] ContentKey = null;
            byte[] IV = null;
            int KeyLength = (int)((System.Array)Key == null ? 0 : ((System.Array)Key).Length), LocalSize;
            byte[] Data = null;

            CheckLicenseKey();
            if (!TSBLicenseTypes.op_In(TSBLicenseType.ltPKI, GetLicense()))
                throw new ESecureBlackboxError("SecureBlackbox license doesn't cover the requested functionality.");

            if ((GetVersion() != 0 || GetUserName() != GetCompanyName()))
            {
                ShowNagScreen();
                System.Threading.Thread.Sleep(1500);
            }

            FErrorInfo = "";

            LocalSize = 0;
            LocalSize += (int)((System.Array)InBuffer == null ? 0 : ((System.Array)InBuffer).Length);
            // A flat 400 bytes of header room on top of the input, with the requirement written
            // back to OutSize when the buffer is smaller.
            LocalSize += 400; // for the headers

            if (LocalSize > OutSize)
            {
                OutSize = LocalSize;
                result = SB_ERROR_OUTPUT_BUFFER_OVERFLOW;
                return result;
            }

            Message = new TElPKCS7Message();
            Message.UseUndefSize = FUseUndefSize;
            Message.ContentType = TSBPKCS7ContentType.ctEncryptedData;

            EncryptedData = Message.EncryptedData;
            EncryptedData.Version = 0;

            if (AdjustKeyAndIVLengths(ref ContentKey, ref IV) == false)
            {
                result = SB_ERROR_MSG_INVALID_ALGORITHM;
                {
                    object tempObject = Message; FreeAndNil(ref tempObject); Message = tempObject as TElPKCS7Message;
                }
                return result;
            }

            if (KeyLength != (int)((System.Array)ContentKey == null ? 0 : ((System.Array)ContentKey).Length))
            {
                result = SB_ERROR_WRONG_KEY;
                {
                    object tempObject1 = Message; FreeAndNil(ref tempObject1); Message = tempObject1 as TElPKCS7Message;
                }
                return result;
            }

            // The random key is immediately overwritten by the caller's key, so only the IV stays
            // random.
            GenerateContentKey(ref ContentKey, ref IV);

            Move(Key, 0, ContentKey, 0, (int)((System.Array)ContentKey == null ? 0 : ((System.Array)ContentKey).Length));

            EncryptedData.EncryptedContent.ContentType = (byte[])SB_OID_PKCS7_DATA;
            EncryptedData.EncryptedContent.ContentEncryptionAlgorithm = GetOIDByAlgorithm(FAlgorithm);
            // Same parameter encoding as SetupAlgorithmParams, applied to the encrypted-data
            // content.
            if (FAlgorithm == SB_ALGORITHM_CNT_RC2)
                EncryptedData.EncryptedContent.ContentEncryptionAlgorithmParams = FillRC2Params((int)((System.Array)ContentKey == null ? 0 : ((System.Array)ContentKey).Length), IV);
			else
                if (FAlgorithm == SB_ALGORITHM_CNT_RC4)
                EncryptedData.EncryptedContent.ContentEncryptionAlgorithmParams = new byte[]{0x05, 0};
            else
                EncryptedData.EncryptedContent.ContentEncryptionAlgorithmParams = (byte[])((TBufferTypeConst)'\x04' + (char)((int)((System.Array)IV == null ? 0 : ((System.Array)IV).Length)) + IV);

            // Same sizing rule as the enveloped path: input plus two IV lengths for padding.
            LocalSize = (int)(((System.Array)InBuffer == null ? 0 : ((System.Array)InBuffer).Length) + 2 * ((System.Array)IV == null ? 0 : ((System.Array)IV).Length));
			SetLength(ref Data, LocalSize);

            if (EncryptContent(InBuffer, ref Data, ref LocalSize, ContentKey, IV) == false)
            {
                {
                    object tempObject2 = Message; FreeAndNil(ref tempObject2); Message = tempObject2 as TElPKCS7Message;
                }
                result = SB_ERROR_MSG_CANNOT_ENCRYPT;
                return result;
            }

            SetLength(ref Data, LocalSize);

            EncryptedData.EncryptedContent.EncryptedContent = Data;

            result = 0;
            if (((Message.SaveToBuffer(ref OutBuffer, ref OutSize)) == false))
                result = SB_ERROR_OUTPUT_BUFFER_OVERFLOW;
            {
                object tempObject3 = Message; FreeAndNil(ref tempObject3); Message = tempObject3 as TElPKCS7Message;
            }

            return result;
        }

		/// <summary>
		/// Offset-based form of the enveloped buffer call. It copies the input slice and encrypts
		/// into a scratch buffer of OutSize bytes. On success it copies OutSize bytes into
		/// OutBuffer at OutStartIndex; on failure OutBuffer is left as it was.
		/// </summary>
		public int Encrypt(byte[] InBuffer, int InStartIndex, int InSize, byte[] OutBuffer, int OutStartIndex, ref int OutSize)
        {
            int result;
            byte[] ABuffer = CloneBuffer(InBuffer, InStartIndex, InSize), ResBuffer = null;
			SetLength(ref ResBuffer, OutSize);
            result = Encrypt(ABuffer, ref ResBuffer, ref OutSize);
            if (result == 0)
                Move(ResBuffer, 0, OutBuffer, OutStartIndex, OutSize);
            return result;
        }
        
		/// <summary>
		/// Offset-based form of the keyed buffer call, with the same slice, scratch buffer and
		/// copy-on-success handling.
		/// </summary>
		public int Encrypt(byte[] InBuffer, int InStartIndex, int InSize, byte[] OutBuffer, int OutStartIndex, ref int OutSize, byte[] Key)
        {
            int result;
            byte[] ABuffer = CloneBuffer(InBuffer, InStartIndex, InSize), ResBuffer = null;
			SetLength(ref ResBuffer, OutSize);
            result = Encrypt(ABuffer, ref ResBuffer, ref OutSize, Key);
            if (result == 0)
                Move(ResBuffer, 0, OutBuffer, OutStartIndex, OutSize);
            return result;
        }
        
		/// <summary>
		/// Envelops InStream into OutStream without buffering the whole input. InCount is passed to
		/// the chunked stream as its byte count. Recipient handling and algorithm parameters match
		/// the buffer path.
		/// </summary>
		public int Encrypt(System.IO.Stream InStream, System.IO.Stream OutStream, [System.Runtime.InteropServices.DefaultParameterValue((int)0)] System.Int64 InCount)
        {
            int result;
            TElPKCS7Message Message;
            TElPKCS7EnvelopedData EnvData;
            TElPKCS7Recipient Recipient;
            byte[] Key = null;
            byte[] IV = null;
            int I = 0, Index;
            System.IO.Stream Stream;

            CheckLicenseKey();
            if (!TSBLicenseTypes.op_In(TSBLicenseType.ltPKI, GetLicense()))
                throw new ESecureBlackboxError("SecureBlackbox license doesn't cover the requested functionality.");

            if ((GetVersion() != 0 || GetUserName() != GetCompanyName()))
            {
                ShowNagScreen();
                System.Threading.Thread.Sleep(1500);
            }

            FErrorInfo = "";

            if (((FCertStorage != null) == false || FCertStorage.Count <= 0))
            {
                result = SB_ERROR_MSG_INVALID_CERTIFICATE;
                return result;
            }

            try
            {
                // Called with 0 only for its side effect of selecting the algorithm; the size it
                // returns is not used on the stream path.
                CalculateEstimatedSize(0);
            }
            catch
            {
                result = SB_ERROR_MSG_CANNOT_ENCRYPT;
                return result;
            }

            Message = new TElPKCS7Message();
            Message.UseUndefSize = FUseUndefSize;
            Message.ContentType = TSBPKCS7ContentType.ctEnvelopedData;

            EnvData = Message.EnvelopedData;
            EnvData.Version = 0;

            if (AdjustKeyAndIVLengths(ref Key, ref IV) == false)
            {
                result = SB_ERROR_MSG_INVALID_ALGORITHM;
                {
                    object tempObject = Message; FreeAndNil(ref tempObject); Message = tempObject as TElPKCS7Message;
                }
                return result;
            }

            GenerateContentKey(ref Key, ref IV);

            for (I = 0; I <= FCertStorage.Count - 1; I++)
            {
                Index = EnvData.AddRecipient();
                Recipient = EnvData[Index];

                if (FillRecipient(Recipient, FCertStorage[I], Key) == false)
                    EnvData.RemoveRecipient(Index);
            }

            if (EnvData.RecipientCount == 0)
            {
                {
                    object tempObject1 = Message; FreeAndNil(ref tempObject1); Message = tempObject1 as TElPKCS7Message;
                }
                result = SB_ERROR_MSG_INVALID_CERTIFICATE;
                return result;
            }

            EnvData.ContentEncryptionAlgorithm = FAlgorithm;
            EnvData.EncryptedContent.ContentType = (byte[])SB_OID_PKCS7_DATA;
            EnvData.EncryptedContent.ContentEncryptionAlgorithm = GetOIDByAlgorithm(FAlgorithm);
            EnvData.EncryptedContent.UseImplicitContentEncoding = UseImplicitContentEncoding;

            SetupAlgorithmParams(EnvData, Key, IV);

            try
            {
                Stream = CreateEncryptingStream(InStream, InCount, Key, IV);
                if (Stream != null)
                {
                    try
                    {
                        // The encrypted content is read from the encrypting stream over its whole
                        // length while the message is saved.
                        EnvData.EncryptedContent.DataSource.Init(Stream, 0, Stream.Length);

                        try
                        {
                            Message.SaveToStream(OutStream);
                            result = 0;
                        }
                        catch
                        {
                            // Save failures get their own code, while failures creating or reading
                            // the stream are reported as an invalid algorithm below.
                            result = SB_ERROR_MSG_CANNOT_SAVE;
                        }
                    }
                    finally
                    {
                        {
                            // The encrypting stream is freed whether or not the save succeeded.
                            object tempObject2 = Stream; FreeAndNil(ref tempObject2); Stream = tempObject2 as System.IO.Stream;
                        }
                    }
                }
                else
                    result = SB_ERROR_MSG_INVALID_ALGORITHM;
            }
            catch
            {
                result = SB_ERROR_MSG_INVALID_ALGORITHM;
            }

            {
                object tempObject3 = Message; FreeAndNil(ref tempObject3); Message = tempObject3 as TElPKCS7Message;
            }

            return result;
        }

		/// <summary>
		/// Stream form of the keyed encryption. Key must match the adjusted key length for the
		/// current algorithm, the IV is random, and no output size check is made before writing to
		/// OutStream.
		/// </summary>
		public int Encrypt(System.IO.Stream InStream, System.IO.Stream OutStream, byte[] Key, [System.Runtime.InteropServices.DefaultParameterValue((int)0)] System.Int64 InCount)
        {
			int result = default;
            TElPKCS7Message Message;
            TElPKCS7EncryptedData EncryptedData;
            byte[] ContentKey = null;
            byte[] IV = null;
            int KeyLength = (int)((System.Array)Key == null ? 0 : ((System.Array)Key).Length);
            System.IO.Stream Stream;

            CheckLicenseKey();
            if (!TSBLicenseTypes.op_In(TSBLicenseType.ltPKI, GetLicense()))
                throw new ESecureBlackboxError("SecureBlackbox license doesn't cover the requested functionality.");

            if ((GetVersion() != 0 || GetUserName() != GetCompanyName()))
            {
                ShowNagScreen();
                System.Threading.Thread.Sleep(1500);
            }

            FErrorInfo = "";

            Message = new TElPKCS7Message();
            Message.UseUndefSize = FUseUndefSize;
            Message.ContentType = TSBPKCS7ContentType.ctEncryptedData;

            EncryptedData = Message.EncryptedData;
            EncryptedData.Version = 0;

            if (AdjustKeyAndIVLengths(ref ContentKey, ref IV) == false)
            {
                result = SB_ERROR_MSG_INVALID_ALGORITHM;
                {
                    object tempObject = Message; FreeAndNil(ref tempObject); Message = tempObject as TElPKCS7Message;
                }
                return result;
            }

            if (KeyLength != (int)((System.Array)ContentKey == null ? 0 : ((System.Array)ContentKey).Length))
            {
                result = SB_ERROR_WRONG_KEY;
                {
                    object tempObject1 = Message; FreeAndNil(ref tempObject1); Message = tempObject1 as TElPKCS7Message;
                }
                return result;
            }

            GenerateContentKey(ref ContentKey, ref IV);

            // The caller's key replaces the random one; the IV generated just before is kept.
            Move(Key, 0, ContentKey, 0, (int)((System.Array)ContentKey == null ? 0 : ((System.Array)ContentKey).Length));

            EncryptedData.EncryptedContent.ContentType = (byte[])SB_OID_PKCS7_DATA;
            EncryptedData.EncryptedContent.ContentEncryptionAlgorithm = GetOIDByAlgorithm(FAlgorithm);
            if (FAlgorithm == SB_ALGORITHM_CNT_RC2)
                EncryptedData.EncryptedContent.ContentEncryptionAlgorithmParams = FillRC2Params((int)((System.Array)ContentKey == null ? 0 : ((System.Array)ContentKey).Length), IV);
			else
				if (FAlgorithm == SB_ALGORITHM_CNT_RC4)
                EncryptedData.EncryptedContent.ContentEncryptionAlgorithmParams = new byte[]{0x05, 0};
            else
                EncryptedData.EncryptedContent.ContentEncryptionAlgorithmParams = (byte[])((TBufferTypeConst)'\x04' + (char)((int)((System.Array)IV == null ? 0 : ((System.Array)IV).Length)) + IV);

            try
            {
                Stream = CreateEncryptingStream(InStream, InCount, ContentKey, IV);
                if (Stream != null)
                {
                    try
                    {
                        EncryptedData.EncryptedContent.DataSource.Init(Stream, 0, Stream.Length);

                        try
                        {
                            Message.SaveToStream(OutStream);
                            result = 0;
                        }
                        catch
                        {
                            result = SB_ERROR_MSG_CANNOT_SAVE;
                        }
                    }
                    finally
                    {
                        {
                            object tempObject2 = Stream; FreeAndNil(ref tempObject2); Stream = tempObject2 as System.IO.Stream;
                        }
                    }
                }
                else
                    result = SB_ERROR_MSG_INVALID_ALGORITHM;
            }
            catch
            {
                // Any exception while creating the stream or setting up the content source is
                // reported as an invalid algorithm.
                result = SB_ERROR_MSG_INVALID_ALGORITHM;
            }

            {
                object tempObject3 = Message; FreeAndNil(ref tempObject3); Message = tempObject3 as TElPKCS7Message;
            }

            return result;
        }

		/// <summary>
		/// Recipients for the enveloped overloads; the keyed overloads do not read it.
		/// </summary>
		public TElCustomCertStorage CertStorage
        {
            get
            {
                return FCertStorage;
            }
            set
            {
                SetCertStorage(value);
            }
        }

		/// <summary>
		/// Honoured by the enveloped overloads only when bit 0 of EncryptionOptions is set, since
		/// CalculateEstimatedSize otherwise replaces it.
		/// </summary>
		public int Algorithm
        {
            get
            {
                return FAlgorithm;
            }
            set
            {
                FAlgorithm = value;
            }
        }

		/// <summary>
		/// Normalised on the next encryption for RC2 and RC4, and the adjusted value replaces what
		/// was set here.
		/// </summary>
		public int BitsInKey
        {
            get
            {
                return FBitsInKey;
            }
            set
            {
                FBitsInKey = value;
            }
        }

		public bool UseUndefSize
        {
            get
            {
                return FUseUndefSize;
            }
            set
            {
                FUseUndefSize = value;
            }
        }

		public bool UseOAEP
        {
            get
            {
                return FUseOAEP;
            }
            set
            {
                FUseOAEP = value;
            }
        }

		/// <summary>
		/// Bit 0 keeps the caller's Algorithm and BitsInKey on the enveloped paths instead of the
		/// 3DES default.
		/// </summary>
		public short EncryptionOptions
        {
            get
            {
                return FEncryptionOptions;
            }
            set
            {
                FEncryptionOptions = value;
            }
        }

		public bool UseImplicitContentEncoding
        {
            get
            {
                return FUseImplicitContentEncoding;
            }
            set
            {
                FUseImplicitContentEncoding = value;
            }
        }
	}
}
