/*
 * Wraps shell32's CommandLineToArgvW to split a command-line string into managed strings, and
 * frees the native argument block with LocalFree afterwards. It also declares a delegate type for
 * handling window messages.
 */
using System;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Permissions;

#pragma warning disable 1591

namespace Microsoft.Shell
{
    /// <summary>
    /// This attribute skips the runtime's security stack walk on each native call.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    static class NativeMethods
    {
        [DllImport("shell32.dll", EntryPoint = "CommandLineToArgvW", CharSet = CharSet.Unicode)]
        static extern IntPtr _CommandLineToArgvW(
            [MarshalAs(UnmanagedType.LPWStr)] string cmdLine, out int numArgs);

        [DllImport("kernel32.dll", EntryPoint = "LocalFree", SetLastError = true)]
        static extern IntPtr _LocalFree(IntPtr hMem);

        public static string[] CommandLineToArgvW(string cmdLine)
        {
            IntPtr argv = IntPtr.Zero;
            try
            {
                int numArgs = 0;

                argv = _CommandLineToArgvW(cmdLine, out numArgs);
                if (argv == IntPtr.Zero)
                {
                    throw new System.ComponentModel.Win32Exception();
                }
                string[] result = new string[numArgs];

                for (int i = 0; i < numArgs; i++)
                {
                    // argv points to numArgs pointers stored one after another. Entry i sits at i
                    // times the pointer size, so in a 64-bit process i = 2 is read at offset 16.
                    IntPtr currArg = Marshal.ReadIntPtr(argv, i * Marshal.SizeOf(typeof(IntPtr)));
                    result[i] = Marshal.PtrToStringUni(currArg);
                }
                return result;
            }
            finally
            {
                // This runs after every string has been copied into managed memory, so the
                // returned array never refers to the freed block.
                _LocalFree(argv);
            }
        }

        /// <summary>
        /// Takes a message with its two parameters and reports through handled whether it consumed
        /// the message.
        /// </summary>
        public delegate IntPtr MessageHandler(WM uMsg, IntPtr wParam, IntPtr lParam, out bool handled);
    }
}
#pragma warning restore 1591
