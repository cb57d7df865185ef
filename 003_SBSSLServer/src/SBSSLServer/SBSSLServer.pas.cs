/*
 * Implements the server side of the SSL 3.0 record and handshake cryptography, plus the DTLS
 * flight handling for a TLS server. SSL3InitializeKeys builds the input and output ciphers from
 * the negotiated suite and keys. SSL3Encrypt and SSL3Decrypt then use those ciphers, while
 * SSL3CalculateMAC and SSL3VerifyMAC protect each record using the per-direction sequence numbers.
 * The Finished and CertificateVerify digests are derived from the running handshake hashes
 * FHandshakeMD5 and FHandshakeSHA1. On the DTLS side, incoming handshake fragments are collected
 * until a whole group is complete and then passed to the shared TLS parsing methods, wrapped in
 * flight init, flush and complete calls.
 */
using System;

namespace SBSSLServer
{
    public partial class TElSSLServer : SBSSLCommon.TElSSLClass
    {
        /// <summary>
        /// Keys both directions, and must run after the cipher suite and the write keys and IVs in
        /// FSSL3SecureParams are set. The input cipher decrypts client data with the client write
        /// key and IV. The output cipher encrypts with the server write key and IV. Any failure
        /// reports an error, closes the connection and sets FError instead of throwing, unless
        /// DefaultExceptionHandler asks for a rethrow.
        /// </summary>
        protected internal void SSL3InitializeKeys()
        {
            TElSSLServer Self = this;
            int CryptoType;

            // Maps the suite's EncryptAlgorithm ordinal to the crypto type id that the factory
            // understands. Ordinals 8 and 9, and anything else unlisted, fall to the default id.
            // The null check after creation catches the case where the factory cannot build a
            // cipher for that id.
            switch ((int)FSSL3SecureParams.CipherSuite.EncryptAlgorithm)
            {
                case 0:
                    CryptoType = 28682;
                    break;
                case 1:
                    CryptoType = 28673;
                    break;
                case 2:
                    CryptoType = 28676;
                    break;
                case 3:
                    CryptoType = 28674;
                    break;
                case 4:
                    CryptoType = 28675;
                    break;
                case 5:
                    CryptoType = 28692;
                    break;
                case 6:
                    CryptoType = 28677;
                    break;
                case 7:
                    CryptoType = 28679;
                    break;
                case 10:
                    CryptoType = 28704;
                    break;
                default:
                    CryptoType = 32767;
                    break;
            }
            // Old ciphers are discarded before new ones are created, so a failure below never
            // leaves the previous ciphers half-replaced.
            Self.ResetCryptos();
            try
            {
                SBSymmetricCrypto.TElSymmetricCryptoFactory tempFactory = new SBSymmetricCrypto.TElSymmetricCryptoFactory();
                try
                {
                    // Input and output each get their own instance because each keeps its own
                    // chaining or stream state.
                    FInputCrypto = tempFactory.CreateInstance(CryptoType, SBSymmetricCrypto.TSBSymmetricCryptoMode.cmDefault);
                    FOutputCrypto = tempFactory.CreateInstance(CryptoType, SBSymmetricCrypto.TSBSymmetricCryptoMode.cmDefault);
                }
                finally
                {
                    object tempFactoryObject = tempFactory;
                    SBUtils.__Global.FreeAndNil(ref tempFactoryObject);
                }
            }
            catch (Exception E)
            {
                // Exceptions are swallowed unless the global handler says to rethrow. If creation
                // failed, one of the cryptos stays null and the check below turns that into a
                // connection error.
                if (SBUtils.__Global.DefaultExceptionHandler(E))
                {
                    throw;
                }
            }
            if (FInputCrypto == null || FOutputCrypto == null)
            {
                Self.DoError(SBSSLCommon.__Global.ConvertAlertDescriptionToErrorCode(SBSSLCommon.TSBAlertDescription.adDecompressionFailure), true, false);
                Self.DoCloseConnection(SBSSLCommon.TSBCloseReason.crError);
                FError = true;
                return;
            }
            try
            {
                FInputKeyMaterial = new SBSymmetricCrypto.TElSymmetricKeyMaterial(null);
                FInputKeyMaterial.Key = FSSL3SecureParams.ClientWriteKey;
                FInputKeyMaterial.IV = FSSL3SecureParams.ClientWriteIV;
                FOutputKeyMaterial = new SBSymmetricCrypto.TElSymmetricKeyMaterial(null);
                FOutputKeyMaterial.Key = FSSL3SecureParams.ServerWriteKey;
                FOutputKeyMaterial.IV = FSSL3SecureParams.ServerWriteIV;
                FInputCrypto.KeyMaterial = FInputKeyMaterial;
                // Padding is none because SSL3Encrypt appends the record padding itself and
                // SSL3VerifyMAC reads it back, so the cipher must not add or strip any.
                FInputCrypto.Padding = SBSymmetricCrypto.TSBSymmetricCipherPadding.cpNone;
                FOutputCrypto.KeyMaterial = FOutputKeyMaterial;
                FOutputCrypto.Padding = SBSymmetricCrypto.TSBSymmetricCipherPadding.cpNone;
                FInputCrypto.InitializeDecryption();
                FOutputCrypto.InitializeEncryption();
                // PrevCipherSuite is recorded only after both ciphers are keyed. During a secure
                // handshake, the MAC code reads it to know which suite the active ciphers belong
                // to.
                FSSL3SecureParams.PrevCipherSuite = FSSL3SecureParams.CipherSuite;
            }
            catch (Exception E)
            {
                if (SBUtils.__Global.DefaultExceptionHandler(E))
                {
                    throw;
                }
                Self.DoError(SBSSLCommon.__Global.ConvertAlertDescriptionToErrorCode(SBSSLCommon.TSBAlertDescription.adDecompressionFailure), true, false);
                Self.DoCloseConnection(SBSSLCommon.TSBCloseReason.crError);
                FError = true;
            }
        }

