/*
 * Holds a list of strings under the JSON key "addins"; the list starts empty rather than null.
 */
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Evritra.VantageService.AutoUpdate.Updater
{
    public class FilteredAddinParaJson : Serialization<FilteredAddinParaJson>
    {
        public FilteredAddinParaJson()
        {
            Addins = new List<string>();
        }

        [JsonProperty("addins")]
        public IList<string> Addins { get; set; }
    }
}
