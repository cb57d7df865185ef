/*
 * Declares gdi32's GetDeviceCaps, which returns one capability value of a device context, chosen
 * by index.
 */
using System;
using Logging;

namespace DataCollection
{
    public class Win32Helper
    {
        [System.Runtime.InteropServices.DllImport("gdi32.dll")]
        public static extern Int32 GetDeviceCaps(IntPtr hdc, Int32 nIndex);
    }
}
