/*
 * Reports which day entries are checked for smart charge as an eight-digit string through one
 * shared instance. Week data is read into _new_weekbytes from the registry: from the userMode
 * weeks list in auto mode, or from the days array of the setting JSON in manual mode. Index 0 of
 * the array holds a parity flag over the checked entries. Initialize and RefreshData sync all
 * three byte arrays, and a registry watcher on the SmartCharge key reruns the read on change. The
 * old, new and report arrays work as in SmartChargeScheduleData, so after a signalled change the
 * getter returns the previous week once.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Logging;
using CyviVio.Helper;
using CyviVio.Utils;
using System.Text.Json;

namespace DataCollection.DataItems.State_battery_app
{
    public class SmartChargeWeekData : DataBase
    {
        public static SmartChargeWeekData Instance { get; } = new SmartChargeWeekData();

        /// <summary>
        /// Static, so it serializes this class's change handler; the getter, Initialize and
        /// RefreshData do not take it.
        /// </summary>
        private static object _lock_object = new object();

        /// <summary>
        /// Read once by Initialize from the SmartChargeEvent key; the handler and RefreshData do
        /// not reread it, so support changes after startup are not seen.
        /// </summary>
        private int _smartcharge_support;
        private RegistryWatcher _registry_watcher;
        /*week member would be "0" if it is no use*/
        private byte[] _old_weekbytes = new byte[8];
        /// <summary>
        /// Eight bytes holding 0 or 1: indexes 1 to 7 take the day entries and index 0 takes the
        /// parity flag. The array is never cleared, so bytes that a read does not write keep their
        /// earlier values.
        /// </summary>
        private byte[] _new_weekbytes = new byte[8];
        /// <summary>
        /// Filled with Array.Copy, so the three arrays never share storage.
        /// </summary>
        private byte[] _report_weekbytes = new byte[8];

        private SmartChargeWeekData() { }

        public string SmartChargeWeek
        {
            get
            {
                string smartChargeWeek = string.Empty;
                try
                {
                    // Reversed, so the string starts with index 7 and ends with the parity byte.
                    // Example: bytes {1,0,0,0,0,0,0,1} give "10000001". Before any successful read
                    // the result is "00000000".
                    foreach (var b in _report_weekbytes.Reverse())
                    {
                        smartChargeWeek += b.ToString();
                    }

                    //update report state
                    Array.Copy(_new_weekbytes, _report_weekbytes, _new_weekbytes.Length);
                }
                catch (Exception e)
                {
                    Logger.Log(Logger.LogSeverity.Error, "SmartChargeWeek Getter has exception: " + e.Message);
                }

                return smartChargeWeek;
            }
        }

        public override void Initialize()
        {
            Logger.Log(Logger.LogSeverity.Info, "Initialize begin");
            try
            {
                base.Initialize();

                // Unlike SmartChargeScheduleData, support is read by this class's own method.
                _smartcharge_support = ReadSmartChargeSupport();
                if (_smartcharge_support != 0)
                {
                    // The mode chooses which registry value supplies the week.
                    int selectMode = ReadSmartChargeAutoModeSelect();
                    ReadSmartChargeWeek(selectMode);
                    // Order matters: new is copied into old first, then old into report, so all
                    // three end equal and no change is pending.
                    Array.Copy(_new_weekbytes, _old_weekbytes, _new_weekbytes.Length);
                    Array.Copy(_old_weekbytes, _report_weekbytes, _old_weekbytes.Length);

                }

            }
            catch (Exception e)
            {
                Logger.Log(Logger.LogSeverity.Error, "Initialize has exception: " + e.Message);
            }
            Logger.Log(Logger.LogSeverity.Info, "Initialize end");
        }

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

                // The guard checks the SmartCharge key, the same key the watcher is set on.
                if (RegistryUtils.IsRegKeyExisting(RegistryHive.LocalMachine, @"SOFTWARE\CALTETIX\NPSpeed", @"SmartCharge"))
                {
                    _registry_watcher = new RegistryWatcher(RegistryHive.LocalMachine,
                        @"SOFTWARE\CALTETIX\NPSpeed\SmartCharge");
                    _registry_watcher.RegistryKeyValueChanged += OnSmartChargeWeekRegistryKeyValueChanged;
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

                // Overwrites all three arrays without calling StateChanged, dropping any week held
                // back for the next read.
                if (_smartcharge_support != 0)
                {
                    int selectMode = ReadSmartChargeAutoModeSelect();
                    ReadSmartChargeWeek(selectMode);
                    Array.Copy(_new_weekbytes, _old_weekbytes, _new_weekbytes.Length);
                    Array.Copy(_old_weekbytes, _report_weekbytes, _old_weekbytes.Length);
                }

            }
            catch (Exception e)
            {
                Logger.Log(Logger.LogSeverity.Error, "RefreshData has exception: " + e.Message);
            }
            Logger.Log(Logger.LogSeverity.Info, "RefreshData end");
        }

        private int ReadSmartChargeSupport()
        {
            Logger.Log(Logger.LogSeverity.Info, "ReadSmartChargeSupport begin");
            int smartChargeSupport = 0;
            try
            {
                // Gives 0 when SmartChargeEvent is missing, when SmartChargeFunction reads exactly
                // "-1", or on an exception; any other value, including a missing one (null), gives
                // 1.
                if (RegistryUtils.IsRegKeyExisting(RegistryHive.LocalMachine, @"SOFTWARE\CALTETIX\NPSpeed", @"SmartChargeEvent"))
                {
                    var regkey_value = RegistryUtils.GetRegKeyValue(RegistryHive.LocalMachine, @"SOFTWARE\CALTETIX\NPSpeed\SmartChargeEvent", "SmartChargeFunction")?.ToString();
                    if (regkey_value == "-1")
                    {
                        smartChargeSupport = 0;
                    }
                    else
                    {
                        smartChargeSupport = 1;
                    }
                }
            }
            catch(Exception e)
            {
                Logger.Log(Logger.LogSeverity.Error, "ReadSmartChargeSupport has exception: " + e.Message);
            }
            Logger.Log(Logger.LogSeverity.Info,
                string.Format("ReadSmartChargeSupport end, smartChargeSupport: {0}", smartChargeSupport));
            return smartChargeSupport;
        }

        /// <summary>
        /// return 1 if it is in manual mode
        /// return 0 if it is in auto mode
        /// </summary>
        /// <returns></returns>
        private int ReadSmartChargeAutoModeSelect()
        {
            Logger.Log(Logger.LogSeverity.Info, "ReadSmartChargeAutoModeSelect begin");
            // Starting at 0 means a missing key, an empty value, bad JSON or a missing "manual"
            // entry (KeyNotFoundException, caught below) all fall back to auto mode.
            int autoModeSelect = 0;
            try
            {
                if (RegistryUtils.IsRegKeyExisting(RegistryHive.LocalMachine, @"SOFTWARE\CALTETIX\NPSpeed\SmartCharge", @"setting"))
                {
                    var regkey_value = RegistryUtils.GetRegKeyValue(RegistryHive.LocalMachine, @"SOFTWARE\CALTETIX\NPSpeed\SmartCharge\setting", @"setting")?.ToString();
                    if (!string.IsNullOrEmpty(regkey_value))
                    {
                        var setting = JsonSerializer.Deserialize<Dictionary<string, object>>(regkey_value);
                        // The dictionary values are JsonElement objects and the compare ignores
                        // case, so a JSON true, whose text is "True", counts as manual.
                        if (string.Compare(setting["manual"].ToString(), "true", true) == 0)
                        {
                            autoModeSelect = 1;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Log(Logger.LogSeverity.Error, "ReadSmartChargeAutoModeSelect has exception: " + e.Message);
            }
            Logger.Log(Logger.LogSeverity.Info,
                string.Format("ReadSmartChargeAutoModeSelect end, autoModeSelect: {0}", autoModeSelect));
            return autoModeSelect;
        }

        /// <summary>
        /// reads the checked weekdays into _new_weekbytes
        /// </summary>
        /// <param name="selectMode">0 = auto, 1 = manual</param>
        private void ReadSmartChargeWeek(int selectMode = 1)
        {
            Logger.Log(Logger.LogSeverity.Info, "ReadSmartChargeWeek begin");
            //week member would be "0" if it is no use
            String weekBytes = new String('0', 7);

            // weekBytes starts as seven '0' characters and gains one digit per entry, so only the
            // appended digits affect the parity count.
            try
            {
                // If the SmartCharge key is missing, _new_weekbytes keeps what the previous read
                // left.
                if (RegistryUtils.IsRegKeyExisting(RegistryHive.LocalMachine, @"SOFTWARE\CALTETIX\NPSpeed", @"SmartCharge"))
                {
                    String setting = string.Empty;

                    //read from userMode if mode is auto
                    if (selectMode == 0)
                    {
                        setting = RegistryUtils.GetRegKeyValue(RegistryHive.LocalMachine, @"SOFTWARE\CALTETIX\NPSpeed\SmartCharge\userMode", @"weeks")?.ToString();
                        if (!string.IsNullOrEmpty(setting))
                        {
                            var weekList = JsonSerializer.Deserialize<List<UserMode>>(setting);
                            // Entries map in reverse: entry 0 goes to index Count and the last
                            // entry to index 1, so with seven entries entry 0 lands in index 7.
                            // With more than seven entries, the first write, to index 8, throws
                            // and is logged, leaving the array unchanged. With fewer, the upper
                            // indexes keep their old values.
                            for (int i = weekList.Count; i > 0; i--)
                            {
                                // An entry counts as checked when its uint value is nonzero.
                                bool weekChecked = (uint)weekList[weekList.Count - i] != 0;
                                _new_weekbytes[i] = (byte)(weekChecked ? 1 : 0);
                                weekBytes += weekChecked ? 1 : 0;
                            }
                            // Index 0 becomes 1 when an odd number of entries is checked. Example:
                            // entries 1,0,0,0,0,0,0 append "1000000" to "0000000", giving one '1',
                            // so the array becomes {1,0,0,0,0,0,0,1}.
                            _new_weekbytes[0] = (byte)(weekBytes.Count(x => x == '1') % 2 != 0 ? 1 : 0);
                        }
                    }
                    //read from setting if mode is manual
                    else
                    {
                        String setting_value = RegistryUtils.GetRegKeyValue(RegistryHive.LocalMachine, @"SOFTWARE\CALTETIX\NPSpeed\SmartCharge\setting", @"setting")?.ToString();
                        if (!string.IsNullOrEmpty(setting_value))
                        {
                            var setting1 = JsonSerializer.Deserialize<Dictionary<string, object>>(setting_value);
                            // The "days" value is a JsonElement whose JSON text is deserialized a
                            // second time as DayItem entries; a missing or null "days" entry
                            // throws and is logged.
                            var days = JsonSerializer.Deserialize<DayItem[]>(setting1["days"]?.ToString());
                            // Same reverse mapping and seven-entry limit as the auto branch.
                            for (int i = days.Length; i > 0; i--)
                            {
                                // Boolean.Parse accepts "true" or "false" in any case, so a JSON
                                // true parses. Any other text, or a missing checked field, throws
                                // and leaves only the bytes already written in this loop changed.
                                bool weekChecked = Boolean.Parse(days[days.Length - i].@checked.ToString());
                                _new_weekbytes[i] = (byte)(weekChecked ? 1 : 0);
                                weekBytes += weekChecked ? 1 : 0;
                            }
                            // Same parity rule as the auto branch.
                            _new_weekbytes[0] = (byte)(weekBytes.Count(x => x == '1') % 2 != 0 ? 1 : 0);
                        }
                    }
                    
                }
                Logger.Log(Logger.LogSeverity.Info,
                    "ReadSmartChargeWeek WeekBytes: " + Encoding.ASCII.GetString(_new_weekbytes));

            }
            catch (Exception e)
            {
                Logger.Log(Logger.LogSeverity.Error, "ReadSmartChargeWeek has exception: " + e.Message);
            }

            Logger.Log(Logger.LogSeverity.Info, "ReadSmartChargeWeek end");
            return;
        }

        private void OnSmartChargeWeekRegistryKeyValueChanged(object sender,
            RegistryWatcher.RegistryKeyValueChangedArgs e)
        {
            lock (_lock_object)
            {
                Logger.Log(Logger.LogSeverity.Info, "OnSmartChargeWeekRegistryKeyValueChanged begin");

                try
                {
                    // Waits on BlockDataUpdate while holding the lock, so later events wait on the
                    // lock until updates are allowed.
                    SettingsDataHelper.BlockDataUpdate.WaitOne();

                    Logger.Log(Logger.LogSeverity.Info, "OnSmartChargeWeekRegistryKeyValueChanged, allow to update data");

                    if (_smartcharge_support == 0)
                    {
                        Logger.Log(Logger.LogSeverity.Info, "OnSmartChargeWeekRegistryKeyValueChanged smartCharge not support, return");
                        // Returning here skips the end log and leaves all three arrays unchanged.
                        return;
                    }

                    //update _report_weekbytes to old value before reading data in this func
                    Array.Copy(_old_weekbytes, _report_weekbytes, _old_weekbytes.Length);

                    //read smartcharge in this func
                    int selectMode = ReadSmartChargeAutoModeSelect();
                    // The mode is reread on every event, so a switch between auto and manual
                    // changes which registry value the new week comes from.
                    ReadSmartChargeWeek(selectMode);

                    Logger.Log(Logger.LogSeverity.Info, 
                        "OnSmartChargeWeekRegistryKeyValueChanged, oldstate: "
                        + Encoding.ASCII.GetString(_old_weekbytes) + ", newstate: "
                        + Encoding.ASCII.GetString(_new_weekbytes));

                    // Compares all eight bytes including parity; an unchanged read signals nothing
                    // and report stays equal to old.
                    if (!_new_weekbytes.SequenceEqual(_old_weekbytes))
                    {
                        Logger.Log(Logger.LogSeverity.Info, "OnSmartChargeWeekRegistryKeyValueChanged StateChanged occured");
                        // With a true result, report keeps the old week, so the getter returns it
                        // once before the new one.
                        var ret = StateChanged(false);
                        Logger.Log(Logger.LogSeverity.Info,
                            string.Format("OnSmartChargeWeekRegistryKeyValueChanged StateChanged result:{0}", ret));
                        if (!ret)
                        {
                            //StateChanged() has not reported wmi changed, then update states
                            Array.Copy(_new_weekbytes, _report_weekbytes, _new_weekbytes.Length);
                        }

                        // Old advances in both cases, so the next event compares against this
                        // read.
                        Array.Copy(_new_weekbytes, _old_weekbytes, _new_weekbytes.Length);
                    }
                }
                catch (Exception exec)
                {
                    Logger.Log(Logger.LogSeverity.Error, "OnSmartChargeWeekRegistryKeyValueChanged has exception: " + exec.Message);
                }
                Logger.Log(Logger.LogSeverity.Info, "OnSmartChargeWeekRegistryKeyValueChanged end");
            }
        }
    }
}
