using Logging;
using System;
using DesktopAppMgr = StartMenuScanner.StartMenuScanner.DesktopAppMgr;
using StoreAppMgr = StartMenuScanner.StoreScanner.StoreAppMgr;
using AppListInfo = StartMenuScanner.StartMenuScanner.AppListInfo;

namespace StartMenuScanner.Entry
{
    /// <summary>
    /// One full app scan: desktop shortcuts and Store apps, their icons, then appList.json.
    /// </summary>
    public class StartMenuScanner
    {
        public void Scan()
        {
            Logger.Log(Logger.LogSeverity.Info, "Scan begin.");
            DesktopAppMgr.Instanse.CacheAppList().Wait();
            try
            {
                StoreAppMgr.Instanse.CacheAppList().Wait();
            }
            catch (Exception ex)
            {
                // The desktop list is still saved when the Store scan fails.
                Logger.Log(Logger.LogSeverity.Warning, $"Store scan Has an Exception {ex.GetBaseException().Message}");
            }
            AppListInfo.Save();
            Logger.Log(Logger.LogSeverity.Info, "Scan end.");
        }
    }
}
