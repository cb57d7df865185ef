/*
 * Supplies the computed values of WebDAV, CardDAV and CalDAV properties, and forwards TLS and
 * connection callbacks to the component's public events with the server itself as sender. Each
 * read-value handler either sets the Value string or appends child elements to Element through its
 * owner document, then reports the outcome in Success. The address-data and calendar-data handlers
 * load the stored resource, test it against the filter carried by the request object passed as
 * Param, store the outcome in that request's EvaluationResult, and only on a match write the
 * (optionally narrowed) content into Element. Calendar filters are judged by recursive descent
 * through component, property and parameter filters.
 */
using System;
using System.Collections;
using System.IO;
using SBUtils;
using SBWebDAVCommon;
using SBSSLServer;
using SBSSLCommon;
using SBCustomCertStorage;
using SBX509;
using SBXMLCore;
using SBCustomFSAdapter;
using SBStringList;
using SBVCard;
using SBStrUtils;
using SBXMLUtils;
using StrUtils = SBStrUtils.__Global;
using XMLUtils = SBXMLUtils.__Global;


namespace SBWebDAVServer
{
  /// <summary>
  /// Implements a WebDAV server component.
  /// </summary>
  public partial class TElWebDAVServer : TSBDisposableBase
  {
    /// <summary>
    /// Finds the principal for URL through the ACL principal backend; when none is found Success is
    /// false and Element is left untouched, otherwise a single DAV:href child holding the
    /// principal's address is appended and Value is not used.
    /// </summary>
    protected internal void DoPrincipalAddressReadValue(Object Sender, String URL, String NS, String Name, ref String Value,
      TElXMLDOMElement Element, ref Boolean Success)
    {
      TElWebDAVPrincipal Prin;
      TElXMLDOMDocument Doc;
      TElXMLDOMElement Node;

      Prin = ACLOptions.PrincipalBackend.FindPrincipalByURL(URL);
      if (Prin == null)
      {
        Success = false;
        return;
      }

      Doc = Element.OwnerDocument;
      // The node is created by Element's own owner document so it can be appended to Element; the
      // same pattern is used by every handler below that builds child elements.
      Node = Doc.CreateElementNS("DAV:", AppendPrefix("DAV:", "href"));
      Node.TextContent = Prin.Address;
      Element.AppendChild(Node);
      Success = true;
    }

    /// <summary>
    /// Appends three CardDAV supported-collation children in a fixed order (ascii-casemap,
    /// unicode-casemap, octet) and always reports success; the URL is not consulted.
    /// </summary>
    protected internal void DoCardSupportedCollationSetReadValue(Object Sender, String URL, String NS, String Name, ref String Value,
      TElXMLDOMElement Element, ref Boolean Success)
    {
      TElXMLDOMDocument Doc;
      TElXMLDOMElement Node;

      Doc = Element.OwnerDocument;

      Node = Doc.CreateElementNS("urn:ietf:params:xml:ns:carddav", AppendPrefix("urn:ietf:params:xml:ns:carddav", "supported-collation"));
      Node.TextContent = "i;ascii-casemap";
      Element.AppendChild(Node);

      Node = Doc.CreateElementNS("urn:ietf:params:xml:ns:carddav", AppendPrefix("urn:ietf:params:xml:ns:carddav", "supported-collation"));
      Node.TextContent = "i;unicode-casemap";
      Element.AppendChild(Node);

      Node = Doc.CreateElementNS("urn:ietf:params:xml:ns:carddav", AppendPrefix("urn:ietf:params:xml:ns:carddav", "supported-collation"));
      Node.TextContent = "i;octet";
      Element.AppendChild(Node);

      Success = true;
    }

    /// <summary>
    /// Same three collations as the CardDAV handler above, but created in the CalDAV namespace.
    /// </summary>
    protected internal void DoCalSupportedCollationSetReadValue(Object Sender, String URL, String NS, String Name, ref String Value,
      TElXMLDOMElement Element, ref Boolean Success)
    {
      TElXMLDOMDocument Doc;
      TElXMLDOMElement Node;

      Doc = Element.OwnerDocument;

      Node = Doc.CreateElementNS("urn:ietf:params:xml:ns:caldav", AppendPrefix("urn:ietf:params:xml:ns:caldav", "supported-collation"));
      Node.TextContent = "i;ascii-casemap";
      Element.AppendChild(Node);

      Node = Doc.CreateElementNS("urn:ietf:params:xml:ns:caldav", AppendPrefix("urn:ietf:params:xml:ns:caldav", "supported-collation"));
      Node.TextContent = "i;unicode-casemap";
      Element.AppendChild(Node);

      Node = Doc.CreateElementNS("urn:ietf:params:xml:ns:caldav", AppendPrefix("urn:ietf:params:xml:ns:caldav", "supported-collation"));
      Node.TextContent = "i;octet";
      Element.AppendChild(Node);

      Success = true;
    }

