/*
 * JSON file record pairing the downloaded cert hash XML and its ETag data with the local time it
 * was cached.
 */
using Evritra.VantageService.Utilities.Addin;
using Evritra.VantageService.Utilities.SerializeUtil;
using System;

namespace Evritra.VantageService.ContractHandler.Certhash
{
    public class CacheHashInfo : Serialization<CacheHashInfo>
    {
        public WebResourceCache Cache { get; set; }
        public DateTime CacheTime { get; set; }
    }
}
