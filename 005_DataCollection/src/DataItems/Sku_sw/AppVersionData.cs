/*
 * Looks up the version of one installed app package and keeps it as a dotted string for reporting.
 * Initialize calls GetAppVersion once and stores the result, which the AppVersion property
 * returns. GetAppVersion uses ProductUtils.IsConsumer to choose the package name to look for, then
 * scans the packages that PackageManager finds.
 */
using Logging;
using CyviVio.Utils;
using System;
using System.Collections.Generic;
using Windows.Management.Deployment;

namespace DataCollection.DataItems.Sku_sw
{
    public class AppVersionData : DataBase
    {
        public static AppVersionData Instance { get; } = new AppVersionData();

        private AppVersionData()
        {
        }

        public override void Initialize()
        {
            Logger.Log(Logger.LogSeverity.Information, "Initialize begin");
            try
            {
                base.Initialize();

                _report_app_version = GetAppVersion();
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
        public string AppVersion
        {
            get
            {
                return _report_app_version;
            }
        }

        private string GetAppVersion()
        {
            Logger.Log(Logger.LogSeverity.Information, "GetAppVersion begin");
            string appVersion = string.Empty;
            try
            {
                PackageManager packageManager = new PackageManager();
                // Lists installed packages through the Windows package deployment API. If the
                // listing or the iteration throws, the catch returns an empty version.
                IEnumerable<Windows.ApplicationModel.Package> packages = packageManager.FindPackages();
                // The product type selects one of two package names. Id.Name must equal the chosen
                // name exactly, because string == is a case-sensitive ordinal comparison.
                string appPackageNameKeyWord = ProductUtils.IsConsumer() ? "B3CD3740.LAVIE5.0" : "B3CD3740.PC3.0";
                foreach (Windows.ApplicationModel.Package package in packages)
                {
                    if(package.Id.Name == appPackageNameKeyWord)
                    {
                        Windows.ApplicationModel.PackageVersion packageVersion = package.Id.Version;
                        appVersion = string.Format("{0}.{1}.{2}.{3}", packageVersion.Major, packageVersion.Minor, packageVersion.Build, packageVersion.Revision);
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LogSeverity.Error, "GetAppVersion has exception: " + ex.Message);
            }
            Logger.Log(Logger.LogSeverity.Information, "GetAppVersion end, appVersion: " + appVersion);
            return appVersion;
        }

        private string _report_app_version = string.Empty;
    }

}
