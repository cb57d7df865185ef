/*
 * Defines error codes and message texts for failures when signing with a certificate, each code
 * offset from one facility base so that Unit exposes the same constants.
 */
using SBPKCS7;
using SBX509;
using SBPublicKeyCrypto;
using SBASN1;
using SBX509Ex;
using SBUtils;
using SBAttrCert;
using SBPKCS7Utils;
using SBConstants;
using SBAlgorithmIdentifier;
using SBRDN;
using SBRSA;
using SBDSA;
using SBCryptoProv;
using SBStrUtils;

namespace SBAttrCertEx
{
	public class __Global
	{
		public const int ERROR_FACILITY_ATTRCERT_EX = 0x9300;
		/// <summary>
		/// Codes run consecutively from the base, e.g. 0x9300 + 1 = 0x9301 here.
		/// </summary>
		public const int SB_ATTRCER_ERROR_NO_SIGN_CERT = ERROR_FACILITY_ATTRCERT_EX + 1;
		public const int SB_ATTRCER_ERROR_NO_PRIVATE_KEY = ERROR_FACILITY_ATTRCERT_EX + 2;
		public const int SB_ATTRCER_ERROR_UNSUPPORTED_CERT_TYPE = ERROR_FACILITY_ATTRCERT_EX + 3;
		internal const string SNoSigningCert = "No signing certificate specified";
		internal const string SNoPrivateKey = "Signing certificate does not contain private key";
		/// <summary>
		/// The %d placeholder expects the numeric public key algorithm.
		/// </summary>
		internal const string SUnsupportedCertType = "Unsupported signing certificate type (Public Key Algorithm is %d)";
	}
	public class Unit : __Global
    {
    }
}
