/*
 * Holds one recipient entry: version, issuer, key-encryption algorithm with its parameters, and
 * the encrypted key. These are exposed as simple properties, and Dispose releases the issuer
 * object the recipient creates and owns.
 */
using SBPKCS7;
using SBPKCS7Utils;

namespace SBPKCS7
{
    /// <summary>One “recipient info” record of PKCS#7 / CMS.</summary>
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto,
        CharSet = System.Runtime.InteropServices.CharSet.Auto)]
    public class TElPKCS7Recipient : System.IDisposable
    {
        internal int              FVersion;
        internal TElPKCS7Issuer   FIssuer;
        internal byte[]           FKeyEncryptionAlgorithm;
        internal byte[]           FKeyEncryptionAlgorithmParams;
        internal byte[]           FEncryptedKey;
        internal bool             FDisposed;

        public TElPKCS7Recipient()
        {
            // Each recipient gets its own issuer. The Issuer property has no setter, so callers
            // fill in this instance rather than replacing it.
            FIssuer   = new TElPKCS7Issuer();
            FDisposed = false;
        }

        public virtual void Dispose()
        {
            // The FDisposed flag makes later Dispose calls do nothing. The issuer goes through an
            // object temporary because FreeAndNil takes an object by ref, and whatever that call
            // leaves is cast back into FIssuer.
            if (!FDisposed)
            {
                object tmp = FIssuer;
                SBUtils.__Global.FreeAndNil(ref tmp);
                FIssuer     = tmp as TElPKCS7Issuer;
                FDisposed   = true;
            }
        }

        // ---------- properties ----------
        public int    Version { get => FVersion; set => FVersion = value; }

        public TElPKCS7Issuer Issuer => FIssuer;

        /// <summary>
        /// These byte-array properties store and return the caller's array reference as given.
        /// </summary>
        public byte[] KeyEncryptionAlgorithm   { get => FKeyEncryptionAlgorithm;   set => FKeyEncryptionAlgorithm   = value; }
        public byte[] KeyEncryptionAlgorithmParams { get => FKeyEncryptionAlgorithmParams; set => FKeyEncryptionAlgorithmParams = value; }
        public byte[] EncryptedKey             { get => FEncryptedKey;             set => FEncryptedKey             = value; }
    }
}
