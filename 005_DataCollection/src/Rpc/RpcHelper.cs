/*
 * Process-wide singleton that owns both ends of the RPC link. Initialize starts the local
 * RpcService and launches DataProvider.exe through ProcessLauncher. ReconectToServer, called from
 * the ReConnect handler, later creates the RpcClientEx that MakeRequest and MakeRequest2 use to
 * call out. The client is null until a reconnect arrives, so earlier requests throw inside their
 * try block and return an empty string.
 */
using Logging;
using Evritra.VantageService.Utilities;
using Evritra.VantageService.Utilities.Contract;
using Evritra.VantageService.Utilities.ProcessUtil;
using Newtonsoft.Json;
using System;
using System.Diagnostics;
using System.IO;
using System.Security.Principal;
using static Evritra.Vantage.RpcClient;
using static Evritra.Vantage.RpcServer;

namespace DataCollection.Rpc
{
    public class RpcHelper
    {
        /// <summary>
        /// Created eagerly on first use of the type; the private constructor prevents other
        /// instances.
        /// </summary>
        public static RpcHelper Instance { get; } = new RpcHelper();
        private RpcClientEx _rpc_client;
        private RpcService _rpc_server;
        /// <summary>
        /// Static, so subscribers attach without the instance. It is raised after each client
        /// replacement.
        /// </summary>
        public static event OnRpcConnectedDelegate OnRpcConnected;

        private RpcHelper()
        {
        }
        public void Initialize()
        {
            Logger.Log(Logger.LogSeverity.Info, "Initialize begin");
            try
            {
                _rpc_server = new RpcService();
                // Start returns false when the endpoint cannot be bound. The result is only
                // logged, and DataProvider is launched either way.
                bool start = _rpc_server.Start("1B730CEB-F3EB-4A63-86F5-17FF8841F572");
                Logger.Log(Logger.LogSeverity.Info, String.Format("Initialize rpc server started: {0}", start));

                LaunchDataProvider();

            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LogSeverity.Error, "Initialize has exception: " + ex.Message);
            }
            Logger.Log(Logger.LogSeverity.Info, "Initialize end");
        }
     

        /// <summary>
        /// Only writes log lines; neither the server nor the client is stopped here.
        /// </summary>
        public void Finialize()
        {
            Logger.Log(Logger.LogSeverity.Info, "Finalize begin");
            Logger.Log(Logger.LogSeverity.Info, "Finalize end");
        }

        public void LaunchDataProvider()
        {
            Logger.Log(Logger.LogSeverity.Info, "LaunchDataProvider begin");
            try
            {
                // The launcher is disposed right after the launch. The executable is looked up in
                // Constants.DEPLOY_FOLDER.
                using (ProcessLauncher processLauncher = new ProcessLauncher())
                {
                    string executable = Path.Combine(Constants.DEPLOY_FOLDER, "DataProvider.exe");
                    Process launchUserProcess = processLauncher.LaunchUserProcess(executable, String.Empty, null, true);
                    Logger.Log(Logger.LogSeverity.Info, String.Format("LaunchDataProvider launch dataprovider: {0}", launchUserProcess.Id));
                }

            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LogSeverity.Error, "LaunchDataProvider has exception: " + ex.Message);
            }
            Logger.Log(Logger.LogSeverity.Info, "LaunchDataProvider end");
        }
        public void ReconectToServer(string endpoint)
        {
            Logger.Log(Logger.LogSeverity.Info, "ReconectToServer begin, endpoint:"+ endpoint);
            try
            {
                // Replaces any previous client. The event is raised only if construction did not
                // throw.
                _rpc_client = new RpcClientEx(endpoint);
                OnRpcConnected?.Invoke();
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LogSeverity.Error, "ReconectToServer has exception: " + ex.Message);
            }
            Logger.Log(Logger.LogSeverity.Info, "ReconectToServer end");
        }

        public string MakeRequest(string contract, string request)
        {
            Logger.Log(Logger.LogSeverity.Info, "MakeRequest begin");
            string retValue = string.Empty;
            try
            {
                // Serialized as {"Contract":...,"Command":...,"Payload":""}. The request argument
                // becomes Command, and the payload is always empty.
                var rpcRequest = new { Contract = contract, Command = request, Payload = string.Empty };
                Response response = JsonConvert.DeserializeObject<Response>(_rpc_client.MakeRequest(JsonConvert.SerializeObject(rpcRequest), null));
                // Any response whose ErrorCode differs from 1722 counts as success for the log
                // line only. The returned value does not depend on it.
                var succceed = response == null ? false : response.ErrorCode != 1722;
                Logger.Log(Logger.LogSeverity.Info, String.Format("MakeRequest reconnect success: {0}, payload: {1}", succceed, response.Payload));

                // Returns the remote Payload string, or an empty string when anything above
                // throws.
                retValue = response.Payload;
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LogSeverity.Error, "MakeRequest has exception: " + ex.Message);
            }
            Logger.Log(Logger.LogSeverity.Info, "MakeRequest end, retValue:" + retValue);
            return retValue;
        }

        //bypass logs
        public string MakeRequest2(string contract, string request)
        {
            // Same request as MakeRequest but without the begin, end and success logs; only
            // exceptions are logged.
            string retValue = string.Empty;
            try
            {
                var rpcRequest = new { Contract = contract, Command = request, Payload = string.Empty };
                Response response = JsonConvert.DeserializeObject<Response>(_rpc_client.MakeRequest(JsonConvert.SerializeObject(rpcRequest), null));

                retValue = response.Payload;
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LogSeverity.Error, "MakeRequest has exception: " + ex.Message);
            }
            return retValue;
        }
    }
}
