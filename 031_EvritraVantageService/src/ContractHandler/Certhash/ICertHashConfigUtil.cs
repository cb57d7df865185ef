/*
 * Contract for fetching XML online with ref etag and update-time values, validating XML, and
 * exposing a cache path.
 */
namespace Evritra.VantageService.ContractHandler.Certhash
{
    public interface ICertHashConfigUtil
    {
        string CacheFilePath { get; }

        string GetXmlStringOnline(string url, ref string etag, ref string updateTime);

        bool IsXmlValidated(string xml, out string debuginfo);
    }
}
