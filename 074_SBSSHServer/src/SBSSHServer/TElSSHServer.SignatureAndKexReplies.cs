/*
 * Builds the server's SSH2 host-key signature and several outgoing server messages.
 * SSH2CalculateSignature first lets each registered auth handler pick a hash algorithm and produce
 * the signature. Only if none does, it signs with built-in RSA, DSA or ECDSA code and wraps the
 * output as a length-prefixed algorithm label followed by a signature blob.
 * SSH2CalculateUserauthHostHash computes a SHA-1 digest over the session ID and the host-based
 * user-auth fields. The send methods each write a message type byte at FOutBuffer[5] and the
 * payload from offset 6, then pass payload length plus one to SSH2SendOnTransportLayer, so every
 * call overwrites the shared buffer from offset 5 on.
 */
using System;
using SBUtils;
using SBSSHCommon;
using SBSSHKeyStorage;
using SBSSHUtils;
using SBSSHConstants;
using SBHashFunction;
using SBPublicKeyCrypto;
using SBCryptoProv;
using SBStrUtils;

namespace SBSSHServer
{
    /// <summary>
    /// The component is an SSH server.
    /// </summary>
    public partial class TElSSHServer : TElSSHClass
    {
        /// <summary>
        /// Signs the exchange hash aHash with the key at KeyIndex in FKeyStorage. It returns the
        /// encoded signature, or an empty array when the index is invalid, when no handler or
        /// built-in branch handles the key, or when a swallowed exception occurs.
        /// </summary>
        protected internal byte[] SSH2CalculateSignature(byte[] aHash, int KeyIndex)
        {
            int i;
            TElSSHAuthHandler AuthHandler;
            int HashAlg;
            TElHashFunction HashInstance;
            byte[] HashedData = null;
            TElRSAPublicKeyCrypto RSA;
            TElDSAPublicKeyCrypto DSA;
            TElECDSAPublicKeyCrypto ECDSA;
            TElPublicKeyMaterial Material;
            bool Free;
            TSBSSHKeyFormat KeyFormat;
            byte[] SavedKey = null;
            int savedLen, outLen;
            byte[] mpInt1 = null, mpInt2 = null;
            int Rlen, Slen;
            byte[] Label, Utmp;
            object Obj;
            byte[] result = SBUtils.__Global.EmptyArray();

            // A missing storage or an out-of-range index is reported through DoError and closes
            // the session; the caller gets an empty array and must not send it as a signature.
            if ((KeyStorage == null) || (KeyIndex >= FKeyStorage.Count) ||
                (KeyIndex < 0)
            )
            {
                DoError(200);
                CloseByError(1, "Internal error");
                return result;
            }

            SBUtils.__Global.SetLength(ref result, 0);
            try
            {
                // Asks handlers 0, 1, 2, … in turn for a hash algorithm for this key. The loop
                // stops at the first handler that returns something other than -1, or when
                // GetAuthHandler returns null past the last handler.
                i = 0;
                HashAlg = -1;
                do
                {
                    AuthHandler = GetAuthHandler(i);
                    i++;
                    if (AuthHandler != null)
                        HashAlg = AuthHandler.HashAlgFromKey(FKeyStorage.get_Keys(KeyIndex));
                }
                while (!((AuthHandler == null) || (HashAlg != -1)));

                // No handler claimed the key, so the hash is picked from the key itself: the
                // branch marked Dss uses SHA-1, algorithm 2 picks by curve, and algorithm 0
                // depends on settings.
                if (HashAlg == -1)
                {
                    if ((FKeyStorage.get_Keys(KeyIndex).Algorithm == 1) ||
                        ((FKeyStorage.get_Keys(KeyIndex).KeyFormat == TSBSSHKeyFormat.sshkfX509v3Certificate) &&
                        (FKeyStorage.get_Keys(KeyIndex).Certificate.PublicKeyAlgorithm == 4))
                    )
                        // Dss
                        HashAlg = SBConstants.__Global.SB_ALGORITHM_DGST_SHA1;
                    else if (FKeyStorage.get_Keys(KeyIndex).Algorithm == 2)
                    {
                        // Curve IDs 1 and 8 get SHA-384, IDs 2, 9, 10 and 11 get SHA-512, and any
                        // other ID falls back to SHA-256.
                        switch (FKeyStorage.get_Keys(KeyIndex).CurveID)
                        {
                            case 1:
                            case 8:
                                HashAlg = SBConstants.__Global.SB_ALGORITHM_DGST_SHA384;
                                break;

                            case 2:
                            case 9:
                            case 10:
                            case 11:
                                HashAlg = SBConstants.__Global.SB_ALGORITHM_DGST_SHA512;
                                break;

                            default:
                                HashAlg = SBConstants.__Global.SB_ALGORITHM_DGST_SHA256;
                                break;
                        }
                    }
                    else if ((FKeyStorage.get_Keys(KeyIndex).Algorithm == 0) && (!FAdditionalSettings.UseKexHashAlgorithmForInnerHash))
                    {
                        // Reached for algorithm 0 only when UseKexHashAlgorithmForInnerHash is
                        // off: public key algorithm 23 selects SHA-256 and every other value
                        // SHA-1. With the setting on, the else branch below uses the key
                        // exchange's own hash algorithm instead.
                        if (FPublicKeyAlgorithm == 23)
                            HashAlg = SBConstants.__Global.SB_ALGORITHM_DGST_SHA256;
                        else
                            HashAlg = SBConstants.__Global.SB_ALGORITHM_DGST_SHA1;
                    }
                    else
                    {
                        HashAlg = FSSH2Params.HashAlgorithm;
                    }
                }

                // The built-in signers below get HashedData, a digest of aHash under HashAlg,
                // rather than aHash itself, because they are set with InputIsHash.
                HashInstance = new TElHashFunction(HashAlg, (TElCustomCryptoProvider)null);
                try
                {
                    HashInstance.Update(aHash, 0, aHash?.Length ?? 0);
                    HashedData = HashInstance.Finish();
                }
                finally
                {
                    // FreeAndNil takes an object by reference, so the instance is routed through
                    // Obj and cast back; the same pattern recurs for every object freed in this
                    // file.
                    Obj = HashInstance;
                    SBUtils.__Global.FreeAndNil(ref Obj);
                    HashInstance = (TElHashFunction)Obj;
                }
                // Second handler pass: the first handler that returns a non-empty signature wins.
                // Handlers receive the raw aHash, not HashedData, so they do their own hashing.
                i = 0;
                result = SBUtils.__Global.EmptyArray();
                do
                {
                    AuthHandler = GetAuthHandler(i);
                    i++;
                    if (AuthHandler != null)
                        result = AuthHandler.CalculateServerSignature(FKeyStorage.get_Keys(KeyIndex), aHash);
                } while (!((AuthHandler == null) || ((result?.Length ?? 0) > 0)));

                // Built-in fallback. One of three branches runs, chosen by key algorithm or by the
                // public key algorithm of an X.509 certificate. A key matching none of them leaves
                // result empty.
                if ((result?.Length ?? 0) == 0)
                {
                    if ((FKeyStorage.get_Keys(KeyIndex).Algorithm == 0) ||
                        ((FKeyStorage.get_Keys(KeyIndex).KeyFormat == TSBSSHKeyFormat.sshkfX509v3Certificate) &&
                        (FKeyStorage.get_Keys(KeyIndex).Certificate.PublicKeyAlgorithm == 0)))
                    {
                        // A plain key has its private part exported into a freshly created key
                        // material, which this method then owns (Free = true). A certificate key
                        // reuses the certificate's own material, which must not be freed here.
                        if (FKeyStorage.get_Keys(KeyIndex).KeyFormat != TSBSSHKeyFormat.sshkfX509v3Certificate)
                        {
                            Material = new TElRSAKeyMaterial();
                            try
                            {
                                KeyFormat = FKeyStorage.get_Keys(KeyIndex).KeyFormat;
                                try
                                {
                                    // The key's format is switched to raw only for the export, so
                                    // that LoadSecret gets raw key bytes. The finally block
                                    // restores the original format even if the export throws.
                                    FKeyStorage.get_Keys(KeyIndex).KeyFormat = TSBSSHKeyFormat.sshkfRaw;
                                    savedLen = 0;
                                    // Two-pass export: the first call with savedLen 0 reports the
                                    // needed size, the buffer is sized to it, and the second call
                                    // fills it.
                                    FKeyStorage.get_Keys(KeyIndex).SavePrivateKey(ref SavedKey, ref savedLen, "");
                                    SBUtils.__Global.SetLength(ref SavedKey, savedLen);
                                    FKeyStorage.get_Keys(KeyIndex).SavePrivateKey(ref SavedKey, ref savedLen, "");
                                    Material.LoadSecret(SavedKey, 0, savedLen);
                                }
                                finally
                                {
                                    FKeyStorage.get_Keys(KeyIndex).KeyFormat = KeyFormat;
                                }
                            }
                            catch (System.Exception)
                            {
                                // If creating or loading the material fails, the half-built
                                // material is freed before rethrowing, because the later finally
                                // that frees it is not reached yet.
                                Obj = Material;
                                SBUtils.__Global.FreeAndNil(ref Obj);
                                Material = (TElPublicKeyMaterial)Obj;
                                throw;
                            }
                            Free = true;
                        }
                        else
                        {
                            Material = FKeyStorage.get_Keys(KeyIndex).Certificate.KeyMaterial;
                            Free = false;
                        }
                        try
                        {
                            RSA = new TElRSAPublicKeyCrypto();
                            try
                            {
                                // InputIsHash tells the signer that HashedData is already a
                                // digest, and HashAlgorithm names which digest it is so the
                                // signature encodes the right algorithm.
                                RSA.KeyMaterial = Material;
                                RSA.InputIsHash = true;
                                RSA.HashAlgorithm = HashAlg;
                                outLen = 0;
                                // Same two-pass sizing as the key export: first get outLen, then
                                // resize result and sign for real; the final SetLength trims
                                // result to the length actually written.
                                RSA.SignDetached(HashedData, 0, HashedData?.Length ?? 0, ref result, 0, ref outLen);
                                SBUtils.__Global.SetLength(ref result, outLen);
                                RSA.SignDetached(HashedData, 0, HashedData?.Length ?? 0, ref result, 0, ref outLen);
                                SBUtils.__Global.SetLength(ref result, outLen);
                            }
                            finally
                            {
                                Obj = RSA;
                                SBUtils.__Global.FreeAndNil(ref Obj);
                                RSA = (TElRSAPublicKeyCrypto)Obj;
                            }
                        }
                        finally
                        {
                            // Only material created above is freed; certificate material stays
                            // with its certificate.
                            if (Free)
                            {
                                Obj = Material;
                                SBUtils.__Global.FreeAndNil(ref Obj);
                                Material = (TElPublicKeyMaterial)Obj;

                            }

                        }

                        // Label choice for RSA: a plain key always uses SSH_RSA_ID. A certificate
                        // uses SSH_RSA2048_ID when the negotiated host key algorithm is 23,
                        // SSH_X509_SIGN_RSA_ID when it is 2, and SSH_RSA_ID for any other value.
                        if (FKeyStorage.get_Keys(KeyIndex).KeyFormat != TSBSSHKeyFormat.sshkfX509v3Certificate)
                            Label = SBSSHConstants.__Global.SSH_RSA_ID;
                        else if (FSSH2Params.ServerHostKeyAlgorithm == 23)
                            Label = SBSSHConstants.__Global.SSH_RSA2048_ID;
                        else if (FSSH2Params.ServerHostKeyAlgorithm != 2)
                            Label = SBSSHConstants.__Global.SSH_RSA_ID;
                        else
                            Label = SBSSHConstants.__Global.SSH_X509_SIGN_RSA_ID;

                        // Output is string(label) followed by string(raw RSA signature); here the
                        // signature is wrapped at this point, unlike the DSA branch.
                        Utmp = SBSSHUtils.__Global.WriteString(Label, false);
                        Utmp = SBUtils.__Global.SBConcatArrays(Utmp, SBSSHUtils.__Global.WriteString(result, false));
                        SBUtils.__Global.ReleaseArray(ref result);
                        result = Utmp;
                    }
                    else if ((FKeyStorage.get_Keys(KeyIndex).Algorithm == 1) ||
                        ((FKeyStorage.get_Keys(KeyIndex).KeyFormat == TSBSSHKeyFormat.sshkfX509v3Certificate) &&
                        (FKeyStorage.get_Keys(KeyIndex).Certificate.PublicKeyAlgorithm == 4)))
                    {
                        // Same key-material setup as the RSA branch, but into DSA key material.
                        if (FKeyStorage.get_Keys(KeyIndex).KeyFormat != TSBSSHKeyFormat.sshkfX509v3Certificate)
                        {
                            Material = new TElDSAKeyMaterial();
                            try
                            {
                                KeyFormat = FKeyStorage.get_Keys(KeyIndex).KeyFormat;
                                try
                                {
                                    FKeyStorage.get_Keys(KeyIndex).KeyFormat = TSBSSHKeyFormat.sshkfRaw;
                                    savedLen = 0;
                                    FKeyStorage.get_Keys(KeyIndex).SavePrivateKey(ref SavedKey, ref savedLen, "");
                                    SBUtils.__Global.SetLength(ref SavedKey, savedLen);
                                    FKeyStorage.get_Keys(KeyIndex).SavePrivateKey(ref SavedKey, ref savedLen, "");
                                    Material.LoadSecret(SavedKey, 0, savedLen);
                                }
                                finally
                                {
                                    FKeyStorage.get_Keys(KeyIndex).KeyFormat = KeyFormat;
                                }
                            }
                            catch (System.Exception)
                            {
                                Obj = Material;
                                SBUtils.__Global.FreeAndNil(ref Obj);
                                Material = (TElPublicKeyMaterial)Obj;
                                throw;
                            }

                            Free = true;
                        }
                        else
                        {
                            Material = FKeyStorage.get_Keys(KeyIndex).Certificate.KeyMaterial;
                            Free = false;
                        }
                        try
                        {
                            DSA = new TElDSAPublicKeyCrypto();
                            try
                            {
                                DSA.KeyMaterial = Material;
                                DSA.InputIsHash = true;
                                DSA.HashAlgorithm = HashAlg;
                                outLen = 0;
                                DSA.SignDetached(HashedData, 0, HashedData?.Length ?? 0, ref result, 0, ref outLen);
                                SBUtils.__Global.SetLength(ref result, outLen);
                                DSA.SignDetached(HashedData, 0, HashedData?.Length ?? 0, ref result, 0, ref outLen);
                                // DecodeSignature splits the signature into r and s, again in two
                                // passes: the first reports Rlen and Slen, the buffers are sized,
                                // and the second fills them.
                                Slen = 0;
                                Rlen = 0;
                                DSA.DecodeSignature(result, 0, outLen, ref mpInt1, 0, ref Rlen, ref mpInt2, 0, ref Slen);
                                SBUtils.__Global.SetLength(ref mpInt1, Rlen);
                                SBUtils.__Global.SetLength(ref mpInt2, Slen);
                                DSA.DecodeSignature(result, 0, outLen, ref mpInt1, 0, ref Rlen, ref mpInt2, 0, ref Slen);
                                SBUtils.__Global.SetLength(ref mpInt1, Rlen);
                                SBUtils.__Global.SetLength(ref mpInt2, Slen);
                                // r and s are trimmed of leading zero bytes and then left-padded
                                // with zeros to exactly 20 bytes each. For example, a 19-byte r
                                // gets one zero byte prepended.
                                Utmp = mpInt1;
                                mpInt1 = SBUtils.__Global.TrimLeadingZeros(Utmp);
                                SBUtils.__Global.ReleaseArray(ref Utmp);
                                Utmp = mpInt2;
                                mpInt2 = SBUtils.__Global.TrimLeadingZeros(Utmp);
                                SBUtils.__Global.ReleaseArray(ref Utmp);
                                Utmp = mpInt1;
                                mpInt1 = SBUtils.__Global.PrefixByteArray(Utmp, 20 - (mpInt1?.Length ?? 0), 0);
                                SBUtils.__Global.ReleaseArray(ref Utmp);
                                Utmp = mpInt2;
                                mpInt2 = SBUtils.__Global.PrefixByteArray(Utmp, 20 - (mpInt2?.Length ?? 0), 0);
                                SBUtils.__Global.ReleaseArray(ref Utmp);
                                // The 40-byte r‖s blob is wrapped as one SSH string already here,
                                // so the label step below concatenates result without another
                                // WriteString.
                                Utmp = SBUtils.__Global.SBConcatArrays(mpInt1, mpInt2);
                                result = SBSSHUtils.__Global.WriteString(Utmp, false);
                                SBUtils.__Global.ReleaseArray(ref Utmp);
                                SBUtils.__Global.ReleaseArray(ref mpInt1);
                                SBUtils.__Global.ReleaseArray(ref mpInt2);
                            }
                            finally
                            {
                                Obj = DSA;
                                SBUtils.__Global.FreeAndNil(ref Obj);
                                DSA = (TElDSAPublicKeyCrypto)Obj;
                            }
                        }
                        finally
                        {
                            if (Free)
                            {
                                Obj = Material;
                                SBUtils.__Global.FreeAndNil(ref Obj);
                                Material = (TElPublicKeyMaterial)Obj;

                            }

                        }

                        // A plain key, or a certificate under any host key algorithm other than 3,
                        // is labelled SSH_DSS_ID; only algorithm 3 with a certificate uses
                        // SSH_X509_SIGN_DSS_ID.
                        if (FKeyStorage.get_Keys(KeyIndex).KeyFormat != TSBSSHKeyFormat.sshkfX509v3Certificate)
                            Label = SBSSHConstants.__Global.SSH_DSS_ID;
                        else if (FSSH2Params.ServerHostKeyAlgorithm != 3)
                            Label = SBSSHConstants.__Global.SSH_DSS_ID;
                        else
                            Label = SBSSHConstants.__Global.SSH_X509_SIGN_DSS_ID;

                        Utmp = SBSSHUtils.__Global.WriteString(Label, false);
                        Utmp = SBUtils.__Global.SBConcatArrays(Utmp, result);
                        SBUtils.__Global.ReleaseArray(ref result);
                        result = Utmp;
                    }
                    else if (FKeyStorage.get_Keys(KeyIndex).Algorithm == 2)
                    {
                        if (FKeyStorage.get_Keys(KeyIndex).KeyFormat != TSBSSHKeyFormat.sshkfX509v3Certificate)
                        {
                            // The EC material gets its curve from
                            // SSH2EllipticCurvesConversionTable indexed by the key's CurveID
                            // before LoadSecret, so the raw secret is read against that curve.
                            Material = new TElECKeyMaterial();
                            try
                            {
                                KeyFormat = FKeyStorage.get_Keys(KeyIndex).KeyFormat;
                                (Material as TElECKeyMaterial).Curve = SBSSHConstants.__Global.SSH2EllipticCurvesConversionTable[FKeyStorage.get_Keys(KeyIndex).CurveID];
                                try
                                {
                                    FKeyStorage.get_Keys(KeyIndex).KeyFormat = TSBSSHKeyFormat.sshkfRaw;
                                    savedLen = 0;
                                    FKeyStorage.get_Keys(KeyIndex).SavePrivateKey(ref SavedKey, ref savedLen, "");
                                    SBUtils.__Global.SetLength(ref SavedKey, savedLen);
                                    FKeyStorage.get_Keys(KeyIndex).SavePrivateKey(ref SavedKey, ref savedLen, "");
                                    Material.LoadSecret(SavedKey, 0, savedLen);
                                }
                                finally
                                {
                                    FKeyStorage.get_Keys(KeyIndex).KeyFormat = KeyFormat;
                                }
                            }
                            catch (System.Exception)
                            {
                                Obj = Material;
                                SBUtils.__Global.FreeAndNil(ref Obj);
                                Material = (TElPublicKeyMaterial)Obj;
                                throw;
                            }

                            Free = true;
                        }
                        else
                        {
                            Material = FKeyStorage.get_Keys(KeyIndex).Certificate.KeyMaterial;
                            Free = false;
                        }
                        try
                        {
                            ECDSA = new TElECDSAPublicKeyCrypto();
                            try
                            {
                                ECDSA.KeyMaterial = Material;
                                ECDSA.InputIsHash = true;
                                ECDSA.HashAlgorithm = HashAlg;
                                outLen = 0;
                                ECDSA.SignDetached(HashedData, 0, HashedData?.Length ?? 0, ref result, 0, ref outLen);
                                SBUtils.__Global.SetLength(ref result, outLen);
                                ECDSA.SignDetached(HashedData, 0, HashedData?.Length ?? 0, ref result, 0, ref outLen);
                                Slen = 0;
                                Rlen = 0;
                                // r and s are decoded and trimmed as in the DSA branch but not
                                // padded to a fixed width. Each is written with WriteInt, and the
                                // two results are concatenated to form the blob.
                                ECDSA.DecodeSignature(result, 0, outLen, ref mpInt1, 0, ref Rlen, ref mpInt2, 0, ref Slen);
                                SBUtils.__Global.SetLength(ref mpInt1, Rlen);
                                SBUtils.__Global.SetLength(ref mpInt2, Slen);
                                ECDSA.DecodeSignature(result, 0, outLen, ref mpInt1, 0, ref Rlen, ref mpInt2, 0, ref Slen);
                                SBUtils.__Global.SetLength(ref mpInt1, Rlen);
                                SBUtils.__Global.SetLength(ref mpInt2, Slen);
                                Utmp = mpInt1;
                                mpInt1 = SBUtils.__Global.TrimLeadingZeros(Utmp);
                                SBUtils.__Global.ReleaseArray(ref Utmp);
                                Utmp = mpInt2;
                                mpInt2 = SBUtils.__Global.TrimLeadingZeros(Utmp);
                                SBUtils.__Global.ReleaseArray(ref Utmp);
                                result = SBUtils.__Global.SBConcatArrays(__Global.WriteInt(mpInt1), __Global.WriteInt(mpInt2));
                                SBUtils.__Global.ReleaseArray(ref mpInt1);
                                SBUtils.__Global.ReleaseArray(ref mpInt2);
                            }
                            finally
                            {
                                Obj = ECDSA;
                                SBUtils.__Global.FreeAndNil(ref Obj);
                                ECDSA = (TElECDSAPublicKeyCrypto)Obj;
                            }
                        }
                        finally
                        {
                            if (Free)
                            {
                                Obj = Material;
                                SBUtils.__Global.FreeAndNil(ref Obj);
                                Material = (TElPublicKeyMaterial)Obj;
                            }
                        }

                        // The label is SSH_ECDSA_ID with the curve's identifier string from
                        // SSH2CurveIdentifierStrings appended, both indexed by the same CurveID
                        // used for the curve table.
                        Label = SBUtils.__Global.SBConcatArrays(
                            SBSSHConstants.__Global.SSH_ECDSA_ID,
                            SBUtils.__Global.BytesOfString(SBSSHConstants.__Global.SSH2CurveIdentifierStrings[FKeyStorage.get_Keys(KeyIndex).CurveID])
                        );
                        Utmp = SBSSHUtils.__Global.WriteString(Label, false);
                        Utmp = SBUtils.__Global.SBConcatArrays(Utmp, SBSSHUtils.__Global.WriteString(result, false));
                        SBUtils.__Global.ReleaseArray(ref result);
                        result = Utmp;
                    }
                    // The exported private key bytes are released once a built-in branch has
                    // finished. On the handler path SavedKey was never filled.
                    SBUtils.__Global.ReleaseArray(ref SavedKey);
                }
            }
            catch (System.Exception ex)
            {
                // DefaultExceptionHandler decides whether the exception propagates; if it returns
                // false, the failure is swallowed and the caller gets an empty signature.
                if (SBUtils.__Global.DefaultExceptionHandler(ex))
                    throw;
                result = SBUtils.__Global.EmptyArray();
            }
            finally
            {
                // HashedData is released on every path, success or failure.
                SBUtils.__Global.ReleaseArray(ref HashedData);
            }

            return result;
        }

