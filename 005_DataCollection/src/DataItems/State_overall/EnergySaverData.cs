/*
 * Tracks a registry value holding an energy saver state and reports it as "on", "off" or
 * "uncertain". Initialize and RefreshData read the value and set the old, new and report states to
 * it. WatchData starts a WMI registry-change watcher whose handler rereads the value, records
 * transitions and calls StateChanged. The report state lets the first EnergySaver read after a
 * change return the previous value, after which it catches up to the new one. RealTimeValue
 * bypasses this tracking and reads the registry directly.
 */
using Logging;
using Microsoft.Win32;
using CyviVio.Models;
using CyviVio.Utils;
using PowerPredictLib.Counter;
using System;
using System.Management;
using System.Windows;

namespace DataCollection.DataItems.State_overall
{
    public class EnergySaverData : DataBase
    {
        // singleton
        public static EnergySaverData Instance { get; } = new EnergySaverData();

        // new api energy saver
        private ManagementEventWatcher _energysaver_watcher = null;
        /// <summary>
        /// All three states start at -1, which EnergySaver reports as "uncertain" until a registry
        /// read succeeds.
        /// </summary>
        private int _old_energysaver_state = -1;
        private int _new_energysaver_state = -1;
        /// <summary>
        /// _report is what the next EnergySaver read returns, _old is the last state the handler
        /// compared against, and _new is the latest reading.
        /// </summary>
        private int _report_energysaver_state = -1;
        /// <summary>
        /// Static lock that serializes OnRegChangedHandleEvent calls.
        /// </summary>
        private static object _lock_object = new object();

        // construct function
        private EnergySaverData() { }

        // implement interface
        public override void Initialize()
        {
            Logger.Log(Logger.LogSeverity.Info, "Initialize begin");
            try
            {
                base.Initialize();

                // If base.Initialize throws, these assignments are skipped and the states stay at
                // -1.
                _new_energysaver_state = ReadEnergySaver();
                _old_energysaver_state = _new_energysaver_state;
                _report_energysaver_state = _old_energysaver_state;
            }
            catch (Exception e)
            {
                Logger.Log(Logger.LogSeverity.Error, "Initialize has exception: " + e.Message);
            }
            Logger.Log(Logger.LogSeverity.Info, "Initialize end");
        }

        public override void WatchData()
        {
            Logger.Log(Logger.LogSeverity.Info, "WatchData begin");
            try
            {
                base.WatchData();

                // do something here to monitor energy saver state
                WqlEventQuery energysaver_query = new WqlEventQuery("SELECT * FROM RegistryValueChangeEvent WHERE Hive='HKEY_LOCAL_MACHINE' AND KeyPath='SOFTWARE\\\\CALTETIX\\\\NPSpeed\\\\PowerSavingMode' AND ValueName='aSystemEnergySaver'");
                // WQL needs each backslash in KeyPath escaped, which is why the C# literal doubles
                // them twice. KeyPath and ValueName match the key and value ReadEnergySaver reads,
                // so the handler rereads the value that changed.
                _energysaver_watcher = new ManagementEventWatcher(energysaver_query);

                _energysaver_watcher.EventArrived += new EventArrivedEventHandler(OnRegChangedHandleEvent);
                // EventArrived is raised on a WMI thread rather than the caller's, which is why
                // the handler takes a lock.
                _energysaver_watcher.Start();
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

                // do something here to unmonitor energy saver state
                if (_energysaver_watcher != null)
                {
                    // A new delegate instance still removes the earlier subscription, because
                    // delegates compare equal by target and method.
                    _energysaver_watcher.EventArrived -= new EventArrivedEventHandler(OnRegChangedHandleEvent);
                    _energysaver_watcher.Stop();
                    // Cleared so that a later WatchData builds a new watcher and a repeated
                    // UnWatchData does nothing.
                    _energysaver_watcher = null;
                }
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
                // Unlike the handler, this path also accepts 255, so EnergySaver can report
                // "uncertain" after a refresh. No StateChanged is raised here.
                _new_energysaver_state = ReadEnergySaver();
                _old_energysaver_state = _new_energysaver_state;
                _report_energysaver_state = _old_energysaver_state;
            }
            catch (Exception e)
            {
                Logger.Log(Logger.LogSeverity.Error, "RefreshData has exception: " + e.Message);
            }
            Logger.Log(Logger.LogSeverity.Info, "RefreshData end");
        }

        // properties
        public string EnergySaver
        {
            get
            {
                string energySaver = string.Empty;

                // 0 maps to "off" and 1 to "on"; 255, -1 or any other number maps to "uncertain".
                // After the switch, _report is set to _new, so a held-back value is returned only
                // once.
                switch (_report_energysaver_state)
                {
                    case 0:
                        energySaver = "off";
                        break;
                    case 1:
                        energySaver = "on";
                        break;
                    default:
                        energySaver = "uncertain";
                        break;
                }

                // update report value
                _report_energysaver_state = _new_energysaver_state;
                return energySaver;
            }
        }