        /// <summary>
        /// Computes the SSL 3.0 record MAC, which is hash(secret + pad2 + hash(secret + pad1 + seq
        /// + type + length + data)). EndPoint selects whose MAC secret and sequence number are
        /// used. The result is returned in ResultBuffer, resized to ResultSize. If the digest is
        /// neither MD5 nor SHA, ResultSize is 0 and ResultBuffer is emptied.
        /// </summary>
        protected internal void SSL3CalculateMAC(byte[] Buffer, byte ContentType, TSBEndPoint EndPoint, ref byte[] ResultBuffer, ref int ResultSize)
        {
            SBHashFunction.TElHashFunction HF;
            byte[] R;
            long N;

            byte[] pad = null;
            SBUtils.__Global.SetLength(ref pad, 48);
            byte[] seq = null;
            SBUtils.__Global.SetLength(ref seq, 8);
            byte[] len = null;
            SBUtils.__Global.SetLength(ref len, 2);

            int BufferLen = Buffer == null ? 0 : Buffer.Length;
            int i;
            SBSSLCommon.TSBDigestAlgorithm DigestAlgorithm;
            // While FSecureHandshake is set, a new suite is being negotiated but records are still
            // protected by the suite the active ciphers were built with, so the MAC follows
            // PrevCipherSuite.
            if (FSecureHandshake)
                DigestAlgorithm = FSSL3SecureParams.PrevCipherSuite.DigestAlgorithm;
            else
                DigestAlgorithm = FSSL3SecureParams.CipherSuite.DigestAlgorithm;

            if (DigestAlgorithm == SBSSLCommon.TSBDigestAlgorithm.daMD5)
            {
                HF = new SBHashFunction.TElHashFunction(28930, (SBCryptoProv.TElCustomCryptoProvider)null);
                try
                {
                    // The MD5 branch uses a 16-byte MAC secret and 48 pad bytes. The SHA branch
                    // below uses a 20-byte secret and only the first 40 bytes of the same 48-byte
                    // pad array.
                    if (EndPoint == TSBEndPoint.epServer)
                        HF.Update(FSSL3SecureParams.ServerWriteMACSecret, 0, 16);
                    else
                        HF.Update(FSSL3SecureParams.ClientWriteMACSecret, 0, 16);
                    for (i = 0; i <= 47; i++)
                        pad[i] = 54;
                    
                    HF.Update(pad);
                    if (EndPoint == TSBEndPoint.epServer)
                        N = FServerSeqNum;
                    else
                        N = FClientSeqNum;
                    // The 64-bit sequence number is written big-endian. For example, N = 258 gives
                    // seq = 00 00 00 00 00 00 01 02.
                    seq[0] = (byte)((N >> 56) & 0xff);
                    seq[1] = (byte)((N >> 48) & 0xff);
                    seq[2] = (byte)((N >> 40) & 0xff);
                    seq[3] = (byte)((N >> 32) & 0xff);
                    seq[4] = (byte)((N >> 24) & 0xff);
                    seq[5] = (byte)((N >> 16) & 0xff);
                    seq[6] = (byte)((N >> 8) & 0xff);
                    seq[7] = (byte)((N) & 0xff);
                    HF.Update(seq);
                    HF.Update(SBUtils.__Global.GetByteArrayFromByte(ContentType));
                    // Record length as two big-endian bytes, so 300 becomes 01 2C. Only the low 16
                    // bits of BufferLen are encoded.
                    len[0] = (byte)(BufferLen >> 8);
                    len[1] = (byte)(BufferLen & 255);
                    HF.Update(len);
                    HF.Update(Buffer);
                    R = HF.Finish();
                    // After the inner digest, the hash object is reset and reused for the outer
                    // hash over secret, pad2 and the inner result.
                    HF.Reset();
                    
                    if (EndPoint == TSBEndPoint.epServer)
                        HF.Update(FSSL3SecureParams.ServerWriteMACSecret, 0, 16);
                    else
                        HF.Update(FSSL3SecureParams.ClientWriteMACSecret, 0, 16);
                    for (i = 0; i <= 47; i++)
                        pad[i] = 92;
                    
                    HF.Update(pad);
                    HF.Update(R);
                    SBUtils.__Global.ReleaseArray(ref R);
                    R = HF.Finish();
                    ResultSize = R == null ? 0 : R.Length;
                    SBUtils.__Global.SetLength(ref ResultBuffer, ResultSize);
                    SBUtils.__Global.SBMove(R, 0, ResultBuffer, 0, ResultSize);
                    SBUtils.__Global.ReleaseArray(ref R);
                }
                finally
                {
                    object HFObject = HF;
                    SBUtils.__Global.FreeAndNil(ref HFObject);
                }
            }
            else if (DigestAlgorithm == SBSSLCommon.TSBDigestAlgorithm.daSHA)
            {
                HF = new SBHashFunction.TElHashFunction(28929, (SBCryptoProv.TElCustomCryptoProvider)null);
                try
                {
                    if (EndPoint == TSBEndPoint.epServer)
                        HF.Update(FSSL3SecureParams.ServerWriteMACSecret, 0, 20);
                    else
                        HF.Update(FSSL3SecureParams.ClientWriteMACSecret, 0, 20);
                    for (i = 0; i <= 39; i++)
                        pad[i] = 54;
                    HF.Update(pad, 0, 40);
                    if (EndPoint == TSBEndPoint.epServer)
                        N = FServerSeqNum;
                    else
                        N = FClientSeqNum;
                    seq[0] = (byte)((N >> 56) & 0xff);
                    seq[1] = (byte)((N >> 48) & 0xff);
                    seq[2] = (byte)((N >> 40) & 0xff);
                    seq[3] = (byte)((N >> 32) & 0xff);
                    seq[4] = (byte)((N >> 24) & 0xff);
                    seq[5] = (byte)((N >> 16) & 0xff);
                    seq[6] = (byte)((N >> 8) & 0xff);
                    seq[7] = (byte)((N) & 0xff);
                    HF.Update(seq);
                    HF.Update(SBUtils.__Global.GetByteArrayFromByte(ContentType));
                    len[0] = (byte)(BufferLen >> 8);
                    len[1] = (byte)(BufferLen & 255);
                    HF.Update(len);
                    HF.Update(Buffer);
                    R = HF.Finish();
                    HF.Reset();
                    if (EndPoint == TSBEndPoint.epServer)
                        HF.Update(FSSL3SecureParams.ServerWriteMACSecret, 0, 20);
                    else
                        HF.Update(FSSL3SecureParams.ClientWriteMACSecret, 0, 20);
                    for (i = 0; i <= 39; i++)
                        pad[i] = 92;
                    HF.Update(pad, 0, 40);
                    HF.Update(R);
                    SBUtils.__Global.ReleaseArray(ref R);
                    R = HF.Finish();
                    ResultSize = R == null ? 0 : R.Length;
                    SBUtils.__Global.SetLength(ref ResultBuffer, ResultSize);
                    // This copy always moves 20 bytes, the digest length of this branch, while the
                    // MD5 branch copies ResultSize bytes.
                    SBUtils.__Global.SBMove(R, 0, ResultBuffer, 0, 20);
                    SBUtils.__Global.ReleaseArray(ref R);
                }
                finally
                {
                    object HFObject = HF;
                    SBUtils.__Global.FreeAndNil(ref HFObject);
                }
            }
            else
            {
                ResultSize = 0;
                SBUtils.__Global.SetLength(ref ResultBuffer, ResultSize);
            }
            SBUtils.__Global.ReleaseArray(ref pad);
            SBUtils.__Global.ReleaseArray(ref seq);
            SBUtils.__Global.ReleaseArray(ref len);
        }

