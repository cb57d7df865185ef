/*
 * Converts SSH public-key blobs to TElSSHKey objects and back, raises the server's user events,
 * and resets and starts an SSH server session. KeyBlob2Key and GetKeyBlob both let registered
 * authentication handlers try first, and use the built-in RSA, DSS, ECDSA and X.509 layouts only
 * when every handler declines. The Do* methods wrap optional event delegates and give a fixed
 * default answer when no handler is attached. DoServerForwardingRequest and
 * DoServerForwardingCancel also keep FAllowedServerForwardings in step with what was granted.
 * Open, OpenServerForwarding and OpenX11Forwarding change session state while holding
 * FSharedResource for writing.
 */
using System;
using System.Collections;
using System.ComponentModel;
using SBSSHTerm;
using SBSSHCommon;
using SBSSHKeyStorage;
using SBX509;
using SBStringList;
using SBOCSPCommon;
using SBOCSPClient;
using SBCrypto;
using SBUtils;
using SBZlib;
using SBConstants;
using SBSSHUtils;
using SBSSHConstants;
using SBRandom;
using SBSharedResource;
using SBCustomCertStorage;
using SBHashFunction;
using SBASN1Tree;
using SBASN1;
using SBStrUtils;
namespace SBSSHServer
{
    /// <summary>
    /// Implements the SSH server component.
    /// </summary>
    public partial class TElSSHServer : TElSSHClass
    {
        /// <summary>
        /// Parses a wire-format public key, which is a length-prefixed algorithm name followed by
        /// fields that depend on the algorithm. It returns a new key or throws EElSSHError for an
        /// unrecognised name. When CertStorage and OCSPStorage are non-null, the certificates and
        /// OCSP responses found in a chain blob are added to them.
        /// </summary>
        protected internal SBSSHKeyStorage.TElSSHKey KeyBlob2Key(byte[] Blob, SBCustomCertStorage.TElCustomCertStorage CertStorage, SBOCSPStorage.TElOCSPResponseStorage OCSPStorage)
        {
            int blobPtr;
            byte[][] bigNums = new byte[5][];
            int i, i1;
            TElSSHAuthHandler auth;
            int BlobSize;
            int AlgStrSize = 0;
            object o;
            blobPtr = 0;
            // A null blob gives a size of 0, so the readers below are handed an empty range.
            BlobSize = (Blob != null) ? Blob.Length : 0;
            string algStr = SBSSHUtils.__Global.ReadString(Blob, blobPtr, BlobSize);
            // The name is an SSH string, so the pointer skips its 4-byte length prefix plus its
            // characters; for "ssh-rsa" blobPtr becomes 7 + 4 = 11. A null name still advances the
            // pointer by 4.
            blobPtr += ((algStr != null) ? algStr.Length : 0) + 4;

            i = 0;
            TElSSHKey result = null;
            // Registered authentication handlers get the first chance to decode the key after the
            // algorithm name; the loop stops at the first handler that returns a key or when
            // GetAuthHandler runs out and returns null.
            do
            {
                auth = this.GetAuthHandler(i);
                i ++;
                if (auth != null)
                {
                    // Handlers receive only the bytes from blobPtr to the end of the blob, so the
                    // algorithm name has already been consumed and is passed separately as algStr.
                    result = auth.KeyBlobToKey(algStr, SBUtils.__Global.CloneArray(Blob, blobPtr, BlobSize - blobPtr));
                }
            } while (!((auth == null) || (result != null)));
            if (result != null)
                return result;

            if (algStr == "ssh-dss")
            {
                // DSS blobs carry four mpints in the order p, q, g, y. DSA_PARAMS is the last
                // index rather than the count, so the loop runs for i = 0..3.
                const int DSA_PARAMS = 3;
                i = 0;
                while (i <= DSA_PARAMS)
                {
                    bigNums[i] = SBSSHUtils.__Global.ReadSSH2MPInt(Blob, blobPtr, BlobSize, ref AlgStrSize);
                    // ReadSSH2MPInt reports the header bytes it consumed through AlgStrSize, and
                    // that is added to the value length; a null value advances the pointer by the
                    // header alone.
                    blobPtr += ((bigNums[i] != null) ? bigNums[i].Length : 0) + AlgStrSize;
                    i ++;
                }

                result = new TElSSHKey();
                result.DSSP = bigNums[0];
                result.DSSQ = bigNums[1];
                result.DSSG = bigNums[2];
                result.DSSY = bigNums[3];
                // These Algorithm codes match the ones GetKeyBlob branches on: 1 for DSS here, 0
                // for RSA and 2 for ECDSA below.
                result.Algorithm = 1;
                return result;
            }
            else if (algStr == "ssh-rsa")
            {
                // RSA blobs carry two mpints, exponent first and modulus second, so indices 0 and
                // 1 are read.
                const int RSA_PARAMS = 1;
                i = 0;
                while (i <= RSA_PARAMS)
                {
                    bigNums[i] = SBSSHUtils.__Global.ReadSSH2MPInt(Blob, blobPtr, BlobSize, ref AlgStrSize);
                    blobPtr += ((bigNums[i] != null) ? bigNums[i].Length : 0) + AlgStrSize;
                    i ++;
                }

                result = new TElSSHKey();
                result.RSAPublicExponent = bigNums[0];
                result.RSAPublicModulus = bigNums[1];
                result.Algorithm = 0;
                return result;
            }

            #region X509v3 Certificate Blob

            else if ((algStr == "x509v3-sign-rsa") || (algStr == "x509v3-sign-dss"))
            {
                TElX509Certificate Cert = new TElX509Certificate(null);
                // The certificate is loaded from everything after the name. The key is imported
                // from it, and the certificate object is freed in the finally block even if Import
                // throws.
                Cert.LoadFromBuffer(Blob, blobPtr, BlobSize - blobPtr);
                result = new TElSSHKey();
                try
                {
                    result.Import(Cert);
                }
                finally
                {
                    o = Cert;
                    SBUtils.__Global.FreeAndNil(ref o);
                    Cert = (TElX509Certificate)o;
                }

                return result;
            }

            #endregion

            #region EC Key

            else if (SBStrUtils.__Global.StringIndexOf(algStr, "ecdsa-sha2-") == 0)
            {
                int curveID = -1;
                // curveName is whatever follows the "ecdsa-sha2-" prefix, for example "nistp256"
                // from "ecdsa-sha2-nistp256".
                string curveName = SBStrUtils.__Global.StringSubstring(algStr, 0 + "ecdsa-sha2-".Length);
                // The search covers SSH2CurveIdentifierStrings indices 0 to 12: i is raised to 13
                // so the loop stops after index 12. The index of the first exact match becomes
                // curveID.
                i = 12;
                i1 = 0;
                if (i1 <= i)
                {
                    i ++;
                    do
                    {
                        string curve = SBSSHConstants.__Global.SSH2CurveIdentifierStrings[i1];
                        if (SBUtils.__Global.CompareStr(curveName, curve) == 0)
                        {
                            curveID = i1;
                            break;
                        }
                        i1 ++;
                    } while (i1 != i);
                }

                // An unknown curve name fails here, before any key data is read.
                if (curveID == -1)
                {
                    throw new SBSSHCommon.EElSSHError("Unsupported key type");
                }

                // Two fields are read. Index 0 consumes the repeated curve-name string, which is
                // not used further, and index 1 is the encoded public point.
                const int ECDSA_PARAMS = 1;
                i = 0;
                while (i <= ECDSA_PARAMS)
                {
                    bigNums[i] = SBSSHUtils.__Global.ReadSSH2MPInt(Blob, blobPtr, BlobSize, ref AlgStrSize);
                    blobPtr += ((bigNums[i] != null) ? bigNums[i].Length : 0) + AlgStrSize;
                    i ++;
                }

                result = new TElSSHKey();
                result.CurveID = curveID;
                // Only a point whose first byte is 0x04 is accepted (the uncompressed form). A
                // missing, empty or differently tagged point gets the same error as an unknown
                // algorithm.
                if ((bigNums[1] == null) || (bigNums[1].Length == 0) || (bigNums[1][0] != 4))
                {
                    throw new SBSSHCommon.EElSSHError("Unsupported key type");
                }

                // BlobSize is reused as the coordinate length: the point without its leading byte,
                // halved. A 65-byte point gives (65 - 1) >> 1 = 32, so X is bytes 1..32 and Y is
                // bytes 33..64.
                BlobSize = (bigNums[1].Length - 1) >> 1;
                SBUtils.__Global.SetLength(ref bigNums[2], BlobSize);
                SBUtils.__Global.SetLength(ref bigNums[3], BlobSize);
                SBUtils.__Global.SBMove(bigNums[1], 1, bigNums[2], 0, BlobSize);
                SBUtils.__Global.SBMove(bigNums[1], 1 + BlobSize, bigNums[3], 0, BlobSize);
                result.ECCQX = bigNums[2];
                result.ECCQY = bigNums[3];
                result.Algorithm = 2;
                return result;
            }

            #endregion

            #region X509 Certificate Chain Blob

            // In addition to plain certificates we allow certificate chains
            else if (((SBStrUtils.__Global.StringIndexOf(algStr, "x509v3-ssh-") == 0) ||
                (SBStrUtils.__Global.StringIndexOf(algStr, "x509v3-ecdsa-sha2-") == 0))
                || SBStrUtils.__Global.StringEquals(algStr, "x509v3-rsa2048-sha256"))
            {
                int CertCount, OCSPCount, Offset;
                TElX509Certificate TempCert;
                SBOCSPClient.TElOCSPResponse TempOCSPResponse;

                // A chain blob begins with a 4-byte certificate count; a count of zero or more
                // than 1000 is refused before any certificate is parsed.
                CertCount = (int) (SBSSHUtils.__Global.ReadLength(Blob, blobPtr, 4));

                // Avoid DOS attacks
                if (CertCount == 0 || CertCount > 1000)
                {
                    throw new SBSSHCommon.EElSSHError("Wrong request format");
                }

                blobPtr += 4;

                // i1 runs from 0 to CertCount - 1. Each certificate is a 4-byte length followed by
                // that many bytes.
                i = CertCount - 1;
                i1 = 0;
                if (i1 <= i)
                {
                    i ++;
                    do
                    {
                        Offset = (int) (SBSSHUtils.__Global.ReadLength(Blob, blobPtr, 4));
                        blobPtr += 4;
                        // The check runs after the prefix has been skipped, so Offset is compared
                        // with the bytes that really remain; lengths over 32768 are refused as
                        // well.
                        if ((Offset < 0) || (Offset > 32768) || (Offset > BlobSize - blobPtr))
                        {
                            throw new SBSSHCommon.EElSSHError("Wrong request format");
                        }

                        TempCert = new TElX509Certificate(null);
                        try
                        {
                            TempCert.LoadFromBuffer(Blob, blobPtr, Offset);
                            blobPtr += Offset;
                            if (CertStorage != null)
                            {
                                CertStorage.Add(TempCert, true);
                            }

                            // Only the first certificate supplies the returned key. Later ones are
                            // only handed to CertStorage, and only when a storage is given.
                            if (i1 == 0)
                            {
                                result = new TElSSHKey();
                                result.Import(TempCert);
                            }
                        }
                        finally
                        {
                            // TempCert is freed in the finally block on every iteration, including
                            // when loading or importing throws.
                            o = TempCert;
                            SBUtils.__Global.FreeAndNil(ref o);
                            TempCert = (TElX509Certificate)o;
                        }
                        i1 ++;
                    } while (i1 != i);
                }

                // The OCSP count follows the last certificate. A count of zero skips the loop
                // below, but the count may not exceed 1000 or the certificate count.
                OCSPCount = (int)(SBSSHUtils.__Global.ReadLength(Blob, blobPtr, BlobSize - blobPtr));

                // Avoid DOS attacks
                if (OCSPCount > 1000 || OCSPCount > CertCount)
                {
                    throw new SBSSHCommon.EElSSHError("Wrong request format");
                }

                blobPtr += 4;

                i = OCSPCount - 1;
                i1 = 0;
                if (i1 <= i)
                {
                    i ++;
                    do
                    {
                        Offset = (int) (SBSSHUtils.__Global.ReadLength(Blob, blobPtr, 4));
                        // Unlike the certificate loop, the length prefix has not been skipped yet,
                        // so 4 is subtracted from the remaining space by hand before the
                        // comparison.
                        if ((Offset < 0) || (Offset > 32768) || (Offset > BlobSize - blobPtr - 4))
                        {
                            throw new SBSSHCommon.EElSSHError("Wrong request format");
                        }

                        blobPtr += 4;
                        TempOCSPResponse = new SBOCSPClient.TElOCSPResponse();
                        try
                        {
                            TempOCSPResponse.Load(Blob, blobPtr, Offset);
                            blobPtr += Offset;
                            // A response is added only when OCSPStorage is given; the local object
                            // is freed either way.
                            if (OCSPStorage != null)
                                OCSPStorage.Add(TempOCSPResponse);
                        }
                        finally
                        {
                            o = TempOCSPResponse;
                            SBUtils.__Global.FreeAndNil(ref o);
                            TempOCSPResponse = (SBOCSPClient.TElOCSPResponse)o;
                        }
                        i1 ++;
                    } while (i1 != i);
                }
            }
            else
            {
                throw new SBSSHCommon.EElSSHError("Unsupported key type");
            }

            #endregion

            // Only the certificate-chain branch reaches this line, because every other branch
            // returns or throws earlier. result is the key imported from the first certificate.
            return result;
        }

