/*
 * Runs the SSL 2.0 half of the client and routes alerts to the right protocol version.
 * SSL2Initialize resets the version, states and sequence counters, and builds the client's cipher
 * list through SSL2GetCipherSuites. SSL2ChooseCipherSuite copies the matching entry of the
 * server's list into FSSL2CurrentCipherSuite. SSL2GenerateKeys then derives the client read and
 * write keys from the master key, challenge and connection ID, builds FInputCrypto and
 * FOutputCrypto, and restarts the sequence counters. SSL2DecryptRecord relies on that state and on
 * SSL2CalcMACData to decrypt and check each incoming record, so key generation must come first.
 */
using System;
using System.Collections;
using SBSHA;
using SBSSLCommon;
using SBX509;
using SBCryptoProv;
using SBRSA;
using SBDSA;
using SBXMLDefs;
using SBSymmetricCrypto;
using SBHashFunction;
using SBUtils;
using static SBUtils.__Global;
using static SBSSLCommon.__Global;
using static SBSSLConstants.__Global;

namespace SBSSLClient
{
    public partial class TElSSLClient : TElSSLClass
    {
        /// <summary>
        /// Sends an alert in the format of the negotiated version held in FSSLVersion; if no branch
        /// matches, nothing is sent.
        /// </summary>
        protected internal void SSLSendAlert(TSBAlertLevel AlertLevel, TSBAlertDescription AlertDescription)
        {
            // TLS versions 3.1 to 3.3, DTLS at version 1.0 when bit value 2 is set in Options, and
            // DTLS at version 254.255 all share the TLS alert format.
            if (FSSLVersion.Major == 3 && (FSSLVersion.Minor == 1 || FSSLVersion.Minor == 2 || FSSLVersion.Minor == 3) ||
FUseDTLS && ((Options & 2) == 2) && FSSLVersion.Major == 1 && FSSLVersion.Minor == 0 ||
FUseDTLS && FSSLVersion.Major == 254 && FSSLVersion.Minor == 255)
            {
                TLS1SendAlert(AlertLevel, AlertDescription);
            }
            else if (FSSLVersion.Major == 3 && FSSLVersion.Minor == 0)
            {
                SSL3SendAlert(AlertLevel, AlertDescription);
            }
            else if (FSSLVersion.Major == 2)
            {
                // The SSL 2 path takes no alert level, so AlertLevel is dropped here.
                SSL2SendAlert(AlertDescription);
            }
        }

        /// <summary>
        /// Computes the record MAC as one hash over the direction's key, then the record bytes,
        /// then the 4-byte sequence number. The digest is copied into the start of MACBuffer, which
        /// the caller must allocate large enough (SSL2DecryptRecord uses 16 bytes).
        /// </summary>
        protected internal void SSL2CalcMACData(byte[] Buffer, int StartIndex, int Size, TSSL2SequenceNumberOwner Owner, 
ref byte[] MACBuffer)
        {
            TElHashFunction hash = null;
            uint SeqNumber;
            byte[] BMac = null;
            byte[] Ret = null;
            try {
                hash = new TElHashFunction(28930, (TElCustomCryptoProvider)null);
                try
                {
                    // snServer marks data coming from the server, so it is keyed with the client
                    // read key and, below, the server sequence number; any other owner uses the
                    // write key and the client counter.
                    if (Owner == TSSL2SequenceNumberOwner.snServer)
                    {
                        hash.Update(FSSL2ClientReadKey, 0, (FSSL2ClientReadKey != null) ? (FSSL2ClientReadKey.Length) 
: (0));
                    }
                    else
                    {
                        hash.Update(FSSL2ClientWriteKey, 0, (FSSL2ClientWriteKey != null) ? (FSSL2ClientWriteKey.Length) 
: (0));
                    }


                    hash.Update(Buffer, StartIndex, Size);

                    if (Owner == TSSL2SequenceNumberOwner.snServer)
                    {
                        // The counter's bytes are swapped before BitConverter turns it into bytes,
                        // so on a little-endian host the hash sees it most significant byte first;
                        // for example, counter 1 is fed as 00 00 00 01.
                        SeqNumber = (uint)(SwapInt32((int)FSSL2ServerSequenceNumber));
                    }
                    else
                    {

                        SeqNumber = (uint)(SwapInt32((int)FSSL2ClientSequenceNumber));
                    }

                    BMac = BitConverter.GetBytes(SeqNumber);
                    hash.Update(BMac, 0, (BMac != null) ? (BMac.Length) : (0));

                    Ret = hash.Finish();
                }
                finally
                {
                    object tempObject = hash;
                    FreeAndNil(ref tempObject);
                    hash = (TElHashFunction)tempObject;
                }

                // Ret is copied out before the finally block below clears it.
                SBMove(Ret, 0, MACBuffer, 0, (Ret != null) ? (Ret.Length) : (0));
            }
            finally {
                ReleaseArray(ref Ret);
                ReleaseArray(ref BMac);
            }
        }

