/*
 * Updates the service itself. One installer file, named by the component's File, is downloaded
 * from <base>/svc/ into the update temp folder. It is unpacked into a scratch folder under the
 * configuration root and copied into a per-version subfolder of the service's Program Files (x86)
 * folder. NeedUpdate compares the subscribed version with the running service's version and
 * removes stale installers. The state hooks write nothing and report success.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Evritra.VantageService.Utilities;
using Evritra.VantageService.Utilities.Addin;
using Evritra.VantageService.Utilities.FileSystemUtil;

namespace Evritra.VantageService.AutoUpdate.Updater
{
    class ServiceComponentUpdater : ComponentUpdaterBase
    {
        private static readonly string ServiceInstallationPath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86) + "\\Evritra\\VantageService\\";

        private readonly UpdateComponent _updateComponentInfo;
        /// <summary>
        /// Matches names ending in four digit-dot groups followed by exe or cab, such as
        /// Setup.3.2.1.0.exe; case is ignored where the pattern is used.
        /// </summary>
        private const string ServiceInstallerNameRegex = @".+(\d+\.){4}((exe)|(cab))";

        private readonly string _svcInstallerUrl;
        private readonly string _svcInstallerSavePath;
        private readonly string _svcInstallerHash;

        public ServiceComponentUpdater(UpdateComponent updateComponentInfo, string packagesUrlBase)
        {
            _updateComponentInfo = updateComponentInfo;
            _svcInstallerUrl = packagesUrlBase + @"/svc/" + updateComponentInfo.File;
            _svcInstallerSavePath = UpdateTempFolder + "\\" + updateComponentInfo.File;
            _svcInstallerHash = updateComponentInfo.Hash;
        }

        public override string Name => _updateComponentInfo.Name;

        public override bool NeedUpdate()
        {
            var targetVersion = new Version(_updateComponentInfo.Version);
            var currentVersion = new Version(VentageSvcVersionDetector.GetVantageSvcVersion());
            LogUtil.Logger.Trace(
                $"TargetVersion:{targetVersion}, CurrentVersion:{currentVersion}");
            CleanupPreviousUpdates(targetVersion <= currentVersion);
            return targetVersion > currentVersion;
        }

        protected override bool DownloadPackages()
        {
            UpdateMaintainRecord("downloading");
            return HttpHelper.Download(_svcInstallerUrl, _svcInstallerSavePath, _svcInstallerHash);
        }

        /// <summary>
        /// An exception inside the try is logged, installationPath is reset to null and the
        /// method returns false.
        /// </summary>
        protected override bool ExtractPackages(out string installationPath)
        {
            installationPath = null;
            UpdateMaintainRecord("extracting");
            // Unpacking goes to a scratch folder first, and ExtractCab checks the cab's trust and
            // clears that folder before unpacking.
            var dstPath = VantageConfigUtil.ConfigurationRoot + "\\Update\\Svc\\Tmp\\" + _updateComponentInfo.Version;
            try
            {
                // These early returns skip the scratch-folder delete below. Once installationPath
                // is assigned, a false return leaves the path set.
                if (!ExtractCab(_svcInstallerSavePath, dstPath)) return false;
                installationPath = ServiceInstallationPath + "\\" + _updateComponentInfo.Version;
                //Systemfolder.createFoler- apply right permission to folder- 
                if (!SystemSecureFolder.CreateFolder(installationPath)) return false;
                if (!CopyDirectory(dstPath, installationPath, true)) return false;
            }
            catch (Exception e)
            {
                LogUtil.Logger.Warn("Exception during Extracting svc:" + e.Message);
                installationPath = null;
            }

            try
            {
                // The scratch folder is removed after a successful copy or a caught exception; a
                // failed delete is only logged.
                Directory.Delete(dstPath, true);
            }
            catch (Exception e)
            {
                LogUtil.Logger.Debug(e.Message);
            }

            // Success is signalled by a non-null path, so the reset in the catch turns an
            // exception into false.
            return installationPath != null;
        }

        protected override bool GenerateMaintainRecords()
        {
            UpdateMaintainRecord("ready");
            return true;
        }

        protected override bool UpdateMaintainRecord(string state)
        {
            return true;
        }

        protected override void CleanupPreviousUpdates(bool allMatches)
        {
            try
            {
                var dirInfo = new DirectoryInfo(UpdateTempFolder);
                var files = dirInfo.GetFiles("*.exe", SearchOption.TopDirectoryOnly).ToList();
                files.AddRange(dirInfo.GetFiles("*.cab", SearchOption.TopDirectoryOnly));

                foreach (var file in files)
                {
                    if (Regex.IsMatch(file.Name, ServiceInstallerNameRegex, RegexOptions.IgnoreCase))
                    {
                        // All matching installers are removed when allMatches is true; otherwise
                        // only those whose names lack the target version string.
                        if (allMatches || !file.Name.Contains(_updateComponentInfo.Version))
                        {
                            File.Delete(file.FullName);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                LogUtil.Logger.Debug("Exception while cleanup " + e.Message);
            }
        }
    }
}
