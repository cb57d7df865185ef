using SBPKCS11Common;
using SBUtils;
using SBX509;
using SBPublicKeyCrypto;
using SBRSA;
using SBDSA;
using SBECSPBlob;
using SBX509Ext;
using SBAlgorithmIdentifier;
using SBConstants;
using SBAlgMaskGenFunctions;
using SBDSTUFCrypto;
using SBCustomCryptoProvider;
using SBCryptoProvPKCS11;
using SBCryptoProv;
using SBPKCS11Base;
using SBSHA1;
using SBASN1;
using SBSymmetricCrypto;
using SBRandom;
using SBStrUtils;
using SBASN1Tree;
using SBURI;
using SBX509Crt;
using SBSMIME;
using SBStringProtection;
using SBRndGenWrapper;
using SBASN1Utils;
using SBCrypto;

namespace SBCryptoProvPKCS11 {
    /// <summary>
    /// The kind of operation a crypto context is running; ccoUndefined is the state before any
    /// operation is chosen.
    /// </summary>
    internal enum TSBPKCS11CryptoContextOperation {  ccoUndefined, ccoEncrypt, ccoDecrypt, ccoSign, ccoVerify, ccoSignDetached, ccoVerifyDetached, ccoHash }

    internal enum TSBPKCS11CryptoContextType {  cctUndefined, cctSymCrypto, cctPKICrypto }
}