        /// <summary>
        /// Builds the 36-byte SSL 3.0 Finished value: 16 bytes of MD5 followed by 20 bytes of
        /// SHA-1. For each hash, the inner part is transcript + sender + master secret + pad1, and
        /// the outer part is master secret + pad2 + inner result. SENDER marks which side's
        /// Finished is being computed.
        /// </summary>
        protected internal void SSL3CalculateFinishedDigest(TSBEndPoint EndPoint, ref byte[] DigestBuffer)
        {
            SBHashFunction.TElHashFunction HF1, HF2;
            byte[] R1, R2, SENDER;
            byte[] pad1 = null;
            SBUtils.__Global.SetLength(ref pad1, 48);

            if (EndPoint == TSBEndPoint.epClient)
                SENDER = (byte[])SBSSLConstants.__Global.SB_SSL_CLNT;
            else
                SENDER = (byte[])SBSSLConstants.__Global.SB_SSL_SRVR;

            // Hashing is done on the objects returned by Clone, so the sender, secret and pads go
            // into those copies and not into FHandshakeMD5 and FHandshakeSHA1 themselves.
            HF1 = FHandshakeMD5.Clone();
            HF2 = FHandshakeSHA1.Clone();
            HF1.Update(SENDER);
            HF2.Update(SENDER);

            // With a kaNULL key exchange the master secret is left out of both the inner and the
            // outer hash. The same condition is repeated below so the two stages stay consistent.
            if (FSSL3SecureParams.CipherSuite.KeyExchangeAlgorithm != SBSSLCommon.TSBKeyExchangeAlgorithm.kaNULL)
            {
                HF1.Update(FSSL3SecureParams.MasterSecret, 0, 48);
                HF2.Update(FSSL3SecureParams.MasterSecret, 0, 48);
            }
            SBUtils.__Global.ReleaseArray(ref SENDER);
            int j;
            for (j = 0; j <= 47; j++)
                pad1[j] = 0x36;
            HF1.Update(pad1, 0, 48);
            // Per SSL 3.0, MD5 takes 48 pad bytes and SHA-1 takes 40, both drawn from the same
            // 48-byte array.
            HF2.Update(pad1, 0, 40);
            R1 = HF1.Finish();
            R2 = HF2.Finish();
            
            // Reset starts the outer hash from empty. This is why the transcript is not included a
            // second time.
            HF1.Reset();
            HF2.Reset();
            
            if (FSSL3SecureParams.CipherSuite.KeyExchangeAlgorithm != SBSSLCommon.TSBKeyExchangeAlgorithm.kaNULL)
            {
                HF1.Update(FSSL3SecureParams.MasterSecret, 0, 48);
                HF2.Update(FSSL3SecureParams.MasterSecret, 0, 48);
            }
            for (j = 0; j <= 47; j++)
                pad1[j] = 0x5c;
            HF1.Update(pad1, 0, 48);
            HF2.Update(pad1, 0, 40);
            HF1.Update(R1);
            SBUtils.__Global.ReleaseArray(ref R1);
            HF2.Update(R2);
            SBUtils.__Global.ReleaseArray(ref R2);
            R1 = HF1.Finish();
            R2 = HF2.Finish();
            // DigestBuffer is resized to exactly 36 bytes: MD5 result at offset 0, SHA-1 result at
            // offset 16.
            SBUtils.__Global.SetLength(ref DigestBuffer, 36);
            SBUtils.__Global.SBMove(R1, 0, DigestBuffer, 0, 16);
            SBUtils.__Global.SBMove(R2, 0, DigestBuffer, 16, 20);
            SBUtils.__Global.ReleaseArray(ref R1);
            SBUtils.__Global.ReleaseArray(ref R2);
            SBUtils.__Global.ReleaseArray(ref pad1);
        }
        /// <summary>
        /// Computes the SSL 3.0 CertificateVerify hashes, the same construction as the Finished
        /// digest but with no sender label and with the master secret always included. Buffer is
        /// not resized, so the caller must pass an array of at least 36 bytes. MD5 goes to bytes
        /// 0..15 and SHA-1 to bytes 16..35.
        /// </summary>
        protected internal void SSL3CalculateClientVerify(ref byte[] Buffer)
        {
            SBHashFunction.TElHashFunction HF1, HF2;
            byte[] R1, R2;
            byte[] pad1 = null;
            SBUtils.__Global.SetLength(ref pad1, 48);
            HF1 = FHandshakeMD5.Clone();
            HF2 = FHandshakeSHA1.Clone();
            HF1.Update(FSSL3SecureParams.MasterSecret, 0, 48);
            HF2.Update(FSSL3SecureParams.MasterSecret, 0, 48);
            int j;
            for (j = 0; j <= 47; j++)
                pad1[j] = 0x36;
            HF1.Update(pad1, 0, 48);
            HF2.Update(pad1, 0, 40);
            R1 = HF1.Finish();
            R2 = HF2.Finish();
            
            HF1.Reset();
            HF2.Reset();
            
            HF1.Update(FSSL3SecureParams.MasterSecret, 0, 48);
            HF2.Update(FSSL3SecureParams.MasterSecret, 0, 48);
            for (j = 0; j <= 47; j++)
                pad1[j] = 0x5c;
            HF1.Update(pad1, 0, 48);
            HF2.Update(pad1, 0, 40);
            HF1.Update(R1);
            SBUtils.__Global.ReleaseArray(ref R1);
            HF2.Update(R2);
            SBUtils.__Global.ReleaseArray(ref R2);
            R1 = HF1.Finish();
            R2 = HF2.Finish();
            SBUtils.__Global.SBMove(R1, 0, Buffer, 0, 16);
            SBUtils.__Global.SBMove(R2, 0, Buffer, 16, 20);
            SBUtils.__Global.ReleaseArray(ref R1);
            SBUtils.__Global.ReleaseArray(ref R2);
            SBUtils.__Global.ReleaseArray(ref pad1);
        }

