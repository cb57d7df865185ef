/*
 * A certificate-type handler for X.509 certificates, as reported by GetCertificateType. Each
 * remaining override raises EElNotImplementedError, covering key counts, outgoing data, peer
 * certificate checks and key material, so only the type query yields a result. It matches the
 * raw-key handler apart from the type it reports.
 */
namespace SBSSLCommon
{
    using SBSSLConstants;
    using SBCustomCrypto;
    using SBUtils;
    using System.Security.Cryptography;

    public class TElSSLX509CertificateTypeHandler : TElSSLCertificateTypeHandler
    {
        protected internal override int GetKeyCount()
        {
            {
                throw new SBUtils.EElNotImplementedError("Not implemented");
            }
        }

        public override TElSSLCertificateType GetCertificateType()
        {
            // Reports ctX509 so the handler can be matched to the negotiated certificate type.
            return TElSSLCertificateType.ctX509;
        }

        public override int GetDataForRemote(int CipherSuite, TSBKeyExchangeAlgorithm KeyExchange, ref byte[] Data, int Optional)
        {
            throw new SBUtils.EElNotImplementedError("Not implemented");
        }

        public override bool ValidateRemoteCert(byte[] Data, int Optional)
        {
            throw new SBUtils.EElNotImplementedError("Not implemented");
        }

        public override void GetRemoteKeyMaterial(byte[] Data, int KeyType, ref int PKType,
            ref int KeyAlgorithm, ref TElKeyMaterial KeyMaterial)
        {
            throw new SBUtils.EElNotImplementedError("Not implemented");
        }

        public override TElKeyMaterial GetKeyMaterial()
        {
            throw new SBUtils.EElNotImplementedError("Not implemented");
        }

        public override int GetPublicKeySize()
        {
            throw new SBUtils.EElNotImplementedError("Not implemented");
        }

        public override int GetPublicKeyAlgorithm()
        {
            throw new SBUtils.EElNotImplementedError("Not implemented");
        }
    }
}
