using System;
using System.Runtime.InteropServices;

namespace BatteryCalender.Helper
{
    public class Win32Helper
    {
        [DllImport("powrprof.dll")]
        public static extern uint CallNtPowerInformation(int informationLevel, IntPtr inputBuffer, int inputBufferLength, ref int outputBuffer, int outputBufferLength);
    }
}
