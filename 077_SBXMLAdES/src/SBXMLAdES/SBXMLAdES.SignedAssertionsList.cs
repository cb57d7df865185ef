/*
 * A list of any-type entries for signed assertions; it adds nothing to TElXMLAnyTypeList beyond
 * its own type.
 */
using System;
using SBXMLCore;
using SBASN1Tree;
using SBASN1;
using SBUtils;
using SBStrUtils;
using SBX509;
using SBPKCS7;
using SBXMLDefs;
using SBHTTPSClient;
using SBTSPClient;
using TimeSpan = System.TimeSpan;
using SBOCSPCommon;
using SBXMLSec;

namespace SBXMLAdES
{
	public class TElXMLSignedAssertionsList : TElXMLAnyTypeList
	{
		public TElXMLSignedAssertionsList() : base()
		{
		}
	}

}
