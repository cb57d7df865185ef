namespace RentaRel.SFTP
{
	/// <summary>
	/// A list of the supported SFTP protocols that can be enabled or disabled. At least one protocol must be enabled.
	/// </summary>
	public struct SFTPProtocols
	{
		/// <summary>
		/// Sets all six versions to one value, e.g. false for all disabled; the ": this()"
		/// initializer is needed because the struct uses auto-properties.
		/// </summary>
		public SFTPProtocols(bool defaultValue)
			: this()
		{
			VersionOne = defaultValue;
			VersionTwo = defaultValue;
			VersionThree = defaultValue;
			VersionFour = defaultValue;
			VersionFive = defaultValue;
			VersionSix = defaultValue;
		}

		/// <summary>
		/// Nothing in this struct enforces that at least one version is enabled.
		/// </summary>
		public bool VersionOne { get; set; }
		public bool VersionTwo { get; set; }
		public bool VersionThree { get; set; }
		public bool VersionFour { get; set; }
		public bool VersionFive { get; set; }
		public bool VersionSix { get; set; }
	}
}
