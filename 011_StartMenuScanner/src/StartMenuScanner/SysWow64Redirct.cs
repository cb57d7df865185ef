using System;
using System.Runtime.InteropServices;

namespace StartMenuScanner.StartMenuScanner
{
    /// <summary>
    /// Turns the WOW64 file-system redirection off and on for a 32-bit process on a 64-bit
    /// system, so System32 paths reach the real folder; other processes have no redirection.
    /// </summary>
    public class SysWow64Redirct : IDisposable
    {
        [DllImport("kernel32.dll", SetLastError = true)]
        static extern bool Wow64DisableWow64FsRedirection(ref IntPtr oldValue);

        [DllImport("kernel32.dll", SetLastError = true)]
        static extern bool Wow64RevertWow64FsRedirection(IntPtr oldValue);

        IntPtr _oldValue = IntPtr.Zero;
        bool _disabled;

        static bool IsWow64 => Environment.Is64BitOperatingSystem && !Environment.Is64BitProcess;

        public void Disable()
        {
            if (IsWow64 && !_disabled)
                _disabled = Wow64DisableWow64FsRedirection(ref _oldValue);
        }

        public void Enable()
        {
            if (_disabled)
                _disabled = !Wow64RevertWow64FsRedirection(_oldValue);
        }

        public void Dispose()
        {
            Enable();
        }
    }
}
