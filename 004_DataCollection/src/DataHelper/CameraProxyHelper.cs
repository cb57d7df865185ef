/*
 * Tracks camera support and state and forwards camera state changes to the RPC server. Initialize
 * stores StateOthter1.IsSupportCamera in CameraSupport. WatchData and UnWatchData register or drop
 * OnCameraStateChanged only when that flag is set, so Initialize must come first. GetCameraState
 * queries the current state on demand for StateOther1Handler and does not check the flag. Every
 * method logs and swallows its own exceptions.
 */
using CyviVio;
using CyviVio.Models;
using System;
using Logging;
using Newtonsoft.Json;
using DataCollection.Rpc;
using Evritra.VantageService.Utilities.Contract;
using CyviVio.Helper;

namespace DataCollection.DataHelper
{
    internal class CameraProxyHelper
    {
        /// <summary>
        /// False until Initialize succeeds. StateOther1Handler also reads it directly to answer
        /// camera_issupport.
        /// </summary>
        public bool CameraSupport { get; set; }

        #region .Singleton.

        /// <summary>
        /// Single shared instance. The private constructor prevents a second copy with its own
        /// CameraSupport.
        /// </summary>
        public static CameraProxyHelper Instance { get; } = new CameraProxyHelper();
        private CameraProxyHelper() { }

        #endregion .Singleton.

        public void Initialize()
        {
            Logger.Log(Logger.LogSeverity.Debug, "Initialize begin");
            try
            {
                CameraSupport = StateOthter1.IsSupportCamera();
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
                if (CameraSupport)
                {
                    StateOthter1.RegisterCameraStateChanged(OnCameraStateChanged);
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
                if (CameraSupport)
                {
                    StateOthter1.UnregisteryCameraStateChanged();
                }
            }
            catch (Exception e)
            {
                Logger.Log(Logger.LogSeverity.Error, "UnWatchData has exception: " + e.Message);
            }
            Logger.Log(Logger.LogSeverity.Debug, "UnWatchData end");
        }

        public CameraMonitor.CameraState GetCameraState()
        {
            Logger.Log(Logger.LogSeverity.Debug, "GetCameraState begin");
            // Fallback returned when StateOthter1.GetCameraState throws. A failed query therefore
            // reaches callers as CALTETIX_CAMERA_CONNECTED rather than as an error, and the end
            // log line shows which value went out.
            CameraMonitor.CameraState state = CameraMonitor.CameraState.CALTETIX_CAMERA_CONNECTED;
            try
            {
                state = StateOthter1.GetCameraState();
            }
            catch (Exception e)
            {
                Logger.Log(Logger.LogSeverity.Error, "GetCameraState has exception: " + e.Message);
            }
            Logger.Log(Logger.LogSeverity.Debug, String.Format("GetCameraState end, state:{0}", state));
            return state;
        }

        private static void OnCameraStateChanged(CameraMonitor.CameraState newState)
        {
            Logger.Log(Logger.LogSeverity.Debug, String.Format("OnCameraStateChanged begin, newState:{0}", newState));
            try
            {
                // Two-level encoding: the StateCargo is serialized to JSON and that string becomes
                // the DataMessage payload. The whole message is then serialized again before
                // RpcHelper sends it under the name OnCameraStateChanged.
                var cargo = new StateCargo<CameraMonitor.CameraState>(newState);
                var msg = new DataMessage<string, string, string>("DataChange", "OnCameraStateChanged", JsonConvert.SerializeObject(cargo));
                RpcHelper.Instance.SendMessageToServer(JsonConvert.SerializeObject(msg));
            }
            catch (Exception e)
            {
                Logger.Log(Logger.LogSeverity.Error, "OnCameraStateChanged has exception: " + e.Message);
            }
            Logger.Log(Logger.LogSeverity.Debug, "OnCameraStateChanged end");
        }
    }
}
