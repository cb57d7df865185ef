/*
 * Holds a one-shot flag that RefreshData sets and the FirstAfterResume getter clears. The first
 * read after a refresh returns true, and every later read returns false until the next refresh.
 * Initialize and Finialize only wrap the base calls, logging and swallowing any exception.
 */
using Logging;
using System;
using System.Windows;

namespace DataCollection.DataItems.State_overall
{
    public class FirstAfterResumeData : DataBase
    {
        /// <summary>
        /// Starts false, so reads made before any RefreshData return false.
        /// </summary>
        private bool _firstAfterResume = false;
        public FirstAfterResumeData() { }

        public static FirstAfterResumeData Instance { get; } = new FirstAfterResumeData();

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
            Logger.Log(Logger.LogSeverity.Info, "FirstAfterResumeData RefreshData, Resume form system, update _firstAfterResume");
            _firstAfterResume = true;
        }

        public bool FirstAfterResume //event-driven data of wakeup Kernel-Power 507 event
        {
            get
            {
                // Read-and-clear: two reads after one refresh give true and then false. Several
                // refreshes without a read in between still yield only a single true.
                var result = _firstAfterResume;
                _firstAfterResume = false;
                return result;
            }
        }
    }
}
