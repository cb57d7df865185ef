/*
 * Serializes app entries to indented JSON. One Save writes a caller-supplied list to a
 * caller-chosen path, or to appList.json under EnvironmentPath.EVNEDORSettingsBatteryAIDir, and
 * reports success. The parameterless Save builds the list itself from the desktop and store
 * managers and writes it to that default file. Both log exceptions instead of throwing.
 */
using Logging;
using Newtonsoft.Json;
using StartMenuScanner.StoreScanner;
using System;
using System.Collections.Generic;
using System.IO;

namespace StartMenuScanner.StartMenuScanner
{
    /// <summary>
    /// The five public fields are the data written to JSON; subclasses that mark their own members
    /// JsonIgnore still serialize only these.
    /// </summary>
    public class AppItem
    {
        public string ProcessName;
        public string OriginProcessName;
        public string DisplayName;
        public string TargetPath;
        /// <summary>
        /// StoreAppMgr fills this with a bare file name such as "app.png", relative to
        /// EnvironmentPath.AppIconsDir, not a full path.
        /// </summary>
        public string MetroIconPath;
    }

    public class AppListInfo
    {
        const int MaxTryTimes = 10;
        const int TryElapse = 500;

        /// <summary>
        /// Returns true only when a non-empty list was written; a null or empty list returns false
        /// and leaves any existing file untouched, as does an exception, which is logged.
        /// </summary>
        public static bool Save(List<AppItem> apps, string jsonFileName = "")
        {
            bool ret = false;
            try
            {
                if (string.IsNullOrEmpty(jsonFileName))
                {
                    jsonFileName = EnvironmentPath.EVNEDORSettingsBatteryAIDir + "\\appList.json";
                }

                if (apps != null && apps.Count > 0)
                {
                    var jsonSettings = new JsonSerializerSettings()
                    {
                        Formatting = Formatting.Indented
                    };
                    var json = JsonConvert.SerializeObject(apps, jsonSettings);
                    File.WriteAllText(jsonFileName, json);
                    ret = true;
                }
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LogSeverity.Error, $"Save Has an Exception {ex.Message}");
            }
            return ret;
        }

        public static void Save()
        {
            try
            {
                var desktopApps = DesktopAppMgr.Instanse.GetAppsInfo();
                var storeApps = StoreAppMgr.Instanse.GetAppsInfo();
                // Store entries are appended after the desktop entries, so the JSON array lists
                // desktop apps first.
                desktopApps.AddRange(storeApps);

                string jsonFileName = EnvironmentPath.EVNEDORSettingsBatteryAIDir + "\\appList.json";
                if (desktopApps != null && desktopApps.Count > 0)
                {
                    var jsonSettings = new JsonSerializerSettings()
                    {
                        Formatting = Formatting.Indented
                    };
                    var json = JsonConvert.SerializeObject(desktopApps, jsonSettings);
                    File.WriteAllText(jsonFileName, json);
                }
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LogSeverity.Error, $"Save Has an Exception {ex.Message}");
            }
        }
    }
}
