/*
 * Tracks a setting under the Calender registry key and reports it through CalenderData as on, off
 * or unsupported. Support means only that the Calender key exists, and the setting counts as on
 * when its type value is non-empty. The state is therefore a presence test, not the stored value.
 * Initialize and RefreshData seed old, new and report copies. WatchData attaches a RegistryWatcher
 * whose handler re-reads both values and calls StateChanged on a change, and CalenderData returns
 * the report copy before advancing it.
 */
using System;
using System.Management;
using Microsoft.Win32;
using CyviVio.Helper;

namespace DataCollection.DataItems.State_battery_app
{
    /// <summary>
    /// Singleton reached through Instance; the event handler, the getter and the lifecycle methods
    /// share the fields below.
    /// </summary>
    public class LongbatteryScheduleData : DataBase
    {
        public static LongbatteryScheduleData Instance { get; } = new LongbatteryScheduleData();
        private LongbatteryScheduleData()
        {

        }
        /// <summary>
        /// Serializes OnCalenderRegistryKeyValueChanged calls coming from the watcher.
        /// </summary>
        private static object _lock_object = new object();

        /// <summary>
        /// 1 when the Calender key exists, otherwise 0; Initialize and each change event set it.
        /// </summary>
        private int _calender_support;
        /// <summary>
        /// Old is the last value accepted by the handler, new is the latest read, and report is
        /// what CalenderData returns next; each holds 1 or 0.
        /// </summary>
        private int _old_calender;
        private int _new_calender;
        private int _report_calender;

        private RegistryWatcher _registry_watcher;

        /// <summary>
        /// Returns on or off from the report copy when support is 1, otherwise unsupported, and
        /// then advances report to new. If an exception occurs, whatever result holds at that point
        /// is returned, possibly an empty string.
        /// </summary>
        public string CalenderData
        {
            get
            {
                string result = string.Empty;
                try
                {
                    if (_calender_support == 1)
                    {
                        result = (_report_calender == 1) ? "on" : "off";
                    }
                    else
                    {
                        result = "unsupported";
                    }
                    _report_calender = _new_calender;
                }
                catch (Exception ex)
                {
                    Logging.Logger.Log(Logging.Logger.LogSeverity.Error_1, "CalenderData Getter has exception: " + ex.Message);
                }

                return result;
            }
        }

        /// <summary>
        /// When the key is absent, the type fields are not read and keep their earlier values.
        /// </summary>
        public override void Initialize()
        {
            Logging.Logger.Log(Logging.Logger.LogSeverity.Info, "Initialize begin");
            try
            {
                // Call DataBase's initialize
                base.Initialize();
                _calender_support = ReadCalenderSupport();
                if (_calender_support != 0)
                {
                    _new_calender = ReadCalenderType();
                    _old_calender = _new_calender;
                    _report_calender = _old_calender;
                }
            }
            catch (Exception e)
            {
                Logging.Logger.Log(Logging.Logger.LogSeverity.Error_1, "Initialize has exception: " + e.Message);
            }
            Logging.Logger.Log(Logging.Logger.LogSeverity.Info, "Initialize end");
        }
        public override void Finialize()
        {
            Logging.Logger.Log(Logging.Logger.LogSeverity.Info, "Finialize begin");
            try
            {
                base.Finialize();
            }
            catch (Exception e)
            {
                Logging.Logger.Log(Logging.Logger.LogSeverity.Error_1, "Finialize has exception: " + e.Message);
            }
            Logging.Logger.Log(Logging.Logger.LogSeverity.Info, "Finialize end");
        }

        /// <summary>
        /// Watches only if the Calender key exists at this moment; a key created later is not
        /// watched until WatchData runs again.
        /// </summary>
        public override void WatchData()
        {
            Logging.Logger.Log(Logging.Logger.LogSeverity.Info, "WatchData begin");
            try
            {

                base.WatchData();
                if (CyviVio.Utils.RegistryUtils.IsRegKeyExisting(RegistryHive.LocalMachine, @"SOFTWARE\CALTETIX\NPSpeed", "Calender") == true)
                {
                    _registry_watcher = new RegistryWatcher(RegistryHive.LocalMachine, @"SOFTWARE\CALTETIX\NPSpeed\Calender");
                    _registry_watcher.RegistryKeyValueChanged += OnCalenderRegistryKeyValueChanged;
                    _registry_watcher.Start();
                }

            }
            catch (Exception e)
            {
                Logging.Logger.Log(Logging.Logger.LogSeverity.Error_1, "WatchData has exception: " + e.Message);
            }
            Logging.Logger.Log(Logging.Logger.LogSeverity.Info, "WatchData end");

        }

        /// <summary>
        /// Disposes the watcher if one was created and clears the field, so a second call does
        /// nothing.
        /// </summary>
        public override void UnWatchData()
        {
            Logging.Logger.Log(Logging.Logger.LogSeverity.Info, "UnWatchData begin");
            try
            {
                // must unwatch registry first!
                base.UnWatchData();

                _registry_watcher?.Dispose();
                _registry_watcher = null;
            }
            catch (Exception e)
            {
                Logging.Logger.Log(Logging.Logger.LogSeverity.Error_1, "UnWatchData has exception: " + e.Message);
            }
            Logging.Logger.Log(Logging.Logger.LogSeverity.Info, "UnWatchData end");
        }

