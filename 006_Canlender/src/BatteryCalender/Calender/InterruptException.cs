using System;

namespace BatteryCalender.Calender
{
    /// <summary>
    /// A login that was cancelled, timed out or refused by the calendar service.
    /// </summary>
    public class InterruptException : Exception
    {
        public InterruptException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// CalenderResponse.State: 1 is success (the default).
    /// </summary>
    public enum ResType
    {
        Fail = 0,
        Success = 1,
        NetworkFail = 2,
        Interrupt = 3
    }
}
