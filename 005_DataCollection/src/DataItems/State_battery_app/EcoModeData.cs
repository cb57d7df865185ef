/*
 * Tracks a power-saving mode number stored in the registry and the name of the active power plan,
 * and reports them through ECOMode with a possible one-read lag after a change. Initialize or
 * RefreshData seed three copies of each value (old, new, report) from the registry. WatchData then
 * starts two WMI registry watchers whose handlers update those copies on WMI threads.
 * RegChangedHandleEvent compares a fresh mode with the old one and calls StateChanged, while the
 * ECOMode getter returns the report copy and then advances it to the new copy. UnWatchData stops
 * the watchers that WatchData started.
 */
using System;
using System.Management;
using Microsoft.Win32;
using CyviVio.Helper;

namespace DataCollection.DataItems.State_battery_app
{
    /// <summary>
    /// Singleton with a private constructor, so the getter, the lifecycle methods and both WMI
    /// handlers all share the fields of Instance.
    /// </summary>
    public class EcoModeData : DataBase
    {
        /// <summary>
        /// Mode last accepted by RegChangedHandleEvent; each fresh registry read is compared
        /// against it to decide whether the state really changed.
        /// </summary>
        private int _old_ecomode;
        /// <summary>
        /// Most recent mode read from the registry; the ECOMode getter copies it into
        /// _report_ecomode after every read.
        /// </summary>
        private int _new_ecomode;
        /// <summary>
        /// Mode the next ECOMode read returns; it can trail _new_ecomode by one read, so a caller
        /// sees the pre-change value once.
        /// </summary>
        private int _report_ecomode;
        /// <summary>
        /// Watches WorkModelType; WatchData creates it and UnWatchData stops it and sets it to
        /// null.
        /// </summary>
        private ManagementEventWatcher _ecomode_watcher;
        /// <summary>
        /// Watches ActivePowerScheme so that plan-name changes made while the mode is 0 reach the
        /// reported name.
        /// </summary>
        private ManagementEventWatcher _powerplan_watcher;

        /// <summary>
        /// The plan-name fields mirror the three mode fields; ECOMode returns the report name
        /// whenever the reported mode is neither 1 nor 2.
        /// </summary>
        private string _old_ecomode_name = string.Empty;
        private string _new_ecomode_name = string.Empty;
        private string _report_ecomode_name = string.Empty;

        // cache EcoMode
        public static EcoModeData Instance { get; } = new EcoModeData();
        private EcoModeData()
        {

        }

