/*
 * Measures how long a state period lasts. The start time is stamped at Initialize and on
 * RefreshData. On each DataBase.OnDataUpdateEvent, the handler stamps the end time and stores the
 * duration in whole seconds. Reading StateEndTime also makes that end time the start of the next
 * period. NewValue returns the seconds elapsed since the start without storing them. Times are
 * kept as "yyyy/MM/dd HH:mm:ss" strings and parsed back with Convert.ToDateTime.
 */
using Logging;
using System;

namespace DataCollection.DataItems.Usage_situation_1
{
    public class StateTimeData : DataBase
    {
        private int _state_duration;
        /// <summary>
        /// Empty until Initialize runs; Convert.ToDateTime throws on an empty string, and the
        /// callers catch it.
        /// </summary>
        private string _state_start_time = string.Empty;
        private string _state_end_time = string.Empty;

        static public StateTimeData Instance { get; } = new StateTimeData();
        private StateTimeData() { }
        public override void Initialize()
        {
            Logger.Log(Logger.LogSeverity.Info, "Initialize begin");
            try
            {
                base.Initialize();
                _state_start_time = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss");
                // Subscribes to a static event on the base class, so this instance is notified of
                // every data update until Finialize.
                DataBase.OnDataUpdateEvent += new OnDataUpdateDelegate(OnDataUpdateEvent);
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LogSeverity.Debug, "Initialize has exception: " + ex.Message);
            }
            Logger.Log(Logger.LogSeverity.Info, "Initialize end");
        }
        public override void Finialize()
        {
            Logger.Log(Logger.LogSeverity.Info, "Finialize begin");
            try
            {
                base.Finialize();
                // Removing a freshly built delegate works because delegate equality compares
                // target and method, so it matches the one added in Initialize.
                DataBase.OnDataUpdateEvent -= new OnDataUpdateDelegate(OnDataUpdateEvent);
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LogSeverity.Debug, "Finialize has exception: " + ex.Message);
            }
            Logger.Log(Logger.LogSeverity.Info, "Finialize end");
        }
        public override void RefreshData()
        {
            Logger.Log(Logger.LogSeverity.Info, "RefreshData begin");
            try
            {
                base.RefreshData();
                _state_start_time = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss");
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LogSeverity.Debug, "RefreshData has exception: " + ex.Message);
            }
            Logger.Log(Logger.LogSeverity.Info, "RefreshData end");
        }
        public string StateStartTime
        {
            get
            {
                return _state_start_time;
            }
        }
        public string StateEndTime
        {
            get
            {
                // Reading the end time rolls the start forward. Example: start 10:00:00, an update
                // at 10:05:00 stores 300, and reading StateEndTime then makes 10:05:00 the new
                // start.
                _state_start_time = _state_end_time;
                return _state_end_time;
            }
        }
        public string StateDuration
        {
            get
            {
                try
                {
                    return _state_duration.ToString();
                }
                catch (Exception ex) 
                {
                    Logger.Log(Logger.LogSeverity.Debug, "StateDuration Getter has exception: " + ex.Message);
                }
                return string.Empty;
            }
        }
        private void OnDataUpdateEvent()
        {
            Logger.Log(Logger.LogSeverity.Info, "OnDataUpdateEvent begin");
            try
            {
                _state_end_time = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss");
                // Both times go through the seconds-only string format, so the duration is a whole
                // number of seconds, further truncated by the int cast.
                _state_duration = (int)(Convert.ToDateTime(_state_end_time) - Convert.ToDateTime(_state_start_time)).TotalSeconds;

                Logger.Log(Logger.LogSeverity.Info, $"OnDataUpdateEvent _state_end_time:{_state_end_time},_state_duration:{_state_duration}");
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LogSeverity.Debug, "OnDataUpdateEvent has exception: " + ex.Message);
            }
            Logger.Log(Logger.LogSeverity.Info, "OnDataUpdateEvent end");
        }

        public string NewValue()
        {
            try
            {
                // DateTime.Now keeps full precision while the start was truncated to seconds, so
                // the result usually has a fraction, for example "12.345".
                TimeSpan timeSpan = DateTime.Now - Convert.ToDateTime(_state_start_time);
                var stateDuration = timeSpan.TotalSeconds;
                return stateDuration.ToString();
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LogSeverity.Debug, "StateDuration NewValue has exception: " + ex.Message);
            }
            return string.Empty;

        }
    }
}