        /// <summary>
        /// Looks only at the first suite the server lists and looks it up in the 7-entry SSL 2
        /// table by its three identifying bytes. No match, or an empty list, reports a handshake
        /// failure and closes the connection. Only the empty case also sets FNegotiationFailed.
        /// </summary>
        protected internal void SSL2ChooseCipherSuite()
        {
            int i;
            int j = -1;

            // The empty-list check must come first, because the loop below reads element 0.
            if (((FSSL2ServerCipherSuites != null) ? (FSSL2ServerCipherSuites.Length) : (0)) < 1)
            {
                FNegotiationFailed = true;
                DoError(ConvertAlertDescriptionToErrorCode(TSBAlertDescription.adHandshakeFailure), true, false);
                DoCloseConnection(TSBCloseReason.crError);
                return;
            }

            for (i = 0; i <= 6; i++)
            {
                if ((SSL2SuitesFirsts[i] == FSSL2ServerCipherSuites[0].First) && (SSL2SuitesSeconds[i] == 
FSSL2ServerCipherSuites[0].Second) && (SSL2SuitesThirds[i] == FSSL2ServerCipherSuites[0].Third))
                {
                    j = i;
                    break;
                }
            }

            // j stays -1 when the server's first suite is not one of the 7 table entries.
            if (j < 0)
            {
                DoError(ConvertAlertDescriptionToErrorCode(TSBAlertDescription.adHandshakeFailure), true, false);
                DoCloseConnection(TSBCloseReason.crError);
                return;
            }
            // Fills every field of the current suite from row j of the parallel tables. Later
            // steps read EncryptAlgorithm in key generation and HashSize in decryption.
            FSSL2CurrentCipherSuite.First = SSL2SuitesFirsts[j];
            FSSL2CurrentCipherSuite.Second = SSL2SuitesSeconds[j];
            FSSL2CurrentCipherSuite.Third = SSL2SuitesThirds[j];
            FSSL2CurrentCipherSuite.EncryptAlgorithm = SSL2SuitesEncryptions[j];
            FSSL2CurrentCipherSuite.Exportable = SSL2SuitesExportables[j];
            FSSL2CurrentCipherSuite.HashSize = (byte)SSL2SuitesHashSizes[j];
            FSSL2CurrentCipherSuite.Index = SSL2Suites[j];
        }