    /// <summary>
    /// Param must be a TElWebDAVAddressBookRequest. The content type is read first, the whole
    /// resource is parsed as a vCard, the request filter is evaluated, and only on a match is the
    /// serialized card written into Element's text. A non-matching card still returns Success true
    /// with no text; callers must check Request.EvaluationResult to tell the two apart.
    /// </summary>
    protected internal void DoAddressDataReadValue(Object Sender, String URL, String NS, String Name, ref String Value,
      TElXMLDOMElement Element, Object Param, ref Boolean Success)
    {
      String CType = null;
      TElVCard VCard;
      TElWebDAVAddressBookRequest Request;
      MemoryStream MS;
      Object Obj;

      Byte[] Data = null;

      // When the content type cannot be read, the method returns with whatever Success
      // DoReadProperty left, and no file is read.
      DoReadProperty(this, URL, "DAV:", "getcontenttype", ref CType, null, ref Success);
      if (!Success)
        return;

      // Anything other than exactly "text/vcard" is rejected as not address data.
      if (!StrUtils.StringEquals(CType, "text/vcard"))
      {
        Success = false;
        return;
      }

      VCard = new TElVCard();
      try
      {
        MS = new MemoryStream();
        try
        {
          ReadAllFile(URL, MS);
          // Rewinds after ReadAllFile has written into the stream, so parsing starts at the first
          // byte instead of where writing stopped.
          MS.Position = 0;
          try
          {
            VCard.LoadFromStream(MS);
          }
          catch (Exception)
          {
            // A parse failure reports false; the return still runs both finally blocks, freeing
            // the stream and the card.
            Success = false;
            return;
          }
        }
        finally
        {
          Obj = MS;
          SBUtils.__Global.FreeAndNil(ref Obj);
        }

        Request = Param as TElWebDAVAddressBookRequest;
        Request.EvaluationResult = EvaluateFilter(VCard, Request);
        if (Request.EvaluationResult)
        {
          // When specific names were requested, PreparseVCardFilter turns them into the card's
          // Include list so that serialization is limited to those properties; with AllProp the
          // whole card is output.
          if (!Request.AllProp)
          {
            TElStringList Names;

            Names = PreparseVCardFilter(Request.Names);
            try
            {
              VCard.Include.Assign(Names);
            }
            finally
            {
              Obj = Names;
              SBUtils.__Global.FreeAndNil(ref Obj);
            }
          }

          MS = new MemoryStream();
          try
          {
            VCard.SaveToStream(MS);
            MS.Position = 0;
            // Data is sized to the serialized length; the guarded count below reads zero bytes if
            // Data comes back null.
            SBUtils.__Global.SetLength(ref Data, (int)MS.Length);
            MS.Read(Data, 0, (Data != null) ? Data.Length : 0);
          }
          finally
          {
            Obj = MS;
            SBUtils.__Global.FreeAndNil(ref Obj);
          }
          // The serialized bytes are decoded as UTF-8 into the element text, and the buffer is
          // released once the text has been copied.
          Element.TextContent = StrUtils.UTF8ToStr(Data);
          SBUtils.__Global.ReleaseArray(ref Data);
        }
        else
        {
          // The filter did not match: Success is still true, so the property counts as read, but
          // Element stays empty.
          Success = true;
        }
      }
      finally
      {
        Obj = VCard;
        SBUtils.__Global.FreeAndNil(ref Obj);
      }
    }

