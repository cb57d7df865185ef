/*
 * Holds what is read from WebDAV and CardDAV responses: principals, an owning list of principals,
 * and address-book property holders. ReadFromXML takes one response element, stores its href as
 * the URL, and picks the first propstat whose status starts with "HTTP/1.1 200". It then fills the
 * principal's strings and string lists from that propstat's prop children. TElWebDAVPrincipalList
 * and TElCardDavAddressBookInfo own the objects stored in their ArrayLists and free them when
 * cleared or destroyed. Callers get read-only properties, while the protected internal fields can
 * be set by code in the same assembly or by subclasses.
 */
using System;

using SBWebDAVClient;
using SBHTTPSWebDAVClient;
using SBHTTPSClient;
using SBXMLCore;
using SBX509;
using SBConstants;
using SBUtils;
using SBStringList;
using SBWebDAVCommon;
using SBXMLUtils;
using SBCustomCertStorage;
using SBStrUtils;


namespace SBWebDAVClient
{
/// <summary>
/// The four string lists are created in the constructor, so they are non-null from construction
/// until Destroy sets them to null.
/// </summary>
public class TElWebDAVPrincipal : TSBDisposableBase
{
	protected internal string FDisplayName;
	//  The principal’s display name.
	protected internal string FURL;
	//  href that was requested
	protected internal string FPrincipalURL;
	//  DAV:principal-URL
	protected internal SBStringList.TElStringList FAlternateURISet;
	//  DAV:alternate-URI-set
	protected internal SBStringList.TElStringList FGroupMemberSet;
	//  DAV:group-member-set
	protected internal SBStringList.TElStringList FGroupMembership;
	//  DAV:group-membership
	protected internal SBStringList.TElStringList FAddressbookHomeSet;
	//  CARDDAV:addressbook-home-set
	protected internal string FAddressURL;
	/// <summary>
	/// Set by ReadFromXML to true only when DAV:resourcetype contains a DAV:collection child.
	/// </summary>
	protected internal bool FIsGroup;

	/// <summary>
	/// The clone gets its own four list objects from its constructor and fills them with Assign, so
	/// it does not share this object's lists. Strings are shared by reference, which is harmless
	/// because .NET strings are immutable.
	/// </summary>
	protected internal TElWebDAVPrincipal Clone()
	{
		TElWebDAVPrincipal c;

		c = new TElWebDAVPrincipal();
		c.FDisplayName = FDisplayName;
		c.FURL = FURL;
		c.FAddressURL = FAddressURL;
		c.FPrincipalURL = FPrincipalURL;
		c.FIsGroup = FIsGroup;
		c.FAlternateURISet.Assign(FAlternateURISet);
		c.FGroupMemberSet.Assign(FGroupMemberSet);
		c.FGroupMembership.Assign(FGroupMembership);
		c.FAddressbookHomeSet.Assign(FAddressbookHomeSet);
		return c;
	}


	/// <summary>
	/// FPrincipalURL is not set here, so it stays null until ReadFromXML finds a DAV:principal-URL
	/// property.
	/// </summary>
	public TElWebDAVPrincipal() 
	{
        FAlternateURISet = new SBStringList.TElStringList();
        FGroupMemberSet = new SBStringList.TElStringList();
        FGroupMembership = new SBStringList.TElStringList();
        FAddressbookHomeSet = new SBStringList.TElStringList();
		FDisplayName = SBStrUtils.__Global.EmptyString;
		FAddressURL = SBStrUtils.__Global.EmptyString;
		FURL = SBStrUtils.__Global.EmptyString;
		FIsGroup = false;
	}

	public override void Destroy()
	{
		TElWebDAVPrincipal Self = this;
		SBUtils.__Global.ReleaseString(ref Self.FDisplayName);
		SBUtils.__Global.ReleaseString(ref Self.FURL);
		SBUtils.__Global.ReleaseString(ref Self.FAddressURL);
        // Each list is passed through an object-typed temp because a ref argument must match the
        // parameter type exactly. The result is written back so the field ends up null.
        object temp = FAlternateURISet;
        SBUtils.__Global.FreeAndNil(ref temp);
        FAlternateURISet = (SBStringList.TElStringList)temp;
        temp = FGroupMemberSet;
        SBUtils.__Global.FreeAndNil(ref temp);
        FGroupMemberSet = (SBStringList.TElStringList)temp;
        temp = FGroupMembership;
        SBUtils.__Global.FreeAndNil(ref temp);
        FGroupMembership = (SBStringList.TElStringList)temp;
        temp = FAddressbookHomeSet;
        SBUtils.__Global.FreeAndNil(ref temp);
        FAddressbookHomeSet = (SBStringList.TElStringList)temp;

		base.Destroy();
	}