        /// <summary>
        /// Relies on the support flag from Initialize or the last event and does not check the key
        /// again.
        /// </summary>
        public override void RefreshData()
        {
            Logging.Logger.Log(Logging.Logger.LogSeverity.Info, "RefreshData begin");
            try
            {
                base.RefreshData();
                if (_calender_support != 0)
                {
                    _new_calender = ReadCalenderType();
                    _old_calender = _new_calender;
                    _report_calender = _old_calender;
                }
            }
            catch (Exception e)
            {
                Logging.Logger.Log(Logging.Logger.LogSeverity.Error_1, "RefreshData has exception: " + e.Message);
            }
            Logging.Logger.Log(Logging.Logger.LogSeverity.Info, "RefreshData end");
        }

        /// <summary>
        /// Support is key existence alone; an exception from the check is logged and yields 0.
        /// </summary>
        private int ReadCalenderSupport()
        {
            Logging.Logger.Log(Logging.Logger.LogSeverity.Info, "ReadCalenderSupport begin");
            int calenderSupport = 0;
            try
            {
                calenderSupport = (CyviVio.Utils.RegistryUtils.IsRegKeyExisting(RegistryHive.LocalMachine, @"SOFTWARE\CALTETIX\NPSpeed", "Calender") == true) ? 1 : 0;
            }
            catch (Exception e)
            {
                Logging.Logger.Log(Logging.Logger.LogSeverity.Error_1, "ReadCalenderSupport has exception: " + e.Message);
            }
            Logging.Logger.Log(Logging.Logger.LogSeverity.Info, string.Format("ReadCalenderSupport end, calenderSupport: {0}", calenderSupport));

            return calenderSupport;
        }

        /// <summary>
        /// Gives 1 when the type value under Calender is present and non-empty, whatever it
        /// contains, and 0 when it is missing or empty or the key is gone. Example: type set to any
        /// text gives 1, and type deleted gives 0.
        /// </summary>
        private int ReadCalenderType()
        {
            Logging.Logger.Log(Logging.Logger.LogSeverity.Info, "ReadCalenderType begin");
            int calenderType = 0;
            try
            {
                if (CyviVio.Utils.RegistryUtils.IsRegKeyExisting(RegistryHive.LocalMachine, @"SOFTWARE\CALTETIX\NPSpeed", "Calender") == true)
                {
                    calenderType = (string.IsNullOrEmpty(CyviVio.Utils.RegistryUtils.GetRegKeyValue(RegistryHive.LocalMachine, @"SOFTWARE\CALTETIX\NPSpeed\Calender", "type")?.ToString()) == false) ? 1 : 0;
                }
            }
            catch (Exception e)
            {
                Logging.Logger.Log(Logging.Logger.LogSeverity.Error_1, "ReadCalenderType has exception: " + e.Message);
            }
            Logging.Logger.Log(Logging.Logger.LogSeverity.Info, string.Format("ReadCalenderType end, calenderType: {0}", calenderType));
            return calenderType;
        }

        /// <summary>
        /// Serialized by _lock_object and held until BlockDataUpdate is signalled. If the key has
        /// disappeared, support becomes 0 and the method returns early, which leaves the type
        /// copies as they were but makes CalenderData report unsupported.
        /// </summary>
        private void OnCalenderRegistryKeyValueChanged(object sender, RegistryWatcher.RegistryKeyValueChangedArgs e)
        {
            lock (_lock_object)
            {
                Logging.Logger.Log(Logging.Logger.LogSeverity.Info, "OnCalenderRegistryKeyValueChanged begin");
                try
                {
                    SettingsDataHelper.BlockDataUpdate.WaitOne();
                    Logging.Logger.Log(Logging.Logger.LogSeverity.Info, "OnCalenderRegistryKeyValueChanged, allow to update data");
                    _calender_support = ReadCalenderSupport();
                    if (_calender_support == 0)
                    {
                        Logging.Logger.Log(Logging.Logger.LogSeverity.Info, "OnCalenderRegistryKeyValueChanged calender not support, return");
                        return;
                    }
                    // Any pending value that was never read is replaced by the pre-change state.
                    // Example: old 1, type value cleared, new 0; if StateChanged returns true,
                    // CalenderData reports on once more and then off; if it returns false, it
                    // reports off at once.
                    _report_calender = _old_calender;
                    _new_calender = ReadCalenderType();
                    Logging.Logger.Log(Logging.Logger.LogSeverity.Info, string.Format("OnCalenderRegistryKeyValueChanged, oldstate: {0}, newstate: {1}", _old_calender, _new_calender));
                    if (_old_calender != _new_calender)
                    {
                        Logging.Logger.Log(Logging.Logger.LogSeverity.Info, "OnCalenderRegistryKeyValueChanged StateChanged occured");

                        bool result = StateChanged(false);

                        Logging.Logger.Log(Logging.Logger.LogSeverity.Info, string.Format("OnCalenderRegistryKeyValueChanged StateChanged result:{0}", result));
                        if (result == false)
                        {
                            _report_calender = _new_calender;
                        }
                        // Advancing old turns a repeated event with the same value into a no-op.
                        _old_calender = _new_calender;
                    }
                }
                catch (Exception ex)
                {
                    Logging.Logger.Log(Logging.Logger.LogSeverity.Error_1, "OnCalenderRegistryKeyValueChanged has exception: " + ex.Message);
                }
                Logging.Logger.Log(Logging.Logger.LogSeverity.Info, "OnCalenderRegistryKeyValueChanged end");
            }
        }
    }
}
