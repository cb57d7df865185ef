namespace HyperVActions
{
    using System;
    using System.Management;
    using System.Security.Principal;

    /// <summary>
    /// WMI look-ups shared by the actions.
    /// </summary>
    public static class Utility
    {
        /// <summary>
        /// The Msvm_ComputerSystem whose ElementName is the machine's name, or null.
        /// </summary>
        public static ManagementObject GetTargetComputer(string vmName, ManagementScope scope)
        {
            var query = new ObjectQuery("SELECT * FROM Msvm_ComputerSystem WHERE ElementName = '" + vmName.Replace("'", "\\'") + "'");
            using (var searcher = new ManagementObjectSearcher(scope, query))
            {
                foreach (ManagementObject vm in searcher.Get())
                {
                    return vm;
                }
            }

            return null;
        }

        /// <summary>
        /// Probes the host for root\virtualization\v2, then root\virtualization. None with Success means the host
        /// has neither; a failed probe gives None with the error.
        /// </summary>
        public static Result<HyperVWMIVersion> GetVirtualizationWMIVersion(string host, ConnectionOptions connectionOptions)
        {
            try
            {
                if (HasNamespace("\\\\" + host + "\\root\\virtualization", "v2", connectionOptions))
                {
                    return new Result<HyperVWMIVersion>(HyperVWMIVersion.HyperV2);
                }

                return new Result<HyperVWMIVersion>(HasNamespace("\\\\" + host + "\\root", "virtualization", connectionOptions)
                    ? HyperVWMIVersion.HyperV1
                    : HyperVWMIVersion.None);
            }
            catch (Exception ex)
            {
                return new Result<HyperVWMIVersion>(HyperVWMIVersion.None, ex.Message);
            }
        }

        public static bool InAdminMode()
        {
            return new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator);
        }

        private static bool HasNamespace(string parent, string name, ConnectionOptions connectionOptions)
        {
            try
            {
                var scope = new ManagementScope(parent, connectionOptions);
                using (var searcher = new ManagementObjectSearcher(scope, new ObjectQuery("SELECT * FROM __NAMESPACE WHERE Name = '" + name + "'")))
                {
                    return searcher.Get().Count > 0;
                }
            }
            catch (ManagementException ex) when (ex.ErrorCode == ManagementStatus.InvalidNamespace)
            {
                // The parent namespace is missing too.
                return false;
            }
        }
    }
}
