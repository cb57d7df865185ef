/*
 * Installs or upgrades a Windows background service from cab files shipped inside a packaged app.
 * Install finds the app's folder and takes a machine-wide mutex. It then copies each cab into a
 * unique temp folder and verifies and expands it with expand.exe. The expanded service cab is
 * copied into a versioned folder under Program Files (x86), unless a higher service version is
 * already registered. ExtractServiceCab sets SvcInstallPath, which RunInstallerHelper then uses to
 * launch the installer helper with the temp folder. Progress goes out through ReportProgress, and
 * ISetupUtil isolates the package, process and folder operations.
 */
#region

using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.ServiceProcess;
using System.Text.RegularExpressions;
using System.Text;
using System.Threading;
using Windows.Management.Deployment;
using Windows.Storage;
using Evritra.Vantage.Utilities.CVHelper;
using Evritra.Vantage.Utilities.CVHelper.Validation;
using Evritra.VantageService.InstallerHelper.Utilities;
using Evritra.VantageService.Utilities;
using Evritra.VantageService.Utilities.FileSystemUtil;
using Evritra.VantageService.Utilities.LogUtil;
using Microsoft.Win32;
using RegistryHive = Microsoft.Win32.RegistryHive;

#endregion

namespace Evritra.Vantage.ServiceSetup.Service
{
    public class Setup
    {
        /// <summary>
        /// This service name is used for the existence check, the registry image path lookup and
        /// the start request.
        /// </summary>
        private const string VantageServiceName = "CyroRel";
        /// <summary>
        /// A static field keeps the named mutex referenced for the life of the process after
        /// EnsureQueuedSingleton returns.
        /// </summary>
        private static Mutex _mutex = null;
        private static readonly string VantageConfigFolder = VantageConfigUtil.ServiceConfigRoot;
        /// <summary>
        /// The trailing backslash makes the prefix test in KillAllVantageProcesses match only paths
        /// inside this folder.
        /// </summary>
        private static readonly string VantageServiceInstallFolder = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86) + "\\Evritra\\VantageService\\";
        /// <summary>
        /// These are package family names; GetVantageInstalledFolder picks whichever package
        /// carries the newer embedded service cab.
        /// </summary>
        private readonly string ConsumerVantagePfn = "E046963F.EvritraCompanion_k1h2ywk1493x8";
        private readonly string CommercialVantagePfn = "E046963F.EvritraSettingsforEnterprise_k1h2ywk1493x8";
        /// <summary>
        /// Optional callback that receives a percentage (10 to 100) and a localized step text.
        /// </summary>
        public Action<int, string> ReportProgress;
        /// <summary>
        /// Folder of the service that is passed to the installer helper. ExtractServiceCab
        /// overwrites it, so the default remains only if that step never ran.
        /// </summary>
        public string SvcInstallPath = ".";
        /// <summary>
        /// Localized texts for the seven progress steps that Install reports.
        /// </summary>
        private readonly string _step1 = StringLoader.GetString("Install-Step1");
        private readonly string _step2 = StringLoader.GetString("Install-Step2");
        private readonly string _step3 = StringLoader.GetString("Install-Step3");
        private readonly string _step4 = StringLoader.GetString("Install-Step4");
        private readonly string _step5 = StringLoader.GetString("Install-Step5");
        private readonly string _step6 = StringLoader.GetString("Install-Step6");
        private readonly string _step7 = StringLoader.GetString("Install-Step7");
        private readonly ISetupUtil _setupUtil;
        /// <summary>
        /// Unique per instance: the machine-level TEMP folder plus a fresh GUID, so separate runs
        /// never share extraction folders.
        /// </summary>
        private readonly string _tmpFolder = $"{Environment.GetEnvironmentVariable("TEMP", EnvironmentVariableTarget.Machine)}\\VANTAGESETUP.{Guid.NewGuid()}";
        private readonly string _vantageServiceInstallFolder = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);

        /// <summary>
        /// Each argument is optional and null keeps the default, which lets tests swap the install
        /// root, the utility object and the temp folder.
        /// </summary>
        public Setup(string svcInstallRootFolder = null, ISetupUtil pkgManager = null, string tmpFolder = null)
        {
            _vantageServiceInstallFolder = svcInstallRootFolder ?? _vantageServiceInstallFolder;
            _setupUtil = pkgManager ?? new SetupUtil();
            _tmpFolder = tmpFolder ?? _tmpFolder;
        }

        /// <summary>
        /// Creates the global named mutex, asking for initial ownership, then waits on it until it
        /// is acquired, so only one setup process at a time gets past this point. An exception from
        /// the wait is logged and the wait is retried.
        /// </summary>
        private static void EnsureQueuedSingleton()
        {
            _mutex = new Mutex(true, @"Global\{EBEDC230-AE67-4092-A00F-B30E7E87A8A7}");
            while (true)
            {
                try
                {
                    GC.KeepAlive(_mutex);
                    if (_mutex.WaitOne()) { break; }
                }
                catch (Exception ex)
                {
                    Logger.Info(ex.Message);
                }
            }
        }

        /// <summary>
        /// Order matters. The temp folder must exist before cabs are copied into it, the service
        /// cab step must set SvcInstallPath before the helper runs, and the temp folder is removed
        /// only after the helper succeeds. A false from any step returns false at once and leaves
        /// the temp folder in place.
        /// </summary>
        public bool Install()
        {
            _setupUtil.CreateSecurityFolder(_tmpFolder);
            ReportProgress?.Invoke(10, _step1);
            var vantageInstalledFolder = GetVantageInstalledFolder();
            var imcInstallFolder = vantageInstalledFolder + "\\ImController";
            var vantageServiceInstallFolder = vantageInstalledFolder + "\\VantageService";
            ReportProgress?.Invoke(20, _step2);
            // Taken after the package is located but before any file is touched, so two setups do
            // not extract or copy at the same time.
            EnsureQueuedSingleton();
            if (!ExtractImcCab(imcInstallFolder ?? "")) { return false; }
            ReportProgress?.Invoke(30, _step3);
            if (!ExtractPluginCab(imcInstallFolder ?? "")) { return false; }
            // Runs before the service files are copied, so deletions still pending for the next
            // restart don't remove the newly installed files.
            CancelRebootDeleteForVantageService();
            ReportProgress?.Invoke(40, _step4);
            // Unlike the other extract steps, this one throws on failure instead of returning
            // false; either way the install stops before the helper runs.
            ExtractServiceCab(vantageServiceInstallFolder ?? "");
            ReportProgress?.Invoke(50, _step5);
            if (!ExtractAddinCab(vantageServiceInstallFolder ?? "")) { return false; }
            ReportProgress?.Invoke(60, _step6);
            if (!RunInstallerHelper()) { return false; }
            // Files that are still locked here are scheduled for deletion at reboot by
            // TryDeleteDirectory.
            DirectoryUtil.TryDeleteDirectory(_tmpFolder);
            ReportProgress?.Invoke(100, _step7);

            return true;
        }

        /// <summary>
        /// PendingFileRenameOperations is a multi-string of source and target paths that Windows
        /// processes at boot; a deletion has an empty target. The lambda groups entries two by two
        /// and drops any pair where either entry contains one of the two folder substrings.
        /// Example: [C:\…\VantageService\a.dll, "", C:\x.tmp, ""] forms pairs 0 and 1; pair 0 is
        /// dropped, leaving [C:\x.tmp, ""]. When the value is absent nothing is written, and any
        /// exception is only logged.
        /// </summary>
        private void CancelRebootDeleteForVantageService()
        {
            try
            {
                var sessionManagerKey = @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Control\Session Manager";
                var itemsToDelete = Registry.GetValue(sessionManagerKey, "PendingFileRenameOperations", null) as string[];
                // Entries are filtered as source/target pairs, so the pairing of the value is kept.
                var valueToSet = itemsToDelete?.Select((item, index) => new { item, pair = index / 2 })
                    .GroupBy(x => x.pair)
                    .Where(g => g.All(x => (!x.item.Contains("\\VantageService")) && (!x.item.Contains("\\Vantage"))))
                    .SelectMany(g => g.Select(x => x.item)).ToArray();

                if (valueToSet != null)
                {
                    Registry.SetValue(sessionManagerKey, "PendingFileRenameOperations", valueToSet, RegistryValueKind.MultiString);
                }
            }
            catch (Exception ex)
            {
                Logger.Warn("Exception while CancelRebootDeleteForVantageService. ErrMsg: " + ex.Message);
            }
        }

        public bool RunInstallerHelper()
        {
            // Produces, for example, /Install TmpFolder:"<temp>" InstFolder:"<service folder>"
            // InstParam: and the helper exe is launched from SvcInstallPath, so ExtractServiceCab
            // must have run first.
            string argument = "/Install " + $"TmpFolder:\"{_tmpFolder}\" " + $"InstFolder:\"{this.SvcInstallPath}\" " + "InstParam: ";
            var processInfo = new ProcessStartInfo
            {
                FileName = this.SvcInstallPath + "\\Evritra.VantageService.InstallerHelper.exe",
                Arguments = argument,
                CreateNoWindow = true,
                WindowStyle = ProcessWindowStyle.Hidden,
                UseShellExecute = false
            };
            var makeCabToolProcess = new Process
            {
                StartInfo = processInfo,
                EnableRaisingEvents = true
            };
            // With SetupUtil this call blocks until the helper exits, and it is true only for exit
            // code 0.
            return _setupUtil.StartProcess(makeCabToolProcess);
        }

        /// <summary>
        /// On ARM64 this returns true without doing anything. Otherwise it copies the first
        /// matching cab in path into the temp folder, then verifies and expands it into temp\imc.
        /// When no cab matches (ElementAt throws), or the copy or the extraction fails, the error
        /// is logged and the result is false.
        /// </summary>
        public bool ExtractImcCab(string path)
        {
            try
            {
                if (OsInfo.IsArm) { return true; }
                var files = System.IO.Directory.GetFiles(path, "imc.*.cab");
                var file = files.ElementAt(0);
                var destinationFile = _tmpFolder + "\\imc.cab";
                file.StreamingCopy(destinationFile);
                if (!ExtractPackage(destinationFile, _tmpFolder + "\\imc"))
                {
                    throw new Exception("Extracting IMC plugins failed");
                }
            }
            catch (Exception aex)
            {
                Logger.Warn(aex.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Same steps as ExtractImcCab, including the ARM64 skip, but it expands into temp\Plugins
        /// and then renames the extracted files.
        /// </summary>
        public bool ExtractPluginCab(string path)
        {
            try
            {
             
                if (OsInfo.IsArm) { return true; }
                var files = System.IO.Directory.GetFiles(path, "plugins.*.cab");
                var file = files.ElementAt(0);
                var destinationFile = _tmpFolder + "\\plugins.cab";
                file.StreamingCopy(destinationFile);
                string tmpPluginsFolder = _tmpFolder + "\\Plugins";
                if (!ExtractPackage(destinationFile, tmpPluginsFolder))
                {
                    throw new Exception("Extracting IMC plugins failed");
                }

                string[] pluginfiles = System.IO.Directory.GetFiles(tmpPluginsFolder);
                foreach (var plugin in pluginfiles)
                {
                    // For example, Plugins\x.cab becomes Plugins\x.7z.
                    File.Move(plugin, plugin.Replace(".cab", ".7z"));
                }
            }
            catch (Exception aex)
            {
                Logger.Warn(aex.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Stops each other process whose executable path begins with the config root or the
        /// service install folder, waiting up to one second for each. Errors from Kill or from the
        /// wait are ignored, and the current process is skipped so setup does not end itself.
        /// </summary>
        public static void KillAllVantageProcesses()
        {
            var processes = Process.GetProcesses();
            foreach (var process in processes)
            {
                if (!process.Id.Equals(Process.GetCurrentProcess().Id))
                {
                    string path = process.ProcessPath();
                    if (path.StartsWith(VantageConfigFolder) || path.StartsWith(VantageServiceInstallFolder))
                    {
                        try
                        {
                            process.Kill();
                            process.WaitForExit(1000);
                        }
                        catch
                        {
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Expands the service cab into temp\service and decides where the service will run from;
        /// the target is a folder named after the cab version, under the service base folder.
        /// </summary>
        public bool ExtractServiceCab(string path)
        {
            var files = System.IO.Directory.GetFiles(path, "VantageService.*.cab");
            var file = files.ElementAt(0);

            var destinationFile = _tmpFolder + "\\service.cab";
            file.StreamingCopy(destinationFile);
            string tmpSvcFolder = _tmpFolder + "\\service";
            if (!ExtractPackage(destinationFile, tmpSvcFolder))
            {
                throw new Exception("Extracting vantage service failed");
            }

            // The version text comes from the cab file name; for example, a name ending
            // .3.1.0.0.cab gives 3.1.0.0.
            var svcStringVersion = GetSvcCabVersion();
            var vsebaseFolder = _vantageServiceInstallFolder + "\\Evritra\\VantageService";
            _setupUtil.CreateSecurityFolder(vsebaseFolder);
            var vInstallFolder = vsebaseFolder + "\\" + svcStringVersion;
            if (IsVantageServiceExisted())
            {
                var vanSvcVersion = GetVanSvcVersion();
                var newSvcVersion = GetSvcCabVersion();
                if (new Version(vanSvcVersion) > new Version(newSvcVersion))
                {
                    StartVantageServiceIfStopped();
                    this.SvcInstallPath = GetServiceImagePath(VantageServiceName);
                    if (!string.IsNullOrEmpty(this.SvcInstallPath))
                    {
                        Logger.Info("A higher or equivalent version of CyroRel has already been installed.");
                        return true;
                    }
                }
                else if (new Version(vanSvcVersion) == new Version(newSvcVersion))
                {
                    KillAllVantageProcesses();
                }
            }
            // Files are overwritten in place; a service folder named for a different version is
            // not touched.
            DirectoryUtil.CopyFolder(tmpSvcFolder, vInstallFolder);
            this.SvcInstallPath = vInstallFolder;
            return true;
        }

        /// <summary>
        /// Same steps as ExtractPluginCab, but it reads Addins.*.cab from the service folder,
        /// expands into temp\Addins and also runs on ARM64.
        /// </summary>
        public bool ExtractAddinCab(string path)
        {
            try
            {
                var files = System.IO.Directory.GetFiles(path, "Addins.*.cab");
                var file = files.ElementAt(0);

                var destinationFile = _tmpFolder + "\\addins.cab";
                file.StreamingCopy(destinationFile);
                string tmpAddinsFolder = _tmpFolder + "\\Addins";
                if (!ExtractPackage(destinationFile, tmpAddinsFolder))
                {
                    throw new Exception("Extracting Addins failed");
                }
                string[] addinfiles = System.IO.Directory.GetFiles(tmpAddinsFolder);
                foreach (var addin in addinfiles)
                {
                    File.Move(addin, addin.Replace(".cab", ".7z"));
                }
            }
            catch (Exception aex)
            {
                Logger.Warn(aex.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Checks the cab with CvHelper first and returns false without expanding when that check
        /// fails. The destination is emptied and recreated, then expand.exe -F:* extracts every
        /// file, for example expand.exe -F:* "temp\imc.cab" "temp\imc". The result is whatever
        /// StartProcess returns; an exception is logged as an error and gives false.
        /// </summary>
        private bool ExtractPackage(string sourcePath, string destinationPath)
        {
            var retVal = false;
            try
            {
                if (CvHelper.IsAssemblyTrusted(sourcePath, out var thumbPrint) == false)
                {
                    return false;
                }

                var expandExePath = Environment.SystemDirectory + "\\expand.exe";
                var argument = $"-F:* \"{sourcePath}\" \"{destinationPath}\"";
                var processInfo = new ProcessStartInfo
                {
                    FileName = expandExePath,
                    Arguments = argument,
                    CreateNoWindow = true,
                    WindowStyle = ProcessWindowStyle.Hidden,
                    UseShellExecute = false
                };

                var makeCabToolProcess = new Process
                {
                    StartInfo = processInfo,
                    EnableRaisingEvents = true
                };
                DirectoryUtil.TryDeleteDirectory(destinationPath);
                _setupUtil.CreateSecurityFolder(destinationPath);
                retVal = _setupUtil.StartProcess(makeCabToolProcess);
            }
            catch (Exception ex)
            {
                Logger.Error("Fail to extract package from the " + sourcePath + " to " + destinationPath + ":" + ex.Message);
            }
            return retVal;
        }

        /// <summary>
        /// Returns the first run of four dot-separated numbers in the first service cab's name, or
        /// an empty string when the name has none. Any failure, including no cab being found,
        /// surfaces as FileNotFoundException.
        /// </summary>
        public string GetSvcCabVersion()
        {
            try
            {
                var files = System.IO.Directory.GetFiles(GetVantageInstalledFolder() + "\\VantageService", "VantageService.*.cab");
                var fi = new System.IO.FileInfo(files.ElementAt(0));
                var cabname = fi.Name;
                var versionRegex = new Regex(@"(\d+\.){3}\d+");
                var matches = versionRegex.Match(cabname);
                return matches.Value;
            }
            catch (Exception ex)
            {
                throw new FileNotFoundException("Service cab is not found. " + ex.Message);
            }
        }


        public string GetVantageInstalledFolder()
        {
            //compare version of Vantage consumer and commercial, which to be supported depend on what in packages.
            var consumerVer = _setupUtil.GetEmbededSvcVersion(ConsumerVantagePfn);
            var commercialVer = _setupUtil.GetEmbededSvcVersion(CommercialVantagePfn);
            var vInstallDir = (consumerVer > commercialVer) ? _setupUtil.FindPackageInstallPath(ConsumerVantagePfn) : _setupUtil.FindPackageInstallPath(CommercialVantagePfn);

            if (!string.IsNullOrEmpty(vInstallDir))
            {
                var deployFolder = vInstallDir + @"\DeployAssistant";
                if (!Directory.Exists(deployFolder))
                {
                    return vInstallDir;
                }
                else
                {
                    return deployFolder;
                }
            }
            else
            {
                Logger.Error("Vantage is not found.");
                throw new FileNotFoundException("Vantage is not found.");
            }
        }

        /// <summary>
        /// Searches the installed services case-insensitively; an exception while enumerating is
        /// logged and counts as not installed.
        /// </summary>
        public bool IsVantageServiceExisted()
        {
            try
            {
                if (ServiceController.GetServices().Any(serviceController => serviceController.ServiceName.Equals(VantageServiceName, StringComparison.OrdinalIgnoreCase)))
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                Logger.Info($"Exception while checking {VantageServiceName} installed:" + ex.Message);
            }
            return false;
        }

        /// <summary>
        /// Returns the folder of the service executable, or null when the image path isn't found.
        /// </summary>
        public string GetServiceImagePath(string svcName)
        {
            string path = GetServiceImageFullPath(svcName);
            if (path == null) { return null; }
            var fileInfo = new FileInfo(path);
            return fileInfo.Directory?.FullName;
        }

        /// <summary>
        /// Reads ImagePath under the service's registry key and trims surrounding quotes, so
        /// "C:\S\svc.exe" in quotes gives C:\S\svc.exe. A missing key returns null. A missing value
        /// makes ToString throw, which is logged and also returns null.
        /// </summary>
        public string GetServiceImageFullPath(string svcName)
        {
            try
            {
                using( var regKey = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\" + svcName))
                {
                    if (regKey != null)
                    {
                        return regKey.GetValue("ImagePath").ToString().Trim('\"');
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Info(ex.Message);
            }
            return null;
        }


        public string GetVanSvcVersion()
        {
            string retVersion = "0.0.0.0";

            string exePath = GetServiceImageFullPath(VantageServiceName);
            if ((exePath != null) && (System.IO.File.Exists(exePath)))
            {
                retVersion = FileVersionInfo.GetVersionInfo(exePath).FileVersion;
            }
            return retVersion;
        }

        /// <summary>
        /// Starts the service unless it is running or already starting, then waits up to 10 seconds
        /// for Running. A timeout or any other exception is logged and reported as false.
        /// </summary>
        public bool StartVantageServiceIfStopped()
        {
            bool isVantageServiceRunning = false;
            Logger.Info($"StartService({VantageServiceName})");
            try
            {
                using (var sc = new ServiceController(VantageServiceName))
                {
                    if (sc.Status != ServiceControllerStatus.Running)
                    {
                        if (sc.Status != ServiceControllerStatus.StartPending)
                        {
                            sc.Start();
                        }
                    }

                    sc.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(10));
                }

                isVantageServiceRunning = true;
            }
            catch (Exception ex)
            {
                Logger.Info("Exception while StartService. ErrMsg: " + ex.Message);
            }
            return isVantageServiceRunning;
        }
    }
}
