/*
 * Derives a preload version label from a password-protected archive in the Windows folder.
 * GetPreloadVersion extracts every file of MFGSTAT.zip into a MFGSTAT folder under the temp path,
 * then scans AOD.DAT line by line for a hyphen-digits-Q-hyphen token. It keeps the largest token
 * and reformats it. Initialize stores the result once and PreloadVersion returns it; a missing
 * file or any failure gives an empty string.
 */
using Logging;
using SharpCompress.Archives;
using SharpCompress.Common;
using SharpCompress.Readers;
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace DataCollection.DataItems.Sku_sw
{
    public class PreloadVersionData : DataBase
    {
        public static PreloadVersionData Instance { get; } = new PreloadVersionData();

        private PreloadVersionData()
        {
        }

        public override void Initialize()
        {
            Logger.Log(Logger.LogSeverity.Information, "Initialize begin");
            try
            {
                base.Initialize();

                _report_preload_version = GetPreloadVersion();
            }
            catch(Exception ex)
            {
                Logger.Log(Logger.LogSeverity.Error, "Initialize has exception: " + ex.Message);
            }
            Logger.Log(Logger.LogSeverity.Information, "Initialize end");
        }
        public override void Finialize()
        {
            Logger.Log(Logger.LogSeverity.Information, "Finialize begin");
            try
            {
                base.Finialize();
            }
            catch(Exception ex)
            {
                Logger.Log(Logger.LogSeverity.Error, "Finialize has exception: " + ex.Message);
            }
            Logger.Log(Logger.LogSeverity.Information, "Finialize end");
        }
        public string PreloadVersion
        {
            get
            {
                return _report_preload_version;
            }
        }

        private string GetPreloadVersion()
        {
            Logger.Log(Logger.LogSeverity.Information, "GetPreloadVersion begin");
            string preloadVersion = string.Empty;

            try
            {
                string mfgCountStatusZipFilePath = Environment.GetFolderPath(Environment.SpecialFolder.Windows) + Path.DirectorySeparatorChar + "MFGSTAT.zip";
                if (!File.Exists(mfgCountStatusZipFilePath))
                {
                    Logger.Log(Logger.LogSeverity.Warning, "GetPreloadVersion, MFGSTAT.zip is missing");
                    return string.Empty;
                }

                // Path.GetTempPath ends with a separator, so plain concatenation gives a folder
                // directly under temp. The same folder is reused on every run.
                string extactFolder = Path.GetTempPath() + "MFGSTAT";
                if (!Directory.Exists(extactFolder))
                {
                    Directory.CreateDirectory(extactFolder);
                }
                Logger.Log(Logger.LogSeverity.Warning, "GetPreloadVersion, unzip folder:" + extactFolder);

                // Entry names are read as UTF-8, and a password is set on the options so that the
                // protected entries can be read during extraction.
                ReaderOptions ro = new ReaderOptions();
                ro.ArchiveEncoding.Default = Encoding.GetEncoding("utf-8");
                ro.Password = "<ARCHIVE_PASSWORD>";
                var archive = ArchiveFactory.Open(mfgCountStatusZipFilePath, ro);
                // Directory entries are skipped. ExtractFullPath recreates the archive's
                // subfolders under the extract folder, and Overwrite replaces files left from an
                // earlier run.
                foreach (var entry in archive.Entries)
                {
                    if (!entry.IsDirectory)
                    {
                        entry.WriteToDirectory(extactFolder, new ExtractionOptions()
                        {
                            ExtractFullPath = true,
                            Overwrite = true
                        });
                    }
                }

                // Only an AOD.DAT at the top level of the extract folder is used. Because
                // ExtractFullPath keeps subfolders, a copy stored inside an archive subfolder
                // would not be found here.
                string aodDataFilePath = extactFolder + Path.DirectorySeparatorChar + "AOD.DAT";
                if(!File.Exists(aodDataFilePath))
                {
                    Logger.Log(Logger.LogSeverity.Warning, "GetPreloadVersion, AOD.DAT is missing");
                    return string.Empty;
                }

                string versionStr = string.Empty;
                // The pattern needs a hyphen, one or more digits, a Q and a hyphen; IgnoreCase
                // also accepts a lowercase q. Trimming the hyphens turns -193Q- into 193Q.
                string regex = @"-[0-9]+Q-";
                char[] charsToTrim = new char[] { '-' };
                using (StreamReader reader = new StreamReader(aodDataFilePath))
                {
                    string lineStr;
                    while ((lineStr = reader.ReadLine()) != null)
                    {
                        System.Text.RegularExpressions.Match m = System.Text.RegularExpressions.Regex.Match(lineStr, regex, RegexOptions.IgnoreCase);
                        if (m.Success)
                        {
                            string tempVersion = m.Value.Trim(charsToTrim);
                            // Keeps the largest token by string comparison. For example, if one
                            // line holds 193Q and a later line holds 201Q, 201Q replaces 193Q.
                            if (string.Compare(tempVersion, versionStr) > 0) //版本号最大值
                            {
                                versionStr = tempVersion;
                            }
                        }
                    }
                }

                // From 201Q this builds CY20Q1: the first two characters, then Q, then the third
                // character. If no line matched, versionStr is empty, Substring throws, and the
                // catch leaves the result empty.
                preloadVersion = "CY" + versionStr.Substring(0, 2) + "Q" + versionStr.Substring(2, 1); //格式调整
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LogSeverity.Error, "GetPreloadVersion has exception: " + ex.Message);
            }
            Logger.Log(Logger.LogSeverity.Information, "GetPreloadVersion end, preloadVersion: " + preloadVersion);
            return preloadVersion;
        }

        private string _report_preload_version = string.Empty;
    }

}