    /// <summary>
    /// Calendar counterpart of the address-data handler: Param must be a TElWebDAVCalendarRequest,
    /// the content type must be exactly "text/calendar", and a non-matching calendar returns
    /// Success true with Element left empty, so the outcome must be read from
    /// Request.EvaluationResult.
    /// </summary>
    protected internal void DoCalendarDataReadValue(Object Sender, String URL, String NS, String Name, ref String Value,
      TElXMLDOMElement Element, Object Param, ref Boolean Success)
    {
      String CType = null;
      TElVCalendar VCal;
      TElWebDAVCalendarRequest Request;
      TElStringList CompNames;
      MemoryStream MS;
      Object Obj;

      DoReadProperty(this, URL, "DAV:", "getcontenttype", ref CType, null, ref Success);
      if (!Success)
        return;

      if (!StrUtils.StringEquals(CType, "text/calendar"))
      {
        Success = false;
        return;
      }

      VCal = new TElVCalendar();
      try
      {
        MS = new MemoryStream();
        try
        {
          ReadAllFile(URL, MS);
          MS.Position = 0;
          try
          {
            VCal.LoadFromStream(MS);
          }
          catch (Exception)
          {
            // A parse failure reports false; both finally blocks still free the stream and the
            // calendar.
            Success = false;
            return;
          }
        }
        finally
        {
          Obj = MS;
          SBUtils.__Global.FreeAndNil(ref Obj);
        }

        Request = Param as TElWebDAVCalendarRequest;
        Request.EvaluationResult = EvaluateFilter(VCal, Request);
        if (!Request.EvaluationResult)
        {
          Success = true;
          return;
        }

        CompNames = new TElStringList();
        try
        {
          // With no Comp element, or one asking for all components, Include is not set and the
          // full calendar is output; otherwise the component/property list built from the Comp
          // tree narrows the output.
          if (Request.Comp != null && !Request.Comp.AllComp)
          {
            BuildCompPropList(Request.Comp, CompNames);
            VCal.Include.Assign(CompNames);
          }
        }
        finally
        {
          Obj = CompNames;
          SBUtils.__Global.FreeAndNil(ref Obj);
        }

        // SaveToString writes text directly, unlike the vCard path, which goes through a byte
        // buffer and UTF-8 decoding.
        Element.TextContent = VCal.SaveToString();
      }
      finally
      {
        Obj = VCal;
        SBUtils.__Global.FreeAndNil(ref Obj);
      }
    }

    /// <summary>
    /// Puts content-type "text/calendar" and version "2.0" as CalDAV-namespaced attributes on
    /// Element itself, with no children, and always succeeds.
    /// </summary>
    protected internal void DoSupportedCalendarDataReadValue(Object Sender, String URL, String NS, String Name, ref String Value,
      TElXMLDOMElement Element, ref Boolean Success)
    {
      Element.SetAttributeNS("urn:ietf:params:xml:ns:caldav", "content-type", "text/calendar");
      Element.SetAttributeNS("urn:ietf:params:xml:ns:caldav", "version", "2.0");
      Success = true;
    }

    /// <summary>
    /// Appends one CalDAV comp child for each of five component types, in the order VEVENT, VTODO,
    /// VJOURNAL, VFREEBUSY, VTIMEZONE; the name attribute is set without a namespace.
    /// </summary>
    protected internal void DoSupportedCalendarComponentSetReadValue(Object Sender, String URL, String NS, String Name, ref String Value,
      TElXMLDOMElement Element, ref Boolean Success)
    {
      TElXMLDOMDocument Doc;
      TElXMLDOMElement Node;

      Doc = Element.OwnerDocument;
      Node = Doc.CreateElementNS("urn:ietf:params:xml:ns:caldav", AppendPrefix("urn:ietf:params:xml:ns:caldav", "comp"));
      Node.SetAttribute("name", "VEVENT");
      Element.AppendChild(Node);

      Node = Doc.CreateElementNS("urn:ietf:params:xml:ns:caldav", AppendPrefix("urn:ietf:params:xml:ns:caldav", "comp"));
      Node.SetAttribute("name", "VTODO");
      Element.AppendChild(Node);

      Node = Doc.CreateElementNS("urn:ietf:params:xml:ns:caldav", AppendPrefix("urn:ietf:params:xml:ns:caldav", "comp"));
      Node.SetAttribute("name", "VJOURNAL");
      Element.AppendChild(Node);

      Node = Doc.CreateElementNS("urn:ietf:params:xml:ns:caldav", AppendPrefix("urn:ietf:params:xml:ns:caldav", "comp"));
      Node.SetAttribute("name", "VFREEBUSY");
      Element.AppendChild(Node);

      Node = Doc.CreateElementNS("urn:ietf:params:xml:ns:caldav", AppendPrefix("urn:ietf:params:xml:ns:caldav", "comp"));
      Node.SetAttribute("name", "VTIMEZONE");
      Element.AppendChild(Node);

      Success = true;
    }

    /// <summary>
    /// Reports CalDAVOptions.MinDateTime as an XML date-time string; the handler below does the
    /// same for MaxDateTime.
    /// </summary>
    protected internal void DoMinDataTimeReadValue(Object Sender, String URL, String NS, String Name, ref String Value,
      TElXMLDOMElement Element, ref Boolean Success)
    {
      Value = XMLUtils.DateTimeToXMLString(CalDAVOptions.MinDateTime);
      Success = true;
    }