        /// <summary>
        /// Returns the SHA-1 digest that a host-based user-auth signature must cover, built from
        /// the session ID and the stored request fields for the given Service.
        /// </summary>
        protected internal byte[] SSH2CalculateUserauthHostHash(byte[] Service)
        {
            byte[] L1;
            TElHashFunction Hash;
            byte[] UserName, ClientHostName, ClientUserName;
            byte[][] Strings = null;

            // The algorithm is fixed at SHA-1 regardless of the negotiated key exchange hash, and
            // the hash object comes from FCryptoProviderManager.
            Hash = new TElHashFunction(SBConstants.__Global.SB_ALGORITHM_DGST_SHA1, (TElCPParameters)null, FCryptoProviderManager, (TElCustomCryptoProvider)null);
            try
            {
                // The session ID enters the hash as a 4-byte big-endian length followed by its
                // bytes, the same layout that WriteString would produce.
                L1 = SBUtils.__Global.GetBytes32((uint)(FSSH2Params.SessionID?.Length ?? 0));
                UserName = EncodeString(FUserName);
                ClientUserName = EncodeString(FClientUserName);
                // The client host name goes through StrToDefEncoding, while the two user names use
                // EncodeString, so they may be encoded differently.
                ClientHostName = SBStrUtils.__Global.StrToDefEncoding(FClientHostName);
                Hash.Update(L1, 0, 4);
                Hash.Update(FSSH2Params.SessionID, 0, FSSH2Params.SessionID?.Length ?? 0);
                SBUtils.__Global.ReleaseArray(ref L1);
                SBUtils.__Global.SetLength(ref Strings, 8);
                // Fields go in fixed order: the single byte 50, user name, service, the hostbased
                // method name, algorithm name, key blob, client host name and client user name.
                // Strings[4] and Strings[5] are added as stored, without a WriteString wrapper;
                // the others are length-prefixed here.
                Strings[0] = SBUtils.__Global.GetByteArrayFromByte(50);
                Strings[1] = SBSSHUtils.__Global.WriteString(UserName, false);
                Strings[2] = SBSSHUtils.__Global.WriteString(Service, false);
                Strings[3] = SBSSHUtils.__Global.WriteString(SBSSHConstants.__Global.SSH_CONST_BUF_HOSTBASED, false);
                Strings[4] = FSSH2UserauthAlgName;
                Strings[5] = FSSH2UserauthKeyBlob;
                Strings[6] = SBSSHUtils.__Global.WriteString(ClientHostName, false);
                Strings[7] = SBSSHUtils.__Global.WriteString(ClientUserName, false);
                L1 = SBUtils.__Global.SBConcatMultipleArrays(Strings);
                {
                    // Releases the 8 pieces (indices 0 to 7) after they have been joined into L1.
                    int i = 0; int stop1 = 7; if (i <= stop1)
                    {
                        do
                        {
                            SBUtils.__Global.ReleaseArray(ref Strings[i]);
                            i++;
                        } while (i != stop1 + 1);
                    }
                }
                SBUtils.__Global.ReleaseArray(ref UserName);
                SBUtils.__Global.ReleaseArray(ref ClientHostName);
                SBUtils.__Global.ReleaseArray(ref ClientUserName);
                Hash.Update(L1, 0, L1?.Length ?? 0);
                SBUtils.__Global.ReleaseArray(ref L1);
                // Finish runs before the finally block, so the digest is taken before the hash
                // object is freed.
                return Hash.Finish();
            }
            finally
            {
                object Obj = Hash;
                SBUtils.__Global.FreeAndNil(ref Obj);
                Hash = (TElHashFunction)Obj;
            }
        }


