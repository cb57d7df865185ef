using System;
using SBHashCommon;
using SBHashFunction;
using SBUtils;
using SBStrUtils;
using SBRandom;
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
using SBXMLDefs;
using SBXMLReader;
using SBXMLParser;
using SBJSON;
using SBXMLCrypt;
using SBXMLSig;
using SBXKMS;
using SBWebCommon;
using SBHTTPConnection;
using SBWebBrowser;
using SBHTTPSConnectionCommon;
using SBP7BMessages;
using SBCMSBuilder;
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
