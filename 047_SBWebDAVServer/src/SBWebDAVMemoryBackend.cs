/*
 * Keeps WebDAV principals (users and groups) in memory and parses CalDAV query filters and report
 * requests from XML. Principals live in three collections: a list that owns them, a map keyed by
 * URL and a map keyed by display name. AddPrincipal and the removals keep all three in step under
 * one read/write lock that every public query also takes. AddPrincipal derives each principal's
 * URL, contact address and address-book and calendar homes from the configurable prefixes. The
 * filter classes load recursively: a comp-filter builds child comp-filter and prop-filter objects,
 * a prop-filter builds param-filters, and each parent frees its children in Destroy. The extended
 * request records a report's element name and, for multiget reports, the hrefs it lists.
 */
using System;
using SBSharedResource;
using System.Collections;
using SBDictionary;
using SBStringList;
using SBWebDAVCommon;
using SBXMLDefs;
using SBStrUtils;
using SBUtils;

namespace SBWebDAVServer
{
  /// <summary>
  /// Every public operation takes FMtx, as a reader for lookups and as a writer for add and remove,
  /// and releases it in a finally block so an exception cannot leave the lock held.
  /// </summary>
  public class TElWebDAVPrincipalMemoryBackend : TElWebDAVPrincipalBackend
  {
    /// <summary>
    /// Put in front of a principal URL to form its contact address and its address-book home.
    /// </summary>
    protected internal string FCardDAVPrefix;
    /// <summary>
    /// Put in front of a principal URL to form its calendar home.
    /// </summary>
    protected internal string FCalDAVPrefix;
    /// <summary>
    /// Appended after the CardDAV prefix and principal URL to form Principal.Address.
    /// </summary>
    protected internal string FContactFileName;
    /// <summary>
    /// Owns the principals: Destroy frees every entry, and EnumPrincipals and GetGroupMemberSet
    /// scan it in insertion order.
    /// </summary>
    protected internal System.Collections.ArrayList FList;
    /// <summary>
    /// Keyed by the URL from GetPrincipalURL, including its trailing slash.
    /// </summary>
    protected internal TElDictionary FByURLMap;
    /// <summary>
    /// Keyed by DisplayName as it was when the principal was added, so a later change to
    /// DisplayName stops removal from finding the key.
    /// </summary>
    protected internal TElDictionary FByNameMap;
    protected internal TElSharedResource FMtx;
    /// <summary>
    /// Also reported by GetPrincipalCollectionSet.
    /// </summary>
    protected internal string FPrincipalBaseURL;
    protected internal string FGroupBaseURL;

    /// <summary>
    /// Picks the group or user base from IsGroup and appends the username, so a group and a user
    /// with the same username get different URLs.
    /// </summary>
    protected internal string GetPrincipalURL(TElWebDAVPrincipal Principal)
    {
      string result;
      if (Principal.IsGroup)
      {
        result = SBWebDAVCommon.__Global.URLConcat(FGroupBaseURL, Principal.Username);
      }
      else
      {
        result = SBWebDAVCommon.__Global.URLConcat(FPrincipalBaseURL, Principal.Username);
      }
      // The trailing slash is part of the key stored in FByURLMap, so callers of PrincipalExists
      // and the Find methods must pass it too.
      result = result + "/";
      return result;
    }

    /// <summary>
    /// The defaults below apply to principals added later; AddPrincipal computes each URL and home
    /// set once and stores it.
    /// </summary>
    public TElWebDAVPrincipalMemoryBackend(): base()
    {
      FMtx = new TElSharedResource();
      FList = new System.Collections.ArrayList();
      FByURLMap = new TElDictionary();
      FByNameMap = new TElDictionary();
      FCardDAVPrefix = "/carddav/";
      FCalDAVPrefix = "/caldav/";
      FPrincipalBaseURL = "/users/";
      FGroupBaseURL = "/groups/";
      FContactFileName = "contacts.vcf";
    }

    /// <summary>
    /// Frees every principal still in FList, so references a caller obtained earlier from the Find
    /// methods are invalid afterwards.
    /// </summary>
    public override void  Destroy()
    {
      int i;
      int stop;
      // Counted loop: stop becomes the item count, and the body is skipped entirely when the list
      // is empty.
      stop = FList.Count - 1;
      i = 0;
      if (i <= stop)
      {
        stop++;
        do
        {
          ((TElWebDAVPrincipal) FList[i]).Free();
          i++;
        }
        while (i != stop);
      }
      object TempObj = FByURLMap;
      SBUtils.__Global.FreeAndNil(ref TempObj);
      FByURLMap = (TElDictionary) TempObj;
      TempObj = FByNameMap;
      SBUtils.__Global.FreeAndNil(ref TempObj);
      FByNameMap = (TElDictionary) TempObj;
      SBUtils.__Global.ReleaseString(ref FPrincipalBaseURL);
      SBUtils.__Global.ReleaseString(ref FGroupBaseURL);
      SBUtils.__Global.ReleaseString(ref FCardDAVPrefix);
      SBUtils.__Global.ReleaseString(ref FCalDAVPrefix);
      SBUtils.__Global.ReleaseString(ref FContactFileName);
      base.Destroy();
    }

