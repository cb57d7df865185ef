/*
 * Declares a byte-backed set of four certificate validity codes. Each has an explicit value from 0
 * to 3, which fixes the byte stored for each code.
 */
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using SecureBlackbox.System;
using SBASN1;
using SBASN1Tree;
using SBRDN;
using SBUtils;
using SBX509;
using SBX509Ext;
using SBPKCS8;
using SBConstants;
using SBPublicKeyCrypto;
using SBPKCS7;

namespace SBCustomCertStorage
{
    public enum TSBCertificateValidity : byte
    {
        cvOk = 0,
        cvSelfSigned = 1,
        cvInvalid = 2,
        cvStorageError = 3
    }
}
