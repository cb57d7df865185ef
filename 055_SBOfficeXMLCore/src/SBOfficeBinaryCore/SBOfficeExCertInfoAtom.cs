using System.Runtime.CompilerServices;

using SBUtils;


using System.Net.Sockets;
using SBStrUtils;
using SBWinCertStorage;
using SBSocket;

using SBRandom;

using SBConstants;

using SBX509;
using SBX509Ext;
using SBMessages;
using SBOfficeCommon;
using SBOfficeBinaryCore;
namespace SBOfficeBinaryCore
{
	#pragma warning disable 1591

	#pragma warning restore 1591
}
