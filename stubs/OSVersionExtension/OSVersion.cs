// Stand-in for the NuGet package OSVersionExtension (not served here): the Windows version the program runs on,
// read from the runtime's OS version and, for Windows 10 and later (which older runtimes report as 6.2), from the
// registry's version numbers.
using System;
using Microsoft.Win32;

namespace OSVersionExtension {
    public enum OperatingSystem {
        Unknown,
        WindowsXP,
        WindowsVista,
        Windows7,
        Windows8,
        Windows81,
        Windows10,
        Windows11
    }

    public static class OSVersion {
        public static OperatingSystem GetOperatingSystem() {
            System.OperatingSystem os = Environment.OSVersion;
            if (os.Platform != PlatformID.Win32NT) {
                return OperatingSystem.Unknown;
            }
            Version v = os.Version;
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion")) {
                if (key?.GetValue("CurrentMajorVersionNumber") is int major) {
                    v = new Version(major, 0, int.Parse((string)key.GetValue("CurrentBuildNumber", "0")));
                }
            }
            if (v.Major == 5) {
                return OperatingSystem.WindowsXP;
            }
            if (v.Major == 6) {
                return v.Minor == 0 ? OperatingSystem.WindowsVista : v.Minor == 1 ? OperatingSystem.Windows7 : v.Minor == 2 ? OperatingSystem.Windows8 : OperatingSystem.Windows81;
            }
            return v.Major >= 10 && v.Build >= 22000 ? OperatingSystem.Windows11 : OperatingSystem.Windows10;
        }
    }
}
