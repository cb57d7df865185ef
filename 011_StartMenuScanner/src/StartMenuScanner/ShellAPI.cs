using Logging;
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace StartMenuScanner.StartMenuScanner
{
    /// <summary>
    /// The shell32 calls behind the localised app names: the desktop folder and the display name of
    /// an item id list.
    /// </summary>
    public class ShellAPI
    {
        const uint SHGDN_NORMAL = 0;

        [DllImport("shell32.dll")]
        static extern int SHGetDesktopFolder(out IShellFolder ppshf);

        [DllImport("shell32.dll")]
        static extern int SHGetSpecialFolderLocation(IntPtr hwndOwner, int nFolder, out IntPtr ppidl);

        [DllImport("shlwapi.dll", CharSet = CharSet.Unicode)]
        static extern int StrRetToBuf(IntPtr pstr, IntPtr pidl, StringBuilder pszBuf, int cchBuf);

        [DllImport("ole32.dll")]
        static extern void CoTaskMemFree(IntPtr pv);

        /// <summary>
        /// The desktop folder and its own id list, or null where the shell can't give it.
        /// </summary>
        public static IShellFolder GetDesktopFolder(out IntPtr ppidl)
        {
            ppidl = IntPtr.Zero;
            try
            {
                IShellFolder folder;
                if (SHGetDesktopFolder(out folder) != 0)
                    return null;
                SHGetSpecialFolderLocation(IntPtr.Zero, 0, out ppidl);
                return folder;
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LogSeverity.Warning, $"GetDesktopFolder Has an Exception {ex.Message}");
                return null;
            }
        }

        /// <summary>
        /// The shell's display name of the item; the id list is freed here. Empty on failure.
        /// </summary>
        public static string GetNameByIShell(IShellFolder shellFolder, IntPtr pidl)
        {
            if (pidl == IntPtr.Zero)
                return string.Empty;
            // STRRET is a uType followed by a 260-wide-character union.
            IntPtr strret = Marshal.AllocCoTaskMem(4 + 520 + 4);
            try
            {
                if (shellFolder.GetDisplayNameOf(pidl, SHGDN_NORMAL, strret) != 0)
                    return string.Empty;
                var sb = new StringBuilder(260);
                StrRetToBuf(strret, pidl, sb, sb.Capacity);
                return sb.ToString();
            }
            finally
            {
                Marshal.FreeCoTaskMem(strret);
                CoTaskMemFree(pidl);
            }
        }
    }
}
