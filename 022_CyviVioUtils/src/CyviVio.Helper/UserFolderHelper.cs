using System;
using System.IO;

namespace CyviVio.Helper
{
    /// <summary>
    /// Folders of the user the process runs as.
    /// </summary>
    public class UserFolderHelper
    {
        public static string GetLocalAppDataPath() => Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);

        /// <summary>
        /// The user's Startup folder under the roaming application data.
        /// </summary>
        public static string GetUserStartupFolderPath() =>
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Microsoft", "Windows", "Start Menu", "Programs", "Startup");
    }
}
