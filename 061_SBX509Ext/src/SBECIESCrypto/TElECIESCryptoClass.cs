/*
 * Holds one static TElECIESCrypto.MetaClass field, _Class, which has no initializer and so stays
 * null until assigned.
 */
using System;
using SBHashFunction;
using SBConstants;
using SBUtils;
using SBStrUtils;
using SBRandom;
using SBBinaryTreeUtils;
using SBCryptoProv;
using SBCryptoProvUtils;
using SBCustomCertStorage;
using SBX509;
using SBTSPCommon;
using SBASN1Tree;
using SBASN1;
using SBSHA2;
using SBPublicKeyCrypto;

namespace SBECIESCrypto
{
	#region declare internal class TElECIESCryptoClass
	internal static class TElECIESCryptoClass
	{
		public static TElECIESCrypto.MetaClass _Class;
	}
	#endregion
}
