/*
 * Reports a Calender registry entry under the NPSpeed key as "on", "off" or "unsupported" through
 * one shared instance. Initialize reads support and the current value. WatchData starts a registry
 * watcher whose handler rereads the value on change, and RefreshData resyncs it on demand.
 * _old_calender holds the last value the handler saw, _new_calender holds the latest read, and
 * _report_calender holds what the next CalenderData read returns; the getter then advances it to
 * _new_calender. When a change is signalled through StateChanged, the previous value is held back
 * for one read.
 */
using Microsoft.Win32;
using System;
using Logging;
using CyviVio.Helper;
using CyviVio.Utils;
using System.Text.Json;

namespace DataCollection.DataItems.State_battery_app
{
    public class SmartChargeScheduleData : DataBase
    {
        public static SmartChargeScheduleData Instance { get; } = new SmartChargeScheduleData();

        /// <summary>
        /// Static, so it serializes this class's change handler; CalenderData, Initialize and
        /// RefreshData do not take it.
        /// </summary>
        private static object _lock_object = new object();

        /// <summary>
        /// Nonzero when smart charge is supported; taken from SmartChargeModeData at Initialize and
        /// not reread afterwards.
        /// </summary>
        private int _smartcharge_support;
        /// <summary>
        /// 1 when the Calender key exists, else 0; reread by the handler on each registry change.
        /// </summary>
        private int _calender_support;
        private int _old_calender;
        private int _new_calender;
        /// <summary>
        /// Value the next CalenderData read reports; it differs from _new_calender only after a
        /// change for which StateChanged returned true.
        /// </summary>
        private int _report_calender;
        /// <summary>
        /// Null until WatchData finds the Calender key; disposed and cleared again by UnWatchData.
        /// </summary>
        private RegistryWatcher _registry_watcher;

        private SmartChargeScheduleData() { }

        public string CalenderData
        {
            get
            {
                string calenderData = "unsupported";
                try
                {
                    // Both checks must pass: without smart charge support or without the Calender
                    // key the result stays "unsupported", whatever value is stored.
                    if (_smartcharge_support != 0 && _calender_support == 1)
                    {
                        calenderData = _report_calender == 1 ? "on" : "off";
                    }

                    // Runs even when "unsupported" is returned, so any read consumes a pending
                    // value. Example: after a change from 0 to 1 for which StateChanged returned
                    // true, report is 0 and new is 1; the first read returns "off" and sets report
                    // to 1, and the second read returns "on".
                    _report_calender = _new_calender;
                }
                catch (Exception e)
                {
                    Logger.Log(Logger.LogSeverity.Error, "CalenderData Getter has exception: " + e.Message);
                }

                return calenderData;
            }
        }

        public override void Initialize()
        {
            Logger.Log(Logger.LogSeverity.Info, "Initialize begin");
            try
            {
                base.Initialize();

                // Support is taken from SmartChargeModeData rather than read here.
                _smartcharge_support = SmartChargeModeData.Instance.ReadSmartChargeSupport();
                _calender_support = ReadCalenderSupport();
                // When the key is missing, the three values are left as they are, which is 0 after
                // construction.
                if (_calender_support != 0)
                {
                    // Setting old and report to the same read means no change is pending right
                    // after startup.
                    _new_calender = ReadCalenderType();
                    _old_calender = _new_calender;
                    _report_calender = _old_calender;
                }

            }
            catch (Exception e)
            {
                Logger.Log(Logger.LogSeverity.Error, "Initialize has exception: " + e.Message);
            }
            Logger.Log(Logger.LogSeverity.Info, "Initialize end");
        }

        /// <summary>
        /// Only delegates to the base and logs; stopping the watcher is left to UnWatchData.
        /// </summary>
        public override void Finialize()
        {
            Logger.Log(Logger.LogSeverity.Info, "Finialize begin");
            try
            {
                base.Finialize();
            }
            catch (Exception e)
            {
                Logger.Log(Logger.LogSeverity.Error, "Finialize has exception: " + e.Message);
            }
            Logger.Log(Logger.LogSeverity.Info, "Finialize end");
        }

        public override void WatchData()
        {
            Logger.Log(Logger.LogSeverity.Info, "WatchData begin");
            try
            {
                base.WatchData();

                // The watcher is created only if the Calender key exists at this point; if it is
                // absent, no change events are handled.
                if (RegistryUtils.IsRegKeyExisting(RegistryHive.LocalMachine, @"SOFTWARE\CALTETIX\NPSpeed", @"Calender"))
                {
                    _registry_watcher = new RegistryWatcher(RegistryHive.LocalMachine, @"SOFTWARE\CALTETIX\NPSpeed\Calender");
                    _registry_watcher.RegistryKeyValueChanged += OnCalenderRegistryKeyValueChanged;
                    _registry_watcher.Start();

                }

            }
            catch (Exception e)
            {
                Logger.Log(Logger.LogSeverity.Error, "WatchData has exception: " + e.Message);
            }
            Logger.Log(Logger.LogSeverity.Info, "WatchData end");
        }

        public override void UnWatchData()
        {
            Logger.Log(Logger.LogSeverity.Info, "UnWatchData begin");
            try
            {
                base.UnWatchData();

                // Null-conditional, so UnWatchData without a running watcher, or called twice,
                // does nothing here.
                _registry_watcher?.Dispose();
                _registry_watcher = null;
            }
            catch (Exception e)
            {
                Logger.Log(Logger.LogSeverity.Error, "UnWatchData has exception: " + e.Message);
            }
            Logger.Log(Logger.LogSeverity.Info, "UnWatchData end");
        }