	/// <summary>
	/// Returns false when no propstat carries a 200 status. Throws EElWebDAVClientError 178177 when
	/// href, propstat, the chosen propstat's prop, or displayname is missing. Optional properties
	/// that are absent leave their fields unchanged.
	/// </summary>
	public virtual bool ReadFromXML(SBXMLCore.TElXMLDOMNode Node)
	{
		
		SBXMLCore.TElXMLDOMNode p, cr, pStat;
		bool tempResult = true;

		p = SBXMLUtils.__Global.FindChildElementByLocalName(Node as SBXMLCore.TElXMLDOMElement, "href");
		if (p == null)
		{
			throw new SBWebDAVCommon.EElWebDAVClientError(178177, "Invalid XML structure");
		}
		// The URL is stored even if the method later returns false or throws.
		this.FURL = __Global.DecodeXMLURL(((SBXMLCore.TElXMLDOMElement) p).TextContent);
		p = SBXMLUtils.__Global.FindChildElementByLocalName(Node as SBXMLCore.TElXMLDOMElement, "propstat");
		if (p == null)
		{
			throw new SBWebDAVCommon.EElWebDAVClientError(178177, "Invalid XML structure");
		}
		// Walks from the first propstat through all following siblings. The status text is
		// upper-cased before the prefix test: "HTTP/1.1 200 OK" stops the loop, while "HTTP/1.1
		// 404 Not Found" moves on to the next sibling.
		while (p != null)
		{
			pStat = SBXMLUtils.__Global.FindChildElementByLocalName(p as SBXMLCore.TElXMLDOMElement, "status");
			if ((pStat != null) && 
				SBStrUtils.__Global.StringStartsWith(SBStrUtils.__Global.StringToUpper(((SBXMLCore.TElXMLDOMElement) pStat).TextContent), "HTTP/1.1 200"))
				break;
			p = p.NextSibling;
		}

		// No 200 status was found in any sibling, so every field except FURL keeps its earlier
		// value.
		if (p == null)
		{
			tempResult = false;
			return tempResult;
		};
		p = SBXMLUtils.__Global.FindChildElementByLocalName(p as SBXMLCore.TElXMLDOMElement, "prop");
		if (p == null)
		{
			throw new SBWebDAVCommon.EElWebDAVClientError(178177, "Invalid XML structure");
		}
		// displayname
		pStat = SBXMLUtils.__Global.FindChildElement(p as SBXMLCore.TElXMLDOMElement, "displayname", "DAV:", "");
		// displayname is mandatory: a 200 propstat without it still throws rather than returning
		// false.
		if (pStat != null)
		{
			FDisplayName = ((SBXMLCore.TElXMLDOMElement) pStat).TextContent;
		}
		else
		{
			throw new SBWebDAVCommon.EElWebDAVClientError(178177, "Invalid XML structure");
		};
		// resourcetype
		pStat = SBXMLUtils.__Global.FindChildElement(p as SBXMLCore.TElXMLDOMElement, "resourcetype", "DAV:", "");
		// A missing resourcetype and a resourcetype without collection both mean not a group.
		if ((pStat == null) || 
			(SBXMLUtils.__Global.FindChildElement(pStat as SBXMLCore.TElXMLDOMElement, "collection", "DAV:", "") == null))
		{
			this.FIsGroup = false;
		}
		else
		{
			this.FIsGroup = true;
		};
		// principal-address
		pStat = SBXMLUtils.__Global.FindChildElement(p as SBXMLCore.TElXMLDOMElement, "principal-address", "urn:ietf:params:xml:ns:carddav", "");
		// The address may be given as a DAV:href child or as bare text. Only the href form goes
		// through DecodeXMLURL; bare text is stored as is.
		if (pStat != null)
		{
			cr = SBXMLUtils.__Global.FindChildElement(pStat as SBXMLCore.TElXMLDOMElement, "href", "DAV:", "");
			if (cr == null)
			{
				this.FAddressURL = ((SBXMLCore.TElXMLDOMElement) pStat).TextContent;
			}
			else
			{
				this.FAddressURL = __Global.DecodeXMLURL(((SBXMLCore.TElXMLDOMElement) cr).TextContent);
			}
		};
		// principal-URL
		pStat = SBXMLUtils.__Global.FindChildElement(p as SBXMLCore.TElXMLDOMElement, "principal-URL", "DAV:", "");
		// Same href-or-text rule as principal-address: only a DAV:href child is decoded.
		if (pStat != null)
		{
			cr = SBXMLUtils.__Global.FindChildElement(pStat as SBXMLCore.TElXMLDOMElement, "href", "DAV:", "");
			if (cr == null)
			{
				this.FPrincipalURL = ((SBXMLCore.TElXMLDOMElement) pStat).TextContent;
			}
			else
			{
				this.FPrincipalURL = __Global.DecodeXMLURL(((SBXMLCore.TElXMLDOMElement) cr).TextContent);
			}
		};
		// alternate-URI-set
		pStat = SBXMLUtils.__Global.FindChildElement(p as SBXMLCore.TElXMLDOMElement, "alternate-URI-set", "DAV:", "");
		if (pStat != null)
		{
			// The third argument is false for alternate-URI-set and true for the three sets that
			// follow.
			__Global.HrefsToList(pStat as SBXMLCore.TElXMLDOMElement, FAlternateURISet, false);
		};
		// group-member-set
		pStat = SBXMLUtils.__Global.FindChildElement(p as SBXMLCore.TElXMLDOMElement, "group-member-set", "DAV:", "");
		if (pStat != null)
		{
			__Global.HrefsToList(pStat as SBXMLCore.TElXMLDOMElement, FGroupMemberSet, true);
		};
		// group-membership
		pStat = SBXMLUtils.__Global.FindChildElement(p as SBXMLCore.TElXMLDOMElement, "group-membership", "DAV:", "");
		if (pStat != null)
		{
			__Global.HrefsToList(pStat as SBXMLCore.TElXMLDOMElement, FGroupMembership, true);
		};
		// addressbook-home-set
		pStat = SBXMLUtils.__Global.FindChildElement(p as SBXMLCore.TElXMLDOMElement, "addressbook-home-set", "urn:ietf:params:xml:ns:carddav", "");
		if (pStat != null)
		{
			__Global.HrefsToList(pStat as SBXMLCore.TElXMLDOMElement, FAddressbookHomeSet, true);
		};
		// Reached only when a 200 propstat with a prop and a displayname was found.
		return tempResult;
	}

