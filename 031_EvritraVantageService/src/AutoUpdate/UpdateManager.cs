using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Evritra.VantageService.AutoUpdate.Updater;
using Evritra.VantageService.Configurations;
using Evritra.VantageService.ConfigService;
using Evritra.VantageService.Utilities;
using Evritra.VantageService.Utilities.Addin;

namespace Evritra.VantageService.AutoUpdate
{
    /// <summary>
    /// Brings the service and each add-in of the config service's current subscription to the
    /// subscribed version. Rounds run on a worker thread, one at a time.
    /// </summary>
    public static class UpdateManager
    {
        private static readonly object UpdateLock = new object();

        public static void Activate()
        {
            Task.Run(() =>
            {
                lock (UpdateLock)
                {
                    var subscription = VantageConfigService.Instance.Subscription;
                    var updaters = new List<ComponentUpdaterBase>();
                    if (subscription?.Service != null)
                    {
                        updaters.Add(new ServiceComponentUpdater(subscription.Service, CloudLinks.PackagesLocation));
                    }
                    // An add-in whose chosen version is not in the config has no entry (null).
                    updaters.AddRange((subscription?.Addins ?? new AddinManifest[0]).Where(it => it != null)
                        .Select(it => new AddinComponentUpdater(it, CloudLinks.PackagesLocation)));

                    foreach (var updater in updaters)
                    {
                        try
                        {
                            if (updater.NeedUpdate() && !updater.DoUpdate(out _))
                            {
                                LogUtil.Logger.Warn("Failed to update " + updater.Name);
                            }
                        }
                        catch (Exception e)
                        {
                            LogUtil.Logger.Warn("Exception while updating " + updater.Name + ":" + e.Message);
                        }
                    }
                }
            });
        }
    }
}
