using System;
using System.IO;
using Logging;
using Evritra.VantageService.Utilities.Contract;
using Newtonsoft.Json;

namespace DataCollection.Rpc.Handler
{
    public class FolderInfo
    {
        public string path;
    }
    public class CalenderScanHandler
    {
        public const string Contract = "Calender.Scan";
        /// <summary>
        /// Deletes or creates the calendar's token folder for it, which it may not do without
        /// this service's rights. Failures are logged, and ErrorCode 0 is still returned.
        /// </summary>
        public static Response HandleCommand(string command, string payload)
        {
            Logger.Log(Logger.LogSeverity.Info, "HandleCommand begin, command:" + command + ", payload:" + payload);
            Response response = new Response { ErrorCode = 0, ErrorDesc = "Succeed", Payload = String.Empty, Type = ResponseType.None };
            try
            {
                FolderInfo info = JsonConvert.DeserializeObject<FolderInfo>(payload);
                switch (command)
                {
                    case "DeleteFolder":
                        if (Directory.Exists(info.path))
                            Directory.Delete(info.path, true);
                        break;
                    case "CreateFolder":
                        Directory.CreateDirectory(info.path);
                        break;
                    default:
                        Logger.Log(Logger.LogSeverity.Warning, "HandleCommand unkown command:" + command);
                        break;
                }
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LogSeverity.Error, "HandleCommand has exception: " + ex.Message);
            }
            Logger.Log(Logger.LogSeverity.Info, "HandleCommand end");

            return response;
        }
    }
}
