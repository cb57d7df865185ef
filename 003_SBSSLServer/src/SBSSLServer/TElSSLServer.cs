/*
 * Builds and sends the server side of the SSL 2.0 handshake messages, derives the SSL 2.0 session
 * keys with MD5, and sets up the symmetric ciphers and record MACs used afterward. It also
 * receives SSL 3.0 records: it decrypts them and checks their MAC and padding, then routes each
 * one by content type to the change-cipher-spec, alert, handshake or application-data handlers. It
 * handles the client Finished message and frames outgoing SSL 3.0 records. The methods share state
 * on the instance: FOutBuffer, the SSL2 and SSL3 secure-parameter records, the input and output
 * cipher objects, and the client and server sequence counters. They also share FServerState and
 * the FError flag, and most senders do nothing once FError is set.
 */
using System;
using SBHashFunction;
using SBSymmetricCrypto;
using SBRandom;
using SBPublicKeyCrypto;
using SBRSA;
using SBDSA;
using SBStrUtils;
using SBX509;
using SBCryptoProv;
using SBCustomCertStorage;
using SBSSLConstants;
using SBUtils;
using SBASN1Tree;
using SBASN1;
using SBCRL;
using SBSSLCommon;
using SBPEM;
using SBConstants;

namespace SBSSLServer
{
    public partial class TElSSLServer : TElSSLClass
    {
        /// <summary>
        /// Lays out the SSL 2.0 server hello in FOutBuffer. After an 11-byte header come the
        /// certificate, three cipher-suite bytes and a fresh 16-byte connection ID, and the filled
        /// prefix is sent in clear. For example, a 1000-byte certificate puts the suite at offsets
        /// 1011–1013 and the ID at 1014–1029, so 1030 bytes are sent. On renegotiation the
        /// certificate and suite are left out, so 27 bytes are sent, and keys are then derived at
        /// once from the existing master key.
        /// </summary>
        protected internal void SSL2SendServerHello()
        {
            TElSSLServer _this = this;
            int EncodedCertSize;
            int CertSize;
            int StartDataOffset;
            byte[] Buffer = null;
            FVersion = 1;
            // Without a selected certificate the hello cannot be built, so an error alert is sent
            // and the connection is closed before anything else is written.
            if (FCertificateIndex < 0)
            {
                _this.SSL2SendServerAlert(2);
                _this.DoError(SBSSLCommon.__Global.ConvertAlertDescriptionToErrorCode(TSBAlertDescription.adNoCertificate), true, false);
                _this.DoCloseConnection(TSBCloseReason.crError);
                return;
            }
            CertSize = _this.CertStorage.get_Certificates(FCertificateIndex).CertificateSize;
            // Caps the certificate length at 16352 bytes. That capped length is both written into
            // the header and used for the copy.
            CertSize = (int)SBUtils.__Global.Min(CertSize, 16352L);
            _this.SaveCertificate(_this.CertStorage.get_Certificates(FCertificateIndex));
            // Enter ServerHello Structure.
            FOutBuffer[(0)] = 4;
            // Byte 1 is 1 only on renegotiation, where the client already holds a session. Byte 2
            // is left at 0 in that case because no certificate follows.
            if (!FRenegotiating)
                FOutBuffer[1] = 0;
            else
                FOutBuffer[1] = 1;
            if (!FRenegotiating)
                FOutBuffer[2] = 1;
            else
                FOutBuffer[2] = 0;
            // Bytes 3–4 carry the protocol version as a big-endian 16-bit value.
            FOutBuffer[3] = 0;
            FOutBuffer[4] = 2;
            if (!FRenegotiating)
            {
                FOutBuffer[5] = (byte)(CertSize >> 8);
                FOutBuffer[6] = (byte)(CertSize & 0xFF);
                // The cipher-spec list is always exactly one 3-byte suite, so its encoded length
                // is 3.
                EncodedCertSize = 3;
                FOutBuffer[7] = 0;
                FOutBuffer[8] = 3;
                SBUtils.__Global.SBMove(_this.CertStorage.get_Certificates(FCertificateIndex).CertificateBinary, 0, FOutBuffer, 11, CertSize);
                FOutBuffer[11 + CertSize] = FSSL2SecureParams.CipherSuite.first;
                FOutBuffer[12 + CertSize] = FSSL2SecureParams.CipherSuite.second;
                FOutBuffer[13 + CertSize] = FSSL2SecureParams.CipherSuite.third;
            }
            else
            {
                FOutBuffer[5] = 0;
                FOutBuffer[6] = 0;
                FOutBuffer[7] = 0;
                FOutBuffer[8] = 0;
                EncodedCertSize = 0;
                CertSize = 0;
            }

            // Bytes 9–10 give the connection ID length, always 16.
            FOutBuffer[9] = 0;
            FOutBuffer[10] = 16;
            SBUtils.__Global.SetLength(ref FSSL2SecureParams.ConnectionID, 16);
            // Each random byte is stored as the new connection ID and written after the
            // certificate and suite. Its offset is 11 when both are absent.
            int last = 15;
            int i = (0);
            if (i <= last)
                do
                {
                    FSSL2SecureParams.ConnectionID[i] = (byte)SBRandom.__Global.SBRndGenerate(256);
                    FOutBuffer[EncodedCertSize + CertSize + 11 + i] = FSSL2SecureParams.ConnectionID[i];
                    i++;
                } while (i != last + 1);
            // This offset marks where the connection ID starts, and the 16 added to it covers the
            // ID. The copy therefore takes exactly the bytes of FOutBuffer that were written.
            StartDataOffset = 11 + EncodedCertSize + CertSize;
            SBUtils.__Global.SetLength(ref Buffer, StartDataOffset + 16);
            SBUtils.__Global.SBMove(FOutBuffer, (0), Buffer, (0), Buffer != null ? Buffer.Length : 0);
            _this.SSL2SendOnRecordLayer(Buffer);
            SBUtils.__Global.ReleaseArray(ref Buffer);
            // On renegotiation no client master key message is awaited, so the state jumps ahead.
            // Keys must be derived after the new connection ID exists, because the ID is part of
            // the hash input.
            if (FRenegotiating)
            {
                FServerState = TSBServerState.ssClientMasterKeyReceived;
                _this.SSL2CalculateKeys();
                _this.SSL2InitializeEncryption();
            }
        }

