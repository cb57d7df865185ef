using CyviVio.Helper;
using CyviVio.Utils;
using Microsoft.Win32;
using System;
using StartMenuScanner.StartMenuScanner;

namespace PowerPredictLib
{
    /// <summary>
    /// Prediction settings under HKLM\SOFTWARE\CALTETIX\DataCollection, with their defaults.
    /// </summary>
    public class PowerPredictConfig
    {
        const string CONFIG_KEY = @"SOFTWARE\CALTETIX\DataCollection";

        public static PowerPredictConfig Instance { get; } = new PowerPredictConfig();

        /// <summary>
        /// Factors at or below this share are not shown.
        /// </summary>
        public double l_percent_limit => Read("predict_percent_limit", 0.01);

        /// <summary>
        /// Apps whose CPU share is below this are reported among the others.
        /// </summary>
        public double report_percent_limit => Read("report_percent_limit", 0.01);

        /// <summary>
        /// Seconds between two samples of the running apps.
        /// </summary>
        public int sample_interval => (int)Read("predict_sample_interval", 60);

        /// <summary>
        /// Shares of the energy that an external display, USB memory and a meeting take.
        /// </summary>
        public double display_percent => Read("predict_display_percent", 0.15);
        public double usb_percent => Read("predict_usb_percent", 0.05);
        public double teams_percent => Read("predict_teams_percent", 0.2);

        /// <summary>
        /// The folder of predict.json and appList.json in the user's settings app data.
        /// </summary>
        public string PredictFolder => UserFolderHelper.GetLocalAppDataPath() + EnvironmentPath.EVNEDORSettingsBatteryAIDir2;

        public bool IsDevMode() => Read("dev_mode", 0) == 1;

        private double Read(string name, double defaultValue)
        {
            try
            {
                var value = RegistryUtils.GetRegKeyValue(RegistryHive.LocalMachine, CONFIG_KEY, name);
                return value == null ? defaultValue : Convert.ToDouble(value, System.Globalization.CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }
    }
}
