/*
 * Reports whether the camera is "on", "off" or "unsupported", keeping an old, new and report copy
 * of that string. Initialize reads the support flag and seeds all three copies from the provider,
 * and RefreshData re-seeds them the same way. OnCameraStateChanged re-queries the provider under a
 * lock and calls StateChanged when the result differs from the old copy. The Camera getter returns
 * the report copy once, then advances it to the new one, so after a change the pre-change value is
 * reported first.
 */
using System;
using CyviVio.Helper;

namespace DataCollection.DataItems.State_other1
{
    public class CameraData : DataBase
    {
        public static CameraData Instance { get; } = new CameraData();

        private static object _lock_object = new object();

        /// <summary>
        /// Set only in Initialize. While false, GetCameraState returns "unsupported" and Initialize
        /// and RefreshData leave the three state strings untouched.
        /// </summary>
        private bool _camera_supported = false;

        private string _old_camera_state = "unsupported";

        private string _new_camera_state = "unsupported";

        /// <summary>
        /// Value the next Camera read returns. After each read it is overwritten with
        /// _new_camera_state.
        /// </summary>
        private string _report_camera_state = "unsupported";

        #region Singleton
        private CameraData() { }
        #endregion

        #region reimplement DataBase Method
        public override void Initialize()
        {
            Logging.Logger.Log(Logging.Logger.LogSeverity.INFO, "Initialize begin");
            try
            {
                base.Initialize();

                // RealCameraState, judge is supported
                _camera_supported = bool.Parse(DataProviderHelper.Instance.RequestData("state_other1", "camera_issupport"));

                if (_camera_supported == true)
                {
                    _new_camera_state = GetCameraState();
                    _old_camera_state = _new_camera_state;
                    _report_camera_state = _old_camera_state;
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
        #endregion

        /// <summary>
        /// Example: old "off", the provider now says "Open", and StateChanged returns true. The
        /// first read returns "off" and the second returns "on".
        /// </summary>
        public string Camera
        {
            get
            {
                string retValue = _report_camera_state;
                _report_camera_state = _new_camera_state;
                return retValue;
            }
        }

        #region reimplement DataBase Method
        public override void WatchData()
        {
            Logging.Logger.Log(Logging.Logger.LogSeverity.INFO, $"WatchData begin");
            try
            {
                base.WatchData();
            }
            catch (Exception e)
            {
                Logging.Logger.Log(Logging.Logger.LogSeverity.ERROR, $"WatchData has exception: {e.Message}");
            }
            Logging.Logger.Log(Logging.Logger.LogSeverity.INFO, $"WatchData end");
        }
        public override void UnWatchData()
        {
            Logging.Logger.Log(Logging.Logger.LogSeverity.INFO, $"UnWatchData begin");
            try
            {
                base.UnWatchData();
            }
            catch (Exception e)
            {
                Logging.Logger.Log(Logging.Logger.LogSeverity.ERROR, $"UnWatchData has exception: {e.Message}");
            }
            Logging.Logger.Log(Logging.Logger.LogSeverity.INFO, $"UnWatchData end");
        }
        public override void RefreshData()
        {
            Logging.Logger.Log(Logging.Logger.LogSeverity.INFO, "RefreshData begin");
            try
            {
                base.RefreshData();
                // Sets all three copies to the same live value, discarding any report still
                // waiting from an earlier event.
                if (_camera_supported == true)
                {
                    _new_camera_state = GetCameraState();
                    _old_camera_state = _new_camera_state;
                    _report_camera_state = _old_camera_state;
                }
            }
            catch (Exception e)
            {
                Logging.Logger.Log(Logging.Logger.LogSeverity.ERROR, "RefreshData has exception: " + e.Message);
            }
            Logging.Logger.Log(Logging.Logger.LogSeverity.INFO, "RefreshData end");

        }
        #endregion

        /// <summary>
        /// Maps the provider reply to "on" or "off", and returns "unsupported" when support is off
        /// or the request throws.
        /// </summary>
        private string GetCameraState()
        {
            Logging.Logger.Log(Logging.Logger.LogSeverity.INFO, "GetCameraState begin");
            string cameraState = "unsupported";

            try
            {
                if (_camera_supported)
                {
                    string state = DataProviderHelper.Instance.RequestData("state_other1", "get_camera_state");
                    // Case-insensitive, so "open" or "OPEN" also mean "on". Any other reply,
                    // including null, which compares below "Open", yields "off".
                    if (string.Compare(state, "Open", true) == 0)
                    {
                        cameraState = "on";
                    }
                    else
                    {
                        cameraState = "off";
                    }
                }
            }
            catch (Exception e)
            {
                Logging.Logger.Log(Logging.Logger.LogSeverity.ERROR, $"GetCameraState has exception: {e.Message}");
            }

            Logging.Logger.Log(Logging.Logger.LogSeverity.INFO, $"GetCameraState end, cameraState: {cameraState}");
            return cameraState;
        }

        public void OnCameraStateChanged(CameraMonitor.CameraState newState)
        {
            lock (_lock_object)
            {
                Logging.Logger.Log(Logging.Logger.LogSeverity.INFO, "OnCameraStateChanged begin");
                try
                {
                    // Waits for BlockDataUpdate inside the lock, so concurrent camera events are
                    // handled one at a time after the wait.
                    SettingsDataHelper.BlockDataUpdate.WaitOne();

                    Logging.Logger.Log(Logging.Logger.LogSeverity.INFO, "OnCameraStateChanged, allow to update data");
                    // The state comes from a fresh provider query, not from the event argument.
                    // The previous state is queued so the next read reports it first.
                    _report_camera_state = _old_camera_state;
                    _new_camera_state = GetCameraState();
                    Logging.Logger.Log(Logging.Logger.LogSeverity.INFO, "OnCameraStateChanged, oldstate: " + _old_camera_state + ", newstate: " + _new_camera_state);

                    if (_new_camera_state != _old_camera_state)
                    {
                        Logging.Logger.Log(Logging.Logger.LogSeverity.INFO, "OnCameraStateChanged StateChanged occured");
                        bool bRet = StateChanged(false);
                        Logging.Logger.Log(Logging.Logger.LogSeverity.INFO, $"OnCameraStateChanged StateChanged result:{bRet}");
                        // A false result from StateChanged skips the one-read delay and exposes
                        // the new state at once.
                        if (!bRet)
                        {
                            _report_camera_state = _new_camera_state;
                        }
                        // Runs only when the value changed, so identical repeated events leave all
                        // three fields as they were.
                        _old_camera_state = _new_camera_state;
                    }
                }
                catch (Exception e)
                {
                    Logging.Logger.Log(Logging.Logger.LogSeverity.ERROR, "OnCameraStateChanged has exception: " + e.Message);
                }
                Logging.Logger.Log(Logging.Logger.LogSeverity.INFO, "OnCameraStateChanged end");
            }
        }
    }
}
