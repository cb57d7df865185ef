/*
 * Parses a CalDAV REPORT body into the filter, time zone and calendar-data options of the request.
 * LoadFromXML calls the base parse first. For a calendar-query report it requires a filter with a
 * comp-filter, loads it into FCompFilter, and parses an optional timezone element as a vCalendar.
 * It then reads property selection (DAV allprop, prop or propname) and, under calendar-data, the
 * optional comp, expand or limit-recurrence-set, and limit-freebusy-set children into their own
 * objects. Results are exposed through read-only properties, and Destroy frees the comp filter and
 * time zone.
 */
using System;
using System.IO;
using SBUtils;
using SBVCard;
using SBXMLCore;
using SBStrUtils;
using SBXMLUtils;

namespace SBWebDAVServer
{
    /// <summary>
    /// Represents an extended CalDAV request that encapsulates all properties declared in RFC 4791, specific to CalDAV.
    /// </summary>
    public class TElWebDAVCalendarRequest : TElWebDAVExtendedRequest
    {
        private TElCalDAVCompFilter FCompFilter;

        private TElVCalendar FTimezone;

        private TElWebDAVComp FComp;

        private TElWebDAVExpand FExpand;

        private TElWebDAVLimitRecurrenceSet FLimitRecurrenceSet;

        private TElWebDAVLimitFreeBusySet FLimitFreebusySet;


        #region Public Functions
        public TElWebDAVCalendarRequest() : base()
        {
            // FAllProp is inherited from the base request and starts false here; LoadFromXML in
            // this class does not change it.
            FAllProp = false;
        }

        public override void Destroy()
        {
            object _obj;

            _obj = FCompFilter;
            // Passed through an object variable because a ref argument must match the parameter
            // type exactly; the field is then reassigned from it.
            SBUtils.__Global.FreeAndNil(ref _obj);
            FCompFilter = (TElCalDAVCompFilter)_obj;
            _obj = FTimezone;
            SBUtils.__Global.FreeAndNil(ref _obj);
            FTimezone = (TElVCalendar)_obj;

            base.Destroy();
        }

