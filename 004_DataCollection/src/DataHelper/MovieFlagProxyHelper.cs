/*
 * Reports the system execution state to the RPC server, both pushed on change and read on demand.
 * WatchData registers OnSystemExecutionStateChanged with StateOverall, and UnWatchData removes it.
 * GetSystemExecutionState serves the get_system_executionstate command in StateOther1Handler.
 * There is no support flag as in the camera and light sensor helpers, so registration is always
 * attempted. Initialize and Finialize only log, and every method logs and swallows its exceptions.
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
    internal class MovieFlagProxyHelper
    {
        #region .Singleton.

        public static MovieFlagProxyHelper Instance { get; } = new MovieFlagProxyHelper();
        private MovieFlagProxyHelper() { }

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
                // The second argument, 5000, is passed to StateOverall unchanged. The callback is
                // the static OnSystemExecutionStateChanged below.
                StateOverall.RegisterSystemExecutionStateChanged(OnSystemExecutionStateChanged, 5000);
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
                StateOverall.UnregisterSystemExecutionStateChanged();
            }
            catch (Exception e)
            {
                Logger.Log(Logger.LogSeverity.Error, "UnWatchData has exception: " + e.Message);
            }

            Logger.Log(Logger.LogSeverity.Debug, "UnWatchData end");
        }

        public SystemExecutionState GetSystemExecutionState()
        {
            Logger.Log(Logger.LogSeverity.Debug, "GetSystemExecutionState begin");
            // Returned when the StateOverall query throws, so callers receive UNKNOWN instead of
            // an exception.
            SystemExecutionState state = SystemExecutionState.UNKNOWN;
            try
            {
                state = StateOverall.GetSystemExecutionState();
            }
            catch (Exception e)
            {
                Logger.Log(Logger.LogSeverity.Error, "GetSystemExecutionState has exception: " + e.Message);
            }
            Logger.Log(Logger.LogSeverity.Debug, String.Format("GetSystemExecutionState end, state:{0}", state));
            return state;
        }

        private static void OnSystemExecutionStateChanged(SystemExecutionState newState)
        {
            Logger.Log(Logger.LogSeverity.Debug, String.Format("OnSystemExecutionStateChanged begin,newState:{0}", newState));
            try
            {
                // The StateCargo is serialized to JSON and carried as a string payload, then the
                // DataMessage is serialized again. The receiver decodes the state in two passes.
                var cargo = new StateCargo<SystemExecutionState>(newState);
                var msg = new DataMessage<string, string, string>("DataChange", "OnSystemExecutionStateChanged", JsonConvert.SerializeObject(cargo));
                RpcHelper.Instance.SendMessageToServer(JsonConvert.SerializeObject(msg));
            }
            catch (Exception e)
            {
                Logger.Log(Logger.LogSeverity.Error, "OnSystemExecutionStateChanged has exception: " + e.Message);
            }
            Logger.Log(Logger.LogSeverity.Debug, "OnSystemExecutionStateChanged end");
        }
    }
}
