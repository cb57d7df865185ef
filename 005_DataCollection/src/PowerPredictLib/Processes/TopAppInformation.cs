using PowerPredictLib.Helper;

namespace PowerPredictLib.Processes
{
    /// <summary>
    /// The foreground app as the user-session provider reports it, and how often it has changed.
    /// </summary>
    public class TopAppInformation
    {
        public static TopAppInformation Instance { get; } = new TopAppInformation();

        private string _topApp = string.Empty;
        private int _changeNumber;

        /// <summary>
        /// Asks the provider; a new non-empty name counts one change and raises the callback.
        /// </summary>
        public void Poll()
        {
            string name = RpcAgentHelper.Instance.Request(Constant.contract_app, Constant.command_get_top_app);
            if (string.IsNullOrEmpty(name) || name == _topApp)
                return;
            _topApp = name;
            _changeNumber++;
            TopApHelper.Instance.RaiseApChangedNumChanged();
        }

        public string GetActiveWindowProcessName() => _topApp;

        public int GetGaApChangeNumber() => _changeNumber;
    }
}
