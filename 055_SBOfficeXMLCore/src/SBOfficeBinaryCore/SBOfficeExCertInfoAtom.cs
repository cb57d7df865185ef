using System.Runtime.CompilerServices;

using SBUtils;
using SBLDAPUtils;


using System.Net.Sockets;
using SBStrUtils;
using SBWinCertStorage;
using SBBinUtils;
using SBSocket;

using SBRandom;

using SBStackTrace;
using SBSimpleStreamHelpers;
using SBPlatform;
using SBConstants;
using SBHTTPSubcomponents;

using SBX509;
using SBX509Ext;
using SBLDAP;
using SBMessages;
using SBOfficeCommon;
using SBOfficeBinaryCore;
using SBFileStream;
using SBOfficeTypes;
using SBOfficeCryptoTypes;
using SBOfficeDecryptHeaders;
namespace SBOfficeBinaryCore
{
	#pragma warning disable 1591

	#pragma warning restore 1591
}
