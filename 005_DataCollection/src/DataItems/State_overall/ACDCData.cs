/*
 * Tracks whether the machine runs on AC or on battery and reports it as "ac" or "dc". Initialize
 * and RefreshData read the current power state into three fields. WatchData subscribes
 * OnPowerStateChanged to StateOverall's change notification, and UnWatchData removes it. On a real
 * change, the handler waits on SettingsDataHelper.BlockDataUpdate and then calls the base
 * StateChanged(false). The ACDC getter then reports the state from before the change once, and
 * moves on to the new state. Each method catches and logs its own exceptions at Debug severity.
 */
using Logging;
using CyviVio;
using System;

namespace DataCollection.DataItems.State_overall
{
    public class ACDCData : DataBase
    {
        /// <summary>
        /// Last state the handler accepted; each incoming state is compared with it to decide
        /// whether a change really happened.
        /// </summary>
        private StateOverall.PowerState _old_acdc_state = StateOverall.PowerState.AC;
        /// <summary>
        /// Most recent state, whether received from a notification or read directly.
        /// </summary>
        private StateOverall.PowerState _new_acdc_state = StateOverall.PowerState.AC;
        /// <summary>
        /// State the next ACDC read returns; the getter then advances it to _new_acdc_state.
        /// </summary>
        private StateOverall.PowerState _report_acdc_state = StateOverall.PowerState.AC;
        /// <summary>
        /// Static, so handler calls are serialized on one object for the whole type.
        /// </summary>
        private static object _lock_object = new object();

        static public ACDCData Instance { get; } = new ACDCData();
        private ACDCData() { }

        public override void Initialize()
        {
            Logger.Log(Logger.LogSeverity.Info, "Initialize begin");
            try
            {
                base.Initialize();
                // All three fields get the same state, so the first ACDC read has no pending
                // change to report.
                _new_acdc_state = StateOverall.GetCurrentPowerState();
                _old_acdc_state = _new_acdc_state;
                _report_acdc_state = _old_acdc_state;
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LogSeverity.Debug, "Initialize has exception: " + ex.Message);
            }
            Logger.Log(Logger.LogSeverity.Info, "Initialize end");
        }

        public override void WatchData()
        {
            Logger.Log(Logger.LogSeverity.Info, "WatchData begin");
            try
            {
                base.WatchData();
                StateOverall.RegisterPowerStateChanged(OnPowerStateChanged);
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LogSeverity.Debug, "WatchData has exception: " + ex.Message);
            }
            Logger.Log(Logger.LogSeverity.Info, "WatchData end");
        }

        public override void UnWatchData()
        {
            Logger.Log(Logger.LogSeverity.Info, "UnWatchData begin");
            try
            {
                base.UnWatchData();
                StateOverall.UnregisterPowerStateChanged();
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LogSeverity.Debug, "UnWatchData has exception: " + ex.Message);
            }
            Logger.Log(Logger.LogSeverity.Info, "UnWatchData end");
        }

        public override void RefreshData()
        {
            Logger.Log(Logger.LogSeverity.Info, "RefreshData begin");
            try
            {
                base.RefreshData();
                // Resynchronizes all three fields, which discards any pre-change value the getter
                // has not yet reported.
                _new_acdc_state = StateOverall.GetCurrentPowerState();
                _old_acdc_state = _new_acdc_state;
                _report_acdc_state = _old_acdc_state;
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LogSeverity.Debug, "RefreshData has exception: " + ex.Message);
            }
            Logger.Log(Logger.LogSeverity.Info, "RefreshData end");
        }

        public string ACDC
        {
            get
            {
                // Any state other than AC maps to "dc".
                string power = _report_acdc_state == StateOverall.PowerState.AC ? "ac" : "dc";
                // Example: on AC, unplug; the handler sets report=AC and new=DC, the first read
                // returns "ac" and sets report=DC, and the second read returns "dc".
                _report_acdc_state = _new_acdc_state;
                return power;
            }
        }

        private void OnPowerStateChanged(StateOverall.PowerState newState)
        {
            lock (_lock_object)
            {
                Logger.Log(Logger.LogSeverity.Info, "OnPowerStateChanged begin");
                try
                {
                    // Blocks until the wait handle is signaled; because this runs inside the lock,
                    // later notifications queue behind it.
                    SettingsDataHelper.BlockDataUpdate.WaitOne();
                    Logger.Log(Logger.LogSeverity.Info, "OnPowerStateChanged, allow to update data");
                    // Stages the pre-change state for the next ACDC read.
                    _report_acdc_state = _old_acdc_state;
                    _new_acdc_state = newState;
                    Logger.Log(Logger.LogSeverity.Info,
                        $"OnPowerStateChanged, oldstate: {_old_acdc_state}, newstate: {_new_acdc_state}");
                    // A repeated notification of the same state falls through without calling
                    // StateChanged.
                    if (_new_acdc_state != _old_acdc_state)
                    {
                        Logger.Log(Logger.LogSeverity.Info, "OnPowerStateChanged StateChanged occured");
                        bool ret = StateChanged(false);
                        Logger.Log(Logger.LogSeverity.Info, $"OnPowerStateChanged StateChanged result:{ret}");
                        // When StateChanged returns false, the staged pre-change value is dropped
                        // and the getter reports the new state straight away.
                        if (!ret)
                        {
                            _report_acdc_state = _new_acdc_state;
                        }
                        // Commits the new state, so the next notification is compared against it.
                        _old_acdc_state = _new_acdc_state;
                    }
                }
                catch (Exception ex)
                {
                    Logger.Log(Logger.LogSeverity.Debug, "OnPowerStateChanged has exception: " + ex.Message);
                }
                Logger.Log(Logger.LogSeverity.Info, "OnPowerStateChanged end");
            }
        }

    }
}