        /// <summary>
        /// Decrypts a record in place with the input cipher. The scratch buffer gets one extra
        /// block of room in case the cipher emits more than it was given. Only the first OutSize
        /// bytes of Buffer are overwritten, and Buffer keeps its original length.
        /// </summary>
        protected internal void SSL3Decrypt(ref byte[] Buffer)
        {
            int OutSize, Size;
            byte[] Mem = null;
            Size = Buffer == null ? 0 : Buffer.Length;
            OutSize = Size + FInputCrypto.BlockSize;
            SBUtils.__Global.SetLength(ref Mem, OutSize);
            FInputCrypto.DecryptUpdate(Buffer, 0, Size, ref Mem, 0, ref OutSize);
            SBUtils.__Global.SBMove(Mem, 0, Buffer, 0, OutSize);
            SBUtils.__Global.ReleaseArray(ref Mem);
        }

        /// <summary>
        /// Encrypts data, then MAC, then padding into one record body with the output cipher. The
        /// three EncryptUpdate calls run on the same cipher state, so the pieces form one
        /// continuous ciphertext. EncSize ends up as the total number of bytes actually written.
        /// </summary>
        protected internal void SSL3Encrypt(byte[] Buffer, byte[] MAC, ref byte[] EncBuffer, ref int EncSize)
        {
            int PadSize, i, BufferLen, MACLen, Dummy2;
            byte[] PadBuffer = null;
            BufferLen = Buffer == null ? 0 : Buffer.Length;
            MACLen = MAC == null ? 0 : MAC.Length;
            // Block ciphers need data + MAC + padding to fill whole blocks. PadSize is always
            // 1..BlockSize, and each pad byte holds PadSize - 1. For example, BlockSize 8, 13 data
            // bytes and a 20-byte MAC: 33 % 8 = 1, so PadSize is 7, filled with 6, giving 40
            // bytes.
            if (FOutputCrypto.IsStreamCipher)
                PadSize = 0;
            else
                PadSize = FOutputCrypto.BlockSize - (BufferLen + MACLen) % FOutputCrypto.BlockSize;
            SBUtils.__Global.SetLength(ref PadBuffer, PadSize);
            for (i = 0; i <= PadSize - 1; i++)
                PadBuffer[i] = (byte)(PadSize - 1);
            // This first size is an upper bound with one block of slack. After the writes,
            // EncBuffer is trimmed to the real length i.
            EncSize = BufferLen + MACLen + PadSize + FOutputCrypto.BlockSize;
            SBUtils.__Global.SetLength(ref EncBuffer, EncSize);
            i = 0;
            // Each Dummy2 is passed in as the room available and comes back as the bytes produced,
            // which advances the write offset i.
            Dummy2 = BufferLen + FOutputCrypto.BlockSize;
            FOutputCrypto.EncryptUpdate(Buffer, 0, BufferLen, ref EncBuffer, 0, ref Dummy2);
            i += Dummy2;
            Dummy2 = MACLen + FOutputCrypto.BlockSize;
            FOutputCrypto.EncryptUpdate(MAC, 0, MACLen, ref EncBuffer, i, ref Dummy2);
            i += Dummy2;
            Dummy2 = PadSize + FOutputCrypto.BlockSize;
            FOutputCrypto.EncryptUpdate(PadBuffer, 0, PadSize, ref EncBuffer, i, ref Dummy2);
            i += Dummy2;
            EncSize = i;
            SBUtils.__Global.SetLength(ref EncBuffer, EncSize);
            SBUtils.__Global.ReleaseArray(ref PadBuffer);
        }

