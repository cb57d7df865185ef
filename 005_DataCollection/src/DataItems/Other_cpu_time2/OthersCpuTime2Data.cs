/*
 * Turns the GetOthers2 list from GAAppCollection into a flat dictionary of CPU figures plus the
 * session id, wrapped in an anonymous object under other_cpu_time2. One shared Instance is
 * exposed. Initialize and Finialize only add begin and end logging around the base class calls,
 * and they log and swallow any exception those calls raise.
 */
using Logging;
using PowerPredictLib.Processes;
using System;
using System.Collections.Generic;

namespace DataCollection.DataItems.Other_cpu_time2
{
    public class OthersCpuTime2Data : DataBase
    {
        public static OthersCpuTime2Data Instance { get; } = new OthersCpuTime2Data();

        public string key = "others2";

        public OthersCpuTime2Data()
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
        public object GetOthersCpuTime2()
        {
            Dictionary<string, object> localDict = new Dictionary<string, object>();

            try
            {
                Logger.Log(Logger.LogSeverity.Info, "GetOthersCpuTime2  begin");

                List<AllApp> processesData = GAAppCollection.Instance.GetOthers2();

                if (processesData != null)
                {
                    foreach (AllApp processInfo in processesData)
                    {
                        // Each key is the name plus _cpu_time, so foo gives foo_cpu_time and a
                        // null name gives _cpu_time. Add throws on a repeated key, which skips the
                        // remaining entries and session_id.
                        localDict.Add(processInfo.app_name + "_cpu_time", processInfo.cpu_usage_of_diff);
                    }
                }

                localDict.Add("session_id", Helper.SessionIdHelper.sessionId);

            }
            catch (Exception e)
            {
                Logger.Log(Logger.LogSeverity.Info, "GetOthersCpuTime2 has exception: " + e.Message);
            }

            return new { other_cpu_time2 = localDict };
        }


    }
}
