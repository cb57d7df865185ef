using Microsoft.Win32;

namespace PELSANIA.RALSAVEL.RD.Base
{
    /// <summary>
    /// The company's settings keys in one registry hive: Software\RALSAVEL\&lt;component&gt;\&lt;sub keys&gt;,
    /// created when missing.
    /// </summary>
    public sealed class RALSAVELRegistry
    {
        public static readonly RALSAVELRegistry CurrentUser = new RALSAVELRegistry(Registry.CurrentUser);

        private readonly RegistryKey root;

        private RALSAVELRegistry(RegistryKey root)
        {
            this.root = root;
        }

        public RegistryKey Key(ComponentCodeId component, params string[] subKeys)
        {
            return root.CreateSubKey(string.Join("\\", new[] { "Software", "RALSAVEL", component.ToString() }) + (subKeys.Length > 0 ? "\\" + string.Join("\\", subKeys) : ""));
        }
    }
}
