/*
 * Turns the app list from GAAppCollection into a flat dictionary of per-app CPU figures plus the
 * session id, wrapped in an anonymous object under app_cpu_time. One shared Instance is exposed.
 * Initialize and Finialize only add begin and end logging around the base class calls, and they
 * log and swallow any exception those calls raise.
 */
using Logging;
using PowerPredictLib.Processes;
using System;
using System.Collections.Generic;
using System.Management;

namespace DataCollection.DataItems.App_cpu_time
{
    public class AppsCpuTimeData : DataBase
    {
        public static AppsCpuTimeData Instance { get; } = new AppsCpuTimeData();

        public string key = "apps";

        public AppsCpuTimeData()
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
        public object GetAppsCpuTime()
        {
            Dictionary<string, object> localDict = new Dictionary<string, object>();

            try
            {
                Logger.Log(Logger.LogSeverity.Info, "GetAppsCpuTime  begin");

                List<AllApp> processesData = GAAppCollection.Instance.GetApps();

                if (processesData != null)
                {
                    foreach (AllApp processInfo in processesData)
                    {
                        // Each key is the app name plus _cpu_time, so an app named foo gives
                        // foo_cpu_time and a null name gives _cpu_time. Add throws on a repeated
                        // key, which jumps to the catch, so the remaining apps and session_id are
                        // left out.
                        localDict.Add(processInfo.app_name + "_cpu_time", processInfo.cpu_usage_of_diff);
                    }
                }

                localDict.Add("session_id", Helper.SessionIdHelper.sessionId);
            }
            catch (Exception e)
            {
                Logger.Log(Logger.LogSeverity.Info, "GetAppsCpuTime has exception: " + e.Message);
            }

            return new { app_cpu_time = localDict };
        }


    }
}
