using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PowerPredictLib.Helper;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace PowerPredictLib.Processes
{
    /// <summary>
    /// The running apps, sampled from the user-session provider. Each sample adds the processor
    /// time of every process and takes the change since the sample before; apps above the
    /// report share are the apps, those below it the others, and background processes others2.
    /// </summary>
    public class GAAppCollection
    {
        public static GAAppCollection Instance { get; } = new GAAppCollection();

        private readonly object _lock = new object();
        private List<AllApp> _current = new List<AllApp>();
        private int _executeApNum;

        /// <summary>
        /// Takes a new sample; false when the provider gives no app list.
        /// </summary>
        public bool Sample()
        {
            string response = RpcAgentHelper.Instance.Request(Constant.contract_app, Constant.command_get_apps);
            if (string.IsNullOrEmpty(response))
                return false;
            var list = JsonConvert.DeserializeObject<List<AllApp>>((string)JObject.Parse(response)["payload"] ?? "[]") ?? new List<AllApp>();
            lock (_lock)
            {
                foreach (var app in list)
                {
                    double time = 0;
                    foreach (var id in app.ids)
                        time += ProcessorSeconds(id);
                    app.total_process_time = time;
                    var last = _current.FirstOrDefault(v => v.app_name == app.app_name && v.is_app == app.is_app);
                    app.cpu_usage_of_diff = last == null ? 0 : Math.Max(0, time - last.total_process_time);
                    app.memory_working_diff = last == null ? 0 : app.memory_working - last.memory_working;
                }
                _executeApNum = list.Count(v => v.is_app && !_current.Any(c => c.is_app && c.app_name == v.app_name));
                _current = list;
            }
            return true;
        }

        private static double ProcessorSeconds(int id)
        {
            try
            {
                using (var process = Process.GetProcessById(id))
                {
                    return process.TotalProcessorTime.TotalSeconds;
                }
            }
            catch (Exception)
            {
                return 0;
            }
        }

        public List<AllApp> GetAll()
        {
            lock (_lock)
            {
                return _current.ToList();
            }
        }

        public List<AllApp> GetApps() => GetAll().Where(v => v.is_app && Share(v) >= PowerPredictConfig.Instance.report_percent_limit).ToList();

        public List<AllApp> GetOthers() => GetAll().Where(v => v.is_app && Share(v) < PowerPredictConfig.Instance.report_percent_limit).ToList();

        public List<AllApp> GetOthers2() => GetAll().Where(v => !v.is_app).ToList();

        public double GetTotalCpuTime() => GetAll().Sum(v => v.cpu_usage_of_diff);

        public double GetTotalMemoryWorking() => GetAll().Sum(v => v.memory_working);

        /// <summary>
        /// The apps that were not running at the sample before.
        /// </summary>
        public int GetExecuteApNum() => _executeApNum;

        private double Share(AllApp app)
        {
            double total = GetTotalCpuTime();
            return total > 0 ? app.cpu_usage_of_diff / total : 0;
        }
    }
}
