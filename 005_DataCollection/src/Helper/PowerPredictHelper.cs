/*
 * Connects the data items to PowerPredictLib. The constructor resolves a battery AI directory
 * under the user's local app data folder. Initialize runs Entry.Instance.Init and then hands three
 * callbacks to PowerPredictLib helpers: the RPC request function, CollectSpecialGaParam as the GA
 * parameter collector, and ApChangedNumData's top-app change handler. CollectSpecialGaParam
 * gathers current values from several data item singletons. ReadPredictAndDesktopInfo loads
 * appList.json and predict.json from the battery AI directory.
 */
using DataCollection.DataItems.Battery_health;
using DataCollection.DataItems.State_battery_app;
using DataCollection.DataItems.State_other1;
using DataCollection.DataItems.State_overall;
using DataCollection.DataItems.Usage_situation_1;
using Logging;
using Newtonsoft.Json;
using PowerPredictLib;
using PowerPredictLib.Helper;
using PowerPredictLib.Processes;
using StartMenuScanner;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using StartMenuScanner.StartMenuScanner;

namespace DataCollection.Helper
{
    public class PowerPredictHelper
    {
        /// <summary>
        /// Set by the constructor through ResolvePath; public and writable.
        /// </summary>
        public String appDataPath = string.Empty;
        public String batteryAIDir = string.Empty;

        public PowerPredictHelper()
        {
            ResolvePath();
        }

        public void Initialize()
        {
            Entry.Instance.Init();
            RpcAgentHelper.Instance.RegistRpcAgent(Rpc.RpcHelper.Instance.MakeRequest2);
            GaParamHelper.Instance.RegistGaCollector(CollectSpecialGaParam);
            TopApHelper.Instance.RegistApChangedNumChanged(ApChangedNumData.Instance.OnTopApChangedNumChanged);
        }

        private void ResolvePath()
        {
            appDataPath = CyviVio.Helper.UserFolderHelper.GetLocalAppDataPath();
            // Plain string concatenation, so the constant must supply its own leading path
            // separator.
            batteryAIDir = appDataPath + EnvironmentPath.EVNEDORSettingsBatteryAIDir2;
        }

        public Dictionary<string, object> CollectSpecialGaParam()
        {
            Logger.Log(Logger.LogSeverity.Debug, "CollectSpecialGaParam begin");
            // Each key is a Constant key name prefixed with "@".
            var dict = new Dictionary<string, object>();

            try
            {
                // Dictionary.Add throws on a duplicate key; any exception stops the remaining
                // adds, and the partly filled dictionary is still returned.
                dict.Add("@"+Constant.movie_flag_key, MovieFlagData.Instance.RealTimeValue());
                dict.Add("@" + Constant.usb_memory_flag_key, UsbMemoryFlagData.Instance.UsbMemoryFlag);
                dict.Add("@" + Constant.second_diaplsy_key, SecondDisplayData.Instance.RealTimeValue());
                dict.Add("@" + Constant.energy_saver_key, EnergySaverData.Instance.RealTimeValue());
                dict.Add("@" + Constant.eco_mode_key, EcoModeData.Instance.RealTimeValue());
                dict.Add("@" + Constant.battery_full_charged_capacity_key, BatteryFullChargedCapacityData.Instance.BatteryFullchargedCapacity);
                dict.Add("@" + Constant.battery_cyclecount_key, BatteryCycleCountData.Instance.BatteryCycleCount);
                // Uses NewValue, so gathering parameters does not shift LcdBrightnessData's stored
                // start brightness the way LcdEndBrightness would.
                dict.Add("@" + Constant.lcd_end_brightness_key, LcdBrightnessData.Instance.NewValue());
            }
            catch (Exception ex) 
            {
                Logger.Log(Logger.LogSeverity.Debug, "CollectSpecialGaParam has exception: " + ex.Message);
            }

            Logger.Log(Logger.LogSeverity.Debug, "CollectSpecialGaParam end");
            return dict;
        }

        public (List<PredictResult> predictInfo, List<DesktopAppItem> desktopInfo) ReadPredictAndDesktopInfo()
        {
            List<PredictResult> predictInfo = new List<PredictResult>();
            List<DesktopAppItem> desktopInfo = new List<DesktopAppItem>();
            try
            {
                string desktopInfoPath = batteryAIDir + "\\appList.json";
                if (File.Exists(desktopInfoPath))
                {
                    desktopInfo = JsonConvert
                        .DeserializeObject<List<DesktopAppItem>>(File.ReadAllText(desktopInfoPath));
                }

                // Without a desktop app list, predict.json is not read and an empty prediction
                // list is returned. desktopInfo itself can be null here if the file deserializes
                // to null.
                if(desktopInfo == null || desktopInfo.Count == 0)
                {
                    return (predictInfo, desktopInfo);
                }

                var predictInfoPath = batteryAIDir + "\\predict.json";
                if (File.Exists(predictInfoPath))
                {
                    predictInfo = JsonConvert
                        .DeserializeObject<List<PredictResult>>(File.ReadAllText(predictInfoPath));
                    // Keeps only entries whose energy_percent is strictly above l_percent_limit.
                    // Example: with a limit of 5, entries 3, 5 and 8 leave only 8. A null
                    // deserialization result makes Where throw.
                    predictInfo = predictInfo
                        .Where(v => v.energy_percent > PowerPredictConfig.Instance.l_percent_limit)
                        .ToList();
                }
            }
            catch (Exception ex)
            {
                // On any exception, the method returns whatever the two variables held at that
                // point.
                Logger.Log(Logger.LogSeverity.Debug, "ReadPredictAndDesktopInfo has exception: " + ex.Message);
            }
            return (predictInfo, desktopInfo);
        }

        /// <summary>
        /// The static initializer runs the constructor, so the paths are resolved when the type is
        /// first used.
        /// </summary>
        static public PowerPredictHelper Instance { get; } = new PowerPredictHelper();
    }
}