        /// <summary>
        /// Checks the MAC of a decrypted client record laid out as content | MAC | padding |
        /// pad-length byte, always computing with the client's secret and sequence number. It
        /// returns true when the digest is neither MD5 nor SHA. Otherwise it returns true only if
        /// the recomputed MAC equals the MAC found in the record.
        /// </summary>
        protected internal bool SSL3VerifyMAC(byte[] Buffer, byte ContentType)
        {
            TElSSLServer Self = this;
            byte[] ResultMAC = null;
            int ResultSize;
            byte[] Pad = null;
            int BufferLen, PadLen;
            SBSSLCommon.TSBDigestAlgorithm DigestAlgorithm;
            SBSSLCommon.TSBEncryptAlgorithm EncryptAlgorithm;
            if (FSecureHandshake)
            {
                DigestAlgorithm = FSSL3SecureParams.PrevCipherSuite.DigestAlgorithm;
                EncryptAlgorithm = FSSL3SecureParams.PrevCipherSuite.EncryptAlgorithm;
            }
            else
            {
                DigestAlgorithm = FSSL3SecureParams.CipherSuite.DigestAlgorithm;
                EncryptAlgorithm = FSSL3SecureParams.CipherSuite.EncryptAlgorithm;
            }
            BufferLen = Buffer == null ? 0 : Buffer.Length;
            SBUtils.__Global.SetLength(ref ResultMAC, 20);
            // For RC4, PadLen is -1, so PadLen + 1 is 0 and no padding is stripped. For block
            // ciphers, the last byte gives the pad length.
            if (EncryptAlgorithm == SBSSLCommon.TSBEncryptAlgorithm.eaRC4 || EncryptAlgorithm == SBSSLCommon.TSBEncryptAlgorithm.eaRC4)
            {
                PadLen = -1;
            }
            else
            {
                PadLen = BufferLen >= 1 ? Buffer[BufferLen - 1] : 0;
            }
            bool Result;
            if (DigestAlgorithm == SBSSLCommon.TSBDigestAlgorithm.daMD5)
            {
                // Worked case for MD5: BufferLen 40 ending in byte 7 gives a content length of 40
                // - 16 - 8 = 16, and the MAC is compared at offset 16 for 16 bytes.
                ResultSize = 20;
                /* Padding oracle attack countermeasure */
                if (BufferLen - 16 - (PadLen + 1) < 0)
                {
                    // When the claimed padding leaves no room for content, a MAC is still computed
                    // over all bytes before the final MAC length, and a dummy comparison is run.
                    // The rejecting path thus does similar work to the accepting path before
                    // returning false.
                    SBUtils.__Global.SetLength(ref Pad, (int)SBUtils.__Global.Max(BufferLen - 16, 0L));
                    SBUtils.__Global.SBMove(Buffer, 0, Pad, 0, Pad == null ? 0 : Pad.Length);
                    Self.SSL3CalculateMAC(Pad, ContentType, TSBEndPoint.epClient, ref ResultMAC, ref ResultSize);
                    SBUtils.__Global.CompareMem(ResultMAC, 0, ResultMAC, 0, 16);
                    Result = false;
                }
                else
                {
                    SBUtils.__Global.SetLength(ref Pad, BufferLen - 16 - (PadLen + 1));
                    SBUtils.__Global.SBMove(Buffer, 0, Pad, 0, Pad == null ? 0 : Pad.Length);
                    Self.SSL3CalculateMAC(Pad, ContentType, TSBEndPoint.epClient, ref ResultMAC, ref ResultSize);
                    // ResultSize must reach the MAC length so the comparison never reads past the
                    // computed MAC.
                    Result = (ResultSize >= 16) && SBUtils.__Global.CompareMem(ResultMAC, 0, Buffer, BufferLen - 16 - (PadLen + 1), 16);
                }
            }
            else if (DigestAlgorithm == SBSSLCommon.TSBDigestAlgorithm.daSHA)
            {
                // The SHA branch works the same way with a 20-byte MAC. For example, BufferLen 48
                // ending in byte 7 gives content of 48 - 20 - 8 = 20 bytes, and the MAC sits at
                // offset 20.
                ResultSize = 20;
                /* Padding oracle attack countermeasure */
                if (BufferLen - 20 - (PadLen + 1) < 0)
                {
                    SBUtils.__Global.SetLength(ref Pad, (int)SBUtils.__Global.Max(BufferLen - 20, 0L));
                    SBUtils.__Global.SBMove(Buffer, 0, Pad, 0, Pad == null ? 0 : Pad.Length);
                    Self.SSL3CalculateMAC(Pad, ContentType, TSBEndPoint.epClient, ref ResultMAC, ref ResultSize);
                    SBUtils.__Global.CompareMem(ResultMAC, 0, ResultMAC, 0, 20);
                    Result = false;
                }
                else
                {
                    SBUtils.__Global.SetLength(ref Pad, BufferLen - 20 - (PadLen + 1));
                    SBUtils.__Global.SBMove(Buffer, 0, Pad, 0, Pad == null ? 0 : Pad.Length);
                    Self.SSL3CalculateMAC(Pad, ContentType, TSBEndPoint.epClient, ref ResultMAC, ref ResultSize);
                    Result = (ResultSize >= 20) && SBUtils.__Global.CompareMem(ResultMAC, 0, Buffer, BufferLen - 20 - (PadLen + 1), 20);
                }
            }
            else
            {
                Result = true;
            }
            SBUtils.__Global.ReleaseArray(ref ResultMAC);
            SBUtils.__Global.ReleaseArray(ref Pad);
            return Result;
        }