        /// <summary>
        /// Sends the server verify message under encryption: a type byte followed by the client's
        /// challenge echoed back unchanged. With a null challenge only the type byte is sent.
        /// </summary>
        protected internal void SSL2SendServerVerify()
        {
            TElSSLServer _this = this;
            byte[] Buffer = null;
            int Size = 1;
            SBUtils.__Global.SetLength(ref Buffer, Size + (FSSL2SecureParams.Challenge != null ? FSSL2SecureParams.Challenge.Length : 0));
            Buffer[0] = 5; // Server Verify
            SBUtils.__Global.SBMove(FSSL2SecureParams.Challenge, (0), Buffer, (1), FSSL2SecureParams.Challenge != null ? FSSL2SecureParams.Challenge.Length : 0);
            _this.SSL2SendEncrypted(Buffer);
            SBUtils.__Global.ReleaseArray(ref Buffer);
        }

        /// <summary>
        /// Sends the server finished message, encrypted, holding a 16-byte session ID. Only the
        /// first 17 bytes of the buffer are sent: the type byte and the ID.
        /// </summary>
        protected internal void SSL2SendServerFinished()
        {
            TElSSLServer _this = this;
            byte[] Buffer = null;
            SBUtils.__Global.SetLength(ref Buffer, 33);
            Buffer[0] = 6; // Server Finished
            // A new session gets 16 random bytes, which are also kept as
            // FSSL2SecureParams.SessionID. A renegotiation resends the stored ID.
            if (!FRenegotiating)
            {
                int last = 16;
                int i = (1);
                if (i <= last)
                    do
                    {
                        Buffer[i] = (byte)SBRandom.__Global.SBRndGenerate(256);
                        i++;
                    } while (i != last + 1);
                SBUtils.__Global.SetLength(ref FSSL2SecureParams.SessionID, 16);
                SBUtils.__Global.SBMove(Buffer, (1), FSSL2SecureParams.SessionID, (0), 16);
            }
            else
                SBUtils.__Global.SBMove(FSSL2SecureParams.SessionID, (0), Buffer, 1, 16);

            // The state moves to application data before the send, so any alert raised from here
            // on is encrypted.
            FServerState = TSBServerState.ssApplicationDataTransfer;

            _this.SSL2SendEncrypted(SBUtils.__Global.Copy(Buffer, 0, 17));
            SBUtils.__Global.ReleaseArray(ref Buffer);
        }

        /// <summary>
        /// Sends an encrypted certificate request: type byte 7, authentication-type byte 1 and a
        /// 16-byte random challenge. The challenge is kept in
        /// FSSL2SecureParams.CertificateChallenge.
        /// </summary>
        protected internal void SSL2SendCertificateRequest()
        {
            TElSSLServer _this = this;
            byte[] Buffer = null;
            SBUtils.__Global.SetLength(ref Buffer, 18);
            Buffer[0] = 7;
            Buffer[1] = 1;
            SBUtils.__Global.SetLength(ref FSSL2SecureParams.CertificateChallenge, 16);
            int last = 17;
            int i = (2);
            if (i <= last)
                do
                {
                    Buffer[i] = (byte)SBRandom.__Global.SBRndGenerate(256);
                    FSSL2SecureParams.CertificateChallenge[i - 2] = Buffer[i];
                    i++;
                } while (i != last + 1);
            _this.SSL2SendEncrypted(Buffer);
            SBUtils.__Global.ReleaseArray(ref Buffer);
        }

        /// <summary>
        /// Sends a 3-byte SSL 2.0 error message: a zero type byte, then the alert code as
        /// big-endian 16 bits. Alert 2, for example, gives 00 00 02.
        /// </summary>
        protected internal void SSL2SendServerAlert(int Alert)
        {
            TElSSLServer _this = this;
            byte[] Buffer = null;
            SBUtils.__Global.SetLength(ref Buffer, 3);
            Buffer[0] = 0;
            Buffer[1] = (byte)((Alert >> 8) & 0xFF);
            Buffer[2] = (byte)(Alert & 0xFF);
            // Once the client master key has arrived, ciphers are in place, so the alert goes
            // through encryption. Before that it is sent in clear.
            if (((FServerState == TSBServerState.ssApplicationDataTransfer) || (FServerState == TSBServerState.ssClientFinishedReceived)) || (FServerState == TSBServerState.ssClientMasterKeyReceived))
                _this.SSL2SendEncrypted(Buffer);
            else
                _this.SSL2SendOnRecordLayer(Buffer);
            SBUtils.__Global.ReleaseArray(ref Buffer);
        }

