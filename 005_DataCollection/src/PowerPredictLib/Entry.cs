using PowerPredictLib.CommonUtility;
using PowerPredictLib.Helper;
using PowerPredictLib.Processes;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace PowerPredictLib
{
    /// <summary>
    /// The prediction engine: it follows the foreground app every second and, at each sample
    /// interval, samples the apps and writes predict.json. An app's share of the energy is its
    /// share of the processor time; an external display, USB memory and a meeting take their
    /// configured shares first, when the collected flags say they are on.
    /// </summary>
    public class Entry
    {
        public static Entry Instance { get; } = new Entry();

        private Timer _topAppTimer;
        private Timer _sampleTimer;

        public void Init()
        {
            _topAppTimer?.Dispose();
            _sampleTimer?.Dispose();
            _topAppTimer = new Timer(_ => TopAppInformation.Instance.Poll(), null, 1000, 1000);
            int interval = PowerPredictConfig.Instance.sample_interval * 1000;
            _sampleTimer = new Timer(_ => Run(), null, interval, interval);
        }

        /// <summary>
        /// One sample and prediction; false when there is nothing to predict from.
        /// </summary>
        public bool Run()
        {
            try
            {
                if (!GAAppCollection.Instance.Sample())
                    return false;
                var results = Predict(GAAppCollection.Instance.GetAll(), GaParamHelper.Instance.Collect());
                string folder = PowerPredictConfig.Instance.PredictFolder;
                Directory.CreateDirectory(folder);
                JsonFile.Write(folder + "\\" + Constant.predict_file_name, results);
                return true;
            }
            catch (Exception ex)
            {
                Logging.Logger.Log(Logging.Logger.LogSeverity.Error, "PowerPredict Run has exception: " + ex.Message);
                return false;
            }
        }

        public static List<PredictResult> Predict(List<AllApp> apps, Dictionary<string, object> param)
        {
            var config = PowerPredictConfig.Instance;
            var results = new List<PredictResult>();
            void Special(string key, string factor, double share)
            {
                if (param.TryGetValue("@" + key, out var value) && Convert.ToString(value) == "on")
                    results.Add(new PredictResult { factor = factor, energy_percent = share, is_app = true });
            }
            Special(Constant.second_diaplsy_key, Constant.caltetix_display_name, config.display_percent);
            Special(Constant.usb_memory_flag_key, Constant.caltetix_usb_name, config.usb_percent);
            Special(Constant.movie_flag_key, Constant.caltetix_teams_name, config.teams_percent);
            double rest = Math.Max(0, 1 - results.Sum(v => v.energy_percent));
            double total = apps.Sum(v => v.cpu_usage_of_diff);
            if (total > 0)
            {
                results.AddRange(apps.Where(v => v.cpu_usage_of_diff > 0).Select(v => new PredictResult
                {
                    factor = v.app_name,
                    energy_percent = rest * v.cpu_usage_of_diff / total,
                    is_app = v.is_app
                }));
            }
            return results.OrderByDescending(v => v.energy_percent).ToList();
        }
    }
}
