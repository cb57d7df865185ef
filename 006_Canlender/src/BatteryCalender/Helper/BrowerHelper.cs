using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace BatteryCalender.Helper
{
    /// <summary>
    /// The browser that the calendar-B sign-in opens: brought to the front while the user signs in,
    /// and its sign-in tab closed afterwards.
    /// </summary>
    public class BrowerHelper
    {
        const string BROWSER = "msedge";

        [DllImport("user32.dll")]
        static extern bool SetForegroundWindow(IntPtr hWnd);

        static IntPtr BrowserWindow() =>
            Process.GetProcessesByName(BROWSER).Select(p => p.MainWindowHandle).FirstOrDefault(h => h != IntPtr.Zero);

        /// <summary>
        /// True once a browser window was found and brought to the front.
        /// </summary>
        public static bool BringBrowerFront()
        {
            IntPtr window = BrowserWindow();
            return window != IntPtr.Zero && SetForegroundWindow(window);
        }

        /// <summary>
        /// Closes the active tab of the browser (Ctrl+W), when a browser window is there.
        /// </summary>
        public static void CloseTab()
        {
            try
            {
                if (BringBrowerFront())
                    SendKeys.SendWait("^w");
            }
            catch (Exception e)
            {
                Evritra.VantageService.Utilities.LogUtil.Logger.Warn("CloseTab: " + e.Message);
            }
        }
    }
}