        /// <summary>
        /// Derives the SSL 2.0 write keys, each as MD5 of master key, one counter byte, challenge
        /// and connection ID. Counter byte 0x30 gives the server key and 0x31 the client key, each
        /// a full 16-byte digest. For DES, one digest is split into two 8-byte keys. For 3DES,
        /// three digests are chained into 24-byte keys. Any other algorithm leaves both keys
        /// unchanged.
        /// </summary>
        protected internal void SSL2CalculateKeys()
        {
            TElHashFunction Hash;
            byte[] Auxiliary = null;
            byte[] Keys;
            SBUtils.__Global.SetLength(ref Auxiliary, 1);
            if ((((FSSL2SecureParams.CipherSuite.EncryptAlgorithm == TSBEncryptAlgorithm.eaRC4) || (FSSL2SecureParams.CipherSuite.EncryptAlgorithm == TSBEncryptAlgorithm.eaRC2)) || (FSSL2SecureParams.CipherSuite.EncryptAlgorithm == TSBEncryptAlgorithm.eaIDEA)))
            {
                Hash = new TElHashFunction(SBConstants.__Global.SB_ALGORITHM_DGST_MD5, (TElCustomCryptoProvider)null);
                try
                {
                    Auxiliary[0] = 0x30;
                    Hash.Update(FSSL2SecureParams.MasterKey);
                    Hash.Update(Auxiliary);
                    Hash.Update(FSSL2SecureParams.Challenge);
                    Hash.Update(FSSL2SecureParams.ConnectionID);
                    FSSL2SecureParams.ServerWriteKey = Hash.Finish();
                    // Reset clears the digest state so the second key is hashed from scratch and
                    // not from the first key's data.
                    Hash.Reset();
                    Auxiliary[0] = 0x31;
                    Hash.Update(FSSL2SecureParams.MasterKey);
                    Hash.Update(Auxiliary);
                    Hash.Update(FSSL2SecureParams.Challenge);
                    Hash.Update(FSSL2SecureParams.ConnectionID);
                    FSSL2SecureParams.ClientWriteKey = Hash.Finish();
                }
                finally
                    {object hashObject = Hash;
                    SBUtils.__Global.FreeAndNil(ref hashObject);
                    Hash = (TElHashFunction)hashObject;}

            }
            else if (FSSL2SecureParams.CipherSuite.EncryptAlgorithm == TSBEncryptAlgorithm.eaDES)
            {
                Hash = new TElHashFunction(SBConstants.__Global.SB_ALGORITHM_DGST_MD5, (TElCustomCryptoProvider)null);
                try
                {
                    Auxiliary[0] = 0x30;
                    Hash.Update(FSSL2SecureParams.MasterKey);
                    Hash.Update(Auxiliary);
                    Hash.Update(FSSL2SecureParams.Challenge);
                    Hash.Update(FSSL2SecureParams.ConnectionID);
                    Keys = Hash.Finish();
                }
                finally
                    {object hashObject = Hash;
                    SBUtils.__Global.FreeAndNil(ref hashObject);
                    Hash = (TElHashFunction)hashObject;}
                // The first 8 bytes of the single digest become the server key and the last 8 the
                // client key.
                SBUtils.__Global.SetLength(ref FSSL2SecureParams.ServerWriteKey, 8);
                SBUtils.__Global.SBMove(Keys, (0), FSSL2SecureParams.ServerWriteKey, (0), 8);
                SBUtils.__Global.SetLength(ref FSSL2SecureParams.ClientWriteKey, 8);
                SBUtils.__Global.SBMove(Keys, (8), FSSL2SecureParams.ClientWriteKey, (0), 8);
                SBUtils.__Global.ReleaseArray(ref Keys);

            }
            else if (FSSL2SecureParams.CipherSuite.EncryptAlgorithm == TSBEncryptAlgorithm.ea3DES)
            {
                // The 48 digest bytes are split as follows. The server key takes digest 1 plus the
                // first half of digest 2. The client key takes the second half of digest 2 plus
                // all of digest 3.
                SBUtils.__Global.SetLength(ref FSSL2SecureParams.ClientWriteKey, 24);
                SBUtils.__Global.SetLength(ref FSSL2SecureParams.ServerWriteKey, 24);

                Hash = new TElHashFunction(SBConstants.__Global.SB_ALGORITHM_DGST_MD5, (TElCustomCryptoProvider)null);
                try
                {
                    Auxiliary[0] = 0x30;
                    Hash.Update(FSSL2SecureParams.MasterKey);
                    Hash.Update(Auxiliary);
                    Hash.Update(FSSL2SecureParams.Challenge);
                    Hash.Update(FSSL2SecureParams.ConnectionID);
                    Keys = Hash.Finish();
                    SBUtils.__Global.SBMove(Keys, (0), FSSL2SecureParams.ServerWriteKey, (0), 16);
                    Hash.Reset();
                    Auxiliary[0] = 0x31;
                    Hash.Update(FSSL2SecureParams.MasterKey);
                    Hash.Update(Auxiliary);
                    Hash.Update(FSSL2SecureParams.Challenge);
                    Hash.Update(FSSL2SecureParams.ConnectionID);
                    Keys = Hash.Finish();
                    SBUtils.__Global.SBMove(Keys, (0), FSSL2SecureParams.ServerWriteKey, (16), 8);
                    SBUtils.__Global.SBMove(Keys, (8), FSSL2SecureParams.ClientWriteKey, (0), 8);
                    SBUtils.__Global.ReleaseArray(ref Keys);
                    Hash.Reset();
                    Auxiliary[0] = 0x32;
                    Hash.Update(FSSL2SecureParams.MasterKey);
                    Hash.Update(Auxiliary);
                    Hash.Update(FSSL2SecureParams.Challenge);
                    Hash.Update(FSSL2SecureParams.ConnectionID);
                    Keys = Hash.Finish();
                    SBUtils.__Global.SBMove(Keys, (0), FSSL2SecureParams.ClientWriteKey, (8), 16);
                    SBUtils.__Global.ReleaseArray(ref Keys);
                }
                finally
                    {object hashObject = Hash;
                    SBUtils.__Global.FreeAndNil(ref hashObject);
                    Hash = (TElHashFunction)hashObject;}
            }

            SBUtils.__Global.ReleaseArray(ref Auxiliary);
        }

