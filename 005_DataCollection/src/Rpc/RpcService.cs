/*
 * Hosts an RpcServer on an endpoint and routes each incoming request through a new
 * MessageDispacher. A dispatcher is created per request, disposed afterwards, and given the shared
 * cancel event and the caller's process id. Start must run before any request can arrive. Failures
 * to start or to dispatch are logged and reported as false.
 */
using Logging;
using Evritra.Vantage;
using Evritra.VantageService.Utilities;
using System;
using System.Threading;

namespace DataCollection.Rpc
{
    public class RpcService
    {
		/// <summary>
		/// Returns false when the server cannot start, for example when another process holds the
		/// endpoint, or when construction throws.
		/// </summary>
		public bool Start(string endpoint = "1B730CEB-F3EB-4A63-86F5-17FF8841F572")
        {
            Logger.Log(Logger.LogSeverity.Info, "Start begin");
            bool started = false;
            try
            {
                _end_point = endpoint;
                _rpc_server = new RpcServer(endpoint);
                started = _rpc_server.Start(RequestMade);
                if (started == false)
                {
                    LogUtil.Logger.Error("not able to start RPC server, endpoint might be occupied by another process");
                }

            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LogSeverity.Error, "Start has exception: " + ex.Message);
            }
            Logger.Log(Logger.LogSeverity.Info, String.Format("Start end, retValue:{0}", started));
            return started;
        }
        /// <summary>
        /// Callback handed to RpcServer. response stays null when dispatch throws, and the return
        /// value tells the server whether the request was handled.
        /// </summary>
        private bool RequestMade(string request, out string response, uint clientPid)
        {
            Logger.Log(Logger.LogSeverity.Info, "RequestMade begin");
            bool ok = false;
            response = null;
            try
            {
                using (MessageDispacher dispatch = new MessageDispacher(_rpc_cancel_event, clientPid))
                {
                    ok = dispatch.RequestMade(request, out response);
                }
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LogSeverity.Error, "RequestMade has exception: " + ex.Message);
            }
            Logger.Log(Logger.LogSeverity.Info, String.Format("RequestMade end, retValue:{0}", ok));
            return ok;
        }
        #region item
        /// <summary>
        /// Created unset; the same event instance is passed to every dispatcher.
        /// </summary>
        readonly ManualResetEventSlim _rpc_cancel_event = new ManualResetEventSlim(false);
        private RpcServer _rpc_server;
        private string _end_point = String.Empty;
        #endregion item
    }
}