    protected internal void DoMaxDataTimeReadValue(Object Sender, String URL, String NS, String Name, ref String Value,
      TElXMLDOMElement Element, ref Boolean Success)
    {
      Value = XMLUtils.DateTimeToXMLString(CalDAVOptions.MaxDateTime);
      Success = true;
    }

    /// <summary>
    /// A positive MaxRecurrenceInstances is reported as is; zero or a negative value means no limit
    /// and is reported as Int32.MaxValue. For example, 0 gives "2147483647" and 100 gives "100".
    /// </summary>
    protected internal void DoMaxInstancesReadValue(Object Sender, String URL, String NS, String Name, ref String Value,
      TElXMLDOMElement Element, ref Boolean Success)
    {
      Int32 Data;

      if (CalDAVOptions.MaxRecurrenceInstances > 0)
        Data = CalDAVOptions.MaxRecurrenceInstances;
      else
        Data = Int32.MaxValue;

      Value = StrUtils.IntToStr(Data);
      Success = true;
    }

    /// <summary>
    /// Same rule as above: a non-positive MaxAttendeesPerInstance is reported as "2147483647".
    /// </summary>
    protected internal void DoMaxAttendeesPerInstanceReadValue(Object Sender, String URL, String NS, String Name, ref String Value,
      TElXMLDOMElement Element, ref Boolean Success)
    {
      Int32 Data;

      if (CalDAVOptions.MaxAttendeesPerInstance > 0)
        Data = CalDAVOptions.MaxAttendeesPerInstance;
      else
        Data = Int32.MaxValue;

      Value = StrUtils.IntToStr(Data);
      Success = true;
    }

    /// <summary>
    /// Builds the lockdiscovery value by concatenating the XML of every lock that FindAll returns
    /// for URL. Value starts empty with Success true, so having no lock list at all, or no locks
    /// for URL, yields an empty but successful value.
    /// </summary>
    protected internal void DoLockdiscoveryReadValue(Object Sender, String URL, String NS, String Name, ref String Value,
      TElXMLDOMElement Element, ref Boolean Success)
    {
      ArrayList Locks = null;
      Object Obj;

      Success = true;
      Value = StrUtils.EmptyString;

      if (FGlobalLockList == null)
        return;

      try
      {
        // Enter and Done bracket both the lookup and the iteration over the locks; Done runs in
        // the finally block even when a lock's ToXML throws.
        FGlobalLockList.Enter(true);
        try
        {
          Locks = FGlobalLockList.FindAll(URL);
          for (int i = 0; i < Locks.Count; i++)
          {
            // Exclusive and shared locks are serialized with their own publish flag, using the
            // prefix that FNSMap holds for the requested namespace; locks of any other scope add
            // nothing.
            switch ((Locks[i] as TElWebDAVLock).Scope)
            {
              case TSBWebDAVLockScope.wlsExclusive:
                Value = Value + (Locks[i] as TElWebDAVLock).ToXML(FPublishExclusiveLocks, FNSMap.GetPrefix(NS), FMSCompatible, false);
                break;
              case TSBWebDAVLockScope.wlsShared:
                Value = Value + (Locks[i] as TElWebDAVLock).ToXML(FPublishSharedLocks, FNSMap.GetPrefix(NS), FMSCompatible, false);
                break;
            }
          }
        }
        finally
        {
          FGlobalLockList.Done();
          Obj = Locks;
          SBUtils.__Global.FreeAndNil(ref Obj);
        }
      }
      catch (Exception Ex)
      {
        // DefaultExceptionHandler decides whether the exception is rethrown; if it is not, Success
        // becomes false and Value may hold the XML of the locks serialized before the failure.
        if (SBUtils.__Global.DefaultExceptionHandler(Ex)) { throw; }
        Success = false;
      }
    }

    /// <summary>
    /// Asks the principal backend for the calendar home paths of URL and appends one DAV:href child
    /// per path, in list order. Success is true even when no paths are returned; if the backend
    /// throws, the list is still freed and Success is not set.
    /// </summary>
    protected internal void DoCalendarHomeSetReadValue(Object Sender, String URL, String NS, String Name, ref String Value,
      TElXMLDOMElement Element, ref Boolean Success)
    {
      TElXMLDOMDocument Doc;
      TElXMLDOMElement Node;
      TElStringList Paths;
      Object Obj;

      Paths = new TElStringList();
      try
      {
        ACLOptions.PrincipalBackend.GetPrincipalCalendarHomeSet(URL, Paths);
        Doc = Element.OwnerDocument;
        for (int i = 0; i < Paths.Count; i++)
        {
          Node = Doc.CreateElementNS("DAV:", AppendPrefix("DAV:", "href"));
          Node.TextContent = Paths.get_Strings(i);
          Element.AppendChild(Node);
        }
      }
      finally
      {
        Obj = Paths;
        SBUtils.__Global.FreeAndNil(ref Obj);
      }

      Success = true;
    }

