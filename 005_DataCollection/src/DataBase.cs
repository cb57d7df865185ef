/*
 * Gives every data item a shared static lock, two static events and the StateChanged gate, leaving
 * the lifecycle hooks empty for subclasses to override. StateChanged closes
 * SettingsDataHelper.BlockDataUpdate, asks whether a change is allowed and whether enough seconds
 * have passed since the recorded state start, then fires the update event before the report event.
 * The gate is reopened on every exit.
 */
using System;

namespace DataCollection
{
    public abstract class DataBase
    {
        /// <summary>
        /// Static, so one lock is shared by all subclasses and only one StateChanged body runs at a
        /// time across all instances.
        /// </summary>
        private static object _lock_object= new object();
        public static event OnDataReportDelegate OnDataReportEvent;
        public static event OnDataUpdateDelegate OnDataUpdateEvent;
        public virtual void Initialize()
        {
            
        }

        public virtual void Finialize()
        {

        }

        /// <summary>
        /// Find out if should allow to change the state.
        /// Try to solve the issue when state change very frequently
        /// </summary>
        /// <returns></returns>
        public virtual bool AllowToChange()
        {
            // The default permits every change; StateChanged consults
            // SettingsDataHelper.Instance.AllowToChange(), not this instance's override.
            return true;
        }

        public virtual void WatchData()
        {
        }

        public virtual void UnWatchData()
        {
        }

        public virtual void RefreshData()
        {
        }

        public bool StateChanged(bool force=false)
        {
            bool ret = false;
            try
            {
                Logging.Logger.Log(Logging.Logger.LogSeverity.Info, "StateChanged, block update data");
                // Closed before taking the lock, so updates stay blocked even while this call
                // waits; the finally block reopens it on the early false return and on exceptions.
                SettingsDataHelper.BlockDataUpdate.Reset();
                lock (_lock_object)
                {
                    // force skips only this veto; the interval check below still applies.
                    if (!SettingsDataHelper.Instance.AllowToChange() && !force)
                    {
                        Logging.Logger.Log(Logging.Logger.LogSeverity.Info, "StateChanged, not allow change state");
                        return false;
                    }

                    // Example: a state start of 10:00:00 and a current time of 10:05:00 give 300
                    // seconds, which passes when SendInterval is 300 or less.
                    double secondsElapsed = (new TimeSpan(DateTime.Now.Ticks - Convert.ToDateTime(DataItems.Usage_situation_1.StateTimeData.Instance.StateStartTime).Ticks)).TotalSeconds;
                    Logging.Logger.Log(Logging.Logger.LogSeverity.Info, string.Format("StateChanged statestarttime:{0}, secondsElapsed:{1}", DataItems.Usage_situation_1.StateTimeData.Instance.StateStartTime, secondsElapsed));
                    //StateChange interval limit
                    ret = (secondsElapsed >= Helper.RegisryConfigHelper.Instance.SendInterval);
                    if (ret)
                    {
                        // Update runs before report, so reports see the refreshed data.
                        OnDataUpdateEvent?.Invoke();
                        OnDataReportEvent?.Invoke();
                    }
                    return ret;
                }
            }
            finally
            {
                Logging.Logger.Log(Logging.Logger.LogSeverity.Info, "StateChanged, allow update data");
                SettingsDataHelper.BlockDataUpdate.Set();
            }
        }
    }
}