    /// <summary>
    /// BeginRead, BeginWrite and Done let a caller hold the lock across several calls; each Begin
    /// call needs a matching Done.
    /// </summary>
    public override void  BeginRead()
    {
      FMtx.WaitToRead();
    }

    public override void BeginWrite()
    {
      FMtx.WaitToWrite();
    }

    public override void Done()
    {
      FMtx.Done();
    }

    /// <summary>
    /// Returns -1 if the URL is already taken, otherwise the principal's index in FList. The casts
    /// below require a TElWebDAVInMemoryPrincipal; any other type makes the C# cast throw, and the
    /// lock is still released by finally.
    /// </summary>
    public override long AddPrincipal(TElWebDAVPrincipal Principal)
    {
      // var
      string Entry;
      object Ptr = null;
      long result;
      FMtx.WaitToWrite();
      try {
        // The key is computed before anything is changed, so a rejected duplicate leaves the
        // principal untouched.
        Entry = GetPrincipalURL(Principal);
        // Returning inside the try still runs the finally block and releases the write lock.
        if (FByURLMap.TryGetValue(Entry, ref Ptr))
        {
          result = -1;
          return result;
        }
        Principal.URL = Entry;
        // Address is CardDAV prefix, then principal URL, then contact file name; the two home sets
        // below are built the same way with "addressbooks/" and "calendars/".
        Principal.Address = SBWebDAVCommon.__Global.URLConcat(SBWebDAVCommon.__Global.URLConcat(FCardDAVPrefix, Entry), FContactFileName);
        ((TElWebDAVInMemoryPrincipal)Principal).AddressBookHomeSet.Add(SBWebDAVCommon.__Global.URLConcat(SBWebDAVCommon.__Global.URLConcat(FCardDAVPrefix, Entry), "addressbooks/"));
        ((TElWebDAVInMemoryPrincipal)Principal).CalendarHomeSet.Add(SBWebDAVCommon.__Global.URLConcat(SBWebDAVCommon.__Global.URLConcat(FCalDAVPrefix, Entry), "calendars/"));
        // An empty display name is replaced before indexing, because FByNameMap is keyed on it.
        if (String.IsNullOrEmpty(Principal.DisplayName))
        {
          Principal.DisplayName = Principal.Username;
        }
        FByURLMap.Add(Principal.URL, Principal);
        FByNameMap.Add(Principal.DisplayName, Principal);
        // ArrayList.Add returns the index of the new element, which becomes the result.
        result = FList.Add(Principal);
      }
      finally {
        FMtx.Done();
      }
      return result;
    }

    /// <summary>
    /// Removes by the principal's stored URL and DisplayName. The &amp;&amp; stops at the first
    /// failed removal, and the list entry is removed only when both succeed. The principal is not
    /// freed here, so the caller owns it afterwards.
    /// </summary>
    public override bool RemovePrincipal(TElWebDAVPrincipal Principal)
    {
      FMtx.WaitToWrite();
      try {
        bool result = FByURLMap.Remove(Principal.URL) && FByNameMap.Remove(Principal.DisplayName);
        if (result)
        {
          FList.Remove(Principal); 
        }

        return result;
      }
      finally {
        FMtx.Done();
      }
    }

    /// <summary>
    /// Finds the principal by URL and removes it from all three collections; false only when the
    /// URL is unknown. The removed principal is no longer freed by Destroy.
    /// </summary>
    public override bool RemovePrincipal(string URL)
    {
      // var
      object Ptr = null;
      TElWebDAVPrincipal Principal;
      bool result;
      FMtx.WaitToWrite();
      try {
        if (!FByURLMap.TryGetValue(URL, ref Ptr))
        {
          result = false;
          return result;
        }
        Principal = Ptr as TElWebDAVPrincipal;
        FByURLMap.Remove(URL);
        FByNameMap.Remove(Principal.DisplayName);
        FList.Remove(Principal);
        result = true;
        return result;
      }
      finally {
        FMtx.Done();
      }
    }

    /// <summary>
    /// Exact key match, so "/users/alice" without the trailing slash is not found.
    /// </summary>
    public override bool PrincipalExists(string URL)
    {
      FMtx.WaitToRead();
      try {
        return  !(FByURLMap.GetItem(URL) == null);
      }
      finally {
        FMtx.Done();
      }
    }

