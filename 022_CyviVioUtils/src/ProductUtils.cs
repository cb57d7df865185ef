/*
 * Tells whether the machine's ProductFamily registry value under the MachineInfo key is
 * "Consumer".
 */
using Microsoft.Win32;

namespace CyviVio.Utils
{
    public class ProductUtils
    {
        const string MACHINEINFO_REG_PATH = @"SOFTWARE\CALTETIX\MachineInfo";
        const string PRODUCTFAMILY_REG_VALUE_NAME = @"ProductFamily";

        
       public static bool IsConsumer()
        {
            string productFamily = (string)RegistryUtils.GetRegKeyValue(RegistryHive.LocalMachine, MACHINEINFO_REG_PATH, PRODUCTFAMILY_REG_VALUE_NAME);
            // The comparison is exact and case-sensitive.
            return productFamily == "Consumer";
        }
    }
}
