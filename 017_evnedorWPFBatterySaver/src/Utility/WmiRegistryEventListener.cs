using Logging;
using System;
using System.Management;

namespace evnedor.WPF.BatterySaver.Utility
{
    /// <summary>
    /// Calls back whenever a value under the power-saving mode key in HKLM changes, through a WMI
    /// registry event.
    /// </summary>
    class WmiRegistryEventListener : IDisposable
    {
        private readonly ManagementEventWatcher _watcher;
        private readonly Action _onChanged;

        public WmiRegistryEventListener(Action onChanged)
        {
            _onChanged = onChanged;
            string keyPath = Constants.REGKEY_POWERSAVINGMODE_LOCAL.Replace(@"\", @"\\");
            _watcher = new ManagementEventWatcher(new WqlEventQuery($"SELECT * FROM RegistryKeyChangeEvent WHERE Hive='HKEY_LOCAL_MACHINE' AND KeyPath='{keyPath}'"));
            _watcher.EventArrived += (s, e) =>
            {
                Logger.Log(Logger.LogSeverity.Information, "Power saving mode settings changed");
                _onChanged();
            };
            _watcher.Start();
        }

        public void Dispose()
        {
            _watcher.Stop();
            _watcher.Dispose();
        }
    }
}
