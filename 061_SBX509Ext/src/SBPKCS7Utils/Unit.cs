using System.Runtime.InteropServices;
using SBUtils;
using SBSiteUtil;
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
using SBCertValidation;
using SBStrUtils;
using SBHashFunction;
using SBHTTPTypes;
using SBDSAMath;
using SBRSA;
using SBCustomCrypto;
using SBRandom;
using SBDH;
using SBPKCS10;

namespace SBPKCS7Utils {
    /// <summary>
    /// Empty holder class for this unit; any shared members come from __Global.
    /// </summary>
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class Unit : __Global {}
}
