/*
 * Declares three static holder classes, TSBU2FTransport, TSBU2FTransports and TSBU2FJSAPIVersion,
 * each with one static short field _Value; having no initializer, each starts at zero until
 * assigned.
 */
using System;
using SBHashFunction;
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
using SBXMLDefs;
using SBXMLParser;
using SBJSON;
using SBCAdES;
using SBCMSUtils;

namespace SBU2FCommon
{
	#region declare internal class TSBU2FTransport
	internal static class TSBU2FTransport
	{
		public static short _Value;
	}
	#endregion

	#region declare internal class TSBU2FTransports
	internal static class TSBU2FTransports
	{
		public static short _Value;
	}
	#endregion

	#region declare internal class TSBU2FJSAPIVersion
	internal static class TSBU2FJSAPIVersion
	{
		public static short _Value;
	}
	#endregion
}
