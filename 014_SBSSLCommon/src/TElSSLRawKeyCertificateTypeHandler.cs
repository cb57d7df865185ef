/*
 * A certificate-type handler that identifies itself as the raw-public-key type through
 * GetCertificateType, the one override here that returns a value. Every other override raises
 * EElNotImplementedError: key counts, data sent to the peer, peer certificate validation and key
 * material. Code that selects a handler by type gets that error as soon as it asks this one for
 * key data.
 */
namespace SBSSLCommon
{
    using SBSSLConstants;
    using SBCustomCrypto;
    using SBUtils;
    using System.Security.Cryptography;

    public class TElSSLRawKeyCertificateTypeHandler : TElSSLCertificateTypeHandler
    {
        protected internal override int GetKeyCount()
        {
            {
                throw new SBUtils.EElNotImplementedError("Not implemented");
            }
        }

        public override TElSSLCertificateType GetCertificateType()
        {
            // Reports ctRawKey so the handler can be matched against a negotiated certificate
            // type.
            return TElSSLCertificateType.ctRawKey;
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
