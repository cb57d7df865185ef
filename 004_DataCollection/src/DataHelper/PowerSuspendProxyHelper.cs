/*
 * Sends a PowerSuspendChanged message to the RPC server when the machine suspends or Windows shuts
 * down. WatchData subscribes two Microsoft.Win32.SystemEvents handlers, OnPowerModeChanged and
 * OnSessionEnding, and UnWatchData removes both; Initialize and Finialize only log. Each handler
 * narrows its event to a single case, sends a fixed payload string for it and ignores everything
 * else.
 */
using CyviVio;
using CyviVio.Models;
using System;
using Logging;
using Newtonsoft.Json;
using DataCollection.Rpc;
using Evritra.VantageService.Utilities.Contract;
using Microsoft.Win32;
using CyviVio.Helper;

namespace DataCollection.DataHelper
{
    internal class PowerSuspendProxyHelper
    {
        #region .Singleton.

        /// <summary>
        /// Single shared instance. The handlers are instance methods, so only this same object can
        /// unsubscribe them.
        /// </summary>
        public static PowerSuspendProxyHelper Instance { get; } = new PowerSuspendProxyHelper();
        private PowerSuspendProxyHelper() { }

        #endregion .Singleton.

        public void Initialize()
        {
            Logger.Log(Logger.LogSeverity.Debug, "Initialize begin");

            Logger.Log(Logger.LogSeverity.Debug, "Initialize end");
        }

        public void Finialize()
        {
            Logger.Log(Logger.LogSeverity.Debug, "Finialize begin");

            Logger.Log(Logger.LogSeverity.Debug, "Finialize end");
        }

        public void WatchData()
        {
            Logger.Log(Logger.LogSeverity.Debug, "WatchData begin");

            try
            {
                // Both subscriptions share one try block, so if the first throws the second is
                // never added. UnWatchData has the same shape.
                SystemEvents.PowerModeChanged += OnPowerModeChanged;
                SystemEvents.SessionEnding += OnSessionEnding;
            }
            catch (Exception e)
            {
                Logger.Log(Logger.LogSeverity.Error, "WatchData has exception: " + e.Message);
            }

            Logger.Log(Logger.LogSeverity.Debug, "WatchData end");
        }
        public void UnWatchData()
        {
            Logger.Log(Logger.LogSeverity.Debug, "UnWatchData begin");

            try
            {
                SystemEvents.PowerModeChanged -= OnPowerModeChanged;
                SystemEvents.SessionEnding -= OnSessionEnding;
            }
            catch (Exception e)
            {
                Logger.Log(Logger.LogSeverity.Error, "UnWatchData has exception: " + e.Message);
            }

            Logger.Log(Logger.LogSeverity.Debug, "UnWatchData end");
        }

        private void OnPowerModeChanged(object sender, PowerModeChangedEventArgs e)
        {
            Logger.Log(Logger.LogSeverity.Debug, String.Format("OnPowerModeChanged begin, newState:{0}", e.Mode));
            try
            {
                // Only Suspend sends a message; Resume and StatusChange pass through with just the
                // begin and end log lines. The payload is the literal s4 with no cargo wrapper.
                if (e.Mode == PowerModes.Suspend)
                {
                    Logger.Log(Logger.LogSeverity.Debug, "System has entered hibernate.");
                    var msg = new DataMessage<string, string, string>("DataChange", "PowerSuspendChanged", "s4");
                    RpcHelper.Instance.SendMessageToServer(JsonConvert.SerializeObject(msg));
                }
            }
            catch (Exception exp)
            {
                Logger.Log(Logger.LogSeverity.Error, "OnPowerModeChanged has exception: " + exp.Message);
            }
            Logger.Log(Logger.LogSeverity.Debug, "OnPowerModeChanged end");
        }

        private void OnSessionEnding(object sender, SessionEndingEventArgs e)
        {
            Logger.Log(Logger.LogSeverity.Debug, String.Format("OnSessionEnding begin, newState:{0}", e.Reason));
            try
            {
                // Only SystemShutdown triggers a message, with the literal payload s5; a Logoff
                // session end is logged and ignored. The handler never sets e.Cancel, so the
                // session end proceeds.
                if (e.Reason == SessionEndReasons.SystemShutdown)
                {
                    Logger.Log(Logger.LogSeverity.Debug, "Windows is shutting down");
                    var msg = new DataMessage<string, string, string>("DataChange", "PowerSuspendChanged", "s5");
                    RpcHelper.Instance.SendMessageToServer(JsonConvert.SerializeObject(msg));
                }
            }
            catch (Exception exp)
            {
                Logger.Log(Logger.LogSeverity.Error, "OnSessionEnding has exception: " + exp.Message);
            }

            Logger.Log(Logger.LogSeverity.Debug, "OnSessionEnding end");
        }
    }
}
