/*
 * Reports facts about the running OS: the lockdown (S mode) state, the OS version from the
 * registry, whether the processor is ARM64, and the user's preferred language as an EULA culture
 * code and then a UI language code. IsSMode, OsVersion and PreferedEulanguage are computed once,
 * when the class is first used. IsArm queries the processor again on every read.
 */
#region

using System;
using System.Globalization;
using System.Linq;
using Evritra.VantageService.InstallerHelper.Utilities;
using Evritra.VantageService.Utilities.RegistryUtil;
using Microsoft.Win32;
using Microsoft.Win32.SafeHandles;
using DeviceInformation.OS;
using Windows.System.UserProfile;
using Windows.UI.ViewManagement;

#endregion

namespace Evritra.Vantage.ServiceSetup.Service
{
    public static class OsInfo
    {
        public static bool IsSMode { get; } = IsLocked();
        public static Version OsVersion { get; } = GetOsVersion();

        /// <summary>
        /// Builds a new Processor and registry helper on each access and compares the processor
        /// type text exactly with ARM64.
        /// </summary>
        public static bool IsArm => new Processor(new RegistryHelper()).ProcessorInfo.ProcessorType == "ARM64";

        public static bool IsLocked()
        {
            // The result is true only when the query succeeds and reports any mode other than
            // Unlocked, so a failed query counts as not locked.
            var ret = NativeMethods.WldpQueryWindowsLockdownMode(out var mode);
            if (ret == NativeMethods.Hresult.Ok && mode != NativeMethods.LockdownMode.Unlocked)
            {
                return true;
            }
            return false;
        }

        private static Version GetOsVersion()
        {
            using (var regKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion"))
            {
                // Example: major 10, minor 0, build "19045" and UBR 1234 give Version
                // 10.0.19045.1234.
                var major = regKey?.GetValue("CurrentMajorVersionNumber");
                var minor = regKey?.GetValue("CurrentMinorVersionNumber");
                var build = regKey?.GetValue("CurrentBuildNumber");
                var revision = regKey?.GetValue("UBR");
                return new Version($"{major}.{minor}.{build}.{revision}");
            }
        }

        private static string GetEulaLanguage()
        {
            var current = CultureInfo.CurrentUICulture;
            // Dropping cached culture data means a changed UI culture is seen here; its name is
            // the fallback when the user has no language preference.
            current.ClearCachedData();
            var language = current.Name;

            // The first entry in the user's language list wins over the UI culture, and passing it
            // through CultureInfo turns the tag into that culture's name.
            string lang = Windows.System.UserProfile.GlobalizationPreferences.Languages.FirstOrDefault();

            if (lang != null)
            {
                CultureInfo culInfo = new CultureInfo(lang);
                language = culInfo.Name;
            }

            if (string.IsNullOrEmpty(language)) { return null; }
            var cultureName = language.ToLowerInvariant();
            // Examples: zh-SG becomes zh-hans, zh-HK becomes zh-hant, es-MX and plain es become
            // es-la, es-ES becomes es, de-DE becomes de, and pt-BR stays pt-br.
            switch (cultureName)
            {
                case "zh-cn":
                case "zh-sg":
                    cultureName = "zh-hans";
                    break;
                case "zh-tw":
                case "zh-hk":
                case "zh-mo":
                    cultureName = "zh-hant";
                    break;
                case "pt-br":
                    break;
                case "pt-pt":
                    break;
                default:
                    if (cultureName.StartsWith("es") && cultureName != "es-es")
                    {
                        cultureName = "es-la";
                    }
                    else
                    {
                        // Keep only the language part
                        var parts = cultureName.Split('-');
                        if (parts.Length >= 1) { cultureName = parts[0]; }
                    }

                    break;
            }

            return cultureName;
        }

        public static string PreferedEulanguage { get; } = GetEulaLanguage();

        /// <summary>
        /// Changes EULA codes whose UI resources use another name; for example, Portuguese
        /// (Portugal) gives pt-pt for the EULA but pt for the UI. Any code not listed, including
        /// null, passes through unchanged.
        /// </summary>
        public static string PreferredUiLanguage
        {
            get
            {
                switch (PreferedEulanguage)
                {
                    case "no":
                        return "nb";
                    case "pt-pt":
                        return "pt";
                    case "es-la":
                        return "es";
                    case "sr":
                        return "sr-Latn";
                    default:
                        return PreferedEulanguage;
                }
            }
        }
    }
}