        /// <summary>
        /// Creates the input and output cipher objects for the negotiated SSL 2.0 algorithm and
        /// loads them with the write keys and IVs. The server's write key encrypts output and the
        /// client's write key decrypts input.
        /// </summary>
        protected internal void SSL2InitializeEncryption()
        {
            TElSSLServer _this = this;
            int algorithm;
            // An algorithm not covered by the switch keeps this placeholder id. Creation then
            // yields no cipher and the null check below fails the connection.
            algorithm = 0x7FFF;
            switch (FSSL2SecureParams.CipherSuite.EncryptAlgorithm)
            {
                case TSBEncryptAlgorithm.eaRC4:
                    algorithm = 0x7001;
                    break;
                case TSBEncryptAlgorithm.eaRC2:
                    algorithm = 0x7004;
                    break;
                case TSBEncryptAlgorithm.eaDES:
                    algorithm = 0x7002;
                    break;
                case TSBEncryptAlgorithm.eaIDEA:
                    algorithm = 0x7014;
                    break;
                case TSBEncryptAlgorithm.ea3DES:
                    algorithm = 0x7003;
                    break;
            }
            _this.ResetCryptos();
            try
            {
                TElSymmetricCryptoFactory fact = new TElSymmetricCryptoFactory();
                try
                {
                    FOutputCrypto = fact.CreateInstance(algorithm, TSBSymmetricCryptoMode.cmDefault);
                    FInputCrypto = fact.CreateInstance(algorithm, TSBSymmetricCryptoMode.cmDefault);
                }
                finally
                    {object factObject = fact;
                    SBUtils.__Global.FreeAndNil(ref factObject);
                    fact = (TElSymmetricCryptoFactory)factObject;}
            }

            catch (Exception E)
            {
                if (SBUtils.__Global.DefaultExceptionHandler(E))
                    throw;
            }
            
            if ((FOutputCrypto == null) || (FInputCrypto == null))
            {
                _this.DoError(SBSSLCommon.__Global.ConvertAlertDescriptionToErrorCode(TSBAlertDescription.adIllegalParameter), true, false);
                _this.DoCloseConnection(TSBCloseReason.crError);
                FError = true;
                return;
            }
            FOutputKeyMaterial = new TElSymmetricKeyMaterial(null);
            FOutputKeyMaterial.Key = FSSL2SecureParams.ServerWriteKey;
            FOutputKeyMaterial.IV = FSSL2SecureParams.ServerWriteIV;
            FInputKeyMaterial = new TElSymmetricKeyMaterial(null);
            FInputKeyMaterial.Key = FSSL2SecureParams.ClientWriteKey;
            FInputKeyMaterial.IV = FSSL2SecureParams.ClientWriteIV;
            FInputCrypto.KeyMaterial = FInputKeyMaterial;
            // Padding is turned off because the SSL 2.0 record code supplies and strips padding
            // itself. See the explicit pad passed to SSL2Encrypt and the offset in SSL2Decrypt.
            FInputCrypto.Padding = TSBSymmetricCipherPadding.cpNone;
            FOutputCrypto.KeyMaterial = FOutputKeyMaterial;
            FOutputCrypto.Padding = TSBSymmetricCipherPadding.cpNone;
            FInputCrypto.InitializeDecryption();
            FOutputCrypto.InitializeEncryption();
        }