    public override TElWebDAVPrincipal FindPrincipalByURL(string URL)
    {
      FMtx.WaitToRead();
      try {
        return FByURLMap.GetItem(URL) as TElWebDAVPrincipal;
      }
      finally {
        FMtx.Done();
      }
    }

    public override TElWebDAVPrincipal FindPrincipalByName(string Name)
    {
      FMtx.WaitToRead();
      try {
        return FByNameMap.GetItem(Name) as TElWebDAVPrincipal;
      }
      finally {
        FMtx.Done();
      }
    }

    /// <summary>
    /// False when the URL is unknown or is not a group. Otherwise scans every principal in order
    /// and appends the URL of each one whose MemberOf accepts the group URL; returns true even when
    /// no member matches. List is appended to, not cleared.
    /// </summary>
    public override bool GetGroupMemberSet(string URL, TElStringList List)
    {
      // var
      int i;
      TElWebDAVPrincipal Principal;
      TElWebDAVPrincipal Member;
      bool result = false;
      FMtx.WaitToRead();
      try {
        // Test if the principal is a group.
        Principal = FindPrincipalByURL(URL);
        if (Principal == null || !Principal.IsGroup)
        {
          return result;
        }

        // Collect the entries.
        int stop = FList.Count - 1;
        i = 0;
        if (i <= stop)
        {
          stop++;
          do
          {
            Member = FList[i] as TElWebDAVPrincipal;
            if (Member.MemberOf(Principal.URL))
            {
              List.Add(Member.URL);
            }
            i++;
          }
          while (i != stop);
        }
        result = true;
        return result;
      }
      finally {
        FMtx.Done();
      }
    }

    /// <summary>
    /// Copies the principal's Groups entries in order; true for any known principal, including one
    /// with no groups.
    /// </summary>
    public override bool GetGroupMembership(string URL, TElStringList List)
    {
      // var
      int i;
      TElWebDAVPrincipal Principal;
      bool result = false;
      FMtx.WaitToRead();
      try {
        Principal = FindPrincipalByURL(URL);
        if (Principal == null)
        {
          return result;
        }

        int stop = Principal.Groups.Count - 1;
        i = 0;
        if (i <= stop)
        {
          stop++;
          do
          {
            List.Add(Principal.Groups[i]);
            i++;
          }
          while (i != stop);
        }
        result = true;
        return result;
      }
      finally {
        FMtx.Done();
      }
    }

    /// <summary>
    /// The URL argument is ignored: both base URLs are always appended and the result is always
    /// true.
    /// </summary>
    public override bool GetPrincipalCollectionSet(string URL, TElStringList List)
    {
      FMtx.WaitToRead();
      try {
        List.Add(FPrincipalBaseURL);
        List.Add(FGroupBaseURL);
        return true;
      }
      finally {
        FMtx.Done();
      }
    }

    /// <summary>
    /// Only TElWebDAVInMemoryPrincipal carries home sets, which AddPrincipal fills; any other type,
    /// or an unknown URL, gives false.
    /// </summary>
    public override bool GetPrincipalAddressBookHomeSet(string URL, TElStringList List)
    {
      // var
      int i;
      TElWebDAVPrincipal Principal;
      TElWebDAVInMemoryPrincipal MPrincipal;
      bool result = false;
      FMtx.WaitToRead();
      try {
        Principal = FindPrincipalByURL(URL);
        if (Principal == null || !(Principal is TElWebDAVInMemoryPrincipal))
        {
          return result;
        }

        MPrincipal = Principal as TElWebDAVInMemoryPrincipal;
        int stop = MPrincipal.AddressBookHomeSet.Count - 1;
        i = 0;
        if (i <= stop)
        {
          stop++;
          do
          {
            List.Add(MPrincipal.AddressBookHomeSet[i]);
            i++;
          }
          while (i != stop);
        }
        result = true;
        return result;
      }
      finally {
        FMtx.Done();
      }
    }

    /// <summary>
    /// Same pattern as the address-book lookup, over CalendarHomeSet.
    /// </summary>
    public override bool GetPrincipalCalendarHomeSet(string URL, TElStringList List)
    {
      // var
      int i;
      TElWebDAVPrincipal Principal;
      TElWebDAVInMemoryPrincipal MPrincipal;
      bool result = false;
      FMtx.WaitToRead();
      try {
        Principal = FindPrincipalByURL(URL);
        if (Principal == null || !(Principal is TElWebDAVInMemoryPrincipal))
        {
          return result;
        }

        MPrincipal = Principal as TElWebDAVInMemoryPrincipal;
        int stop = MPrincipal.CalendarHomeSet.Count - 1;
        i = 0;
        if (i <= stop)
        {
          stop++;
          do
          {
            List.Add(MPrincipal.CalendarHomeSet[i]);
            i++;
          }
          while (i != stop);
        }
        result = true;
        return result;
      }
      finally {
        FMtx.Done();
      }
    }

