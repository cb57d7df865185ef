/*
 * A plain data holder for one app: its name, process time, CPU and memory figures, and whether it
 * counts as an app. The public fields keep the names they have in the code.
 */
using Evritra.Vantage.RpcClient;
using Evritra.VantageService.Utilities.LogUtil;
using System.Collections.Generic;


namespace DataCollection.Rpc
{
    public class AllApp
    {
        public string app_name;
        public double total_process_time;
        /// <summary>
        /// The inline initializer runs for both constructors, so ids always starts as an empty
        /// list. The five-argument constructor does not fill it.
        /// </summary>
        public List<int> ids = new List<int>();
        public double cpu_usage_of_diff;
        public double memory_working;
        public bool is_app;

        public AllApp()
        {
        }

        public AllApp(string app_name, double total_process_time, double cpu_usage_of_diff, double memory_working, bool is_app)
        {
            this.app_name = app_name;
            this.total_process_time = total_process_time;
            this.cpu_usage_of_diff = cpu_usage_of_diff;
            this.memory_working = memory_working;
            this.is_app = is_app;
        }
    }
}
