/*
 * Finds the application's display name in an uninstall entry under the 32-bit registry view of the
 * local machine hive, and keeps it for reporting. Initialize calls GetAppName once and stores the
 * result, which the AppName property returns. GetAppName is public, rereads the registry on each
 * call and does not change the stored value.
 */
using Logging;
using Microsoft.Win32;
using CyviVio.Utils;
using System;

namespace DataCollection.DataItems.Sku_sw
{
    public class AppNameData : DataBase
    {
        public static AppNameData Instance { get; } = new AppNameData();

        private AppNameData()
        {
        }

        public override void Initialize()
        {
            Logger.Log(Logger.LogSeverity.Information, "Initialize begin");
            try
            {
                base.Initialize();

                _report_app_name = GetAppName();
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
        public string AppName
        {
            get
            {
                return _report_app_name;
            }
        }

        public string GetAppName()
        {
            Logger.Log(Logger.LogSeverity.Information, "GetAppName begin");
            string appName = string.Empty;
            try
            {
                // The value is cast to string, so a registry value of another type throws, and the
                // catch turns that into an empty name.
                string displayNameKeyValue = (string)RegistryUtils.GetRegKeyValue(RegistryHive.LocalMachine, 
                    @"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall\{BDCD6BA7-FCB9-4B41-97FF-0EFABD6384B9}_is1",
                    "DisplayName");

                if (!string.IsNullOrEmpty(displayNameKeyValue))
                {
                    // Drops the last seven characters, so a 20-character DisplayName keeps its
                    // first 13. A value shorter than seven characters makes Substring throw, and
                    // the catch then returns an empty result.
                    appName = displayNameKeyValue.Substring(0, displayNameKeyValue.Length - 7);
                }
            }
            catch(Exception ex)
            {
                Logger.Log(Logger.LogSeverity.Error, "GetAppName has exception: " + ex.Message);
            }
            Logger.Log(Logger.LogSeverity.Information, "GetAppName end: " + appName);
            return appName;
        }

        private string _report_app_name = string.Empty;
    }

}