    /// <summary>
    /// Prefix match on stored URLs. With the default bases, passing "/users/" lists users but not
    /// groups. Always returns true.
    /// </summary>
    public override bool EnumPrincipals(string URL, TElStringList List)
    {
      FMtx.WaitToRead();
      try {
        // var
        TElWebDAVPrincipal Principal;
        int i;
        int stop = FList.Count - 1;
        i = 0;
        if (i <= stop)
        {
          stop++;
          do
          {
            Principal = FList[i] as TElWebDAVPrincipal;
            if (SBStrUtils.__Global.StringStartsWith(Principal.URL, URL))
            {
              List.Add(Principal.URL);
            }
            i++;
          }
          while (i != stop);
        }
        return true;
      }
      finally {
        FMtx.Done();
      }
    }

    /// <summary>
    /// Changing this or the other prefixes below does not rewrite stored principal URLs. After
    /// changing PrincipalBaseURL, GetPrincipalCollectionSet reports the new base while existing
    /// principals keep the old one.
    /// </summary>
    public string CardDAVPrefix
    {
      get { return FCardDAVPrefix; }
      set { FCardDAVPrefix = value; }
    }

    public string CalDAVPrefix
    {
      get { return FCalDAVPrefix; }
      set { FCalDAVPrefix = value; }
    }

    public string PrincipalBaseURL
    {
      get { return FPrincipalBaseURL; }
      set { FPrincipalBaseURL = value; }
    }

    public string GroupBaseURL
    {
      get { return FGroupBaseURL; }
      set { FGroupBaseURL = value; }
    }

    public string ContactFileName
    {
      get { return FContactFileName; }
      set { FContactFileName = value; }
    }
    public override TElWebDAVPrincipalBackend.MetaClass GetMetaClass() { return TElWebDAVPrincipalMemoryBackend.MetaClass.fInstance; }

    public new class MetaClass : TElWebDAVPrincipalBackend.MetaClass
    {
      internal static readonly MetaClass fInstance = new MetaClass();
      public MetaClass() { }

      public static MetaClass Instance { get { return fInstance; } }
      public override Type ActualType { get { return typeof(TElWebDAVPrincipalMemoryBackend); } }

      public override object @new()
      {
        return new TElWebDAVPrincipalMemoryBackend();
      }
    }
  }

  /// <summary>
  /// A text-match filter whose element is looked up in the CalDAV namespace rather than the base
  /// class default.
  /// </summary>
  public class TElCalDavTextMatchFilter : TElWebDAVTextMatchFilter
  {
    /// <summary>
    /// These assignments run after the base constructor, so these values replace any the base set.
    /// </summary>
    public TElCalDavTextMatchFilter(TElWebDAVFilter Parent) : base(Parent)
    {
      FCollation = default(TSBWebDAVFilterTextMatchCollation);
      FNS = "urn:ietf:params:xml:ns:caldav";
    }

    public override void Destroy()
    {
      base.Destroy();
    }
    public override TElWebDAVFilter.MetaClass GetMetaClass() { return TElCalDavTextMatchFilter.MetaClass.fInstance; }

    public new class MetaClass : TElWebDAVTextMatchFilter.MetaClass
    {
      internal static readonly MetaClass fInstance = new MetaClass();
      public MetaClass() { }

      public static MetaClass Instance { get { return fInstance; } }
      public override Type ActualType { get { return typeof(TElCalDavTextMatchFilter); } }

      public override object @new(TElWebDAVFilter Parent)
      {
        return new TElCalDavTextMatchFilter(Parent);
      }
    }
  }

  /// <summary>
  /// Holds one param-filter: either an is-not-defined marker or an optional text-match test on the
  /// parameter named by FName.
  /// </summary>
  public class TElCalDavParamFilter : TElWebDAVFilter
  {

    private bool FIsNotDefined;
    private TElCalDavTextMatchFilter FTextMatch;

    /// <summary>
    /// True when the element had neither is-not-defined nor text-match, so the filter tests only
    /// that the parameter exists.
    /// </summary>
    protected internal override bool IsEmpty()
    {
      return !FIsNotDefined && FTextMatch == null;
    }

    public TElCalDavParamFilter(TElWebDAVFilter Parent) : base(Parent)
    {
      FIsNotDefined = false;
    }

    public override void Destroy()
    {
      if (FTextMatch != null)
      {
        object TempObj = FTextMatch;
        SBUtils.__Global.FreeAndNil(ref TempObj);
        FTextMatch = (TElCalDavTextMatchFilter)TempObj;
      }
      base.Destroy();
    }

