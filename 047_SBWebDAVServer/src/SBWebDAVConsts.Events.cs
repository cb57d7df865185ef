using System;
using SBUtils;
using SBHTTPSServer;
using SBWebDAVCommon;
using SBVCard;
using SBXMLCore;
using SBStringList;
using TElCloudRequestParams = SBHTTPSServer.TElHTTPServerRequestParams;
using TElCloudResponseParams = SBHTTPSServer.TElHTTPServerResponseParams;
using System.IO;
using System.Collections;
#pragma warning disable 1591
#pragma warning disable 219
#pragma warning disable 168
namespace SBWebDAVServer
{
    public enum TSBWebDAVFileOpenMode 
	{ 
		wdfmOpenRead, 
		wdfmOpenWrite 
	}
	//Type when server responds to some request in form of one dimensional array
	// of characters or when request of method PUT puts a new resource on the server
	public delegate void TSBWebDAVRequestEvent(object Sender, TElCloudRequestParams Params, MemoryStream Data);
	public delegate void TSBWebDAVResponseEvent(object Sender, TElCloudResponseParams Params, MemoryStream Data);
	/// <summary>
	/// Setting Accept to false lets the handler reject the request with its own StatusCode and
	/// ReasonPhrase.
	/// </summary>
	public delegate void TSBWebDAVBeforeRequestEvent(object Sender, TElCloudRequestParams Params, ref Boolean Accept, 
		ref int StatusCode, ref String ReasonPhrase);
	//This event is raised before setting an optional status code for 
	//server response.
	public delegate void TSBWebDAVStatusCodeEvent(object Sender, ref int StatusCode, 
		TElCloudRequestParams ReqParams, TElCloudResponseParams RespParams);
	public delegate void TSBWebDAVTransferFinishedEvent(object Sender);

	// Type for getting information about owner if particular resource
	public delegate void TSBWebDAVReadOwnerEvent(object Sender, String URL, ref TElWebDAVPrincipal Principal);


	// Type to retrieve privilege set supported by user.
	public delegate void TSBWebDAVReadPrivilegesEvent(object Sender, String URL, TElWebDAVPrincipal Principal,
		ref int Privileges);

	// Type to retrieve privilege set supported on current resource.
	public delegate void TSBWebDAVReadSupportedPrivilegesEvent(object Sender, String URL, 
		TElWebDAVPrincipal Principal, ref int Privileges);


	//Type for getting the principal ACL list.
	public delegate void TSBWebDAVGetACLEvent(object Sender, String URL, TElWebDAVPrincipal Principal, 
		ArrayList List, ref Boolean OwnList);

	// Type for setting the list of principals
	public delegate void TSBWebDAVSetACLEvent(object Sender, String URL, TElWebDAVPrincipal Principal, 
		ArrayList List, ref TSBWebDAVACLError Error, ref int StatusCode);	

	// Type for notifying the application upon ACL Restrictions filter query.
	public delegate void TSBWebDAVGetACLRestrictionsEvent(object Sender, String URL,
		TElWebDAVPrincipal Principal, TElWebDAVACLRestrictions Restrictions);
	
    
    //Type for getting a human-readable description of a privilege.
	public delegate void TSBWebDAVGetPrivilegeDescriptionEvent(object Sender, Int16 Privilege, ref String Description, ref String Language);
	// type for getting collection set of principal
	public delegate void TSBWebDAVGetURLSetEvent(object Sender, String URL, TElWebDAVPrincipal Principal, 
		TElStringList List);	
	
	
	// Event handler type for property removing.
	public delegate void TSBWebDAVPropertyRemoveEvent(object Sender, String URL, String NS, String Name, ref Boolean Success);

	//Event handler type for writing property value into the resource.
	public delegate void TSBWebDAVPropertyWriteValueEvent(object Sender, String URL, String NS, String Name, String Value, ref Boolean Success);

	//Event handler type for reading property value from resource
	public delegate void TSBWebDAVPropertyReadValueEvent(object Sender, String URL, String NS, String Name, ref String Value, 
	TElXMLDOMElement Element, ref Boolean Success);

	//Event handler type for reading property value after it has been read from the resource
	//and converted in the internal format.
	public delegate void TSBWebDAVPropertyAfterReadValueEvent(object Sender, String URL, String NS, String Name,
		ref String Value, TElXMLDOMElement Element);

	//Event handler type for property value validation before saving it.
	public delegate void TSBWebDAVPropertyBeforeWriteValueEvent(object Sender, String URL, String NS, String Name, ref String Value, ref Boolean Success);
	//Event handler type for read property operation extension
	public delegate void TSBWebDAVPropertyReadExValueEvent(object Sender, String URL, 
		String NS, String Name, ref String Value, TElXMLDOMElement Element, object Param, ref Boolean Success);



	/// <summary>
	/// URL is passed by reference so the handler may redirect the download; clearing Allow refuses
	/// it.
	/// </summary>
	public delegate void TSBWebDAVBeforeDownloadEvent(object Sender, ref String URL, ref Boolean Allow);

	/// <summary>
	/// As with downloads, the handler may change the target URL or refuse the upload.
	/// </summary>
	public delegate void TSBWebDAVBeforeUploadEvent(object Sender, ref String URL, ref Boolean Allow);

    // Describes the way how to process list entity field of If header.
	// No Tag  - derive the resource to which the header is targeted from the
	//           request URL.
	// Tagged  - process tag-list productions, the entities of which specify 
	//           the resource to which the productions apply. 
	// Unknown - process the header from the input.      
    public enum TSBWebDAVIfListType 
	{ 
		ltNoTagged, 
		ltTagged, 
		ltUnknown 
	}
	
	// Describes the type of the state token.
    public enum TSBWebDAVIfStateType 
	{ 
		stLockToken, 
		stEtag 
	}

	// Describes the type of a search being performed.
    internal enum TSBWebDAVPropfindMode 
	{
		pfmProp, 
		pfmPropname, 
		pfmAllprop 
	}

	public delegate void TSBWebDAVCheckIfCalendarEvent(object Sender, String URL, ref Boolean Success);

	public delegate void TSBWebDAVSetAsCalendarEvent(object Sender, String URL, TElWebDAVPrincipal Principal, ref Boolean Success);
    
	public delegate void TSBWebDAVCheckIfAddressBookEvent(object Sender, String URL, ref Boolean Success);

	public delegate void TSBWebDAVSetAsAddressBookEvent(object Sender, String URL, TElWebDAVPrincipal Principal, ref Boolean Success);
    
	// Type for querying the server quota.
	public delegate void TSBWebDAVQueryQuotaEvent(object Sender, ref Int64 Available, ref Int64 Used);


	// Type for checking if UID of a calendar component is unique within the
	// FreeBusyURL collection.
	public delegate void TSBCheckUIDUniquenessEvent(object Sender, String URL, TElWebDAVPrincipal Principal, TElDirInfoPropertiesList PropList, ref Boolean Unique);

	// Type for calculating free-busy report for the particular URI based 
	// on other calendar objects, situated in FreeBusyURI collection.
	public delegate TElVCalendar TSBWebDAVCalculateFreeBusyEvent(object Sender, String URL, 
		DateTime StartRange, DateTime EndRange);

	// Type for expanding free-busy calendar according to
	// recurrence-id or date range.
	public delegate TElVCalendar TSBWebDAVExpandCalendarEvent(object Sender, String URL, 
		TElVCalendar Calendar, TElWebDAVExpand ExpandPeriod, Int32 Index, Int32 MaxRecurrenceInstances);
}
#pragma warning restore 1591
#pragma warning restore 219
#pragma warning restore 168
