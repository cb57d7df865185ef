/*
 * Turns the app list from GAAppCollection into a flat dictionary of per-app working-memory figures
 * plus the session id, wrapped in an anonymous object under app_memory_working. One shared
 * Instance is exposed. Initialize and Finialize only add begin and end logging around the base
 * class calls, and they log and swallow any exception those calls raise.
 */
using Logging;
using PowerPredictLib.Processes;
using System;
using System.Collections.Generic;

namespace DataCollection.DataItems.App_memory_working
{
    public class AppsMemoryWorkingData : DataBase
    {
        public static AppsMemoryWorkingData Instance { get; } = new AppsMemoryWorkingData();

        public string key = "apps";

        public AppsMemoryWorkingData()
        {
        }

        public override void Initialize()
        {
            Logger.Log(Logger.LogSeverity.Info, "Initialize begin");
            // An exception from the base call is logged and not rethrown, so the end log line
            // still runs.
            try
            {
                base.Initialize();
            }
            catch (Exception e)
            {
                Logger.Log(Logger.LogSeverity.Error, "Initialize has exception: " + e.Message);
            }

            Logger.Log(Logger.LogSeverity.Info, "Initialize end");
        }

        public override void Finialize()
        {
            Logger.Log(Logger.LogSeverity.Info, "Finialize begin");
            try
            {
                base.Finialize();
            }
            catch (Exception e)
            {
                Logger.Log(Logger.LogSeverity.Error, "Finialize has exception: " + e.Message);
            }

            Logger.Log(Logger.LogSeverity.Info, "Finialize end");
        }





        /// <summary>
        /// If something fails inside the try, the method still returns the wrapper, holding
        /// whatever entries were added before the failure.
        /// </summary>
        public object GetAppsMemoryWorking()
        {
            Dictionary<string, object> localDict = new Dictionary<string, object>();

            try
            {
                Logger.Log(Logger.LogSeverity.Info, "GetAppsMemoryWorking  begin");

                List<AllApp> processesData = GAAppCollection.Instance.GetApps();

                if (processesData != null)
                {
                    foreach (AllApp processInfo in processesData)
                    {
                        // Each key is the app name plus _memory_working, so foo gives
                        // foo_memory_working and a null name gives _memory_working. Add throws on
                        // a repeated key, which skips the remaining apps and session_id.
                        localDict.Add(processInfo.app_name + "_memory_working", processInfo.memory_working_diff);
                    }
                }

                localDict.Add("session_id", Helper.SessionIdHelper.sessionId);

            }
            catch (Exception e)
            {
                Logger.Log(Logger.LogSeverity.Info, "GetAppsMemoryWorking has exception: " + e.Message);
            }

            return new { app_memory_working = localDict };
        }

    }
}