    /// <summary>
    /// Calls FOnQueryQuota with both values starting at 0 and reports the available amount; without
    /// a handler Int64.MaxValue ("9223372036854775807") is reported. Success is not assigned here
    /// or in the used-quota handler, so it keeps the value the caller passed in.
    /// </summary>
    protected internal void DoQuotaAvailableReadValue(Object Sender, String URL, String NS, String Name, ref String Value,
      TElXMLDOMElement Element, ref Boolean Success)
    {
      Int64 Avail, Used;

      Avail = 0;
      Used = 0;
      if (FOnQueryQuota != null)
      {
        FOnQueryQuota(this, ref Avail, ref Used);
        Value = StrUtils.IntToStr(Avail);
      }
      else
      {
        Value = StrUtils.IntToStr(Int64.MaxValue);
      }
    }

    /// <summary>
    /// Calls the quota event separately from the available-quota handler, so a request for both
    /// properties raises the event twice; without a handler "0" is reported.
    /// </summary>
    protected internal void DoQuotaUsedReadValue(Object Sender, String URL, String NS, String Name, ref String Value,
      TElXMLDOMElement Element, ref Boolean Success)
    {
      Int64 Avail, Used;

      Avail = 0;
      Used = 0;
      if (FOnQueryQuota != null)
      {
        FOnQueryQuota(this, ref Avail, ref Used);
        Value = StrUtils.IntToStr(Used);
      }
      else
      {
        Value = StrUtils.IntToStr(0);
      }
    }

    /// <summary>
    /// A value stored through DoReadProperty takes precedence; only when that read fails is the
    /// entry queried from the file system adapter, where a return of 0 means success. The
    /// attributes are reported as a decimal string.
    /// </summary>
    protected internal void DoWin32FileAttributesReadValue(Object Sender, String URL, String NS, String Name, ref String Value,
      TElXMLDOMElement Element, ref Boolean Success)
    {
      DoReadProperty(Sender, URL, NS, Name, ref Value, Element, ref Success);
      if (Success)
        return;

      TElVFSEntryInformation Info;
      Object Obj;

      Info = new TElVFSEntryInformation();
      try
      {
        if (FFSAdapter.GetEntryInformation(URL, Info) == 0)
        {
          Value = StrUtils.IntToStr(Info.Attributes);
          Success = true;
        }
        else
        {
          Success = false;
        }
      }
      finally
      {
        Obj = Info;
        SBUtils.__Global.FreeAndNil(ref Obj);
      }
    }

    /// <summary>
    /// Same fallback as the attributes handler: a stored value wins, otherwise the adapter's
    /// DateCreated is formatted with Win32DateTimeToStr.
    /// </summary>
    protected internal void DoWin32CreationTimeReadValue(Object Sender, String URL, String NS, String Name, ref String Value,
      TElXMLDOMElement Element, ref Boolean Success)
    {
      DoReadProperty(Sender, URL, NS, Name, ref Value, Element, ref Success);
      if (Success)
        return;

      TElVFSEntryInformation Info;
      Object Obj;

      Info = new TElVFSEntryInformation();
      try
      {
        if (FFSAdapter.GetEntryInformation(URL, Info) == 0)
        {
          Value = SBWebDAVCommon.__Global.Win32DateTimeToStr(Info.DateCreated);
          Success = true;
        }
        else
        {
          Success = false;
        }
      }
      finally
      {
        Obj = Info;
        SBUtils.__Global.FreeAndNil(ref Obj);
      }
    }

    /// <summary>
    /// Same fallback pattern, reporting the adapter's DateAccessed.
    /// </summary>
    protected internal void DoWin32LastAccessTimeReadValue(Object Sender, String URL, String NS, String Name, ref String Value,
      TElXMLDOMElement Element, ref Boolean Success)
    {
      DoReadProperty(Sender, URL, NS, Name, ref Value, Element, ref Success);
      if (Success)
        return;

      TElVFSEntryInformation Info;
      Object Obj;

      Info = new TElVFSEntryInformation();
      try
      {
        if (FFSAdapter.GetEntryInformation(URL, Info) == 0)
        {
          Value = SBWebDAVCommon.__Global.Win32DateTimeToStr(Info.DateAccessed);
          Success = true;
        }
        else
        {
          Success = false;
        }
      }
      finally
      {
        Obj = Info;
        SBUtils.__Global.FreeAndNil(ref Obj);
      }
    }

