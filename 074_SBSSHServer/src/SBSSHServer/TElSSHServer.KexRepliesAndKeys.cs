/*
 * Builds the server's key-exchange reply messages in FOutBuffer and installs the symmetric ciphers
 * for each direction once keys exist. The three send methods write a message type byte at offset
 * 5, then length-prefixed fields, and pass the payload length, type byte included, to
 * SSH2SendOnTransportLayer. SSH2SetEncryptionKeys and SSH2SetDecryptionKeys mirror each other:
 * they free and rebuild key material, split the key in two for algorithm values 35 and 36, and set
 * the IV aside with reset counters for values 31 to 36. Only after that do they create and
 * initialize the cipher objects.
 */
namespace SBSSHServer;

public partial class TElSSHServer : SBSSHCommon.TElSSHClass
{
    /// <summary>
    /// Writes n as the type byte, then key, the public key from FC448Params and sign, each encoded
    /// by WriteString, in that order. i tracks the next free offset: with encoded lengths 10, 20
    /// and 30 it moves 6, 16, 36, so length is 36 + 30 - 6 = 60 and 61 bytes are sent.
    /// </summary>
    protected internal void SSH2SendKexC448Reply(byte[] key, byte[] sign, int n)
    {
        int i = 5;
        FOutBuffer[i] = (byte)n;
        i = checked(i + 1);
        byte[] encoded = SBSSHUtils.__Global.WriteString(key, false);
        SBUtils.__Global.SBMove(encoded, 0, FOutBuffer, i, checked(encoded != null ? ((byte[])encoded).Length : 0));
        i = checked(i + ((encoded != null) ? ((byte[])encoded).Length : 0));
        // Each encoded buffer is released once copied, before the variable takes the next
        // WriteString result.
        SBUtils.__Global.ReleaseArray(ref encoded);
        encoded = SBSSHUtils.__Global.WriteString(FC448Params.PublicKey, false);
        SBUtils.__Global.SBMove(encoded, 0, FOutBuffer, i, checked(encoded != null ? ((byte[])encoded).Length : 0));
        i = checked(i + ((encoded != null) ? ((byte[])encoded).Length : 0));
        SBUtils.__Global.ReleaseArray(ref encoded);
        encoded = SBSSHUtils.__Global.WriteString(sign, false);
        SBUtils.__Global.SBMove(encoded, 0, FOutBuffer, i, checked(encoded != null ? ((byte[])encoded).Length : 0));
        checked
        {
            // Counts only the bytes from offset 6 onward, after the type byte; the +1 below adds
            // the type byte back.
            int length = i + ((encoded != null) ? ((byte[])encoded).Length : 0) - 6;
            SBUtils.__Global.ReleaseArray(ref encoded);
            SSH2SendOnTransportLayer(length + 1);
        }
    }

    /// <summary>
    /// Payload is type byte 32, a 4-byte length from GetBytes32, then Sig. A null Sig writes length
    /// 0 and sends 5 bytes; a 256-byte signature sends 5 + 256 = 261.
    /// </summary>
    protected internal void SSH2SendKexRSADone(byte[] Sig)
    {
        FOutBuffer[5] = 32;
        byte[] lengthBytes;
        checked
        {
            lengthBytes = SBUtils.__Global.GetBytes32((uint)checked(Sig != null ? ((byte[])Sig).Length : 0));
        }
        SBUtils.__Global.SBMove(lengthBytes, 0, FOutBuffer, 6, 4);
        SBUtils.__Global.SBMove(Sig, 0, FOutBuffer, 10, checked(Sig != null ? ((byte[])Sig).Length : 0));
        SBUtils.__Global.ReleaseArray(ref lengthBytes);
        SSH2SendOnTransportLayer(checked(5 + ((Sig != null) ? ((byte[])Sig).Length : 0)));
    }

    /// <summary>
    /// Writes type byte 30, then Key and KexKey, each preceded by a 4-byte length. The sent length
    /// is 1 + 4 + Key + 4 + KexKey, written as 9 plus both lengths; keys of 100 and 200 bytes give
    /// 309.
    /// </summary>
    protected internal void SSH2SendKexRSAPubKey(byte[] Key, byte[] KexKey)
    {
        FOutBuffer[5] = 30;
        byte[] bytes;
        checked
        {
            bytes = SBUtils.__Global.GetBytes32((uint)(Key != null ? ((byte[])Key).Length : 0));
        }
        SBUtils.__Global.SBMove(bytes, 0, FOutBuffer, 6, 4);
        SBUtils.__Global.SBMove(Key, 0, FOutBuffer, 10, checked(Key != null ? ((byte[])Key).Length : 0));
        SBUtils.__Global.ReleaseArray(ref bytes);
        // Key's length field fills offsets 6 to 9 and Key follows, so KexKey's length field starts
        // at 10 plus Key's length.
        int offset = checked(10 + ((Key != null) ? ((byte[])Key).Length : 0));
        checked
        {
            bytes = SBUtils.__Global.GetBytes32((uint)(KexKey != null ? ((byte[])KexKey).Length : 0));
            SBUtils.__Global.SBMove(bytes, 0, FOutBuffer, offset, 4);
            offset += 4;
            SBUtils.__Global.ReleaseArray(ref bytes);
            SBUtils.__Global.SBMove(KexKey, 0, FOutBuffer, offset, checked(KexKey != null ? ((byte[])KexKey).Length : 0));
            int length = checked(9 + ((Key != null) ? ((byte[])Key).Length : 0) + ((KexKey != null) ? ((byte[])KexKey).Length : 0));
            SSH2SendOnTransportLayer(length);
        }
    }