        #region Event Initiators

        protected internal void DoAuthFailed(int AuthType)
        {
            // The event fires only when the failed type's bit is set in FAuthenticationTypes, so
            // failures of disabled methods raise no event.
            if (((FAuthenticationTypes & AuthType) > 0) && (FOnAuthFailed != null))
            {
                FOnAuthFailed(this, AuthType);
            }
        }


        /// <summary>
        /// Defaults to false, so no further authentication is required unless a handler asks for
        /// it.
        /// </summary>
        protected internal bool DoFurtherAuthNeeded(string Username)
        {
            bool result = false;
            if (FOnFurtherAuthNeeded != null)
            {
                FOnFurtherAuthNeeded(this, Username, ref result);
            }

            return result;
        }


        /// <summary>
        /// The session, shell, command and subsystem checks default to true: with no handler
        /// attached, the request is allowed.
        /// </summary>
        protected internal bool DoBeforeOpenSession()
        {
            bool result = true;
            if (FOnBeforeOpenSession != null)
            {
                FOnBeforeOpenSession(this, ref result);
            }

            return result;
        }

        protected internal bool DoBeforeOpenShell(SBSSHCommon.TElSSHTunnelConnection Conn)
        {
            bool result = true;
            if (FOnBeforeOpenShell != null)
            {
                FOnBeforeOpenShell(this, Conn, ref result);
            }

            return result;
        }


