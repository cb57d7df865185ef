namespace HyperVActions
{
    /// <summary>
    /// A value found by a probe, with whether the probe itself worked and, when it did not, why.
    /// </summary>
    public class Result<T>
    {
        public Result(T value)
        {
            this.Value = value;
            this.Success = true;
        }

        public Result(T value, string errorMessage)
        {
            this.Value = value;
            this.ErrorMessage = errorMessage;
        }

        public T Value { get; }

        public bool Success { get; }

        public string ErrorMessage { get; }
    }
}
