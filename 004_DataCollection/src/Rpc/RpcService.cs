/*
 * Hosts the RPC server that receives client requests. Start creates an RpcServer on the given
 * endpoint and hands it RequestMade as the request callback. RequestMade builds a fresh
 * MessageDispacher for each request, passing it the shared cancel event and the caller's process
 * id. The dispatcher produces the response and is disposed right after.
 */
using Evritra.Vantage.RpcServer;
using Evritra.VantageService.Utilities;
using Evritra.VantageService.Utilities.Contract;
using Logging;
using System;
using System.Threading;

namespace DataCollection.Rpc
{
    public class RpcService
    {
        public bool Start(string endpoint = "1B730CEB-F3EB-4A63-86F5-17FF8841F572")
        {
            Logger.Log(Logger.LogSeverity.Debug, "Start begin");
            bool retValue = false;
            try
            {
                _end_point = endpoint;
                _rpc_server = new Evritra.Vantage.RpcServer.RpcServer(endpoint);
                // False here means the server could not start; it is returned to the caller after
                // a separate error log through LogUtil. An exception also leaves the result false.
                retValue = _rpc_server.Start(RequestMade);
                if (!retValue)
                {
                    LogUtil.Logger.Error("not able to start RPC server, endpoint might be occupied by another process");
                }
            }
            catch (Exception e)
            {
                Logger.Log(Logger.LogSeverity.Error, "Start has exception: " + e.Message);
            }
            Logger.Log(Logger.LogSeverity.Debug, String.Format("Start end, retValue:{0}",
                retValue));
            return retValue;
        }

        /// <summary>
        /// One event shared by every dispatcher this service creates.
        /// </summary>
        private readonly ManualResetEventSlim _rpc_cancel_event = new ManualResetEventSlim(false);
        private string _end_point = String.Empty;
        private RpcServer _rpc_server;
        /// <summary>
        /// response is set to null first because an out parameter must be assigned before the
        /// method can return through the catch. On an exception the server gets false and a null
        /// response.
        /// </summary>
        private bool RequestMade(string request, out string response, uint clientPid)
        {
            bool retValue = false;
            response = null;
            try
            {
                using (var dispatcher = new MessageDispacher(_rpc_cancel_event, clientPid) )
                {
                    retValue = dispatcher.RequestMade(request, out response);
                }
            }
            catch (Exception e)
            {
                Logger.Log(Logger.LogSeverity.Error, "RequestMade has exception: " + e.Message);
            }
            return retValue;
        }
    }
}
