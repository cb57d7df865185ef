/*
 * Exposes the add-in to its host through MEF. AddinEntry is exported as IAddin, sets up file
 * logging when constructed, and hands every request to RequestDispatcher. The dispatcher looks up
 * the request's Contract and then its Command in a two-level table, and calls the matching handler
 * with the payload and progress callback. An unknown pair gets a 404 response, and an exception
 * escaping a handler becomes an error response. The host event hooks are all empty.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using Evritra.Vantage.Addin;
using Evritra.VantageService.Utilities.Addin;
using Evritra.VantageService.Utilities.Contract;
using Evritra.VantageService.Utilities.EventHub.EventArgs;
using Evritra.VantageService.Utilities.LogUtil;
using Evritra.VantageService.Utilities.LogUtil.Writers;
using ZenraRia.ContractHandlers;

namespace ZenraRia.Entry
{
    public static class RequestDispatcher
    {
        /// <summary>
        /// Every table entry must match this shape; the optional callback lets a handler be called
        /// with only a payload.
        /// </summary>
        public delegate Response CommandHandler(string payload, Action<Response> progressCallback = null);

        #region Init Dispatch Mapper

        /// <summary>
        /// Keyed by contract name, then by command name; the default string comparison is ordinal
        /// and case-sensitive, so "getwindowversion" would not match.
        /// </summary>
        public static readonly Dictionary<string, Dictionary<string, CommandHandler>> ContractHandlerMap = new Dictionary<string, Dictionary<string, CommandHandler>>
        {
            {
                "SystemManagement.Generic",
                new Dictionary<string, CommandHandler>()
                {
                    {"test", (string payload, Action<Response> callback) => {
                            // Ignores its payload and returns a fixed payload, leaving the error
                            // fields at their defaults.
                            return new Response
                            {
                                Payload = "add ok"
                            };}
                    },
                    {"SetActivePowerPlanCommand", BatteryHandler.SetActivePowerPlanCommand},
                    {"GetActivePowerPlanCommand", BatteryHandler.GetActivePowerPlanCommand},
                    {"GetAllPowerPlanCommand", BatteryHandler.GetAllPowerPlanCommand},
                    {"StartPowerMgrCommand", BatteryHandler.StartPowerMgrCommand },
                    {"ChangeThresholdCheckValCommand", BatteryHandler.ChangeThresholdCheckValCommand },
                    {"GetThresholdCheckValCommand", BatteryHandler.GetThresholdCheckValCommand },
                    {"GetWindowVersion", BatteryHandler.GetWindowVersion },
                }
            }
        };
        #endregion

        /// <summary>
        /// 处理请求
        /// </summary>
        /// <param name="req">Request数据包</param> 
        /// <param name="progressCallback">返回的进度回调</param>
        /// <returns>Response数据包</returns>
        public static Response HandleRequest(Request req, Action<Response> progressCallback = null)
        {
            try
            {
                // Both levels are checked before indexing, so an unknown contract or command gives
                // the 404 reply; a null Contract or Command makes ContainsKey throw, which is
                // caught below.
                if (ContractHandlerMap.ContainsKey(req.Contract) && ContractHandlerMap[req.Contract].ContainsKey(req.Command))
                {
                    return ContractHandlerMap[req.Contract][req.Command](req.Payload, progressCallback);
                }
                else
                {
                    // For example, command Foo on SystemManagement.Generic gives ErrorDesc
                    // "SystemManagement.Generic-Foo is not supported".
                    return new Response
                    {
                        ErrorDesc = req.Contract + "-" + req.Command + " is not supported",
                        ErrorCode = 404,
                        Type = ResponseType.Sync

                    };
                }
            }
            catch (Exception e)
            {
                // Type is not set here, unlike the 404 reply, so it keeps whatever default
                // Response has.
                return new Response
                {
                    ErrorCode = e.HResult,
                    ErrorDesc = e.Message
                };
            }
        }
    }

    [Export(typeof(IAddin))]
    public class AddinEntry : AddinBase
    {
        /// <summary>
        /// Also names the log file writer in the constructor.
        /// </summary>
        public override string Name
        {
            //外部宿主必须使用addin的名字访问
            get { return "ZenraRia"; }
        }

        public override Response HandleRequest(Request req, Action<Response> progressCallback)
        {
            return RequestDispatcher.HandleRequest(req, progressCallback);
        }

        // ReSharper disable once RedundantOverriddenMember
        public AddinEntry()
        {
            // globally setup logger
            Logger.Setup(new FileWriter(Name), Logger.Level.INFO);
            Logger.Info("ZenraRia Init");
        }

        /// <summary>
        /// Every host event hook is a no-op, so this add-in acts only on requests.
        /// </summary>
        public override void OnAppxDeploymentEvent(AppxDeploymentEventArgs eventArgs)
        {
        }

        public override void OnRegistryChange(RegistryChangeEventArgs eventArgs)
        {
        }

        public override void OnProcMonEvent(ProcessMonitorEventArgs eventArgs)
        {
        }

        public override void OnCustomEvents(Event e)
        {
        }

        public override void OnDeviceChange(DeviceChangeEventArgs eventArgs)
        {
        }

        public override void OnNetworkChange(NetworkChangeEventArgs eventArgs)
        {
        }

        public override void OnPowerEvent(PowerEventArgs eventArgs)
        {
        }

        public override void OnSchedulerEvent(ScheduleEventArgs eventArgs)
        {
        }

        public override void OnSessionChange(SessionChangeEventArgs eventArgs)
        {
        }

        public override void OnWlanEvent(WlanEventArgs eventArgs)
        {
        }
    }
}