        protected internal TSSLCipherSuite SSL3GetCipherSuite(int Index)
        {
            TSSLCipherSuite Result = default(TSSLCipherSuite);
            int I = 0;
            for (int tempI3 = 0; tempI3 <= 45; tempI3++)
                if (__Global.SSL3Suites[tempI3] == Index)
                {
                    I = tempI3;
                    break;
                }
            Result.Index = (short)Index;
            Result.first = __Global.SSL3SuitesFirsts[I];
            Result.second = __Global.SSL3SuitesSeconds[I];
            Result.third = 0;
            Result.Exportable = __Global.SSL3SuitesExportables[I];
            Result.EncryptAlgorithm = __Global.SSL3SuitesEncryptions[I];
            Result.DigestAlgorithm = __Global.SSL3SuitesDigests[I];
            Result.KeyExchangeAlgorithm = __Global.SSL3SuitesExchanges[I];
            Result.HashSize = (byte)__Global.SSL3SuitesHashSizes[I];
            Result.KeySize = (byte)__Global.SSL3SuitesKeySizes[I];
            Result.IVSize = (byte)__Global.SSL3SuitesIVSizes[I];
            Result.BlockSize = (byte)__Global.SSL3SuitesIVSizes[I];
            Result.SignatureAlgorithm = __Global.SSL3SuitesSignatures[I];
            return Result;
        }