        protected internal bool DoBeforeOpenCommand(SBSSHCommon.TElSSHTunnelConnection Conn, string Command)
        {
            bool result = true;
            if (FOnBeforeOpenCommand != null)
            {
                FOnBeforeOpenCommand(this, Conn, Command, ref result);
            }

            return result;
        }


        protected internal bool DoBeforeOpenSubsystem(SBSSHCommon.TElSSHTunnelConnection Conn, string Subsystem)
        {
            bool result = true;
            if (FOnBeforeOpenSubsystem != null)
            {
                // The handler receives Subsystem before Conn, the reverse of this method's
                // parameter order.
                FOnBeforeOpenSubsystem(this, Subsystem, Conn, ref result);
            }

            return result;
        }


        /// <summary>
        /// Client forwarding defaults to false, so it is refused unless a handler accepts it;
        /// DoBeforeOpenX11Forwarding below follows the same rule.
        /// </summary>
        protected internal bool DoBeforeOpenClientForwarding(string DestHost, int DestPort, string SrcHost, int SrcPort)
        {
            bool result = false;
            if (FOnBeforeOpenClientForwarding != null)
                FOnBeforeOpenClientForwarding(this, DestHost, DestPort, SrcHost, SrcPort, ref result);
            return result;
        }


        protected internal bool DoBeforeOpenX11Forwarding(string OrigIP, int OrigPort)
        {
            bool result = false;
            if (FOnBeforeOpenX11Forwarding != null)
            {
                FOnBeforeOpenX11Forwarding(this, OrigIP, OrigPort, ref result);
            }

            return result;
        }

