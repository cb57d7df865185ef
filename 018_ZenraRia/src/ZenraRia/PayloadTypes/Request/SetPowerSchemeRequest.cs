/*
 * Request carrying the power scheme GUID to activate, deserialized from the command payload.
 */
using System;
using Newtonsoft.Json;

// ReSharper disable RedundantDefaultMemberInitializer

namespace ZenraRia.PayloadTypes.Request
{
    using Evritra.VantageService.Utilities.SerializeUtil;

    public class SetPowerSchemeRequest : Serialization<SetPowerSchemeRequest>
    {
        public SetPowerSchemeRequest()
        {
            // Defaults to the string form of an empty Guid, so a payload that omits the field
            // still yields a non-null value.
            this.ActivePowerSchemeGuid = default(Guid).ToString();
        }

        /// <summary>
        /// Default PowerScheme
        /// </summary>
        [JsonProperty("ActivePowerSchemeGuid")]
        public string ActivePowerSchemeGuid { get; set; }
    }
}
