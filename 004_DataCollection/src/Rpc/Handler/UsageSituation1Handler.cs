/*
 * Answers the usage_situation_1 RPC contract. lcd_brightness returns
 * UsageSituation.GetLCDBrightness(0) as text, while any other command or an exception yields the
 * preset success response with an empty payload. The class has no access modifier, so it is
 * internal to this assembly, unlike the public handlers beside it.
 */
using System;
using Evritra.VantageService.Utilities.Contract;
using Logging;
using CyviVio;
using CyviVio.Models;
using CyviVio.Helper;
using DataCollection.DataHelper;
using Newtonsoft.Json;

namespace DataCollection.Rpc.Handler
{
    class UsageSituation1Handler
    {
        public const string Contract = "usage_situation_1";
        public static Response HandleCommand(string command, string payload)
        {
            Logger.Log(Logger.LogSeverity.Debug, "HandleCommand begin, command:" + command + ", payload:" + payload);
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
                    case "lcd_brightness":
                        // The argument 0 is passed as given. The result's ToString form becomes
                        // the payload with no JSON wrapping.
                        res.Payload = UsageSituation.GetLCDBrightness(0).ToString();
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