        /// <summary>
        /// Decrypts the whole record in place with FInputCrypto, so Buffer holds plaintext
        /// afterwards even when the record is rejected. The expected layout is a 16-byte MAC, then
        /// the data, then FSSL2PaddingLength padding bytes. The MAC is checked against
        /// SSL2CalcMACData over everything after it. Data is passed to DoData only in the encrypted
        /// data transfer state.
        /// </summary>
        protected internal void SSL2DecryptRecord(ref byte[] Buffer)
        {
            byte[] Hash = null;
            uint Length;
            byte[] PlainText = null;
            int PlainLength;

            try
            {
                // SSL2CalcMACData writes into this buffer without resizing it, so it is sized for
                // the 16 bytes compared below.
                SetLength(ref Hash, 16);

                Length = (uint)((Buffer != null) ? (Buffer.Length) : (0));
                PlainLength = (int)Length;
                SetLength(ref PlainText, PlainLength);
                // PlainLength goes in as the output capacity and comes back as the number of bytes
                // actually produced; only that many are copied back over Buffer.
                FInputCrypto.DecryptUpdate(Buffer, 0, (int)Length, ref PlainText, 0, ref PlainLength);
                SBMove(PlainText, 0, Buffer, 0, PlainLength);

                // Only 16-byte MACs are accepted, matching the fixed 16 in the Hash buffer and in
                // the comparison.
                if (FSSL2CurrentCipherSuite.HashSize != 16)
                {
                    SSL2Error(TSBAlertDescription.adBadRecordMac, false);
                    DoCloseConnection(TSBCloseReason.crError);
                    return;
                }

                // The record must hold at least the MAC plus the padding; a negative PlainLength
                // is rejected as well.
                if (((uint)(PlainLength) < (FSSL2CurrentCipherSuite.HashSize + FSSL2PaddingLength)) || (PlainLength < 0))
                {
                    SSL2Error(TSBAlertDescription.adBadRecordMac, false);
                    DoCloseConnection(TSBCloseReason.crError);
                    return;
                }

                // The MAC input is taken from the full Length, not PlainLength. It covers data and
                // padding together. For example, a 40-byte record with 8 padding bytes gives a
                // 24-byte MAC input starting at offset 16.
                PlainText = SBUtils.__Global.Copy(Buffer, FSSL2CurrentCipherSuite.HashSize, (int)(Length - FSSL2CurrentCipherSuite.HashSize));

                SSL2CalcMACData(PlainText, 0, (PlainText != null) ? (PlainText.Length) : (0), 
TSSL2SequenceNumberOwner.snServer, ref Hash);
                // The received MAC sits in the first 16 bytes of the decrypted buffer.
                if (!CompareMem(Buffer, 0, Hash, 0, 16))
                {
                    SSL2Error(TSBAlertDescription.adBadRecordMac, false);
                    DoCloseConnection(TSBCloseReason.crError);
                    return;
                }

                if (FSSL2State == TSSL2State.stEncryptedDataTransfer)
                {
                    // Strips both the MAC and the padding. In the 40-byte example with 8 padding
                    // bytes, this passes bytes 16 to 31, 16 bytes in all, to DoData.
                    PlainText = SBUtils.__Global.Copy(Buffer, FSSL2CurrentCipherSuite.HashSize, (int)(Length - FSSL2PaddingLength - 
FSSL2CurrentCipherSuite.HashSize));
                    DoData(PlainText);
                }
            }
            finally
            {
                ReleaseArray(ref Hash);
                ReleaseArray(ref PlainText);
            }
        }

        /// <summary>
        /// Converts an alert description into an error code and reports it with the same DoError
        /// flag as the other error paths; Remote tells whether the peer raised it.
        /// </summary>
        protected internal void SSL2Error(TSBAlertDescription Desc, bool Remote)
        {
            int Error = ConvertAlertDescriptionToErrorCode(Desc);
            DoError(Error, true, Remote);
        }

        /// <summary>
        /// The session is marked closed before DoCloseConnection runs, so the flag is already set
        /// during the close.
        /// </summary>
        protected internal void SSL2Finalize()
        {
            FSessionClosed = true;
            DoCloseConnection(TSBCloseReason.crClose);
        }