        /// <summary>
        /// Without a handler the request is refused. A host and port already recorded in
        /// FAllowedServerForwardings are also refused, without asking the handler. Otherwise the
        /// handler decides and may change RealPort, and an accepted request is stored with
        /// RealPort. So a request for port 0 that the handler turns into 5022 is recorded as port
        /// 5022, and later matches and cancels compare against 5022.
        /// </summary>
        protected internal bool DoServerForwardingRequest(string Address, int Port, ref int RealPort)
        {
            int i;
            bool found;
            TElSSHServerForwarding forwarding;
            bool result = false;
            if (FOnServerForwardingRequest != null)
            {
                found = false;
                // The list holds TElSSHServerForwarding entries and is scanned linearly; an empty
                // list skips the loop and leaves found false.
                int i1 = FAllowedServerForwardings.Count - 1;
                i = 0;
                if (i <= i1)
                {
                    i1 ++;
                    do
                    {
                        // Host is compared with string ==, so the match is exact and
                        // case-sensitive.
                        if ((((TElSSHServerForwarding)(FAllowedServerForwardings[i])).Host == Address) && (((TElSSHServerForwarding)(FAllowedServerForwardings[i])).Port == Port))
                        {
                            found = true;
                            break;
                        }
                        i ++;
                    } while (i !=i1);
                }

                if (!found)
                {
                    FOnServerForwardingRequest(this, Address, Port, ref result, ref RealPort);
                    if (result)
                    {
                        forwarding = new TElSSHServerForwarding();
                        forwarding.Host = Address;
                        forwarding.Port = RealPort;
                        FAllowedServerForwardings.Add(forwarding);
                    }
                }
                else
                    result = false;
            }

            return result;
        }

        /// <summary>
        /// X11 forwarding is refused unless a handler sets the result to true.
        /// </summary>
        protected internal bool DoX11ForwardingRequest(bool SingleConnection, string AuthProtocol, string AuthCookie, int ScreenNumber)
        {
            bool result = false;
            if (FOnX11ForwardingRequest != null)
            {
                FOnX11ForwardingRequest(this, SingleConnection, AuthProtocol, AuthCookie, ScreenNumber, ref result);
            }

            return result;
        }

        /// <summary>
        /// The cancel event fires first, whether or not the forwarding was recorded. Afterwards
        /// only the first entry with the same host and port is removed from the list and freed.
        /// </summary>
        protected internal void DoServerForwardingCancel(string Address, int Port)
        {
            int i;
            TElSSHServerForwarding forwarding = null;
            if (FOnServerForwardingCancel != null)
            {
                FOnServerForwardingCancel(this, Address, Port);
            }

            int i1 = FAllowedServerForwardings.Count - 1;
            i = 0;
            if (i <= i1)
            {
                i1 ++;
                do
                {
                    if ((((TElSSHServerForwarding)(FAllowedServerForwardings[i])).Host == Address) && (((TElSSHServerForwarding)(FAllowedServerForwardings[i])).Port == Port))
                    {
                        forwarding = (TElSSHServerForwarding)(FAllowedServerForwardings[i]);
                        // The loop breaks right after the removal, so the shifted indices are
                        // never visited.
                        FAllowedServerForwardings.RemoveAt(i);
                        break;
                    }
                    i ++;
                } while (i != i1);
            }

            if (forwarding != null)
            {
                object o = forwarding;
                SBUtils.__Global.FreeAndNil(ref o);
                forwarding = (TElSSHServerForwarding)o;
            }
        }


        protected internal void DoSpecialMessageReceived(int Code, byte[] Buffer, int Size)
        {
            // Without a handler the call does nothing; Buffer and Size are passed to the handler
            // unchanged.
            if (FOnSpecialMessageReceived != null)
            {
                FOnSpecialMessageReceived(this, Code, Buffer, Size);
            }
        }

        protected internal bool DoTerminalRequest(SBSSHCommon.TElSSHTunnelConnection Conn, TElTerminalInfo TermInfo)
        {
            // Terminal requests are accepted by default; a handler refuses one by clearing the
            // result.
            bool result = true;
            if (FOnTerminalRequest != null)
            {
                FOnTerminalRequest(this, Conn, TermInfo, ref result);
            }

            return result;
        }

        protected internal void DoEnvironmentVariableReceived(SBSSHCommon.TElSSHTunnelConnection Conn, string VarName, string VarValue)
        {
            if (FOnEnvironmentVariableReceived != null)
            {
                FOnEnvironmentVariableReceived(this, Conn, VarName, VarValue);
            }
        }

        #endregion

        protected internal override void ConnectTunnel(TElCustomSSHTunnel Tunnel, object Data = null, SBSSHCommon.TElCustomSSHTunnelParams Params = null)
        {
        }

        protected internal override void CancelTunnel(TElCustomSSHTunnel Tunnel)
        {
        }

        #region SSH2 functions & methods

        protected internal bool IsTectiaClient()
        {
            // True when the SSH_BUFFER_SECURE_SHELL byte sequence appears anywhere in the client's
            // reported software name, not only at its start.
            return SBStrUtils.__Global.SBPos(__Global.SSH_BUFFER_SECURE_SHELL , FClientSoftwareName, 0) >= 0;
        }

        protected internal bool IsWinFIOLClient()
        {
            // Same substring test, using SSH_BUFFER_FSECURE_CLIENT.
            return SBStrUtils.__Global.SBPos(__Global.SSH_BUFFER_FSECURE_CLIENT , FClientSoftwareName, 0) >= 0;
        }

