/*
 * Reports the current smart standby mode, derived from registry values under a SmartStandby key in
 * the local machine hive. Initialize and RefreshData read a support flag and four state flags,
 * then compute the mode with GetSmartStandyDataImpl, which must run after those reads because it
 * uses the stored flags. WatchData starts a registry watcher whose change handler rereads the
 * flags, compares them with the previous ones and calls StateChanged when any differ. The getter
 * and the handler share the report field, so unless StateChanged returns false, the first read
 * after a change gives the earlier mode.
 */
using Logging;
using Microsoft.Win32;
using CyviVio.Helper;
using CyviVio.Utils;
using System;

namespace DataCollection.DataItems.State_battery_app
{
    public class SmartStandyModeData : DataBase
    {
        public static SmartStandyModeData Instance { get; } = new SmartStandyModeData();

        private SmartStandyModeData()
        {
        }

        /// <summary>
        /// Returns the stored report value, then moves the report field to the newest computed
        /// mode, so consecutive reads can differ. After a change handled with StateChanged
        /// returning true, the first read gives the previous mode and the next read gives the new
        /// one. Without support the getter returns unsupported and leaves the fields untouched.
        /// </summary>
        public string SmartStandyData
        {
            get
            {
                string smartStandyData = string.Empty;
                try
                {
                    if (_smartstandby_support != 0)
                    {
                        smartStandyData = _report_smartstandby_mode;
                        _report_smartstandby_mode = _new_smartstandby_mode;
                    }
                    else
                    {
                        smartStandyData = "unsupported";
                    }
                }
                catch (Exception ex)
                {
                    Logger.Log(Logger.LogSeverity.Error, "SmartStandyData Getter has exception: " + ex.Message);
                }
                return smartStandyData;
            }
        }
        /// <summary>
        /// Seeds the old and new copy of each flag with the same reading, so the first registry
        /// change is compared against the state at startup. All three mode fields start out equal.
        /// If the key is missing, support stays 0 and the flags keep their current values.
        /// </summary>
        public override void Initialize()
        {
            Logger.Log(Logger.LogSeverity.Information, "Initialize begin");

            try
            {
                base.Initialize();

                _smartstandby_support = ReadSmartStandbySupport();
                if (_smartstandby_support != 0)
                {
                    _new_isenable = ReadSmartStandbyIsEnable();
                    _old_isenable = _new_isenable;

                    _new_isautonomic = ReadSmartStandbyIsAutonomic();
                    _old_isautonomic = _new_isautonomic;

                    _new_isautotrained = ReadSmartStandbyIsAutoTrained();
                    _old_isautotrained = _new_isautotrained;

                    _new_ismanualdefault = ReadSmartStandbyIsManualDefault();
                    _old_ismanualdefault = _new_ismanualdefault;

                    // This runs last because GetSmartStandyDataImpl reads _smartstandby_support
                    // and the _new_ flags that are set just above.
                    _new_smartstandby_mode = GetSmartStandyDataImpl();
                    _old_smartstandby_mode = _new_smartstandby_mode;
                    _report_smartstandby_mode = _old_smartstandby_mode;
                }
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LogSeverity.Error, "Initialize has exception: " + ex.Message);
            }

