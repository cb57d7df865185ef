/*
 * Keeps one subscribed addin installed under the addin root, one folder per version, with the
 * manifest copied beside the version folders. NeedUpdate compares that manifest's hash, validates
 * the version folder and trims the staging folder. The base DoUpdate then downloads the manifest
 * and cab into Update\Addins\<name>, unpacks the cab into the version folder, validates it and
 * copies the manifest into place. Each step writes a state word to a State file in the staging
 * folder. Download and extraction both skip their work when the version folder already validates.
 */
using Evritra.VantageService.Utilities.Addin;
using Evritra.VantageService.Utilities;
using Evritra.VantageService.Addin;
using System;
using System.IO;
using System.Text.RegularExpressions;
using Evritra.Vantage.Utilities.CVHelper.Validation;

namespace Evritra.VantageService.AutoUpdate.Updater
{
    class AddinComponentUpdater : ComponentUpdaterBase
    {
        private readonly UpdateComponent _updateComponentInfo;
        /// <summary>
        /// Matches cab names such as FooAddin.1.2.3.4.cab, with four dotted numbers before .cab.
        /// CleanupPreviousUpdates deletes the matches whose names do not contain the current
        /// version.
        /// </summary>
        private const string AddinCabRegex = @".+Addin\.\d+\.\d+\.\d+\.\d+\.cab";

        private static readonly string AddinFolder = VantageConfigUtil.AddinRootFolder + "\\";
        private readonly string _manifestUrl;
        private readonly string _manifestSavePath;
        private readonly string _manifestHash;
        private readonly string _addinCabUrl;
        private readonly string _addinCabSavePath;
        private readonly string _addinCabHash;


        public AddinComponentUpdater(UpdateComponent updateComponentInfo, string packagesUrlBase)
        {
            _updateComponentInfo = updateComponentInfo;

            // URLs follow <base>/Addins/<name>/<version>/. Downloads are staged in the temp
            // folder's Addins\<name> folder, which UpdateMaintainRecord and CleanupPreviousUpdates
            // also use.
            _manifestUrl = packagesUrlBase + @"/Addins/" + updateComponentInfo.Name + "/" + updateComponentInfo.Version + "/AddinManifest.xml";
            _manifestSavePath = ComponentUpdaterBase.UpdateTempFolder + @"Addins\" + updateComponentInfo.Name + @"\AddinManifest.xml";
            _manifestHash = updateComponentInfo.ManifestHash;

            _addinCabUrl = packagesUrlBase + @"/Addins/" + updateComponentInfo.Name + "/" + updateComponentInfo.Version + "/" + updateComponentInfo.File;
            _addinCabSavePath = ComponentUpdaterBase.UpdateTempFolder + @"Addins\" + updateComponentInfo.Name + @"\" + updateComponentInfo.File;
            _addinCabHash = updateComponentInfo.Hash;
        }

        public override string Name => _updateComponentInfo.Name;
        public override bool NeedUpdate()
        {
            var addinManifestPath = AddinFolder + "\\" + _updateComponentInfo.Name + "\\AddinManifest.xml";
            var addinInstallPath = AddinFolder + "\\" + _updateComponentInfo.Name + "\\" + _updateComponentInfo.Version + "\\";
            // An update is needed when the installed manifest's hash differs from the subscribed
            // ManifestHash or the version folder fails AddinValidator; either check alone triggers
            // it.
            var need = !CvHelper.CheckFileHash(addinManifestPath, _updateComponentInfo.ManifestHash) || !ValidateAddin(addinInstallPath);
            // With nothing to do, the whole staging folder for this addin is removed. Otherwise
            // only cabs of other versions are deleted, so a cab already downloaded for this
            // version survives.
            CleanupPreviousUpdates(!need);
            return need;
        }