        /// <summary>
        /// Finishes both zlib streams; does nothing unless FZlibInitialized is set.
        /// </summary>
        protected internal void FinalizeZlib()
        {
            byte[] buf = null;

            if (FZlibInitialized)
            {
                try
                {
                    // The compressor's final output goes into a 64 KiB scratch buffer, which is
                    // released afterwards without being used.
                    uint outp = 65536;

                    SBUtils.__Global.SetLength(ref buf, (int)outp);
                    SBZlib.__Global.FinalizeCompressionEx(ref FSSH2CompressionCtx, ref buf, ref outp);
                    SBZlib.__Global.FinalizeDecompressionEx(ref FSSH2DecompressionCtx);
                }
                finally
                {
                    // The flag is cleared in finally, so a finalization that throws is not
                    // attempted again by Destroy or the next Open.
                    FZlibInitialized = false;
                    SBUtils.__Global.ReleaseArray(ref buf);
                }
            }
            
        }

        /// <summary>
        /// Builds the wire-format blob for a key, the counterpart of KeyBlob2Key. Handlers are
        /// asked first and the first non-empty blob wins. Otherwise the layout is chosen by the
        /// key's certificate format and the negotiated host-key algorithm, then by Algorithm.
        /// </summary>
        protected internal byte[] GetKeyBlob(TElSSHKey key)
        {
            int i;
            TElSSHAuthHandler auth;
            byte[] temp = null;
            byte[] alg;
            byte[] P;
            byte[] Q;
            byte[] G;
            byte[] Y;
            byte[] Res = SBUtils.__Global.EmptyArray();

            i = 0;
            bool _rb;
            do
            {
                auth = this.GetAuthHandler(i);
                i ++;
                if (auth != null)
                {
                    Res = auth.GetKeyBlob(key);
                }

                // The loop ends when GetAuthHandler returns null or a handler produced at least
                // one byte; a null or empty result moves on to the next handler.
                _rb = (auth == null) || ( ((((Res != null) ? Res.Length : 0)) > 0));
            } while (!(_rb));
            if ( (((Res != null) ? Res.Length : 0)) > 0)
            {
                return Res;
            }

            // The certificate layouts apply only when the key holds an X.509 certificate and the
            // negotiated host-key algorithm is an X.509 one. Otherwise a certificate key falls
            // through to its raw Algorithm branch.
            if (key.KeyFormat == TSBSSHKeyFormat.sshkfX509v3Certificate && IsX509Algorithm(FSSH2Params.ServerHostKeyAlgorithm))
            {
    
                if (IsNewX509Algorithm(FSSH2Params.ServerHostKeyAlgorithm))
                {

                    // Each literal carries its own 4-byte big-endian length: 0x0E = 14 for
                    // "x509v3-ssh-rsa" and 0x15 = 21 for "x509v3-rsa2048-sha256". For algorithms
                    // 24 to 36 the name is built from the key's curve, and WriteString adds the
                    // prefix instead.
                    if (FSSH2Params.ServerHostKeyAlgorithm == 21)
                        Res = SBUtils.__Global.BytesOfString("\x00\x00\x00\x0Ex509v3-ssh-rsa");
                    else if (FSSH2Params.ServerHostKeyAlgorithm == 22)
                        Res = SBUtils.__Global.BytesOfString("\x00\x00\x00\x0Ex509v3-ssh-dss");
                    else if (FSSH2Params.ServerHostKeyAlgorithm == 23)
                        Res = SBUtils.__Global.BytesOfString("\x00\x00\x00\x15x509v3-rsa2048-sha256");
                    else if (FSSH2Params.ServerHostKeyAlgorithm >= 24 && FSSH2Params.ServerHostKeyAlgorithm <= 36)
                    {
                        temp = SBUtils.__Global.BytesOfString("x509v3-ecdsa-sha2-" + SBSSHConstants.__Global.SSH2CurveIdentifierStrings[key.CurveID]);
                        Res = SBSSHUtils.__Global.WriteString(temp, false);
                        SBUtils.__Global.ReleaseArray(ref temp);
                    }

                    // The name is followed by the certificate and OCSP data produced by
                    // SaveCertsAndOCSPs.
                    temp = SaveCertsAndOCSPs(key);
                    Res = SBUtils.__Global.SBConcatArrays(Res, temp);
                    SBUtils.__Global.ReleaseArray(ref temp);
                }
                else
                {
                    // The older layout is the length-prefixed name ("x509v3-sign-rsa" is 15 bytes,
                    // hence 0x0F) followed by the certificate encoding. Public-key algorithm 0
                    // selects the RSA name and 4 the DSS name.
                    key.Certificate.SaveToBuffer(out Res);
                    if (key.Certificate.PublicKeyAlgorithm == 0)
                        temp = SBUtils.__Global.BytesOfString("\x00\x00\x00\x0Fx509v3-sign-rsa");
                    else if (key.Certificate.PublicKeyAlgorithm == 4)
                        temp = SBUtils.__Global.BytesOfString("\x00\x00\x00\x0Fx509v3-sign-dss");

                    alg = Res;
                    Res = SBUtils.__Global.SBConcatArrays(temp, alg);
                    SBUtils.__Global.ReleaseArray(ref temp);
                    SBUtils.__Global.ReleaseArray(ref alg);
                }
            }
            else if (key.Algorithm == 0)
            {
                // RSA layout: the prefix, then the exponent, then the modulus, the order in which
                // KeyBlob2Key reads them back.
                P = __Global.WriteInt(key.RSAPublicExponent);
                Q = __Global.WriteInt(key.RSAPublicModulus);
                Res = SBUtils.__Global.SBConcatArrays((byte[])(SBSSHConstants.__Global.SSHKEY_PREFIX_RSA), P, Q);
                SBUtils.__Global.ReleaseArray(ref P);
                SBUtils.__Global.ReleaseArray(ref Q);
            }
            else if (key.Algorithm == 1)
            {
                // DSS layout: the prefix, then p, q, g and y, matching the four reads in
                // KeyBlob2Key.
                P = __Global.WriteInt(key.DSSP);
                Q = __Global.WriteInt(key.DSSQ);
                G = __Global.WriteInt(key.DSSG);
                Y = __Global.WriteInt(key.DSSY);
                Res = SBUtils.__Global.SBConcatMultipleArrays(new byte[][]{(byte[])(SBSSHConstants.__Global.SSHKEY_PREFIX_DSS), P, Q, G, Y});
                SBUtils.__Global.ReleaseArray(ref P);
                SBUtils.__Global.ReleaseArray(ref Q);
                SBUtils.__Global.ReleaseArray(ref G);
                SBUtils.__Global.ReleaseArray(ref Y);
            }
            else if (key.Algorithm == 2)
            {
            	// Both EC branches write the prefix constant, the bare curve name, the curve name
            	// again as an SSH string, and the point as a string made of 0x04 followed by X and
            	// Y. Curve index 12 differs only in using SSHKEY_PREFIX_ECDSA_CURVE25519.
            	if (key.CurveID == 12)
                {
                    Res = SBUtils.__Global.SBConcatMultipleArrays(new byte[][]{(byte[])(SBSSHConstants.__Global.SSHKEY_PREFIX_ECDSA_CURVE25519), 
                    SBUtils.__Global.BytesOfString(SBSSHConstants.__Global.SSH2CurveIdentifierStrings[key.CurveID]),
                    SBSSHUtils.__Global.WriteString(SBUtils.__Global.BytesOfString(SBSSHConstants.__Global.SSH2CurveIdentifierStrings[key.CurveID]), false),
                    SBSSHUtils.__Global.WriteString(SBUtils.__Global.SBConcatMultipleArrays(new byte[][]{SBUtils.__Global.GetByteArrayFromByte((byte)4), key.ECCQX, key.ECCQY}), false)});
                }
                else
                {
                    Res = SBUtils.__Global.SBConcatMultipleArrays(new byte[][]{(byte[])(SBSSHConstants.__Global.SSHKEY_PREFIX_ECDSA), 
                    SBUtils.__Global.BytesOfString(SBSSHConstants.__Global.SSH2CurveIdentifierStrings[key.CurveID]),
                    SBSSHUtils.__Global.WriteString(SBUtils.__Global.BytesOfString(SBSSHConstants.__Global.SSH2CurveIdentifierStrings[key.CurveID]), false),
                    SBSSHUtils.__Global.WriteString(SBUtils.__Global.SBConcatMultipleArrays(new byte[][]{SBUtils.__Global.GetByteArrayFromByte((byte)4), key.ECCQX, key.ECCQY}), false)});
                }
            }

            return Res;
        }

