/*
 * Declares a time-range element type that adds nothing to TElWebDAVTimeRangeBase.
 */
using SBXMLCore;
using SBStrUtils;

namespace SBWebDAVServer
{
    public class TElWebDAVExpand : TElWebDAVTimeRangeBase
    {
        public TElWebDAVExpand() : base()
        {
        }
    }
}