    /// <summary>
    /// Same fallback pattern, reporting the adapter's DateModified.
    /// </summary>
    protected internal void DoWin32LastModifiedTimeReadValue(Object Sender, String URL, String NS, String Name, ref String Value,
      TElXMLDOMElement Element, ref Boolean Success)
    {
      DoReadProperty(Sender, URL, NS, Name, ref Value, Element, ref Success);
      if (Success)
        return;

      TElVFSEntryInformation Info;
      Object Obj;

      Info = new TElVFSEntryInformation();
      try
      {
        if (FFSAdapter.GetEntryInformation(URL, Info) == 0)
        {
          Value = SBWebDAVCommon.__Global.Win32DateTimeToStr(Info.DateModified);
          Success = true;
        }
        else
        {
          Success = false;
        }
      }
      finally
      {
        Obj = Info;
        SBUtils.__Global.FreeAndNil(ref Obj);
      }
    }

    /// <summary>
    /// Internal callback for the Receive event.
    /// </summary>
    protected internal void DoReceive(Object Sender, ref Byte[] Buffer, Int32 MaxSize, out Int32 Written)
    {
      // Written is reset first, so without a handler zero bytes are reported as received.
      Written = 0;
      if (FOnReceive != null)
        FOnReceive(this, ref Buffer, MaxSize, out Written);
    }

    /// <summary>
    /// Internal callback for the Send event.
    /// </summary>
    protected internal void DoSend(Object Sender, Byte[] Buffer)
    {
      if (FOnSend != null)
        FOnSend(this, Buffer);
    }

    /// <summary>
    /// Internal callback for the SSLError event.
    /// </summary>
    protected internal virtual void DoSSLError(Object Sender, Int32 ErrorCode, Boolean Fatal, Boolean Remote)
    {
      if (FOnSSLError != null)
        FOnSSLError(this, ErrorCode, Fatal, Remote);
    }

    /// <summary>
    /// Internal callback for the OpenConnection event.
    /// </summary>
    protected internal void DoOpenConnection(Object Sender)
    {
      if (FOnOpenConnection != null)
        FOnOpenConnection(this);
    }

    /// <summary>
    /// Internal callback for the ExtensionsReceived event.
    /// </summary>
    protected internal void DoExtensionsReceived(Object Sender)
    {
      if (FOnExtensionsReceived != null)
        FOnExtensionsReceived(this);
    }

    /// <summary>
    /// Internal callback for the ExtensionsPrepared event.
    /// </summary>
    protected internal void DoExtensionsPrepared(Object Sender)
    {
      if (FOnExtensionsPrepared != null)
        FOnExtensionsPrepared(this);
    }

    /// <summary>
    /// Internal callback for the KeyNeeded event.
    /// </summary>
    protected internal void DoKeyNeeded(Object Sender, String Identity, ref Byte[] Key)
    {
      if (FOnKeyNeeded != null)
        FOnKeyNeeded(this, Identity, ref Key);
    }

    /// <summary>
    /// Internal callback for the CloseConnection event.
    /// </summary>
    protected internal void DoCloseConnection(Object Sender, TSBCloseReason CloseReason)
    {
      if (FOnCloseConnection != null)
        FOnCloseConnection(this, CloseReason);
    }

    /// <summary>
    /// Internal callback for the RenegotiationStart event.
    /// </summary>
    protected internal void DoRenegotiationStart(Object Sender, Boolean Safe, ref Boolean Allow)
    {
      if (FOnRenegotiationStart != null)
        FOnRenegotiationStart(this, Safe, ref Allow);
    }

    /// <summary>
    /// Internal callback for the CertificateURLs event.
    /// </summary>
    protected internal void DoCertificateURLs(Object Sender, TElClientCertURLsSSLExtension URLs, TElMemoryCertStorage Certificates)
    {
      if (FOnCertificateURLs != null)
        FOnCertificateURLs(this, URLs, Certificates);
    }

    /// <summary>
    /// Internal callback for the CiphersNegotiated event.
    /// </summary>
    protected internal void DoCiphersNegotiated(Object Sender)
    {
      if (FOnCiphersNegotiated != null)
        FOnCiphersNegotiated(this);
    }

    /// <summary>
    /// Internal callback for the CertificateValidate event.
    /// </summary>
    protected internal void DoCertificateValidate(Object Sender, TElX509Certificate Certificate, ref TSBCertificateValidity Validity, ref Int32 Reason)
    {
      // Validity and Reason are preset before the handler runs, so when no handler is assigned
      // every certificate is reported as invalid with reason 0.
      Validity = TSBCertificateValidity.cvInvalid;
      Reason = 0;
      if (FOnCertificateValidate != null)
        FOnCertificateValidate(this, Certificate, ref Validity, ref Reason);
    }

