/*
 * Supplies the cert hash list from three tiers: a static in-memory copy, a signed local JSON cache
 * file, and an online download. Each read of the cache file and each download is checked with the
 * XML trust validator, and a cache file that fails any check is deleted. A background refresh
 * downloads again when the file is more than a day old.
 */
using Evritra.Vantage.Utilities.CVHelper.Validation;
using Evritra.VantageService.Configurations;
using Evritra.VantageService.Utilities;
using Evritra.VantageService.Utilities.Addin;
using Evritra.VantageService.Utilities.LogUtil;
using Evritra.VantageService.Utilities.SerializeUtil;
using System;
using System.IO;
using System.Threading.Tasks;

namespace Evritra.VantageService.ContractHandler.Certhash
{
    /// <summary>
    /// Default helper, providing the cache file path, the HTTP download and the trust check.
    /// </summary>
    internal class CertHashConfigUtil : ICertHashConfigUtil
    {
        public string CacheFilePath => VantageConfigUtil.ServiceConfigRoot + "\\CertHash.xml";
        /// <summary>
        /// updateTime is not used by this implementation and comes back unchanged.
        /// </summary>
        public string GetXmlStringOnline(string url, ref string etag, ref string updateTime)
        {
            return HttpHelper.GetXmlString(url,ref etag);
        }

        public bool IsXmlValidated(string xml,out string debuginfo)
        {
            return CvHelper.IsXmlStringTrusted(xml, out debuginfo);
        }
    }

    /// <summary>
    /// The constructor accepts any ICertHashConfigUtil and defaults to CertHashConfigUtil.
    /// </summary>
    internal class CerthashConfig
    {
        /// <summary>
        /// Static, so it is shared by every instance, including the new one CerthashResponder
        /// creates for each request.
        /// </summary>
        private static VantageCertHash _memCache;
        ICertHashConfigUtil _util;
        public CerthashConfig(ICertHashConfigUtil util = null)
        {
            _util = util ?? new CertHashConfigUtil();
        }

        public VantageCertHash GetCertHash()
        {
            // Fire-and-forget: this call does not wait for the refresh, which only replaces
            // _memCache for later calls. No refresh happens when the file is missing or invalid.
            Task.Run(() =>
           {
               var Cacheinfo = ReadCacheFile();

               //refresh the cache when more than a day has passed
               if (Cacheinfo != null && (DateTime.Now - Cacheinfo.CacheTime).TotalDays > 1)
                   FetchFromOnline();
           });


            // Falls through in order: memory, then file, then network. Null is returned only when
            // all three give nothing.
            var res = _memCache ?? FetchFromFileCache();

            return res ?? FetchFromOnline();
        }

        public void ClearMemCache() => _memCache = null;

        /// <summary>
        /// Sets _memCache as a side effect, so later GetCertHash calls skip the file.
        /// </summary>
        public VantageCertHash FetchFromFileCache()
        {
            CacheHashInfo cache = ReadCacheFile();
            if (cache != null)
            {
                _memCache = VantageCertHash.FromXml(cache.Cache.CacheResource);
                return _memCache;
            }
            return null;
        }

        /// <summary>
        /// A null download leaves _memCache unchanged.
        /// </summary>
        public VantageCertHash FetchFromOnline()
        {
            var cacheHashInfo = DownloadHashXmlOnline();
            if (cacheHashInfo != null)
            {
                _memCache = VantageCertHash.FromXml(cacheHashInfo);
                return _memCache;
            }
            return null;
        }

        public string DownloadHashXmlOnline()
        {
            string res = null;

            try
            {
                var url = CloudLinks.VantageCertHash;
                var cachedInfo = ReadCacheFile();
                // The stored ETag and update time are sent, so an unchanged resource can be
                // answered without a new body.
                var etag = cachedInfo?.Cache.LastEtag;
                var updateTime = cachedInfo?.Cache.LastUpdateTime;
                var downloaded = _util.GetXmlStringOnline(url, ref etag, ref updateTime);
                // A failed trust check throws into the catch below. Null is then returned and
                // nothing is written to the file.
                if (downloaded != null)
                    ValidateSignature(downloaded);
                res = downloaded;
                // The ETag written here is the value updated through ref by the download call.
                if (res != null)
                {
                    var cacheContent = new CacheHashInfo
                    {
                        Cache = new WebResourceCache
                        {
                            LastEtag = etag,
                            LastUpdateTime = updateTime,
                            CacheResource = res
                        },
                        CacheTime = DateTime.Now
                    };

                    var content = cacheContent.ToIntentedJson();
                    File.WriteAllText(_util.CacheFilePath, content);
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Warn("failed:" + _util.CacheFilePath + ":" + ex.Message);
            }
            return res;
        }

        /// <summary>
        /// Returns null on any failure, such as a missing file, bad JSON or an untrusted XML.
        /// </summary>
        private CacheHashInfo ReadCacheFile()
        {
            try
            {
                var content = File.ReadAllText(_util.CacheFilePath);
                CacheHashInfo cache = CacheHashInfo.FromJson(content);
                ValidateSignature(cache?.Cache.CacheResource);

                return cache;
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Warn("Excpetion while fetching hashes from LocalCache, " + ex.Message);
                // File.Delete does not throw for a missing file, and any other error is swallowed,
                // so reading never fails outward.
                DeleteFile(_util.CacheFilePath);
            }
            return null;
        }

        private void DeleteFile(string file)
        {
            try
            {
                File.Delete(file);
            }
            catch { }
        }

        /// <summary>
        /// A null xmlContent is passed on to the validator as it is.
        /// </summary>
        private void ValidateSignature(string xmlContent)
        {
            string debuginfo;
            if (!_util.IsXmlValidated(xmlContent,out debuginfo))
            {
                throw new Exception("Cached file is not trusted, " + debuginfo);
            }
        }
    }
}
