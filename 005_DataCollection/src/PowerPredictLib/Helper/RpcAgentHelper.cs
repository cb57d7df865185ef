using System;

namespace PowerPredictLib.Helper
{
    /// <summary>
    /// The channel to the user-session provider: a call (contract, command) that returns the
    /// response payload, registered by the host.
    /// </summary>
    public class RpcAgentHelper
    {
        public static RpcAgentHelper Instance { get; } = new RpcAgentHelper();

        private Func<string, string, string> _agent;

        public void RegistRpcAgent(Func<string, string, string> agent)
        {
            _agent = agent;
        }

        /// <summary>
        /// Empty when no agent is registered or the call fails.
        /// </summary>
        public string Request(string contract, string command)
        {
            try
            {
                return _agent?.Invoke(contract, command) ?? string.Empty;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }
    }
}
