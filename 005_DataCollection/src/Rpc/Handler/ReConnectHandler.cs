/*
 * Handles the ReConnect RPC contract. A ConnectToServer command carries a JSON endpoint, and
 * RpcHelper rebuilds its client against it and raises OnRpcConnected.
 */
using System;
using Logging;
using Evritra.VantageService.Utilities.Contract;
using Newtonsoft.Json;

namespace DataCollection.Rpc.Handler
{
    public class ConnectInfo
    {
        /// <summary>
        /// The JSON key is spelled EnpointKey. A payload using any other key leaves endPoint null.
        /// </summary>
        [JsonProperty("EnpointKey")]
        public string endPoint;
    }
    public class ReConnectHandler
    {
        public const string Contract = "ReConnect";
        public static Response HandleCommand(string command, string payload)
        {
            Logger.Log(Logger.LogSeverity.Info, "HandleCommand begin, command:" + command + ", payload:" + payload);
            // Always reports success; a bad payload or a failed reconnect is only logged.
            Response response = new Response { ErrorCode = 0, ErrorDesc = "Succeed", Payload = String.Empty, Type = ResponseType.None };
            try
            {
                switch(command)
                {
                    case "ConnectToServer":
                        ConnectInfo info = JsonConvert.DeserializeObject<ConnectInfo>(payload);
                        RpcHelper.Instance.ReconectToServer(info.endPoint);
                        break;
                    default:
                        Logger.Log(Logger.LogSeverity.Warning, "HandleCommand unkown command:"+command);
                        break;
                }


            }catch (Exception ex)
            {
                Logger.Log(Logger.LogSeverity.Error, "HandleCommand has exception: " + ex.Message);
            }
            Logger.Log(Logger.LogSeverity.Info, "HandleCommand end");

            return response;
        }
    }
}
