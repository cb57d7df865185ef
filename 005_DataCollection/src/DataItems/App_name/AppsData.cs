/*
 * Maps each app name from GAAppCollection straight to its CPU figure, adds the session id, and
 * returns the dictionary wrapped in an anonymous object under app_name. One shared Instance is
 * exposed. Initialize and Finialize only add begin and end logging around the base class calls,
 * and they log and swallow any exception those calls raise.
 */
using Logging;
using PowerPredictLib.Processes;
using System;
using System.Collections.Generic;
using System.Management;

namespace DataCollection.DataItems.App_name
{
    public class AppsData : DataBase
    {
        public static AppsData Instance { get; } = new AppsData();

        public string key = "apps";

        public AppsData()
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
        /// If something fails inside the try, the method still returns the wrapper, holding the
        /// entries added before the failure.
        /// </summary>
        public object GetAppsName()
        {
            Dictionary<string, object> localDict = new Dictionary<string, object>();

            try
            {
                Logger.Log(Logger.LogSeverity.Info, "GetAppsName  begin");

                List<AllApp> processesData = GAAppCollection.Instance.GetApps();

                if (processesData != null)
                {
                    foreach (AllApp processInfo in processesData)
                    {
                        // The raw name is the key, with null turned into an empty string. Two null
                        // names, or an app named session_id, make Add throw, which drops the
                        // remaining entries.
                        localDict.Add(processInfo.app_name ?? "", processInfo.cpu_usage_of_diff);
                    }
                }

                localDict.Add("session_id", Helper.SessionIdHelper.sessionId);
            }
            catch (Exception e)
            {
                Logger.Log(Logger.LogSeverity.Info, "GetAppsName has exception: " + e.Message);
            }

            return new { app_name = localDict };
        }

    }
}
