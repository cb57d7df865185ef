using System.Collections.Generic;
using Evritra.VantageService.Utilities.SerializeUtil;

namespace Evritra.VantageService.ConfigService.Entity
{
    /// <summary>
    /// Second level CACHE.
    /// That is, when service starts up, we don't have to assemble addin and service subscription from the original configuration XInclude again.
    ///
    /// This cache also added extra info - ETag for HTTP based the content delta check.
    ///
    /// String typed info( Subscription/MicroFrontEnd/Settings) will be used as sources when assembling config for those additional info provider.
    /// </summary>
    
    public class VantageConfigCache : Serialization<VantageConfigCache>
    {
        /// <summary>
        /// Key: Component Name, Value: Version
        /// </summary>
        public Dictionary<string, string> Subscription { get; set; }

        /// <summary>
        /// Key: Component Name, Value: Inner Value (hasSignIn/usePacCache)
        /// </summary>
        public Dictionary<string, string> MicroFrontEnd { get; set; }

        /// <summary>
        /// Key: Component Name, Value: Bool Value ("true"/"false")
        /// </summary>
        public Dictionary<string, bool> Feature { get; set; }

        /// <summary>
        /// Key: Setting Name, Value: Inner Value (showPremiumOffice/useInAppLink/showWarranty/showDriverButton)
        /// </summary>
        public Dictionary<string, string> Settings { get; set; }

        /// <summary>
        /// Sent back on the next request so an unchanged server config is not downloaded again.
        /// </summary>
        public string ETag { get; set; }

        /// <summary>
        /// Store the result from HTTP GET (XInclude not assembled yet)
        /// </summary>
        public string Cache { get; set; }
    }
}
