/*
 * Collects fixed English message texts for certificate, key, request and signature-algorithm
 * errors as internal constants on __Global. Unit derives from __Global and adds nothing, so the
 * same constants are reachable through either class name.
 */
using System.Security.Cryptography;

namespace SBX509Ex
{
    public class __Global
    {
        internal const string SPrivateKeyNotFound = "Private key not found";
        internal const string SUnknownAlgorithm = "Unknown algorithm";
        internal const string SInvalidPointer = "Invalid pointer";
        internal const string SInvalidRequestSignature = "Invalid request signature";
        internal const string SPublicKeyTooLong = "Public key is too long";
        internal const string SInvalidPublicKeyAlgorithm = "Invalid public key algorithm";
        internal const string SInternalError = "Internal Error. Please contact SecureBlackbox support for details.";
        /// <summary>
        /// The text is split over two literals joined with +. Because both parts are constants, the
        /// result is still a compile-time constant string.
        /// </summary>
        internal const string SSerialTooLong = "Serial number too long (longer than 20 bytes). Use " +
          "SetLongSerialNumber method to override the check.";
        internal const string SCertIsNotBeingGenerated = "Certificate is not being generated (use BeginGenerate() method)";
        internal const string SInvalidSignatureAlgorithm = "Invalid signature algorithm";
        internal const string SSignatureAlgorithmMismatch = "Signature algorithm mismatch";
    }

    public class Unit : __Global
    {
    }
}
