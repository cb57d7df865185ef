/*
 * Declares value holders for DSS, RSA and Diffie-Hellman key parameters as TLInt fields, plus
 * enums naming SSL3 record content types and handshake message types.
 */
using System.Security.Cryptography;

using SBUtils;
using SBConstants;
using SBX509;
using SBMath;
using SBCustomCertStorage;

namespace SBSSLCommon
{
    public struct TDSSParams
    {
        public TLInt DSSP;
        public TLInt DSSQ;
        public TLInt DSSG;
        public TLInt DSSY;
    }

    public struct TRSAParams
    {
        public TLInt RSAModulus;
        public TLInt RSAExponent;
    }

    public struct TDHParams
    {
        public TLInt DHP;
        public TLInt DHG;
        public TLInt DHYs;
    }

    /// <summary>
    /// Members take implicit values from zero in declaration order, so ctUnknown is 4; inserting
    /// members shifts later values.
    /// </summary>
    public enum TSSL3ContentType
    {
        ctChangeCipherSpec,
        ctAlert,
        ctHandshake,
        ctApplicationData,
		ctUnknown
    }

    /// <summary>
    /// Numbered implicitly from zero in order, so htCertificateStatus is 11.
    /// </summary>
    public enum TSSL3HandshakeType
    {
        htHelloRequest,
        htClientHello,
        htServerHello,
        htCertificate,
        htServerKeyExchange,
        htCertificateRequest,
        htServerHelloDone,
        htCertificateVerify,
        htClientKeyExchange,
        htFinished,
        htCertificateURL,
        htCertificateStatus
    }
}
