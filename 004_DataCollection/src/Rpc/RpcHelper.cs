/*
 * Connects this process to the RPC server in both directions. Initialize creates an RpcClientEx
 * for outgoing calls, starts a local RpcService on a newly generated GUID endpoint, and sends that
 * endpoint to the server in a ReConnect/ConnectToServer request. SendMessageToServer makes the
 * blocking call and only logs whether the reply counts as success. After Finialize clears the
 * client, any send throws inside the try block and the error is only logged.
 */
using DataCollection.DataHelper;
using Evritra.VantageService.Utilities.Contract;
using Evritra.VantageService.Utilities.LogUtil;
using Newtonsoft.Json;
using System;

namespace DataCollection.Rpc
{
    public class RpcHelper
    {
        public static RpcHelper Instance { get; } = new RpcHelper();
        private RpcClientEx _rpc_client;
        private RpcService _rpc_server;
        private string _temp_server_end_point = string.Empty;

        private RpcHelper()
        { }
        public void Initialize()
        {
            Logging.Logger.Log(Logging.Logger.LogSeverity.Info, "Initialize begin");
            try
            {
                _rpc_client = new RpcClientEx();
                // A new GUID is generated on every Initialize, so each call advertises a different
                // endpoint and creates a new RpcService.
                _temp_server_end_point = Guid.NewGuid().ToString();
                _rpc_server = new RpcService();
                bool status = _rpc_server.Start(_temp_server_end_point);
                Logging.Logger.Log(Logging.Logger.LogSeverity.Info, $"Initialize rpc server started: {status}");
                // This object is serialized on its own and embedded as a string, so the outer JSON
                // carries JSON text such as {"EnpointKey":"<guid>"} in payload. The property name
                // is sent exactly as spelled here.
                var requestData = new
                {
                    EnpointKey = _temp_server_end_point
                };

                var request = new
                {
                    contract = Constants.CONTRACT_RECONNECT,
                    command = Constants.COMMAND_CONNECTTOSERVER,
                    payload = JsonConvert.SerializeObject(requestData)
                };
                SendMessageToServer(JsonConvert.SerializeObject(request));
            }
            catch (Exception e)
            {
                Logging.Logger.Log(Logging.Logger.LogSeverity.Error, $"Initialize has exception: {e.Message}");
            }
            Logging.Logger.Log(Logging.Logger.LogSeverity.Info, "Initialize end");
        }

        public void Finialize()
        {
            Logging.Logger.Log(Logging.Logger.LogSeverity.Info, "Finalize begin");
            try
            {
                // Only the client reference is cleared; _rpc_server and the endpoint string keep
                // their values.
                _rpc_client = null;
            }
            catch (Exception e)
            {
                Logging.Logger.Log(Logging.Logger.LogSeverity.Error, $"Finalize has exception: {e.Message}");
            }
            Logging.Logger.Log(Logging.Logger.LogSeverity.Info, "Finalize end");
        }

        public void SendMessageToServer(string request)
        {
            Logging.Logger.Log(Logging.Logger.LogSeverity.Info, "SendMessageToServer begin");
            try
            {
                // An empty string from a failed MakeRequest deserializes to null, which the next
                // line counts as failure.
                var result = JsonConvert.DeserializeObject<Response>(_rpc_client.MakeRequest(request, null));
                // Success means a reply was parsed and its ErrorCode is anything other than 1722.
                // The flag is only logged, never returned.
                bool reconnectSuccess = result != null && result.ErrorCode != 1722;
                Logging.Logger.Log(Logging.Logger.LogSeverity.Info, $"SendMessageToServer response:{reconnectSuccess}");
            }
            catch (Exception e)
            {
                Logging.Logger.Log(Logging.Logger.LogSeverity.Error, $"SendMessageToServer has exception: {e.Message}");
            }
            Logging.Logger.Log(Logging.Logger.LogSeverity.Info, "SendMessageToServer end");
        }
    }
}