        // functions
        private int ReadEnergySaver()
        {
            Logger.Log(Logger.LogSeverity.Info, "ReadEnergySaver begin");
            // Fallback returned when the key is absent, the value is empty, or reading or parsing
            // throws. All of these cases read as "off".
            int energySaver = 0;

            try
            {
                // note: "aSystemEnergySaver" have three states: 0 / 1 / 255(0xFF)
                //  0: set to off
                //  1: set to on
                //  255(0xFF): set to off, and power policy set to ACOff, set to on when plugin or complete, and set to off when plugout

                if (RegistryUtils.IsRegKeyExisting(RegistryHive.LocalMachine, subkey: @"SOFTWARE\CALTETIX\NPSpeed", valueName: @"PowerSavingMode"))
                {
                    // ?.ToString() yields null when no value comes back, and the empty check below
                    // then keeps the 0 default.
                    string energySaverStr = RegistryUtils.GetRegKeyValue(RegistryHive.LocalMachine, subkey: @"SOFTWARE\CALTETIX\NPSpeed\PowerSavingMode", valueName: @"aSystemEnergySaver")?.ToString();
                    if (!String.IsNullOrEmpty(energySaverStr))
                    {
                        // int.Parse throws on non-numeric text; the catch logs it and 0 is
                        // returned.
                        energySaver = int.Parse(energySaverStr);
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Log(Logger.LogSeverity.Error, "ReadEnergySaver has exception: " + e.Message);
            }

            Logger.Log(Logger.LogSeverity.Info, $"ReadEnergySaver end, energySaver: {energySaver}");
            return energySaver;
        }

        public string RealTimeValue()
        {
            int energyState = ReadEnergySaver();

            // Only 1 gives "on". Both 255 and the 0 fallback give "off" here, whereas EnergySaver
            // reports 255 as "uncertain".
            if (energyState != 1)
            {
                return "off";
            }
            else
            {
                return "on";
            }
        }

        // handle registry change event
        private void OnRegChangedHandleEvent(object sender, EventArrivedEventArgs e)
        {
            lock (_lock_object)
            {
                Logger.Log(Logger.LogSeverity.Info, "OnRegChangedHandleEvent begin");
                try
                {
                    // Blocks while holding the lock until the shared BlockDataUpdate handle lets
                    // updates through; later events wait on the lock meanwhile.
                    SettingsDataHelper.BlockDataUpdate.WaitOne();
                    Logger.Log(Logger.LogSeverity.Info, "OnRegChangedHandleEvent, allow to update data");

                    // note: "aSystemEnergySaver" have three states: 0 / 1 / 255(0xFF)
                    //  0: set to off
                    //  1: set to on
                    //  255(0xFF): set to off, and power policy set to ACOff, set to on when plugin or complete, and set to off when plugout

                    int newState = ReadEnergySaver();
                    // Readings other than 0 and 1, such as 255, are ignored, so the handler only
                    // ever moves the states between 0 and 1.
                    if (newState == 0 || newState == 1)
                    {
                        // Reset before comparing, so that if a change is reported the next
                        // EnergySaver read returns the previous state.
                        _report_energysaver_state = _old_energysaver_state;
                        _new_energysaver_state = newState;
                        Logger.Log(Logger.LogSeverity.Info, $"OnRegChangedHandleEvent, oldstate: {_old_energysaver_state}, newstate: {_new_energysaver_state}");

                        if (_old_energysaver_state != _new_energysaver_state)
                        {
                            Logger.Log(Logger.LogSeverity.Info, "OnRegChangedHandleEvent StateChanged occured");
                            // Example: old is 0 and new is 1. If StateChanged returns true,
                            // _report stays 0, so the next EnergySaver read gives "off" and the
                            // one after it gives "on". If it returns false, _report becomes 1 and
                            // the next read gives "on" directly.
                            bool result = StateChanged(false);
                            Logger.Log(Logger.LogSeverity.Info, $"OnRegChangedHandleEvent StateChanged result:{result}");
                            if (result == false)
                            {
                                _report_energysaver_state = _new_energysaver_state;
                            }

                            // Advanced only on a change; an unchanged reading leaves _old as it
                            // was, with _report already equal to it.
                            _old_energysaver_state = _new_energysaver_state;
                        }
                    }
                    else
                    {
                        Logger.Log(Logger.LogSeverity.Info, $"OnRegChangedHandleEvent, invalid energysaver state: {newState}, ignore");
                    }
                }
                catch (Exception ex)
                {
                    Logger.Log(Logger.LogSeverity.Error, "OnRegChangedHandleEvent has exception: " + ex.Message);
                }
                Logger.Log(Logger.LogSeverity.Info, "OnRegChangedHandleEvent end");
            }
        }
    }
}
