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
        public static object GetRegKeyValue(RegistryHive hive, string path, string name)
        {
            using (var root = RegistryKey.OpenBaseKey(hive, RegistryView.Registry64))
            using (var key = root.OpenSubKey(path))
            {
                return key?.GetValue(name);
            }
        }

        /// <summary>
        /// True when the key at path has a subkey of that name.
        /// </summary>
        public static bool IsRegKeyExisting(RegistryHive hive, string path, string subKeyName)
        {
            using (var root = RegistryKey.OpenBaseKey(hive, RegistryView.Registry64))
            using (var key = root.OpenSubKey(path + "\\" + subKeyName))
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
