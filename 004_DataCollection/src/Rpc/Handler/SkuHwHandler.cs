/*
 * Answers the sku_hw RPC contract. Its one command, get_screen_size, returns
 * HardwareInfo.GetDisplaySize as the raw payload string, the same value DisplaySizeProxyHelper
 * pushes when display settings change. Any other command, or an exception, returns code 0 with an
 * empty payload. The begin and end lines log the command and the result.
 */
using System;
using Evritra.VantageService.Utilities.Contract;
using Logging;
using CyviVio.SKU;

namespace DataCollection.Rpc.Handler
{
    public class SkuHwHandler
    {
        public const string Contract = "sku_hw";
        public static Response HandleCommand(string command, string payload)
        {
            Logger.Log(Logger.LogSeverity.Debug, "HandleCommand begin, command:" + command + ", payload:" + payload);
            // Preset success response; nothing below changes ErrorCode, only Payload.
            Response res = new Response()
            {
                ErrorCode = 0,
                ErrorDesc = "Succeed",
                Payload = String.Empty,
                Type = ResponseType.RESPONSE,
            };

            try
            {
                switch (command)
                {
                    case "get_screen_size":
                        res.Payload = HardwareInfo.GetDisplaySize();
                        break;
                    default:
                        Logger.Log(Logger.LogSeverity.Warning, "HandleCommand unkown command:" + command);
                        break;
                }
            }
            catch (Exception e)
            {
                Logger.Log(Logger.LogSeverity.Error, "HandleCommand has exception: " + e.Message);
            }

            Logger.Log(Logger.LogSeverity.Debug, "HandleCommand end, payload:" + res.Payload);
            return res;
        }
    }
}
