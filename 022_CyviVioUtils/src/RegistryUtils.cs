using Microsoft.Win32;

namespace CyviVio.Utils
{
    /// <summary>
    /// Registry reads and writes by hive, in the 64-bit view.
    /// </summary>
    public class RegistryUtils
    {
        /// <summary>
        /// The value, or null when the key or the value is missing.
        /// </summary>
        public static object GetRegKeyValue(RegistryHive hive, string subkey, string valueName)
        {
            using (var root = RegistryKey.OpenBaseKey(hive, RegistryView.Registry64))
            using (var key = root.OpenSubKey(subkey))
            {
                return key?.GetValue(valueName);
            }
        }

        /// <summary>
        /// True when the key at subkey has a subkey named valueName.
        /// </summary>
        public static bool IsRegKeyExisting(RegistryHive hive, string subkey, string valueName)
        {
            using (var root = RegistryKey.OpenBaseKey(hive, RegistryView.Registry64))
            using (var key = root.OpenSubKey(subkey + "\\" + valueName))
            {
                return key != null;
            }
        }

        /// <summary>
        /// Creates the key when it is missing.
        /// </summary>
        public static void SetRegKeyValue(RegistryHive hive, string path, RegistryValueKind kind, string name, object value)
        {
            using (var root = RegistryKey.OpenBaseKey(hive, RegistryView.Registry64))
            using (var key = root.CreateSubKey(path))
            {
                key.SetValue(name, value, kind);
            }
        }
    }
}
