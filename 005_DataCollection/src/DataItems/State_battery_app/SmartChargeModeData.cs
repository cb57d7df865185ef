/*
 * Turns a set of registry values into one SmartCharge mode label and keeps that label current
 * while the values change. A singleton reads the capability, on/off, auto/manual choice, trained
 * profile, low-usage, reversal and charge-threshold values, and GetSmartChargeModeImpl folds them
 * into one string such as auto_profile2_night or manual_default. Initialize and RefreshData take a
 * snapshot into paired old/new fields. WatchData starts registry watchers whose events all reach
 * one locked handler, which re-reads the values, compares new against old and calls StateChanged
 * when any of them differ. The SmartChargeMode property hands out a separately tracked reported
 * value and advances it on each read.
 */
using System;
using System.Collections.Generic;
using CyviVio.Utils;
using CyviVio.Helper;
using Microsoft.Win32;
using System.Text.Json;
using Logging;
using System.Security.Policy;

namespace DataCollection.DataItems.State_battery_app
{
    //-----------------------------------------------------------------------
    // 名称: SmartChargeModeData
    // 内容: 获取SmartCharge Modde属性
    // 备考:
    //-----------------------------------------------------------------------
    public class SmartChargeModeData : DataBase
    {
        /// <summary>
        /// The single shared instance; the private constructor below stops other code from creating
        /// a second copy, so all watchers and readers share this one set of old/new fields.
        /// </summary>
        public static SmartChargeModeData Instance { get; } = new SmartChargeModeData();

        /// <summary>
        /// Held for the whole registry-change handler, so events from the three watchers that share
        /// that handler never interleave their reads, comparisons and old/new copies.
        /// </summary>
        private static object _lock_object = new object();

        /// <summary>
        /// Last accepted auto/manual selection; GetSmartChargeModeImpl treats 0 as manual and any
        /// other value as auto, so the default of 1 means auto until a registry value says
        /// otherwise.
        /// </summary>
        private int _old_mode_select = 1;
        /// <summary>
        /// Latest auto/manual selection read from the registry; the handler compares it with the
        /// old value to decide whether to call StateChanged.
        /// </summary>
        private int _new_mode_select = 1;

        /// <summary>
        /// Manual type parsed from the JSON setting's "type" entry, -1 when it can't be read; it
        /// takes part only in change detection and is not used when building the mode string.
        /// </summary>
        private int _old_smartcharge_manualmode = -1;
        private int _new_smartcharge_manualmode = -1;

        /// <summary>
        /// Non-zero when the feature is present; zero makes Initialize and RefreshData skip every
        /// read, makes the property return "unsupported" and makes the handler return early.
        /// </summary>
        private int _smartcharge_support = 0;
        /// <summary>
        /// Latest on/off value from ReadSmartChargeIsEnable; 0 leads GetSmartChargeModeImpl to the
        /// off label and any other value to the auto/manual branches.
        /// </summary>
        private int _new_smartcharge_off = 0;
        private int _old_smartcharge_off = 0;

        /// <summary>
        /// 1 when the JSON setting's "manual" entry is "true", else 0; like the manual type it only
        /// feeds change detection.
        /// </summary>
        private int _old_smartcharge_automode_select = 0;
        private int _new_smartcharge_automode_select = 0;

        /// <summary>
        /// Trained profile number from userMode: 0 gives auto_not_trained, 1 to 4 pick a profile
        /// label, and any other value matches no profile.
        /// </summary>
        private int _old_smartcharge_automode = 0;
        private int _new_smartcharge_automode = 0;

        /// <summary>
        /// Watches the SmartCharge key, which holds the JSON setting and the userMode/lowUsage
        /// values; created only when that key exists.
        /// </summary>
        private RegistryWatcher _registry_watcher_smartcharge = null;

        /// <summary>
        /// Watches the SmartChargeEvent key, which holds the on/off, auto/manual and capability
        /// values.
        /// </summary>
        private RegistryWatcher _registry_watcher_smartchargeevent = null;

        /// <summary>
        /// Watches the per-battery key that holds the start and stop charge percentages used by the
        /// manual-mode threshold check.
        /// </summary>
        private RegistryWatcher _registry_watcher_threshold = null;

        /// <summary>
        /// Mode string last accepted by the handler; the handler compares it with the new string
        /// and, at the start of each event, copies it back into the reported value.
        /// </summary>
        private string _old_smartcharge_mode = string.Empty;
        private string _new_smartcharge_mode = string.Empty;
        /// <summary>
        /// Value the SmartChargeMode property returns next; the property then moves it on to the
        /// newest computed mode.
        /// </summary>
        private string _report_smartcharge_mode = string.Empty;  // 记录已上报过的charge mode，如果value变了，则不上报

        private SmartChargeModeData()
        {
        }

