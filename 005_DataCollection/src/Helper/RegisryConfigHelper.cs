/*
 * Reads the send_gadata_interval value from the DataCollection registry key under
 * HKEY_LOCAL_MACHINE. The value falls back to 60 when it is missing, empty or not a number.
 * SendInterval holds 0 until Initialize has been called once.
 */
using Microsoft.Win32;
using CyviVio.Utils;
using Logging;
using System;

namespace DataCollection.Helper
{
    internal class RegisryConfigHelper
    {
        /// <summary>
        /// Only Initialize assigns this, and it is not re-read later, so registry changes take
        /// effect on the next Initialize.
        /// </summary>
        public int SendInterval
        { get; private set; }

        public void Initialize()
        {
            Logger.Log(Logger.LogSeverity.Info, "Initialize begin");
            try
            {
                SendInterval = GetSendInterval();
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LogSeverity.Debug, "Initialize has exception: " + ex.Message);
            }
            Logger.Log(Logger.LogSeverity.Info, "Initialize end");
        }

        private RegisryConfigHelper() { }

        private int GetSendInterval()
        {
            Logger.Log(Logger.LogSeverity.Info, "GetSendInterval begin");
            // Default returned when the value is absent or cannot be parsed.
            int sendInterval = 60;
            try
            {
                var interval = RegistryUtils.GetRegKeyValue(RegistryHive.LocalMachine,
                    "SOFTWARE\\CALTETIX\\DataCollection", "send_gadata_interval")?.ToString();
                if(!string.IsNullOrEmpty(interval))
                {
                    // int.Parse throws on non-numeric text; the catch logs it and 60 is returned.
                    // Zero or negative numbers are accepted unchanged.
                    sendInterval = int.Parse(interval);
                }
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LogSeverity.Debug, "GetSendInterval has exception: " + ex.Message);
            }

            Logger.Log(Logger.LogSeverity.Info, $"GetSendInterval end, sendInterval:{sendInterval}");
            return sendInterval;
        }

        static public RegisryConfigHelper Instance { get; } = new RegisryConfigHelper();
    }
}