        #endregion

        #region Properties

        protected internal SBSharedResource.TElSharedResource GetSharedResource()
        {
            return FSharedResource;
        }

        protected internal string GetClientSoftwareName()
        {
            // The name is kept as bytes and converted on every call; Open resets it to empty.
            return SBUtils.__Global.StringOfBytes(FClientSoftwareName);
        }

        protected internal void SetKexKeyStorage(SBSSHKeyStorage.TElSSHCustomKeyStorage Value)
        {
            if (Value != FKexKeyStorage)
            {
                FKexKeyStorage = Value;
            }
        }

        // ------------------------------------------------------------------
        // ThreadSafe
        // ------------------------------------------------------------------
        protected internal bool GetThreadSafe()
        {
            // Thread safety is simply the Enabled flag of FSharedResource, the lock that Open and
            // the forwarding methods take for writing.
            return FSharedResource.Enabled;
        }

        protected internal void SetThreadSafe(bool Value)
        {
            FSharedResource.Enabled = Value;
        }

        #endregion

        /// <summary>
        /// Provides access to individual authentication types priorities.
        /// </summary>
        /// <remarks>
        /// Use this property to obtain or set the priority for the specified authentication type. By default, the priorities are equal (indicated by a value of 0). Setting priority to different values leads the
        /// <see cref="E:SBSSHServer.TElSSHServer.OnAuthAttempt">OnAuthAttempt</see> event to be called with the auth types proposed by the client in descending order of preference - i.e. the authentication type with the
        /// highest priority will be reported first.
        /// 
        /// This property indexes values by SSHAUTH_XXXX constants. 
        /// </remarks>
        /// <param name="Index">
        /// A SSHAUTH_XXXX constant to identify authentiation type priority you want to obtain or set.
        /// 
        /// </param>
        /// <returns>
        /// A 32-bit signed integer specifying the priority of an authentication method.
        /// </returns>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public int GetAuthTypePriorities(int Index)
        {
            // Maps a single-bit SSHAUTH value to an array slot by counting right shifts until the
            // value is 1, so Index 8 takes three shifts and reads slot 3. Values 0, 1 and
            // negatives map to slot 0, and a slot beyond FAuthPriorities yields 0. With several
            // bits set only the highest counts, so 12 also reads slot 3.
            int mask = 0;
            while (Index > 1)
            {
                Index >>= 1;
                mask++;
            }

            return ((mask) < ((FAuthPriorities != null) ? FAuthPriorities.Length : 0)) ? FAuthPriorities[mask] : 0;
        }

