using System;
using System.Threading;
using System.Threading.Tasks;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Services;

namespace Canlender
{
    public interface ICalendar
    {
        /// <summary>
        /// meeting scan timer
        /// </summary>
        System.Timers.Timer cTimer { get; set; }

        /// <summary>
        /// login
        /// </summary>
        /// <returns></returns>
        Task<bool> Login();

        /// <summary>
        /// logout
        /// </summary>
        void Logout();

        /// <summary>
        /// stop scan meeting
        /// </summary>
        void StopMeetingScan();

        // start scan meeting
        void StatMeetingScan();
        /// <summary>
        /// local serialize token
        /// </summary>
        void SerializeToken();
        /// <summary>
        /// local deserialize token
        /// </summary>
        void DeserializeToken();

        /// <summary>
        /// scan meeting info
        /// </summary>
        void ScanMeetingInfo();

        /// <summary>
        /// set meeting time
        /// </summary>
        /// <param name="end">meeting end time</param>
        /// <param name="start">meeting start time</param>
        /// <returns></returns>
        bool SetDateTime(DateTime end, DateTime? start = null);

        /// <summary>
        /// process all meeting events
        /// </summary>
        /// <param name="obj"></param>
        void ProcessMeetingEvents(object obj);

        /// <summary>
        /// get calendar label
        /// </summary>
        /// <returns></returns>
        string GetLable();

        /// <summary>
        /// login, T for success, F for failure
        /// </summary>
        /// <returns></returns>
        bool isLogin();

        /// <summary>
        /// check weather in normal meeting
        /// </summary>
        /// <returns></returns>
        bool IsInNormalMeeting();

        /// <summary>
        /// check weather in online meeting
        /// </summary>
        /// <returns></returns>
        bool IsInProMeeting();

    }
}
