using System;
using System.Linq;
using System.Management;
using Microsoft.Win32;

namespace CyviVio.Helper
{
    /// <summary>
    /// The webcam state as the consent store records it: an app whose LastUsedTimeStop is 0 is
    /// using the camera now. A monitor polls the store and reports each change.
    /// </summary>
    public class CameraMonitor : IDisposable
    {
        public enum CameraState
        {
            CALTETIX_CAMERA_CONNECTED,
            Open,
            Close
        }

        const string WEBCAM_STORE = @"Software\Microsoft\Windows\CurrentVersion\CapabilityAccessManager\ConsentStore\webcam";
        const int POLL_INTERVAL_MS = 2000;

        private readonly System.Threading.Timer _timer;
        private CameraState _state;

        public CameraMonitor(Action<CameraState> onChanged)
        {
            _state = GetState();
            _timer = new System.Threading.Timer(_ =>
            {
                var state = GetState();
                if (state != _state)
                {
                    _state = state;
                    onChanged(state);
                }
            }, null, POLL_INTERVAL_MS, POLL_INTERVAL_MS);
        }

        public static bool IsCameraPresent()
        {
            using (var searcher = new ManagementObjectSearcher("SELECT DeviceID FROM Win32_PnPEntity WHERE PNPClass='Camera' OR PNPClass='Image'"))
            {
                return searcher.Get().Count > 0;
            }
        }

        /// <summary>
        /// Open when any app, packaged or not, is in the middle of a camera use.
        /// </summary>
        public static CameraState GetState()
        {
            using (var store = Registry.CurrentUser.OpenSubKey(WEBCAM_STORE))
            {
                return store != null && InUse(store) ? CameraState.Open : CameraState.Close;
            }
        }

        static bool InUse(RegistryKey key)
        {
            if (key.GetValue("LastUsedTimeStop") is long stop && stop == 0 && key.GetValue("LastUsedTimeStart") != null)
                return true;
            return key.GetSubKeyNames().Any(name =>
            {
                using (var sub = key.OpenSubKey(name))
                {
                    return sub != null && InUse(sub);
                }
            });
        }

        public void Dispose()
        {
            _timer.Dispose();
        }
    }
}
