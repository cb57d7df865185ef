using Logging;
using System;
using System.Runtime.InteropServices;
using System.Windows.Interop;

namespace evnedor.WPF.BatterySaver.Utility
{
    /// <summary>
    /// Closes the prompt when the display turns off: the window registers for the console display
    /// state and watches the power broadcasts it receives.
    /// </summary>
    class MonitorStateController
    {
        const int WM_POWERBROADCAST = 0x0218;
        const int PBT_POWERSETTINGCHANGE = 0x8013;
        static Guid GUID_CONSOLE_DISPLAY_STATE = new Guid("6FE69556-704A-47A0-8F24-C28D936FDA47");

        [DllImport("user32.dll")]
        static extern IntPtr RegisterPowerSettingNotification(IntPtr hRecipient, ref Guid powerSettingGuid, int flags);

        [StructLayout(LayoutKind.Sequential)]
        struct POWERBROADCAST_SETTING
        {
            public Guid PowerSetting;
            public int DataLength;
            public int Data;
        }

        public static MonitorStateController Instance { get; } = new MonitorStateController();

        private MainWindow _window;

        public void Initialize(MainWindow window)
        {
            _window = window;
            IntPtr hwnd = new WindowInteropHelper(window).EnsureHandle();
            RegisterPowerSettingNotification(hwnd, ref GUID_CONSOLE_DISPLAY_STATE, 0);
            HwndSource.FromHwnd(hwnd).AddHook(WndProc);
        }

        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == WM_POWERBROADCAST && wParam.ToInt32() == PBT_POWERSETTINGCHANGE)
            {
                var setting = Marshal.PtrToStructure<POWERBROADCAST_SETTING>(lParam);
                // Data 0 is display off, 1 on, 2 dimmed.
                if (setting.PowerSetting == GUID_CONSOLE_DISPLAY_STATE && setting.Data == 0)
                {
                    Logger.Log(Logger.LogSeverity.Information, "Display off, close window");
                    _window.CloseWindow();
                }
            }
            return IntPtr.Zero;
        }
    }
}