        /// <summary>
        /// Sends a disconnect with ReasonCode and Desc. The payload is uint32 reason, string
        /// description and an empty third string.
        /// </summary>
        protected internal void SSH2SendDisconnect(int ReasonCode, byte[] Desc)
        {
            int Len;
            byte[] A1, A2, A3, Data;
            // The message type byte goes at offset 5 and the payload starts at offset 6; bytes
            // before offset 5 are not written here.
            FOutBuffer[5] = 1;
            A1 = SBUtils.__Global.GetBytes32((uint)ReasonCode);
            A2 = SBSSHUtils.__Global.WriteString(Desc, false);
            A3 = SBSSHUtils.__Global.WriteString(SBUtils.__Global.EmptyArray(), false);
            Data = SBUtils.__Global.SBConcatArrays(A1, A2, A3);
            SBUtils.__Global.ReleaseArray(ref A1);
            SBUtils.__Global.ReleaseArray(ref A2);
            SBUtils.__Global.ReleaseArray(ref A3);
            Len = Data?.Length ?? 0;
            SBUtils.__Global.SBMove(Data, 0, FOutBuffer, 6, Len);
            SBUtils.__Global.ReleaseArray(ref Data);
            // The length passed counts the type byte plus the payload. For example, a 10-byte
            // description gives 4 + 14 + 4 = 22 payload bytes, so 23 is passed.
            SSH2SendOnTransportLayer(1 + Len);
        }

