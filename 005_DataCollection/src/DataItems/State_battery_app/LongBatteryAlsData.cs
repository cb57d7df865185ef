/*
 * Tracks the AlsCheckVal setting under the ALS registry key, gated by that key's Capibility value,
 * and reports it through AlsData as on, off or unsupported. Initialize and RefreshData seed old,
 * new and report copies of the setting. WatchData attaches a RegistryWatcher whose handler
 * re-reads both values and calls StateChanged when the setting really changes. The getter returns
 * the report copy and then advances it to the new copy, so after a change that StateChanged
 * returns true for, the previous state is reported once.
 */
using System;
using System.Management;
using Microsoft.Win32;
using CyviVio.Helper;

namespace DataCollection.DataItems.State_battery_app
{
    /// <summary>
    /// Singleton reached through Instance; the handler, the getter and the lifecycle methods share
    /// its fields.
    /// </summary>
    public class LongBatteryAlsData : DataBase
    {
        public static LongBatteryAlsData Instance { get; } = new LongBatteryAlsData();
        private LongBatteryAlsData()
        {

        }
        /// <summary>
        /// Serializes OnAlsRegistryKeyValueChanged calls coming from the watcher.
        /// </summary>
        private static object _lock_object = new object();

        /// <summary>
        /// Parsed Capibility value; 0 means the key or value is absent or did not parse as an
        /// integer.
        /// </summary>
        private int _als_support;
        /// <summary>
        /// Old is the last value accepted by the handler, new is the latest read, and report is
        /// what AlsData returns next.
        /// </summary>
        private int _old_alscheck;
        private int _new_alscheck;
        private int _report_alscheck;

        private RegistryWatcher _registry_watcher;

