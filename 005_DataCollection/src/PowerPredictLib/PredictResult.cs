namespace PowerPredictLib
{
    /// <summary>
    /// One factor of the prediction: an app (or a pseudo-app) and its share of the energy used.
    /// </summary>
    public class PredictResult
    {
        public string factor;
        public double energy_percent;
        public bool is_app;
    }
}