        /// <summary>
        /// Computes the SSL 2.0 record MAC as MD5 of the sender's write key, the record data, any
        /// padding and the sender's 32-bit sequence number in big-endian order. EndPoint selects
        /// both the key and the counter. For example, sequence 258 is hashed as 00 00 01 02.
        /// </summary>
        protected internal void SSL2CalculateMAC(byte[] Buffer, byte[] PaddingBuffer, int PaddingSize, TSBEndPoint EndPoint, ref byte[] 
            MAC)
        {
            TElHashFunction Hash;
            long SeqNum;
            byte[] Sequencer = null;
            SBUtils.__Global.SetLength(ref Sequencer, 4);
            Hash = new TElHashFunction(SBConstants.__Global.SB_ALGORITHM_DGST_MD5, (TElCustomCryptoProvider)null);
            try
            {
                if (EndPoint == TSBEndPoint.epServer)
                    Hash.Update(FSSL2SecureParams.ServerWriteKey);
                else
                    Hash.Update(FSSL2SecureParams.ClientWriteKey);
                Hash.Update(Buffer);
                // Padding is hashed only when a buffer is given and PaddingSize is non-zero, and
                // then only its first PaddingSize bytes.
                if ((PaddingBuffer != null) && (PaddingSize != 0))
                    Hash.Update(PaddingBuffer, 0, PaddingSize);
                if (EndPoint == TSBEndPoint.epServer) // "server"
                    SeqNum = FServerSeqNum;
                else
                    SeqNum = FClientSeqNum;
                Sequencer[0] = (byte)((SeqNum >> 24) & 0xFF);
                Sequencer[1] = (byte)((SeqNum >> 16) & 0xFF);
                Sequencer[2] = (byte)((SeqNum >> 8) & 0xFF);
                Sequencer[3] = (byte)(SeqNum & 0xFF);
                Hash.Update(Sequencer);
                SBUtils.__Global.ReleaseArray(ref Sequencer);
                MAC = Hash.Finish();
            }
            finally
                {object hashObject = Hash;
                SBUtils.__Global.FreeAndNil(ref hashObject);
                Hash = (TElHashFunction)hashObject;}
        }

        /// <summary>
        /// Checks a received record against the client-side MAC computed without padding. It
        /// returns true only when the received MAC is exactly 16 bytes and equal to the computed
        /// one.
        /// </summary>
        protected internal bool SSL2VerifyMAC(byte[] Buffer, byte[] MACBuffer)
        {
            TElSSLServer _this = this;
            byte[] CalculatedMAC = null;
            bool Result;
            SBUtils.__Global.SetLength(ref CalculatedMAC, 16);
            _this.SSL2CalculateMAC(Buffer, SBUtils.__Global.EmptyArray(), 0, TSBEndPoint.epClient, ref CalculatedMAC);
            Result = ((MACBuffer != null ? MACBuffer.Length : 0) == 16) && SBUtils.__Global.CompareMem(CalculatedMAC, MACBuffer);
            SBUtils.__Global.ReleaseArray(ref CalculatedMAC);
            return Result;
        }

        /// <summary>
        /// Decrypts an SSL 2.0 record body in place. For a block cipher with padding in use, byte 0
        /// is skipped and left as is, and only the remaining bytes are decrypted back into position
        /// 1 onward.
        /// </summary>
        protected internal void SSL2Decrypt(ref byte[] Buffer)
        {
            int DataSize;
            int Size;
            byte[] Temp = null;
            Size = Buffer != null ? Buffer.Length : 0;
            int Offset;
            if ((FInputCrypto.IsStreamCipher) || (!FSSL2PaddingUsed))
            {
                DataSize = Size;
                Offset = 0;
            }
            else
            {
                DataSize = Size - 1;
                Offset = 1;
            }
            SBUtils.__Global.SetLength(ref Temp, DataSize);
            // DataSize goes in as the output capacity and comes back as the number of bytes
            // actually produced. Only that many bytes are copied back.
            FInputCrypto.DecryptUpdate(Buffer, Offset, DataSize, ref Temp, (0), ref DataSize);
            SBUtils.__Global.SBMove(Temp, (0), Buffer, (Offset), DataSize);
            SBUtils.__Global.ReleaseArray(ref Temp);
        }

        /// <summary>
        /// Encrypts MAC, then data, then padding as one continuous cipher stream into EncBuffer.
        /// This order matters because a chained or stream cipher depends on every earlier byte.
        /// Each step is given a capacity of its input plus one block and adds what it produced to
        /// EncSize. The buffer is then trimmed. For example, a 16-byte MAC, 40 bytes of data, no
        /// pad and an 8-byte block allocate 64 bytes, leaving 56 if all input is emitted.
        /// </summary>
        protected internal void SSL2Encrypt(byte[] Buffer, byte[] MAC, byte[] Pad, int PadSize, ref byte[] EncBuffer, 
            ref int EncSize)
        {
            int CurrentOutSize;
            int BufferSize = Buffer != null ? Buffer.Length : 0;
            int MACSize = MAC != null ? MAC.Length : 0;
            EncSize = BufferSize + MACSize + PadSize + FOutputCrypto.BlockSize;
            SBUtils.__Global.SetLength(ref EncBuffer, EncSize);
            EncSize = 0;
            CurrentOutSize = MACSize + FOutputCrypto.BlockSize;
            FOutputCrypto.EncryptUpdate(MAC, 0, MACSize, ref EncBuffer, 0, ref CurrentOutSize);
            EncSize += CurrentOutSize;
            CurrentOutSize = BufferSize + FOutputCrypto.BlockSize;
            FOutputCrypto.EncryptUpdate(Buffer, 0, BufferSize, ref EncBuffer, EncSize, ref CurrentOutSize);
            EncSize += CurrentOutSize;
            CurrentOutSize = PadSize + FOutputCrypto.BlockSize;
            FOutputCrypto.EncryptUpdate(Pad, 0, PadSize, ref EncBuffer, EncSize, ref CurrentOutSize);
            EncSize += CurrentOutSize;
            SBUtils.__Global.SetLength(ref EncBuffer, EncSize);
        }