        /// <summary>
        /// Takes the first snapshot: each value is read into its new field and copied into the
        /// matching old field, so the first registry event compares against this startup state
        /// rather than against the field defaults.
        /// </summary>
        public override void Initialize()
        {
            Logger.Log(Logger.LogSeverity.Debug, "Initialize begin");

            try
            {
                base.Initialize();

                // SmartCharge Capability
                _smartcharge_support = ReadSmartChargeSupport();
                // On a machine without the feature none of the values are read, so every field
                // keeps its declared default and the property reports "unsupported".
                if (_smartcharge_support != 0)  // 有功能
                {
                    // SmartCharge Off/On
                    _new_smartcharge_off = ReadSmartChargeIsEnable();
                    _old_smartcharge_off = _new_smartcharge_off;

                    // SmartCharge Mode Select (auto/manual)
                    _new_mode_select = ReadSmartChargeIsModeSelect();
                    _old_mode_select = _new_mode_select;

                    // SmartCharge Auto Mode Select (off/on)
                    _new_smartcharge_automode_select = ReadSmartChargeAutoModeSelect();
                    _old_smartcharge_automode_select = _new_smartcharge_automode_select;

                    // SmartCharge Auto Mode (1-4)
                    _new_smartcharge_automode = ReadSmartChargeAutoMode();
                    _old_smartcharge_automode = _new_smartcharge_automode;

                    // SmartCharge Manual Mode (0/1)
                    _new_smartcharge_manualmode = ReadSmartChargeManualMode();
                    _old_smartcharge_manualmode = _new_smartcharge_manualmode;

                    // SmartCharge Mode 计算最终mode
                    _new_smartcharge_mode = GetSmartChargeModeImpl();
                    _old_smartcharge_mode = _new_smartcharge_mode;
                    // Setting the reported value here means the first SmartChargeMode read returns
                    // the startup mode.
                    _report_smartcharge_mode = _old_smartcharge_mode;
                }
            }
            catch (Exception e)
            {
                // An exception part-way through leaves the fields read so far updated and the rest
                // at their previous values; Initialize itself does not rethrow.
                Logger.Log(Logger.LogSeverity.Error, "Initialize has exception: " + e.Message);
            }

            Logger.Log(Logger.LogSeverity.Debug, "Initialize end");
        }

        /// <summary>
        /// Only calls the base class; the watchers are released in UnWatchData, not here.
        /// </summary>
        public override void Finialize()
        {
            Logger.Log(Logger.LogSeverity.Debug, "Finialize begin");

            try
            {
                base.Finialize();
            }
            catch (Exception e)
            {
                Logger.Log(Logger.LogSeverity.Error, "Finialize has exception: " + e.Message);
            }

            Logger.Log(Logger.LogSeverity.Debug, "Finialize end");
        }

        //-----------------------------------------------------------------------
        // 名称: SmartChargeMode
        // 内容: 获取SmartCharge Modde属性
        // 备考:
        //-----------------------------------------------------------------------
        public string SmartChargeMode
        {
            // Returns the pending reported value and then advances it to the newest mode. Example:
            // the handler leaves the reported value at "auto_profile1" while the new mode is
            // "auto_profile2"; the first read returns "auto_profile1" and the second returns
            // "auto_profile2".
            get
            {
                string smartChargeMode = string.Empty;

                // Checks the capability flag directly instead of using the stored strings, so an
                // unsupported machine gets "unsupported" even if the reported value still holds an
                // older label.
                if (_smartcharge_support != 0)
                {
                    // 更新smartcharge mode
                    smartChargeMode = _report_smartcharge_mode;
                    _report_smartcharge_mode = _new_smartcharge_mode;
                }
                else
                {
                    smartChargeMode = "unsupported";
                }

                return smartChargeMode;
            }
        }
 
