using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Microsoft.Win32;

namespace CyviVio.Helper
{
    /// <summary>
    /// Watches the values of one registry key (64-bit view) and raises RegistryKeyValueChanged when
    /// any value is added, changed or removed. The key is compared with a snapshot taken at each
    /// poll, so a key that appears or disappears counts as a change too.
    /// </summary>
    public class RegistryWatcher : IDisposable
    {
        public class RegistryKeyValueChangedArgs : EventArgs
        {
            public RegistryHive Hive { get; set; }
            public string KeyPath { get; set; }
        }

        public event EventHandler<RegistryKeyValueChangedArgs> RegistryKeyValueChanged;

        public int PollIntervalMs { get; set; } = 1000;

        private readonly RegistryHive _hive;
        private readonly string _path;
        private Timer _timer;
        private string _snapshot;

        public RegistryWatcher(RegistryHive hive, string path)
        {
            _hive = hive;
            _path = path;
        }

        public void Start()
        {
            _snapshot = Snapshot();
            _timer = new Timer(_ => Poll(), null, PollIntervalMs, PollIntervalMs);
        }

        private void Poll()
        {
            var snapshot = Snapshot();
            if (snapshot == _snapshot)
                return;
            _snapshot = snapshot;
            RegistryKeyValueChanged?.Invoke(this, new RegistryKeyValueChangedArgs { Hive = _hive, KeyPath = _path });
        }

        private string Snapshot()
        {
            using (var root = RegistryKey.OpenBaseKey(_hive, RegistryView.Registry64))
            using (var key = root.OpenSubKey(_path))
            {
                if (key == null)
                    return null;
                return string.Join("\n", key.GetValueNames().OrderBy(n => n, StringComparer.OrdinalIgnoreCase)
                    .Select(n => n + "=" + Format(key.GetValue(n))));
            }
        }

        private static string Format(object value) =>
            value is byte[] bytes ? BitConverter.ToString(bytes) : value is string[] lines ? string.Join("\0", lines) : Convert.ToString(value);

        public void Stop()
        {
            _timer?.Dispose();
            _timer = null;
        }

        public void Dispose()
        {
            Stop();
        }
    }
}
