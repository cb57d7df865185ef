/*
 * Reports the AdaptiveDisplayBrightnessState as a string, using three fields: the last state that
 * passed the change check, the newest incoming state, and the state the next read will return.
 * OnAlsStateChanged takes new states under a lock and drops them while eco mode is non-zero. When
 * a state differs from the last one, it calls StateChanged. The Als getter returns the pending
 * report value and then advances it to the newest state. Initialize sets the support flag; until
 * it succeeds, every read yields "unsupported".
 */
using System;
using CyviVio.Helper;
using CyviVio.Models;
using DataCollection.DataItems.State_battery_app;

namespace DataCollection.DataItems.State_other1
{
    public class AlsData : DataBase
    {
        public static AlsData Instance { get; } = new AlsData();
        private static object _lock_object = new object();
        /// <summary>
        /// Holds 1 when the provider's support flag parsed as true, otherwise 0. It stays 0 if
        /// Initialize never ran or its parse threw.
        /// </summary>
        private int _als_support;

        /// <summary>
        /// Initialize does not read a starting state, so this begins at the enum's default value.
        /// The first event carrying any other value therefore counts as a change.
        /// </summary>
        private AdaptiveDisplayBrightnessState _old_als_state;

        private AdaptiveDisplayBrightnessState _new_als_state;

        private AdaptiveDisplayBrightnessState _report_als_state;
        #region Singleton
        private AlsData() { }
        #endregion

        #region reimplement DataBase Method
        public override void Initialize()
        {
            Logging.Logger.Log(Logging.Logger.LogSeverity.INFO, "Initialize begin");
            try
            {
                base.Initialize();

                // read als support flag
                bool isAlsSupported = bool.Parse(DataProviderHelper.Instance.RequestData("state_other1", "als_issupport"));

                // bool.Parse accepts only "True" or "False" (case-insensitive). Any other reply
                // throws into the catch below and leaves support at 0.
                _als_support = isAlsSupported == true ? 1 : 0;
            }
            catch (Exception e)
            {
                Logging.Logger.Log(Logging.Logger.LogSeverity.ERROR, "Initialize has exception: " + e.Message);
            }
            Logging.Logger.Log(Logging.Logger.LogSeverity.INFO, "Initialize end");
        }

        public override void Finialize()
        {
            Logging.Logger.Log(Logging.Logger.LogSeverity.INFO, "Finialize begin");
            try
            {
                base.Finialize();
            }
            catch (Exception e)
            {
                Logging.Logger.Log(Logging.Logger.LogSeverity.ERROR, "Finialize has exception: " + e.Message);
            }
            Logging.Logger.Log(Logging.Logger.LogSeverity.INFO, "Finialize end");
        }

        public override void RefreshData()
        {
            Logging.Logger.Log(Logging.Logger.LogSeverity.INFO, "RefreshData begin");
            try
            {
                base.RefreshData();
            }
            catch (Exception e)
            {
                Logging.Logger.Log(Logging.Logger.LogSeverity.ERROR, "RefreshData has exception: " + e.Message);
            }
            Logging.Logger.Log(Logging.Logger.LogSeverity.INFO, "RefreshData end");

        }
        #endregion

        public string Als
        {
            get
            {
                var als = string.Empty;
                if (_als_support == 1)
                {
                    als = _report_als_state.ToString();
                }
                else
                {
                    als = "unsupported";
                }
                // Runs on both branches, so after a change two reads return the old state and then
                // the new one. Example: old A, event B, StateChanged true gives report A, so the
                // first read returns "A", the next "B".
                _report_als_state = _new_als_state;

                return als;
            }
        }

        public void OnAlsStateChanged(AdaptiveDisplayBrightnessState newState)
        {
            lock (_lock_object)
            {
                Logging.Logger.Log(Logging.Logger.LogSeverity.INFO, $"OnAlsStateChanged begin, newState:{newState}");
                try
                {
                    // Waits for BlockDataUpdate while holding the lock, so later ALS events queue
                    // behind this one.
                    SettingsDataHelper.BlockDataUpdate.WaitOne();
                    Logging.Logger.Log(Logging.Logger.LogSeverity.INFO, "OnAlsStateChanged, allow to update data");

                    // polling/raised event all check eco state
                    int eco_mode = EcoModeData.Instance.ReadEcoMode();
                    Logging.Logger.Log(Logging.Logger.LogSeverity.INFO, $"OnAlsStateChanged, current eco mode: {eco_mode}");
                    // A non-zero eco mode drops the event entirely: no field changes, and the
                    // return skips the "end" log.
                    if (eco_mode != 0)
                    {
                        Logging.Logger.Log(Logging.Logger.LogSeverity.WARN, "OnAlsStateChanged, skip to update als state, return");
                        return;
                    }

                    // Queues the previous state as the next report, so a reader first sees the
                    // value that held before this event.
                    _report_als_state = _old_als_state;
                    _new_als_state = newState;
                    Logging.Logger.Log(Logging.Logger.LogSeverity.INFO, $"OnAlsStateChanged, oldstate: {_old_als_state}, newstate: {_new_als_state}");

                    if (_new_als_state != _old_als_state)
                    {
                        Logging.Logger.Log(Logging.Logger.LogSeverity.INFO, "OnAlsStateChanged StateChanged occured");
                        bool bRet = StateChanged(false);
                        Logging.Logger.Log(Logging.Logger.LogSeverity.INFO, $"OnAlsStateChanged StateChanged result:{bRet}");
                        // If StateChanged returns false, the report jumps straight to the new
                        // state, so the next read shows it.
                        if (!bRet)
                        {
                            _report_als_state = _new_als_state;
                        }
                        _old_als_state = _new_als_state;
                    }
                }
                catch (Exception e)
                {
                    Logging.Logger.Log(Logging.Logger.LogSeverity.ERROR, $"OnAlsStateChanged has exception: {e.Message}");
                }
                Logging.Logger.Log(Logging.Logger.LogSeverity.INFO, "OnAlsStateChanged end");
            }
        }
    }
}
