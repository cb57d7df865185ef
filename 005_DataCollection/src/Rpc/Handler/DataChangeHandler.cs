/*
 * Routes DataChange RPC commands to the singleton data items that track ambient light, display
 * size, power suspend, camera, display count and system execution state. JSON payloads are
 * deserialized into the small wrapper classes below, each carrying one newState field. Other
 * commands pass the raw payload string, or an integer parsed from it. Every call returns a success
 * response; bad payloads only produce a logged error.
 */
using System;
using Logging;
using Evritra.VantageService.Utilities.Contract;
using Newtonsoft.Json;
using DataCollection.DataItems;
using CyviVio.Models;

namespace DataCollection.Rpc.Handler
{
    /// <summary>
    /// Lets a payload shaped like {"newState": ...} deserialize. Json.NET matches the field name
    /// case-insensitively.
    /// </summary>
    public class AlsInfo
    {
        public AdaptiveDisplayBrightnessState newState;
    }
    public class CameraInfo
    {
        public CyviVio.Helper.CameraMonitor.CameraState newState;
    }

    public class ExecutionInfo
    {
        public SystemExecutionState newState;
    }

    public class DataChangeHandler
    {
        public const string Contract = "DataChange";
        /// <summary>
        /// Returns ErrorCode 0 even when the command is unknown or a handler throws, so the
        /// response alone does not show whether the change was applied.
        /// </summary>
        public static Response HandleCommand(string command, string payload)
        {
            Logger.Log(Logger.LogSeverity.Info, "HandleCommand begin, command:" + command + ", payload:" + payload);
            Response response = new Response { ErrorCode = 0, ErrorDesc = "Succeed", Payload = String.Empty, Type = ResponseType.None };
            try
            {
                switch(command)
                {
                    case "OnAlsStateChanged":
                        AlsInfo alsInfo = JsonConvert.DeserializeObject<AlsInfo>(payload);
                        DataCollection.DataItems.State_other1.AlsData.Instance.OnAlsStateChanged(alsInfo.newState);
                        break;
                    case "DisplaySizeChanged":
                        DataCollection.DataItems.Sku_hw.DisplaySizeData.Instance.UpdateDisplaySize(payload);
                        break;
                    case "PowerSuspendChanged":
                        DataCollection.DataItems.State_overall.PowerSuspendData.Instance.UpdatePowerState(payload);
                        break;

                    case "OnCameraStateChanged":
                        CameraInfo cameraInfo = JsonConvert.DeserializeObject<CameraInfo>(payload);
                        DataCollection.DataItems.State_other1.CameraData.Instance.OnCameraStateChanged(cameraInfo.newState);
                        break;
                    case "OnDisplayCountStateChanged":
                        // Int32.Parse throws on anything but a plain integer, including a
                        // JSON-quoted number such as "2". The change is then logged as an error
                        // and not applied.
                        DataCollection.DataItems.State_other1.SecondDisplayData.Instance.OnDisplayCountChanged(Int32.Parse(payload));
                        break;
                    case "OnSystemExecutionStateChanged":
                        ExecutionInfo executionInfo = JsonConvert.DeserializeObject<ExecutionInfo>(payload);
                        DataCollection.DataItems.State_overall.MovieFlagData.Instance.OnSystemExecutionStateChanged(executionInfo.newState);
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
