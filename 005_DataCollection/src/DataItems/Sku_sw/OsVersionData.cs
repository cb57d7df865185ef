/*
 * Stores the operating system version string for reporting. Initialize reads it once through
 * SoftwareInfo.GetOSVersion, and OsVersion returns the stored value until Initialize runs again.
 * The private constructor leaves Instance as the only object.
 */
using Logging;
using System;

namespace DataCollection.DataItems.Sku_sw
{
    public class OsVersionData : DataBase
    {
        public static OsVersionData Instance { get; } = new OsVersionData();

        private OsVersionData()
        {
        }

        public override void Initialize()
        {
            Logger.Log(Logger.LogSeverity.Information, "Initialize begin");
            try
            {
                base.Initialize();

                // A throwing call is logged and leaves the previous value in place, which is empty
                // before the first success.
                _report_os_version = CyviVio.SKU.SoftwareInfo.GetOSVersion();
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LogSeverity.Error, "Initialize has exception: " + ex.Message);
            }
            Logger.Log(Logger.LogSeverity.Information, "Initialize end");
        }
        public override void Finialize()
        {
            Logger.Log(Logger.LogSeverity.Information, "Finialize begin");
            try
            {
                base.Finialize();
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LogSeverity.Error, "Finialize has exception: " + ex.Message);
            }
            Logger.Log(Logger.LogSeverity.Information, "Finialize end");
        }
        public string OsVersion
        {
            get
            {
                return _report_os_version;
            }
        }

        private string _report_os_version = string.Empty;
    }

}
