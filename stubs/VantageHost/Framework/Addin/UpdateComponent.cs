// Stand-in for the host's update and add-in records (Evritra.VantageService.Utilities.Addin):
// what the config service hands to the updaters, and the ETag cache record of a web resource.
using System.Xml.Serialization;
using Evritra.VantageService.Utilities.SerializeUtil;

namespace Evritra.VantageService.Utilities.Addin
{
	/// <summary>
	/// One component to install: its file in the package store, the file's hash, and for add-ins
	/// the hash of their manifest.
	/// </summary>
	public class UpdateComponent
	{
		public string Name { get; set; }
		public string Version { get; set; }
		public string File { get; set; }
		public string Hash { get; set; }
		public string ManifestHash { get; set; }
	}

	public class AddinManifest : UpdateComponent
	{
		public RunAs RunAs { get; set; }
	}

	/// <summary>
	/// The account an add-in runs under.
	/// </summary>
	public enum RunAs
	{
		System,
		User
	}

	public class WebResourceCache : Serialization<WebResourceCache>
	{
		public string LastEtag { get; set; }
		public string LastUpdateTime { get; set; }
		public string CacheResource { get; set; }
	}
}
