/*
 * Reports human-presence state from HpdHelper's (int, int, int) sensor tuple: "off" when all three
 * parts are zero, "on" otherwise, and "unsupported" when the helper reports no support. Initialize
 * sets up the helper and seeds the old, new and report tuples. WatchData subscribes
 * OnHpdStateChanged and UnWatchData unsubscribes it, both only when supported. Change events
 * update the tuples under a lock and call StateChanged only when the on/off meaning flips.
 * HPDStatus returns the report tuple's meaning once, then advances it to the newest tuple.
 */
using System;
using CyviVio.Helper;

namespace DataCollection.DataItems.State_other1
{
    public class HpdData : DataBase
    {
        public static HpdData Instance { get; } = new HpdData();

        private static object _lock_object = new object();

        private bool _is_hpd_suport;

        /// <summary>
        /// The only tuple treated as "no human". Any tuple with a non-zero part, such as (0, 0, 1),
        /// counts as "on".
        /// </summary>
        private static readonly (int, int, int) _const_off_hpd_state = (0, 0, 0);

        private (int, int, int) _old_hpd_state = _const_off_hpd_state;

        private (int, int, int) _new_hpd_state = _const_off_hpd_state;

        private (int, int, int) _report_hpd_state = _const_off_hpd_state;

        #region Singleton
        private HpdData() { }
        #endregion

        #region reimplement DataBase Method
        public override void Initialize()
        {
            Logging.Logger.Log(Logging.Logger.LogSeverity.INFO, "Initialize begin");
            try
            {
                // Runs HpdHelper.Instance.Initialize before the support query and the first sensor
                // read.
                base.Initialize();

                HpdHelper.Instance.Initialize();

                _is_hpd_suport = HpdHelper.Instance.IsHpdSupported();

                // If support is false or an exception hits first, all three tuples stay at (0, 0,
                // 0).
                if (_is_hpd_suport == true)
                {
                    _new_hpd_state = HpdHelper.Instance.GetHpdSensorState();
                    _old_hpd_state = _new_hpd_state;
                    _report_hpd_state = _old_hpd_state;
                }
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

        public override void WatchData()
        {
            Logging.Logger.Log(Logging.Logger.LogSeverity.INFO, "WatchData begin");
            try
            {
                base.WatchData();
                // The callback is registered only after Initialize found support. Without it, no
                // events arrive and the tuples change only through RefreshData.
                if (_is_hpd_suport == true)
                {
                    HpdHelper.Instance.RegisterHpdStateChanged(OnHpdStateChanged);
                }
            }
            catch (Exception e)
            {
                Logging.Logger.Log(Logging.Logger.LogSeverity.ERROR, "WatchData has exception: " + e.Message);
            }
            Logging.Logger.Log(Logging.Logger.LogSeverity.INFO, "WatchData end");
        }
        public override void UnWatchData()
        {
            Logging.Logger.Log(Logging.Logger.LogSeverity.INFO, "UnWatchData begin");
            try
            {
                base.UnWatchData();
                if (_is_hpd_suport == true)
                {
                    HpdHelper.Instance.UnRegisterHpdStateChanged();
                }
            }
            catch (Exception e)
            {
                Logging.Logger.Log(Logging.Logger.LogSeverity.ERROR, "UnWatchData has exception: " + e.Message);
            }
            Logging.Logger.Log(Logging.Logger.LogSeverity.INFO, "UnWatchData end");

        }
        public override void RefreshData()
        {
            Logging.Logger.Log(Logging.Logger.LogSeverity.INFO, "RefreshData begin");
            try
            {
                base.RefreshData();
                if (_is_hpd_suport == true)
                {
                    _new_hpd_state = HpdHelper.Instance.GetHpdSensorState();
                    _old_hpd_state = _new_hpd_state;
                    _report_hpd_state = _old_hpd_state;
                }
            }
            catch (Exception e)
            {
                Logging.Logger.Log(Logging.Logger.LogSeverity.ERROR, "RefreshData has exception: " + e.Message);
            }
            Logging.Logger.Log(Logging.Logger.LogSeverity.INFO, "RefreshData end");
        }
        #endregion

        public string HPDStatus
        {
            get
            {
                // The unsupported path returns before advancing the report, so the tuples are left
                // as they are.
                if (!_is_hpd_suport)
                {
                    return "unsupported";
                }
                // Takes the value before overwriting it, so this read reports the queued tuple and
                // the next read sees _new_hpd_state.
                var report_value = _report_hpd_state;
                _report_hpd_state = _new_hpd_state;
                if (report_value.Equals(_const_off_hpd_state))
                {
                    return "off";
                }
                else
                {
                    return "on";
                }
            }
        }

        private void OnHpdStateChanged((int, int, int) newState)
        {
            lock (_lock_object)
            {
                Logging.Logger.Log(Logging.Logger.LogSeverity.INFO, $"OnHpdStateChanged begin, newState：{newState}");
                try
                {
                    // Waits for BlockDataUpdate while holding the lock, so other sensor events
                    // wait behind this one.
                    SettingsDataHelper.BlockDataUpdate.WaitOne();
                    Logging.Logger.Log(Logging.Logger.LogSeverity.INFO, "OnHpdStateChanged, allow to update data");
                    _report_hpd_state = _old_hpd_state;
                    _new_hpd_state = newState;
                    Logging.Logger.Log(Logging.Logger.LogSeverity.INFO, $"OnHpdStateChanged, oldstate: {_old_hpd_state}, newstate: {_new_hpd_state}");
                    // Compares presence rather than the raw tuples. Going from (1, 0, 0) to (2, 3,
                    // 0) changes _new_hpd_state but not the on/off meaning.
                    bool isNewHasHuman = !newState.Equals(_const_off_hpd_state);
                    bool isOldHasHuman = !_old_hpd_state.Equals(_const_off_hpd_state);
                    Logging.Logger.Log(Logging.Logger.LogSeverity.INFO, $"OnHpdStateChanged, oldTemp: {isOldHasHuman}, newTemp: {isNewHasHuman}");

                    // Example: old (0, 0, 0), new (1, 0, 0) flips presence and calls StateChanged.
                    // Old (1, 0, 0), new (2, 0, 0) does not flip, so _old_hpd_state keeps (1, 0,
                    // 0).
                    if (isNewHasHuman != isOldHasHuman)
                    {
                        Logging.Logger.Log(Logging.Logger.LogSeverity.INFO, "OnHpdStateChanged StateChanged occured");
                        bool bRet = StateChanged(false);
                        Logging.Logger.Log(Logging.Logger.LogSeverity.INFO, $"OnHpdStateChanged StateChanged result:{bRet}");
                        if (!bRet)
                        {
                            // When StateChanged returns false, the next HPDStatus read shows the
                            // new tuple directly instead of the old one.
                            _report_hpd_state = _new_hpd_state;
                        }
                        _old_hpd_state = newState;
                    }
                }
                catch (Exception e)
                {
                    Logging.Logger.Log(Logging.Logger.LogSeverity.ERROR, "OnHpdStateChanged has exception: " + e.Message);
                }
                Logging.Logger.Log(Logging.Logger.LogSeverity.INFO, "OnHpdStateChanged end");
            }
        }
    }
}
