/*
 * Tracks ambient light sensor support and forwards adaptive display brightness state changes to
 * the RPC server. Initialize stores the result of StateOthter1.IsSupportAmbientLightSensor in
 * AlsSupport. WatchData and UnWatchData check that flag before they register or drop
 * OnAlsStateChanged, and StateOther1Handler reads it to answer als_issupport. Initialize must run
 * before WatchData, because until then AlsSupport is false and nothing gets registered. Every
 * method catches and logs its own exceptions, so callers never see a failure.
 */
using CyviVio;
using CyviVio.Models;
using System;
using Logging;
using Newtonsoft.Json;
using DataCollection.Rpc;
using Evritra.VantageService.Utilities.Contract;

namespace DataCollection.DataHelper
{
    internal class AlsProxyHelper
    {
        /// <summary>
        /// Set only by Initialize. If the support query throws, it stays false (or keeps its
        /// earlier value), and WatchData and UnWatchData then do nothing.
        /// </summary>
        public bool AlsSupport { get; set; }

        #region .Singleton.

        /// <summary>
        /// Single shared instance created at type initialization. The private constructor keeps
        /// other code from making a second one, so every caller sees the same AlsSupport.
        /// </summary>
        public static AlsProxyHelper Instance { get; } = new AlsProxyHelper();
        private AlsProxyHelper() { }

        #endregion .Singleton.

        public void Initialize()
        {
            Logger.Log(Logger.LogSeverity.Debug, "Initialize begin");
            try
            {
                AlsSupport = StateOthter1.IsSupportAmbientLightSensor();
            }
            catch (Exception e)
            {
                Logger.Log(Logger.LogSeverity.Error, "Initialize has exception: " + e.Message);
            }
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
                if (AlsSupport)
                {
                    StateOthter1.RegisterAdaptiveDisplayBrightnessStateChanged(OnAlsStateChanged);
                }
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
                if (AlsSupport)
                {
                    StateOthter1.UnregisterAdaptiveDisplayBrightnessStateChanged();
                }
            }
            catch (Exception e)
            {
                Logger.Log(Logger.LogSeverity.Error, "UnWatchData has exception: " + e.Message);
            }
            Logger.Log(Logger.LogSeverity.Debug, "UnWatchData end");
        }

        public static void OnAlsStateChanged(AdaptiveDisplayBrightnessState newState)
        {
            Logger.Log(Logger.LogSeverity.Debug, String.Format("OnAlsStateChanged begin, newState:{0}", newState));
            try
            {
                // The state is serialized twice. The StateCargo becomes a JSON string, that string
                // is the DataMessage payload, and the message is serialized again. The receiver
                // therefore gets the cargo as an escaped string inside the outer message and must
                // parse it in two passes.
                var cargo = new StateCargo<AdaptiveDisplayBrightnessState>(newState);
                var msg = new DataMessage<string, string, string>("DataChange", "OnAlsStateChanged", JsonConvert.SerializeObject(cargo));
                RpcHelper.Instance.SendMessageToServer(JsonConvert.SerializeObject(msg));
            }
            catch (Exception e)
            {
                Logger.Log(Logger.LogSeverity.Error, "OnAlsStateChanged has exception: " + e.Message);
            }
            Logger.Log(Logger.LogSeverity.Debug, "OnAlsStateChanged end");
        }
    }
}
