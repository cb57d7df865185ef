/*
 * Default ISetupUtil. It finds the newest installed package for a family name through
 * PackageManager, runs processes to completion and creates secured folders. It also reads the
 * service version from the cab name under a package's DeployAssistant folder, building on
 * FindPackageInstallPath.
 */
using System.Diagnostics;
using Evritra.VantageService.Utilities.LogUtil;
using Evritra.VantageService.Utilities.FileSystemUtil;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.AccessControl;
using System.Text.RegularExpressions;
using Windows.Management.Deployment;

namespace Evritra.Vantage.ServiceSetup.Service
{
    public class SetupUtil : ISetupUtil
    {
        /// <summary>
        /// Sorting with PackageExtension.CompareTo puts the highest version first, so that
        /// package's install location is returned. No package, or any exception, gives null.
        /// </summary>
        public string FindPackageInstallPath(string pfn)
        {
            try
            {
                PackageManager packagemanager = new PackageManager();
                IEnumerable<Windows.ApplicationModel.Package> vantageConsumerPackages = packagemanager.FindPackages(pfn);
                var packageList = vantageConsumerPackages.ToList();
                if (packageList.Count > 0)
                {
                    packageList.Sort((package1, package2) => PackageExtension.CompareTo(package1, package2));

                    return packageList.ElementAt(0).InstalledLocation.Path;
                }
            }
            catch
            {
            }
            return null;
        }


        /// <summary>
        /// Blocks until the process exits; returns true only for exit code 0, so callers see
        /// expand or helper failures.
        /// </summary>
        public bool StartProcess(Process process)
        {
            process.Start();
            process.WaitForExit();
            Logger.Trace(process.ExitCode.ToString());
            return process.ExitCode == 0;
        }

        public bool CreateSecurityFolder(string path)
        {
            return SystemSecureFolder.CreateFolder(path);
        }

        public Version GetEmbededSvcVersion(string pfn)
        {
            try
            {
                var files = System.IO.Directory.GetFiles(FindPackageInstallPath(pfn) + "\\DeployAssistant\\VantageService", "VantageService.*.cab");
                System.IO.FileInfo fi = new System.IO.FileInfo(files.ElementAt(0));
                string cabname = fi.Name;
                var versionRegex = new Regex(@"(\d+\.){3}\d+");
                var matches = versionRegex.Match(cabname);
                return new Version(matches.Value);
            }
            catch
            {
            }
            return new Version(0, 0, 0, 0);
        }
    }
}