    /// <summary>
    /// The element's own name is not checked, unlike prop-filter and comp-filter. A missing name
    /// attribute fails. Otherwise is-not-defined wins over text-match, and the load succeeds with
    /// neither present.
    /// </summary>
    public override bool LoadFromXML(SBXMLCore.TElXMLDOMElement Element)
    {
      bool result = false;

      SBXMLCore.TElXMLDOMAttr Attr = Element.GetAttributeNode("name");
      if (Attr != null)
      {
        FName = Attr.Value;
      }
      else
      {
        return result;
      }     

      SBXMLCore.TElXMLDOMElement SubElement = 
        SBXMLUtils.__Global.FindChildElement(Element, "is-not-defined", "urn:ietf:params:xml:ns:caldav", "");

      if (SubElement != null)
      {
        FIsNotDefined = true;
      }
      else
      {
        SubElement = SBXMLUtils.__Global.FindChildElement(Element, "text-match", "urn:ietf:params:xml:ns:caldav", "");

        if (SubElement != null)
        {
          // The filter is stored before loading, so a failed load still leaves it in FTextMatch,
          // where Destroy frees it.
          FTextMatch = new TElCalDavTextMatchFilter(this);
          if (!FTextMatch.LoadFromXML(SubElement))
          {
            return result;
          }
        }
      }
      
      return true;
    }

    public bool IsNotDefined
    {
      get { return FIsNotDefined; }
    }

    public TElCalDavTextMatchFilter TextMatch
    {
      get { return FTextMatch; }
    }
    public override TElWebDAVFilter.MetaClass GetMetaClass() { return TElCalDavParamFilter.MetaClass.fInstance; }

    public new class MetaClass : TElWebDAVFilter.MetaClass
    {
      internal static readonly MetaClass fInstance = new MetaClass();
      public MetaClass() { }

      public static MetaClass Instance { get { return fInstance; } }
      public override Type ActualType { get { return typeof(TElCalDavParamFilter); } }

      public override object @new(TElWebDAVFilter Parent)
      {
        return new TElCalDavParamFilter(Parent);
      }
    }
  }

  /// <summary>
  /// Holds the start and end of a CalDAV time-range element, with open bounds filled in.
  /// </summary>
  public class TElWebDAVTimeRangeBase: TSBDisposableBase
  {
    protected internal string FNS;
    protected internal DateTime FStart;
    protected internal DateTime FEnd;

    public TElWebDAVTimeRangeBase()
    {
      FNS = "urn:ietf:params:xml:ns:caldav";
    }

    public override void Destroy()
    {
      SBUtils.__Global.ReleaseString(ref FNS);
      base.Destroy();
    }

    /// <summary>
    /// A missing start becomes EmptyDateTime and a missing end becomes MaxDateTime. The result is
    /// false only when both stored bounds equal EmptyDateTime.
    /// </summary>
    public bool LoadFromXML(SBXMLCore.TElXMLDOMElement Element)
    {
      // Retrieve start.
      SBXMLCore.TElXMLDOMAttr Attr = Element.GetAttributeNode("start");
      if (Attr != null)
      {
        FStart = SBWebDAVCommon.__Global.CalDAVTimeToDateTime(Attr.Value);
      }
      else
      {
        FStart = SBUtils.__Global.EmptyDateTime();
      }
      // Retrieve end.
      Attr = Element.GetAttributeNode("end");
      if (Attr != null)
      {
        FEnd = SBWebDAVCommon.__Global.CalDAVTimeToDateTime(Attr.Value);
      }
      else
      {
        FEnd = SBWebDAVCommon.__Global.MaxDateTime();
      }
      return !SBUtils.__Global.DateTimeEquals(SBUtils.__Global.EmptyDateTime(), FStart) || !SBUtils.__Global.DateTimeEquals(SBUtils.__Global.EmptyDateTime(), FEnd);
    }

    public DateTime Start
    {
      get { return FStart; }
    }

    public DateTime End_
    {
      get { return FEnd; }
    }

  }

  /// <summary>
  /// Concrete time range used by prop-filter and comp-filter; it adds nothing to the base class.
  /// </summary>
  public class TElWebDAVTimeRange : TElWebDAVTimeRangeBase
  {
    public TElWebDAVTimeRange() : base()
    {

    }

  }

  /// <summary>
  /// Holds one CalDAV prop-filter: is-not-defined, or one time-range or text-match test, plus any
  /// number of param-filters.
  /// </summary>
  public class TElCalDavPropFilter : TElWebDAVFilter
  {
    private ArrayList FSubFilters;
    private bool FIsNotDefined;
    private TElWebDAVTimeRange FTimeRange;
    private TElCalDavTextMatchFilter FTextMatch;