        /// <summary>
        /// Provides access to individual authentication types priorities.
        /// </summary>
        /// <remarks>
        /// Use this property to obtain or set the priority for the specified authentication type. By default, the priorities are equal (indicated by a value of 0). Setting priority to different values leads the
        /// <see cref="E:SBSSHServer.TElSSHServer.OnAuthAttempt">OnAuthAttempt</see> event to be called with the auth types proposed by the client in descending order of preference - i.e. the authentication type with the
        /// highest priority will be reported first.
        /// 
        /// This property indexes values by SSHAUTH_XXXX constants. 
        /// </remarks>
        /// <param name="Index">
        /// A SSHAUTH_XXXX constant to identify authentiation type priority you want to obtain or set.
        /// 
        /// </param>
        /// <param name="Value">
        /// New priority value for the specified authentication method.
        /// </param>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void SetAuthTypePriorities(int Index, int Value)
        {
            // Uses the same bit-to-slot mapping as GetAuthTypePriorities. A slot past the end of
            // the array, such as Index 32 giving slot 5 with the default five slots, is ignored
            // without error.
            int mask = 0;
            while (Index > 1)
            {
                Index >>= 1;
                mask++;
            }

            if ((mask) < ((FAuthPriorities != null) ? FAuthPriorities.Length : 0))
            {
                FAuthPriorities[mask] = Value;
            }

        }

        /// <summary>
        /// Initializes an instance of the TElSSHServer class.
        /// </summary>
        /// <param name="AOwner">The owner TComponent that is responsible for freeing this TElSSHServer instance; or null if no components are responsible for freeing this component.</param> 
        public TElSSHServer(Component AOwner) : base()
        {
            // Sets the defaults for a new server: CRLF line endings, FAuthenticationTypes of 30
            // (bits 1 to 4 set, bit 0 clear), empty IVs, a minimum window of 2048 bytes and a
            // default window of 65536 bytes.
            FServerNewLine = (byte[])(SBConstants.__Global.CRLFByteArray);
            FActiveService = TSSHServerProtService.spsNone;
            FAuthenticationTypes = 30;
            FPassedKeys = new SBStringList.TElStringList();
            FKeyboardRequests = new SBStringList.TElStringList();
            FChannelPool = new ArrayList();
            FAllowedSubsystems = new SBStringList.TElStringList();
            FAllowedServerForwardings = new ArrayList();
            FTermInfo = new SBSSHTerm.TElTerminalInfo(null);
            FZlibInitialized = false;
            FPendingKeys = new TElSSHPendingKeys();
            FBannerSendStage = TSBSSHBannerSendStage.bssAfterSuccess;
            FNegotiationInProgress = false;
            FAuthOrder = (SBSSHCommon.TSBSSHAuthOrder)(0);
            // Five slots cover bit positions 0 to 4, the slots GetAuthTypePriorities can address
            // with the default size; each starts at 0, so all types have equal priority.
            SBUtils.__Global.SetLength(ref FAuthPriorities, 5);
            int i;
            int i1 = FAuthPriorities.Length - 1;
            i = 0;
            if (i <= i1)
            {
                i1 ++;
                do
                {
                    FAuthPriorities[i] = 0;
                    i ++;
                } while (i != i1);
            }

            SBUtils.__Global.SetLength(ref FClientIV, 0);
            SBUtils.__Global.SetLength(ref FServerIV, 0);
            FMinWindowSize = 2 * 1024;
            FDefaultWindowSize = 64 * 1024;
            FAdditionalSettings = new TElSSHServerAdditionalSettings();
        }


        /// <summary>
        /// Initializes an instance of the TElSSHServer class.
        /// </summary>
        public TElSSHServer() : this(null)
        {
        }

        /// <summary>
        /// Frees resources associated with an instance of the TElSSHServer class.
        /// </summary>
        public override void Destroy()
        {
            // Channels are cleared first, then each owned list and helper object is freed. Pooled
            // channels and recorded forwardings are freed one by one before their lists are. The
            // zlib streams are finalized before the arrays are released, and base.Destroy runs
            // last.
            TElSSHServer Self = this;
            ClearChannels();
            int i;
            object o = FPendingKeys;
            SBUtils.__Global.FreeAndNil(ref o);
            FPendingKeys = o;
            o = FPassedKeys;
            SBUtils.__Global.FreeAndNil(ref o);
            FPassedKeys = (SBStringList.TElStringList)o;
            o = FKeyboardRequests;
            SBUtils.__Global.FreeAndNil(ref o);
            FKeyboardRequests = (SBStringList.TElStringList)o;
            int i1 = FChannelPool.Count - 1;
            i = 0;
            if (i <= i1)
            {
                i1 ++;
                do
                {
                    ((SBSSHCommon.TElSSHTunnelConnection)(FChannelPool[i])).Free();
                    i ++;
                } while (i != i1);
            }

            o = FChannelPool;
            SBUtils.__Global.FreeAndNil(ref o);
            FChannelPool = (ArrayList)o;
            o = FAllowedSubsystems;
            SBUtils.__Global.FreeAndNil(ref o);
            FAllowedSubsystems = (SBStringList.TElStringList)o;
            i1 = FAllowedServerForwardings.Count - 1;
            i = 0;
            if (i <= i1)
            {
                i1 ++;
                do
                {
                    ((TElSSHServerForwarding)(FAllowedServerForwardings[i])).Free();
                    i ++;
                } while (i != i1);
            }

            o = FAllowedServerForwardings;
            SBUtils.__Global.FreeAndNil(ref o);
            FAllowedServerForwardings = (ArrayList)o;
            o = FTermInfo;
            SBUtils.__Global.FreeAndNil(ref o);
            FTermInfo = (SBSSHTerm.TElTerminalInfo)o;
            o = FAdditionalSettings;
            SBUtils.__Global.FreeAndNil(ref o);
            FAdditionalSettings = (TElSSHServerAdditionalSettings)o;

            if (FZlibInitialized)
            {
                Self.FinalizeZlib();
            }

            SBUtils.__Global.ReleaseArray(ref FAuthPriorities);
            SBUtils.__Global.ReleaseArray(ref FClientIV);
            SBUtils.__Global.ReleaseArray(ref FServerIV);

            base.Destroy();
        }


