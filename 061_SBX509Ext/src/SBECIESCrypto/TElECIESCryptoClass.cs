using System;
using SBHashCommon;
using SBHashFunction;
using SBConstants;
using SBUtils;
using SBStrUtils;
using SBRandom;
using SBBinaryTreeUtils;
using SBMurmurHash3;
using SBCustomCryptoProvider;
using SBCryptoProv;
using SBCryptoProvUtils;
using SBCryptoProvInterface;
using SBCustomCertStorage;
using SBCertStorage;
using SBX509;
using SBTSPCommon;
using SBCryptoFactory;
using SBASN1Tree;
using SBASN1;
using SBSHA1;
using SBMD5;
using SBSHA2;
using SBSHA2Common;
using SBConnectionInterface;
using SBAttributes;
using SBPublicKeyCrypto;
using SBDSAParametersBuilder;
using SBDSAKeyGeneration;
using SBECParameterGeneration;
using SBRSAKeyGeneration;
using SBDSASignature;
using SBDSAKeyRecognition;
using SBRSASignature;
using SBRSAKeyRecognition;
using SBECDSA;
using SBECNamedCurves;
using SBECKeyRecognition;
using SBSHA3;

namespace SBECIESCrypto
{
	#region declare internal class TElECIESCryptoClass
	internal static class TElECIESCryptoClass
	{
		public static TElECIESCrypto.MetaClass _Class;
	}
	#endregion
}
