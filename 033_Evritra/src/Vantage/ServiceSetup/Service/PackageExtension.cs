/*
 * Orders two packages by their four-part package versions, so a package list can be sorted newest
 * first.
 */
using Evritra.VantageService.Utilities.LogUtil;
using System;
using Windows.ApplicationModel;

namespace Evritra.Vantage.ServiceSetup.Service
{
    public static class PackageExtension
    {
        public static int CompareTo(this Package package1, Package package2)
        {
            var packageVersion1 = package1.Id.Version;
            var packageVersion2 = package2.Id.Version;
            var version1 = new Version(packageVersion1.Major, packageVersion1.Minor, packageVersion1.Build, packageVersion1.Revision);
            var version2 = new Version(packageVersion2.Major, packageVersion2.Minor, packageVersion2.Build, packageVersion2.Revision);
            Logger.Log(Logger.Level.Trace, $"{version1} | {version2}");

            if (version1 == version2)
            {
                return 0;
            }
            else if (version1 > version2)
            {
                return -1;
            }
            else
            {
                return 1;
            }
        }
    }
}
