namespace HyperVActions
{
    using System.Management;

    /// <summary>
    /// A virtual machine found on a Hyper V host, with the WMI version it was found through.
    /// </summary>
    public class RentaRelHyperV
    {
        public ManagementObject VM { get; private set; }

        public HyperVWMIVersion WMIVersion { get; private set; }

        public void InitialiseVM(ManagementObject vm, HyperVWMIVersion wmiVersion)
        {
            this.VM = vm;
            this.WMIVersion = wmiVersion;
        }
    }
}
