/*
 * Answers the BatteryAI RPC contract; its one known command returns a JSON list of apps with a
 * predicted remaining time. GetVisualProcessDatas joins prediction results with desktop app items
 * and reads a remaining-lifetime value from the registry. It scales that value by each app's
 * energy share and filters the entries by running processes, device states and the startup list
 * from AutoStartupHelper. Icons are read from disk and embedded as base64 data URIs by
 * GetImageToBase64String. Failures are logged and yield an empty or partial list rather than an
 * error response.
 */
using Logging;
using Evritra.VantageService.Utilities.Contract;
using Newtonsoft.Json;
using PowerPredictLib;
using PowerPredictLib.CommonUtility;
using StartMenuScanner;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Constants = DataCollection.Rpc.Constants;
using CyviVio.Helper;
using DataCollection.Helper;
using System.Diagnostics;
using PowerPredictLib.Processes;
using Microsoft.Win32;
using CyviVio.Models;
using DataCollection.DataItems.State_other1;
using DataCollection.DataItems.State_overall;
using DesktopAppItem = StartMenuScanner.StartMenuScanner.DesktopAppItem;
using AppItem = StartMenuScanner.StartMenuScanner.AppItem;

namespace DataCollection.Rpc.Handler
{
    /// <summary>
    /// Serialized as-is by Json.NET, so these field names form the payload. id is never assigned
    /// here and stays 0.
    /// </summary>
    public class UIResult
    {
        public int id;
        public string appName;
        public string icon;
        public int remainTime;
        public string path;
        public int display;
    }
    public class BatteryAIHandler
    {
        public const string Contract = "BatteryAI";
        /// <summary>
        /// Always returns ErrorCode 0 and "Succeed". An unknown command or an exception is only
        /// logged and leaves Payload empty.
        /// </summary>
        public static Response HandleCommand(string command, string payload)
        {
            Logger.Log(Logger.LogSeverity.Info, "HandleCommand begin, command:" + command + ", payload:" + payload);
            Response response = new Response { ErrorCode = 0, ErrorDesc = "Succeed", Payload = String.Empty, Type = ResponseType.None };
            try
            {
                switch (command)
                {
                    case "GetVisualProcessDatas":
                        var resultData = GetVisualProcessDatas();
                        // The payload is a JSON array; an empty list serializes to [].
                        response.Payload = JsonConvert.SerializeObject(resultData);
                        Logger.Log(Logger.LogSeverity.Info, "GetVisualProcessDatas response.Payload:" + response.Payload);
                        break;
                    default:
                        Logger.Log(Logger.LogSeverity.Warning, "HandleCommand unkown command:" + command);
                        break;
                }
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LogSeverity.Error, "HandleCommand has exception: " + ex.Message);
            }
            Logger.Log(Logger.LogSeverity.Info, "HandleCommand end");

