/*
 * Time-range type for limit-recurrence-set, with all behaviour inherited from
 * TElWebDAVTimeRangeBase.
 */
namespace SBWebDAVServer
{
    public class TElWebDAVLimitRecurrenceSet : TElWebDAVTimeRangeBase
    {
        public TElWebDAVLimitRecurrenceSet() : base()
        {
        }
    }
}