        /// <summary>
        /// When capability is 0, the check fields are not read and keep their earlier values (0 on
        /// first run).
        /// </summary>
        public override void Initialize()
        {
            Logging.Logger.Log(Logging.Logger.LogSeverity.Info, "Initialize begin");
            try
            {
                base.Initialize();
                _als_support = ReadAlsCapibility();
                if (_als_support != 0)
                {
                    // need to check als check when als supported
                    _new_alscheck = ReadAlsCheck();
                    _old_alscheck = _new_alscheck;
                    _report_alscheck = _old_alscheck;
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
        /// Re-seeds the check copies without reading capability again, so it relies on the value
        /// from Initialize or from the last event.
        /// </summary>
        public override void RefreshData()
        {
            Logging.Logger.Log(Logging.Logger.LogSeverity.Info, "RefreshData begin");
            try
            {
                base.RefreshData();
                if (_als_support != 0)
                {
                    // need to check als check when als supported
                    _new_alscheck = ReadAlsCheck();
                    _old_alscheck = _new_alscheck;
                    _report_alscheck = _old_alscheck;
                }
            }
            catch (Exception e)
            {
                Logging.Logger.Log(Logging.Logger.LogSeverity.Error_1, "RefreshData has exception: " + e.Message);
            }
            Logging.Logger.Log(Logging.Logger.LogSeverity.Info, "RefreshData end");
        }

        /// <summary>
        /// Only a capability of exactly 1 gives on or off; 0 or any other number gives unsupported.
        /// Only AlsCheckVal 1 means on, so 0, 2 or an unreadable value gives off. Every read
        /// advances _report_alscheck to _new_alscheck, which ends any one-read lag.
        /// </summary>
        public string AlsData
        {
            get
            {
                string result = string.Empty;
                try
                {
                    if (_als_support == 1)
                    {
                        result = (_report_alscheck == 1) ? "on" : "off";
                    }
                    else
                    {
                        result = "unsupported";
                    }
                    _report_alscheck = _new_alscheck;
                    return result;
                }
                catch (Exception ex)
                {
                    Logging.Logger.Log(Logging.Logger.LogSeverity.Error_1, "AlsData Getter Has an exception: " + ex.Message);
                }


                return result;
            }
        }

        /// <summary>
        /// The watcher is created only if the ALS key exists at this moment; a key created later is
        /// not watched until WatchData runs again.
        /// </summary>
        public override void WatchData()
        {
            Logging.Logger.Log(Logging.Logger.LogSeverity.Info, "WatchData begin");
            try
            {
                base.WatchData();
                if (CyviVio.Utils.RegistryUtils.IsRegKeyExisting(RegistryHive.LocalMachine, @"SOFTWARE\CALTETIX\NPSpeed", "ALS") == true)
                {
                    _registry_watcher = new RegistryWatcher(RegistryHive.LocalMachine, @"SOFTWARE\CALTETIX\NPSpeed\ALS");
                    _registry_watcher.RegistryKeyValueChanged += OnAlsRegistryKeyValueChanged;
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
        /// The null-conditional skips Dispose when no watcher was created, and clearing the field
        /// makes a second call harmless.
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
        /// Returns Capibility as an integer. It returns 0 when the key is missing, when the value
        /// is empty, or when the text does not parse, because the exception is caught and logged.
        /// </summary>
        private int ReadAlsCapibility()
        {
            Logging.Logger.Log(Logging.Logger.LogSeverity.Info, "ReadAlsCapibility begin");
            int alsCapibility = 0;
            try
            {
                if (CyviVio.Utils.RegistryUtils.IsRegKeyExisting(RegistryHive.LocalMachine, @"SOFTWARE\CALTETIX\NPSpeed", "ALS") == true)
                {
                    String alsCapibility_value = CyviVio.Utils.RegistryUtils.GetRegKeyValue(RegistryHive.LocalMachine, @"SOFTWARE\CALTETIX\NPSpeed\ALS", "Capibility")?.ToString();
                    if (!string.IsNullOrEmpty(alsCapibility_value))
                    {
                        alsCapibility = int.Parse(alsCapibility_value);
                    }
                }
            }
            catch (Exception e)
            {
                Logging.Logger.Log(Logging.Logger.LogSeverity.Error_1, "ReadAlsCapibility has exception: " + e.Message);
            }
            Logging.Logger.Log(Logging.Logger.LogSeverity.Info, string.Format("ReadAlsCapibility end, alsCapibility: {0}", alsCapibility));
            return alsCapibility;
        }

        /// <summary>
        /// Same pattern as ReadAlsCapibility, applied to AlsCheckVal; the key is checked on every
        /// call, so a removed key yields 0.
        /// </summary>
        private int ReadAlsCheck()
        {
            Logging.Logger.Log(Logging.Logger.LogSeverity.Info, "ReadAlsCheck begin");
            int alsCheck = 0;
            try
            {
                if (CyviVio.Utils.RegistryUtils.IsRegKeyExisting(RegistryHive.LocalMachine, @"SOFTWARE\CALTETIX\NPSpeed", "ALS") == true)
                {
                    String alsCheck_value = CyviVio.Utils.RegistryUtils.GetRegKeyValue(RegistryHive.LocalMachine, @"SOFTWARE\CALTETIX\NPSpeed\ALS", "AlsCheckVal")?.ToString();
                    if (!string.IsNullOrEmpty(alsCheck_value))
                    {
                        alsCheck = int.Parse(alsCheck_value);
                    }
                }
            }
            catch (Exception e)
            {
                Logging.Logger.Log(Logging.Logger.LogSeverity.Error_1, "ReadAlsCheck has exception: " + e.Message);
            }
            Logging.Logger.Log(Logging.Logger.LogSeverity.Info, string.Format("ReadAlsCheck end, alsCheck: {0}", alsCheck));
            return alsCheck;
        }

        /// <summary>
        /// Runs on the watcher's thread under _lock_object, and only after BlockDataUpdate is
        /// signalled. Capability is read again first, so if it drops to 0, AlsData returns
        /// unsupported from then on.
        /// </summary>
        private void OnAlsRegistryKeyValueChanged(object sender, RegistryWatcher.RegistryKeyValueChangedArgs e)
        {
            lock (_lock_object)
            {
                Logging.Logger.Log(Logging.Logger.LogSeverity.Info, "OnAlsRegistryKeyValueChanged begin");
                try
                {

                    SettingsDataHelper.BlockDataUpdate.WaitOne();
                    Logging.Logger.Log(Logging.Logger.LogSeverity.Info, "OnAlsRegistryKeyValueChanged, allow to update data");

                    _als_support = ReadAlsCapibility();
                    // The early return leaves the check copies untouched and skips the end log
                    // line; leaving the lock block still releases the lock.
                    if (_als_support == 0)
                    {
                        Logging.Logger.Log(Logging.Logger.LogSeverity.Info, "OnAlsRegistryKeyValueChanged als not support, return");
                        return;
                    }

                    // Resetting report to old discards any pending value that was never read.
                    // Example: old 0, AlsCheckVal becomes 1; if StateChanged returns true, report
                    // stays 0, so AlsData returns off once and on afterwards; if it returns false,
                    // report becomes 1 at once.
                    _report_alscheck = _old_alscheck;
                    _new_alscheck = ReadAlsCheck();
                    Logging.Logger.Log(Logging.Logger.LogSeverity.Info, string.Format("OnAlsRegistryKeyValueChanged, oldstate: {0}, newstate: {1}", _old_alscheck, _new_alscheck));
                    if (_old_alscheck != _new_alscheck)
                    {
                        Logging.Logger.Log(Logging.Logger.LogSeverity.Info, "OnAlsRegistryKeyValueChanged StateChanged occured");

                        bool result = StateChanged(false);

                        Logging.Logger.Log(Logging.Logger.LogSeverity.Info, string.Format("OnAlsRegistryKeyValueChanged StateChanged result:{0}", result));
                        if (result == false)
                        {
                            _report_alscheck = _new_alscheck;
                        }
                        // Advancing old turns a repeated event with the same value into a no-op.
                        _old_alscheck = _new_alscheck;
                    }
                }
                catch (Exception ex)
                {
                    Logging.Logger.Log(Logging.Logger.LogSeverity.Error_1, "OnAlsRegistryKeyValueChanged has exception: " + ex.Message);
                }
                Logging.Logger.Log(Logging.Logger.LogSeverity.Info, "OnAlsRegistryKeyValueChanged end");
            }
        }
    }
}
