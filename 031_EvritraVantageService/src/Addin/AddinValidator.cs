/*
 * Decides whether an extracted addin folder is intact. Unless the validation bypass is on, the
 * folder's PackageMetaData.xml must pass the XML trust check, and every assembly it lists must
 * match its recorded hash.
 */
using Evritra.Vantage.Utilities.CVHelper.Validation;
using Evritra.VantageService.AutoUpdate.Updater;
using Evritra.VantageService.Utilities;
using Evritra.VantageService.Utilities.SerializeUtil;
using System;
using System.IO;

namespace Evritra.VantageService.Addin
{
    public static class AddinValidator
    {
        public static bool ValidateAddin(string destinationPath)
        {
            try
            {
                if (CvHelper.ShouldBypassCv())
                {
                    return true;
                }

                var xml = File.ReadAllText(destinationPath + "\\PackageMetaData.xml");
                if (!CvHelper.IsXmlStringTrusted(xml, out var debugInfo)) { LogUtil.Logger.Warn("packageMetadata not trusted, " + destinationPath + "\\PackageMetaData.xml, " + debugInfo); return false; }
                var packageMetadata = Serialization<PackageMetadata>.FromXml(xml);
                var result = true;
                // Every listed file is checked even after a mismatch, so each bad file is logged.
                // An empty list validates, while a null list throws and ends in false.
                foreach (var assembly in packageMetadata.Assemblies)
                {
                    var filePath = destinationPath + "\\" + assembly.Name;
                    if (!CvHelper.CheckFileHash(filePath, assembly.Hash))
                    {
                        LogUtil.Logger.Warn($"File crupted :{filePath}");
                        result = false;
                    }
                }
                return result;
            }
            catch (Exception e)
            {
                // A missing metadata file or XML that cannot be deserialized also ends here, and
                // the method returns false.
                LogUtil.Logger.Warn("exception during ValidateAddin " + e.Message);
            }
            return false;
        }
    }
}
