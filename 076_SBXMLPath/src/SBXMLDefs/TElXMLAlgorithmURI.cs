using System;

namespace SBXMLDefs
{
	/// <summary>
	/// An algorithm identified by URI: the URI written by default and every URI (older versions
	/// included) that names the same algorithm.
	/// </summary>
	public class TElXMLAlgorithmURI
	{
		protected readonly string[] FVersions;

		public TElXMLAlgorithmURI(params string[] Versions)
		{
			FVersions = Versions;
		}

		public string DefaultVersion
		{
			get { return FVersions[0]; }
		}

		public bool IsEqual(string URI)
		{
			return Array.IndexOf(FVersions, URI) >= 0;
		}
	}
}