        /// <summary>
        /// Walks a fixed decision tree over the current new fields: capability, then on/off, then
        /// manual (threshold check) versus auto, then trained or not, then profile 1 to 4 with a
        /// night variant, and finally low usage overriding the profile. Example: support 1, enabled
        /// 1, selection 1, profile 2, reversed: "auto_profile2_night"; if lowUsage is also 1 the
        /// result becomes "auto_low_usage_night".
        /// </summary>
        public string GetSmartChargeModeImpl()
        {
            Logger.Log(Logger.LogSeverity.Debug, "GetSmartChargeModeImpl begin");

            string smartChargeMode = string.Empty;
            try
            {
                Logger.Log(Logger.LogSeverity.Debug, $"GetSmartChargeModeImpl _smartcharge_support：{_smartcharge_support}");
                Logger.Log(Logger.LogSeverity.Debug, $"GetSmartChargeModeImpl(_new_smartcharge_off), oldstate: {_old_smartcharge_off}, newstate: {_new_smartcharge_off}");
                Logger.Log(Logger.LogSeverity.Debug, $"GetSmartChargeModeImpl(_new_mode_select), oldstate: {_old_mode_select}, newstate: {_new_mode_select}");
                Logger.Log(Logger.LogSeverity.Debug, $"GetSmartChargeModeImpl(_new_smartcharge_automode), oldstate: {_old_smartcharge_automode}, newstate: {_new_smartcharge_automode}");

                // 获取smartcharge基础信息
                if (_smartcharge_support == 0)   // 不支持smartcharge
                {
                    smartChargeMode = "unsupported"; 
                }
                else
                {
                    // Only the value 0 counts as off; any other parsed value, including negative
                    // ones, goes on to the auto/manual branches.
                    if (_new_smartcharge_off == 0)   // smartchrge是关闭的
                    {
                        smartChargeMode = " supported_off";
                    }
                    else   // smartcharge是开启的
                    {
                        if (_new_mode_select == 0)  // manual设置
                        {
                            // Manual selection ignores the profile and low-usage values and labels
                            // the mode only from the charge thresholds.
                            smartChargeMode = FixModeCheckThreshold();
                        }
                        else  // auto设置
                        {
                            // Profile 0 is the value ReadSmartChargeAutoMode returns when userMode
                            // is missing or unparsable, so a missing key also yields
                            // auto_not_trained.
                            if (_new_smartcharge_automode == 0) // auto设置，但未训练
                            {
                                smartChargeMode = "auto_not_trained";
                            }
                            else   // auto设置,已训练
                            {
                                // disnight
                                bool reverse_mode = IsModeReversed();

                                // profile
                                if (_new_smartcharge_automode == 1)  // 具体model1，日间还是夜间
                                {
                                    smartChargeMode = reverse_mode ? "auto_profile1_night" : "auto_profile1";
                                }
                                else if (_new_smartcharge_automode == 2)  // model2
                                {
                                    smartChargeMode = reverse_mode ? "auto_profile2_night" : "auto_profile2";
                                }
                                else if (_new_smartcharge_automode == 3)  // model3
                                {
                                    smartChargeMode = reverse_mode ? "auto_profile3_night" : "auto_profile3";
                                }
                                else if (_new_smartcharge_automode == 4)  // model4
                                {
                                    smartChargeMode = reverse_mode ? "auto_profile4_night" : "auto_profile4";
                                }

                                // Checked after the profile choice so it replaces that label; a
                                // profile outside 1 to 4 leaves the string empty unless this
                                // low-usage check sets it.
                                if (IsLowUsage())  // lowUsage mode标签
                                {
                                    smartChargeMode = reverse_mode ? "auto_low_usage_night" : "auto_low_usage";
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // On an exception the method returns whatever label was set before the throw,
                // which is the empty string if none was set yet.
                Logger.Log(Logger.LogSeverity.Error, "GetSmartChargeModeImpl has exception: " + e.Message);
            }
            
            // Returns the label to Initialize, RefreshData or the handler, which store it as the
            // new mode.
            Logger.Log(Logger.LogSeverity.Debug, "GetSmartChargeModeImpl end, smartChargeModeData: " + smartChargeMode);

            return smartChargeMode;
        }

        //-----------------------------------------------------------------------
        // 名称: WatchData()
        // 内容: 监听SmartCharge相关注册表的数据变化
        // 备考: 
        //-----------------------------------------------------------------------
        public override void WatchData()
        {
            // Starts up to three watchers, each created only when its parent key exists, and
            // routes all of them to OnSmartChargeRegistryKeyValueChanged, so a change under any
            // key triggers a full re-read of every value.
            Logger.Log(Logger.LogSeverity.Debug, "WatchData begin");

            try
            {
                // The base watch setup runs first; an exception there skips every watcher below.
                base.WatchData();

                // HKEY_LOCAL_MACHINE\SOFTWARE\CALTETIX\NPSpeed\SmartCharge
                // - setting        {"manual":"...","type":"..."}
                // - userMode       userMode / lowUsage
                if (RegistryUtils.IsRegKeyExisting(RegistryHive.LocalMachine, @"SOFTWARE\CALTETIX\NPSpeed", "SmartCharge"))
                {
                    _registry_watcher_smartcharge = new RegistryWatcher(RegistryHive.LocalMachine, @"SOFTWARE\CALTETIX\NPSpeed\SmartCharge");
                    _registry_watcher_smartcharge.RegistryKeyValueChanged += OnSmartChargeRegistryKeyValueChanged;
                    _registry_watcher_smartcharge.Start();
                }

                // HKEY_LOCAL_MACHINE\SOFTWARE\CALTETIX\NPSpeed\SmartChargeEvent
                // - SmartChargeOpen            0/1 是否开启SmartCharge功能
                // - AutoModeSmartCharge        0/1 manual/auto设置
                // - SmartChargeFunction        -1表示不支持SmartCharge
                if (RegistryUtils.IsRegKeyExisting(RegistryHive.LocalMachine, @"SOFTWARE\CALTETIX\NPSpeed", "SmartChargeEvent"))
                {
                    _registry_watcher_smartchargeevent = new RegistryWatcher(RegistryHive.LocalMachine, @"SOFTWARE\CALTETIX\NPSpeed\SmartChargeEvent");
                    _registry_watcher_smartchargeevent.RegistryKeyValueChanged += OnSmartChargeRegistryKeyValueChanged;
                    _registry_watcher_smartchargeevent.Start();
                }

                if (RegistryUtils.IsRegKeyExisting(RegistryHive.LocalMachine, @"SOFTWARE\WOW6432Node\Evritra\PWRMGRV\ConfKeys\Data", "Battery1"))
                {
                    // The threshold key is named after the barcode value stored under Battery1, so
                    // the watched path is known only after this read; ReadChargeThresholds builds
                    // the same path.
                    string battery1 = RegistryUtils.GetRegKeyValue(RegistryHive.LocalMachine, @"SOFTWARE\WOW6432Node\Evritra\PWRMGRV\ConfKeys\Data\Battery1", "Barcode Number")?.ToString();
                    _registry_watcher_threshold = new RegistryWatcher(RegistryHive.LocalMachine, @"SOFTWARE\WOW6432Node\Evritra\PWRMGRV\ConfKeys\Data\" + battery1);
                    _registry_watcher_threshold.RegistryKeyValueChanged += OnSmartChargeRegistryKeyValueChanged;
                    _registry_watcher_threshold.Start();
                }

                // HKEY_LOCAL_MACHINE\SOFTWARE\WOW6432Node\Evritra\PWRMGRV\ConfKeys\Data\<Barcode Number>
                // -ChargeStartPercentage   开始充电阈值
                // -ChargeStopPercentage    停止充电阈值
            }
            catch (Exception e)
            {
                // An exception leaves watchers started before it running and assigned to their
                // fields, so UnWatchData can still dispose them.
                Logger.Log(Logger.LogSeverity.Error, "WatchData has exception: " + e.Message);
            }
            Logger.Log(Logger.LogSeverity.Debug, "WatchData end");
        }

        /// <summary>
        /// Disposes each watcher and clears its field; the null-conditional calls skip watchers
        /// that were never created, so calling this before WatchData or twice does nothing further
        /// for these fields.
        /// </summary>
        public override void UnWatchData()
        {
            Logger.Log(Logger.LogSeverity.Debug, "UnWatchData begin");

            try
            {
                base.UnWatchData();

                _registry_watcher_smartcharge?.Dispose();
                _registry_watcher_smartcharge = null;

                _registry_watcher_smartchargeevent?.Dispose();
                _registry_watcher_smartchargeevent = null;

                _registry_watcher_threshold?.Dispose();
                _registry_watcher_threshold = null;
            }
            catch (Exception e)
            {
                Logger.Log(Logger.LogSeverity.Error, "UnWatchData has exception: " + e.Message);
            }

            Logger.Log(Logger.LogSeverity.Debug, "UnWatchData end");
        }

 
        /// <summary>
        /// Re-reads every value like Initialize but uses the capability flag already stored instead
        /// of reading it again. Old fields and the reported value are overwritten with the new
        /// readings, so any difference since the last event is absorbed without a StateChanged
        /// call.
        /// </summary>
        public override void RefreshData()
        {
            Logger.Log(Logger.LogSeverity.Debug, "RefreshData begin");

            try
            {
                base.RefreshData();

                if (_smartcharge_support != 0)   // 有功能
                {
                   // SmartCharge Off/On
                    _new_smartcharge_off = ReadSmartChargeIsEnable();
                    _old_smartcharge_off = _new_smartcharge_off;

                    // SmartCharge Mode Select (auto/manual)
                    _new_mode_select = ReadSmartChargeIsModeSelect();
                    _old_mode_select = _new_mode_select;

                    // SmartCharge Auto Mode Select (off/on)
                    _new_smartcharge_automode_select = ReadSmartChargeAutoModeSelect();
                    _old_smartcharge_automode_select = _new_smartcharge_automode_select;

                    // SmartCharge Auto Mode (1-4)
                    _new_smartcharge_automode = ReadSmartChargeAutoMode();
                    _old_smartcharge_automode = _new_smartcharge_automode;

                    // SmartCharge Manual Mode (0/1)
                    _new_smartcharge_manualmode = ReadSmartChargeManualMode();
                    _old_smartcharge_manualmode = _new_smartcharge_manualmode;

                    // SmartCharge Mode
                    _new_smartcharge_mode = GetSmartChargeModeImpl();
                    _old_smartcharge_mode = _new_smartcharge_mode;
                    _report_smartcharge_mode = _old_smartcharge_mode;
                }
            }
            catch (Exception e)
            {
                Logger.Log(Logger.LogSeverity.Error, "RefreshData has exception: " + e.Message);
            }

            Logger.Log(Logger.LogSeverity.Debug, "RefreshData end");
        }

        /// <summary>
        /// Returns 1 whenever the SmartChargeEvent key exists and SmartChargeFunction is not the
        /// string "-1"; a missing value gives null, which is not "-1", so it also counts as
        /// supported. A missing key returns 0.
        /// </summary>
        public int ReadSmartChargeSupport()
        {
            Logger.Log(Logger.LogSeverity.Debug, "ReadSmartChargeSupport begin");

            int smartChargeSupport = 0;

            try
            {
                if (RegistryUtils.IsRegKeyExisting(RegistryHive.LocalMachine, @"SOFTWARE\CALTETIX\NPSpeed", "SmartChargeEvent"))
                {
                    smartChargeSupport = RegistryUtils.GetRegKeyValue(RegistryHive.LocalMachine, @"SOFTWARE\CALTETIX\NPSpeed\SmartChargeEvent", "SmartChargeFunction")?.ToString() != "-1" ? 1 : 0;  // 值为-1表示不支持该功能
                }
            }
            catch (Exception e)
            {
                Logger.Log(Logger.LogSeverity.Error, "ReadSmartChargeSupport has exception: " + e.Message);
            }

            Logger.Log(Logger.LogSeverity.Debug, $"ReadSmartChargeSupport end, smartChargeSupport: {smartChargeSupport}");
            return smartChargeSupport;
        }

        /// <summary>
        /// Returns the start and stop percentages, defaulting to 75 and 80. The start value is
        /// assigned before the stop value is parsed, so if only the stop value fails (missing or
        /// non-numeric), the parsed start comes back with the default stop of 80.
        /// </summary>
        private (int, int) ReadChargeThresholds()
        {
            Logger.Log(Logger.LogSeverity.Debug, "ReadChargeThresholds begin");

            // 默认值75% - 80%
            int ChargeStartPercentageValue = 75;
            int ChargeStopPercentageValue = 80;
            try
            {
                if (RegistryUtils.IsRegKeyExisting(RegistryHive.LocalMachine, @"SOFTWARE\WOW6432Node\Evritra\PWRMGRV\ConfKeys\Data", "Battery1"))
                {
                    // 电池标识符：e.g. 01Battery01
                    string BatteryBarcode = RegistryUtils.GetRegKeyValue(RegistryHive.LocalMachine, @"SOFTWARE\WOW6432Node\Evritra\PWRMGRV\ConfKeys\Data\Battery1", "Barcode Number")?.ToString();
                    Logger.Log(Logger.LogSeverity.Debug, "ReadChargeThresholds Battery1: " + BatteryBarcode);

                    string ChargeStartPercentage = RegistryUtils.GetRegKeyValue(RegistryHive.LocalMachine, @"SOFTWARE\WOW6432Node\Evritra\PWRMGRV\ConfKeys\Data\" + BatteryBarcode, "ChargeStartPercentage")?.ToString();
                    string ChargeStopPercentage = RegistryUtils.GetRegKeyValue(RegistryHive.LocalMachine, @"SOFTWARE\WOW6432Node\Evritra\PWRMGRV\ConfKeys\Data\" + BatteryBarcode, "ChargeStopPercentage")?.ToString();
                    Logger.Log(Logger.LogSeverity.Debug, "ReadChargeThresholds ChargeStartPercentage: " + ChargeStartPercentage + ",$ChargeStopPercentage: " + ChargeStopPercentage);

                    // int.Parse throws on a null or non-numeric string; the catch below logs it
                    // and the defaults, or the start value already parsed, are returned.
                    ChargeStartPercentageValue = int.Parse(ChargeStartPercentage);
                    ChargeStopPercentageValue = int.Parse(ChargeStopPercentage);
                }
            }
            catch (Exception e)
            {
                Logger.Log(Logger.LogSeverity.Error, "ReadChargeThresholds has exception: " + e.Message);
            }

            return (ChargeStartPercentageValue, ChargeStopPercentageValue);
        }


        /// <summary>
        /// Returns the parsed SmartChargeOpen value, or 0 when the key or value is missing or not
        /// an integer, so a missing value reads as off.
        /// </summary>
        private int ReadSmartChargeIsEnable()
        {
            Logger.Log(Logger.LogSeverity.Debug, "ReadSmartChargeIsEnable begin");

            int isEnable = 0;
            try
            {
                if (RegistryUtils.IsRegKeyExisting(RegistryHive.LocalMachine, @"SOFTWARE\CALTETIX\NPSpeed", "SmartChargeEvent"))
                {
                    string smartChargeOpen = RegistryUtils.GetRegKeyValue(RegistryHive.LocalMachine, @"SOFTWARE\CALTETIX\NPSpeed\SmartChargeEvent", "SmartChargeOpen")?.ToString();
                    if (!string.IsNullOrEmpty(smartChargeOpen))
                    {
                        isEnable = int.Parse(smartChargeOpen);
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Log(Logger.LogSeverity.Error, "ReadSmartChargeIsEnable has exception: " + e.Message);
            }

            Logger.Log(Logger.LogSeverity.Debug, $"ReadSmartChargeIsEnable end, isEnable: {isEnable}");

            return isEnable;
        }

        /// <summary>
        /// Returns the parsed AutoModeSmartCharge value, defaulting to 1 (auto) when the key or
        /// value is missing or can't be parsed.
        /// </summary>
        private int ReadSmartChargeIsModeSelect()
        {
            Logger.Log(Logger.LogSeverity.Debug, "ReadSmartChargeIsModeSelect begin");

            int mode = 1;
            try
            {
                if (RegistryUtils.IsRegKeyExisting(RegistryHive.LocalMachine, @"SOFTWARE\CALTETIX\NPSpeed", "SmartChargeEvent"))
                {
                    string AutoModeSmartCharge = RegistryUtils.GetRegKeyValue(RegistryHive.LocalMachine, @"SOFTWARE\CALTETIX\NPSpeed\SmartChargeEvent", "AutoModeSmartCharge")?.ToString();
                    if (!string.IsNullOrEmpty(AutoModeSmartCharge))
                    {
                        mode = int.Parse(AutoModeSmartCharge);
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Log(Logger.LogSeverity.Error, "ReadSmartChargeIsModeSelect has exception: " + e.Message);
            }

            Logger.Log(Logger.LogSeverity.Debug, $"ReadSmartChargeIsModeSelect end, mode: {mode}");

            return mode;
        }

        /// <summary>
        /// Parses the JSON setting and returns 1 when its "manual" entry equals "true" ignoring
        /// case, so a JSON string "true" or a boolean true (rendered as "True") both count. A
        /// missing "manual" entry throws on the dictionary lookup and the method returns 0.
        /// </summary>
        private int ReadSmartChargeAutoModeSelect()
        {
            Logger.Log(Logger.LogSeverity.Debug, "ReadSmartChargeAutoModeSelect begin");

            int autoModeSelect = 0;
            try
            {
                if (RegistryUtils.IsRegKeyExisting(RegistryHive.LocalMachine, @"SOFTWARE\CALTETIX\NPSpeed\SmartCharge", "setting"))
                {
                    string setting = RegistryUtils.GetRegKeyValue(RegistryHive.LocalMachine, @"SOFTWARE\CALTETIX\NPSpeed\SmartCharge\setting", "setting")?.ToString();
                    if (!string.IsNullOrEmpty(setting))
                    {
                        Dictionary<string, object> document = JsonSerializer.Deserialize<Dictionary<string, object>>(setting);
                        if (string.Compare(document["manual"].ToString(), "true", true) == 0) 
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

            Logger.Log(Logger.LogSeverity.Debug, $"ReadSmartChargeAutoModeSelect end, autoModeSelect: {autoModeSelect}");

            return autoModeSelect;
        }

        /// <summary>
        /// Returns the userMode value as an integer; a missing key, an empty value or a non-numeric
        /// string all give 0, which GetSmartChargeModeImpl treats as not trained.
        /// </summary>
        private int ReadSmartChargeAutoMode()
        {
            Logger.Log(Logger.LogSeverity.Debug, "ReadSmartChargeAutoMode begin");

            int autoMode = 0;
            try
            {
                //HKEY_LOCAL_MACHINE\SOFTWARE\CALTETIX\NPSpeed\SmartCharge\userMode@userMode
                if (RegistryUtils.IsRegKeyExisting(RegistryHive.LocalMachine, @"SOFTWARE\CALTETIX\NPSpeed\SmartCharge", "userMode"))
                {
                    string value = RegistryUtils.GetRegKeyValue(RegistryHive.LocalMachine, @"SOFTWARE\CALTETIX\NPSpeed\SmartCharge\userMode", "userMode")?.ToString();
                    if (!string.IsNullOrEmpty(value))
                    {
                        autoMode = int.Parse(value);
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Log(Logger.LogSeverity.Error, "ReadSmartChargeAutoMode has exception: " + e.Message);
            }

            Logger.Log(Logger.LogSeverity.Debug, $"ReadSmartChargeAutoMode end, autoMode: {autoMode}");

            return autoMode;
        }

        /// <summary>
        /// Reads the same JSON setting as ReadSmartChargeAutoModeSelect but takes its "type" entry.
        /// Example: {"manual":"false","type":"0"} returns 0; a missing "type" entry throws on
        /// lookup and the method returns -1.
        /// </summary>
        private int ReadSmartChargeManualMode()
        {
            Logger.Log(Logger.LogSeverity.Debug, "ReadSmartChargeManualMode begin");

            int manualMode = -1;
            try
            {
                //HKEY_LOCAL_MACHINE\SOFTWARE\CALTETIX\NPSpeed\SmartCharge\setting\setting  key = setting  "{"manual":"false","type":"0"}"
                if (RegistryUtils.IsRegKeyExisting(RegistryHive.LocalMachine, @"SOFTWARE\CALTETIX\NPSpeed\SmartCharge", "setting"))
                {
                    string setting = RegistryUtils.GetRegKeyValue(RegistryHive.LocalMachine, @"SOFTWARE\CALTETIX\NPSpeed\SmartCharge\setting", "setting")?.ToString();
                    if (!string.IsNullOrEmpty(setting))
                    {                     
                        string value = JsonSerializer.Deserialize<Dictionary<string, object>>(setting)["type"]?.ToString();
                        
                        if (!string.IsNullOrEmpty(value))
                        {
                            manualMode = int.Parse(value);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Log(Logger.LogSeverity.Error, "ReadSmartChargeManualMode has exception: " + e.Message);
            }

            Logger.Log(Logger.LogSeverity.Debug, $"ReadSmartChargeManualMode end, manualMode: {manualMode}");

            return manualMode;
        }

        /// <summary>
        /// Runs on every watched registry change. Under the lock it waits on
        /// SettingsDataHelper.BlockDataUpdate, re-reads capability and every value, recomputes the
        /// mode and calls StateChanged only when at least one value differs from the last accepted
        /// state.
        /// </summary>
        private void OnSmartChargeRegistryKeyValueChanged(object sender, RegistryWatcher.RegistryKeyValueChangedArgs e)
        {
            lock (_lock_object)
            {
                Logger.Log(Logger.LogSeverity.Debug, "OnSmartChargeRegistryKeyValueChanged begin");

                try
                {
                    // The lock is held while waiting here, so further events queue behind this one
                    // until the wait handle lets it continue.
                    SettingsDataHelper.BlockDataUpdate.WaitOne();
                    Logger.Log(Logger.LogSeverity.Debug, "OnSmartChargeRegistryKeyValueChanged, allow to update data");

                    // SmartCharge Capability
                    _smartcharge_support = ReadSmartChargeSupport();
                    // Returning here leaves every old and new field as it was; when the feature
                    // becomes supported again, the next event compares against the last state
                    // accepted before that.
                    if (_smartcharge_support == 0)  // 不支持SmartCharge
                    {
                        Logger.Log(Logger.LogSeverity.Debug, "OnSmartChargeRegistryKeyValueChanged smartcharge not support, return");
                        return;
                    }

                    // 恢复之前的mode, service的timer的stucture会又重新获取状态并发送出来，此时需要忽略
                    _report_smartcharge_mode = _old_smartcharge_mode;
 
                    // SmartCharge Off/On
                    _new_smartcharge_off = ReadSmartChargeIsEnable();

                    // SmartCharge Auto Mode Select (off/on)
                    _new_smartcharge_automode_select = ReadSmartChargeAutoModeSelect();

                    // SmartCharge Auto Mode (1-4)
                    _new_smartcharge_automode = ReadSmartChargeAutoMode();

                    // SmartCharge Manual Mode (0/1)
                    _new_smartcharge_manualmode = ReadSmartChargeManualMode();

                    // SmartCharge Mode Select (auto/manual)
                    _new_mode_select = ReadSmartChargeIsModeSelect();

                    // SmartCharge Mode 计算最终mode
                    _new_smartcharge_mode = GetSmartChargeModeImpl();

                    Logger.Log(Logger.LogSeverity.Debug, $"OnSmartChargeRegistryKeyValueChanged(automode_select), oldstate: {_old_smartcharge_automode_select}, newstate: {_new_smartcharge_automode_select}");
                    Logger.Log(Logger.LogSeverity.Debug, $"OnSmartChargeRegistryKeyValueChanged(automode ), oldstate: {_old_smartcharge_automode}, newstate: {_new_smartcharge_automode}");
                    Logger.Log(Logger.LogSeverity.Debug, $"OnSmartChargeRegistryKeyValueChanged(manualmode), oldstate: {_old_smartcharge_manualmode}, newstate: {_new_smartcharge_manualmode}");
                    Logger.Log(Logger.LogSeverity.Debug, $"OnSmartChargeRegistryKeyValueChanged(mode_select), oldstate: {_old_mode_select}, newstate: {_new_mode_select}");
                    Logger.Log(Logger.LogSeverity.Debug, $"OnSmartChargeRegistryKeyValueChanged(smartcharge_mode), oldstate: {_old_smartcharge_mode}, newstate: {_new_smartcharge_mode}");

                    // Any single difference among the six pairs is enough; a registry change that
                    // alters none of them makes no StateChanged call and leaves the reported value
                    // at the old mode.
                    if (_old_smartcharge_off != _new_smartcharge_off
                        || _old_smartcharge_automode_select != _new_smartcharge_automode_select
                        || _old_smartcharge_automode != _new_smartcharge_automode
                        || _old_smartcharge_manualmode != _new_smartcharge_manualmode
                        || _old_mode_select != _new_mode_select
                        || _old_smartcharge_mode != _new_smartcharge_mode)
                    {
                        Logger.Log(Logger.LogSeverity.Debug, "OnSmartChargeRegistryKeyValueChanged StateChanged occured");

                        // The boolean result alone decides whether the reported value moves to the
                        // new mode before the old fields are updated.
                        bool isDataChanged = StateChanged(false);
                         
                        Logger.Log(Logger.LogSeverity.Debug, $"OnSmartChargeRegistryKeyValueChanged StateChanged result:{isDataChanged}");

                        // When StateChanged returns true, the reported value stays at the previous
                        // mode, so the next property read returns that previous mode and only the
                        // read after it returns the new one.
                        if (!isDataChanged)  // 没有变化
                        {
                            _report_smartcharge_mode = _new_smartcharge_mode;
                        }

                        // Copied whatever StateChanged returns, so the next event compares against
                        // this state and the same change is not detected twice.
                        _old_smartcharge_off = _new_smartcharge_off;
                        _old_smartcharge_automode_select = _new_smartcharge_automode_select;
                        _old_smartcharge_automode = _new_smartcharge_automode;
                        _old_smartcharge_manualmode = _new_smartcharge_manualmode;
                        _old_mode_select = _new_mode_select;
                        _old_smartcharge_mode = _new_smartcharge_mode;
                    }
                }
                catch (Exception exception)
                {
                    // An exception before the copy above leaves the old fields unchanged, so the
                    // next event compares against the last accepted state and can detect the same
                    // change again.
                    Logger.Log(Logger.LogSeverity.Error, "OnSmartChargeRegistryKeyValueChanged has exception: " + exception.Message);
                }

                Logger.Log(Logger.LogSeverity.Debug, "OnSmartChargeRegistryKeyValueChanged end");
            }
        }

        // 是否处于low usage模式
        private bool IsLowUsage()
        {
            // Returns true only when lowUsage under userMode parses to exactly 1; a missing key,
            // an empty value or a non-numeric string give false.
            Logger.Log(Logger.LogSeverity.Debug, "IsLowUsage begin");

            bool isLowUsage = false;
            try
            {
                if (RegistryUtils.IsRegKeyExisting(RegistryHive.LocalMachine, @"SOFTWARE\CALTETIX\NPSpeed\SmartCharge", "userMode"))
                {
                    string lowUsage = RegistryUtils.GetRegKeyValue(RegistryHive.LocalMachine, @"SOFTWARE\CALTETIX\NPSpeed\SmartCharge\userMode", "lowUsage")?.ToString();

                    if (!string.IsNullOrEmpty(lowUsage))
                    {
                        isLowUsage = (int.Parse(lowUsage) == 1);
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Log(Logger.LogSeverity.Error, "IsLowUsage has exception: " + e.Message);
            }

            Logger.Log(Logger.LogSeverity.Debug, $"IsLowUsage end, isLowUsage: {isLowUsage}");

            return isLowUsage;
        }

        // 是否处于持续反转模式
        private bool IsModeReversed()
        {
            // Reads reverse, reverseOfWeek and stepType from ActiveTime, each defaulting to -1
            // when missing. The mode counts as reversed when reverseOfWeek is 1 with stepType 2,
            // or reverse is 1 with stepType 1. Example: reverse 1, reverseOfWeek 0, stepType 1
            // gives true; reverse 1 with stepType 2 gives false.
            Logger.Log(Logger.LogSeverity.Debug, "IsModeReversed begin");

            bool isModeReversed = false;
            try
            {
                int reverse = -1;
                int reverseOfWeek = -1;
                int stepType = -1;

                //HKEY_LOCAL_MACHINE\SOFTWARE\CALTETIX\NPSpeed\ActiveTime@reverse [1-生效 | 0-无效] 当前是否处于反转状态
                //HKEY_LOCAL_MACHINE\SOFTWARE\CALTETIX\NPSpeed\ActiveTime@reverseOfWeek [1-生效 | 0-无效] 持续反转
                if (RegistryUtils.IsRegKeyExisting(RegistryHive.LocalMachine, @"SOFTWARE\CALTETIX\NPSpeed", "ActiveTime"))
                {
                    // A non-numeric value throws here, and the catch returns false even if a later
                    // value would have matched.
                    string value = RegistryUtils.GetRegKeyValue(RegistryHive.LocalMachine, @"SOFTWARE\CALTETIX\NPSpeed\ActiveTime", "reverse")?.ToString();
                    if (!string.IsNullOrEmpty(value))
                    {
                        reverse = int.Parse(value);
                    }

                    value = RegistryUtils.GetRegKeyValue(RegistryHive.LocalMachine, @"SOFTWARE\CALTETIX\NPSpeed\ActiveTime", "reverseOfWeek")?.ToString();
                    if (!string.IsNullOrEmpty(value))
                    {
                        reverseOfWeek = int.Parse(value);
                    }

                    value = RegistryUtils.GetRegKeyValue(RegistryHive.LocalMachine, @"SOFTWARE\CALTETIX\NPSpeed\ActiveTime", "stepType")?.ToString();
                    if (!string.IsNullOrEmpty(value))
                    {
                        stepType = int.Parse(value);
                    }

                    if (reverseOfWeek == 1 && stepType == 2)   // 持续夜间反转
                    {
                        isModeReversed = true;
                    }

                    if (reverse == 1 && stepType == 1)   // 单次反转
                    {
                        isModeReversed = true;
                    }
                }

            }
            catch (Exception e)
            {
                Logger.Log(Logger.LogSeverity.Error, "IsModeReversed has exception: " + e.Message);
            }

            Logger.Log(Logger.LogSeverity.Debug, $"IsModeReversed end, isModeReversed: {isModeReversed}");

            return isModeReversed;
        }


        // 固定75%-80%是否为manual
        private string FixModeCheckThreshold()
        {
            // Labels manual mode from the charge thresholds: exactly 75 and 80 give manual_default
            // and any other pair gives manual_tuning. Because ReadChargeThresholds falls back to
            // 75 and 80, a missing battery key also yields manual_default.
            Logger.Log(Logger.LogSeverity.Debug, "FixModeCheckThreshold begin");

            string smartChargeMode = string.Empty;

            try
            {
                //HKEY_LOCAL_MACHINE\SOFTWARE\WOW6432Node\Evritra\PWRMGRV\ConfKeys\Data\<Barcode Number>
                (int chargeStartPercentage, int chargeStopPercentage) = ReadChargeThresholds();

                // Both numbers must match; for example 75 with 85 gives manual_tuning.
                if (chargeStartPercentage == 75 && chargeStopPercentage == 80)
                {
                    smartChargeMode = "manual_default";
                }
                else
                {
                    smartChargeMode = "manual_tuning";
                }
            }
            catch (Exception e)
            {
                Logger.Log(Logger.LogSeverity.Error, "FixModeCheckThreshold has exception: " + e.Message);
            }

            Logger.Log(Logger.LogSeverity.Debug, $"FixModeCheckThreshold end, smartChargeMode: {smartChargeMode}");

            // ReadChargeThresholds catches its own exceptions, so this method returns one of the
            // two manual labels in every case.
            return smartChargeMode;
        }
    }
}
