using System;
using System.Threading;
using Microsoft.Win32;
using CyviVio.Helper;
using CyviVio.Models;
using CyviVio.Utils;

namespace CyviVio
{
    /// <summary>
    /// Ambient-light and camera state. Adaptive brightness is the power setting of the active
    /// scheme as the registry stores it; the camera is the webcam consent store (CameraMonitor).
    /// </summary>
    public class StateOthter1
    {
        const string POWER = @"SYSTEM\CurrentControlSet\Control\Power";
        const string SUB_GROUP_VIDEO = "7516b95f-f776-4464-8c53-06167f40cc99";
        const string ADAPTIVE_BRIGHTNESS = "FBD9AA66-9553-4097-BA44-ED6E9D65EAB8";
        const int POLL_INTERVAL_MS = 5000;

        private static Timer _alsTimer;
        private static AdaptiveDisplayBrightnessState _alsState;
        private static CameraMonitor _cameraMonitor;

        /// <summary>
        /// The adaptive brightness setting is registered only where a light sensor is present.
        /// </summary>
        public static bool IsSupportAmbientLightSensor() =>
            RegistryUtils.IsRegKeyExisting(RegistryHive.LocalMachine, POWER + @"\PowerSettings\" + SUB_GROUP_VIDEO, ADAPTIVE_BRIGHTNESS);

        /// <summary>
        /// The AC or DC index of the setting in the active scheme, whichever power line is in use.
        /// </summary>
        public static AdaptiveDisplayBrightnessState GetAdaptiveDisplayBrightnessState()
        {
            var scheme = RegistryUtils.GetRegKeyValue(RegistryHive.LocalMachine, POWER + @"\User\PowerSchemes", "ActivePowerScheme")?.ToString();
            var path = $@"{POWER}\User\PowerSchemes\{scheme}\{SUB_GROUP_VIDEO}\{ADAPTIVE_BRIGHTNESS}";
            var name = StateOverall.GetCurrentPowerState() == StateOverall.PowerState.DC ? "DCSettingIndex" : "ACSettingIndex";
            return Convert.ToInt32(RegistryUtils.GetRegKeyValue(RegistryHive.LocalMachine, path, name) ?? 0) == 0 ? AdaptiveDisplayBrightnessState.Off : AdaptiveDisplayBrightnessState.On;
        }

        public static void RegisterAdaptiveDisplayBrightnessStateChanged(Action<AdaptiveDisplayBrightnessState> action)
        {
            _alsState = GetAdaptiveDisplayBrightnessState();
            _alsTimer = new Timer(_ =>
            {
                var state = GetAdaptiveDisplayBrightnessState();
                if (state != _alsState)
                {
                    _alsState = state;
                    action(state);
                }
            }, null, POLL_INTERVAL_MS, POLL_INTERVAL_MS);
        }

        public static void UnregisterAdaptiveDisplayBrightnessStateChanged()
        {
            _alsTimer?.Dispose();
            _alsTimer = null;
        }

        public static bool IsSupportCamera() => CameraMonitor.IsCameraPresent();

        public static CameraMonitor.CameraState GetCameraState() => CameraMonitor.GetState();

        public static void RegisterCameraStateChanged(Action<CameraMonitor.CameraState> action)
        {
            _cameraMonitor = new CameraMonitor(action);
        }

        public static void UnregisteryCameraStateChanged()
        {
            _cameraMonitor?.Dispose();
            _cameraMonitor = null;
        }
    }
}
