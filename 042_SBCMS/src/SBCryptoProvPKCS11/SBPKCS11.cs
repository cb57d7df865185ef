/*
 * Declares two internal enumerations that classify a PKCS#11 crypto context, each starting with an
 * Undefined member: one for the operation and one for symmetric versus public-key kind.
 */
using SBPKCS11Common;
using SBUtils;
using SBX509;
using SBPublicKeyCrypto;
using SBRSA;
using SBDSA;
using SBX509Ext;
using SBAlgorithmIdentifier;
using SBConstants;
using SBCryptoProvPKCS11;
using SBCryptoProv;
using SBPKCS11Base;
using SBASN1;
using SBSymmetricCrypto;
using SBRandom;
using SBStrUtils;
using SBASN1Tree;

namespace SBCryptoProvPKCS11 {
    internal enum TSBPKCS11CryptoContextOperation {  ccoUndefined, ccoEncrypt, ccoDecrypt, ccoSign, ccoVerify, ccoSignDetached, ccoVerifyDetached, ccoHash }

    internal enum TSBPKCS11CryptoContextType {  cctUndefined, cctSymCrypto, cctPKICrypto }
}
