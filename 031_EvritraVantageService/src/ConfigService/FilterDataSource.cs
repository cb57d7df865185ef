/*
 * Singleton that exposes the device data used for filtering: hypothesis groups, self-select role,
 * segment, custom tags and UPE tags. It subscribes to self-select changes when constructed, stores
 * the latest configuration, and raises OnDataSourceChanged so listeners such as the config service
 * can recompute their choices.
 */
using System;
using System.Collections.Generic;
using Evritra.VantageService.ContractHandler.CustomerInfo.SelfSelect;
using Evritra.VantageService.ContractHandler.DeviceFilter.Hypothesis;
using Evritra.VantageService.ContractHandler.DeviceFilter.Upe;
using Evritra.VantageService.ContractHandler.EventPump;
using Evritra.VantageService.Utilities.Jsonlogic.Model;

namespace Evritra.VantageService.ConfigService
{
    internal class FilterDataSource : DefaultFilterData
    {
        /// <summary>
        /// Created eagerly, so the self-select subscription in the constructor exists from the
        /// first time the class is touched.
        /// </summary>
        private static readonly FilterDataSource Instance = new FilterDataSource();

        private readonly IUpeAgent _upeAgent;
        private SelfSelectConfig _selfSelectConfig;

        private FilterDataSource()
        {
            _upeAgent = UpeAgent.Instance;
            InServiceEventAgent.Instance.SelfSelectChangeEvent += OnSelfSelectChangeEvent;
        }

        public static FilterDataSource GetInstance()
        {
            return Instance;
        }

        public event Action OnDataSourceChanged;

        /// <summary>
        /// Calls HypothesisManager.Load on every read rather than caching the result.
        /// </summary>
        public Dictionary<string, string> HypothesisGroups => HypothesisManager.Load();

        /// <summary>
        /// SmbRole, Segment and CustomTags stay null until the first SelfSelectChangeEvent arrives.
        /// </summary>
        public string SmbRole => _selfSelectConfig?.SmbRole;

        public string Segment => _selfSelectConfig?.Segment;

        /// <summary>
        /// Example: "a,b" becomes ["a", "b"]; no trimming is done, so "a, b" yields "a" and " b".
        /// </summary>
        public string[] CustomTags => _selfSelectConfig?.CustomTags?.Split(',');

        public string[] UpeTags => _upeAgent.Tags;

        private void OnSelfSelectChangeEvent(object sender, SelfSelectConfig config)
        {
            _selfSelectConfig = config;
            // The new config is stored before listeners are told, so they read the updated values.
            OnDataSourceChanged?.Invoke();
        }
    }
}