	public string DisplayName
	{
		get { return this.FDisplayName; }
	}

    public string URL
	{
		get { return this.FURL; }
	}

	public string PrincipalURL
	{
		get { return this.FPrincipalURL; }
	}

    /// <summary>
    /// Returns the principal's own list object rather than a copy; it becomes invalid once the
    /// principal is destroyed.
    /// </summary>
    public SBStringList.TElStringList AlternateURISet
	{
		get { return this.FAlternateURISet; }
	}

    public SBStringList.TElStringList GroupMemberSet
	{
		get { return this.FGroupMemberSet; }
	}

    public SBStringList.TElStringList GroupMembership
	{
		get { return this.FGroupMembership; }
	}

    public SBStringList.TElStringList AddressbookHomeSet
	{
		get { return this.FAddressbookHomeSet; }
	}

	public string AddressURL
	{
		get { return this.FAddressURL; }
	}

	public bool IsGroup
	{
		get { return this.FIsGroup; }
	}
}

public class TElWebDAVPrincipalList : TSBDisposableBase
{
	protected internal System.Collections.ArrayList FList;

	/// <summary>
	/// The list takes ownership: Clear and Destroy free every principal added here.
	/// </summary>
	protected internal void Add(TElWebDAVPrincipal O)
	{
		this.FList.Add(O);
	}

	/// <summary>
	/// A bad index makes the ArrayList indexer throw ArgumentOutOfRangeException. An element of
	/// another type yields null through the as cast.
	/// </summary>
	protected internal TElWebDAVPrincipal GetObject(int Index)
	{
		return this.FList[Index]  as SBWebDAVClient.TElWebDAVPrincipal;
	}

	protected internal int GetCount()
	{
		return FList.Count;
	}

	public TElWebDAVPrincipalList() 
	{
        FList = new System.Collections.ArrayList();
	}

	/// <summary>
	/// Clear runs first so each principal is freed before the ArrayList itself is released.
	/// </summary>
	public override void Destroy()
	{
      Clear();
	  object temp = FList;
      SBUtils.__Global.FreeAndNil(ref temp);
      FList = (System.Collections.ArrayList)temp;
      base.Destroy();
	}

	/// <summary>
	/// The loop frees items from index 0 to Count-1. For Count 3, stop goes from 2 to 3 and i takes
	/// the values 0, 1 and 2. An empty list skips the loop because 0 &lt;= -1 is false.
	/// </summary>
	public void Clear()
	{
		int i;
		SBWebDAVClient.TElWebDAVPrincipal P;

		int stop = FList.Count - 1;
		i = 0;
        if (i <= stop)
        {
            stop++;
            do
            {
                P = this.FList[i] as SBWebDAVClient.TElWebDAVPrincipal;
                object temp = P;
                SBUtils.__Global.FreeAndNil(ref temp);
                // Only the local variable is nulled; the ArrayList still holds the freed reference
                // until FList.Clear below.
                P = (SBWebDAVClient.TElWebDAVPrincipal)temp;
                i++;
            }
            while (i != stop);
        }
		// Empties the list, so Count is 0 afterwards and the list can be reused.
		this.FList.Clear();
	}