        /// <summary>
        /// Answers a service request by echoing Service back as one SSH string after type byte 6.
        /// </summary>
        protected internal void SSH2SendClientServiceAccept(byte[] Service)
        {
            int Len;
            byte[] L1;
            FOutBuffer[5] = 6;
            L1 = SBSSHUtils.__Global.WriteString(Service, false);
            // Len is assigned inside the SBMove call, so the same value sizes both the copy and
            // the length sent below.
            SBUtils.__Global.SBMove(L1, 0, FOutBuffer, 6, Len = L1?.Length ?? 0);
            SBUtils.__Global.ReleaseArray(ref L1);
            SSH2SendOnTransportLayer(1 + Len);
        }

        /// <summary>
        /// Sends an ECDH key exchange reply with message number n: string host key blob, string
        /// server ephemeral point FECDHParams.Q, and string signature.
        /// </summary>
        protected internal void SSH2SendKexECDHReply(byte[] key, byte[] sign, int n)
        {
            // i tracks the write position: the type byte at 5, then the payload from 6. After the
            // copy, i - 6 + 1 equals payload length plus the type byte.
            int i = 5;
            FOutBuffer[i] = (byte)n;
            i++;

            // All three fields are length-prefixed with WriteString. FECDHParams.Q must hold the
            // server's public point before this call.
            byte[] hostk = SBUtils.__Global.SBConcatArrays(
                SBSSHUtils.__Global.WriteString(key, false),
                SBSSHUtils.__Global.WriteString(FECDHParams.Q, false),
                SBSSHUtils.__Global.WriteString(sign, false));
            SBUtils.__Global.SBMove(hostk, 0, FOutBuffer, i, hostk?.Length ?? 0);
            i += hostk?.Length ?? 0;
            SBUtils.__Global.ReleaseArray(ref hostk);

            // Example: a 300-byte hostk leaves i at 306, so 301 bytes, type byte included, are
            // handed to the transport layer.
            SSH2SendOnTransportLayer(i - 6 + 1);
        }

        /// <summary>
        /// Same layout as the ECDH reply, but the middle field is FC25519Params.PublicKey, which
        /// must already be generated when this is called.
        /// </summary>
        protected internal void SSH2SendKexC25519Reply(byte[] key, byte[] sign, int n)
        {
            int i = 5;
            FOutBuffer[i] = (byte)n;
            i++;

            byte[] hostk = SBUtils.__Global.SBConcatArrays(
                SBSSHUtils.__Global.WriteString(key, false),
                SBSSHUtils.__Global.WriteString(FC25519Params.PublicKey, false),
                SBSSHUtils.__Global.WriteString(sign, false));
            SBUtils.__Global.SBMove(hostk, 0, FOutBuffer, i, hostk?.Length ?? 0);
            i += hostk?.Length ?? 0;
            SBUtils.__Global.ReleaseArray(ref hostk);

            SSH2SendOnTransportLayer(i - 6 + 1);
        }
    }
}
