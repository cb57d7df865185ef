/*
 * Holds one static TElOTPUser.MetaClass field, _Class, which has no initializer and so stays null
 * until assigned.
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
using SBOTPCommon;

namespace SBOTPServer
{
	#region declare internal class TElOTPUserClass
	internal static class TElOTPUserClass
	{
		public static TElOTPUser.MetaClass _Class;
	}
	#endregion
}