    /// <summary>
    /// Returns the SRP handler's answer; without a handler the result is false and N, G, S and V
    /// are returned unchanged.
    /// </summary>
    protected internal Boolean DoGetSrpDb(Object Sender, String UserName, ref Byte[] N, ref Byte[] G, ref Byte[] S, ref Byte[] V)
    {
      Boolean Result;

      if (FSRPDbNeeded != null)
        Result = FSRPDbNeeded(this, UserName, ref N, ref G, ref S, ref V);
      else
        Result = false;

      return Result;
    }

    /// <summary>
    /// Flattens a Comp tree depth-first into Names: "C:" plus the component's FullPath, then "P:"
    /// plus path, "/" and the name for each of its properties, then the same for each subcomponent.
    /// For example, FullPath "X" with properties "A" and "B" and no children gives "C:X", "P:X/A",
    /// "P:X/B".
    /// </summary>
    internal protected void BuildCompPropList(TElWebDAVComp Comp, TElStringList Names)
    {
      String Path;
      Int32 i;

      Path = Comp.FullPath;
      Names.Add("C:" + Path);
      for (i = 0; i < Comp.Props.Count; i++)
      {
        Names.Add("P:" + Path + "/" + Comp.Props.get_Strings(i));
      }

      for (i = 0; i < Comp.Comps.Count; i++)
      {
        BuildCompPropList(Comp.Comps[i] as TElWebDAVComp, Names);
      }
    }

    /// <summary>
    /// An empty filter list matches every card. For anyOf, the first passing subfilter returns
    /// true; for allOf, the first failing one returns false. If the loop finishes, the initial
    /// Result applies: true for allOf (all passed) and false for anyOf (none passed), and false for
    /// any other Test value. For example, anyOf over results [false, true] returns true on the
    /// second filter.
    /// </summary>
    internal protected Boolean EvaluateFilter(TElVCard VCard, TElWebDAVAddressBookRequest Filter)
    {
      TElCardDavPropFilter PropFilter;
      Boolean Result;
      Int32 i;

      if (Filter.Filters.Count == 0)
      {
        Result = true;
        return Result;
      }

      Result = (Filter.Test == TSBWebDAVFilterTest.wdftAllOf);

      for (i = 0; i < Filter.Filters.Count; i++)
      {
        PropFilter = Filter.Filters[i] as TElCardDavPropFilter;
        if (Filter.Test == TSBWebDAVFilterTest.wdftAnyOf)
        {
          if (EvaluateSubFilter(VCard, PropFilter))
          {
            Result = true;
            return Result;
          }
        }
        else if (Filter.Test == TSBWebDAVFilterTest.wdftAllOf)
        {
          if (!EvaluateSubFilter(VCard, PropFilter))
          {
            Result = false;
            return Result;
          }
        }
      }

      return Result;
    }

    /// <summary>
    /// A request without a comp-filter matches every calendar; otherwise the top-level comp-filter
    /// decides.
    /// </summary>
    internal protected Boolean EvaluateFilter(TElVCalendar VCal, TElWebDAVCalendarRequest Filter)
    {
      Boolean Result;

      if (Filter.CompFilter != null)
        Result = EvaluateCompFilter(VCal, Filter.CompFilter);
      else
        Result = true;

      return Result;
    }

    /// <summary>
    /// Section is the component being tested. A filter naming "VCALENDAR" is checked against
    /// Section itself; any other name is looked up as a child section through SectionByName. The
    /// section must exist and carry the filter's name. An Empty filter then matches on presence
    /// alone. Otherwise the time range is checked first, and then every subfilter must pass
    /// (logical AND). With neither a time range nor subfilters, Result keeps its initial false.
    /// </summary>
    internal protected Boolean EvaluateCompFilter(TElDirInfo Section, TElCalDAVCompFilter Filter)
    {
      Int32 i;
      Boolean Result;
      TElCalDavPropFilter PropFilter;
      TElCalDAVCompFilter CompFilter;

      Result = false;

      if (!StrUtils.StringEquals(Filter.Name, "VCALENDAR"))
        Section = Section.SectionByName(Filter.Name);

      if (Section == null || !StrUtils.StringEquals(Filter.Name, Section.Name))
        return Result;

      if (Filter.Empty)
      {
        Result = true;
        return Result;
      }

      if (Filter.TimeRange != null)
      {
        Result = EvaluateTimeRange(Section, Filter.TimeRange);
        if (!Result)
          return Result;
      }

      for (i = 0; i < Filter.SubFilters.Count; ++i)
      {
        if (Filter.SubFilters[i] is TElCalDavPropFilter)
        {
          PropFilter = Filter.SubFilters[i] as TElCalDavPropFilter;
          Result = EvaluatePropFilter(Section, PropFilter);
        }
        else if (Filter.SubFilters[i] is TElCalDAVCompFilter)
        {
          CompFilter = Filter.SubFilters[i] as TElCalDAVCompFilter;
          // Nested comp-filters recurse relative to the current section, so the names in the
          // filter tree must follow the component nesting.
          Result = EvaluateCompFilter(Section, CompFilter);
        }

        if (!Result)
          return Result;
      }

      return Result;
    }

