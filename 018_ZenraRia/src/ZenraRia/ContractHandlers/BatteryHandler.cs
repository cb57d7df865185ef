/*
 * Binds each contract command to work in PowerSchemeCommand and wraps the outcome in a typed
 * response, whose CreateResponseObject builds the host envelope. The handlers share one shape.
 * Each deserializes the JSON payload where needed, calls the command and sets the result. On any
 * exception it records HResult as Code and stack trace plus message as Desc, logs them, and still
 * returns a response. The progress callback exists only to match the dispatcher delegate; no
 * handler calls it.
 */
using Evritra.VantageService.Utilities.LogUtil;
using Evritra.VantageService.Utilities.SerializeUtil;
using ZenraRia.Command.Battery;
using ZenraRia.PayloadTypes.Request;
using ZenraRia.PayloadTypes.Response;
using System;
using Microsoft.Win32;
using Evritra.VantageService.Utilities.Contract;
using GenericAddin.PayloadTypes.Request.Battery;
using GenericAddin.PayloadTypes.Response.Battery;

namespace ZenraRia.ContractHandlers
{
    public static class BatteryHandler
    {
        public static Response SetActivePowerPlanCommand(string payload, Action<Response> progresscallback)
        {
            PowerSchemeCommand cmd = new PowerSchemeCommand();
            PowerSchemeResponse response = new PowerSchemeResponse();
            try
            {
                // Success mirrors the Utils result, so a rejected GUID gives Success false while
                // Code stays 0.
                response.Success = cmd.SetActivePowerPlan(
                    Serialization<SetPowerSchemeRequest>.FromJson(payload));
            }
            catch (Exception e)
            {
                response.Success = false;
                // Code and Desc are JsonIgnore in the base, so the caller sees them only as
                // ErrorCode and ErrorDesc on the envelope, never inside the payload.
                response.Code = e.HResult;
                response.Desc = e.StackTrace + "\r\n Message: " + e.Message;
                Logger.Error(response.Desc);
            }
            return response.CreateResponseObject();
        }

        public static Response GetActivePowerPlanCommand(string payload, Action<Response> progresscallback)
        {
            PowerSchemeCommand cmd = new PowerSchemeCommand();
            PowerSchemeResponse response = new PowerSchemeResponse();
            try
            {
                // Holds the PowerScheme object from Utils, serialized whole under the
                // ActivePowerSchemeGuid key.
                response.ActivePowerSchemeGuid = cmd.GetActivePowerPlan();
                response.Success = true;
            }
            catch (Exception e)
            {
                response.Success = false;
                response.Code = e.HResult;
                response.Desc = e.StackTrace + "\r\n Message: " + e.Message;
                Logger.Error(response.Desc);
            }
            return response.CreateResponseObject();
        }

        public static Response GetAllPowerPlanCommand(string payload, Action<Response> progresscallback)
        {
            PowerSchemeCommand cmd = new PowerSchemeCommand();
            GetAllPowerSchemeResponse response = new GetAllPowerSchemeResponse();
            try
            {
                // Replaces the empty list from the constructor; on failure the payload keeps that
                // empty list.
                response.PowerSchemeGuidList = cmd.GetAllPowerPlan();
                response.Success = true;
            }
            catch (Exception e)
            {
                response.Success = false;
                response.Code = e.HResult;
                response.Desc = e.StackTrace + "\r\n Message: " + e.Message;
                Logger.Error(response.Desc);
            }
            return response.CreateResponseObject();
        }

        public static Response ChangeThresholdCheckValCommand(string payload, Action<Response> progresscallback)
        {
            var cmd = new PowerSchemeCommand();
            var response = new ThresholdCheckResponse();
            try
            {
                // Deserialization and the registry write share one try, so malformed JSON and
                // registry errors both end as Success false.
                cmd.ChangeThresholdCheckVal(Serialization<ThresholdCheckRequest>.FromJson(payload));
                response.Success = true;
            }
            catch (Exception e)
            {
                response.Success = false;
                response.Code = e.HResult;
                response.Desc = e.StackTrace + "\r\n Message: " + e.Message;
                Logger.Error(response.Desc);
            }
            return response.CreateResponseObject();
        }

        public static Response GetThresholdCheckValCommand(string payload, Action<Response> progresscallback)
        {
            var cmd = new PowerSchemeCommand();
            var response = new ThresholdCheckResponse();
            try
            {
                // A missing key or value yields an empty CheckVal with Success true, the same as a
                // stored empty string.
                response.CheckVal = cmd.GetThresholdCheckVal(Serialization<ThresholdCheckRequest>.FromJson(payload));
                response.Success = true;
            }
            catch (Exception e)
            {
                response.Success = false;
                response.Code = e.HResult;
                response.Desc = e.StackTrace + "\r\n Message: " + e.Message;
                Logger.Error(response.Desc);
            }
            return response.CreateResponseObject();
        }


        public static Response StartPowerMgrCommand(string payload, Action<Response> progresscallback)
        {
            PowerSchemeCommand cmd = new PowerSchemeCommand();
            PowerMgrResponse response = new PowerMgrResponse();
            try
            {
                // StartPowerMgr catches its own exceptions and only logs a missing exe, so Success
                // is true in those cases too.
                cmd.StartPowerMgr();
                response.Success = true;
            }
            catch (Exception e)
            {
                response.Success = false;
                response.Code = e.HResult;
                response.Desc = e.StackTrace + "\r\n Message: " + e.Message;
                Logger.Error(response.Desc);
            }
            return response.CreateResponseObject();
        }

        /// <summary>
        /// This response has no Success field: failure shows only through Code and Desc, with
        /// IsWindows11 left false.
        /// </summary>
        public static Response GetWindowVersion(string payload, Action<Response> progresscallback)
        {
            var response = new WindowVersionResponse();
            try
            {
                // If the key cannot be opened, the response reports IsWindows11 false with Code 0.
                var registryKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion\");
                if(registryKey != null)
                {
                    // Convert.ToInt32 parses the stored build number; a missing value defaults to
                    // 0, giving false.
                    var curBuildNumber = Convert.ToInt32(registryKey.GetValue("CurrentBuildNumber", 0));
                    // Builds 22000 and above count as Windows 11: 19045 gives false, 22631 gives
                    // true.
                    response.IsWindows11 = curBuildNumber >= 22000;
                    Logger.Info($@"SOFTWARE\Microsoft\Windows NT\CurrentVersion\ [CurrentBuildNumber ] =  {curBuildNumber}");
                }

            }
            catch (Exception e)
            {
                response.Code = e.HResult;
                response.Desc = e.StackTrace + "\r\n Message: " + e.Message;
                Logger.Error(response.Desc);
            }
            return response.CreateResponseObject();
        }
    }

}
