/*
 * Defines the shared update pipeline. Subclasses decide whether an update is needed, then
 * download, extract and record state, and DoUpdate chains those steps. It also supplies ExtractCab
 * and CopyDirectory, which subclasses use to unpack a trusted cab into a fresh folder and to copy
 * directory trees. Both helpers catch exceptions, log them and return false.
 */
using Evritra.Vantage.Utilities.CVHelper.Validation;
using Evritra.VantageService.Utilities;
using Evritra.VantageService.Utilities.FileSystemUtil;
using Evritra.VantageService.Utilities.CabUtil;
using System;
using System.IO;

namespace Evritra.VantageService.AutoUpdate.Updater
{

    abstract class ComponentUpdaterBase
    {
        protected readonly static string UpdateTempFolder = VantageConfigUtil.ServiceConfigRoot + "\\Update\\";

        public abstract string Name { get; }

        /// <returns>if NeedUpdate</returns>
        public abstract bool NeedUpdate();

        /// <returns>if successfully download files</returns>
        protected abstract bool DownloadPackages();

        /// <returns>if successfully extracted files</returns>
        protected abstract bool ExtractPackages(out string installationPath);
        /// <returns>if successfully generate Maintain Records</returns>
        protected abstract bool GenerateMaintainRecords();

        protected abstract bool UpdateMaintainRecord(string state);

        protected abstract void CleanupPreviousUpdates(bool allMatches);

        /// <summary>
        /// The steps are joined with short-circuit &amp;&amp;, so a failed download skips
        /// extraction and leaves installationPath null. NeedUpdate is not consulted here.
        /// </summary>
        public bool DoUpdate(out string installationPath)
        {
            installationPath = null;
            return DownloadPackages()
                && ExtractPackages(out installationPath)
                && GenerateMaintainRecords();
        }

        /// <summary>
        /// Rejects a cab that fails the trust check before touching the destination. It then wipes
        /// and recreates the destination so no files from an earlier extraction remain, and returns
        /// the result of Cab.UnPack.
        /// </summary>
        protected static bool ExtractCab(string sourcePath, string destinationPath)
        {
            try
            {
                if (!CvHelper.IsAssemblyTrusted(sourcePath, out var debugInfo)) { LogUtil.Logger.Debug(debugInfo); return false; }
                try
                {
                    // Errors here are ignored, for example when the folder does not exist yet.
                    Directory.Delete(destinationPath, true);
                }
                catch
                { }
                SystemSecureFolder.CreateFolder(destinationPath);
                using (Cab cab = new Cab(sourcePath))
                {
                    return cab.UnPack(destinationPath);
                }
            }
            catch (Exception e)
            {
                LogUtil.Logger.Warn("Faile to extract package from the " + sourcePath + " to " + destinationPath + ":" + e.Message);
            }
            return false;
        }

        /// <summary>
        /// Copies the top-level files with overwrite, then, if copySubDirs is set, recurses into
        /// each subfolder and stops at the first one that fails. A missing source returns false.
        /// Example: for source Tmp with a Bin subfolder, Tmp's files are copied first, then the
        /// method calls itself for Tmp\Bin into dest\Bin.
        /// </summary>
        protected static bool CopyDirectory(string sourceDirName, string destDirName, bool copySubDirs)
        {
            try
            {
                DirectoryInfo dir = new DirectoryInfo(sourceDirName);

                if (!dir.Exists)
                {
                    return false;
                }

                DirectoryInfo[] dirs = dir.GetDirectories();
                if (!Directory.Exists(destDirName))
                {
                    SystemSecureFolder.CreateFolder(destDirName);
                }

                FileInfo[] files = dir.GetFiles();
                foreach (FileInfo file in files)
                {

                    string temppath = Path.Combine(destDirName, file.Name);
                    file.CopyTo(temppath, true);
                }

                if (!copySubDirs)
                {
                    return true;
                }

                foreach (DirectoryInfo subdir in dirs)
                {
                    string temppath = Path.Combine(destDirName, subdir.Name);
                    if (!CopyDirectory(subdir.FullName, temppath, true)) return false;
                }
                return true;
            }
            catch (Exception e)
            {
                LogUtil.Logger.Warn("Exception while Directory Copy " + e.Message);
            }


            return false;
        }
    }
}
