/*
 * Measures how many whole seconds have passed since the last RefreshData call. RefreshData stamps
 * the local wall-clock time, and DurationAfterResume computes the difference on each read. Before
 * any refresh it reports 0. Initialize and Finialize only wrap the base calls, logging and
 * swallowing any exception.
 */
using Logging;
using System;
using System.Windows;

namespace DataCollection.DataItems.State_overall
{
    public class DurationAfterResumeData : DataBase
    {
        /// <summary>
        /// Null until the first RefreshData, which is how the getter knows to report 0.
        /// </summary>
        private DateTime? _resumeTime;
        public DurationAfterResumeData() { }

        public static DurationAfterResumeData Instance { get; } = new DurationAfterResumeData();

        public override void Initialize()
        {
            Logger.Log(Logger.LogSeverity.Info, "Initialize begin");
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

        public override void RefreshData()
        {
            Logger.Log(Logger.LogSeverity.Info, "DurationAfterResumeData RefreshData, Resume form system, update _resumeTime");
            _resumeTime = DateTime.Now;
        }

        public int DurationAfterResume
        {
            get
            {
                if (_resumeTime == null)
                {
                    return 0;
                }
                else
                {
                    // The cast truncates toward zero, so a stamp 90.9 seconds old reads as 90.
                    return (int)(DateTime.Now - (DateTime)_resumeTime).TotalSeconds;
                }
            }
            // Assignments are accepted and ignored; the value always comes from _resumeTime.
            set
            {
            }
        }
    }
}
