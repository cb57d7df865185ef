/*
 * Pushes the display size to the RPC server whenever Windows reports a display settings change.
 * WatchData subscribes SystemEvents_DisplaySettingsChanged to SystemEvents.DisplaySettingsChanged,
 * and UnWatchData removes it; Initialize and Finialize only log. Each event reads
 * HardwareInfo.GetDisplaySize, the same source SkuHwHandler uses to answer get_screen_size.
 */
using CyviVio;
using System;
using Logging;
using Microsoft.Win32;
using DataCollection.Rpc;
using CyviVio.SKU;
using Newtonsoft.Json;

namespace DataCollection.DataHelper
{
    internal class DisplaySizeProxyHelper
    {
        #region .Singleton.

        /// <summary>
        /// Single shared instance. The handler is an instance method, so subscribing and
        /// unsubscribing through this one object lets -= find the delegate that += added.
        /// </summary>
        public static DisplaySizeProxyHelper Instance { get; } = new DisplaySizeProxyHelper();
        private DisplaySizeProxyHelper() { }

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
                // Each call adds another subscription. Calling WatchData twice sends two messages
                // per change until UnWatchData has also run twice.
                SystemEvents.DisplaySettingsChanged += SystemEvents_DisplaySettingsChanged;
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
                SystemEvents.DisplaySettingsChanged -= SystemEvents_DisplaySettingsChanged;
            }
            catch (Exception e)
            {
                Logger.Log(Logger.LogSeverity.Error, "UnWatchData has exception: " + e.Message);
            }

            Logger.Log(Logger.LogSeverity.Debug, "UnWatchData end");
        }

        public void SystemEvents_DisplaySettingsChanged(object sender, EventArgs e)
        {
            Logger.Log(Logger.LogSeverity.Debug, "SystemEvents_DisplaySettingsChanged begin");
            try
            {
                // The size string goes into the DataMessage payload as is, with no StateCargo
                // wrapper. Unlike the state helpers, it is JSON-encoded only once.
                DataMessage<string, string, string> msg = new DataMessage<string, string, string>("DataChange", "DisplaySizeChanged", CyviVio.SKU.HardwareInfo.GetDisplaySize());
                RpcHelper.Instance.SendMessageToServer(JsonConvert.SerializeObject(msg));
            }
            catch (Exception exp)
            {
                Logger.Log(Logger.LogSeverity.Error, "SystemEvents_DisplaySettingsChanged has exception: " + exp.Message);
            }

            Logger.Log(Logger.LogSeverity.Debug, "SystemEvents_DisplaySettingsChanged end");
        }
    }
}