        public override void RefreshData()
        {
            Logger.Log(Logger.LogSeverity.Info, "RefreshData begin");
            try
            {
                base.RefreshData();

                // Unlike the change handler, this neither rereads support nor calls StateChanged;
                // it overwrites all three values and drops any value held back for the next read.
                if (_calender_support != 0)
                {
                    _new_calender = ReadCalenderType();
                    _old_calender = _new_calender;
                    _report_calender = _old_calender;
                }
            }
            catch (Exception e)
            {
                Logger.Log(Logger.LogSeverity.Error, "RefreshData has exception: " + e.Message);
            }
            Logger.Log(Logger.LogSeverity.Info, "RefreshData end");
        }

        private int ReadCalenderSupport()
        {
            Logger.Log(Logger.LogSeverity.Info, "ReadCalenderSupport begin");
            int calenderSupport = 0;
            try
            {
                // Yields only 0 or 1, so the == 1 test in CalenderData covers every supported
                // case; an exception leaves 0.
                calenderSupport = RegistryUtils.IsRegKeyExisting(RegistryHive.LocalMachine, @"SOFTWARE\CALTETIX\NPSpeed", @"Calender") == true ? 1 : 0;
            }
            catch (Exception e)
            {
                Logger.Log(Logger.LogSeverity.Error, "ReadCalenderSupport has exception: " + e.Message);
            }
            Logger.Log(Logger.LogSeverity.Info,
                string.Format("ReadCalenderSupport end, calenderSupport: {0}", calenderSupport));
            return calenderSupport;
        }

        private int ReadCalenderType()
        {
            Logger.Log(Logger.LogSeverity.Info, "ReadCalenderType begin");
            int calenderType = 0;
            try
            {
                // Gives 1 when the "type" value exists and is a non-empty string, and 0 when it is
                // empty or missing, when the key is absent, or on an exception; the content of the
                // value is not inspected further.
                if (RegistryUtils.IsRegKeyExisting(RegistryHive.LocalMachine, @"SOFTWARE\CALTETIX\NPSpeed", @"Calender"))
                {
                    var regkey_value = RegistryUtils.GetRegKeyValue(RegistryHive.LocalMachine, @"SOFTWARE\CALTETIX\NPSpeed\Calender", "type")?.ToString();
                    if (string.IsNullOrEmpty(regkey_value))
                    {
                        calenderType = 0;
                    }
                    else
                    {
                        calenderType = 1;
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Log(Logger.LogSeverity.Error, "ReadCalenderType has exception: " + e.Message);
            }
            Logger.Log(Logger.LogSeverity.Info,
                string.Format("ReadCalenderType end, calenderType: {0}", calenderType));
            return calenderType;
        }

        private void OnCalenderRegistryKeyValueChanged(object sender, RegistryWatcher.RegistryKeyValueChangedArgs e)
        {
            // The static lock makes overlapping change events update the three values one event at
            // a time.
            lock (_lock_object)
            {
                Logger.Log(Logger.LogSeverity.Info, "OnCalenderRegistryKeyValueChanged begin");
                try
                {
                    // Waits, while holding the lock, until BlockDataUpdate lets updates through;
                    // later events wait behind it on the lock.
                    SettingsDataHelper.BlockDataUpdate.WaitOne();

                    Logger.Log(Logger.LogSeverity.Info, "OnCalenderRegistryKeyValueChanged, allow to update data");

                    // Support is reread here, unlike _smartcharge_support, which keeps its
                    // Initialize value.
                    _calender_support = ReadCalenderSupport();
                    if (_calender_support == 0)
                    {
                        Logger.Log(Logger.LogSeverity.Info, "OnCalenderRegistryKeyValueChanged calender not support, return");
                        // Returning here skips the end log and leaves the three values untouched.
                        return;
                    }

                    //update _report_calender to old value before reading data in this func
                    _report_calender = _old_calender;

                    //read calender in this func
                    _new_calender = ReadCalenderType();

                    // Report was just reset to old, so a value still held back from an earlier
                    // change is dropped. Example: old 1 with report 0 pending becomes report 1
                    // before the new read.
                    Logger.Log(Logger.LogSeverity.Info, string.Format(
                "OnCalenderRegistryKeyValueChanged, oldstate: {0}, newstate: {1}", _old_calender, _new_calender));

                    // When the value is unchanged nothing is signalled, and report stays at old,
                    // which equals the current value.
                    if (_old_calender != _new_calender)
                    {
                        Logger.Log(Logger.LogSeverity.Info, "OnCalenderRegistryKeyValueChanged StateChanged occured");
                        // Its result decides whether the next CalenderData read returns the old
                        // value or the new one.
                        var ret = StateChanged(false);
                        Logger.Log(Logger.LogSeverity.Info,
                            string.Format("OnCalenderRegistryKeyValueChanged StateChanged result:{0}", ret));

                        if (!ret)
                        {
                            // StateChanged() has not reported wmi changed, then update states
                            _report_calender = _new_calender;
                        }

                        // Old advances in both cases, so the next event compares against this
                        // read.
                        _old_calender = _new_calender;
                    }
                }
                catch (Exception exec)
                {
                    Logger.Log(Logger.LogSeverity.Error, "OnCalenderRegistryKeyValueChanged has exception: " + exec.Message);
                }
                Logger.Log(Logger.LogSeverity.Info, "OnCalenderRegistryKeyValueChanged end");
            }
        }
    }
}
