/*
 * Declares Unit as an empty subclass of __Global. It adds nothing, so it offers exactly what
 * __Global offers, reachable under the name Unit.
 */
using System.Runtime.InteropServices;
using SBUtils;
using SBSymmetricCrypto;
using SBMath;
using SBCryptoProv;
using SBX509;
using SBASN1Tree;
using SBASN1;
using SBConstants;
using SBCustomCertStorage;
using SBPKCS7;
using SBRDN;
using SBPublicKeyCrypto;
using SBStrUtils;
using SBHashFunction;
using SBRSA;
using SBCustomCrypto;
using SBRandom;
using SBPKCS10;

namespace SBPKCS7Utils {
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class Unit : __Global {}
}
