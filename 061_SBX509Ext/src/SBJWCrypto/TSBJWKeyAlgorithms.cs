/*
 * Holds one static array of TSBJWKeyAlgorithm values, _Values, which has no initializer and so
 * stays null until assigned.
 */
using System;
using SBHashFunction;
using SBConstants;
using SBUtils;
using SBStrUtils;
using SBRandom;
using SBCryptoProv;
using SBCryptoProvUtils;
using SBCustomCertStorage;
using SBX509;
using SBTSPCommon;
using SBASN1Tree;
using SBASN1;
using SBSHA2;
using SBPublicKeyCrypto;
using SBJSON;

namespace SBJWCrypto
{
	#region declare internal class TSBJWKeyAlgorithms
	internal static class TSBJWKeyAlgorithms
	{
		public static TSBJWKeyAlgorithm[] _Values;
	}
	#endregion
}
