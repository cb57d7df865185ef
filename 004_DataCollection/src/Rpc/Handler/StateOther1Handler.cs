/*
 * Answers the state_other1 RPC contract by reading from the DataHelper singletons. The two support
 * commands return flags stored by the camera and light sensor helpers' Initialize, so they read
 * False until those have run. The state and count commands query the helpers live on each call.
 * Unknown commands and exceptions leave the preset success response with an empty payload.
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
    public class StateOther1Handler
    {
        public const string Contract = "state_other1";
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
                    case "als_issupport":
                        bool als_support = AlsProxyHelper.Instance.AlsSupport;
                        Logger.Log(Logger.LogSeverity.Debug, String.Format("HandleCommand, als support:{0}", als_support));
                        // bool.ToString gives True or False with a capital letter, not JSON true
                        // or false. camera_issupport below uses the same form.
                        res.Payload = als_support.ToString();
                        break;
                    case "camera_issupport":
                        bool camera_support = CameraProxyHelper.Instance.CameraSupport;
                        Logger.Log(Logger.LogSeverity.Debug, String.Format("HandleCommand, camera support:{0}", camera_support));
                        res.Payload = camera_support.ToString();
                        break;
                    case "get_camera_state":
                        CameraMonitor.CameraState camera_state = CameraProxyHelper.Instance.GetCameraState();
                        Logger.Log(Logger.LogSeverity.Debug, String.Format("HandleCommand, camera state:{0}", camera_state));
                        // The camera state is sent as its enum member name via ToString. On a
                        // failed query, GetCameraState has already substituted
                        // CALTETIX_CAMERA_CONNECTED.
                        res.Payload = camera_state.ToString();
                        break;
                    case "get_display_count":
                        int displayCount = SecondDisplayProxyHelper.Instance.GetDisplayCount();
                        Logger.Log(Logger.LogSeverity.Debug, String.Format("HandleCommand, display count:{0}", displayCount));
                        res.Payload = displayCount.ToString();
                        break;
                    case "get_system_executionstate":
                        SystemExecutionState executionState = MovieFlagProxyHelper.Instance.GetSystemExecutionState();
                        Logger.Log(Logger.LogSeverity.Debug, String.Format("HandleCommand, execution state:{0}", executionState));
                        // This state goes through JsonConvert rather than ToString, so its text
                        // follows the serializer's enum settings and can differ in form from the
                        // camera state above. A failed query yields UNKNOWN.
                        res.Payload = JsonConvert.SerializeObject(executionState);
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
