using System;
using SBXMLCore;
using SBASN1Tree;
using SBASN1;
using SBUtils;
using SBStrUtils;
using SBX509;
using SBPKCS7;
using SBXMLDefs;
using SBCryptoProvider;
using SBHTTPSClient;
using SBHTTPServer;
using SBHTTPConnectionServer;
using SBHTTPSConnectionServer;
using SBHTTPTypes;
using SBProxy;
using SBLDAP;
using SBTSPProtocol;
using SBTSPClient;
using TimeSpan = System.TimeSpan;
using SBCRLCommon;
using SBLDAPClient;
using SBOCSPCommon;
using SBSecureBlackbox;
using SBXMLSec;

namespace SBXMLAdES
{
	/// <summary>
	/// List of signed assertions, with add, access and free behaviour taken from TElXMLAnyTypeList.
	/// </summary>
	public class TElXMLSignedAssertionsList : TElXMLAnyTypeList
	{
		public TElXMLSignedAssertionsList() : base()
		{
		}
	}

}
