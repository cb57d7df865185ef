/*
 * Declares the data types for an SSL/TLS server: a cipher suite descriptor, per-connection SSL2
 * and SSL3 key material, server-side extension settings, a shared environment holding
 * Diffie-Hellman key material, event delegate signatures, and enums. The environment guards
 * regeneration of its DH material with a write lock on a shared resource. The extension class
 * copies its own two settings after the base copy in Assign.
 */
using System;
using System.Runtime.InteropServices;

#region Used assemblies

using SBUtils;

#endregion

#pragma warning disable RCS1141 // Values passed to StructLayoutAttribute.CharSet should be explicitly specified
#pragma warning disable RCS1017 // Only one class declaration should appear in the same block of code.

namespace SBServer
{
	/// <summary>
	/// Declares no members of its own; anything it offers comes from __Global.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class Unit : __Global
	{
	}

    /// <summary>
    /// A value type, so assigning a suite copies all its fields rather than sharing one instance.
    /// </summary>
    public struct  TSSLCipherSuite {
        public short Index;
        public byte first;
        public byte second;
        public byte third;
        public bool Exportable;
        public TSBEncryptAlgorithm EncryptAlgorithm;
        public TSBDigestAlgorithm DigestAlgorithm;
        public TSBKeyExchangeAlgorithm KeyExchangeAlgorithm;
        public TSBSignatureAlgorithm SignatureAlgorithm;
        public int PRFHashAlgorithm;
        public byte HashSize;
        public byte RealHashSize;
        public byte KeySize;
        public byte IVSize;
        public byte BlockSize;
        public byte PaddingSize;
    }	// TSSLCipherSuite

    /// <summary>
    /// The byte array fields are references, so copying this struct shares the arrays instead of
    /// duplicating their contents.
    /// </summary>
    public struct  TSSL2SecureParams {
        public byte[] SessionID;
        public byte[] Challenge;
        public byte[] ConnectionID;
        public TSSLCipherSuite CipherSuite;
        public byte[] MasterKey;
        public byte[] ClientWriteMACSecret;
        public byte[] ServerWriteMACSecret;
        public byte[] ClientWriteKey;
        public byte[] ServerWriteKey;
        public byte[] ClientWriteIV;
        public byte[] ServerWriteIV;
        public byte[] CertificateChallenge;
    }	// TSSL2SecureParams

    public struct  TSSL3SecureParams {
        public byte[] ClientRandom;
        public byte[] ServerRandom;
        public byte[] SessionID;
        /// <summary>
        /// The Prev fields hold an earlier suite and earlier MAC secrets alongside the current
        /// ones, so both sets can be held at once.
        /// </summary>
        public TSSLCipherSuite PrevCipherSuite;
        public TSSLCipherSuite CipherSuite;
        public byte[] MasterSecret;
        public byte[] ClientWriteMACSecret;
        public byte[] ServerWriteMACSecret;
        public byte[] PrevClientWriteMACSecret;
        public byte[] PrevServerWriteMACSecret;
        public byte[] ClientWriteKey;
        public byte[] ServerWriteKey;
        public byte[] ClientWriteIV;
        public byte[] ServerWriteIV;
    }	// TSSL3SecureParams