    /// <summary>
    /// True only when no test at all was loaded, which leaves just the property-name match.
    /// </summary>
    protected internal override bool IsEmpty()
    {
      return !FIsNotDefined && FSubFilters.Count == 0 && FTimeRange == null && FTextMatch == null;
    }
    
    public TElCalDavPropFilter(TElWebDAVFilter Parent) : base(Parent)
    {
      FSubFilters = new ArrayList();
      FIsNotDefined = false;
    }

    /// <summary>
    /// Frees each param-filter, then the optional time range and text match, then the list that
    /// held the param-filters.
    /// </summary>
    public override void Destroy()
    {
      int i;
      int stop;
      stop = FSubFilters.Count - 1;
      i = 0;
      if (i <= stop)
      {
        stop++;
        do
        {
          ((TElWebDAVFilter)FSubFilters[i]).Free();
          i++;
        } while (i != stop);
      }

      if (FTimeRange != null)
      {
        object TempObj = FTimeRange;
        SBUtils.__Global.FreeAndNil(ref TempObj);
        FTimeRange = (TElWebDAVTimeRange)TempObj;
      }
      if (FTextMatch != null)
      {
        object TempObj = FTextMatch;
        SBUtils.__Global.FreeAndNil(ref TempObj);
        FTextMatch = (TElCalDavTextMatchFilter)TempObj;
      }
      object TempObj2 = FSubFilters;
      SBUtils.__Global.FreeAndNil(ref TempObj2);
      FSubFilters = (ArrayList)TempObj2;
      base.Destroy();
    }

    /// <summary>
    /// Both the local name and the CalDAV namespace must match, and a name attribute is required.
    /// When is-not-defined is present, no other child is read or checked.
    /// </summary>
    public override bool LoadFromXML(SBXMLCore.TElXMLDOMElement Element)
    {
      // var
      SBXMLCore.TElXMLDOMAttr Attr;
      SBXMLCore.TElXMLDOMNode TmpNode;
      TElCalDavParamFilter SubPFilter;

      bool result = false;

      if (!SBStrUtils.__Global.StringEquals(Element.LocalName, "prop-filter") || !SBStrUtils.__Global.StringEquals(Element.NamespaceURI, "urn:ietf:params:xml:ns:caldav"))
      {
        return result;
      }

      Attr = Element.GetAttributeNode("name");
      if (Attr != null)
      {
        FName = Attr.Value;
      }
      else
      {
        return result;
      }
      
      if (SBXMLUtils.__Global.FindChildElement(Element, "is-not-defined", "urn:ietf:params:xml:ns:caldav", "") != null)
      {
        FIsNotDefined = true;
      }
      else
      {
        // Time-range is preferred: when it is present, a text-match child is not loaded, yet the
        // scan below still accepts it.
        TmpNode = SBXMLUtils.__Global.FindChildElement(Element, "time-range", "urn:ietf:params:xml:ns:caldav", "");
        if (TmpNode != null)
        {
          FTimeRange = new TElWebDAVTimeRange();
          if (!FTimeRange.LoadFromXML(TmpNode as SBXMLCore.TElXMLDOMElement))
          {
            return result;
          }
        }
        else
        {
          TmpNode = SBXMLUtils.__Global.FindChildElement(Element, "text-match", "urn:ietf:params:xml:ns:caldav", "");
          if (TmpNode != null)
          {
            FTextMatch = new TElCalDavTextMatchFilter(this);
            if (!FTextMatch.LoadFromXML(TmpNode as SBXMLCore.TElXMLDOMElement))
            {
              return result;
            }
          }
        }

        // The scan reads children in document order. Time-range and text-match were handled above
        // and are passed over here.
        TmpNode = Element.FirstChild;
        while (TmpNode != null)
        {
          if (TmpNode is SBXMLCore.TElXMLDOMElement)
          {
            // Any element child other than a CalDAV param-filter, time-range or text-match makes
            // the whole load fail.
            if (SBStrUtils.__Global.StringEquals(TmpNode.NamespaceURI, "urn:ietf:params:xml:ns:caldav") && SBStrUtils.__Global.StringEquals(TmpNode.LocalName, "param-filter"))
            {
              SubPFilter = new TElCalDavParamFilter(this);
              if (!SubPFilter.LoadFromXML(TmpNode as SBXMLCore.TElXMLDOMElement))
              {
                return result;
              }
              // Added only after a successful load, so FSubFilters holds only fully loaded
              // param-filters.
              FSubFilters.Add(SubPFilter);
            }
            else if (!(SBStrUtils.__Global.StringEquals(TmpNode.NamespaceURI, "urn:ietf:params:xml:ns:caldav") && (SBStrUtils.__Global.StringEquals(TmpNode.LocalName, "time-range") || SBStrUtils.__Global.StringEquals(TmpNode.LocalName, "text-match"))))
            {
              return result;
            }
          }
          TmpNode = TmpNode.NextSibling;
        }
      }
      return true;
    }

