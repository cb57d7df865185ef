/*
 * Three thin data items expose values computed elsewhere: the active window's process name, a
 * total CPU time and a total memory figure. Each property forwards to a PowerPredictLib singleton
 * on every read, so nothing here is cached or watched. The Initialize and Finialize overrides only
 * wrap the base calls with logging and exception capture.
 */
using System;

namespace DataCollection.DataItems.State_other1
{
    /// <summary>
    /// Instance is the shared object, but the constructor is public, so other instances can also be
    /// created; their property reads go to the same source.
    /// </summary>
    public class TopApNameData : DataBase
    {
        public static TopApNameData Instance { get; } = new TopApNameData();
        public TopApNameData()
        {

        }
        /// <summary>
        /// Exceptions from base.Initialize are logged and swallowed, so a failure here never
        /// reaches the caller.
        /// </summary>
        public override void Initialize()
        {
            Logging.Logger.Log(Logging.Logger.LogSeverity.Info, "Initialize begin");
            try
            {
                // Call DataBase's initialize
                base.Initialize();
            }
            catch (Exception e)
            {
                Logging.Logger.Log(Logging.Logger.LogSeverity.Error_1, "Initialize has exception: " + e.Message);
            }
            Logging.Logger.Log(Logging.Logger.LogSeverity.Info, "Initialize end");
        }

        public override void Finialize()
        {
            Logging.Logger.Log(Logging.Logger.LogSeverity.Info, "Finialize begin");
            try
            {
                base.Finialize();
            }
            catch (Exception e)
            {
                Logging.Logger.Log(Logging.Logger.LogSeverity.Error_1, "Finialize has exception: " + e.Message);
            }
            Logging.Logger.Log(Logging.Logger.LogSeverity.Info, "Finialize end");
        }

        /// <summary>
        /// Computed from the current active window on each access, so two consecutive reads can
        /// differ.
        /// </summary>
        public string TopApName
        {
            get
            {
                return PowerPredictLib.Processes.TopAppInformation.Instance.GetActiveWindowProcessName();
            }
        }
    }

    /// <summary>
    /// Same shape as TopApNameData, with a public constructor next to the shared Instance.
    /// </summary>
    public class TotalCpuTimeData : DataBase
    {
        public static TotalCpuTimeData Instance { get; } = new TotalCpuTimeData();
        public TotalCpuTimeData()
        {

        }
        public override void Initialize()
        {
            Logging.Logger.Log(Logging.Logger.LogSeverity.Info, "Initialize begin");
            try
            {
                // Call DataBase's initialize
                base.Initialize();
            }
            catch (Exception e)
            {
                Logging.Logger.Log(Logging.Logger.LogSeverity.Error_1, "Initialize has exception: " + e.Message);
            }
            Logging.Logger.Log(Logging.Logger.LogSeverity.Info, "Initialize end");
        }

        public override void Finialize()
        {
            Logging.Logger.Log(Logging.Logger.LogSeverity.Info, "Finialize begin");
            try
            {
                base.Finialize();
            }
            catch (Exception e)
            {
                Logging.Logger.Log(Logging.Logger.LogSeverity.Error_1, "Finialize has exception: " + e.Message);
            }
            Logging.Logger.Log(Logging.Logger.LogSeverity.Info, "Finialize end");
        }

        /// <summary>
        /// Passed through to GAAppCollection on every access; units and range are defined there.
        /// </summary>
        public double TotalCpuTime
        {
            get
            {
                return PowerPredictLib.Processes.GAAppCollection.Instance.GetTotalCpuTime();
            }
        }
    }

    /// <summary>
    /// Same shape as the other two items, with a public constructor next to the shared Instance.
    /// </summary>
    public class TotalMemoryWorkingData : DataBase
    {
        public static TotalMemoryWorkingData Instance { get; } = new TotalMemoryWorkingData();
        public TotalMemoryWorkingData()
        {

        }
        public override void Initialize()
        {
            Logging.Logger.Log(Logging.Logger.LogSeverity.Info, "Initialize begin");
            try
            {
                // Call DataBase's initialize
                base.Initialize();
            }
            catch (Exception e)
            {
                Logging.Logger.Log(Logging.Logger.LogSeverity.Error_1, "Initialize has exception: " + e.Message);
            }
            Logging.Logger.Log(Logging.Logger.LogSeverity.Info, "Initialize end");
        }

        public override void Finialize()
        {
            Logging.Logger.Log(Logging.Logger.LogSeverity.Info, "Finialize begin");
            try
            {
                base.Finialize();
            }
            catch (Exception e)
            {
                Logging.Logger.Log(Logging.Logger.LogSeverity.Error_1, "Finialize has exception: " + e.Message);
            }
            Logging.Logger.Log(Logging.Logger.LogSeverity.Info, "Finialize end");
        }

        /// <summary>
        /// Passed through to GAAppCollection on every access, with no caching in this class.
        /// </summary>
        public double TotalMemoryWorking
        {
            get
            {
                return PowerPredictLib.Processes.GAAppCollection.Instance.GetTotalMemoryWorking();
            }
        }
    }
}
