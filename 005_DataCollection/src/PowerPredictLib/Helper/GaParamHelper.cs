using System;
using System.Collections.Generic;

namespace PowerPredictLib.Helper
{
    /// <summary>
    /// Holds the host's collector of extra parameters (device flags and battery facts).
    /// </summary>
    public class GaParamHelper
    {
        public static GaParamHelper Instance { get; } = new GaParamHelper();

        private Func<Dictionary<string, object>> _collector;

        public void RegistGaCollector(Func<Dictionary<string, object>> collector)
        {
            _collector = collector;
        }

        public Dictionary<string, object> Collect()
        {
            return _collector?.Invoke() ?? new Dictionary<string, object>();
        }
    }
}