        /// <summary>
        /// Serializes RegChangedHandleEvent calls, which WMI may raise on different threads;
        /// PowerPlanChanged and the ECOMode getter do not take this lock.
        /// </summary>
        private static object _lock_object = new object();
        /// <summary>
        /// Seeds old, new and report from one registry read, so no change is pending at start. If
        /// GetCurrentPowerPlanName throws, the mode fields are already set but the names keep their
        /// earlier values (empty on first run). An exception in base.Initialize skips all seeding.
        /// </summary>
        public override void Initialize()
        {
            Logging.Logger.Log(Logging.Logger.LogSeverity.Info, "Initialize begin");
            try
            {
                base.Initialize();

                _new_ecomode = ReadEcoMode();
                _old_ecomode = _new_ecomode;
                _report_ecomode = _old_ecomode;
                _new_ecomode_name = CyviVio.StateBatteryApp.GetCurrentPowerPlanName();
                _old_ecomode_name = _new_ecomode_name;
                _report_ecomode_name = _old_ecomode_name;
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
        /// Same seeding as Initialize, so any pending one-read lag in the report copies is
        /// discarded and the current registry state becomes the new baseline.
        /// </summary>
        public override void RefreshData()
        {
            Logging.Logger.Log(Logging.Logger.LogSeverity.Info, "RefreshData begin");
            try
            {
                base.RefreshData();

                _new_ecomode = ReadEcoMode();
                _old_ecomode = _new_ecomode;
                _report_ecomode = _old_ecomode;
                _new_ecomode_name = CyviVio.StateBatteryApp.GetCurrentPowerPlanName();
                _old_ecomode_name = _new_ecomode_name;
                _report_ecomode_name = _old_ecomode_name;
            }
            catch (Exception e)
            {
                Logging.Logger.Log(Logging.Logger.LogSeverity.Error_1, "RefreshData has exception: " + e.Message);
            }
            Logging.Logger.Log(Logging.Logger.LogSeverity.Info, "RefreshData end");
        }

        /// <summary>
        /// Maps the report copy to a label: 1 and 2 give fixed labels, and any other number, 0
        /// included, gives the reported plan name. Reading has a side effect, because the report
        /// copies then advance to the new ones. Example: old 0, registry changes to 2, StateChanged
        /// returns true; the first read returns the old plan name, the next returns ECO.
        /// </summary>
        public string ECOMode
        {
            get
            {
                string result = string.Empty;
                try
                {
                    switch (_report_ecomode)
                    {
                        case 1:
                            result = "ロングバッテリー";
                            break;
                        case 2:
                            result = "ECO";
                            break;
                        default:
                            result = _report_ecomode_name;
                            break;
                    }
                    // This step ends the lag that RegChangedHandleEvent may leave, so a second
                    // read after a change returns the new mode.
                    _report_ecomode = _new_ecomode; 
                    _report_ecomode_name = _new_ecomode_name;

                    return result;
                }
                catch(Exception ex)
                {
                    Logging.Logger.Log(Logging.Logger.LogSeverity.Error_1, "ECOMode Getter has exception: " + ex.Message);
                }
                
                
                return result;
            }
        }


        /// <summary>
        /// Each Start begins delivering EventArrived on a WMI thread, so from here on the handlers
        /// can run at the same time as the getter.
        /// </summary>
        public override void WatchData()
        {
            Logging.Logger.Log(Logging.Logger.LogSeverity.Info, "WatchData begin");
            try
            {

                base.WatchData();
                {
                    // The query is a verbatim string, so each doubled backslash reaches WQL as
                    // written, where it stands for one escaped backslash. Only changes to
                    // WorkModelType under HKLM fire this watcher.
                    string registry_eco_mode_monitor = @"SELECT * FROM RegistryValueChangeEvent WHERE Hive='HKEY_LOCAL_MACHINE' AND KeyPath='SOFTWARE\\CALTETIX\\NPSpeed\\PowerSavingMode' AND ValueName='WorkModelType'";
                    _ecomode_watcher = new ManagementEventWatcher(new WqlEventQuery(registry_eco_mode_monitor));
                    _ecomode_watcher.EventArrived += new EventArrivedEventHandler(RegChangedHandleEvent);
                    _ecomode_watcher.Start();
                    Logging.Logger.Log(Logging.Logger.LogSeverity.Info, "WatchData monitor power change event");
                    
                    // Second, independent watcher on the active power scheme value; if the first
                    // watcher throws, this one is never created.
                    string registry_powerplan_monitor = @"SELECT * FROM RegistryValueChangeEvent WHERE Hive='HKEY_LOCAL_MACHINE' AND KeyPath='SYSTEM\\CurrentControlSet\\Control\\Power\\User\\PowerSchemes' AND ValueName='ActivePowerScheme'";
                    _powerplan_watcher = new ManagementEventWatcher(new WqlEventQuery(registry_powerplan_monitor));
                    _powerplan_watcher.EventArrived += new EventArrivedEventHandler(PowerPlanChanged);
                    _powerplan_watcher.Start();
                }
            }
            catch (Exception e)
            {
                Logging.Logger.Log(Logging.Logger.LogSeverity.Error_1, "WatchData has exception: " + e.Message);
            }
            Logging.Logger.Log(Logging.Logger.LogSeverity.Info, "WatchData end");

        }

        /// <summary>
        /// Each watcher has its handler removed, is stopped and is set to null. A watcher that was
        /// never created is skipped, a second call does nothing, and a later WatchData builds new
        /// watchers.
        /// </summary>
        public override void UnWatchData()
        {
            Logging.Logger.Log(Logging.Logger.LogSeverity.Info, "UnWatchData begin");
            try
            {
                // must unwatch registry first!
                base.UnWatchData();
                if (_ecomode_watcher != null)
                {
                    // A new delegate for the same method and instance compares equal, so this
                    // removes the handler that WatchData added.
                    _ecomode_watcher.EventArrived -= new EventArrivedEventHandler(RegChangedHandleEvent);
                    _ecomode_watcher.Stop();
                    _ecomode_watcher = null;
                }
                if (_powerplan_watcher != null)
                {
                    _powerplan_watcher.EventArrived -= new EventArrivedEventHandler(PowerPlanChanged);
                    _powerplan_watcher.Stop();
                    _powerplan_watcher = null;
                }
            }
            catch (Exception e)
            {
                Logging.Logger.Log(Logging.Logger.LogSeverity.Error_1, "UnWatchData has exception: " + e.Message);
            }
            Logging.Logger.Log(Logging.Logger.LogSeverity.Info, "UnWatchData end");
        }

        /// <summary>
        /// Returns WorkModelType as an integer. It returns 0 when the PowerSavingMode key is
        /// absent, when the value is missing or empty, or when the text is not an integer, because
        /// the parse exception is caught and logged. A result of 0 therefore also covers an
        /// unreadable value.
        /// </summary>
        public int ReadEcoMode()
        {
            Logging.Logger.Log(Logging.Logger.LogSeverity.Info, "ReadEcoMode begin");
            int ecoMode = 0;
            try
            {
                if (CyviVio.Utils.RegistryUtils.IsRegKeyExisting(RegistryHive.LocalMachine, @"SOFTWARE\CALTETIX\NPSpeed", "PowerSavingMode") == true)
                {
                    String ecoMode_value = CyviVio.Utils.RegistryUtils.GetRegKeyValue(RegistryHive.LocalMachine, @"SOFTWARE\CALTETIX\NPSpeed\PowerSavingMode", "WorkModelType")?.ToString();
                    if (!string.IsNullOrEmpty(ecoMode_value))
                    {
                        ecoMode = int.Parse(ecoMode_value);
                    }
                }
            }
            catch(Exception e)
            {
                Logging.Logger.Log(Logging.Logger.LogSeverity.Error_1, "ReadEcoMode has exception: " + e.Message);
            }
            Logging.Logger.Log(Logging.Logger.LogSeverity.Info, string.Format("ReadEcoMode end, ecoMode: {0}", ecoMode));
            return ecoMode;
        }

        /// <summary>
        /// Reads the registry directly and ignores the cached fields and the one-read lag; any
        /// nonzero mode, such as 1 or 2, gives on.
        /// </summary>
        public string RealTimeValue()
        {
            int ecomode_check = ReadEcoMode();
            if (ecomode_check != 0)
            {
                return "on";
            }
            else
            {
                return "off";
            }
        }

        /// <summary>
        /// Runs on a WMI thread under _lock_object. It resets the report copy to the old values,
        /// reads the new mode, and calls StateChanged and moves old forward only when the mode
        /// really differs.
        /// </summary>
        private void RegChangedHandleEvent(object sender, EventArrivedEventArgs e)
        {
            lock (_lock_object)
            {
                Logging.Logger.Log(Logging.Logger.LogSeverity.Info, "OnRegChangedHandleEvent begin");
                try
                {
                    // Blocks until the shared BlockDataUpdate handle is signalled; further events
                    // queue behind the lock while it waits.
                    SettingsDataHelper.BlockDataUpdate.WaitOne();
                    Logging.Logger.Log(Logging.Logger.LogSeverity.Info, "OnRegChangedHandleEvent, allow to update data");

                    // Resetting to the old values before the read replaces any pending report that
                    // was never read with the pre-change state.
                    _report_ecomode = _old_ecomode;
                    _report_ecomode_name = _old_ecomode_name;
                    _new_ecomode = ReadEcoMode();
                    Logging.Logger.Log(Logging.Logger.LogSeverity.Info, string.Format("OnRegChangedHandleEvent(eco-mode), oldstate: {0}, newstate: {1}", _old_ecomode, _new_ecomode));
                    if (_old_ecomode != _new_ecomode)
                    {
                        Logging.Logger.Log(Logging.Logger.LogSeverity.Info, "OnRegChangedHandleEvent StateChanged occured");

                        // The result decides the lag. True leaves _report_ecomode at the old mode
                        // for one getter read. False moves the report straight to the new mode and
                        // the current plan name.
                        bool result = StateChanged(false);
                        
                        Logging.Logger.Log(Logging.Logger.LogSeverity.Info, string.Format("OnRegChangedHandleEvent StateChanged result:{0}", result));
                        if (result == false)
                        {
                            _report_ecomode = _new_ecomode;
                            _report_ecomode_name = CyviVio.StateBatteryApp.GetCurrentPowerPlanName();
                        }
                        // Advancing old turns a repeated event with an unchanged value into a
                        // no-op.
                        _old_ecomode = _new_ecomode;

                        // The name is read again after the mode change, so the name the getter
                        // copies into the report matches the new mode.
                        _new_ecomode_name = CyviVio.StateBatteryApp.GetCurrentPowerPlanName();
                        Logging.Logger.Log(Logging.Logger.LogSeverity.Info, "OnRegChangedHandleEvent(eco-mode-name), oldstate: " + _old_ecomode_name + ", newstate: " + _new_ecomode_name);
                        _old_ecomode_name = _new_ecomode_name;
                    }
                }
                catch (Exception ex)
                {
                    Logging.Logger.Log(Logging.Logger.LogSeverity.Error_1, "OnRegChangedHandleEvent has exception: " + ex.Message);
                }
                Logging.Logger.Log(Logging.Logger.LogSeverity.Info, "OnRegChangedHandleEvent end");
            }
        }

        /// <summary>
        /// Updates the plan names only when the registry mode and the pending reported mode are
        /// both 0, that is, when ECOMode would show the name. Example: registry mode 2 leaves the
        /// names untouched; mode 0 with report 0 sets all three names to the current plan at once,
        /// with no lag. This handler does not take _lock_object.
        /// </summary>
        private void PowerPlanChanged(object sender, EventArrivedEventArgs e)
        {
            Logging.Logger.Log(Logging.Logger.LogSeverity.Info, "PowerPlanChanged begin");
            try
            {

                String power_plan = CyviVio.Utils.RegistryUtils.GetRegKeyValue(RegistryHive.LocalMachine, @"SYSTEM\CurrentControlSet\Control\Power\User\PowerSchemes", "ActivePowerScheme")?.ToString();
                int new_ecomode_temp = ReadEcoMode();
                Logging.Logger.Log(Logging.Logger.LogSeverity.Info, string.Format("PowerPlanChanged new_ecomode_temp:{0},_report_ecomode:{1}", new_ecomode_temp, _report_ecomode));
                if (new_ecomode_temp == 0 && _report_ecomode == 0)
                {
                    _new_ecomode_name = CyviVio.StateBatteryApp.GetCurrentPowerPlanName();
                    Logging.Logger.Log(Logging.Logger.LogSeverity.Info, "PowerPlanChanged _old_ecomode_name:" + _old_ecomode_name + ",_new_ecomode_name:" + _new_ecomode_name);
                    _old_ecomode_name = _new_ecomode_name;

                    _report_ecomode_name = _old_ecomode_name;
                }

            }
            catch (Exception ex)
            {
                Logging.Logger.Log(Logging.Logger.LogSeverity.Error_1, "PowerPlanChanged has exception: " + ex.Message);
            }

            Logging.Logger.Log(Logging.Logger.LogSeverity.Info, "PowerPlanChanged end");

        }
    }
}