    /// <summary>
    /// IndexerName exposes this read-only indexer as Principals to languages that use named indexed
    /// properties.
    /// </summary>
    [System.Runtime.CompilerServices.IndexerName("Principals")]
    public TElWebDAVPrincipal this[int Index]
	{
		get { return this.GetObject(Index); }
	}

	public int Count
	{
		get { return GetCount(); }
	}
}

/// <summary>
/// Both strings start empty and are only readable through the public properties.
/// </summary>
public class TElCardDavSupportedAddressData : TSBDisposableBase
{
	protected internal string FContentType;
	protected internal string FVersion;

	public TElCardDavSupportedAddressData() 
	{
		FContentType = SBStrUtils.__Global.EmptyString;
		FVersion = SBStrUtils.__Global.EmptyString;
	}

	public override void Destroy()
	{
		TElCardDavSupportedAddressData Self = this;
		SBUtils.__Global.ReleaseString(ref Self.FContentType);
		SBUtils.__Global.ReleaseString(ref Self.FVersion);
		base.Destroy();
	}

	public string ContentType
	{
		get { return this.FContentType; }
	}

	public string Version
	{
		get { return this.FVersion; }
	}
}

/// <summary>
/// Owns the TElCardDavSupportedAddressData objects stored in FSupportedAddressData and frees them
/// in Destroy.
/// </summary>
public class TElCardDavAddressBookInfo : TSBDisposableBase
{
	//  Address book features
	//  ---------------------
	protected internal string FDescription;
	// DAV:addressbook-description Property
	// CARDDAV:supported-address-data Property
	protected internal System.Collections.ArrayList FSupportedAddressData;
	// CARDDAV:max-resource-size Property
	protected internal int FMaxResourceSize;

	protected internal int GetSupportedAddressDataCount()
	{
		return FSupportedAddressData.Count;
	}

	protected internal TElCardDavSupportedAddressData GetSupportedAddressData(int Index)
	{
        return FSupportedAddressData[Index] as TElCardDavSupportedAddressData;
	}

	public  TElCardDavAddressBookInfo() 
	{
		FDescription = SBStrUtils.__Global.EmptyString;
		// Stays 0 unless set by code with access to the protected internal field.
		FMaxResourceSize = 0;
        FSupportedAddressData = new System.Collections.ArrayList();
	}

	/// <summary>
	/// Each stored item is freed before the ArrayList that holds it, so no item outlives its owner.
	/// </summary>
	public override void Destroy()
	{
		int i;
		//  Destroys all of the supported address data objects in the collection
		int stop = FSupportedAddressData.Count - 1;
		i = 0;
        if (i <= stop)
        {
            stop++;
            do
            {
                (FSupportedAddressData[i] as TElCardDavSupportedAddressData).Free();
                i++;
            }
            while (i != stop);
        }
        object temp = FSupportedAddressData;
        SBUtils.__Global.FreeAndNil(ref temp);
        FSupportedAddressData = (System.Collections.ArrayList)temp;
		SBUtils.__Global.ReleaseString(ref FDescription);
		base.Destroy();
	}

    public string Description
	{
		get { return this.FDescription; }
	}

	public int SupportedAddressDataCount
	{
		get { return GetSupportedAddressDataCount(); }
	}

    /// <summary>
    /// Read-only indexer named SupportedAddressData. An index outside 0 to
    /// SupportedAddressDataCount-1 makes the ArrayList throw ArgumentOutOfRangeException.
    /// </summary>
    [System.Runtime.CompilerServices.IndexerName("SupportedAddressData")]
    public TElCardDavSupportedAddressData this[int Index]
	{
		get { return GetSupportedAddressData(Index); }
	}

	public int MaxResourceSize
	{
		get { return this.FMaxResourceSize; }
	}
}

/// <summary>
/// The constructor sets nothing, so Resp starts as null and the integer field starts at 0.
/// </summary>
internal class TElCardDavReportContext
{
	public TElWebDAVMultistatusResponse Resp;
	public int P;

	public TElCardDavReportContext() 
	{
	}
}
}

namespace SBHTTPSWebDAVClient
{
	/// <summary>
	/// Declares no members; Unit below inherits this empty class.
	/// </summary>
	public class __Global
	{
	}

	public class Unit : __Global
	{
	}
}