    public ArrayList SubFilters
    {
      get { return FSubFilters; }
    }

    public bool IsNotDefined
    {
      get { return FIsNotDefined; }
    }

    public TElWebDAVTimeRange TimeRange
    {
      get { return FTimeRange; }
    }

    public TElCalDavTextMatchFilter TextMatch
    {
      get { return FTextMatch; }
    }
    public override TElWebDAVFilter.MetaClass GetMetaClass() { return TElCalDavPropFilter.MetaClass.fInstance; }

    public new class MetaClass : TElWebDAVFilter.MetaClass
    {
      internal static readonly MetaClass fInstance = new MetaClass();
      public MetaClass() { }

      public static MetaClass Instance { get { return fInstance; } }
      public override Type ActualType { get { return typeof(TElCalDavPropFilter); } }

      public override object @new(TElWebDAVFilter Parent)
      {
        return new TElCalDavPropFilter(Parent);
      }
    }
  }

  /// <summary>
  /// Holds one CalDAV comp-filter, with nested comp-filters and prop-filters as children. For
  /// example, a VCALENDAR comp-filter containing a VEVENT comp-filter with a time-range loads as
  /// one child TElCalDAVCompFilter whose TimeRange is set.
  /// </summary>
  public class TElCalDAVCompFilter : TElWebDAVFilter
  {
    private ArrayList FSubFilters;
    private bool FIsNotDefined;
    private TElWebDAVTimeRange FTimeRange;

    /// <summary>
    /// Unlike prop-filter, there is no text-match here, so emptiness depends only on
    /// is-not-defined, children and time range.
    /// </summary>
    protected internal override bool IsEmpty()
    {
      return !FIsNotDefined && FSubFilters.Count == 0 && FTimeRange == null;
    }

    public TElCalDAVCompFilter(TElWebDAVFilter Parent) : base(Parent)
    {
      FSubFilters = new ArrayList();
      FIsNotDefined = false;
    }

    public override void Destroy()
    {
      int i;
      int stop;
      stop = FSubFilters.Count - 1;
      i = 0;
      if (i <= stop)
      {
        stop++;
        do
        {
          ((TElWebDAVFilter)FSubFilters[i]).Free();
          i++;
        } while (i != stop);
      }

      object TempObj = FSubFilters;
      SBUtils.__Global.FreeAndNil(ref TempObj);
      FSubFilters = (ArrayList)TempObj;
      base.Destroy();
    }

    /// <summary>
    /// Only the local name is checked for this element itself, but every element child must be in
    /// the CalDAV namespace. A text-match or any unknown child fails the load.
    /// </summary>
    public override bool LoadFromXML(SBXMLCore.TElXMLDOMElement Element)
    {
      // var
      SBXMLCore.TElXMLDOMAttr Attr;
      SBXMLCore.TElXMLDOMNode TmpNode;
      TElWebDAVFilter SubFilter = null;

      bool result = false;

      if (!SBStrUtils.__Global.StringEquals(Element.LocalName, "comp-filter"))
      {
        return result;
      }

      Attr = Element.GetAttributeNode("name");
      if (Attr != null)
      {
        FName = Attr.Value;
      }
      else
      {
        return result;
      }

      if (SBXMLUtils.__Global.FindChildElement(Element, "is-not-defined", "urn:ietf:params:xml:ns:caldav", "") != null)
      {
        FIsNotDefined = true;
      }
      else
      {
        TmpNode = SBXMLUtils.__Global.FindChildElement(Element, "time-range", "urn:ietf:params:xml:ns:caldav", "");
        if (TmpNode != null)
        {
          FTimeRange = new TElWebDAVTimeRange();
          if (!FTimeRange.LoadFromXML(TmpNode as SBXMLCore.TElXMLDOMElement))
          {
            return result;
          }
        }

        // Recursion happens here: each nested comp-filter runs this same method on its own
        // subtree, with this object as Parent.
        TmpNode = Element.FirstChild;
        while (TmpNode != null)
        {
          if (TmpNode is SBXMLCore.TElXMLDOMElement)
          {
            if (!SBStrUtils.__Global.StringEquals(TmpNode.NamespaceURI, "urn:ietf:params:xml:ns:caldav"))
            {
              return result;
            }

            if (SBStrUtils.__Global.StringEquals(TmpNode.LocalName, "prop-filter"))
            {
              SubFilter = new TElCalDavPropFilter(this);
            }
            else if (SBStrUtils.__Global.StringEquals(TmpNode.LocalName, "comp-filter"))
            {
              SubFilter = new TElCalDAVCompFilter(this);
            }
            else if (SBStrUtils.__Global.StringEquals(TmpNode.LocalName, "time-range"))
            {
              // Continue skips the advance at the end of the loop, so the node has to be advanced
              // here first.
              TmpNode = TmpNode.NextSibling;
              continue;
            }
            else 
            {
              return result;
            }

            // SubFilter is always set by one of the two filter branches when control gets here;
            // the other branches continue or return.
            if (!SubFilter.LoadFromXML(TmpNode as SBXMLCore.TElXMLDOMElement))
            {
              return result;
            }
            FSubFilters.Add(SubFilter);
          }
          TmpNode = TmpNode.NextSibling;
        }
      }
      return true;
    }