        /// <summary>
        /// Looks up a three-byte SSL 2.0 cipher spec in the seven-entry parallel suite tables and
        /// builds the suite record from that row. When no row matches, ix stays 0, so the first
        /// table entry is returned.
        /// </summary>
        protected internal TSSLCipherSuite SSL2GetCipherSuite(byte Byte1, byte Byte2, byte Byte3)
        {
            int ix = (0);
            int last = 6;
            int i = (0);
            if (i <= last)
                do
                {
                    if (((__Global.SSL2SuitesFirsts[i] == Byte1) && (__Global.SSL2SuitesSeconds[i] == Byte2)) && (__Global.SSL2SuitesThirds[i] == Byte3))
                    {
                        ix = i;
                        break;
                    }
                    i++;
                } while (i != last + 1);
            TSSLCipherSuite Suite = default(TSSLCipherSuite);
            Suite.Index = (short)ix;
            Suite.first = __Global.SSL2SuitesFirsts[ix];
            Suite.second = __Global.SSL2SuitesSeconds[ix];
            Suite.third = __Global.SSL2SuitesThirds[ix];
            Suite.Exportable = __Global.SSL2SuitesExportables[ix];
            Suite.EncryptAlgorithm = __Global.SSL2SuitesEncryptions[ix];
            Suite.DigestAlgorithm = __Global.SSL2SuitesDigests[ix];
            Suite.HashSize = (byte)(__Global.SSL2SuitesHashSizes[ix]);
            Suite.KeySize = (byte)(__Global.SSL2SuitesKeySizes[ix]);
            Suite.IVSize = (byte)(__Global.SSL2SuitesIVSizes[ix]);
            Suite.BlockSize = (byte)(__Global.SSL2SuitesIVSizes[ix]);
            return Suite;
        }

        /// <summary>
        /// Handles one incoming SSL 3.0 record body of Size bytes. When encryption is active it
        /// decrypts, checks MAC and padding, and strips both. It then dispatches by content type
        /// and finally advances the client sequence number.
        /// </summary>
        protected internal void SSL3ParseOnRecordLayer(byte[] Buffer, int Size)
        {
            TElSSLServer _this = this;
            byte[] DecryptBuffer = default(byte[]);
            try
            {
                TSBEncryptAlgorithm encryptAlgorithm;
                int hashSize;
                int ivSize;
                // During a handshake that runs under an existing cipher, records keep using the
                // previous suite until the client's change cipher spec arrives.
                if (FSecureHandshake && (FServerState != TSBServerState.ssClientChangeCipherSpecReceived))
                {
                    encryptAlgorithm = FSSL3SecureParams.PrevCipherSuite.EncryptAlgorithm;
                    hashSize = FSSL3SecureParams.PrevCipherSuite.HashSize;
                    ivSize = FSSL3SecureParams.PrevCipherSuite.IVSize;
                }
                else
                {
                    encryptAlgorithm = FSSL3SecureParams.CipherSuite.EncryptAlgorithm;
                    hashSize = FSSL3SecureParams.CipherSuite.HashSize;
                    ivSize = FSSL3SecureParams.CipherSuite.IVSize;
                }
                if (((FServerState == TSBServerState.ssClientChangeCipherSpecReceived) || (FServerState == TSBServerState.ssApplicationDataTransfer)) || FSecureHandshake)
                {
                    DecryptBuffer = SBUtils.__Global.Copy(Buffer, 0, Size);
                    if (encryptAlgorithm != TSBEncryptAlgorithm.eaNULL)
                        _this.SSL3Decrypt(ref DecryptBuffer);
                    bool MACOK;
                    int PaddingSize;
                    bool PaddingOK;
                    MACOK = _this.SSL3VerifyMAC(DecryptBuffer, FRecordContentType);
                    // Stream and null ciphers carry no padding. For block ciphers the last byte
                    // plus one is the padding length, and it must not exceed the block-sized IV
                    // length. For example, Size 48, hash 20 and a last byte of 7 give padding 8
                    // and a payload of 20.
                    if ((encryptAlgorithm == TSBEncryptAlgorithm.eaNULL) || (encryptAlgorithm == TSBEncryptAlgorithm.eaRC4))
                    {
                        PaddingSize = 0;
                        PaddingOK = true;
                    }
                    else
                    {
                        PaddingSize = DecryptBuffer[Size - 1] + 1;
                        PaddingOK = PaddingSize <= ivSize;
                    }
                    
                    Size = Size - hashSize - PaddingSize;
                    // A bad MAC, bad padding or a negative payload length sends a fatal alert
                    // (level 2), reports a bad record MAC and closes the connection. The sequence
                    // number is then not advanced.
                    if (!(PaddingOK && MACOK) || (Size < 0))
                    {
                        _this.SSL3SendServerAlert(2, 20);
                        _this.DoError(SBSSLCommon.__Global.ConvertAlertDescriptionToErrorCode(TSBAlertDescription.adBadRecordMac), true, false);
                        _this.DoCloseConnection(TSBCloseReason.crError);
                        FError = true;
                        return;
                    }
                    SBUtils.__Global.SetLength(ref DecryptBuffer, Size);
                }
                else
                    DecryptBuffer = SBUtils.__Global.Copy(Buffer, 0, Size);
                // Content types 20–23 select the change-cipher-spec, alert, handshake and
                // application-data handlers. Any other type is dropped, but it still counts toward
                // the sequence number.
                switch (FRecordContentType)
                {
                    case 20:
                        _this.SSL3ParseOnChangeCipherSpecLayer();
                        break;
                    case 21:
                        _this.SSL3ParseOnAlertLayer(DecryptBuffer);
                        break;
                    case 22:
                        _this.SSL3ParseOnHandshakeLayer(DecryptBuffer);
                        break;
                    case 23:
                        _this.SSL3ParseOnApplicationDataLayer(DecryptBuffer);
                        break;
                }
                FClientSeqNum++;
            }
            finally
            {
                SBUtils.__Global.ReleaseArray(ref DecryptBuffer);
            }
        }

