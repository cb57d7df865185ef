/*
 * Time-range type for limit-freebusy-set, with all behaviour inherited from
 * TElWebDAVTimeRangeBase.
 */
namespace SBWebDAVServer
{
    public class TElWebDAVLimitFreeBusySet : TElWebDAVTimeRangeBase
    {


        public TElWebDAVLimitFreeBusySet() : base()
        {
        }
    }
}
