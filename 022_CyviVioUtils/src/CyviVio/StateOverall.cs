using System;
using System.Windows.Forms;
using Microsoft.Win32;
using CyviVio.Models;
using CyviVio.Utils;

namespace CyviVio
{
    public class StateOverall
    {
        public enum PowerState
        {
            AC,
            DC
        }

        private static Action<PowerState> _powerStateAction;
        private static PowerState _powerState;

        /// <summary>
        /// DC only while the power line is known to be offline.
        /// </summary>
        public static PowerState GetCurrentPowerState() =>
            SystemInformation.PowerStatus.PowerLineStatus == PowerLineStatus.Offline ? PowerState.DC : PowerState.AC;

        /// <summary>
        /// The action gets the new state on each power status change that changes it.
        /// </summary>
        public static void RegisterPowerStateChanged(Action<PowerState> action)
        {
            _powerState = GetCurrentPowerState();
            _powerStateAction = action;
            SystemEvents.PowerModeChanged += OnPowerModeChanged;
        }

        public static void UnregisterPowerStateChanged()
        {
            SystemEvents.PowerModeChanged -= OnPowerModeChanged;
            _powerStateAction = null;
        }

        private static void OnPowerModeChanged(object sender, PowerModeChangedEventArgs e)
        {
            if (e.Mode != PowerModes.StatusChange)
                return;
            var state = GetCurrentPowerState();
            if (state != _powerState)
            {
                _powerState = state;
                _powerStateAction?.Invoke(state);
            }
        }

        public static void RegisterSystemExecutionStateChanged(Action<SystemExecutionState> action, long interval) => PowerModeUtils.RegisterSystemExecutionStateChanged(action, interval);

        public static void UnregisterSystemExecutionStateChanged() => PowerModeUtils.UnregisterSystemExecutionStateChanged();

        public static SystemExecutionState GetSystemExecutionState() => PowerModeUtils.GetSystemExecutionState();
    }
}