        /// <summary>
        /// Finds a suite by its two wire bytes in the parallel first and second tables. Unlike the
        /// other overload, Index is set to the table position. If nothing matches, or either byte
        /// is negative, entry 0 is returned with Index 0.
        /// </summary>
        protected internal TSSLCipherSuite SSL3GetCipherSuite(int Byte1, int Byte2)
        {
            TSSLCipherSuite Result = default(TSSLCipherSuite);
            int I = 0;
            for (int tempI4 = 0; tempI4 <= 45; tempI4++)
                if (Byte1 >= 0 && __Global.SSL3SuitesFirsts[tempI4] == Byte1 && Byte2 >= 0 && __Global.SSL3SuitesSeconds[tempI4] == Byte2)
                {
                    I = tempI4;
                    break;
                }
            Result.Index = (short)I;
            Result.first = __Global.SSL3SuitesFirsts[I];
            Result.second = __Global.SSL3SuitesSeconds[I];
            Result.third = 0;
            Result.Exportable = __Global.SSL3SuitesExportables[I];
            Result.EncryptAlgorithm = __Global.SSL3SuitesEncryptions[I];
            Result.DigestAlgorithm = __Global.SSL3SuitesDigests[I];
            Result.KeyExchangeAlgorithm = __Global.SSL3SuitesExchanges[I];
            Result.HashSize = (byte)__Global.SSL3SuitesHashSizes[I];
            Result.KeySize = (byte)__Global.SSL3SuitesKeySizes[I];
            Result.IVSize = (byte)__Global.SSL3SuitesIVSizes[I];
            Result.BlockSize = (byte)__Global.SSL3SuitesIVSizes[I];
            Result.SignatureAlgorithm = __Global.SSL3SuitesSignatures[I];
            return Result;
        }
        /// <summary>
        /// Queues an outgoing ChangeCipherSpec in the current DTLS flight under the current server
        /// epoch. Only afterwards does it advance the epoch and restart the server sequence number.
        /// The message therefore goes out under the old epoch, and every later record uses the new
        /// epoch starting at sequence 0.
        /// </summary>
        protected internal void DTLSScheduleChangeCipherSpecMessage(byte[] Buffer, int StartIndex, int Size)
        {
            // When option bit 2 is set, bytes 1 and 2 of Buffer are overwritten with the handshake
            // message sequence, high byte first.
            if ((2 & Options) == 2)
            {
                Buffer[1] = (byte)((FDTLSHandshakeMessageSeq >> 8) & 0xff);
                Buffer[2] = (byte)(FDTLSHandshakeMessageSeq & 0xff);
            }
            FDTLSFlight.Add(new SBSSLCommon.TElDTLSFlightItem(SBSSLCommon.TSSL3ContentType.ctChangeCipherSpec, SBUtils.__Global.EmptyArray(), 0, 0, Buffer, StartIndex, Size, FTLS1ServerEpoch));

            FTLS1ServerEpoch++;
            DTLSResetSequenceNumber(true);
        }

        /// <summary>
        /// Heartbeat handling is the same for DTLS and TLS, so this hands the buffer straight to
        /// the TLS parser.
        /// </summary>
        protected internal void DTLSParseOnHeartbeatLayer(byte[] Buffer)
        {
            TElSSLServer Self = this;
            Self.TLS1ParseOnHeartbeatLayer(Buffer);
        }

