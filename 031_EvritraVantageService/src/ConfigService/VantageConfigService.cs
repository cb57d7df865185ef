/*
 * Keeps the service configuration in memory: the subscription, micro front-end values, settings
 * and the names of enabled features. At start it loads a JSON cache from disk, fetches from the
 * backend synchronously if no cache was loaded, then starts a background thread. That thread
 * refetches after eight hours, or ten minutes when impersonation fails, or sooner when
 * _updateEvent is signalled by filter data, dependency or session changes. Each fetch sends the
 * last ETag, reuses the cached XML when nothing is returned, and lets each config section
 * recompute the stored choices. Save then writes the cache, and LoadConfig rebuilds the public
 * properties from it.
 */
using Evritra.Vantage.Utilities.CVHelper.Validation;
using Evritra.VantageService.AutoUpdate;
using Evritra.VantageService.Configurations;
using Evritra.VantageService.ConfigService.Algorithm;
using Evritra.VantageService.ConfigService.Entity;
using Evritra.VantageService.ContractHandler.CustomerInfo.SelfSelect;
using Evritra.VantageService.ContractHandler.DeviceFilter.Hypothesis;
using Evritra.VantageService.ContractHandler.DeviceFilter.Upe;
using Evritra.VantageService.ContractHandler.EventPump;
using Evritra.VantageService.Metrics;
using Evritra.VantageService.Utilities;
using Evritra.VantageService.Utilities.Addin;
using Evritra.VantageService.Utilities.EventHub.EventArgs;
using Evritra.VantageService.Utilities.FileSystemUtil;
using Evritra.VantageService.Utilities.Impersonate;
using Evritra.VantageService.Utilities.Jsonlogic.Model;
using Evritra.VantageService.Utilities.LogUtil;
using Evritra.VantageService.Utilities.SerializeUtil;
using Evritra.VantageService.Utilities.WinRTHelper;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Evritra.VantageService.ConfigService
{
    public class VantageConfigService : IVantageConfigService, IDisposable
    {
        /// <summary>
        /// The values are milliseconds: 8 × 3600 × 1000 = 28800000, and 10 × 60 × 1000 = 600000.
        /// Both are used as wait timeouts in UpdateThread.
        /// </summary>
        private const int EightHours = 28800000;
        private const int TenMinutes = 600000;
        /// <summary>
        /// Holds the JSON that Save writes and LoadConfig reads. It keeps the raw backend XML
        /// together with the chosen values, so they survive restarts.
        /// </summary>
        private static readonly string CacheConfigLocation = $@"{VantageConfigUtil.ConfigurationRoot}\SystemData\ConfigService\ConfigCache.json";
        private readonly bool _exit;
        /// <summary>
        /// Auto-reset: one Set wakes the update thread once, and several Sets made before it waits
        /// again cause just one extra update.
        /// </summary>
        private readonly AutoResetEvent _updateEvent = new AutoResetEvent(false);
        private string _lastETag;
        private VantageConfigCache _cache;
        /// <summary>
        /// These dictionaries are filled in place by the UpdateRoll calls and persisted by Save.
        /// LoadConfig replaces them only with non-null dictionaries from the cache.
        /// </summary>
        private Dictionary<string, string> _subscriptionChoices = new Dictionary<string, string>();
        private Dictionary<string, string> _frontComponents = new Dictionary<string, string>();
        private Dictionary<string, string> _settings = new Dictionary<string, string>();
        private Dictionary<string, bool> _feature = new Dictionary<string, bool>();
        public static VantageConfigService Instance { get; } = new VantageConfigService();

        public VantageSubscription Subscription { get; protected set; }
        public Dictionary<string, string> FrontComponents { get; protected set; }
        public Dictionary<string, string> Settings { get; protected set; }

        public List<string> Features { get; protected set; }

        private VantageConfigService()
        {
            // All three handlers just signal _updateEvent. The actual refresh always happens on
            // the update thread.
            FilterDataSource.GetInstance().OnDataSourceChanged += OnFilterDataSourceChanged;
            InServiceEventAgent.Instance.SessionChangeEvent += OnSessionChangeEvent;
            InServiceEventAgent.Instance.DependencyCheckedEvent += OnFilterDataSourceChanged;

            LoadConfig();

            // _cache stays null when the file is missing, cannot be parsed or fails the trust
            // check, so the first fetch then blocks construction.
            if (_cache == null)
            {
                //Load config from backend while no cache in memory
                Update();
            }

            // A background thread, so it does not keep the process alive. The first thing it does
            // is run Update again.
            new Thread(UpdateThread) { Name = "HypothesisUpdateThread", IsBackground = true }.Start();
        }

        public void Dispose()
        {
            _updateEvent?.Dispose();
        }

        private string GetConfigUrl()
        {
            // Consumer is checked after Commercial, so it wins when both packages are found.
            // Example: Consumer in S mode gives "{ConfigLocation}ConsumerSMode.xml", and neither
            // package outside S mode gives "{ConfigLocation}Default.xml".
            string type = "Default";
            var pacMan = new Windows.Management.Deployment.PackageManager();
            if (pacMan.FindPackages(Constants.CommercialVantagePfn).Any())
            {
                type = "Commercial";
            }

            if (pacMan.FindPackages(Constants.ConsumerVantagePfn).Any())
            {
                type = "Consumer";
            }

            return $"{CloudLinks.ConfigLocation}{type}{(WinRtUtil.IsSmode() ? "SMode" : null)}.xml";
        }

        private void OnFilterDataSourceChanged()
        {
            _updateEvent.Set();
        }

        private void OnSessionChangeEvent(object sender, SessionChangeEventArgs e)
        {
            switch (e.Trigger)
            {
                case SessionChangeTrigger.Unlock:
                case SessionChangeTrigger.Login:
                    {
                        // Runs on the thread pool, so the session handler returns at once. Other
                        // triggers are ignored.
                        Task.Run(async () =>
                        {
                            // Waits 500 ms before waking the updater, then 5 s more before
                            // activating AutoUpdate.
                            await Task.Delay(500);
                            //Let VantageConfigService know smb/segment loaded when session changed events occurr
                            _updateEvent.Set();

                            //Activate AutoUpdate after the autologin flow finished
                            await Task.Delay(5000);
                            UpdateManager.Activate();
                        });
                        break;
                    }
            }
        }

        private void LoadConfig()
        {
            try
            {
                var text = File.ReadAllText(CacheConfigLocation);
                var cache = Serialization<VantageConfigCache>.FromJson(text);
                // An untrusted cached XML throws here, so none of the cached values are applied
                // and the in-memory state stays as it was.
                if (!CvHelper.IsXmlStringTrusted(cache.Cache, out var debuginfo))
                    throw new Exception(debuginfo);

                LogUtil.Logger.Info($"Loading config into memory: {text}");
                _cache = cache;
                _lastETag = _cache.ETag;
                // A null section in the file keeps the current dictionary instead of clearing it.
                _frontComponents = _cache.MicroFrontEnd ?? _frontComponents;
                _settings = _cache.Settings ?? _settings;
                _feature = _cache.Feature ?? _feature;
                _subscriptionChoices = _cache.Subscription ?? _subscriptionChoices;

                var subscription = GenerateSubscription(VantageConfig.FromXml(_cache.Cache));
                var newContract = subscription?.ToXml();
                var currentContract = Subscription?.ToXml();
                // Subscriptions are compared by their XML form. UpdateManager is activated only
                // when the result differs, including the first load when Subscription is null.
                if (newContract != currentContract)
                {
                    Subscription = subscription;
                    UpdateManager.Activate();
                }

                FrontComponents = _frontComponents;
                Settings = _settings;
                // Only the keys whose value is true become Features. For example, {A:true,
                // B:false} gives ["A"].
                Features = _feature.Where(it => it.Value).Select(it => it.Key).ToList();
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Warn("failed to load Config: " + ex.Message);
            }
        }

        private VantageSubscription GenerateSubscription(VantageConfig vantageCfg)
        {
            var res = new VantageSubscription();
            var map = vantageCfg.GetSubscription();
            // The entry "Evritra Vantage Service" selects the service version. Every other entry
            // becomes an add-in lookup by name and version.
            if (_subscriptionChoices.TryGetValue("Evritra Vantage Service", out var version))
            {
                res.Service = map.GetService(version);
            }

            res.Addins = _subscriptionChoices
                .Where(it => it.Key != "Evritra Vantage Service")
                .Select(it => map.GetAddin(it.Key, it.Value))
                .ToArray();
            return res;
        }

        private void UpdateThread()
        {
            while (!_exit)
            {
                // Update returns how long to wait. WaitOne returns early when _updateEvent is set,
                // so a signal triggers the next update right away.
                _updateEvent.WaitOne(Update());
            }
        }

        private int Update()
        {
            try
            {
                // Impersonation is only tested here and is disposed before the download. If it
                // fails, the next attempt is made in ten minutes.
                using (var impersonate = new ImpersonateHelper())
                {
                    if (!impersonate.SuccefullyImpersonated)
                    {
                        LogUtil.Logger.Info("Not time to update the config since cannot impersonate succefully");
                        return TenMinutes;
                    }
                }

                var etag = _lastETag;
                // GetXmlString may update etag through ref. A null result falls back to the cached
                // XML, so the roll recomputation still runs on the last known content.
                var content = HttpHelper.GetXmlString(GetConfigUrl(), ref etag) ?? _cache?.Cache;
                var newConfig = VantageConfig.FromXml(content);
                // The previous XML is parsed again so each section can be compared against its old
                // version.
                var oldConfig = _cache?.Cache != null ? VantageConfig.FromXml(_cache.Cache) : null;
                // Each section update catches its own exceptions, so one failing section does not
                // stop the others or the save.
                UpdateSubscription(newConfig, oldConfig);
                UpdateMicroFrontend(newConfig, oldConfig);
                UpdateSettings(newConfig, oldConfig);
                UpdateFeatureToggle(newConfig, oldConfig);
                // Set before Save so that the new ETag is written into the cache file.
                _lastETag = etag;
                //Save new config to local cache, and refresh memory cache
                Save(content);
                MetricsAgent.LogGenericAction("UpdateConfiguration");
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Warn(ex.Message);
            }

            // Returned after both success and exceptions, so a failed fetch waits the full eight
            // hours unless signalled.
            return EightHours;
        }

        private void Save(string latestContent)
        {
            var cache = new VantageConfigCache
            {
                Cache = latestContent,
                Subscription = _subscriptionChoices,
                Feature = _feature,
                MicroFrontEnd = _frontComponents,
                Settings = _settings,
                ETag = _lastETag,
            };

            var parentFolder = new FileInfo(CacheConfigLocation).Directory;
            // The file is written only when the secure folder can be created. LoadConfig then runs
            // either way and re-reads whatever file is on disk.
            if (parentFolder != null && SystemSecureFolder.CreateFolder(parentFolder.FullName))
            {
                File.WriteAllText(CacheConfigLocation, cache.ToIntentedJson());
            }

            //Refresh Memcache
            LoadConfig();
        }

        /// <summary>
        /// Passes the new front-end section, the previous one and the shared dictionary to
        /// UpdateRoll. Exceptions are logged and the dictionary keeps its current contents.
        /// </summary>
        private void UpdateMicroFrontend(VantageConfig newConfig, VantageConfig oldConfig)
        {
            try
            {
                var frontEnd = newConfig.GetFrontEnd();
                var oldFrontEnd = oldConfig.GetFrontEnd();
                frontEnd.UpdateRoll(oldFrontEnd, _frontComponents);
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Warn(ex.Message);
            }
        }

        /// <summary>
        /// Same pattern as UpdateMicroFrontend, applied to the settings section and _settings.
        /// </summary>
        private void UpdateSettings(VantageConfig newConfig, VantageConfig oldConfig)
        {
            try
            {
                var back = newConfig.GetSettings();
                var oldBack = oldConfig.GetSettings();
                back.UpdateRoll(oldBack, _settings);
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Warn(ex.Message);
            }
        }

        /// <summary>
        /// Same pattern, applied to feature toggles. The bool values in _feature later decide which
        /// names appear in Features.
        /// </summary>
        private void UpdateFeatureToggle(VantageConfig newConfig, VantageConfig oldConfig)
        {
            try
            {
                var feature = newConfig.GetFeatures();
                var oldFeature = oldConfig.GetFeatures();
                feature.UpdateRoll(oldFeature, _feature);
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Warn(ex.Message);
            }
        }

        /// <summary>
        /// Same pattern, applied to the subscription section and _subscriptionChoices.
        /// GenerateSubscription later reads these choices.
        /// </summary>
        private void UpdateSubscription(VantageConfig newConfig, VantageConfig oldConfig)
        {
            try
            {
                var subscription = newConfig.GetSubscription();
                var oldSubscription = oldConfig.GetSubscription();
                subscription.UpdateRoll(oldSubscription, _subscriptionChoices);
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Warn(ex.Message);
            }
        }
    }
}
