using System.Collections.Generic;

namespace PowerPredictLib.Processes
{
    /// <summary>
    /// Name and CPU use of one app, as the reports read it.
    /// </summary>
    public interface IApp
    {
        string app_name { get; }
        double cpu_usage_of_diff { get; }
    }

    /// <summary>
    /// The processes of one name, grouped as the user-session provider sends them (app_name, ids,
    /// memory_working in MiB, is_app), with the CPU and memory changes since the last sample.
    /// </summary>
    public class AllApp : IApp
    {
        public string app_name;
        public double total_process_time;
        public List<int> ids = new List<int>();
        public double cpu_usage_of_diff;
        public double memory_working;
        public double memory_working_diff;
        public bool is_app;

        string IApp.app_name => app_name;
        double IApp.cpu_usage_of_diff => cpu_usage_of_diff;
    }
}
