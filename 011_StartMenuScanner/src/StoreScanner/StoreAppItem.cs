using StartMenuScanner.StartMenuScanner;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Windows.ApplicationModel;

namespace StartMenuScanner.StoreScanner
{
    /// <summary>
    /// A Store app of a package: one per application in its manifest that has a Start entry. The
    /// process name is the manifest's executable, and the icon is its logo file.
    /// </summary>
    public class StoreAppItem : AppItem
    {
        public string IconPath { get; set; }

        public static List<StoreAppItem> Create(Package package)
        {
            var items = new List<StoreAppItem>();
            string folder = package.InstalledLocation.Path;
            var manifest = XDocument.Load(Path.Combine(folder, "AppxManifest.xml"));
            var entries = package.GetAppListEntries();
            foreach (var app in manifest.Descendants().Where(e => e.Name.LocalName == "Application"))
            {
                string aumid = package.Id.FamilyName + "!" + (string)app.Attribute("Id");
                var entry = entries.FirstOrDefault(e => string.Compare(e.AppUserModelId, aumid, true) == 0);
                string executable = (string)app.Attribute("Executable");
                if (entry == null || string.IsNullOrEmpty(executable))
                    continue;
                var visual = app.Descendants().FirstOrDefault(e => e.Name.LocalName == "VisualElements");
                string logo = (string)visual?.Attribute("Square44x44Logo") ?? (string)visual?.Attribute("Square150x150Logo");
                string processName = Path.GetFileNameWithoutExtension(executable);
                items.Add(new StoreAppItem
                {
                    ProcessName = processName,
                    OriginProcessName = processName,
                    DisplayName = entry.DisplayInfo.DisplayName,
                    TargetPath = Path.Combine(folder, executable).Replace('\\', '/'),
                    IconPath = logo == null ? string.Empty : FindLogo(Path.Combine(folder, logo.Replace('\\', Path.DirectorySeparatorChar)))
                });
            }
            return items;
        }

        /// <summary>
        /// The logo named in the manifest, or else the first of its scale and size variants
        /// (name.scale-100.png, name.targetsize-44.png, ...) beside it.
        /// </summary>
        static string FindLogo(string logo)
        {
            if (File.Exists(logo))
                return logo;
            string dir = Path.GetDirectoryName(logo);
            if (!Directory.Exists(dir))
                return string.Empty;
            return Directory.GetFiles(dir, Path.GetFileNameWithoutExtension(logo) + ".*" + Path.GetExtension(logo))
                .OrderBy(f => f, StringComparer.OrdinalIgnoreCase).FirstOrDefault() ?? string.Empty;
        }
    }
}