    protected internal void SSH2SetEncryptionKeys(byte[] Key, byte[] IV)
    {
        byte[] firstHalf = null;
        byte[] secondHalf = null;
        object temp;
        // The previous key material is freed before a new object replaces it, so a second call
        // does not keep the old one alive.
        if (FOutputKeyMaterial != null)
        {
            temp = FOutputKeyMaterial;
            SBUtils.__Global.FreeAndNil(ref temp);
            FOutputKeyMaterial = (SBSymmetricCrypto.TElSymmetricKeyMaterial)temp;
        }
        FOutputKeyMaterial = new SBSymmetricCrypto.TElSymmetricKeyMaterial();
        checked
        {
            if (FEncryptionAlgorithmSC == 35 || FEncryptionAlgorithmSC == 36)
            {
                if (FOutputKeyMaterial1 != null)
                {
                    temp = FOutputKeyMaterial1;
                    SBUtils.__Global.FreeAndNil(ref temp);
                    FOutputKeyMaterial1 = (SBSymmetricCrypto.TElSymmetricKeyMaterial)temp;
                }
                FOutputKeyMaterial1 = new SBSymmetricCrypto.TElSymmetricKeyMaterial();
                // Integer division: a 64-byte key gives two 32-byte halves, the first for
                // FOutputKeyMaterial and the second for FOutputKeyMaterial1. An odd trailing byte
                // is dropped, and a null or one-byte key gives zero-length halves with nothing
                // copied.
                int halfLength = ((Key != null) ? ((byte[])Key).Length : 0) / 2;
                SBUtils.__Global.SetLength(ref secondHalf, halfLength);
                SBUtils.__Global.SetLength(ref firstHalf, halfLength);
                if (halfLength > 0)
                {
                    SBUtils.__Global.SBMove(Key, 0, firstHalf, 0, halfLength);
                    SBUtils.__Global.SBMove(Key, halfLength, secondHalf, 0, halfLength);
                }
                FOutputKeyMaterial1.Key = secondHalf;
                FOutputKeyMaterial.Key = firstHalf;
            }
            else
            {
                FOutputKeyMaterial.Key = Key;
            }

            // For values 31 to 36 the IV does not go into the key material. A copy is kept in
            // FServerIV, and both counters restart at zero with FServerCounterSet cleared, so
            // counting starts over under the new key.
            if (FEncryptionAlgorithmSC == 31 || FEncryptionAlgorithmSC == 32 || FEncryptionAlgorithmSC == 33 ||
                FEncryptionAlgorithmSC == 34 || FEncryptionAlgorithmSC == 35 || FEncryptionAlgorithmSC == 36)
            {
                FServerIV = SBUtils.__Global.CloneArray(IV);
                FServerCounterLow = 0u;
                FServerCounterHigh = 0u;
                FServerCounterSet = false;
            }
            else
            {
                FOutputKeyMaterial.IV = IV;
            }

            if (FOutputCrypto != null)
            {
                temp = FOutputCrypto;
                SBUtils.__Global.FreeAndNil(ref temp);
                FOutputCrypto = (SBSymmetricCrypto.TElSymmetricCrypto)temp;
            }

            // The cipher is chosen by FSSH2Params.EncryptionAlgorithmSC, while the branches above
            // test FEncryptionAlgorithmSC. The key material is attached before
            // InitializeEncryption. A null result leaves this direction with no cipher object.
            FOutputCrypto = SSH2GetSymmetricCrypto(FSSH2Params.EncryptionAlgorithmSC);
            if (FOutputCrypto != null)
            {
                FOutputCrypto.KeyMaterial = FOutputKeyMaterial;
                FOutputCrypto.InitializeEncryption();
            }

            if (FEncryptionAlgorithmSC == 35 || FEncryptionAlgorithmSC == 36)
            {
                if (FOutputCrypto1 != null)
                {
                    temp = FOutputCrypto1;
                    SBUtils.__Global.FreeAndNil(ref temp);
                    FOutputCrypto1 = (SBSymmetricCrypto.TElSymmetricCrypto)temp;
                }

                // For 35 and 36 the second cipher always comes from SSH2GetChaCha20SymmetricCrypto
                // and uses the second key half.
                FOutputCrypto1 = SSH2GetChaCha20SymmetricCrypto();
                if (FOutputCrypto1 != null)
                {
                    FOutputCrypto1.KeyMaterial = FOutputKeyMaterial1;
                    FOutputCrypto1.InitializeEncryption();
                }
            }
        }
    }