            Logger.Log(Logger.LogSeverity.Information, "Initialize end");
        }
        public override void Finialize()
        {
            Logger.Log(Logger.LogSeverity.Information, "Finialize begin");
            try
            {
                base.Finialize();
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LogSeverity.Error, "Finialize has exception: " + ex.Message);
            }
            Logger.Log(Logger.LogSeverity.Information, "Finialize end");
        }
        /// <summary>
        /// The watcher is created only if the SmartStandby key exists at this moment. A key that
        /// appears later is not watched until WatchData runs again.
        /// </summary>
        public override void WatchData()
        {
            Logger.Log(Logger.LogSeverity.Information, "WatchData begin");
            try
            {
                base.WatchData();

                if (RegistryUtils.IsRegKeyExisting(RegistryHive.LocalMachine, @"SOFTWARE\WOW6432Node\Evritra", @"SmartStandby"))
                {
                    _registry_watcher = new CyviVio.Helper.RegistryWatcher(RegistryHive.LocalMachine, @"SOFTWARE\WOW6432Node\Evritra\SmartStandby");
                    _registry_watcher.RegistryKeyValueChanged += OnSmartStandbyRegistryKeyValueChanged;
                    _registry_watcher.Start();
                }
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LogSeverity.Error, "WatchData has exception: " + ex.Message);
            }
            Logger.Log(Logger.LogSeverity.Information, "WatchData end");
        }
        /// <summary>
        /// Disposing and nulling the watcher stops further change callbacks from it. The
        /// null-conditional call makes this a no-op when WatchData never created a watcher.
        /// </summary>
        public override void UnWatchData()
        {
            Logger.Log(Logger.LogSeverity.Information, "UnWatchData begin");
            try
            {
                base.UnWatchData();

                _registry_watcher?.Dispose();
                _registry_watcher = null;
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LogSeverity.Error, "UnWatchData has exception: " + ex.Message);
            }
            Logger.Log(Logger.LogSeverity.Information, "UnWatchData end");
        }
        /// <summary>
        /// Unlike Initialize, this does not reread the support flag, so it refreshes only when
        /// support was found earlier. Like Initialize, it sets each old copy equal to the new
        /// reading, so the handler compares later changes against this state.
        /// </summary>
        public override void RefreshData()
        {
            Logger.Log(Logger.LogSeverity.Information, "RefreshData begin");

            try
            {
                base.RefreshData();

                if (_smartstandby_support != 0)
                {
                    _new_isenable = ReadSmartStandbyIsEnable();
                    _old_isenable = _new_isenable;

                    _new_isautonomic = ReadSmartStandbyIsAutonomic();
                    _old_isautonomic = _new_isautonomic;

                    _new_isautotrained = ReadSmartStandbyIsAutoTrained();
                    _old_isautotrained = _new_isautotrained;

                    _new_ismanualdefault = ReadSmartStandbyIsManualDefault();
                    _old_ismanualdefault = _new_ismanualdefault;

                    _new_smartstandby_mode = GetSmartStandyDataImpl();
                    _old_smartstandby_mode = _new_smartstandby_mode;
                    _report_smartstandby_mode = _old_smartstandby_mode;
                }
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LogSeverity.Error, "RefreshData has exception: " + ex.Message);
            }
            Logger.Log(Logger.LogSeverity.Information, "RefreshData end");
        }
        /// <summary>
        /// Support means only that the SmartStandby subkey exists. The result is 1 when the key is
        /// present, and 0 when it is absent or the check throws.
        /// </summary>
        private int ReadSmartStandbySupport()
        {
            Logger.Log(Logger.LogSeverity.Information, "ReadSmartStandbySupport begin");
            int smartStandbySupport = 0;
            try
            {
                smartStandbySupport = RegistryUtils.IsRegKeyExisting(RegistryHive.LocalMachine, @"SOFTWARE\WOW6432Node\Evritra", @"SmartStandby") ? 1 : 0;
            }
            catch(Exception ex)
            {
                Logger.Log(Logger.LogSeverity.Error, "ReadSmartStandbySupport has exception: " + ex.Message);
            }

            Logger.Log(Logger.LogSeverity.Information, string.Format("ReadSmartStandbySupport end, smartStandbySupport: {0}", smartStandbySupport));
            return smartStandbySupport;
        }
        /// <summary>
        /// Returns the IsAutonomic value parsed as an integer. A missing key, an empty value or
        /// text that int.Parse rejects all leave the result at 0.
        /// </summary>
        private int ReadSmartStandbyIsAutonomic()
        {
            Logger.Log(Logger.LogSeverity.Information, "ReadSmartStandbyIsAutonomic begin");
            int isAutonomic = 0;
            try
            {
                if (RegistryUtils.IsRegKeyExisting(RegistryHive.LocalMachine, @"SOFTWARE\WOW6432Node\Evritra", @"SmartStandby"))
                {
                    string isAutonomicValue = RegistryUtils.GetRegKeyValue(RegistryHive.LocalMachine, @"SOFTWARE\WOW6432Node\Evritra\SmartStandby", "IsAutonomic")?.ToString();
                    if (!string.IsNullOrEmpty(isAutonomicValue))
                    {
                        isAutonomic = int.Parse(isAutonomicValue);
                    }
                }
            }
            catch(Exception ex)
            {
                Logger.Log(Logger.LogSeverity.Error, "ReadSmartStandbyIsAutonomic has exception: " + ex.Message);
            }

            Logger.Log(Logger.LogSeverity.Information, string.Format("ReadSmartStandbyIsAutonomic end, isAutonomic: {0}", isAutonomic));
            return isAutonomic;
        }
        /// <summary>
        /// Same approach as ReadSmartStandbyIsAutonomic, applied to the IsEnabled value, with 0 as
        /// the fallback.
        /// </summary>
        private int ReadSmartStandbyIsEnable()
        {
            Logger.Log(Logger.LogSeverity.Information, "ReadSmartStandbyIsEnable begin");
            int isEnable = 0;
            try
            {
                if (RegistryUtils.IsRegKeyExisting(RegistryHive.LocalMachine, @"SOFTWARE\WOW6432Node\Evritra", @"SmartStandby"))
                {
                    string isEnableValue = RegistryUtils.GetRegKeyValue(RegistryHive.LocalMachine, @"SOFTWARE\WOW6432Node\Evritra\SmartStandby", "IsEnabled")?.ToString();
                    if (!string.IsNullOrEmpty(isEnableValue))
                    {
                        isEnable = int.Parse(isEnableValue);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LogSeverity.Error, "ReadSmartStandbyIsEnable has exception: " + ex.Message);
            }

            Logger.Log(Logger.LogSeverity.Information, string.Format("ReadSmartStandbyIsEnable end, isEnable: {0}", isEnable));
            return isEnable;
        }
        /// <summary>
        /// Counts as trained when SmartActiveHours under the Autonomic subkey has any non-empty
        /// value. The content of that value is not parsed.
        /// </summary>
        private int ReadSmartStandbyIsAutoTrained()
        {
            Logger.Log(Logger.LogSeverity.Information, "ReadSmartStandbyIsAutoTrained begin");
            int isAutoTrained = 0;
            try
            {
                if (RegistryUtils.IsRegKeyExisting(RegistryHive.LocalMachine, @"SOFTWARE\WOW6432Node\Evritra", @"SmartStandby"))
                {
                    string smartActiveHoursValue = RegistryUtils.GetRegKeyValue(RegistryHive.LocalMachine, @"SOFTWARE\WOW6432Node\Evritra\SmartStandby\Autonomic", "SmartActiveHours")?.ToString();
                    if (!string.IsNullOrEmpty(smartActiveHoursValue))
                    {
                        isAutoTrained = 1;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LogSeverity.Error, "ReadSmartStandbyIsAutoTrained has exception: " + ex.Message);
            }

            Logger.Log(Logger.LogSeverity.Information, string.Format("ReadSmartStandbyIsAutoTrained end, isAutoTrained: {0}", isAutoTrained));
            return isAutoTrained;
        }
        private int ReadSmartStandbyIsManualDefault()
        {
            Logger.Log(Logger.LogSeverity.Information, "ReadSmartStandbyIsManualDefault begin");
            // The result starts at 1, so a missing key, or a read or parse that throws, gives 1.
            // It becomes 2 only when the key exists and the schedule differs from the values
            // compared below.
            int isManualDefault = 1;
            try
            {
                if (RegistryUtils.IsRegKeyExisting(RegistryHive.LocalMachine, @"SOFTWARE\WOW6432Node\Evritra", @"SmartStandby"))
                {
                    string activeTimeStart = RegistryUtils.GetRegKeyValue(RegistryHive.LocalMachine, @"SOFTWARE\WOW6432Node\Evritra\SmartStandby", "ActiveTimeStart")?.ToString();
                    string activeTimeEnd = RegistryUtils.GetRegKeyValue(RegistryHive.LocalMachine, @"SOFTWARE\WOW6432Node\Evritra\SmartStandby", "ActiveTimeEnd")?.ToString();
                    string dayOfWeekOffValue = RegistryUtils.GetRegKeyValue(RegistryHive.LocalMachine, @"SOFTWARE\WOW6432Node\Evritra\SmartStandby", "DayOfWeekOff")?.ToString();
                    int dayOfWeekOff = 0;
                    if (!string.IsNullOrEmpty(dayOfWeekOffValue))
                    {
                        dayOfWeekOff = int.Parse(dayOfWeekOffValue);
                    }

                    // Any single difference gives 2: ActiveTimeStart 08:00 with the other two
                    // values matching still gives 2. A missing DayOfWeekOff counts as 0, which
                    // differs from 130 and so also gives 2.
                    if (activeTimeStart != "07:00" || activeTimeEnd != "23:00" || dayOfWeekOff != 130)
                    {
                        isManualDefault = 2;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LogSeverity.Error, "ReadSmartStandbyIsManualDefault has exception: " + ex.Message);
            }

            Logger.Log(Logger.LogSeverity.Information, string.Format("ReadSmartStandbyIsManualDefault end, isManualDefault: {0}", isManualDefault));
            return isManualDefault;
        }

        /// <summary>
        /// Maps the stored flags to a mode name. The result is unsupported without support and
        /// supported_off when IsEnabled is 0. Otherwise it is one of four names, chosen by
        /// IsAutonomic together with either the trained flag or the manual-default flag.
        /// </summary>
        private string GetSmartStandyDataImpl()
        {
            Logger.Log(Logger.LogSeverity.Information, "GetSmartStandyDataImpl begin");
            string smartStandyData = string.Empty;
            try
            {
                if (_smartstandby_support == 0)
                {
                    smartStandyData = "unsupported";
                }
                else if (_new_isenable == 0)
                {
                    smartStandyData = "supported_off";
                }
                else
                {
                    // The four checks are not linked with else. Still, the autonomic tests split
                    // the cases, and the manual-default flag only ever holds 1 or 2, so exactly
                    // one check sets the name. For example, enabled 1, autonomic 0 and
                    // manual-default 2 give manual_tuning.
                    if(_new_isautonomic != 0 && _new_isautotrained != 0)
                    {
                        smartStandyData = "auto_trained";
                    }

                    if(_new_isautonomic != 0 && _new_isautotrained == 0)
                    {
                        smartStandyData = "auto_not_trained";
                    }

                    if(_new_isautonomic == 0 && _new_ismanualdefault == 1)
                    {
                        smartStandyData = "manual_default";
                    }

                    if (_new_isautonomic == 0 && _new_ismanualdefault == 2)
                    {
                        smartStandyData = "manual_tuning";
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LogSeverity.Error, "GetSmartStandyDataImpl has exception: " + ex.Message);
            }

            Logger.Log(Logger.LogSeverity.Information, "GetSmartStandyDataImpl end, isAutoTrained: " + smartStandyData);
            return smartStandyData;
        }

        /// <summary>
        /// Serializes the change handler, so two callbacks cannot interleave their registry reads
        /// and the old/new comparison.
        /// </summary>
        private static object _lock_object = new object();
        private RegistryWatcher _registry_watcher;
        /// <summary>
        /// Each flag has an old copy and a new copy. The old copy holds the state last compared,
        /// seeded by Initialize or RefreshData and updated after StateChanged. The new copy holds
        /// the latest reading. The handler compares the copies pair by pair.
        /// </summary>
        private int _old_isenable = 0;
        private int _new_isenable = 0;
        private int _old_isautonomic = 0;
        private int _new_isautonomic = 0;
        private int _old_isautotrained = 0;
        private int _new_isautotrained = 0;
        /// <summary>
        /// Starts at 2, one of the two values that ReadSmartStandbyIsManualDefault returns.
        /// </summary>
        private int _old_ismanualdefault = 2;
        private int _new_ismanualdefault = 2;
        /// <summary>
        /// The old mode is the one computed at the end of the last handler run or seed. The handler
        /// copies it into the report field before it reads the new flags.
        /// </summary>
        private string _old_smartstandby_mode = string.Empty;
        private string _new_smartstandby_mode = string.Empty;
        /// <summary>
        /// Holds 1 when the SmartStandby key was found and 0 otherwise. The getter, RefreshData and
        /// GetSmartStandyDataImpl test it before using the flags.
        /// </summary>
        private int _smartstandby_support = 0;
        /// <summary>
        /// Holds the value the getter returns next. The getter replaces it with
        /// _new_smartstandby_mode after each supported read.
        /// </summary>
        private string _report_smartstandby_mode = string.Empty;

        private void OnSmartStandbyRegistryKeyValueChanged(object sender, CyviVio.Helper.RegistryWatcher.RegistryKeyValueChangedArgs e)
        {
            lock (_lock_object)
            {
                Logger.Log(Logger.LogSeverity.Information, "OnSmartStandbyRegistryKeyValueChanged begin");
                try
                {
                    // Waits here until SettingsDataHelper.BlockDataUpdate lets the update through.
                    // The lock is held while waiting, so further callbacks queue behind this one.
                    SettingsDataHelper.BlockDataUpdate.WaitOne();
                    Logger.Log(Logger.LogSeverity.Information, "OnSmartStandbyRegistryKeyValueChanged, allow to update data");

                    // Support is rechecked on every change. If the key is gone, support becomes 0
                    // and the handler returns with the other fields unchanged, so the getter
                    // reports unsupported from then on.
                    _smartstandby_support = ReadSmartStandbySupport();
                    if (_smartstandby_support == 0)
                    {
                        Logger.Log(Logger.LogSeverity.Information, "OnSmartStandbyRegistryKeyValueChanged smartstandby not support, return");
                        return;
                    }

                    // The report field is set to the mode from before this change, so the next
                    // getter call returns the earlier mode unless the field is replaced below.
                    _report_smartstandby_mode = _old_smartstandby_mode;

                    _new_isenable = ReadSmartStandbyIsEnable();
                    _new_isautonomic = ReadSmartStandbyIsAutonomic();
                    _new_isautotrained = ReadSmartStandbyIsAutoTrained();
                    _new_ismanualdefault = ReadSmartStandbyIsManualDefault();

                    Logger.Log(Logger.LogSeverity.Information, string.Format("OnSmartStandbyRegistryKeyValueChanged(isenable), oldstate: {0}, newstate: {1}", _old_isenable, _new_isenable));
                    Logger.Log(Logger.LogSeverity.Information, string.Format("OnSmartStandbyRegistryKeyValueChanged(isautonomic), oldstate: {0}, newstate: {1}", _old_isautonomic, _new_isautonomic));
                    Logger.Log(Logger.LogSeverity.Information, string.Format("OnSmartStandbyRegistryKeyValueChanged(isautotrained), oldstate: {0}, newstate: {1}", _old_isautotrained, _new_isautotrained));
                    Logger.Log(Logger.LogSeverity.Information, string.Format("OnSmartStandbyRegistryKeyValueChanged(ismanualdefault), oldstate: {0}, newstate: {1}", _old_ismanualdefault, _new_ismanualdefault));
                    // StateChanged is called only when at least one of the four flags differs from
                    // its old copy. An event that changes none of these flags only recomputes the
                    // mode.
                    if (_old_isenable != _new_isenable || 
                        _old_isautonomic != _new_isautonomic ||
                        _old_isautotrained != _new_isautotrained ||
                        _old_ismanualdefault != _new_ismanualdefault)
                    {
                        Logger.Log(Logger.LogSeverity.Information, "OnSmartStandbyRegistryKeyValueChanged StateChanged occured");
                        // The StateChanged result decides what is reported next: true keeps the
                        // earlier mode in the report field, and false replaces it with the new
                        // mode at once.
                        bool stateChangedResult = StateChanged(false);
                        Logger.Log(Logger.LogSeverity.Information, string.Format("OnSmartStandbyRegistryKeyValueChanged StateChanged result:{0}", stateChangedResult));

                        if (!stateChangedResult)
                        {
                            _report_smartstandby_mode = GetSmartStandyDataImpl();
                        }

                        // The old copies are updated only after StateChanged, so the next event is
                        // compared against this state.
                        _old_isenable = _new_isenable;
                        _old_isautonomic = _new_isautonomic;
                        _old_isautotrained = _new_isautotrained;
                        _old_ismanualdefault = _new_ismanualdefault;
                    }

                    // Recomputed on every path that got past the support check, so the old and new
                    // modes agree, and the getter moves to this mode after its next read.
                    _new_smartstandby_mode = GetSmartStandyDataImpl();
                    _old_smartstandby_mode = _new_smartstandby_mode;
                }
                catch (Exception ex)
                {
                    Logger.Log(Logger.LogSeverity.Error, "OnSmartStandbyRegistryKeyValueChanged has exception: " + ex.Message);
                }
                Logger.Log(Logger.LogSeverity.Information, "OnSmartStandbyRegistryKeyValueChanged end");
            }
        }
    }
}