        /// <summary>
        /// Derives the client read and write keys from hashes of master key, a one-byte tag,
        /// challenge and connection ID, taken in that order. It then creates the matching input and
        /// output ciphers with no padding and resets the sequence counters. The cipher suite must
        /// already be chosen, and the master key, challenge and connection ID must already be set.
        /// </summary>
        protected internal void SSL2GenerateKeys()
        {
            TElHashFunction hash = null;
            byte[] Key = null;
            byte[] IV = null;

            TElSymmetricCryptoFactory factory;

            try
            {
                // Block ciphers get an 8-byte all-zero IV; RC4 is a stream cipher and gets an
                // empty one.
                if (FSSL2CurrentCipherSuite.EncryptAlgorithm != TSBEncryptAlgorithm.eaRC4)
                {
                    SetLength(ref IV, 8);
                    FillChar(IV, (IV != null) ? (IV.Length) : (0), (byte)0, 0);
                }
                else
                {
                    IV = EmptyArray();
                }

                factory = new TElSymmetricCryptoFactory();
                try
                {
                    factory.CryptoProviderManager = FCryptoProviderManager;
                    switch (FSSL2CurrentCipherSuite.EncryptAlgorithm)
                    {
                        case TSBEncryptAlgorithm.eaRC4:
                        case TSBEncryptAlgorithm.eaRC2:
                        case TSBEncryptAlgorithm.eaIDEA:
                            // For these ciphers each key is a full digest: tag 48 gives the read
                            // key and tag 49 the write key.
                            hash = new TElHashFunction(28930, (TElCustomCryptoProvider)null);
                            try
                            {
                                hash.Update(FSSL2MasterKey, 0, (FSSL2MasterKey != null) ? (FSSL2MasterKey.Length) : (0));
                                hash.Update(GetByteArrayFromByte(48), 0, 1);
                                hash.Update(FSSL2Challenge, 0, (FSSL2Challenge != null) ? (FSSL2Challenge.Length) : (0));
                                hash.Update(FSSL2ConnectionID, 0, (FSSL2ConnectionID != null) ? (FSSL2ConnectionID.Length) 
: (0));
                                Key = hash.Finish();
                            }
                            finally
                            {
                                object tempObject = hash;
                                FreeAndNil(ref tempObject);
                                hash = (TElHashFunction)tempObject;
                            }
                            // The key fields are resized to the digest length before copying, so
                            // their size follows the hash output.
                            SetLength(ref FSSL2ClientReadKey, (Key != null) ? (Key.Length) : (0));
                            SBMove(Key, 0, FSSL2ClientReadKey, 0, (Key != null) ? (Key.Length) : (0));

                            hash = new TElHashFunction(28930, (TElCustomCryptoProvider)null);
                            try
                            {
                                hash.Update(FSSL2MasterKey, 0, (FSSL2MasterKey != null) ? (FSSL2MasterKey.Length) : (0));
                                hash.Update(GetByteArrayFromByte(49), 0, 1);
                                hash.Update(FSSL2Challenge, 0, (FSSL2Challenge != null) ? (FSSL2Challenge.Length) : (0));
                                hash.Update(FSSL2ConnectionID, 0, (FSSL2ConnectionID != null) ? (FSSL2ConnectionID.Length) 
: (0));
                                Key = hash.Finish();
                            }
                            finally
                            {
                                object tempObject = hash;
                                FreeAndNil(ref tempObject);
                                hash = (TElHashFunction)tempObject;
                            }
                            SetLength(ref FSSL2ClientWriteKey, (Key != null) ? (Key.Length) : (0));
                            SBMove(Key, 0, FSSL2ClientWriteKey, 0, (Key != null) ? (Key.Length) : (0));

                            FOutputKeyMaterial = new TElSymmetricKeyMaterial(FCryptoProviderManager, null);
                            FOutputKeyMaterial.Key = FSSL2ClientWriteKey;
                            FOutputKeyMaterial.IV = IV;
                            FInputKeyMaterial = new TElSymmetricKeyMaterial(FCryptoProviderManager, null);
                            FInputKeyMaterial.Key = FSSL2ClientReadKey;
                            FInputKeyMaterial.IV = IV;

                            switch (FSSL2CurrentCipherSuite.EncryptAlgorithm)
                            {
                                case TSBEncryptAlgorithm.eaRC4:
                                    FOutputCrypto = factory.CreateInstance(28673, TSBSymmetricCryptoMode.cmDefault);
                                    FOutputCrypto.KeyMaterial = FOutputKeyMaterial;
                                    FInputCrypto = factory.CreateInstance(28673, TSBSymmetricCryptoMode.cmDefault);
                                    FInputCrypto.KeyMaterial = FInputKeyMaterial;
                                    break;
                                case TSBEncryptAlgorithm.eaRC2:
                                    FOutputCrypto = factory.CreateInstance(28676, TSBSymmetricCryptoMode.cmCBC);
                                    FOutputCrypto.KeyMaterial = FOutputKeyMaterial;
                                    FInputCrypto = factory.CreateInstance(28676, TSBSymmetricCryptoMode.cmCBC);
                                    FInputCrypto.KeyMaterial = FInputKeyMaterial;
                                    break;
                                case TSBEncryptAlgorithm.eaIDEA:
                                    FOutputCrypto = factory.CreateInstance(28692, TSBSymmetricCryptoMode.cmCBC);
                                    FOutputCrypto.KeyMaterial = FOutputKeyMaterial;
                                    FInputCrypto = factory.CreateInstance(28692, TSBSymmetricCryptoMode.cmCBC);
                                    FInputCrypto.KeyMaterial = FInputKeyMaterial;
                                    break;
                            }
                            break;
                        // A single tag-48 digest supplies both keys: bytes 0 to 7 become the read
                        // key and bytes 8 to 15 the write key. The digest must therefore be at
                        // least 16 bytes.
                        case TSBEncryptAlgorithm.eaDES:
                            SetLength(ref FSSL2ClientReadKey, 8);
                            SetLength(ref FSSL2ClientWriteKey, 8);
                            hash = new TElHashFunction(28930, (TElCustomCryptoProvider)null);
                            try
                            {
                                hash.Update(FSSL2MasterKey, 0, (FSSL2MasterKey != null) ? (FSSL2MasterKey.Length) : (0));
                                hash.Update(GetByteArrayFromByte(48), 0, 1);
                                hash.Update(FSSL2Challenge, 0, (FSSL2Challenge != null) ? (FSSL2Challenge.Length) : (0));
                                hash.Update(FSSL2ConnectionID, 0, (FSSL2ConnectionID != null) ? (FSSL2ConnectionID.Length) 
: (0));
                                Key = hash.Finish();
                            }
                            finally
                            {
                                object tempObject = hash;
                                FreeAndNil(ref tempObject);
                                hash = (TElHashFunction)tempObject;
                            }
                            SBMove(Key, 0, FSSL2ClientReadKey, 0, 8);
                            SBMove(Key, 8, FSSL2ClientWriteKey, 0, 8);

                            FOutputKeyMaterial = new TElSymmetricKeyMaterial(FCryptoProviderManager, null);
                            FOutputKeyMaterial.Key = FSSL2ClientWriteKey;
                            FOutputKeyMaterial.IV = IV;
                            FInputKeyMaterial = new TElSymmetricKeyMaterial(FCryptoProviderManager, null);
                            FInputKeyMaterial.Key = FSSL2ClientReadKey;
                            FInputKeyMaterial.IV = IV;

                            FOutputCrypto = factory.CreateInstance(28674, TSBSymmetricCryptoMode.cmCBC);
                            FOutputCrypto.KeyMaterial = FOutputKeyMaterial;
                            FInputCrypto = factory.CreateInstance(28674, TSBSymmetricCryptoMode.cmCBC);
                            FInputCrypto.KeyMaterial = FInputKeyMaterial;
                            break;
                        // Three digests fill two 24-byte keys. Tag 48 gives read bytes 0 to 15.
                        // Tag 49 gives read bytes 16 to 23 (from its bytes 0 to 7) and write bytes
                        // 0 to 7 (from its bytes 8 to 15). Tag 50 gives write bytes 8 to 23.
                        case TSBEncryptAlgorithm.ea3DES:
                            SetLength(ref FSSL2ClientReadKey, 24);
                            SetLength(ref FSSL2ClientWriteKey, 24);
                            hash = new TElHashFunction(28930, (TElCustomCryptoProvider)null);
                            try
                            {
                                hash.Update(FSSL2MasterKey, 0, (FSSL2MasterKey != null) ? (FSSL2MasterKey.Length) : (0));
                                hash.Update(GetByteArrayFromByte(48), 0, 1);
                                hash.Update(FSSL2Challenge, 0, (FSSL2Challenge != null) ? (FSSL2Challenge.Length) : (0));
                                hash.Update(FSSL2ConnectionID, 0, (FSSL2ConnectionID != null) ? (FSSL2ConnectionID.Length) 
: (0));
                                Key = hash.Finish();
                            }
                            finally
                            {
                                object tempObject = hash;
                                FreeAndNil(ref tempObject);
                                hash = (TElHashFunction)tempObject;
                            }
                            // Only the first 16 bytes of this digest are used, for read key bytes
                            // 0 to 15.
                            SBMove(Key, 0, FSSL2ClientReadKey, 0, 16);
                            hash = new TElHashFunction(28930, (TElCustomCryptoProvider)null);
                            try
                            {
                                hash.Update(FSSL2MasterKey, 0, (FSSL2MasterKey != null) ? (FSSL2MasterKey.Length) : (0));
                                hash.Update(GetByteArrayFromByte(49), 0, 1);
                                hash.Update(FSSL2Challenge, 0, (FSSL2Challenge != null) ? (FSSL2Challenge.Length) : (0));
                                hash.Update(FSSL2ConnectionID, 0, (FSSL2ConnectionID != null) ? (FSSL2ConnectionID.Length) 
: (0));
                                Key = hash.Finish();
                            }
                            finally
                            {
                                object tempObject = hash;
                                FreeAndNil(ref tempObject);
                                hash = (TElHashFunction)tempObject;
                            }
                            SBMove(Key, 0, FSSL2ClientReadKey, 16, 8);
                            SBMove(Key, 8, FSSL2ClientWriteKey, 0, 8);

                            hash = new TElHashFunction(28930, (TElCustomCryptoProvider)null);
                            try
                            {
                                hash.Update(FSSL2MasterKey, 0, (FSSL2MasterKey != null) ? (FSSL2MasterKey.Length) : (0));
                                hash.Update(GetByteArrayFromByte(50), 0, 1);
                                hash.Update(FSSL2Challenge, 0, (FSSL2Challenge != null) ? (FSSL2Challenge.Length) : (0));
                                hash.Update(FSSL2ConnectionID, 0, (FSSL2ConnectionID != null) ? (FSSL2ConnectionID.Length) 
: (0));
                                Key = hash.Finish();
                            }
                            finally
                            {
                                object tempObject = hash;
                                FreeAndNil(ref tempObject);
                                hash = (TElHashFunction)tempObject;
                            }
                            // This third digest completes the write key at offset 8, filling 16
                            // bytes.
                            SBMove(Key, 0, FSSL2ClientWriteKey, 8, 16);

                            FOutputKeyMaterial = new TElSymmetricKeyMaterial(FCryptoProviderManager, null);
                            FOutputKeyMaterial.Key = FSSL2ClientWriteKey;
                            FOutputKeyMaterial.IV = IV;
                            FInputKeyMaterial = new TElSymmetricKeyMaterial(FCryptoProviderManager, null);
                            FInputKeyMaterial.Key = FSSL2ClientReadKey;
                            FInputKeyMaterial.IV = IV;

                            FOutputCrypto = factory.CreateInstance(28675, TSBSymmetricCryptoMode.cmCBC);
                            FOutputCrypto.KeyMaterial = FOutputKeyMaterial;
                            FInputCrypto = factory.CreateInstance(28675, TSBSymmetricCryptoMode.cmCBC);
                            FInputCrypto.KeyMaterial = FInputKeyMaterial;
                            break;
                    }

                }
                finally
                {
                    object tempObject = factory;
                    FreeAndNil(ref tempObject);
                    factory = (TElSymmetricCryptoFactory)tempObject;
                }

                // Padding is turned off on both ciphers, because SSL2DecryptRecord strips padding
                // itself using FSSL2PaddingLength. The null checks cover an algorithm that matched
                // no case above.
                if (FOutputCrypto != null)
                {
                    FOutputCrypto.InitializeEncryption();
                    FOutputCrypto.Padding = TSBSymmetricCipherPadding.cpNone;
                }

                if (FInputCrypto != null)
                {
                    FInputCrypto.InitializeDecryption();
                    FInputCrypto.Padding = TSBSymmetricCipherPadding.cpNone;
                }

                // The counters restart with the new keys: the server's at 0 and the client's at 1.
                // SSL2CalcMACData reads them for each MAC.
                FSSL2ServerSequenceNumber = 0;
                FSSL2ClientSequenceNumber = 1;
            }
            finally
            {
                ReleaseArray(ref Key);
                ReleaseArray(ref IV);
            }
        }