    [
    StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)
    ]
    public class TElServerSSLExtensions : SBSSLCommon.TElCustomSSLExtensions {
        internal bool   FStrictCertRequest;
        internal string FPSKIdentityHint;
        
        /// <summary>
        /// Source must be a TElServerSSLExtensions. Any other type, or null (for which the is test
        /// is false), throws EConvertError before base.Assign runs, so the target is left
        /// unchanged.
        /// </summary>
        public override void  Assign(SBSSLCommon.TElCustomSSLExtensions Source)
        {
			if (!(Source is TElServerSSLExtensions)) throw new EConvertError("Invalid object type");

            // Copies the base settings first; the two server-only fields follow.
            base.Assign(Source);

            FStrictCertRequest = (Source as TElServerSSLExtensions).FStrictCertRequest;
            FPSKIdentityHint = (Source as TElServerSSLExtensions).FPSKIdentityHint;
        }
        public TElServerSSLExtensions() {
        }
        #region Properties
        public bool StrictCertRequest
        {
            get
            {
                return FStrictCertRequest;
            }
            set
            {
                FStrictCertRequest = value;
            }
        }

        public string PSKIdentityHint
        {
            get
            {
                return FPSKIdentityHint;
            }
            set
            {
                FPSKIdentityHint = value;
            }
        }
        #endregion
    }

    [
    StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)
    ]
    internal class TElSecureServerEnvironment {
        /// <summary>
        /// FDHParams is filled in by the constructor and rewritten by RegenerateDH.
        /// </summary>
        protected internal SBPublicKeyCrypto.TElDHKeyMaterial FDHParams;
        protected internal SBSharedResource.TElSharedResource FSharedResource;
        protected internal SBMath.TRC4RandomContext FRC4RandomCtx;
        
        /// <summary>
        /// The shared resource must exist before RegenerateDH runs, because RegenerateDH locks it.
        /// </summary>
        public TElSecureServerEnvironment() {
            this.FSharedResource = new SBSharedResource.TElSharedResource();
            this.FDHParams = new SBPublicKeyCrypto.TElDHKeyMaterial();
            this.RegenerateDH();
        }

        /// <summary>
        /// Regenerates FDHParams while holding the write lock and returns true once Generate
        /// returns. If Generate throws, the lock is still released and the exception propagates, so
        /// false is never returned.
        /// </summary>
        public bool RegenerateDH() {
            this.FSharedResource.WaitToWrite();
            
            try {
                this.FDHParams.Generate(2048);
            }
            finally {
                // Releasing the lock in finally means a failed generation cannot leave it held.
                this.FSharedResource.Done();
            }

            return true;
        }
    }
    /// <summary>
    /// Handlers receive the client certificate URL extension together with a memory certificate
    /// storage.
    /// </summary>
    public delegate void TSBCertificateURLsEvent(System.Object Sender, SBSSLCommon.TElClientCertURLsSSLExtension URLs, SBCustomCertStorage.TElMemoryCertStorage Certificates);
    public delegate void TSBCloseConnectionEvent(System.Object Sender, System.Int32 CloseDescription);
    /// <summary>
    /// Key is passed by ref, so the handler supplies the key for the given Identity through it.
    /// </summary>
    public delegate void TSBServerKeyNeededEvent(System.Object Sender, System.String Identity, ref System.Byte[] Key);
    /// <summary>
    /// Returns a Boolean to the caller and passes N, G, S and V by ref, so the handler can set all
    /// four for UserName.
    /// </summary>
    public delegate System.Boolean TSBServerSrpDbNeededEvent(System.Object Sender, System.String UserName, ref System.Byte[] N, ref System.Byte[] G, ref System.Byte[] S, ref System.Byte[] V);

    #region Enums
    /// <summary>
    /// Every enum here gives each member an explicit int value, so reordering members does not
    /// change stored numbers.
    /// </summary>
    public enum TSBAuthenticationLevel : int {
        alRequestCert = 0,
        alRequireCert = 1
    }
    public enum TSBCloseDescription : int {
        cdError = 0,
        cdClose = 1
    }
    public enum TSBDigestAlgorithm : int {
        daNULL = 0,
        daMD5 = 1,
        daSHA = 2,
        daSHA256 = 3,
        daSHA384 = 4,
        daSHA512 = 5
    }
    public enum TSBEncryptAlgorithm : int {
        eaNULL = 0,
        eaRC4 = 1,
        eaRC2 = 2,
        eaDES = 3,
        ea3DES = 4,
        eaIDEA = 5,
        eaAES128 = 6,
        eaAES256 = 7,
        eaCamellia128 = 8,
        eaCamellia256 = 9,
        eaSEED = 10
    }
    public enum TSBEndPoint : int {
        epClient = 0,
        epServer = 1
    }
    public enum TSBKeyExchangeAlgorithm : int {
        kaNULL = 0,
        kaRSA = 1,
        kaDH = 2,
        kaDHE = 3,
        kaDHanon = 4,
        kaPSK = 5,
        kaDHEPSK = 6,
        kaRSAPSK = 7,
        kaSRP = 8,
        kaECDH_ECDSA = 9,
        kaECDHE_ECDSA = 10,
        kaECDH_RSA = 11,
        kaECDHE_RSA = 12,
        kaECDH_anon = 13
    }
    /// <summary>
    /// Three reading states: record header wanted, record wanted, and one byte wanted.
    /// </summary>
    public enum TSBReceiveState : int {
        rsRecordHeaderWanted = 0,
        rsRecordWanted = 1,
        rsOneByteWanted = 2
    }
    /// <summary>
    /// ssClientMasterKeyReceived has the highest value, 10, and is declared after
    /// ssApplicationDataTransfer.
    /// </summary>
    public enum TSBServerState : int {
        ssBeforeNegotiation = 0,
        ssClientHelloReceived = 1,
        ssServerHelloSent = 2,
        ssServerCertificateSent = 3,
        ssServerKeyExchangeSent = 4,
        ssServerHelloDoneSent = 5,
        ssClientKeyExchangeReceived = 6,
        ssClientChangeCipherSpecReceived = 7,
        ssClientFinishedReceived = 8,
        ssApplicationDataTransfer = 9,
        ssClientMasterKeyReceived = 10
    }
    public enum TSBSignatureAlgorithm : int {
        saNULL = 0,
        saRSA = 1,
        saDSS = 2,
        saECDSA = 3
    }
    #endregion
}
