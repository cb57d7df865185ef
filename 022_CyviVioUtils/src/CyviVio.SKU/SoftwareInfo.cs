using Microsoft.Win32;
using CyviVio.Utils;

namespace CyviVio.SKU
{
    public class SoftwareInfo
    {
        const string CURRENT_VERSION = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion";

        /// <summary>
        /// major.minor.build.revision of the running Windows, as the registry records it.
        /// </summary>
        public static string GetOSVersion()
        {
            object Read(string name) => RegistryUtils.GetRegKeyValue(RegistryHive.LocalMachine, CURRENT_VERSION, name);
            return $"{Read("CurrentMajorVersionNumber")}.{Read("CurrentMinorVersionNumber")}.{Read("CurrentBuildNumber")}.{Read("UBR")}";
        }
    }
}