    public ArrayList SubFilters
    {
      get { return FSubFilters; }
    }

    public bool IsNotDefined
    {
      get { return FIsNotDefined; }
    }

    public TElWebDAVTimeRange TimeRange
    {
      get { return FTimeRange; }
    }
    public override TElWebDAVFilter.MetaClass GetMetaClass() { return TElCalDAVCompFilter.MetaClass.fInstance; }

    public new class MetaClass : TElWebDAVFilter.MetaClass
    {
      internal static readonly MetaClass fInstance = new MetaClass();
      public MetaClass() { }

      public static MetaClass Instance { get { return fInstance; } }
      public override Type ActualType { get { return typeof(TElCalDAVCompFilter); } }

      public override object @new(TElWebDAVFilter Parent)
      {
        return new TElCalDAVCompFilter(Parent);
      }
    }
  }

  /// <summary>
  /// Records what a REPORT request asks for: the element's local name and, for multiget reports,
  /// the listed hrefs. AllProp and EvaluationResult are set by other code through their properties;
  /// LoadFromXML does not touch them.
  /// </summary>
  public class TElWebDAVExtendedRequest : TSBDisposableBase
  {
    protected internal string FReportName;
    protected internal TElStringList FHrefs;
    protected internal bool FAllProp;
    protected internal bool FEvaluationResult;

    public TElWebDAVExtendedRequest()
    {
      FReportName = SBStrUtils.__Global.EmptyString;
      FHrefs = new TElStringList();
      FAllProp = false;
    }

    public override void Destroy()
    {
      SBUtils.__Global.ReleaseString(ref FReportName);
      object TempObj = FHrefs;
      SBUtils.__Global.FreeAndNil(ref TempObj);
      FHrefs = (TElStringList)TempObj;
      base.Destroy();
    }

    /// <summary>
    /// False only for a null element; otherwise true even when no href is found. Hrefs are
    /// appended, so loading twice adds them twice.
    /// </summary>
    public virtual bool LoadFromXML(SBXMLCore.TElXMLDOMElement Element)
    {
      // var
      SBXMLCore.TElXMLNamespaceMap NSMap = null;
      SBXMLCore.TElXMLNodeSet NodeSet = null;
      SBXMLCore.TElXMLDOMElement SubElement;
      int i;    

      if (Element == null)
      {
        bool result = false;
        return result;
      }

      // For example, "calendar-multiget" or "addressbook-multiget" collects hrefs, while
      // "calendar-query" stores only the name.
      FReportName = Element.LocalName;
      if (SBStrUtils.__Global.StringEndsWith(FReportName, "-multiget"))
      {
        try
        {
          NSMap = new SBXMLCore.TElXMLNamespaceMap();
          // The prefix D is bound to "DAV:" so that the relative path below selects direct href
          // children in that namespace.
          NSMap.AddNamespace("D", "DAV:");

          NodeSet = Element.SelectNodes("D:href", NSMap);
          if (NodeSet != null)
          {
            int stop = NodeSet.Count - 1;
            i = 0;
            if (i <= stop)
            {
              stop++;
              do
              {
                SubElement = NodeSet.get_NodeDefault(i) as SBXMLCore.TElXMLDOMElement;
                FHrefs.Add(SubElement.TextContent);
                i++;
              }
              while (i != stop);
            }
          }
        }
        finally
        {
          // The finally block frees the node set and namespace map even if reading a node throws.
          object TempObj = NodeSet;
          SBUtils.__Global.FreeAndNil(ref TempObj);
          NodeSet = (SBXMLCore.TElXMLNodeSet)TempObj;
          TempObj = NSMap;
          SBUtils.__Global.FreeAndNil(ref TempObj);
          NSMap = (SBXMLCore.TElXMLNamespaceMap)TempObj;
        }
      }

      return true;
    }

    public string ReportName
    {
      get { return FReportName; }
      set { FReportName = value; }
    }

    public TElStringList Hrefs
    {
      get { return FHrefs; }
    }

    public bool AllProp
    {
      get { return FAllProp; }
      set { FAllProp = value; }
    }

    public bool EvaluationResult
    {
      get { return FEvaluationResult; }
      set { FEvaluationResult = value; }
    }
  }

}
