// Stand-in for the Windows Runtime types the device-service parts call. The store package
// registry and the user's language list are Windows facilities: here no store package is
// installed, and the language list is the current UI culture. The app-list members serve the
// Start-Menu scanner (011).
using System.Collections.Generic;
using System.Globalization;

namespace Windows.Management.Deployment
{
	using Windows.ApplicationModel;

	public class PackageManager
	{
		/// <summary>
		/// The installed packages of a family; there are none here.
		/// </summary>
		public IEnumerable<Package> FindPackages(string packageFamilyName)
		{
			return new Package[0];
		}

		/// <summary>
		/// Every installed package; there are none here.
		/// </summary>
		public IEnumerable<Package> FindPackages()
		{
			return new Package[0];
		}

		/// <summary>
		/// The packages installed for a user; there are none here.
		/// </summary>
		public IEnumerable<Package> FindPackagesForUser(string userSecurityId)
		{
			return new Package[0];
		}
	}
}

namespace Windows.ApplicationModel
{
	using Windows.Storage;

	public class Package
	{
		public PackageId Id { get; set; }
		public StorageFolder InstalledLocation { get; set; }
		public bool IsFramework { get; set; }
		public bool IsResourcePackage { get; set; }
		public List<Core.AppListEntry> AppListEntries { get; set; } = new List<Core.AppListEntry>();

		public IReadOnlyList<Core.AppListEntry> GetAppListEntries()
		{
			return AppListEntries;
		}
	}

	public class PackageId
	{
		public PackageVersion Version { get; set; }
		public string FamilyName { get; set; }
		public string Name { get; set; }
	}

	public struct PackageVersion
	{
		public ushort Major;
		public ushort Minor;
		public ushort Build;
		public ushort Revision;
	}
}

namespace Windows.ApplicationModel.Core
{
	public class AppListEntry
	{
		public string AppUserModelId { get; set; }
		public AppDisplayInfo DisplayInfo { get; set; }
	}

	public class AppDisplayInfo
	{
		public string DisplayName { get; set; }
	}
}

namespace Windows.Storage
{
	public class StorageFolder
	{
		public string Path { get; set; }
	}
}

namespace Windows.System.UserProfile
{
	public static class GlobalizationPreferences
	{
		public static IReadOnlyList<string> Languages => new[] { CultureInfo.CurrentUICulture.Name };
	}
}

namespace Windows.UI.ViewManagement
{
	/// <summary>
	/// The namespace is imported by the setup's OS facts; nothing in it is called.
	/// </summary>
	public class UISettings
	{
	}
}