    /// <summary>
    /// Mirrors SSH2SetEncryptionKeys for the client-to-server direction. It branches on
    /// FEncryptionAlgorithmCS, fills the FInput fields, FClientIV and the client counters, and
    /// calls InitializeDecryption instead.
    /// </summary>
    protected internal void SSH2SetDecryptionKeys(byte[] Key, byte[] IV)
    {
        byte[] firstHalf = null;
        byte[] secondHalf = null;
        object temp;
        if (FInputKeyMaterial != null)
        {
            temp = FInputKeyMaterial;
            SBUtils.__Global.FreeAndNil(ref temp);
            FInputKeyMaterial = (SBSymmetricCrypto.TElSymmetricKeyMaterial)temp;
        }

        FInputKeyMaterial = new SBSymmetricCrypto.TElSymmetricKeyMaterial();
        checked
        {
            if (FEncryptionAlgorithmCS == 35 || FEncryptionAlgorithmCS == 36)
            {
                if (FInputKeyMaterial1 != null)
                {
                    temp = FInputKeyMaterial1;
                    SBUtils.__Global.FreeAndNil(ref temp);
                    FInputKeyMaterial1 = (SBSymmetricCrypto.TElSymmetricKeyMaterial)temp;
                }

                FInputKeyMaterial1 = new SBSymmetricCrypto.TElSymmetricKeyMaterial();
                // Same split as on the encryption side: the first half goes to FInputKeyMaterial
                // and the second to FInputKeyMaterial1.
                int halfLength = ((Key != null) ? ((byte[])Key).Length : 0) / 2;
                SBUtils.__Global.SetLength(ref firstHalf, halfLength);
                SBUtils.__Global.SetLength(ref secondHalf, halfLength);
                if (halfLength > 0)
                {
                    SBUtils.__Global.SBMove(Key, 0, firstHalf, 0, halfLength);
                    SBUtils.__Global.SBMove(Key, halfLength, secondHalf, 0, halfLength);
                }

                FInputKeyMaterial1.Key = secondHalf;
                FInputKeyMaterial.Key = firstHalf;
            }
            else
            {
                FInputKeyMaterial.Key = Key;
            }

            if (FEncryptionAlgorithmCS == 31 || FEncryptionAlgorithmCS == 32 || FEncryptionAlgorithmCS == 33 ||
                FEncryptionAlgorithmCS == 34 || FEncryptionAlgorithmCS == 35 || FEncryptionAlgorithmCS == 36)
            {
                // The copied IV and the zeroed counters give the client direction a fresh start
                // under the new key.
                FClientIV = SBUtils.__Global.CloneArray(IV);
                FClientCounterLow = 0u;
                FClientCounterHigh = 0u;
                FClientCounterSet = false;
            }
            else
            {
                FInputKeyMaterial.IV = IV;
            }

            if (FInputCrypto != null)
            {
                temp = FInputCrypto;
                SBUtils.__Global.FreeAndNil(ref temp);
                FInputCrypto = (SBSymmetricCrypto.TElSymmetricCrypto)temp;
            }

            // Created only after FInputKeyMaterial holds its key and, for values outside 31 to 36,
            // its IV, because that material is attached before InitializeDecryption.
            FInputCrypto = SSH2GetSymmetricCrypto(FSSH2Params.EncryptionAlgorithmCS);
            if (FInputCrypto != null)
            {
                FInputCrypto.KeyMaterial = FInputKeyMaterial;
                FInputCrypto.InitializeDecryption();
            }

            if (FEncryptionAlgorithmCS == 35 || FEncryptionAlgorithmCS == 36)
            {
                if (FInputCrypto1 != null)
                {
                    temp = FInputCrypto1;
                    SBUtils.__Global.FreeAndNil(ref temp);
                    FInputCrypto1 = (SBSymmetricCrypto.TElSymmetricCrypto)temp;
                }

                // The second decryption cipher for 35 and 36 uses FInputKeyMaterial1, the second
                // key half.
                FInputCrypto1 = SSH2GetChaCha20SymmetricCrypto();
                if (FInputCrypto1 != null)
                {
                    FInputCrypto1.KeyMaterial = FInputKeyMaterial1;
                    FInputCrypto1.InitializeDecryption();
                }
            }
        }
    }
}
