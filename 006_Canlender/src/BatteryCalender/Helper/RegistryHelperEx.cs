using Microsoft.Win32;
using System;

namespace BatteryCalender.Helper
{
    /// <summary>
    /// Calendar settings and state under HKLM.
    /// </summary>
    public class RegistryHelperEx
    {
        /// <summary>
        /// The value converted to T; default(T) when the key or value is missing or doesn't convert.
        /// </summary>
        public static T GetMachineRegItemVal<T>(string path, string name)
        {
            try
            {
                using (var key = Registry.LocalMachine.OpenSubKey(path))
                {
                    var value = key?.GetValue(name);
                    return value == null ? default(T) : (T)Convert.ChangeType(value, typeof(T), System.Globalization.CultureInfo.InvariantCulture);
                }
            }
            catch (Exception)
            {
                return default(T);
            }
        }

        /// <summary>
        /// Creates the key when it is missing.
        /// </summary>
        public static void SetRegistryKeyValue(string path, string name, object value, RegistryValueKind kind)
        {
            using (var key = Registry.LocalMachine.CreateSubKey(path))
            {
                key.SetValue(name, value, kind);
            }
        }
    }
}