        /// <summary>
        /// Reacts to the client's change cipher spec. Under a secure handshake the server answers
        /// with its own change cipher spec first and then derives the new keys. Otherwise, outside
        /// renegotiation, it derives keys only if either write key is still empty, then installs
        /// them.
        /// </summary>
        protected internal void SSL3ParseOnChangeCipherSpecLayer()
        {
            TElSSLServer _this = this;
            if (FSecureHandshake)
            {
                _this.SSL3SendServerChangeCipherSpec();
                _this.SSL3CalculateKeys();
            }
            if (!FRenegotiating)
            {
                if (((FSSL3SecureParams.ClientWriteKey != null ? FSSL3SecureParams.ClientWriteKey.Length : 0) == 0) || ((FSSL3SecureParams.ServerWriteKey != null ? FSSL3SecureParams.ServerWriteKey.Length : 0) == 0))
                    _this.SSL3CalculateKeys();
                _this.SSL3InitializeKeys();
            }
            // The client counter is set to -1 because the record layer increments it after this
            // record is handled, so the next client record is numbered 0.
            FClientSeqNum = -1;
            FServerSeqNum = 0;
            FServerState = TSBServerState.ssClientChangeCipherSpecReceived;
        }

        /// <summary>
        /// Processes an alert body of at least two bytes: level, then description. A shorter body
        /// closes the connection with an error.
        /// </summary>
        protected internal void SSL3ParseOnAlertLayer(byte[] Buffer)
        {
            TElSSLServer _this = this;
            int BytesRead = Buffer != null ? Buffer.Length : 0;
            if (BytesRead < 2)
            {
                _this.DoCloseConnection(TSBCloseReason.crError);
                FError = true;
                return;
            }
            // Any level other than 1 is treated as fatal. Its description is converted to an error
            // code and the connection is closed.
            if (Buffer[0] != 1)
            {
                _this.DoError(SBSSLCommon.__Global.ConvertAlertDescriptionToErrorCode(SBSSLCommon.__Global.ConvertSSLError(Buffer[1])), true, true);
                _this.DoCloseConnection(TSBCloseReason.crError);
                FError = true;
            }
            else if (Buffer[1] == 0)
            {
                _this.DoCloseConnection(TSBCloseReason.crClose);
            }
            else if ((Buffer[1] == 41) && (FAuthenticationLevel == TSBAuthenticationLevel.alRequireCert))
            {
                _this.SSL3SendServerAlert(2, 40);
                _this.DoError(SBSSLCommon.__Global.ConvertAlertDescriptionToErrorCode(TSBAlertDescription.adNoCertificate), true, false);
                _this.DoCloseConnection(TSBCloseReason.crError);
                FError = true;
            }
        }

        protected internal void SSL3ParseOnApplicationDataLayer(byte[] Buffer)
        {
            TElSSLServer _this = this;
            _this.DoData(Buffer);
        }

