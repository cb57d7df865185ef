/*
 * Wraps the RPC request in a singleton that logs each contract and command call together with its
 * reply.
 */
using System;
using Logging;
namespace DataCollection
{
    public class DataProviderHelper
    {
        private DataProviderHelper()
        { }
        static public DataProviderHelper Instance { get; } = new DataProviderHelper();

        public string RequestData(string contract, string command)
        {
            Logger.Log(Logger.LogSeverity.Info, "RequestData begin, contract:" + contract + ", command:" + command);

            string retValue = string.Empty;
            try
            {
                retValue = Rpc.RpcHelper.Instance.MakeRequest(contract, command);
            }
            catch (System.Exception ex)
            {
                // The exception is logged and swallowed, leaving retValue as string.Empty, so
                // callers cannot tell a failed call from an empty reply.
                Logger.Log(Logger.LogSeverity.Error, "RequestData has exception: "+ex.Message);
            }

            Logger.Log(Logger.LogSeverity.Info, "RequestData end, retValue:" + retValue);
            return retValue;
        }
    }
}
