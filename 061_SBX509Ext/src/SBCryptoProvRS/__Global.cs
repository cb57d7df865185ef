/*
 * Groups the message texts as public string constants in a sealed class that cannot be
 * instantiated, so they are used only through the type name. Several texts contain a {0}
 * placeholder meant for one argument when the text is used as a composite format string, for
 * example with string.Format. Because these are const fields, the compiler copies each text into
 * every assembly that references it. Changing a text therefore takes effect elsewhere only after
 * those assemblies are rebuilt.
 */
using System;
using System.Runtime;
using System.Runtime.InteropServices;
using SBUtils;

namespace SBCryptoProvRS
{
  [StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
  public sealed class __Global
  {
    public const string SInvalidPublicKey = @"Invalid public key";
    public const string SInvalidSecretKey = @"Invalid secret key";
    public const string SBufferTooSmall = @"Buffer too small";
    /// <summary>
    /// This constant and SUnsupportedAlgorithmStr carry identical text with one placeholder, so
    /// only the name suffix differs between them; editing one does not change the other.
    /// </summary>
    public const string SUnsupportedAlgorithmInt = @"Unsupported algorithm ({0})";
    public const string SUnsupportedAlgorithmStr = @"Unsupported algorithm ({0})";
    public const string SUnsupportedPropertyStr = @"Unsupported property ({0})";
    public const string SUnknownAlgorithmProperty = @"Unknown algorithm property ({0})";
    /// <summary>
    /// The single placeholder takes the error value that goes with the message, e.g. formatting
    /// with 5 gives "CryptoAPI error 5".
    /// </summary>
    public const string SCryptoAPIError = @"CryptoAPI error {0}";
    public const string SUnsupportedHashAlgorithmInt = @"Unsupported hash algorithm ({0})";
    public const string SUnsupportedPropertyValue = @"Unsupported property value ({0})";
    public const string SModuleInitializationFailed = @"Module initialization failed ({0})";
    public const string SInvalidContext = @"Invalid context";
    public const string SInvalidAlgorithm = @"Invalid algorithm";
    public const string SCannotChangeAlgorithm = @"The algorithm cannot be changed";
    /// <summary>
    /// Three distinct constants cover changes to read-only properties with slightly different
    /// wording: this one, SCannotModifyReadOnlyProperty and SFailedToModifyReadonlyProperty; each
    /// is a separate value, so code comparing or searching for one text will not match the others.
    /// </summary>
    public const string SCannotChangeROProperty = @"Cannot change read-only property";
    public const string SNotASymmetricCipherContext = @"Not a symmetric cipher context";
    public const string SNotAHashContext = @"Not a hash context";
    public const string SNotAPKIContext = @"Not a public key operation context";
    public const string SNotARC4Context = @"Not a RC4 context";
    public const string SNotARSAContext = @"Not a RSA context";
    public const string SCannotCloneContext = @"Cannot clone a context";
    public const string SInternalError = @"Internal error";
    public const string SUnsupportedOperation = @"Unsupported operation";
    public const string SInternalException = @"Internal exception";
    public const string SInvalidKeyMaterial = @"Invalid key material";
    public const string SInvalidKeyFormat = @"Invalid key format";
    public const string SInvalidCipherMode = @"Invalid cipher mode of operation";
    public const string SInvalidCryptoProvider = @"Invalid cryptographic provider";
    public const string SCannotCompleteOperation = @"Cannot complete operation";
    public const string SInterruptedByUser = @"Interrupted by user";
    public const string SUnsupportedCryptoProvider = @"Unsupported crypto provider";
    public const string SPublicKeyNotFound = @"Public key not found";
    public const string SSecretKeyNotFound = @"Secret key not found";
    public const string SBadKeyMaterial = @"Bad key material";
    public const string SInvalidKeyMaterialType = @"Invalid key material type";
    public const string SSigningFailed = @"Signing failed";
    public const string SEncryptionFailed = @"Encryption failed";
    public const string SDecryptionFailed = @"Decryption failed";
    public const string SUnsupportedEncryptionType = @"Encryption type";
    public const string SOnlyDetachedSigningSupported = @"Only detached signing supported";
    public const string SInputTooLong = @"Input too long";
    public const string SBadSignatureFormatting = @"Bad signature formatting";
    public const string SCannotModifyReadOnlyProperty = @"Cannot modify read-only property";
    public const string SKeyGenerationFailed = @"Key generation failed";
    public const string SNotASigningAlgorithm = @"Not a signing algorithm";
    public const string SFeatureNotAvailable = @"Feature not available";
    public const string SFailedToModifyReadonlyProperty = @"Failed to modify read-only property";
    public const string SUnsupportedKeyMaterial = @"Unsupported key material";
    public const string SKeyPropertyNotSupported = @"Key does not support the property";
    public const string SInvalidPadding = @"Invalid symmetric cipher padding";
    public const string SKeyDecryptionFailed = @"Key decryption failed";
    public const string SDriverNotFound = @"Driver not found";
    public const string SUnsupportedFeature = @"Unsupported feature";
    /// <summary>
    /// The two clone messages here are specific variants of the general SCannotCloneContext text
    /// declared above.
    /// </summary>
    public const string SCannotClonePKCS11Context = @"Cannot clone PKCS#11 context";
    public const string SCannotCloneWin32Context = @"Cannot clone Win32 context";
    public const string SKeyAlreadyPrepared = @"Key is already prepared";
    public const string SFailedToExportSecretKey = @"Failed to export secret key";
    public const string SObjectNotFound = @"Object not found";
    public const string SBadObjectType = @"Bad object type";
    public const string SHandleNotFound = @"Handle not found";
    public const string SMethodNotImplemented = @"Method not implemented";

    /// <summary>
    /// The private constructor blocks instantiation from outside the class, and sealed blocks
    /// subclassing, so the constants are the class's only use.
    /// </summary>
    private __Global()
    {
    }
  }
}