        /// <summary>
        /// Verifies the client's 36-byte Finished digest against the one computed for the client
        /// side. It then folds the message into the handshake hashes. Depending on FRenegotiating,
        /// it either sends the server's change cipher spec and Finished or completes the
        /// connection.
        /// </summary>
        protected internal void SSL3ParseClientFinished(byte[] Buffer)
        {
            TElSSLServer _this = this;
            byte[] FBlock = null;
            byte[] DigestBlock = null;
            SBUtils.__Global.SetLength(ref DigestBlock, 4);
            SBUtils.__Global.SetLength(ref FBlock, 36);
            int BytesRead = Buffer != null ? Buffer.Length : 0;
            try
            {
                if (BytesRead < 36)
                {
                    _this.DoError(SBSSLCommon.__Global.ConvertAlertDescriptionToErrorCode(TSBAlertDescription.adHandshakeFailure), true, false);
                    _this.DoCloseConnection(TSBCloseReason.crError);
                    FError = true;
                    return;
                }
                _this.SSL3CalculateFinishedDigest(TSBEndPoint.epClient, ref FBlock);
                // Only the first 36 bytes are compared. A mismatch sends fatal alert 47 and
                // reports an illegal parameter.
                if (!SBUtils.__Global.CompareMem(FBlock, 0, Buffer, 0, 36))
                {
                    _this.SSL3SendServerAlert(2, 47);
                    _this.DoError(SBSSLCommon.__Global.ConvertAlertDescriptionToErrorCode(TSBAlertDescription.adIllegalParameter), true, false);
                    _this.DoCloseConnection(TSBCloseReason.crError);
                    FError = true;
                    return;
                }
                // The hashes are updated only after the check, because the client's digest
                // excludes its own Finished message. The header rebuilt here (type 20, 24-bit
                // length 36) must precede the body so the server's Finished covers the message
                // exactly as framed.
                DigestBlock[0] = 20;
                DigestBlock[1] = 0;
                DigestBlock[2] = 0;
                DigestBlock[3] = 36;
                FHandshakeMD5.Update(DigestBlock);
                FHandshakeSHA1.Update(DigestBlock);
                _this.AddToHandshakeBuffer(DigestBlock, 0, 4);
                FHandshakeMD5.Update(Buffer);
                FHandshakeSHA1.Update(Buffer);
                _this.AddToHandshakeBuffer(Buffer, 0, Buffer != null ? Buffer.Length : 0);
                if (FError)
                    return;
                // Without FRenegotiating, the server still owes its Finished. Its change cipher
                // spec is sent here only if a secure handshake has not already sent one from
                // SSL3ParseOnChangeCipherSpecLayer.
                if (!FRenegotiating)
                {
                    if (!FSecureHandshake)
                        _this.SSL3SendServerChangeCipherSpec();
                    if (FError)
                        return;
                    _this.SSL3SendServerFinished();
                }
                else
                {
                    // In the other branch the handshake ends here. A required client certificate
                    // that never arrived fails the handshake before the connection is reported
                    // open.
                    if ((_this.ClientAuthentication) && (_this.AuthenticationLevel == TSBAuthenticationLevel.alRequireCert) && !FClientCertReceived)
                    {
                        _this.DoError(SBSSLCommon.__Global.ConvertAlertDescriptionToErrorCode(TSBAlertDescription.adHandshakeFailure), true, false);
                        _this.DoCloseConnection(TSBCloseReason.crError);
                        FError = true;
                        return;
                    }
                    if ((!FSecureHandshake))
                    {
                        FClientSeqNum = 0;
                        FServerSeqNum = 1;
                    }
                    // Connection info is filled from the negotiated suite, the certificate chains
                    // and the session ID before DoOpenConnection notifies that the connection is
                    // up.
                    FConnectionInfo.Initialize(2, __Global.SSL3Suites[FSSL3SecureParams.CipherSuite.Index], FLastChain, FClientCerts, _this.GetSessionID(), FRenegotiating);
                    _this.DoOpenConnection();
                }
            }
            finally
            {
                SBUtils.__Global.ReleaseArray(ref DigestBlock);
                SBUtils.__Global.ReleaseArray(ref FBlock);
            }
        }

        /// <summary>
        /// Frames one SSL 3.0 record: content type, version 3.0 and a big-endian 16-bit body
        /// length, followed by the body. For example, a 300-byte body gives length bytes 01 2C.
        /// Header and body go out in separate DoSend calls. Each record advances the server
        /// sequence number, and nothing is sent once FError is set.
        /// </summary>
        protected internal void SSL3SendOnRecordLayer(int ContentType, byte[] Buffer)
        {
            TElSSLServer _this = this;
            byte[] Hdr = null;
            if (FError)
                return;
            SBUtils.__Global.SetLength(ref Hdr, 5);
            Hdr[0] = (byte)ContentType;
            Hdr[1] = 3;
            Hdr[2] = 0;
            Hdr[3] = unchecked((byte)(((Buffer != null ? Buffer.Length : 0) >> 8) & 0xFF));
            Hdr[4] = unchecked((byte)((Buffer != null ? Buffer.Length : 0) & 0xFF));
            _this.DoSend(Hdr);
            _this.DoSend(Buffer);
            FServerSeqNum++;
            SBUtils.__Global.ReleaseArray(ref Hdr);
        }

        /// <summary>
        /// Sends two buffers as the body of a single record without joining them. The header length
        /// is their combined size, and the sequence number advances only once.
        /// </summary>
        protected internal void SSL3SendOnRecordLayer(int ContentType, byte[] Buffer1, byte[] Buffer2)
        {
            TElSSLServer _this = this;
            byte[] Hdr = null;
            if (FError)
                return;
            SBUtils.__Global.SetLength(ref Hdr, 5);
            Hdr[0] = (byte)ContentType;
            Hdr[1] = 3;
            Hdr[2] = 0;
            Hdr[3] = unchecked((byte)(((Buffer1 != null ? Buffer1.Length : 0) + (Buffer2 != null ? Buffer2.Length : 0)) >> 8));
            Hdr[4] = unchecked((byte)((Buffer1 != null ? Buffer1.Length : 0) + (Buffer2 != null ? Buffer2.Length : 0)));
            _this.DoSend(Hdr);
            _this.DoSend(Buffer1);
            _this.DoSend(Buffer2);
            FServerSeqNum++;
            SBUtils.__Global.ReleaseArray(ref Hdr);
        }
    }
}
