/*
 * Exposes the number returned by GAAppCollection's GetExecuteApNum. There are no events and no
 * stored fields, so the base lifecycle methods only wrap the base calls in logging.
 */
using System;
using PowerPredictLib.Processes;

namespace DataCollection.DataItems.State_other1
{
    public class ExecutedApNumData : DataBase
    {
        public static ExecutedApNumData Instance { get; } = new ExecutedApNumData();

        #region Singleton
        public ExecutedApNumData() { }
        #endregion

        #region reimplement DataBase Method
        public override void Initialize()
        {
            Logging.Logger.Log(Logging.Logger.LogSeverity.INFO, "Initialize begin");
            try
            {
                base.Initialize();
            }
            catch (Exception e)
            {
                Logging.Logger.Log(Logging.Logger.LogSeverity.ERROR, "Initialize has exception: " + e.Message);
            }
            Logging.Logger.Log(Logging.Logger.LogSeverity.INFO, "Initialize end");
        }

        public override void Finialize()
        {
            Logging.Logger.Log(Logging.Logger.LogSeverity.INFO, "Finialize begin");
            try
            {
                base.Finialize();
            }
            catch (Exception e)
            {
                Logging.Logger.Log(Logging.Logger.LogSeverity.ERROR, "Finialize has exception: " + e.Message);
            }
            Logging.Logger.Log(Logging.Logger.LogSeverity.INFO, "Finialize end");
        }
        #endregion

        /// <summary>
        /// Nothing is cached: each read calls GetExecuteApNum again and returns whatever count it
        /// gives at that moment.
        /// </summary>
        public int ExecutedApNum
        {
            get
            {
                return GAAppCollection.Instance.GetExecuteApNum();
            }
        }
    }
}
