/*
 * Hashes a message with SHA-512, wraps the digest in a DER-encoded DigestInfo structure, and hands
 * that structure to a caller-supplied delegate whose output becomes the signature. Sign runs
 * ComputeDigest and then CreateDigestInfo, so the delegate always gets DigestInfo bytes, never the
 * bare hash. GetHashAlgorithm and GetEncryptionAlgorithm report the fixed pair SHA512 and RSA.
 */
using System;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Asn1.X509;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Org.BouncyCastle.X509;

namespace OblaTec.PDF
{
    class ExternalSignature
    {
        /// <summary>
        /// Sign returns exactly what this delegate returns, with no checks on it.
        /// </summary>
        private readonly Func<byte[],byte[]> signHash;

        public ExternalSignature(Func<byte[],byte[]> signHash)
        {
            this.signHash = signHash;
        }

        public string GetHashAlgorithm()
        {
            // SHA512 digest size 64
            return "SHA512";
        }

        public string GetEncryptionAlgorithm()
        {
            return "RSA";
        }

        public byte[] Sign(byte[] message)
        {
            byte[] hash = null;
            byte[] extSignature = null;

            // SHA512 digest size 64
            hash = ComputeDigest(new Org.BouncyCastle.Crypto.Digests.Sha512Digest(), message);

            // The OID passed here labels the digest inside the DigestInfo, so it has to name the
            // same algorithm as the Sha512Digest used above.
            extSignature = CreateDigestInfo(hash, "2.16.840.1.101.3.4.2.3");

            return signHash(extSignature);
        }

        private byte[] CreateDigestInfo(byte[] hash, string hashOid)
        {
            var oid = new DerObjectIdentifier(hashOid);
            // The algorithm identifier carries an explicit DER NULL as its parameters.
            var algorithmId = new AlgorithmIdentifier(oid, DerNull.Instance);
            var digestInfo = new DigestInfo(algorithmId, hash);

            return digestInfo.GetDerEncoded();
        }

        private byte[] ComputeDigest(IDigest digest, byte[] data)
        {
            if (digest == null) throw new ArgumentNullException("digest");
            if (data == null) throw new ArgumentNullException("data");

            // The buffer is sized by the digest, 64 bytes for SHA-512. Reset clears any earlier
            // input before the whole array is fed in one block and DoFinal writes the hash.
            byte[] result = new byte[digest.GetDigestSize()];
            digest.Reset();
            digest.BlockUpdate(data, 0, data.Length);
            digest.DoFinal(result, 0);

            return result;
        }
    }
}
