using Logging;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace PowerPredictLib.Counter
{
    /// <summary>
    /// The sum of one performance counter over the instances that a subclass picks, scaled by
    /// Scale. Before StartCounter, or with no instance, each value is 0.
    /// </summary>
    public abstract class PerformanceCounterSet : CounterInterface
    {
        private readonly List<PerformanceCounter> _counters = new List<PerformanceCounter>();
        private string _name = string.Empty;

        protected abstract string Category { get; }
        protected abstract string CounterName { get; }
        protected virtual double Scale => 1.0 / 1024;

        protected abstract IEnumerable<string> PickInstances(string[] instances);

        public void StartCounter(string name)
        {
            _name = name;
            Dispose();
            var category = new PerformanceCounterCategory(Category);
            foreach (var instance in PickInstances(category.GetInstanceNames()))
            {
                var counter = new PerformanceCounter(Category, CounterName, instance, true);
                counter.NextValue();
                _counters.Add(counter);
            }
            Logger.Log(Logger.LogSeverity.Info, $"StartCounter {_name}: {_counters.Count} instances");
        }

        public double NewValue()
        {
            double sum = 0;
            foreach (var counter in _counters)
            {
                try
                {
                    sum += counter.NextValue();
                }
                catch (Exception ex)
                {
                    Logger.Log(Logger.LogSeverity.Warning, $"NewValue {_name} has exception: {ex.Message}");
                }
            }
            return Math.Round(sum * Scale, 2);
        }

        public void Dispose()
        {
            foreach (var counter in _counters)
                counter.Dispose();
            _counters.Clear();
        }

        /// <summary>
        /// A network adapter's counter instance is its description with ( ) # \ / replaced.
        /// </summary>
        protected static string AdapterInstanceName(string description) =>
            description.Replace('(', '[').Replace(')', ']').Replace('#', '_').Replace('\\', '_').Replace('/', '_');
    }
}