        /// <summary>
        /// Builds FSSL2ClientCipherSuites from the 7-entry SSL 2 table. It keeps the suites enabled
        /// through get_CipherSuites whose cipher the crypto provider supports, sorts them, and
        /// stores their three identifying bytes. If none are enabled, the array stays empty.
        /// </summary>
        protected internal void SSL2GetCipherSuites()
        {
            int i;
            int Cnt = 0;
            ArrayList Suites;
            TElCipherSuiteSortHelper SortHelper;

            // The first pass counts only enabled suites, to size the array before the provider
            // check drops any.
            for (i = 0; i <= 6; i++)
            {
                if (get_CipherSuites(SSL2Suites[i]))
                {
                    Cnt++;
                }
            }
            
            FSSL2ClientCipherSuites = new TSSL2CipherSuite[Cnt];
            if (Cnt > 0)
            {
                Suites = new ArrayList();
                try
                {
                    for (i = 0; i <= 6; i++)
                    {
                        // A suite must be enabled and supported by the crypto provider with the
                        // digest, key exchange and signature fixed to daMD5, kaRSA and saRSA.
                        if (get_CipherSuites(SSL2Suites[i]) && IsCipherSuiteSupportedByCryptoProvider(SSL2SuitesEncryptions[i],
       TSBDigestAlgorithm.daMD5, TSBKeyExchangeAlgorithm.kaRSA, TSBSignatureAlgorithm.saRSA))
                        {
                            // The sort helper keeps the table row i in FPrivateIndex, so the
                            // sorted order can be mapped back to the parallel tables.
                            SortHelper = new TElCipherSuiteSortHelper(SSL2Suites[i], i, this);
                            Suites.Add(SortHelper);
                        }
                    }
                    Suites.Sort(
new TCipherSuiteSortFuncClass());

                    // Only the three identifying bytes are filled; the other fields of each entry
                    // are left at their defaults.
                    for (i = 0; i <= Suites.Count - 1; i++)
                    {
                        FSSL2ClientCipherSuites[i].First = SSL2SuitesFirsts[((TElCipherSuiteSortHelper)Suites[
i]).FPrivateIndex];
                        FSSL2ClientCipherSuites[i].Second = SSL2SuitesSeconds[((TElCipherSuiteSortHelper)Suites[
i]).FPrivateIndex];
                        FSSL2ClientCipherSuites[i].Third = SSL2SuitesThirds[((TElCipherSuiteSortHelper)Suites[
i]).FPrivateIndex];
                    }

                    // The array was sized by Cnt; shrinking it to Suites.Count removes the
                    // trailing slots left when the provider rejected a suite. For example, 5
                    // enabled suites with 4 supported leave 4 entries.
                    object suitesObject = FSSL2ClientCipherSuites;
                    SetLength(ref suitesObject, Suites.Count);
                    FSSL2ClientCipherSuites = (TSSL2CipherSuite[])suitesObject;
                }
                finally
                {
                    object tempObject = Suites;
                    FreeAndNil(ref tempObject);
                    Suites = (ArrayList)tempObject;
                }
            }
        }

        /// <summary>
        /// Resets the connection to SSL 2.0 before a handshake. It sets the version, clears both
        /// sequence counters and puts every state machine back to its starting state.
        /// </summary>
        protected internal void SSL2Initialize()
        {
            FSSLVersion.Major = 2;
            FSSLVersion.Minor = 0;
            FSSL2ClientSequenceNumber = 0;
            FSSL2ReceiveState = TSBReceiveState.rsRecordWanted;
            FSSL2ServerSequenceNumber = 0;
            FSSL2State = TSSL2State.stAlone;
            FSSL3State = TSSL3State.st3Alone;
            FTLS1State = TSSL3State.st3Alone;
            // The cipher list is rebuilt here, so a change to enabled suites made before this call
            // is picked up.
            SSL2GetCipherSuites();
            FByteBufferIndex = 0;
            // The receive buffer starts by waiting for 2 bytes from the start of the buffer.
            FByteBufferNeeded = 2;
            FVersion = 1;
            FKeyAvailable = false;
        }
    }
}