        /// <summary>
        /// Connects the TElSSHServer component to a client.
        /// </summary>
        /// <remarks>
        /// <p>
        /// Call Open to begin communications with a client; Open will send SSH initiation strings
        /// and negotiate the parameters of the connection. After that, the
        /// server expects to receive authentication request from the client.
        /// </p>
        /// </remarks>
        public void Open()
        {
            // Starts a session. After the license check it resets every per-connection field under
            // the write lock and finishes any zlib streams left from an earlier session. It then
            // either sends the identification string or waits for incoming data first.
            TElSSHServer Self = this;
            SBUtils.__Global.CheckLicenseKey(8);
            if (!SBUtils.__Global.SwSPackageIncluded(14))
            {
                throw new SBUtils.EElLicenseError("Your SecureBlackbox license key doesn't enable the requested functionality. Please check if you have a license for the components that you are trying to use.");
            }

            if (SBUtils.__Global.GetTimeLen() != 1)
            {
                __Global.TickCounter();
            }

            SBRandom.__Global.SBRndSeed(SBUtils.__Global.EmptyArray());

            // The reset happens under the write lock, so other users of FSharedResource do not see
            // a mix of old and new session state. Done in finally releases the lock even if
            // sending the identification string throws.
            FSharedResource.WaitToWrite();
            try
            {
                if (FZlibInitialized)
                {
                    Self.FinalizeZlib();
                }

                FInBufferIndex = 0;
                FInBufferNeeded = 255;
                FServerState = TSSHServerState.ssBefore;
                SBUtils.__Global.SetLength(ref FClientSoftwareName, 0);
                FClientCloseReason = "";
                FLastError = 0;
                FSSH2State = (SBSSHCommon.TSSH1State)(0);
                FLastChannelIndex = 0;

                // Channels from a previous session are dropped before the sequence numbers
                // restart.
                ClearChannels();

                // Both packet sequence numbers restart at 0, since SSH counts packets from zero on
                // each new connection.
                FSSH2ServerSequenceNumber = 0;
                FSSH2ClientSequenceNumber = 0;
                FSSH2Params.EncCSBlockSize = 0;
                FSSH2Params.EncSCBlockSize = 0;
                FSSH2AuthenticationPassed = false;
                FActiveService = TSSHServerProtService.spsNone;
                FRenegotiating = false;
                FKexInitSent = false;
                FAfterSendKexInit = false;
                FPassedKeys.Clear();
                FKexKeyIndex = -1;

                SBUtils.__Global.SetLength(ref FInSpool, 0);

                FTotalBytesSent = 0;
                FTotalBytesReceived = 0;
                dhNMi = 0;
                dhNMa = 0;
                if (!FObfuscateHandshake)
                {
                    Self.SendIdentificationString();
                }
                else
                {
                    FObfuscationSeedReceived = false;
                    FObfuscationInitialized = false;
                    FObfuscationFailed = false;
                    // seed length + padding length.
                    FInBufferNeeded = 24;
                }
            }
            finally
            {
                FSharedResource.Done();
            }

        }


        /// <summary>
        /// Opens a new SSH TCP/IP Forwarding channel.
        /// </summary>
        /// <param name="Address">The destination TCP Address of the reverse channel.</param>
        /// <param name="Port">The destination TCP Port of the reverse channel.</param>
        /// <param name="SrcHost">(SSH2 only) The source IP address of connection to be reported to the peer. Should be a numeric string.</param> 
        /// <param name="SrcPort">(SSH2 only) The source host port of connection to be reported to the peer.</param> 
        public void OpenServerForwarding(string Address, int Port, string SrcHost, int SrcPort, object Data = null)
        {
            // Creates a server-side channel and asks the client to open a forwarded TCP/IP channel
            // for it. The channel starts with a 131072-byte window and 32768-byte packets, is
            // flagged through FServerPF, and stores Data.
            TElSSHServer Self = this;

            FSharedResource.WaitToWrite();
            try
            {
                TElSSHServerTunnelConnection result = null;
                Self.SSH2CreateChannel(null, ref result);
                result.Data = Data;
                result.WindowSize = 131072;
                result.MaxPacketSize = 32768;

                result.FServerPF = true;
                Self.SSH2SendChannelOpenForwardedTcpIp(result, Address, Port, SrcHost, SrcPort);
            }
            finally
            {
                FSharedResource.Done();
            }
        }

        /// <summary>
        /// Forwards an X11 connection to the server.
        /// </summary>
        /// <param name="OrigHost">The host where the X11 connection originated.</param> 
        /// <param name="OrigPort">The port where the X11 connection originated.</param>
        public void OpenX11Forwarding(string OrigHost, int OrigPort, object Data = null)
        {
            // Uses the same channel setup as OpenServerForwarding. Here the channel is flagged as
            // X11 and records the originating host and port before the X11 channel-open request is
            // sent.
            TElSSHServer Self = this;

            FSharedResource.WaitToWrite();
            try
            {
                TElSSHServerTunnelConnection result = null;
                Self.SSH2CreateChannel(null, ref result);
                result.Data = Data;
                result.WindowSize = 131072;
                result.MaxPacketSize = 32768;

                result.FX11F = true;
                result.FX11Host = OrigHost;
                result.FX11Port = OrigPort;
                Self.SSH2SendChannelOpenX11(result, OrigHost, OrigPort);
            }
            finally
            {
                FSharedResource.Done();
            }
        }
    }
}
