/*
 * Reports "on" when two or more displays are present and "off" otherwise. The state is kept as an
 * old, new and report boolean. Initialize and RefreshData set all three from the provider's
 * display count. OnDisplayCountChanged takes a count under a lock and calls StateChanged when the
 * two-display threshold is crossed. The SecondDisplay getter returns the report value once, then
 * advances it to the newest one. RealTimeValue bypasses the fields and asks the provider directly.
 */
using System;
using CyviVio.Helper;

namespace DataCollection.DataItems.State_other1
{
    public class SecondDisplayData : DataBase
    {
        public static SecondDisplayData Instance { get; } = new SecondDisplayData();

        private static object _lock_object = new object();

        /// <summary>
        /// Last value that passed the threshold check. Only a crossing of the threshold replaces
        /// it, for example a count going from 1 to 2.
        /// </summary>
        private bool _old_if_second_display = false;

        private bool _new_if_second_display = false;

        /// <summary>
        /// Value the next SecondDisplay read returns. Each read replaces it with
        /// _new_if_second_display.
        /// </summary>
        private bool _report_if_second_display = false;

        #region Singleton
        private SecondDisplayData() { }
        #endregion

        #region reimplement DataBase Method
        public override void Initialize()
        {
            Logging.Logger.Log(Logging.Logger.LogSeverity.INFO, "Initialize begin");
            try
            {
                base.Initialize();

                // second display: monitor count is >= 2
                _new_if_second_display = GetDisplayCount() >= 2;
                _old_if_second_display = _new_if_second_display;
                _report_if_second_display = _old_if_second_display;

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

        public override void RefreshData()
        {
            Logging.Logger.Log(Logging.Logger.LogSeverity.INFO, "RefreshData begin");
            try
            {
                base.RefreshData();
                // second display: monitor count is >= 2
                _new_if_second_display = GetDisplayCount() >= 2;
                _old_if_second_display = _new_if_second_display;
                _report_if_second_display = _old_if_second_display;
            }
            catch (Exception e)
            {
                Logging.Logger.Log(Logging.Logger.LogSeverity.ERROR, "RefreshData has exception: " + e.Message);
            }
            Logging.Logger.Log(Logging.Logger.LogSeverity.INFO, "RefreshData end");
        }
        #endregion

        /// <summary>
        /// Example: old false, then an event with count 3 and StateChanged true. The first read
        /// returns "off" and the second returns "on".
        /// </summary>
        public string SecondDisplay
        {
            get
            {
                string retValue = _report_if_second_display ? "on" : "off";
                _report_if_second_display = _new_if_second_display;
                return retValue;
            }
        }

        /// <summary>
        /// Returns 0 when the reply fails to parse or the request throws, so errors read as a
        /// single-display "off".
        /// </summary>
        private int GetDisplayCount()
        {
            Logging.Logger.Log(Logging.Logger.LogSeverity.INFO, "GetDisplayCount begin");
            int count = 0;
            try
            {
                count = int.Parse(DataProviderHelper.Instance.RequestData("state_other1", "get_display_count"));
            }
            catch (Exception e)
            {
                Logging.Logger.Log(Logging.Logger.LogSeverity.ERROR, "GetDisplayCount has exception: " + e.Message);
            }

            Logging.Logger.Log(Logging.Logger.LogSeverity.INFO, $"GetDisplayCount end, count: {count}");
            return count;
        }

        /// <summary>
        /// Uses the count passed in rather than re-querying the provider. Only the threshold
        /// matters: a change from 2 to 3 keeps the state true and calls nothing.
        /// </summary>
        public void OnDisplayCountChanged(int displayCount)
        {
            lock (_lock_object)
            {
                Logging.Logger.Log(Logging.Logger.LogSeverity.INFO, $"OnDisplayCountChanged begin, displayCount:{displayCount}");
                try
                {
                    // Waits for BlockDataUpdate while holding the lock, so other display events
                    // wait behind this one.
                    SettingsDataHelper.BlockDataUpdate.WaitOne();
                    Logging.Logger.Log(Logging.Logger.LogSeverity.INFO, "OnDisplayCountChanged, allow to update data");
                    // Queues the previous state so the next read reports it first.
                    _report_if_second_display = _old_if_second_display;
                    _new_if_second_display = displayCount >= 2;
                    Logging.Logger.Log(Logging.Logger.LogSeverity.INFO, $"OnDisplayCountChanged, oldstate: {_old_if_second_display}, newstate: {_new_if_second_display}");

                    if (_new_if_second_display != _old_if_second_display)
                    {
                        Logging.Logger.Log(Logging.Logger.LogSeverity.INFO, "SecondDisplayData StateChanged occured");
                        bool bRet = StateChanged(false);
                        Logging.Logger.Log(Logging.Logger.LogSeverity.INFO, $"SecondDisplayData StateChanged result:{bRet}");
                        // If StateChanged returns false, the report skips the old value and the
                        // next read shows the new state.
                        if (!bRet)
                        {
                            _report_if_second_display = _new_if_second_display;
                        }
                        _old_if_second_display = _new_if_second_display;
                    }
                }
                catch (Exception e)
                {
                    Logging.Logger.Log(Logging.Logger.LogSeverity.ERROR, "OnDisplayCountChanged has exception: " + e.Message);
                }
                Logging.Logger.Log(Logging.Logger.LogSeverity.INFO, "OnDisplayCountChanged end");
            }
        }

        /// <summary>
        /// Makes a fresh provider query on every call and leaves the three state fields untouched,
        /// so its answer can differ from SecondDisplay.
        /// </summary>
        public string RealTimeValue()
        {
            if (GetDisplayCount() < 2)
            {
                return "off";
            }
            return "on";
        }
    }
}
