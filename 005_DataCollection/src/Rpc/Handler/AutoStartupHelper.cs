/*
 * Collects the executable paths of programs set to run at logon from two sources: the WMI
 * Win32_StartupCommand class and the .lnk shortcuts in the all-users and current-user Startup
 * folders. GetStartupApps pulls an executable path out of each WMI command line with
 * ExtractExePath, and resolves each shortcut target through GetRealPath, adding each path only
 * once. An exception stops collection and returns what was gathered so far, so callers may get a
 * partial list.
 */
using CyviVio.Helper;
using Logging;
using PowerPredictLib;
using StartMenuScanner;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management;
using System.Text.RegularExpressions;
using Constants = DataCollection.Rpc.Constants;

namespace DataCollection.Rpc.Handler
{
    public class AutoStartupHelper
    {
        /// <summary>
        /// Duplicates are rejected by exact, case-sensitive string comparison. WMI entries keep
        /// backslashes and must name an existing file. Shortcut entries come back with forward
        /// slashes and are not checked for existence.
        /// </summary>
        public static List<string> GetStartupApps()
        {
            List<string> results = new List<string>();
            try
            {
                ManagementObjectSearcher mos = new ManagementObjectSearcher("SELECT * FROM Win32_StartupCommand");
                foreach (ManagementObject item in mos.Get())
                {
                    string path = ExtractExePath(item["Command"].ToString());
                    if (string.IsNullOrEmpty(path) == false)
                    {
                        // Expanded after extraction, so a command such as %ProgramFiles%\x\a.exe
                        // is tested against the real file.
                        path = Environment.ExpandEnvironmentVariables(path);
                        if (File.Exists(path) && results.Contains(path) == false)
                        {
                            results.Add(path);
                        }
                    }
                }
                string commonStartupFolderPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonStartup);
                string userStartUpPath = UserFolderHelper.GetUserStartupFolderPath();
                // Directory.GetFiles throws if either folder is missing. That skips the shortcuts
                // and the dev-mode logging, but the WMI results already added are still returned.
                var fileList = Directory.GetFiles(commonStartupFolderPath).ToList();
                fileList.AddRange(Directory.GetFiles(userStartUpPath).ToList());
                foreach (var shortCutName in fileList)
                {
                    // String.EndsWith(string) compares case-sensitively under the current culture,
                    // so a file ending in .LNK is skipped.
                    if (shortCutName.EndsWith(".lnk"))
                    {
                        StartMenuScanner.StartMenuScanner.ShortCut sc = new StartMenuScanner.StartMenuScanner.ShortCut();
                        sc.Load(shortCutName);
                        
                        // If sc.Path is null, ExpandEnvironmentVariables throws inside GetRealPath
                        // and an empty string comes back, which can then be added once.
                        string path = GetRealPath(sc.Path);
                        if (results.Contains(path) == false)
                        {
                            results.Add(path);
                        }
                    }
                }
                // Listing every collected path is limited to dev mode.
                if (PowerPredictConfig.Instance.IsDevMode())
                {
                    foreach (var file in results)
                    {
                        Logger.Log(Logger.LogSeverity.Info, "GetStartupApps file: " + file);
                    }
                }
            }catch(Exception ex)
            {
                Logger.Log(Logger.LogSeverity.Error, "GetStartupApps has an Exception: " + ex.Message);
            }
            return results;
        }

        /// <summary>
        /// Returns the first .exe path in a command line: either a quoted one (group 1, which may
        /// contain spaces) or an unquoted one without whitespace or quotes (group 2). For
        /// "C:\Program Files\App\app.exe" /min the quoted branch returns C:\Program
        /// Files\App\app.exe. For C:\Tools\run.exe -x group 2 returns C:\Tools\run.exe. With no
        /// .exe anywhere it returns an empty string.
        /// </summary>
        private static string ExtractExePath(string commandLine)
        {
            string pattern = @"
            (?:                        
                ""([^""]+\.exe)""       
                |                      
                ([^\s""]+\.exe)         
            )";
            // IgnorePatternWhitespace lets the pattern above span several lines, and IgnoreCase
            // also accepts .EXE.
            Match match = Regex.Match(commandLine, pattern, RegexOptions.IgnoreCase | RegexOptions.IgnorePatternWhitespace);
            if (match.Success) {
                // An empty group 1 means the unquoted alternative produced the match.
                if (string.IsNullOrEmpty(match.Groups[1].Value))
                {
                    return match.Groups[2].Value;
                }
                else
                {
                    return match.Groups[1].Value;
                }
             }
            else
            {
                return string.Empty;
            }
        }
        /// <summary>
        /// Expands environment variables and, when the file is missing under Program Files (x86)
        /// but exists under Program Files, switches to the latter. It then turns backslashes into
        /// forward slashes. Example: C:\Program Files (x86)\A\a.exe is absent and C:\Program
        /// Files\A\a.exe exists, so the result is C:/Program Files/A/a.exe. If neither exists, the
        /// expanded path is kept. On an exception, whatever retValue held at that point is
        /// returned.
        /// </summary>
        private static string GetRealPath(string path)
        {
            string retValue = string.Empty;
            try
            {
                retValue = Environment.ExpandEnvironmentVariables(path);
                if (File.Exists(retValue) == false && retValue.IndexOf("Program Files (x86)") != -1)
                {
                    string secondPath = retValue.Replace("Program Files (x86)", "Program Files");
                    if (File.Exists(secondPath))
                    {
                        retValue = secondPath;
                    }
                }
                retValue = retValue.Replace('\\', '/');
            }
            catch (Exception)
            {
            }
            return retValue;
        }
    }
}
