/*
 * Reports "on" when at least one disk drive with a USB interface is found and "off" otherwise.
 * Nothing is stored: each UsbMemoryFlag read runs a new WMI query over Win32_DiskDrive.
 */
using System;
using System.Management;

namespace DataCollection.DataItems.State_overall
{
    public class UsbMemoryFlagData : DataBase
    {
        public static UsbMemoryFlagData Instance { get; } = new UsbMemoryFlagData();
        #region Singleton
        public UsbMemoryFlagData() { }
        #endregion

        #region reimplement DataBase Method
        public override void Initialize()
        {
            Logging.Logger.Log(Logging.Logger.LogSeverity.INFO, "Initialize begin");
            try
            {
                base.Initialize();
            }
            catch (Exception e)
            {
                Logging.Logger.Log(Logging.Logger.LogSeverity.ERROR, "Initialize has exception: " + e.Message);
            }
            Logging.Logger.Log(Logging.Logger.LogSeverity.INFO, "Initialize end");
        }

        public override void Finialize()
        {
            Logging.Logger.Log(Logging.Logger.LogSeverity.INFO, "Finialize begin");
            try
            {
                base.Finialize();
            }
            catch (Exception e)
            {
                Logging.Logger.Log(Logging.Logger.LogSeverity.ERROR, "Finialize has exception: " + e.Message);
            }
            Logging.Logger.Log(Logging.Logger.LogSeverity.INFO, "Finialize end");
        }
        #endregion

        /// <summary>
        /// Counts the drives in the WMI result whose InterfaceType text contains "USB", and returns
        /// true when that count is above zero.
        /// </summary>
        private bool IsUsbAttach()
        {
            int diskCount = 0;
            try
            {
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM Win32_DiskDrive"))
                {
                    foreach (ManagementObject diskDrive in searcher.Get())
                    {
                        var interfaceType = diskDrive["InterfaceType"]?.ToString();
                        var mediaType = diskDrive["MediaType"]?.ToString();
                        // Contains is case-sensitive, and drives with no InterfaceType value are
                        // skipped.
                        if (interfaceType != null && interfaceType.Contains("USB"))
                        {
                            diskCount++;
                        }
                    }
                }
                Logging.Logger.Log(Logging.Logger.LogSeverity.INFO, $"UsbMemoryFlagData This is {diskCount} externally connected USB hard drive.");
            }
            catch(Exception exc)
            {
                // The count reached before the exception is kept. A failed query with no drives
                // counted yields false, which reads as "off".
                Logging.Logger.Log(Logging.Logger.LogSeverity.ERROR, "UsbMemoryFlagData IsUsbAttach has exception: " + exc.Message);
            }
            return diskCount>0;
        }

        /// <summary>
        /// Each read runs a full WMI query, so its cost repeats on every access.
        /// </summary>
        public string UsbMemoryFlag
        {
            get
            {
                if (IsUsbAttach() == false)
                {
                    return "off";
                }
                return "on";
            }
        }
    }
}
