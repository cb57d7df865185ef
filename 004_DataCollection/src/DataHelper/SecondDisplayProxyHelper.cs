using System;
using System.Windows.Forms;
using Logging;
using Microsoft.Win32;
using Newtonsoft.Json;
using DataCollection.Rpc;
using Evritra.VantageService.Utilities.Contract;

namespace DataCollection.DataHelper
{
    /// <summary>
    /// Answers display-count queries and tells the server when the number of displays changes.
    /// </summary>
    internal class SecondDisplayProxyHelper
    {
        private int _display_count;

        #region .Singleton.

        public static SecondDisplayProxyHelper Instance { get; } = new SecondDisplayProxyHelper();
        private SecondDisplayProxyHelper() { }

        #endregion .Singleton.

        public void Initialize()
        {
            Logger.Log(Logger.LogSeverity.Debug, "Initialize begin");
            _display_count = GetDisplayCount();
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

        /// <summary>
        /// The number of displays attached to the desktop; 1 when it can't be read.
        /// </summary>
        public int GetDisplayCount()
        {
            int count = 1;
            try
            {
                count = Screen.AllScreens.Length;
            }
            catch (Exception e)
            {
                Logger.Log(Logger.LogSeverity.Error, "GetDisplayCount has exception: " + e.Message);
            }
            return count;
        }

        /// <summary>
        /// Only a change of the count is sent, as a plain integer payload.
        /// </summary>
        private void SystemEvents_DisplaySettingsChanged(object sender, EventArgs e)
        {
            Logger.Log(Logger.LogSeverity.Debug, "SystemEvents_DisplaySettingsChanged begin");
            try
            {
                int count = GetDisplayCount();
                if (count != _display_count)
                {
                    _display_count = count;
                    var msg = new DataMessage<string, string, string>("DataChange", "OnDisplayCountStateChanged", count.ToString());
                    RpcHelper.Instance.SendMessageToServer(JsonConvert.SerializeObject(msg));
                }
            }
            catch (Exception exp)
            {
                Logger.Log(Logger.LogSeverity.Error, "SystemEvents_DisplaySettingsChanged has exception: " + exp.Message);
            }
            Logger.Log(Logger.LogSeverity.Debug, "SystemEvents_DisplaySettingsChanged end");
        }
    }
}
