// Stand-in for the Windows Runtime types the device-service parts call. The store package
// registry and the user's language list are Windows facilities: here no store package is
// installed, and the language list is the current UI culture.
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
	}
}

namespace Windows.ApplicationModel
{
	using Windows.Storage;

	public class Package
	{
		public PackageId Id { get; set; }
		public StorageFolder InstalledLocation { get; set; }
	}

	public class PackageId
	{
		public PackageVersion Version { get; set; }
	}

	public struct PackageVersion
	{
		public ushort Major;
		public ushort Minor;
		public ushort Build;
		public ushort Revision;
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