        protected override bool DownloadPackages()
        {
            UpdateMaintainRecord("downloading");
            // The manifest is always fetched because GenerateMaintainRecords later copies it from
            // the save path.
            if (!HttpHelper.Download(_manifestUrl, _manifestSavePath, _manifestHash))
            {
                LogUtil.Logger.Warn("Failed to Download AddinManifest from " + _manifestUrl);
                return false;
            }

            var addinInstallPath = AddinFolder + "\\" + _updateComponentInfo.Name + "\\" + _updateComponentInfo.Version + "\\";

            // An install that already validates needs no cab. ExtractPackages makes the same check
            // first, so it never tries to open the cab that was not downloaded.
            if (ValidateAddin(addinInstallPath)) return true;


            if (!HttpHelper.Download(_addinCabUrl, _addinCabSavePath, _addinCabHash))
            {
                LogUtil.Logger.Warn("Faled to dowanload addin from " + _addinCabSavePath);
                return false;
            };

            return true;
        }

        protected override bool ExtractPackages(out string installationPath)
        {
            UpdateMaintainRecord("extracting");
            installationPath = AddinFolder + "\\" + _updateComponentInfo.Name + "\\" + _updateComponentInfo.Version + "\\";
            if (ValidateAddin(installationPath)) return true;
            // ExtractCab clears the version folder before unpacking, so a partly valid install is
            // replaced completely.
            if (!ExtractCab(_addinCabSavePath, installationPath))
            {
                LogUtil.Logger.Warn("Failed to Extract the cab file");
                return false;
            }

            // This validation checks each unpacked file against the hashes in the cab's
            // PackageMetaData.xml.
            if (!ValidateAddin(installationPath))
            {
                LogUtil.Logger.Warn("Addins files are crupted:" + installationPath);
                return false;
            }

            // Deleting the cab is part of success. If the delete fails, the step returns false and
            // DoUpdate stops before GenerateMaintainRecords.
            try
            {
                File.Delete(_addinCabSavePath);
                return true;
            }
            catch (Exception e)
            {
                LogUtil.Logger.Debug("Failed to delete addinCab:" + e.Message);
            }

            return false;
        }

        protected override bool GenerateMaintainRecords()
        {
            // The manifest beside the version folders is what NeedUpdate checks the subscription against.
            File.Copy(_manifestSavePath, AddinFolder + "\\" + _updateComponentInfo.Name + "\\AddinManifest.xml", true);
            // The step reports success only if the "ready" state can be written.
            return UpdateMaintainRecord("ready");
        }

        /// <summary>
        /// Writes the state word (downloading, extracting or ready) to the State file, creating the
        /// folder first. Failures are logged and return false, and the download and extract steps
        /// ignore that result.
        /// </summary>
        protected override bool UpdateMaintainRecord(string state)
        {
            try
            {
                Directory.CreateDirectory(UpdateTempFolder + @"Addins\" + _updateComponentInfo.Name);
                File.WriteAllText(UpdateTempFolder + @"Addins\" + _updateComponentInfo.Name + @"\State", state);
                return true;
            }
            catch (Exception e)
            {
                LogUtil.Logger.Warn("failed to GenerateMaintainRecord " + e.Message);
            }
            return false;
        }

        protected override void CleanupPreviousUpdates(bool allMatches)
        {
            try
            {
                var path = UpdateTempFolder + @"\Addins\" + _updateComponentInfo.Name;
                var dirInfo = new DirectoryInfo(path);
                if (!dirInfo.Exists)
                {
                    return;
                }

                if (allMatches)
                {
                    dirInfo.Delete(true);
                    return;
                }

                foreach (var file in dirInfo.GetFiles("*.cab"))
                {
                    if (Regex.IsMatch(file.Name, AddinCabRegex) && !file.Name.Contains(_updateComponentInfo.Version))
                    {
                        File.Delete(file.FullName);
                    }
                }
            }
            catch (Exception e)
            {
                LogUtil.Logger.Debug("Exception while cleanup " + e.Message);
            }
        }

        private static bool ValidateAddin(string destinationPath)
        {
            return AddinValidator.ValidateAddin(destinationPath);
        }
    }
}
