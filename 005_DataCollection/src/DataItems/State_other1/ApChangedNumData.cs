/*
 * Exposes a count taken from TopAppInformation and calls StateChanged when notified that the count
 * moved. It keeps no state of its own, so each ApChangedNum read fetches the current value.
 */
using System;
using PowerPredictLib.Processes;

namespace DataCollection.DataItems.State_other1
{
    public class ApChangedNumData : DataBase
    {
        public static ApChangedNumData Instance { get; } = new ApChangedNumData();

        #region Singleton
        public ApChangedNumData() { }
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
        /// Calls StateChanged on every notification and discards its result. There is no lock, no
        /// wait on BlockDataUpdate and no comparison with an earlier count.
        /// </summary>
        public void OnTopApChangedNumChanged()
        {
            Logging.Logger.Log(Logging.Logger.LogSeverity.INFO, "OnTopApChangedNumChanged begin");

            StateChanged(false);
        }

        /// <summary>
        /// Nothing is cached, so two reads can differ if the count moves between them.
        /// </summary>
        public int ApChangedNum
        {
            get
            {
                return TopAppInformation.Instance.GetGaApChangeNumber();
            }
        }
    }
}