    /// <summary>
    /// Evaluates one property filter against all instances of the named property in Section. If the
    /// property is present and the filter is Empty, it matches; if the filter is IsNotDefined, it
    /// matches only when the property is absent; a missing property fails otherwise. Every
    /// parameter filter must pass for every instance. After that, a time range takes precedence
    /// over a text match, and a filter with neither raises EElWebDAVError.
    /// </summary>
    internal protected Boolean EvaluatePropFilter(TElDirInfo Section, TElCalDavPropFilter Filter)
    {
      Int32 i, j;
      TElDirInfoPropertiesList PropList;
      TElDirInfoProperty Prop;
      TElCalDavParamFilter ParamFilter;

      Boolean Result = false;

      PropList = Section[Filter.Name];
      if (PropList != null && Filter.Empty)
      {
        Result = true;
        return Result;
      }

      if (Filter.IsNotDefined)
      {
        Result = PropList == null;
        return Result;
      }

      if (PropList == null)
        return Result;

      for (i = 0; i < PropList.SubPropertyCount; i++)
      {
        Prop = PropList[i];

        for (j = 0; j < Filter.SubFilters.Count; j++)
        {
          ParamFilter = Filter.SubFilters[j] as TElCalDavParamFilter;
          // One failing parameter on any instance makes the whole property filter fail at once.
          if (!EvaluateParamFilter(Prop, ParamFilter))
            return Result;
        }
      }

      if (Filter.TimeRange != null)
        Result = EvaluateTimeRange(PropList, Filter.TimeRange);
      else if (Filter.TextMatch != null)
        Result = EvaluateTextMatch(PropList, Filter.TextMatch);
      else
        throw new EElWebDAVError("Internal error!");

      return Result;
    }

    /// <summary>
    /// Tests one parameter filter on a single property instance: an Empty filter matches when the
    /// parameter is present, and IsNotDefined matches when it is absent. A text match passes the
    /// parameter to EvaluateTextMatchSingle even when it is null; without a text match the result
    /// is false.
    /// </summary>
    internal protected Boolean EvaluateParamFilter(TElDirInfoProperty Prop, TElCalDavParamFilter ParamFilter)
    {
      Boolean Result = false;
      TElDirInfoAttribute Parameter;

      Parameter = Prop.AttributeByName(ParamFilter.Name);
      if (Parameter != null && ParamFilter.Empty)
      {
        Result = true;
        return Result;
      }

      if (ParamFilter.IsNotDefined)
      {
        Result = (Parameter == null);
        return Result;
      }

      if (ParamFilter.TextMatch != null)
      {
        Result = EvaluateTextMatchSingle(Parameter, ParamFilter.TextMatch);
      }

      return Result;
    }

    /// <summary>
    /// CardDAV variant that scans every instance of the property and returns true for the first
    /// instance that matches. An IsNotDefined filter returns on the first instance only, and an
    /// empty list yields false in every case, because the loop never runs.
    /// </summary>
    internal protected Boolean EvaluateParamFilter(TElDirInfoPropertiesList PropList, TElCardDavParamFilter ParamFilter)
    {
      Int32 i;
      Boolean Result;
      TElDirInfoProperty Prop;
      TElDirInfoAttribute Parameter;

      Result = false;

      for (i = 0; i < PropList.SubPropertyCount; i++)
      {
        Prop = PropList[i];
        Parameter = Prop.AttributeByName(ParamFilter.Name);
        if (Parameter != null && ParamFilter.Empty)
        {
          Result = true;
          return Result;
        }

        if (ParamFilter.IsNotDefined)
        {
          Result = Parameter == null;
          return Result;
        }

        if (ParamFilter.TextMatch != null)
        {
          Result = EvaluateTextMatchSingle(Parameter, ParamFilter.TextMatch);
        }

        if (Result)
          return Result;
      }

      return Result;
    }
  }
}
