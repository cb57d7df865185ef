/*
 * Parses a CalDAV free-busy-query element and keeps its required time range. The range is freed
 * again when parsing fails, and Destroy frees it otherwise.
 */
using System;
using SBXMLCore;
using SBXMLUtils;
using SBUtils;
using SBStrUtils;

namespace SBWebDAVServer
{
    public class TElWebDAVFreeBusyRequest : TSBDisposableBase
    {
        protected internal TElWebDAVTimeRange FTimeRange;

        public TElWebDAVFreeBusyRequest()
            : base()
        {
        }

        public override void Destroy()
        {
            object _obj = FTimeRange;
            SBUtils.__Global.FreeAndNil(ref _obj);
            FTimeRange = (TElWebDAVTimeRange)_obj;
            base.Destroy();
        }

        public virtual bool LoadFromXML(TElXMLDOMElement Element)
        {

            // Stays false for any element that is not free-busy-query in the CalDAV namespace, and
            // when the time-range load throws, because the assignment below then never completes.
            bool result = false;
            object _obj;
            // check if its valid

            if ((SBStrUtils.__Global.StringEquals(Element.LocalName, "free-busy-query")) &&
                             (SBStrUtils.__Global.StringEquals(Element.NamespaceURI, "urn:ietf:params:xml:ns:caldav")))
            {
                TElXMLDOMElement _timeRangeElem;

                _timeRangeElem = SBXMLUtils.__Global.FindChildElement(Element, "time-range", "urn:ietf:params:xml:ns:caldav", "");


                // A query without a time-range child is rejected and FTimeRange is left
                // unassigned.
                if (_timeRangeElem == null)
                    return result;

                FTimeRange = new TElWebDAVTimeRange();
                try
                {
                    result = FTimeRange.LoadFromXML(_timeRangeElem);
                    // A range that fails to load is freed at once, so no half-parsed range is
                    // kept.
                    if (!result)
                    {
                        _obj = FTimeRange;
                        SBUtils.__Global.FreeAndNil(ref _obj);
                        FTimeRange = (TElWebDAVTimeRange)_obj;
                    }

                }
                catch (Exception)
                {
                    // Exceptions from the range parser are absorbed here, and the caller sees
                    // false instead.
                    _obj = FTimeRange;
                    SBUtils.__Global.FreeAndNil(ref _obj);
                    FTimeRange = (TElWebDAVTimeRange)_obj;
                }
            }
            return result;
        }

        public TElWebDAVTimeRange TimeRange { get { return FTimeRange; } }

    }
}