        /// <summary>
        /// A ChangeCipherSpec starts a new epoch. The current replay window is saved and then
        /// cleared before a marker is queued in the incoming flight, and the flight is retried in
        /// case it is now complete.
        /// </summary>
        protected internal void DTLSParseOnChangeCipherSpecLayer(byte[] Buffer, int StartIndex, int Len)
        {
            TElSSLServer Self = this;
            DTLSSavePacketWindow();
            DTLSResetPacketWindow();
            FDTLSIncomingFlight.Add(new SBSSLCommon.TElDTLSFlightItem(SBSSLCommon.TSSL3ContentType.ctChangeCipherSpec));
            Self.DTLSAttemptProcessFlight();
        }
        /// <summary>
        /// Decides which buffered incoming handshake messages can be processed and passes them to
        /// TLS1ParseOnHandshakeLayer in order. It returns without action when the needed messages
        /// or fragments have not all arrived. The branches are a ClientHello, the client's
        /// key-exchange group before or after its ChangeCipherSpec, and the renegotiation cases.
        /// Parsing happens between DTLSInitFlight and DTLSFlushFlight so replies are gathered into
        /// one outgoing flight.
        /// </summary>
        protected internal void DTLSAttemptProcessFlight()
        {
            const int HandshakeClientHello = 1;
            const int HandshakeCertificate = 11;
            const int HandshakeCertificateVerify = 15;
            const int HandshakeClientKeyExchange = 16;
            const int HandshakeFinished = 20;
            TElSSLServer Self = this;
            int i, a, b, Part;
            byte[] MessageBuffer = null;
            SBUtils.__Global.SetLength(ref MessageBuffer, 0);
            if (DTLSHandshakePacketPresent(HandshakeClientHello))
            {
                if (DTLSHandshakePacketCompleted(HandshakeClientHello))
                {
                    MessageBuffer = DTLSAssembleCanonicalPacket(HandshakeClientHello);
                    // A ClientHello is processed normally if a first hello was already seen, or if
                    // verification requests are disabled. Otherwise the first one is answered with
                    // a HelloVerifyRequest.
                    if (FClientHelloReceived || !FDTLSUseVerificationRequests)
                    {
                        DTLSInitFlight();

                        try
                        {
                            Self.TLS1ParseOnHandshakeLayer(MessageBuffer);
                        }
                        finally
                        {
                            DTLSFlushFlight();
                        }
                    }
                    else
                    {
                        // The first ClientHello is cached and flagged, so the next one is parsed
                        // as the real hello.
                        FClientHelloCache = SBUtils.__Global.CloneArray(MessageBuffer);
                        FClientHelloReceived = true;
                        if ((2 & Options) == 2)
                        {
                            // With option bit 2 set, the cached hello, minus its first 12 bytes
                            // (the DTLS handshake header), is added to both transcript hashes and
                            // the handshake buffer.
                            b = (FClientHelloCache == null ? 0 : FClientHelloCache.Length) - 12;
                            FHandshakeMD5.Update(FClientHelloCache, 12, b);
                            FHandshakeSHA1.Update(FClientHelloCache, 12, b);
                            Self.AddToHandshakeBuffer(FClientHelloCache, 12, b);
                        }

                        DTLSInitFlight();
                        try
                        {
                            Self.DTLSSendHelloVerifyRequest();
                        }
                        finally
                        {
                            DTLSFlushFlight();
                        }
                    }

                    DTLSCompleteFlight();
                }
            }
            else
            {
                if (DTLSHandshakePacketPresent(HandshakeClientKeyExchange))
                {
                    // Before the client's ChangeCipherSpec, the group to process runs from
                    // Certificate (if present) through CertificateVerify or ClientKeyExchange. The
                    // group is handled only once every message in that sequence range has fully
                    // arrived.
                    if (FServerState != TSBServerState.ssClientChangeCipherSpecReceived)
                    {
                        bool MultipartHandshake = DTLSHandshakePacketPresent(HandshakeCertificate) && DTLSHandshakePacketPresent(HandshakeCertificateVerify);
                        // If a client certificate is required but Certificate and
                        // CertificateVerify are not both present yet, this returns and waits for
                        // more fragments.
                        if (FClientAuthentication && Self.AuthenticationLevel == TSBAuthenticationLevel.alRequireCert && !MultipartHandshake)
                        {
                            return;
                        }
                        if (MultipartHandshake)
                        {
                            a = DTLSGetHandshakePacketSeq(HandshakeCertificate);
                            b = DTLSGetHandshakePacketSeq(HandshakeCertificateVerify);
                        }
                        else
                        {
                            // Without CertificateVerify, the range ends at ClientKeyExchange. For
                            // example, Certificate at seq 3 and ClientKeyExchange at seq 4 give a
                            // = 3, b = 4.
                            b = DTLSGetHandshakePacketSeq(HandshakeClientKeyExchange);
                            if (DTLSHandshakePacketPresent(HandshakeCertificate))
                                a = DTLSGetHandshakePacketSeq(HandshakeCertificate);
                            else
                                a = b;
                        }
                        if (DTLSHandshakePacketRangeCompleted(a, b, true))
                        {
                            DTLSInitFlight();

                            for (i = a; i <= b; i++)
                            {
                                Part = DTLSGetHandshakePacketBySeq(i);
                                MessageBuffer = DTLSAssembleCanonicalPacket(Part);
                                Self.TLS1ParseOnHandshakeLayer(MessageBuffer);
                            }

                            // After the whole group is parsed, the queued ChangeCipherSpec is
                            // handled through the TLS path.
                            Self.TLS1ParseOnChangeCipherSpecLayer();
                        }
                    }
                    else if (DTLSHandshakePacketPresent(HandshakeFinished) && DTLSHandshakePacketCompleted(HandshakeFinished))
                    {
                        // Once the ChangeCipherSpec has been received, only a complete Finished is
                        // awaited. The flight is completed and then flushed even if parsing
                        // throws.
                        try
                        {
                            try
                            {
                                MessageBuffer = DTLSAssembleCanonicalPacket(HandshakeFinished);
                                Self.TLS1ParseOnHandshakeLayer(MessageBuffer);
                            }
                            finally
                            {
                                DTLSCompleteFlight();
                            }
                        }
                        finally
                        {
                            DTLSFlushFlight();
                        }
                    }
                }
                else if (FRenegotiating && DTLSHandshakePacketRangeCompleted(0, -1, true))
                {
                    try
                    {
                        Self.TLS1ParseOnChangeCipherSpecLayer();
                    }
                    finally
                    {
                        DTLSCompleteFlight();
                    }
                }
                else if (FRenegotiating && DTLSHandshakePacketPresent(HandshakeFinished) && DTLSHandshakePacketCompleted(HandshakeFinished))
                {
                    DTLSInitFlight();

                    try
                    {
                        try
                        {
                            // a and b are the same, so the loop parses exactly the one Finished
                            // message.
                            a = DTLSGetHandshakePacketSeq(HandshakeFinished);
                            b = a;
                            for (i = a; i <= b; i++)
                            {
                                Part = DTLSGetHandshakePacketBySeq(i);
                                MessageBuffer = DTLSAssembleCanonicalPacket(Part);
                                Self.TLS1ParseOnHandshakeLayer(MessageBuffer);
                            }
                        }
                        finally
                        {
                            DTLSCompleteFlight();
                        }
                    }
                    finally
                    {
                        DTLSFlushFlight();
                    }
                }
            }
            SBUtils.__Global.ReleaseArray(ref MessageBuffer);
        }

        /// <summary>
        /// Own resets the server's outgoing sequence number, saving the old value in
        /// FPrevServerSeqNum first. Otherwise the client's sequence number is reset. This is called
        /// when an epoch changes.
        /// </summary>
        protected internal override void DTLSResetSequenceNumber(bool Own)
        {
            if (Own)
            {
                FPrevServerSeqNum = FServerSeqNum;
                FServerSeqNum = 0;
            }
            else
                FClientSeqNum = 0;
        }                        
    }
}