            return response;
        }
        /// <summary>
        /// Result holds the matched predictions with remainTime above 0, ordered from longest to
        /// shortest time.
        /// </summary>
        public static List<UIResult> GetVisualProcessDatas()
        {
            List<UIResult> results = new List<UIResult>();
            List<PredictResult> presult_list = null;
            List<DesktopAppItem> desktopItems = null;
            // -1 means no value. It stays negative when the key or value is missing, which ends
            // the method with an empty list.
            int effectiveLifeTime = -1;

            try
            {           
                Logger.Log(Logger.LogSeverity.Info, "GetVisualProcessDatas start");
                (presult_list, desktopItems) = PowerPredictHelper.Instance.ReadPredictAndDesktopInfo();
                if (presult_list == null || desktopItems == null || presult_list.Count == 0 || desktopItems.Count == 0)
                {
                    return results;
                }

                using (var key = Registry.LocalMachine.OpenSubKey("SOFTWARE\\CALTETIX\\NPSpeed\\PowerSavingMode"))
                {
                    // The value is parsed through its string form. A non-numeric value throws
                    // FormatException, which the outer catch logs, and an empty list is returned.
                    if (key != null)
                        effectiveLifeTime = Int32.Parse(key.GetValue("EffectiveLifeTime", -1).ToString());
                }

                if (effectiveLifeTime < 0)
                {
                    Logger.Log(Logger.LogSeverity.Info, String.Format("GetVisualProcessDatas not in LongBattery Mode effectiveLifeTime : {0}", effectiveLifeTime));
                    return results;
                }

                List<string> startups = AutoStartupHelper.GetStartupApps();
                // A process that ends while the list is read has no name left to give: it is skipped.
                List<string> processNames = Process.GetProcesses().Select(p => { try { return p.ProcessName; } catch (InvalidOperationException) { return null; } }).ToList();

                foreach (var predict in presult_list)
                {
                    UIResult result = new UIResult();
                    // Truncated toward zero. A lifetime of 300 with energy_percent 0.25 gives 75,
                    // while 0.001 gives 0, and that entry is later dropped by the remainTime > 0
                    // filter.
                    result.remainTime = (int)((effectiveLifeTime) * predict.energy_percent);
                    string app_name = predict.factor;
                    // Factors that are not apps, and the explorer process, never reach the list.
                    if (predict.is_app == false || app_name == "explorer")
                    {
                        continue;
                    }
                    // Takes the first desktop item whose ProcessName equals the factor, ignoring
                    // case.
                    var appItem = desktopItems.Where(v => String.Equals((v as AppItem).ProcessName, app_name, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
                    if (appItem != null)
                    {
                        // Drops a Settings.exe target whose display name contains either listed
                        // name. The ?. operator makes a null path or name compare as false instead
                        // of throwing.
                        if (appItem.TargetPath?.IndexOf("Settings.exe", StringComparison.OrdinalIgnoreCase) >= 0)
                        {
                            if (appItem.DisplayName?.IndexOf("PC設定ツール", StringComparison.OrdinalIgnoreCase) >= 0 ||
                                appItem.DisplayName?.IndexOf("LAVIEかんたん設定", StringComparison.OrdinalIgnoreCase) >= 0)
                            {
                                continue;
                            }
                        }
                    }
                    // Set for the three entries matched against the library constants below, which
                    // are listed without needing a running process of that exact name.
                    bool run_duration = false;
                    if (app_name == PowerPredictLib.Constant.caltetix_display_name)
                    {
                        string display_state = DataItems.State_other1.SecondDisplayData.Instance.RealTimeValue();
                        // With the second display reported "off", the entry is dropped by clearing
                        // appItem.
                        if (display_state == "off")
                        {
                            Logger.Log(Logger.LogSeverity.Info, "GetVisualProcessDatas SecondDisplay off");
                            appItem = null;
                        }
                        
                        run_duration = true;
                    }
                    else if (app_name == PowerPredictLib.Constant.caltetix_usb_name)
                    {
                        string usb_state = DataItems.State_overall.UsbMemoryFlagData.Instance.UsbMemoryFlag;
                        if (usb_state == "off")
                        {
                            Logger.Log(Logger.LogSeverity.Info, "GetVisualProcessDatas UsbMemoryFlag off");
                            appItem = null;
                        }
                        
                        run_duration = true;
                    }
                    else if (app_name == PowerPredictLib.Constant.caltetix_teams_name)
                    {
                        // Kept only while a process named ms-teams runs and the movie flag is not
                        // "off".
                        if (!processNames.Contains("ms-teams") || DataItems.State_overall.MovieFlagData.Instance.RealTimeValue() == "off")
                        {
                            appItem = null;
                        }
                        run_duration = true;
                    }

                    // Null here means no desktop item matched, or one of the state checks above
                    // removed the entry.
                    if (appItem == null)
                        continue;
                   
                    // Other apps are listed only while a process with exactly this name runs;
                    // List.Contains compares case-sensitively.
                    if (run_duration || processNames.Contains(app_name))
                    {
                        result.appName = appItem.DisplayName;
                        result.path = appItem.TargetPath;
                        // The icon file is looked up under the Images folder of batteryAIDir. A
                        // missing file gives an empty icon string.
                        result.icon = GetImageToBase64String(PowerPredictHelper.Instance.batteryAIDir + "\\Images\\" + appItem.MetroIconPath);
                         // TargetPath is made absolute and trailing backslashes are trimmed. It
                         // then must equal a startup entry exactly, including case.
                         bool isAutoStart = !string.IsNullOrEmpty(appItem.TargetPath) && startups.Contains(Path.GetFullPath(appItem.TargetPath).TrimEnd('\\'));
                        // display is 0 only for an auto-start entry whose path does not contain
                        // msedge.exe. result.path is not null when Contains runs, because
                        // isAutoStart already required a non-empty TargetPath and &&
                        // short-circuits.
                        result.display = isAutoStart && !result.path.Contains("msedge.exe") ? 0 : 1;
                        results.Add(result);
                    }
                }

                // Entries with remainTime 0 or below are removed before sorting.
                results = results.Where(v => v.remainTime > 0).OrderByDescending(v => v.remainTime).ToList();
                try
                {
                    // When both the plain name and the in-meeting name are present, every plain
                    // entry is removed and only the in-meeting one remains.
                    var meetList = results.Where(v => v.appName == "Microsoft Teams").ToList();
                    var callingList = results.Where(v => v.appName == "Microsoft Teams(会議中)").ToList();
                    if (meetList.Count > 0 && callingList.Count >0)
                    {
                        foreach (var val in meetList)
                        {
                            results.Remove(val);
                        }
                    }
                }
                catch (Exception )
                {
                }
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LogSeverity.Error, "GetVisualProcessDatas has exception: " + ex.Message);
            }
            return results;
        }
        /// <summary>
        /// The URI is always labelled image/jpeg, whatever the file's real format. An empty string
        /// is returned when the file is missing or cannot be read.
        /// </summary>
        public static string GetImageToBase64String(string path)
        {
            string imageString = string.Empty;
            try
            {
                if (File.Exists(path))
                {
                    byte[] imageBytes = File.ReadAllBytes(path);
                    imageString = "data:image/jpeg;base64,";
                    imageString += Convert.ToBase64String(imageBytes);
                }
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LogSeverity.Error, "GetImageToBase64StringAsync has exception: " + ex.Message + ", path:" + path);
            }
            return imageString;
        }
    }
}
