using System;

namespace PowerPredictLib.Counter
{
    /// <summary>
    /// A sampled system rate: started once with a name for the log, then read value by value.
    /// </summary>
    public interface CounterInterface : IDisposable
    {
        void StartCounter(string name);

        double NewValue();
    }
}
