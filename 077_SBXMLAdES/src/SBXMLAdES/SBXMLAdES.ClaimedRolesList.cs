/*
 * Holds claimed-role entries. AddText wraps plain text in a new TElXMLClaimedRole whose value is
 * an element named temp, created from OwnerDocument and carrying the text. It returns the list
 * index from Add.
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
	public class TElXMLClaimedRolesList : TElXMLAnyTypeList
	{
		public int AddText(short AVersion, TElXMLDOMDocument OwnerDocument, string Text)
		{
			TElXMLClaimedRolesList ClaimedRolesListIntf = this;
			TElXMLClaimedRole temp = new TElXMLClaimedRole(AVersion);
			temp.Value = OwnerDocument.CreateElement("temp");
			(temp.Value as TElXMLDOMElement).TextContent = Text;
			return ClaimedRolesListIntf.Add(((TElXMLClaimedRole)temp));
		}
		
		public TElXMLClaimedRolesList() : base()
		{
		}
	}

}