        public override bool LoadFromXML(TElXMLDOMElement Element)
        {
            bool result;
            TElXMLDOMElement _propElement;

            TElXMLDOMElement _calDataElement;

            TElXMLDOMElement _childElement;

            object _obj;


            // If the base parse fails, the method stops and returns false without touching any
            // CalDAV field.
            result = base.LoadFromXML(Element);

            if (!result)
                return result;

            // Other report names skip the filter and timezone handling and go straight to property
            // selection.
            if (SBStrUtils.__Global.StringEquals(FReportName, "calendar-query"))
            {
                _childElement = SBXMLUtils.__Global.FindChildElement(Element, "filter", "urn:ietf:params:xml:ns:caldav", "");

                // A calendar-query must have a CalDAV filter and, inside it, a comp-filter;
                // missing either one rejects the request.
                if (_childElement == null)
                    return false;

                _propElement = SBXMLUtils.__Global.FindChildElement(_childElement, "comp-filter", "urn:ietf:params:xml:ns:caldav", "");

                if (_propElement == null)
                    return false;
                
                // The filter is stored in the field before loading, so a failed load leaves a
                // partly filled FCompFilter that Destroy still frees.
                FCompFilter = new TElCalDAVCompFilter(null);
                if (!FCompFilter.LoadFromXML(_propElement))
                    return false;


                _childElement = SBXMLUtils.__Global.FindChildElement(Element, "timezone", "urn:ietf:params:xml:ns:caldav", "");

                if (_childElement != null)
                {
                    FTimezone = new TElVCalendar();

                    MemoryStream _stream = new MemoryStream();
                    
                    try {
                        byte[] vals;

                        // The timezone text is converted to UTF-8 bytes and copied into a memory
                        // stream so the vCalendar parser can read it; a null byte array writes
                        // zero bytes.
                        vals = SBStrUtils.__Global.StrToUTF8(_childElement.TextContent);
                        _stream.Write(vals, 0, (vals != null ? (int)vals.LongLength : 0));
                    
                        // Rewinding is required: after Write the position sits at the end, and
                        // LoadFromStream would start reading there.
                        _stream.Position = 0;
                    
                        try
                        {
                            FTimezone.LoadFromStream(_stream);
                        }
                        catch (Exception)
                        {
                            // to ensure that we release the memory even in the case error happens
                            _obj = FTimezone;
                            // A parse error frees the partly built time zone and rejects the
                            // request; the finally block below still frees the stream.
                            SBUtils.__Global.FreeAndNil(ref _obj);
                            FTimezone = (TElVCalendar)_obj;
                            return false;
                        }
                    }
                    finally
                    {
                        _obj = _stream;
                        SBUtils.__Global.FreeAndNil(ref _obj);
                        _stream = (MemoryStream)_obj;
                    }
                }
            }

            // DAV allprop short-circuits, so the calendar-data options are not read when it is
            // present.
            _propElement = SBXMLUtils.__Global.FindChildElement(Element, "allprop", "DAV:", "");

            if (_propElement != null)
            {
                result = true;
                return result;
            }
            _propElement = SBXMLUtils.__Global.FindChildElement(Element, "prop", "DAV:", "");

            if (_propElement == null)
            {
                // propname is only tried when prop is absent; with neither present, the request is
                // rejected.
                _propElement = SBXMLUtils.__Global.FindChildElement(Element, "propname", "DAV:", "");
                if (_propElement == null)
                    return false;
            }

            _calDataElement = SBXMLUtils.__Global.FindChildElement(_propElement, "calendar-data", "urn:ietf:params:xml:ns:caldav", "");

            // Without calendar-data the comp, expand and limit settings remain unset and the
            // method still succeeds.
            if (_calDataElement != null)
            {
                _childElement = SBXMLUtils.__Global.FindChildElement(_calDataElement, "comp", "urn:ietf:params:xml:ns:caldav", "");

                if (_childElement != null)
                {
                    FComp = new TElWebDAVComp(null);
                    // A comp that fails to load rejects the whole request.
                    if (!FComp.LoadFromXML(_childElement))
                        return false;
                }

                _childElement = SBXMLUtils.__Global.FindChildElement(_calDataElement, "expand", "urn:ietf:params:xml:ns:caldav", "");

                if (_childElement != null)
                {
                    FExpand = new TElWebDAVExpand();
                    if (!FExpand.LoadFromXML(_childElement))
                        return false;
                }
                else
                {
                    // limit-recurrence-set is only looked for when expand is absent, so when both
                    // appear only expand is loaded.
                    _childElement = SBXMLUtils.__Global.FindChildElement(_calDataElement, "limit-recurrence-set", "urn:ietf:params:xml:ns:caldav", "");

                    if (_childElement != null)
                    {
                        FLimitRecurrenceSet = new TElWebDAVLimitRecurrenceSet();
                        if (!FLimitRecurrenceSet.LoadFromXML(_childElement))
                            return false;
                    }
                }

                // limit-freebusy-set is read independently of expand and limit-recurrence-set.
                _childElement = SBXMLUtils.__Global.FindChildElement(_calDataElement, "limit-freebusy-set", "urn:ietf:params:xml:ns:caldav", "");

                if (_childElement != null)
                {
                    FLimitFreebusySet = new TElWebDAVLimitFreeBusySet();
                    if (!FLimitFreebusySet.LoadFromXML(_childElement))
                        return false;
                }
            }
            return true;
        }
        #endregion

        public TElCalDAVCompFilter CompFilter { get { return FCompFilter; } }

        public TElVCalendar Timezone { get { return FTimezone; } }

        public TElWebDAVComp Comp { get { return FComp; } }

        public TElWebDAVExpand Expand { get { return FExpand; } }

        public TElWebDAVLimitRecurrenceSet LimitRecurrenceSet { get { return FLimitRecurrenceSet; } }

        public TElWebDAVLimitFreeBusySet LimitFreebusySet { get { return FLimitFreebusySet; } }
    }
}
